// Stand-in for the CAD host's geometry library: points, vectors, 4x4 matrices and small collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.AutoCAD.Geometry
{
    internal static class Tolerance
    {
        /// <summary>
        /// A fixed 1e-10, as in the host's default global tolerance; here IsEqualTo has no overload
        /// that takes a tolerance, while the host's does.
        /// </summary>
        public const double Equal = 1e-10;

        public static string Format(params double[] values)
        {
            return "(" + string.Join(",", values.Select(v => v.ToString(CultureInfo.InvariantCulture))) + ")";
        }
    }

    public struct Point2d
    {
        public Point2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Point2d(double[] xy) : this(xy[0], xy[1]) { }

        public double X { get; }
        public double Y { get; }

        public double[] ToArray() { return new[] { X, Y }; }

        public bool IsEqualTo(Point2d point) { return (this - point).Length <= Tolerance.Equal; }

        public static Vector2d operator -(Point2d a, Point2d b) { return new Vector2d(a.X - b.X, a.Y - b.Y); }

        public static Point2d operator +(Point2d p, Vector2d v) { return new Point2d(p.X + v.X, p.Y + v.Y); }

        public override string ToString() { return Tolerance.Format(X, Y); }
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Vector2d(double[] xy) : this(xy[0], xy[1]) { }

        public double X { get; }
        public double Y { get; }

        public double Length { get { return Math.Sqrt(X * X + Y * Y); } }

        public double[] ToArray() { return new[] { X, Y }; }

        public bool IsZeroLength() { return Length <= Tolerance.Equal; }

        public static Vector2d operator +(Vector2d a, Vector2d b) { return new Vector2d(a.X + b.X, a.Y + b.Y); }

        public override string ToString() { return Tolerance.Format(X, Y); }
    }

    /// <summary>
    /// Has no TransformBy or DistanceTo, both of which the host's Point3d has.
    /// </summary>
    public struct Point3d
    {
        public Point3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz[2]) { }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double[] ToArray() { return new[] { X, Y, Z }; }

        public bool IsEqualTo(Point3d point) { return (this - point).Length <= Tolerance.Equal; }

        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }

        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }

        public override string ToString() { return Tolerance.Format(X, Y, Z); }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3d(double[] xyz) : this(xyz[0], xyz[1], xyz[2]) { }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }

        public double[] ToArray() { return new[] { X, Y, Z }; }

        public bool IsZeroLength() { return Length <= Tolerance.Equal; }

        public bool IsEqualTo(Vector3d vector) { return (this - vector).IsZeroLength(); }

        /// <summary>
        /// The vector transformed by the matrix; the matrix's translation does not move a vector.
        /// </summary>
        public Vector3d TransformBy(Matrix3d leftSide)
        {
            double[] m = leftSide.ToArray();
            return new Vector3d(m[0] * X + m[1] * Y + m[2] * Z, m[4] * X + m[5] * Y + m[6] * Z, m[8] * X + m[9] * Y + m[10] * Z);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }

        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }

        public override string ToString() { return Tolerance.Format(X, Y, Z); }
    }

    /// <summary>
    /// A 4x4 matrix, row by row: element [row, col] is at row * 4 + col, the translation at 3, 7
    /// and 11.
    /// </summary>
    public struct Matrix3d
    {
        /// <summary>
        /// Unlike the host's Matrix3d, this one has no product operator, no Inverse and no
        /// transforms beyond Scaling and Displacement.
        /// </summary>
        private readonly double[] m_data;

        public Matrix3d(double[] data)
        {
            m_data = (double[])data.Clone();
        }

        public static Matrix3d Identity
        {
            get { return new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }); }
        }

        /// <summary>
        /// Scales everything by the factor about the center.
        /// </summary>
        public static Matrix3d Scaling(double scaleAll, Point3d center)
        {
            double t = 1 - scaleAll;
            return new Matrix3d(new double[] { scaleAll, 0, 0, center.X * t, 0, scaleAll, 0, center.Y * t, 0, 0, scaleAll, center.Z * t, 0, 0, 0, 1 });
        }

        public static Matrix3d Displacement(Vector3d v)
        {
            return new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });
        }

        public double[] ToArray()
        {
            return m_data == null ? new double[16] : (double[])m_data.Clone();
        }

        public bool IsEqualTo(Matrix3d matrix)
        {
            return ToArray().Zip(matrix.ToArray(), (a, b) => Math.Abs(a - b)).All(d => d <= Tolerance.Equal);
        }

        public override bool Equals(object obj)
        {
            return obj is Matrix3d other && ToArray().SequenceEqual(other.ToArray());
        }

        public override int GetHashCode()
        {
            return ToArray().Aggregate(0, (hash, value) => hash * 31 + value.GetHashCode());
        }
    }

    /// <summary>
    /// Offers only Add and enumeration; the host's IntegerCollection also has Count, an indexer and
    /// removal.
    /// </summary>
    public sealed class IntegerCollection : IEnumerable<int>
    {
        private readonly List<int> m_items = new List<int>();

        public int Add(int value)
        {
            m_items.Add(value);
            return m_items.Count - 1;
        }

        public IEnumerator<int> GetEnumerator() { return m_items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class Point3dCollection : IEnumerable<Point3d>
    {
        private readonly List<Point3d> m_items = new List<Point3d>();

        public Point3dCollection()
        {
        }

        public Point3dCollection(Point3d[] points)
        {
            m_items.AddRange(points);
        }

        public int Count { get { return m_items.Count; } }

        public Point3d this[int index] { get { return m_items[index]; } }

        public int Add(Point3d value)
        {
            m_items.Add(value);
            return m_items.Count - 1;
        }

        public IEnumerator<Point3d> GetEnumerator() { return m_items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
