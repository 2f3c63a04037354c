// Stand-in of the CAD host's API (ZwSoft.ZwCAD.Geometry), written from the plug-in's calls.
using System;
using System.Collections.ObjectModel;

namespace ZwSoft.ZwCAD.Geometry
{
    public struct Point3d
    {
        private double x, y, z;

        public Point3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double X => x;

        public double Y => y;

        public double Z => z;

        public static Point3d Origin => new Point3d(0, 0, 0);

        public double DistanceTo(Point3d p) => (this - p).Length;

        public bool IsEqualTo(Point3d p) => DistanceTo(p) <= 1e-10;

        public Point3d TransformBy(Matrix3d m) => new Point3d(
            m[0, 0] * x + m[0, 1] * y + m[0, 2] * z + m[0, 3],
            m[1, 0] * x + m[1, 1] * y + m[1, 2] * z + m[1, 3],
            m[2, 0] * x + m[2, 1] * y + m[2, 2] * z + m[2, 3]);

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Point3d operator -(Point3d a, Vector3d v) => new Point3d(a.x - v.X, a.y - v.Y, a.z - v.Z);

        public static Point3d operator +(Point3d a, Vector3d v) => new Point3d(a.x + v.X, a.y + v.Y, a.z + v.Z);

        public override string ToString() => "(" + x + "," + y + "," + z + ")";
    }

    public struct Vector3d
    {
        private double x, y, z;

        public Vector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double X => x;

        public double Y => y;

        public double Z => z;

        public static Vector3d XAxis => new Vector3d(1, 0, 0);

        public static Vector3d YAxis => new Vector3d(0, 1, 0);

        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(x * x + y * y + z * z);

        public Vector3d MultiplyBy(double f) => new Vector3d(x * f, y * f, z * f);

        public Vector3d GetNormal() => Length == 0 ? this : MultiplyBy(1 / Length);

        public double DotProduct(Vector3d v) => x * v.x + y * v.y + z * v.z;

        public Vector3d CrossProduct(Vector3d v) => new Vector3d(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);

        public Vector3d TransformBy(Matrix3d m) => new Vector3d(
            m[0, 0] * x + m[0, 1] * y + m[0, 2] * z,
            m[1, 0] * x + m[1, 1] * y + m[1, 2] * z,
            m[2, 0] * x + m[2, 1] * y + m[2, 2] * z);

        public static Vector3d operator *(Vector3d v, double f) => v.MultiplyBy(f);

        public static bool operator ==(Vector3d a, Vector3d b) => a.x == b.x && a.y == b.y && a.z == b.z;

        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);

        public override bool Equals(object obj) => obj is Vector3d v && v == this;

        public override int GetHashCode() => (x, y, z).GetHashCode();

        public override string ToString() => "(" + x + "," + y + "," + z + ")";
    }

    public struct Point2d
    {
        private double x, y;

        public Point2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double X => x;

        public double Y => y;

        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.x - b.x, a.y - b.y);

        public override string ToString() => "(" + x + "," + y + ")";
    }

    public struct Vector2d
    {
        private double x, y;

        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double X => x;

        public double Y => y;

        public static Vector2d XAxis => new Vector2d(1, 0);

        public static Vector2d YAxis => new Vector2d(0, 1);

        public double Length => Math.Sqrt(x * x + y * y);

        public Vector2d GetNormal() => Length == 0 ? this : new Vector2d(x / Length, y / Length);

        public double DotProduct(Vector2d v) => x * v.x + y * v.y;
    }

    public struct Scale3d
    {
        private double x, y, z;

        public Scale3d(double factor) : this(factor, factor, factor)
        {
        }

        public Scale3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double X => x;

        public double Y => y;

        public double Z => z;
    }

    /// <summary>
    /// Holds only the X and Y axes; the host's coordinate system also gives an origin and a Z axis,
    /// which this stub does not have.
    /// </summary>
    public struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Vector3d xAxis, Vector3d yAxis)
        {
            Xaxis = xAxis;
            Yaxis = yAxis;
        }

        public Vector3d Xaxis { get; }

        public Vector3d Yaxis { get; }
    }

    // Row-major 4x4 matrix acting on column vectors; default(Matrix3d) is all zeros.
    public struct Matrix3d
    {
        private double[] m;

        private Matrix3d(double[] values)
        {
            m = values;
        }

        public double this[int row, int column] => m == null ? 0 : m[row * 4 + column];

        public static Matrix3d Identity => new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public Vector3d Translation => new Vector3d(this[0, 3], this[1, 3], this[2, 3]);

        public CoordinateSystem3d CoordinateSystem3d => new CoordinateSystem3d(
            new Vector3d(this[0, 0], this[1, 0], this[2, 0]),
            new Vector3d(this[0, 1], this[1, 1], this[2, 1]));

        public static Matrix3d Displacement(Vector3d v) => new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        internal static Matrix3d Scaling(Scale3d s, Point3d center) =>
            Displacement(center - Point3d.Origin)
            * new Matrix3d(new double[] { s.X, 0, 0, 0, 0, s.Y, 0, 0, 0, 0, s.Z, 0, 0, 0, 0, 1 })
            * Displacement(Point3d.Origin - center);

        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d k = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            var r = new Matrix3d(new double[]
            {
                c + k.X * k.X * t, k.X * k.Y * t - k.Z * s, k.X * k.Z * t + k.Y * s, 0,
                k.Y * k.X * t + k.Z * s, c + k.Y * k.Y * t, k.Y * k.Z * t - k.X * s, 0,
                k.Z * k.X * t - k.Y * s, k.Z * k.Y * t + k.X * s, c + k.Z * k.Z * t, 0,
                0, 0, 0, 1
            });
            return Displacement(center - Point3d.Origin) * r * Displacement(Point3d.Origin - center);
        }

        // Arbitrary-axis rule: the plane's X axis is world Y (or Z) crossed with the normal.
        public static Matrix3d PlaneToWorld(Vector3d normal)
        {
            Vector3d n = normal.GetNormal();
            Vector3d ax = (Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? Vector3d.YAxis : Vector3d.ZAxis).CrossProduct(n).GetNormal();
            Vector3d ay = n.CrossProduct(ax).GetNormal();
            return new Matrix3d(new double[] { ax.X, ay.X, n.X, 0, ax.Y, ay.Y, n.Y, 0, ax.Z, ay.Z, n.Z, 0, 0, 0, 0, 1 });
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var r = new double[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        r[i * 4 + j] += a[i, k] * b[k, j];
                    }
                }
            }
            return new Matrix3d(r);
        }

        public Matrix3d Inverse()
        {
            var a = new double[4, 8];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    a[i, j] = this[i, j];
                }
                a[i, i + 4] = 1;
            }
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int i = col + 1; i < 4; i++)
                {
                    if (Math.Abs(a[i, col]) > Math.Abs(a[pivot, col]))
                    {
                        pivot = i;
                    }
                }
                if (Math.Abs(a[pivot, col]) < 1e-300)
                {
                    throw new InvalidOperationException("Matrix is singular.");
                }
                for (int j = 0; j < 8; j++)
                {
                    (a[col, j], a[pivot, j]) = (a[pivot, j], a[col, j]);
                }
                double d = a[col, col];
                for (int j = 0; j < 8; j++)
                {
                    a[col, j] /= d;
                }
                for (int i = 0; i < 4; i++)
                {
                    if (i != col && a[i, col] != 0)
                    {
                        double f = a[i, col];
                        for (int j = 0; j < 8; j++)
                        {
                            a[i, j] -= f * a[col, j];
                        }
                    }
                }
            }
            var r = new double[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    r[i * 4 + j] = a[i, j + 4];
                }
            }
            return new Matrix3d(r);
        }

        public static bool operator ==(Matrix3d a, Matrix3d b)
        {
            for (int i = 0; i < 16; i++)
            {
                if (a[i / 4, i % 4] != b[i / 4, i % 4])
                {
                    return false;
                }
            }
            return true;
        }

        public static bool operator !=(Matrix3d a, Matrix3d b) => !(a == b);

        public override bool Equals(object obj) => obj is Matrix3d other && other == this;

        public override int GetHashCode() => Translation.GetHashCode();
    }

    public class Point3dCollection : Collection<Point3d>
    {
    }

    public class BoundBlock2d
    {
        private readonly Point2d min, max;

        public BoundBlock2d(Point2d point1, Point2d point2)
        {
            min = new Point2d(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y));
            max = new Point2d(Math.Max(point1.X, point2.X), Math.Max(point1.Y, point2.Y));
        }

        public Point2d GetMinimumPoint() => min;

        public Point2d GetMaximumPoint() => max;
    }
}
