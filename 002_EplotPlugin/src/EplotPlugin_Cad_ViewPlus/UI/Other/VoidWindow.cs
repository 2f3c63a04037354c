/*
 * Creates an invisible zero-size window that has no border and stays off the taskbar, and
 * registers it with the shared TerminateExitWindowManager instance as soon as it is constructed.
 */
using System.Windows;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_ViewPlus.Common;

namespace EplotPlugin_Cad_ViewPlus.UI.Other
{
    public class VoidWindow : Window
    {
        public VoidWindow()
        {
            Width = 0;
            Height = 0;
            WindowStyle = WindowStyle.None;
            ShowInTaskbar = false;
            Visibility = Visibility.Hidden;
            Singleton<TerminateExitWindowManager>.Instance.Register(this);
        }
    }
}
