// Stand-in of the CAD host's API (ZwSoft.ZwCAD.DatabaseServices), written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ZwSoft.ZwCAD.Geometry;

namespace ZwSoft.ZwCAD.DatabaseServices
{
    public enum CellAlignment
    {
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 3,
        MiddleLeft = 4,
        MiddleCenter = 5,
        MiddleRight = 6,
        BottomLeft = 7,
        BottomCenter = 8,
        BottomRight = 9
    }

    public enum CellMargins
    {
        Top = 1,
        Left = 2,
        Bottom = 4,
        Right = 8
    }

    public enum LineWeight
    {
        LineWeight018 = 18,
        LineWeight050 = 50
    }

    public class CellRange
    {
        private protected CellRange()
        {
        }

        private protected CellRange(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn)
        {
            Table = table;
            TopRow = topRow;
            LeftColumn = leftColumn;
            BottomRow = bottomRow;
            RightColumn = rightColumn;
        }

        internal Table Table { get; set; }

        [JsonProperty]
        public int TopRow { get; private set; }

        [JsonProperty]
        public int LeftColumn { get; private set; }

        [JsonProperty]
        public int BottomRow { get; private set; }

        [JsonProperty]
        public int RightColumn { get; private set; }

        public string Style { get; set; }

        public static CellRange Create(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn) =>
            new CellRange(table, topRow, leftColumn, bottomRow, rightColumn);

        internal bool Holds(int row, int column) => TopRow <= row && row <= BottomRow && LeftColumn <= column && column <= RightColumn;
    }

    public class Cell : CellRange
    {
        [JsonProperty]
        private CellAlignment? alignment;

        [JsonProperty]
        private double? textHeight;

        private Cell()
        {
        }

        internal Cell(int row, int column) : base(null, row, column, row, column)
        {
        }

        public string TextString { get; set; } = "";

        // Unset alignment and text height come from the table style's data rows.
        [JsonIgnore]
        public CellAlignment? Alignment
        {
            get => alignment ?? Table?.Style?.Alignment(1) ?? CellAlignment.TopLeft;
            set => alignment = value;
        }

        [JsonIgnore]
        public double? TextHeight
        {
            get => textHeight ?? Table?.Style?.TextHeight(1) ?? 2.5;
            set => textHeight = value;
        }

        [JsonIgnore]
        public bool? IsMerged => Table.MergeAt(TopRow, LeftColumn) != null;

        public CellRange GetMergeRange() => Table.MergeAt(TopRow, LeftColumn) ?? Create(Table, TopRow, LeftColumn, TopRow, LeftColumn);
    }

    public class Row
    {
        public double Height { get; set; } = 1.0;

        [JsonProperty]
        internal Cell Cell { get; set; }
    }

    public class Column
    {
        public double Width { get; set; } = 2.5;

        [JsonProperty]
        internal Cell Cell { get; set; }
    }

    public sealed class TableCells
    {
        private readonly Table table;

        internal TableCells(Table table)
        {
            this.table = table;
        }

        // Row -1 or column -1 gives the cell standing for a whole column or row.
        public Cell this[int row, int column]
        {
            get
            {
                Cell cell = column < 0 ? table.RowList[row].Cell : row < 0 ? table.ColumnList[column].Cell : table.CellList[row][column];
                cell.Table = table;
                return cell;
            }
        }
    }

    // Position is the top-left corner; columns run along X, rows downwards.
    public class Table : Entity
    {
        [JsonProperty]
        internal List<Row> RowList { get; private set; } = new List<Row>();

        [JsonProperty]
        internal List<Column> ColumnList { get; private set; } = new List<Column>();

        [JsonProperty]
        internal List<List<Cell>> CellList { get; private set; } = new List<List<Cell>>();

        [JsonProperty]
        private List<CellRange> merges = new List<CellRange>();

        public ObjectId TableStyle { get; set; }

        public Point3d Position { get; set; }

        public IReadOnlyList<Row> Rows => RowList;

        public IReadOnlyList<Column> Columns => ColumnList;

        public TableCells Cells => new TableCells(this);

        public int NumRows => RowList.Count;

        public int NumColumns => ColumnList.Count;

        internal TableStyle Style => TableStyle.Database?.Get(TableStyle.Handle) as TableStyle;

        internal override string DxfName => "ACAD_TABLE";

        public void SetDatabaseDefaults()
        {
            // Only the table style and the current layer are set; the host also takes the current
            // color, linetype and lineweight from the database.
            Database db = HostApplicationServices.WorkingDatabase;
            var styles = (DBDictionary)db.Get(db.TableStyleDictionaryId.Handle);
            if (styles != null && styles.Contains("Standard"))
            {
                TableStyle = styles.GetAt("Standard");
            }
            Layer = (db.Get(db.Clayer.Handle) as LayerTableRecord)?.Name ?? "0";
        }

        public void SetSize(int rows, int columns)
        {
            RowList = Enumerable.Range(0, rows).Select(r => r < RowList.Count ? RowList[r] : new Row { Cell = new Cell(r, -1) }).ToList();
            ColumnList = Enumerable.Range(0, columns).Select(c => c < ColumnList.Count ? ColumnList[c] : new Column { Cell = new Cell(-1, c) }).ToList();
            CellList = Enumerable.Range(0, rows).Select(r => Enumerable.Range(0, columns)
                .Select(c => r < CellList.Count && c < CellList[r].Count ? CellList[r][c] : new Cell(r, c)).ToList()).ToList();
        }

        public void MergeCells(CellRange range)
        {
            merges.Add(CellRange.Create(this, range.TopRow, range.LeftColumn, range.BottomRow, range.RightColumn));
        }

        internal CellRange MergeAt(int row, int column)
        {
            CellRange range = merges.FirstOrDefault(m => m.Holds(row, column));
            if (range != null)
            {
                range.Table = this;
            }
            return range;
        }

        // Each row grows to hold the text of its unmerged cells with the top and bottom margins.
        public void GenerateLayout()
        {
            TableStyle style = Style;
            double margins = (style?.Margin(CellMargins.Top, "_Data") ?? 0.06) + (style?.Margin(CellMargins.Bottom, "_Data") ?? 0.06);
            for (int r = 0; r < NumRows; r++)
            {
                for (int c = 0; c < NumColumns; c++)
                {
                    Cell cell = Cells[r, c];
                    if (!string.IsNullOrEmpty(cell.TextString) && MergeAt(r, c) == null)
                    {
                        // Line count comes only from newline characters; the host also wraps text
                        // at the column width, which this stub never does.
                        double need = cell.TextHeight.Value * cell.TextString.Split('\n').Length + margins;
                        RowList[r].Height = Math.Max(RowList[r].Height, need);
                    }
                }
            }
        }

        public override Extents3d GeometricExtents
        {
            get
            {
                if (NumRows == 0 || NumColumns == 0)
                {
                    return base.GeometricExtents;
                }
                double width = ColumnList.Sum(c => c.Width), height = RowList.Sum(r => r.Height);
                return new Extents3d(new Point3d(Position.X, Position.Y - height, Position.Z), new Point3d(Position.X + width, Position.Y, Position.Z));
            }
        }

        internal override void TransformBy(Matrix3d transform)
        {
            double k = ScaleOf(transform);
            Position = Position.TransformBy(transform);
            ColumnList.ForEach(c => c.Width *= k);
            RowList.ForEach(r => r.Height *= k);
        }
    }
}
