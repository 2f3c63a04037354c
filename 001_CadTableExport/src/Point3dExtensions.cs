/*
 * Converts coordinates between Point3d and the local Vector3 class and maps block-local points and
 * extents into drawing coordinates. Each point is scaled by the block's scale factors, turned by
 * the quarter turn from GetQuarterTurn, and shifted by the translation of CompoundObjectTransform.
 */
using System;
using System.Linq;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
    internal static class Point3dExtensions
    {
        /// <summary>
        ///  Point3d to Vector3
        /// </summary>
        public static Vector3 ToVector3(this Point3d point3D)
        {
            return new Vector3(point3D.X, point3D.Y, point3D.Z);
        }


        /// <summary>
        /// Vector3 to Point3d
        /// </summary>
        public static Point3d ToPoint3d(this Vector3 point)
        {
            return new Point3d(point.X, point.Y, point.Z);
        }

        /// <summary>
        /// 计算值
        /// </summary>
        public static Point3d ScaleFrom(this Point3d point3d, Point3d minPoint, Scale3d scale3D)
        {
            // Subtracts minPoint and divides each axis by its scale. For example, (12,8,0) with
            // minimum (2,3,0) and scale (2,5,1) gives (5,1,0). A zero scale component yields
            // infinity or NaN.
            return new Point3d((point3d.X - minPoint.X) / scale3D.X, (point3d.Y - minPoint.Y) / scale3D.Y,
                              (point3d.Z - minPoint.Z) / scale3D.Z);
        }


        /// <summary>
        /// 获取部品坐标
        /// </summary>
        public static Extents3d TransformExtents(this Extents3d extents3d, BlockReference blockReference)
        {
            var minPoint = ToPoint3d(TransformPoint(ToVector3(extents3d.MinPoint), blockReference));
            var maxPoint = ToPoint3d(TransformPoint(ToVector3(extents3d.MaxPoint), blockReference));

            // Rotation can swap which corner is smaller, so the minimum and maximum are taken
            // again. Z is set to 0.
            var min = new Point3d(Math.Min(minPoint.X, maxPoint.X), Math.Min(minPoint.Y, maxPoint.Y), 0);
            var max = new Point3d(Math.Max(minPoint.X, maxPoint.X), Math.Max(minPoint.Y, maxPoint.Y), 0);

            return new Extents3d(min, max);
        }

        /// <summary>
        /// 部品坐标转换成实际坐标
        /// </summary>
        public static Vector3 TransformPoint(this Vector3 point, BlockReference blockReference)
        {
            var scale = blockReference.ScaleFactors;
            Vector3 position = ToVector3(blockReference.Position);
            Vector3 deviation = new Vector3(position.X * scale.X, position.Y * scale.Y, position.Z * scale.Z);
            PlotVariant roAngle = blockReference.GetQuarterTurn();
            var matrix3D = blockReference.CompoundObjectTransform;
            // Replaces the position-based offset with the block's translation, which is the offset
            // actually added below.
            deviation = new Vector3(matrix3D.Translation.X, matrix3D.Translation.Y, matrix3D.Translation.Z);

            var scaled = new Vector3(point.X * scale.X, point.Y * scale.Y, point.Z * scale.Z); 
            // Extended turns (x,y) into (-y,x), Compact into (-x,-y) and Expanded into (y,-x). For
            // example, (2,1) with scale 1, Extended and translation (10,10) gives (9,12). Any
            // other PlotVariant value throws.
            switch (roAngle)
            {
                case PlotVariant.Standard:
                    return new Vector3(deviation.X + scaled.X, deviation.Y + scaled.Y, deviation.Z + scaled.Z);
                case PlotVariant.Extended:
                    return new Vector3(deviation.X - scaled.Y, deviation.Y + scaled.X, deviation.Z + scaled.Z);
                case PlotVariant.Compact:
                    return new Vector3(deviation.X - scaled.X, deviation.Y - scaled.Y, deviation.Z + scaled.Z);
                case PlotVariant.Expanded:
                    return new Vector3(deviation.X + scaled.Y, deviation.Y - scaled.X, deviation.Z + scaled.Z);
                default:
                    throw new ArgumentOutOfRangeException("Invalid rotation.");
            }
        }
        

    }
}
