/*
 * CAD-neutral table description passed between the spreadsheet reader and the CAD table builder.
 * It holds row and column counts, column widths and row heights in drawing units, merged regions
 * as inclusive zero-based corner indices, and per-cell text with alignment.
 */
using System.Collections.Generic;

namespace EplotPlugin_Cad_Core.Common.CadToExcel
{
    public enum CoreHAlign
    {
        Left,
        Center,
        Right
    }

    public enum CoreVAlign
    {
        Top,
        Middle,
        Bottom
    }

    public class CoreCell
    {
        public int Row { get; set; }
        public int Col { get; set; }
        public string Text { get; set; }
        public CoreHAlign HAlign { get; set; }
        public CoreVAlign VAlign { get; set; }
    }

    public class CoreMergeRegion
    {
        public int R1 { get; set; }
        public int C1 { get; set; }
        public int R2 { get; set; }
        public int C2 { get; set; }
    }

    public class CoreTableModel
    {
        public int Rows { get; set; }
        public int Cols { get; set; }
        public double[] ColWidthsCad { get; set; }
        public double[] RowHeightsCad { get; set; }
        public List<CoreMergeRegion> Merges { get; set; } = new List<CoreMergeRegion>();
        /// <summary>
        /// ReadModel fills this sparsely: cells missing from the sheet, and merge cells other than
        /// the top-left one, are absent.
        /// </summary>
        public List<CoreCell> CellsTopLeft { get; set; } = new List<CoreCell>();
    }
}
