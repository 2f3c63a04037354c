/*
 * Builds a non-resizable about dialog with a large title line, a line showing this assembly's
 * version number read at run time, and one OK button that closes the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using static EplotPlugin_Cad_ViewPlus.ViewControls;

namespace EplotPlugin_Cad_ViewPlus.UI.Other
{
    public class EplotAboutWindow : EplotWindowBase
    {
        public EplotAboutWindow() : base("关于易普出图", 320, 180)
        {
            ResizeMode = ResizeMode.NoResize;
            Content = Frame(
                new TextBlock { Text = "易普出图", FontSize = 18, Margin = new Thickness(2, 2, 2, 8) },
                new TextBlock { Text = "版本 " + typeof(EplotAboutWindow).Assembly.GetName().Version },
                Row(MakeButton("确定", Close)));
        }
    }
}
