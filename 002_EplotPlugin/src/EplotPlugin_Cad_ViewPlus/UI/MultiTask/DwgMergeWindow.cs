using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Enum;
using Microsoft.Win32;
using static EplotPlugin_Cad_ViewPlus.ViewControls;

namespace EplotPlugin_Cad_ViewPlus.UI.MultiTask
{
    public class DwgMergeWindow : EplotWindowBase
    {
        private readonly CommandParameters parameters;
        private readonly DrawingListBox drawings = new DrawingListBox();
        private readonly TextBox output = new TextBox { MinWidth = 320 };
        private readonly TextBlock status = new TextBlock();

        public DwgMergeWindow(CommandParameters parameters) : base("合并DWG", 600, 460)
        {
            this.parameters = parameters;
            StackPanel bottom = new StackPanel();
            bottom.Children.Add(Row(new TextBlock { Text = "输出文件" }, output, MakeButton("...", Browse)));
            bottom.Children.Add(status);
            bottom.Children.Add(Row(MakeButton("合并", Merge), MakeButton("关闭", Close)));
            Content = Frame(Row(MakeButton("添加图纸", drawings.AddFiles), MakeButton("移除", drawings.RemoveSelected),
                MakeButton("上移", () => drawings.MoveSelected(-1)), MakeButton("下移", () => drawings.MoveSelected(1))), drawings, bottom);
        }

        private void Browse()
        {
            SaveFileDialog dialog = new SaveFileDialog { Filter = "DWG 图纸 (*.dwg)|*.dwg", FileName = "merged.dwg" };
            if (dialog.ShowDialog() == true)
                output.Text = dialog.FileName;
        }

        private async void Merge()
        {
            List<string> files = drawings.Files;
            if (files.Count == 0 || string.IsNullOrWhiteSpace(output.Text))
            {
                ShowMessage("请添加图纸并选择输出文件。");
                return;
            }
            status.Text = "正在合并...";
            // A batch cancelled before leaves the flag set, and the merge would stop before saving.
            Singleton<ExportTaskShut>.Instance.TaskShut = false;
            try
            {
                List<MergeFile> merge = files.Select((file, i) => new MergeFile { Index = i + 1, FilePath = file }).ToList();
                await PlotJobBuilder.SelectPlotter(parameters.BusinessOutPutType).MergeDwgsAsync(merge, output.Text);
                status.Text = "完成：" + output.Text;
                if (parameters.PostOpenBehavior == PostOpenBehavior.OpenPdfToConfig)
                    PlotJobBuilder.OpenOutputFolder(Path.GetDirectoryName(output.Text));
            }
            catch (Exception ex)
            {
                status.Text = "失败：" + ex.Message;
            }
        }
    }
}
