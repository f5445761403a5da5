/*
 * Builds a Rhino viewport preview of a structural model read from an open CDB. Each solve clears
 * and refills the preview lists: beam bodies and quad meshes with their materials kept at the same
 * index, end caps, element lines, tendon curves, support points and reaction arrows. Every solve
 * also recomputes the clipping box, writes a text summary and sets the component message. Node
 * positions can be moved by a load case's displacements times a scale. The toggle fields are saved
 * and restored through Write and Read, and the custom attributes created in CreateAttributes hold
 * the same component. DrawViewportMeshes and DrawViewportWires only draw what the last solve
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Viewport preview of the structural model (beam sections, shells,
    /// springs, constraints, supports, tendons, reactions), optionally deformed.
    /// </summary>
    public class ModelView : AlnovioCdbComponent
    {
        // Draw toggles
        internal bool ShowTendons, ShowReactions, DeformState;
        /// <summary>
        /// These kinds start switched on. ShowTendons, ShowReactions and DeformState start switched
        /// off.
        /// </summary>
        internal bool ShowBeams = true, ShowQuads = true, ShowSprings = true,
                      ShowConstraints = true, ShowSupports = true, ShowCables = true,
                      ShowTrusses = true, BeamSections = true, QuadThickness = true;
        /// <summary>
        /// 1.0 is fully opaque. Material sets Transparency to 1 − OpacityState, so 0.7 gives a
        /// transparency of 0.3.
        /// </summary>
        internal double OpacityState = 1.0;
        /// <summary>0 = None, 1 = Features, 2 = All.</summary>
        internal int EdgesState = 1;
        /// <summary>
        /// A value of 1 colours bodies and quads by material from MatPalette; any other value uses
        /// the fixed colour of each element type.
        /// </summary>
        internal int ColourByState;
        /// <summary>
        /// _meshes and _materials are filled together, so index i of one belongs to index i of the
        /// other. _caps and _capMaterials keep the same pairing.
        /// </summary>
        private readonly List<Mesh> _meshes = new List<Mesh>();
        private readonly List<Rhino.Display.DisplayMaterial> _materials = new List<Rhino.Display.DisplayMaterial>();
        private readonly List<Mesh> _caps = new List<Mesh>();
        private readonly List<Rhino.Display.DisplayMaterial> _capMaterials = new List<Rhino.Display.DisplayMaterial>();
        /// <summary>
        /// The beam lines hold only beams that got no body: those without a start profile, or whose
        /// body mesh could not be built.
        /// </summary>
        private readonly List<Line> _beamLines = new List<Line>();
        private readonly List<Line> _springLines = new List<Line>();
        private readonly List<Line> _cableLines = new List<Line>();
        private readonly List<Rhino.Geometry.Curve> _tendonCurves = new List<Rhino.Geometry.Curve>();
        private readonly List<Line> _trussLines = new List<Line>();
        private readonly List<Line> _constraintLines = new List<Line>();
        // Supports: small ground triangles at support nodes
        private readonly List<Point3d> _supportPts = new List<Point3d>();
        private static readonly Color ColBeam = Color.FromArgb(110, 160, 210);
        private static readonly Color ColQuad = Color.FromArgb(180, 185, 190);
        private static readonly Color ColSpring = Color.FromArgb(230, 140, 40);
        private static readonly Color ColCable = Color.FromArgb(60, 170, 175);
        private static readonly Color ColTruss = Color.FromArgb(90, 165, 95);
        private static readonly Color ColConstraint = Color.FromArgb(147, 51, 234);
        private static readonly Color ColSupport = Color.FromArgb(160, 80, 0);
        /// <summary>Tendons: drawn as a thick magenta line.</summary>
        private static readonly Color ColTendon = Color.FromArgb(210, 40, 110);
        private static readonly Color ColReaction = Color.FromArgb(200, 40, 40);
        private static readonly Color ColMoment = Color.FromArgb(150, 60, 190);
        private readonly List<ReactionViz> _reactions = new List<ReactionViz>();
        /// <summary>
        /// Filled only when EdgesState is 1, from the meshes built in the same solve.
        /// </summary>
        private readonly List<Line> _featureEdges = new List<Line>();
        /// <summary>
        /// Reset to empty at the start of each solve and returned as ClippingBox, so the viewport
        /// bounds follow the geometry the last solve stored.
        /// </summary>
        private BoundingBox _bbox = BoundingBox.Empty;

        public ModelView()
            : base("Model View", "MView", "Render the structural model (beam sections, thick shells, springs, constraints, supports), optionally deformed.",
                   SubCategories.Visualise) { }

        /// <summary>
        /// A fixed GUID that saved documents use to find this component.
        /// </summary>
        public override Guid ComponentGuid =>
            new Guid("A1B2C3D4-E5F6-7890-ABCD-500000000001");
        protected override System.Drawing.Color IconColor => Color.FromArgb(147, 51, 234);

        public override bool IsPreviewCapable => true;
        public override BoundingBox ClippingBox => _bbox;

        public override void CreateAttributes() => m_attributes = new ModelViewAttributes(this);

        /// <summary>
        /// The key strings here must match those in Read, or a saved setting is not restored.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter w)
        {
            w.SetBoolean("ShowBeams", ShowBeams); w.SetBoolean("ShowQuads", ShowQuads);
            w.SetBoolean("ShowTendons", ShowTendons); w.SetBoolean("ShowSprings", ShowSprings);
            w.SetBoolean("ShowConstraints", ShowConstraints); w.SetBoolean("ShowSupports", ShowSupports);
            w.SetBoolean("ShowCables", ShowCables); w.SetBoolean("ShowTrusses", ShowTrusses);
            w.SetBoolean("ShowReactions", ShowReactions); w.SetBoolean("BeamSections", BeamSections);
            w.SetBoolean("QuadThickness", QuadThickness); w.SetBoolean("DeformState", DeformState);
            w.SetDouble("OpacityState", OpacityState);
            w.SetInt32("EdgesState", EdgesState);
            w.SetInt32("ColourByState", ColourByState);
            return base.Write(w);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader r)
        {
            // The temporaries are shared by all keys. A field is assigned only when its key is
            // present, so an archive lacking a key keeps the field's current value.
            bool b = false; double d = 0; int i = 0;
            if (r.TryGetBoolean("ShowBeams", ref b)) ShowBeams = b;
            if (r.TryGetBoolean("ShowQuads", ref b)) ShowQuads = b;
            if (r.TryGetBoolean("ShowTendons", ref b)) ShowTendons = b;
            if (r.TryGetBoolean("ShowSprings", ref b)) ShowSprings = b;
            if (r.TryGetBoolean("ShowConstraints", ref b)) ShowConstraints = b;
            if (r.TryGetBoolean("ShowSupports", ref b)) ShowSupports = b;
            if (r.TryGetBoolean("ShowCables", ref b)) ShowCables = b;
            if (r.TryGetBoolean("ShowTrusses", ref b)) ShowTrusses = b;
            if (r.TryGetBoolean("ShowReactions", ref b)) ShowReactions = b;
            if (r.TryGetBoolean("BeamSections", ref b)) BeamSections = b;
            if (r.TryGetBoolean("QuadThickness", ref b)) QuadThickness = b;
            if (r.TryGetBoolean("DeformState", ref b)) DeformState = b;
            if (r.TryGetDouble("OpacityState", ref d)) OpacityState = d;
            if (r.TryGetInt32("EdgesState", ref i)) EdgesState = i;
            if (r.TryGetInt32("ColourByState", ref i)) ColourByState = i;
            return base.Read(r);
        }

        /// <summary>
        /// These four inputs take indices 1 to 4, and SolveWithCdb reads them by the same indices;
        /// every one of them is optional and has a default.
        /// </summary>
        protected override void RegisterExtraInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Load Case", "LC", "Load case for deformation (only used when Deform is on)", GH_ParamAccess.item, 1);
            pManager[1].Optional = true;
            pManager.AddNumberParameter("Deformation Scale", "DS", "Displacement exaggeration", GH_ParamAccess.item, 1.0);
            pManager[2].Optional = true;
            pManager.AddIntegerParameter("Group", "Grp", "Filter by group (-1 = all)", GH_ParamAccess.item, -1);
            pManager[3].Optional = true;
            pManager.AddNumberParameter("Reaction Scale", "RS",
                "Reaction-arrow scale (only used when Reactions is on)", GH_ParamAccess.item, 0.01);
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Summary", "S", "Model summary", GH_ParamAccess.item);
        }

        /// <summary>
        /// Passed by ref, so the dictionaries and settings are not copied on each call. A grp below
        /// 0 means no group filter; divisor is handed to GroupHelper when a node's group is tested.
        /// </summary>
        private struct NodeScope { public Dictionary<int, Point3d> nodes; public Dictionary<int, SectionResultReader.NodeDisp> disp; public double defScale; public int grp, divisor; }
        /// <summary>
        /// vmap maps a node number to that node's vertex index in qm.
        /// </summary>
        private struct QuadMeshScope { public Dictionary<int, int> vmap; public Mesh qm; }

        /// <summary>Material preview palette.</summary>
        private static readonly Color[] MatPalette =
        {
            Color.FromArgb(96, 150, 200), Color.FromArgb(200, 90, 90), Color.FromArgb(90, 170, 110),
            Color.FromArgb(220, 150, 70), Color.FromArgb(150, 100, 200), Color.FromArgb(80, 175, 175),
        };
        /// <summary>
        /// A node missing from the table is placed at the origin. The displacement is added only
        /// when DeformState is on and the load case has a record for the node; Ux = 0.002 at scale
        /// 100 shifts the node by 0.2 in X.
        /// </summary>
        private Point3d NodePosition(int node, ref NodeScope a)
        {
            Point3d p = a.nodes.TryGetValue(node, out var basePt) ? basePt : Point3d.Origin;
            if (DeformState && a.disp != null
                && a.disp.TryGetValue(node, out var d))
                p += new Vector3d(d.Ux, d.Uy, d.Uz) * a.defScale;
            return p;
        }
        private bool InGroup(int nr, ref NodeScope a) =>
            a.grp < 0 || GroupHelper.GetGroup(nr, a.divisor) == a.grp;

        /// <summary>
        /// The first quad that uses a node adds its vertex; later quads reuse that index. Quads in
        /// one mesh that share a node are therefore joined at a single vertex.
        /// </summary>
        private int VertexIndex(int node, ref NodeScope a, ref QuadMeshScope b)
        {
            if (b.vmap.TryGetValue(node, out int ix)) return ix;
            ix = b.qm.Vertices.Count;
            b.qm.Vertices.Add(NodePosition(node, ref a));
            b.vmap[node] = ix;
            return ix;
        }

        /// <summary>
        /// One reaction arrow set: the node position O, the force and moment tips already scaled,
        /// and their unscaled magnitudes for the label.
        /// </summary>
        private struct ReactionViz
        {
            public Point3d O, FTip, MTip;
            public double Fmag, Mmag;
            public bool HasF, HasM;
        }

        /// <summary>
        /// Each input keeps the default written here when no value is supplied.
        /// </summary>
        protected override unsafe void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            int lc = 1; DA.GetData(1, ref lc);
            double defScale = 1.0; DA.GetData(2, ref defScale);
            int grp = -1; DA.GetData(3, ref grp);
            double rs = 0.01; DA.GetData(4, ref rs);

            // Preview lists are rebuilt on every solve, so nothing of an earlier solve is drawn
            // again.
            _meshes.Clear(); _materials.Clear(); _caps.Clear(); _capMaterials.Clear();
            _beamLines.Clear(); _springLines.Clear(); _cableLines.Clear(); _trussLines.Clear();
            _tendonCurves.Clear(); _constraintLines.Clear(); _supportPts.Clear();
            _reactions.Clear(); _featureEdges.Clear();
            _bbox = BoundingBox.Empty;

            // SupportFinder reads the node table as well, so the nodes come from it rather than
            // from a second read of 20/0.
            HashSet<int> supported = SupportFinder.Build(cdb, out var nodes);
            var a = new NodeScope { nodes = nodes, defScale = defScale, grp = grp, divisor = GroupHelper.GetDivisor(cdb) };
            // The load case's node records hold both the displacements and the support reactions.
            if (DeformState || ShowReactions) a.disp = SectionResultReader.ReadDisplacements(cdb, lc);

            // Type colour, or the material's palette colour; transparency is the inverse of
            // opacity, as in Beam View.
            Rhino.Display.DisplayMaterial Material(Color type, int mat) =>
                new Rhino.Display.DisplayMaterial(ColourByState == 1
                    ? MatPalette[((mat % MatPalette.Length) + MatPalette.Length) % MatPalette.Length] : type)
                { Transparency = 1.0 - OpacityState };

            // Springs, cables and trusses are lines between their two nodes; one with an unknown
            // node is skipped.
            void ElementLine(int nr, int n0, int n1, List<Line> into)
            {
                // Records with a number of 0 or below are skipped, as are those outside the group
                // filter.
                if (nr <= 0 || !InGroup(nr, ref a) || !nodes.ContainsKey(n0) || !nodes.ContainsKey(n1)) return;
                into.Add(new Line(NodePosition(n0, ref a), NodePosition(n1, ref a)));
            }

            int nBeams = 0, nQuads = 0, nConstraints = 0;
            if (ShowBeams)
            {
                List<BeamSectionReader.BeamRec> beams = BeamSectionReader.Read(cdb);
                // The number of beams meeting at each node. A node with degree 1 is a free beam
                // end, and only such ends receive a cap.
                Dictionary<int, int> degree = BeamSectionReader.NodeDegrees(beams);
                // The section geometry is read only when the beams are drawn as bodies.
                Dictionary<int, SectionProfile> profiles = BeamSections
                    ? BeamSectionReader.UsedProfiles(cdb, beams) : new Dictionary<int, SectionProfile>();
                foreach (BeamSectionReader.BeamRec b in beams)
                {
                    if (!InGroup(b.Nr, ref a) || !nodes.ContainsKey(b.Node0) || !nodes.ContainsKey(b.Node1)) continue;
                    Point3d p0 = NodePosition(b.Node0, ref a), p1 = NodePosition(b.Node1, ref a);
                    nBeams++;
                    // Without a start profile there is no body to build, so the beam is drawn as
                    // its axis; a missing end profile keeps the start section along the beam.
                    if (!profiles.TryGetValue(b.StartSection, out SectionProfile sp)) { _beamLines.Add(new Line(p0, p1)); continue; }
                    profiles.TryGetValue(b.EndSection, out SectionProfile ep);
                    Plane pa = BeamFrame.Build(p0, p0, p1, b.T);
                    // The end plane reuses the start plane's axes, so the body does not twist.
                    Plane pb = new Plane(p1, pa.XAxis, pa.YAxis);
                    Mesh body = SectionProfile.ToMeshDirect(sp, pa, ep, pb);
                    // When no body mesh can be built, the beam falls back to its axis line as
                    // well.
                    if (body == null) { _beamLines.Add(new Line(p0, p1)); continue; }
                    Rhino.Display.DisplayMaterial mat = Material(ColBeam, sp.Material);
                    _meshes.Add(body); _materials.Add(mat);
                    // Caps close the open ends; each goes in with its material so the two cap
                    // lists stay parallel.
                    Mesh cap;
                    // A joint shared by several beams gets no cap. The end cap uses the end
                    // profile, or the start profile when the end has none.
                    if (degree[b.Node0] == 1 && (cap = sp.CapMesh(pa)) != null) { _caps.Add(cap); _capMaterials.Add(mat); }
                    if (degree[b.Node1] == 1 && (cap = (ep ?? sp).CapMesh(pb)) != null) { _caps.Add(cap); _capMaterials.Add(mat); }
                }
            }

            if (ShowQuads)
            {
                // One mesh per material when colouring by material, and per thickness when
                // thickened; within a mesh, quads that share a node share its vertex.
                var scopes = new Dictionary<(int mat, float t), QuadMeshScope>();
                foreach (var q in cdb.ReadAll<CdbRecords.CQuad>(CdbRecords.KwhQuads, CdbRecords.KwlQuadData))
                {
                    if (q.Nr <= 0 || !InGroup(q.Nr, ref a)) continue;
                    // With ColourByState 0 and QuadThickness off, every key is (0, 0f), so all
                    // quads go into one mesh. Only the first thickness value of each quad is used.
                    var key = (ColourByState == 1 ? q.Mat : 0, QuadThickness ? q.Thick[0] : 0f);
                    // QuadMeshScope is a struct, but its dictionary and mesh are references, so
                    // the copy in b adds to the same mesh that is stored in scopes.
                    if (!scopes.TryGetValue(key, out QuadMeshScope b))
                        scopes[key] = b = new QuadMeshScope { vmap = new Dictionary<int, int>(), qm = new Mesh() };
                    if (q.IsTriangle)
                        b.qm.Faces.AddFace(VertexIndex(q.Node[0], ref a, ref b), VertexIndex(q.Node[1], ref a, ref b),
                                           VertexIndex(q.Node[2], ref a, ref b));
                    else
                        b.qm.Faces.AddFace(VertexIndex(q.Node[0], ref a, ref b), VertexIndex(q.Node[1], ref a, ref b),
                                           VertexIndex(q.Node[2], ref a, ref b), VertexIndex(q.Node[3], ref a, ref b));
                    nQuads++;
                }
                foreach (var s in scopes)
                {
                    Mesh m = s.Value.qm;
                    // Normals are computed before thickening, for the offset that follows.
                    m.Normals.ComputeNormals();
                    // The quads' plane is their mid-surface, so half the thickness goes to each
                    // side.
                    if (QuadThickness) m = MeshUtil.Thicken(m, s.Key.t / 2, -s.Key.t / 2);
                    _meshes.Add(m); _materials.Add(Material(ColQuad, s.Key.mat));
                }
            }

            if (ShowSprings)
                foreach (var s in cdb.ReadAll<CdbRecords.CSpring>(CdbRecords.KwhSpring, 0))
                    ElementLine(s.Nr, s.Node[0], s.Node[1], _springLines);
            if (ShowCables)
                foreach (var c in cdb.ReadAll<CdbRecords.CCable>(CdbRecords.KwhCable, 0))
                    ElementLine(c.Nr, c.Node[0], c.Node[1], _cableLines);
            if (ShowTrusses)
                foreach (var t in cdb.ReadAll<CdbRecords.CTruss>(CdbRecords.KwhTruss, 0))
                    ElementLine(t.Nr, t.Node[0], t.Node[1], _trussLines);

            // Tendon curves come from their geometry records alone, with no group filter and no
            // deformation.
            if (ShowTendons)
                foreach (TendonReader.TendonRec t in TendonReader.Read(cdb))
                {
                    Curve tc = TendonReader.BuildCurve(cdb, t.TndGeo);
                    if (tc != null) _tendonCurves.Add(tc);
                }

            if (ShowConstraints)
                foreach (var k in cdb.ReadAll<CdbRecords.CNodeKin>(CdbRecords.KwhKinConstraints, 0))
                {
                    // Constraints are not filtered by group. A constraint on a node missing from
                    // the table is skipped and not counted.
                    if (k.Nr <= 0 || !nodes.ContainsKey(k.Nr)) continue;
                    nConstraints++;
                    // A reference node of 0 is not in the node table, so it draws no line.
                    for (int i = 0; i < 2; i++)
                        if (nodes.ContainsKey(k.Kr[i]))
                            _constraintLines.Add(new Line(NodePosition(k.Nr, ref a), NodePosition(k.Kr[i], ref a)));
                }

            // Support symbols follow the deformed position when Deform is on.
            if (ShowSupports)
                foreach (int n in supported) _supportPts.Add(NodePosition(n, ref a));

            if (ShowReactions)
                foreach (var r in a.disp)
                {
                    // Only supported nodes carry reactions; the arrows are scaled by the Reaction
                    // Scale, e.g. 100 kN at 0.01 gives an arrow of length 1.
                    if (!supported.Contains(r.Key)) continue;
                    // The force and moment come from the same load-case node record that supplies
                    // the displacements.
                    var f = new Vector3d(r.Value.Px, r.Value.Py, r.Value.Pz);
                    var m = new Vector3d(r.Value.Mx, r.Value.My, r.Value.Mz);
                    Point3d o = NodePosition(r.Key, ref a);
                    // An arrow is drawn only for a non-zero component, so a support with no moment
                    // shows the force alone.
                    _reactions.Add(new ReactionViz
                    {
                        O = o, FTip = o + f * rs, MTip = o + m * rs,
                        Fmag = f.Length, Mmag = m.Length, HasF = f.Length > 0, HasM = m.Length > 0,
                    });
                }

            // crease / boundary edges for the Edges: Feature mode
            if (EdgesState == 1) _featureEdges.AddRange(MeshUtil.FeatureEdges(_meshes));

            // The box takes in the body and quad meshes, all element lines, tendons, supports and
            // both reaction tips, so long reaction arrows are not clipped. Cap meshes are not
            // added.
            foreach (Mesh m in _meshes) _bbox.Union(m.GetBoundingBox(false));
            foreach (List<Line> list in new[] { _beamLines, _springLines, _cableLines, _trussLines, _constraintLines })
                foreach (Line ln in list) { _bbox.Union(ln.From); _bbox.Union(ln.To); }
            foreach (Curve cv in _tendonCurves) _bbox.Union(cv.GetBoundingBox(false));
            foreach (Point3d p in _supportPts) _bbox.Union(p);
            foreach (ReactionViz r in _reactions) { _bbox.Union(r.FTip); _bbox.Union(r.MTip); }

            // Only the kinds that were read are counted.
            var parts = new List<string> { nodes.Count + " nodes" };
            // Node count is always listed; each other kind is listed only when its toggle is on,
            // e.g. "120 nodes, 80 beams, 40 quads".
            foreach (var (on, n, what) in new[]
            {
                (ShowBeams, nBeams, "beams"), (ShowQuads, nQuads, "quads"), (ShowCables, _cableLines.Count, "cables"),
                (ShowTrusses, _trussLines.Count, "trusses"), (ShowSprings, _springLines.Count, "springs"),
                (ShowTendons, _tendonCurves.Count, "tendons"), (ShowConstraints, nConstraints, "constraints"),
                (ShowSupports, _supportPts.Count, "supports"), (ShowReactions, _reactions.Count, "reactions"),
            })
                if (on) parts.Add(n + " " + what);
            DA.SetData(0, string.Join(", ", parts));
            // The message counts beams, quads, cables, trusses and springs, not tendons or
            // constraints, e.g. "215 elements · LC 2 ×50" when deformed.
            int elements = nBeams + nQuads + _cableLines.Count + _trussLines.Count + _springLines.Count;
            Message = elements + " elements" + (DeformState ? $" · LC {lc} ×{defScale:0.##}" : "");
        }

        /// <summary>
        /// A null material falls back to the quad colour, and a null cap material to the beam
        /// colour.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (Hidden || Locked)
                return;
            for (int i = 0; i < _meshes.Count; i++)
                args.Display.DrawMeshShaded(_meshes[i], _materials[i] ?? new Rhino.Display.DisplayMaterial(ColQuad));
            for (int i = 0; i < _caps.Count; i++)
                args.Display.DrawMeshShaded(_caps[i], _capMaterials[i] ?? new Rhino.Display.DisplayMaterial(ColBeam));
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (Hidden || Locked)
                return;
            var d = args.Display;
            // Semi-transparent black (alpha 70), so edges show the shapes without hiding the
            // shaded colours.
            var edge = Color.FromArgb(70, 0, 0, 0);
            // Mesh edges per the preview's Edges selector (None/Features/All)
            if (EdgesState == 2)
                foreach (var m in _meshes) d.DrawMeshWires(m, edge);
            else if (EdgesState == 1)
                foreach (var e in _featureEdges) d.DrawLine(e, edge, 1);
            // Element lines are drawn at width 2, constraints as dotted lines and tendons at width
            // 3.
            foreach (var ln in _beamLines) d.DrawLine(ln, ColBeam, 2);
            foreach (var ln in _cableLines) d.DrawLine(ln, ColCable, 2);
            foreach (var ln in _trussLines) d.DrawLine(ln, ColTruss, 2);
            foreach (var ln in _springLines) d.DrawLine(ln, ColSpring, 2);
            foreach (var ln in _constraintLines) d.DrawDottedLine(ln.From, ln.To, ColConstraint);
            foreach (var cv in _tendonCurves) d.DrawCurve(cv, ColTendon, 3);
            foreach (var pt in _supportPts) DrawSupport(d, pt);
            foreach (var r in _reactions) DrawReaction(d, r);
        }

        /// <summary>
        /// The label sits at the force tip, else at the moment tip, else at the node. It reads, for
        /// example, "F 12.3  M 4.5".
        /// </summary>
        private static void DrawReaction(Rhino.Display.DisplayPipeline d, ReactionViz r)
        {
            var anchor = r.O;
            if (r.HasF)
            {
                // Force: a single arrow from the node, head at the tip
                d.DrawArrow(new Line(r.O, r.FTip), ColReaction);
                anchor = r.FTip;
            }
            if (r.HasM)
            {
                var dir = r.MTip - r.O;
                // The direction is unitized only when it is not near zero length.
                if (dir.Length > 1e-9) dir.Unitize();
                d.DrawLine(r.O, r.MTip, ColMoment, 2);
                d.DrawArrowHead(r.MTip, dir, ColMoment, 12, 0);
                // The second head at 82 % of the length sets the moment arrow apart from the
                // single-headed force arrow.
                d.DrawArrowHead(r.O + (r.MTip - r.O) * 0.82, dir, ColMoment, 12, 0);
                if (!r.HasF) anchor = r.MTip;
            }
            string lbl = (r.HasF ? "F " + r.Fmag.ToString("0.#") : "")
                       + (r.HasF && r.HasM ? "  " : "")
                       + (r.HasM ? "M " + r.Mmag.ToString("0.#") : "");
            d.DrawDot(anchor, lbl, Color.White, ColReaction);
        }

        /// <summary>Triangle ground symbol pointing down at the support node.</summary>
        private static void DrawSupport(Rhino.Display.DisplayPipeline d, Point3d pt)
        {
            // The size is fixed in model units and does not change with zoom. The triangle lies in
            // the XZ plane with its apex at the node and a 0.4-wide base 0.4 below it.
            double s = 0.4; // nominal symbol size in model units
            var l = new Point3d(pt.X - s * 0.5, pt.Y, pt.Z - s);
            var r = new Point3d(pt.X + s * 0.5, pt.Y, pt.Z - s);
            d.DrawLine(pt, l, ColSupport, 2);
            d.DrawLine(pt, r, ColSupport, 2);
            d.DrawLine(l, r, ColSupport, 2);
        }
    }
}
