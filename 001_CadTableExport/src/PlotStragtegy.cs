/*
 * Provides the concrete strategy objects the plot executor asks for; each takes and returns
 * object, which the callers cast back to CAD types. Layouts, plot info, settings and validators
 * are built from the current layout through the caller's transaction. The dialog strategy begins
 * the plot and its first sheet, and the end strategy closes them in reverse order and releases the
 * engine. A converter maps the core shade plot enum to a CAD shade plot type, falling back to
 * as-displayed, and looks up named visual styles in the working database.
 */
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Enum;
using EplotPlugin_Cad_Core.Interface;
using EplotPlugin_Cad_Core.Interface.PlotStrategy.SubStrategy;
using System;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.PlottingServices;

namespace CadTableExport
{
    /// <summary>
    /// Pairs a shade plot type with its visual style id; the id stays ObjectId.Null unless the
    /// converter chose VisualStyle.
    /// </summary>
    public class ShadePlotTypeHolder
    {
        public PlotSettingsShadePlotType ShadePlotType
        {
            get
            {
                return plotSettingsShadePlotType;
            }
            set
            {
                this.plotSettingsShadePlotType = value;
            }
        }

        private PlotSettingsShadePlotType plotSettingsShadePlotType;

        public ObjectId StyleId
        {
            get
            {
                return vsEffect;
            }
            set
            {
                this.vsEffect = value;
            }
        }

        private ObjectId vsEffect = ObjectId.Null;
    }
    public class ShadePlotTypeConverter : IShadePlotTypeConverter
    {
        /// <summary>
        /// Returns a ShadePlotTypeHolder as object. The visual style option falls back to
        /// AsDisplayed when the name is empty or not in the drawing's visual style dictionary, so
        /// callers never receive VisualStyle with a null id; any enum value not listed also maps to
        /// AsDisplayed.
        /// </summary>
        public object Convert(Enum_Type_ShadePlotType enumType_ShadePlotType, string VSeffectName = "")
        {


            ShadePlotTypeHolder gcadPlotSettingsShadePlotType = new ShadePlotTypeHolder();
            gcadPlotSettingsShadePlotType.ShadePlotType = PlotSettingsShadePlotType.AsDisplayed;

            switch (enumType_ShadePlotType)
            {
                case Enum_Type_ShadePlotType.与显示相同:
                    gcadPlotSettingsShadePlotType.ShadePlotType = PlotSettingsShadePlotType.AsDisplayed;
                    break;
                case Enum_Type_ShadePlotType.线框:
                    gcadPlotSettingsShadePlotType.ShadePlotType = PlotSettingsShadePlotType.Wireframe;
                    break;
                case Enum_Type_ShadePlotType.隐藏:
                    gcadPlotSettingsShadePlotType.ShadePlotType = PlotSettingsShadePlotType.Hidden;
                    break;
                case Enum_Type_ShadePlotType.渲染:
                    gcadPlotSettingsShadePlotType.ShadePlotType = PlotSettingsShadePlotType.Rendered;
                    break;
                case Enum_Type_ShadePlotType.视觉样式:
                    ObjectId objectId = GetVisualStyleId(VSeffectName);
                    if (objectId == ObjectId.Null)
                    {
                        gcadPlotSettingsShadePlotType.ShadePlotType = PlotSettingsShadePlotType.AsDisplayed;


                    }
                    else
                    {
                        gcadPlotSettingsShadePlotType.ShadePlotType = PlotSettingsShadePlotType.VisualStyle;
                        gcadPlotSettingsShadePlotType.StyleId = objectId;
                    }

                    break;
                default:
                    gcadPlotSettingsShadePlotType.ShadePlotType = PlotSettingsShadePlotType.AsDisplayed;
                    break;
            }



            return gcadPlotSettingsShadePlotType;
        }

        /// <summary>
        /// Searches the working database, not a passed document, inside its own transaction; yields
        /// ObjectId.Null for an empty name or one not in the dictionary.
        /// </summary>
        private ObjectId GetVisualStyleId(string vsName)
        {



            if (string.IsNullOrEmpty(vsName))
            {
                return ObjectId.Null;
            }



            var workingDatabase = HostApplicationServices.WorkingDatabase;

            using (var transaction = workingDatabase.TransactionManager.StartTransaction())
            {
                var dBDictionary = (DBDictionary)transaction.GetObject(workingDatabase.VisualStyleDictionaryId, OpenMode.ForRead);

                if (dBDictionary.Contains(vsName))
                {
                    return dBDictionary.GetAt(vsName);
                }

                transaction.Commit();
            }

            return ObjectId.Null;




        }
    }
    public class PlotEndStrategy : IEndPlotStrategy
    {
        /// <summary>
        /// Both arguments must be the dialog and engine made for this run; they are disposed here
        /// and cannot be used afterwards.
        /// </summary>
        public void EndPlot(object plotProgressDialog, object oPlotEngine, int iFileTotalCount)
        {
            PlotProgressDialog plotProgress = (PlotProgressDialog)plotProgressDialog;
            PlotEngine currentEngine = (PlotEngine)oPlotEngine;
            // The sheet is ended before the plot, and the plot before the dialog is hidden and
            // disposed; this keeps the same nesting as the begin calls in the dialog strategy.
            // The engine of the run is released with the dialog.
            plotProgress.OnEndSheet();
            plotProgress.PlotProgressPos = iFileTotalCount;
            plotProgress.OnEndPlot();
            plotProgress.IsVisible = false;
            plotProgress.Dispose();
            currentEngine.Dispose();
        }
    }
    public class LayoutStrategy : IGetLayoutStrategy
    {
        /// <summary>
        /// Opens the layout the layout manager marks as current, read-only through the caller's
        /// transaction, which must stay open while the layout is used.
        /// </summary>
        public object GetLayout(object oTrans)
        {
            try
            {
                var trans = oTrans as ZwSoft.ZwCAD.DatabaseServices.Transaction;
                var layoutManager = LayoutManager.Current;
                return trans.GetObject(layoutManager.GetLayoutId(layoutManager.CurrentLayout), OpenMode.ForRead) as Layout;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
    public class PlotInfoStrategy : IGetPlotInfoStragtegy
    {
        public object GetPlotInfo(object oLayout)
        {
            Layout layout = oLayout as Layout;


            // Only the layout id is set here; the executor attaches the settings as overrides
            // later, before validation.
            PlotInfo plotInfo = new PlotInfo
            {
                Layout = layout.ObjectId
            };


            return plotInfo;
        }
    }
    public class PlotInfoValidatorStrategy : IGetPlotInfoValidatorStragtgy
    {
        public object GetPlotInfoValidator(object oPlotInfo)
        {
            PlotInfo plotInfo = (PlotInfo)oPlotInfo;

            PlotInfoValidator plotInfoValidator = new PlotInfoValidator();
            // Media matching is switched on before Validate, so the requested media is matched
            // against the device's media during validation.
            plotInfoValidator.MediaMatchingPolicy = MatchingPolicy.MatchEnabled;

            plotInfoValidator.Validate(plotInfo);

            return plotInfoValidator;


        }
    }
    public class PlotProgressDialogStrategy : IGetPlotProgressDialogStrategy
    {




        public object GetPlotProgressDialog(string DwgName, int d_countFile)
        {
            PlotProgressDialog plotProgress = new PlotProgressDialog(false, 1, true);
            plotProgress.set_PlotMsgString(PlotMessageIndex.Cancel, "取消任务");

            plotProgress.set_PlotMsgString(PlotMessageIndex.CancelJob, "取消任务");
            plotProgress.set_PlotMsgString(PlotMessageIndex.StatusTitle, DwgName);
            // Both bars run from 0 to 100, and the executor sets the sheet bar as a percent per
            // frame; the plot and first sheet begun here stay open until the end strategy closes
            // them.
            plotProgress.LowerPlotProgressRange = 0;
            plotProgress.UpperPlotProgressRange = 100;
            plotProgress.OnBeginPlot();
            plotProgress.IsVisible = true;

            plotProgress.OnBeginSheet();
            plotProgress.LowerSheetProgressRange = 0;
            plotProgress.UpperSheetProgressRange = 100;
            plotProgress.SheetProgressPos = 0;
            return plotProgress;
        }





    }
    public class PlotSettingStrategy : IGetPlotSettingStragtegy
    {
        public object GetPlotSetting(object oLayout)
        {
            Layout layout = (Layout)oLayout;

            // A new settings object of the layout's model or paper type receives a copy of the
            // layout's settings, so the executor can change device and units without editing the
            // layout itself.
            PlotSettings plotSettings = new PlotSettings(layout.ModelType);


            plotSettings.CopyFrom(layout);

            return plotSettings;

        }
    }

}
