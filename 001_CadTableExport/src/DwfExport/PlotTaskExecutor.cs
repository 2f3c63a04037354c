/*
 * Plots a list of drawing frames from the open document one at a time, each to its own file,
 * through a publish engine and the strategy objects held by the base class's plot strategy. Both
 * the blocking path and the async path lock the document and keep one transaction open for the
 * whole run. For each frame they zoom to it, fetch the current layout, build and validate plot
 * info and settings, and let the PDF generation strategy work between BeginPlot and EndPlot. A
 * shared singleton shut flag is checked before each frame and ends the run, while an error in one
 * frame is logged and the loop moves on.
 */
using CadTableExport;
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.Cad.CadExtensionMethods;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Design;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.PlottingServices;


namespace DwfExport
{
    /// <summary>
    /// Implements the base plotter's run methods; the strategy passed to the constructor supplies
    /// the layout, settings, validators, progress dialog, file generation and end steps.
    /// </summary>
    public class PlotTaskExecutor : CadPlotter
    {
        public PlotTaskExecutor(EplotPlugin_Cad_Core.Common.PlotStrategy pPlotStrategy) : base(pPlotStrategy)
        {
        }
        /// <summary>
        /// Returns how many frames were plotted; a frame whose generation failed is not counted,
        /// and the loop stops early once the shared shut flag is set.
        /// </summary>
        public override int ExecutePlotTask(List<PlotFrameInfo> ListPlotFrame, object CurrentDocument, string Caption = "(1-1)")
        {
            // Rises only after file generation returns without an exception, so it can end lower
            // than the frame count.
            int iPlotDwgCount = 0;
            Document docCurrent = CurrentDocument as ZwSoft.ZwCAD.ApplicationServices.Document;
            ZwSoft.ZwCAD.DatabaseServices.Database db = docCurrent.Database;
            // The lock and transaction span all frames: every frame's layout is read through this
            // transaction, which is committed only after the end strategy has run.
            using (docCurrent.LockDocument())
            using (ZwSoft.ZwCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction())
            {
                OnGetPlotFrameFormDwgComplete?.Invoke(ListPlotFrame);
                PlotProgressDialog plotProgress = (PlotProgressDialog)plotStrategy.PlotProgressDialogStrategy.GetPlotProgressDialog(GetCurrentDocumentName() + ".dwg " + Caption, ListPlotFrame.Count);
                // Kept in the inherited property and shared by every frame; each frame begins and
                // ends a plot on it, but only the end strategy after the loop releases it.
                PublishEngine = PlotFactory.CreatePublishEngine();
                for (int i = 0; i < ListPlotFrame.Count; i++)
                {
                    #region 打印的PDF有顶层元素


                    PlotFrameInfo plotFrameInfo = ListPlotFrame[i];

                    // A cancel in the dialog is turned into the shared shut flag, so the check
                    // below covers both a dialog cancel and a flag set elsewhere; nothing in this
                    // method clears it.
                    if (plotProgress.IsPlotCancelled || plotProgress.IsSheetCancelled)
                    {
                        Singleton<ExportTaskShut>.Instance.TaskShut = true;
                    }

                    if (Singleton<ExportTaskShut>.Instance.TaskShut)
                    {
                        OnExecuteCancel?.Invoke(GetCurrentDocumentFullName());
                        break;
                    }

                    // These preparation calls sit outside the try below, so an exception from them
                    // is not caught here and leaves the method before the end strategy and the
                    // commit run.
                    base.LookAt(plotFrameInfo.PlotFrame);

                    Layout layout = (Layout)plotStrategy.LayoutStrategy.GetLayout(trans);

                    PlotInfo plotInfo = (PlotInfo)plotStrategy.PlotInfoStragtegy.GetPlotInfo(layout);

                    PlotSettings plotSettings = (PlotSettings)plotStrategy.PlotSettingStragtegy.GetPlotSetting(layout);

                    // The converted frame is passed on as an untyped object for the validator
                    // strategy to use.
                    object objLocalPointToWorldPoint = base.LocalPointToWorldPoint(plotFrameInfo.PlotFrame);
                    PlotSettingsValidator plotSettingsValidator = (PlotSettingsValidator)plotStrategy.PlotSettingValidatorStragtegy.GetPlotSettingValidator(plotSettings, objLocalPointToWorldPoint, plotFrameInfo);

                    try
                    {

                        // Device and media name come from each frame, so the frames of one run can
                        // go to different plotters or paper sizes.
                        plotSettingsValidator.SetPlotConfigurationName(plotSettings, plotFrameInfo.RealPlotterName, plotFrameInfo.RealPlotterPlotSize);

                        plotSettingsValidator.SetPlotPaperUnits(plotSettings, PlotPaperUnit.Millimeters);
                        // The settings are attached as overrides before the info validator runs on
                        // this plot info.
                        plotInfo.OverrideSettings = plotSettings;
                        plotStrategy.PlotInfoValidatorStragtgy.GetPlotInfoValidator(plotInfo);




                        OnExecuteStart?.Invoke(new PlotPdfProgressData(plotFrameInfo.FileSavePath, ListPlotFrame.Count, i));

                        string dwgName = docCurrent.Name;

                        // The progress dialog is handed to the engine here; the async path passes
                        // null instead.
                        PublishEngine.BeginPlot(plotProgress, null);

                        // A failure while making the PDF ends the plot and goes to the outer catch,
                        // so the frame is neither counted nor reported as ended.
                        try
                        {
                            using (PlotPageInfo plotPageInfo = new PlotPageInfo())
                            {
                                plotStrategy.UpdatePlotProgressStrategy.UpdatePlotProgress(plotProgress, ListPlotFrame.Count, i);

                                //生成PDF文件
                                plotStrategy.PdfGenerationStrategy.FileGeneration(PublishEngine, plotInfo, plotPageInfo, dwgName, plotFrameInfo.FileSavePath);


                                // Overall percent after this frame, e.g. i = 1 of 3 frames gives
                                // (2.0 / 3) * 100 = 66.67, cast down to 66; the last frame always
                                // gives 100.
                                int pos = (int)((i + 1.0) / ListPlotFrame.Count * 100);

                                plotProgress.SheetProgressPos = pos;
                            }
                        }
                        catch
                        {
                            PublishEngine.EndPlot(null);
                            throw;
                        }

                        iPlotDwgCount++;

                        OnExportPdfEnd?.Invoke(new PlotPdfProgressData(plotFrameInfo.FileSavePath, ListPlotFrame.Count, i));

                        PublishEngine.EndPlot(null);


                    }
                    catch (Exception ex)
                    {
                        // Only the message is logged; the loop goes on with the next frame, and no
                        // end event is raised for the failed one.
                        Singleton<Logger>.Instance.Error(ex.Message);
                    }

                    #endregion



                }


                // Runs also when the loop broke on a cancel or the list was empty, so the dialog
                // is closed and the engine released in every case that reaches here.
                plotStrategy.EndPlotStrategy.EndPlot(plotProgress, PublishEngine, ListPlotFrame.Count);

                trans.Commit();
            }
            return iPlotDwgCount;
        }


        /// <summary>
        /// The caption is not used; this only runs the async path, which shows no dialog of its
        /// own.
        /// </summary>
        public override async Task ExecutePlotTaskAsyncWithDefaultProgress(List<PlotFrameInfo> ListPlotFrame, object CurrentDocument, string Caption = "(1-1)")
        {

            await ExecutePlotTaskAsync(ListPlotFrame, CurrentDocument);
        }



        /// <summary>
        /// Reports through the async callbacks instead of a dialog: start before the first frame,
        /// an update after every frame with percent, frame index, elapsed milliseconds and success
        /// flag, and complete after the loop.
        /// </summary>
        public override async Task ExecutePlotTaskAsync(List<PlotFrameInfo> ListPlotFrame, object CurrentDocument)
        {
            Document docCurrent = CurrentDocument as Document;
            Database db = docCurrent.Database;
            using (docCurrent.LockDocument())
            using (ZwSoft.ZwCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction())
            {
                OnGetPlotFrameFormDwgComplete?.Invoke(ListPlotFrame);

                PublishEngine = PlotFactory.CreatePublishEngine();

                if (OnExecuteTaskStartAsync != null)
                {
                    await OnExecuteTaskStartAsync();
                }
                // Counts attempted frames, not successful ones, so the percent below advances even
                // when a frame fails.
                int iDwg_Pdf_Progress = 0;
                for (int i = 0; i < ListPlotFrame.Count; i++)
                {
                    PlotFrameInfo plotFrameInfo = ListPlotFrame[i];
                    #region 打印的PDF有顶层元素

                    if (Singleton<ExportTaskShut>.Instance.TaskShut)
                    {
                        OnExecuteCancel?.Invoke(GetCurrentDocumentFullName());
                        break;
                    }


                    // Zooming, fetching the layout and converting the frame run on the UI thread
                    // through the invoker; when no invoker is set, these steps are skipped and
                    // layout and extents keep their initial null and default values.
                    if (AbstractPlotter.InvokeUiThreadAction != null)
                    {
                        AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() => { LookAt(plotFrameInfo.PlotFrame); });

                    }


                    Layout layout = null;

                    if (AbstractPlotter.InvokeUiThreadAction != null)
                    {
                        AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() => { layout = (Layout)plotStrategy.LayoutStrategy.GetLayout(trans); });

                    }

                    PlotInfo plotInfo = (PlotInfo)plotStrategy.PlotInfoStragtegy.GetPlotInfo(layout);

                    PlotSettings plotSettings = (PlotSettings)plotStrategy.PlotSettingStragtegy.GetPlotSetting(layout);

                    Extents2d extents2d = default;

                    if (AbstractPlotter.InvokeUiThreadAction != null)
                    {
                        AbstractPlotter.InvokeUiThreadAction.InvokeOnUIThread(() => { extents2d = (Extents2d)LocalPointToWorldPoint(plotFrameInfo.PlotFrame); });

                    }

                    PlotSettingsValidator plotSettingsValidator = (PlotSettingsValidator)plotStrategy.PlotSettingValidatorStragtegy.GetPlotSettingValidator(plotSettings, extents2d, plotFrameInfo);

                    // Timing covers setup, generation and EndPlot, up to the progress computation,
                    // and includes a frame whose attempt failed.
                    Stopwatch watch = Stopwatch.StartNew();

                    // Stays false if any step in the try throws, and is passed as is to the update
                    // callback.
                    bool result = false;


                    try
                    {
                        plotSettingsValidator.SetPlotConfigurationName(plotSettings, plotFrameInfo.RealPlotterName, plotFrameInfo.RealPlotterPlotSize);

                        plotSettingsValidator.SetPlotPaperUnits(plotSettings, PlotPaperUnit.Millimeters);
                        plotInfo.OverrideSettings = plotSettings;
                        plotStrategy.PlotInfoValidatorStragtgy.GetPlotInfoValidator(plotInfo);


                        OnExecuteStart?.Invoke(new PlotPdfProgressData(plotFrameInfo.FileSavePath, ListPlotFrame.Count, i));

                        string dwgName = docCurrent.Name;

                        PublishEngine.BeginPlot(null, null);

                        try
                        {
                            using (PlotPageInfo plotPageInfo = new PlotPageInfo())
                            {
                                //生成PDF文件
                                await plotStrategy.PdfGenerationStrategy.FileGenerationAsync(PublishEngine, plotInfo, plotPageInfo, dwgName, plotFrameInfo.FileSavePath);
                            }
                        }
                        catch
                        {
                            PublishEngine.EndPlot(null);
                            throw;
                        }

                        // Reached only when setup, validation and PDF generation succeeded.
                        result = true;


                        OnExportPdfEnd?.Invoke(new PlotPdfProgressData(plotFrameInfo.FileSavePath, ListPlotFrame.Count, i));

                        PublishEngine.EndPlot(null);

                    }
                    catch (Exception ex)
                    {
                        Singleton<Logger>.Instance.Error(ex.Message);
                    }

                    iDwg_Pdf_Progress++;
                    // E.g. the 3rd of 4 frames gives 3 / 4.0 * 100 = 75.
                    var pos = (int)((iDwg_Pdf_Progress / (double)ListPlotFrame.Count) * 100.0);

                    watch.Stop();

                    var milliseconds = (int)watch.Elapsed.TotalMilliseconds;




                    if (OnExecuteTaskUpdateAsync != null)
                    {
                        // The frame's own Index is reported, not the loop position i.
                        await OnExecuteTaskUpdateAsync(pos, plotFrameInfo.Index, milliseconds, result);
                    }

                    #endregion

                }
                // No end strategy runs on this path, so the engine is released here.
                PublishEngine.Dispose();
                if (OnExecuteTaskCompleteAsync != null)
                {
                    await OnExecuteTaskCompleteAsync();
                }

                // Committed only after the completion callback has been awaited.
                trans.Commit();
            }
        }



        /// <summary>
        /// Returns a fixed label naming this plotter's mode.
        /// </summary>
        public override string GetPlotterMode()
        {
            return "打印机";
        }


    }
}
