/*
 * Implements the plugin's ZWCAD commands as overrides of CommandFactory: importing and exporting
 * Excel tables, opening web pages and modeless plot, merge and directory windows, hosting three
 * dockable palettes, running toolbox scripts and saving their results. Most commands read the
 * active document from the document manager and report progress on its command line. The table
 * import and export commands send a module message only after they finish; returns on cancel or on
 * an empty selection skip it. The workspace, toolbox and AI assistant palettes are kept in static
 * fields, so every instance of this class reuses the same palette. All three palettes get their
 * first size from GetPaletteSetSizeForToolbox. The toolbox execution methods only check for an
 * active document and choose a runner; the script work itself happens in the runner they call.
 */
using CadTableExport;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.Common.CadToExcel;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Enum;
using EplotPlugin_Cad_ViewPlus.Common;
using EplotPlugin_Cad_ViewPlus.UI;
using EplotPlugin_Cad_ViewPlus.UI.CongfigSetting;
using EplotPlugin_Cad_ViewPlus.UI.MultiTask;
using EplotPlugin_Cad_ViewPlus.UI.Other;
using EplotPlugin_Cad_ViewPlus.UI.Toolbox;
using EplotPlugin_Cad_ViewPlus.UI.WebViewer;
using EplotPlugin_Cad_ViewPlus.UI.Workspace;
using EplotPlugin_Cad_ViewPlus.Net.ViewModels;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Forms;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;

using EplotPlugin_Cad_Core.Interface;
using MessageBox = DevExpress.Xpf.Core.DXMessageBox;
using DataClassEnumTypeFeatureKey = EplotPlugin_Cad_Core.DataClass.Enum_Type_FeatureKey;
using PrintEntrySource = EplotPlugin_Cad_Core.DataClass.PrintEntrySource;
using ZwTypedValue = ZwSoft.ZwCAD.DatabaseServices.TypedValue;
using ZwApplication = ZwSoft.ZwCAD.ApplicationServices.Application;
using ZwPaletteSet = ZwSoft.ZwCAD.Windows.PaletteSet;
using ZwPaletteSetStyles = ZwSoft.ZwCAD.Windows.PaletteSetStyles;
using ZwDockSides = ZwSoft.ZwCAD.Windows.DockSides;

namespace EplotPlugin.Commands
{
    /// <summary>
    /// Each public override backs one plugin command. The class has no instance fields, so state
    /// that must outlive a single command call lives in the static palette fields below.
    /// </summary>
    public class EplotCommandHost : CommandFactory
    {
        //导入Excel到CAD表格
        public override void EplotImportXlsxToTable()
        {
            var doc = ZwApplication.DocumentManager.MdiActiveDocument;
            // The editor is used only for short status messages on the command line.
            Editor ed = doc.Editor;

            // The using block disposes the dialog after it is read. The loader call inside it runs
            // while the dialog object still exists, but after the dialog has closed.
            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Title = "选择要导入的 Excel 文件";
                // FilterIndex is 1-based, so index 1 selects the .xlsx entry, which is the first
                // filter pair.
                ofd.Filter = "Excel 工作簿 (*.xlsx)|*.xlsx|Excel 97-2003 (*.xls)|*.xls";
                ofd.FilterIndex = 1;
                ofd.CheckFileExists = true;
                ofd.Multiselect = false;
                ofd.RestoreDirectory = true;

                // Cancelling returns before the module message at the end of the method, so that
                // message is only sent after a file was chosen.
                if (ofd.ShowDialog() != DialogResult.OK)
                {
                    ed.WriteMessage("\n已取消。");
                    return;
                }

                string filePath = ofd.FileName;
                // CheckFileExists already checks the file inside the dialog. This second check
                // runs just before loading and catches a file that went missing after the dialog
                // closed.
                if (!File.Exists(filePath))
                {
                    ed.WriteMessage("\n文件不存在：" + filePath);
                    return;
                }

                //开始导入
                //传入1e-6的精度，否则Cad文件数值不会等于xlsx的数据，精度不够，会出现0.19999的问题
                AbstractCadTableToXlsxDetector cadTableToXlsxDetector = new CadTableXlsxLoader(1e-6);

                //加载到CAD
                cadTableToXlsxDetector.LoadXlsxFileToCad(filePath);
            }

            //通知按钮激活, 通用表格导入
            ModuleInvokeSender.SendModuleMessage(Enum_Type_ModuleName.EPLOTMODULE_XLSXTOCAD);
        }

        //将CAD图纸表格导出为Excel
        public override void EplotExportXlsxFromTable()
        {
            var doc = ZwApplication.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            // 用文档名作为 xlsx 候选名
            string baseName = Path.GetFileNameWithoutExtension(doc.Name);
            // This gives the suggested file name. For a document named "D:\work\plan.dwg" the base
            // is "plan" and the suggested file is "plan_table.xlsx". An empty base, as for a name
            // with no file part, falls back to "drawing".
            if (string.IsNullOrEmpty(baseName)) baseName = "drawing";

            //选择要解析导出数据的CAD文件表格，返回统一模型
            CoreTableModel model = CoreServiceLocator.TableBuilder.SelectCadTableToModel();

            // A null model means the table selection produced nothing. The method then returns
            // silently, with no message and no module notification.
            if (model == null)
                return;

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Title = "导出为 Excel";
                sfd.Filter = "Excel 工作簿 (*.xlsx)|*.xlsx";
                sfd.FilterIndex = 1;
                sfd.AddExtension = true;
                sfd.DefaultExt = "xlsx";
                sfd.OverwritePrompt = true;
                sfd.RestoreDirectory = true;
                // OverwritePrompt lets the dialog ask about existing files, and AddExtension with
                // DefaultExt appends ".xlsx" when the user types a name without it.
                sfd.FileName = baseName + "_table.xlsx";

                if (sfd.ShowDialog() != DialogResult.OK)
                {
                    ed.WriteMessage("\n已取消。");
                    return;
                }

                //先导出数据到Excel
                string outPath = sfd.FileName;
                // The try covers both the write and the follow-up prompt. An exception from either
                // is shown in a dialog and on the command line. It then falls through to the
                // module message, because only the cancel path returns early.
                try
                {
                    CoreServiceLocator.ExcelTableWriter.SaveModelToPath(model, outPath);
                    ed.WriteMessage("\n已导出：" + outPath + "\n");

                    if (MessageBox.Show("Excel 导出已完成，是否打开文件所在位置?", "操作完成", System.Windows.MessageBoxButton.YesNo)
                        == MessageBoxResult.Yes)
                    {
                        // The /select switch opens the containing folder with the file
                        // highlighted. The path is wrapped in quotes so that paths with spaces
                        // stay one argument.
                        Process.Start("explorer.exe", "/select,\"" + outPath + "\"");
                    }
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show("导出失败：" + ex.Message, "错误", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    ed.WriteMessage("\n导出失败：" + ex.Message + "\n");
                }
            }

            //通知按钮激活，通用表格导出
            ModuleInvokeSender.SendModuleMessage(Enum_Type_ModuleName.EPLOTMODULE_CADTOXLSX);
        }

        //将CAD图纸绘制的表格导出为Excel文件以便可以直接输出PDF
        public override void EplotExportXlsxFromGraphics()
        {
            var doc = ZwApplication.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            // 用文档名作为 xlsx 候选名
            string baseName = Path.GetFileNameWithoutExtension(doc.Name);
            if (string.IsNullOrEmpty(baseName)) baseName = "drawing";

            //选择要解析导出数据的CAD文件表格，返回统一模型
            var tableModel = CoreServiceLocator.CadTableOperation.CadEntitiesToTableCellContents();
            if (tableModel == null || tableModel.Count == 0)
            {
                // Both a null and a zero-count result end here with a message, and no module
                // notification is sent.
                ed.WriteMessage("\n所选区域未识别到可导出的表格内容。");
                return;
            }

            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Title = "将表格导出为 Excel 文件";
                sfd.Filter = "Excel 工作簿 (*.xlsx)|*.xlsx";
                sfd.FilterIndex = 1;
                sfd.AddExtension = true;
                sfd.DefaultExt = "xlsx";
                sfd.OverwritePrompt = true;
                sfd.RestoreDirectory = true;
                sfd.FileName = baseName + "_table.xlsx";

                if (sfd.ShowDialog() != DialogResult.OK)
                {
                    ed.WriteMessage("\n已取消。");
                    return;
                }

                //先导出数据到Excel
                string outPath = sfd.FileName;
                try
                {
                    // The exporter takes the cell collection and output path directly. It does not
                    // use the service locator writer that the table export path uses.
                    ExcelTableExporter.Export(
                        tableModel,
                        outPath
                    );

                    ed.WriteMessage("\n已导出：" + outPath + "\n");
                    if (MessageBox.Show("Excel 导出已完成，是否打开文件所在位置?", "操作完成", System.Windows.MessageBoxButton.YesNo)
                        == MessageBoxResult.Yes)
                    {
                        Process.Start("explorer.exe", "/select,\"" + outPath + "\"");
                    }
                }
                catch (System.Exception ex)
                {
                    // Failures here are reported only on the command line, with no dialog. Because
                    // the exception is caught, the module message after the dialog block is still
                    // sent.
                    ed.WriteMessage("\n导出失败：" + ex.Message + "\n");
                }
            }

            //通知按钮激活，窗框选择导出表格
            ModuleInvokeSender.SendModuleMessage(Enum_Type_ModuleName.EPLOTMODULE_CADTOXLSXBYWIN);
        }

        //易普官网
        public override void EplotOpenHomePage()
        {
            try
            {
                 // The URL comes from the shared Config singleton. Any exception while creating or
                 // showing the window is shown to the user instead of propagating to CAD.
                 WebViewCommonWindow webViewCommonWindow = new WebViewCommonWindow(Singleton<Config>.Instance.EditionWebAppHomeURL);
                 webViewCommonWindow.Show();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //用户中心
        public override void EplotOpenUserCenter()
        {
            try
            {
                WebViewCommonWindow webViewCommonWindow = new WebViewCommonWindow(Singleton<Config>.Instance.EplotWebUserUrl);
                webViewCommonWindow.Show();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //打开多任务批量打印
        public override void EplotOpenBatchPrint()
        {
            // ShowModelessWindow keeps CAD usable while the window is open. The batch window gets
            // the default output format and the OpenPdfToConfig post-open behavior, the same as
            // the other menu-driven plot commands.
            ZwApplication.ShowModelessWindow(new MultiDrawingPlotWindow(new CommandParameters
            {
                BusinessOutPutType = OutputFormat.Default,
                PostOpenBehavior = PostOpenBehavior.OpenPdfToConfig
            }));
        }

        /// <summary>
        /// These palette fields are static, so every instance of the command host shares one
        /// workspace palette, one AI assistant palette and one toolbox palette. Each palette is
        /// created on first use and then reused.
        /// </summary>
        private static ZwPaletteSet s_paletteSet;
        private static ElementHost s_workspaceHost;
        private static ZwPaletteSet s_aiAssistantPaletteSet;
        private static WebViewCommonControl s_webViewer;
        private static ZwPaletteSet s_toolboxPaletteSet;
        private static ToolboxPaletteView s_toolboxView;
        private static ElementHost s_toolboxHost;

        // 打开工作区
        public override void EplotOpenWorkspace()
        {
            // If the workspace palette already exists, it is only shown and focused. Nothing is
            // rebuilt, so the view keeps its state.
            if (s_paletteSet != null)
            {
                s_paletteSet.Visible = true;
                s_workspaceHost?.Focus();
                return;
            }

            // The splash is closed in the finally block, so it goes away even if building the
            // palette throws.
            CustomSplashManager.Instance.ShowSplash("加载中...");

            // These are locals so that the Disposed handler captures these exact instances, not
            // whatever the static fields hold later.
            ZwPaletteSet paletteSet;
            ElementHost host;
            WorkspacePaletteView view;
            try
            {
                paletteSet = new ZwPaletteSet("易普出图工作区")
                {
                    Style = ZwPaletteSetStyles.ShowAutoHideButton
                          | ZwPaletteSetStyles.ShowCloseButton
                          | ZwPaletteSetStyles.Snappable,
                    KeepFocus = true
                };

                // 允许停靠
                paletteSet.DockEnabled = ZwDockSides.Left | ZwDockSides.Right;

                // 创建视图 + WPF 宿主
                view = new WorkspacePaletteView();
                host = new ElementHost
                {
                    Dock = DockStyle.Fill,
                    Child = view
                };

                // The ElementHost wraps the WPF view so it can sit inside the palette set as a tab
                // named here.
                paletteSet.Add("工作区", host);
                // The static fields are set before the palette is shown. A repeated command call
                // then takes the reuse branch above instead of building a second palette.
                s_paletteSet = paletteSet;
                s_workspaceHost = host;

                // When the host is disposed, the view is disposed too. The statics are cleared
                // only if they still point at these objects, so a stale handler cannot null out a
                // newer palette. After clearing, the next EplotOpenWorkspace builds a fresh
                // palette.
                host.Disposed += (_, __) =>
                {
                    view.Dispose();
                    if (ReferenceEquals(s_workspaceHost, host))
                        s_workspaceHost = null;
                    if (ReferenceEquals(s_paletteSet, paletteSet))
                        s_paletteSet = null;
                };

                // 显示并设置尺寸
                paletteSet.Visible = true;
                // Size and dock are applied after the palette is made visible. Docking is limited
                // to left and right by DockEnabled above.
                paletteSet.Size = GetPaletteSetSizeForToolbox();

                // 可视需要：自动停到左侧；如果你更想要“浮动窗口”体验，把下一行注释掉
                paletteSet.Dock = ZwDockSides.Left;
            }
            finally
            {
                CustomSplashManager.Instance.CloseSplash();
            }
        }

        /// <summary>
        ///    打开高级配置面板
        /// </summary>
        public override void EplotOpenConfigSettings()
        {
            // The configuration window opens modeless, so CAD stays usable while settings are
            // edited.
            ZwApplication.ShowModelessWindow(new ConfigSettingWindow());
        }

        /// <summary>
        /// This overload forwards to the entry-source overload with PrintEntrySource.Other, so both
        /// share one construction path.
        /// </summary>
        public override void EplotOpenSinglePlot()
        {
            EplotOpenSinglePlot(PrintEntrySource.Other);
        }
        /// <summary>单独按流程打印界面</summary>
        public override void EplotOpenSinglePlot(PrintEntrySource entrySource)
        {
            // The entry source is passed to the window through CommandParameters. JustPrint
            // selects the window's print-only mode.
            ZwApplication.ShowModelessWindow(new SingleDrawingPlotWindow(new CommandParameters
            {
                EntrySource = entrySource,
                BusinessOutPutType = OutputFormat.Default,
                PostOpenBehavior = PostOpenBehavior.OpenPdfToConfig
            },BusinessMode.JustPrint));
        }
        /// <summary>
        /// This uses the same window as single plotting, and BusinessMode.DWGSplit selects its
        /// split behavior.
        /// </summary>
        public override void EplotOpenSingleDWGSplit()
        {
            //按DWG文件拆分打印
            ZwApplication.ShowModelessWindow(new SingleDrawingPlotWindow(new CommandParameters
            {
                BusinessOutPutType = OutputFormat.Default,
                PostOpenBehavior = PostOpenBehavior.OpenPdfToConfig
            },BusinessMode.DWGSplit));
        }

        /// <summary>
        /// The DWG merge window receives the same default output parameters as the plot windows.
        /// </summary>
        public override void EplotOpenDwgMerge()
        {
            //DWG文件合并
            ZwApplication.ShowModelessWindow(new DwgMergeWindow(new CommandParameters
            {
                BusinessOutPutType = OutputFormat.Default,
                PostOpenBehavior = PostOpenBehavior.OpenPdfToConfig
            }));
        }

        /// <summary>
        /// The config's plotter type picks the plotter. EX_PLOT uses GetPlotter, and any other
        /// value uses GetDWFPlotter.
        /// </summary>
        public override void EplotPlotSelectedEntity()
        {
            //小框打印读取所有可能的纸张信息
            AbstractPlotter abstractPlotter = Singleton<Config>.Instance.PlotterType == Enum_Type_PlotterType.EX_PLOT
                ? CoreServiceLocator.Factory.GetPlotter()
                : CoreServiceLocator.Factory.GetDWFPlotter();
            // The plotter's cached paper list is reloaded before selection, so the selection step
            // works with the current paper data.
            abstractPlotter.ReloadWithPrintCachingPapers();

            // 构造过滤器：只拾取 图块 + 直线 + 混合线
            TypedValue[] tvs = new ZwTypedValue[]
            {
                // 逻辑“或”
                new ZwTypedValue((int)DxfCode.Operator, "<or"),

                // 图块
                new ZwTypedValue((int)DxfCode.Start, "Insert"),

                // 直线
                new ZwTypedValue((int)DxfCode.Start, "Line"),

                // 混合线
                new ZwTypedValue((int)DxfCode.Start, "LWPOLYLINE"),

                // 结束逻辑板块
                new ZwTypedValue((int)DxfCode.Operator, "or>")
            };

            //框选数据集合
            SelectObjectIdsData selection = abstractPlotter.GetSelectObjectIdsFromSelections(tvs, "", false);

            // A null result or a cancelled selection ends the command without opening any window.
            if (selection == null || selection.IsCancel)
                return;

            // The log entry is written only once a selection actually went through.
            Singleton<EplotPlugin_Cad_Core.Common.Logger>.Instance.Debug("触发框选打印");

            // 按当前实体源（框选）打开出图窗口
            ZwApplication.ShowModelessWindow(
                new SingleDrawingPlotWindow(
                    new CommandParameters
                    {
                        BusinessOutPutType = OutputFormat.Default,
                        PostOpenBehavior = PostOpenBehavior.OpenPdfToConfig
                    }, BusinessMode.JustPrint, selection.SelectObjects)
                );
        }

        public override void EplotOpenSingleRealPrint()
        {
            //纯净版，实际打印不打印DWF，生成的PDF缺少支持的格式
            ZwApplication.ShowModelessWindow(new SingleDrawingPlotWindow(new CommandParameters
            {
                BusinessOutPutType = OutputFormat.Default,
                PostOpenBehavior = PostOpenBehavior.OpenPdfToConfig
            },BusinessMode.RealPrint));
        }

        /// <summary>
        /// ShowAiAssistantPalette is passed as a delegate, together with a feature key. The
        /// authorization manager decides whether it runs at all.
        /// </summary>
        public override void EplotAILispAssistant()
        {
            // AL插件AI代码助手仅登录用户和付费用户可使用
            // 这里的检查是前置检查, 这样子, 未登录用户也不会弹出AI窗口
            // 其他二次检查时, 也不用向toolbarWindow弹登录窗口了
            CoreServiceLocator.AuthorizationManager.ExecuteOnlyUser(ShowAiAssistantPalette, DataClassEnumTypeFeatureKey.FK_Toobox);
        }

        public override void EplotOpenToolbox()
        {
            // The toolbox palette is opened through ExecuteAuthenticatedUser. Unlike the AI
            // assistant, it passes no feature key.
            CoreServiceLocator.AuthorizationManager.ExecuteAuthenticatedUser(ShowToolboxPalette);
        }

        /// <summary>
        /// Creates the toolbox palette on first call and then reuses it. Unlike the workspace
        /// palette, it has no Disposed handler, so the static fields keep their objects once set.
        /// </summary>
        private void ShowToolboxPalette()
        {
            // The created flag restricts the first-time size and dock to a newly built palette.
            // Reopening keeps whatever size and dock position the user left.
            bool created = false;
            if (s_toolboxPaletteSet == null)
            {
                created = true;
                s_toolboxPaletteSet = new ZwPaletteSet("易普工具箱")
                {
                    Style = ZwPaletteSetStyles.ShowAutoHideButton
                          | ZwPaletteSetStyles.ShowCloseButton
                          | ZwPaletteSetStyles.Snappable,
                    KeepFocus = true
                };
                s_toolboxPaletteSet.DockEnabled = ZwDockSides.Left | ZwDockSides.Right;
                s_toolboxView = new ToolboxPaletteView();
                s_toolboxHost = new ElementHost
                {
                    Dock = DockStyle.Fill,
                    Child = s_toolboxView
                };
                s_toolboxPaletteSet.Add("工具箱", s_toolboxHost);
            }

            s_toolboxPaletteSet.Visible = true;
            if (created)
            {
                s_toolboxPaletteSet.Size = GetPaletteSetSizeForToolbox();
                s_toolboxPaletteSet.Dock = ZwDockSides.Left;
            }

            // The view is refreshed only when it reports that it is not busy, so reopening the
            // palette does not disturb work in progress.
            if (s_toolboxView != null && !s_toolboxView.IsBusy)
                s_toolboxView.RefreshIfIdle();

            s_toolboxHost?.Focus();
        }

        /// <summary>
        /// Throws synchronously instead of returning a faulted task when no document is active.
        /// Each call creates a new ToolboxLispBridge for the runner.
        /// </summary>
        public override Task<ToolboxExecutionResult> EplotExecuteToolboxAsync(
            ToolboxExecutionImplementation execution,
            string imageToolUrl,
            string supportedModels,
            string model,
            string sessionId,
            int timeoutMilliseconds,
            Action<string> statusChanged,
            CancellationToken cancellationToken)
        {
            if (ZwApplication.DocumentManager.MdiActiveDocument == null)
                throw new InvalidOperationException("当前没有可执行脚本的 CAD 文档。");

            return ToolboxLispExecutionRunner.ExecuteAsync(
                new ToolboxLispBridge(),
                execution,
                imageToolUrl,
                supportedModels,
                model,
                sessionId,
                timeoutMilliseconds,
                statusChanged,
                cancellationToken);
        }

        public override Task<ToolboxExecutionResult> EplotExecuteToolboxRpcAsync(
            ToolboxExecutionImplementation execution,
            string imageToolUrl,
            string supportedModels,
            string model,
            string sessionId,
            int timeoutMilliseconds,
            Action<string> statusChanged,
            Action<LispExecutionEvent> eventObserved,
            CancellationToken cancellationToken)
        {
            // Any protocol other than "eptool-lisp-rpc-v2", including null, falls back to the
            // plain runner. On that path eventObserved is never used. On the RPC path
            // statusChanged is not passed on.
            if (execution.Protocol != "eptool-lisp-rpc-v2")
            {
                return EplotExecuteToolboxAsync(
                    execution, imageToolUrl, supportedModels, model, sessionId,
                    timeoutMilliseconds, statusChanged, cancellationToken);
            }

            return ToolboxLispRpcRuntime.ExecuteAsync(
                new ToolboxLispBridge(),
                execution,
                imageToolUrl,
                supportedModels,
                model,
                sessionId,
                timeoutMilliseconds,
                eventObserved,
                cancellationToken);
        }

        /// <summary>
        /// The key joins the document name with the identity hash of its Database object, for
        /// example "plan.dwg|46104728". Two open documents with the same name usually get different
        /// keys. When no document is active the key is an empty string.
        /// </summary>
        public override string GetActiveDocumentKey()
        {
            Document doc = ZwApplication.DocumentManager.MdiActiveDocument;
            return doc == null
                ? string.Empty
                : doc.Name + "|" + System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(doc.Database).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The method does its work synchronously and returns completed tasks. Cancellation is
        /// checked only once, before the dialog opens. A null or content-less export throws before
        /// any dialog appears.
        /// </summary>
        public override Task<string> EplotSaveToolboxExportAsync(ToolboxExportFile export, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (export == null || export.Content == null)
                throw new InvalidOperationException("没有可保存的导出内容。");

            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Title = "保存工具箱执行结果";
                dialog.Filter = "文本文件 (*.txt)|*.txt|所有文件 (*.*)|*.*";
                dialog.AddExtension = true;
                dialog.DefaultExt = "txt";
                dialog.OverwritePrompt = true;
                dialog.RestoreDirectory = true;
                // A blank or whitespace-only export file name falls back to a default text file
                // name.
                dialog.FileName = string.IsNullOrWhiteSpace(export.FileName) ? "执行结果.txt" : export.FileName;

                // If the user cancels the dialog, the task completes with null instead of a path.
                if (dialog.ShowDialog() != DialogResult.OK)
                    return Task.FromResult<string>(null);

                string path = dialog.FileName;
                // The temporary file sits in the same directory as the target, so the later
                // Replace or Move stays on one volume. For "out.txt" its name is ".out.txt."
                // followed by 32 hex digits and ".tmp".
                string temporaryPath = Path.Combine(Path.GetDirectoryName(path), "." + Path.GetFileName(path) + "." + Guid.NewGuid().ToString("N") + ".tmp");
                try
                {
                    File.WriteAllBytes(temporaryPath, export.Content);
                    // An existing target is swapped in with File.Replace, passing no backup file.
                    // A new target is created by moving the temporary file.
                    if (File.Exists(path)) File.Replace(temporaryPath, path, null);
                    else File.Move(temporaryPath, path);
                    return Task.FromResult(path);
                }
                finally
                {
                    // Cleanup runs on both success and failure. After a successful replace or move
                    // the temporary file no longer exists, and if cleanup throws, that exception
                    // is swallowed so it cannot hide the original error.
                    try
                    {
                        if (File.Exists(temporaryPath)) File.Delete(temporaryPath);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Chooses a floating size from the primary screen's working area, which excludes the
        /// taskbar. A 1920x1040 area gets 400x805, and a 2560x1400 area gets 600x1000. The result
        /// is then capped at the area minus 40 and floored at 320 by 500. For example, a 1366x728
        /// area caps the height at 688, while an 800x500 area gives height 500 because the floor
        /// wins over the 460 cap.
        /// </summary>
        private static System.Drawing.Size GetPaletteSetSizeForToolbox()
        {
            System.Drawing.Rectangle workingArea = Screen.PrimaryScreen.WorkingArea;
            int screenWidth = workingArea.Width;
            int screenHeight = workingArea.Height;
            System.Drawing.Size defaultFloating = new System.Drawing.Size(400, 805);
            System.Drawing.Size largeFloating = new System.Drawing.Size(600, 1000);
            System.Drawing.Size target = (screenWidth <= 1920 && screenHeight <= 1080)
                ? defaultFloating
                : largeFloating;
            int maxWidth = Math.Max(300, screenWidth - 40);
            int maxHeight = Math.Max(300, screenHeight - 40);
            int finalWidth = Math.Min(target.Width, maxWidth);
            int finalHeight = Math.Min(target.Height, maxHeight);
            finalWidth = Math.Max(finalWidth, 320);
            finalHeight = Math.Max(finalHeight, 500);
            return new System.Drawing.Size(finalWidth, finalHeight);
        }

        //打开帮助文档
        public override void EplotHelp()
        {
            try
            {
                // UseShellExecute hands the help URL to the system's default handler. Any failure
                // is ignored, so the command simply does nothing.
                Process.Start(new ProcessStartInfo
                {
                    FileName = Singleton<Config>.Instance.EplotHelpUrl,
                    UseShellExecute = true
                });
            }
            catch (Exception)
            {
            }
        }

        public override void EplotAbout()
        {
            // 创建并显示自定义窗口
            var aboutWindow = new EplotAboutWindow();
            // The about window is shown modeless like the other plugin windows.
            ZwApplication.ShowModelessWindow(aboutWindow);
        }

        /// <summary>
        /// 反馈我们
        /// </summary>
        public override void EplotFeedbacks()
        {
            try
            {
                // This opens the same web window type as the home and user-center commands, with
                // the feedback URL from Config.
                WebViewCommonWindow webViewCommonWindow = new WebViewCommonWindow(Singleton<Config>.Instance.EplotFeedbackURL);
                webViewCommonWindow.Show();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public override void EplotDirectoryTemplateConfigWindow()
        {
            // The template configuration window is created fresh on every call and shown modeless.
            var directoryTemplateConfigWindow = new DirectoryTemplateConfigWindow();
            ZwApplication.ShowModelessWindow(directoryTemplateConfigWindow);
        }

        public override void EplotDirectoryGenerateWindow()
        {
            // The directory generation window is also created fresh each time, so no state carries
            // over between calls.
            var directoryGenerateWindow = new DirectoryGenerateWindow();
            ZwApplication.ShowModelessWindow(directoryGenerateWindow);
        }

        #region AI指令相关
        /// <summary>
        /// Reports whether a document is active, the same condition the toolbox execution method
        /// enforces by throwing.
        /// </summary>
        public override bool ValidateMdiActiveDocument()
        {
            return ZwApplication.DocumentManager.MdiActiveDocument != null;
        }
        /// <summary>
        /// PDF打印当前标签（AI对话指令）
        /// </summary>
        public override void EplotAICommand_PrintCurrentPdf()
        {
            // The AI commands differ from the menu commands in their parameters. They name an
            // explicit output format and use AgainPrintInConfig as the post-open behavior instead
            // of OpenPdfToConfig.
            ZwApplication.ShowModelessWindow(new SingleDrawingPlotWindow(new CommandParameters
            {
                BusinessOutPutType = OutputFormat.PDF,
                PostOpenBehavior = PostOpenBehavior.AgainPrintInConfig
            }));
        }
        /// <summary>
        /// DWF增强打印当前标签（AI对话指令）
        /// </summary>
        public override void EplotAICommand_PrintCurrentDwf()
        {
            // This is the same single-plot window with the DWF output format and the default
            // business mode.
            ZwApplication.ShowModelessWindow(new SingleDrawingPlotWindow(new CommandParameters
            {
                BusinessOutPutType = OutputFormat.DWF,
                PostOpenBehavior = PostOpenBehavior.AgainPrintInConfig
            }));
        }

        /// <summary>
        /// 标准打印当前标签（AI对话指令）
        /// </summary>
        public override void EplotAICommand_PrintCurrentReal()
        {
            // RealPrint mode with the default output format, matching EplotOpenSingleRealPrint
            // apart from the post-open behavior.
            ZwApplication.ShowModelessWindow(new SingleDrawingPlotWindow(new CommandParameters
            {
                BusinessOutPutType = OutputFormat.Default,
                PostOpenBehavior = PostOpenBehavior.AgainPrintInConfig
            }, BusinessMode.RealPrint));            
        }
        /// <summary>
        /// PDF打印框选实体（AI对话指令）
        /// </summary>
        public override void EplotAICommand_PrintSelectionPdf()
        {
            // Selection goes through the shared helper. A null or cancelled result returns without
            // opening a window.
            SelectObjectIdsData selection = ZwSelectEntityCadPrintingWindow();

            if (selection == null || selection.IsCancel)
                return;

            Singleton<EplotPlugin_Cad_Core.Common.Logger>.Instance.Debug("触发框选打印");

            // 按当前实体源（框选）打开出图窗口
            ZwApplication.ShowModelessWindow(
                new SingleDrawingPlotWindow(
                    new CommandParameters
                    {
                        BusinessOutPutType = OutputFormat.PDF,
                        PostOpenBehavior = PostOpenBehavior.AgainPrintInConfig
                    }, BusinessMode.JustPrint, selection.SelectObjects)
                );
        }
        /// <summary>
        /// DWF打印框选实体（AI对话指令）
        /// </summary>
        public override void EplotAICommand_PrintSelectionDwf()
        {
            // This is the same flow as the PDF selection command, differing only in the output
            // format.
            SelectObjectIdsData selection = ZwSelectEntityCadPrintingWindow();

            if (selection == null || selection.IsCancel)
                return;

            Singleton<EplotPlugin_Cad_Core.Common.Logger>.Instance.Debug("触发框选打印");

            // 按当前实体源（框选）打开出图窗口
            ZwApplication.ShowModelessWindow(
                new SingleDrawingPlotWindow(
                    new CommandParameters
                    {
                        BusinessOutPutType = OutputFormat.DWF,
                        PostOpenBehavior = PostOpenBehavior.AgainPrintInConfig
                    }, BusinessMode.JustPrint, selection.SelectObjects)
                );
        }

        /// <summary>
        /// This helper repeats the plotter choice, paper reload and Insert/Line/LWPOLYLINE
        /// selection filter from EplotPlotSelectedEntity. It returns the raw selection result, and
        /// checking for null or cancel is left to the caller.
        /// </summary>
        private SelectObjectIdsData ZwSelectEntityCadPrintingWindow()
        {
             //小框打印读取所有可能的纸张信息
            AbstractPlotter abstractPlotter = Singleton<Config>.Instance.PlotterType == Enum_Type_PlotterType.EX_PLOT
                ? CoreServiceLocator.Factory.GetPlotter()
                : CoreServiceLocator.Factory.GetDWFPlotter();
            abstractPlotter.ReloadWithPrintCachingPapers();

            // 构造过滤器：只拾取 图块 + 直线 + 混合线
            TypedValue[] tvs = new ZwTypedValue[]
            {
                // 逻辑“或”
                new ZwTypedValue((int)DxfCode.Operator, "<or"),

                // 图块
                new ZwTypedValue((int)DxfCode.Start, "Insert"),

                // 直线
                new ZwTypedValue((int)DxfCode.Start, "Line"),

                // 混合线
                new ZwTypedValue((int)DxfCode.Start, "LWPOLYLINE"),

                // 结束逻辑板块
                new ZwTypedValue((int)DxfCode.Operator, "or>")
            };

            //框选数据集合
            return abstractPlotter.GetSelectObjectIdsFromSelections(tvs, "", false);
        }

        /// <summary>
        /// 标准打印框选实体（AI对话指令）
        /// </summary>
        public override void EplotAICommand_PrintSelectionReal()
        {
            // This selection variant opens the window in RealPrint mode, not JustPrint.
            SelectObjectIdsData selection = ZwSelectEntityCadPrintingWindow();

            if (selection == null || selection.IsCancel)
                return;

            Singleton<EplotPlugin_Cad_Core.Common.Logger>.Instance.Debug("触发框选打印");

            // 按当前实体源（框选）打开出图窗口
            ZwApplication.ShowModelessWindow(
                new SingleDrawingPlotWindow(
                    new CommandParameters
                    {
                        BusinessOutPutType = OutputFormat.Default,
                        PostOpenBehavior = PostOpenBehavior.AgainPrintInConfig
                    }, BusinessMode.RealPrint, selection.SelectObjects)
                );
        }
        /// <summary>
        /// PDF批量打印（AI对话指令）
        /// </summary>
        public override void EplotAICommand_PrintBatchPdf()
        {
            // Only the output format is set here, so PostOpenBehavior keeps whatever default
            // CommandParameters gives it.
            ZwApplication.ShowModelessWindow(new MultiDrawingPlotWindow(new CommandParameters
            {
                BusinessOutPutType = OutputFormat.PDF
            }));
        }
        /// <summary>
        /// DWF批量打印（AI对话指令）
        /// </summary>
        public override void EplotAICommand_PrintBatchDwf()
        {
            // The DWF batch command likewise sets only the output format on the batch window.
            ZwApplication.ShowModelessWindow(new MultiDrawingPlotWindow(new CommandParameters
            {
                BusinessOutPutType = OutputFormat.DWF
            }));
        }
#endregion

        /// <summary>
        /// Builds the AI assistant palette once, around a web control, and docks it on the right,
        /// whereas the workspace and toolbox palettes dock on the left. Size and dock are set only
        /// when the palette is created.
        /// </summary>
        private void ShowAiAssistantPalette()
        {
            if (s_aiAssistantPaletteSet == null)
            {
                s_aiAssistantPaletteSet = new ZwPaletteSet("易普AI助手")
                {
                    Style = ZwPaletteSetStyles.ShowAutoHideButton
                          | ZwPaletteSetStyles.ShowCloseButton
                          | ZwPaletteSetStyles.Snappable,
                    KeepFocus = true
                };

                // 允许停靠
                s_aiAssistantPaletteSet.DockEnabled = ZwDockSides.Left | ZwDockSides.Right;

                // 创建视图
                s_webViewer = new WebViewCommonControl(Singleton<Config>.Instance.EplotChatURL);

                // 宿主
                var host = new ElementHost
                {
                    Dock = DockStyle.Fill,
                    Child = s_webViewer
                };
                s_aiAssistantPaletteSet.Add("工具", host);

                // 显示并设置尺寸
                s_aiAssistantPaletteSet.Size = GetPaletteSetSizeForToolbox();
                s_aiAssistantPaletteSet.Dock = ZwDockSides.Right;// 自动停到右侧
            }
            // Navigates to the chat URL on every call, including reopening an existing palette, so
            // the assistant returns to that page each time it is shown.
            s_webViewer.NavigateTo(Singleton<Config>.Instance.EplotChatURL);
            s_aiAssistantPaletteSet.Visible = true;
        }
    }
}
