using System.Windows;
using System.Windows.Controls;

namespace EplotPlugin_Cad_ViewPlus.Common
{
    public static class RegestryThemeHelper
    {
        public static void RegestryCommonTheme()
        {
            if (Application.Current == null)
                new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };

            ResourceDictionary theme = new ResourceDictionary();
            theme.Add(typeof(Button), MakeStyle(typeof(Button), new Thickness(4), new Thickness(10, 3, 10, 3)));
            theme.Add(typeof(TextBox), MakeStyle(typeof(TextBox), new Thickness(2), new Thickness(2)));
            theme.Add(typeof(ComboBox), MakeStyle(typeof(ComboBox), new Thickness(2), new Thickness(4, 2, 4, 2)));
            theme.Add(typeof(CheckBox), MakeStyle(typeof(CheckBox), new Thickness(2, 6, 2, 6), new Thickness(2)));
            theme.Add(typeof(ProgressBar), new Style(typeof(ProgressBar)) { Setters = { new Setter(FrameworkElement.HeightProperty, 16.0), new Setter(FrameworkElement.MarginProperty, new Thickness(2)) } });
            Application.Current.Resources.MergedDictionaries.Add(theme);
        }

        private static Style MakeStyle(System.Type type, Thickness margin, Thickness padding)
        {
            Style style = new Style(type);
            style.Setters.Add(new Setter(FrameworkElement.MarginProperty, margin));
            style.Setters.Add(new Setter(Control.PaddingProperty, padding));
            return style;
        }
    }
}
