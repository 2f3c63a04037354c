/*
 * Base class for the CAD-specific plotters. It keeps the plot strategy bundle, a factory reference
 * and a set of delegate hooks, and declares the document, frame, paper, layout and plotting
 * operations each subclass implements. The main shared logic is FindBestMatchPaper: it compares a
 * frame with every paper the device reports through GetDeviceRecordPaperFrameDic, then stores the
 * chosen paper and its orientation on the frame. Small helpers for output folder names and
 * backup-file cleanup complete the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EplotPlugin_Cad_Core.Cad.CadExtensionMethods;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Interface;

namespace EplotPlugin_Cad_Core.AbstractClass
{
    public abstract class AbstractPlotter
    {
        /// <summary>
        /// Static, so one instance is shared by every plotter.
        /// </summary>
        public static IInvokeUiThreadAction InvokeUiThreadAction { get; set; }

        /// <summary>
        /// Set only by the strategy constructor; the parameterless constructor leaves it null.
        /// </summary>
        protected PlotStrategy plotStrategy;

        public AbstractFactory Factory { get; set; }

        /// <summary>
        /// These hook fields stay null until assigned; the Func variants returning Task let a
        /// handler be awaited.
        /// </summary>
        public Action<string> OnDwgOpen;
        public Action<string> OnDwgClosed;
        public Action OnAnalysedPlotFrameBegin;
        public Action OnGetPlotFrameStart;
        public Action OnGetPlotFrameEnd;
        public Action<int> OnGetPlotFrameUpdate;
        public Func<Task> OnGetPlotFrameStartAsync;
        public Func<Task> OnGetPlotFrameEndAsync;
        public Func<int, Task> OnGetPlotFrameUpdateAsync;
        public Action<List<PlotFrameInfo>> OnGetPlotFrameFormDwgComplete;
        public Action<string> OnExecuteCancel;
        public Action<PlotPdfProgressData> OnExecuteStart;
        public Action<PlotPdfProgressData> OnExportPdfEnd;
        public Func<Task> OnExecuteTaskStartAsync;
        public Func<int, Task> OnExecuteTaskPreUpdateAsync;
        public Func<int, int, int, bool, Task> OnExecuteTaskUpdateAsync;
        public Func<Task> OnExecuteTaskCompleteAsync;

        protected AbstractPlotter()
        {
        }

        protected AbstractPlotter(PlotStrategy strategy)
        {
            plotStrategy = strategy;
        }

        /// <summary>
        /// Resets TaskShut on the shared ExportTaskShut singleton, so the change is seen by every
        /// user of that instance.
        /// </summary>
        public virtual void Init()
        {
            Singleton<ExportTaskShut>.Instance.TaskShut = false;
        }

        public virtual void ReloadWithPrintCachingPapers()
        {
        }

        /// <summary>
        /// Matches a frame to one of the device's papers in two stages. A paper within 2 % of the
        /// frame's size on both sides, straight or rotated, is taken at once and ends the loop, so
        /// the first such paper wins even over a better ratio seen earlier. Otherwise the smallest
        /// aspect-ratio gap, straight or rotated, wins. A 1000 × 700 frame (ratio 1.4286) fits
        /// neither A0 1189 × 841 (1.4138) nor A1 841 × 594 (1.4158), and A1 wins because its gap of
        /// 0.0128 is below 0.0148.
        /// </summary>
        public PaperFrame FindBestMatchPaper(PlotFrame plotFrame)
        {
            double ratio = plotFrame.AspectRatio();
            PaperFrame best = null;
            bool turned = false;
            double bestDiff = double.MaxValue;
            double bestSizeDiff = double.MaxValue;
            foreach (PaperFrame paper in GetDeviceRecordPaperFrameDic().Values)
            {
                // A frame within 2 % of a paper's size (either way round) takes that paper; others match by ratio.
                bool fits = Near(plotFrame.Width, paper.Width) && Near(plotFrame.Height, paper.Height);
                // A straight fit leaves turned false; a fit only with the sides swapped sets it
                // true.
                if (fits || (Near(plotFrame.Width, paper.Height) && Near(plotFrame.Height, paper.Width)))
                {
                    best = paper;
                    turned = !fits;
                    break;
                }
                double straight = Math.Abs(paper.AspectRatio() - ratio);
                double rotated = Math.Abs(1 / paper.AspectRatio() - ratio);
                double diff = Math.Min(straight, rotated);
                double sizeDiff = Math.Abs(Math.Max(paper.Width, paper.Height) - Math.Max(plotFrame.Width, plotFrame.Height));
                // Gaps within 1e-9 count as equal; then the paper whose long side is closer to the
                // frame's long side wins.
                if (diff < bestDiff - 1e-9 || (diff <= bestDiff + 1e-9 && sizeDiff < bestSizeDiff))
                {
                    best = paper;
                    turned = rotated < straight;
                    bestDiff = diff;
                    bestSizeDiff = sizeDiff;
                }
            }
            // Reached when nothing was chosen, for example when the device lists no papers.
            if (best == null)
            {
                throw new InvalidOperationException("打印设备 " + GetDeviceName() + " 没有可用的图纸。");
            }
            // A new PaperFrame is stored on the frame, so setting IsWidthHightReverse does not
            // touch the device's dictionary entry.
            plotFrame.PaperFrame = new PaperFrame(best.Width, best.Height, best.Padding, best.Id, best.LocalName) { IsWidthHightReverse = turned };
            return plotFrame.PaperFrame;
        }

        /// <summary>
        /// The allowance scales with the paper: for a 420 side, sizes from 411.6 to 428.4 match.
        /// </summary>
        private static bool Near(double size, double paperSize)
        {
            return Math.Abs(size - paperSize) <= 0.02 * paperSize;
        }

        /// <summary>
        /// Returns only a folder name, not a path: a new GUID written as 32 hex digits without
        /// hyphens.
        /// </summary>
        public string SplitedDwgsOutputFolderString()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Deletes .bak files directly in folder; subfolders are not searched.
        /// </summary>
        public void DeleteAllBAKFiles(string folder)
        {
            foreach (string file in Directory.GetFiles(folder, "*.bak"))
            {
                File.Delete(file);
            }
        }

        public abstract void AddCustomPaper(List<PaperFrame>? papers);
        public abstract object OpenDwg(ExportInfo exportInfo);
        public abstract object OpenDwg(string filePath);
        public abstract bool OpenDwgFileToMdiActiveDocument(string FilePath);
        public abstract void CloseDwgDocument(string filePath);
        public abstract bool IsDwgOpen(string filePath);
        public abstract int MdiActiveDocumentCustomPlotPDFWithEditorTitle(List<PlotFrameInfo> frames, string title);
        public abstract void CloseDwg(object document);
        public abstract string GetDeviceName();
        public abstract string GetDevicePaperMediaNames(PlotFrame plotFrame);
        public abstract Dictionary<string, PaperFrame> GetDeviceRecordPaperFrameDic();
        public abstract List<PlotFrame> GetPlotFrameFormDwg(object document);
        public abstract void RemoveCustomPaper();
        public abstract void ResetPlotter();
        public abstract void ExportActiveDocument();
        public abstract List<PlotFrame> GetPlotFrameFormActiveDocument();
        public abstract object GetCurrentMdiActiveDocument();
        public abstract int MdiActiveDocumentCustomPlotPDF(List<PlotFrameInfo> frames);
        public abstract string GetCurrentDocumentFullName();
        public abstract string GetCurrentDocumentName();
        public abstract void LookAt(PlotFrame plotFrame);
        public abstract List<PlotFrame> GetPlotFrameFormSelectObjectIds(object objectIds);
        public abstract SelectObjectIdsData GetSelectObjectIds(string prompt = "", bool crossing = true);
        public abstract void ResetEditorState();
        public abstract object GetObjectIdsInRectangle(PlotFrame plotFrame, bool crossing = false);
        public abstract string GetTextFromObjectId(List<TextWorldPositionData> textData, bool sortByXFirst = false);
        public abstract List<TextWorldPositionData> GetTextObjectIdsInRectangle(PlotFrame plotFrame, bool crossing = false);
        public abstract List<string> GetPlotStyleSheetList();
        public abstract GetFrameNameAndNoHeadlessResultData GetFrameNameAndNoHeadless();
        public abstract void RefreshPaperLibsList();
        public abstract string GetCurrentPlotSpace();
        public abstract List<string> GetAllLayoutNames();
        public abstract void SwitchSpace(string layoutName);
        public abstract string GetCurrentLayoutName();
        public abstract string GetOutPutFileExtension();
        public abstract List<string> GetAllPlotterNames(bool includePc5 = false);
        public abstract PlotterContent GetPlotterContent(string plotterName);
        public abstract List<string> GetAllLayerNames();
        public abstract Dictionary<string, string> GetBlockAttributesInPlotFrame(PlotFrame plotFrame);
        public abstract Task<List<PlotFrame>> GetPlotFrameFormActiveDocumentAsync();
        public abstract Task<List<PlotFrame>> GetPlotFrameFormSelectObjectIdsAsync(object objectIds);
        public abstract int ExecutePlotTask(List<PlotFrameInfo> frames, object document, string title = "(1-1)");
        public abstract Task ExecutePlotTaskAsync(List<PlotFrameInfo> frames, object document);
        public abstract Task ExecutePlotTaskAsyncWithDefaultProgress(List<PlotFrameInfo> frames, object document, string progressTitle = "(1-1)");
        public abstract Task ExecuteSinglePlotTaskAsync(PlotFrameInfo frameInfo, object document);
        public abstract PreviewPlotResult ExecutePlotPreviewSync(List<PlotFrameInfo> frames, object document, object previewOptions);
        public abstract object LocalPointToWorldPoint(PlotFrame plotFrame);
        public abstract nint GetCadMainWindowHandle();
        public abstract string GetPlotterMode();
        public abstract SelectObjectIdsData? GetSelectObjectIdsFromSelections(object? filter = null, string prompt = "", bool crossing = true);
        public abstract Task ExecuteSplitTaskAsync(List<PlotFrameInfo> frames, object document);
        public abstract void ZoomAllToViewport();
        public abstract Task MergeDwgsAsync(List<MergeFile> files, string outputPath);
        public abstract Task<List<PlotFrame>> GetPlotFrameFormDwgAsync(object document);
        public abstract void ClearPrivewDebugLayer();
        public abstract void DrawNumberPlotFramesOnLayer(PlotFrame plotFrame, string layerNumberStr);
        public abstract void RefreshCadView(bool isRegen = false);
        public abstract List<ShadePlotBusinessModel> GetShadePlotList();
    }
}
