/*
 * Checks the drawing-directory feature end to end on drawings held in memory. Templates are saved,
 * loaded, picked and deleted through DirectoryTemplateStore, and rows come from BuildRows. The
 * generator registered through CoreServiceLocator draws these rows into model space at a point
 * read from queued Editor input. The assertions then read model space back in stored order as
 * block references, lines and non-empty texts at their alignment points, so the order in which the
 * generator adds entities is part of what is checked.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CadTableExport;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.Common;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Enum;
using EplotPlugin_Cad_Core.Interface;
using Xunit;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.Colors;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;

namespace EplotPlugin.Tests
{
    public class DrawingDirectoryTests
    {
        // The generator as PluginApplication.InitService registers it.
        private static IDrawingDirectoryGenerator Generator()
        {
            CoreServiceLocator.RegisterDrawingDirectoryGenerator(new DrawingDirectoryGenerator());
            return CoreServiceLocator.DrawingDirectoryGenerator;
        }

        /// <summary>
        /// Row i, counted from 1, gets FrameNo "A-i" and FrameName "图i", so Rows(25) ends with A-25
        /// and 图25.
        /// </summary>
        private static List<Dictionary<string, string>> Rows(int count)
        {
            return DirectoryTemplateStore.BuildRows(Enumerable.Range(1, count)
                .Select(i => new RowPlotData { Index = i, FrameNo = "A-" + i, FrameName = "图" + i }));
        }

        /// <summary>
        /// Reads the active document's model space in stored order; the transaction only reads and
        /// is disposed without a commit.
        /// </summary>
        private static List<Entity> ModelSpace()
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var table = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                var space = (BlockTableRecord)tr.GetObject(table[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                return space.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToList();
            }
        }

        /// <summary>
        /// Empty strings are dropped; positions are alignment points, which the assertions expect
        /// at the centres of cells and labels.
        /// </summary>
        private static List<(string, double, double)> Texts()
        {
            return ModelSpace().OfType<DBText>().Where(t => t.TextString != "")
                .Select(t => (t.TextString, t.AlignmentPoint.X, t.AlignmentPoint.Y)).ToList();
        }

        [Fact]
        public void SavedTemplateWithDrawingPlacesOnePageBlockPerTenRowsWithNumbersTotalsAndCellTexts()
        {
            Drawing.New();
            // The 200 × 150 rectangle saved as dirtest.dwg becomes the page drawing that the
            // template's FileName names.
            Drawing.Add(Drawing.Rectangle(0, 0, 200, 150));
            Application.DocumentManager.MdiActiveDocument.Database.SaveAs(Path.Combine(Config.DirectoryTemplatesPath, "dirtest.dwg"), DwgVersion.AC1024);
            DirectoryTemplateStore.Save("dirtest", new TemplateDefinition
            {
                FileName = "dirtest.dwg", RowCount = 10, OffsetX = 10, OffsetY = 140,
                PageNumberPosX = 180, PageNumberPosY = 10, TotalPagesPosX = 190, TotalPagesPosY = 10,
                Columns = { new ColumnTemplate { ColumnText = "序号", ColumnKey = "Index", Width = 20 }, new ColumnTemplate { ColumnText = "图名", ColumnKey = "FrameName", Width = 100 } }
            });
            Assert.Contains("dirtest", DirectoryTemplateStore.Names());
            Drawing.New();
            // These are the queued answers to the prompts: the insertion point 100,50, then an
            // empty answer that ends input.
            Editor.InputLines = new Queue<string>(new[] { "100,50", "" });

            Assert.True(Generator().GenerateDrawingDirectoryPaged(DirectoryTemplateStore.Load("dirtest"), Rows(25)));

            var pages = ModelSpace().OfType<BlockReference>().ToList();
            // 25 rows at 10 per page give 3 pages; the page blocks are expected 220 apart, which
            // is the 200-wide drawing plus 20.
            Assert.Equal(new[] { (100.0, 50.0), (320.0, 50.0), (540.0, 50.0) }, pages.Select(b => (b.Position.X, b.Position.Y)).ToArray());
            var texts = Texts();
            // 62 texts: 25 rows × 2 columns, 2 headers on each of the 3 pages, and a page number
            // and a total on each page.
            Assert.Equal(25 * 2 + 3 * 2 + 3 + 3, texts.Count);
            // The page number goes at the page origin plus (PageNumberPosX, PageNumberPosY): page
            // 1 gives (100 + 180, 50 + 10) and page 3 gives 540 + 180 = 720. The total goes at the
            // origin plus (190, 10), so page 1 shows 3 at x 290.
            Assert.Contains(("1", 280.0, 60.0), texts);
            Assert.Contains(("3", 720.0, 60.0), texts);
            Assert.Contains(("3", 290.0, 60.0), texts);
            // On page 2 (origin 320,50) the second column spans 30 to 130 after OffsetX 10 and a
            // first column 20 wide, so its header centre is 320 + 80 = 400. Rows step down by 8
            // from y 176, the first row on a page, so row 25, the fifth row on page 3, sits at 176
            // − 4 × 8 = 144.
            Assert.Contains(("图名", 400.0, 185.0), texts);
            Assert.Contains(("11", 340.0, 176.0), texts);
            Assert.Contains(("图11", 400.0, 176.0), texts);
            Assert.Contains(("图25", 620.0, 144.0), texts);
            DirectoryTemplateStore.Delete("dirtest");
            Assert.DoesNotContain("dirtest", DirectoryTemplateStore.Names());
        }

        [Fact]
        public void ShippedTemplateWithoutDrawingDrawsGridWithHeadersAndAllRowsAtPickedPoint()
        {
            Drawing.New();
            // The shipped template has no FileName, so the generator draws a grid of lines instead
            // of placing page blocks.
            TemplateDefinition template = DirectoryTemplateStore.Load("图纸目录");
            Assert.Null(template.FileName);
            Editor.InputLines = new Queue<string>(new[] { "10,20", "" });

            Assert.True(Generator().GenerateDrawingDirectoryPaged(template, Rows(25)));

            List<Entity> entities = ModelSpace();
            // Without a page drawing, all 25 rows fit one grid: there are no block references and
            // no paging, and the picked point 10,20 is the bottom-left corner.
            Assert.Empty(entities.OfType<BlockReference>());
            // The grid runs from y 20 up to 20 + 25 × CellHeight + HeaderHeight; xs holds the
            // column edges, starting at x 10.
            double top = 20 + 25 * template.CellHeight + template.HeaderHeight;
            var xs = new List<double> { 10 };
            template.Columns.ForEach(c => xs.Add(xs.Last() + c.Width));
            var lines = entities.OfType<Line>().Select(l => (l.StartPoint.X, l.StartPoint.Y, l.EndPoint.X, l.EndPoint.Y)).ToList();
            // Expected order: one vertical line per column edge from left to right, then
            // horizontals from the bottom, made of 26 row edges plus the top of the header band.
            Assert.Equal(xs.Select(x => (x, 20.0, x, top))
                .Concat(Enumerable.Range(0, 26).Select(i => 20 + i * template.CellHeight).Append(top).Select(y => (10.0, y, xs.Last(), y))), lines);
            var texts = Texts();
            // Headers come first, one per column in order, each centred in its column and in the
            // header band.
            Assert.Equal(template.Columns.Select((c, i) => (c.ColumnText, (xs[i] + xs[i + 1]) / 2, top - template.HeaderHeight / 2)),
                texts.Take(template.Columns.Count));
            Assert.Equal(template.Columns.Count + 25 * template.Columns.Count, texts.Count);
            // Row 25 is the bottom row, centred half a cell above y 20, so the rows fill downwards
            // from below the header.
            Assert.Contains(texts, t => t.Item1 == "图25" && t.Item3 == 20 + template.CellHeight / 2);
        }

        [Fact]
        public void PickedTemplateFieldsAreSavedAndDrawTheTexts()
        {
            Drawing.New();
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            ObjectId style;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Adds a text style named HZ for the sample text to carry, so every picked style
                // name is expected to be HZ.
                var styles = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForWrite);
                style = styles.Add(new TextStyleTableRecord { Name = "HZ" });
                tr.Commit();
            }
            // This is the sample text that picks at 101,101 are expected to hit: height 5, width
            // factor 0.7, style HZ, red.
            Drawing.Add(new DBText { TextString = "样", Height = 5, WidthFactor = 0.7, TextStyleId = style, Color = Color.FromRgb(255, 0, 0), Position = new Point3d(100, 100, 0) });
            CoreServiceLocator.RegisterEntityPropertyPick(new EntityPicker());
            TemplateDefinition template = DirectoryTemplateStore.Load("图纸目录");
            ColumnTemplate column = template.Columns[0];
            // An empty answer cancels the pick: Pick returns false and CellTextHeight keeps its
            // loaded value of 3.
            Editor.InputLines = new Queue<string>(new[] { "" });
            Assert.False(DirectoryTemplateStore.Pick(column, "CellTextHeight"));
            Assert.Equal(3, column.CellTextHeight);

            // Answers are taken in the order of ColumnPickFields and then TemplatePickFields. The
            // pair 0,0 to 0,50 gives Width 50, and eight picks of the text fill the column's
            // heights, colours, styles and width ratios. Point pairs then give CellHeight 12 and
            // HeaderHeight 15, one more text pick gives PageNumberFontStyle, and further pairs
            // give Offset (5, −5) and the two label positions. Reordering either field list breaks
            // this queue.
            Editor.InputLines = new Queue<string>(new[] { "0,0", "0,50" }.Concat(Enumerable.Repeat("101,101", 8))
                .Concat(new[] { "0,0", "0,12", "0,0", "0,15", "101,101", "0,0", "5,-5", "0,0", "180,10", "0,0", "190,10" }));
            Assert.All(DirectoryTemplateStore.ColumnPickFields, f => Assert.True(DirectoryTemplateStore.Pick(column, f)));
            Assert.All(DirectoryTemplateStore.TemplatePickFields, f => Assert.True(DirectoryTemplateStore.Pick(template, f)));
            // Values are checked after a save and load under the name picked, so the round trip
            // must keep them; colours come back as "#FF0000".
            DirectoryTemplateStore.Save("picked", template);
            template = DirectoryTemplateStore.Load("picked");
            DirectoryTemplateStore.Delete("picked");
            column = template.Columns[0];

            Assert.Equal((50.0, 5.0, 5.0, "#FF0000", "#FF0000", "HZ", "HZ", 0.7, 0.7),
                (column.Width, column.HeaderTextHeight, column.CellTextHeight, column.HeaderTextColor, column.CellTextColor, column.HeaderStyle, column.CellStyle, column.HeaderWidthRatio, column.CellWidthRatio));
            Assert.Equal((12.0, 15.0, "HZ", 5.0, -5.0, 180.0, 10.0, 190.0, 10.0),
                (template.CellHeight, template.HeaderHeight, template.PageNumberFontStyle, template.OffsetX, template.OffsetY, template.PageNumberPosX, template.PageNumberPosY, template.TotalPagesPosX, template.TotalPagesPosY));

            // Headers and cells each take their own width factor.
            column.CellWidthRatio = 0.9;
            // Generates two rows at 0,0; only the first column's header and the Index cell "1" of
            // row 1 match the filter.
            Editor.InputLines = new Queue<string>(new[] { "0,0", "" });
            Assert.True(Generator().GenerateDrawingDirectoryPaged(template, Rows(2)));
            var drawn = ModelSpace().OfType<DBText>().Where(t => t.TextString == column.ColumnText || t.TextString == "1").ToList();
            Assert.Equal(2, drawn.Count);
            // Both texts take the picked height, style and colour; only the width factor differs
            // between header and cell.
            Assert.All(drawn, t => Assert.Equal((5.0, "HZ", t.TextString == "1" ? 0.9 : 0.7, System.Drawing.Color.Red.ToArgb()),
                (t.Height, t.TextStyleName, t.WidthFactor, t.Color.ColorValue.ToArgb())));
        }

        [Fact]
        public async Task RowsComeFromFrameBlocksWithNameAndNumberAttributes()
        {
            // Sets up the host and registers the plotter factory before a plotter is chosen below.
            StartTests.Start();
            CoreServiceLocator.RegisterFactory(PlotterFactory.Instance);
            Drawing.New();
            ObjectId block = Drawing.Block("TK", Drawing.Rectangle(0, 0, 420, 297));
            // The right-hand frame is added first, yet the rows must come out by position: A-01 at
            // x 0 before A-02 at x 500.
            foreach ((double x, string name, string no) in new[] { (500.0, "详图", "A-02"), (0.0, "总平面图", "A-01") })
            {
                var frame = new BlockReference(new Point3d(x, 0, 0), block);
                Drawing.Add(frame);
                frame.AttributeCollection.AppendAttribute(new AttributeReference { Tag = "图名", TextString = name, Position = new Point3d(x + 300, 20, 0) });
                frame.AttributeCollection.AppendAttribute(new AttributeReference { Tag = "图号", TextString = no, Position = new Point3d(x + 300, 10, 0) });
            }
            // A frame drawn with lines, after a strip along its left edge, with a title block inside.
            Drawing.Lines(1000, 0, 150, 297);
            Drawing.Lines(1000, 0, 420, 297);
            // The title block sits inside the 420-wide frame (x 1000 to 1420) but outside the
            // 150-wide strip, and carries this frame's name and number.
            var title = new BlockReference(new Point3d(1300, 10, 0), Drawing.Block("TB", new DBText { TextString = "图签", Height = 5 }));
            Drawing.Add(title);
            title.AttributeCollection.AppendAttribute(new AttributeReference { Tag = "图名", TextString = "立面图", Position = new Point3d(1300, 20, 0) });
            title.AttributeCollection.AppendAttribute(new AttributeReference { Tag = "图号", TextString = "A-03", Position = new Point3d(1300, 10, 0) });

            AbstractPlotter plotter = PlotJobBuilder.SelectPlotter(OutputFormat.Default);
            plotter.ReloadWithPrintCachingPapers();
            // Found frames become rows numbered from 1, and BuildRows turns each into a dictionary
            // read below by Index, FrameNo and FrameName.
            var rows = DirectoryTemplateStore.BuildRows(PlotJobBuilder.ToRows(plotter, await plotter.GetPlotFrameFormActiveDocumentAsync()));

            Assert.Equal(new[] { ("1", "A-01", "总平面图"), ("2", "A-02", "详图"), ("3", "A-03", "立面图") },
                rows.Select(r => (r["Index"], r["FrameNo"], r["FrameName"])).ToArray());
        }
    }
}
