/*
 * Writes a table to an .xlsx file with NPOI. ExcelTableExporter turns a flat list of cell contents
 * with spans into a CoreTableModel and estimates column widths from text length. ExcelTableWriter
 * then renders that model: it creates every cell with a bordered, wrapping style, sets sizes from
 * millimetre values, fills text and alignment at each top-left cell, adds merged regions and
 * saves. Within one workbook, styles are shared per alignment pair.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace EplotPlugin_Cad_Core.Common.CadToExcel
{
    public class CadTableCellContent
    {
        public int Row { get; set; }
        public int Column { get; set; }
        public int RowSpan { get; set; } = 1;
        public int ColumnSpan { get; set; } = 1;
        public string Text { get; set; }
    }

    // Drawing units are millimetres: 96 px per inch, a character 7 px wide (widths are in 1/256 character), 72 pt per inch.
    public class ExcelTableWriter
    {
        /// <summary>
        /// This comes to about 138.2 width units per millimetre, so a 20 mm column becomes roughly
        /// 2764 units, a little under 11 characters.
        /// </summary>
        public const double ColumnWidthUnitsPerMm = 96 / 25.4 / 7 * 256;
        /// <summary>
        /// This comes to about 2.835 points per millimetre, so a 10 mm row is about 28.3 points.
        /// </summary>
        public const double PointsPerMm = 72 / 25.4;

        public void SaveModelToPath(CoreTableModel model, string path)
        {
            var workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            var styles = new Dictionary<(CoreHAlign, CoreVAlign), ICellStyle>();
            for (int r = 0; r < model.Rows; r++)
            {
                IRow row = sheet.CreateRow(r);
                // A row keeps the sheet default height when it has no height, lies beyond the
                // array, or has a zero or negative height.
                if (model.RowHeightsCad != null && r < model.RowHeightsCad.Length && model.RowHeightsCad[r] > 0)
                {
                    row.HeightInPoints = (float)(model.RowHeightsCad[r] * PointsPerMm);
                }

                for (int c = 0; c < model.Cols; c++)
                {
                    // Every cell is created first with a bordered left-middle style, so empty
                    // cells and the inside of merged areas still get borders.
                    row.CreateCell(c).CellStyle = GetStyle(workbook, styles, CoreHAlign.Left, CoreVAlign.Middle);
                }
            }

            for (int c = 0; c < model.Cols && model.ColWidthsCad != null && c < model.ColWidthsCad.Length; c++)
            {
                // The width is clamped between 256 (one character) and 65280 (255 characters), the
                // range Excel accepts for a column width.
                sheet.SetColumnWidth(c, Math.Min(255 * 256, Math.Max(256, model.ColWidthsCad[c] * ColumnWidthUnitsPerMm)));
            }

            foreach (CoreCell cell in model.CellsTopLeft ?? new List<CoreCell>())
            {
                ICell target = (sheet.GetRow(cell.Row) ?? sheet.CreateRow(cell.Row)).GetCell(cell.Col, MissingCellPolicy.CREATE_NULL_AS_BLANK);
                target.SetCellValue(cell.Text ?? string.Empty);
                target.CellStyle = GetStyle(workbook, styles, cell.HAlign, cell.VAlign);
            }

            foreach (CoreMergeRegion merge in model.Merges ?? new List<CoreMergeRegion>())
            {
                // A region of a single cell is skipped, since it merges nothing.
                if (merge.R2 > merge.R1 || merge.C2 > merge.C1)
                {
                    sheet.AddMergedRegion(new CellRangeAddress(merge.R1, merge.R2, merge.C1, merge.C2));
                }
            }

            // Creates the target folder if it is missing; FileMode.Create overwrites an existing
            // file.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                workbook.Write(stream, false);
            }
        }

        private static ICellStyle GetStyle(IWorkbook workbook, Dictionary<(CoreHAlign, CoreVAlign), ICellStyle> styles, CoreHAlign h, CoreVAlign v)
        {
            // Keeping one style per alignment pair holds the workbook's style count small however
            // many cells there are; unknown values fall back to left and centre.
            if (!styles.TryGetValue((h, v), out ICellStyle style))
            {
                style = workbook.CreateCellStyle();
                style.Alignment = h == CoreHAlign.Center ? HorizontalAlignment.Center : h == CoreHAlign.Right ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                style.VerticalAlignment = v == CoreVAlign.Top ? VerticalAlignment.Top : v == CoreVAlign.Bottom ? VerticalAlignment.Bottom : VerticalAlignment.Center;
                style.BorderTop = style.BorderBottom = style.BorderLeft = style.BorderRight = BorderStyle.Thin;
                style.WrapText = true;
                styles[(h, v)] = style;
            }

            return style;
        }
    }

    public static class ExcelTableExporter
    {
        public static string Export(List<CadTableCellContent> cells, string outPath)
        {
            // Sizes come from the farthest span edge: a cell at row 2 with RowSpan 3 needs 5 rows,
            // and spans below 1 count as 1. An empty list throws, since Max needs at least one
            // item.
            int rows = cells.Max(c => c.Row + Math.Max(1, c.RowSpan));
            int cols = cells.Max(c => c.Column + Math.Max(1, c.ColumnSpan));
            var widths = new double[cols];
            foreach (CadTableCellContent cell in cells.Where(c => c.ColumnSpan <= 1))
            {
                // Only unspanned cells set a width: 3 mm plus 2.2 mm per character, capped at 100
                // mm, so a 10-character text asks for 25 mm.
                widths[cell.Column] = Math.Max(widths[cell.Column], Math.Min(100, 3 + 2.2 * (cell.Text ?? string.Empty).Length));
            }

            // Columns are at least 20 mm wide, and all text is centred both ways.
            var model = new CoreTableModel
            {
                Rows = rows,
                Cols = cols,
                ColWidthsCad = widths.Select(w => Math.Max(20, w)).ToArray(),
                CellsTopLeft = cells.Select(c => new CoreCell { Row = c.Row, Col = c.Column, Text = c.Text, HAlign = CoreHAlign.Center, VAlign = CoreVAlign.Middle }).ToList(),
                Merges = cells.Where(c => c.RowSpan > 1 || c.ColumnSpan > 1)
                    .Select(c => new CoreMergeRegion { R1 = c.Row, C1 = c.Column, R2 = c.Row + c.RowSpan - 1, C2 = c.Column + c.ColumnSpan - 1 }).ToList()
            };
            new ExcelTableWriter().SaveModelToPath(model, outPath);
            return outPath;
        }
    }
}
