/*
 * Exports drawing frames to DWF files through the CAD publish engine, either as a batch or one
 * frame at a time. Each method locks the document and opens one transaction. For each frame it
 * moves the view to the frame, gets layout, plot info and settings from the plot strategy, and
 * applies the DWF device and paper size in millimetres. It then runs one BeginPlot/EndPlot pair
 * around the strategy's file generation. The batch loops stop when the shared ExportTaskShut flag
 * is set, and they log a failing frame and carry on with the next one.
 */
namespace DwfExport
{
    using CadTableExport;
    using EplotPlugin_Cad_Core.AbstractClass;
    using EplotPlugin_Cad_Core.Common;
    using EplotPlugin_Cad_Core.DataClass;
    using EplotPlugin_Cad_Core.Design;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using ZwSoft.ZwCAD.ApplicationServices;
    using ZwSoft.ZwCAD.DatabaseServices;
    using ZwSoft.ZwCAD.PlottingServices;
    /// <summary>
    /// Sends frames to the DWF device; every layout, settings, progress and output step is
    /// delegated to the sub-strategies of plotStrategy.
    /// </summary>
    public class DwfPlotter : CadPlotter
    {
        /// <summary>
        /// The strategy is handed to the base class; all four plot methods below read their steps
        /// from plotStrategy.
        /// </summary>
        public DwfPlotter(PlotStrategy strategy) : base(strategy)
        {
        }

        /// <summary>
        /// 批处理打印
        /// </summary>
        public override int ExecutePlotTask(List<PlotFrameInfo> plotFrames, object doc, string defaultProgressString = "(1-1)")
        {
            int plottedCount = 0;
            // doc must be a Document: any other object gives null here and the next line throws a
            // NullReferenceException.
            Document curdoc = doc as Document;
            Database database = curdoc.Database;
            // The document stays locked and one transaction stays open for the whole batch; it is
            // committed once, after every frame and the end strategy have run.
            using (curdoc.LockDocument())
            {
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    // Listeners receive the full frame list before any frame is plotted.
                    OnGetPlotFrameFormDwgComplete?.Invoke(plotFrames);
                    // The dialog title joins the current document name, ".dwg " and the progress
                    // text, e.g. "<name>.dwg (1-1)" with the default argument; the dialog is sized
                    // for plotFrames.Count sheets.
                    PlotProgressDialog progressDialog = (PlotProgressDialog)plotStrategy.PlotProgressDialogStrategy.GetPlotProgressDialog(GetCurrentDocumentName() + ".dwg " + defaultProgressString, plotFrames.Count);
                    // PublishEngine is a member shared by all four plot methods, so each call
                    // replaces the engine a previous call left there.
                    PublishEngine = PlotFactory.CreatePublishEngine();
                    for (int i = 0; i < plotFrames.Count; i++)
                    {
                        var plotFrame = plotFrames[i];
                        // Cancelling from the dialog sets the shared ExportTaskShut flag, which
                        // this method only sets and never clears.
                        if (progressDialog.IsPlotCancelled || progressDialog.IsSheetCancelled)
                        {
                            Singleton<ExportTaskShut>.Instance.TaskShut = true;
                        }
                        if (Singleton<ExportTaskShut>.Instance.TaskShut)
                        {
                            OnExecuteCancel?.Invoke(GetCurrentDocumentFullName());
                            break;
                        }
                        // The view is moved to the frame before the layout and plot info are read
                        // for it.
                        LookAt(plotFrame.PlotFrame);
                        Layout layout = (Layout)plotStrategy.LayoutStrategy.GetLayout(transaction);
                        PlotInfo plotInfo = (PlotInfo)plotStrategy.PlotInfoStragtegy.GetPlotInfo(layout);
                        PlotSettings plotSetting = (PlotSettings)plotStrategy.PlotSettingStragtegy.GetPlotSetting(layout);
                        // The frame's local corners are converted to world coordinates and passed
                        // untyped to the validator strategy together with the settings and the
                        // frame.
                        object curExtent = LocalPointToWorldPoint(plotFrame.PlotFrame);
                        PlotSettingsValidator psv = (PlotSettingsValidator)plotStrategy.PlotSettingValidatorStragtegy.GetPlotSettingValidator(plotSetting, curExtent, plotFrame);
                        try
                        {
                            // Selects the "Zcad_DWF_Eplot.pc5" device with the frame's paper size;
                            // the override must be in place on plotInfo before the info validator
                            // strategy runs.
                            psv.SetPlotConfigurationName(plotSetting, GetDeviceName() + ".pc5", plotFrame.Plotsize);//公制
                            psv.SetPlotPaperUnits(plotSetting, PlotPaperUnit.Millimeters);
                            plotInfo.OverrideSettings = plotSetting;
                            plotStrategy.PlotInfoValidatorStragtgy.GetPlotInfoValidator(plotInfo);
                            // Reports the frame's output path, the total count and the zero-based
                            // index before its plot begins.
                            OnExecuteStart?.Invoke(new PlotPdfProgressData(plotFrame.FileSavePath, plotFrames.Count, i));

                            string curdocName = curdoc.Name;
                            // Each frame gets its own BeginPlot/EndPlot pair on the same engine,
                            // with the dialog attached.
                            PublishEngine.BeginPlot(progressDialog, null);
                            try
                            {
                                using (PlotPageInfo info = new PlotPageInfo())
                                {
                                    plotStrategy.UpdatePlotProgressStrategy.UpdatePlotProgress(progressDialog, plotFrames.Count, i);
                                    plotStrategy.PdfGenerationStrategy.FileGeneration(PublishEngine, plotInfo, info, curdocName, plotFrame.FileSavePath);
                                    // Sheet progress is the share of frames handled so far: frame
                                    // index 1 of 4 gives (2 / 4) * 100 = 50.
                                    int sheetProgressPos = (int)(((i + 1) * 1.0 / plotFrames.Count) * 100);
                                    progressDialog.SheetProgressPos = sheetProgressPos;
                                }
                            }
                            catch
                            {
                                // Ends the open plot before the rethrow so that the engine is not
                                // left inside BeginPlot when the next frame starts.
                                PublishEngine.EndPlot(null);
                                throw;
                            }
                            // A failure in file generation ends the plot and goes to the outer
                            // catch, so that frame neither counts nor raises OnExportPdfEnd.
                            plottedCount++;
                            OnExportPdfEnd?.Invoke(new PlotPdfProgressData(plotFrame.FileSavePath, plotFrames.Count, i));
                            PublishEngine.EndPlot(null);
                        }
                        catch (System.Exception ex)
                        {
                            // Only the message is logged; the loop then moves on to the next
                            // frame.
                            Singleton<Logger>.Instance.Error(ex.Message);
                        }
                    }

                    // Runs after a cancel break and also with an empty list, passing the dialog
                    // and engine to the end strategy.
                    plotStrategy.EndPlotStrategy.EndPlot(progressDialog, PublishEngine, plotFrames.Count);

                    transaction.Commit();
                }
            }
            // The count of frames whose file generation succeeded, e.g. 5 frames with one failing
            // give 4, and a cancel after two frames gives 2.
            return plottedCount;
        }

        /// <summary>
        /// 异步批处理打印
        /// </summary>
        public override async Task ExecutePlotTaskAsync(List<PlotFrameInfo> plotFrames, object doc)
        {
            Document curdoc = doc as Document;
            Database database = curdoc.Database;
            using (curdoc.LockDocument())
            {
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    // Unlike the dialog-based methods, this path has no progress dialog;
                    // cancellation comes only from the shared ExportTaskShut flag.
                    OnGetPlotFrameFormDwgComplete?.Invoke(plotFrames);
                    PublishEngine = PlotFactory.CreatePublishEngine();
                    // The start callback is awaited once, before the first frame.
                    if (OnExecuteTaskStartAsync != null)
                        await OnExecuteTaskStartAsync();
                    int completedCount = 0;
                    for (int i = 0; i < plotFrames.Count; i++)
                    {
                        var plotFrame = plotFrames[i];

                        if (Singleton<ExportTaskShut>.Instance.TaskShut)
                        {
                            OnExecuteCancel?.Invoke(GetCurrentDocumentFullName());
                            break;
                        }
                        // If InvokeUiThreadAction is null, none of these actions run: the view
                        // does not move, layout stays null and curExtent keeps its default
                        // Extents2d.
                        InvokeUiThreadAction?.InvokeOnUIThread(() => { LookAt(plotFrame.PlotFrame); });
                        Layout layout = null;
                        InvokeUiThreadAction?.InvokeOnUIThread(() =>
                        {
                            layout = (Layout)plotStrategy.LayoutStrategy.GetLayout(transaction);
                        });
                        PlotInfo plotInfo = (PlotInfo)plotStrategy.PlotInfoStragtegy.GetPlotInfo(layout);
                        PlotSettings plotSetting = (PlotSettings)plotStrategy.PlotSettingStragtegy.GetPlotSetting(layout);
                        Extents2d curExtent = new Extents2d();
                        InvokeUiThreadAction?.InvokeOnUIThread(() =>
                       {
                           curExtent = (Extents2d)LocalPointToWorldPoint(plotFrame.PlotFrame);
                       });
                        PlotSettingsValidator psv = (PlotSettingsValidator)plotStrategy.PlotSettingValidatorStragtegy.GetPlotSettingValidator(plotSetting, curExtent, plotFrame);
                        // The timer starts after setup, so the elapsed time covers configuration,
                        // file generation, OnExportPdfEnd and EndPlot.
                        Stopwatch stopwatch = Stopwatch.StartNew();

                        bool bSucceeded = false;
                        try
                        {
                            psv.SetPlotConfigurationName(plotSetting, GetDeviceName() + ".pc5", plotFrame.Plotsize);//公制
                            psv.SetPlotPaperUnits(plotSetting, PlotPaperUnit.Millimeters);
                            plotInfo.OverrideSettings = plotSetting;
                            plotStrategy.PlotInfoValidatorStragtgy.GetPlotInfoValidator(plotInfo);

                            OnExecuteStart?.Invoke(new PlotPdfProgressData(plotFrame.FileSavePath, plotFrames.Count, i));
                            string curdocName = curdoc.Name;
                            // No progress dialog is attached to the engine on this path.
                            PublishEngine.BeginPlot(null, null);
                            try
                            {
                                using (PlotPageInfo info = new PlotPageInfo())
                                {
                                    plotStrategy.PdfGenerationStrategy.FileGeneration(PublishEngine, plotInfo, info, curdocName, plotFrame.FileSavePath);
                                }
                            }
                            catch
                            {
                                PublishEngine.EndPlot(null);
                                throw;
                            }
                            // Reached only when file generation succeeded; a failure goes to the
                            // outer catch with the plot ended.
                            bSucceeded = true;

                            OnExportPdfEnd?.Invoke(new PlotPdfProgressData(plotFrame.FileSavePath, plotFrames.Count, i));
                            PublishEngine.EndPlot(null);
                        }
                        catch (System.Exception ex)
                        {
                            Singleton<Logger>.Instance.Error(ex.Message);
                            // A frame that fails before, in or after generation skips
                            // completedCount and the update callback, so nothing is reported for it.
                            continue;
                        }
                        // Only successful frames are counted, so with 4 frames and one failure the
                        // last update reports (3 / 4) * 100 = 75.
                        completedCount++;
                        int progressPercent = (int)((double)completedCount / plotFrames.Count * 100);
                        stopwatch.Stop();
                        int elapsedMilliseconds = (int)stopwatch.Elapsed.TotalMilliseconds;
                        // bSucceeded is always true here, because every failure path continues
                        // above; plotFrame.Index is reported rather than the loop position.
                        if (OnExecuteTaskUpdateAsync != null)
                            await OnExecuteTaskUpdateAsync(progressPercent, plotFrame.Index, elapsedMilliseconds, bSucceeded);
                    }

                    // No end strategy runs on this path, so the engine is released here.
                    PublishEngine.Dispose();
                    // Awaited after the loop, whether it finished or broke on cancel.
                    if (OnExecuteTaskCompleteAsync != null)
                        await OnExecuteTaskCompleteAsync();
                    transaction.Commit();
                }
            }
        }


        /// <summary>
        /// 异步带默认进度条批处理
        /// </summary>
        public override async Task ExecutePlotTaskAsyncWithDefaultProgress(List<PlotFrameInfo> plotFrames, object doc, string defaultProgressString)
        {
            Document curdoc = doc as Document;
            Database database = curdoc.Database;
            using (curdoc.LockDocument())
            {
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    // The dialog title is just defaultProgressString, without the document name
                    // used by ExecutePlotTask.
                    PlotProgressDialog progressDialog = (PlotProgressDialog)plotStrategy.PlotProgressDialogStrategy
                        .GetPlotProgressDialog(defaultProgressString, plotFrames.Count);

                    PublishEngine = PlotFactory.CreatePublishEngine();
                    int completedCount = 0;
                    for (int i = 0; i < plotFrames.Count; i++)
                    {
                        var plotFrame = plotFrames[i];
                        // A cancel here breaks out without raising OnExecuteCancel; this method
                        // also raises none of the frame-list, start or end events.
                        if (progressDialog.IsPlotCancelled || progressDialog.IsSheetCancelled)
                        {
                            Singleton<ExportTaskShut>.Instance.TaskShut = true;
                        }
                        if (Singleton<ExportTaskShut>.Instance.TaskShut)
                        {
                            break;
                        }
                        InvokeUiThreadAction?.InvokeOnUIThread(() =>
                        {
                            LookAt(plotFrame.PlotFrame);
                        });
                        Layout layout = null;
                        InvokeUiThreadAction?.InvokeOnUIThread(() =>
                        {
                            layout = (Layout)plotStrategy.LayoutStrategy.GetLayout(transaction);
                        });
                        PlotInfo plotInfo = (PlotInfo)plotStrategy.PlotInfoStragtegy.GetPlotInfo(layout);
                        PlotSettings plotSetting = (PlotSettings)plotStrategy.PlotSettingStragtegy.GetPlotSetting(layout);
                        Extents2d curExtent = new Extents2d();
                        InvokeUiThreadAction?.InvokeOnUIThread(() =>
                        {
                            curExtent = (Extents2d)LocalPointToWorldPoint(plotFrame.PlotFrame);
                        });
                        PlotSettingsValidator psv = (PlotSettingsValidator)plotStrategy.PlotSettingValidatorStragtegy.GetPlotSettingValidator(plotSetting, curExtent, plotFrame);
                        Stopwatch stopwatch = Stopwatch.StartNew();
                        bool bSucceeded = false;
                        try
                        {
                            psv.SetPlotConfigurationName(plotSetting, GetDeviceName() + ".pc5", plotFrame.Plotsize);//公制
                            psv.SetPlotPaperUnits(plotSetting, PlotPaperUnit.Millimeters);
                            plotInfo.OverrideSettings = plotSetting;
                            plotStrategy.PlotInfoValidatorStragtgy.GetPlotInfoValidator(plotInfo);

                            string curdocName = curdoc.Name;
                            // The dialog is attached to the engine, and update callbacks are
                            // awaited as in ExecutePlotTaskAsync.
                            PublishEngine.BeginPlot(progressDialog, null);
                            try
                            {
                                using (PlotPageInfo info = new PlotPageInfo())
                                {
                                    plotStrategy.UpdatePlotProgressStrategy.UpdatePlotProgress(progressDialog, plotFrames.Count, i);
                                    plotStrategy.PdfGenerationStrategy.FileGeneration(PublishEngine, plotInfo, info, curdocName, plotFrame.FileSavePath);
                                    // Same formula as ExecutePlotTask: frame index 0 of 4 gives
                                    // 25.
                                    int sheetProgressPos = (int)(((i + 1) * 1.0 / plotFrames.Count) * 100);
                                    progressDialog.SheetProgressPos = sheetProgressPos;
                                }
                            }
                            catch
                            {
                                PublishEngine.EndPlot(null);
                                throw;
                            }
                            // Set only after file generation returns; any failure leaves through
                            // the catch below and skips the update for that frame.
                            bSucceeded = true;

                            PublishEngine.EndPlot(null);
                        }
                        catch (System.Exception ex)
                        {
                            Singleton<Logger>.Instance.Error(ex.Message);
                            continue;
                        }
                        completedCount++;
                        // Counts only successful frames: 2 done out of 5 gives 40.
                        int progressPercent = (int)((double)completedCount / plotFrames.Count * 100);
                        stopwatch.Stop();
                        int elapsedMilliseconds = (int)stopwatch.Elapsed.TotalMilliseconds;
                        if (OnExecuteTaskUpdateAsync != null)
                            await OnExecuteTaskUpdateAsync(progressPercent, plotFrame.Index, elapsedMilliseconds, bSucceeded);

                    }

                    // The end strategy receives the engine; the engine is not disposed in this
                    // method.
                    plotStrategy.EndPlotStrategy.EndPlot(progressDialog, PublishEngine, plotFrames.Count);


                    // Committed after the loop, including after a cancel break.
                    transaction.Commit();
                }
            }
        }
        /// <summary>
        /// 异步单次打印
        /// </summary>
        public override async Task ExecuteSinglePlotTaskAsync(PlotFrameInfo plotFrame, object doc)
        {
            // doc must be a Document, as in the batch methods.
            Document curdoc = doc as Document;
            Database database = curdoc.Database;
            using (curdoc.LockDocument())
            {
                using (Transaction transaction = database.TransactionManager.StartTransaction())
                {
                    // A new engine is created for each single export, used for one BeginPlot and
                    // EndPlot pair and disposed afterwards.
                    PublishEngine = PlotFactory.CreatePublishEngine();
                    // Each of these UI-thread steps is skipped when InvokeUiThreadAction is null,
                    // leaving layout null and curExtent at its default.
                    InvokeUiThreadAction?.InvokeOnUIThread(() =>
                    {
                        LookAt(plotFrame.PlotFrame);
                    });
                    Layout layout = null;
                    InvokeUiThreadAction?.InvokeOnUIThread(() =>
                    {
                        layout = (Layout)plotStrategy.LayoutStrategy.GetLayout(transaction);
                    });
                    PlotInfo plotInfo = (PlotInfo)plotStrategy.PlotInfoStragtegy.GetPlotInfo(layout);
                    PlotSettings plotSetting = (PlotSettings)plotStrategy.PlotSettingStragtegy.GetPlotSetting(layout);
                    Extents2d curExtent = new Extents2d();
                    InvokeUiThreadAction?.InvokeOnUIThread(() =>
                   {
                       curExtent = (Extents2d)LocalPointToWorldPoint(plotFrame.PlotFrame);
                   });
                    // The validator is obtained outside the try block, so an exception here is
                    // neither logged nor followed by the finally Dispose.
                    PlotSettingsValidator psv = (PlotSettingsValidator)plotStrategy.PlotSettingValidatorStragtegy.GetPlotSettingValidator(plotSetting, curExtent, plotFrame);
                    try
                    {
                        psv.SetPlotConfigurationName(plotSetting, GetDeviceName() + ".pc5", plotFrame.Plotsize);//公制
                        psv.SetPlotPaperUnits(plotSetting, PlotPaperUnit.Millimeters);
                        plotInfo.OverrideSettings = plotSetting;
                        plotStrategy.PlotInfoValidatorStragtgy.GetPlotInfoValidator(plotInfo);

                        string curdocName = curdoc.Name;
                        // No progress dialog is attached for a single frame.
                        PublishEngine.BeginPlot(null, null);
                        try
                        {
                            using (PlotPageInfo info = new PlotPageInfo())
                            {
                                plotStrategy.PdfGenerationStrategy.FileGeneration(PublishEngine, plotInfo, info, curdocName, plotFrame.FileSavePath);
                            }
                        }
                        catch
                        {
                            PublishEngine.EndPlot(null);
                            throw;
                        }
                        PublishEngine.EndPlot(null);
                    }
                    catch (System.Exception ex)
                    {
                        Singleton<Logger>.Instance.Error(ex.Message);
                        // Unlike the batch loops, a failure is rethrown to the caller after
                        // logging.
                        throw;
                    }
                    finally
                    {
                        // Disposes the engine whether the plot succeeded or threw.
                        PublishEngine.Dispose();
                    }
                    // Waits 10 ms before the commit, while the document lock and transaction are
                    // still held.
                    await Task.Delay(10);


                    // The commit runs only after a successful plot; a failure is logged and
                    // rethrown above.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Supplies the device name that each plot method turns into "Zcad_DWF_Eplot.pc5".
        /// </summary>
        public override string GetDeviceName()
        {
            return "Zcad_DWF_Eplot";
        }

        /// <summary>
        /// Returns the extension without a leading dot.
        /// </summary>
        public override string GetOutPutFileExtension()
        {
            return "dwf";
        }

        /// <summary>
        /// Names the plot mode this plotter handles.
        /// </summary>
        public override string GetPlotterMode()
        {
            return "DWF";
        }
    }
}
