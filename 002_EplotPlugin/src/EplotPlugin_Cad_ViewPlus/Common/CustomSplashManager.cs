using System.Windows;
using System.Windows.Controls;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Interface;

namespace EplotPlugin_Cad_ViewPlus.Common
{
    public class CustomSplashManager : ICustomSplashManager
    {
        public static CustomSplashManager Instance { get; } = new CustomSplashManager();

        private Window splash;

        public void ShowSplash(string message)
        {
            CloseSplash();
            splash = new Window
            {
                Width = 260,
                Height = 90,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Topmost = true,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = new TextBlock { Text = message, FontSize = 16, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center }
            };
            Singleton<TerminateExitWindowManager>.Instance.Register(splash);
            splash.Show();
        }

        public void CloseSplash()
        {
            splash?.Close();
            splash = null;
        }
    }
}
