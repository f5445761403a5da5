// Stand-in for RhinoCommon, written for this project: covers only what the AlnoVio plug-in calls.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    /// <summary>
    /// Defines value types for 2D and 3D points and vectors, lines, intervals, boxes, 4x4
    /// transforms and planes, and the arithmetic between them. Point minus point gives a vector,
    /// vector times vector is the dot product, and single-precision points and vectors widen
    /// implicitly to double. BoundingBox starts invalid and takes its first union as its whole
    /// extent. Plane builds unit axes from two directions by cross products.
    /// </summary>
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public double DistanceTo(Point2d other) => (this - other).Length;
        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Point2d operator +(Point2d p, Vector2d v) => new Point2d(p.X + v.X, p.Y + v.Y);
        public static Point2d operator -(Point2d p, Vector2d v) => new Point2d(p.X - v.X, p.Y - v.Y);
    }

    public struct Vector2d
    {
        public Vector2d(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Length => Math.Sqrt(X * X + Y * Y);
        /// <summary>Scales to unit length; false (unchanged) for a zero vector.</summary>
        public bool Unitize()
        {
            double l = Length;
            if (!(l > 0) || double.IsInfinity(l)) return false;
            X /= l; Y /= l;
            return true;
        }
        public static Vector2d operator *(Vector2d v, double s) => new Vector2d(v.X * s, v.Y * s);
    }

    public struct Point3d
    {
        internal const double UnsetValue = -1.23432101234321e+308;
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Point3f p) : this(p.X, p.Y, p.Z) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(UnsetValue, UnsetValue, UnsetValue);
        public double DistanceTo(Point3d other) => Math.Sqrt(DistanceToSquared(other));
        public double DistanceToSquared(Point3d other)
        {
            double dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
            return dx * dx + dy * dy + dz * dz;
        }
        /// <summary>Applies a 4x4 transform (with homogeneous divide) to this point.</summary>
        public void Transform(Transform xf)
        {
            double x = X, y = Y, z = Z;
            double w = xf.M30 * x + xf.M31 * y + xf.M32 * z + xf.M33;
            if (w == 0) w = 1;
            X = (xf.M00 * x + xf.M01 * y + xf.M02 * z + xf.M03) / w;
            Y = (xf.M10 * x + xf.M11 * y + xf.M12 * z + xf.M13) / w;
            Z = (xf.M20 * x + xf.M21 * y + xf.M22 * z + xf.M23) / w;
        }
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator /(Point3d p, double s) => new Point3d(p.X / s, p.Y / s, p.Z / s);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    /// <summary>Single-precision point, as stored in mesh vertex lists.</summary>
    public struct Point3f
    {
        public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);
    }

    /// <summary>Homogeneous point (X, Y, Z, W).</summary>
    public struct Point4d
    {
        public Point4d(double x, double y, double z, double w) { X = x; Y = y; Z = z; W = w; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double W { get; set; }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(Vector3f v) : this(v.X, v.Y, v.Z) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        /// <summary>True when no component is unset, NaN or infinite.</summary>
        public bool IsValid => Ok(X) && Ok(Y) && Ok(Z);
        private static bool Ok(double d) => d != Point3d.UnsetValue && !double.IsNaN(d) && !double.IsInfinity(d);
        /// <summary>Scales to unit length; false (unchanged) for a zero or invalid vector.</summary>
        public bool Unitize()
        {
            double l = Length;
            if (!(l > 0) || !IsValid || double.IsInfinity(l)) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
        /// <summary>Dot product.</summary>
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d operator *(Vector3d v, double s) => new Vector3d(v.X * s, v.Y * s, v.Z * s);
        public static Vector3d operator *(double s, Vector3d v) => v * s;
        public static Vector3d operator /(Vector3d v, double s) => new Vector3d(v.X / s, v.Y / s, v.Z / s);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    /// <summary>Single-precision vector, as stored in mesh normal lists.</summary>
    public struct Vector3f
    {
        public Vector3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public static implicit operator Vector3d(Vector3f v) => new Vector3d(v.X, v.Y, v.Z);
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Point3d From { get; set; }
        public Point3d To { get; set; }
        public double Length => From.DistanceTo(To);
    }

    public struct Interval
    {
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        public double T0 { get; set; }
        public double T1 { get; set; }
        /// <summary>T1 - T0 (negative for a decreasing interval).</summary>
        public double Length => T1 - T0;
        /// <summary>Parameter at a normalized position (0 = T0, 1 = T1).</summary>
        public double ParameterAt(double normalizedParameter) => T0 + normalizedParameter * (T1 - T0);
    }

    public struct BoundingBox
    {
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public Point3d Min { get; set; }
        public Point3d Max { get; set; }
        /// <summary>An invalid box (Min greater than Max) that any union replaces.</summary>
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public bool IsValid => Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z
            && (Max - Min).IsValid && (Min - Point3d.Origin).IsValid;
        public Vector3d Diagonal => Max - Min;
        public void Union(Point3d p)
        {
            if (!IsValid) { Min = p; Max = p; return; }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }
        public void Union(BoundingBox other)
        {
            if (!other.IsValid) return;
            if (!IsValid) { this = other; return; }
            Union(other.Min); Union(other.Max);
        }
        /// <summary>Grows the box by amount on every side.</summary>
        public void Inflate(double amount)
        {
            if (!IsValid) return;
            var d = new Vector3d(amount, amount, amount);
            Min -= d; Max += d;
        }
    }

    /// <summary>4x4 matrix applied to column vectors (row r, column c is Mrc).</summary>
    public struct Transform
    {
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;
        public static Transform Identity => new Transform { M00 = 1, M11 = 1, M22 = 1, M33 = 1 };
    }

    public struct Plane
    {
        /// <summary>Plane through origin; X along xDirection, Y made orthogonal to it within the span of both.</summary>
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            var x = xDirection; x.Unitize();
            var z = Vector3d.CrossProduct(x, yDirection); z.Unitize();
            var y = Vector3d.CrossProduct(z, x); y.Unitize();
            Origin = origin; XAxis = x; YAxis = y; ZAxis = z;
        }
        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }
        public Vector3d Normal => ZAxis;
        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
        /// <summary>Rotates the plane by angle (radians) about axis through centerOfRotation.</summary>
        public bool Rotate(double angle, Vector3d axis, Point3d centerOfRotation)
        {
            if (!axis.Unitize()) return false;
            Vector3d R(Vector3d v) => v * Math.Cos(angle) + Vector3d.CrossProduct(axis, v) * Math.Sin(angle)
                + axis * ((axis * v) * (1 - Math.Cos(angle)));
            Origin = centerOfRotation + R(Origin - centerOfRotation);
            XAxis = R(XAxis); YAxis = R(YAxis); ZAxis = R(ZAxis);
            return true;
        }
    }
}
