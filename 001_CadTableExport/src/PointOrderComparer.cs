using System.Collections;
using System.Collections.Generic;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
    class PointOrderComparer : IComparer
    {
        /// <summary>
        ///  按照部品点坐标排序  y小的优先 相同 x小的优先
        /// </summary>
        public int Compare(object a, object b)
        {
            // Both arguments are expected to be horizontal Lines; any other line makes
            // GetLeftPoint and GetRightPoint return the origin, so such lines sort as if at (0,0).
            Line lineA = a as Line;
            Point3d leftPointA = LineEndpoints.GetLeftPoint(lineA);
            Point3d rightPointA = LineEndpoints.GetRightPoint(lineA);

            Line lineB = b as Line;
            Point3d leftPointB = LineEndpoints.GetLeftPoint(lineB);
            Point3d rightPointB = LineEndpoints.GetRightPoint(lineB);

            //if left points and right points are the same return 0
            if (IntervalClassifier.ClassifyWithUnitLength(leftPointA.X, leftPointB.X) == 0 &&
                IntervalClassifier.ClassifyWithUnitLength(leftPointA.Y, leftPointB.Y) == 0 &&
                IntervalClassifier.ClassifyWithUnitLength(rightPointA.X, rightPointB.X) == 0 &&
                IntervalClassifier.ClassifyWithUnitLength(rightPointA.Y, rightPointB.Y) == 0)
            {
                return 0;
            }

            //if lower, or same height and further left, or same left point and further right (the longer line first), then return -1
            if (IntervalClassifier.ClassifyWithUnitLength(leftPointA.Y, leftPointB.Y) < 0 ||
                (IntervalClassifier.ClassifyWithUnitLength(leftPointA.Y, leftPointB.Y) == 0 && IntervalClassifier.ClassifyWithUnitLength(leftPointA.X, leftPointB.X) < 0) ||
                (IntervalClassifier.ClassifyWithUnitLength(leftPointA.Y, leftPointB.Y) == 0 && IntervalClassifier.ClassifyWithUnitLength(leftPointA.X, leftPointB.X) == 0 && IntervalClassifier.ClassifyWithUnitLength(rightPointA.X, rightPointB.X) > 0))
            {
                return -1;
            }

            //else return 1
            return 1;
        }


    }
}
