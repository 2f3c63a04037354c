/*
 * Sets up the given plot settings for a window plot scaled to fit the paper and returns the
 * current validator. Shade plotting and its resolution come from config unless the mode is
 * As_Displayed. The style sheet comes from the frame, falling back to config. The window,
 * scale-to-fit and centering or offset are then applied. Rotation depends on the requested
 * orientation and on whether the paper frame's width and height are reversed.
 */
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Enum;
using EplotPlugin_Cad_Core.Interface.PlotStrategy.SubStrategy;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
    public class FullPlotSettingValidator : IGetPlotSettingValidatorStragtegy
    {
        public object GetPlotSettingValidator(object plotSetting, object objct, PlotFrameInfo plotFrameInfo)
        {
            PlotSettings plotSettings = plotSetting as PlotSettings;
            Extents2d plotWindow = (Extents2d)objct;
            PlotSettingsValidator plotSettingsValidator = PlotSettingsValidator.Current;

            //设置打印渲染
            if (Singleton<Config>.Instance.ShadePlotType != Enum_Type_ShadePlotType.As_Displayed)
            {
                // The converter's result is cast with as. A null result skips the shade type, but
                // the resolution level below is still set.
                ShadePlotTypeHolder shadeHolder = new ShadePlotTypeConverter().Convert(Singleton<Config>.Instance.ShadePlotType, Singleton<Config>.Instance.VisualStyleName) as ShadePlotTypeHolder;
                if (shadeHolder != null)
                {
                    // Only a visual style with a real style id uses the overload that takes the
                    // id. Every other type is assigned alone.
                    if (shadeHolder.ShadePlotType == PlotSettingsShadePlotType.VisualStyle && shadeHolder.StyleId != ObjectId.Null)
                    {
                        plotSettings.SetShadePlot(shadeHolder.ShadePlotType, shadeHolder.StyleId);
                    }
                    else
                    {
                        plotSettings.ShadePlot = shadeHolder.ShadePlotType;
                    }
                }
                plotSettings.ShadePlotResLevel = Singleton<Config>.Instance.PlotQualityType;
                if (plotSettings.ShadePlotResLevel == ShadePlotResLevel.Custom)
                {
                    int dpi = Singleton<Config>.Instance.CustomDPI;
                    // The DPI is clamped, so 50 becomes 100 and 40000 becomes 32767. This keeps
                    // the short cast below from overflowing.
                    if (dpi < 100)
                    {
                        dpi = 100;//验证，最小100，最大32767//https://help.autodesk.com/view/OARX/2021/CHS/?guid=OARX-ManagedRefGuide-Autodesk_AutoCAD_DatabaseServices_PlotSettings_ShadePlotCustomDpi
                    }
                    else if (dpi > 32767)
                    {
                        dpi = 32767;//验证，最小100，最大32767
                    }
                    plotSettings.ShadePlotCustomDpi = (short)dpi;
                }
            }

            // 设置打印机样式
            string styleSheetName = "";
            // Both null and empty PlotStyle fall back to the configured style sheet.
            if (string.IsNullOrEmpty(plotFrameInfo.PlotStyle))
            {
                styleSheetName = Singleton<Config>.Instance.PlotStyleSheet;
            }
            else
            {
                styleSheetName = plotFrameInfo.PlotStyle;
            }
            plotSettingsValidator.SetCurrentStyleSheet(plotSettings, styleSheetName);

            // 设置打印范围
            plotSettingsValidator.SetPlotWindowArea(plotSettings, plotWindow);
            //设置打印为矩形框传入值
            plotSettingsValidator.SetPlotType(plotSettings, PlotType.Window);
            //setStdScaleType设置适配图
            plotSettingsValidator.SetStdScaleType(plotSettings, StdScaleType.ScaleToFit);

            //设置居中打印
            if (plotFrameInfo.PlotCenter == true)
            {
                plotSettingsValidator.SetPlotCentered(plotSettings, true);
            }
            else
            {
                plotSettingsValidator.SetPlotCentered(plotSettings, false);
                //偏离中心的X和Y
                plotSettingsValidator.SetPlotOrigin(plotSettings, new Point2d(plotFrameInfo.Offset.X, plotFrameInfo.Offset.Y));
            }

            // 设置打印方向
            if (plotFrameInfo.PlotFrame.PaperFrame.IsWidthHightReverse == false)//实际打印图片宽高方向和方向设置一致时，不反转 landscape 方向为打印出来的方向
            {
                // Not reversed: Landscape maps to 0° and Portrait to 90°. Reversed paper swaps
                // these. Any other Rotation value leaves the rotation unchanged.
                if (plotFrameInfo.Rotation == Enum_Type_Rotation.Landscape)
                {
                    plotSettingsValidator.SetPlotRotation(plotSettings, PlotRotation.Degrees000);
                }
                else if (plotFrameInfo.Rotation == Enum_Type_Rotation.Portrait)
                {
                    plotSettingsValidator.SetPlotRotation(plotSettings, PlotRotation.Degrees090);
                }
            }
            else//实际打印图片宽高方向和方向设置不一致时，反转，landscape 方向为打印出来的方向
            {
                if (plotFrameInfo.Rotation == Enum_Type_Rotation.Landscape)
                {
                    plotSettingsValidator.SetPlotRotation(plotSettings, PlotRotation.Degrees090);

                }
                else if (plotFrameInfo.Rotation == Enum_Type_Rotation.Portrait)
                {
                    plotSettingsValidator.SetPlotRotation(plotSettings, PlotRotation.Degrees000);
                }
            }
            return plotSettingsValidator;
        }
    }
}
