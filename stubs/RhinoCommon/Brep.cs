// Stand-in for RhinoCommon, written for this project: covers only what the AlnoVio plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>
    /// Only Normal and Straight are declared here, while RhinoCommon's LoftType also has Loose,
    /// Tight, Developable and Uniform.
    /// </summary>
    public enum LoftType { Normal = 0, Straight = 3 }

    /// <summary>
    /// Boundary representation kept as a list of faces, each either a planar region (outer loop
    /// plus holes, as polygons sampled from the curves) or a ruled strip between two sampled rails.
    /// </summary>
    public class Brep : GeometryBase
    {
        internal readonly List<BrepFace> _faces = new List<BrepFace>();
        internal Brep() { }

        public BrepFaceList Faces => new BrepFaceList(this);
        public Brep DuplicateBrep() => Moved(Vector3d.Zero);
        public bool Translate(Vector3d translationVector)
        {
            for (int i = 0; i < _faces.Count; i++) _faces[i] = _faces[i].Moved(translationVector);
            return true;
        }

        /// <summary>Drops degenerate faces (collapsed strips, regions with fewer than 3 points).</summary>
        public bool Repair(double tolerance)
        {
            _faces.RemoveAll(f => f.IsPlanar ? f.Loops[0].Count < 3
                : f.RailA.Zip(f.RailB, (a, b) => a.DistanceTo(b)).All(d => d <= tolerance));
            return true;
        }

        /// <summary>
        /// The accurate flag is ignored, and the box is built only from the faces' stored sample
        /// points; RhinoCommon returns a tighter box when accurate is true.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var bb = BoundingBox.Empty;
            foreach (var f in _faces) foreach (var p in f.Boundary()) bb.Union(p);
            return bb;
        }

        private Brep Moved(Vector3d v)
        {
            var b = new Brep();
            b._faces.AddRange(_faces.Select(f => f.Moved(v)));
            return b;
        }

        /// <summary>
        /// One brep per planar region from closed planar curves. A curve inside another coplanar
        /// one is a hole of it; a curve inside a hole starts a new region, and so on.
        /// </summary>
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            var loops = new List<(List<Point3d> pts, Plane pl, double area)>();
            foreach (var c in inputLoops ?? Enumerable.Empty<Curve>())
            {
                if (c == null || !c.IsClosed) continue;
                var pts = c.SamplePoints();
                pts.RemoveAt(pts.Count - 1);
                if (pts.Count < 3) continue;
                var n = Vector3d.Zero;
                for (int i = 1; i + 1 < pts.Count; i++) n += Vector3d.CrossProduct(pts[i] - pts[0], pts[i + 1] - pts[0]);
                double area = n.Length / 2;
                if (!n.Unitize()) continue;
                if (pts.Any(p => Math.Abs((p - pts[0]) * n) > tolerance)) continue;
                var x = pts.Select(p => p - pts[0]).OrderByDescending(v => v.Length).First();
                loops.Add((pts, new Plane(pts[0], x, Vector3d.CrossProduct(n, x)), area));
            }
            int m = loops.Count;
            var inside = new bool[m, m];
            var depth = new int[m];
            for (int i = 0; i < m; i++)
                for (int j = 0; j < m; j++)
                {
                    if (i == j || loops[i].area >= loops[j].area) continue;
                    var pj = loops[j].pl;
                    if (Math.Abs(pj.ZAxis * loops[i].pl.ZAxis) < 1 - 1e-6 || Math.Abs((loops[i].pts[0] - pj.Origin) * pj.ZAxis) > tolerance) continue;
                    var poly = loops[j].pts.Select(p => UV(pj, p)).ToList();
                    int cnt = loops[i].pts.Count(p => InPolygon(UV(pj, p), poly));
                    if (2 * cnt > loops[i].pts.Count) { inside[i, j] = true; depth[i]++; }
                }
            var result = new List<Brep>();
            for (int i = 0; i < m; i++)
            {
                if (depth[i] % 2 != 0) continue;
                var f = new BrepFace { Plane = loops[i].pl, Loops = new List<List<Point3d>> { loops[i].pts } };
                for (int k = 0; k < m; k++)
                    if (inside[k, i] && depth[k] == depth[i] + 1) f.Loops.Add(loops[k].pts);
                var b = new Brep();
                b._faces.Add(f);
                result.Add(b);
            }
            return result.Count > 0 ? result.ToArray() : null;
        }

        internal static Point2d UV(Plane pl, Point3d p) => new Point2d((p - pl.Origin) * pl.XAxis, (p - pl.Origin) * pl.YAxis);

        internal static bool InPolygon(Point2d q, List<Point2d> poly)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                Point2d a = poly[i], b = poly[j];
                if ((a.Y > q.Y) != (b.Y > q.Y) && q.X < a.X + (q.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y)) inside = !inside;
            }
            return inside;
        }

        /// <summary>Joins breps whose faces share an edge (two or more boundary points within tolerance); others stay alone.</summary>
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            var list = brepsToJoin?.Where(b => b != null).ToList();
            if (list == null || list.Count == 0) return null;
            var root = Enumerable.Range(0, list.Count).ToArray();
            int Find(int i) => root[i] == i ? i : (root[i] = Find(root[i]));
            var boxes = list.Select(b => { var bb = b.GetBoundingBox(false); bb.Inflate(tolerance); return bb; }).ToList();
            for (int i = 0; i < list.Count; i++)
                for (int j = i + 1; j < list.Count; j++)
                    if (Find(i) != Find(j) && Overlap(boxes[i], boxes[j]) && Touch(list[i], list[j], tolerance)) root[Find(i)] = Find(j);
            return Enumerable.Range(0, list.Count).GroupBy(Find).Select(g =>
            {
                var b = new Brep();
                foreach (int i in g) b._faces.AddRange(list[i]._faces.Select(f => f.Moved(Vector3d.Zero)));
                return b;
            }).ToArray();
        }

        private static bool Overlap(BoundingBox a, BoundingBox b) => a.IsValid && b.IsValid
            && a.Min.X <= b.Max.X && b.Min.X <= a.Max.X && a.Min.Y <= b.Max.Y && b.Min.Y <= a.Max.Y && a.Min.Z <= b.Max.Z && b.Min.Z <= a.Max.Z;

        private static bool Touch(Brep a, Brep b, double tol)
        {
            foreach (var fa in a._faces)
                foreach (var fb in b._faces)
                {
                    var pb = fb.Boundary().ToList();
                    if (fa.Boundary().Count(p => pb.Any(q => q.DistanceTo(p) <= tol)) >= 2) return true;
                }
            return false;
        }

        /// <summary>Ruled (straight) loft: one strip between each pair of consecutive curves. Apex points are not supported and ignored.</summary>
        public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed)
        {
            var cs = curves?.Where(c => c != null).ToList();
            if (cs == null || cs.Count < 2 || cs.Any(c => !c.IsValid)) return null;
            var b = new Brep();
            for (int i = 0; i + 1 < cs.Count; i++) b._faces.Add(Ruled(cs[i], cs[i + 1]));
            if (closed && cs.Count > 2) b._faces.Add(Ruled(cs[cs.Count - 1], cs[0]));
            return new[] { b };
        }

        /// <summary>Rails sampled at the union of both curves' normalized sample parameters.</summary>
        internal static BrepFace Ruled(Curve a, Curve b)
        {
            List<double> Norm(Curve c) => c.SampleParams().Select(t => (t - c.Domain.T0) / c.Domain.Length).ToList();
            var u = new List<double>();
            foreach (var x in Norm(a).Concat(Norm(b)).OrderBy(x => x))
                if (u.Count == 0 || x - u[u.Count - 1] > 1e-9) u.Add(x);
            List<Point3d> Rail(Curve c)
            {
                var own = c.SampleParams();
                return u.Select(x =>
                {
                    double t = c.Domain.ParameterAt(x);
                    var hit = own.FirstOrDefault(o => Math.Abs(o - t) <= 1e-9 * Math.Abs(c.Domain.Length));
                    return c.PointAt(Math.Abs(hit - t) <= 1e-9 * Math.Abs(c.Domain.Length) ? hit : t);
                }).ToList();
            }
            return new BrepFace { RailA = Rail(a), RailB = Rail(b) };
        }
    }

    /// <summary>Surface kept as a ruled strip (the stand-in makes only extrusions).</summary>
    public class Surface : GeometryBase
    {
        private readonly BrepFace _f;
        private Surface(BrepFace f) { _f = f; }

        /// <summary>Profile swept straight along direction.</summary>
        public static Surface CreateExtrusion(Curve profile, Vector3d direction)
        {
            if (profile == null || !profile.IsValid || !(direction.Length > 0)) return null;
            var a = profile.SamplePoints();
            return new Surface(new BrepFace { RailA = a, RailB = a.Select(p => p + direction).ToList() });
        }

        public Brep ToBrep()
        {
            var b = new Brep();
            b._faces.Add(_f.Moved(Vector3d.Zero));
            return b;
        }

        public override BoundingBox GetBoundingBox(bool accurate) => ToBrep().GetBoundingBox(accurate);
    }

    /// <summary>Face data: planar (Plane, Loops[0] outer, rest holes; no repeated closing point) or ruled (RailA, RailB).</summary>
    internal sealed class BrepFace
    {
        public Plane Plane;
        public List<List<Point3d>> Loops;
        public List<Point3d> RailA, RailB;
        public bool IsPlanar => Loops != null;

        public IEnumerable<Point3d> Boundary() => IsPlanar ? Loops.SelectMany(l => l) : RailA.Concat(RailB);

        public BrepFace Moved(Vector3d v)
        {
            List<Point3d> M(List<Point3d> l) => l?.Select(p => p + v).ToList();
            var pl = Plane; pl.Origin += v;
            return new BrepFace { Plane = pl, Loops = Loops?.Select(M).ToList(), RailA = M(RailA), RailB = M(RailB) };
        }

        public Mesh ToMesh()
        {
            var m = new Mesh();
            if (!IsPlanar)
            {
                int n = RailA.Count;
                foreach (var p in RailA.Concat(RailB)) m.Vertices.Add(p);
                for (int i = 0; i + 1 < n; i++) m.Faces.AddFace(i, i + 1, n + i + 1, n + i);
                return m;
            }
            var uv = new List<Point2d>();
            var loops = new List<List<int>>();
            foreach (var l in Loops)
            {
                var ids = new List<int>();
                foreach (var p in l) { ids.Add(m.Vertices.Add(p)); uv.Add(Brep.UV(Plane, p)); }
                // Outer loop counter-clockwise, holes clockwise.
                if ((Area(ids, uv) > 0) != (loops.Count == 0)) ids.Reverse();
                loops.Add(ids);
            }
            var poly = loops[0];
            var holes = loops.Skip(1).OrderByDescending(h => h.Max(i => uv[i].X)).ToList();
            for (int h = 0; h < holes.Count; h++)
            {
                var hole = holes[h];
                int mi = hole.IndexOf(hole.OrderByDescending(i => uv[i].X).First());
                var mp = uv[hole[mi]];
                var edges = new List<(int, int)>();
                foreach (var l in new[] { poly }.Concat(holes.Skip(h)))
                    for (int k = 0; k < l.Count; k++) edges.Add((l[k], l[(k + 1) % l.Count]));
                int bridge = Enumerable.Range(0, poly.Count).OrderBy(k => uv[poly[k]].DistanceTo(mp))
                    .FirstOrDefault(k => !edges.Any(e => Crosses(uv, uv[poly[k]], mp, e)));
                var ins = hole.Skip(mi).Concat(hole.Take(mi + 1)).Append(poly[bridge]);
                poly = poly.Take(bridge + 1).Concat(ins).Concat(poly.Skip(bridge + 1)).ToList();
            }
            ClipEars(m, poly, uv);
            return m;
        }

        private static double Area(List<int> ids, List<Point2d> uv)
        {
            double s = 0;
            for (int k = 0; k < ids.Count; k++) { Point2d a = uv[ids[k]], b = uv[ids[(k + 1) % ids.Count]]; s += a.X * b.Y - b.X * a.Y; }
            return s / 2;
        }

        private static double Cross(Point2d a, Point2d b, Point2d c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

        /// <summary>True when segment p-q properly crosses edge e (edges touching p or q do not count).</summary>
        private static bool Crosses(List<Point2d> uv, Point2d p, Point2d q, (int, int) e)
        {
            Point2d a = uv[e.Item1], b = uv[e.Item2];
            bool Same(Point2d x, Point2d y) => x.DistanceTo(y) < 1e-12;
            if (Same(a, p) || Same(a, q) || Same(b, p) || Same(b, q)) return false;
            double d1 = Cross(p, q, a), d2 = Cross(p, q, b), d3 = Cross(a, b, p), d4 = Cross(a, b, q);
            return ((d1 > 0) != (d2 > 0)) && ((d3 > 0) != (d4 > 0)) && d1 != 0 && d2 != 0 && d3 != 0 && d4 != 0;
        }

        private static void ClipEars(Mesh m, List<int> poly, List<Point2d> uv)
        {
            double ext = 0;
            foreach (var i in poly) ext = Math.Max(ext, Math.Max(Math.Abs(uv[i].X - uv[poly[0]].X), Math.Abs(uv[i].Y - uv[poly[0]].Y)));
            double eps = 1e-12 * ext * ext;
            var p = new List<int>(poly);
            while (p.Count > 3)
            {
                int n = p.Count, ear = -1, flat = -1, best = -1;
                double bestCross = 0;
                for (int k = 0; k < n && ear < 0; k++)
                {
                    Point2d a = uv[p[(k + n - 1) % n]], b = uv[p[k]], c = uv[p[(k + 1) % n]];
                    double cr = Cross(a, b, c);
                    if (Math.Abs(cr) <= eps) { if (flat < 0) flat = k; continue; }
                    if (cr < 0) continue;
                    if (cr > bestCross) { bestCross = cr; best = k; }
                    bool blocked = false;
                    foreach (int id in p)
                    {
                        var q = uv[id];
                        if (q.DistanceTo(a) < 1e-12 || q.DistanceTo(b) < 1e-12 || q.DistanceTo(c) < 1e-12) continue;
                        if (Cross(a, b, q) >= 0 && Cross(b, c, q) >= 0 && Cross(c, a, q) >= 0) { blocked = true; break; }
                    }
                    if (!blocked) ear = k;
                }
                int cut = ear >= 0 ? ear : flat >= 0 ? flat : best;
                if (cut < 0) return;
                if (ear >= 0 || flat < 0) m.Faces.AddFace(p[(cut + n - 1) % n], p[cut], p[(cut + 1) % n]);
                p.RemoveAt(cut);
            }
            if (Math.Abs(Cross(uv[p[0]], uv[p[1]], uv[p[2]])) > eps) m.Faces.AddFace(p[0], p[1], p[2]);
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public class BrepFaceList
    {
        private readonly Brep _b;
        internal BrepFaceList(Brep b) { _b = b; }
        public int Count => _b._faces.Count;
    }
}
