/*
 * Builds preview geometry for design elements read from a results database: each element's
 * internal-force diagram along its curve, an optional vertex-coloured fill strip, and a closed
 * section-box mesh swept through its section stations. SolveWithCdb reads and filters the
 * elements, finds the global range of the chosen force component, then fills the private geometry
 * lists and the bounding box. The draw overrides only replay those lists, so the preview always
 * shows the last solve. Panel fields persist through Write/Read and select the mode, component,
 * offset direction, scale, fill and base curves.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Visualiser for a results model's design elements (DSLN). It draws each element's
    /// internal-force diagram (N / Vy / Vz / Mt / My / Mz) along the line, with an
    /// optional colour-graded fill mesh, and a section box sweep. The panel state
    /// selects the mode (diagram / box / both), the force component, the diagram
    /// direction, the scale, the fill, the base curves and the colour mode.
    /// </summary>
    public class DslnView : AlnovioResultsComponent
    {
        // Panel state, written/read in Write/Read below.
        internal int ModeState;
        internal int ComponentState = 4; // My
        internal int DirState;
        internal double ScaleState = 0.5;
        internal bool FillState = true;
        internal bool BaseState = true;
        // Colour mode for the force diagram: one whole-component colour or a gradient.
        internal int ColorModeState;
        // Legend state from the last solve.
        internal bool HasLegend;
        internal double LegendMin;
        internal double LegendMax;
        internal string LegendLabel = "";
        // Colour settings behind the last solve.
        internal VisSettingsData VsState = VisSettingsData.Default;

        /// <summary>
        /// Geometry cached by the last solve and replayed by the draw overrides; every list is
        /// cleared at the start of each solve.
        /// </summary>
        private readonly List<Mesh> _fillMeshes = new List<Mesh>();
        private readonly List<Polyline> _diagram = new List<Polyline>();
        private readonly List<Curve> _baseCurves = new List<Curve>();
        private readonly List<Line> _stems = new List<Line>();
        private readonly List<Mesh> _sectionMeshes = new List<Mesh>();
        /// <summary>
        /// Grows with every element curve, diagram and mesh, and is returned as the clipping box so
        /// the viewport does not cut the preview off.
        /// </summary>
        private BoundingBox _bbox = BoundingBox.Empty;
        internal static readonly string[] CompLabels =
            { "N", "Vy", "Vz", "Mt", "My", "Mz" };

        /// <summary>
        /// Grey material at 45% transparency, so the boxes stay see-through over the diagram fill.
        /// </summary>
        private static readonly DisplayMaterial SectMat =
            new DisplayMaterial(Color.FromArgb(150, 160, 170)) { Transparency = 0.45 };

        public DslnView() : base("DSLN View",
            "DView", "Design-element result viewer — internal-force diagram + section sweep along each design line.", SubCategories.Visualise) { }

        public override Guid ComponentGuid =>
            new Guid("A1B2C3D4-E5F6-7890-ABCD-700000000002");

        protected override Color IconColor => Color.FromArgb(245, 158, 11);

        public override bool IsPreviewCapable { get { return true; } }
        public override BoundingBox ClippingBox { get { return _bbox; } }

        public override void CreateAttributes()
        {
            m_attributes = new DslnViewAttributes(this);
        }

        /// <summary>
        /// Keys must match those in Read exactly, or stored panel state is lost on reload.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter w)
        {
            w.SetInt32("ModeState", ModeState);
            w.SetInt32("ComponentState", ComponentState);
            w.SetInt32("DirState", DirState);
            w.SetDouble("ScaleState", ScaleState);
            w.SetBoolean("FillState", FillState);
            w.SetBoolean("BaseState", BaseState);
            w.SetInt32("ColorModeState", ColorModeState);
            return base.Write(w);
        }

        /// <summary>
        /// Each key is applied only if found, so a file without a key keeps the field's initial
        /// value. The three temporaries are shared across calls of the same type, which is safe
        /// because each is read straight after it is set.
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader r)
        {
            int i = 0;
            bool b = false;
            double d = 0.0;
            if (r.TryGetInt32("ModeState", ref i)) ModeState = i;
            if (r.TryGetInt32("ComponentState", ref i)) ComponentState = i;
            if (r.TryGetInt32("DirState", ref i)) DirState = i;
            if (r.TryGetDouble("ScaleState", ref d)) ScaleState = d;
            if (r.TryGetBoolean("FillState", ref b)) FillState = b;
            if (r.TryGetBoolean("BaseState", ref b)) BaseState = b;
            if (r.TryGetInt32("ColorModeState", ref i)) ColorModeState = i;
            return base.Read(r);
        }

        protected override void RegisterResultInputParams(Grasshopper.Kernel.GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter(
                "Element", "El", "Filter by DSLN number (-1 = all)",
                GH_ParamAccess.item, -1);
            // Index 2 means this input follows two inputs registered before this method runs.
            pManager[2].Optional = true;

            pManager.AddColourParameter(
                "Gradient", "Grad", "Custom colour gradient (list of colours; overrides the panel preset)",
                GH_ParamAccess.list);
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(Grasshopper.Kernel.GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter(
                "Diagram", "D", "Force-diagram outline per design element",
                GH_ParamAccess.list);
            pManager.AddMeshParameter(
                "Mesh", "M", "Coloured diagram fill mesh",
                GH_ParamAccess.item);
            pManager.AddTextParameter(
                "Legend", "Leg", "Colour legend value bands",
                GH_ParamAccess.list);
            pManager.AddTextParameter(
                "Labels", "L", "Per-station value",
                GH_ParamAccess.list);
            pManager.AddPointParameter(
                "Points", "Pt", "Per-station diagram-tip locations",
                GH_ParamAccess.list);
            pManager.AddPointParameter(
                "Max", "Mx", "Location of the maximum value",
                GH_ParamAccess.item);
            pManager.AddPointParameter(
                "Min", "Mn", "Location of the minimum value",
                GH_ParamAccess.item);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            int lc;
            // Stops the solve with no outputs when no load case can be obtained.
            if (!GetLoadCase(DA, out lc)) return;
            int elFilter = -1;
            DA.GetData(2, ref elFilter);
            VisSettingsData settings = new VisSettingsData
            {
                ColorMode = ColorModeState
            };
            List<Color> customGrad = new List<Color>();
            if (DA.GetDataList(3, customGrad) && customGrad.Count > 0)
                settings.CustomGradient = customGrad;
            // A fresh settings object is built each solve, so only the colour mode and the custom
            // gradient carry over from the panel and input.
            VsState = settings;
            _fillMeshes.Clear();
            _diagram.Clear();
            _baseCurves.Clear();
            _stems.Clear();
            _sectionMeshes.Clear();
            _bbox = BoundingBox.Empty;

            // The element filter runs before the forces are read, so forces are loaded only for
            // the kept elements; elements without a curve are dropped afterwards.
            List<DslnReader.Dsln> defs = DslnReader.ReadDefs(cdb);
            if (elFilter >= 0)
                defs = defs.Where(d => d.Nr == elFilter).ToList();
            DslnReader.ReadForces(cdb, lc, defs);
            defs = defs.Where(d => d.Curve != null).ToList();
            if (defs.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "No design elements with geometry found.");
                return;
            }

            // Clamps the panel index into CompLabels, e.g. 9 becomes 5 (Mz) and -1 becomes 0 (N).
            int comp = Math.Max(0, Math.Min(ComponentState,
                CompLabels.Length - 1));

            // global max/min of the viewed component — drives the colours and the
            // amplitude; with no values the range falls back to 0..1
            double rMin = double.MaxValue, rMax = double.MinValue, maxAmp = 0.0;
            foreach (DslnReader.Dsln d in defs)
                foreach (DslnReader.ForcePt fp in d.Forces)
                {
                    double v = DslnReader.Component(fp, comp);
                    if (v < rMin) rMin = v;
                    if (v > rMax) rMax = v;
                    if (Math.Abs(v) > maxAmp) maxAmp = Math.Abs(v);
                    _bbox.Union(d.Curve.PointAtStart);
                }
            // No force points at all leaves rMin at MaxValue above rMax at MinValue, which this
            // detects.
            if (rMin > rMax) { rMin = 0; rMax = 1; }
            foreach (DslnReader.Dsln d in defs)
            {
                _bbox.Union(d.Curve.GetBoundingBox(false));
            }

            double diag = _bbox.Diagonal.Length;
            if (diag < 1e-6) diag = 1.0;
            // The largest absolute value is offset by ScaleState × 25% of the bounding diagonal.
            // E.g. scale 0.5, diagonal 20, maxAmp 100 gives amp 0.025, so a value of 100 stands
            // 2.5 units off its line. All-zero forces give amp 0 and flat diagrams.
            double amp = maxAmp > 1e-12
                ? ScaleState * 0.25 * diag / maxAmp : 0.0;

            List<string> labels = new List<string>();
            List<Point3d> partPts = new List<Point3d>();
            double maxVal = double.MinValue, minVal = double.MaxValue;
            Point3d maxPt = Point3d.Origin, minPt = Point3d.Origin;
            bool any = false;

            // Mode 0 is diagram only, 1 is boxes only, 2 is both; any other value draws neither.
            bool diagram = ModeState == 0 || ModeState == 2;
            bool boxes = ModeState == 1 || ModeState == 2;

            foreach (DslnReader.Dsln d in defs)
            {
                if (BaseState)
                    _baseCurves.Add(d.Curve);
                if (boxes)
                    BuildBoxSweep(d);
                // Base curves and boxes are built before this check, so an element with fewer than
                // two force stations still shows them.
                if (!diagram || d.Forces.Count < 2) continue;

                List<DslnReader.ForcePt> fps = d.Forces.OrderBy(f => f.X).ToList();
                // Stations are sorted by X and the last X is taken as the length, so X is read as
                // a distance from the start.
                double L = fps[fps.Count - 1].X;
                if (L <= 1e-9) continue;

                List<Point3d> baseP = new List<Point3d>(fps.Count);
                List<Point3d> tipP = new List<Point3d>(fps.Count);
                List<double> fVal = new List<double>(fps.Count);
                foreach (DslnReader.ForcePt fp in fps)
                {
                    // E.g. X = 2 with L = 8 gives t = 0.25, the point at a quarter of the arc
                    // length. If the arc-length lookup fails, the fallback takes a quarter of the
                    // parameter domain, which matches arc length only on uniformly parameterised
                    // curves.
                    double t = Math.Max(0.0, Math.Min(1.0, fp.X / L));
                    double p;
                    if (!d.Curve.NormalizedLengthParameter(t, out p))
                        p = d.Curve.Domain.ParameterAt(t);
                    Point3d pt = d.Curve.PointAt(p);
                    Vector3d tangent = d.Curve.TangentAt(p);
                    tangent.Unitize();
                    Vector3d off = OffsetDir(tangent);
                    double v = DslnReader.Component(fp, comp);
                    // Positive and negative values land on opposite sides of the line along the
                    // same offset direction.
                    Point3d tip = pt + off * (v * amp);
                    baseP.Add(pt);
                    tipP.Add(tip);
                    fVal.Add(v);
                    labels.Add(v.ToString("0.###"));
                    partPts.Add(tip);
                    // Strict comparisons keep the first station on ties; the extremes span all
                    // elements, not one.
                    if (v > maxVal) { maxVal = v; maxPt = tip; }
                    if (v < minVal) { minVal = v; minPt = tip; }
                    any = true;
                }

                Polyline outline = new Polyline();
                outline.AddRange(baseP);
                // Base points forward, tips backward, then back to the first base point. With
                // three stations: b0 b1 b2 t2 t1 t0 b0, seven points in a closed loop.
                for (int k = tipP.Count - 1; k >= 0; k--) outline.Add(tipP[k]);
                outline.Add(baseP[0]);
                _diagram.Add(outline);

                for (int k = 0; k < baseP.Count; k++)
                    _stems.Add(new Line(baseP[k], tipP[k]));

                if (FillState)
                {
                    Mesh m = new Mesh();
                    for (int k = 0; k < baseP.Count; k++)
                    {
                        // Vertices interleave per station: base at 2k, tip at 2k+1. Both get the
                        // same colour, so the colour varies only along the line.
                        m.Vertices.Add(baseP[k]);
                        m.Vertices.Add(tipP[k]);
                        Color col = settings.GetColor(fVal[k], rMin, rMax);
                        m.VertexColors.Add(col);
                        m.VertexColors.Add(col);
                    }
                    for (int k = 0; k < baseP.Count - 1; k++)
                    {
                        int b = 2 * k;
                        // Quad k joins station k and k+1: for k = 0 it is vertices 0, 1, 3, 2. n
                        // stations give n − 1 quads.
                        m.Faces.AddFace(b, b + 1, b + 3, b + 2);
                    }
                    if (m.Faces.Count > 0)
                    {
                        m.Normals.ComputeNormals();
                        _fillMeshes.Add(m);
                    }
                }
            }

            // Diagrams can reach beyond the element curves, so the box is grown again once they
            // exist.
            foreach (Mesh m in _fillMeshes)
                _bbox.Union(m.GetBoundingBox(false));
            foreach (Polyline p in _diagram)
                _bbox.Union(p.BoundingBox);

            var diagramCurves = new List<Curve>();
            diagramCurves.AddRange(_diagram.Where(p => p.Count > 1)
                .Select(p => p.ToPolylineCurve()));
            DA.SetDataList(0, diagramCurves);

            Mesh combined = new Mesh();
            foreach (Mesh m in _fillMeshes) combined.Append(m);
            foreach (Mesh m in _sectionMeshes) combined.Append(m);
            // The output mesh merges fill and section meshes, and is null when neither has faces.
            DA.SetData(1, combined.Faces.Count > 0 ? combined : null);

            // The legend is only reported in a diagram mode; the range fields are still updated
            // either way.
            HasLegend = diagram;
            LegendMin = rMin;
            LegendMax = rMax;
            LegendLabel = CompLabels[comp];
            DA.SetDataList(2, HasLegend ? BuildLegend(rMin, rMax) : new List<string>());
            DA.SetDataList(3, labels);
            DA.SetDataList(4, partPts);
            DA.SetData(5, any ? (object)maxPt : null);
            DA.SetData(6, any ? (object)minPt : null);

            Message = string.Format("{0} DSLN · {1}",
                defs.Count, CompLabels[comp]);
        }

        // Diagram offset direction: in the horizontal plane (normal to the line and
        // to Z) or in the line's vertical plane. Degenerate directions fall back to
        // a fixed axis.
        private Vector3d OffsetDir(Vector3d t)
        {
            Vector3d kz = Vector3d.ZAxis;
            if (DirState == 1)
            {
                // Mode 1 uses the horizontal normal tangent × Z: tangent (1,0,0) gives (0,−1,0). A
                // vertical tangent makes this zero, so X is used.
                Vector3d h = Vector3d.CrossProduct(t, kz);
                if (h.Length < 1e-6) h = Vector3d.XAxis;   // vertical stick
                h.Unitize();
                return h;
            }
            // The default direction removes Z's component along the tangent, leaving the vertical
            // in the line's vertical plane: tangent (1,0,0) gives (0,0,1). A vertical tangent
            // leaves nothing, and X × tangent then gives a horizontal axis instead, e.g. −Y for
            // tangent +Z.
            Vector3d v = kz - kz * t * t;                  // kz minus projection on t
            if (v.Length < 1e-6)
                v = Vector3d.CrossProduct(Vector3d.XAxis, t); // vertical stick
            v.Unitize();
            return v;
        }

        // Section box sweep of one design line: a closed 4-corner loop per section
        // station (DslnReader.Corners), ruled quads between consecutive stations,
        // and flat faces closing both ends.
        private void BuildBoxSweep(DslnReader.Dsln d)
        {
            List<DslnReader.Sect> secs = d.Sections;
            // One section cannot form a sweep, so elements with fewer than two stations get no
            // box.
            if (secs.Count < 2) return;
            Mesh m = new Mesh();
            foreach (DslnReader.Sect s in secs)
                foreach (Point3d c in DslnReader.Corners(s)) m.Vertices.Add(c);
            for (int k = 0; k < secs.Count - 1; k++)
            {
                int a0 = 4 * k, a1 = 4 * (k + 1);
                for (int i = 0; i < 4; i++)
                {
                    int j = (i + 1) % 4;
                    // Side i joins corner i to corner (i+1) mod 4 on two neighbouring stations,
                    // wrapping 3 back to 0. Three stations give 12 vertices and 8 side quads.
                    m.Faces.AddFace(a0 + i, a0 + j, a1 + j, a1 + i);
                }
            }
            // end faces close both ends
            m.Faces.AddFace(0, 1, 2, 3);
            int last = 4 * (secs.Count - 1);
            // The last cap lists its corners in reverse order so it faces the opposite way from
            // the first cap.
            m.Faces.AddFace(last + 3, last + 2, last + 1, last);
            if (m.Faces.Count == 0) return;
            m.Normals.ComputeNormals();
            _sectionMeshes.Add(m);
            _bbox.Union(m.GetBoundingBox(false));
        }

        // Ten tick values from max down to min.
        private static List<string> BuildLegend(double min, double max)
        {
            List<string> band = new List<string>();
            // Ten values evenly spaced in ninths, from max down to min. E.g. min −50, max 40 gives
            // 40, 30, …, −50 in steps of 10.
            for (int i = 9; i >= 0; i--)
                band.Add(string.Format("{0:0.###}", min + (max - min) * i / 9.0));
            return band;
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // Section boxes are drawn before the fill so that the fill meshes are drawn last.
            foreach (Mesh m in _sectionMeshes)
                args.Display.DrawMeshShaded(m, SectMat);
            foreach (Mesh m in _fillMeshes)
                args.Display.DrawMeshFalseColors(m);
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            Color baseCol = Color.FromArgb(40, 40, 40);
            // The stem, outline and box colours are partly transparent (alpha 120, 200, 90), so
            // dense stems and wires do not hide the fill.
            Color stem = Color.FromArgb(120, 90, 90, 90);
            Color outline = Color.FromArgb(200, 30, 30, 30);
            Color boxCol = Color.FromArgb(90, 70, 90, 120);
            foreach (Mesh m in _sectionMeshes)
                args.Display.DrawMeshWires(m, boxCol, 1);
            // Base curves are collected only when BaseState was on at solve time; this check also
            // hides them if the flag is off when drawing.
            if (BaseState)
                foreach (Curve c in _baseCurves)
                    args.Display.DrawCurve(c, baseCol, 2);
            foreach (Line s in _stems)
                args.Display.DrawLine(s, stem, 1);
            foreach (Polyline p in _diagram)
                args.Display.DrawPolyline(p, outline, 1);
        }
    }
}
