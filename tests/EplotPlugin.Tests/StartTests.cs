/*
 * Checks the plug-in's CAD-side start and the state it leaves behind. Start repeats the start
 * steps in order and is also the setup the other test classes call. The tests check the resolved
 * config paths and the installed pc5 devices, and that saved settings come back on the next load.
 * They also check that a document-creation handler replaces text-style font files, and that a
 * trusted folder is added only once.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CadTableExport;
using EplotPlugin.Commands;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.Design;
using Xunit;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;

namespace EplotPlugin.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The CAD-side start steps as PluginApplication.Initialize runs them (the WPF steps cannot run here).
        /// </summary>
        internal static PluginApplication Start()
        {
            var app = new PluginApplication();
            // LoadConfig fills Config, and the device test below reads Pc3TargetPath from it right
            // after this call.
            app.LoadConfig();
            app.GetPlotterPackPath();
            app.CheckSetUpPlotterSupport();
            return app;
        }

        [Fact]
        public void StartResolvesConfigPathsInstallsPlotterDevicesOnceAndListsThem()
        {
            Drawing.New();
            // Loads Config only to learn Pc3TargetPath, then deletes both devices so that Start
            // has to install them again.
            new PluginApplication().LoadConfig();
            foreach (string device in new[] { "Zcad_Eplot.pc5", "Zcad_DWF_Eplot.pc5" })
            {
                File.Delete(Singleton<Config>.Instance.Pc3TargetPath + device);
            }

            Start();

            Config config = Singleton<Config>.Instance;
            Assert.EndsWith(@"\Roaming\ZWSOFT\ZWCAD\2022\zh-CN\Plotters\", config.Pc3TargetPath);
            Assert.EndsWith(@"\Plotters\PMP Files\", config.PmpTargetPath);
            Assert.True(Directory.Exists(config.DefaultPdfOutputPath));
            Assert.Contains("Zcad_Eplot.pc5", PlotSettingsValidator.Current.GetPlotDeviceList().Cast<string>());
            Assert.Contains("Zcad_DWF_Eplot.pc5", PlotSettingsValidator.Current.GetPlotDeviceList().Cast<string>());
            // Once Start has installed the device, a further setup call returns false.
            Assert.False(new Zcad_SetupPlotterSupportHandler().SetUpPlotterSupport("Zcad_Eplot"));
            Assert.Equal("Zwcad", config.CadType);
            Assert.Equal("22", config.CadVersion);
        }

        [Fact]
        public void SavedSettingsAreReadByTheNextStart()
        {
            Start();
            Singleton<Config>.Instance.IgnoreLengthThreshold = 123;
            Singleton<Config>.Instance.SaveConfig();

            // A fresh load reads the saved 123 back into Config, which shows SaveConfig wrote it
            // out.
            new PluginApplication().LoadConfig();

            Assert.Equal(123, Singleton<Config>.Instance.IgnoreLengthThreshold);
        }

        [Fact]
        public void NewDocumentGetsTheReplacementFontForMissingFontFiles()
        {
            Start();
            string template = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dwg");
            // Created with default objects, so the Standard text style exists alongside the added
            // one.
            var db = new Database(true, true);
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var styles = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForWrite);
                var style = new TextStyleTableRecord { Name = "Missing", FileName = "nofont.shx" };
                styles.Add(style);
                tr.AddNewlyCreatedDBObject(style, true);
                tr.Commit();
            }
            db.SaveAs(template, DwgVersion.AC1024);
            // Binds ReplaceCadFonts by name on a new instance and subscribes it only around Add;
            // the finally block unsubscribes even if Add throws, so later documents are left
            // alone.
            var handler = (EventHandler<DocumentCollectionEventArgs>)Delegate.CreateDelegate(
                typeof(EventHandler<DocumentCollectionEventArgs>), new PluginApplication(), "ReplaceCadFonts");
            Application.DocumentManager.DocumentCreated += handler;
            Document doc;
            try
            {
                doc = Application.DocumentManager.Add(template);
            }
            finally
            {
                Application.DocumentManager.DocumentCreated -= handler;
            }

            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var styles = (TextStyleTable)tr.GetObject(doc.Database.TextStyleTableId, OpenMode.ForRead);
                // The style whose font file is missing gets simplex.shx, and Standard ends up on
                // txt.shx.
                Assert.Equal("simplex.shx", ((TextStyleTableRecord)tr.GetObject(styles["Missing"], OpenMode.ForRead)).FileName);
                Assert.Equal("txt.shx", ((TextStyleTableRecord)tr.GetObject(styles["Standard"], OpenMode.ForRead)).FileName);
            }
        }

        [Fact]
        public void TrustedFolderIsAddedOnce()
        {
            string folder = Path.Combine(Path.GetTempPath(), "eplot-lisp-" + Guid.NewGuid());
            new ToolboxLispBridge().VerifyTrustedFolder(folder);
            new ToolboxLispBridge().VerifyTrustedFolder(folder);

            string paths = Convert.ToString(Application.GetSystemVariable("TRUSTEDPATHS"));
            // Regex.Escape makes the path's backslashes and dots match literally; a single match
            // means the second call added nothing.
            Assert.Single(Regex.Matches(paths, Regex.Escape(folder)).Cast<Match>());
        }
    }
}
