/*
 * Sets up the given plot settings for a window plot at a fixed custom scale and returns the
 * current validator. It applies the configured style sheet, the plot window and window plot type,
 * and turns standard scale off. It then sets the 1-to-scale ratio. Last, it either centres the
 * plot or places it at the frame's offset.
 */
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Interface.PlotStrategy.SubStrategy;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
    /// <Summary>
    /// 20240722 补充58的打印比例属性，固定比例才起作用
    /// </Summary>
    public class CustomScaleSettingValidator : IGetPlotSettingValidatorStragtegy
    {
        public object GetPlotSettingValidator(object plotSetting, object objct, PlotFrameInfo plotFrameInfo)
        {
            PlotSettings plotSettings = plotSetting as PlotSettings;
            Extents2d plotWindow = (Extents2d)objct;
            PlotSettingsValidator plotSettingsValidator = PlotSettingsValidator.Current;

            // 设置打印机样式
            string styleSheetName = Singleton<Config>.Instance.PlotStyleSheet;
            plotSettingsValidator.SetCurrentStyleSheet(plotSettings, styleSheetName);

            // 设置打印范围
            plotSettingsValidator.SetPlotWindowArea(plotSettings, plotWindow);
            //设置打印为矩形框传入值
            plotSettingsValidator.SetPlotType(plotSettings, PlotType.Window);

            //取消使用标准搭配比例
            plotSettingsValidator.SetUseStandardScale(plotSettings, false);
            //目标比例为，指定比例的搭配 1 比 传入的值
            double scale = 1;
            // TryParse leaves scale at 0 on failure, so this check also resets it: "50" gives
            // 1:50, while "abc", "0" or "-2" give 1:1.
            if (!double.TryParse(plotFrameInfo.Scale, out scale) || scale <= 0)
            {
                scale = 1;
            }
            plotSettingsValidator.SetCustomPrintScale(plotSettings, new CustomScale(1, scale));
            //设置居中打印
            if (plotFrameInfo.PlotCenter == true)
            {
                plotSettingsValidator.SetPlotCentered(plotSettings, true);
            }
            else
            {
                // Centering is switched off explicitly, so the offset origin set next is the one
                // used.
                plotSettingsValidator.SetPlotCentered(plotSettings, false);
                //偏离中心的X和Y
                plotSettingsValidator.SetPlotOrigin(plotSettings, new Point2d(plotFrameInfo.Offset.X, plotFrameInfo.Offset.Y));
            }
            return plotSettingsValidator;
        }
    }
}
