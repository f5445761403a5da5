using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using GH_IO.Serialization;
using Rhino.Display;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;
using static ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Animates eigenmode shapes with a Play/Pause toggle (in the panel), a Speed
    /// (Hz) and an Amplitude setting, plus a Loop vs Bounce cycle mode and a render
    /// quality toggle (Light beam lines / Full bodies). While playing, the displayed
    /// mode and phase are driven by ScheduleSolution on the Grasshopper document.
    /// </summary>
    public partial class AnimatedModes : AlnovioCdbComponent
    {
        /// <summary>
        /// The nickname "Mode" is what shows on the canvas.
        /// </summary>
        public AnimatedModes()
            : base("Animated Modes", "Mode",
                "Animate eigenmode shapes — Play/Speed/Amplitude, Light/Full render, Loop/Bounce mode cycling.",
                subcategory: SubCategories.Visualise)
        {
        }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-400000000005");
        protected override Color IconColor => Color.FromArgb(147, 51, 234);
        public override bool IsPreviewCapable => true;

        private readonly List<Mesh> _meshes = new List<Mesh>();
        private readonly List<DisplayMaterial> _materials = new List<DisplayMaterial>();
        private readonly List<Mesh> _caps = new List<Mesh>();
        private readonly List<Line> _lines = new List<Line>();
        private BoundingBox _bbox = BoundingBox.Empty;

        internal bool PlayState;          // restored from archive
        internal double SpeedState = 0.5; // Hz
        internal double AmplitudeState = 50;
        internal int RenderState;          // 0 = Light (lines), 1 = Full (shaded bodies)
        internal bool LoopState = true;    // true = Loop (wrap), false = Bounce (ping-pong)
        internal int ColorState = 1;       // 0 = Mesh (uniform), 1 = Color (legend scale)
        internal int ColorModeState = 0;
        internal VisSettingsData VsState = VisSettingsData.Default;
        internal bool HasLegend;
        internal double LegendMin;
        internal double LegendMax;
        internal string LegendLabel = "|U|";

        private double _phase;
        private int _modeIndex;
        private int _modeDir = 1; // bounce direction
        private int _frame;
        private DateTime _lastTick = DateTime.Now;

        public override BoundingBox ClippingBox => _bbox;

        public override void CreateAttributes()
            => m_attributes = new AnimatedModesAttributes(this);

        /// <summary>
        /// Only the panel settings are saved. Phase, mode index and frame start again from zero
        /// after loading.
        /// </summary>
        public override bool Write(GH_IWriter w)
        {
            w.SetBoolean("PlayState", PlayState);
            w.SetDouble("SpeedState", SpeedState);
            w.SetDouble("AmplitudeState", AmplitudeState);
            w.SetInt32("RenderState", RenderState);
            w.SetBoolean("LoopState", LoopState);
            w.SetInt32("ColorState", ColorState);
            w.SetInt32("ColorModeState", ColorModeState);
            return base.Write(w);
        }

        public override bool Read(GH_IReader r)
        {
            bool bv = false;
            double dv = 0.0;
            int iv = 0;
            // Keys missing from an older archive leave the field defaults in place. The visual
            // settings and legend values are not archived. They are rebuilt on the next solve.
            if (r.TryGetBoolean("PlayState", ref bv)) PlayState = bv;
            if (r.TryGetDouble("SpeedState", ref dv)) SpeedState = dv;
            if (r.TryGetDouble("AmplitudeState", ref dv)) AmplitudeState = dv;
            if (r.TryGetInt32("RenderState", ref iv)) RenderState = iv;
            if (r.TryGetBoolean("LoopState", ref bv)) LoopState = bv;
            if (r.TryGetInt32("ColorState", ref iv)) ColorState = iv;
            if (r.TryGetInt32("ColorModeState", ref iv)) ColorModeState = iv;
            return base.Read(r);
        }

        internal void SetPlay(bool play)
        {
            PlayState = play;
            // Resetting the tick time means the first step after resuming measures from now and
            // not from when playback stopped.
            _lastTick = DateTime.Now;
            ExpireSolution(true);
        }

        protected override void RegisterExtraInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Load Cases", "LC", "Eigenmode/displacement load case(s) to animate/cycle", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Group", "Grp", "Filter by group (-1 = all)", GH_ParamAccess.item, -1);
            pManager[2].Optional = true;
            pManager.AddNumberParameter("Phase", "P", "Manual phase 0..1 (used when not playing)", GH_ParamAccess.item, 0.0);
            pManager[3].Optional = true;
            pManager.AddColourParameter("Gradient", "Grad", "Custom colour gradient (overrides panel preset)", GH_ParamAccess.list);
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddLineParameter("Lines", "L", "Deformed beam lines (Light mode)", GH_ParamAccess.list);
            pManager.AddMeshParameter("Mesh", "M", "Deformed mesh (shell / sections)", GH_ParamAccess.item);
            pManager.AddNumberParameter("Frequency", "f", "Natural frequency of the current mode [Hz]", GH_ParamAccess.item);
            pManager.AddNumberParameter("Phase", "P", "Current animation phase 0..1", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Frame", "Fr", "Frame counter", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Load Case", "LC", "Currently animated load case", GH_ParamAccess.item);
        }

        private static readonly Color Cornflower = Color.FromArgb(100, 149, 237);

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            var lcs = new List<int>();
            DA.GetDataList(1, lcs);
            // Zero and negative case numbers are dropped, so an input with only those values gets
            // the warning and produces no output.
            lcs = lcs.Where(x => x > 0).ToList();
            if (lcs.Count == 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No load case(s) supplied."); return; }

            int grp = -1;
            DA.GetData(2, ref grp);
            double manualPhase = 0.0;
            DA.GetData(3, ref manualPhase);

            // Colour mode from panel drives rainbow vs legend-scale colouring.
            var vs = new VisSettingsData { ColorMode = ColorModeState };
            var grad = new List<Color>(capacity: 8);
            // The custom gradient only replaces the panel preset when at least one colour is
            // supplied.
            if (DA.GetDataList(4, grad) && grad.Count > 0) vs.CustomGradient = grad;
            VsState = vs;

            // Advance the animation when playing — triggered by the Grasshopper timer.
            if (PlayState)
            {
                var now = DateTime.Now;
                // Cap the time step: a big gap (solution recompute, idle) would
                // otherwise let phase leap by many whole cycles at once — a sudden
                // jump (visible at low speed/amplitude) instead of a smooth loop.
                double dt = Math.Max(0.0, Math.Min(0.2, (now - _lastTick).TotalSeconds));
                _lastTick = now;
                // A negative Speed is treated as zero, which freezes the phase while the frame
                // counter keeps climbing.
                _phase += Math.Max(0.0, SpeedState) * dt;
                // Each whole cycle of phase moves to the next load case once. Because dt is capped
                // at 0.2 s, this loop runs once per tick unless Speed is above 5 Hz. At 0.5 Hz a
                // capped tick adds 0.1 to phase.
                while (_phase >= 1.0)
                {
                    _phase -= 1.0;
                    if (lcs.Count > 1) AdvanceMode(lcs.Count);
                }
                _frame += 1;
            }
            else
            {
                // Only the fractional part is kept, so phase stays in [0, 1). For example, 1.25
                // becomes 0.25 and -0.25 becomes 0.75.
                _phase = manualPhase - Math.Floor(manualPhase);
            }

            // The load case list can shrink between solutions, and then the stored index could
            // point past its end.
            if (_modeIndex >= lcs.Count) _modeIndex = 0;
            int lcase = lcs[_modeIndex];
            // In Loop mode the factor is Amplitude·sin(π·phase). It stays at zero or above, so a
            // mode swells and returns to rest before the next one. In Bounce mode it uses
            // sin(2π·phase), which swings both ways. With Amplitude 50 and phase 0.25, Loop gives
            // about 35 and Bounce gives 50. At phase 0.75, Bounce gives -50.
            double factor = LoopState
                ? AmplitudeState * Math.Sin(_phase * Math.PI)           // 0 → 1 → 0 (loop back)
                : AmplitudeState * Math.Sin(_phase * 2.0 * Math.PI);    // ping-pong

            // The preview buffers are rebuilt from scratch on every solve, so the previous frame's
            // geometry never lingers in the viewport.
            _meshes.Clear(); _materials.Clear(); _caps.Clear(); _lines.Clear();
            _bbox = BoundingBox.Empty;

            var disp = SectionResultReader.ReadDisplacements(cdb, lcase);
            var nodes = NodeLookup.Build(cdb);
            int divisor = GroupHelper.GetDivisor(cdb);

            // Magnitude range used by legend-scale colouring.
            double dmin = double.MaxValue, dmax = double.MinValue;
            foreach (var kv in disp) { if (kv.Value.Magnitude < dmin) dmin = kv.Value.Magnitude; if (kv.Value.Magnitude > dmax) dmax = kv.Value.Magnitude; }
            // When there are no displacements, the min/max pair stays inverted. Falling back to
            // 0..1 gives the legend and colour scale a valid range.
            if (dmin > dmax) { dmin = 0; dmax = 1; }

            // Deformed node position.
            Point3d Pos(int n)
            {
                // A node missing from the lookup is drawn from the origin. A node missing from the
                // displacements stays undeformed.
                Point3d P = nodes.TryGetValue(n, out var v) ? v : Point3d.Origin;
                if (disp.TryGetValue(n, out var d)) P += new Vector3d(d.Ux, d.Uy, d.Uz) * factor;
                return P;
            }

            // Node colour: legend-scale by displacement magnitude, or flat cornflower.
            Color VCol(int n)
            {
                // Nodes without a displacement are coloured as magnitude zero.
                double m = disp.TryGetValue(n, out var d) ? d.Magnitude : 0.0;
                return ColorState == 1 ? vs.GetColor(m, dmin, dmax) : Cornflower;
            }

            var lines = new List<Line>();
            Mesh mesh;
            if (RenderState == 0)
                BuildLight(cdb, nodes, disp, divisor, grp, Pos, VCol, lines, out mesh);
            else
            {
                mesh = BuildFull(cdb, nodes, disp, divisor, grp, factor, VCol);
            }

            foreach (var m in _meshes) _bbox.Union(m.GetBoundingBox(false));
            foreach (var l in _lines) { _bbox.Union(l.From); _bbox.Union(l.To); }

            // Overall mode frequency (Hz) for the display.
            double freq = 0;
            var eg = default(CLcEige);
            // The frequency is only filled when the record read returns 0 and Kind is 4. Otherwise
            // it stays 0, and the message then leaves out the Hz part.
            if (cdb.Get<CLcEige>(KwhLoadCaseCtrl, lcase, ref eg, 1) == 0 && eg.Kind == 4)
                freq = eg.Omega / (2.0 * Math.PI);

            // The legend range is published even in uniform-colour mode, but it is only flagged
            // for display when ColorState is 1.
            HasLegend = ColorState == 1;
            LegendMin = dmin; LegendMax = dmax;

            DA.SetDataList(0, lines);
            DA.SetData(1, mesh);
            DA.SetData(2, freq);
            DA.SetData(3, _phase);
            DA.SetData(4, _frame);
            DA.SetData(5, lcase);
            Message = (PlayState ? "▶ " : "")
                        + (freq > 0 ? $"LC{lcase} {freq:F2}Hz" : $"LC{lcase}")
                        + $"  φ{_phase:F2}";

            // Keep the document ticking while playing — ExpireSolution drives the
            // next frame.
            if (PlayState)
                OnPingDocument()?.ScheduleSolution(30, d =>
                {
                    // Pausing between scheduling and the callback leaves the solution unexpired,
                    // so the tick chain stops.
                    if (PlayState) ExpireSolution(false);
                });
        }

        /// <summary>
        /// Light mode: each beam as a line between its deformed end nodes, and the deformed shell
        /// as one mesh coloured by node. Both go to the outputs and the preview.
        /// </summary>
        private void BuildLight(CdbWrapper cdb, Dictionary<int, Point3d> nodes, Dictionary<int, SectionResultReader.NodeDisp> disp,
            int divisor, int grp, Func<int, Point3d> pos, Func<int, Color> vcol, List<Line> lines, out Mesh mesh)
        {
            foreach (BeamSectionReader.BeamRec rec in BeamSectionReader.Read(cdb))
            {
                if (grp >= 0 && GroupHelper.GetGroup(rec.Nr, divisor) != grp) continue;
                lines.Add(new Line(pos(rec.Node0), pos(rec.Node1)));
            }
            _lines.AddRange(lines);

            mesh = ShellMesh(cdb, divisor, grp, pos, vcol);
            // A null material draws the mesh with its vertex colours.
            if (mesh != null) { _meshes.Add(mesh); _materials.Add(null); }
        }

        /// <summary>
        /// Full mode: the section bodies of the beams, built as BeamView builds them with both end
        /// frames moved by the displacements times factor, plus the deformed shell. Every mesh is
        /// vertex-coloured by node; the returned mesh joins them all.
        /// </summary>
        private Mesh BuildFull(CdbWrapper cdb, Dictionary<int, Point3d> nodes, Dictionary<int, SectionResultReader.NodeDisp> disp,
            int divisor, int grp, double factor, Func<int, Color> vcol)
        {
            List<BeamSectionReader.BeamRec> beams = BeamSectionReader.Read(cdb);

            Dictionary<int, int> degree = BeamSectionReader.NodeDegrees(beams);
            Dictionary<int, SectionProfile> profileLookup = BeamSectionReader.UsedProfiles(cdb, beams);

            foreach (BeamSectionReader.BeamRec rec in beams)
            {
                if (grp >= 0 && GroupHelper.GetGroup(rec.Nr, divisor) != grp) continue;
                if (!nodes.TryGetValue(rec.Node0, out Point3d p0) ||
                    !nodes.TryGetValue(rec.Node1, out Point3d p1)) continue;
                if (!profileLookup.TryGetValue(rec.StartSection, out SectionProfile startProf)) continue;
                profileLookup.TryGetValue(rec.EndSection, out SectionProfile endProf);  // may be null → constant section

                // Built on the undeformed axis, then each end plane is moved on its own, as in
                // BeamView.
                Plane framePlane = BeamFrame.Build(p0, p0, p1, rec.T);
                Plane endPlane = new Plane(p1, framePlane.XAxis, framePlane.YAxis);
                if (disp.TryGetValue(rec.Node0, out var d0)) framePlane = BeamFrame.Deform(framePlane, d0, factor);
                if (disp.TryGetValue(rec.Node1, out var d1)) endPlane = BeamFrame.Deform(endPlane, d1, factor);

                Mesh body = SectionProfile.ToMeshDirect(startProf, framePlane, endProf, endPlane);
                if (body == null) continue;

                // Every body vertex lies on one of the two end planes and takes that end node's
                // colour; the faces blend between them along the beam.
                Color c0 = vcol(rec.Node0), c1 = vcol(rec.Node1);
                for (int i = 0; i < body.Vertices.Count; i++)
                {
                    Point3d v = body.Vertices[i];
                    bool atStart = Math.Abs((v - framePlane.Origin) * framePlane.ZAxis) <= Math.Abs((v - endPlane.Origin) * endPlane.ZAxis);
                    body.VertexColors.Add(atStart ? c0 : c1);
                }
                _meshes.Add(body);
                _materials.Add(null);

                // open end → closing cap in its end node's colour
                if (degree.TryGetValue(rec.Node0, out int n0) && n0 == 1)
                    AddCap(startProf.CapMesh(framePlane), c0);
                if (degree.TryGetValue(rec.Node1, out int n1) && n1 == 1)
                    AddCap((endProf ?? startProf).CapMesh(endPlane), c1);
            }
            // The preview draws _meshes only, so the caps join them there.
            foreach (Mesh cap in _caps) { _meshes.Add(cap); _materials.Add(null); }

            // The shell takes the same deformed positions as Light mode's Pos.
            Point3d Moved(int n)
            {
                Point3d P = nodes.TryGetValue(n, out var v) ? v : Point3d.Origin;
                if (disp.TryGetValue(n, out var d)) P += new Vector3d(d.Ux, d.Uy, d.Uz) * factor;
                return P;
            }
            Mesh shell = ShellMesh(cdb, divisor, grp, Moved, vcol);
            if (shell != null) { _meshes.Add(shell); _materials.Add(null); }

            var all = new Mesh();
            foreach (Mesh m in _meshes) all.Append(m);
            return all.Faces.Count > 0 ? all : null;
        }

        private void AddCap(Mesh cap, Color col)
        {
            if (cap == null) return;
            for (int i = 0; i < cap.Vertices.Count; i++) cap.VertexColors.Add(col);
            _caps.Add(cap);
        }

        /// <summary>
        /// The quads of 200/0 (group-filtered) as one mesh at pos(node), coloured by vcol(node);
        /// null when there are none.
        /// </summary>
        private static unsafe Mesh ShellMesh(CdbWrapper cdb, int divisor, int grp, Func<int, Point3d> pos, Func<int, Color> vcol)
        {
            var mesh = new Mesh();
            var vmap = new Dictionary<int, int>();
            // One vertex per node, so neighbouring quads share their corners.
            int Vertex(int n)
            {
                if (vmap.TryGetValue(n, out int idx)) return idx;
                idx = mesh.Vertices.Add(pos(n));
                mesh.VertexColors.Add(vcol(n));
                vmap[n] = idx;
                return idx;
            }
            foreach (var q in cdb.ReadAll<CQuad>(KwhQuads, KwlQuadData))
            {
                if (q.Nr <= 0) continue;
                if (grp >= 0 && GroupHelper.GetGroup(q.Nr, divisor) != grp) continue;
                if (q.IsTriangle)
                    mesh.Faces.AddFace(Vertex(q.Node[0]), Vertex(q.Node[1]), Vertex(q.Node[2]));
                else
                    mesh.Faces.AddFace(Vertex(q.Node[0]), Vertex(q.Node[1]), Vertex(q.Node[2]), Vertex(q.Node[3]));
            }
            if (mesh.Faces.Count == 0) return null;
            mesh.Normals.ComputeNormals();
            return mesh;
        }

        private void AdvanceMode(int n)
        {
            // Loop: wrap 0→1→...→n-1→0. Bounce: ping-pong 0↔n-1.
            if (LoopState)
            {
                _modeIndex = (_modeIndex + 1) % n;
            }
            else
            {
                _modeIndex += _modeDir;
                // Clamping at either end flips the direction. With n = 2 the index moves 0 → 1 → 0
                // → 1. With n = 1 this is never reached, because AdvanceMode is only called when
                // there is more than one case.
                if (_modeIndex >= n - 1) { _modeIndex = n - 1; _modeDir = -1; }
                else if (_modeIndex <= 0) { _modeIndex = 0; _modeDir = 1; }
            }
        }

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (Hidden || Locked) return;
            for (int i = 0; i < _meshes.Count; i++)
            {
                // A mesh with no matching material entry is drawn with its vertex colours.
                DisplayMaterial mat = i < _materials.Count ? _materials[i] : null;
                if (mat != null) args.Display.DrawMeshShaded(_meshes[i], mat);
                else args.Display.DrawMeshFalseColors(_meshes[i]);
            }
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (Hidden || Locked) return;
            foreach (var l in _lines)
                args.Display.DrawLine(l, Color.FromArgb(40, 70, 160), 2);
        }
    }
}
