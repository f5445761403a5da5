using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Rhino.Display;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    public class QuadView : AlnovioResultsComponent
    {
        internal int ModeState = 0;          // panel: 0 mesh, 1 displacement, 2 forces, 3 stresses
        internal int ComponentState = 0;
        internal int MeshColorState = 0;
        internal bool DeformState = true;    // panel: deformed shape on
        internal bool ThicknessState = false;
        internal double OpacityState = 1.0;
        internal int EdgesState = 1;         // panel: 0 = none, 1 = feature edges, 2 = mesh edges
        internal int ColorModeState = 1;
        internal int FillState = 1;
        internal int IsoState = 0;
        internal int LevelsState = 1;        // panel: index into LevelOptions
        internal int FibreState = 0;         // panel: 0 top, 1 bot, 2 mid
        internal bool HasLegend;
        internal double LegendMin, LegendMax;
        internal string LegendLabel = "";
        internal VisSettingsData VsState = VisSettingsData.Default;

        private static readonly string[] ForceLabels = { "mxx", "myy", "mxy", "vx", "vy", "nx", "ny", "nxy" };
        private static readonly string[] StressLabels = { "σx", "σy", "τxy", "σz", "σ1", "σ2", "σv" };
        private static readonly string[] FibreNames = { "Top", "Bot", "Mid" };
        private static readonly Color SofistikStd = Color.FromArgb(110, 206, 240);
        private static readonly Color[] Palette = {
            Color.FromArgb(60, 100, 200), Color.FromArgb(200, 60, 60), Color.FromArgb(60, 180, 80),
            Color.FromArgb(230, 140, 40), Color.FromArgb(140, 60, 200), Color.FromArgb(40, 180, 180),
        };
        /// <summary>
        /// LevelsState is clamped into LevelOptions, so an out-of-range value read from a file
        /// falls back to the nearest end (5 or 20) instead of throwing.
        /// </summary>
        private int LevelCount() => LevelOptions[Math.Max(0, Math.Min(LevelsState, LevelOptions.Length - 1))];
        private static readonly int[] LevelOptions = { 5, 10, 15, 20 };

        private readonly List<Mesh> _meshes = new List<Mesh>();
        private readonly List<DisplayMaterial> _materials = new List<DisplayMaterial>();
        private readonly List<Line> _featureEdges = new List<Line>();
        private readonly List<Line> _isoLines = new List<Line>();
        private readonly List<(Point3d pt, string text)> _isoLabels = new List<(Point3d, string)>();
        private BoundingBox _bbox = BoundingBox.Empty;

        /// <summary>
        /// Holds the lookups shared across one mesh build. It is passed by ref so that vmap, vnode
        /// and the mesh grow together.
        /// </summary>
        private struct MeshBuildState
        {
            public Dictionary<int, Point3d> nodes;
            public Dictionary<int, SectionResultReader.NodeDisp> disp;
            public double defScale;
            public Dictionary<int, int> vmap;
            public Mesh mesh;
            public List<int> vnode;
        }

        public QuadView() : base(
            "Quad View", "QView",
            "Shell/quad result viewer — mesh, deformed, thickened, coloured by result.",
            "Visualise")
        { }

        public override System.Guid ComponentGuid =>
            new System.Guid("A1B2C3D4-E5F6-7890-ABCD-400000000010");

        protected override System.Drawing.Color IconColor => System.Drawing.Color.FromArgb(147, 51, 234);

        public override bool IsPreviewCapable => true;
        public override BoundingBox ClippingBox => _bbox;

        public override void CreateAttributes() => m_attributes = new QuadViewAttributes(this);

        // ── persistence ──

        public override bool Write(GH_IO.Serialization.GH_IWriter w)
        {
            // Keys must match those in Read exactly. A renamed key silently reverts that setting
            // to its default on load.
            w.SetInt32("ModeState", ModeState);
            w.SetInt32("ComponentState", ComponentState);
            w.SetInt32("MeshColorState", MeshColorState);
            w.SetBoolean("DeformState", DeformState);
            w.SetBoolean("ThicknessState", ThicknessState);
            w.SetDouble("OpacityState", OpacityState);
            w.SetInt32("EdgesState", EdgesState);
            w.SetInt32("ColorModeState", ColorModeState);
            w.SetInt32("FillState", FillState);
            w.SetInt32("IsoState", IsoState);
            w.SetInt32("LevelsState", LevelsState);
            w.SetInt32("FibreState", FibreState);
            // The base state is written after the panel state, and Read restores it in the same
            // way.
            return base.Write(w);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader r)
        {
            int iv = 0;
            bool bv = false;
            double dv = 0.0;
            // Each key is optional. A file written without it keeps the field's current default,
            // so older files still load. The shared iv/bv/dv holders are only assigned when TryGet
            // succeeds.
            if (r.TryGetInt32("ModeState", ref iv)) ModeState = iv;
            if (r.TryGetInt32("ComponentState", ref iv)) ComponentState = iv;
            if (r.TryGetInt32("MeshColorState", ref iv)) MeshColorState = iv;
            if (r.TryGetBoolean("DeformState", ref bv)) DeformState = bv;
            if (r.TryGetBoolean("ThicknessState", ref bv)) ThicknessState = bv;
            if (r.TryGetDouble("OpacityState", ref dv)) OpacityState = dv;
            if (r.TryGetInt32("EdgesState", ref iv)) EdgesState = iv;
            if (r.TryGetInt32("ColorModeState", ref iv)) ColorModeState = iv;
            if (r.TryGetInt32("FillState", ref iv)) FillState = iv;
            if (r.TryGetInt32("IsoState", ref iv)) IsoState = iv;
            if (r.TryGetInt32("LevelsState", ref iv)) LevelsState = iv;
            if (r.TryGetInt32("FibreState", ref iv)) FibreState = iv;
            return base.Read(r);
        }

        // ── I/O ──

        protected override void RegisterResultInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Group", "Grp", "Filter by group (-1 = all)",
                GH_ParamAccess.item, -1);
            pManager.AddNumberParameter("Deformation Scale", "DS", "Displacement exaggeration",
                GH_ParamAccess.item, 1.0);
            // Index 3 is the Deformation Scale added just above, so the base class must register
            // exactly three inputs before these. Adding one there shifts these indices.
            pManager[3].Optional = true;
            // A custom result gradient overrides the chosen preset.
            pManager.AddColourParameter("Gradient", "Grad",
                "Custom colour gradient (list of colours; overrides the panel preset)",
                GH_ParamAccess.list);
            // The gradient is a list input; marking it optional lets the component solve with
            // nothing wired.
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Coloured shell mesh (deformed/thickened per the panel)", GH_ParamAccess.item);
            pManager.AddTextParameter("Legend", "Leg", "Colour legend value bands", GH_ParamAccess.list);
            pManager.AddBrepParameter("Brep", "B", "Shell as Brep (built only when wired)", GH_ParamAccess.item);
            // Result tags — one per quad, centred on its face.
            pManager.AddTextParameter("Labels", "L", "Per-quad result value (result modes)", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "Pt", "Per-quad centroid for the labels", GH_ParamAccess.list);
            pManager.AddPointParameter("Max", "Mx", "Location of the maximum value", GH_ParamAccess.item);
            pManager.AddPointParameter("Min", "Mn", "Location of the minimum value", GH_ParamAccess.item);
        }

        // ── build ──

        private void AddDisplayMesh(Mesh m, DisplayMaterial mat) { _meshes.Add(m); _materials.Add(mat); }

        private static void AppendFace(Mesh dst, Mesh src, MeshFace f)
        {
            // Vertices are copied, not shared, so each appended face gets its own corners. A quad
            // adds 4 vertices and a triangle 3, and bi is the first of them.
            int bi = dst.Vertices.Count;
            dst.Vertices.Add(src.Vertices[f.A]); dst.Vertices.Add(src.Vertices[f.B]); dst.Vertices.Add(src.Vertices[f.C]);
            if (f.IsQuad) { dst.Vertices.Add(src.Vertices[f.D]); dst.Faces.AddFace(bi, bi + 1, bi + 2, bi + 3); }
            else dst.Faces.AddFace(bi, bi + 1, bi + 2);
        }

        private Point3d DisplacedNode(int node, ref MeshBuildState st)
        {
            // A node missing from the node table is placed at the origin rather than skipped, so
            // the face still keeps its vertex count.
            Point3d p = st.nodes.TryGetValue(node, out var np) ? np : Point3d.Origin;
            // Displacement is applied only when the deformed shape is on and the node has a
            // result. Otherwise the undeformed position is used. Example: Uz = 0.01 with defScale
            // 50 lifts the node by 0.5.
            if (DeformState && st.disp != null && st.disp.TryGetValue(node, out var d))
                p += new Vector3d(d.Ux, d.Uy, d.Uz) * st.defScale;
            return p;
        }

        private int VertexFor(int node, ref MeshBuildState st)
        {
            // Each node gets one mesh vertex, so adjacent faces share it. vnode[idx] maps the
            // vertex back to its node and must stay in step with the vertex list.
            if (st.vmap.TryGetValue(node, out var idx)) return idx;
            idx = st.mesh.Vertices.Count;
            // The vertex position is fixed when it is first created. Changing DeformState or
            // defScale afterwards needs a fresh build state.
            st.mesh.Vertices.Add(DisplacedNode(node, ref st));
            st.vmap[node] = idx;
            st.vnode.Add(node);
            return idx;
        }

        // ── I/O ──

        private static List<string> BuildLegend(double min, double max)
        {
            // Always 10 bands.
            const int bands = 10;
            var entries = new List<string>();
            // With min equal to max, every band shows the same value. The band count here is fixed
            // and does not follow LevelCount.
            for (int i = bands - 1; i >= 0; i--)
                entries.Add($"{min + (max - min) * i / (bands - 1):0.###}");
            return entries;
        }

        private void BuildTagOutputs(IGH_DataAccess DA, Mesh mesh, List<double> faceVal, double[] vval, int mode)
        {
            // Output indices 3 to 6 follow the registration order: Labels, Points, Max, Min.
            if (mode < 1 || mode > 3)                     // Mesh mode: blank tags, no min/max points
            {
                DA.SetDataList(3, new List<string>());
                DA.SetDataList(4, new List<Point3d>());
                DA.SetData(5, null);
                DA.SetData(6, null);
                return;
            }
            var labels = new List<string>();
            var pts = new List<Point3d>();
            // The sentinels start at the opposite extremes so the first face always replaces both.
            // If the mesh has no faces, any stays false and Max/Min are set to null rather than to
            // Origin.
            double mx = double.MinValue, mn = double.MaxValue;
            Point3d pmax = Point3d.Origin, pmin = Point3d.Origin;
            bool any = false;
            for (int fi = 0; fi < mesh.Faces.Count; fi++)
            {
                var f = mesh.Faces[fi];
                // Displacement mode averages the per-vertex values over the face's corners, so
                // vval must be indexed by mesh vertex. Forces and stresses read faceVal, which
                // must hold one entry per mesh face in face order.
                double v = (mode == 2 || mode == 3)
                    ? faceVal[fi]                         // forces/stress: stored face value
                    : (vval[f.A] + vval[f.B] + vval[f.C] + (f.IsQuad ? vval[f.D] : 0.0)) / (f.IsQuad ? 4.0 : 3.0);
                var c = mesh.Faces.GetFaceCenter(fi);
                labels.Add($"{v:0.###}");                 // per quad, not per node/corner
                pts.Add(c);
                // The comparisons are strict, so on ties the first face reaching the extreme keeps
                // the point.
                if (v > mx) { mx = v; pmax = c; }
                if (v < mn) { mn = v; pmin = c; }
                any = true;
            }
            DA.SetDataList(3, labels);
            DA.SetDataList(4, pts);
            DA.SetData(5, any ? pmax : (object)null);
            DA.SetData(6, any ? pmin : (object)null);
        }

        // ── viewport ──

        private static string ModeName(int m) => m switch { 1 => "Displacement", 2 => "Forces", 3 => "Stresses", _ => "Mesh" };

        /// <summary>Draws the prepared shell meshes shaded with their material, or in vertex colours
        /// where no material is set.</summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            for (int i = 0; i < _meshes.Count; i++)
            {
                // The material list may be shorter than the mesh list; meshes past its end fall
                // back to vertex colours.
                var mat = i < _materials.Count ? _materials[i] : null;
                if (mat != null) args.Display.DrawMeshShaded(_meshes[i], mat);
                else args.Display.DrawMeshFalseColors(_meshes[i]);   // no material: vertex colours
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // The alpha of 70 keeps the edges faint over the shaded mesh.
            var grey = Color.FromArgb(70, 0, 0, 0);
            if (EdgesState == 2)
            {
                foreach (var mh in _meshes) args.Display.DrawMeshWires(mh, grey);
            }
            else if (EdgesState == 1)
            {
                foreach (var le in _featureEdges) args.Display.DrawLine(le, grey, 1);
            }
            // Iso labels are drawn only together with iso lines, so labels without lines never
            // appear.
            if (_isoLines.Count > 0)
            {
                var iso = Color.FromArgb(35, 35, 35);
                foreach (var le in _isoLines) args.Display.DrawLine(le, iso, 2);
                foreach (var (pt, text) in _isoLabels)      // value shown on each iso line
                    args.Display.DrawDot(pt, text, Color.White, Color.Black);
            }
        }
    }
}
