/*
 * Enumerations for plot options. Several members are aliases: a Chinese or alternate name shares
 * its value with an English member, so either name parses to the same value.
 */
namespace EplotPlugin_Cad_Core.Enum
{
    public enum Enum_Type_ShadePlotType
    {
        AsDisplayed = 0,
        与显示相同 = AsDisplayed,
        As_Displayed = AsDisplayed,
        WireFrame = 1,
        线框 = WireFrame,
        Hide = 2,
        隐藏 = Hide,
        Rendered = 3,
        渲染 = Rendered,
        Parametric = 4,
        视觉样式 = Parametric
    }

    public enum Enum_Type_Rotation
    {
        Landscape,
        Portrait
    }

    public enum Enum_Type_PdfOutputMode
    {
        PagePerPdfFile,
        SinglePdfFile
    }

    /// <summary>
    /// EX_PLOT and pt_Common are both 0, so comparing with either one matches both.
    /// </summary>
    public enum Enum_Type_PlotterType
    {
        pt_Common = 0,
        EX_PLOT = pt_Common,
        pt_DWF = 1
    }

    public enum Enum_Type_GetFrameNameAndNoHeadlessResultDataCode
    {
        Success,
        Cancel,
        MultipleSelectionsMade,
        HandlerFail
    }
}
