/*
 * Hosts a WPF WebBrowser whose page scripts can call into the plug-in through EplotScriptBridge,
 * which they reach as window.external. The bridge's print methods for the current drawing and for
 * a selection run only when the command factory reports an active MDI document. The two batch
 * methods call the factory directly, without that check.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using EplotPlugin_Cad_Core;

namespace EplotPlugin_Cad_ViewPlus.UI.WebViewer
{
    public class WebViewCommonControl : UserControl
    {
        private readonly WebBrowser browser = new WebBrowser();

        public WebViewCommonControl(string url)
        {
            browser.ObjectForScripting = new EplotScriptBridge();
            Content = browser;
            NavigateTo(url);
        }

        public void NavigateTo(string url)
        {
            // A null or empty URL leaves the browser blank, while a relative or malformed URL
            // makes new Uri throw UriFormatException.
            if (!string.IsNullOrEmpty(url))
                browser.Navigate(new Uri(url));
        }
    }

    /// <summary>
    /// WebBrowser only accepts a public ComVisible object as ObjectForScripting and throws for any
    /// other.
    /// </summary>
    [ComVisible(true)]
    public class EplotScriptBridge
    {
        public bool HasActiveDocument() => CoreServiceLocator.CommandFactory.ValidateMdiActiveDocument();

        public void PrintCurrentPdf() => Run(f => f.EplotAICommand_PrintCurrentPdf());

        public void PrintCurrentDwf() => Run(f => f.EplotAICommand_PrintCurrentDwf());

        public void PrintCurrentReal() => Run(f => f.EplotAICommand_PrintCurrentReal());

        public void PrintSelectionPdf() => Run(f => f.EplotAICommand_PrintSelectionPdf());

        public void PrintSelectionDwf() => Run(f => f.EplotAICommand_PrintSelectionDwf());

        public void PrintSelectionReal() => Run(f => f.EplotAICommand_PrintSelectionReal());

        public void PrintBatchPdf() => CoreServiceLocator.CommandFactory.EplotAICommand_PrintBatchPdf();

        public void PrintBatchDwf() => CoreServiceLocator.CommandFactory.EplotAICommand_PrintBatchDwf();

        private static void Run(Action<CommandFactory> command)
        {
            if (CoreServiceLocator.CommandFactory.ValidateMdiActiveDocument())
                command(CoreServiceLocator.CommandFactory);
        }
    }
}
