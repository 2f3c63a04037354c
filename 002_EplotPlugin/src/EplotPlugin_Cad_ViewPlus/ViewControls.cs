/*
 * Static helpers that build WPF layouts in code: buttons wired to actions, horizontal rows, a
 * docked frame, a two-column label/editor grid, and editors bound two-way to an object's
 * properties by reflection. PropertyForm passes PropertyEditor's results into Form, so a form can
 * be built from property names alone.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EplotPlugin_Cad_ViewPlus
{
    public static class ViewControls
    {
        public static Button MakeButton(string text, Action click)
        {
            Button button = new Button { Content = text };
            // The handler ignores the sender and the event arguments and just calls the action, so
            // a null action fails only when the button is clicked.
            button.Click += (s, e) => click();
            return button;
        }

        public static StackPanel Row(params UIElement[] items)
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
            foreach (UIElement item in items)
                panel.Children.Add(item);
            return panel;
        }

        /// <summary>
        /// Any part may be null. Top and bottom are added before center because DockPanel's last
        /// child fills the space left over, which is what puts center in the middle.
        /// </summary>
        public static DockPanel Frame(UIElement top, UIElement center, UIElement bottom)
        {
            DockPanel dock = new DockPanel { Margin = new Thickness(6) };
            if (top != null)
            {
                DockPanel.SetDock(top, Dock.Top);
                dock.Children.Add(top);
            }
            if (bottom != null)
            {
                DockPanel.SetDock(bottom, Dock.Bottom);
                dock.Children.Add(bottom);
            }
            if (center != null)
                dock.Children.Add(center);
            return dock;
        }

        public static Grid Form(params (string label, UIElement editor)[] rows)
        {
            Grid grid = new Grid { Margin = new Thickness(2) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            foreach ((string label, UIElement editor) in rows)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                TextBlock text = new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2, 2, 8, 2) };
                // Each pair goes in the row just added. For example, the third pair lands in row
                // 2, with its label in the auto-width column 0 and its editor in column 1.
                Grid.SetRow(text, grid.RowDefinitions.Count - 1);
                Grid.SetRow(editor, grid.RowDefinitions.Count - 1);
                Grid.SetColumn(editor, 1);
                grid.Children.Add(text);
                grid.Children.Add(editor);
            }
            return grid;
        }

        public static FrameworkElement PropertyEditor(object source, string propertyName)
        {
            // A name that isn't a public property gives null here, and property.PropertyType then
            // throws NullReferenceException.
            PropertyInfo property = source.GetType().GetProperty(propertyName);
            // The PropertyChanged trigger writes every keystroke or pick straight back to the
            // source property.
            Binding binding = new Binding(propertyName) { Source = source, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            if (property.PropertyType.IsEnum)
            {
                // Distinct drops enum members that share a numeric value, because GetValues lists
                // each alias separately.
                ComboBox combo = new ComboBox { ItemsSource = Enum.GetValues(property.PropertyType).Cast<object>().Distinct().ToList() };
                combo.SetBinding(ComboBox.SelectedItemProperty, binding);
                return combo;
            }
            if (property.PropertyType == typeof(bool))
            {
                CheckBox check = new CheckBox();
                check.SetBinding(CheckBox.IsCheckedProperty, binding);
                return check;
            }
            TextBox box = new TextBox();
            box.SetBinding(TextBox.TextProperty, binding);
            return box;
        }

        public static Grid PropertyForm(object source, params string[] propertyNames)
        {
            return Form(propertyNames.Select(name => (name, (UIElement)PropertyEditor(source, name))).ToArray());
        }
    }
}
