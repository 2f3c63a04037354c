/*
 * A mutable 3D coordinate with Euclidean distance and component-wise addition. It stands in for
 * Point3d in the block transforms.
 */
using System;
using ZwSoft.ZwCAD.DatabaseServices;
using ZwSoft.ZwCAD.Geometry;

namespace CadTableExport
{
    class Vector3
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public Vector3() : this(0, 0, 0) { }
        public Vector3(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public double DistanceTo(Vector3 other)
        {
            // For example, the distance from (0,0,0) to (3,4,0) is 5.
            return Math.Sqrt((this.X - other.X) * (this.X - other.X) + (this.Y - other.Y) * (this.Y - other.Y) + (this.Z - other.Z) * (this.Z - other.Z));
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        /// <summary>
        /// Prints only X and Y and leaves out Z.
        /// </summary>
        public override string ToString()
        {
            return $"({this.X},{this.Y})";
        }

    }
}
