/*
 * Enums shared across the core, plus a settings class for a command run. Several member names are
 * used as text elsewhere: module names are posted as usage records, and feature keys are matched
 * by name against licence and account feature lists. Renaming a member therefore changes what is
 * sent or matched.
 */
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Enum;

namespace EplotPlugin_Cad_Core.Enum
{
    public enum Enum_Type_ModuleName
    {
        EPLOTMODULE_XLSXTOCAD,
        EPLOTMODULE_CADTOXLSX,
        EPLOTMODULE_CADTOXLSXBYWIN
    }

    public enum OutputFormat
    {
        Default,
        PDF,
        DWF
    }

    public enum PostOpenBehavior
    {
        OpenPdfToConfig,
        AgainPrintInConfig
    }

    public enum BusinessMode
    {
        JustPrint,
        DWGSplit,
        RealPrint
    }
}

namespace EplotPlugin_Cad_Core.DataClass
{
    public enum PrintEntrySource
    {
        Other
    }

    public enum Enum_Type_FeatureKey
    {
        FK_Toobox
    }

    public enum Enum_Type_PlotterName
    {
        Zcad_Eplot,
        Zcad_DWF_Eplot
    }
}

namespace EplotPlugin_Cad_Core.Common
{
    public class CommandParameters
    {
        public OutputFormat BusinessOutPutType { get; set; }
        public PostOpenBehavior PostOpenBehavior { get; set; }
        public PrintEntrySource EntrySource { get; set; }
    }
}
