using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Enum;
using EplotPlugin_Cad_ViewPlus.Net.ViewModels;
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
            AbstractPlotter plotter = PlotJobBuilder.SelectPlotter(parameters.BusinessOutPutType);
            plotter.ReloadWithPrintCachingPapers();
            Singleton<ExportTaskShut>.Instance.TaskShut = false;
            progress.Value = 0;
            for (int i = 0; i < files.Count && !Singleton<ExportTaskShut>.Instance.TaskShut; i++)
            {
                status.Text = "(" + (i + 1) + "/" + files.Count + ") " + Path.GetFileName(files[i]);
                object document = plotter.OpenDwg(files[i]);
                try
                {
                    List<PlotFrame> frames = await plotter.GetPlotFrameFormDwgAsync(document);
                    List<PlotFrameInfo> infos = PlotJobBuilder.ToFrameInfos(plotter, PlotJobBuilder.ToRows(plotter, frames), Path.GetFileNameWithoutExtension(files[i]));
                    if (infos.Count > 0)
                        await plotter.ExecutePlotTaskAsync(infos, document);
                }
                catch (Exception ex)
                {
                    status.Text = Path.GetFileName(files[i]) + " 失败：" + ex.Message;
                }
                finally
                {
                    plotter.CloseDwg(document);
                }
                progress.Value = (i + 1) * 100.0 / files.Count;
            }
            status.Text = Singleton<ExportTaskShut>.Instance.TaskShut ? "已取消" : "完成";
            if (parameters.PostOpenBehavior == PostOpenBehavior.OpenPdfToConfig && files.Count > 0)
                PlotJobBuilder.OpenOutputFolder();
        }
    }
}
