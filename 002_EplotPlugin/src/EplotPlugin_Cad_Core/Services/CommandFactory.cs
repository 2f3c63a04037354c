/*
 * Abstract entry points a host plugin implements for each Eplot command. They cover opening
 * windows for plotting, splitting, merging, settings and help, spreadsheet import and export with
 * tables, AI print commands, and toolbox executions. Most are void and take no arguments. The
 * toolbox calls are asynchronous and take a model, session, timeout, status callback and
 * cancellation token; the RPC variant also reports each LispExecutionEvent it observes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.DataClass;

namespace EplotPlugin_Cad_Core
{
    public abstract class CommandFactory
    {
        public abstract void EplotImportXlsxToTable();

        public abstract void EplotExportXlsxFromTable();

        public abstract void EplotExportXlsxFromGraphics();

        public abstract void EplotOpenHomePage();

        public abstract void EplotOpenUserCenter();

        public abstract void EplotOpenBatchPrint();

        public abstract void EplotOpenWorkspace();

        public abstract void EplotOpenConfigSettings();

        public abstract void EplotOpenSinglePlot();

        /// <summary>
        /// Overload of EplotOpenSinglePlot that also takes a PrintEntrySource.
        /// </summary>
        public abstract void EplotOpenSinglePlot(PrintEntrySource entrySource);

        public abstract void EplotOpenSingleDWGSplit();

        public abstract void EplotOpenDwgMerge();

        public abstract void EplotPlotSelectedEntity();

        public abstract void EplotOpenSingleRealPrint();

        public abstract void EplotAILispAssistant();

        public abstract void EplotOpenToolbox();

        /// <summary>
        /// Takes both a timeout and a CancellationToken, so an execution can end either way;
        /// statusChanged receives text updates.
        /// </summary>
        public abstract Task<ToolboxExecutionResult> EplotExecuteToolboxAsync(ToolboxExecutionImplementation execution, string imageToolUrl,
            string supportedModels, string model, string sessionId, int timeoutMilliseconds, Action<string> statusChanged,
            CancellationToken cancellationToken);

        public abstract Task<ToolboxExecutionResult> EplotExecuteToolboxRpcAsync(ToolboxExecutionImplementation execution, string imageToolUrl,
            string supportedModels, string model, string sessionId, int timeoutMilliseconds, Action<string> statusChanged,
            Action<LispExecutionEvent> eventObserved, CancellationToken cancellationToken);

        public abstract string GetActiveDocumentKey();

        public abstract Task<string> EplotSaveToolboxExportAsync(ToolboxExportFile export, CancellationToken cancellationToken);

        public abstract void EplotHelp();

        public abstract void EplotAbout();

        public abstract void EplotFeedbacks();

        public abstract void EplotDirectoryTemplateConfigWindow();

        public abstract void EplotDirectoryGenerateWindow();

        /// <summary>
        /// Returns a bool for the caller to check.
        /// </summary>
        public abstract bool ValidateMdiActiveDocument();

        /// <summary>
        /// The AI print commands cover current and selection for PDF, DWF and real printing, while
        /// batch has only PDF and DWF variants.
        /// </summary>
        public abstract void EplotAICommand_PrintCurrentPdf();

        public abstract void EplotAICommand_PrintCurrentDwf();

        public abstract void EplotAICommand_PrintCurrentReal();

        public abstract void EplotAICommand_PrintSelectionPdf();

        public abstract void EplotAICommand_PrintSelectionDwf();

        public abstract void EplotAICommand_PrintSelectionReal();

        public abstract void EplotAICommand_PrintBatchPdf();

        public abstract void EplotAICommand_PrintBatchDwf();
    }
}
