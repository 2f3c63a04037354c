using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.DataClass;
using static EplotPlugin_Cad_ViewPlus.ViewControls;

namespace EplotPlugin_Cad_ViewPlus.UI.Other
{
    public class DirectoryTemplateConfigWindow : EplotWindowBase
    {
        private readonly ListBox list = new ListBox();
        private readonly TextBox name = new TextBox();
        private readonly ContentControl editor = new ContentControl();
        private TemplateDefinition current;
        private DataGrid columns;

        public DirectoryTemplateConfigWindow() : base("图纸目录模板", 860, 640)
        {
            list.SelectionChanged += (s, e) =>
            {
                if (list.SelectedItem is string selected)
                    Edit(selected, DirectoryTemplateStore.Load(selected));
            };
            DockPanel left = Frame(null, list, Row(
                MakeButton("新建", () => Edit("新模板", new TemplateDefinition())),
                MakeButton("删除", Delete)));
            left.Width = 220;
            DockPanel.SetDock(left, Dock.Left);
            DockPanel right = Frame(
                Form(("模板名称", name), ("可用列键", new TextBlock { Text = string.Join(", ", DirectoryTemplateStore.ColumnKeys()), TextWrapping = TextWrapping.Wrap })),
                editor,
                Row(MakeButton("保存", Save), MakeButton("关闭", Close)));
            DockPanel root = new DockPanel();
            root.Children.Add(left);
            root.Children.Add(right);
            Content = root;
            Refresh();
        }

        private void Refresh()
        {
            list.ItemsSource = DirectoryTemplateStore.Names();
        }

        private void Edit(string templateName, TemplateDefinition template)
        {
            current = template;
            current.Columns = current.Columns ?? new List<ColumnTemplate>();
            name.Text = templateName;
            string[] scalars = typeof(TemplateDefinition).GetProperties().Where(p => p.CanWrite && p.Name != nameof(TemplateDefinition.Columns)).Select(p => p.Name).ToArray();
            columns = new DataGrid { ItemsSource = current.Columns, CanUserAddRows = true };
            StackPanel picks = new StackPanel();
            picks.Children.Add(Row(DirectoryTemplateStore.TemplatePickFields.Select(f => MakeButton("拾取 " + f, () => Pick(current, f))).ToArray()));
            picks.Children.Add(Row(DirectoryTemplateStore.ColumnPickFields.Select(f => MakeButton("拾取列 " + f, () => Pick(columns.SelectedItem as ColumnTemplate, f))).ToArray()));
            editor.Content = Frame(new ScrollViewer { Content = PropertyForm(current, scalars), MaxHeight = 260 }, columns, picks);
        }

        // The window steps aside while the user picks in the drawing, then shows the picked value.
        private void Pick(object target, string field)
        {
            if (target == null)
            {
                ShowMessage("请先选择一列。");
                return;
            }
            columns.CommitEdit(DataGridEditingUnit.Row, true);
            Hide();
            try
            {
                DirectoryTemplateStore.Pick(target, field);
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
            }
            finally
            {
                Show();
            }
            Edit(name.Text, current);
            columns.SelectedItem = target as ColumnTemplate;
        }

        private void Save()
        {
            if (current == null || string.IsNullOrWhiteSpace(name.Text))
                return;
            columns.CommitEdit(DataGridEditingUnit.Row, true);
            DirectoryTemplateStore.Save(name.Text.Trim(), current);
            Refresh();
        }

        private void Delete()
        {
            if (list.SelectedItem is string selected)
            {
                DirectoryTemplateStore.Delete(selected);
                current = null;
                editor.Content = null;
                Refresh();
            }
        }
    }
}
