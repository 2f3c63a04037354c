/*
 * Window whose whole content is a WebViewCommonControl navigated to the given URL.
 */
namespace EplotPlugin_Cad_ViewPlus.UI.WebViewer
{
    public class WebViewCommonWindow : EplotWindowBase
    {
        public WebViewCommonWindow(string url) : base(url, 1100, 760)
        {
            Content = new WebViewCommonControl(url);
        }
    }
}
