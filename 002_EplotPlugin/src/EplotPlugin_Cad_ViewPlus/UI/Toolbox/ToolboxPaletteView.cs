/*
 * Palette that lists remote toolbox tools and runs the selected one through the core command
 * factory. RefreshIfIdle downloads the tool list as JSON, sending AccountSession.UserToken as a
 * bearer header, and binds the list to the list box. Run streams status lines and events into the
 * read-only log, and Save exports the log text as a UTF-8 .txt file. IsBusy and the cancellation
 * source are shared: refresh and run return early while a run is in progress, and Cancel signals
 * the latest run's token.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.Design;
using Newtonsoft.Json;
using static EplotPlugin_Cad_ViewPlus.ViewControls;

namespace EplotPlugin_Cad_ViewPlus.UI.Toolbox
{
    public class ToolboxPaletteView : UserControl
    {
        private readonly ListBox tools = new ListBox { DisplayMemberPath = nameof(ToolboxExecutionImplementation.ToolId) };
        private readonly TextBox log = new TextBox { IsReadOnly = true, TextWrapping = TextWrapping.Wrap, Height = 160, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        /// <summary>
        /// Replaced at the start of every run and null before the first run, so Cancel does nothing
        /// until then.
        /// </summary>
        private CancellationTokenSource cancel;

        public ToolboxPaletteView()
        {
            StackPanel bottom = new StackPanel();
            bottom.Children.Add(Row(MakeButton("运行", Run), MakeButton("取消", () => cancel?.Cancel()), MakeButton("保存结果", Save), MakeButton("刷新", RefreshIfIdle)));
            bottom.Children.Add(log);
            Content = Frame(null, tools, bottom);
        }

        public bool IsBusy { get; private set; }

        public async void RefreshIfIdle()
        {
            if (IsBusy)
                return;
            try
            {
                string url = Singleton<Config>.Instance.ToolboxListUrl;
                // The blocking WebClient call runs on a pool thread, and the await then resumes on
                // the UI thread, where the list box may be updated.
                string json = await Task.Run(() =>
                {
                    using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                    {
                        client.Headers[HttpRequestHeader.Authorization] = "Bearer " + AccountSession.UserToken;
                        return client.DownloadString(url);
                    }
                });
                // A JSON body of just null leaves ItemsSource null, so the list shows nothing.
                tools.ItemsSource = JsonConvert.DeserializeObject<List<ToolboxExecutionImplementation>>(json);
            }
            catch (Exception ex)
            {
                log.Text = "工具列表加载失败：" + ex.Message;
            }
        }

        private async void Run()
        {
            if (IsBusy || !(tools.SelectedItem is ToolboxExecutionImplementation tool))
                return;
            // Set before the first await, so a second click or a refresh during the run returns
            // early.
            IsBusy = true;
            cancel = new CancellationTokenSource();
            log.Text = "";
            try
            {
                // The callbacks go through Dispatcher.Invoke, so the log writes still work if the
                // factory raises them off the UI thread.
                ToolboxExecutionResult result = await CoreServiceLocator.CommandFactory.EplotExecuteToolboxRpcAsync(
                    tool, "", "", "", Guid.NewGuid().ToString(), 120000,
                    status => Dispatcher.Invoke(() => log.AppendText(status + "\n")),
                    e => Dispatcher.Invoke(() => log.AppendText(e.EventType + " " + e.Code + " " + e.Message + "\n")),
                    cancel.Token);
                log.AppendText((result?.Success == true ? "完成：" : "失败：") + result?.Message + "\n");
            }
            catch (Exception ex)
            {
                log.AppendText("失败：" + ex.Message + "\n");
            }
            finally
            {
                // Cleared in finally, so a failed or cancelled run never leaves the palette stuck
                // busy.
                IsBusy = false;
            }
        }

        private async void Save()
        {
            try
            {
                // Without a selected tool, the file gets the fixed default name plus .txt.
                string name = (tools.SelectedItem as ToolboxExecutionImplementation)?.ToolId;
                await CoreServiceLocator.CommandFactory.EplotSaveToolboxExportAsync(
                    new ToolboxExportFile { FileName = (name ?? "执行结果") + ".txt", Content = Encoding.UTF8.GetBytes(log.Text) }, CancellationToken.None);
            }
            catch (Exception ex)
            {
                log.AppendText("保存失败：" + ex.Message + "\n");
            }
        }
    }
}
