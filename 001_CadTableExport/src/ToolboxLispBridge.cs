/*
 * Connects the toolbox's LISP workflow to the active ZwCAD drawing. Workflow calls pass straight
 * to EplotClient, and scripts are started by queuing a (load "...") command string into the active
 * document. Two nested subscription classes turn document events into callbacks for command
 * cancellation and for LISP end, cancel or document close, and each stays attached until disposed.
 * VerifyTrustedFolder hands the script folder to the shared trusted-path helper and logs any
 * failure.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Interface;
using ZwSoft.ZwCAD.ApplicationServices;

namespace CadTableExport
{
    public class ToolboxLispBridge : IAiLispHost, IToolboxLispCancellationObserver, IToolboxLispLifecycleObserver
    {
        public Task<ApiResponse<AutoLispContent>> InvokeWorkflowAsync(string endpoint, string payloadJson, System.Threading.CancellationToken cancellationToken)
        {
            // Pure pass-through: the endpoint, payload and token go to EplotClient unchanged and
            // its task is returned as is.
            return EplotClient.InvokeWorkflowAsync(endpoint, payloadJson, cancellationToken);
        }

        public Task SendLispToCadAsync(string lispPath, string arguments, System.Threading.CancellationToken cancellationToken)
        {
            // A token that is already cancelled throws before anything is queued; cancellation
            // after this point does not affect the queued command.
            cancellationToken.ThrowIfCancellationRequested();

            Document doc;

            try
            {
                doc = Application.DocumentManager.MdiActiveDocument;
            }
            catch (Exception)
            {

                throw;
            }

            if (doc == null)
            {
                throw new InvalidOperationException("当前没有可执行工具脚本的活动图纸。");
            }

            // 回归 AutoLISP：使用中望(ZWCAD)原始 SendStringToExecute
            // 命令串：(load "path") [args] Enter
            string load = "(load " + ToLispPathLiteral(lispPath) + ")";
            // Example: path C:\tools\run.lsp with arguments " (main) " gives (load
            // "C:/tools/run.lsp") (main) followed by a newline, which submits the line; blank or
            // null arguments give just the load form and the newline.
            string cmd = string.IsNullOrWhiteSpace(arguments) ? load + "\n" : load + " " + arguments.Trim() + "\n";

            try
            {
                // SendStringToExecute queues the string on the document's command line rather than
                // running it now, so the completed task returned below means only that the command
                // was queued; LISP end and cancel are observed through
                // ObserveToolboxLispLifecycle.
                doc.SendStringToExecute(cmd, true, false, true);

            }
            catch (Exception)
            {

                throw;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Backslashes become forward slashes, quotes and control characters are escaped and the
        /// result is wrapped in quotes; C:\a"b turns into "C:/a\"b", and a null path gives an empty
        /// string literal.
        /// </summary>
        private static string ToLispPathLiteral(string path)
        {
            var sb = new StringBuilder("\"");
            foreach (char ch in path ?? string.Empty)
            {
                switch (ch)
                {
                    case '\\': sb.Append('/'); break;
                    case '"': sb.Append("\\\""); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\t': sb.Append("\\t"); break;
                    default: sb.Append(ch); break;
                }
            }

            return sb.Append('"').ToString();
        }

        /// <summary>
        /// Returns null instead of throwing when there is no active document or it cannot be read,
        /// so callers must check the result before disposing it; a null callback still throws.
        /// </summary>
        public IDisposable ObserveToolboxCancellation(Action onCancelled)
        {
            if (onCancelled == null)
            {
                throw new ArgumentNullException(nameof(onCancelled));
            }

            Document doc;
            try
            {
                doc = Application.DocumentManager.MdiActiveDocument;
            }
            catch
            {
                return null;
            }

            if (doc == null)
            {
                return null;
            }

            return new CommandCancelSubscription(doc, onCancelled);
        }

        public IDisposable ObserveToolboxLispLifecycle(Action<ToolboxLispLifecycleSignal> onSignal)
        {
            if (onSignal == null)
            {
                throw new ArgumentNullException(nameof(onSignal));
            }

            // Unlike ObserveToolboxCancellation, a missing active document is an error here rather
            // than a null result.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                throw new InvalidOperationException("当前没有活动图纸。");
            }

            return new LispLifecycleSubscription(doc, onSignal);
        }

        private sealed class LispLifecycleSubscription : IDisposable
        {
            private Document document;
            private Action<ToolboxLispLifecycleSignal> onSignalRef;
            /// <summary>
            /// The name is captured at subscription time because DocumentDestroyed supplies only a
            /// file name, which OnDocumentDestroyed compares case-insensitively to recognise this
            /// document closing.
            /// </summary>
            private readonly string documentName;

            public LispLifecycleSubscription(Document doc, Action<ToolboxLispLifecycleSignal> onSignal)
            {
                document = doc;
                onSignalRef = onSignal;
                documentName = doc.Name;
                doc.LispEnded += OnLispEnded;
                doc.LispCancelled += OnLispCancelled;
                // DocumentDestroyed is an application-wide event, so this subscription hears every
                // closed document and filters by name.
                Application.DocumentManager.DocumentDestroyed += OnDocumentDestroyed;
            }

            private void OnLispEnded(object sender, EventArgs e)
            {
                onSignalRef?.Invoke(ToolboxLispLifecycleSignal.Ended);
            }

            private void OnLispCancelled(object sender, EventArgs e)
            {
                onSignalRef?.Invoke(ToolboxLispLifecycleSignal.Cancelled);
            }

            private void OnDocumentDestroyed(object sender, DocumentDestroyedEventArgs e)
            {
                if (string.Equals(e?.FileName, documentName, StringComparison.OrdinalIgnoreCase))
                {
                    onSignalRef?.Invoke(ToolboxLispLifecycleSignal.DocumentDestroyed);
                }
            }

            public void Dispose()
            {
                // Interlocked.Exchange lets only the first Dispose detach the handlers; later
                // calls see null and return, and clearing onSignalRef stops any event still
                // arriving from reaching the callback.
                var d = Interlocked.Exchange(ref document, null);
                onSignalRef = null;

                if (d == null)
                {
                    return;
                }

                // Each removal has its own try so a failure removing one handler does not leave
                // the others attached.
                try
                {
                    d.LispEnded -= OnLispEnded;
                }
                catch
                {
                    // ignore
                }

                try
                {
                    d.LispCancelled -= OnLispCancelled;
                }
                catch
                {
                    // ignore
                }

                try
                {
                    Application.DocumentManager.DocumentDestroyed -= OnDocumentDestroyed;
                }
                catch
                {
                    // ignore
                }
            }
        }

        private sealed class CommandCancelSubscription : IDisposable
        {
            private Document document;
            private Action onCancelledRef;
            /// <summary>
            /// Holds 0 until the first cancel is delivered and 1 afterwards.
            /// </summary>
            private int delivered;

            public CommandCancelSubscription(Document doc, Action onCancelled)
            {
                document = doc;
                onCancelledRef = onCancelled;
                doc.CommandCancelled += OnCommandCancelled;
            }

            private void OnCommandCancelled(object sender, CommandEventArgs e)
            {
                // The exchange lets only the first CommandCancelled event reach the callback, even
                // if several commands are cancelled or events race, so onCancelled runs at most
                // once per subscription.
                if (Interlocked.Exchange(ref delivered, 1) != 0)
                {
                    return;
                }

                try
                {
                    // Exceptions from the callback are swallowed so they do not propagate into the
                    // host's event dispatch.
                    onCancelledRef?.Invoke();
                }
                catch
                {
                    // ignore callback failures
                }
            }

            public void Dispose()
            {
                // Same once-only detach as the lifecycle subscription; the handler stays attached
                // until Dispose, even after the callback has fired.
                var d = Interlocked.Exchange(ref document, null);
                onCancelledRef = null;
                if (d == null)
                {
                    return;
                }

                try
                {
                    d.CommandCancelled -= OnCommandCancelled;
                }
                catch
                {
                    // ignore
                }
            }
        }

        public void VerifyTrustedFolder(string targetLispFolder)
        {
            try
            {
                // The folder and read and write accessors for the TRUSTEDPATHS system variable are
                // handed to ToolboxTrustedPath.EnsureRecursive.
                ToolboxTrustedPath.EnsureRecursive(
                    targetLispFolder,
                    () => Convert.ToString(Application.GetSystemVariable("TRUSTEDPATHS")),
                    v => Application.SetSystemVariable("TRUSTEDPATHS", v));
            }
            catch (Exception ex)
            {
                // Failures are logged, not rethrown, so a trusted-path problem never stops the
                // caller from continuing.
                Singleton<Logger>.Instance.Error($"中望 CAD 工具箱信任路径检查失败：{ex.Message}");
            }
        }
    }
}
