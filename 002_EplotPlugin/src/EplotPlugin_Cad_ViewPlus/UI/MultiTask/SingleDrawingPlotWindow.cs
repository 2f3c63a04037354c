using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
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
    public class SingleDrawingPlotWindow : EplotWindowBase
    {
        private readonly CommandParameters parameters;
        private readonly BusinessMode mode;
        private readonly object selectObjects;
        private readonly AbstractPlotter plotter;
        private readonly DataGrid grid = new DataGrid { CanUserAddRows = false, CanUserDeleteRows = false };
        private readonly ComboBox devices = new ComboBox { MinWidth = 200 };
        private readonly ComboBox medias = new ComboBox { MinWidth = 200, DisplayMemberPath = nameof(PaperContent.LocalName) };
        private readonly ProgressBar progress = new ProgressBar();
        private readonly TextBlock status = new TextBlock();
        private List<PlotFrameRow> rows = new List<PlotFrameRow>();

        public SingleDrawingPlotWindow(CommandParameters parameters, BusinessMode mode = BusinessMode.JustPrint, object selectObjects = null)
            : base(mode == BusinessMode.DWGSplit ? "按图框拆分DWG" : mode == BusinessMode.RealPrint ? "实体打印" : "单张出图", 640, 480)
        {
            this.parameters = parameters;
            this.mode = mode;
            this.selectObjects = selectObjects;
            plotter = PlotJobBuilder.SelectPlotter(parameters.BusinessOutPutType, mode);
            plotter.OnExecuteTaskUpdateAsync = (percent, index, milliseconds, succeeded) =>
            {
                Dispatcher.Invoke(() =>
                {
                    progress.Value = percent;
                    status.Text = "图框 " + index + (succeeded ? " 完成" : " 失败");
                });
                return Task.CompletedTask;
            };

            UIElement top = null;
            if (mode == BusinessMode.RealPrint)
            {
                devices.ItemsSource = plotter.GetAllPlotterNames();
                devices.SelectionChanged += (s, e) =>
                {
                    medias.ItemsSource = plotter.GetPlotterContent(devices.SelectedItem as string)?.Papers;
                    medias.SelectedIndex = 0;
                };
                devices.SelectedIndex = 0;
                top = Row(new TextBlock { Text = "打印机" }, devices, new TextBlock { Text = "纸张" }, medias);
            }
            grid.MouseDoubleClick += (s, e) =>
            {
                if (grid.SelectedItem is PlotFrameRow row)
                    plotter.LookAt(row.Data.PlotFrame);
            };
            StackPanel bottom = new StackPanel();
            bottom.Children.Add(progress);
            bottom.Children.Add(status);
            bottom.Children.Add(Row(
                MakeButton("刷新", async () => await LoadFramesAsync()),
                MakeButton("预览", Preview),
                MakeButton(mode == BusinessMode.DWGSplit ? "拆分" : "打印", async () => await PlotAsync()),
                MakeButton("取消", () => Singleton<ExportTaskShut>.Instance.TaskShut = true),
                MakeButton("关闭", Close)));
            Content = Frame(top, grid, bottom);

            Loaded += async (s, e) =>
            {
                await LoadFramesAsync();
                if (parameters.PostOpenBehavior == PostOpenBehavior.AgainPrintInConfig)
                    await PlotAsync();
            };
        }

        private async Task LoadFramesAsync()
        {
            status.Text = "正在识别图框...";
            plotter.ReloadWithPrintCachingPapers();
            List<PlotFrame> frames = selectObjects != null
                ? await plotter.GetPlotFrameFormSelectObjectIdsAsync(selectObjects)
                : await plotter.GetPlotFrameFormActiveDocumentAsync();
            rows = PlotJobBuilder.ToRows(plotter, frames).Select(r => new PlotFrameRow(r)).ToList();
            grid.ItemsSource = rows;
            status.Text = "共 " + rows.Count + " 个图框";
        }

        private List<PlotFrameInfo> SelectedFrames()
        {
            string drawing = Path.GetFileNameWithoutExtension(plotter.GetCurrentDocumentFullName());
            PaperContent media = medias.SelectedItem as PaperContent;
            return PlotJobBuilder.ToFrameInfos(plotter, rows.Where(r => r.Plot).Select(r => r.Data), drawing, devices.SelectedItem as string, media?.MediaName);
        }

        private void Preview()
        {
            PreviewPlotResult result = plotter.ExecutePlotPreviewSync(SelectedFrames(), plotter.GetCurrentMdiActiveDocument(), null);
            if (!result.IsSuccess)
                ShowMessage(result.Message);
        }

        private async Task PlotAsync()
        {
            if (mode == BusinessMode.RealPrint && (devices.SelectedItem == null || medias.SelectedItem == null))
            {
                ShowMessage("请选择打印机和纸张。");
                return;
            }
            List<PlotFrameInfo> frames = SelectedFrames();
            if (frames.Count == 0)
            {
                ShowMessage("没有可打印的图框。");
                return;
            }
            Singleton<ExportTaskShut>.Instance.TaskShut = false;
            progress.Value = 0;
            try
            {
                object document = plotter.GetCurrentMdiActiveDocument();
                string folder = null;
                if (mode == BusinessMode.DWGSplit)
                {
                    string drawing = Path.GetFileNameWithoutExtension(plotter.GetCurrentDocumentFullName());
                    await plotter.ExecuteSplitTaskAsync(frames, document);
                    folder = PlotJobBuilder.SplitFolder(drawing);
                }
                else
                    await plotter.ExecutePlotTaskAsync(frames, document);
                status.Text = Singleton<ExportTaskShut>.Instance.TaskShut ? "已取消" : folder == null ? "完成" : "完成：" + folder;
                if (parameters.PostOpenBehavior == PostOpenBehavior.OpenPdfToConfig && mode != BusinessMode.RealPrint)
                    PlotJobBuilder.OpenOutputFolder(folder);
            }
            catch (Exception ex)
            {
                status.Text = "失败：" + ex.Message;
            }
        }
    }
}
