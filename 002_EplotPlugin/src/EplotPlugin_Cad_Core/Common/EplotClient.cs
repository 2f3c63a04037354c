/*
 * Holds the HTTP call to the workflow service, the envelope its JSON answers are read into, and a
 * helper that adds a folder to a semicolon-separated trusted-path list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EplotPlugin_Cad_Core.Design;
using Newtonsoft.Json;

namespace EplotPlugin_Cad_Core.Common
{
    public class ApiResponse<T>
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }

    public class AutoLispContent
    {
        public string Content { get; set; }
    }

    public static class EplotClient
    {
        private static readonly HttpClient Http = new HttpClient();

        public static async Task<ApiResponse<AutoLispContent>> InvokeWorkflowAsync(string endpoint, string payloadJson, CancellationToken cancellationToken)
        {
            // The base is trimmed to exactly one trailing slash and the endpoint loses its leading
            // slashes. A base ending in /api with endpoint /run therefore resolves to /api/run
            // instead of replacing api. A null endpoint posts to the base, and a null payload
            // sends {}.
            Uri url = new Uri(new Uri(Singleton<Config>.Instance.WorkflowUrl.TrimEnd('/') + "/"), (endpoint ?? "").TrimStart('/'));
            using (StringContent content = new StringContent(payloadJson ?? "{}", Encoding.UTF8, "application/json"))
            using (HttpResponseMessage response = await Http.PostAsync(url, content, cancellationToken).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<ApiResponse<AutoLispContent>>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }
    }

    public static class ToolboxTrustedPath
    {
        public static bool EnsureRecursive(string folder, Func<string> getTrustedPaths, Action<string> setTrustedPaths)
        {
            // Trailing slashes are removed and \... is appended, so D:\Kit\ gives D:\Kit\... ; an
            // entry already present, compared case-insensitively, returns false without calling
            // the setter.
            string entry = folder.TrimEnd('\\', '/') + "\\...";
            List<string> paths = (getTrustedPaths() ?? "").Split(';').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
            if (paths.Any(p => string.Equals(p, entry, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }
            paths.Add(entry);
            setTrustedPaths(string.Join(";", paths));
            return true;
        }
    }
}
