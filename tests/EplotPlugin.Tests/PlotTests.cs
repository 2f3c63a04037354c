/*
 * Drives the plotting core the way the plot window does. Setup runs the plug-in start, registers
 * an inline UI invoker and the plotter factory, sends PDF output to a fresh temp folder and draws
 * the frames. Frames turns the detected frames into PlotFrameInfo rows, and Plot runs the task on
 * the active document. The tests then check the files written, PDF page sizes and counts, progress
 * reports and the device spool. Every test calls Setup, and Dispose depends on that because it
 * deletes the folder Setup made and resets the shared static state the tests change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CadTableExport;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Enum;
using EplotPlugin_Cad_Core.Interface;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;

namespace EplotPlugin.Tests
{
    public class PlotTests : IDisposable
    {
        /// <summary>
        /// Runs each action at once on the calling thread, so plotter callbacks meant for the UI
        /// thread finish inside the awaited call; SplitMergeBatchTests registers it too.
        /// </summary>
        internal sealed class SyncUi : IInvokeUiThreadAction
        {
            public void InvokeOnUIThread(Action action) => action();
        }

        /// <summary>
        /// Set by Setup to a folder used only by this test; Dispose deletes it recursively.
        /// </summary>
        private string output;

        public void Dispose()
        {
            // Drops any unread console answers, such as the "cancel" the preview test leaves, so
            // they never reach the next test's prompts.
            Editor.InputLines = null;
            // The flag lives in a singleton that outlives this instance, so the true set by the
            // cancel test must not carry over.
            Singleton<ExportTaskShut>.Instance.TaskShut = false;
            Directory.Delete(output, true);
        }

        // The plug-in start, the services InitService registers, an output folder and a drawing
        // with three A3 frames side by side, the last one upright.
        private AbstractPlotter Setup(OutputFormat format, BusinessMode mode = BusinessMode.JustPrint)
        {
            StartTests.Start();
            InvokeUiThreadService.RegisterFactory(new SyncUi());
            CoreServiceLocator.RegisterFactory(PlotterFactory.Instance);
            // The GUID in "N" form keeps each test's output apart from every other run.
            output = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "eplot-out-" + Guid.NewGuid().ToString("N"))).FullName;
            Singleton<Config>.Instance.DefaultPdfOutputPath = output;
            // The default for these tests; the single-file test switches it after Setup returns.
            Singleton<Config>.Instance.PdfOutputMode = Enum_Type_PdfOutputMode.PagePerPdfFile;
            Singleton<ExportTaskShut>.Instance.TaskShut = false;
            // Each rectangle is 80 units from the next (0..420, 500..920, 1000..1297), so three
            // separate frames are found.
            Drawing.New();
            Drawing.Add(Drawing.Rectangle(0, 0, 420, 297));
            Drawing.Add(Drawing.Rectangle(500, 0, 420, 297));
            Drawing.Add(Drawing.Rectangle(1000, 0, 297, 420));
            return PlotJobBuilder.SelectPlotter(format, mode);
        }

        // What the window does on loading and on Plot / Preview.
        private static async Task<List<PlotFrameInfo>> Frames(AbstractPlotter plotter, object selection = null, string device = null, string media = null)
        {
            plotter.ReloadWithPrintCachingPapers();
            // A selection limits frame detection to those objects; null scans the whole active
            // document.
            List<PlotFrame> frames = selection != null
                ? await plotter.GetPlotFrameFormSelectObjectIdsAsync(selection)
                : await plotter.GetPlotFrameFormActiveDocumentAsync();
            // The drawing's name without extension is the base of the output names, as in
            // <drawing>_1.pdf.
            string drawing = Path.GetFileNameWithoutExtension(plotter.GetCurrentDocumentFullName());
            // Only the real-print test passes a device and media; the other tests leave both null.
            return PlotJobBuilder.ToFrameInfos(plotter, PlotJobBuilder.ToRows(plotter, frames), drawing, device, media);
        }

        private static async Task Plot(AbstractPlotter plotter, List<PlotFrameInfo> frames)
        {
            await plotter.ExecutePlotTaskAsync(frames, plotter.GetCurrentMdiActiveDocument());
        }

        private static PdfDocument Pdf(string path) => PdfReader.Open(path, PdfDocumentOpenMode.Import);

        // An A3 page turned as its frame is.
        private static void AssertA3(PdfPage page, PlotFrame frame)
        {
            bool landscape = frame.Width > frame.Height;
            // PDF sizes are in points, so the millimetres come out fractional and are rounded; the
            // upright third frame, 297 wide and 420 tall, expects a 297 x 420 mm page.
            Assert.Equal((landscape ? 420 : 297, landscape ? 297 : 420), ((int)Math.Round(page.Width.Millimeter), (int)Math.Round(page.Height.Millimeter)));
        }

        [Fact]
        public async Task PdfPlotWritesOneA3PagePerFrame()
        {
            AbstractPlotter plotter = Setup(OutputFormat.PDF);

            List<PlotFrameInfo> frames = await Frames(plotter);
            await Plot(plotter, frames);

            string drawing = Path.GetFileNameWithoutExtension(plotter.GetCurrentDocumentFullName());
            // With one page per file, several frames go straight into the output folder; comparing
            // every entry, folders included, also shows nothing else was left there.
            Assert.Equal(new[] { 1, 2, 3 }.Select(n => Path.Combine(output, drawing + "_" + n + ".pdf")), Directory.GetFileSystemEntries(output).OrderBy(f => f));
            // Each frame's file holds exactly one page, turned as that frame is.
            Assert.All(frames, f => AssertA3(Pdf(f.FileSavePath).Pages.Cast<PdfPage>().Single(), f.PlotFrame));
        }

        [Fact]
        public async Task SinglePdfFileMergesThePagesAndRemovesOnlyThePagesOwnFolder()
        {
            AbstractPlotter plotter = Setup(OutputFormat.Default);
            Singleton<Config>.Instance.PdfOutputMode = Enum_Type_PdfOutputMode.SinglePdfFile;
            List<PlotFrameInfo> frames = await Frames(plotter);
            string drawing = Path.GetFileNameWithoutExtension(plotter.GetCurrentDocumentFullName());
            // A file made beforehand under <output>/<drawing>/split must survive the clean-up
            // after merging.
            string earlier = Path.Combine(Directory.CreateDirectory(Path.Combine(output, drawing, "split")).FullName, drawing + "_1.dwg");
            File.WriteAllText(earlier, "");

            await Plot(plotter, frames);

            Assert.True(File.Exists(earlier));
            string merged = Directory.GetFiles(output, "*.pdf").Single();
            // The three pages end up in one file, the only PDF in the output folder.
            Assert.Equal(Path.Combine(output, drawing + "_合并.pdf"), merged);
            Assert.Equal(3, Pdf(merged).PageCount);
            // The third page comes from the upright frame, so it stays portrait after the merge.
            AssertA3(Pdf(merged).Pages[2], frames[2].PlotFrame);
            // The folder the per-page files were written to is gone once they are merged.
            Assert.False(Directory.Exists(Path.GetDirectoryName(frames[0].FileSavePath)));
        }

        [Fact]
        public async Task FramesNearAPaperSizeOrDrawnAtAScaleTakeThatPaper()
        {
            AbstractPlotter plotter = Setup(OutputFormat.PDF);
            Drawing.New();
            Drawing.Add(Drawing.Rectangle(0, 0, 420, 300));
            Drawing.Add(Drawing.Rectangle(500, 0, 425, 300));
            // The first two frames are a few units off A3, and 42000 x 29700 is A3 drawn at 1:100,
            // so all three take the A3 paper.
            Drawing.Add(Drawing.Rectangle(1000, 0, 42000, 29700));

            List<PlotFrameInfo> frames = await Frames(plotter);

            Assert.Equal(new[] { "Eplot_A3", "Eplot_A3", "Eplot_A3" }, frames.Select(f => f.Plotsize));
        }

        [Fact]
        public async Task DwfPlotterWritesDwfFiles()
        {
            AbstractPlotter plotter = Setup(OutputFormat.DWF);

            await Plot(plotter, await Frames(plotter));

            // Searched at any depth, since the files can be written into subfolders.
            string[] files = Directory.GetFiles(output, "*.dwf", SearchOption.AllDirectories);
            Assert.Equal(3, files.Length);
            // Each DWF's text names the DWF device and the A3 media it was plotted with.
            Assert.All(files, f => Assert.Contains("Zcad_DWF_Eplot.pc5 | Eplot_A3", File.ReadAllText(f)));
        }

        [Theory]
        [InlineData(OutputFormat.PDF)]
        [InlineData(OutputFormat.DWF)]
        public async Task AFrameWhoseFileCannotBeWrittenIsReportedFailedAndTheNextFramesStillPlot(OutputFormat format)
        {
            AbstractPlotter plotter = Setup(format);
            List<PlotFrameInfo> frames = await Frames(plotter);
            // Several pages one per file go straight into the output folder; the second one is taken by a folder.
            frames.ForEach(f => f.FileSavePath = Path.Combine(output, Path.GetFileName(f.FileSavePath)));
            // A directory at the second frame's path makes writing that file fail.
            Directory.CreateDirectory(frames[1].FileSavePath);
            var reports = new List<(int, bool)>();
            plotter.OnExecuteTaskUpdateAsync = (percent, index, milliseconds, succeeded) =>
            {
                reports.Add((index, succeeded));
                return Task.CompletedTask;
            };

            await Plot(plotter, frames);

            // Indices are 1-based; only frame 2 fails, and frame 3 is still plotted after it.
            Assert.Equal(new[] { 1, 3 }, reports.Where(r => r.Item2).Select(r => r.Item1));
            Assert.True(File.Exists(frames[2].FileSavePath));
        }

        [Fact]
        public async Task SelectionOfOneFramePlotsOnlyThatFrame()
        {
            AbstractPlotter plotter = Setup(OutputFormat.PDF);
            // One window pick from (490,-10) to (930,310), which encloses only the middle frame at
            // x 500..920.
            Editor.InputLines = new Queue<string>(new[] { "490,-10 930,310" });
            var filter = new[]
            {
                new TypedValue((int)DxfCode.Operator, "<or"), new TypedValue((int)DxfCode.Start, "Insert"),
                new TypedValue((int)DxfCode.Start, "Line"), new TypedValue((int)DxfCode.Start, "LWPOLYLINE"),
                new TypedValue((int)DxfCode.Operator, "or>")
            };
            SelectObjectIdsData selection = PlotterFactory.Instance.GetPlotter().GetSelectObjectIdsFromSelections(filter, "", false);

            List<PlotFrameInfo> frames = await Frames(plotter, selection.SelectObjects);
            await Plot(plotter, frames);

            Assert.Equal(500, frames.Single().PlotFrame.LeftBottomPoint.X);
            AssertA3(Pdf(Directory.GetFiles(output, "*.pdf", SearchOption.AllDirectories).Single()).Pages[0], frames.Single().PlotFrame);
        }

        [Fact]
        public async Task RealPrintSendsEachFrameToTheChosenDeviceAndMedia()
        {
            AbstractPlotter plotter = Setup(OutputFormat.Default, BusinessMode.RealPrint);
            // Pc3TargetPath ends in a separator, so the name is appended directly; each line holds
            // a media name and its display name, A4 first and A3 second.
            File.WriteAllLines(Singleton<Config>.Instance.Pc3TargetPath.Replace('\\', '/') + "Office.pc3", new[] { "A4|A4 (297 x 210 毫米)", "A3|A3 (420 x 297 毫米)" });
            string home = Environment.GetEnvironmentVariable("ZWCAD_STANDIN_HOME") ?? Path.Combine(Path.GetTempPath(), "zwcad-standin");
            // Removes a spool left by an earlier run, so the lines counted below come only from
            // this run.
            File.Delete(Path.Combine(home, "spool.txt"));
            // Refreshes the device lists so the new Office.pc3 can be found.
            PlotSettingsValidator.Current.RefreshLists(new PlotSettings(true));
            string device = plotter.GetAllPlotterNames().Single(name => name == "Office.pc3");
            PaperContent media = plotter.GetPlotterContent(device).Papers[1];

            await Plot(plotter, await Frames(plotter, null, device, media.MediaName));

            string[] spool = File.ReadAllLines(Path.Combine(home, "spool.txt"));
            // One spool line per frame, each naming the device and the A3 media taken from
            // Papers[1].
            Assert.Equal(3, spool.Length);
            Assert.All(spool, line => Assert.StartsWith("Office.pc3 <- ", line));
            Assert.All(spool, line => Assert.Contains("| A3 | A3 (420 x 297 毫米) |", line));
        }

        [Fact]
        public async Task CancelBeforeTheRunPlotsNothing()
        {
            AbstractPlotter plotter = Setup(OutputFormat.PDF);
            List<PlotFrameInfo> frames = await Frames(plotter);

            // Set after the frames are read and before the run, so nothing may be written at any
            // depth.
            Singleton<ExportTaskShut>.Instance.TaskShut = true;
            await Plot(plotter, frames);

            Assert.Empty(Directory.GetFiles(output, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public async Task PreviewGoesThroughThePagesUntilPlot()
        {
            AbstractPlotter plotter = Setup(OutputFormat.PDF);
            List<PlotFrameInfo> frames = await Frames(plotter);
            // Two pages are stepped through, then "plot" ends the preview; the spare "cancel"
            // still queued afterwards shows no further answer was read.
            Editor.InputLines = new Queue<string>(new[] { "next", "next", "plot", "cancel" });

            PreviewPlotResult result = plotter.ExecutePlotPreviewSync(frames, plotter.GetCurrentMdiActiveDocument(), null);

            Assert.True(result.IsSuccess, result.Message);
            Assert.Equal("cancel", Editor.InputLines.Single());
        }

        [Fact]
        public void FrameNameAndNumberAreReadFromTheSelectedTitleBlock()
        {
            Setup(OutputFormat.PDF);
            // The title block's rectangle spans x 0..420 and y 400..697, and both attributes sit
            // inside it.
            var title = new BlockReference(new Point3d(0, 400, 0), Drawing.Block("A3TITLE", Drawing.Rectangle(0, 0, 420, 297)));
            Drawing.Add(title);
            title.AttributeCollection.AppendAttribute(new AttributeReference { Tag = "图名", TextString = "总平面图", Position = new Point3d(300, 410, 0) });
            title.AttributeCollection.AppendAttribute(new AttributeReference { Tag = "图号", TextString = "A-01", Position = new Point3d(300, 420, 0) });
            // Two corner picks that enclose the title block but none of Setup's frames, which end
            // at y 297.
            Editor.InputLines = new Queue<string>(new[] { "-10,390", "430,710" });

            GetFrameNameAndNoHeadlessResultData result = PlotterFactory.Instance.GetPlotter().GetFrameNameAndNoHeadless();

            Assert.Equal((Enum_Type_GetFrameNameAndNoHeadlessResultDataCode.Success, "总平面图", "A-01"), (result.Code, result.FrameName, result.FrameNo));
        }
    }
}
