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
    /// <summary>Quad View's render modes, numbered as QuadView.ModeState and the panel's
    /// ModeNames count them.</summary>
    internal enum ViewMode { Mesh = 0, Displacement = 1, Forces = 2, Stresses = 3 }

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
            SubCategories.Visualise)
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

        // ── solve ──

        protected override unsafe void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            if (!GetLoadCase(DA, out int lc)) return;
            int grp = -1;
            DA.GetData(2, ref grp);
            double defScale = 1.0;
            DA.GetData(3, ref defScale);
            var vs = new VisSettingsData { ColorMode = ColorModeState };
            // A wired gradient overrides the panel preset; an empty list keeps the preset.
            var customGrad = new List<Color>();
            if (DA.GetDataList(4, customGrad) && customGrad.Count > 0) vs.CustomGradient = customGrad;
            // Kept so the panel's gradient bar shows the colours of this solve.
            VsState = vs;

            // Preview lists are rebuilt on every solve, so nothing from an earlier solve is drawn.
            _meshes.Clear(); _materials.Clear(); _featureEdges.Clear();
            _isoLines.Clear(); _isoLabels.Clear();
            _bbox = BoundingBox.Empty;

            // Out-of-range states count as Mesh mode, as in ModeName and BuildTagOutputs.
            int mode = ModeState >= 1 && ModeState <= 3 ? ModeState : 0;
            int divisor = GroupHelper.GetDivisor(cdb);
            var st = new MeshBuildState
            {
                nodes = NodeLookup.Build(cdb),
                // Displacements are needed for the deformed shape and for the displacement colours.
                disp = DeformState || mode == 1 ? SectionResultReader.ReadDisplacements(cdb, lc) : null,
                defScale = defScale,
                vmap = new Dictionary<int, int>(),
                mesh = new Mesh(),
                vnode = new List<int>(),
            };

            // One face per quad, in read order, so face fi of the mesh is quads[fi].
            var quads = new List<CdbRecords.CQuad>();
            foreach (var q in cdb.ReadAll<CdbRecords.CQuad>(CdbRecords.KwhQuads, CdbRecords.KwlQuadData))
            {
                if (q.Nr <= 0) continue;
                if (grp >= 0 && GroupHelper.GetGroup(q.Nr, divisor) != grp) continue;
                bool tri = q.IsTriangle;
                int a = VertexFor(q.Node[0], ref st), b = VertexFor(q.Node[1], ref st), c = VertexFor(q.Node[2], ref st);
                if (tri) st.mesh.Faces.AddFace(a, b, c);
                else st.mesh.Faces.AddFace(a, b, c, VertexFor(q.Node[3], ref st));
                quads.Add(q);
            }
            if (quads.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No quad elements (kwh 200) found.");
                return;
            }
            Mesh mesh = st.mesh;

            // Values: faceVal per face (forces, stresses), vval per mesh vertex (displacement, and
            // the node averages of faceVal that the isolines follow).
            var faceVal = new List<double>();
            var vval = new double[mesh.Vertices.Count];
            double vmin = double.MaxValue, vmax = double.MinValue;
            int comp = ComponentState;
            // The panel counts the fibres Top, Bot, Mid; DerivedQuadStress takes bottom 0, top 1, mid 2.
            int fs = Math.Max(0, Math.Min(FibreState, FibreNames.Length - 1));
            int fibre = fs == 0 ? 1 : fs == 1 ? 0 : 2;
            if (mode == 1)
            {
                // A node without a displacement result counts as 0.
                for (int i = 0; i < vval.Length; i++)
                    vval[i] = st.disp.TryGetValue(st.vnode[i], out var d) ? d.Magnitude : 0.0;
            }
            else if (mode >= 2)
            {
                var res = mode == 2 ? SectionResultReader.ReadQuadForces(cdb, lc, comp)
                                    : SectionResultReader.ReadQuadStress(cdb, lc, comp);
                Dictionary<int, (double, double, double, double, double, double)> all = null;
                var sum = new double[vval.Length];
                var cnt = new int[vval.Length];
                for (int fi = 0; fi < quads.Count; fi++)
                {
                    var q = quads[fi];
                    // A quad with no stress record has its stress derived from its forces and
                    // thickness; a quad with no result at all counts as 0.
                    if (!res.TryGetValue(q.Nr, out double v) && mode == 3)
                    {
                        if (all == null) all = SectionResultReader.ReadQuadForcesAll(cdb, lc);
                        if (all.TryGetValue(q.Nr, out var f))
                            v = SectionResultReader.DerivedQuadStress(f, q.Thick[0], comp, fibre);
                    }
                    faceVal.Add(v);
                    var mf = mesh.Faces[fi];
                    foreach (int vi in mf.IsQuad ? new[] { mf.A, mf.B, mf.C, mf.D } : new[] { mf.A, mf.B, mf.C })
                    { sum[vi] += v; cnt[vi]++; }
                }
                for (int i = 0; i < vval.Length; i++) vval[i] = cnt[i] > 0 ? sum[i] / cnt[i] : 0.0;
            }
            if (mode == 1) foreach (double v in vval) { vmin = Math.Min(vmin, v); vmax = Math.Max(vmax, v); }
            else foreach (double v in faceVal) { vmin = Math.Min(vmin, v); vmax = Math.Max(vmax, v); }
            // With no values the bounds are still inverted; 0..1 keeps the legend and colours defined.
            if (vmin > vmax) { vmin = 0; vmax = 1; }

            int levels = LevelCount();
            Color ColorOf(double v)
            {
                if (FillState != 1) return vs.GetColor(v, vmin, vmax);
                // Banded: every value in a band takes the band's colour, the lowest band the
                // gradient's start and the highest its end.
                double t = vmax - vmin < 1e-20 ? 0.5 : (v - vmin) / (vmax - vmin);
                int k = Math.Max(0, Math.Min(levels - 1, (int)Math.Floor(t * levels)));
                return vs.GetColor((double)k / (levels - 1));
            }

            // Displacement colours the shared vertices, so the colours blend across faces. The
            // other modes give each face its own corners (AppendFace) and one colour, in quad order.
            Mesh cm;
            if (mode == 1)
            {
                cm = mesh;
                foreach (double v in vval) cm.VertexColors.Add(ColorOf(v));
            }
            else
            {
                cm = new Mesh();
                for (int fi = 0; fi < mesh.Faces.Count; fi++)
                {
                    var q = quads[fi];
                    // Mesh mode: SOFiSTiK blue, or a palette colour by material or by group.
                    int key = MeshColorState == 1 ? q.Mat : GroupHelper.GetGroup(q.Nr, divisor);
                    Color col = mode >= 2 ? ColorOf(faceVal[fi])
                        : MeshColorState == 1 || MeshColorState == 2 ? Palette[((key % Palette.Length) + Palette.Length) % Palette.Length]
                        : SofistikStd;
                    AppendFace(cm, mesh, mesh.Faces[fi]);
                    while (cm.VertexColors.Count < cm.Vertices.Count) cm.VertexColors.Add(col);
                }
            }
            cm.Normals.ComputeNormals();

            Mesh shown = cm;
            if (ThicknessState)
            {
                // Each element is thickened on its own, so elements of different thickness keep
                // their own, centred on the mid-surface.
                shown = new Mesh();
                for (int fi = 0; fi < cm.Faces.Count; fi++)
                {
                    var f = cm.Faces[fi];
                    var one = new Mesh();
                    AppendFace(one, cm, f);
                    foreach (int vi in f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C })
                        one.VertexColors.Add(cm.VertexColors[vi]);
                    var q = quads[fi];
                    double t = q.Thick[0];
                    shown.Append(MeshUtil.Thicken(one, t / 2, -t / 2));
                }
                shown.Normals.ComputeNormals();
            }

            if (mode == 0)
            {
                // Mesh mode is drawn shaded, one mesh per colour, so each material carries the
                // opacity. Transparency is the inverse of opacity.
                var byColor = new Dictionary<Color, Mesh>();
                foreach (var f in shown.Faces)
                {
                    Color col = shown.VertexColors[f.A];
                    if (!byColor.TryGetValue(col, out var part)) byColor[col] = part = new Mesh();
                    AppendFace(part, shown, f);
                }
                foreach (var kv in byColor)
                {
                    kv.Value.Normals.ComputeNormals();
                    AddDisplayMesh(kv.Value, new DisplayMaterial(kv.Key) { Transparency = 1.0 - OpacityState });
                }
            }
            else AddDisplayMesh(shown, null);   // result modes: vertex colours
            _bbox.Union(shown.GetBoundingBox(false));
            if (EdgesState == 1) _featureEdges.AddRange(MeshUtil.FeatureEdges(_meshes));

            // Isolines: straight segments across each face where the vertex values cross a level,
            // at LevelCount() levels evenly spaced between the extremes.
            if (IsoState > 0 && mode >= 1)
            {
                for (int k = 1; k <= levels; k++)
                {
                    double lv = vmin + (vmax - vmin) * k / (levels + 1);
                    int first = _isoLines.Count;
                    foreach (var f in mesh.Faces)
                    {
                        int[] c = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
                        var cut = new List<Point3d>();
                        for (int e = 0; e < c.Length; e++)
                        {
                            int a = c[e], b = c[(e + 1) % c.Length];
                            // An edge is cut where one end lies below the level and the other not.
                            if ((vval[a] < lv) == (vval[b] < lv)) continue;
                            Point3d pa = mesh.Vertices[a], pb = mesh.Vertices[b];
                            cut.Add(pa + (pb - pa) * ((lv - vval[a]) / (vval[b] - vval[a])));
                        }
                        // The cuts pair up in edge order; a saddle quad gives two segments.
                        for (int p = 0; p + 1 < cut.Count; p += 2) _isoLines.Add(new Line(cut[p], cut[p + 1]));
                    }
                    // One label per level, at the middle of the level's middle segment.
                    if (IsoState == 2 && _isoLines.Count > first)
                    {
                        var mid = _isoLines[(first + _isoLines.Count) / 2];
                        _isoLabels.Add(((mid.From + mid.To) / 2, $"{lv:0.###}"));
                    }
                }
            }

            // The Brep is costly, so it is built only when output 2 has a recipient. Quads are
            // lofted between two opposite edges, so a warped (deformed) quad still gives a face.
            Brep shell = null;
            if (Params.Output.Count > 2 && Params.Output[2].Recipients.Count > 0)
            {
                double tol = Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;
                var faces = new List<Brep>();
                foreach (var f in mesh.Faces)
                {
                    Point3d a = mesh.Vertices[f.A], b = mesh.Vertices[f.B], c = mesh.Vertices[f.C], d = mesh.Vertices[f.D];
                    Brep[] fb = f.IsQuad
                        ? Brep.CreateFromLoft(new Curve[] { new LineCurve(a, b), new LineCurve(d, c) },
                            Point3d.Unset, Point3d.Unset, LoftType.Straight, false)
                        : Brep.CreatePlanarBreps(new Curve[] { new Polyline { a, b, c, a }.ToPolylineCurve() }, tol);
                    if (fb != null) faces.AddRange(fb);
                }
                Brep[] joined = Brep.JoinBreps(faces, tol);
                if (joined != null && joined.Length > 0) shell = joined[0];
            }

            HasLegend = mode >= 1;
            LegendMin = vmin; LegendMax = vmax;
            LegendLabel = ModeName(mode);

            DA.SetData(0, shown);
            DA.SetDataList(1, HasLegend ? BuildLegend(vmin, vmax) : new List<string>());
            DA.SetData(2, shell);
            BuildTagOutputs(DA, cm, faceVal, vval, mode);

            // The component labels follow the readers' fallback: an unknown index reads the first.
            string what = mode == 2 ? " " + ForceLabels[comp >= 0 && comp < ForceLabels.Length ? comp : 0]
                        : mode == 3 ? " " + StressLabels[comp >= 0 && comp < StressLabels.Length ? comp : 0] + " " + FibreNames[fs]
                        : "";
            Message = $"{quads.Count} quads · {ModeName(mode)}{what}";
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
