/*
 * Holds a mutable three-component point used in place of Point3d while points are transformed,
 * with conversions done by ToVector3 and ToPoint3d. Equality compares references, since the class
 * overrides no comparison.
 */
using System;

namespace CadTableExport
{
    public class Vector32
    {
        private double x;
        private double y;
        private double z;

        public double X
        {
            get { return x; }
            set { x = value; }
        }

        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        public double Z
        {
            get { return z; }
            set { z = value; }
        }

        public Vector32() : this(0, 0, 0) { }

        public Vector32(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public double DistanceTo(Vector32 other)
        {
            return Math.Sqrt((this.X - other.X) * (this.X - other.X) + (this.Y - other.Y) * (this.Y - other.Y) + (this.Z - other.Z) * (this.Z - other.Z));
        }

        public static Vector32 operator +(Vector32 left, Vector32 right)
        {
            // Returns a new instance and leaves both operands unchanged.
            return new Vector32(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        public override string ToString()
        {
            // Prints only X and Y, so (3,4,7) appears as "(3,4)".
            return string.Format("({0},{1})", X, Y);
        }
    }
}
