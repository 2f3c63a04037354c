/*
 * Tests licence gating and the toolbox job flow. The offline and online authorization managers
 * must run no action, and must report why, when the licence file or the sign-in is missing or bad.
 * Toolbox jobs post to a local HTTP listener that answers in place of the workflow service and
 * returns a LISP script. Each job then waits until a report arrives through the EplotCommands LISP
 * functions, which are called through Lisp; a report for a job that is not waiting comes back as
 * IGNORED.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CadTableExport;
using EplotPlugin.Commands;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Design;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Runtime;

namespace EplotPlugin.Tests
{
    public class LicenceAndToolboxTests
    {
        [Fact]
        public void OfflineManagerRefusesMissingEmptyAndForgedLicences()
        {
            // License.lic in the application path is deleted before each case and again in
            // finally, so no case or later test sees a leftover file.
            string file = Path.Combine(Config.ApplicationPath, "License.lic");
            string content = JsonConvert.SerializeObject(new
            {
                MachineCode = OfflineAuthorizationManager.GetMachineCode(), RoleId = "Vip",
                StartDate = DateTime.Today.AddDays(-1), EndDate = DateTime.Today.AddYears(1), Features = new[] { "FK_Toobox" }
            });
            string forged = JsonConvert.SerializeObject(new { Content = content, Signature = Convert.ToBase64String(new byte[256]) });
            // Three cases: no file, a file with only whitespace, and a base64-encoded licence for
            // this machine with a made-up signature.
            var cases = new (string Text, LicenseErrorType Error)[]
            {
                (null, LicenseErrorType.LicenseFileNotFound),
                (" \n", LicenseErrorType.LicenseContentEmpty),
                (Convert.ToBase64String(Encoding.UTF8.GetBytes(forged)), LicenseErrorType.DecryptionFailed)
            };
            try
            {
                foreach (var c in cases)
                {
                    File.Delete(file);
                    if (c.Text != null)
                    {
                        File.WriteAllText(file, c.Text);
                    }
                    // Each case gets its own manager and error list, so errors from one case
                    // cannot count in the next.
                    var manager = new OfflineAuthorizationManager();
                    var errors = new List<LicenseErrorType>();
                    manager.LicenseErrorOccurred += (s, e) => errors.Add(e.ErrorType);
                    bool ran = false;

                    manager.ExecuteOnlyUser(() => ran = true, Enum_Type_FeatureKey.FK_Toobox);
                    manager.ExecuteAuthenticatedUser(() => ran = true);

                    Assert.False(ran);
                    // Both calls are refused and each raises the case's error once, giving exactly
                    // two entries.
                    Assert.Equal(new[] { c.Error, c.Error }, errors.ToArray());
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void OnlineManagerRunsNothingForNobodySignedInAndNeedsTheFeature()
        {
            int prompts = 0;
            var refusals = new List<string>();
            bool ran = false;
            // The first callback counts sign-in prompts; the second collects refusal messages.
            var manager = new OnlineAuthorizationManager(() => prompts++, refusals.Add);
            try
            {
                // With no token, both calls prompt for sign-in and run nothing.
                AccountSession.UserToken = null;
                manager.ExecuteOnlyUser(() => ran = true, Enum_Type_FeatureKey.FK_Toobox);
                manager.ExecuteAuthenticatedUser(() => ran = true);
                Assert.False(ran);
                Assert.Equal(2, prompts);

                // Signed in but without features: ExecuteOnlyUser refuses once through the second
                // callback and prompts no more.
                AccountSession.UserToken = "token";
                AccountSession.Features.Clear();
                manager.ExecuteOnlyUser(() => ran = true, Enum_Type_FeatureKey.FK_Toobox);
                Assert.False(ran);
                Assert.Single(refusals);
                Assert.Equal(2, prompts);
            }
            finally
            {
                // AccountSession is static, so the token is cleared for the other tests.
                AccountSession.UserToken = null;
            }
        }

        [Fact]
        public void ReportsForAnUnknownJobAreIgnored()
        {
            // A fresh GUID names no job, so each of the three report functions answers IGNORED.
            string unknown = Guid.NewGuid().ToString();
            Assert.Equal("IGNORED", Lisp(EplotCommands.ToolboxResult, unknown, "done"));
            Assert.Equal("IGNORED", Lisp(EplotCommands.ToolboxProgress, unknown, "50%"));
            Assert.Equal("IGNORED", Lisp(EplotCommands.RuntimeReport, unknown, "done", "0", "finished"));
        }

        [Fact]
        public void ToolboxJobWaitsForTheScriptAndEndsWithItsResult()
        {
            var statuses = new List<string>();
            string id = StartJob(token => ToolboxLispExecutionRunner.ExecuteAsync(new ToolboxLispBridge(), Tool("lisp"), "", "", "", "s", 20000, statuses.Add, token),
                job => Lisp(EplotCommands.ToolboxProgress, job, "50%"), CancellationToken.None, out Task<ToolboxExecutionResult> run);
            // StartJob returns only after the progress probe is accepted, so "50%" is already in
            // statuses and the served script is saved as eptool_<id>.lsp under AutoLispSavePath.
            Assert.Contains("50%", statuses);
            Assert.StartsWith("(defun c:eptool_run", File.ReadAllText(Path.Combine(Singleton<Config>.Instance.AutoLispSavePath, "eptool_" + id + ".lsp")));
            Assert.False(run.IsCompleted);

            // The result report ends the wait; a second report for the same id is ignored because
            // the job has finished.
            Assert.Equal("OK", Lisp(EplotCommands.ToolboxResult, id, "done"));

            Assert.True(run.Wait(5000));
            Assert.True(run.Result.Success);
            Assert.Equal(id, run.Result.JobId);
            Assert.Equal("done", run.Result.Message);
            Assert.Equal("IGNORED", Lisp(EplotCommands.ToolboxResult, id, "done"));
        }

        [Fact]
        public void RpcJobTakesOnlyFourTextReportsAndEndsOnDone()
        {
            var events = new List<LispExecutionEvent>();
            // The RPC runtime is reported to through RuntimeReport with an id, an event type, a
            // number and a message; its probe is a progress event.
            string id = StartJob(token => ToolboxLispRpcRuntime.ExecuteAsync(new ToolboxLispBridge(), Tool("eptool-lisp-rpc-v2"), "", "", "", "s", 20000, events.Add, token),
                job => Lisp(EplotCommands.RuntimeReport, job, "progress", "1", "started"), CancellationToken.None, out Task<ToolboxExecutionResult> run);

            // A done report with only three texts is ignored and leaves the job waiting; the
            // four-text report ends it with its message.
            Assert.Equal("IGNORED", Lisp(EplotCommands.RuntimeReport, id, "done", "0"));
            Assert.False(run.IsCompleted);
            Assert.Equal("OK", Lisp(EplotCommands.RuntimeReport, id, "done", "0", "finished"));

            Assert.True(run.Wait(5000));
            Assert.True(run.Result.Success);
            Assert.Equal("finished", run.Result.Message);
            // The probe's progress event and the done event are the only two events recorded.
            Assert.Equal(new[] { "progress", "done" }, events.Select(e => e.EventType));
        }

        [Fact]
        public void CancelledJobEndsAndTakesNoLateResult()
        {
            using (var cancel = new CancellationTokenSource())
            {
                string id = StartJob(token => ToolboxLispExecutionRunner.ExecuteAsync(new ToolboxLispBridge(), Tool("lisp"), "", "", "", "s", 20000, null, token),
                    job => Lisp(EplotCommands.ToolboxProgress, job, "50%"), cancel.Token, out Task<ToolboxExecutionResult> run);

                // Cancelling while the job waits ends it with Status Cancelled and Success false,
                // and a result that comes later is ignored.
                cancel.Cancel();

                Assert.True(run.Wait(5000));
                Assert.False(run.Result.Success);
                Assert.Equal("Cancelled", run.Result.Status);
                Assert.Equal("IGNORED", Lisp(EplotCommands.ToolboxResult, id, "done"));
            }
        }

        private static ToolboxExecutionImplementation Tool(string protocol)
        {
            return new ToolboxExecutionImplementation { Protocol = protocol, Endpoint = "tools/run", ToolId = "explode_clean_rects", EntryFunction = "c:eptool_run" };
        }

        /// <summary>
        /// Passes texts as a ResultBuffer of Text values to a LISP function and returns the first
        /// value of its answer as a string, such as OK or IGNORED.
        /// </summary>
        private static string Lisp(Func<ResultBuffer, ResultBuffer> function, params string[] texts)
        {
            return (string)function(new ResultBuffer(texts.Select(t => new TypedValue((int)LispDataType.Text, t)).ToArray())).AsArray()[0].Value;
        }

        // Starts a job on a new active drawing; one workflow call is served on 127.0.0.1 with a script for the job id
        // the request names; returns that id once the probe report is taken (the job is waiting).
        private static string StartJob(Func<CancellationToken, Task<ToolboxExecutionResult>> start, Func<string, string> probe,
            CancellationToken token, out Task<ToolboxExecutionResult> run)
        {
            Drawing.New();
            // LoadConfig runs before WorkflowUrl is read, so the value restored in finally is the
            // loaded one.
            new PluginApplication().LoadConfig();
            // Binding port 0 lets the system choose a free port, and the listener is stopped at
            // once so HttpListener can take that port on 127.0.0.1.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Config config = Singleton<Config>.Instance;
            string workflowUrl = config.WorkflowUrl;
            // The job's workflow calls go to this listener, and the old URL is put back in finally
            // even if an assertion fails.
            config.WorkflowUrl = "http://127.0.0.1:" + port + "/api/workflow";
            try
            {
                run = start(token);
                // Only one request is served, and the job's POST body must carry its jobId.
                Task<HttpListenerContext> call = listener.GetContextAsync();
                Assert.True(call.Wait(10000), "no workflow call");
                HttpListenerContext context = call.Result;
                Assert.EndsWith("/api/workflow/tools/run", context.Request.Url.AbsolutePath);
                string id;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    id = (string)JObject.Parse(reader.ReadToEnd())["jobId"];
                }
                // The answer has code 0 and the script as its content; the script defines
                // c:eptool_run, which reports "done" for the id it is given.
                byte[] answer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(
                    new { code = 0, data = new { content = "(defun c:eptool_run (id) (EPLOT_TOOLBOX_RESULT id \"done\"))" } }));
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
                // Polls the probe every 20 ms for up to 10 s. The probe is answered OK only once
                // the job waits for reports, and the job must not end before that.
                for (DateTime end = DateTime.Now.AddSeconds(10); probe(id) != "OK"; Thread.Sleep(20))
                {
                    Assert.False(run.IsCompleted, "job ended before it waited " + run.Exception);
                    Assert.True(DateTime.Now < end, "job never waited");
                }
                return id;
            }
            finally
            {
                config.WorkflowUrl = workflowUrl;
                listener.Close();
            }
        }
    }
}
