// Stand-in for RhinoCommon, written for this project: covers only what the AlnoVio plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Collections
{
    /// <summary>Growable list of points.</summary>
    public class Point3dList : IEnumerable<Point3d>
    {
        private readonly List<Point3d> _items;
        public Point3dList() { _items = new List<Point3d>(); }
        public Point3dList(IEnumerable<Point3d> collection) { _items = new List<Point3d>(collection); }
        public int Count => _items.Count;
        public Point3d this[int index] { get => _items[index]; set => _items[index] = value; }
        public void Add(Point3d item) => _items.Add(item);
        public void AddRange(IEnumerable<Point3d> collection) => _items.AddRange(collection);
        public BoundingBox BoundingBox
        {
            get { var b = BoundingBox.Empty; foreach (var p in _items) b.Union(p); return b; }
        }
        public IEnumerator<Point3d> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Rhino.Geometry
{
    /// <summary>
    /// Base of all curves. Each curve supplies point and first derivative; arc length (Gauss-Legendre
    /// per sub-span), division, frames, closest point and joining are done here from those.
    /// </summary>
    public abstract class Curve : GeometryBase
    {
        public abstract Interval Domain { get; }
        public abstract Point3d PointAt(double t);
        internal abstract Vector3d DerivativeAt(double t);
        /// <summary>Increasing parameters (Domain.T0 .. Domain.T1) between which the curve is smooth.</summary>
        internal abstract List<double> Breaks();
        /// <summary>Sub-intervals per span when sampling (1 for straight spans).</summary>
        internal virtual int SpanSamples => 1;
        internal abstract Curve Dup();
        /// <summary>Reverses direction; the domain becomes [-T1, -T0].</summary>
        internal abstract void Reverse();
        internal abstract void SetStartPoint(Point3d p);

        public virtual bool IsValid => Domain.Length > 0;
        public bool IsClosed => IsValid && PointAtStart.DistanceTo(PointAtEnd) <= 1e-9;
        public Point3d PointAtStart => PointAt(Domain.T0);
        public Point3d PointAtEnd => PointAt(Domain.T1);

        /// <summary>Unit tangent (zero vector where the curve is degenerate).</summary>
        public Vector3d TangentAt(double t)
        {
            var d = DerivativeAt(t);
            if (d.Unitize()) return d;
            var dom = Domain;
            double h = 1e-6 * Math.Abs(dom.Length);
            d = PointAt(Math.Min(dom.T1, t + h)) - PointAt(Math.Max(dom.T0, t - h));
            d.Unitize();
            return d;
        }

        internal List<double> SampleParams(int factor = 1)
        {
            var br = Breaks();
            int n = SpanSamples * factor;
            var ts = new List<double>();
            for (int i = 0; i + 1 < br.Count; i++)
                for (int k = 0; k < n; k++) ts.Add(br[i] + (br[i + 1] - br[i]) * k / n);
            ts.Add(br[br.Count - 1]);
            return ts;
        }

        internal List<Point3d> SamplePoints() => SampleParams().Select(PointAt).ToList();

        /// <summary>
        /// The box holds only points sampled at SampleParams, so a curved span can bulge past it;
        /// RhinoCommon's box always encloses the whole curve, and accurate only makes it tighter.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var bb = BoundingBox.Empty;
            foreach (var t in SampleParams(accurate ? 8 : 2)) bb.Union(PointAt(t));
            return bb;
        }

        private static readonly double[] GX = { 0, -0.5384693101056831, 0.5384693101056831, -0.9061798459386640, 0.9061798459386640 };
        private static readonly double[] GW = { 0.5688888888888889, 0.4786286704993665, 0.4786286704993665, 0.2369268850561891, 0.2369268850561891 };

        private double Arc(double a, double b)
        {
            double m = (a + b) / 2, h = (b - a) / 2, s = 0;
            for (int i = 0; i < 5; i++) s += GW[i] * DerivativeAt(m + h * GX[i]).Length;
            return s * h;
        }

        private double[] LengthTable(out List<double> ts)
        {
            ts = SampleParams(2);
            var cum = new double[ts.Count];
            for (int i = 1; i < ts.Count; i++) cum[i] = cum[i - 1] + Arc(ts[i - 1], ts[i]);
            return cum;
        }

        /// <summary>Parameter at arc length s from the start (Newton inside the sub-span).</summary>
        private double ParamAtLength(List<double> ts, double[] cum, double s)
        {
            int lo = 0, hi = ts.Count - 2;
            while (lo < hi) { int mid = (lo + hi + 1) / 2; if (cum[mid] <= s) lo = mid; else hi = mid - 1; }
            double a = ts[lo], b = ts[lo + 1], seg = cum[lo + 1] - cum[lo], want = s - cum[lo];
            if (seg <= 0) return a;
            double t = a + (b - a) * Math.Min(1, want / seg);
            for (int it = 0; it < 10; it++)
            {
                double sp = DerivativeAt(t).Length;
                if (!(sp > 0)) break;
                double nt = Math.Max(a, Math.Min(b, t - (Arc(a, t) - want) / sp));
                bool done = Math.Abs(nt - t) <= 1e-14 * (1 + Math.Abs(t));
                t = nt;
                if (done) break;
            }
            return t;
        }

        public double GetLength() { var c = LengthTable(out _); return c[c.Length - 1]; }

        /// <summary>Parameter t at the normalized arc length s (0 = start, 1 = end).</summary>
        public bool NormalizedLengthParameter(double s, out double t)
        {
            t = Domain.T0;
            if (!IsValid || s < 0 || s > 1) return false;
            var cum = LengthTable(out var ts);
            double len = cum[cum.Length - 1];
            if (!(len > 0)) return false;
            t = s >= 1 ? Domain.T1 : ParamAtLength(ts, cum, s * len);
            return true;
        }

        /// <summary>Parameters splitting the curve into segmentCount pieces of equal arc length.</summary>
        public double[] DivideByCount(int segmentCount, bool includeEnds)
        {
            if (segmentCount < 1 || !IsValid) return null;
            var cum = LengthTable(out var ts);
            double len = cum[cum.Length - 1];
            if (!(len > 0)) return null;
            bool closed = IsClosed;
            var r = new List<double>();
            for (int k = 0; k <= segmentCount; k++)
            {
                if (!includeEnds && (k == 0 || k == segmentCount)) continue;
                if (closed && k == segmentCount) continue;
                r.Add(k == 0 ? Domain.T0 : k == segmentCount ? Domain.T1 : ParamAtLength(ts, cum, len * k / segmentCount));
            }
            return r.ToArray();
        }

        private static Vector3d Perpendicular(Vector3d t)
        {
            double ax = Math.Abs(t.X), ay = Math.Abs(t.Y), az = Math.Abs(t.Z);
            var a = ax <= ay && ax <= az ? Vector3d.XAxis : ay <= az ? Vector3d.YAxis : Vector3d.ZAxis;
            var x = a - t * (a * t);
            x.Unitize();
            return x;
        }

        /// <summary>
        /// Rotation-minimising frames (double reflection) at the given parameters: origin on the
        /// curve, Z along the tangent.
        /// </summary>
        public Plane[] GetPerpendicularFrames(IEnumerable<double> parameters)
        {
            var ts = parameters?.ToList();
            if (ts == null || ts.Count == 0 || !IsValid) return null;
            var frames = new Plane[ts.Count];
            var p0 = PointAt(ts[0]);
            var t0 = TangentAt(ts[0]);
            var r = Perpendicular(t0);
            frames[0] = new Plane(p0, r, Vector3d.CrossProduct(t0, r));
            for (int i = 1; i < ts.Count; i++)
            {
                var p1 = PointAt(ts[i]);
                var t1 = TangentAt(ts[i]);
                var v1 = p1 - p0;
                double c1 = v1 * v1;
                var rl = r; var tl = t0;
                if (c1 > 1e-24) { rl = r - v1 * (2 / c1 * (v1 * r)); tl = t0 - v1 * (2 / c1 * (v1 * t0)); }
                var v2 = t1 - tl;
                double c2 = v2 * v2;
                r = c2 > 1e-24 ? rl - v2 * (2 / c2 * (v2 * rl)) : rl;
                r -= t1 * (r * t1);
                if (!r.Unitize()) r = Perpendicular(t1);
                frames[i] = new Plane(p1, r, Vector3d.CrossProduct(t1, r));
                p0 = p1; t0 = t1;
            }
            return frames;
        }

        /// <summary>Parameter of the curve point nearest to testPoint.</summary>
        public bool ClosestPoint(Point3d testPoint, out double t)
        {
            t = Domain.T0;
            if (!IsValid) return false;
            var ts = SampleParams(4);
            int best = 0;
            double bd = double.MaxValue;
            for (int i = 0; i < ts.Count; i++)
            {
                double d = PointAt(ts[i]).DistanceToSquared(testPoint);
                if (d < bd) { bd = d; best = i; }
            }
            t = ts[best];
            for (int k = Math.Max(0, best - 1); k <= Math.Min(best, ts.Count - 2); k++)
            {
                double a = ts[k], b = ts[k + 1], g = (Math.Sqrt(5) - 1) / 2;
                for (int it = 0; it < 60; it++)
                {
                    double x1 = b - g * (b - a), x2 = a + g * (b - a);
                    if (PointAt(x1).DistanceToSquared(testPoint) < PointAt(x2).DistanceToSquared(testPoint)) b = x2; else a = x1;
                }
                double a0 = ts[k], b0 = ts[k + 1], tm = (a + b) / 2;
                for (int it = 0; it < 4; it++)
                {
                    var d1 = DerivativeAt(tm);
                    double dd = d1 * d1;
                    if (!(dd > 0)) break;
                    tm = Math.Max(a0, Math.Min(b0, tm - ((PointAt(tm) - testPoint) * d1) / dd));
                }
                foreach (double c in new[] { tm, (a + b) / 2 })
                {
                    double dm = PointAt(c).DistanceToSquared(testPoint);
                    if (dm < bd) { bd = dm; t = c; }
                }
            }
            return true;
        }

        /// <summary>
        /// Joins curves whose ends touch (within joinTolerance) into polycurves, reversing pieces
        /// where needed. Closed curves and curves touching nothing come back alone (as copies).
        /// </summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            var pool = inputCurves.Where(c => c != null && c.IsValid).Select(c => c.Dup()).ToList();
            var used = new bool[pool.Count];
            var result = new List<Curve>();
            for (int i = 0; i < pool.Count; i++)
            {
                if (used[i]) continue;
                used[i] = true;
                var chain = new List<Curve> { pool[i] };
                bool grown = !pool[i].IsClosed;
                while (grown)
                {
                    grown = false;
                    var s = chain[0].PointAtStart;
                    var e = chain[chain.Count - 1].PointAtEnd;
                    if (chain.Count > 1 && s.DistanceTo(e) <= joinTolerance) break;
                    for (int j = 0; j < pool.Count && !grown; j++)
                    {
                        var c = pool[j];
                        if (used[j] || c.IsClosed) continue;
                        if (c.PointAtEnd.DistanceTo(e) <= joinTolerance) c.Reverse();
                        if (c.PointAtStart.DistanceTo(e) <= joinTolerance) chain.Add(c);
                        else
                        {
                            if (c.PointAtStart.DistanceTo(s) <= joinTolerance) c.Reverse();
                            if (c.PointAtEnd.DistanceTo(s) <= joinTolerance) chain.Insert(0, c);
                            else continue;
                        }
                        used[j] = grown = true;
                    }
                }
                if (chain.Count == 1) { result.Add(chain[0]); continue; }
                var pc = new PolyCurve();
                foreach (var c in chain) pc.Append(c);
                result.Add(pc);
            }
            return result.ToArray();
        }
    }

    /// <summary>Straight segment; domain 0..length.</summary>
    public class LineCurve : Curve
    {
        private Point3d _a, _b;
        private Interval _d;
        public LineCurve(Point3d from, Point3d to) { _a = from; _b = to; _d = new Interval(0, from.DistanceTo(to)); }
        public override Interval Domain => _d;
        public override Point3d PointAt(double t) => _a + (_b - _a) * ((t - _d.T0) / _d.Length);
        internal override Vector3d DerivativeAt(double t) => (_b - _a) / _d.Length;
        internal override List<double> Breaks() => new List<double> { _d.T0, _d.T1 };
        internal override Curve Dup() => (Curve)MemberwiseClone();
        internal override void Reverse() { (_a, _b) = (_b, _a); _d = new Interval(-_d.T1, -_d.T0); }
        internal override void SetStartPoint(Point3d p) => _a = p;
    }

    /// <summary>Polyline curve; vertex i sits at parameter i.</summary>
    public class PolylineCurve : Curve
    {
        private List<Point3d> _p;
        private List<double> _t;
        public PolylineCurve(IEnumerable<Point3d> points)
        {
            _p = points.ToList();
            _t = Enumerable.Range(0, _p.Count).Select(i => (double)i).ToList();
        }
        public override Interval Domain => _p.Count < 2 ? new Interval(0, 0) : new Interval(_t[0], _t[_t.Count - 1]);
        public override bool IsValid => _p.Count >= 2 && _p.Zip(_p.Skip(1), (a, b) => a.DistanceTo(b)).Sum() > 0;
        private int Seg(double t)
        {
            int i = _t.BinarySearch(t);
            if (i < 0) i = ~i - 1;
            return Math.Max(0, Math.Min(_p.Count - 2, i));
        }
        public override Point3d PointAt(double t)
        {
            int i = Seg(t);
            return _p[i] + (_p[i + 1] - _p[i]) * ((t - _t[i]) / (_t[i + 1] - _t[i]));
        }
        internal override Vector3d DerivativeAt(double t) { int i = Seg(t); return (_p[i + 1] - _p[i]) / (_t[i + 1] - _t[i]); }
        internal override List<double> Breaks() => new List<double>(_t);
        internal override Curve Dup()
        {
            var c = (PolylineCurve)MemberwiseClone();
            c._p = new List<Point3d>(_p); c._t = new List<double>(_t);
            return c;
        }
        internal override void Reverse() { _p.Reverse(); _t = _t.Select(x => -x).Reverse().ToList(); }
        internal override void SetStartPoint(Point3d p) => _p[0] = p;
    }

    /// <summary>Chain of curve segments; each keeps its own domain length, placed end to end.</summary>
    public class PolyCurve : Curve
    {
        private List<Curve> _segs = new List<Curve>();
        private List<double> _t = new List<double> { 0 };
        public PolyCurve() { }
        public int SegmentCount => _segs.Count;
        public override Interval Domain => new Interval(_t[0], _t[_t.Count - 1]);
        public override bool IsValid => _segs.Count > 0;

        /// <summary>
        /// Appends a copy of curve, moving its start onto the current end. Fails when this
        /// polycurve is closed or a closed curve is added to a non-empty one.
        /// </summary>
        public bool Append(Curve curve)
        {
            if (curve == null || !curve.IsValid) return false;
            if (_segs.Count > 0 && (IsClosed || curve.IsClosed)) return false;
            var c = curve.Dup();
            if (_segs.Count > 0 && c.PointAtStart.DistanceTo(PointAtEnd) > 0) c.SetStartPoint(PointAtEnd);
            _segs.Add(c);
            _t.Add(_t[_t.Count - 1] + c.Domain.Length);
            return true;
        }

        private Curve Seg(double t, out double local)
        {
            int i = _t.BinarySearch(t);
            if (i < 0) i = ~i - 1;
            i = Math.Max(0, Math.Min(_segs.Count - 1, i));
            local = _segs[i].Domain.T0 + (t - _t[i]);
            return _segs[i];
        }
        public override Point3d PointAt(double t) => Seg(t, out var u).PointAt(u);
        internal override Vector3d DerivativeAt(double t) => Seg(t, out var u).DerivativeAt(u);
        internal override int SpanSamples => _segs.Count == 0 ? 1 : _segs.Max(s => s.SpanSamples);
        internal override List<double> Breaks()
        {
            var r = new List<double> { _t[0] };
            for (int i = 0; i < _segs.Count; i++)
            {
                double off = _t[i] - _segs[i].Domain.T0;
                r.AddRange(_segs[i].Breaks().Skip(1).Select(x => x + off));
            }
            return r;
        }
        internal override Curve Dup()
        {
            var c = (PolyCurve)MemberwiseClone();
            c._segs = _segs.Select(s => s.Dup()).ToList(); c._t = new List<double>(_t);
            return c;
        }
        internal override void Reverse()
        {
            _segs.Reverse();
            foreach (var s in _segs) s.Reverse();
            _t = _t.Select(x => -x).Reverse().ToList();
        }
        internal override void SetStartPoint(Point3d p) => _segs[0].SetStartPoint(p);
    }

    /// <summary>Ordered list of points.</summary>
    public class Polyline : Rhino.Collections.Point3dList
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> collection) : base(collection) { }
        public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
    }

    /// <summary>Circle in a plane whose origin is the centre.</summary>
    public struct Circle
    {
        /// <summary>Circle of the given radius about center, in a copy of plane moved to center.</summary>
        public Circle(Plane plane, Point3d center, double radius)
        {
            plane.Origin = center;
            Plane = plane; Radius = radius;
        }
        public Plane Plane { get; set; }
        public double Radius { get; set; }

        /// <summary>Exact rational quadratic form: 9 control points, 4 spans, domain 0..2πr, starting on the plane X axis.</summary>
        public NurbsCurve ToNurbsCurve()
        {
            var nc = new NurbsCurve(3, true, 3, 9);
            double w = Math.Sqrt(0.5), len = 2 * Math.PI * Radius;
            for (int i = 0; i < 9; i++)
            {
                double a = Math.PI * (i % 8) / 4, r = (i % 2 == 0) ? Radius : Radius * Math.Sqrt(2), wi = (i % 2 == 0) ? 1 : w;
                var p = Plane.PointAt(r * Math.Cos(a), r * Math.Sin(a));
                nc.Points.SetPoint(i, p.X * wi, p.Y * wi, p.Z * wi, wi);
            }
            for (int k = 0; k < 10; k++) nc.Knots[k] = len * (k / 2) / 4.0;
            return nc;
        }
    }
}
