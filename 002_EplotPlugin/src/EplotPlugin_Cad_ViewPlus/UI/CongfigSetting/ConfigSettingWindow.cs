using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Design;
using Newtonsoft.Json;
using static EplotPlugin_Cad_ViewPlus.ViewControls;

namespace EplotPlugin_Cad_ViewPlus.UI.CongfigSetting
{
    public class ConfigSettingWindow : EplotWindowBase
    {
        private readonly Config config = JsonConvert.DeserializeObject<Config>(JsonConvert.SerializeObject(Singleton<Config>.Instance));

        public ConfigSettingWindow() : base("高级设置", 520, 520)
        {
            AbstractPlotter plotter = CoreServiceLocator.Factory.GetPlotter();
            List<string> styleSheets = new List<string>();
            List<ShadePlotBusinessModel> shadePlots = new List<ShadePlotBusinessModel>();
            try
            {
                styleSheets = plotter.GetPlotStyleSheetList();
                shadePlots = plotter.GetShadePlotList();
            }
            catch (System.Exception)
            {
            }

            FrameworkElement output = PropertyEditor(config, nameof(Config.DefaultPdfOutputPath));
            Button browse = MakeButton("...", () =>
            {
                using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = config.DefaultPdfOutputPath })
                {
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        ((TextBox)output).Text = dialog.SelectedPath;
                }
            });
            DockPanel outputRow = new DockPanel();
            DockPanel.SetDock(browse, Dock.Right);
            outputRow.Children.Add(browse);
            outputRow.Children.Add(output);

            ComboBox styleSheet = new ComboBox { IsEditable = true, ItemsSource = styleSheets, Text = config.PlotStyleSheet };
            ComboBox shadePlot = new ComboBox { ItemsSource = shadePlots, DisplayMemberPath = nameof(ShadePlotBusinessModel.DisplayName) };
            shadePlot.SelectedItem = shadePlots.FirstOrDefault(m => m.Type == config.ShadePlotType && (m.VisualStyleKey == null || m.VisualStyleKey == config.VisualStyleName));
            TextBox layers = new TextBox { Text = string.Join(",", config.IgnoreLayerNames ?? new List<string>()) };

            Content = Frame(null,
                new ScrollViewer
                {
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                    Content = Form(
                        ("输出目录", outputRow),
                        ("PDF输出方式", PropertyEditor(config, nameof(Config.PdfOutputMode))),
                        ("打印机类型", PropertyEditor(config, nameof(Config.PlotterType))),
                        ("打印样式表", styleSheet),
                        ("着色打印", shadePlot),
                        ("打印质量", PropertyEditor(config, "PlotQualityType")),
                        ("自定义DPI", PropertyEditor(config, nameof(Config.CustomDPI))),
                        ("忽略长度阈值", PropertyEditor(config, nameof(Config.IgnoreLengthThreshold))),
                        ("忽略图层(逗号分隔)", layers),
                        ("图名属性", PropertyEditor(config, nameof(Config.FrameNameTag))),
                        ("图号属性", PropertyEditor(config, nameof(Config.FrameNoTag))),
                        ("离线授权", PropertyEditor(config, nameof(Config.UseOfflineAuthentication))))
                },
                Row(MakeButton("保存", () =>
                {
                    config.PlotStyleSheet = styleSheet.Text;
                    if (shadePlot.SelectedItem is ShadePlotBusinessModel model)
                    {
                        config.ShadePlotType = model.Type;
                        config.VisualStyleName = model.VisualStyleKey;
                    }
                    config.IgnoreLayerNames = layers.Text.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
                    Singleton<Config>.Instance = config;
                    config.SaveConfig();
                    Close();
                }), MakeButton("取消", Close)));
        }
    }
}
