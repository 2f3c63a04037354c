/*
 * Converts between spreadsheets and CAD tables. ReadModel turns the first sheet of an xls or xlsx
 * workbook into a CoreTableModel. LoadXlsxFileToCad passes that model to the shared table builder,
 * and the user then drags the result into the current space. CadEntitiesToTableCellContents goes
 * the other way: from a crossing window it collects horizontal and vertical segments and text
 * centres, clusters line positions into a grid, joins base cells that no line separates through a
 * small union-find, and puts each text into the cell that contains it. One tolerance drives both
 * the geometry tests and the decimals kept for numbers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.Common.CadToExcel;
using NPOI.SS.UserModel;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Geometry;
using Table = ZwSoft.ZwCAD.DatabaseServices.Table;

namespace CadTableExport
{
    /// <summary>
    /// xlsx/xls 与 CAD 表格互转：读取工作表生成表格并放置；框选直线与文字识别成单元格
    /// </summary>
    public class CadTableXlsxLoader : AbstractCadTableToXlsxDetector
    {
        /// <summary>
        /// Tolerance in drawing units for classifying segments as horizontal or vertical,
        /// clustering line positions and matching lines to cell midpoints; CellText also derives
        /// the decimal places of numeric cells from it.
        /// </summary>
        private readonly double _tolerance;

        public CadTableXlsxLoader(double tolerance)
        {
            _tolerance = tolerance;
        }

        /// <summary>
        /// The builder's result is cast to Table, so it must be one. The table joins the drawing
        /// only after a confirmed drag, and then only inside a locked document and a committed
        /// transaction; a cancelled drag leaves it out of the database.
        /// </summary>
        public override void LoadXlsxFileToCad(string path)
        {
            CoreTableModel model = ReadModel(path);
            Table table = (Table)CoreServiceLocator.TableBuilder.BuildFromCoreModel(model);
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc.Editor.Drag(new TablePlacementJig(table)).Status != PromptStatus.OK)
            {
                return;
            }
            using (doc.LockDocument())
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                space.AppendEntity(table);
                tr.AddNewlyCreatedDBObject(table, true);
                tr.Commit();
            }
        }

        /// <summary>
        /// 读取第一个工作表：行列数、列宽行高（图纸单位）、合并区域、左上角单元格文字与对齐
        /// </summary>
        public CoreTableModel ReadModel(string path)
        {
            IWorkbook workbook;
            using (FileStream stream = File.OpenRead(path))
            {
                workbook = WorkbookFactory.Create(stream);
            }
            ISheet sheet = workbook.GetSheetAt(0);
            int rows = sheet.LastRowNum + 1;
            // LastCellNum is one past a row's last cell index, so the widest row sets the count: a
            // row ending in column C (index 2) gives 3. A sheet with no rows gives 0 columns
            // through DefaultIfEmpty.
            int cols = Enumerable.Range(0, rows).Select(r => sheet.GetRow(r)).Where(r => r != null)
                .Select(r => (int)r.LastCellNum).DefaultIfEmpty(0).Max();
            // Widths and heights are converted from sheet units (column width units, row points)
            // with the ExcelTableWriter constants; a row missing from the sheet takes the sheet's
            // default height.
            var model = new CoreTableModel
            {
                Rows = rows,
                Cols = cols,
                ColWidthsCad = Enumerable.Range(0, cols).Select(c => sheet.GetColumnWidth(c) / ExcelTableWriter.ColumnWidthUnitsPerMm).ToArray(),
                RowHeightsCad = Enumerable.Range(0, rows).Select(r => (sheet.GetRow(r)?.HeightInPoints ?? sheet.DefaultRowHeightInPoints) / ExcelTableWriter.PointsPerMm).ToArray()
            };
            // Holds every cell of a merge except its top-left one. Skipping these below leaves
            // each merged area with only its anchor's text and alignment: a region over rows 1–2
            // and columns 0–1 adds (1,1), (2,0) and (2,1).
            var covered = new HashSet<(int, int)>();
            foreach (var region in sheet.MergedRegions)
            {
                model.Merges.Add(new CoreMergeRegion { R1 = region.FirstRow, C1 = region.FirstColumn, R2 = region.LastRow, C2 = region.LastColumn });
                for (int r = region.FirstRow; r <= region.LastRow; r++)
                for (int c = region.FirstColumn; c <= region.LastColumn; c++)
                {
                    if (r != region.FirstRow || c != region.FirstColumn)
                    {
                        covered.Add((r, c));
                    }
                }
            }
            for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
            {
                ICell cell = sheet.GetRow(r)?.GetCell(c);
                if (cell == null || covered.Contains((r, c)))
                {
                    continue;
                }
                // Formula cells are read by their cached result type, so the text is the value
                // last saved in the file. Horizontally only Center and Right are kept, and every
                // other alignment becomes Left; vertically Top and Center map to Top and Middle,
                // and everything else becomes Bottom.
                model.CellsTopLeft.Add(new CoreCell
                {
                    Row = r,
                    Col = c,
                    Text = CellText(cell, cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType),
                    HAlign = cell.CellStyle.Alignment == HorizontalAlignment.Center ? CoreHAlign.Center
                        : cell.CellStyle.Alignment == HorizontalAlignment.Right ? CoreHAlign.Right : CoreHAlign.Left,
                    VAlign = cell.CellStyle.VerticalAlignment == VerticalAlignment.Top ? CoreVAlign.Top
                        : cell.CellStyle.VerticalAlignment == VerticalAlignment.Center ? CoreVAlign.Middle : CoreVAlign.Bottom
                });
            }
            return model;
        }

        private string CellText(ICell cell, CellType type)
        {
            switch (type)
            {
                case CellType.Numeric:
                    // Decimals are the ceiling of -log10(tolerance), clamped to 0–15; the 1e-9
                    // stops an exact power of ten from rising through floating error. Tolerance
                    // 0.001 gives 3, 0.005 gives 3, and 1 or more gives 0.
                    int digits = Math.Max(0, Math.Min(15, (int)Math.Ceiling(-Math.Log10(_tolerance) - 1e-9)));
                    // The format drops trailing zeros and always uses a dot: with 2 decimals,
                    // 3.14159 gives 3.14 and 2.50 gives 2.5.
                    return Math.Round(cell.NumericCellValue, digits).ToString("0.###############", CultureInfo.InvariantCulture);
                case CellType.Boolean:
                    return cell.BooleanCellValue ? "TRUE" : "FALSE";
                case CellType.String:
                    return cell.StringCellValue;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// 框选区域，按水平线与竖直线（含多段线的边）划分网格，返回每个单元格及其中的文字
        /// </summary>
        public override List<CadTableCellContent> CadEntitiesToTableCellContents()
        {
            var result = new List<CadTableCellContent>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            PromptPointResult first = ed.GetPoint("\n指定表格区域的第一个角点");
            if (first.Status != PromptStatus.OK)
            {
                return result;
            }
            PromptPointResult second = ed.GetCorner(new PromptCornerOptions("\n指定对角点", first.Value));
            if (second.Status != PromptStatus.OK)
            {
                return result;
            }
            PromptSelectionResult selection = ed.SelectCrossingWindow(first.Value, second.Value);
            if (selection.Status != PromptStatus.OK)
            {
                return result;
            }

            var horizontal = new List<(double At, double From, double To)>();
            var vertical = new List<(double At, double From, double To)>();
            var texts = new List<(Point3d Point, string Text)>();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in selection.Value.GetObjectIds())
                {
                    Entity entity = (Entity)tr.GetObject(id, OpenMode.ForRead);
                    var segments = new List<(Point3d, Point3d)>();
                    if (entity is Line line)
                    {
                        segments.Add((line.StartPoint, line.EndPoint));
                    }
                    else if (entity is Polyline polyline)
                    {
                        int count = polyline.NumberOfVertices;
                        // An open polyline with n vertices gives n − 1 edges; a closed one adds
                        // the edge from the last vertex back to the first through the modulo.
                        for (int i = 0; i < (polyline.Closed ? count : count - 1); i++)
                        {
                            segments.Add((polyline.GetPoint3dAt(i), polyline.GetPoint3dAt((i + 1) % count)));
                        }
                    }
                    else if (entity is DBText || entity is MText)
                    {
                        Extents3d box = entity.GeometricExtents;
                        texts.Add((new Point3d((box.MinPoint.X + box.MaxPoint.X) / 2, (box.MinPoint.Y + box.MaxPoint.Y) / 2, 0),
                            entity is DBText text ? text.TextString : ((MText)entity).Text));
                    }
                    foreach (var (a, b) in segments)
                    {
                        // Endpoints within the tolerance in Y make a horizontal segment, otherwise
                        // endpoints within it in X make a vertical one; slanted segments are
                        // dropped. The stored position comes from the first endpoint.
                        if (Math.Abs(a.Y - b.Y) <= _tolerance)
                        {
                            horizontal.Add((a.Y, Math.Min(a.X, b.X), Math.Max(a.X, b.X)));
                        }
                        else if (Math.Abs(a.X - b.X) <= _tolerance)
                        {
                            vertical.Add((a.X, Math.Min(a.Y, b.Y), Math.Max(a.Y, b.Y)));
                        }
                    }
                }
                tr.Commit();
            }

            // After clustering, row 0 is the top band (Y descending) and column 0 the leftmost (X
            // ascending). n positions make n − 1 bands, and fewer than two positions in either
            // direction give no grid.
            List<double> ys = Distinct(horizontal.Select(h => h.At)).OrderByDescending(y => y).ToList();
            List<double> xs = Distinct(vertical.Select(v => v.At)).OrderBy(x => x).ToList();
            if (ys.Count < 2 || xs.Count < 2)
            {
                return result;
            }
            int rows = ys.Count - 1, cols = xs.Count - 1;
            // 相邻基本格之间没有线段经过中点时视为合并
            var group = new int[rows * cols];
            // Base cell (r, c) is node r * cols + c and starts as its own group.
            for (int i = 0; i < group.Length; i++)
            {
                group[i] = i;
            }
            for (int r = 0; r < rows; r++)
            for (int c = 0; c < cols; c++)
            {
                // With xs = [0, 10, 20] and ys = [30, 20, 10], row 0's middle is Y = 25. A
                // vertical line at X = 10 spanning only Y 10–20 misses it, so cells (0,0) and
                // (0,1) join. The horizontal test below works the same way along columns.
                if (c + 1 < cols && !Covers(vertical, xs[c + 1], (ys[r] + ys[r + 1]) / 2))
                {
                    Union(group, r * cols + c, r * cols + c + 1);
                }
                if (r + 1 < rows && !Covers(horizontal, ys[r + 1], (xs[c] + xs[c + 1]) / 2))
                {
                    Union(group, r * cols + c, (r + 1) * cols + c);
                }
            }
            // Each group becomes one cell spanning the bounding box of its base cells, anchored at
            // the top-left.
            foreach (var cells in Enumerable.Range(0, rows * cols).GroupBy(i => Find(group, i)))
            {
                int r1 = cells.Min(i => i / cols), r2 = cells.Max(i => i / cols);
                int c1 = cells.Min(i => i % cols), c2 = cells.Max(i => i % cols);
                // A text centre must lie strictly inside the cell's bounds, so a centre exactly on
                // a grid position belongs to no cell. Texts in one cell are joined with newlines
                // from top to bottom, then left to right.
                var inside = texts.Where(t => t.Point.X > xs[c1] && t.Point.X < xs[c2 + 1] && t.Point.Y < ys[r1] && t.Point.Y > ys[r2 + 1])
                    .OrderByDescending(t => t.Point.Y).ThenBy(t => t.Point.X).Select(t => t.Text);
                result.Add(new CadTableCellContent { Row = r1, Column = c1, RowSpan = r2 - r1 + 1, ColumnSpan = c2 - c1 + 1, Text = string.Join("\n", inside) });
            }
            return result.OrderBy(c => c.Row).ThenBy(c => c.Column).ToList();
        }

        /// <summary>
        /// Keeps a sorted value only when it lies more than the tolerance above the last kept one,
        /// so a cluster is measured from its first member: with tolerance 0.001, the values 0,
        /// 0.0008 and 0.0016 keep 0 and 0.0016.
        /// </summary>
        private IEnumerable<double> Distinct(IEnumerable<double> values)
        {
            var kept = new List<double>();
            foreach (double value in values.OrderBy(v => v))
            {
                if (kept.Count == 0 || value - kept[kept.Count - 1] > _tolerance)
                {
                    kept.Add(value);
                }
            }
            return kept;
        }

        private bool Covers(List<(double At, double From, double To)> lines, double at, double point)
        {
            return lines.Any(l => Math.Abs(l.At - at) <= _tolerance && l.From - _tolerance <= point && point <= l.To + _tolerance);
        }

        /// <summary>
        /// Finds the group root and points each visited node at its grandparent, which shortens
        /// later lookups.
        /// </summary>
        private static int Find(int[] group, int i)
        {
            while (group[i] != i)
            {
                i = group[i] = group[group[i]];
            }
            return i;
        }

        private static void Union(int[] group, int a, int b)
        {
            group[Find(group, a)] = Find(group, b);
        }
    }
}
