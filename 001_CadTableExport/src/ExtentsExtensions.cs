/*
 * Finds the axis-aligned rectangle that frames a block reference's contents and maps it into the
 * reference's coordinates. GetBlockExtents scans the block definition for rectangular polylines,
 * for horizontal and vertical lines that together close a frame, and for nested references,
 * keeping whichever candidate has the largest area. Points are carried as Vector32 while being
 * transformed and as Point3d or Extents3d where the CAD types are needed. Both point transforms
 * apply only a scale plus the quarter turn that GetRotation picks, so a transformed box stays
 * axis-aligned; every Extents3d built here has Z set to 0.
 */
using System;

namespace CadTableExport
{
    public static class ExtentsExtensions
    {
        public static Vector32 ToVector3(this global::ZwSoft.ZwCAD.Geometry.Point3d point)
        {
            return new Vector32(point.X, point.Y, point.Z);
        }

        public static global::ZwSoft.ZwCAD.Geometry.Point3d ToPoint3d(this Vector32 vector)
        {
            return new global::ZwSoft.ZwCAD.Geometry.Point3d(vector.X, vector.Y, vector.Z);
        }

        /// <summary>
        /// Maps both corners through TransformPoint and sorts them again, because a half or quarter
        /// turn can make the old max the new min. Example: box (0,0)-(10,5) with a 180° turn and
        /// origin (20,20) gives (20,20) and (10,15), sorted to (10,15)-(20,20).
        /// </summary>
        public static global::ZwSoft.ZwCAD.DatabaseServices.Extents3d TransformExtents(this global::ZwSoft.ZwCAD.DatabaseServices.Extents3d extents, global::ZwSoft.ZwCAD.DatabaseServices.BlockReference blockReference)
        {
            var first = ToPoint3d(TransformPoint(ToVector3(extents.MinPoint), blockReference));
            var second = ToPoint3d(TransformPoint(ToVector3(extents.MaxPoint), blockReference));
            var min = new global::ZwSoft.ZwCAD.Geometry.Point3d(Math.Min(first.X, second.X), Math.Min(first.Y, second.Y), 0);
            var max = new global::ZwSoft.ZwCAD.Geometry.Point3d(Math.Max(first.X, second.X), Math.Max(first.Y, second.Y), 0);
            return new global::ZwSoft.ZwCAD.DatabaseServices.Extents3d(min, max);
        }

        /// <summary>
        /// Scales each axis by ScaleFactors, turns the result by the quarter turn from GetRotation,
        /// then adds the CompoundObjectTransform translation. The cases act as 0, 90, 180 and 270
        /// degree counterclockwise turns, the angles GetRotation's fallback tests. Example: point
        /// (3,1,0), scale 2, Secondary, origin (10,5,0): scaled (6,2,0) becomes (10-2, 5+6, 0) =
        /// (8,11,0).
        /// </summary>
        public static Vector32 TransformPoint(this Vector32 point, global::ZwSoft.ZwCAD.DatabaseServices.BlockReference blockReference)
        {
            var scale = blockReference.ScaleFactors;
            var rotation = blockReference.GetRotation();
            var origin = new Vector32(blockReference.CompoundObjectTransform.Translation.X, blockReference.CompoundObjectTransform.Translation.Y, blockReference.CompoundObjectTransform.Translation.Z);
            var scaled = new Vector32(point.X * scale.X, point.Y * scale.Y, point.Z * scale.Z);
            switch (rotation)
            {
                case PlotPrecision.Primary:
                    return new Vector32(origin.X + scaled.X, origin.Y + scaled.Y, origin.Z + scaled.Z);
                case PlotPrecision.Secondary:
                    return new Vector32(origin.X - scaled.Y, origin.Y + scaled.X, origin.Z + scaled.Z);
                case PlotPrecision.Tertiary:
                    return new Vector32(origin.X - scaled.X, origin.Y - scaled.Y, origin.Z + scaled.Z);
                case PlotPrecision.Quaternary:
                    return new Vector32(origin.X + scaled.Y, origin.Y - scaled.X, origin.Z + scaled.Z);
                // A rotation outside the four cases throws here, while TransformPointTranslated
                // treats such a value as no turn.
                default:
                    throw new ArgumentOutOfRangeException("Invalid rotation.");
            }
        }

        /// <summary>
        /// Returns the largest rectangle found in the reference's definition, in the reference's
        /// coordinates, or null when there is no definition or no candidate. A candidate must beat
        /// bestArea strictly, so a zero-area box never replaces the starting 0.
        /// </summary>
        public static global::ZwSoft.ZwCAD.DatabaseServices.Extents3d? GetBlockExtents(global::ZwSoft.ZwCAD.DatabaseServices.BlockReference blockReference, global::ZwSoft.ZwCAD.DatabaseServices.Transaction transaction, int depth)
        {
            double bestArea = 0, maxHorizontal = 0, maxVertical = 0;
            global::ZwSoft.ZwCAD.DatabaseServices.Extents3d? bestExtents = null;
            global::ZwSoft.ZwCAD.DatabaseServices.Extents3d extents = default(global::ZwSoft.ZwCAD.DatabaseServices.Extents3d);
            // Borders taken from loose Line entities, by index: 0 left, 1 top, 2 right, 3 bottom.
            // Each stays null until a line in its direction appears.
            Segment[] borders = new Segment[4];
            if (blockReference.BlockTableRecord == global::ZwSoft.ZwCAD.DatabaseServices.ObjectId.Null)
            {
                return null;
            }
            using (var record = transaction.GetObject(blockReference.BlockTableRecord, global::ZwSoft.ZwCAD.DatabaseServices.OpenMode.ForRead, true, true) as global::ZwSoft.ZwCAD.DatabaseServices.BlockTableRecord)
            {
                foreach (global::ZwSoft.ZwCAD.DatabaseServices.ObjectId id in record)
                {
                    // The trailing true arguments let erased objects open as well, which is why
                    // IsErased is checked below.
                    var entity = transaction.GetObject(id, global::ZwSoft.ZwCAD.DatabaseServices.OpenMode.ForRead, true, true);
                    if (entity is global::ZwSoft.ZwCAD.DatabaseServices.Polyline)
                    {
                        var polyline = entity as global::ZwSoft.ZwCAD.DatabaseServices.Polyline;
                        // Four or five vertices qualify: four corners, optionally followed by a
                        // closing vertex on the first corner.
                        if (polyline.Visible && !polyline.IsErased && polyline.NumberOfVertices >= 4 && polyline.NumberOfVertices <= 5)
                        {
                            bool isRectangle = false;
                            int cornerIndex = 0;
                            var corners = new global::ZwSoft.ZwCAD.Geometry.Point3d[] { global::ZwSoft.ZwCAD.Geometry.Point3d.Origin, global::ZwSoft.ZwCAD.Geometry.Point3d.Origin, global::ZwSoft.ZwCAD.Geometry.Point3d.Origin, global::ZwSoft.ZwCAD.Geometry.Point3d.Origin };
                            corners[cornerIndex] = polyline.GetPoint3dAt(0);
                            var vertex = global::ZwSoft.ZwCAD.Geometry.Point3d.Origin;
                            // A vertex less than 1 unit from the current corner in both X and Y
                            // counts as the same corner, so repeated vertices are skipped.
                            for (int i = 1; i < polyline.NumberOfVertices; ++i)
                            {
                                vertex = polyline.GetPoint3dAt(i);
                                if (Math.Abs(vertex.X - corners[cornerIndex].X) >= 1 || Math.Abs(vertex.Y - corners[cornerIndex].Y) >= 1)
                                {
                                    // A step of 1 or more in both X and Y is diagonal, which rules
                                    // out an axis-aligned rectangle.
                                    if (Math.Abs(vertex.X - corners[cornerIndex].X) >= 1 && Math.Abs(vertex.Y - corners[cornerIndex].Y) >= 1)
                                    {
                                        isRectangle = false;
                                        break;
                                    }
                                    else
                                    {
                                        cornerIndex++;
                                        // Wraps back to slot 0 when the closing vertex returns to
                                        // the start. A fifth corner elsewhere is no rectangle.
                                        if (cornerIndex == corners.Length)
                                        {
                                            if (Math.Abs(vertex.X - corners[0].X) >= 1 || Math.Abs(vertex.Y - corners[0].Y) >= 1)
                                            {
                                                isRectangle = false;
                                                break;
                                            }
                                            cornerIndex = 0;
                                        }
                                        corners[cornerIndex] = vertex;
                                    }
                                    // Filling the fourth slot marks a rectangle; a later diagonal
                                    // step or a stray fifth corner clears it again. Example:
                                    // (0,0),(10,0),(10,5),(0,5),(0,0) fills slots 0 to 3, and the
                                    // closing (0,0) wraps to slot 0 with the flag still set.
                                    if (cornerIndex == corners.Length - 1)
                                    {
                                        isRectangle = true;
                                    }
                                }
                            }
                            if (!isRectangle)
                            {
                                continue;
                            }
                            var min = new global::ZwSoft.ZwCAD.Geometry.Point3d(Math.Min(Math.Min(Math.Min(corners[0].X, corners[1].X), corners[2].X), corners[3].X), Math.Min(Math.Min(Math.Min(corners[0].Y, corners[1].Y), corners[2].Y), corners[3].Y), Math.Min(Math.Min(Math.Min(corners[0].Z, corners[1].Z), corners[2].Z), corners[3].Z));
                            var max = new global::ZwSoft.ZwCAD.Geometry.Point3d(Math.Max(Math.Max(Math.Max(corners[0].X, corners[1].X), corners[2].X), corners[3].X), Math.Max(Math.Max(Math.Max(corners[0].Y, corners[1].Y), corners[2].Y), corners[3].Y), Math.Max(Math.Max(Math.Max(corners[0].Z, corners[1].Z), corners[2].Z), corners[3].Z));
                            var minVector = ToVector3(min);
                            var maxVector = ToVector3(max);
                            // Only two opposite corners are transformed, because a quarter turn
                            // keeps the box axis-aligned and the Min/Max below restores their
                            // order. Example: (0,0)-(10,5) with scale 1, no turn and origin
                            // (100,50) gives (100,50)-(110,55), area 50.
                            var transformedMin = TransformPointTranslated(minVector, blockReference);
                            var transformedMax = TransformPointTranslated(maxVector, blockReference);
                            extents = new global::ZwSoft.ZwCAD.DatabaseServices.Extents3d(new global::ZwSoft.ZwCAD.Geometry.Point3d(Math.Min(transformedMin.X, transformedMax.X), Math.Min(transformedMin.Y, transformedMax.Y), 0), new global::ZwSoft.ZwCAD.Geometry.Point3d(Math.Max(transformedMin.X, transformedMax.X), Math.Max(transformedMin.Y, transformedMax.Y), 0));
                            var area = (extents.MaxPoint.X - extents.MinPoint.X) * (extents.MaxPoint.Y - extents.MinPoint.Y);
                            if (area > bestArea)
                            {
                                bestArea = area;
                                bestExtents = extents;
                            }
                        }
                    }
                    else if (entity is global::ZwSoft.ZwCAD.DatabaseServices.Line)
                    {
                        var line = entity as global::ZwSoft.ZwCAD.DatabaseServices.Line;
                        if (line.Visible && !line.IsErased)
                        {
                            var segment = new Segment { Start = TransformPointTranslated(ToVector3(line.StartPoint), blockReference), End = TransformPointTranslated(ToVector3(line.EndPoint), blockReference) };
                            // The X values must match exactly, so only lines that are perfectly
                            // vertical after the transform count; slanted lines match neither
                            // branch.
                            if (segment.Start.X == segment.End.X)
                            {
                                double length = Math.Abs(segment.Start.Y - segment.End.Y);
                                maxVertical = length > maxVertical ? length : maxVertical;
                                // The first vertical line seeds both the left and the right border
                                // as separate objects, because each border's Start and End are
                                // later overwritten in place.
                                if (borders[0] == null)
                                {
                                    borders[0] = new Segment
                                    {
                                        Start = segment.Start,
                                        End = segment.End
                                    };
                                    borders[2] = new Segment
                                    {
                                        Start = segment.Start,
                                        End = segment.End
                                    };
                                }
                                else
                                {
                                    double leftLength = Math.Abs(borders[0].Start.Y - borders[0].End.Y);
                                    double rightLength = Math.Abs(borders[2].Start.Y - borders[2].End.Y);
                                    // A line replaces the left border only when it is at least as
                                    // long and no further right; the right border follows the
                                    // mirror rule. Example: with the left border at x=0 of length
                                    // 10, a line at x=-2 of length 12 replaces it, while one at
                                    // x=-5 of length 8 does not.
                                    if (length >= leftLength && segment.Start.X <= borders[0].Start.X)
                                    {
                                        borders[0].Start = segment.Start;
                                        borders[0].End = segment.End;
                                    }
                                    if (length >= rightLength && segment.Start.X >= borders[2].Start.X)
                                    {
                                        borders[2].Start = segment.Start;
                                        borders[2].End = segment.End;
                                    }
                                }
                            }
                            else if (segment.Start.Y == segment.End.Y)
                            {
                                double length = Math.Abs(segment.Start.X - segment.End.X);
                                maxHorizontal = length > maxHorizontal ? length : maxHorizontal;
                                // Horizontal lines feed the top border (highest Y) and the bottom
                                // border (lowest Y) by the same rules.
                                if (borders[1] == null)
                                {
                                    borders[1] = new Segment
                                    {
                                        Start = segment.Start,
                                        End = segment.End
                                    };
                                    borders[3] = new Segment
                                    {
                                        Start = segment.Start,
                                        End = segment.End
                                    };
                                }
                                else
                                {
                                    double topLength = Math.Abs(borders[1].Start.X - borders[1].End.X);
                                    double bottomLength = Math.Abs(borders[3].Start.X - borders[3].End.X);
                                    if (length >= topLength && segment.Start.Y >= borders[1].Start.Y)
                                    {
                                        borders[1].Start = segment.Start;
                                        borders[1].End = segment.End;
                                    }

                                    if (length >= bottomLength && segment.Start.Y <= borders[3].Start.Y)
                                    {
                                        borders[3].Start = segment.Start;
                                        borders[3].End = segment.End;
                                    }
                                }
                            }
                        }
                    }
                    // Recurses into visible nested references only while depth is 0 to 2.
                    if (depth >= 0 && depth < 3 && entity is global::ZwSoft.ZwCAD.DatabaseServices.BlockReference)
                    {
                        var child = entity as global::ZwSoft.ZwCAD.DatabaseServices.BlockReference;
                        if (child.Visible && !child.IsErased)
                        {
                            // The child's result is already in the child reference's coordinates;
                            // TransformExtents then maps it through this reference before it
                            // competes on area.
                            var childExtents = GetBlockExtents(child, transaction, depth + 1);
                            if (childExtents != null)
                            {
                                childExtents = TransformExtents(childExtents.Value, blockReference);
                                double childArea = (childExtents.Value.MaxPoint.X - childExtents.Value.MinPoint.X) * (childExtents.Value.MaxPoint.Y - childExtents.Value.MinPoint.Y);
                                if (childArea > bestArea)
                                {
                                    bestArea = childArea;
                                    bestExtents = childExtents.Value;
                                }
                            }
                        }
                    }
                }
            }
            // Both counts are positive only when lines of both directions were seen, so all four
            // borders are set. Because && binds tighter than ||, the next test reads: no candidate
            // yet, or the longest lines reach at least the best box's width and height.
            if (maxHorizontal > 0 && maxVertical > 0)
            {
                if (bestExtents == null || maxHorizontal >= Math.Abs(bestExtents.Value.MaxPoint.X - bestExtents.Value.MinPoint.X) && maxVertical >= Math.Abs(bestExtents.Value.MaxPoint.Y - bestExtents.Value.MinPoint.Y))
                {
                    // Frame endpoints in order around the frame: 0 and 1 are the left line's
                    // bottom and top, 2 and 3 the top line's left and right, 4 and 5 the right
                    // line's top and bottom, 6 and 7 the bottom line's right and left.
                    Vector32[] points = new Vector32[] { new Vector32(borders[0].Start.X, Math.Min(borders[0].Start.Y, borders[0].End.Y), 0), new Vector32(borders[0].Start.X, Math.Max(borders[0].Start.Y, borders[0].End.Y), 0), new Vector32(Math.Min(borders[1].Start.X, borders[1].End.X), borders[1].Start.Y, 0), new Vector32(Math.Max(borders[1].Start.X, borders[1].End.X), borders[1].Start.Y, 0), new Vector32(borders[2].Start.X, Math.Max(borders[2].Start.Y, borders[2].End.Y), 0), new Vector32(borders[2].Start.X, Math.Min(borders[2].Start.Y, borders[2].End.Y), 0), new Vector32(Math.Max(borders[3].Start.X, borders[3].End.X), borders[3].Start.Y, 0), new Vector32(Math.Min(borders[3].Start.X, borders[3].End.X), borders[3].Start.Y, 0) };
                    // Checks, with 1 unit of slack, that the lines meet at each corner; for
                    // instance, the top line must start at most 1 to the right of the left line,
                    // and the left line must reach within 1 of the top line.
                    if (points[2].X <= points[1].X + 1 && points[1].Y >= points[2].Y - 1 && points[3].X >= points[4].X - 1 && points[4].Y >= points[3].Y - 1 && points[6].X >= points[5].X - 1 && points[5].Y <= points[6].Y + 1 && points[7].X <= points[0].X + 1 && points[0].Y <= points[7].Y + 1)
                    {
                        // Spans left X and bottom Y to right X and top Y. Example: vertical lines
                        // at x=0 and x=20 from y=0 to 10, with horizontal lines at y=0 and y=10
                        // from x=0 to 20, give (0,0)-(20,10), area 200.
                        extents = new global::ZwSoft.ZwCAD.DatabaseServices.Extents3d(new global::ZwSoft.ZwCAD.Geometry.Point3d(points[0].X, points[7].Y, 0), new global::ZwSoft.ZwCAD.Geometry.Point3d(points[4].X, points[3].Y, 0));
                        double area = (extents.MaxPoint.X - extents.MinPoint.X) * (extents.MaxPoint.Y - extents.MinPoint.Y);
                        if (area > bestArea)
                        {
                            bestArea = area;
                            bestExtents = extents;
                        }
                    }
                }
            }
            return bestExtents;
        }

        /// <summary>
        /// Unlike TransformPoint, the origin here defaults to Position multiplied by ScaleFactors.
        /// It is replaced by the CompoundObjectTransform translation only when that translation is
        /// not zero. Turned results keep only the scaled Z, without the origin's Z.
        /// </summary>
        public static Vector32 TransformPointTranslated(Vector32 point, global::ZwSoft.ZwCAD.DatabaseServices.BlockReference blockReference)
        {
            var scale = blockReference.ScaleFactors;
            var position = ToVector3(blockReference.Position);
            var origin = new Vector32(position.X * scale.X, position.Y * scale.Y, position.Z * scale.Z);
            var rotation = blockReference.GetRotation();
            var transform = blockReference.CompoundObjectTransform;
            var translation = transform != default(global::ZwSoft.ZwCAD.Geometry.Matrix3d) ? transform.Translation : new global::ZwSoft.ZwCAD.Geometry.Vector3d();
            if (translation != default(global::ZwSoft.ZwCAD.Geometry.Vector3d))
            {
                origin = new Vector32(translation.X, translation.Y, translation.Z);
            }
            var scaled = new Vector32(point.X * scale.X, point.Y * scale.Y, point.Z * scale.Z);
            // Example: scale 1, Position (100,50,0), zero translation, Tertiary, point (2,3,0)
            // gives origin (100,50,0) and result (98,47,0).
            var result = scaled + origin;
            if (rotation == PlotPrecision.Secondary)
            {
                result = new Vector32(origin.X - scaled.Y, origin.Y + scaled.X, scaled.Z);
            }
            else if (rotation == PlotPrecision.Tertiary)
            {
                result = new Vector32(origin.X - scaled.X, origin.Y - scaled.Y, scaled.Z);
            }
            else if (rotation == PlotPrecision.Quaternary)
            {
                result = new Vector32(origin.X + scaled.Y, origin.Y - scaled.X, scaled.Z);
            }
            return result;
        }
    }
}
