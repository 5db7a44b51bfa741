// Stand-in for the CAD host's geometry library: points, vectors, 4x4 matrices and small collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        private const double Tolerance = 1e-10;

        private readonly double m_x;
        private readonly double m_y;

        public Point2d(double x, double y)
        {
            m_x = x;
            m_y = y;
        }

        public Point2d(double[] xy)
        {
            GeometryHelper.CheckLength(xy, 2, nameof(xy));
            m_x = xy[0];
            m_y = xy[1];
        }

        public double X
        {
            get { return m_x; }
        }

        public double Y
        {
            get { return m_y; }
        }

        public double[] ToArray()
        {
            return new double[] { m_x, m_y };
        }

        public bool IsEqualTo(Point2d point)
        {
            double dx = m_x - point.m_x;
            double dy = m_y - point.m_y;
            return Math.Sqrt(dx * dx + dy * dy) <= Tolerance;
        }

        public static Vector2d operator -(Point2d a, Point2d b)
        {
            return new Vector2d(a.m_x - b.m_x, a.m_y - b.m_y);
        }

        public static Point2d operator +(Point2d p, Vector2d v)
        {
            return new Point2d(p.m_x + v.X, p.m_y + v.Y);
        }

        public override string ToString()
        {
            return GeometryHelper.Format(m_x, m_y);
        }
    }

    public struct Vector2d
    {
        private const double Tolerance = 1e-10;

        private readonly double m_x;
        private readonly double m_y;

        public Vector2d(double x, double y)
        {
            m_x = x;
            m_y = y;
        }

        public Vector2d(double[] xy)
        {
            GeometryHelper.CheckLength(xy, 2, nameof(xy));
            m_x = xy[0];
            m_y = xy[1];
        }

        public double X
        {
            get { return m_x; }
        }

        public double Y
        {
            get { return m_y; }
        }

        public double[] ToArray()
        {
            return new double[] { m_x, m_y };
        }

        public bool IsZeroLength()
        {
            return Math.Sqrt(m_x * m_x + m_y * m_y) <= Tolerance;
        }

        public static Vector2d operator +(Vector2d a, Vector2d b)
        {
            return new Vector2d(a.m_x + b.m_x, a.m_y + b.m_y);
        }

        public override string ToString()
        {
            return GeometryHelper.Format(m_x, m_y);
        }
    }

    public struct Point3d
    {
        private const double Tolerance = 1e-10;

        private readonly double m_x;
        private readonly double m_y;
        private readonly double m_z;

        public Point3d(double x, double y, double z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }

        public Point3d(double[] xyz)
        {
            GeometryHelper.CheckLength(xyz, 3, nameof(xyz));
            m_x = xyz[0];
            m_y = xyz[1];
            m_z = xyz[2];
        }

        public double X
        {
            get { return m_x; }
        }

        public double Y
        {
            get { return m_y; }
        }

        public double Z
        {
            get { return m_z; }
        }

        public double[] ToArray()
        {
            return new double[] { m_x, m_y, m_z };
        }

        public bool IsEqualTo(Point3d point)
        {
            return (this - point).Length <= Tolerance;
        }

        public Point3d TransformBy(Matrix3d m)
        {
            double[] d = m.ToArray();
            return new Point3d(
                d[0] * m_x + d[1] * m_y + d[2] * m_z + d[3],
                d[4] * m_x + d[5] * m_y + d[6] * m_z + d[7],
                d[8] * m_x + d[9] * m_y + d[10] * m_z + d[11]);
        }

        public static Vector3d operator -(Point3d a, Point3d b)
        {
            return new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
        }

        public static Point3d operator +(Point3d p, Vector3d v)
        {
            return new Point3d(p.m_x + v.X, p.m_y + v.Y, p.m_z + v.Z);
        }

        public override string ToString()
        {
            return GeometryHelper.Format(m_x, m_y, m_z);
        }
    }

    public struct Vector3d
    {
        private const double Tolerance = 1e-10;

        private readonly double m_x;
        private readonly double m_y;
        private readonly double m_z;

        public Vector3d(double x, double y, double z)
        {
            m_x = x;
            m_y = y;
            m_z = z;
        }

        public Vector3d(double[] xyz)
        {
            GeometryHelper.CheckLength(xyz, 3, nameof(xyz));
            m_x = xyz[0];
            m_y = xyz[1];
            m_z = xyz[2];
        }

        public double X
        {
            get { return m_x; }
        }

        public double Y
        {
            get { return m_y; }
        }

        public double Z
        {
            get { return m_z; }
        }

        public double Length
        {
            get { return Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z); }
        }

        public double[] ToArray()
        {
            return new double[] { m_x, m_y, m_z };
        }

        public bool IsZeroLength()
        {
            return Length <= Tolerance;
        }

        public bool IsEqualTo(Vector3d vector)
        {
            return (this - vector).Length <= Tolerance;
        }

        public Vector3d TransformBy(Matrix3d leftSide)
        {
            double[] d = leftSide.ToArray();
            return new Vector3d(
                d[0] * m_x + d[1] * m_y + d[2] * m_z,
                d[4] * m_x + d[5] * m_y + d[6] * m_z,
                d[8] * m_x + d[9] * m_y + d[10] * m_z);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z);
        }

        public static Vector3d operator -(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
        }

        public override string ToString()
        {
            return GeometryHelper.Format(m_x, m_y, m_z);
        }
    }

    public struct Matrix3d
    {
        private const double Tolerance = 1e-10;

        // Row-major: element [row, col] is m_data[row * 4 + col]. Null (default struct) means all zeros.
        private readonly double[] m_data;

        public Matrix3d(double[] data)
        {
            GeometryHelper.CheckLength(data, 16, nameof(data));
            m_data = (double[])data.Clone();
        }

        public static Matrix3d Identity
        {
            get
            {
                double[] data = new double[16];
                data[0] = 1.0;
                data[5] = 1.0;
                data[10] = 1.0;
                data[15] = 1.0;
                return new Matrix3d(data);
            }
        }

        public static Matrix3d Scaling(double scaleAll, Point3d center)
        {
            double[] data = new double[16];
            data[0] = scaleAll;
            data[5] = scaleAll;
            data[10] = scaleAll;
            data[15] = 1.0;
            data[3] = center.X * (1.0 - scaleAll);
            data[7] = center.Y * (1.0 - scaleAll);
            data[11] = center.Z * (1.0 - scaleAll);
            return new Matrix3d(data);
        }

        public static Matrix3d Displacement(Vector3d v)
        {
            double[] data = Identity.ToArray();
            data[3] = v.X;
            data[7] = v.Y;
            data[11] = v.Z;
            return new Matrix3d(data);
        }

        public double[] ToArray()
        {
            if (m_data == null)
            {
                return new double[16];
            }
            return (double[])m_data.Clone();
        }

        public bool IsEqualTo(Matrix3d matrix)
        {
            double[] a = ToArray();
            double[] b = matrix.ToArray();
            for (int i = 0; i < 16; i++)
            {
                if (Math.Abs(a[i] - b[i]) > Tolerance)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Two matrices are equal when all their elements are.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Matrix3d other && ToArray().AsSpan().SequenceEqual(other.ToArray());
        }

        public override int GetHashCode()
        {
            return ToArray()[3].GetHashCode() ^ ToArray()[7].GetHashCode() ^ ToArray()[11].GetHashCode();
        }
    }

    public sealed class IntegerCollection : IEnumerable<int>
    {
        private readonly List<int> m_items = new List<int>();

        public IntegerCollection()
        {
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public int Add(int value)
        {
            m_items.Add(value);
            return m_items.Count - 1;
        }

        public IEnumerator<int> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class Point3dCollection : IEnumerable<Point3d>
    {
        private readonly List<Point3d> m_items = new List<Point3d>();

        public Point3dCollection()
        {
        }

        public Point3dCollection(Point3d[] points)
        {
            if (points == null)
            {
                throw new ArgumentNullException(nameof(points));
            }
            m_items.AddRange(points);
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public Point3d this[int index]
        {
            get { return m_items[index]; }
        }

        public int Add(Point3d value)
        {
            m_items.Add(value);
            return m_items.Count - 1;
        }

        public IEnumerator<Point3d> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal static class GeometryHelper
    {
        public static void CheckLength(double[] values, int length, string paramName)
        {
            if (values == null)
            {
                throw new ArgumentNullException(paramName);
            }
            if (values.Length != length)
            {
                throw new ArgumentException("Expected " + length + " values.", paramName);
            }
        }

        public static string Format(params double[] values)
        {
            string[] parts = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                parts[i] = values[i].ToString(CultureInfo.InvariantCulture);
            }
            return "(" + string.Join(",", parts) + ")";
        }
    }
}
