using System.Windows;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_ViewPlus.Common;

namespace EplotPlugin_Cad_ViewPlus.UI
{
    public class EplotWindowBase : Window
    {
        public EplotWindowBase(string title, double width, double height)
        {
            Title = title;
            Width = width;
            Height = height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Singleton<TerminateExitWindowManager>.Instance.Register(this);
        }

        protected void ShowMessage(string message)
        {
            MessageBox.Show(this, message, Title);
        }
    }
}
