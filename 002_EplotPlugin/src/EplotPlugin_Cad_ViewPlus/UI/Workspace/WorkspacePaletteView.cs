/*
 * Builds a scrollable column of buttons, and each button sends one fixed CAD command name to the
 * active drawing's command line. Dispose empties the panel and detaches the content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Application = ZwSoft.ZwCAD.ApplicationServices.Application;

namespace EplotPlugin_Cad_ViewPlus.UI.Workspace
{
    public class WorkspacePaletteView : UserControl, IDisposable
    {
        private readonly StackPanel buttons = new StackPanel { Margin = new Thickness(6) };

        public WorkspacePaletteView()
        {
            // Buttons appear from top to bottom in the order of these calls.
            Add("单张出图", "EPPLOT");
            Add("批量出图", "EPBATCH");
            Add("框选出图", "EPFRAME");
            Add("实体打印", "EPPRINTER");
            Add("按图框拆分DWG", "EPSPLIT");
            Add("合并DWG", "EPMERGE");
            Add("导入Excel表格", "EPXLIN");
            Add("导出表格为Excel", "EPXLOUT");
            Add("框选导出Excel", "EPXLAREA");
            Add("图纸目录模板", "EPDIRTPL");
            Add("生成图纸目录", "EPDIRGEN");
            Add("高级设置", "EPSETTING");
            Add("AI助手", "EPAI");
            Add("工具箱", "EPTOOL");
            Add("官网主页", "EPHOME");
            Add("用户中心", "EPUSER");
            Add("帮助", "EPHELP");
            Add("反馈", "EPFEEDBACK");
            Add("关于", "EPABOUT");
            Content = new ScrollViewer { Content = buttons, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        // 按钮把命令发送到当前文档，由 CAD 在文档上下文中执行
        private void Add(string text, string command)
        {
            // The trailing space ends the command the way Enter would. The document is looked up
            // when the button is clicked, not when it is built, and with no open drawing the ?.
            // makes the click do nothing.
            buttons.Children.Add(ViewControls.MakeButton(text,
                () => Application.DocumentManager.MdiActiveDocument?.SendStringToExecute(command + " ", true, false, true)));
        }

        public void Dispose()
        {
            buttons.Children.Clear();
            Content = null;
        }
    }
}
