using System;
using System.Windows;
using System.Windows.Controls;
using EplotPlugin_Cad_Core;

namespace EplotPlugin_Cad_ViewPlus.UI.Workspace
{
    public class WorkspacePaletteView : UserControl, IDisposable
    {
        private readonly StackPanel buttons = new StackPanel { Margin = new Thickness(6) };

        public WorkspacePaletteView()
        {
            Add("单张出图", f => f.EplotOpenSinglePlot());
            Add("批量出图", f => f.EplotOpenBatchPrint());
            Add("框选出图", f => f.EplotPlotSelectedEntity());
            Add("实体打印", f => f.EplotOpenSingleRealPrint());
            Add("按图框拆分DWG", f => f.EplotOpenSingleDWGSplit());
            Add("合并DWG", f => f.EplotOpenDwgMerge());
            Add("导入Excel表格", f => f.EplotImportXlsxToTable());
            Add("导出表格为Excel", f => f.EplotExportXlsxFromTable());
            Add("框选导出Excel", f => f.EplotExportXlsxFromGraphics());
            Add("图纸目录模板", f => f.EplotDirectoryTemplateConfigWindow());
            Add("生成图纸目录", f => f.EplotDirectoryGenerateWindow());
            Add("高级设置", f => f.EplotOpenConfigSettings());
            Add("AI助手", f => f.EplotAILispAssistant());
            Add("工具箱", f => f.EplotOpenToolbox());
            Add("官网主页", f => f.EplotOpenHomePage());
            Add("用户中心", f => f.EplotOpenUserCenter());
            Add("帮助", f => f.EplotHelp());
            Add("反馈", f => f.EplotFeedbacks());
            Add("关于", f => f.EplotAbout());
            Content = new ScrollViewer { Content = buttons, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        private void Add(string text, Action<CommandFactory> command)
        {
            buttons.Children.Add(ViewControls.MakeButton(text, () => command(CoreServiceLocator.CommandFactory)));
        }

        public void Dispose()
        {
            buttons.Children.Clear();
            Content = null;
        }
    }
}
