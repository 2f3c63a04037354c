/*
 * Startup helpers sharing the global Config and static state: a write test for the application
 * folder, a fix-up for the PDF output folder, a setter that hands the UI-thread invoker to
 * AbstractPlotter, and AccountSession, whose token alone decides whether the user counts as signed
 * in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Interface;

namespace EplotPlugin_Cad_Core.Common
{
    public static class WriteProbe
    {
        public static bool CanWriteDirectory(out string directory)
        {
            directory = Config.ApplicationPath;
            // A new GUID on each call keeps the probe from clashing with a leftover probe or one
            // running in parallel.
            string probe = Path.Combine(directory, ".write_probe_" + Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                File.WriteAllText(probe, "probe");
                File.Delete(probe);
                return true;
            }
            catch (Exception ex)
            {
                // The out value becomes the folder, a newline and the error text; a failed delete
                // after a good write also returns false.
                directory += "\n" + ex.Message;
                return false;
            }
        }
    }

    public static class PathConvertor
    {
        public static string EnsureTrailingBackslash(string path)
        {
            return string.IsNullOrEmpty(path) || path.EndsWith("\\") ? path : path + "\\";
        }
    }

    public class CheckConfigOutPutPdf
    {
        public void Check()
        {
            Config config = Singleton<Config>.Instance;
            if (!string.IsNullOrEmpty(config.DefaultPdfOutputPath) && Directory.Exists(config.DefaultPdfOutputPath))
            {
                return;
            }

            // The two parts are joined without a separator, then the folder is created;
            // CreateDirectory does nothing if the folder already exists.
            config.DefaultPdfOutputPath = Config.ApplicationPath + config.DefaultRelativeOutputPath;
            Directory.CreateDirectory(config.DefaultPdfOutputPath);
        }
    }

    public static class InvokeUiThreadService
    {
        public static void RegisterFactory(IInvokeUiThreadAction factory)
        {
            AbstractPlotter.InvokeUiThreadAction = factory;
        }
    }

    public static class AccountSession
    {
        public static string UserToken { get; set; }

        public static bool IsSignedIn => !string.IsNullOrEmpty(UserToken);

        public static HashSet<string> Features { get; set; } = new HashSet<string>();
    }
}
