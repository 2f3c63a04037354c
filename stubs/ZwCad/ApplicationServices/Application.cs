// Stand-in of the CAD host's API (ZwSoft.ZwCAD.ApplicationServices), written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace ZwSoft.ZwCAD.ApplicationServices
{
    public static class Application
    {
        private static Dictionary<string, object> variables;

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static HostWindow MainWindow { get; } = new HostWindow();

        // The stand-in's home folder: ZWCAD_STANDIN_HOME, or "zwcad-standin" in the temp folder.
        internal static string Home
        {
            get
            {
                string home = Environment.GetEnvironmentVariable("ZWCAD_STANDIN_HOME");
                return string.IsNullOrEmpty(home) ? Path.Combine(Path.GetTempPath(), "zwcad-standin") : home.TrimEnd('/', '\\');
            }
        }

        // Host paths are written the host's way (backslashes), as the plug-in parses them.
        internal static string ProfileFolder => Home + @"\Roaming\ZWSOFT\ZWCAD\2022\zh-CN\";

        internal static string PlottersFolder => ProfileFolder + "Plotters";

        internal static string PlotStylesFolder => PlottersFolder + @"\Plot Styles";

        // The same path in this system's form.
        internal static string Local(string hostPath)
        {
            return hostPath.Replace('\\', Path.DirectorySeparatorChar);
        }

        private static Dictionary<string, object> Variables
        {
            get
            {
                if (variables == null)
                {
                    string support = ProfileFolder + "Support";
                    string fonts = Home + @"\ZWCAD\Fonts";
                    string localRoot = Home + @"\Local\ZWSOFT\ZWCAD\2022\zh-CN\";
                    foreach (string folder in new[] { support, fonts, localRoot + "Template", PlotStylesFolder, PlottersFolder + @"\PMP Files" })
                    {
                        Directory.CreateDirectory(Local(folder));
                    }
                    // A fresh host install ships these style sheets and fonts.
                    foreach (string file in new[] { PlotStylesFolder + @"\monochrome.ctb", PlotStylesFolder + @"\acad.ctb", fonts + @"\txt.shx", fonts + @"\simplex.shx" })
                    {
                        if (!File.Exists(Local(file)))
                        {
                            File.WriteAllText(Local(file), "");
                        }
                    }
                    variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                    {
                        ["ZWCADPREFIX"] = support,
                        ["ACADPREFIX"] = support + ";" + fonts,
                        ["LOCALROOTPREFIX"] = localRoot,
                        ["TRUSTEDPATHS"] = "",
                        ["FILEDIA"] = (short)1,
                        ["CMDECHO"] = (short)1,
                        ["CVPORT"] = (short)2
                    };
                }
                return variables;
            }
        }

        public static object GetSystemVariable(string name)
        {
            if (!Variables.TryGetValue(name, out object value))
            {
                throw new ArgumentException("eInvalidInput: unknown system variable " + name);
            }
            return value;
        }

        public static void SetSystemVariable(string name, object value)
        {
            // Any name is accepted and added here, unlike the host, which rejects unknown system
            // variables.
            Variables[name] = value;
        }

        public static void ShowAlertDialog(string message)
        {
            // Writes to the console here instead of showing the host's modal alert box.
            Console.WriteLine(message);
        }

        public static void ShowModelessWindow(System.Windows.Window window)
        {
            // A plain Show with no owner here, unlike the host, which shows the window owned by
            // its main window.
            window.Show();
        }
    }

    public class HostWindow
    {
        /// <summary>
        /// Always zero here, whereas the host returns its main window's real handle.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
    }
}
