/*
 * Finds the largest axis-aligned rectangular frame inside a block reference and returns it as
 * extents in the coordinate space around that reference. FindLargestRectangle walks the block
 * definition inside a caller-supplied open Transaction. It drops hidden or ignored-layer entities
 * with IsVisibleOnScreen and IsIgnoredLayer, and tests each polyline with IsAxisAlignedRectangle,
 * which relies on GetUniqueValues. It also tracks the outermost horizontal and vertical lines as a
 * second way to find a frame, and recurses into nested references that pass HasFilterDictionary
 * and IsRightAngleRotated. Each point is mapped through ToWorldPoint, and the candidate with the
 * largest area wins. ExtentsBox is a small holder for a nullable extents value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZwSoft.ZwCAD.ApplicationServices;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.Design;

namespace CadTableExport
{
    /// <summary>
    /// boxオブジェクト関連
    /// </summary>
    internal static class ExtentsHelper
    {
        /// <summary>
        /// ポリラインが外形枠線かどうかを判定します。（ポリラインが矩形かつグローバル座標軸に平行な辺を持つことを外形と判定する）
        /// </summary>
        /// <param name="pol"></param>
        /// <returns></returns>
        internal static bool IsAxisAlignedRectangle(Polyline pol)
        {
            if (pol == null) return false;
            // A segment counts as parallel to an axis when the absolute dot product of its unit
            // vector with that axis exceeds cos(1°), about 0.99985, so edges tilted by up to
            // roughly one degree still pass.
            Double threshold = Math.Cos(1 * Math.PI / 180); // 1度

            int verticesSize = pol.NumberOfVertices;
            // Fewer than four vertices cannot form a rectangle, so a null or short polyline
            // returns false before any geometry is read.
            if (verticesSize < 4)
            {
                return false;
            }

            // Any bulge above 1e-08 means an arc segment, and an arc rules the polyline out.
            for (int i = 0; i < verticesSize; i++)
            {
                if (Math.Abs(pol.GetBulgeAt(i)) > 1e-08)
                {
                    return false;
                }
            }

            List<Double> xValues = new List<Double>();
            List<Double> yValues = new List<Double>();
            for (int i = 0; i < verticesSize; i++)
            {
                Point2d pt = pol.GetPoint2dAt(i);
                xValues.Add(pt.X);
                yValues.Add(pt.Y);
            }

            // Vertex coordinates within 0.1 of each other are merged. A rectangle must leave
            // exactly two distinct X values and two distinct Y values, so any extra corner or step
            // in the outline fails here.
            List<Double> xValuesUnique = GetUniqueValues(xValues, 0.1);
            List<Double> yValuesUnique = GetUniqueValues(yValues, 0.1);
            if (xValuesUnique.Count != 2)
            {
                return false;
            }

            if (yValuesUnique.Count != 2)
            {
                return false;
            }

            // Only segments between consecutive stored vertices are tested. Segments shorter than
            // 0.1 are skipped, so duplicate or near-duplicate vertices do not fail the direction
            // test.
            for (int i = 0; i < verticesSize - 1; i++)
            {
                Point2d pt1 = pol.GetPoint2dAt(i);
                Vector2d vec = pol.GetPoint2dAt(i + 1) - pt1;
                if (vec.Length >= 0.1)
                {
                    Vector2d vecNormalized = vec.GetNormal();
                    bool isParallelToXAxis = Math.Abs(vecNormalized.DotProduct(Vector2d.XAxis)) > threshold;
                    bool isParallelToYAxis = Math.Abs(vecNormalized.DotProduct(Vector2d.YAxis)) > threshold;
                    if ((!isParallelToXAxis) && (!isParallelToYAxis))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        ///  ブロックに拡張データが含まれているかどうかを判別します。
        /// </summary>
        /// <param name="br"></param>
        /// <returns></returns>
        private static bool HasFilterDictionary(BlockReference br, Transaction tr)
        {
            // Returns true only when the reference has an extension dictionary that holds an
            // "ACAD_FILTER" entry. FindLargestRectangle does not descend into nested references
            // for which this is true.
            if (br == null) return false;
            if (br.ExtensionDictionary.IsNull) return false;
            DBDictionary dict = tr.GetObject(br.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
            if (dict == null) return false;
            return dict.Contains("ACAD_FILTER");
        }

        /// <summary>
        /// Sorts the list in place and then clusters the values. A value is kept only when it
        /// differs by more than epsilon from the last kept value, so chains of close values
        /// collapse onto their first member. Example with epsilon 0.1: [10.02, 0, 10, 0.05] sorts
        /// to [0, 0.05, 10, 10.02] and yields [0, 10]. An empty list gives an empty result.
        /// </summary>
        private static List<Double> GetUniqueValues(List<Double> values, Double epsilon)
        {
            List<Double> valuesUnique = new List<Double>();

            if (values.Count == 0)
            {
                return valuesUnique;
            }

            values.Sort();
            Double prev = values[0];
            valuesUnique.Add(prev);

            for (int i = 1; i < values.Count; i++)
            {
                double v = values[i];
                if (Math.Abs(v - prev) > epsilon)
                {
                    prev = v;
                    valuesUnique.Add(prev);
                }
            }

            return valuesUnique;
        }

        /// <summary>
        /// ブロックの回転角が90度の倍数かどうかを判定します。
        /// </summary>
        /// <param name="br"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        public static bool IsRightAngleRotated(BlockReference br, double epsilon = 1e-6)
        {
            // The rotation in radians is converted to degrees, and the double modulo maps negative
            // angles into [0, 360). For example, -90 becomes 270. The 360 test still catches
            // values just below a full turn, such as 359.9999999.
            double deg = br.Rotation * 180.0 / Math.PI;
            deg = ((deg % 360) + 360) % 360;
            return Math.Abs(deg - 0) < epsilon
                || Math.Abs(deg - 90) < epsilon
                || Math.Abs(deg - 180) < epsilon
                || Math.Abs(deg - 270) < epsilon
                || Math.Abs(deg - 360) < epsilon;
        }

        /// <summary>
        /// オブジェクトが表示状態か
        /// </summary>
        /// <param name="hObj"></param>
        /// <param name="tr"></param>
        /// <returns></returns>
        public static bool IsVisibleOnScreen(ObjectId hObj, Transaction tr)
        {
            try
            {
                // A null or erased id counts as not visible. So does a non-entity, an entity whose
                // Visible flag is off, or an entity whose layer is off or frozen.
                if (hObj.IsNull || hObj.IsErased)
                {
                    return false;
                }

                Entity ent = tr.GetObject(hObj, OpenMode.ForRead) as Entity;
                if (ent == null || ent.Visible == false)
                {
                    return false;
                }
                LayerTableRecord layer = (LayerTableRecord)tr.GetObject(ent.LayerId, OpenMode.ForRead);
                if (layer.IsOff || layer.IsFrozen)
                {
                    return false;
                }

                Database db = hObj.Database;
                // The active viewport of the document that owns the object is also checked,
                // because a layer can be frozen in that viewport alone while staying thawed
                // globally.
                ObjectId activeVpId = Application.DocumentManager.GetDocument(db).Editor.ActiveViewportId;

                if (!activeVpId.IsNull)
                {
                    using (Viewport vp = tr.GetObject(activeVpId, OpenMode.ForRead) as Viewport)
                    {
                        if (vp != null)
                        {
                            ObjectIdCollection frozenLayers = vp.GetFrozenLayers();
                            if (frozenLayers != null)
                            {
                                foreach (ObjectId frozenLayerId in frozenLayers)
                                {
                                    if (frozenLayerId == ent.LayerId)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch
            {
                // Any exception during these checks makes the object count as visible, so a failed
                // lookup never hides geometry from the frame search.
                return true;
            }
        }

        /// <summary>
        /// オブジェクトの無視レイヤー判定
        /// </summary>
        /// <param name="hObj"></param>
        /// <param name="tr"></param>
        /// <returns></returns>
        public static bool IsIgnoredLayer(ObjectId hObj, Transaction tr)
        {
            // Null, erased and non-entity ids are treated as ignored, which makes callers skip
            // them.
            if (hObj.IsNull || hObj.IsErased)
                return true;

            Entity ent = tr.GetObject(hObj, OpenMode.ForRead) as Entity;
            if (ent == null)
                return true;

            String entLayer = ent.Layer;

            // The entity's layer name is looked up in the configured IgnoreLayerNames collection
            // through the Config singleton. A null collection means no layer is ignored.
            if (Singleton<Config>.Instance.IgnoreLayerNames != null && Singleton<Config>.Instance.IgnoreLayerNames.Contains(entLayer))
                return true;

            return false;
        }

        /// <summary>
        /// ブロックの枠補正
        /// </summary>
        /// <param name="br"></param>
        /// <param name="tr"></param>
        /// <returns></returns>
        internal static Extents3d? FindLargestRectangle(BlockReference br, Transaction tr, int depth)
        {
            // maxArea and ret hold the best candidate so far. Polylines, nested references and the
            // line-built frame compete on area, and a later candidate replaces the current one
            // only with a strictly larger area.
            Double maxArea = 0;
            Extents3d? ret = null;

            // preMaxLengthX and preMaxLengthY hold the longest horizontal and vertical line
            // lengths. Slots 0 and 2 of lineMaxLength keep the leftmost and rightmost long
            // vertical lines. Slots 1 and 3 keep the topmost and bottommost long horizontal lines.
            Double preMaxLengthX = 0;
            Double preMaxLengthY = 0;
            SegmentBounds[] lineMaxLength = new SegmentBounds[4];

            if (br.BlockTableRecord == ObjectId.Null)
                return null;

            using (BlockTableRecord btr = tr.GetObject(br.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                foreach (ObjectId hEntity in btr)
                {
                    // The definition is opened including erased objects. Entities are then
                    // reopened and skipped when hidden, erased, on an ignored layer or not visible
                    // on screen.
                    DBObject obj = tr.GetObject(hEntity, OpenMode.ForRead, true, true); //削除オブジェクトも取る
                    if (obj != null)
                    {
                        if (obj is Entity)
                        {
                            Entity entity = tr.GetObject(hEntity, OpenMode.ForRead) as Entity;
                            if (entity == null || entity.Visible == false || entity.IsErased || IsIgnoredLayer(hEntity, tr) || !IsVisibleOnScreen(hEntity, tr))
                            {
                                continue;
                            }
                        }
                    }

                    if (obj is Polyline)
                    {
                        Polyline pline = obj as Polyline;
                        if (pline.Visible && pline.IsErased == false && IsAxisAlignedRectangle(pline))
                        {
                            // Walks the vertices and records a new corner only when a vertex lies
                            // 1 unit or more from the last corner and still shares its X or Y
                            // within 1 unit. A vertex that shares neither coordinate rejects the
                            // polyline. Example: (0,0),(10,0),(10,5),(0,5) fills corners 0 to 3
                            // and sets is4Vertices. A closing vertex that repeats (0,0) wraps the
                            // index back to 0, and is4Vertices stays true.
                            bool is4Vertices = false;
                            int ptIndex = 0;
                            Point3d[] boundingPoints = new Point3d[4] { Point3d.Origin, Point3d.Origin, Point3d.Origin, Point3d.Origin };
                            boundingPoints[0] = pline.GetPoint3dAt(0);
                            Point3d boundingPoint = Point3d.Origin;
                            for (int i = 1; i < pline.NumberOfVertices; i++)
                            {
                                boundingPoint = pline.GetPoint3dAt(i);
                                if (!((Math.Abs(boundingPoint.X - boundingPoints[ptIndex].X) < 1) && (Math.Abs(boundingPoint.Y - boundingPoints[ptIndex].Y) < 1)))
                                {
                                    if ((Math.Abs(boundingPoint.X - boundingPoints[ptIndex].X) < 1) || (Math.Abs(boundingPoint.Y - boundingPoints[ptIndex].Y) < 1))
                                    {
                                        ptIndex++;
                                        if (ptIndex == boundingPoints.Length)
                                        {
                                            ptIndex = 0;
                                        }
                                        boundingPoints[ptIndex] = boundingPoint;

                                        if (ptIndex == boundingPoints.Length - 1)
                                        {
                                            is4Vertices = true;
                                        }
                                    }
                                    else
                                    {
                                        is4Vertices = false;
                                        break;
                                    }
                                }
                            }
                            if (!is4Vertices)
                            {
                                continue;
                            }
                            // The four corners are reduced to a min and max point. Both are mapped
                            // into the reference's coordinates, and the pair is re-sorted, because
                            // a quarter turn can swap which corner is the minimum. Z is set to 0
                            // in the resulting extents.
                            Point3d minPoint = new Point3d(Math.Min(Math.Min(Math.Min(boundingPoints[0].X, boundingPoints[1].X), boundingPoints[2].X), boundingPoints[3].X), Math.Min(Math.Min(Math.Min(boundingPoints[0].Y, boundingPoints[1].Y), boundingPoints[2].Y), boundingPoints[3].Y), Math.Min(Math.Min(Math.Min(boundingPoints[0].Z, boundingPoints[1].Z), boundingPoints[2].Z), boundingPoints[3].Z));
                            Point3d maxPoint = new Point3d(Math.Max(Math.Max(Math.Max(boundingPoints[0].X, boundingPoints[1].X), boundingPoints[2].X), boundingPoints[3].X), Math.Max(Math.Max(Math.Max(boundingPoints[0].Y, boundingPoints[1].Y), boundingPoints[2].Y), boundingPoints[3].Y), Math.Max(Math.Max(Math.Max(boundingPoints[0].Z, boundingPoints[1].Z), boundingPoints[2].Z), boundingPoints[3].Z));

                            Vector3 minVector = Point3dExtensions.ToVector3(minPoint);
                            Vector3 maxVector = Point3dExtensions.ToVector3(maxPoint);

                            Vector3 transformedMin = ToWorldPoint(minVector, br);
                            Vector3 transformedMax = ToWorldPoint(maxVector, br);

                            Extents3d extents = new Extents3d(new Point3d(Math.Min(transformedMin.X, transformedMax.X), Math.Min(transformedMin.Y, transformedMax.Y), 0), new Point3d(Math.Max(transformedMin.X, transformedMax.X), Math.Max(transformedMin.Y, transformedMax.Y), 0));
                            Double area = (extents.MaxPoint.X - extents.MinPoint.X) * (extents.MaxPoint.Y - extents.MinPoint.Y);
                            if (area > maxArea)
                            {
                                maxArea = area;
                                ret = extents;
                            }
                        }
                    }
                    else if (obj is Line)
                    {
                        Line ln = obj as Line;
                        if (ln.Visible && ln.IsErased == false)
                        {
                            SegmentBounds line = new SegmentBounds();
                            line.MinPoint = ToWorldPoint(Point3dExtensions.ToVector3(ln.StartPoint), br);
                            line.MaxPoint = ToWorldPoint(Point3dExtensions.ToVector3(ln.EndPoint), br);
                            // Transformed end points are compared with exact equality, so only
                            // lines that come out exactly vertical or exactly horizontal after
                            // ToWorldPoint are tracked.
                            if (line.MinPoint.X == line.MaxPoint.X)
                            {
                                Double verticalLength = Math.Abs(line.MinPoint.Y - line.MaxPoint.Y);
                                preMaxLengthY = (verticalLength > preMaxLengthY) ? verticalLength : preMaxLengthY;
                                // The first vertical line seeds both the left and the right slot.
                                // A later line replaces the left slot only if it is at least as
                                // long and at least as far left. The right slot follows the same
                                // rule toward larger X.
                                if (lineMaxLength[0] == null)
                                {
                                    lineMaxLength[0] = new SegmentBounds() { MinPoint = line.MinPoint, MaxPoint = line.MaxPoint };
                                    lineMaxLength[2] = new SegmentBounds() { MinPoint = line.MinPoint, MaxPoint = line.MaxPoint };
                                }
                                else
                                {
                                    Double lengthTmpUpLeft = Math.Abs(lineMaxLength[0].MinPoint.Y - lineMaxLength[0].MaxPoint.Y);
                                    Double lengthTmpDownRight = Math.Abs(lineMaxLength[2].MinPoint.Y - lineMaxLength[2].MaxPoint.Y);
                                    if (verticalLength >= lengthTmpUpLeft)
                                    {
                                        if (line.MinPoint.X <= lineMaxLength[0].MinPoint.X)
                                        {
                                            lineMaxLength[0].MinPoint = line.MinPoint;
                                            lineMaxLength[0].MaxPoint = line.MaxPoint;
                                        }
                                    }
                                    if (verticalLength >= lengthTmpDownRight)
                                    {
                                        if (line.MinPoint.X >= lineMaxLength[2].MinPoint.X)
                                        {
                                            lineMaxLength[2].MinPoint = line.MinPoint;
                                            lineMaxLength[2].MaxPoint = line.MaxPoint;
                                        }
                                    }
                                }
                            }
                            else if (line.MinPoint.Y == line.MaxPoint.Y)
                            {
                                Double horizontalLength = Math.Abs(line.MinPoint.X - line.MaxPoint.X);
                                preMaxLengthX = (horizontalLength > preMaxLengthX) ? horizontalLength : preMaxLengthX;
                                // Horizontal lines follow the same scheme. Slot 1 takes at least
                                // as long lines at the same or higher Y, and slot 3 takes at least
                                // as long lines at the same or lower Y.
                                if (lineMaxLength[1] == null)
                                {
                                    lineMaxLength[1] = new SegmentBounds() { MinPoint = line.MinPoint, MaxPoint = line.MaxPoint };
                                    lineMaxLength[3] = new SegmentBounds() { MinPoint = line.MinPoint, MaxPoint = line.MaxPoint };
                                }
                                else
                                {
                                    Double lengthTmpUpRight = Math.Abs(lineMaxLength[1].MinPoint.X - lineMaxLength[1].MaxPoint.X);
                                    Double lengthTmpDownLeft = Math.Abs(lineMaxLength[3].MinPoint.X - lineMaxLength[3].MaxPoint.X);
                                    if (horizontalLength >= lengthTmpUpRight)
                                    {
                                        if (line.MinPoint.Y >= lineMaxLength[1].MinPoint.Y)
                                        {
                                            lineMaxLength[1].MinPoint = line.MinPoint;
                                            lineMaxLength[1].MaxPoint = line.MaxPoint;
                                        }
                                    }
                                    if (horizontalLength >= lengthTmpDownLeft)
                                    {
                                        if (line.MinPoint.Y <= lineMaxLength[3].MinPoint.Y)
                                        {
                                            lineMaxLength[3].MinPoint = line.MinPoint;
                                            lineMaxLength[3].MaxPoint = line.MaxPoint;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Nested references are searched only while 0 <= depth < 3. A top-level call
                    // with depth 0 therefore reaches references three levels down. A nested
                    // reference must be visible, not erased, free of the filter entry, and rotated
                    // by a multiple of 90 degrees.
                    if (3 > depth && 0 <= depth && obj is BlockReference)
                    {
                        BlockReference br2 = obj as BlockReference;
                        if (br2.Visible && br2.IsErased == false && false == HasFilterDictionary(br2, tr) && IsRightAngleRotated(br2))
                        {
                            Extents3d? extents = FindLargestRectangle(br2, tr, depth + 1);
                            if (extents != null)
                            {
                                // The child's result is in the nested reference's space, so it is
                                // passed through TransformExtents with the current reference
                                // before its area is compared.
                                extents = Point3dExtensions.TransformExtents(extents.Value, br);
                                Double area = (extents.Value.MaxPoint.X - extents.Value.MinPoint.X) * (extents.Value.MaxPoint.Y - extents.Value.MinPoint.Y);
                                if (area > maxArea)
                                {
                                    maxArea = area;
                                    ret = extents;
                                }
                            }
                        }
                    }
                }
            }

            // The line-built frame is tried only when at least one horizontal line and one
            // vertical line were seen. It is also tried only when no rectangle was found yet, or
            // when the longest lines span at least the current best width and height.
            if (preMaxLengthX > 0 && preMaxLengthY > 0)
            {
                if (!ret.HasValue || (((preMaxLengthX >= Math.Abs(ret.Value.MaxPoint.X - ret.Value.MinPoint.X))) && (preMaxLengthY >= Math.Abs(ret.Value.MaxPoint.Y - ret.Value.MinPoint.Y))))
                {
                    // Lists the eight end points in order around the outline: the left line from
                    // bottom to top, the top line from left to right, the right line from top to
                    // bottom, then the bottom line from right to left.
                    Vector3[] table = new Vector3[]{
                    new Vector3(lineMaxLength[0].MinPoint.X, Math.Min(lineMaxLength[0].MinPoint.Y, lineMaxLength[0].MaxPoint.Y), 0),
                    new Vector3(lineMaxLength[0].MinPoint.X, Math.Max(lineMaxLength[0].MinPoint.Y, lineMaxLength[0].MaxPoint.Y), 0),

                    new Vector3(Math.Min(lineMaxLength[1].MinPoint.X, lineMaxLength[1].MaxPoint.X), lineMaxLength[1].MinPoint.Y, 0),
                    new Vector3(Math.Max(lineMaxLength[1].MinPoint.X, lineMaxLength[1].MaxPoint.X), lineMaxLength[1].MinPoint.Y, 0),

                    new Vector3(lineMaxLength[2].MinPoint.X, Math.Max(lineMaxLength[2].MinPoint.Y, lineMaxLength[2].MaxPoint.Y),0),
                    new Vector3(lineMaxLength[2].MinPoint.X, Math.Min(lineMaxLength[2].MinPoint.Y, lineMaxLength[2].MaxPoint.Y),0),

                    new Vector3(Math.Max(lineMaxLength[3].MinPoint.X, lineMaxLength[3].MaxPoint.X), lineMaxLength[3].MinPoint.Y, 0),
                    new Vector3(Math.Min(lineMaxLength[3].MinPoint.X, lineMaxLength[3].MaxPoint.X), lineMaxLength[3].MinPoint.Y, 0)
                };

                    // Each pair of adjacent lines must meet at a corner within a 1 unit tolerance.
                    // Example: a left line at x=0 from y 0 to 10, a top line at y=10 from x 0 to
                    // 20, a right line at x=20, and a bottom line at y=0 pass the check. They give
                    // extents from (0,0) to (20,10), with area 200.
                    if (table[2].X <= table[1].X + 1 && table[1].Y >= table[2].Y - 1 &&
                        table[3].X >= table[4].X - 1 && table[4].Y >= table[3].Y - 1 &&
                        table[6].X >= table[5].X - 1 && table[5].Y <= table[6].Y + 1 &&
                        table[7].X <= table[0].X + 1 && table[0].Y <= table[7].Y + 1)
                    {
                        Extents3d extents = new Extents3d(new Point3d(table[0].X, table[7].Y, 0), new Point3d(table[4].X, table[3].Y, 0));
                        Double area = (extents.MaxPoint.X - extents.MinPoint.X) * (extents.MaxPoint.Y - extents.MinPoint.Y);
                        if (area > maxArea)
                        {
                            maxArea = area;
                            ret = extents;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// ブロックの親データにおけるブロックの座標変換
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="br"></param>
        /// <returns></returns>
        public static Vector3 ToWorldPoint(Vector3 pt, BlockReference br)
        {
            // The default origin is the insertion point multiplied componentwise by the scale
            // factors. When the compound object transform has a non-zero translation, that
            // translation is used as the origin instead.
            Scale3d brScale = br.ScaleFactors;
            Vector3 pos = Point3dExtensions.ToVector3(br.Position);
            Vector3 origin = new Vector3(pos.X * brScale.X, pos.Y * brScale.Y, pos.Z * brScale.Z);

            PlotVariant spinDir = BlockReferenceExtensions.GetQuarterTurn(br);
            Matrix3d mat = br.CompoundObjectTransform;
            Vector3d compoundTranslation = (mat != default(Matrix3d)) ? mat.Translation : default(Vector3d);

            if (compoundTranslation != default(Vector3d))
            {
                origin = new Vector3(compoundTranslation.X, compoundTranslation.Y, compoundTranslation.Z);
            }

            // The point is scaled by the reference's scale factors and then placed according to
            // the quarter-turn value returned by GetQuarterTurn. Example: for Extended, scaled
            // (2,1) with origin (10,10) gives (9,12), a 90 degree counterclockwise turn. In the
            // three turned cases, Z is the scaled Z without the origin's Z added. Any other
            // quarter-turn value falls through to plain translation.
            Vector3 scaled = new Vector3(pt.X * brScale.X, pt.Y * brScale.Y, pt.Z * brScale.Z);
            Vector3 result = scaled + origin;
            if (spinDir == PlotVariant.Extended)
            {
                result = new Vector3(origin.X - scaled.Y, origin.Y + scaled.X, scaled.Z);
            }
            else if (spinDir == PlotVariant.Compact)
            {
                result = new Vector3(origin.X - scaled.X, origin.Y - scaled.Y, scaled.Z);
            }
            else if (spinDir == PlotVariant.Expanded)
            {
                result = new Vector3(origin.X + scaled.Y, origin.Y - scaled.X, scaled.Z);
            }

            return result;
        }
    }

    /// <summary>
    /// Mutable holder for a nullable Extents3d. A null value stands for no extents, and the
    /// constructor stores its argument without checks.
    /// </summary>
    public class ExtentsBox
    {
        private Nullable<Extents3d> extents;
        public Nullable<Extents3d> Extents
        {
            get
            {
                return extents;
            }
            set
            {
                extents = value;
            }
        }
        public ExtentsBox(Nullable<Extents3d> extents)
        {
            this.extents = extents;
        }

    }
}
