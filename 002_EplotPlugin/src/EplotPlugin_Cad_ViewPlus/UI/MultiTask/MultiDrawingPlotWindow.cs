using System;
using System.Collections.Generic;
using System.Windows.Controls;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Enum;
using static EplotPlugin_Cad_ViewPlus.ViewControls;

namespace EplotPlugin_Cad_ViewPlus.UI.MultiTask
{
    public class MultiDrawingPlotWindow : EplotWindowBase
    {
        private readonly CommandParameters parameters;
        private readonly DrawingListBox drawings = new DrawingListBox();
        private readonly ProgressBar progress = new ProgressBar();
        private readonly TextBlock status = new TextBlock();

        public MultiDrawingPlotWindow(CommandParameters parameters) : base("批量出图", 600, 460)
        {
            this.parameters = parameters;
            StackPanel bottom = new StackPanel();
            bottom.Children.Add(progress);
            bottom.Children.Add(status);
            bottom.Children.Add(Row(
                MakeButton("开始", PlotAll),
                MakeButton("取消", () => Singleton<ExportTaskShut>.Instance.TaskShut = true),
                MakeButton("关闭", Close)));
            Content = Frame(Row(MakeButton("添加图纸", drawings.AddFiles), MakeButton("移除", drawings.RemoveSelected)), drawings, bottom);
        }

        private async void PlotAll()
        {
            List<string> files = drawings.Files;
            List<string> failures = await PlotJobBuilder.PlotDrawingsAsync(PlotJobBuilder.SelectPlotter(parameters.BusinessOutPutType), files, (percent, text) =>
            {
                progress.Value = percent;
                status.Text = text;
            });
            if (failures.Count > 0)
                status.Text = string.Join(Environment.NewLine, failures);
            if (parameters.PostOpenBehavior == PostOpenBehavior.OpenPdfToConfig && files.Count > 0)
                PlotJobBuilder.OpenOutputFolder();
        }
    }
}
