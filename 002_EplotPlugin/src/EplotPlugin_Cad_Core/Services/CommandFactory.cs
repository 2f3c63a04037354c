using System;
using System.Threading;
using System.Threading.Tasks;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.DataClass;

namespace EplotPlugin_Cad_Core
{
    public abstract class CommandFactory
    {
        public virtual void EplotImportXlsxToTable()
        {
        }

        public virtual void EplotExportXlsxFromTable()
        {
        }

        public virtual void EplotExportXlsxFromGraphics()
        {
        }

        public virtual void EplotOpenHomePage()
        {
        }

        public virtual void EplotOpenUserCenter()
        {
        }

        public virtual void EplotOpenBatchPrint()
        {
        }

        public virtual void EplotOpenWorkspace()
        {
        }

        public virtual void EplotOpenConfigSettings()
        {
        }

        public virtual void EplotOpenSinglePlot()
        {
        }

        public virtual void EplotOpenSinglePlot(PrintEntrySource entrySource)
        {
        }

        public virtual void EplotOpenSingleDWGSplit()
        {
        }

        public virtual void EplotOpenDwgMerge()
        {
        }

        public virtual void EplotPlotSelectedEntity()
        {
        }

        public virtual void EplotOpenSingleRealPrint()
        {
        }

        public virtual void EplotAILispAssistant()
        {
        }

        public virtual void EplotOpenToolbox()
        {
        }

        public virtual Task<ToolboxExecutionResult> EplotExecuteToolboxAsync(ToolboxExecutionImplementation execution, string imageToolUrl,
            string supportedModels, string model, string sessionId, int timeoutMilliseconds, Action<string> statusChanged,
            CancellationToken cancellationToken)
        {
            return Task.FromResult<ToolboxExecutionResult>(null);
        }

        public virtual Task<ToolboxExecutionResult> EplotExecuteToolboxRpcAsync(ToolboxExecutionImplementation execution, string imageToolUrl,
            string supportedModels, string model, string sessionId, int timeoutMilliseconds, Action<string> statusChanged,
            Action<LispExecutionEvent> eventObserved, CancellationToken cancellationToken)
        {
            return Task.FromResult<ToolboxExecutionResult>(null);
        }

        public virtual string GetActiveDocumentKey()
        {
            return string.Empty;
        }

        public virtual Task<string> EplotSaveToolboxExportAsync(ToolboxExportFile export, CancellationToken cancellationToken)
        {
            return Task.FromResult<string>(null);
        }

        public virtual void EplotHelp()
        {
        }

        public virtual void EplotAbout()
        {
        }

        public virtual void EplotFeedbacks()
        {
        }

        public virtual void EplotDirectoryTemplateConfigWindow()
        {
        }

        public virtual void EplotDirectoryGenerateWindow()
        {
        }

        public virtual bool ValidateMdiActiveDocument()
        {
            return false;
        }

        public virtual void EplotAICommand_PrintCurrentPdf()
        {
        }

        public virtual void EplotAICommand_PrintCurrentDwf()
        {
        }

        public virtual void EplotAICommand_PrintCurrentReal()
        {
        }

        public virtual void EplotAICommand_PrintSelectionPdf()
        {
        }

        public virtual void EplotAICommand_PrintSelectionDwf()
        {
        }

        public virtual void EplotAICommand_PrintSelectionReal()
        {
        }

        public virtual void EplotAICommand_PrintBatchPdf()
        {
        }

        public virtual void EplotAICommand_PrintBatchDwf()
        {
        }
    }
}
