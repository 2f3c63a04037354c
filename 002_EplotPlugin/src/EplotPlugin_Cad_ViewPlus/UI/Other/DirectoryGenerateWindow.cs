using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.Enum;
using static EplotPlugin_Cad_ViewPlus.ViewControls;

namespace EplotPlugin_Cad_ViewPlus.UI.Other
{
    public class DirectoryGenerateWindow : EplotWindowBase
    {
        private readonly ComboBox templates = new ComboBox { ItemsSource = DirectoryTemplateStore.Names(), MinWidth = 220 };
        private readonly ListBox preview = new ListBox();
        private readonly TextBlock status = new TextBlock();
        private List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();

        public DirectoryGenerateWindow() : base("生成图纸目录", 600, 460)
        {
            templates.SelectedIndex = 0;
            StackPanel bottom = new StackPanel();
            bottom.Children.Add(status);
            bottom.Children.Add(Row(MakeButton("读取图框", LoadRows), MakeButton("生成目录", Generate), MakeButton("关闭", Close)));
            Content = Frame(Row(new TextBlock { Text = "模板" }, templates), preview, bottom);
        }

        private async void LoadRows()
        {
            AbstractPlotter plotter = PlotJobBuilder.SelectPlotter(OutputFormat.Default);
            plotter.ReloadWithPrintCachingPapers();
            rows = DirectoryTemplateStore.BuildRows(PlotJobBuilder.ToRows(plotter, await plotter.GetPlotFrameFormActiveDocumentAsync()));
            preview.ItemsSource = rows.Select(r => string.Join(" | ", r.Values)).ToList();
            status.Text = "共 " + rows.Count + " 行";
        }

        private void Generate()
        {
            if (!(templates.SelectedItem is string name) || rows.Count == 0)
            {
                ShowMessage("请选择模板并读取图框。");
                return;
            }
            Hide();
            try
            {
                bool done = CoreServiceLocator.DrawingDirectoryGenerator.GenerateDrawingDirectoryPaged(DirectoryTemplateStore.Load(name), rows);
                status.Text = done ? "目录已生成" : "未生成目录";
            }
            catch (Exception ex)
            {
                status.Text = "失败：" + ex.Message;
            }
            finally
            {
                Show();
            }
        }
    }
}
