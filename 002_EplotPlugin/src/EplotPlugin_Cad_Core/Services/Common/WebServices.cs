/*
 * Network calls made at startup and during use: checking a version feed and launching a downloaded
 * installer, counting unread messages for the signed-in user, and posting a fire-and-forget record
 * of which module was used. URLs come from the shared Config, and the message and module calls
 * read the token in AccountSession. The updater keeps the last feed result, so DoUpdate has to
 * follow a CheckApplicatiionUpdate call. The two message-style calls log their failures and never
 * throw; the updater lets exceptions from download or parsing reach its caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Enum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EplotPlugin_Cad_Core.Common
{
    public class VersionData
    {
        public string Version { get; set; }
        public string Notes { get; set; }
        public string DownloadUrl { get; set; }
    }

    public class EplotApplicationUpdater
    {
        private readonly string cadName;
        private readonly Version currentVersion;
        private VersionData latest;

        /// <summary>
        /// NoInlining keeps GetCallingAssembly pointing at the assembly that constructs the
        /// updater, and that assembly's version is compared with the feed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EplotApplicationUpdater(string cadName)
        {
            this.cadName = cadName;
            currentVersion = Assembly.GetCallingAssembly().GetName().Version;
        }

        public bool CheckApplicatiionUpdate(out VersionData data)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                string url = Singleton<Config>.Instance.UpdateCheckUrl;
                // Adds cad and version as query parameters, starting with ? or & depending on
                // whether the URL already has a query; a cad name of "ZW CAD" is escaped to
                // ZW%20CAD.
                url += (url.Contains("?") ? "&" : "?") + "cad=" + Uri.EscapeDataString(cadName) + "&version=" + currentVersion;
                // A null JSON reply becomes an empty VersionData, so the version test below fails
                // and no update is offered.
                data = JsonConvert.DeserializeObject<VersionData>(client.DownloadString(url)) ?? new VersionData();
            }

            latest = data;
            return Version.TryParse(data.Version, out Version version) && version > currentVersion;
        }

        public void DoUpdate()
        {
            if (string.IsNullOrEmpty(latest?.DownloadUrl))
            {
                throw new InvalidOperationException("没有可下载的更新。");
            }

            // The installer keeps the last path segment of the download URL; a URL ending in a
            // slash has no name and falls back to EplotSetup.exe in the temp folder.
            string name = Path.GetFileName(new Uri(latest.DownloadUrl).LocalPath);
            string file = Path.Combine(Path.GetTempPath(), string.IsNullOrEmpty(name) ? "EplotSetup.exe" : name);
            using (var client = new WebClient())
            {
                client.DownloadFile(latest.DownloadUrl, file);
            }

            Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
        }
    }

    public static class StartupUnreadNotification
    {
        private static readonly HttpClient Http = new HttpClient();

        public static async Task<int> CheckAsync()
        {
            if (!AccountSession.IsSignedIn)
            {
                return 0;
            }

            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, Singleton<Config>.Instance.UserMessageUrl))
                {
                    request.Headers.TryAddWithoutValidation("Authorization", "Bearer " + AccountSession.UserToken);
                    using (HttpResponseMessage response = await Http.SendAsync(request).ConfigureAwait(false))
                    {
                        response.EnsureSuccessStatusCode();
                        JObject body = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                        // A reply without Count, or with Count null, counts as zero unread
                        // messages.
                        return body.Value<int?>("Count") ?? 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Singleton<Logger>.Instance.Error("未读消息检查失败：" + ex.Message);
                return 0;
            }
        }
    }

    public static class ModuleInvokeSender
    {
        private static readonly HttpClient Http = new HttpClient();

        public static void SendModuleMessage(Enum_Type_ModuleName moduleName)
        {
            // The task is discarded, so callers never wait and never see errors; SendAsync logs
            // them itself.
            _ = SendAsync(moduleName);
        }

        private static async Task SendAsync(Enum_Type_ModuleName moduleName)
        {
            try
            {
                // The body looks like {"Module":"EPLOTMODULE_XLSXTOCAD","UserToken":...}, and the
                // token is null when nobody is signed in.
                string json = JsonConvert.SerializeObject(new { Module = moduleName.ToString(), AccountSession.UserToken });
                using (HttpResponseMessage response = await Http.PostAsync(Singleton<Config>.Instance.ModuleUsageUrl,
                           new StringContent(json, Encoding.UTF8, "application/json")).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (Exception ex)
            {
                Singleton<Logger>.Instance.Error("模块使用记录发送失败：" + ex.Message);
            }
        }
    }
}
