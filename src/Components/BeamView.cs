/*
 * Turns a beam model read through a `CdbWrapper` into shaded viewport meshes, optional Brep solids
 * and a colour legend for one load case. `SolveWithCdb` reads nodes, beam records, section
 * profiles and, depending on the mode, nodal displacements or per-beam force or stress values. It
 * builds one swept mesh per beam, plus end caps at free nodes, and stores them in parallel mesh
 * and material lists. The preview overrides later draw those cached lists, so they show whatever
 * the last solve left behind. Panel state lives in the `internal` fields, which are persisted by
 * `Write`/`Read` and clamped again on every solve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Real swept cross-sections in the Rhino viewport. Solids are built per beam element
    /// from its two end sections along the beam. Deformed by exaggerated nodal
    /// displacement; coloured by displacement magnitude, beam forces, or stresses.
    /// </summary>
    public class BeamView : AlnovioResultsComponent
    {
        /// <summary>
        /// Display mode 0–3, as listed below; any other value is treated as 0 at solve time.
        /// </summary>
        internal int ModeState;
        // true = deformed (default), false = real geometry
        internal bool DeformState = true;
        // modes: 0 = cross-section, 1 = displacement, 2 = beam forces, 3 = stress
        internal int ColorModeState;
        /// <summary>
        /// Values outside 0–1 are clamped when turned into vertex alpha, but the material
        /// transparency uses `1 - OpacityState` unclamped.
        /// </summary>
        internal double OpacityState = 1.0;      // 1 = solid, 0 = fully transparent
        /// <summary>
        /// Value 1 draws the crease lines collected in `_featureEdges`; value 2 draws every mesh
        /// wire.
        /// </summary>
        internal int EdgesState = 1;             // 0 off, 1 creases only, 2 full wireframe
        internal int CrossColorState;            // 0 uniform, 1 by sect material, 2 by group
        /// <summary>
        /// Index into `ForceNames`; values outside 0–13 fall back to 4 at solve time.
        /// </summary>
        internal int ComponentState = 4; // default My
        /// <summary>
        /// The legend fields are rewritten at the end of each solve from the chosen mode and value
        /// range.
        /// </summary>
        internal string LegendLabel = "";
        internal bool HasLegend;
        internal double LegendMin, LegendMax;
        /// <summary>
        /// Replaced on every solve with a fresh instance that carries only the colour mode and any
        /// custom gradient.
        /// </summary>
        internal VisSettingsData VsState = VisSettingsData.Default;

        /// <summary>
        /// `_meshes` and `_materials` are parallel: index i of one belongs to index i of the other,
        /// and a null material means the mesh is drawn with its vertex colours.
        /// </summary>
        private readonly List<Mesh> _meshes = new List<Mesh>();
        private readonly List<DisplayMaterial> _materials = new List<DisplayMaterial>();
        /// <summary>
        /// Caps follow the same pairing as `_meshes`/`_materials` but are kept apart so they stay
        /// out of the bounding box and the crease-edge pass.
        /// </summary>
        private readonly List<Mesh> _caps = new List<Mesh>();
        private readonly List<DisplayMaterial> _capMaterials = new List<DisplayMaterial>();
        // floated section tags: world point (node) + text, anchored at the cross-section center
        private readonly List<(Point3d pt, string text, Color bg, Color fg)> _tags
            = new List<(Point3d pt, string text, Color bg, Color fg)>();
        /// <summary>
        /// Union of beam-mesh boxes only, and empty before the first solve; it is also what
        /// `ClippingBox` reports.
        /// </summary>
        private BoundingBox _bbox = BoundingBox.Empty;
        private readonly List<Line> _featureEdges = new List<Line>();

        /// <summary>
        /// Surface colour for cross-section mode when no per-material or per-group colouring is
        /// chosen.
        /// </summary>
        private static readonly Color SofistikStd = Color.FromArgb(110, 206, 240);
        private static readonly Color[] SectionColors =
        {
            Color.FromArgb(200, 60, 100, 200),
            Color.FromArgb(200, 200, 60, 60),
            Color.FromArgb(200, 60, 180, 80),
            Color.FromArgb(200, 230, 140, 40),
            Color.FromArgb(200, 140, 60, 200),
            Color.FromArgb(200, 40, 180, 180),
        };
        /// <summary>
        /// Entries 0–5 are beam forces and 6–13 are stresses; `SolveWithCdb` and `ModeName` use
        /// these index ranges to pick a fallback.
        /// </summary>
        private static readonly string[] ForceNames = { "N", "Vy", "Vz", "Mt", "My", "Mz", "SigC", "SigT", "Tau", "SigV", "SigI", "SigII", "Sig_up", "Sig_dn" };

        public BeamView() : base("Beam View", "BView",
            "Real swept cross-sections in the Rhino viewport — deformed and colour-contoured by result.",
            SubCategories.Visualise) { }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-500000000002");
        protected override Color IconColor => Color.FromArgb(147, 51, 234);
        public override void CreateAttributes() { m_attributes = new BeamViewAttributes(this); }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Keys must match those in `Read`; legend values, `VsState` and cached geometry are
            // not persisted and are rebuilt on the next solve.
            writer.SetInt32("ModeState", ModeState);
            writer.SetInt32("ComponentState", ComponentState);
            writer.SetBoolean("DeformState", DeformState);
            writer.SetInt32("ColorModeState", ColorModeState);
            writer.SetDouble("OpacityState", OpacityState);
            writer.SetInt32("EdgesState", EdgesState);
            writer.SetInt32("CrossColorState", CrossColorState);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // `v` and `b` are reused across keys; a key missing from an older file leaves the
            // field at its current default.
            int v = 0; bool b = false;
            if (reader.TryGetInt32("ModeState", ref v)) ModeState = v;
            if (reader.TryGetInt32("ComponentState", ref v)) ComponentState = v;
            if (reader.TryGetBoolean("DeformState", ref b)) DeformState = b;
            if (reader.TryGetInt32("ColorModeState", ref v)) ColorModeState = v;
            double d = 0;
            if (reader.TryGetDouble("OpacityState", ref d)) OpacityState = d;
            if (reader.TryGetInt32("EdgesState", ref v)) EdgesState = v;
            if (reader.TryGetInt32("CrossColorState", ref v)) CrossColorState = v;
            return base.Read(reader);
        }

        public override bool IsPreviewCapable => true;
        public override BoundingBox ClippingBox => _bbox;

        protected override void RegisterResultInputParams(GH_InputParamManager pManager)
        {
            // Mode / component / deform live in the in-canvas panel (right-click this
            // component to open it). Group filters which beams are drawn; Gradient is a
            // custom colour list; Deformation Scale exaggerates displacement.
            pManager.AddIntegerParameter("Group", "Grp", "Filter by group (-1 = all)",
                GH_ParamAccess.item, -1);
            pManager.AddColourParameter("Gradient", "Grad", "Custom colour gradient as a list of colours (overrides the panel preset)",
                GH_ParamAccess.list);
            // Index 3 is the gradient: the group filter sits at index 2, after the inputs the base
            // component registers.
            pManager[3].Optional = true;
            pManager.AddNumberParameter("Deformation Scale", "DS", "Displacement exaggeration factor (deformation only)",
                GH_ParamAccess.item, 1.0);
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Summary", "S", "Display summary", GH_ParamAccess.item);
            pManager.AddTextParameter("Legend", "Leg", "Colour legend value bands (high → low)",
                GH_ParamAccess.list);
            pManager.AddBrepParameter("Breps", "B",
                "Swept section solids, one branch per beam element (path = beam number). Deformed when " +
                "Deform is on, else true geometry. Built only when connected.",
                GH_ParamAccess.tree);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            // Without a load case nothing is rebuilt, so the previous meshes stay cached for
            // drawing.
            if (!GetLoadCase(DA, out int loadCase)) return;

            // Mode / component / deform come from the panel (right-click this component);
            // defaults are cross-section + My (component 4), deform on.
            int mode = ModeState;
            int component = ComponentState;
            bool deform = DeformState;
            int groupFilter = -1;
            DA.GetData(2, ref groupFilter);
            var vs = new VisSettingsData { ColorMode = ColorModeState };
            // custom gradient: a list of colours from GH (empty → panel preset)
            var customGrad = new List<Color>();
            if (DA.GetDataList(3, customGrad) && customGrad.Count > 0) vs.CustomGradient = customGrad;
            VsState = vs;
            double scale = 1.0;
            DA.GetData(4, ref scale);
            // Opacity becomes an 8-bit alpha, e.g. 0.5 → 127.5 → `Math.Round` (ties to even) →
            // 128.
            var alpha = (int)Math.Round(255 * Math.Max(0.0, Math.Min(1.0, OpacityState)));

            // Clamped here because panel or file values can be out of range, and later indexing
            // into `ForceNames` depends on it.
            if (mode < 0 || mode > 3) mode = 0;
            if (component < 0 || component > 13) component = 4;

            // Every cache is cleared before building, so a failed or empty solve draws nothing
            // rather than stale geometry.
            _meshes.Clear(); _materials.Clear();
            _caps.Clear(); _capMaterials.Clear(); _tags.Clear();
            _bbox = BoundingBox.Empty;

            Dictionary<int, Point3d> nodes = NodeLookup.Build(cdb);

            int divisor = GroupHelper.GetDivisor(cdb);
            List<BeamSectionReader.BeamRec> beams = BeamSectionReader.Read(cdb);

            // Node degree is used below to find free ends: a node used by exactly one beam gets a
            // cap.
            Dictionary<int, int> degree = BeamSectionReader.NodeDegrees(beams);
            Dictionary<int, SectionProfile> profileLookup = BeamSectionReader.UsedProfiles(cdb, beams);

            Dictionary<int, SectionResultReader.NodeDisp> disp = null;
            // Displacements are needed both for colouring (mode 1) and for moving the section
            // planes when deform is on.
            if (mode == 1 || deform) disp = SectionResultReader.ReadDisplacements(cdb, loadCase);
            Dictionary<int, double> beamRes = null;
            // A stress index sent in force mode reads component 4, and a force index in stress
            // mode reads 9, matching `ModeName`.
            if (mode == 2) beamRes = SectionResultReader.ReadBeamForces(cdb, loadCase, component > 5 ? 4 : component);
            else if (mode == 3) beamRes = SectionResultReader.ReadBeamStress(cdb, loadCase, component < 6 ? 9 : component);

            // value range over drawn beams (by beam number)
            double vmin = double.MaxValue, vmax = double.MinValue;
            // The range is taken over every beam record or result value, independent of the group
            // filter applied during drawing.
            if (mode == 1 && disp != null)
            {
                foreach (BeamSectionReader.BeamRec rec in beams)
                {
                    if (disp.TryGetValue(rec.Node0, out var a)) { vmin = Math.Min(vmin, a.Magnitude); vmax = Math.Max(vmax, a.Magnitude); }
                    if (disp.TryGetValue(rec.Node1, out var b)) { vmin = Math.Min(vmin, b.Magnitude); vmax = Math.Max(vmax, b.Magnitude); }
                }
            }
            else if (beamRes != null)
            {
                foreach (double v in beamRes.Values) { vmin = Math.Min(vmin, v); vmax = Math.Max(vmax, v); }
            }
            // With no values at all, the range becomes 0–1 so colour lookup and legend still get
            // an ordered pair; equal min and max are kept as they are.
            if (vmin > vmax) { vmin = 0; vmax = 1; }

            // model tolerance drives the loft resolution: mm-scale precision geometry
            // is otherwise silently drawn/capped with absolute-metre slices
            double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.001;
            // A zero or negative document tolerance would be unusable as a loft resolution, so it
            // falls back to 0.001.
            if (tol <= 0) tol = 0.001;
            // Brep lofting is only done when the Breps output has a recipient; otherwise an empty
            // tree is output.
            bool emitSolids = Params.Output.Count > 2 && Params.Output[2].Recipients.Count > 0;
            var solidTree = new GH_Structure<GH_Brep>();
            int drawn = 0, skipped = 0;
            foreach (BeamSectionReader.BeamRec rec in beams)
            {
                if (groupFilter >= 0 && GroupHelper.GetGroup(rec.Nr, divisor) != groupFilter) continue;
                // Beams whose end nodes are not found are dropped without being counted as
                // skipped.
                if (!nodes.TryGetValue(rec.Node0, out Point3d p0) ||
                    !nodes.TryGetValue(rec.Node1, out Point3d p1)) continue;
                // A missing start profile counts as "no-geom" in the summary; a missing end
                // profile only makes the section constant.
                if (!profileLookup.TryGetValue(rec.StartSection, out SectionProfile startProf)) { skipped++; continue; }
                profileLookup.TryGetValue(rec.EndSection, out SectionProfile endProf);  // may be null → constant section

                Plane framePlane = BeamFrame.Build(p0, p0, p1, rec.T);
                // The end plane copies the start frame's axes, so both sections share one
                // orientation before any deformation.
                Plane endPlane = new Plane(p1, framePlane.XAxis, framePlane.YAxis);

                if (deform && disp != null)
                {
                    // Each end is moved independently; an end with no displacement record stays at
                    // its undeformed plane.
                    if (disp.TryGetValue(rec.Node0, out var d0)) framePlane = BeamFrame.Deform(framePlane, d0, scale);
                    if (disp.TryGetValue(rec.Node1, out var d1)) endPlane = BeamFrame.Deform(endPlane, d1, scale);
                }

                // emit the swept solid for parametric/analysis use — built only when someone
                // is connected, under the beam's number path so it matches the Beams output
                if (emitSolids)
                {
                    var bp = new GH_Path(rec.Nr);
                    foreach (Brep sb in BuildSolids(startProf, framePlane, endProf, endPlane, tol))
                        if (sb != null) solidTree.Append(new GH_Brep(sb), bp);
                }

                // When meshing fails the beam is neither drawn nor counted, though its solids may
                // already be in the tree.
                Mesh mesh = SectionProfile.ToMeshDirect(startProf, framePlane, endProf, endPlane);
                if (mesh == null) continue;

                // result modes paint vertex colours (no material); cross-section mode uses a material
                DisplayMaterial mat = null;
                Action<Mesh> paint = null;
                // `paint` is captured once and reused for the beam mesh and both caps, so caps
                // match the body colours.
                if (mode == 1 && disp != null)
                {
                    double v0 = disp.TryGetValue(rec.Node0, out var a) ? a.Magnitude : 0.0;
                    double v1 = disp.TryGetValue(rec.Node1, out var b) ? b.Magnitude : 0.0;
                    // The interpolation uses the undeformed end points `p0`/`p1` even when the
                    // mesh is deformed.
                    paint = m => ColorAlongAxis(m, p0, p1, v0, v1, vmin, vmax, vs, alpha);
                }
                else if ((mode == 2 || mode == 3) && beamRes != null && beamRes.TryGetValue(rec.Nr, out double v))
                {
                    Color c = Color.FromArgb(alpha, vs.GetColor(v, vmin, vmax));
                    paint = m => ColorUniform(m, c);
                }
                else
                {
                    // cross-section mode: SOFiSTiK standard blue, or colour by material/group
                    Color surf = SofistikStd;
                    if (mode == 0)
                    {
                        if (CrossColorState == 1) surf = Palette(startProf.Material);
                        else if (CrossColorState == 2) surf = Palette(GroupHelper.GetGroup(rec.Nr, divisor));
                    }
                    // This is the only branch that sets a material; result modes leave `mat` null
                    // so `DrawShaded` uses false colours.
                    mat = new DisplayMaterial(surf) { Transparency = 1.0 - OpacityState };
                }

                paint?.Invoke(mesh);
                _meshes.Add(mesh);
                _materials.Add(mat);
                _bbox.Union(mesh.GetBoundingBox(false));

                // open end → closing cap for 2D-style sections (Fan hub, plates, T/Rct hulls)
                if (degree.TryGetValue(rec.Node0, out int n0) && n0 == 1)
                {
                    Mesh cap = startProf.CapMesh(framePlane);
                    if (cap != null)
                    {
                        paint?.Invoke(cap);
                        _caps.Add(cap); _capMaterials.Add(mat);
                    }
                }
                if (degree.TryGetValue(rec.Node1, out int n1) && n1 == 1)
                {
                    // Uses the end profile when it exists, otherwise the start profile, matching
                    // the constant-section case.
                    Mesh cap = (endProf ?? startProf).CapMesh(endPlane);
                    if (cap != null)
                    {
                        paint?.Invoke(cap);
                        _caps.Add(cap); _capMaterials.Add(mat);
                    }
                }
                drawn++;
            }

            if (drawn == 0) AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Nothing rendered (no beams / section geometry).");

            // crease / feature edges for the user's "Edges: Creases" display mode
            _featureEdges.Clear();
            // The beam meshes are joined and identical vertices merged so that faces of adjacent
            // beams share topology edges.
            if (EdgesState == 1 && _meshes.Count > 0)
            {
                var joined = new Mesh();
                foreach (Mesh m in _meshes) joined.Append(m);
                joined.Vertices.CombineIdentical(true, true);
                joined.FaceNormals.ComputeFaceNormals();
                Rhino.Geometry.Collections.MeshTopologyEdgeList te = joined.TopologyEdges;
                // cos 25° ≈ 0.906; a shared edge is kept when the angle between its first two face
                // normals exceeds 25°.
                double creaseCos = Math.Cos(25.0 * Math.PI / 180.0);
                for (int e = 0; e < te.Count; e++)
                {
                    int[] faces = te.GetConnectedFaces(e);
                    if (faces == null) continue;
                    // Edges with one face are open boundaries and are always kept as outlines.
                    if (faces.Length == 1) { _featureEdges.Add(te.EdgeLine(e)); continue; }
                    if (faces.Length < 2) continue;
                    var na = (Vector3d)joined.FaceNormals[faces[0]];
                    var nb = (Vector3d)joined.FaceNormals[faces[1]];
                    if (na * nb < creaseCos) _featureEdges.Add(te.EdgeLine(e));
                }
            }

            string summary = $"{ModeName(mode, component)}: {drawn} beams" + (skipped > 0 ? $" ({skipped} no-geom)" : "");

            // legend bands for the panel (high → low)
            HasLegend = mode >= 1;
            LegendMin = vmin; LegendMax = vmax;
            LegendLabel = ModeName(mode, component);

            DA.SetData(0, summary);
            DA.SetDataList(1, HasLegend ? BuildLegend(vmin, vmax) : new List<string>());
            DA.SetDataTree(2, solidTree);
            Message = summary;
        }

        /// <summary>
        /// Beam meshes are drawn first, then caps, each with its paired material.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            DrawShaded(args, _meshes, _materials);
            DrawShaded(args, _caps, _capMaterials);
        }

        // shaded with the mesh's material; meshes without one are drawn with their vertex colours.
        private static void DrawShaded(IGH_PreviewArgs args, List<Mesh> meshes, List<DisplayMaterial> materials)
        {
            if (meshes == null) return;
            for (int i = 0; i < meshes.Count; i++)
            {
                // A missing or null material selects vertex-colour drawing, which result modes
                // rely on.
                DisplayMaterial mat = i < materials.Count ? materials[i] : null;
                if (mat != null) args.Display.DrawMeshShaded(meshes[i], mat);
                else args.Display.DrawMeshFalseColors(meshes[i]);
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            // Alpha 70 makes the black edges faint over the shaded surfaces.
            var wire = Color.FromArgb(70, 0, 0, 0); // subtle dark edges, not harsh blue
            // `EdgesState` 0 draws no edges at all.
            if (EdgesState == 2 && _meshes != null)
            {
                foreach (Mesh m in _meshes) args.Display.DrawMeshWires(m, wire);
            }
            else if (EdgesState == 1 && _featureEdges != null)
            {
                foreach (Line ln in _featureEdges) args.Display.DrawLine(ln, wire, 1);
            }
            // tags drawn last, anchored at the exact node
            if (_tags != null)
                foreach ((Point3d pt, string text, Color bg, Color fg) in _tags)
                    args.Display.DrawDot(pt, text, bg, fg);
        }

        /// <summary>
        /// Colours a mesh by linear interpolation of `v0`→`v1` along the beam axis. Each vertex is
        /// projected onto the axis and its parameter is clamped to 0–1. Example: `p0` = (0,0,0),
        /// `p1` = (10,0,0), `v0` = 0, `v1` = 4; a vertex at x = 2.5 gives t = 0.25 and a value of
        /// 1.
        /// </summary>
        private static void ColorAlongAxis(Mesh mesh, Point3d p0, Point3d p1, double v0, double v1,
                                            double vmin, double vmax, VisSettingsData vs, int alpha)
        {
            var axis = p1 - p0;
            double len = axis.Length;
            // For a zero-length axis, `len` becomes 1 and `dir` a zero vector, so every vertex
            // gets t = 0 and the colour of `v0`.
            if (len < 1e-9) len = 1;
            var dir = axis / len;
            mesh.VertexColors.Clear();
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                Point3d v = mesh.Vertices[i];
                double t = ((v - p0) * dir) / len;
                t = Math.Max(0, Math.Min(1, t));
                double val = v0 + (v1 - v0) * t;
                mesh.VertexColors.Add(Color.FromArgb(alpha, vs.GetColor(val, vmin, vmax)));
            }
        }

        /// <summary>
        /// Gives every vertex the same colour, used for per-beam force and stress values that have
        /// no variation along the beam.
        /// </summary>
        private static void ColorUniform(Mesh mesh, Color col)
        {
            mesh.VertexColors.Clear();
            for (int i = 0; i < mesh.Vertices.Count; i++) mesh.VertexColors.Add(col);
        }

        /// <summary>
        /// Produces 10 labels from max down to min in steps of (max−min)/9; e.g. min 0, max 9 gives
        /// "9" … "0", formatted with up to three decimals.
        /// </summary>
        private static List<string> BuildLegend(double min, double max)
        {
            var outp = new List<string>();
            for (int b = 9; b >= 0; b--)
                outp.Add($"{min + (max - min) * b / 9.0:0.###}");
            return outp;
        }

        /// <summary>
        /// Builds the label used for the summary and legend; any mode other than 1–3 reads as
        /// cross-section.
        /// </summary>
        private static string ModeName(int mode, int comp)
        {
            switch (mode)
            {
                case 1: return "Displacement";
                // An index from the other family takes the same fallback as the read: forces to 4
                // (My), stress to 9 (SigV).
                case 2: return "Force[" + ForceNames[comp > 5 ? 4 : comp] + "]";
                case 3: return "Stress[" + ForceNames[comp < 6 ? 9 : comp] + "]";
                default: return "CrossSection";
            }
        }

        /// <summary>
        /// Wraps any integer, including negatives, onto the six colours: i = −1 gives ((−1 % 6) +
        /// 6) % 6 = 5, i = 7 gives 1.
        /// </summary>
        private static Color Palette(int i)
        {
            int n = SectionColors.Length;
            return SectionColors[((i % n) + n) % n];
        }

        /// <summary>
        /// Loft the section between its face planes along the beam. Falls back to a constant-
        /// section extrusion when the loft yields nothing.
        /// </summary>
        private static List<Brep> BuildSolids(SectionProfile a, Plane pa, SectionProfile b, Plane pb, double tol)
        {
            // same loft engine as the solids chain + tolerance-derived bevel resolution →
            // curved/haunched members loft smoothly on the display side too
            var outp = SectionProfile.Loft(a, pa, b, pb, 1.0, tol);
            // The fallback extrudes only the start profile along the vector between the two plane
            // origins, so a differing end section is ignored there.
            if (outp == null || outp.Count == 0)
                outp = a.ToSolids(pa, pb.Origin - pa.Origin, 1.0, tol);
            // A null result from the fallback becomes an empty list, so the caller can iterate it
            // without a check.
            return outp ?? new List<Brep>();
        }
    }
}
