// Stand-in for RhinoCommon, written for this project: covers only what the AlnoVio plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>
    /// NURBS curve with homogeneous control points and Rhino's knot vector of
    /// pointCount + degree - 1 knots (no superfluous end knots). Evaluated by rational de Boor.
    /// </summary>
    public class NurbsCurve : Curve
    {
        /// <summary>
        /// Holds a NURBS curve as homogeneous control points in _cv and a knot array _k that leaves
        /// out one knot at each end, and the point and knot lists edit both arrays in place.
        /// PointAt and DerivativeAt share one evaluation that builds the degree's basis values on
        /// the span holding t and divides the weighted sums by the summed weight. A BezierCurve of
        /// n points turns into such a curve of degree n - 1, with n - 1 knots at 0 and n - 1 at 1.
        /// </summary>
        internal Point4d[] _cv;
        internal double[] _k;

        /// <summary>
        /// This stub ignores dimension and rational and stores every point with weight 1. In
        /// RhinoCommon these arguments set the curve's dimension and whether it carries weights.
        /// </summary>
        public NurbsCurve(int dimension, bool rational, int order, int pointCount)
        {
            Order = order;
            _cv = new Point4d[pointCount];
            for (int i = 0; i < pointCount; i++) _cv[i] = new Point4d(0, 0, 0, 1);
            _k = new double[Math.Max(0, pointCount + order - 2)];
            Points = new NurbsCurvePointList(this);
            Knots = new NurbsCurveKnotList(this);
        }

        public int Order { get; }
        public int Degree => Order - 1;
        public NurbsCurvePointList Points { get; }
        public NurbsCurveKnotList Knots { get; }
        public override Interval Domain => new Interval(_k[Degree - 1], _k[_cv.Length - 1]);

        /// <summary>Enough points, non-decreasing knots, no knot repeated beyond the degree, non-empty end spans, non-zero weights.</summary>
        public override bool IsValid
        {
            get
            {
                int p = Degree, n = _cv.Length;
                if (p < 1 || n < Order) return false;
                for (int i = 0; i + 1 < _k.Length; i++) if (!(_k[i] <= _k[i + 1])) return false;
                for (int i = 0; i + p < _k.Length; i++) if (!(_k[i] < _k[i + p])) return false;
                if (!(_k[p - 1] < _k[p]) || !(_k[n - 2] < _k[n - 1])) return false;
                return _cv.All(c => c.W != 0 && !double.IsNaN(c.X + c.Y + c.Z + c.W) && !double.IsInfinity(c.X + c.Y + c.Z + c.W));
            }
        }

        // Full knot vector index i maps to _k[i - 1] (ends duplicated).
        private double U(int i) => _k[Math.Max(0, Math.Min(_k.Length - 1, i - 1))];

        private void Eval(double t, out Point3d pt, out Vector3d d1)
        {
            int p = Degree, n = _cv.Length;
            int s = p;
            while (s < n - 1 && (U(s + 1) <= t || U(s + 1) == U(s))) s++;
            while (s > p && U(s) == U(s + 1)) s--;
            var N = new double[p + 1];
            var prev = new double[p];
            var left = new double[p + 1];
            var right = new double[p + 1];
            N[0] = 1;
            for (int j = 1; j <= p; j++)
            {
                if (j == p) Array.Copy(N, prev, p);
                left[j] = t - U(s + 1 - j);
                right[j] = U(s + j) - t;
                double saved = 0;
                for (int r = 0; r < j; r++)
                {
                    double den = right[r + 1] + left[j - r];
                    double tmp = den != 0 ? N[r] / den : 0;
                    N[r] = saved + right[r + 1] * tmp;
                    saved = left[j - r] * tmp;
                }
                N[j] = saved;
            }
            double ax = 0, ay = 0, az = 0, aw = 0, dx = 0, dy = 0, dz = 0, dw = 0;
            for (int r = 0; r <= p; r++)
            {
                int i = s - p + r;
                double lo = r >= 1 ? prev[r - 1] : 0, hi = r <= p - 1 ? prev[r] : 0;
                double d0 = U(i + p) - U(i), d2 = U(i + p + 1) - U(i + 1);
                double dN = p * ((d0 != 0 ? lo / d0 : 0) - (d2 != 0 ? hi / d2 : 0));
                var c = _cv[i];
                ax += N[r] * c.X; ay += N[r] * c.Y; az += N[r] * c.Z; aw += N[r] * c.W;
                dx += dN * c.X; dy += dN * c.Y; dz += dN * c.Z; dw += dN * c.W;
            }
            pt = new Point3d(ax / aw, ay / aw, az / aw);
            d1 = new Vector3d((dx - dw * pt.X) / aw, (dy - dw * pt.Y) / aw, (dz - dw * pt.Z) / aw);
        }

        public override Point3d PointAt(double t) { Eval(t, out var p, out _); return p; }
        internal override Vector3d DerivativeAt(double t) { Eval(t, out _, out var d); return d; }
        internal override int SpanSamples => Degree == 1 ? 1 : 4 * Degree;
        internal override List<double> Breaks()
        {
            var r = new List<double>();
            for (int i = Degree - 1; i < _cv.Length; i++)
                if (r.Count == 0 || _k[i] > r[r.Count - 1]) r.Add(_k[i]);
            return r;
        }
        internal override Curve Dup()
        {
            var c = new NurbsCurve(3, true, Order, _cv.Length);
            Array.Copy(_cv, c._cv, _cv.Length); Array.Copy(_k, c._k, _k.Length);
            return c;
        }
        internal override void Reverse()
        {
            Array.Reverse(_cv);
            _k = _k.Select(x => -x).Reverse().ToArray();
        }
        internal override void SetStartPoint(Point3d p)
        {
            double w = _cv[0].W;
            _cv[0] = new Point4d(p.X * w, p.Y * w, p.Z * w, w);
        }
    }

    /// <summary>Bezier curve from its control points.</summary>
    public class BezierCurve
    {
        private readonly Point3d[] _p;
        public BezierCurve(IEnumerable<Point3d> controlPoints) { _p = controlPoints.ToArray(); }
        /// <summary>Same curve as a NURBS of order = point count over 0..1.</summary>
        public NurbsCurve ToNurbsCurve()
        {
            int n = _p.Length;
            if (n < 2) return null;
            var nc = new NurbsCurve(3, false, n, n);
            for (int i = 0; i < n; i++) nc.Points.SetPoint(i, _p[i].X, _p[i].Y, _p[i].Z, 1);
            for (int i = 0; i < nc.Knots.Count; i++) nc.Knots[i] = i < n - 1 ? 0 : 1;
            return nc;
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public class NurbsCurvePointList
    {
        private readonly NurbsCurve _c;
        internal NurbsCurvePointList(NurbsCurve c) { _c = c; }
        public int Count => _c._cv.Length;
        /// <summary>
        /// Sets the homogeneous control point (x, y, z, weight), as documented for RhinoCommon:
        /// the Euclidean location is (x/w, y/w, z/w).
        /// </summary>
        public bool SetPoint(int index, double x, double y, double z, double weight)
        {
            if (index < 0 || index >= Count) return false;
            _c._cv[index] = new Point4d(x, y, z, weight);
            return true;
        }
    }

    public class NurbsCurveKnotList
    {
        private readonly NurbsCurve _c;
        internal NurbsCurveKnotList(NurbsCurve c) { _c = c; }
        public int Count => _c._k.Length;
        public double this[int index] { get => _c._k[index]; set => _c._k[index] = value; }
        /// <summary>Clamped uniform knots: degree-fold end knots, interior knots knotSpacing apart, starting at 0.</summary>
        public bool CreateUniformKnots(double knotSpacing)
        {
            if (!(knotSpacing > 0)) return false;
            int p = _c.Degree, n = _c._cv.Length;
            for (int i = 0; i < Count; i++) _c._k[i] = Math.Max(0, Math.Min(n - p, i - p + 1)) * knotSpacing;
            return true;
        }
    }
}
