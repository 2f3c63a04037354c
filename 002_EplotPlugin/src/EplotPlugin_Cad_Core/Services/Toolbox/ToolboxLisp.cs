/*
 * Runs a toolbox tool as an AutoLISP script in the CAD host and waits for the script to report
 * back. Each entry point creates a ToolboxJob, which fetches the script from a workflow endpoint,
 * saves it as a .lsp file, and registers itself under its id in one of two static job tables. It
 * then sends the file to CAD and awaits a single completion. The script, the timeout, cancellation
 * or the host lifecycle observers end the job through Finish, and whichever calls it first decides
 * the result. The result bridge carries progress text and a final string, while the RPC bridge
 * carries typed events.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Interface;
using Newtonsoft.Json;

namespace EplotPlugin_Cad_Core.Common
{
    public class ToolboxExecutionImplementation
    {
        public string Protocol { get; set; }
        public string Endpoint { get; set; }
        public string ToolId { get; set; }
        public string EntryFunction { get; set; }
        public string ParametersJson { get; set; }
    }

    public class ToolboxExecutionResult
    {
        public string JobId { get; set; }
        public bool Success { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
    }

    public class LispExecutionEvent
    {
        public string JobId { get; set; }
        public string EventType { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
    }

    public class ToolboxExportFile
    {
        public string FileName { get; set; }
        public byte[] Content { get; set; }
    }

    // The script reports (EPLOT_TOOLBOX_RESULT jobId result): a result starting with "ERROR" is a failure.
    public static class ToolboxLispResultBridge
    {
        /// <summary>
        /// Holds only jobs started through ToolboxLispExecutionRunner, and only while they run; an
        /// id reported to the other bridge is not found.
        /// </summary>
        internal static readonly ConcurrentDictionary<string, ToolboxJob> Jobs = new ConcurrentDictionary<string, ToolboxJob>();

        public static bool TryComplete(string jobId, string result)
        {
            return jobId != null && Jobs.TryGetValue(jobId, out ToolboxJob job)
                && job.Finish(!(result ?? string.Empty).StartsWith("ERROR", StringComparison.OrdinalIgnoreCase), "Completed", result);
        }

        public static bool TryProgress(string jobId, string message)
        {
            // Progress that arrives after completion, or for an unknown id, is ignored and
            // reported as false.
            if (jobId == null || !Jobs.TryGetValue(jobId, out ToolboxJob job) || job.Completion.IsCompleted)
            {
                return false;
            }

            job.Progress?.Invoke(message);
            return true;
        }
    }

    // The script reports (EPLOT_RUNTIME_REPORT jobId eventType code message); eventType "done" or "error" ends the job.
    public static class ToolboxLispRpcBridge
    {
        internal static readonly ConcurrentDictionary<string, ToolboxJob> Jobs = new ConcurrentDictionary<string, ToolboxJob>();

        public static bool TryReport(string jobId, string eventType, string code, string message)
        {
            if (jobId == null || !Jobs.TryGetValue(jobId, out ToolboxJob job) || job.Completion.IsCompleted)
            {
                return false;
            }

            // The observer sees every event, including the closing done or error event, before the
            // job finishes; code becomes the result Status.
            job.Observed?.Invoke(new LispExecutionEvent { JobId = jobId, EventType = eventType, Code = code, Message = message });
            if (eventType == "done" || eventType == "error")
            {
                job.Finish(eventType == "done", code, message);
            }

            return true;
        }
    }

    public static class ToolboxLispExecutionRunner
    {
        public static Task<ToolboxExecutionResult> ExecuteAsync(IAiLispHost host, ToolboxExecutionImplementation execution, string imageToolUrl,
            string supportedModels, string model, string sessionId, int timeoutMilliseconds, Action<string> statusChanged,
            CancellationToken cancellationToken)
        {
            var job = new ToolboxJob { Progress = statusChanged };
            return job.RunAsync(ToolboxLispResultBridge.Jobs, host, execution, imageToolUrl, supportedModels, model, sessionId, timeoutMilliseconds, cancellationToken);
        }
    }

    public static class ToolboxLispRpcRuntime
    {
        public static Task<ToolboxExecutionResult> ExecuteAsync(IAiLispHost host, ToolboxExecutionImplementation execution, string imageToolUrl,
            string supportedModels, string model, string sessionId, int timeoutMilliseconds, Action<LispExecutionEvent> eventObserved,
            CancellationToken cancellationToken)
        {
            var job = new ToolboxJob { Observed = eventObserved };
            return job.RunAsync(ToolboxLispRpcBridge.Jobs, host, execution, imageToolUrl, supportedModels, model, sessionId, timeoutMilliseconds, cancellationToken);
        }
    }

    internal sealed class ToolboxJob
    {
        /// <summary>
        /// RunContinuationsAsynchronously keeps the awaiting code from running inline on whichever
        /// thread calls Finish, such as a bridge call from CAD.
        /// </summary>
        private readonly TaskCompletionSource<ToolboxExecutionResult> done =
            new TaskCompletionSource<ToolboxExecutionResult>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        /// The GUID serves as the job table key, the script file name suffix and the argument
        /// passed to the entry function.
        /// </summary>
        public string Id { get; } = Guid.NewGuid().ToString();
        public Action<string> Progress { get; set; }
        public Action<LispExecutionEvent> Observed { get; set; }
        public Task<ToolboxExecutionResult> Completion => done.Task;

        public bool Finish(bool success, string status, string message)
        {
            // TrySetResult lets only the first outcome stand; later calls from the script, the
            // timeout or cancellation return false.
            return done.TrySetResult(new ToolboxExecutionResult { JobId = Id, Success = success, Status = status, Message = message });
        }

        public async Task<ToolboxExecutionResult> RunAsync(ConcurrentDictionary<string, ToolboxJob> jobs, IAiLispHost host,
            ToolboxExecutionImplementation execution, string imageToolUrl, string supportedModels, string model, string sessionId,
            int timeoutMilliseconds, CancellationToken cancellationToken)
        {
            string payload = JsonConvert.SerializeObject(new
            {
                jobId = Id, execution.ToolId, execution.Protocol, parameters = execution.ParametersJson,
                imageToolUrl, supportedModels, model, sessionId
            });
            Progress?.Invoke("正在获取脚本...");
            ApiResponse<AutoLispContent> response = await host.InvokeWorkflowAsync(execution.Endpoint, payload, cancellationToken);
            string script = response?.Data?.Content;
            if (string.IsNullOrWhiteSpace(script))
            {
                // An empty script ends the job before any file is written or any registration is
                // made, and Success stays false.
                return new ToolboxExecutionResult { JobId = Id, Status = "NoScript", Message = response?.Message };
            }

            string folder = Singleton<Config>.Instance.AutoLispSavePath;
            Directory.CreateDirectory(folder);
            // The file name carries the job id, so concurrent jobs write separate files.
            string file = Path.Combine(folder, "eptool_" + Id + ".lsp");
            File.WriteAllText(file, script, Encoding.Default);

            // The job is registered only after the file exists and before the script is sent, so a
            // report from the script can find it.
            jobs[Id] = this;
            IDisposable lifecycle = null;
            IDisposable commandCancel = null;
            try
            {
                lifecycle = (host as IToolboxLispLifecycleObserver)?.ObserveToolboxLispLifecycle(s => Finish(false, s.ToString(), "脚本已结束，未回传结果。"));
                commandCancel = (host as IToolboxLispCancellationObserver)?.ObserveToolboxCancellation(() => Finish(false, "Cancelled", "命令已取消。"));
                // A timeout of zero or less means no timeout.
                using (var timeout = new CancellationTokenSource(timeoutMilliseconds > 0 ? timeoutMilliseconds : Timeout.Infinite))
                using (timeout.Token.Register(() => Finish(false, "Timeout", "等待脚本回传超时。")))
                using (cancellationToken.Register(() => Finish(false, "Cancelled", "已取消。")))
                {
                    Progress?.Invoke("正在执行脚本...");
                    // With EntryFunction "run" the call becomes (run "<id>"); without an entry
                    // function, null is passed as the arguments.
                    string arguments = string.IsNullOrWhiteSpace(execution.EntryFunction) ? null : "(" + execution.EntryFunction + " \"" + Id + "\")";
                    await host.SendLispToCadAsync(file, arguments, cancellationToken);
                    // Waits for whichever Finish call comes first, even when the send has already
                    // returned.
                    return await Completion;
                }
            }
            finally
            {
                // Removing the entry and disposing the observers stops late reports and host
                // events from reaching this job.
                jobs.TryRemove(Id, out _);
                lifecycle?.Dispose();
                commandCancel?.Dispose();
            }
        }
    }
}
