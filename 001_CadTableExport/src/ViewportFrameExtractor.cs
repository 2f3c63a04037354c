/*
 * Finds rectangular drawing frames in the current space of the active CAD document and returns
 * them as PlotFrame rectangles. ExtractPlotFrames and its async twin lock the document, open a
 * transaction and call CollectFrames. CollectFrames picks the layout whose block record is the
 * current space, takes the given entity ids or else that space's visible lines, polylines and
 * block references, and passes them to FindFrameExtents. There, CollectGeometry recurses into
 * block references and sorts geometry into polyline bounds and axis-aligned horizontal and
 * vertical lines; BoundsMerger turns the lines into boxes, and near-duplicate, nested and
 * undersized boxes are then dropped. The hook delegates fire around extraction and as progress
 * rises, and only the async path regroups the result into rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Design;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
    public class ViewportFrameExtractor
    {
        /// <summary>
        /// Called with no arguments by both extraction methods before the document is locked.
        /// </summary>
        public Action BeforeExtraction;
        /// <summary>
        /// Called after the collection transaction has committed and before boxes become
        /// PlotFrames.
        /// </summary>
        public Action AfterExtraction;
        /// <summary>
        /// Receives whole percentages from the synchronous entity loop, only when the value rises.
        /// It is also subscribed to BoundsMerger.Progress in both paths.
        /// </summary>
        public Action<int> ProgressChanged;
        public Func<Task> BeforeExtractionAsync;
        /// <summary>
        /// Awaited by the async path right after BoundsMerger has built its boxes, so only when
        /// both horizontal and vertical lines were found.
        /// </summary>
        public Func<Task> AfterClusteringAsync;
        /// <summary>
        /// Async counterpart of ProgressChanged for the entity loop. It is awaited with each rising
        /// whole percentage.
        /// </summary>
        public Func<int, Task> ProgressReportedAsync;

        /// <summary>
        /// Synchronous extraction. A null objectIds means scan the current space; otherwise only
        /// those ids are examined. The result keeps CollectFrames' order: highest top edge first,
        /// then the smallest left edge.
        /// </summary>
        public List<PlotFrame> ExtractPlotFrames(List<ObjectId> objectIds = null)
        {
            // Reading Database on a null active document throws, so a document must be open.
            var document = Application.DocumentManager.MdiActiveDocument;
            var boxes = new List<ExtentsBox>();

            var database = document.Database;
            BeforeExtraction?.Invoke();
            using (document.LockDocument())
            {
                using (var transaction = database.TransactionManager.StartTransaction())
                {
                    // CollectFrames starts and commits its own transaction nested inside this one.
                    boxes = CollectFrames(objectIds);
                    transaction.Commit();
                }
            }

            AfterExtraction?.Invoke();
            var frames = new List<PlotFrame>();
            foreach (var box in boxes)
            {
                // Only X and Y survive: FindFrameExtents builds boxes flat at Z 0, and a PlotFrame
                // holds two 2D corners.
                var minPoint = box.Extents.Value.MinPoint;
                var maxPoint = box.Extents.Value.MaxPoint;
                frames.Add(new PlotFrame(new Core_Point2d(minPoint.X, minPoint.Y), new Core_Point2d(maxPoint.X, maxPoint.Y)));
            }

            GetCurrentSpaceName(document);
            return frames;
        }
        /// <summary>
        /// Async variant of ExtractPlotFrames. It awaits collection inside the lock and reports
        /// progress through ProgressReportedAsync and AfterClusteringAsync. It returns the frames
        /// regrouped by SortFramesIntoRows.
        /// </summary>
        public async Task<List<PlotFrame>> ExtractPlotFramesAsync(List<ObjectId> objectIds = null)
        {
            var document = Application.DocumentManager.MdiActiveDocument;
            var boxes = new List<ExtentsBox>();

            var database = document.Database;

            BeforeExtraction?.Invoke();
            using (document.LockDocument())
            {
                using (var transaction = database.TransactionManager.StartTransaction())
                {
                    boxes = await CollectFramesAsync(objectIds);
                    transaction.Commit();
                }
            }

            AfterExtraction?.Invoke();
            var frames = new List<PlotFrame>();
            foreach (var box in boxes)
            {
                var minPoint = box.Extents.Value.MinPoint;
                var maxPoint = box.Extents.Value.MaxPoint;
                frames.Add(new PlotFrame(new Core_Point2d(minPoint.X, minPoint.Y), new Core_Point2d(maxPoint.X, maxPoint.Y)));
            }

            GetCurrentSpaceName(document);
            // Row grouping replaces the top-edge ordering from CollectFrames with one based on
            // centres. Frames of different heights that sit side by side therefore stay in one
            // row.
            return SortFramesIntoRows(frames);
        }
        /// <summary>
        /// Orders frames for reading: rows from top to bottom, each row left to right. A frame
        /// joins the current row when its CenterY is within 40% of the median frame height of that
        /// row's mean CenterY.
        /// </summary>
        private static List<PlotFrame> SortFramesIntoRows(List<PlotFrame> frames)
        {
            // Null or empty input gives a new empty list, never null.
            if (frames == null || frames.Count == 0) return new List<PlotFrame>();

            // Median of the sorted heights. For heights 80, 100, 120, 140 the count is even, so
            // the median is 0.5 × (100 + 120) = 110. For 100, 100, 120 it is the middle value,
            // 100.
            var heights = frames.Select(frame => frame.Height).OrderBy(height => height).ToList();
            double medianHeight;
            var count = heights.Count;
            if (count % 2 == 1)
                medianHeight = heights[count / 2];
            else
                medianHeight = 0.5 * (heights[count / 2 - 1] + heights[count / 2]);

            // A non-positive median, such as when most frames have zero height, falls back to the
            // mean height. If that is also zero, the tolerance is zero and only frames with equal
            // CenterY share a row.
            if (medianHeight <= 0) medianHeight = frames.Average(frame => frame.Height);

            // Example: median 100 gives a tolerance of 40. CenterY values 500, 480 and 200 give
            // rows {500, 480} and {200}, because |200 − 490| = 290 > 40.
            var rowTolerance = medianHeight * 0.4;
            // Y grows upward in drawing coordinates, so descending CenterY visits the top row
            // first.
            var ordered = frames.OrderByDescending(frame => frame.CenterY).ToList();
            var rows = new List<List<PlotFrame>>();
            foreach (var frame in ordered)
            {
                if (rows.Count == 0)
                {
                    rows.Add([frame]);
                    continue;
                }

                var lastRow = rows.Last();
                // A frame is compared with the mean CenterY of the last row only. A frame that
                // starts a new row never rejoins an earlier one.
                var rowCenterY = lastRow.Average(item => item.CenterY);
                if (Math.Abs(frame.CenterY - rowCenterY) <= rowTolerance)
                {
                    lastRow.Add(frame);
                }
                else
                {
                    rows.Add([frame]);
                }
            }

            // Sorting within each row only happens after all rows are formed, so the left-to-right
            // order does not affect row membership.
            foreach (var row in rows)
                row.Sort((left, right) => left.CenterX.CompareTo(right.CenterX));

            return rows.SelectMany(row => row).ToList();
        }
        /// <summary>
        /// Collects the geometric extents of each viewport in paper space as a PlotFrame, inside a
        /// transaction of its own.
        /// </summary>
        private List<PlotFrame> GetViewportFrames(Database database)
        {
            var frames = new List<PlotFrame>();
            using (var transaction = database.TransactionManager.StartTransaction())
            {
                var blockTable = transaction.GetObject(database.BlockTableId, OpenMode.ForRead) as BlockTable;
                var paperSpace = transaction.GetObject(blockTable[BlockTableRecord.PaperSpace], OpenMode.ForRead) as BlockTableRecord;
                var index = 0;
                foreach (var id in paperSpace)
                {
                    // The first object in the paper-space record is skipped whatever its type.
                    // Index is only advanced here, so every later object is checked.
                    if (index == 0)
                    {
                        index++;
                        continue;
                    }

                    var entity = transaction.GetObject(id, OpenMode.ForRead) as Entity;

                    // Only Viewport entities count; other paper-space entities are ignored.
                    if (entity is Viewport)
                    {
                        // <remarks>视口会影响获取布局图框的边界</remarks>
                        var minPoint = entity.GeometricExtents.MinPoint;
                        var maxPoint = entity.GeometricExtents.MaxPoint;
                        var lowerLeft = new Core_Point2d(minPoint.X, minPoint.Y);
                        var upperRight = new Core_Point2d(maxPoint.X, maxPoint.Y);
                        frames.Add(new PlotFrame(lowerLeft, upperRight));
                    }
                }

                transaction.Commit();
            }

            return frames;
        }
        /// <summary>
        /// Scans the block table for the layout whose block record is the current space and returns
        /// its frame boxes. Boxes are sorted by top edge descending, then by left edge ascending.
        /// </summary>
        private List<ExtentsBox> CollectFrames(List<ObjectId> objectIds = null)
        {
            var boxes = new List<ExtentsBox>();
            var document = Application.DocumentManager.MdiActiveDocument;
            var database = document.Database;
            using (var transaction = database.TransactionManager.StartTransaction())
            {
                var blockTable = transaction.GetObject(database.BlockTableId, OpenMode.ForRead) as BlockTable;
                Layout layout = null;
                // Read once per call and upper-cased, so the layout-name test below is
                // case-insensitive.
                var currentSpaceName = GetCurrentSpaceName(document);
                foreach (var recordId in blockTable)
                {
                    // Null or erased ids and records that are not layouts are skipped before any
                    // layout object is opened.
                    if (recordId.IsNull || recordId.IsErased) continue;
                    if (transaction.GetObject(recordId, OpenMode.ForRead) is not BlockTableRecord record ||
                        !record.IsLayout) continue;
                    layout = transaction.GetObject(record.LayoutId, OpenMode.ForRead) as Layout;
                    if (layout == null) continue;
                    // A layout passes only when its block record name, upper-cased, equals the
                    // current space name. Every other layout is skipped, so normally a single
                    // layout yields boxes.
                    if (transaction.GetObject(layout.BlockTableRecordId, OpenMode.ForRead) is not BlockTableRecord layoutRecord ||
                        layoutRecord.Name.ToUpper() != currentSpaceName) continue;

                    // 图框实体可能在外部块参照内部
                    if (objectIds == null) objectIds = GetVisibleEntityIds(record);
                    // Ids supplied by the caller are used as given. When none were supplied, the
                    // list gathered from this record is kept in objectIds, so any later matching
                    // layout reuses it.
                    foreach (var extents in FindFrameExtents(objectIds, transaction)) boxes.Add(new ExtentsBox(extents));
                }

                // Example: boxes with top edges 500, 500 and 300 and left edges 50, 10 and 0 come
                // out as (500, 10), (500, 50), (300, 0).
                boxes = boxes.OrderByDescending(box => box.Extents.Value.MaxPoint.Y)
                             .ThenBy(box => box.Extents.Value.MinPoint.X).ToList();
                transaction.Commit();
            }

            return boxes;
        }
        /// <summary>
        /// Async twin of CollectFrames with the same layout filtering and ordering. It awaits
        /// FindFrameExtentsAsync so the async progress hooks can run.
        /// </summary>
        private async Task<List<ExtentsBox>> CollectFramesAsync(List<ObjectId> objectIds = null)
        {
            var boxes = new List<ExtentsBox>();
            var document = Application.DocumentManager.MdiActiveDocument;
            var database = document.Database;
            using (var transaction = database.TransactionManager.StartTransaction())
            {
                var blockTable = transaction.GetObject(database.BlockTableId, OpenMode.ForRead) as BlockTable;
                Layout layout = null;
                var currentSpaceName = GetCurrentSpaceName(document);
                foreach (var recordId in blockTable)
                {
                    if (recordId.IsNull || recordId.IsErased) continue;
                    if (transaction.GetObject(recordId, OpenMode.ForRead) is not BlockTableRecord record ||
                        !record.IsLayout) continue;
                    layout = transaction.GetObject(record.LayoutId, OpenMode.ForRead) as Layout;
                    if (layout == null) continue;
                    if (transaction.GetObject(layout.BlockTableRecordId, OpenMode.ForRead) is not BlockTableRecord layoutRecord ||
                        layoutRecord.Name.ToUpper() != currentSpaceName) continue;

                    // 图框实体可能在外部块参照内部
                    if (objectIds == null) objectIds = GetVisibleEntityIds(record);
                    foreach (var extents in await FindFrameExtentsAsync(objectIds, transaction)) boxes.Add(new ExtentsBox(extents));
                }

                boxes = boxes.OrderByDescending(box => box.Extents.Value.MaxPoint.Y)
                             .ThenBy(box => box.Extents.Value.MinPoint.X).ToList();
                transaction.Commit();
            }

            return boxes;
        }
        /// <summary>
        /// Returns the name of the current-space block record, upper-cased with the invariant
        /// culture. It returns an empty string for a null document or database, a missing name or
        /// any exception.
        /// </summary>
        private static string GetCurrentSpaceName(Document document)
        {
            if (document == null)
                return "";

            var database = document.Database;
            if (database == null)
                return "";

            try
            {
                using (var transaction = database.TransactionManager.StartTransaction())
                {
                    var record = transaction.GetObject(database.CurrentSpaceId, OpenMode.ForRead) as BlockTableRecord;
                    var name = record?.Name;
                    if (name == null) name = "";
                    transaction.Commit();
                    return name.ToUpperInvariant();
                }
            }
            catch
            {
                // Any failure opening the record gives the same empty result as a null document
                // instead of propagating.
                return "";
            }
        }
        /// <summary>
        /// Lists the ids in the record whose entities are Line, Polyline or BlockReference, are not
        /// erased, are visible and sit on a layer that is not hidden, off or frozen.
        /// ObjectId.GetObject relies on the caller's open transaction.
        /// </summary>
        private List<ObjectId> GetVisibleEntityIds(BlockTableRecord record)
        {
            var layerTable =
                Application.DocumentManager.MdiActiveDocument.Database.LayerTableId.GetObject(
                    OpenMode.ForRead) as LayerTable;
            var result = new List<ObjectId>();
            foreach (var id in record)
            {
                try
                {
                    var entity = id.GetObject(OpenMode.ForRead) as Entity;
                    if (entity == null || entity.ObjectId == ObjectId.Null) continue;
                    if (entity.Layer == null || entity.LayerId.IsNull) continue;
                    // Entities whose layer name is missing from the layer table are skipped before
                    // the indexer would be used.
                    if (!layerTable.Has(entity.Layer)) continue;
                    var layerId = layerTable[entity.Layer];
                    var layer = layerId.GetObject(OpenMode.ForRead) as LayerTableRecord;
                    if (entity.IsErased || !entity.Visible) continue;
                    // Only these three types can yield frames in CollectGeometry, so all other
                    // entity types are dropped here.
                    if (!(entity is Line || entity is Polyline || entity is BlockReference)) continue;
                    if (!layer.IsHidden && !layer.IsOff && !layer.IsFrozen)
                        result.Add(id);
                }
                catch (Exception)
                {
                    // One failing entity discards everything gathered so far and yields an empty
                    // list, so nothing is scanned for frames.
                    return new List<ObjectId>();
                }
            }

            return result;
        }
        /// <summary>
        /// Sorts one entity, in world coordinates via transform, into the shared output lists.
        /// Block references are expanded recursively into their definition's entities. Lines become
        /// new axis-aligned Line objects, and 4- to 6-vertex polylines contribute their bounds.
        /// </summary>
        private void CollectGeometry(ObjectId objectId, Transaction transaction, Matrix3d transform, List<Extents3d?> rectangles,
                                     ArrayList horizontalLines, ArrayList verticalLines, float minLength, int depth)
        {
            // 防止循环插入块
            if (depth > 3) return;

            // Top-level entities run at depth 0. With the depth guard above, anything nested more
            // than three block levels deep is ignored.
            if (transaction.GetObject(objectId, OpenMode.ForRead) is not Entity entity || !entity.Visible || entity.IsErased) return;
            if (ExtentsHelper.IsIgnoredLayer(objectId, transaction)) return;
            if (!ExtentsHelper.IsVisibleOnScreen(objectId, transaction)) return;
            switch (entity)
            {
                case BlockReference blockReference:
                {
                    // A block reference on an off or frozen layer hides its whole contents, so
                    // nothing inside it is collected.
                    if (transaction.GetObject(blockReference.LayerId, OpenMode.ForRead) is LayerTableRecord layer)
                        if (layer.IsOff || layer.IsFrozen)
                            return;
                    // Blocks with an ACAD_FILTER entry in their extension dictionary are skipped
                    // entirely, contents included.
                    if (HasClipFilter(blockReference, transaction)) return;
                    // Only references rotated by a right angle, within 1e-06, are expanded. At
                    // other angles the lines inside would not map to horizontal or vertical lines.
                    if (!ExtentsHelper.IsRightAngleRotated(blockReference, 1e-06)) return;
                    // Parent first, then block: a point at (10,0) in a block scaled ×2, inside a
                    // block moved by (100,0), maps to (20,0) and then (120,0).
                    var blockTransform = transform * blockReference.BlockTransform;
                    var blockRecord = transaction.GetObject(blockReference.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                    if (blockRecord != null)
                    {
                        using (var enumerator = blockRecord.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                                CollectGeometry(enumerator.Current, transaction, blockTransform, rectangles, horizontalLines, verticalLines, minLength, depth + 1);
                        }
                    }

                    break;
                }
                case Line line:
                {
                    // Endpoints are taken to world space before testing. The new Line objects are
                    // temporary and are disposed in FindFrameExtents.
                    var startPoint = line.StartPoint.TransformBy(transform);
                    var endPoint = line.EndPoint.TransformBy(transform);
                    if (startPoint.DistanceTo(endPoint) < minLength) return;

                    // The 1-unit slack is in world units: (0,0)–(0.8,500) counts as vertical. The
                    // vertical test runs first, so a short line within 1 unit on both axes is
                    // stored as vertical only.
                    if (Math.Abs(startPoint.X - endPoint.X) <= 1)
                    {
                        // 垂直线
                        verticalLines.Add(new Line(startPoint, endPoint));
                        break;
                    }

                    // A line that is neither vertical nor horizontal within the slack is dropped.
                    if (Math.Abs(startPoint.Y - endPoint.Y) <= 1)
                    {
                        // 水平线
                        horizontalLines.Add(new Line(startPoint, endPoint));
                    }

                    break;
                }
                default:
                {
                    // Only the vertex count is checked, not closure or right angles, so any 4- to
                    // 6-vertex polyline contributes its bounding box.
                    if (entity is Polyline polyline && polyline.NumberOfVertices is >= 4 and <= 6)
                    {
                        // The length is scaled by the transformed X unit vector's length, which
                        // estimates block scale. A length of 50 under a ×2 block becomes 100
                        // before the threshold test.
                        if (polyline.Length * Vector3d.XAxis.TransformBy(transform).Length >= minLength)
                            if (polyline.Bounds != null)
                            {
                                var bounds = polyline.Bounds.Value;
                                // Bounds is a copy, so transforming it leaves the polyline
                                // untouched.
                                bounds.TransformBy(transform);
                                rectangles.Add(bounds);
                            }
                    }

                    break;
                }
            }
        }
        /// <summary>
        /// Turns entity ids into frame boxes. It collects geometry, merges lines into boxes with
        /// BoundsMerger, folds near-duplicates, removes boxes nested in others and drops boxes
        /// narrower than the threshold.
        /// </summary>
        private List<Extents3d?> FindFrameExtents(List<ObjectId> objectIds, Transaction transaction)
        {
            // One threshold governs line length, polyline length and the final shorter side of
            // each box.
            var minLength = Singleton<Config>.Instance.IgnoreLengthThreshold;
            var extents = new List<Extents3d?>();
            var horizontalLines = new ArrayList();
            var verticalLines = new ArrayList();
            var processed = 0;
            var total = objectIds.Count;
            var percent = 0;
            var lastPercent = 0;
            foreach (var objectId in objectIds)
            {
                CollectGeometry(objectId, transaction, Matrix3d.Identity, extents, horizontalLines, verticalLines, minLength, 0);
                processed++;
                // Integer percentages only. With 200 ids the first id gives 0 and fires nothing,
                // the second gives 1 and fires. With 3 ids the callback gets 33, 66 and 100.
                percent = (int)((double)processed / total * 100);
                if (percent <= lastPercent) continue; // 如果进度增加，则更新进度条
                lastPercent = percent;
                ProgressChanged?.Invoke(percent);
            }

            // Boxes are built from lines only when both horizontal and vertical lines exist.
            if (verticalLines != null && horizontalLines != null && verticalLines.Count > 0 && horizontalLines.Count > 0)
            {
                var merger = new BoundsMerger(horizontalLines, verticalLines);
                // The merger's own progress reports go straight to ProgressChanged.
                merger.Progress += ProgressChanged;
                foreach (BoundBlock2d block in merger.BuildMergedBounds())
                {
                    // Merged blocks are 2D, so each box is placed at Z 0.
                    var minPoint = new Point3d(block.GetMinimumPoint().X, block.GetMinimumPoint().Y, 0);
                    var maxPoint = new Point3d(block.GetMaximumPoint().X, block.GetMaximumPoint().Y, 0);
                    extents.Add(new Extents3d(minPoint, maxPoint));
                }
            }

            // The Line objects made in CollectGeometry belong to no database and are disposed here
            // once merging is done.
            foreach (Line line in horizontalLines) line.Dispose();
            foreach (Line line in verticalLines) line.Dispose();
            extents.RemoveAll(item => !item.HasValue);
            // Pairwise pass over the boxes: near-equal pairs fold into their union kept at i, and
            // a box inside another is nulled. A nulled i ends its inner loop, and nulled j entries
            // are skipped.
            for (var i = 0; i < extents.Count - 1; i++)
            for (var j = i + 1; j < extents.Count; j++)
            {
                // An i nulled as some earlier j has nothing to compare, so the search moves on to
                // the next i.
                if (!extents[i].HasValue) break;
                if (!extents[j].HasValue) continue;

                var minXDelta = extents[i].Value.MinPoint.X - extents[j].Value.MinPoint.X;
                var minYDelta = extents[i].Value.MinPoint.Y - extents[j].Value.MinPoint.Y;
                var maxXDelta = extents[i].Value.MaxPoint.X - extents[j].Value.MaxPoint.X;
                var maxYDelta = extents[i].Value.MaxPoint.Y - extents[j].Value.MaxPoint.Y;
                var toleranceX = Math.Max(extents[i].Value.MaxPoint.X - extents[i].Value.MinPoint.X,
                                          extents[j].Value.MaxPoint.X - extents[j].Value.MinPoint.X) * .1;
                var toleranceY = Math.Max(extents[i].Value.MaxPoint.Y - extents[i].Value.MinPoint.Y,
                                          extents[j].Value.MaxPoint.Y - extents[j].Value.MinPoint.Y) * .1;
                // Tolerance is 10% of the larger width or height. (0,0)–(420,297) and
                // (5,3)–(418,300) have tolerances of 42 and 29.7 and edge gaps of 5, 3, 2 and 3,
                // so they fold into (0,0)–(420,300).
                if (Math.Abs(minXDelta) < toleranceX && Math.Abs(maxXDelta) < toleranceX &&
                    Math.Abs(minYDelta) < toleranceY && Math.Abs(maxYDelta) < toleranceY)
                {
                    // The union replaces i, so later j boxes are compared with the enlarged
                    // bounds.
                    extents[i] = new Extents3d(
                                               new Point3d(Math.Min(extents[i].Value.MinPoint.X, extents[j].Value.MinPoint.X),
                                                           Math.Min(extents[i].Value.MinPoint.Y, extents[j].Value.MinPoint.Y),
                                                           0),
                                               new Point3d(Math.Max(extents[i].Value.MaxPoint.X, extents[j].Value.MaxPoint.X),
                                                           Math.Max(extents[i].Value.MaxPoint.Y, extents[j].Value.MaxPoint.Y),
                                                           0));
                    extents[j] = null;
                    continue;
                }

                // j lies inside or on i, so j is dropped and i keeps being compared.
                if (extents[i].Value.MinPoint.X <= extents[j].Value.MinPoint.X && extents[i].Value.MinPoint.Y <= extents[j].Value.MinPoint.Y
                                                                  && extents[i].Value.MaxPoint.X >= extents[j].Value.MaxPoint.X &&
                                                                  extents[i].Value.MaxPoint.Y >= extents[j].Value.MaxPoint.Y)
                {
                    extents[j] = null;
                    continue;
                }

                // i lies inside j, so i is dropped and the inner loop stops, leaving j for later
                // passes.
                if (extents[i].Value.MinPoint.X >= extents[j].Value.MinPoint.X && extents[i].Value.MinPoint.Y >= extents[j].Value.MinPoint.Y
                                                                  && extents[i].Value.MaxPoint.X <= extents[j].Value.MaxPoint.X &&
                                                                  extents[i].Value.MaxPoint.Y <= extents[j].Value.MaxPoint.Y)
                {
                    extents[i] = null;
                    break;
                }
            }

            // Removes slivers: with a threshold of 50, a 1000 × 30 box goes because its shorter
            // side is 30.
            for (var k = 0; k < extents.Count; k++)
            {
                if (!extents[k].HasValue) continue;
                if (Math.Min(extents[k].Value.MaxPoint.X - extents[k].Value.MinPoint.X,
                             extents[k].Value.MaxPoint.Y - extents[k].Value.MinPoint.Y)
                  < minLength)
                {
                    extents[k] = null;
                }
            }

            // Null slots left by folding, containment and the size test are removed here, so
            // callers get only real boxes.
            extents.RemoveAll(item => !item.HasValue);
            return extents;
        }
        /// <summary>
        /// Async twin of FindFrameExtents with the same geometry, merging and filtering.
        /// Entity-loop progress goes to ProgressReportedAsync, and AfterClusteringAsync is awaited
        /// after merging.
        /// </summary>
        private async Task<List<Extents3d?>> FindFrameExtentsAsync(List<ObjectId> objectIds, Transaction transaction)
        {
            var minLength = Singleton<Config>.Instance.IgnoreLengthThreshold;
            var extents = new List<Extents3d?>();
            var horizontalLines = new ArrayList();
            var verticalLines = new ArrayList();
            var processed = 0;
            var total = objectIds.Count;
            var percent = 0;
            var lastPercent = 0;
            foreach (var objectId in objectIds)
            {
                CollectGeometry(objectId, transaction, Matrix3d.Identity, extents, horizontalLines, verticalLines, minLength, 0);
                processed++;
                percent = (int)((double)processed / total * 100);
                if (percent <= lastPercent) continue; // 如果进度增加，则更新进度条
                lastPercent = percent;
                // Each rising percentage is awaited before the next entity is processed.
                if (ProgressReportedAsync != null) await ProgressReportedAsync.Invoke(percent);
            }

            if (verticalLines != null && horizontalLines != null && verticalLines.Count > 0 && horizontalLines.Count > 0)
            {
                var merger = new BoundsMerger(horizontalLines, verticalLines);
                // The merger's progress still goes to the synchronous ProgressChanged in this
                // path.
                merger.Progress += ProgressChanged;
                foreach (BoundBlock2d block in merger.BuildMergedBounds())
                {
                    var minPoint = new Point3d(block.GetMinimumPoint().X, block.GetMinimumPoint().Y, 0);
                    var maxPoint = new Point3d(block.GetMaximumPoint().X, block.GetMaximumPoint().Y, 0);
                    extents.Add(new Extents3d(minPoint, maxPoint));
                }

                // This fires only when merging ran, before deduplication and size filtering.
                if (AfterClusteringAsync != null) await AfterClusteringAsync.Invoke();
            }

            foreach (Line line in horizontalLines) line.Dispose();
            foreach (Line line in verticalLines) line.Dispose();
            extents.RemoveAll(item => !item.HasValue);
            for (var i = 0; i < extents.Count - 1; i++)
            for (var j = i + 1; j < extents.Count; j++)
            {
                if (!extents[i].HasValue) break;
                if (!extents[j].HasValue) continue;

                var minXDelta = extents[i].Value.MinPoint.X - extents[j].Value.MinPoint.X;
                var minYDelta = extents[i].Value.MinPoint.Y - extents[j].Value.MinPoint.Y;
                var maxXDelta = extents[i].Value.MaxPoint.X - extents[j].Value.MaxPoint.X;
                var maxYDelta = extents[i].Value.MaxPoint.Y - extents[j].Value.MaxPoint.Y;
                var toleranceX = Math.Max(extents[i].Value.MaxPoint.X - extents[i].Value.MinPoint.X,
                                          extents[j].Value.MaxPoint.X - extents[j].Value.MinPoint.X) * .1;
                var toleranceY = Math.Max(extents[i].Value.MaxPoint.Y - extents[i].Value.MinPoint.Y,
                                          extents[j].Value.MaxPoint.Y - extents[j].Value.MinPoint.Y) * .1;
                if (Math.Abs(minXDelta) < toleranceX && Math.Abs(maxXDelta) < toleranceX &&
                    Math.Abs(minYDelta) < toleranceY && Math.Abs(maxYDelta) < toleranceY)
                {
                    extents[i] = new Extents3d(
                                               new Point3d(Math.Min(extents[i].Value.MinPoint.X, extents[j].Value.MinPoint.X),
                                                           Math.Min(extents[i].Value.MinPoint.Y, extents[j].Value.MinPoint.Y),
                                                           0),
                                               new Point3d(Math.Max(extents[i].Value.MaxPoint.X, extents[j].Value.MaxPoint.X),
                                                           Math.Max(extents[i].Value.MaxPoint.Y, extents[j].Value.MaxPoint.Y),
                                                           0));
                    extents[j] = null;
                    continue;
                }

                if (extents[i].Value.MinPoint.X <= extents[j].Value.MinPoint.X && extents[i].Value.MinPoint.Y <= extents[j].Value.MinPoint.Y
                                                                  && extents[i].Value.MaxPoint.X >= extents[j].Value.MaxPoint.X &&
                                                                  extents[i].Value.MaxPoint.Y >= extents[j].Value.MaxPoint.Y)
                {
                    extents[j] = null;
                    continue;
                }

                if (extents[i].Value.MinPoint.X >= extents[j].Value.MinPoint.X && extents[i].Value.MinPoint.Y >= extents[j].Value.MinPoint.Y
                                                                  && extents[i].Value.MaxPoint.X <= extents[j].Value.MaxPoint.X &&
                                                                  extents[i].Value.MaxPoint.Y <= extents[j].Value.MaxPoint.Y)
                {
                    extents[i] = null;
                    break;
                }
            }

            for (var k = 0; k < extents.Count; k++)
            {
                if (!extents[k].HasValue) continue;
                if (Math.Min(extents[k].Value.MaxPoint.X - extents[k].Value.MinPoint.X,
                             extents[k].Value.MaxPoint.Y - extents[k].Value.MinPoint.Y)
                  < minLength)
                {
                    extents[k] = null;
                }
            }

            extents.RemoveAll(item => !item.HasValue);
            return extents;
        }

        /// <summary>
        /// Reports whether a block reference's extension dictionary holds an ACAD_FILTER entry. A
        /// null reference, a missing dictionary or an object that is not a DBDictionary gives
        /// false.
        /// </summary>
        private static bool HasClipFilter(BlockReference blockReference, Transaction transaction)
        {
            if (blockReference == null)
                return false;

            if (blockReference.ExtensionDictionary.IsNull)
                return false;

            var dictionary = transaction.GetObject(blockReference.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
            if (dictionary == null)
                return false;

            // Only the key's presence is checked; the filter's contents are not read.
            return dictionary.Contains("ACAD_FILTER");
        }
        /// <summary>
        /// Only the shorter side is tested against the listed sizes, and the longer side may be
        /// anything. With width 297.5 and height 420.3 the shorter side is 0.5 from 297, so true. A
        /// shorter side of 300 is 3 from the nearest size, so false.
        /// </summary>
        public static bool IsStandardPaperSize(double width, double height, double tolerance = 1)
        {
            return new[] { 210d, 297d, 420d, 594d, 841d }.Any(size => Math.Abs(Math.Min(width, height) - size) <= tolerance);
        }
    }
}
