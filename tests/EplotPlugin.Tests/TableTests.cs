/*
 * Round-trips tables between Excel and CAD and reads grids of lines and text into cells.
 * MakeWorkbook writes a sheet with a centered title merged over three columns and one data row.
 * The loader places that sheet as a Table at a picked point, and the table builder reads it back
 * into a model that the Excel writer saves. Texts lists the non-empty cell strings in row order,
 * so the source and the export compare directly. Editor.InputLines queues the point and entity
 * picks the commands prompt for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CadTableExport;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.Common.CadToExcel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Xunit;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using Table = ZwSoft.ZwCAD.DatabaseServices.Table;

namespace EplotPlugin.Tests
{
    public class TableTests
    {
        private static string TempFile(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "." + extension);
        }

        private static string MakeWorkbook(IWorkbook workbook, string extension)
        {
            ISheet sheet = workbook.CreateSheet("Sheet1");
            ICellStyle centered = workbook.CreateCellStyle();
            centered.Alignment = HorizontalAlignment.Center;
            centered.VerticalAlignment = VerticalAlignment.Center;
            ICell title = sheet.CreateRow(0).CreateCell(0);
            title.SetCellValue("Title");
            title.CellStyle = centered;
            // The title spans row 0, columns 0 to 2, which the export must keep as A1:C1.
            sheet.AddMergedRegion(new CellRangeAddress(0, 0, 0, 2));
            IRow row = sheet.CreateRow(1);
            row.CreateCell(0).SetCellValue("a");
            row.CreateCell(1).SetCellValue(0.2);
            row.CreateCell(2).SetCellValue("c");
            for (int c = 0; c < 3; c++)
            {
                // Widths are in 1/256 of a character, so 20 * 256 is 20 characters.
                sheet.SetColumnWidth(c, 20 * 256);
            }
            sheet.GetRow(0).HeightInPoints = 30;
            sheet.GetRow(1).HeightInPoints = 15;
            string path = TempFile(extension);
            using (var stream = File.Create(path))
            {
                workbook.Write(stream);
            }
            return path;
        }

        private static List<string> Texts(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                ISheet sheet = WorkbookFactory.Create(stream).GetSheetAt(0);
                // LastRowNum is zero-based, hence the +1; missing rows and empty cells add nothing
                // to the list.
                return Enumerable.Range(0, sheet.LastRowNum + 1)
                    .SelectMany(r => sheet.GetRow(r)?.Cells.Select(c => c.ToString()).Where(t => t.Length > 0) ?? new string[0]).ToList();
            }
        }

        [Theory]
        [InlineData("xlsx")]
        [InlineData("xls")]
        public void WorkbookImportsAsPlacedTableAndExportsBackEqual(string extension)
        {
            // HSSF writes the older .xls format and XSSF writes .xlsx.
            string source = MakeWorkbook(extension == "xls" ? new HSSFWorkbook() : (IWorkbook)new XSSFWorkbook(), extension);
            Drawing.New();
            CoreServiceLocator.RegisterTableBuilder(new CadTableFromCoreBuilder());
            // An insertion point at (100,200), then an empty answer.
            Editor.InputLines = new Queue<string>(new[] { "100,200", "" });

            new CadTableXlsxLoader(1e-6).LoadXlsxFileToCad(source);

            Database db = HostApplicationServices.WorkingDatabase;
            Table table;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var space = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForRead);
                table = space.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Table>().Single();
            }
            Assert.Equal((3, 2), (table.Columns.Count, table.Rows.Count));
            Assert.Equal(new Point3d(100, 200, 0), table.Position);
            // The 5120 sheet units become a drawing width through
            // ExcelTableWriter.ColumnWidthUnitsPerMm.
            Assert.Equal(20 * 256 / ExcelTableWriter.ColumnWidthUnitsPerMm, table.Columns[1].Width, 6);
            Assert.Equal("Title", table.Cells[0, 0].TextString);
            Assert.Equal(CellAlignment.MiddleCenter, table.Cells[0, 0].Alignment);
            Assert.Equal("0.2", table.Cells[1, 1].TextString);

            // The table is picked by the text of its ObjectId.
            Editor.InputLines = new Queue<string>(new[] { table.ObjectId.ToString() });
            CoreTableModel model = CoreServiceLocator.TableBuilder.SelectCadTableToModel();
            string exported = TempFile("xlsx");
            CoreServiceLocator.ExcelTableWriter.SaveModelToPath(model, exported);

            Assert.Equal(Texts(source), Texts(exported));
            using (var stream = File.OpenRead(exported))
            {
                ISheet sheet = WorkbookFactory.Create(stream).GetSheetAt(0);
                // The merge and the column width come back unchanged.
                Assert.Equal("A1:C1", sheet.GetMergedRegion(0).FormatAsString());
                Assert.Equal(20 * 256, sheet.GetColumnWidth(2), 0);
            }
        }

        [Fact]
        public void TableDraggedUpAndRightFromItsStartPointFillsTheDraggedRectangle()
        {
            Drawing.New();
            var table = new Table();
            table.SetSize(2, 3);
            Editor.InputLines = new Queue<string>(new[] { "160,230", "" });

            // Dragging from (100,200) to (160,230) gives 60 by 30; the weights 1,1,1 split 60 into
            // columns of 20, and 1,2 split 30 into rows of 10 and 20.
            Application.DocumentManager.MdiActiveDocument.Editor.Drag(new TableResizeJig(table, new Point3d(100, 200, 0), new double[] { 1, 1, 1 }, new double[] { 1, 2 }));

            // Dragged upwards, the table's position is its top-left corner, at y 230.
            Assert.Equal(new Point3d(100, 230, 0), table.Position);
            Assert.Equal((20.0, 10.0, 20.0), (table.Columns[2].Width, table.Rows[0].Height, table.Rows[1].Height));
        }

        [Fact]
        public void LineGridWithTextsExportsItsCellsAndAnAreaWithoutGridGivesNone()
        {
            Drawing.New();
            // Horizontal lines at y 0, 10, 20 and 30 and verticals at x 0, 30 and 60 make 3 rows
            // by 2 columns of 30 x 10 cells.
            for (int r = 0; r <= 3; r++)
            {
                Drawing.Add(new Line(new Point3d(0, r * 10, 0), new Point3d(60, r * 10, 0)));
            }
            Drawing.Add(Drawing.Rectangle(0, 0, 30, 30));
            Drawing.Add(new Line(new Point3d(60, 0, 0), new Point3d(60, 30, 0)));
            string[] texts = { "r0c0", "r0c1", "r1c0", "r1c1", "r2c0", "规格\n型号" };
            for (int i = 0; i < texts.Length - 1; i++)
            {
                // Placed left to right and top to bottom; for example i = 3 lands at (35,15), the
                // second column of the middle row.
                Drawing.Add(new DBText { TextString = texts[i], Height = 2, Position = new Point3d(5 + 30 * (i % 2), 25 - 10 * (i / 2), 0) });
            }
            // The MText at (35,8) fills the last cell, and its \P paragraph break comes out as a
            // newline.
            Drawing.Add(new MText { Contents = "规格\\P型号", TextHeight = 2, Location = new Point3d(35, 8, 0) });
            // Lies outside the grid and outside the first window.
            Drawing.Add(new DBText { TextString = "free", Height = 2, Position = new Point3d(200, 200, 0) });
            CoreServiceLocator.RegisterCadTableOperation(new CadTableXlsxLoader(0.1f));

            // The window covers the whole grid with a 5-unit margin.
            Editor.InputLines = new Queue<string>(new[] { "-5,-5", "65,35" });
            List<CadTableCellContent> cells = CoreServiceLocator.CadTableOperation.CadEntitiesToTableCellContents();
            string path = TempFile("xlsx");
            ExcelTableExporter.Export(cells, path);

            Assert.Equal(texts, cells.Select(c => c.Text));
            // Rows count from the top and columns from the left, both starting at zero.
            Assert.Equal(new[] { (0, 0), (0, 1), (1, 0), (1, 1), (2, 0), (2, 1) }, cells.Select(c => (c.Row, c.Column)));
            Assert.Equal(texts, Texts(path));

            Editor.InputLines = new Queue<string>(new[] { "150,150", "250,250" });
            // This window holds only the free text and no grid lines, so no cells are found.
            Assert.Empty(CoreServiceLocator.CadTableOperation.CadEntitiesToTableCellContents());
        }
    }
}
