/*
 * Builds and inspects Rhino meshes with three independent methods that share no state. Thicken
 * offsets a surface mesh along its vertex normals into a top and a bottom shell, then closes its
 * naked edges with quad walls. BuildTube places rings of points on perpendicular frames along a
 * curve and stitches neighbouring rings into quads. FeatureEdges merges meshes, welds them, and
 * returns lines for naked edges and for edges whose two faces bend past an angle. Thicken
 * recomputes normals on the mesh passed to it, so that input is changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace ALNOVIO.GH.Core
{
    public static class MeshUtil
    {
        /// <summary>
        /// Extrude a mesh along vertex normals from hBot to hTop, closing
        /// the boundary with walls.
        /// </summary>
        public static Mesh Thicken(Mesh m, double hTop, double hBot)
        {
            // Returns the input itself, not a copy, when it is null, has no faces, or the band is
            // empty or inverted; hTop 0.5 with hBot 0.5 gives zero thickness, so m comes back
            // unchanged.
            if (m == null || m.Faces.Count == 0 || hTop - hBot <= 1e-9) return m;
            // Normals are computed here so that m.Normals[i] below holds one normal per vertex, in
            // step with the vertex list.
            m.Normals.ComputeNormals();
            int n = m.Vertices.Count;
            // Result vertex i (0..n-1) is input vertex i moved by hTop along its normal, and
            // vertex n+i is the same vertex moved by hBot, so a bottom index is always the top
            // index plus n.
            var r = new Mesh();

            // Top and bottom shells
            for (int i = 0; i < n; i++)
                r.Vertices.Add(new Point3d(m.Vertices[i]) + new Vector3d(m.Normals[i]) * hTop);
            for (int i = 0; i < n; i++)
                r.Vertices.Add(new Point3d(m.Vertices[i]) + new Vector3d(m.Normals[i]) * hBot);
            foreach (var f in m.Faces)
            {
                if (f.IsQuad)
                {
                    r.Faces.AddFace(f.A, f.B, f.C, f.D);
                    // The bottom copy lists its corners in reverse, so its normals point away from
                    // the top shell's.
                    r.Faces.AddFace(n + f.D, n + f.C, n + f.B, n + f.A);
                }
                else
                {
                    r.Faces.AddFace(f.A, f.B, f.C);
                    r.Faces.AddFace(n + f.C, n + f.B, n + f.A);
                }
            }

            // Boundary walls
            var eds = m.TopologyEdges;
            for (int i = 0; i < eds.Count; i++)
            {
                // Only naked edges, those with exactly one adjacent face, get a wall; edges shared
                // by two or more faces are skipped.
                if (eds.GetConnectedFaces(i).Length != 1) continue;
                var tp = eds.GetTopologyVertices(i);
                // A topology vertex can map to several mesh vertices, and the first one is taken
                // for each end.
                int ta = m.TopologyVertices.MeshVertexIndices(tp.I)[0];
                int tb = m.TopologyVertices.MeshVertexIndices(tp.J)[0];
                // The wall runs against the edge's direction in its face, so its winding agrees
                // with the top and bottom shells and the solid stays outward facing.
                var fc = m.Faces[eds.GetConnectedFaces(i)[0]];
                int[] cs = fc.IsQuad ? new[] { fc.A, fc.B, fc.C, fc.D } : new[] { fc.A, fc.B, fc.C };
                int k = Array.IndexOf(cs, ta);
                // If ta is followed by tb in the face's corner order, the edge runs ta to tb in
                // that face, so the ends are swapped; if ta is not among the corners, the order is
                // left as it is.
                if (k >= 0 && cs[(k + 1) % cs.Length] == tb) { int s = ta; ta = tb; tb = s; }
                // With n = 4 and a face edge 1 to 2, the swap gives ta 2 and tb 1, so the wall is
                // 2, 1, 5, 6.
                r.Faces.AddFace(ta, tb, n + tb, n + ta);
            }
            // Colours are copied only when every vertex has one, and each is added twice so that
            // top vertex i and bottom vertex n+i share their source colour.
            if (m.VertexColors.Count == n)
            {
                for (int i = 0; i < n; i++) r.VertexColors.Add(m.VertexColors[i]);
                for (int i = 0; i < n; i++) r.VertexColors.Add(m.VertexColors[i]);
            }
            r.Normals.ComputeNormals();
            return r;
        }

        /// <summary>Tube of constant radius along a curve.</summary>
        public static Mesh BuildTube(Curve crv, double radius,
            int nAlong, int nAround, Func<double, System.Drawing.Color> colorAt = null)
        {
            // Returns null rather than an empty mesh for a missing curve, a radius of zero or
            // less, or a curve that cannot be divided or framed.
            if (crv == null || radius <= 0) return null;
            // Quads need at least two rings and three points per ring, so smaller counts are
            // raised; nAlong 1 becomes 2.
            nAlong = Math.Max(2, nAlong);
            nAround = Math.Max(3, nAround);
            var t = crv.DivideByCount(nAlong - 1, true);
            if (t == null || t.Length < 2) return null;
            var frames = crv.GetPerpendicularFrames(t);
            if (frames == null || frames.Length < 2) return null;
            var m = new Mesh();
            int nf = frames.Length;
            for (int i = 0; i < nf; i++)
            {
                var pl = frames[i];
                // Colour is sampled at the ring's fraction along the tube, 0 for the first ring
                // and 1 for the last; without colorAt no vertex colours are added.
                System.Drawing.Color? col = colorAt?.Invoke(i / (double)(nf - 1));
                for (int j = 0; j < nAround; j++)
                {
                    // Angles step by 2π/nAround, so nAround 4 puts points at 0°, 90°, 180° and
                    // 270° in the frame's XY plane.
                    double a = 2 * Math.PI * j / nAround;
                    var p = pl.Origin
                        + pl.XAxis * (radius * Math.Cos(a))
                        + pl.YAxis * (radius * Math.Sin(a));
                    m.Vertices.Add(p);
                    if (col.HasValue) m.VertexColors.Add(col.Value);
                }
            }
            // A closed curve divides without a repeated end point, so its last ring joins back to
            // the first.
            int rings = crv.IsClosed ? nf : nf - 1;
            for (int i = 0; i < rings; i++)
            {
                int i1 = (i + 1) % nf;
                for (int j = 0; j < nAround; j++)
                {
                    // Index is ring * nAround + position; with nAround 8, ring 2 and j 7 this
                    // gives a 23, b 16 (wrapping to the ring's start), c 24 and d 31.
                    int a = i * nAround + j;
                    int b = i * nAround + ((j + 1) % nAround);
                    int c = i1 * nAround + ((j + 1) % nAround);
                    int d = i1 * nAround + j;
                    m.Faces.AddFace(a, b, c, d);
                }
            }
            m.Normals.ComputeNormals();
            return m;
        }

        /// <summary>
        /// Feature edges: boundary edges plus creases where adjacent faces
        /// bend more than angleDeg.
        /// </summary>
        public static List<Line> FeatureEdges(
            IEnumerable<Mesh> meshes, double angleDeg = 25.0)
        {
            var lines = new List<Line>();
            var all = new Mesh();
            // Null entries are skipped, and all meshes are appended into one so that edges shared
            // between separate inputs can become interior.
            foreach (var m in meshes) if (m != null) all.Append(m);
            if (all.Faces.Count == 0) return lines;
            // Welding identical vertices, ignoring normals and other per-vertex data, joins
            // coincident faces into shared topology edges; without it every such edge would count
            // as naked.
            all.Vertices.CombineIdentical(true, true);
            all.FaceNormals.ComputeFaceNormals();
            var eds = all.TopologyEdges;
            // Threshold on the dot product of unit face normals: the default 25° gives about
            // 0.906, and faces bending more than that fall below it.
            double cos = Math.Cos(angleDeg * Math.PI / 180.0);
            for (int i = 0; i < eds.Count; i++)
            {
                var faces = eds.GetConnectedFaces(i);
                if (faces == null) continue;
                if (faces.Length == 1) { lines.Add(eds.EdgeLine(i)); continue; }
                // An edge with no faces is skipped; with more than two faces, only the first two
                // are compared.
                if (faces.Length < 2) continue;
                var n0 = new Vector3d(all.FaceNormals[faces[0]]);
                var n1 = new Vector3d(all.FaceNormals[faces[1]]);
                if (n0 * n1 < cos) lines.Add(eds.EdgeLine(i));
            }
            return lines;
        }
    }
}
