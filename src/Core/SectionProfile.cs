/*
 * Holds a bar cross-section as 2D geometry in three forms: point loops, strips with a thickness,
 * and rings. It turns that geometry into Rhino geometry placed on a plane. Each output path maps
 * local points through ToWorld or Plane.PointAt, and strips are first widened into four-corner
 * loops by PanelLoop so they can be handled like loops. ToSolids extrudes one section along an
 * axis, and Loft joins two sections with matching counts using ruled surfaces plus planar caps.
 * ToMeshDirect builds a lighter quad-band mesh that tolerates mismatched counts by falling back to
 * section a or by resampling loops. CapMeshLocal tessellates the planar caps once and caches them,
 * and CapMesh copies that cache onto any plane.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace ALNOVIO.GH.Core
{
    /// <summary>
    /// Parametric cross-section of a bar: closed loops (Loops), thin-walled strips with a
    /// thickness (Panels) and rings/tubes (Circles). Between two sections a loft or a mesh transition is built.
    /// </summary>
    public sealed class SectionProfile
    {
        /// <summary>Closed loops in the section's local plane.</summary>
        public readonly List<List<Point2d>> Loops = new List<List<Point2d>>();
        public readonly List<bool> LoopIsHole = new List<bool>();
        /// <summary>Strip segments (centre line + thickness).</summary>
        public readonly List<PanelSeg> Panels = new List<PanelSeg>();
        /// <summary>Rings/tubes: outer radius R (and inner Ri when > 0).</summary>
        public readonly List<CircleSeg> Circles = new List<CircleSeg>();

        /// <summary>
        /// True as soon as one strip exists, even when loops or rings are also present.
        /// </summary>
        public bool IsThinWalled => Panels.Count > 0;
        /// <summary>
        /// Loft rejects profiles for which this is false before comparing counts.
        /// </summary>
        public bool HasGeometry => Loops.Count > 0 || Panels.Count > 0 || Circles.Count > 0;

        /// <summary>
        /// R at or below 1e-9 makes every builder skip the ring; Ri at or below 1e-9 means a solid
        /// disc rather than a tube.
        /// </summary>
        public struct CircleSeg { public Point2d Centre; public double R; public double Ri; }
        /// <summary>
        /// A and B are the strip's centre line, and the thickness is split half to each side of it
        /// by PanelLoop.
        /// </summary>
        public struct PanelSeg { public Point2d A; public Point2d B; public double Thickness; }

        public int SectionNr;
        public int Material;
        /// <summary>Cached end-cap mesh (CapMeshLocal).</summary>
        private Mesh _capMesh;
        private bool _capTried;

        /// <summary>
        /// The order is all loops, then strips, then rings, with each ring giving its outer circle
        /// before its inner one. Loops with fewer than three points are dropped, so list positions
        /// do not line up with Loops indices.
        /// </summary>
        public List<Curve> BoundaryCurves(Plane plane, double scale)
        {
            var curves = new List<Curve>();
            for (int lo = 0; lo < Loops.Count; lo++)
            {
                var crv = LoopToCurve(Loops[lo], plane, scale);
                if (crv != null) curves.Add(crv);
            }
            foreach (var pan in Panels)
            {
                var crv = LoopToCurve(PanelLoop(pan), plane, scale);
                if (crv != null) curves.Add(crv);
            }
            foreach (var ci in Circles)
            {
                if (ci.R <= 1e-9) continue;
                curves.Add(new Circle(plane, ToWorld(plane, ci.Centre, scale), ci.R * scale).ToNurbsCurve());
                if (ci.Ri > 1e-9) curves.Add(new Circle(plane, ToWorld(plane, ci.Centre, scale), ci.Ri * scale).ToNurbsCurve());
            }
            return curves;
        }

        /// <summary>
        /// Scale multiplies both local coordinates, and local (0,0) lands on the plane origin.
        /// </summary>
        private static Point3d ToWorld(Plane plane, Point2d p, double scale) => plane.PointAt(p.X * scale, p.Y * scale);

        private static Curve LoopToCurve(List<Point2d> loop, Plane plane, double scale)
        {
            // Fewer than three points cannot form a closed polyline; ToSolids and BoundaryCurves
            // skip the null, while Loft aborts on it.
            if (loop == null || loop.Count < 3) return null;
            var pts = new List<Point3d>(loop.Count + 1);
            foreach (var p in loop) pts.Add(ToWorld(plane, p, scale));
            // The first point is appended only when it is not already repeated within 1e-9, so
            // open and pre-closed loops both give one closed polyline.
            if (pts[0].DistanceTo(pts[pts.Count - 1]) > 1e-9) pts.Add(pts[0]);
            return new Polyline(pts).ToPolylineCurve();
        }

        /// <summary>Closed 4-point UV loop of a strip segment in any orientation.</summary>
        private static List<Point2d> PanelLoop(PanelSeg pan)
        {
            // Example: A=(0,0), B=(10,0), thickness 2 gives unit d=(1,0), normal n=(0,1) and
            // half=1. The corners are then (0,1), (10,1), (10,-1), (0,-1).
            var d = pan.B - pan.A;
            double len = d.Length;
            // Thickness is floored at 1e-4 so a zero-thickness strip still has some width.
            double half = Math.Max(pan.Thickness, 1e-4) * 0.5;
            Vector2d n;
            // When A and B coincide, the normal defaults to +Y and the four corners collapse onto
            // two points one thickness apart.
            if (len < 1e-9) n = new Vector2d(0, 1);
            else { d.Unitize(); n = new Vector2d(-d.Y, d.X); }
            var p0 = pan.A + n * half;
            var p1 = pan.B + n * half;
            var p2 = pan.B - n * half;
            var p3 = pan.A - n * half;
            // The closing repeat of p0 is included, so LoopToCurve adds no extra point and
            // TrimClosing removes it again.
            return new List<Point2d> { p0, p1, p2, p3, p0 };
        }

        /// <summary>
        /// Extrudes this profile from the plane startPlane along the vector axis. Returns Breps: the
        /// loops together, each strip and each ring separately.
        /// </summary>
        public List<Brep> ToSolids(Plane startPlane, Vector3d axis, double scale, double tol)
        {
            var result = new List<Brep>();
            if (Loops.Count > 0)
            {
                // All loops go into one ExtrudeRegion call so nested loops can become holes in the
                // same planar face.
                var boundary = new List<Curve>();
                for (int lo = 0; lo < Loops.Count; lo++)
                {
                    var crv = LoopToCurve(Loops[lo], startPlane, scale);
                    if (crv != null) boundary.Add(crv);
                }
                var breps = ExtrudeRegion(boundary, axis, tol);
                if (breps != null) result.AddRange(breps);
            }
            foreach (var pan in Panels)
            {
                var crv = LoopToCurve(PanelLoop(pan), startPlane, scale);
                if (crv == null) continue;
                // Each strip is extruded on its own, so overlapping strips stay separate solids.
                var breps = ExtrudeRegion(new List<Curve> { crv }, axis, tol);
                if (breps != null) result.AddRange(breps);
            }
            // Rings/tubes: NurbsSurface (circles are not tessellated).
            foreach (var ci in Circles)
            {
                if (ci.R <= 1e-9) continue;
                var boundary = new List<Curve>
                    { new Circle(startPlane, ToWorld(startPlane, ci.Centre, scale), ci.R * scale).ToNurbsCurve() };
                // The inner circle shares the boundary list with the outer one, so the cap becomes
                // an annulus and the result is a tube.
                if (ci.Ri > 1e-9) boundary.Add(new Circle(startPlane, ToWorld(startPlane, ci.Centre, scale), ci.Ri * scale).ToNurbsCurve());
                var breps = ExtrudeRegion(boundary, axis, tol);
                if (breps != null) result.AddRange(breps);
            }
            return result;
        }

        /// <summary>
        /// Extrudes a planar region: two planar caps and side walls from each loop, then joins them.
        /// If the join fails, returns the separate parts.
        /// </summary>
        private static List<Brep> ExtrudeRegion(List<Curve> boundary, Vector3d axis, double tol)
        {
            if (boundary == null || boundary.Count == 0) return null;
            var parts = new List<Brep>();
            // Caps at the start plane come from CreatePlanarBreps; each is duplicated and moved by
            // axis to form the far cap.
            var breps = Brep.CreatePlanarBreps(boundary, tol);
            if (breps != null)
            {
                foreach (var br in breps)
                {
                    parts.Add(br);
                    var end = br.DuplicateBrep(); end.Translate(axis);
                    parts.Add(end);
                }
            }
            foreach (var c in boundary)
            {
                // Side walls are extruded from every boundary curve, inner ones included, so hole
                // walls exist.
                var ext = Surface.CreateExtrusion(c, axis);
                if (ext == null) continue;
                var b = ext.ToBrep();
                if (b != null) parts.Add(b);
            }
            if (parts.Count == 0) return null;
            // Each joined Brep is repaired; if joining yields nothing, the loose caps and walls
            // are returned as open pieces.
            var joined = Brep.JoinBreps(parts, tol);
            if (joined != null && joined.Length > 0)
            {
                foreach (var b in joined) b.Repair(tol);
                return new List<Brep>(joined);
            }
            return parts;
        }

        /// <summary>
        /// Loft between two profiles in the planes pa and pb (between matching loops, strips and rings).
        /// Returns null when the number of loops/strips/circles, or of points in the loops, differs.
        /// </summary>
        public static List<Brep> Loft(SectionProfile a, Plane pa, SectionProfile b, Plane pb, double scale, double tol)
        {
            // Sections are matched by index, so the i-th loop, strip or ring of a is lofted to the
            // i-th of b. A loop mismatch aborts the whole call, while a failed strip or ring is
            // only skipped.
            if (a == null || b == null || !a.HasGeometry || !b.HasGeometry) return null;
            if (a.Loops.Count != b.Loops.Count) return null;
            if (a.Panels.Count != b.Panels.Count) return null;
            if (a.Circles.Count != b.Circles.Count) return null;

            var output = new List<Brep>();
            if (a.Loops.Count > 0)
            {
                var startCurves = new List<Curve>();
                var endCurves = new List<Curve>();
                var ruled = new List<Brep>();
                for (int i = 0; i < a.Loops.Count; i++)
                {
                    // A differing point count returns null even after earlier loops succeeded,
                    // discarding all work so far.
                    if (a.Loops[i].Count != b.Loops[i].Count) return null;
                    var c1 = LoopToCurve(a.Loops[i], pa, scale);
                    var c2 = LoopToCurve(b.Loops[i], pb, scale);
                    if (c1 == null || c2 == null) return null;
                    startCurves.Add(c1); endCurves.Add(c2);
                    AddLoft(c1, c2, ruled);
                }
                // Loop caps are built from all start curves together (and all end curves
                // together), so holes carry through, and the loop pieces are joined as one group.
                AddCaps(startCurves, endCurves, tol, ruled);
                AddJoined(ruled, tol, output);
            }
            for (int p = 0; p < a.Panels.Count; p++)
            {
                var c1 = LoopToCurve(PanelLoop(a.Panels[p]), pa, scale);
                var c2 = LoopToCurve(PanelLoop(b.Panels[p]), pb, scale);
                if (c1 == null || c2 == null) continue;
                var ruled = new List<Brep>();
                AddLoft(c1, c2, ruled);
                AddCaps(new List<Curve> { c1 }, new List<Curve> { c2 }, tol, ruled);
                AddJoined(ruled, tol, output);
            }
            // Circles/tubes: a loft of each ring loop (circles are not tessellated).
            for (int ci = 0; ci < a.Circles.Count; ci++)
            {
                var c1 = CircleCurves(a.Circles[ci], pa, scale);
                var c2 = CircleCurves(b.Circles[ci], pb, scale);
                // A ring with a tiny R gives an empty list. A tube in one section matched to a
                // solid disc in the other gives unequal counts, and that pair is skipped.
                if (c1.Count == 0 || c1.Count != c2.Count) continue;
                var ruled = new List<Brep>();
                for (int k = 0; k < c1.Count; k++) AddLoft(c1[k], c2[k], ruled);
                AddCaps(c1, c2, tol, ruled);
                AddJoined(ruled, tol, output);
            }
            return output.Count > 0 ? output : null;
        }

        /// <summary>
        /// Straight (ruled) loft between two matching curves.
        /// </summary>
        private static void AddLoft(Curve a, Curve b, List<Brep> parts)
        {
            // LoftType.Straight gives a ruled surface between the two curves. Point3d.Unset means
            // no start or end point, and false keeps the loft open along its length.
            var loft = Brep.CreateFromLoft(new[] { a, b }, Point3d.Unset, Point3d.Unset, LoftType.Straight, false);
            if (loft != null) parts.AddRange(loft);
        }

        private static void AddCaps(List<Curve> startCurves, List<Curve> endCurves, double tol, List<Brep> parts)
        {
            var capsA = Brep.CreatePlanarBreps(startCurves, tol);
            if (capsA != null) parts.AddRange(capsA);
            var capsB = Brep.CreatePlanarBreps(endCurves, tol);
            if (capsB != null) parts.AddRange(capsB);
        }

        /// <summary>
        /// Joins a set of Brep parts (loft + end caps) and adds the result to output.
        /// If the join fails, adds the original parts.
        /// </summary>
        private static void AddJoined(List<Brep> parts, double tol, List<Brep> output)
        {
            if (parts.Count == 0) return;
            var joined = Brep.JoinBreps(parts, tol);
            if (joined != null && joined.Length > 0)
            {
                foreach (var b in joined) b.Repair(tol);
                output.AddRange(joined);
            }
            else output.AddRange(parts);
        }

        /// <summary>
        /// Returns the outer circle, then the inner one if present, or an empty list when R is at
        /// or below 1e-9.
        /// </summary>
        private static List<Curve> CircleCurves(CircleSeg cir, Plane plane, double scale)
        {
            var result = new List<Curve>();
            if (cir.R <= 1e-9) return result;
            var c3 = ToWorld(plane, cir.Centre, scale);
            result.Add(new Circle(plane, c3, cir.R * scale).ToNurbsCurve());
            if (cir.Ri > 1e-9) result.Add(new Circle(plane, c3, cir.Ri * scale).ToNurbsCurve());
            return result;
        }

        /// <summary>
        /// Builds a mesh transition between two sections (Loops/Panels/Circles; circles have 24 segments).
        /// If the object counts differ, both ends are taken from section a.
        /// </summary>
        public static Mesh ToMeshDirect(SectionProfile a, Plane pa, SectionProfile b, Plane pb)
        {
            // No scale is applied here; local coordinates go straight into Plane.PointAt. Only
            // side bands are built, with no end caps.
            if (a == null) return null;
            // When b is null, is the same object, or has different counts, both ends use a's
            // shapes, giving a straight prism between pa and pb.
            bool canMatch = b != null && !ReferenceEquals(a, b)
                && a.Loops.Count == b.Loops.Count && a.Panels.Count == b.Panels.Count && a.Circles.Count == b.Circles.Count;
            var mesh = new Mesh();
            for (int i = 0; i < a.Loops.Count; i++)
                AddBand(mesh, a.Loops[i], canMatch ? b.Loops[i] : a.Loops[i], pa, pb);
            for (int p = 0; p < a.Panels.Count; p++)
                AddBand(mesh, PanelLoop(a.Panels[p]), canMatch ? PanelLoop(b.Panels[p]) : PanelLoop(a.Panels[p]), pa, pb);
            for (int ci = 0; ci < a.Circles.Count; ci++)
            {
                var ca = a.Circles[ci];
                if (ca.R <= 1e-9) continue;
                var ba = canMatch ? b.Circles[ci] : ca;
                // Rings become 24-point loops. When b lacks an inner radius, a's inner radius is
                // reused so both ends of the inner band exist.
                AddBand(mesh, CircleLoop(ca.Centre, ca.R, 24), CircleLoop(ba.Centre, ba.R, 24), pa, pb);
                if (ca.Ri > 1e-9) AddBand(mesh, CircleLoop(ca.Centre, ca.Ri, 24),
                    CircleLoop(ba.Centre, ba.Ri > 1e-9 ? ba.Ri : ca.Ri, 24), pa, pb);
            }
            // Normals are computed only after all bands are added, because the mesh is shared
            // across them.
            if (mesh.Faces.Count == 0) return null;
            mesh.Normals.ComputeNormals();
            return mesh;
        }

        /// <summary>Joins two loops with a band of quads; with different point counts, resamples them evenly.</summary>
        private static void AddBand(Mesh mesh, List<Point2d> loopA, List<Point2d> loopB, Plane pa, Plane pb)
        {
            var a = TrimClosing(loopA);
            var b = TrimClosing(loopB);
            if (a.Count < 2 || b.Count < 2) return;

            // Both loops are resampled to the larger count; for example, a 4-point strip against a
            // 24-point ring gives 24 points on each end.
            if (a.Count != b.Count)
            {
                int n = Math.Max(a.Count, b.Count);
                a = Resample(a, n);
                b = Resample(b, n);
            }
            int count = a.Count;
            // bi is the vertex offset of this band, so bands appended to one mesh index only their
            // own vertices.
            int bi = mesh.Vertices.Count;
            for (int i = 0; i < count; i++) mesh.Vertices.Add(pa.PointAt(a[i].X, a[i].Y));
            for (int i = 0; i < count; i++) mesh.Vertices.Add(pb.PointAt(b[i].X, b[i].Y));
            for (int i = 0; i < count; i++)
            {
                int j = (i + 1) % count;
                // Quad i joins a[i], a[j], b[j], b[i]; j wraps to 0 on the last step to close the
                // band, and the winding follows the loop direction.
                mesh.Faces.AddFace(bi + i, bi + j, bi + count + j, bi + count + i);
            }
        }

        /// <summary>Drops the loop's last point when it repeats the first.</summary>
        private static List<Point2d> TrimClosing(List<Point2d> loop)
        {
            // The same list instance is returned when nothing is trimmed, and a copy from GetRange
            // when the closing point is dropped.
            if (loop == null || loop.Count < 2) return loop;
            if (loop[0].DistanceTo(loop[loop.Count - 1]) < 1e-9)
                return loop.GetRange(0, loop.Count - 1);
            return loop;
        }

        /// <summary>Resamples a closed loop into N points spread evenly along its length.</summary>
        private static List<Point2d> Resample(List<Point2d> loop, int n)
        {
            int m = loop.Count;
            var seg = new double[m];
            double total = 0;
            // seg includes the wrap segment from the last point back to the first, so total is the
            // closed perimeter.
            for (int i = 0; i < m; i++) { seg[i] = loop[i].DistanceTo(loop[(i + 1) % m]); total += seg[i]; }

            var output = new List<Point2d>(n);
            // A zero-length loop yields n copies of its first point.
            if (total < 1e-12)
            {
                for (int k = 0; k < n; k++) output.Add(loop[0]);
                return output;
            }
            // Sample k sits at arc distance k*step. For a unit square (4 points, total 4) with
            // n=8, step is 0.5, giving the corners and edge midpoints. At k=1, dist=0.5 stays on
            // edge 0 with r=0.5, which is its midpoint.
            double step = total / n;
            double acc = 0;
            int idx = 0;
            for (int k = 0; k < n; k++)
            {
                double dist = k * step;
                // idx stops at m-1 so the wrap segment stays reachable, and dist never reaches
                // total because k stays below n.
                while (idx < m - 1 && acc + seg[idx] < dist) { acc += seg[idx]; idx++; }
                // A zero-length segment uses r=0 to avoid dividing by zero.
                double r = seg[idx] > 1e-12 ? (dist - acc) / seg[idx] : 0;
                var p0 = loop[idx];
                var p1 = loop[(idx + 1) % m];
                output.Add(new Point2d(p0.X + (p1.X - p0.X) * r, p0.Y + (p1.Y - p0.Y) * r));
            }
            return output;
        }

        /// <summary>
        /// Points run counterclockwise from angle 0 on the local +X side, with no closing repeat.
        /// </summary>
        private static List<Point2d> CircleLoop(Point2d c, double r, int seg)
        {
            var pts = new List<Point2d>(seg);
            for (int i = 0; i < seg; i++)
            {
                double a = 2 * Math.PI * i / seg;
                pts.Add(new Point2d(c.X + r * Math.Cos(a), c.Y + r * Math.Sin(a)));
            }
            return pts;
        }

        /// <summary>
        /// Planar end-cap mesh of the section in the local YZ plane (from all boundary curves).
        /// Built once and cached.
        /// </summary>
        public Mesh CapMeshLocal()
        {
            if (_capTried) return _capMesh;
            _capTried = true;
            // Local X maps to world Y and local Y to world Z at scale 1, so a vertex's Y and Z are
            // its section coordinates.
            var plane = new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis);
            var curves = BoundaryCurves(plane, 1.0);
            if (curves.Count == 0) return null;
            // Uses a fixed tolerance of 1e-4 and the fast render meshing settings, independent of
            // any document tolerance.
            var breps = Brep.CreatePlanarBreps(curves, 1e-4);
            if (breps == null || breps.Length == 0) return null;
            var result = new Mesh();
            var p = MeshingParameters.FastRenderMesh;
            foreach (var br in breps)
            {
                var meshes = Mesh.CreateFromBrep(br, p);
                if (meshes == null) continue;
                foreach (var m in meshes) { if (m != null) result.Append(m); }
            }
            _capMesh = result.Faces.Count > 0 ? result : null;
            return _capMesh;
        }

        /// <summary>
        /// Each call builds a new mesh, so callers may alter the result without touching the cached
        /// local mesh.
        /// </summary>
        public Mesh CapMesh(Plane plane)
        {
            var local = CapMeshLocal();
            if (local == null) return null;
            var result = new Mesh();
            for (int i = 0; i < local.Vertices.Count; i++)
            {
                var v = local.Vertices[i];
                // Reads back Y and Z as the local 2D coordinates and places them on the target
                // plane. No scale is applied, and face indices carry over unchanged.
                result.Vertices.Add(plane.PointAt(v.Y, v.Z));
            }
            foreach (var f in local.Faces)
            {
                if (f.IsQuad) result.Faces.AddFace(f.A, f.B, f.C, f.D);
                else result.Faces.AddFace(f.A, f.B, f.C);
            }
            result.Normals.ComputeNormals();
            return result;
        }
    }
}
