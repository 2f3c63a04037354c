/*
 * Contracts the core uses to reach host services. They cover running actions on the UI thread,
 * turning shade-plot types into host values, native helper calls, picking entity properties,
 * generating drawing directory tables, an AI workflow that returns AutoLisp and sends it to the
 * CAD, and observers of toolbox Lisp cancellation and lifecycle. Host values cross these contracts
 * as object, so no CAD types appear in their signatures.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Enum;

namespace EplotPlugin_Cad_Core.Interface
{
    /// <summary>
    /// Passed to lifecycle observers: the Lisp run ended, was cancelled, or its document was
    /// destroyed.
    /// </summary>
    public enum ToolboxLispLifecycleSignal
    {
        Ended,
        Cancelled,
        DocumentDestroyed
    }

    public interface IInvokeUiThreadAction
    {
        void InvokeOnUIThread(Action action);
    }

    public interface IShadePlotTypeConverter
    {
        /// <summary>
        /// VSeffectName is optional and defaults to an empty string.
        /// </summary>
        object Convert(Enum_Type_ShadePlotType enumType_ShadePlotType, string VSeffectName = "");
    }

    public interface IDllImportHandle
    {
        int Addcustompaper(string sDeviceName, string sMediaName, double dbPlotWidth, double dbPlotHeight, double dbTopMargin, double dbBottomMargin, double dbLeftMargin, double dbRightMargin, int Units);

        int Addcustompaper23(string sDeviceName, string sMediaName, double dbPlotWidth, double dbPlotHeight, double dbTopMargin, double dbBottomMargin, double dbLeftMargin, double dbRightMargin, int Units);

        int CedTrans(double[] ptFrom, IntPtr fromPt, IntPtr toPt, int desc, double[] pResult);

        IntPtr Setfocus(IntPtr hWnd);

        bool Internetgetconnectedstate(out int lpdwFlags, int dwReserved);

        long Writeprivateprofilestring(string section, string key, string val, string filePath);

        /// <summary>
        /// The text result is written into the StringBuilder the caller supplies, while the int is
        /// returned separately.
        /// </summary>
        int Getprivateprofilestring(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        int CadSetEnv(string mPath, string fPath);

        int CadGetEnv(string varName, StringBuilder retPath);
    }

    public interface IEntityPropertyPick
    {
        /// <summary>
        /// Each pick takes a prompt string and returns a float, string or Core_Point2d, depending
        /// on the property.
        /// </summary>
        float PickDistance(string startPrompt);

        float PickTextHeight(string startPrompt);

        string PickRGBColor(string startPrompt);

        string PickTextStyle(string startPrompt);

        float PickTextScaleFactor(string startPrompt);

        Core_Point2d PickOffsetPoint(string startPrompt);
    }

    public interface IDrawingDirectoryGenerator
    {
        /// <summary>
        /// Each data row is a map from string keys to string values. The first two methods also
        /// take an untyped location; the paged method takes none and reports a bool.
        /// </summary>
        void GenerateDrawingDirectory(TemplateDefinition template, List<Dictionary<string, string>> dataRows, object location);

        void DrawDirectoryTable(TemplateDefinition template, List<Dictionary<string, string>> dataRows, object location, short rowLineColorIndex);

        bool GenerateDrawingDirectoryPaged(TemplateDefinition template, List<Dictionary<string, string>> dataRows);
    }

    public interface IAiLispHost
    {
        /// <summary>
        /// Both async calls take a CancellationToken; the workflow call wraps its AutoLisp result
        /// in an ApiResponse.
        /// </summary>
        Task<ApiResponse<AutoLispContent>> InvokeWorkflowAsync(string endpoint, string payloadJson, CancellationToken cancellationToken);

        Task SendLispToCadAsync(string lispPath, string arguments, CancellationToken cancellationToken);

        void VerifyTrustedFolder(string targetLispFolder);
    }

    public interface IToolboxLispCancellationObserver
    {
        /// <summary>
        /// Each observer takes a callback and returns an IDisposable tied to that registration.
        /// </summary>
        IDisposable ObserveToolboxCancellation(Action onCancelled);
    }

    public interface IToolboxLispLifecycleObserver
    {
        IDisposable ObserveToolboxLispLifecycle(Action<ToolboxLispLifecycleSignal> onSignal);
    }
}
