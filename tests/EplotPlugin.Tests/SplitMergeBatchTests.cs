/*
 * Runs split, merge and batch plotting on drawings saved to a temp folder that belongs to one test
 * instance, then reads the results back. SaveDrawing builds a fresh working drawing with one A3
 * rectangle and one line inside it for each given x, then saves it. ModelSpace lists the
 * model-space entities of a saved file or of a database that is already open. The constructor runs
 * the plug-in start, points default PDF output at <folder>/out and registers the inline UI
 * invoker, and Dispose registers null in its place.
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
using Xunit;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace EplotPlugin.Tests
{
    /// <summary>
    /// EPSPLIT, EPMERGE and EPBATCH through the calls their windows make.
    /// </summary>
    public class SplitMergeBatchTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "eplot-split-" + Guid.NewGuid().ToString("N"));

        public SplitMergeBatchTests()
        {
            StartTests.Start();
            Directory.CreateDirectory(folder);
            Singleton<Config>.Instance.DefaultPdfOutputPath = Path.Combine(folder, "out");
            CoreServiceLocator.RegisterFactory(PlotterFactory.Instance);
            InvokeUiThreadService.RegisterFactory(new PlotTests.SyncUi());
        }

        public void Dispose()
        {
            InvokeUiThreadService.RegisterFactory(null);
        }

        // A saved drawing: a frame at x with a line inside it.
        private string SaveDrawing(string name, params double[] frameXs)
        {
            Drawing.New();
            foreach (double x in frameXs)
            {
                Drawing.Add(Drawing.Rectangle(x, 0, 420, 297));
                // The line runs from (x+10,10) to (x+100,100), wholly inside its frame, so each
                // frame owns exactly two entities.
                Drawing.Add(new Line(new Point3d(x + 10, 10, 0), new Point3d(x + 100, 100, 0)));
            }
            string path = Path.Combine(folder, name + ".dwg");
            // Saves the working database, which stays the working drawing, so a caller can add to
            // it and save again.
            HostApplicationServices.WorkingDatabase.SaveAs(path, DwgVersion.AC1024);
            return path;
        }

        private static List<Entity> ModelSpace(string path, Database db = null)
        {
            if (db == null)
            {
                // Made with no default objects and no document, so the file is read only for its
                // entities.
                db = new Database(false, true);
                db.ReadDwgFile(path, FileShare.Read, true, "");
            }
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                var space = (BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                // ToList reads every entity while the transaction is still open.
                return space.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToList();
            }
        }

        [Fact]
        public async Task SplitWritesOneDrawingPerFrameWithItsEntitiesOnlyAndNoBak()
        {
            string source = SaveDrawing("plan", 0, 500);
            // A line at x 2000..2100 lies outside both frames and must appear in no split file.
            Drawing.Add(new Line(new Point3d(2000, 0, 0), new Point3d(2100, 0, 0)));
            HostApplicationServices.WorkingDatabase.SaveAs(source, DwgVersion.AC1024);
            Application.DocumentManager.Open(source, false);

            AbstractPlotter plotter = PlotJobBuilder.SelectPlotter(OutputFormat.Default, BusinessMode.DWGSplit);
            plotter.ReloadWithPrintCachingPapers();
            List<PlotFrame> frames = await plotter.GetPlotFrameFormActiveDocumentAsync();
            List<PlotFrameInfo> infos = PlotJobBuilder.ToFrameInfos(plotter, PlotJobBuilder.ToRows(plotter, frames), "plan");
            await plotter.ExecuteSplitTaskAsync(infos, plotter.GetCurrentMdiActiveDocument());

            string output = PlotJobBuilder.SplitFolder("plan");
            // Only the two split drawings are written, with no .bak files beside them.
            Assert.Equal(new[] { "plan_1.dwg", "plan_2.dwg" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(f => f));
            foreach (PlotFrameInfo info in infos)
            {
                List<Entity> entities = ModelSpace(Path.Combine(output, "plan_" + info.Index + ".dwg"));
                // Each file holds its own frame's rectangle and line and nothing else, and both
                // lie within that frame's x range.
                Assert.Equal(2, entities.Count);
                Assert.All(entities, e => Assert.InRange(e.GeometricExtents.MinPoint.X, info.PlotFrame.LeftBottomPoint.X, info.PlotFrame.RightTopPoint.X));
                Assert.All(entities, e => Assert.InRange(e.GeometricExtents.MaxPoint.X, info.PlotFrame.LeftBottomPoint.X, info.PlotFrame.RightTopPoint.X));
            }
        }

        [Fact]
        public async Task MergePlacesEachReadableDrawingAsABlockReference1000UnitsApart()
        {
            string bad = Path.Combine(folder, "bad.dwg");
            File.WriteAllText(bad, "not a drawing");
            // The unreadable file sits between two readable ones whose frames start at x 100 and x
            // -300.
            var files = new List<MergeFile>
            {
                new MergeFile { Index = 1, FilePath = SaveDrawing("a", 100) },
                new MergeFile { Index = 2, FilePath = bad },
                new MergeFile { Index = 3, FilePath = SaveDrawing("b", -300) }
            };
            string output = Path.Combine(folder, "merged.dwg");
            // Cleared so that a cancel left by another test does not stop the merge.
            Singleton<ExportTaskShut>.Instance.TaskShut = false;

            await PlotJobBuilder.SelectPlotter(OutputFormat.Default).MergeDwgsAsync(files, output);

            var references = ModelSpace(output).Cast<BlockReference>().Select(r => r.GeometricExtents).OrderBy(e => e.MinPoint.X).ToList();
            Assert.Equal(2, references.Count);
            // The unreadable file is skipped; the first reference starts at the origin whatever
            // its source position, and the next starts 1000 units past its right edge on the same
            // baseline.
            Assert.Equal((0.0, 0.0), (references[0].MinPoint.X, references[0].MinPoint.Y));
            Assert.Equal(1000, references[1].MinPoint.X - references[0].MaxPoint.X, 6);
            Assert.Equal(0, references[1].MinPoint.Y, 6);
        }

        [Fact]
        public async Task BatchPlotsEachReadableDrawingClosesWhatItOpenedAndListsTheRest()
        {
            string bad = Path.Combine(folder, "bad.dwg");
            File.WriteAllText(bad, "not a drawing");
            string active = SaveDrawing("active", 0);
            // A two-frame drawing, an unreadable file, a one-frame drawing, a path that does not
            // exist and the drawing already open, in that order.
            var files = new List<string> { SaveDrawing("one", 0, 500), bad, SaveDrawing("two", 0), Path.Combine(folder, "missing.dwg"), active };
            Document current = Application.DocumentManager.Open(active, false);
            // An unsaved third entity in the open document; finding three afterwards shows the
            // batch plotted that document in place and kept it.
            Drawing.Add(new Line(new Point3d(0, 0, 0), new Point3d(5, 5, 0)));
            var steps = new List<string>();

            // The progress callback collects the text of each step.
            List<string> failures = await PlotJobBuilder.PlotDrawingsAsync(PlotJobBuilder.SelectPlotter(OutputFormat.Default), files, (p, text) => steps.Add(text));

            string output = Singleton<Config>.Instance.DefaultPdfOutputPath;
            // One page per file: several frames go straight into the output folder, a single one below <drawing>.
            foreach (string pdf in new[] { "one_1.pdf", "one_2.pdf", "two/two_1.pdf", "active/active_1.pdf" })
            {
                Assert.True(File.Exists(Path.Combine(output, pdf)), pdf);
            }
            // Of the listed files only the one opened beforehand is still open, so each document
            // the batch opened was closed again.
            Assert.Equal(new[] { current }, Application.DocumentManager.Cast<Document>().Where(d => files.Contains(d.Name)));
            Assert.Equal(3, ModelSpace(null, current.Database).Count);
            // Failures come back in input order; the unreadable file's message is checked only for
            // its leading file name.
            Assert.Equal(new[] { "bad.dwg", "missing.dwg: 文件不存在" }, failures.Select(f => f.StartsWith("bad.dwg") ? "bad.dwg" : f));
            Assert.Equal("完成", steps.Last());
        }
    }
}
