/*
 * Reads cable or truss elements and their axial forces for one load case and builds viewport
 * geometry from them. Each element gets a line plus, offset from it by an amount that scales with
 * the force, a coloured quad or an outline. SolveWithCdb clears and refills the preview lists, the
 * bounding box and the legend fields, and publishes values, labels and anchor points; the Draw
 * overrides only read those lists. Write and Read persist the panel settings, while VsState and
 * the legend fields are refreshed by each solve.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Collections;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Cable/truss force plot: cables drawn as straight 2-node lines, with the axial force diagram
    /// offset perpendicular to each one — a filled band or a zigzag line, and value labels.
    /// NX is read from the element results (record value at byte offset 4).
    /// </summary>
    public class CableForcePlot : ALNOVIO.GH.Base.AlnovioResultsComponent
    {
        /// <summary>
        /// Indexes SourceNames: 1 reads truss records, and any other value reads cable records.
        /// </summary>
        internal int SourceState = 0;        // SourceNames
        /// <summary>
        /// Indexes DirNames through PlotDirection; values outside 1–3 fall back to +Z.
        /// </summary>
        internal int PlotDirState = 0;       // DirNames
        /// <summary>
        /// With the default 0.5, the largest force is drawn at 0.5·0.25, an eighth of the model
        /// diagonal.
        /// </summary>
        internal double ScaleState = 0.5;
        internal bool FillState = true;      // filled band (true) vs zigzag line (false)
        internal bool ValuesState = false;   // show force-value labels
        internal int ColorModeState = 0;
        internal Core.VisSettingsData VsState = Core.VisSettingsData.Default;
        /// <summary>
        /// The legend fields and VsState are derived by the solve and are not saved.
        /// </summary>
        internal bool HasLegend;
        internal double LegendMin, LegendMax;
        internal string LegendLabel = "NX";  // legend row header

        internal static readonly string[] SourceNames = { "Cable", "Truss" };
        internal static readonly string[] DirNames = { "+Z", "−Z", "+Y", "−Y" };

        private readonly List<Line> _cableLines = new List<Line>();
        private readonly List<Mesh> _fillMeshes = new List<Mesh>();
        private readonly List<Polyline> _outlines = new List<Polyline>();
        /// <summary>
        /// Filled only when ValuesState is on; the wire pass draws these as labels.
        /// </summary>
        private readonly List<(Point3d pt, string txt)> _tags = new List<(Point3d, string)>();
        /// <summary>
        /// Covers the cable lines and the offset diagram edges, so ClippingBox keeps both inside
        /// the clipping range.
        /// </summary>
        private BoundingBox _bbox = BoundingBox.Empty;

        public CableForcePlot()
          : base("Cable Force Plot", "CblNX", "Render cable/truss elements with an axial-force (NX) diagram.", Core.SubCategories.Visualise) { }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-400000000007");
        protected override Color IconColor => Color.FromArgb(147, 51, 234);
        public override bool IsPreviewCapable => true;

        public override BoundingBox ClippingBox => _bbox;
        public override void CreateAttributes() => m_attributes = new CableForcePlotAttributes(this);

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // Output 3 holds label anchor points, and its preview is hidden so the points are not
            // drawn over the plot; the count check guards against a shorter output list.
            if (Params.Output.Count > 3 && Params.Output[3] is Grasshopper.Kernel.IGH_PreviewObject p) p.Hidden = true;
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter w)
        {
            w.SetInt32("SourceState", SourceState);
            w.SetInt32("PlotDirState", PlotDirState);
            w.SetDouble("ScaleState", ScaleState);
            w.SetBoolean("FillState", FillState);
            w.SetBoolean("ValuesState", ValuesState);
            w.SetInt32("ColorModeState", ColorModeState);
            return base.Write(w);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader r)
        {
            // Scratch slots shared by the reads. A field changes only when its key is found, so a
            // file lacking a key keeps the field's default.
            int s = 0;
            bool b = false;
            double d = 0;
            if (r.TryGetInt32("SourceState", ref s)) SourceState = s;
            if (r.TryGetInt32("PlotDirState", ref s)) PlotDirState = s;
            if (r.TryGetDouble("ScaleState", ref d)) ScaleState = d;
            if (r.TryGetBoolean("FillState", ref b)) FillState = b;
            if (r.TryGetBoolean("ValuesState", ref b)) ValuesState = b;
            if (r.TryGetInt32("ColorModeState", ref s)) ColorModeState = s;
            return base.Read(r);
        }

        protected override void RegisterResultInputParams(GH_InputParamManager pManager)
        {
            // Group lands at index 2, after two earlier inputs; -1 disables the filter.
            pManager.AddIntegerParameter("Group", "Grp", "Filter by group (-1 = all)", GH_ParamAccess.item, -1);
            pManager[2].Optional = true;
            pManager.AddColourParameter("Gradient", "Grad", "Custom colour gradient (list of colours; overrides the panel preset)", GH_ParamAccess.list);
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Summary", "S", "Force summary", GH_ParamAccess.item);
            pManager.AddNumberParameter("Forces", "NX", "Axial force per element", GH_ParamAccess.list);
            pManager.AddTextParameter("Labels", "L", "Force value labels (feed Value Tags)", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "Pt", "Label anchor points (feed Value Tags)", GH_ParamAccess.list);
        }

        protected override unsafe void SolveWithCdb(IGH_DataAccess DA, Core.CdbWrapper cdb)
        {
            if (!GetLoadCase(DA, out int lc)) return;
            int groupFilter = -1;
            DA.GetData(2, ref groupFilter);
            var vs = new Core.VisSettingsData { ColorMode = ColorModeState };
            var customGrad = new List<Color>();
            // An empty list keeps the preset chosen by ColorModeState.
            if (DA.GetDataList(3, customGrad) && customGrad.Count > 0) vs.CustomGradient = customGrad;
            // Kept so the panel's gradient bar shows the colours of this solve.
            VsState = vs;

            // Preview lists are rebuilt on every solve, so nothing of an earlier one is drawn again.
            _cableLines.Clear();
            _fillMeshes.Clear();
            _outlines.Clear();
            _tags.Clear();
            _bbox = BoundingBox.Empty;

            bool truss = SourceState == 1;
            var nodes = Core.NodeLookup.Build(cdb);
            int divisor = Core.GroupHelper.GetDivisor(cdb);
            // Cable and truss records share one layout; only their end nodes are needed here.
            var ends = new List<(int nr, int a, int b)>();
            if (truss)
                foreach (var t in cdb.ReadAll<Core.CdbRecords.CTruss>(Core.CdbRecords.KwhTruss, 0)) ends.Add((t.Nr, t.Node[0], t.Node[1]));
            else
                foreach (var c in cdb.ReadAll<Core.CdbRecords.CCable>(Core.CdbRecords.KwhCable, 0)) ends.Add((c.Nr, c.Node[0], c.Node[1]));
            var elems = new Dictionary<int, (Point3d, Point3d)>();
            foreach (var (nr, a, b) in ends)
            {
                // Element numbers of 0 or less are skipped; a repeated number keeps the last
                // record's nodes.
                if (nr <= 0) continue;
                if (groupFilter >= 0 && Core.GroupHelper.GetGroup(nr, divisor) != groupFilter) continue;
                if (!nodes.TryGetValue(a, out var pa) || !nodes.TryGetValue(b, out var pb)) continue;
                elems[nr] = (pa, pb);
            }
            string kind = truss ? "truss" : "cable";
            // The solve goes on with nothing to draw, so the outputs, legend and Message of an
            // earlier solve do not linger.
            if (elems.Count == 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"No {kind} elements found.");
            // Only ids present in elems are kept, so elements removed by the filters add neither
            // geometry nor range.
            var forces = ReadAxialForces(cdb, truss ? Core.CdbRecords.KwhTrussForces : Core.CdbRecords.KwhCableForces, lc, elems);

            // Global range of NX, shared by the colours and the legend; with no forces it falls
            // back to 0..1.
            double lo = double.MaxValue, hi = double.MinValue, maxAmp = 0.0;
            foreach (double v in forces.Values)
            {
                lo = Math.Min(lo, v); hi = Math.Max(hi, v);
                maxAmp = Math.Max(maxAmp, Math.Abs(v));
            }
            // With no forces the loop never runs, so lo stays above hi and triggers the fallback.
            if (lo > hi) { lo = 0; hi = 1; }
            foreach (var (pa, pb) in elems.Values)
            {
                _cableLines.Add(new Line(pa, pb));
                _bbox.Union(pa); _bbox.Union(pb);
            }
            // Measured on the bare lines before any offset is added; a near-zero box, with all
            // nodes coincident, uses 1.
            double diag = _bbox.Diagonal.Length;
            if (diag < 1e-6) diag = 1.0;
            // As in DSLN View, the largest |NX| sits ScaleState·0.25 of the model diagonal off its
            // cable: 50% on a 20-unit model puts it 2.5 away.
            double amp = maxAmp > 1e-12 ? ScaleState * 0.25 * diag / maxAmp : 0.0;

            var values = new List<double>();
            var labels = new List<string>();
            var points = new List<Point3d>();
            foreach (var e in elems)
            {
                // An element without a result keeps its line but gets no diagram.
                if (!forces.TryGetValue(e.Key, out double nx)) continue;
                var (pa, pb) = e.Value;
                // The offset is signed. With maxAmp 200, ScaleState 0.5 and diag 20, amp = 0.0125,
                // so nx = −80 gives length 1.0 on the side opposite the chosen direction.
                Vector3d off = PlotDirection(pb - pa) * (nx * amp);
                Point3d ta = pa + off, tb = pb + off;
                if (FillState)
                {
                    var m = new Mesh();
                    // Vertices run cable start, cable end, offset end, offset start, so the quad
                    // does not cross itself.
                    m.Vertices.Add(pa); m.Vertices.Add(pb); m.Vertices.Add(tb); m.Vertices.Add(ta);
                    // One colour per element, taken at its force within the global lo..hi range,
                    // so each band is uniform.
                    Color col = vs.GetColor(nx, lo, hi);
                    for (int k = 0; k < 4; k++) m.VertexColors.Add(col);
                    m.Faces.AddFace(0, 1, 2, 3);
                    m.Normals.ComputeNormals();
                    _fillMeshes.Add(m);
                }
                else
                    _outlines.Add(new Polyline(new[] { pa, pb, tb, ta, pa }));
                // Offset corners extend the box used by ClippingBox and by the label size.
                _bbox.Union(ta); _bbox.Union(tb);

                // The label sits at the middle of the band's outer edge.
                Point3d mid = ta + (tb - ta) * 0.5;
                string txt = nx.ToString("0.###");
                values.Add(nx);
                labels.Add(txt);
                points.Add(mid);
                // Outputs get every label and point whatever ValuesState is; that flag only
                // controls the viewport tags.
                if (ValuesState) _tags.Add((mid, txt));
            }

            // The legend shows only when at least one element had a result; lo and hi are still
            // published, as 0..1, when none did.
            HasLegend = values.Count > 0;
            LegendMin = lo;
            LegendMax = hi;

            DA.SetData(0, $"{elems.Count} {kind} elements, {values.Count} with NX"
                          + (HasLegend ? $" | {LegendLabel} {lo:0.###}..{hi:0.###}" : ""));
            DA.SetDataList(1, values);
            DA.SetDataList(2, labels);
            DA.SetDataList(3, points);
            // Counts the elements that have a result, not all elements found.
            Message = $"{values.Count} {SourceNames[truss ? 1 : 0]} · LC {lc}";
        }

        // Plane from +Z, falling back +Y, +X for a vertical axis, perpendicular re-crossed
        // (no surface normal to anchor on for a line).
        private Vector3d PlotDirection(Vector3d axis)
        {
            // For a cable along X, p = Z × X = +Y and n = X × Y = +Z, so n points up for any
            // horizontal cable. A vertical cable makes Z × a zero, so p = Y × Z = +X and n = Z × X
            // = +Y.
            Vector3d a = axis; a.Unitize();
            Vector3d p = Vector3d.CrossProduct(Vector3d.ZAxis, a);
            if (p.Length < 1e-6) p = Vector3d.CrossProduct(Vector3d.YAxis, a);
            if (p.Length < 1e-6) p = Vector3d.CrossProduct(Vector3d.XAxis, a);
            p.Unitize();
            Vector3d n = Vector3d.CrossProduct(a, p); n.Unitize();
            switch (PlotDirState)
            {
                case 1: return -n;        // −Z
                case 2: return p;         // +Y
                case 3: return -p;        // −Y
                default: return n;        // +Z
            }
        }

        private static Dictionary<int, double> ReadAxialForces(Core.CdbWrapper cdb, int kwh, int lc,
            Dictionary<int, (Point3d, Point3d)> elems)
        {
            var forces = new Dictionary<int, double>();
            byte[] buf = new byte[256];
            while (cdb.GetRaw(kwh, lc, buf, out int nBytes, 1) == 0)
            {
                // Records too short to hold an id and a float are skipped, and a later record for
                // the same id overwrites the earlier value.
                if (nBytes < 8) continue;
                // Bytes 0–3 hold the element number and bytes 4–7 a single-precision NX, read in
                // the machine's byte order.
                int eid = BitConverter.ToInt32(buf, 0);
                if (eid <= 0 || !elems.ContainsKey(eid)) continue;
                forces[eid] = BitConverter.ToSingle(buf, 4); // axial force at +4
            }
            return forces;
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (Hidden || Locked) return;
            foreach (var m in _fillMeshes)
                args.Display.DrawMeshFalseColors(m);
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (Hidden || Locked) return;
            foreach (var ln in _cableLines)
                args.Display.DrawLine(ln, Color.FromArgb(60, 60, 60), 2);
            Color lc = Color.FromArgb(200, 30, 30, 30);
            foreach (var pl in _outlines)
                args.Display.DrawPolyline(pl, lc, 1);
            // Tags are drawn only when the camera frame is available; its axes orient each label
            // plane so the text faces the viewer.
            if (_tags.Count > 0 && args.Display.Viewport.GetCameraFrame(out var cam))
            {
                // Text height is 1.2% of the plot diagonal, so a 20-unit box gives 0.24. An
                // invalid box uses 10 and so gives 0.12, and a near-zero size becomes 0.2.
                double size = (_bbox.IsValid ? _bbox.Diagonal.Length : 10.0) * 0.012;
                if (size < 1e-6) size = 0.2;
                foreach (var (pt, txt) in _tags)
                {
                    var t = new Text3d(txt, new Plane(pt, cam.XAxis, cam.YAxis), size) { HorizontalAlignment = TextHorizontalAlignment.Center, VerticalAlignment = TextVerticalAlignment.Middle };
                    args.Display.Draw3dText(t, Color.Black);
                    t.Dispose();
                }
            }
        }
    }
}
