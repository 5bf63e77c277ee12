// Stand-in for the CAD host's API: points, vectors, lines and affine matrices, computed for real.
using System;
using System.Globalization;

namespace Multicad.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) : this() { X = x; Y = y; Z = z; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
        public Point3d Add(Vector3d v) { return this + v; }
        public double DistanceTo(Point3d p) { return (p - this).Length; }
        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z); }
        public static Point3d operator -(Point3d p, Vector3d v) { return new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z); }
        public static bool operator ==(Point3d a, Point3d b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Point3d a, Point3d b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Point3d && this == (Point3d)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z); }
        /// <summary>Reads "x,y" or "x,y,z".</summary>
        public static Point3d Parse(string text)
        {
            string[] parts = text.Trim().Trim('(', ')').Split(',');
            double[] c = new double[3];
            for (int i = 0; i < parts.Length && i < 3; i++)
                c[i] = double.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
            if (parts.Length < 2 || parts.Length > 3) throw new FormatException(text);
            return new Point3d(c[0], c[1], c[2]);
        }
    }

    public struct Vector3d
    {
        const double Tolerance = 1e-9;
        public Vector3d(double x, double y, double z) : this() { X = x; Y = y; Z = z; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
        public double LengthSqrd { get { return X * X + Y * Y + Z * Z; } }
        public double Length { get { return Math.Sqrt(LengthSqrd); } }
        public Vector3d CrossProduct(Vector3d v) { return new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X); }
        public double DotProduct(Vector3d v) { return X * v.X + Y * v.Y + Z * v.Z; }
        public Vector3d GetNormal() { double l = Length; return l < Tolerance ? this : this / l; }
        /// <summary>The unit vector turned a quarter left in the XY plane.</summary>
        public Vector3d GetPerpendicularVector()
        {
            Vector3d p = new Vector3d(-Y, X, 0);
            return p.Length < Tolerance ? new Vector3d(0, -Z, Y).GetNormal() : p.GetNormal();
        }
        public Vector3d MultiplyBy(double k) { return this * k; }
        public Vector3d RotateBy(double angle, Vector3d axis) { return Matrix3d.Rotation(angle, axis, new Point3d()).Apply(this); }
        /// <summary>The angle between the two vectors, 0 to pi.</summary>
        public double GetAngleTo(Vector3d v)
        {
            double d = Length * v.Length;
            if (d < Tolerance) return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / d)));
        }
        /// <summary>The angle from this vector to v counter-clockwise about reference, 0 to 2 pi.</summary>
        public double GetAngleTo(Vector3d v, Vector3d reference)
        {
            double angle = GetAngleTo(v);
            if (CrossProduct(v).DotProduct(reference) < 0) angle = 2 * Math.PI - angle;
            return angle;
        }
        public bool IsCodirectionalTo(Vector3d v) { return GetAngleTo(v) < 1e-6; }
        public static Vector3d operator -(Vector3d v) { return new Vector3d(-v.X, -v.Y, -v.Z); }
        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3d operator *(Vector3d v, double k) { return new Vector3d(v.X * k, v.Y * k, v.Z * k); }
        public static Vector3d operator *(double k, Vector3d v) { return v * k; }
        public static Vector3d operator /(Vector3d v, double k) { return new Vector3d(v.X / k, v.Y / k, v.Z / k); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z); }
    }

    public struct Line3d
    {
        public Line3d(Point3d point, Vector3d direction) : this() { Point = point; Direction = direction; }
        public Line3d(Point3d start, Point3d end) : this(start, end - start) { }
        public Point3d Point { get; private set; }
        public Vector3d Direction { get; private set; }
    }

    /// <summary>An affine transform: a 3x3 linear part and a translation.</summary>
    public struct Matrix3d
    {
        double[,] m;
        Vector3d t;

        Matrix3d(double[,] linear, Vector3d translation) { m = linear; t = translation; }

        static double[,] Identity() { return new double[,] { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } }; }

        public static Matrix3d Displacement(Vector3d v) { return new Matrix3d(Identity(), v); }

        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), k = 1 - c;
            double[,] r = {
                { c + u.X * u.X * k, u.X * u.Y * k - u.Z * s, u.X * u.Z * k + u.Y * s },
                { u.Y * u.X * k + u.Z * s, c + u.Y * u.Y * k, u.Y * u.Z * k - u.X * s },
                { u.Z * u.X * k - u.Y * s, u.Z * u.Y * k + u.X * s, c + u.Z * u.Z * k } };
            return AboutPoint(r, center);
        }

        /// <summary>Mirrors in the XY plane across the line (z is kept).</summary>
        public static Matrix3d Mirroring(Line3d line)
        {
            Vector3d d = new Vector3d(line.Direction.X, line.Direction.Y, 0).GetNormal();
            double[,] r = {
                { 2 * d.X * d.X - 1, 2 * d.X * d.Y, 0 },
                { 2 * d.X * d.Y, 2 * d.Y * d.Y - 1, 0 },
                { 0, 0, 1 } };
            return AboutPoint(r, line.Point);
        }

        static Matrix3d AboutPoint(double[,] r, Point3d center)
        {
            Matrix3d linear = new Matrix3d(r, new Vector3d());
            Vector3d moved = linear.Apply(center - new Point3d());
            return new Matrix3d(r, (center - new Point3d()) + -moved);
        }

        public Vector3d Apply(Vector3d v)
        {
            double[,] a = m ?? Identity();
            return new Vector3d(a[0, 0] * v.X + a[0, 1] * v.Y + a[0, 2] * v.Z,
                                a[1, 0] * v.X + a[1, 1] * v.Y + a[1, 2] * v.Z,
                                a[2, 0] * v.X + a[2, 1] * v.Y + a[2, 2] * v.Z);
        }

        public Point3d Apply(Point3d p) { return new Point3d() + Apply(p - new Point3d()) + t; }
    }
}
