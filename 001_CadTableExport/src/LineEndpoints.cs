/*
 * Picks the bottom, top, left or right point of a line from its extents. The line must be close to
 * vertical or horizontal, and a line that fails this test gets the origin instead. The left and
 * right points drive PointOrderComparer, which SortLines applies to order horizontal lines before
 * cells are merged.
 */
using System;
using System.Collections;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
    class LineEndpoints
    {
        /// <summary>
        /// 返回线的最小点
        /// </summary>
        public static Point3d GetBottomPoint(Line line)
        {
            // Only near-vertical lines are accepted, meaning their X extents lie within 1 unit of
            // each other. Any other line returns (0,0,0).
            if (IntervalClassifier.ClassifyWithUnitLength(line.GeometricExtents.MinPoint.X, line.GeometricExtents.MaxPoint.X) != 0)
            {
                return new Point3d(0, 0, 0);
            }
            else
            if (line.GeometricExtents.MinPoint.Y < line.GeometricExtents.MaxPoint.Y)
            {
                // The returned point is an extents corner. For a slightly slanted line it takes X
                // from one end and Y from the other, so it need not be an endpoint.
                return line.GeometricExtents.MinPoint;
            }
            else
            {
                // Reached only when both Y values are equal.
                return line.GeometricExtents.MaxPoint;
            }
        }

        /// <summary>
        /// 返回线的最大点
        /// </summary>
        public static Point3d GetTopPoint(Line line)
        {
            // Uses the same near-vertical test as GetBottomPoint and returns the origin otherwise.
            if (IntervalClassifier.ClassifyWithUnitLength(line.GeometricExtents.MinPoint.X, line.GeometricExtents.MaxPoint.X) != 0)
            {
                return new Point3d(0, 0, 0);
            }
            else
            if (line.GeometricExtents.MinPoint.Y > line.GeometricExtents.MaxPoint.Y)
            {
                return line.GeometricExtents.MinPoint;
            }
            else
            {
                return line.GeometricExtents.MaxPoint;
            }
        }
        /// <summary>
        /// 返回部品的最小点
        /// </summary>
        public static Point3d GetLeftPoint(Line line)
        {
            // Only near-horizontal lines are accepted, meaning their Y extents lie within 1 unit.
            // For example, (10,2)-(0,2.5) passes and returns (0,2). Other lines return the origin,
            // which PointOrderComparer then sorts as if the line sat at (0,0).
            if (IntervalClassifier.ClassifyWithUnitLength(line.GeometricExtents.MinPoint.Y, line.GeometricExtents.MaxPoint.Y) != 0)
            {
                return new Point3d(0, 0, 0);
            }
            else
            if (line.GeometricExtents.MinPoint.X < line.GeometricExtents.MaxPoint.X)
            {
                return line.GeometricExtents.MinPoint;
            }
            else
            {
                return line.GeometricExtents.MaxPoint;
            }
        }

        /// <summary>
        /// 返回部品的最大点
        /// </summary>
        public static Point3d GetRightPoint(Line line)
        {
            // Uses the same near-horizontal test as GetLeftPoint and returns MaxPoint unless
            // MinPoint has the larger X.
            if (IntervalClassifier.ClassifyWithUnitLength(line.GeometricExtents.MinPoint.Y, line.GeometricExtents.MaxPoint.Y) != 0)
            {
                return new Point3d(0, 0, 0);
            }
            else
            if (line.GeometricExtents.MinPoint.X > line.GeometricExtents.MaxPoint.X)
            {
                return line.GeometricExtents.MinPoint;
            }
            else
            {
                return line.GeometricExtents.MaxPoint;
            }
        }
        

        /// <summary>
        /// 按照线的最小点排序
        /// </summary>
        public static ArrayList SortLines(ArrayList lines)
        {
            // Sorts the list it is given and returns that same object rather than a copy.
            lines.Sort(new PointOrderComparer());
            return lines;
        }

    }
}
