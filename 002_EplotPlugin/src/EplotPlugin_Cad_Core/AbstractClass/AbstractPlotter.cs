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
        public static IInvokeUiThreadAction InvokeUiThreadAction { get; set; }

        protected PlotStrategy plotStrategy;

        public AbstractFactory Factory { get; set; }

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

        private static NotImplementedException Cad()
        {
            return new NotImplementedException("overridden by the CAD-side plotter");
        }

        public virtual void Init()
        {
            Singleton<ExportTaskShut>.Instance.TaskShut = false;
        }

        public virtual void ReloadWithPrintCachingPapers()
        {
        }

        public PaperFrame FindBestMatchPaper(PlotFrame plotFrame)
        {
            double ratio = plotFrame.AspectRatio();
            PaperFrame best = null;
            bool turned = false;
            double bestDiff = double.MaxValue;
            double bestSizeDiff = double.MaxValue;
            foreach (PaperFrame paper in GetDeviceRecordPaperFrameDic().Values)
            {
                double straight = Math.Abs(paper.AspectRatio() - ratio);
                double rotated = Math.Abs(1 / paper.AspectRatio() - ratio);
                double diff = Math.Min(straight, rotated);
                double sizeDiff = Math.Abs(Math.Max(paper.Width, paper.Height) - Math.Max(plotFrame.Width, plotFrame.Height));
                if (diff < bestDiff - 1e-9 || (diff <= bestDiff + 1e-9 && sizeDiff < bestSizeDiff))
                {
                    best = paper;
                    turned = rotated < straight;
                    bestDiff = diff;
                    bestSizeDiff = sizeDiff;
                }
            }
            if (best == null)
            {
                throw new InvalidOperationException("打印设备 " + GetDeviceName() + " 没有可用的图纸。");
            }
            plotFrame.PaperFrame = new PaperFrame(best.Width, best.Height, best.Padding, best.Id, best.LocalName) { IsWidthHightReverse = turned };
            return plotFrame.PaperFrame;
        }

        public string SplitedDwgsOutputFolderString()
        {
            return Guid.NewGuid().ToString("N");
        }

        public void DeleteAllBAKFiles(string folder)
        {
            foreach (string file in Directory.GetFiles(folder, "*.bak"))
            {
                File.Delete(file);
            }
        }

        public virtual void AddCustomPaper(List<PaperFrame>? papers) => throw Cad();
        public virtual object OpenDwg(ExportInfo exportInfo) => throw Cad();
        public virtual object OpenDwg(string filePath) => throw Cad();
        public virtual bool OpenDwgFileToMdiActiveDocument(string FilePath) => throw Cad();
        public virtual void CloseDwgDocument(string filePath) => throw Cad();
        public virtual int MdiActiveDocumentCustomPlotPDFWithEditorTitle(List<PlotFrameInfo> frames, string title) => throw Cad();
        public virtual void CloseDwg(object document) => throw Cad();
        public virtual string GetDeviceName() => throw Cad();
        public virtual string GetDevicePaperMediaNames(PlotFrame plotFrame) => FindBestMatchPaper(plotFrame).Id;
        public virtual Dictionary<string, PaperFrame> GetDeviceRecordPaperFrameDic() => throw Cad();
        public virtual List<PlotFrame> GetPlotFrameFormDwg(object document) => throw Cad();
        public virtual void RemoveCustomPaper() => throw Cad();
        public virtual void ResetPlotter() => Init();
        public virtual void ExportActiveDocument() => throw Cad();
        public virtual List<PlotFrame> GetPlotFrameFormActiveDocument() => throw Cad();
        public virtual object GetCurrentMdiActiveDocument() => throw Cad();
        public virtual int MdiActiveDocumentCustomPlotPDF(List<PlotFrameInfo> frames) => throw Cad();
        public virtual string GetCurrentDocumentFullName() => throw Cad();
        public virtual string GetCurrentDocumentName() => throw Cad();
        public virtual void LookAt(PlotFrame plotFrame) => throw Cad();
        public virtual List<PlotFrame> GetPlotFrameFormSelectObjectIds(object objectIds) => throw Cad();
        public virtual SelectObjectIdsData GetSelectObjectIds(string prompt = "", bool crossing = true) => throw Cad();
        public virtual void ResetEditorState() => throw Cad();
        public virtual object GetObjectIdsInRectangle(PlotFrame plotFrame, bool crossing = false) => throw Cad();
        public virtual string GetTextFromObjectId(List<TextWorldPositionData> textData, bool sortByXFirst = false) => throw Cad();
        public virtual List<TextWorldPositionData> GetTextObjectIdsInRectangle(PlotFrame plotFrame, bool crossing = false) => throw Cad();
        public virtual List<string> GetPlotStyleSheetList() => throw Cad();
        public virtual GetFrameNameAndNoHeadlessResultData GetFrameNameAndNoHeadless() => throw Cad();
        public virtual void RefreshPaperLibsList() => throw Cad();
        public virtual string GetCurrentPlotSpace() => throw Cad();
        public virtual List<string> GetAllLayoutNames() => throw Cad();
        public virtual void SwitchSpace(string layoutName) => throw Cad();
        public virtual string GetCurrentLayoutName() => throw Cad();
        public virtual string GetOutPutFileExtension() => "pdf";
        public virtual List<string> GetAllPlotterNames(bool includePc5 = false) => throw Cad();
        public virtual PlotterContent GetPlotterContent(string plotterName) => throw Cad();
        public virtual List<string> GetAllLayerNames() => throw Cad();
        public virtual Dictionary<string, string> GetBlockAttributesInPlotFrame(PlotFrame plotFrame) => throw Cad();
        public virtual Task<List<PlotFrame>> GetPlotFrameFormActiveDocumentAsync() => throw Cad();
        public virtual Task<List<PlotFrame>> GetPlotFrameFormSelectObjectIdsAsync(object objectIds) => throw Cad();
        public virtual int ExecutePlotTask(List<PlotFrameInfo> frames, object document, string title = "(1-1)") => throw Cad();
        public virtual Task ExecutePlotTaskAsync(List<PlotFrameInfo> frames, object document) => throw Cad();
        public virtual Task ExecutePlotTaskAsyncWithDefaultProgress(List<PlotFrameInfo> frames, object document, string progressTitle = "(1-1)") => throw Cad();
        public virtual Task ExecuteSinglePlotTaskAsync(PlotFrameInfo frameInfo, object document) => throw Cad();
        public virtual PreviewPlotResult ExecutePlotPreviewSync(List<PlotFrameInfo> frames, object document, object previewOptions) => throw Cad();
        public virtual object LocalPointToWorldPoint(PlotFrame plotFrame) => throw Cad();
        public virtual nint GetCadMainWindowHandle() => throw Cad();
        public virtual string GetPlotterMode() => throw Cad();
        public virtual SelectObjectIdsData? GetSelectObjectIdsFromSelections(object? filter = null, string prompt = "", bool crossing = true) => throw Cad();
        public virtual Task ExecuteSplitTaskAsync(List<PlotFrameInfo> frames, object document) => throw Cad();
        public virtual void ZoomAllToViewport() => throw Cad();
        public virtual Task MergeDwgsAsync(List<MergeFile> files, string outputPath) => throw Cad();
        public virtual Task<List<PlotFrame>> GetPlotFrameFormDwgAsync(object document) => throw Cad();
        public virtual void ClearPrivewDebugLayer() => throw Cad();
        public virtual void DrawNumberPlotFramesOnLayer(PlotFrame plotFrame, string layerNumberStr) => throw Cad();
        public virtual void RefreshCadView(bool isRegen = false) => throw Cad();
        public virtual List<ShadePlotBusinessModel> GetShadePlotList() => throw Cad();
    }
}
