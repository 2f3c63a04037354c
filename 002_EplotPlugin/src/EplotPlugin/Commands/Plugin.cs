/*
 * Registers the plugin's ZWCAD commands and LISP-callable functions, and runs the application
 * lifecycle hooks that set the plugin up when ZWCAD loads it. EplotCommands holds no state. Each
 * command forwards to CoreServiceLocator.CommandFactory, and each LISP function checks its
 * ResultBuffer arguments, may hand them to a toolbox bridge, and answers "OK" or "IGNORED".
 * PluginApplication overrides EplotApplication hooks to do several jobs: load
 * ApplicationConfig.json into the shared Config singleton, derive plotter, PMP and font folders
 * from the CAD path variables, register service implementations with CoreServiceLocator, choose
 * online or offline authorization, and reload the ribbon CUIX through queued command strings.
 * Initialize subscribes to DocumentCreated so that text styles in each new document are checked
 * for missing fonts, and Terminate removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows;
using CadTableExport;
using DevExpress.Xpf.Core;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Interface;
using EplotPlugin_Cad_ViewPlus;
using EplotPlugin_Cad_ViewPlus.Common;
using EplotPlugin_Cad_ViewPlus.UI.Other;
using Newtonsoft.Json;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Runtime;
using Application = ZwSoft.ZwCAD.ApplicationServices.Application;
using Exception = System.Exception;

namespace EplotPlugin.Commands
{
    /// <summary>
    /// The class has no fields, and every command method only delegates. Real behaviour lives in
    /// the object that InitService registers as the command factory, an EplotCommandHost, so a
    /// command does nothing useful until that registration has run.
    /// </summary>
    public class EplotCommands
    {
        /// <summary>
        /// 易普出图—> xlsx工具—>插入xlsx图表,在cad窗口绘制表格
        /// </summary>
        [CommandMethod("EPXLIN")]
        public void ImportXlsxToTable()
        {
            // Forwards to the registered factory; the command name in the CommandMethod attribute
            // is the only thing this layer adds.
            CoreServiceLocator.CommandFactory.EplotImportXlsxToTable();
        }
        
        /// <summary>
        /// 易普出图—> xlsx工具—>导出cad对象为表格
        /// </summary>
        [CommandMethod("EPXLOUT")]
        public void ExportXlsxFromTable()
        {
            CoreServiceLocator.CommandFactory.EplotExportXlsxFromTable();
        }

        /// <summary>
        /// 易普出图—> 表格导出(框选)
        /// </summary>
        [CommandMethod("EPXLAREA")]
        public void ExportXlsxFromArea( )
        {
            CoreServiceLocator.CommandFactory.EplotExportXlsxFromGraphics();
        }

        /// <summary>
        /// 易普出图—>  窗口—>官网主页
        /// </summary>
        [CommandMethod("EPHOME")]
        public void OpenHomePage()
        {
            CoreServiceLocator.CommandFactory.EplotOpenHomePage();
        }

        /// <summary>
        /// 易普出图—>  窗口—>用户中心
        /// </summary>
        [CommandMethod("EPUSER", CommandFlags.UsePickSet)]
        public void OpenUserCenter ( )
        {
            // CommandFlags.UsePickSet lets the command read the pick-first selection made before
            // it was typed, instead of the selection being cleared when the command starts.
            CoreServiceLocator.CommandFactory.EplotOpenUserCenter();
        }

        /// <summary>
        /// 易普出图—>  窗口—>批量批列
        /// </summary>
        [CommandMethod("EPBATCH")]
        public void OpenBatchPrint()
        {
            CoreServiceLocator.CommandFactory.EplotOpenBatchPrint();
        }

        /// <summary>
        /// 易普出图—>  窗口—>工作台
        /// </summary>
        [CommandMethod("EPWORK", CommandFlags.UsePickSet)]
        public void OpenWorkspace()
        {
            CoreServiceLocator.CommandFactory.EplotOpenWorkspace();
        }
        
        /// <summary>
        /// 易普出图—>  窗口—>设置
        /// </summary>
        [CommandMethod("EPSETTING", CommandFlags.UsePickSet)]
        public void OpenConfigSettings ()
        {
            CoreServiceLocator.CommandFactory.EplotOpenConfigSettings();
        }

        /// <summary>
        /// 易普出图—>  窗体—>窗体打印
        /// </summary>
        [CommandMethod("EPPLOT", CommandFlags.UsePickSet)]
        public void OpenSinglePlot()
        {
            CoreServiceLocator.CommandFactory.EplotOpenSinglePlot();
        }
       
        /// <summary>
        /// 易普出图—>  窗筛—>单图切分
        /// </summary>
        [CommandMethod("EPSPLIT", CommandFlags.UsePickSet)]
        public void OpenSingleDwgSplit()
        {
            CoreServiceLocator.CommandFactory.EplotOpenSingleDWGSplit();
        }

        /// <summary>
        /// 易普出图—>  窗体—>图纸合并
        /// </summary>
        [CommandMethod("EPMERGE", CommandFlags.UsePickSet)]
        public void OpenDwgMerge ()
        {
            CoreServiceLocator.CommandFactory.EplotOpenDwgMerge();
        }

        /// <summary>
        /// 易普出图—>  窗体—>框选出图
        /// </summary>
        [CommandMethod("EPFRAME")]
        public void PlotSelectedEntity()
        {
            CoreServiceLocator.CommandFactory.EplotPlotSelectedEntity();
        }

        /// <summary>
        /// 易普出图—>  窗体—>真实出图
        /// </summary>
        [CommandMethod("EPPRINTER", CommandFlags.UsePickSet)]
        public void OpenSingleRealPrint()
        {
            CoreServiceLocator.CommandFactory.EplotOpenSingleRealPrint();
        }

        /// <summary>
        /// 易普出图—>  窗口—>AI助手
        /// </summary>
        [CommandMethod("EPAI", CommandFlags.UsePickSet)]
        public void OpenAiLispAssistant ()
        {
            CoreServiceLocator.CommandFactory.EplotAILispAssistant();
        }


        /// <summary>
        /// 易普出图—>  窗口—>易普工具箱
        /// </summary>
        [CommandMethod("EPTOOL", CommandFlags.UsePickSet)]
        public void OpenToolbox()
        {
            CoreServiceLocator.CommandFactory.EplotOpenToolbox();
        }

        /// <summary>
        /// 工作台本地 RPC 回传入口。由 CAD 内部 AutoLisp 调用，将本次指令的最终状态回传给工作台。
        /// </summary>
        /// <param name="arguments">传入的结果包</param>
        /// <returns>被接受时返回 OK，否则返回 IGNORED</returns>
        [LispFunction("EPLOT_TOOLBOX_RESULT")]
        public static ResultBuffer ToolboxResult(ResultBuffer arguments)
        {
            // Starts false, so any path that does not reach the bridge answers IGNORED: a null
            // buffer, fewer than two values, or an exception.
            var accepted = false;
            try
            {
                // A null buffer gives null here, which the length check then turns into IGNORED
                // rather than an exception.
                var args = arguments?.AsArray();
                if (args != null && args.Length >= 2)
                {
                    // Only the first two values are read and extra values are ignored. Each is
                    // converted with ToString, so a number or symbol arrives as text and a null
                    // value arrives as null; ToolboxLispResultBridge.TryComplete decides whether
                    // the result is accepted.
                    accepted = ToolboxLispResultBridge.TryComplete(args[0].Value?.ToString(), args[1].Value?.ToString());
                }
            }
            catch (Exception)
            {
                accepted = false;
            }

            // The answer is a single LISP text value rather than T or nil, so the LISP caller
            // receives the string "OK" or "IGNORED".
            return new ResultBuffer(new TypedValue((int)LispDataType.Text, accepted ? "OK" : "IGNORED"));
        }

        /// <summary>
        /// 工作台操作过程回传入口。由 CAD 内部 AutoLisp 调用，将执行进度回传给工作台。
        /// </summary>
        /// <param name="arguments">传入的进度结果包</param>
        /// <returns>被接受时返回 OK，否则返回 IGNORED</returns>
        [LispFunction("EPLOT_TOOLBOX_PROGRESS")]
        public static ResultBuffer ToolboxProgress(ResultBuffer arguments)
        {
            // Follows ToolboxResult in every guard and in the form of its reply; the only
            // difference is the bridge call, TryProgress instead of TryComplete.
            var accepted = false;
            try
            {
                var args = arguments?.AsArray();
                if (args != null && args.Length >= 2)
                {
                    // As in ToolboxResult, values beyond the second are ignored and non-text
                    // values are passed on in their ToString form.
                    accepted = ToolboxLispResultBridge.TryProgress(args[0].Value?.ToString(), args[1].Value?.ToString());
                }
            }
            catch (Exception)
            {
                accepted = false;
            }

            return new ResultBuffer(new TypedValue((int)LispDataType.Text, accepted ? "OK" : "IGNORED"));
        }

        /// <summary>
        /// 运行状态的回传入口
        /// 目的：在 LISP 环境里不传布尔值/字典，只用 4 个字符串做参数
        /// </summary>
        [LispFunction("EPLOT_RUNTIME_REPORT")]
        public static ResultBuffer RuntimeReport(ResultBuffer arguments)
        {
            var ok = false;
            try
            {
                // Stricter than the toolbox callbacks: the count must be exactly four and every
                // value must be of text type. Three strings, five strings, or four values with one
                // integer are all rejected without calling the bridge.
                var args = arguments?.AsArray();
                // 入参4个且均为字符串，这里进行匹配要求
                if (args != null && args.Length == 4 && Array.TrueForAll(args, t => t.TypeCode == (int)LispDataType.Text))
                {
                    ok = ToolboxLispRpcBridge.TryReport(
                        args[0].Value as string,
                        args[1].Value as string,
                        args[2].Value as string,
                        args[3].Value as string
                    );
                }
            }
            catch (System.Exception)
            {
                // 本地回传出错也不影响LISP执行结果
            }
            // The catch block leaves ok false, so a report that throws answers IGNORED and the
            // LISP call itself still completes.
            return new ResultBuffer(new TypedValue((int)LispDataType.Text, ok ? "OK" : "IGNORED"));
        }

        /// <summary>
        /// 追踪探针：是否已经进入
        /// (command "EPLOT_TOOLBOX_TRACE" jobId "explode_clean_rects")
        /// </summary>
        [LispFunction("EPLOT_TOOLBOX_TRACE")]
        public static ResultBuffer ToolboxTrace(ResultBuffer arguments)
        {
            // Nothing is forwarded anywhere; the reply only says whether both arguments are well
            // formed.
            var accepted = false;
            try
            {
                var args = arguments?.AsArray();
                if (args != null && args.Length >= 2)
                {
                    var jobId = args[0].Value?.ToString();
                    // The fallback to an empty string keeps Regex.IsMatch from receiving null,
                    // which would throw; an empty code then fails the pattern instead.
                    var operationCode = args[1].Value?.ToString() ?? string.Empty;
                    // jobId must parse as a Guid. operationCode must be 1 to 64 characters, each
                    // an ASCII letter, digit, underscore or hyphen. For example
                    // "explode_clean_rects" passes, while "explode rects" (space) or a
                    // 65-character code fails.
                    accepted = Guid.TryParse(jobId, out _) &&
                               System.Text.RegularExpressions.Regex.IsMatch(operationCode, @"^[A-Za-z0-9_-]{1,64}$");
                }
            }
            catch (Exception)
            {
                accepted = false;
            }

            return new ResultBuffer(new TypedValue((int)LispDataType.Text, accepted ? "OK" : "IGNORED"));
        }

        /// <summary>
        /// 易普出图—>  窗口—>帮助文档
        /// </summary>
        [CommandMethod("EPHELP")]
        public void ShowHelp()
        {
            CoreServiceLocator.CommandFactory.EplotHelp();
        }
        
        /// <summary>
        /// 易普出图—>  窗口—>关于我们
        /// </summary>
        [CommandMethod("EPABOUT")]
        public void ShowAbout()
        {
            CoreServiceLocator.CommandFactory.EplotAbout();
        }
        
        /// <summary>
        /// 易普出图—>  窗口—>本软件反馈
        /// </summary>
        [CommandMethod("EPFEEDBACK")]
        public void ShowFeedbacks()
        {
            CoreServiceLocator.CommandFactory.EplotFeedbacks();
        }
        
        /// <summary>
        /// 图纸目录发送相关模板记录（Excel/Word 模板配置）
        /// </summary>
        [CommandMethod("EPDIRTPL")]
        public void OpenDirectoryTemplateConfig()
        {
            CoreServiceLocator.CommandFactory.EplotDirectoryTemplateConfigWindow();
        }

        /// <summary>
        /// 图纸目录生成新增简化流程
        /// </summary>
        [CommandMethod("EPDIRGEN")]
        public void OpenDirectoryGenerate()
        {
            CoreServiceLocator.CommandFactory.EplotDirectoryGenerateWindow();
        }
    }

    /// <summary>
    /// Implements IExtensionApplication through EplotApplication, so Initialize and Terminate are
    /// the load and unload entry points. The remaining overrides are hooks that the base class
    /// invokes.
    /// </summary>
    public class PluginApplication : EplotApplication, IExtensionApplication
    {
        public override void Initialize()
        {
            string currentPath;
            // A failed probe only produces a warning. Loading continues either way, so later
            // writes under that folder are not prevented here.
            if (!WriteProbe.CanWriteDirectory(out currentPath))
            {
                Application.ShowAlertDialog(
                    "【易普出图】提示\n" +
                    "当前目录不可写（可能在 Program Files 下）：\n" +
                    currentPath + "\n" +
                    "请以管理员启动。\n");
            }

            base.Initialize();
            
            var lispBridge = new ToolboxLispBridge();
            lispBridge.VerifyTrustedFolder(Singleton<Config>.Instance.AutoLispSavePath);
            
            Singleton<Logger>.Instance.Debug("成功加载插件");
            // Only documents created from now on are processed; documents already open are not.
            // Terminate removes the same method of the same instance, which is what lets the -=
            // find this handler.
            Application.DocumentManager.DocumentCreated += ReplaceCadFonts;
        }

        public override void CheckUnReadUserMessage()
        {
            StartupUnreadNotification.CheckAsync();
        }

        public override void InitService()
        {
            // Every implementation the core layer needs is supplied here through
            // CoreServiceLocator, including the command factory that all EplotCommands methods
            // forward to.
            InvokeUiThreadService.RegisterFactory(
                new ViewInvokeUiThreadFactory(new VoidWindow()));
            CoreServiceLocator.RegisterFactory(PlotterFactory.Instance);
            CoreServiceLocator.RegisterCadTableOperation(new CadTableXlsxLoader(0.1f));

            CoreServiceLocator.RegisterTableBuilder(new CadTableFromCoreBuilder());
            

            CoreServiceLocator.RegisterCustomSplashManager(CustomSplashManager.Instance);

            CoreServiceLocator.RegisterDrawingDirectoryGenerator(new DrawingDirectoryGenerator());

            CoreServiceLocator.RegisterEntityPropertyPick(new EntityPicker());
            // RegisterAuthorizationManagerEvents reads Config, so the Config singleton must
            // already be loaded when InitService runs.
            CoreServiceLocator.RegisterAuthorizationManager(RegisterAuthorizationManagerEvents());
            CoreServiceLocator.RegisterCommandFactory(new EplotCommandHost());
            //工作台本地 RPC 需要由 Plugin 实例化 UI 交互服务并注入核心层；Core 不反向引用具体实现类
            CoreServiceLocator.RegisterUiInteractionService(new UiInteractionService());
        }

        public override IAuthorizationManager RegisterAuthorizationManagerEvents()
        {
            // The choice is made each time this is called, from Config.UseOfflineAuthentication.
            // The online branch takes its manager from AuthorizationPromptWindow.CreateManager.
            if (Singleton<Config>.Instance.UseOfflineAuthentication)
            {
                return TryOfflineAuthorizationManager();
            }
            return TryOnlineAuthorizationManager();
        }

        private IAuthorizationManager TryOnlineAuthorizationManager()
        {
            return AuthorizationPromptWindow.CreateManager();
        }

        private IAuthorizationManager TryOfflineAuthorizationManager()
        {
            // The returned manager carries a handler that turns each reported LicenseErrorType
            // into a modal error box. The handler only informs the user; it does not itself block
            // or allow anything.
            OfflineAuthorizationManager offslineManager = new OfflineAuthorizationManager();
            offslineManager.LicenseErrorOccurred += async (sender, e) =>
            {
                string message;
                string title = "离线授权错误";

                // Error types not listed below fall to default, which appends the event's own
                // Message to a generic text.
                switch (e.ErrorType)
                {
                    case LicenseErrorType.LicenseFileNotFound:
                        message = "未找到离线授权文件 License.lic。\n\n请将授权文件放到插件目录后重试。";
                        break;
                    case LicenseErrorType.LicenseContentEmpty:
                        message = "授权文件为空或内容无效。\n\n请确认 License.lic 是否被破坏或覆盖。";
                        break;
                    case LicenseErrorType.DecryptionFailed:
                        message = "授权文件解密失败。\n\n可能是授权文件被修改，或加密密钥不一致。";
                        break;
                    case LicenseErrorType.JsonParseError:
                    // JsonParseError and LicenseFormatError share one message, so the user cannot
                    // tell them apart from the dialog.
                    case LicenseErrorType.LicenseFormatError:
                        message = "授权文件解析错误。\n\n请确认未手动修改授权文件，或重新申请授权。";
                        break;
                    case LicenseErrorType.MachineCodeMismatch:
                        message = "当前机器的机器码与授权文件不匹配。\n\n请确认授权文件是否来自本机，或重新申请绑定本机的授权。";
                        break;
                    case LicenseErrorType.LicenseFuture:
                        message = "授权尚未生效。\n\n请检查本机系统时间，或确认授权起始日期。";
                        break;
                    case LicenseErrorType.LicenseOld:
                        message = "授权已过期。\n\n请联系管理员续费或重新申请授权。";
                        break;
                    case LicenseErrorType.SystemTimeManipulation:
                        message = "检测到系统时间异常（可能被回调）。\n\n已阻止使用授权功能，请恢复正确时间后重试。";
                        break;
                    case LicenseErrorType.TimeRecordSaveFailed:
                        message = "授权使用记录保存失败。\n\n可以继续尝试使用，但建议检查磁盘权限。";
                        break;
                    case LicenseErrorType.RoleIdIllegal:
                        message = "授权文件中的角色类型无法识别。\n\n请确认授权文件是否来自正确版本的授权服务。";
                        break;
                    case LicenseErrorType.ProhibitionOfflineRegistrationOperations:
                        message = "该功能不支持离线授权，请连接网络后使用此功能。";
                        break;
                    default:
                        message = $"发生未知的授权错误。\n\n{e.Message}";
                        break;
                }

                // MessageBoxImage.Hand shows the stop/error icon, and OK is the only button.
                DXMessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Hand);
            };
            return offslineManager;
        }
 
        public override void LoadTheme()
        {
            RegestryThemeHelper.RegestryCommonTheme();
        }

        public override void Terminate()
        {
            // Unsubscribes first so that no new document triggers font replacement while windows
            // are being disposed.
            Application.DocumentManager.DocumentCreated -= ReplaceCadFonts;
            Singleton<TerminateExitWindowManager>.Instance.DissposeAll();
        }
        
        public override void CheckUpdate()
        {

            VersionData versionData = new VersionData();
            // The "ZWCAD" argument tells the updater which host it is running in.
            EplotApplicationUpdater eplotApplicationUpdater = new EplotApplicationUpdater("ZWCAD");
            try
            {
                // When this returns true, the out parameter replaces the VersionData created above
                // and is passed to the window that shows the update log. When it returns false, no
                // window appears.
                if (eplotApplicationUpdater.CheckApplicatiionUpdate(out versionData))
                {
                    // 添加更新日志参数
                    var updateWindow = new CheckUpdateWindow(versionData);
                    var dialogResult = updateWindow.ShowDialog();
                    // ShowDialog returns bool?. A null result (window closed without setting
                    // DialogResult) is treated like false, so DoUpdate runs only after an explicit
                    // confirmation.
                    if (dialogResult ?? false)
                    {
                        eplotApplicationUpdater.DoUpdate();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the check, the window or the update is shown as a bare
                // message and not rethrown, so startup continues.
                DXMessageBox.Show(e.Message);
            }
           
        }
        
        public override void CheckSetUpPlotterSupport()
        {
            // The two support sets are installed by separate handler instances. A list refresh
            // follows only when SetUpPlotterSupport returns true, so if both succeed the lists are
            // refreshed twice.
            if ( new Zcad_SetupPlotterSupportHandler().SetUpPlotterSupport("Zcad_Eplot"))
            {
                //list名称置空时使用
                PlotSettingsValidator.Current.RefreshLists(new PlotSettings(true));
            }
            
            if (new Zcad_SetupPlotterSupportHandler().SetUpPlotterSupport("Zcad_DWF_Eplot"))
            {
                //list名称置空时使用
                PlotSettingsValidator.Current.RefreshLists(new PlotSettings(true));
            }
        }

        public override void LoadConfig()
        {
            // Replaces the whole singleton with the JSON contents. A missing or malformed file
            // throws out of LoadConfig, because nothing here catches it.
            Singleton<Config>.Instance =
                JsonConvert.DeserializeObject<Config>(File.ReadAllText(Config.ApplicationPath + @"\ApplicationConfig.json"));
            // These two values overwrite whatever the JSON file holds, so CadType and CadVersion
            // always reflect the running host and assembly.
            Singleton<Config>.Instance.CadType = "Zwcad";
            Singleton<Config>.Instance.CadVersion = GetCadVersion();
            
            // When the configuration gives no patterns, the four ZWSOFT roaming folders below are
            // used. The backslash after each product name keeps ZWCAD from also matching ZWCADM or
            // ZWCADA.
            string[] patterns = Singleton<Config>.Instance.RoamingCadPatterns.ToArray();
            //如果配置为空，则使用默认的
            if (patterns == null || patterns.Length == 0)
            {
                patterns = new[]
                {
                    @"\Roaming\ZWSOFT\ZWARCH\",
                    @"\Roaming\ZWSOFT\ZWCAD\",
                    @"\Roaming\ZWSOFT\ZWCADM\",
                    @"\Roaming\ZWSOFT\ZWCADA\"
                };
            }
            
            // ZWCADPREFIX is read as a semicolon-separated path list, which FindPathForSupport
            // splits.
            string supportPaths = Application.GetSystemVariable("ZWCADPREFIX") as string;
            // Example trace: an entry "...\AppData\Roaming\ZWSOFT\ZWCAD\X\Support" matches a
            // pattern. Losing "Support" gives "...\ZWCAD\X\", and the next step appends
            // "Plotters\" to produce "...\ZWCAD\X\Plotters\".
            string plottersPath = FindPathForSupport(supportPaths,patterns);
            if (!string.IsNullOrEmpty(plottersPath) )
            {
                // 追加 "Plotters/" 以确保是一个目录，而不是文件名的一部分
                plottersPath += "Plotters\\";
            }


            // 我们将只使用找到的路径
            if (!string.IsNullOrEmpty(plottersPath))
            {
                // If no entry matched, Pc3TargetPath keeps the value loaded from the JSON file.
                Singleton<Config>.Instance.Pc3TargetPath = PathConvertor.EnsureTrailingBackslash(plottersPath);
            }
            // Same search with the same inputs, so it finds the same base folder. Here
            // "Plotters\PMP Files\" is appended instead.
            string pmpFilesPath = FindPathForSupport(supportPaths,patterns);
              
            if (!string.IsNullOrEmpty(pmpFilesPath) )
            {
                // 追加 "Plotters/" 以确保是一个目录，而不是文件名的一部分
                pmpFilesPath += "Plotters\\PMP Files\\";
            }

            // 我们将只使用找到的路径
            if (!string.IsNullOrEmpty(pmpFilesPath))
            {
                Singleton<Config>.Instance.PmpTargetPath = PathConvertor.EnsureTrailingBackslash(pmpFilesPath);
                // 检查路径是否存在，并在需要时创建它
                if (!Directory.Exists(pmpFilesPath))
                {
                    // Directory.CreateDirectory also creates any missing parents, so this creates
                    // Plotters as well when it is absent. The PC3 folder itself is never created
                    // explicitly.
                    Directory.CreateDirectory(pmpFilesPath);
                }
            }

            
        }
        
        /// <summary>
        /// 根据提供的路径片段集合，从路径字符串中获取与任意片段匹配的路径部分。
        /// 如果 pathString 中的任何路径包含 patterns 集合中的任一片段（不区分大小写），
        /// 则返回该路径（去掉末尾的 SUPPORT/SUPPORTA）。
        /// </summary>
        /// <param name="pathsString">要搜索的分号分隔路径字符串。</param>
        /// <param name="patterns">要匹配的路径片段集合。</param>
        /// <returns>匹配的路径，如果没有找到则返回 string.Empty。</returns>
        private string FindPathForSupport(string pathsString, IEnumerable<string> patterns)
        {
            // Returns the first entry, in list order, that contains any pattern when both are
            // compared in upper case. Only one trailing suffix is removed, and the result always
            // ends with a backslash.
            if (string.IsNullOrEmpty(pathsString))
            {
                return string.Empty;
            }

            // Contains is an unanchored substring test, so a pattern can match anywhere within an
            // entry, not only at its start.
            string match = pathsString.Split(';')
                .FirstOrDefault(path => patterns.Any(pattern => path.ToUpper().Contains(pattern.ToUpper())));

            if (!string.IsNullOrEmpty(match))
            {
                // An entry ending in a backslash, such as "...\Support\", ends with neither suffix
                // and is returned whole. "...\SupportA" does not end with "SUPPORT", so it reaches
                // the next check instead.
                if (match.ToUpper().EndsWith("SUPPORT", StringComparison.OrdinalIgnoreCase))
                {
                    match = match.Substring(0, match.Length - "SUPPORT".Length);
                }

                if (match.ToUpper().EndsWith("SUPPORTA", StringComparison.OrdinalIgnoreCase))
                {
                    match = match.Substring(0, match.Length - "SUPPORTA".Length);
                }

                // Because of the trailing backslash added here, callers append "Plotters\"
                // directly without their own separator.
                return PathConvertor.EnsureTrailingBackslash(match);
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Takes the last two characters of the executing assembly's name. A name ending in "23"
        /// yields "23"; a name shorter than two characters is returned whole. The characters are
        /// not checked to be digits.
        /// </summary>
        private string GetCadVersion()
        {
            // 获取当前执行程序集名称
            string assemblyName = Assembly.GetExecutingAssembly().GetName().Name;

            //判断长度
            if (assemblyName.Length < 2)
            {
                return assemblyName;
            }

            // 访问末两位数字
            return assemblyName.Substring(assemblyName.Length - 2);
        }
        
        public override void GetPlotterPackPath()
        {
            // ApplicationPath and the relative path are joined by plain concatenation, so the
            // separator between them must come from the configured values.
            if (!Directory.Exists(Config.ApplicationPath + Singleton<Config>.Instance.DefaultRelativeOutputPath))
            {
                Directory.CreateDirectory(Config.ApplicationPath + Singleton<Config>.Instance.DefaultRelativeOutputPath);
            }
            //绑定pc3打印机路径
            Singleton<Config>.Instance.Pc3PackPath =
                Config.ApplicationPath + Singleton<Config>.Instance.DefaultRelativePc3PackPath + "\\ZcadPlottersPack\\";
            
            //绑定PMP路径
            Singleton<Config>.Instance.PmpPackPath =
                Config.ApplicationPath + Singleton<Config>.Instance.DefaultRelativePmpPackPath + "\\ZcadPlottersPack\\";
            // Runs after both pack paths are set, and before SaveConfig, so the file is saved with
            // these paths and with anything Check changes.
            new CheckConfigOutPutPdf().Check();
            
            // Persists the whole singleton, including the values LoadConfig derived, such as
            // CadType and the target paths.
            Singleton<Config>.Instance.SaveConfig();
        }

        public override void LoadMenu()
        {
        }
        
        public override void SetSystemValue()
        {
        }

        /// <summary>
        /// 在CAD文档上下文中执行一条AutoCAD命令或LISP命令字符串。
        /// </summary>
        /// <param name="command">要执行的命令或LISP字符串</param>
        /// <param name="activateViewport">是否先激活视口</param>
        /// <param name="useCommandLine">是否使用命令行模式执行</param>
        /// <param name="interrupt">是否中断当前命令后执行</param>
        private void SendCommand(string command, bool activateViewport = true, bool useCommandLine = false,
            bool interrupt = false)
        {
            // With no active document, doc is null and the resulting exception is caught and
            // logged below, so the string is silently dropped.
            Document doc = Application.DocumentManager.MdiActiveDocument;

            try
            {
                // SendStringToExecute queues the string to run once control returns to the
                // document. Consecutive calls therefore run in the order they were sent, after
                // this method has finished.
                doc.SendStringToExecute(command, activateViewport, useCommandLine, interrupt);
            }
            catch (Exception ex)
            {
                Singleton<Logger>.Instance.Error(ex.Message);
            }
        }

        /// <summary>
        /// 加载菜单文件 易普出图.cuix
        /// </summary>
        public override void LoadRibbonPanel()
        {
            try
            {
                string pluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                if (string.IsNullOrEmpty(pluginDir))
                {
                    throw new InvalidOperationException("插件路径无效，无法获取所在目录。");
                }

                string cuixPath = Path.Combine(pluginDir, "易普出图.cuix");
                if (!File.Exists(cuixPath))
                {
                    Application.ShowAlertDialog("未找到 CUIX 文件：" + cuixPath);
                    return;
                }

                // Captured before anything is queued, and because the queued strings have not run
                // yet, these are the user's original values. The last two strings restore them.
                object fileDia = Application.GetSystemVariable("FILEDIA");
                object cmdEcho = Application.GetSystemVariable("CMDECHO");
                // With FILEDIA at 0, CUILOAD asks for its file on the command line instead of
                // opening a dialog, which is what lets the path be sent as text. CMDECHO 0 keeps
                // the sequence from echoing.
                SendCommand("FILEDIA 0\n");
                SendCommand("CMDECHO 0\n");
                SendCommand("CUIUNLOAD\n");
                // This line answers the CUIUNLOAD prompt with the menu group name, so the group is
                // unloaded before the file is loaded again.
                SendCommand("易普出图\n");
                SendCommand("CUILOAD\n");
                // The path is quoted so that spaces in it do not end the input early, since a
                // space on the command line acts like Enter.
                SendCommand("\"" + cuixPath + "\"\n");
                SendCommand("FILEDIA " + fileDia.ToString() + "\n");
                SendCommand("CMDECHO " + cmdEcho.ToString() + "\n");
            }
            catch (Exception ex)
            {
                // The log records the inner exception's message when there is one, but the alert
                // shows the outer message.
                Singleton<Logger>.Instance.Error((ex.InnerException ?? ex).Message);
                Application.ShowAlertDialog("加载 CUIX 时出错：" + ex.Message);
            }
        }

        /// <summary>
        /// 加载字体
        /// </summary>
        public override void InstallFonts()
        {
            // The destination is the first ACADPREFIX entry ending in "fonts". Without one,
            // nothing is copied and no message is written.
            string dir = GetFontPath();
            // Without a fonts folder among the support paths there is nowhere to install to.
            if (string.IsNullOrEmpty(dir))
            {
                return;
            }

            string fontsSourcePath = Config.ApplicationPath + "\\Fonts";

            if (Directory.Exists(fontsSourcePath))
            {
                DirectoryInfo fontsSource = new DirectoryInfo(fontsSourcePath);
                foreach (var fontFile in fontsSource.GetFiles())
                {
                    // Files already present are skipped, so an existing font is never replaced
                    // even though File.Copy below is allowed to overwrite.
                    if (File.Exists(dir + "\\" + fontFile.Name))
                    {
                        continue;
                    }

                    File.Copy(fontFile.FullName, dir + "\\" + fontFile.Name, true);
                    // One line per newly copied file; skipped files produce no output.
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                        "正在安装字体文件" + fontFile.Name + "\n");
                }
            }
        }
        
        private string GetFontPath()
        {
            string supportPaths =Application.GetSystemVariable("ACADPREFIX").ToString();
            string[] paths = supportPaths.Split(';');
            foreach (var path in paths)
            {
                // The comparison is case-insensitive but requires "fonts" at the very end:
                // "...\Fonts" matches, while "...\Fonts\" does not.
                if (path.ToLower().EndsWith("fonts"))
                {
                    return path;
                }
            }
            return string.Empty;
        }
        
        /// <summary>
        /// 新建文档时，把字体文件找不到的文字样式换成配置中的替换字体
        /// </summary>
        private void ReplaceCadFonts(object sender, DocumentCollectionEventArgs e)
        {
            Database db = e.Document.Database;
            // The document lock and the transaction enclose the whole loop, so all replacements
            // are committed together by the single Commit.
            using (e.Document.LockDocument())
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                TextStyleTable styles = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                foreach (ObjectId id in styles)
                {
                    TextStyleTableRecord style = (TextStyleTableRecord)tr.GetObject(id, OpenMode.ForRead);
                    // Styles with an empty FileName are left alone. Only styles whose file cannot
                    // be found are upgraded to write, so unchanged styles stay open for read.
                    if (!string.IsNullOrEmpty(style.FileName) && !CheckExistsFont(style.FileName))
                    {
                        style.UpgradeOpen();
                        // Every missing font gets the same replacement: ReplaceFontName from the
                        // configuration.
                        style.FileName = Singleton<Config>.Instance.ReplaceFontName;
                    }
                }
                tr.Commit();
            }
        }

        private bool CheckExistsFont(string fontName)
        {
            // GetFontPath re-reads ACADPREFIX on every call, so this happens once per text style
            // checked.
            string zwPath = GetFontPath();
            if (!string.IsNullOrEmpty(zwPath))
            {
                // Three candidates are tried. For a name "abc" they are fonts\abc, fonts\abc.shx,
                // and "abc" as given (a full path, or one relative to the current directory). When
                // no fonts folder is found, the result is false even for an existing full path, so
                // every non-empty style font is replaced.
                if (File.Exists(zwPath + "\\" + fontName) || File.Exists(zwPath + "\\" + fontName + ".shx") || File.Exists(fontName))
                {
                    return true;
                }
            }

            return false;

        }
    }
    
    /// <summary>
    /// Lets core code hold an editor user interaction through the IUiInteractionToken interface.
    /// Disposing the token disposes the wrapped EditorUserInteraction, and a null one is allowed
    /// and simply ignored.
    /// </summary>
    public class UiInteractionToken : IUiInteractionToken, IDisposable
    {
        private readonly EditorUserInteraction _token;

        public UiInteractionToken(EditorUserInteraction token)
        {
            _token = token;
        }

        public void Dispose()
        {
            _token?.Dispose();
        }
    }
}
