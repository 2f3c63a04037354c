/*
 * Holds the plugin's settings with their defaults: CAD identity, plot style and quality, output
 * mode, frame title tags, paths for output and plotter files, and service endpoints. The static
 * paths come from the folder that holds the assembly. Instance settings are read through
 * Singleton<Config>.Instance by the plotting code. SaveConfig writes the whole instance as JSON
 * beside the assembly.
 */
using System.Collections.Generic;
using System.IO;
using EplotPlugin_Cad_Core.Enum;
using EplotPlugin_Cad_Core.Utils;
using ZwSoft.ZwCAD.DatabaseServices;

namespace EplotPlugin_Cad_Core
{
    public class Config
    {
        /// <summary>
        /// Taken from Assembly.Location, so it is the folder the core assembly was loaded from.
        /// Logger, DirectoryTemplatesPath, AutoLispSavePath and SaveConfig all build on it.
        /// </summary>
        public static string ApplicationPath { get; } = Path.GetDirectoryName(typeof(Config).Assembly.Location);

        public static string DirectoryTemplatesPath { get; } = Path.Combine(ApplicationPath, "DirectoryTemplates");

        public string CadType { get; set; } = "Zwcad";
        public string CadVersion { get; set; } = "";
        public List<string> RoamingCadPatterns { get; set; } = new List<string>();

        /// <summary>
        /// pt_Common has the same value as EX_PLOT, so with this default SelectPlotter resolves a
        /// Default format to PDF.
        /// </summary>
        public Enum_Type_PlotterType PlotterType { get; set; } = Enum_Type_PlotterType.pt_Common;
        public string PlotStyleSheet { get; set; } = "monochrome.ctb";
        public Enum_Type_ShadePlotType ShadePlotType { get; set; } = Enum_Type_ShadePlotType.AsDisplayed;
        public string VisualStyleName { get; set; } = "";
        public ShadePlotResLevel PlotQualityType { get; set; } = ShadePlotResLevel.Normal;
        public int CustomDPI { get; set; } = 300;
        /// <summary>
        /// Switching to SinglePdfFile makes ToFrameInfos place the pages of a drawing with more
        /// than one frame in a plotter-named subfolder.
        /// </summary>
        public Enum_Type_PdfOutputMode PdfOutputMode { get; set; } = Enum_Type_PdfOutputMode.PagePerPdfFile;
        public float IgnoreLengthThreshold { get; set; } = 1f;
        public List<string> IgnoreLayerNames { get; set; } = new List<string>();
        public string FrameNameTag { get; set; } = "图名";
        public string FrameNoTag { get; set; } = "图号";
        public string ReplaceFontName { get; set; } = "simplex.shx";

        /// <summary>
        /// Empty by default. ToFrameInfos, SplitFolder and OpenOutputFolder combine it with drawing
        /// names, so an empty value gives paths relative to the current directory.
        /// </summary>
        public string DefaultPdfOutputPath { get; set; } = "";
        public string DefaultRelativeOutputPath { get; set; } = "\\Output";
        public string Pc3PackPath { get; set; } = "";
        public string DefaultRelativePc3PackPath { get; set; } = "";
        public string PmpPackPath { get; set; } = "";
        public string DefaultRelativePmpPackPath { get; set; } = "";
        public string Pc3TargetPath { get; set; } = "";
        public string PmpTargetPath { get; set; } = "";
        /// <summary>
        /// Set from the static ApplicationPath each time a Config is constructed.
        /// </summary>
        public string AutoLispSavePath { get; set; } = Path.Combine(ApplicationPath, "AutoLisp");

        public bool UseOfflineAuthentication { get; set; }
        public string AccountUrl { get; set; } = "http://localhost:5080/api/account/login";
        public string UpdateCheckUrl { get; set; } = "http://localhost:5080/api/update/check";
        public string UserMessageUrl { get; set; } = "http://localhost:5080/api/message/unread";
        public string ModuleUsageUrl { get; set; } = "http://localhost:5080/api/module/usage";
        public string WorkflowUrl { get; set; } = "http://localhost:5080/api/workflow";
        public string ToolboxListUrl { get; set; } = "http://localhost:5080/api/toolbox/list";
        public string EditionWebAppHomeURL { get; set; } = "http://localhost:5080/";
        public string EplotWebUserUrl { get; set; } = "http://localhost:5080/user";
        public string EplotHelpUrl { get; set; } = "http://localhost:5080/help";
        public string EplotFeedbackURL { get; set; } = "http://localhost:5080/feedback";
        public string EplotChatURL { get; set; } = "http://localhost:5080/chat";

        public void SaveConfig()
        {
            // Writes this instance to ApplicationConfig.json in the same folder that
            // ApplicationPath names.
            JsonFileHelper.Write(Path.Combine(ApplicationPath, "ApplicationConfig.json"), this);
        }
    }
}
