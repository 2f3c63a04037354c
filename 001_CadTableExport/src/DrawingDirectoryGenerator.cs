/*
 * Draws a drawing-directory table into model space of the active ZWCAD document as plain Line and
 * DBText entities, either as a single grid or spread over pages of an imported template block.
 * DrawDirectoryTable computes column boundaries from the template widths and row boundaries upward
 * from a base point, then draws the grid, the header captions and one row of cell text per data
 * row. ComputeTextPosition turns each column's alignment text into an insertion point and
 * attachment point, and DrawText maps that onto DBText justification, colour and style.
 * GenerateDrawingDirectoryPaged either drags a grid preview, or imports a template drawing as a
 * block, places one reference per page with optional page numbers, and then draws each page's
 * slice of rows through the same table method.
 */
using System;
using System.Collections.Generic;
using ZwSoft.ZwCAD.Runtime;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.EditorInput;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using ZwSoft.ZwCAD.Colors;
using EplotPlugin_Cad_Core.DataClass;
using System.Linq;
using System.IO;

namespace CadTableExport
{
    /// <summary>
    /// Holds no fields, so every call works only from its arguments and the active document.
    /// </summary>
    public class DrawingDirectoryGenerator : EplotPlugin_Cad_Core.Interface.IDrawingDirectoryGenerator
    {
        /// <summary>
        /// 生成图纸目录（默认不设置表格线颜色）。
        /// </summary>
        public void GenerateDrawingDirectory(TemplateDefinition template, List<Dictionary<string, string>> dataRows, object location)
        {
            // -1 makes DrawLine skip the colour assignment, so the grid lines keep the colour a
            // new Line has by default.
            DrawDirectoryTable(template, dataRows, location, -1);
        }

        /// <summary>
        /// 生成图纸目录（指定表格线颜色索引）。
        /// </summary>
        public void DrawDirectoryTable(TemplateDefinition template,
            List<Dictionary<string, string>> dataRows, object location, short rowLineColorIndex)
        {
            // The unboxing cast runs before the template check, so a location that is not a
            // Point3d throws even when nothing would be drawn.
            Point3d basePoint = (Point3d)location;

            // Without columns there are no X boundaries to draw between, so the method returns
            // without opening a transaction.
            if (template == null || template.Columns == null || template.Columns.Count == 0)
                return;

            var doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;

            // 预计算列边界X坐标
            List<double> xs = new List<double>(template.Columns.Count + 1);
            // xs ends up with one more entry than there are columns, and column c spans xs[c] to
            // xs[c+1]. For widths 20, 60 and 30 at X = 0 the list is 0, 20, 80, 110.
            xs.Add(basePoint.X);
            for (int i = 0; i < template.Columns.Count; i++)
            {
                xs.Add(xs[i] + template.Columns[i].Width);
            }

            double xLeft = xs[0];
            double xRight = xs[xs.Count - 1];

            // 预计算行边界Y坐标（表头顶边界上面添加header的高度）
            List<double> ys = new List<double>(template.RowCount + 2);// +2 表示：额外添加表格上边界y和header上边界 y
            // Rows are stacked upward from the base point, so the base point is the bottom-left
            // corner of the grid, not its top.
            ys.Add(basePoint.Y); // 底部y
            double currentY = basePoint.Y;
            // With RowCount 3 and CellHeight 8 at Y = 0, ys becomes 0, 8, 16, 24 and then 24 plus
            // HeaderHeight; RowCount 0 leaves just the bottom line and the header top.
            for (int i = 0; i < template.RowCount; i++)
            {
                currentY += template.CellHeight;
                ys.Add(currentY);
            }

            // The header band sits above all data rows, between tableTopY and headerTopY, and its
            // top is the last entry of ys.
            double tableTopY = currentY; // 表格顶部Y坐标
            double headerTopY = tableTopY + template.HeaderHeight; // 表头顶部Y坐标
            ys.Add(headerTopY);

            // All lines and texts of one table are created in this single transaction, so nothing
            // is kept unless the commit at the end is reached.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                BlockTableRecord btr = (BlockTableRecord)tr.GetObject(
                    bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                // 绘制所有垂直线（底部到顶部）
                for (int i = 0; i < xs.Count; i++)
                {
                    // Each vertical runs the full height, through both the data rows and the
                    // header band, so column edges are continuous.
                    Point3d start = new Point3d(xs[i], basePoint.Y, basePoint.Z);
                    Point3d end = new Point3d(xs[i], headerTopY, basePoint.Z); // 垂直线覆盖表头+表格
                    DrawLine(tr, btr, start, end, rowLineColorIndex);
                }

                // 绘制所有水平线（左到右）
                for (int i = 0; i < ys.Count; i++)
                {
                    // One horizontal line per ys entry gives RowCount + 2 lines: the bottom edge,
                    // one per row top, and the header top.
                    Point3d start = new Point3d(xLeft, ys[i], basePoint.Z);
                    Point3d end = new Point3d(xRight, ys[i], basePoint.Z);
                    DrawLine(tr, btr, start, end, rowLineColorIndex);
                }

                // 绘制表头列标题（放置在 HeaderHeight 区域内）
                double headerBottomY = tableTopY;

                for (int c = 0; c < template.Columns.Count; c++)
                {
                    var col = template.Columns[c];
                    double left = xs[c];
                    double right = xs[c + 1];
                    AttachmentPoint ap;
                    double tx, ty;
                    // Header text is placed inside the band between the top data row and
                    // headerTopY, with 1.0 drawing units of padding for non-centred alignments.
                    ComputeTextPosition(col.HeaderAlign, left, right, headerBottomY, headerTopY, 1.0,
                        out ap, out tx, out ty);
                    string text = col.ColumnText ?? string.Empty;
                    // Text height is floored at 0.1 here and again in DrawText, so a zero or
                    // negative template height still yields visible text.
                    DrawText(tr, btr, text, new Point3d(tx, ty, basePoint.Z), Math.Max(0.1, col.HeaderTextHeight), ap, col.HeaderWidthRatio, col.HeaderTextColor, col.HeaderStyle);
                }

                // 有效行数（数据无可用行时直接留空）
                int dataRowsCount = dataRows == null ? 0 : dataRows.Count;
                // Rows beyond RowCount are not drawn; the paged method hands each call at most
                // RowCount rows.
                if (dataRowsCount > template.RowCount) dataRowsCount = template.RowCount;

                // 绘制表格单元格文本（从顶部往下，与水平线的 Y 坐标一致）
                for (int row = 0; row < template.RowCount; row++)
                {
                    // Row 0 is the top data row, so it reads the highest pair of row lines. With
                    // RowCount 3, row 0 uses ys[2] to ys[3] and row 2 uses ys[0] to ys[1].
                    int bottomLineIndex = template.RowCount - 1 - row;
                    int topLineIndex = bottomLineIndex + 1;
                    double cellBottomY = ys[bottomLineIndex];
                    double cellTopY = ys[topLineIndex];

                    // 数据区下方没有数据的行整行留空，不绘制模板值或编号
                    Dictionary<string, string> rowData = null;
                    // Rows past the supplied data keep rowData null, so all their cells get empty
                    // text.
                    if (row < dataRowsCount)
                    {
                        rowData = dataRows[row];
                    }

                    for (int col = 0; col < template.Columns.Count; col++)
                    {
                        var colTemplate = template.Columns[col];
                        double cellLeft = xs[col];
                        double cellRight = xs[col + 1];

                        string text = string.Empty;
                        if (rowData != null)
                        {
                            string colKey = colTemplate.ColumnKey ?? string.Empty;
                            // A cell is filled only when the column has a non-empty key that
                            // exists in the row with a non-null value; lookup uses the
                            // dictionary's own key comparer.
                            if (!string.IsNullOrEmpty(colKey) &&
                                rowData.ContainsKey(colKey) &&
                                rowData[colKey] != null)
                            {
                                text = rowData[colKey];
                            }
                            // else: 数据为空或没有对应的列，text 保持为 string.Empty（留空）
                        }

                        AttachmentPoint ap;
                        double tx, ty;
                        ComputeTextPosition(colTemplate.CellAlign, cellLeft, cellRight,
                            cellBottomY, cellTopY, 1.0,
                            out ap, out tx, out ty);

                        // A DBText is created for every cell, including empty ones, so each row
                        // adds one text entity per column.
                        DrawText(tr, btr, text, new Point3d(tx, ty, basePoint.Z), Math.Max(0.1, colTemplate.CellTextHeight), ap, colTemplate.CellWidthRatio, colTemplate.CellTextColor, colTemplate.CellStyle);
                    }
                }

                tr.Commit();
            }
        }

        #region 实体绘制

        private static void DrawLine(Transaction tr, BlockTableRecord btr, Point3d start, Point3d end, short colorIndex)
        {
            Line line = new Line(start, end);
            // A negative index leaves the Line's colour untouched; zero or more is applied as an
            // ACI colour index.
            if (colorIndex >= 0)
            {
                line.Color = Color.FromColorIndex(ColorMethod.ByAci, colorIndex);
            }
            btr.AppendEntity(line);
            // The line is registered with the transaction after being appended so the commit keeps
            // it.
            tr.AddNewlyCreatedDBObject(line, true);
        }

        /// <summary>
        /// Builds one single-line DBText justified around the given position, with horizontal and
        /// vertical modes taken from the attachment point.
        /// </summary>
        private static void DrawText(Transaction tr, BlockTableRecord btr, string text, Point3d position, double height, AttachmentPoint attachmentPoint, double widthFactor, string hexColor, string styleName)
        {
            if (height < 0.1) height = 0.1;
            // A zero or negative width factor falls back to 1.0, the normal character width.
            if (widthFactor <= 0) widthFactor = 1.0;

            TextHorizontalMode hmode = TextHorizontalMode.TextLeft;
            TextVerticalMode vmode = TextVerticalMode.TextVerticalMid;

            // Only the column of the attachment point matters here; a value outside the nine cases
            // keeps the left default.
            switch (attachmentPoint)
            {
                case AttachmentPoint.BottomLeft:
                case AttachmentPoint.MiddleLeft:
                case AttachmentPoint.TopLeft:
                    hmode = TextHorizontalMode.TextLeft;
                    break;
                case AttachmentPoint.BottomCenter:
                case AttachmentPoint.MiddleCenter:
                case AttachmentPoint.TopCenter:
                    hmode = TextHorizontalMode.TextMid;
                    break;
                case AttachmentPoint.BottomRight:
                case AttachmentPoint.MiddleRight:
                case AttachmentPoint.TopRight:
                    hmode = TextHorizontalMode.TextRight;
                    break;
            }

            // The row of the attachment point picks the vertical mode; values outside the nine
            // cases keep the middle default.
            if (attachmentPoint == AttachmentPoint.TopLeft || attachmentPoint == AttachmentPoint.TopCenter || attachmentPoint == AttachmentPoint.TopRight)
            {
                vmode = TextVerticalMode.TextTop;
            }
            else if (attachmentPoint == AttachmentPoint.MiddleLeft || attachmentPoint == AttachmentPoint.MiddleCenter || attachmentPoint == AttachmentPoint.MiddleRight)
            {
                vmode = TextVerticalMode.TextVerticalMid;
            }
            else if (attachmentPoint == AttachmentPoint.BottomLeft || attachmentPoint == AttachmentPoint.BottomCenter || attachmentPoint == AttachmentPoint.BottomRight)
            {
                vmode = TextVerticalMode.TextBottom;
            }

            DBText dbText = new DBText();
            dbText.TextString = text ?? string.Empty;
            dbText.Height = height;
            dbText.Rotation = 0;
            dbText.WidthFactor = widthFactor;

            Color textColor;
            if (!string.IsNullOrEmpty(hexColor))
            {
                // A colour string that does not parse leaves the text's default colour unchanged;
                // only a null or empty string sets ByLayer explicitly.
                if (TryParseHexColor(hexColor, out textColor))
                {
                    dbText.Color = textColor;
                }
            }
            else
            {
                // Index 256 is the ACI value for ByLayer, so the text follows its layer's colour.
                dbText.Color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
            }

            ObjectId styleId;
            // A style name not present in the drawing is ignored and the text keeps its default
            // style; no style is created here.
            if (!string.IsNullOrEmpty(styleName) &&
                EnsureTextStyle(btr.Database, tr, styleName, out styleId) &&
                !styleId.IsNull)
            {
                dbText.TextStyleId = styleId;
            }

            dbText.HorizontalMode = hmode;
            dbText.VerticalMode = vmode;
            // Both points get the same position so the text lands there whichever justification
            // mode was chosen.
            dbText.AlignmentPoint = position;
            dbText.Position = position;

            btr.AppendEntity(dbText);
            tr.AddNewlyCreatedDBObject(dbText, true);
        }

        private static void ComputeTextPosition(string align, double left, double right, double bottom, double top, double padding, out AttachmentPoint ap, out double tx, out double ty)
        {
            // Null alignment is treated as centred. The Chinese words for left, middle, right, top
            // and bottom are mapped to English so both languages go through the same keyword
            // checks.
            string a = (align == null ? "Center" : align.Trim().ToLower())
                .Replace("左", "left").Replace("中", "middle").Replace("右", "right")
                .Replace("上", "top").Replace("下", "bottom").Replace("中心", "center");

            string h = null;
            // The checks run in order and later ones win: a string containing both left and center
            // ends up center. Middle only sets a horizontal centre when nothing else matched, so
            // "middle left" stays left.
            if (a.IndexOf("left") >= 0) h = "left";
            if (a.IndexOf("right") >= 0) h = "right";
            if (a.IndexOf("center") >= 0) h = "center";
            if (a.IndexOf("middle") >= 0) { if (h == null) h = "center"; }

            string v = null;
            // As with the horizontal words, bottom overrides top if both are present.
            if (a.IndexOf("top") >= 0) v = "top";
            if (a.IndexOf("bottom") >= 0) v = "bottom";

            // Alignment text with no recognised word means centred both ways; an empty string
            // gives MiddleCenter at the cell centre.
            if (h == null) h = "center";
            if (v == null) v = "middle";

            // Padding moves left- or right-aligned text inward from the edge. With left 20, right
            // 80 and padding 1, left gives 21, right 79 and centre 50.
            if (h == "left") tx = left + padding;
            else if (h == "right") tx = right - padding;
            else tx = (left + right) * 0.5;

            if (v == "top") ty = top - padding;
            else if (v == "bottom") ty = bottom + padding;
            else ty = (bottom + top) * 0.5;

            // The attachment point mirrors the chosen pair so DrawText justifies the text around
            // the same point tx and ty describe.
            if (h == "left" && v == "top") ap = AttachmentPoint.TopLeft;
            else if (h == "left" && v == "middle") ap = AttachmentPoint.MiddleLeft;
            else if (h == "left" && v == "bottom") ap = AttachmentPoint.BottomLeft;
            else if (h == "center" && v == "top") ap = AttachmentPoint.TopCenter;
            else if (h == "center" && v == "middle") ap = AttachmentPoint.MiddleCenter;
            else if (h == "center" && v == "bottom") ap = AttachmentPoint.BottomCenter;
            else if (h == "right" && v == "top") ap = AttachmentPoint.TopRight;
            else if (h == "right" && v == "middle") ap = AttachmentPoint.MiddleRight;
            else if (h == "right" && v == "bottom") ap = AttachmentPoint.BottomRight;
            else ap = AttachmentPoint.MiddleCenter;
        }

        private static bool TryParseHexColor(string hex, out Color color)
        {
            color = null;
            try
            {
                if (string.IsNullOrWhiteSpace(hex)) return false;
                string h = hex.Trim();
                // Accepts an optional leading '#', then exactly six hex digits as red, green and
                // blue pairs; any other length returns false.
                if (h.StartsWith("#")) h = h.Substring(1);
                if (h.Length != 6) return false;
                // Convert.ToByte with base 16 throws on non-hex characters, which the catch turns
                // into a false result.
                byte r = Convert.ToByte(h.Substring(0, 2), 16);
                byte g = Convert.ToByte(h.Substring(2, 2), 16);
                byte b = Convert.ToByte(h.Substring(4, 2), 16);
                color = Color.FromRgb(r, g, b);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Looks the style up in the text style table and returns true with its id only when it
        /// exists; any exception counts as not found.
        /// </summary>
        private static bool EnsureTextStyle(Database db, Transaction tr, string styleName, out ObjectId styleId)
        {
            styleId = ObjectId.Null;
            try
            {
                TextStyleTable tst = (TextStyleTable)tr.GetObject(db.TextStyleTableId, OpenMode.ForRead);
                if (tst.Has(styleName))
                {
                    styleId = tst[styleName];
                    return true;
                }
            }
            catch { }
            return false;
        }
        #endregion

        /// <summary>
        /// 将数据行插入dwg经典块定义上。
        /// </summary>
        /// <param name="template">模板</param>
        /// <param name="dataRows">数据行</param>
        /// <returns></returns>
        public bool GenerateDrawingDirectoryPaged(
           TemplateDefinition template,
           List<Dictionary<string, string>> dataRows)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;
            var db = doc.Database;

            // A template without a template drawing has no page block: one table, grown to hold
            // every row, is placed at the point picked with the grid preview.
            if (string.IsNullOrEmpty(template.FileName))
            {
                // The template object itself is modified: RowCount is raised to the number of data
                // rows so one table holds every row, and the caller sees the new value.
                template.RowCount = Math.Max(template.RowCount, dataRows?.Count ?? 0);
                TableGridJig gridJig = new TableGridJig(template, dataRows, Point3d.Origin);
                using (doc.LockDocument())
                {
                    // A status of None is accepted like OK; any other status, such as a cancel,
                    // returns false before anything is drawn.
                    PromptResult gridResult = ed.Drag(gridJig);
                    if (gridResult.Status != PromptStatus.OK && gridResult.Status != PromptStatus.None)
                        return false;
                    // The point reported by the jig becomes the table's bottom-left corner, drawn
                    // inside the same document lock.
                    GenerateDrawingDirectory(template, dataRows, gridJig.GetBasePoint());
                }
                return true;
            }

            #region 查询定位点（块内图元最小点）

            //获取模板所在的完整路径
            string templatePath = Path.Combine(EplotPlugin_Cad_Core.Config.DirectoryTemplatesPath, template.FileName);
            // The template file's name without extension becomes the block definition's name
            // unless that name is taken.
            string templateName = Path.GetFileNameWithoutExtension(templatePath);

            // 使用 DocumentLock 防止读取外部文件并插入时触发文档事件（模态干扰），/确保数据目录导出操作执行完毕。
            ObjectId protoBtrId;
            string newBlockName;
            using (doc.LockDocument())
            {
                #region 将外部模板库
                // 将外部模板库直接导入为块定义。
                using (Database templateDb = new Database(false, true))
                {
                    // The template is read into a separate database with no document;
                    // CloseInput(true) loads all of it so the file is no longer needed afterwards.
                    templateDb.ReadDwgFile(templatePath, FileOpenMode.OpenForReadAndAllShare, true, null);
                    templateDb.CloseInput(true);

                    newBlockName = templateName;
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        BlockTable bt0 = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                        // A name clash gets the current tick count appended, so repeated runs
                        // create new definitions instead of reusing an earlier one.
                        if (bt0.Has(newBlockName))
                        { newBlockName = templateName + "_" + DateTime.Now.Ticks.ToString(); }

                        // Insert copies the whole template drawing into this database as a new
                        // block definition, whose id is used for every page reference.
                        protoBtrId = db.Insert(newBlockName, templateDb, false);
                        tr.Commit();
                    }
                }

                #endregion

                bool foundAny = false;
                Point3d protoOrigin;
                Point3d boundsMin;
                Point3d boundsMax;

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTableRecord protoBtr = (BlockTableRecord)tr.GetObject(protoBtrId, OpenMode.ForRead);
                    protoOrigin = protoBtr.Origin;

                    // Start values are the extremes, so the first entity with extents replaces
                    // them; foundAny records whether any did.
                    double minX = double.MaxValue, minY = double.MaxValue, minZ = double.MaxValue;
                    double maxX = double.MinValue, maxY = double.MinValue, maxZ = double.MinValue;

                    foreach (ObjectId objId in protoBtr)
                    {
                        Entity ent = tr.GetObject(objId, OpenMode.ForRead) as Entity;
                        if (ent == null)
                            continue;

                        try
                        {
                            // Entities whose extents cannot be computed throw here and are skipped
                            // without affecting the bounds.
                            var ext = ent.GeometricExtents;
                            foundAny = true;
                            if (ext.MinPoint.X < minX) minX = ext.MinPoint.X;
                            if (ext.MinPoint.Y < minY) minY = ext.MinPoint.Y;
                            if (ext.MinPoint.Z < minZ) minZ = ext.MinPoint.Z;
                            if (ext.MaxPoint.X > maxX) maxX = ext.MaxPoint.X;
                            if (ext.MaxPoint.Y > maxY) maxY = ext.MaxPoint.Y;
                            if (ext.MaxPoint.Z > maxZ) maxZ = ext.MaxPoint.Z;
                        }
                        catch { }
                    }

                    // Without any extents there is no lower-left corner to align to, so the method
                    // reports it and returns false.
                    if (!foundAny)
                    {
                        ed.WriteMessage("\n块定义没有可计算包围框的内容，无法对齐左下角。");
                        return false;
                    }

                    boundsMin = new Point3d(minX, minY, minZ);
                    boundsMax = new Point3d(maxX, maxY, maxZ);

                    tr.Commit();
                }

                // 左下角偏移 = 包围框左下 - 块原点（原点也作为插入基点）
                Vector3d originToBottomLeftOffset = boundsMin - protoOrigin;

                // 包围框宽度（含边框）
                double frameWidth = boundsMax.X - boundsMin.X;

                #endregion

                // At least one row per page avoids a division by zero when RowCount is 0 or
                // negative.
                int rowsPerPage = Math.Max(1, template.RowCount);
                // For 45 rows and 20 rows per page this gives 3 pages; no data still yields one
                // empty page through the check below.
                int pageCount = (int)Math.Ceiling((double)(dataRows?.Count ?? 0) / rowsPerPage);
                if (pageCount <= 0) pageCount = 1;

                // Pages are laid out along +X, each one frame width plus PageOffset to the right
                // of the previous; this step goes to the page jig with the block and corner
                // offset.
                Vector3d step = new Vector3d(
                    frameWidth + template.PageOffset,
                    0,
                    0);

                PageBlockJig jig =
                    new PageBlockJig(
                        db,
                        protoBtrId,
                        originToBottomLeftOffset,
                        pageCount,
                        step);

                PromptResult pr = ed.Drag(jig);
                // None is accepted as well as OK, so a drag ended without a picked point still
                // inserts at the positions the jig reports. A cancelled drag erases the imported
                // block definition again.
                if (pr.Status != PromptStatus.OK &&
                    pr.Status != PromptStatus.None)
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        // Only the imported block definition is erased; nothing else has been
                        // added to the drawing at this point.
                        tr.GetObject(protoBtrId, OpenMode.ForWrite).Erase(true);
                        tr.Commit();
                    }
                    return false;
                }

                // These are the page lower-left corners as reported by the jig after the drag.
                var basePoints = jig.EnumeratePositions().ToList();

                List<ObjectId> insertedIds = new List<ObjectId>();

                // If the jig reports fewer positions than pages, only that many pages are inserted
                // and filled with rows.
                int toInsert = Math.Min(basePoints.Count, pageCount);

                // 插入 pageCount 个模板块副本，并设定每张的角标位置；计算页码/总页数字体通常尺寸等于表标题字高或 CellHeight
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    BlockTableRecord btr =
                        (BlockTableRecord)tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                    // Page numbers use the first column's header text height; only with no columns
                    // does it fall back to 0.8 times CellHeight, floored at 0.1.
                    double pageNumberSize =
                        template.Columns.FirstOrDefault()?.HeaderTextHeight ??
                        Math.Max(0.1, template.CellHeight * 0.8);

                    for (int i = 0; i < toInsert; i++)
                    {
                        // The reference is inserted at pClick minus the origin-to-corner offset so
                        // the block's lower-left lands on pClick. With origin (0,0), bounds
                        // minimum (5,3) and pClick (100,200), the reference goes to (95,197).
                        Point3d pClick = basePoints[i];

                        // 关键：未加框的块模板 + 反算偏移的插入点 ⇒ 左下角落在 pClick
                        BlockReference br = new BlockReference(pClick - originToBottomLeftOffset, protoBtrId)
                        {
                            ScaleFactors = new Scale3d(1.0),
                            Rotation = 0.0
                        };

                        ObjectId brId = btr.AppendEntity(br);
                        tr.AddNewlyCreatedDBObject(br, true);
                        insertedIds.Add(brId);

                        // 页码文本（左下起第i页）
                        if (template.PageNumberPosX != 0 || template.PageNumberPosY != 0)
                        {
                            // A page number is written only when at least one of its offsets is
                            // non-zero; offsets count from the page's lower-left corner.
                            Point3d pageNumPos = new Point3d(
                                pClick.X + template.PageNumberPosX,
                                pClick.Y + template.PageNumberPosY,
                                pClick.Z);

                            DrawText(tr, btr, (i + 1).ToString(), pageNumPos,
                                pageNumberSize,
                                AttachmentPoint.MiddleCenter, 1.0, null, template.PageNumberFontStyle);
                        }

                        // 总页数文本
                        if (template.TotalPagesPosX != 0 || template.TotalPagesPosY != 0)
                        {
                            Point3d totalPos = new Point3d(
                                pClick.X + template.TotalPagesPosX,
                                pClick.Y + template.TotalPagesPosY,
                                pClick.Z);

                            // The total is the number of pages actually inserted, which can be
                            // less than pageCount.
                            DrawText(tr, btr, toInsert.ToString(), totalPos,
                                pageNumberSize,
                                AttachmentPoint.MiddleCenter, 1.0, null, template.PageNumberFontStyle);
                        }
                    }

                    tr.Commit();
                }

                ed.WriteMessage($"\n已插入模板块：{newBlockName} × {toInsert} 页。");

                // 逐页绘制目录内容（线条与文本）
                for (int i = 0; i < toInsert; i++)
                {
                    Point3d clickPoint = basePoints[i];

                    // 绘制起点：模板块在页码/总页数之下，左上角为给定坐标（支持偏移）
                    double startX = clickPoint.X + template.OffsetX;
                    // OffsetX and OffsetY place the top-left corner of the table relative to the
                    // page's lower-left corner.
                    double startY = clickPoint.Y + template.OffsetY;

                    double originX = startX;
                    // The table is drawn upward from its bottom-left, so the header and all row
                    // heights are subtracted. With HeaderHeight 10, RowCount 20 and CellHeight 8,
                    // the origin is 170 below startY.
                    double originY = startY - template.HeaderHeight - (template.RowCount * template.CellHeight);
                    Point3d basePoint = new Point3d(originX, originY, clickPoint.Z);

                    // Page i takes rows from i × rowsPerPage, at most rowsPerPage of them; null
                    // data gives every page an empty list, so only grids and headers are drawn.
                    var pageRows = dataRows?
                        .Skip(i * rowsPerPage)
                        .Take(rowsPerPage)
                        .ToList() ?? new List<Dictionary<string, string>>();

                    // Each page is drawn in its own transaction through the single-table method,
                    // with no line colour set.
                    GenerateDrawingDirectory(template, pageRows, basePoint);
                }

                return true;
            }
        }
    }
}
