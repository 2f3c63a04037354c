/*
 * Converts between a neutral CoreTableModel and a ZwCAD Table in both directions.
 * BuildFromCoreModel first makes sure a named table style exists in the working database. It then
 * sizes the table, applies column widths and row heights and merges, and writes text only into the
 * top-left cell of each merge. ToCoreModel does the reverse: it reads sizes, records each
 * multi-cell merge once from its top-left cell, and exports text and alignment for that cell and
 * for every cell outside a merge. SelectCadTableToModel prompts the user for a table and runs
 * ToCoreModel inside a read transaction, while MapCoreAlign and MapAlign translate between the two
 * alignment vocabularies.
 */
using EplotPlugin_Cad_Core.AbstractClass;
using EplotPlugin_Cad_Core.Common.CadToExcel;
using System;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.Colors;

namespace CadTableExport
{
    /// <summary>
    /// Concrete builder for the abstract table builder contract; it holds no fields, so every call
    /// works only from its arguments and the active document or working database.
    /// </summary>
    public class CadTableFromCoreBuilder : AbstractCadTableBuilder
    {
        /// <summary>
        /// 依据核心模型生成表格对象。
        /// </summary>
        public override object BuildFromCoreModel(CoreTableModel model)
        {
            // The working database is used both to find or create the style and, through
            // SetDatabaseDefaults, to give the new table that database's default properties.
            Database db = HostApplicationServices.WorkingDatabase;

            ObjectId styleId = EnsureTableStyle(db, "Eplot_Table_Default");



            // The table is created in memory and returned without being appended to any block
            // table record here, so the caller must add it to a space inside its own transaction
            // for it to appear in the drawing.
            Table tb = new Table();
            tb.SetDatabaseDefaults();   // 设置为 ModelSpace 的默认数据库中的默认表格
            tb.TableStyle = styleId;
            // SetSize must run before the width, height, merge and text loops, because those index
            // rows and columns that exist only once the grid has model.Rows by model.Cols cells.
            tb.SetSize(model.Rows, model.Cols);
            // 设置数据列的样式(会出现这个属性就是因为样式类型不同，故这边是用_data)
            SetTableDataCellStyle(tb);
            //写入列宽和高度

            for (int c = 0; c < model.Cols; c++)
            {
                // Widths below 0.5 drawing units are raised to 0.5, e.g. a model width of 0.2
                // becomes 0.5 while 12.0 stays 12.0; ColWidthsCad must hold at least Cols entries
                // or this indexing throws.
                tb.Columns[c].Width = Math.Max(0.5, model.ColWidthsCad[c]);
            }



            for (int r = 0; r < model.Rows; r++)
            {
                // Row heights use the same 0.5 floor that ToCoreModel applies when reading a
                // table, so a read-then-build round trip keeps sizes stable; RowHeightsCad needs
                // at least Rows entries.
                tb.Rows[r].Height = Math.Max(0.5, model.RowHeightsCad[r]);
            }


            // 合并
            foreach (var mr in model.Merges)
            {
                // Corners may arrive in either order, so the Min/Max pairs normalise them; a
                // region given as R1=3, R2=1, C1=4, C2=2 becomes rows 1 to 3 and columns 2 to 4.
                int R1 = Math.Min(mr.R1, mr.R2);

                int R2 = Math.Max(mr.R1, mr.R2);

                int C1 = Math.Min(mr.C1, mr.C2);

                int C2 = Math.Max(mr.C1, mr.C2);

                // A region reaching outside the grid is dropped silently rather than clipped, so
                // one bad merge never aborts the rest of the build.
                if (R1 < 0 || C1 < 0 || R2 >= model.Rows || C2 >= model.Cols)
                {
                    continue;

                }

                // A region that collapses to a single cell needs no merge and is skipped.
                if (R1 == R2 && C1 == C2)
                {
                    // 防止 1x1 合并导致异常
                    continue;
                }

                CellRange cr = CellRange.Create(tb, R1, C1, R2, C2);
                tb.MergeCells(cr);
            }

            // 写入文本内容（只写左上角合并主单元格）
            foreach (var cell in model.CellsTopLeft)
            {
                // Cell positions are used as given with no range check, so every entry in
                // CellsTopLeft must lie inside the table; for a merged region it should be the
                // top-left cell, which is where the merged text shows.
                var cadCell = tb.Cells[cell.Row, cell.Col];
                cadCell.TextString = cell.Text;
                // MapCoreAlign returns a boxed CellAlignment, and the as-cast to the nullable type
                // lets it be assigned to the cell's nullable Alignment property.
                cadCell.Alignment = MapCoreAlign(cell.HAlign, cell.VAlign) as CellAlignment?;
            }

            // Layout is regenerated after all sizes, merges and text are set so the table's
            // geometry reflects them.
            tb.GenerateLayout();

            return tb;
        }

        //创建、替换表格样式
        private ObjectId EnsureTableStyle(Database db, string name)
        {
            // The style is looked up or created in its own transaction, committed before the table
            // is built, so the returned ObjectId refers to a style already stored in the
            // dictionary.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DBDictionary dict = (DBDictionary)tr.GetObject(db.TableStyleDictionaryId, OpenMode.ForRead);

                // An existing style of this name is returned unchanged; the heights, grid and
                // margins below are applied only when the style is first created, so later edits
                // here do not reach drawings that already contain it.
                if (dict.Contains(name))
                {

                    ObjectId existing = dict.GetAt(name);
                    tr.Commit();

                    return existing;
                }

                // The dictionary was opened for read; it must be upgraded to write before SetAt
                // can add the new style.
                dict.UpgradeOpen();

                //创建样式对象
                TableStyle ts = new TableStyle();

                // The three row types are used as bit flags, DATA=1, HEADER=2, TITLE=4, so ALL is
                // 7 and HEADER | TITLE is 6, letting one call cover several row types.
                var (DATA, HEADER, TITLE) = (1, 1 << 1, 1 << 2);

                int ALL = DATA | HEADER | TITLE;

                int headerOnly = 1;
                int dataOnly = 1;

                ts.SetTextHeight(5.0, HEADER);
                ts.SetTextHeight(3.5, TITLE);

                ts.SetTextHeight(4.0, DATA);

                // Header and title rows are centred both ways, while data rows are vertically
                // centred and left aligned; these are style defaults, and the per-cell alignment
                // written in BuildFromCoreModel replaces them.
                ts.SetAlignment(CellAlignment.MiddleCenter, HEADER | TITLE);

                ts.SetAlignment(CellAlignment.MiddleLeft, DATA);

                ts.SetGridColor(ZwSoft.ZwCAD.Colors.Color.FromRgb(0, 0, 0), dataOnly, ALL);

                ts.SetGridLineWeight(LineWeight.LineWeight050, dataOnly, ALL);

                ts.SetGridColor(ZwSoft.ZwCAD.Colors.Color.FromRgb(160, 160, 160), headerOnly, ALL);
                ts.SetGridLineWeight(LineWeight.LineWeight018, headerOnly, ALL);

                //边距设置
                ts.SetMargin(CellMargins.Right, 0.8, "_Data");
                // Each of the three cell styles gets 0.8 left and right margins and 0.5 top and
                // bottom margins, addressed by cell style name rather than by the row-type flags
                // used above.
                ts.SetMargin(CellMargins.Left, 0.8, "_Data");
                ts.SetMargin(CellMargins.Bottom, 0.5, "_Data");
                ts.SetMargin(CellMargins.Top, 0.5, "_Data");

                ts.SetMargin(CellMargins.Right, 0.8, "_Header");
                ts.SetMargin(CellMargins.Left, 0.8, "_Header");
                ts.SetMargin(CellMargins.Bottom, 0.5, "_Header");
                ts.SetMargin(CellMargins.Top, 0.5, "_Header");

                ts.SetMargin(CellMargins.Right, 0.8, "_Title");
                ts.SetMargin(CellMargins.Left, 0.8, "_Title");
                ts.SetMargin(CellMargins.Bottom, 0.5, "_Title");
                ts.SetMargin(CellMargins.Top, 0.5, "_Title");

                // SetAt adds the style to the dictionary and yields its ObjectId;
                // AddNewlyCreatedDBObject must follow so the transaction takes ownership of the
                // new object and commits it instead of discarding it.
                ObjectId styleId = dict.SetAt(name, ts);

                tr.AddNewlyCreatedDBObject(ts, true);

                tr.Commit();

                return styleId;

            }
        }


        /// <summary>
        /// 将核心对齐枚举映射到 CAD 对齐枚举。
        /// </summary>
        public override object MapCoreAlign(CoreHAlign h, CoreVAlign v)
        {
            // 映射使用 AutoCAD 的九宫格
            bool top = v == CoreVAlign.Top;

            bool middle = v == CoreVAlign.Middle;

            bool bottom = v == CoreVAlign.Bottom;

            bool left = h == CoreHAlign.Left;

            bool center = h == CoreHAlign.Center;

            bool right = h == CoreHAlign.Right;

            // The nine checks form the 3x3 grid; for example h=Right, v=Top passes only the third
            // check and yields TopRight, while any value outside Top/Middle/Bottom or
            // Left/Center/Right matches no check and falls through to MiddleCenter.
            if (top && left)
            {
                return CellAlignment.TopLeft;

            }

            if (top && center)
            {
                return CellAlignment.TopCenter;

            }

            if (top && right)
            {

                return CellAlignment.TopRight;

            }

            if (middle && left)
            {
                return CellAlignment.MiddleLeft;

            }

            if (middle && center)
            {
                return CellAlignment.MiddleCenter;

            }


            if (middle && right)
            {
                return CellAlignment.MiddleRight;

            }

            if (bottom && left)
            {
                return CellAlignment.BottomLeft;

            }

            if (bottom && center)
            {
                return CellAlignment.BottomCenter;

            }

            if (bottom && right)
            {
                return CellAlignment.BottomRight;

            }

            // 默认居中
            return CellAlignment.MiddleCenter;
        }


        // 设置数据列的样式
        private void SetTableDataCellStyle(object table)
        {
            // The parameter is typed object but must be a Table, or the cast throws
            // InvalidCastException.
            Table tb = (Table)table;

            for (int r = 0; r < tb.Rows.Count; r++)
            {
                // Column index -1 addresses the whole row; each row's assignment sits in its own
                // try with an empty catch, so a row that rejects the style is left as it was and
                // the loop goes on with the next row.
                try
                {
                    // 使用样式名，而不是 CellType
                    tb.Cells[r, -1].Style = "_DATA";
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 将 CAD 表格对象转换为核心模型（例如读取现有表格到核心结构）。
        /// </summary>
        public override CoreTableModel ToCoreModel(object table)
        {
            // The argument is cast with as, so anything other than a Table yields null and the
            // first member access below throws; SelectCadTableToModel passes only objects it has
            // already checked.
            Table tb = table as Table;
            // 1) 基础维度
            int rows = tb.Rows.Count;
            int cols = tb.Columns.Count;
            // The model is filled fresh in three passes: sizes first, then merge regions, then
            // exported cells, with both lists starting empty.
            CoreTableModel model = new CoreTableModel();
            model.Rows = rows;
            model.Cols = cols;
            model.ColWidthsCad = new double[cols];
            model.RowHeightsCad = new double[rows];
            model.CellsTopLeft = new List<CoreCell>();
            model.Merges = new List<CoreMergeRegion>();
            // 2) 读取列宽/行高
            for (int c = 0; c < cols; c++)
            {
                double w = tb.Columns[c].Width;
                // Same 0.5 floor as BuildFromCoreModel, so a zero-width column is recorded as 0.5.
                if (w < 0.5)
                {
                    w = 0.5; // 安全下限，避免 0 宽
                }

                model.ColWidthsCad[c] = w;
            }

            for (int r = 0; r < rows; r++)
            {
                double h = tb.Rows[r].Height;
                if (h < 0.5)
                {
                    h = 0.5;
                }

                model.RowHeightsCad[r] = h;
            }

            // 3) 合并区域检测：遍历每个单元格；对于已合并的，平铺时仅主格非空
            //    我们按主格遍历：当 (r,c) 是某个合并区域的主格时，收集区域边界
            //    （CAD 约定：合并区域的主格是该区域的左上角）
            bool[,] visited = new bool[rows, cols]; // 防止重复处理平铺格
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    if (visited[r, c])
                    {
                        continue;
                    }

                    // 先尝试识别合并区域
                    CellRange cr = tb.Cells[r, c].GetMergeRange();
                    // GetMergeRange gives the full region whichever cell inside it is asked. Every
                    // cell of that region is marked visited on the first hit, which is its
                    // top-left cell since the scan goes row by row, left to right. IsMerged.Value
                    // throws if the cell reports no value.
                    if (tb.Cells[r, c].IsMerged.Value)
                    {
                        // 识别为主格：添加一次
                        int topRow = cr.TopRow;
                        int leftCol = cr.LeftColumn;
                        int bottomRow = cr.BottomRow;
                        int rightCol = cr.RightColumn;
                        // 标记被覆盖的平铺格为已处理，避免在后续主格（左上角）循环中重复导出
                        for (int rr = topRow; rr <= bottomRow; rr++)
                        {
                            for (int cc = leftCol; cc <= rightCol; cc++)
                            {
                                visited[rr, cc] = true;
                            }
                        }

                        // 仅当该单元格就是合并区域的主格（左上角）时收集合并边界。
                        // 为什么：Table.GetMergeRange() 返回的是完整合并区域；从被平铺的 slave 单元格调用也会返回同一个区域，
                        // 若不检查主格，则每个 slave 都会产生一份相同的 merge 记录，序列化后出现重复合并。
                        if (r == topRow && c == leftCol)
                        {
                            CoreMergeRegion mr = new CoreMergeRegion { R1 = topRow, C1 = leftCol, R2 = bottomRow, C2 = rightCol };

                            // Only regions covering more than one cell are recorded; e.g. rows 1
                            // to 2 and columns 1 to 3 give one entry R1=1, C1=1, R2=2, C2=3 and
                            // mark six cells visited.
                            if (bottomRow > topRow || rightCol > leftCol)
                            {
                                model.Merges.Add(mr);
                            }
                        }
                    }
                }
            }

            // 4) 仅导出“合并主格”和“非合并的独立格”
            //    做法：构建一个 “顶格锚点表”，用于标记需要导出的格子（每个合并区域只留左上角）
            bool[,] anchor = new bool[rows, cols];
            // 先把所有合并区域的左上角做锚点
            for (int i = 0; i < model.Merges.Count; i++)
            {
                var mr = model.Merges[i];
                // Each recorded region marks its top-left corner as an anchor, so in the rows 1 to
                // 2 by columns 1 to 3 example only cell (1,1) of the six visited cells is
                // exported.
                anchor[mr.R1, mr.C1] = true;
            }

            // 再把所有记录为已读取的格子纳入锚点规则：
            // - visited=false 的格子：说明这是非整体合并下的独立文本格
            // - visited=true 且命中 anchor：说明该格在合并区域的左上角
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {
                    // 若没有被访问过，说明不是合并的平铺格，视为锚点
                    bool shouldExport = false;
                    if (!visited[r, c])
                    {
                        shouldExport = true;
                    }
                    else if (anchor[r, c])
                    {
                        shouldExport = true;
                    }

                    if (shouldExport)
                    {
                        Cell cell = tb.Cells[r, c];
                        // 获取文本
                        string text = cell.TextString;
                        if (text == null)
                        {
                            text = string.Empty;
                        }

                        // 获取对齐方式（九宫格枚举 → AutoCAD 9 类）
                        CellAlignment cadAlign = cell.Alignment.Value;
                        // Alignment is read with .Value, which throws if the cell reports none;
                        // the CAD value is then split into horizontal and vertical parts by
                        // MapAlign.
                        CoreHAlign ha;
                        CoreVAlign va;
                        MapAlign(cadAlign, out ha, out va);
                        CoreCell item = new CoreCell();
                        item.Row = r;
                        item.Col = c;
                        item.Text = text;
                        item.HAlign = ha;
                        item.VAlign = va;
                        // Cells are added in row-major order, so CellsTopLeft lists rows top to
                        // bottom and each row left to right.
                        model.CellsTopLeft.Add(item);
                    }
                }
            }

            return model;
        }
        /// <summary>
        /// 将 CAD 的九宫格对齐枚举映射为核心对齐枚举。
        /// </summary>
        private void MapAlign(CellAlignment cad, out CoreHAlign h, out CoreVAlign v)
        {
            // Center and Middle are the result for any CellAlignment not named in the switch; for
            // the nine named values this is the exact inverse of MapCoreAlign, so MiddleRight maps
            // to Right and Middle and back again.
            h = CoreHAlign.Center;
            v = CoreVAlign.Middle; // 默认
            switch (cad)
            {
                case CellAlignment.BottomLeft:
                    h = CoreHAlign.Left;
                    v = CoreVAlign.Bottom;
                    break;
                case CellAlignment.BottomCenter:
                    h = CoreHAlign.Center;
                    v = CoreVAlign.Bottom;
                    break;
                case CellAlignment.BottomRight:
                    h = CoreHAlign.Right;
                    v = CoreVAlign.Bottom;
                    break;
                case CellAlignment.MiddleLeft:
                    h = CoreHAlign.Left;
                    v = CoreVAlign.Middle;
                    break;
                case CellAlignment.MiddleCenter:
                    h = CoreHAlign.Center;
                    v = CoreVAlign.Middle;
                    break;
                case CellAlignment.MiddleRight:
                    h = CoreHAlign.Right;
                    v = CoreVAlign.Middle;
                    break;
                case CellAlignment.TopLeft:
                    h = CoreHAlign.Left;
                    v = CoreVAlign.Top;
                    break;
                case CellAlignment.TopCenter:
                    h = CoreHAlign.Center;
                    v = CoreVAlign.Top;
                    break;
                case CellAlignment.TopRight:
                    h = CoreHAlign.Right;
                    v = CoreVAlign.Top;
                    break;
            }
        }

        /// <summary>
        /// 桥接方法：选择表格并转换为核心模型，再交由业务端导出到 Excel。
        /// </summary>
        public override CoreTableModel SelectCadTableToModel()
        {
            // The active document's editor and database are used, so the prompt and the read
            // happen in whichever drawing has focus.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database db = doc.Database;

            // The document lock is held across the prompt and the transaction and is released when
            // the using block ends, including on the early null returns.
            using (doc.LockDocument())
            {
                // 提示用户选择表格对象
                PromptEntityOptions peo = new PromptEntityOptions("\n请选择一个要导出的表格(Table)：");
                peo.SetRejectMessage("\n只能选择表格对象。");
                peo.AddAllowedClass(typeof(Table), false); // exactMatch=false：允许派生类（匿名/复杂表格）

                // Any status other than OK, such as a cancelled prompt, ends with a message and a
                // null result, so callers must treat null as no table.
                PromptEntityResult per = ed.GetEntity(peo);
                if (per.Status != PromptStatus.OK)
                {
                    ed.WriteMessage("\n已取消。");
                    return null;
                }

                CoreTableModel model = null;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // The table is opened for read only and never changed, so the commit just ends
                    // the transaction.
                    Table tb = tr.GetObject(per.ObjectId, OpenMode.ForRead) as Table;
                    if (tb == null)
                    {
                        ed.WriteMessage("\n选择的对象不是表格。");
                        return null;
                    }

                    // 读取为核心模型
                    model = ToCoreModel(tb);
                    tr.Commit();
                }

                if (model == null)
                {
                    ed.WriteMessage("\n无法抽取表格数据。");
                    return null;
                }


                return model;
            }
        }

    }
}
