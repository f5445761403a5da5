// Stand-in for RhinoCommon, written for this project: covers only what the AlnoVio plug-in calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
    /// <summary>Triangle (C == D) or quad face of a mesh.</summary>
    public struct MeshFace
    {
        public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int D { get; set; }
        public bool IsQuad => C != D;
        public bool IsTriangle => C == D;
    }

    /// <summary>Meshing settings; the stand-in meshes from each face's sampled boundaries.</summary>
    public class MeshingParameters
    {
        public static MeshingParameters FastRenderMesh => new MeshingParameters();
    }

    /// <summary>Polygon mesh: vertices (kept in double precision, read back as Point3f), faces, normals, colours and topology.</summary>
    public class Mesh : GeometryBase
    {
        internal int _version;
        private int _topoVersion = -1;
        private MeshTopologyVertexList _tv;
        private MeshTopologyEdgeList _te;

        public Mesh()
        {
            Vertices = new MeshVertexList(this);
            Faces = new MeshFaceList(this);
            Normals = new MeshVertexNormalList(this);
            FaceNormals = new MeshFaceNormalList(this);
            VertexColors = new MeshVertexColorList();
        }

        public MeshVertexList Vertices { get; }
        public MeshFaceList Faces { get; }
        public MeshVertexNormalList Normals { get; }
        public MeshFaceNormalList FaceNormals { get; }
        public MeshVertexColorList VertexColors { get; }
        public MeshTopologyVertexList TopologyVertices { get { BuildTopology(); return _tv; } }
        public MeshTopologyEdgeList TopologyEdges { get { BuildTopology(); return _te; } }

        /// <summary>Adds the other mesh's vertices and faces; normals and colours are kept only when every part has them.</summary>
        public void Append(Mesh other)
        {
            if (other == null || other.Vertices.Count == 0) return;
            int off = Vertices.Count, foff = Faces.Count;
            bool cols = VertexColors.Count == off && other.VertexColors.Count == other.Vertices.Count;
            bool nrm = Normals.Count == off && other.Normals.Count == other.Vertices.Count;
            bool fn = FaceNormals.Count == foff && other.FaceNormals.Count == other.Faces.Count;
            for (int i = 0; i < other.Vertices.Count; i++) Vertices.Add(other.Vertices.Get(i));
            foreach (var f in other.Faces) Faces.AddFace(f.A + off, f.B + off, f.C + off, f.D + off);
            if (cols) for (int i = 0; i < other.VertexColors.Count; i++) VertexColors.Add(other.VertexColors[i]); else VertexColors.Clear();
            if (nrm) Normals._n.AddRange(other.Normals._n); else Normals._n.Clear();
            if (fn) FaceNormals._n.AddRange(other.FaceNormals._n); else FaceNormals._n.Clear();
        }

        public override BoundingBox GetBoundingBox(bool accurate)
        {
            var bb = BoundingBox.Empty;
            for (int i = 0; i < Vertices.Count; i++) bb.Union(Vertices.Get(i));
            return bb;
        }

        internal Vector3d FaceNormal(MeshFace f)
        {
            Point3d a = Vertices.Get(f.A), b = Vertices.Get(f.B), c = Vertices.Get(f.C), d = Vertices.Get(f.D);
            return f.IsQuad ? Vector3d.CrossProduct(c - a, d - b) : Vector3d.CrossProduct(b - a, c - a);
        }

        /// <summary>Topology vertices group mesh vertices at identical (single-precision) positions.</summary>
        private void BuildTopology()
        {
            if (_topoVersion == _version && _tv != null) return;
            var key = new Dictionary<(float, float, float), int>();
            var groups = new List<List<int>>();
            var topOf = new int[Vertices.Count];
            for (int i = 0; i < Vertices.Count; i++)
            {
                var p = Vertices[i];
                var pk = (p.X + 0f, p.Y + 0f, p.Z + 0f);
                if (!key.TryGetValue(pk, out int t)) { t = groups.Count; key[pk] = t; groups.Add(new List<int>()); }
                groups[t].Add(i);
                topOf[i] = t;
            }
            var edgeIndex = new Dictionary<(int, int), int>();
            var pairs = new List<IndexPair>();
            var faces = new List<List<int>>();
            for (int fi = 0; fi < Faces.Count; fi++)
            {
                var f = Faces[fi];
                int[] c = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
                for (int k = 0; k < c.Length; k++)
                {
                    int a = topOf[c[k]], b = topOf[c[(k + 1) % c.Length]];
                    if (a == b) continue;
                    var e = (Math.Min(a, b), Math.Max(a, b));
                    if (!edgeIndex.TryGetValue(e, out int ei))
                    {
                        ei = pairs.Count; edgeIndex[e] = ei;
                        pairs.Add(new IndexPair(e.Item1, e.Item2)); faces.Add(new List<int>());
                    }
                    faces[ei].Add(fi);
                }
            }
            _tv = new MeshTopologyVertexList(groups.Select(g => g.ToArray()).ToList());
            _te = new MeshTopologyEdgeList(this, pairs, faces.Select(l => l.ToArray()).ToList());
            _topoVersion = _version;
        }

        /// <summary>One mesh per brep face: planar faces triangulated (holes bridged, ears clipped), ruled faces as quad strips.</summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters)
        {
            // The meshingParameters argument is never read, so FastRenderMesh and any other
            // settings give the same meshes here, whereas RhinoCommon uses them to set how dense
            // and accurate the brep meshes are.
            if (brep == null || brep._faces.Count == 0) return null;
            return brep._faces.Select(f => f.ToMesh()).Where(m => m != null && m.Faces.Count > 0).ToArray();
        }
    }
}

namespace Rhino.Geometry.Collections
{
    public class MeshVertexList
    {
        private readonly Mesh _m;
        private List<Point3d> _p = new List<Point3d>();
        internal MeshVertexList(Mesh m) { _m = m; }
        public int Count => _p.Count;
        /// <summary>
        /// This indexer is read-only in this stub, while RhinoCommon's vertex list indexer also has
        /// a setter for replacing a vertex in place.
        /// </summary>
        public Point3f this[int index] => new Point3f((float)_p[index].X, (float)_p[index].Y, (float)_p[index].Z);
        internal Point3d Get(int index) => _p[index];
        public int Add(Point3d vertex) { _p.Add(vertex); _m._version++; return _p.Count - 1; }
        public int Add(double x, double y, double z) => Add(new Point3d(x, y, z));

        /// <summary>Welds vertices at identical positions (and normals/colours unless ignored), remapping the faces.</summary>
        public bool CombineIdentical(bool ignoreNormals, bool ignoreAdditional)
        {
            int n = Count;
            bool useN = !ignoreNormals && _m.Normals.Count == n, useC = !ignoreAdditional && _m.VertexColors.Count == n;
            bool keepN = _m.Normals.Count == n, keepC = _m.VertexColors.Count == n;
            var map = new int[n];
            var seen = new Dictionary<(float, float, float, float, float, float, int), int>();
            var np = new List<Point3d>();
            var nn = new List<Vector3f>();
            var nc = new List<Color>();
            for (int i = 0; i < n; i++)
            {
                Point3f p = this[i];
                Vector3f v = useN ? _m.Normals[i] : default;
                var k = (p.X + 0f, p.Y + 0f, p.Z + 0f, v.X + 0f, v.Y + 0f, v.Z + 0f, useC ? _m.VertexColors[i].ToArgb() : 0);
                if (!seen.TryGetValue(k, out int j))
                {
                    j = np.Count; seen[k] = j; np.Add(_p[i]);
                    if (keepN) nn.Add(_m.Normals[i]);
                    if (keepC) nc.Add(_m.VertexColors[i]);
                }
                map[i] = j;
            }
            if (np.Count == n) return true;
            _p = np;
            _m.Normals._n.Clear(); _m.Normals._n.AddRange(nn);
            _m.VertexColors.Clear(); foreach (var c in nc) _m.VertexColors.Add(c);
            _m.Faces.Remap(map);
            _m._version++;
            return true;
        }
    }

    public class MeshFaceList : IEnumerable<MeshFace>
    {
        private readonly Mesh _m;
        private readonly List<MeshFace> _f = new List<MeshFace>();
        internal MeshFaceList(Mesh m) { _m = m; }
        public int Count => _f.Count;
        public MeshFace this[int index] => _f[index];
        public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(vertex1, vertex2, vertex3, vertex3);
        public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4)
        {
            _f.Add(new MeshFace(vertex1, vertex2, vertex3, vertex4));
            _m._version++;
            return _f.Count - 1;
        }
        /// <summary>Average of the face's corners.</summary>
        public Point3d GetFaceCenter(int faceIndex)
        {
            var f = _f[faceIndex];
            var s = _m.Vertices.Get(f.A) + _m.Vertices.Get(f.B) + _m.Vertices.Get(f.C);
            return f.IsQuad ? (s + _m.Vertices.Get(f.D)) / 4 : s / 3;
        }
        internal void Remap(int[] map)
        {
            for (int i = 0; i < _f.Count; i++) { var f = _f[i]; _f[i] = new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D]); }
        }
        public IEnumerator<MeshFace> GetEnumerator() => _f.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MeshVertexNormalList
    {
        private readonly Mesh _m;
        internal readonly List<Vector3f> _n = new List<Vector3f>();
        internal MeshVertexNormalList(Mesh m) { _m = m; }
        public int Count => _n.Count;
        public Vector3f this[int index] => _n[index];
        /// <summary>Vertex normals: unit sum of the area-weighted normals of the faces using each vertex.</summary>
        public bool ComputeNormals()
        {
            var acc = new Vector3d[_m.Vertices.Count];
            foreach (var f in _m.Faces)
            {
                var n = _m.FaceNormal(f);
                acc[f.A] += n; acc[f.B] += n; acc[f.C] += n;
                if (f.IsQuad) acc[f.D] += n;
            }
            _n.Clear();
            foreach (var v in acc) { var u = v; u.Unitize(); _n.Add(new Vector3f((float)u.X, (float)u.Y, (float)u.Z)); }
            return _m.Faces.Count > 0;
        }
    }

    public class MeshFaceNormalList
    {
        private readonly Mesh _m;
        internal readonly List<Vector3f> _n = new List<Vector3f>();
        internal MeshFaceNormalList(Mesh m) { _m = m; }
        public int Count => _n.Count;
        public Vector3f this[int index] => _n[index];
        public bool ComputeFaceNormals()
        {
            _n.Clear();
            foreach (var f in _m.Faces) { var u = _m.FaceNormal(f); u.Unitize(); _n.Add(new Vector3f((float)u.X, (float)u.Y, (float)u.Z)); }
            return true;
        }
    }

    public class MeshVertexColorList
    {
        private readonly List<Color> _c = new List<Color>();
        internal MeshVertexColorList() { }
        public int Count => _c.Count;
        public Color this[int index] { get => _c[index]; set => _c[index] = value; }
        public int Add(Color color) { _c.Add(color); return _c.Count - 1; }
        public void Clear() => _c.Clear();
    }

    public class MeshTopologyVertexList
    {
        private readonly List<int[]> _g;
        internal MeshTopologyVertexList(List<int[]> groups) { _g = groups; }
        public int Count => _g.Count;
        /// <summary>Mesh vertices sharing this topology vertex's position.</summary>
        public int[] MeshVertexIndices(int topologyVertexIndex) => (int[])_g[topologyVertexIndex].Clone();
    }

    public class MeshTopologyEdgeList
    {
        private readonly Mesh _m;
        private readonly List<IndexPair> _v;
        private readonly List<int[]> _f;
        internal MeshTopologyEdgeList(Mesh m, List<IndexPair> ends, List<int[]> faces) { _m = m; _v = ends; _f = faces; }
        public int Count => _v.Count;
        public int[] GetConnectedFaces(int topologyEdgeIndex) => (int[])_f[topologyEdgeIndex].Clone();
        public IndexPair GetTopologyVertices(int topologyEdgeIndex) => _v[topologyEdgeIndex];
        public Line EdgeLine(int topologyEdgeIndex)
        {
            var e = _v[topologyEdgeIndex];
            var tv = _m.TopologyVertices;
            return new Line(_m.Vertices.Get(tv.MeshVertexIndices(e.I)[0]), _m.Vertices.Get(tv.MeshVertexIndices(e.J)[0]));
        }
    }
}
