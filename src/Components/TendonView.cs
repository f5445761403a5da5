/*
 * Reads prestressing tendons from a CDB through TendonReader and can keep only one tendon number.
 * It turns each tendon into a tube mesh or a plain centreline, and can add a wider duct tube.
 * SolveWithCdb first finds one colour range (lo..hi) across all shown tendons. It then gives each
 * tendon a colour function that maps a 0..1 position along it to a value, taken either from the
 * tendon's Factor list or from construction-stage samples projected onto the curve. The meshes,
 * materials, lines and bounding box live in instance lists that each solve rebuilds and the two
 * Draw overrides read. The panel state fields are persisted by Write/Read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// VISUALISE: render prestressing tendons (and optionally ducts) as actual
    /// pipe meshes, coloured by tendon results.
    /// </summary>
    public class TendonView : AlnovioCdbComponent
    {
        private static readonly Color ColTendon = Color.FromArgb(210, 40, 110);
        private static readonly Color ColDuct = Color.FromArgb(150, 165, 185);

        internal bool ShowTendon = true;
        internal bool ShowDuct;
        internal bool TubeState = true;
        /// <summary>
        /// Any ResultState other than 1, 2 or 3 gives no result colouring, so tendons fall back to
        /// the uniform ColTendon material.
        /// </summary>
        internal int ResultState = 1; // 0 None, 1 Prestress factor, 2 Stage stress, 3 Stage loss
        internal int ColorModeState;
        internal double OpacityState = 1.0;

        /// <summary>
        /// Set at the end of every SolveWithCdb, and not persisted by Write/Read.
        /// </summary>
        internal bool HasLegend;
        internal double LegendMin;
        internal double LegendMax;
        internal string LegendLabel = "";
        internal VisSettingsData VsState = VisSettingsData.Default;

        private readonly List<Mesh> _tendonMeshes = new List<Mesh>();
        /// <summary>
        /// Parallel to _tendonMeshes by index, so both lists must always be added to together; a
        /// null entry marks a vertex-coloured mesh that is drawn with false colours.
        /// </summary>
        private readonly List<DisplayMaterial> _tendonMats = new List<DisplayMaterial>();
        private readonly List<Mesh> _ductMeshes = new List<Mesh>();
        private readonly List<Curve> _tendonLines = new List<Curve>();   // flat fallback when Tube=false
        /// <summary>
        /// Grown only from tendon centrelines, not from ducts; it is what ClippingBox returns.
        /// </summary>
        private BoundingBox _bbox = BoundingBox.Empty;

        public TendonView()
            : base("Tendon View", "TView",
                   "Render prestressing tendons (and ducts) as pipes coloured by tendon results.",
                   SubCategories.Visualise)
        {
        }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-500000000003");
        protected override Color IconColor => Color.FromArgb(210, 40, 110);

        public override bool IsPreviewCapable => true;
        public override BoundingBox ClippingBox => _bbox;

        public override void CreateAttributes()
        {
            m_attributes = new TendonViewAttributes(this);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter w)
        {
            // Keys must match the ones Read looks up; VsState and the legend fields are not stored
            // because the next solve rebuilds them.
            w.SetBoolean("ShowTendon", ShowTendon);
            w.SetBoolean("ShowDuct", ShowDuct);
            w.SetBoolean("TubeState", TubeState);
            w.SetInt32("ResultState", ResultState);
            w.SetDouble("OpacityState", OpacityState);
            w.SetInt32("ColorModeState", ColorModeState);
            return base.Write(w);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader r)
        {
            bool b = false; double d = 0; int i = 0;
            // Each field changes only when its key is present, so a missing key keeps the current
            // value; the locals b, d and i are reused across keys.
            if (r.TryGetBoolean("ShowTendon", ref b)) ShowTendon = b;
            if (r.TryGetBoolean("ShowDuct", ref b)) ShowDuct = b;
            if (r.TryGetBoolean("TubeState", ref b)) TubeState = b;
            if (r.TryGetInt32("ResultState", ref i)) ResultState = i;
            if (r.TryGetDouble("OpacityState", ref d)) OpacityState = d;
            if (r.TryGetInt32("ColorModeState", ref i)) ColorModeState = i;
            return base.Read(r);
        }

        protected override void RegisterExtraInputParams(GH_InputParamManager pManager)
        {
            // These inputs are addressed as indices 1 to 4 here and in SolveWithCdb, so one input
            // is expected ahead of them.
            pManager.AddIntegerParameter("Tendon", "T", "Tendon number to show (-1 = all)", GH_ParamAccess.item, -1);
            pManager[1].Optional = true;
            pManager.AddNumberParameter("Diameter", "Ø", "Tendon pipe diameter [m]", GH_ParamAccess.item, 0.08);
            pManager[2].Optional = true;
            pManager.AddColourParameter("Gradient", "Grad", "Custom colour gradient (overrides panel preset)", GH_ParamAccess.list);
            pManager[3].Optional = true;
            pManager.AddIntegerParameter("Stage", "St",
                "Construction-stage load case for Stress/Loss (0 = use latest)", GH_ParamAccess.item, 0);
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Tendons", "T", "Tendon centreline curves", GH_ParamAccess.list);
            pManager.AddCurveParameter("Ducts", "D", "Duct centreline curves", GH_ParamAccess.list);
            pManager.AddNumberParameter("Min Factor", "F", "Minimum prestress factor per tendon", GH_ParamAccess.list);
            pManager.AddTextParameter("Summary", "S", "Tendon summary", GH_ParamAccess.item);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            int filter = -1;
            DA.GetData(1, ref filter);
            double dia = 0.08;
            DA.GetData(2, ref dia);
            // A zero or negative diameter falls back to 0.08 m.
            if (dia <= 0) dia = 0.08;
            var vs = new VisSettingsData { ColorMode = ColorModeState };
            var gl = new List<Color>();
            // A custom gradient is applied only when the list holds at least one colour; otherwise
            // the colour mode preset is left in place.
            if (DA.GetDataList(3, gl) && gl.Count > 0) vs.CustomGradient = gl;
            VsState = vs;

            int stage = 0;
            DA.GetData(4, ref stage);
            // Opacity is clamped to 0..1 and scaled to an alpha byte; for example 0.5 gives 127.5,
            // which Math.Round's default to-even rounding makes 128.
            int alpha = (int)Math.Round(255 * Math.Max(0, Math.Min(1, OpacityState)));

            // Cleared on every solve so the preview only shows this run's geometry.
            _tendonMeshes.Clear();
            _tendonMats.Clear();
            _ductMeshes.Clear();
            _tendonLines.Clear();
            _bbox = BoundingBox.Empty;

            double r = dia * 0.5;
            // The duct radius is 1.6 times the tendon radius; for example a diameter of 0.08 gives
            // r = 0.04 and rd = 0.064.
            double rd = dia * 0.5 * 1.6;
            int mode = ResultState;
            bool useStage = mode == 2 || mode == 3;

            var all = TendonReader.Read(cdb);
            // A number with no match leaves an empty list, so all outputs are empty and the
            // summary reads "0 tendon(s)".
            if (filter >= 0)
                all = all.FindAll(t => t.Nr == filter);

            // === construction-stage results (Stress / Loss) ===
            Dictionary<int, List<TendonStageReader.Sample>> stageMap = null;
            if (useStage)
            {
                var stages = TendonStageReader.StageLoadCases(cdb);
                // A stage of 0 or less picks the last entry of the list StageLoadCases returns; if
                // the list is empty, stage stays 0, stageMap stays null and a warning follows.
                if (stage <= 0 && stages.Count > 0) stage = stages[stages.Count - 1];
                if (stage > 0) stageMap = TendonStageReader.Read(cdb, stage);
                // The warning text shows which case applied: either no stages at all, or the list
                // of stages that do exist.
                if (stageMap == null || stageMap.Count == 0)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                        stages.Count == 0
                            ? "No construction-stage tendon results (kwh=104) in this CDB."
                            : $"No tendon stress at stage {stage}. Available stages: {string.Join(",", stages)}");
            }

            // lo and hi start inverted so the first value seen sets both.
            double lo = double.MaxValue, hi = double.MinValue;
            if (mode == 1)
            {
                // One range over every shown tendon, so equal factors get equal colours on
                // different tendons.
                foreach (var t in all) { lo = Math.Min(lo, t.MinFactor); hi = Math.Max(hi, t.MaxFactor); }
            }
            else if (useStage && stageMap != null)
            {
                foreach (var t in all)
                {
                    if (!stageMap.TryGetValue(t.Nr, out var ss)) continue;
                    foreach (var s in ss)
                    {
                        // In mode 3 the value is a loss; for example Initial 1200 and Stress 1100
                        // give 100.
                        double v = StageVal(s, mode);
                        lo = Math.Min(lo, v);
                        hi = Math.Max(hi, v);
                    }
                }
            }
            // If no value was seen (mode 0, an empty list or no stage data), the range falls back
            // to 0..1.
            if (lo > hi) { lo = 0; hi = 1; }

            var tendonCurves = new List<Curve>();
            var ductCurves = new List<Curve>();
            var factors = new List<double>();
            int drawn = 0;

            foreach (var t in all)
            {
                var tc = TendonReader.BuildCurve(cdb, t.TndGeo);
                // Tendons whose curve cannot be built are skipped entirely, which keeps the
                // Tendons and Min Factor outputs aligned.
                if (tc == null) continue;
                tendonCurves.Add(tc);
                _bbox.Union(tc.GetBoundingBox(false));

                // Duct curves are built only when ShowDuct is set, so otherwise the Ducts output
                // is empty and no duct tubes are made.
                Curve dc = ShowDuct ? TendonReader.BuildCurve(cdb, t.DucGeo) : null;
                if (dc != null) ductCurves.Add(dc);

                double mn;
                List<TendonStageReader.Sample> tss = null;
                // mn feeds the Min Factor output; in stage modes it is the tendon's smallest stage
                // value, and 0 when there is nothing to read.
                if (mode == 1)
                    mn = t.MinFactor;
                else if (useStage && stageMap != null && stageMap.TryGetValue(t.Nr, out tss) && tss.Count > 0)
                    mn = tss.Min(s => StageVal(s, mode));
                else
                    mn = 0;
                factors.Add(mn);

                Func<double, Color> colFn = null;
                // The lambda captures t, alpha, vs, lo and hi; the argument it receives is treated
                // as a 0..1 position, because InterpFactor and InterpProfile both read it that
                // way.
                if (mode == 1 && t.Factor.Count > 0)
                {
                    colFn = u => Color.FromArgb(alpha, vs.GetColor(InterpFactor(t, u), lo, hi));
                }
                else if (useStage && tss != null && tss.Count > 0)
                {
                    var prof = BuildProfile(tc, tss, mode);
                    colFn = u => Color.FromArgb(alpha, vs.GetColor(InterpProfile(prof, u), lo, hi));
                }

                if (ShowTendon)
                {
                    // Without tubes, only the centreline is kept; it is drawn in ColTendon
                    // whatever the result mode.
                    if (!TubeState)
                    {
                        _tendonLines.Add(tc); // flat fallback: draw the centreline
                    }
                    else if (colFn == null)
                    {
                        Mesh m = MeshUtil.BuildTube(tc, r, SampleCount(t), 8);
                        if (m != null)
                        {
                            _tendonMeshes.Add(m);
                            // The transparency here uses OpacityState directly, unlike alpha,
                            // which was clamped.
                            _tendonMats.Add(new DisplayMaterial(ColTendon) { Transparency = 1.0 - OpacityState });
                        }
                    }
                    else
                    {
                        Mesh m = MeshUtil.BuildTube(tc, r, SampleCount(t), 8, colFn);
                        if (m != null)
                        {
                            _tendonMeshes.Add(m);
                            // null tells DrawViewportMeshes to use the mesh's own vertex colours.
                            _tendonMats.Add(null);
                        }
                    }
                }
                if (dc != null)
                {
                    Mesh m = MeshUtil.BuildTube(dc, rd, SampleCount(t), 8);
                    if (m != null) _ductMeshes.Add(m);
                }
                // Counts every tendon whose curve was built, even when ShowTendon is off.
                drawn++;
            }

            // The legend needs a result mode with data, at least one drawn tendon and a range of
            // non-zero width.
            HasLegend = (mode == 1 || (useStage && stageMap != null)) && drawn > 0 && hi > lo;
            LegendMin = lo;
            LegendMax = hi;
            LegendLabel = mode == 1 ? "Factor"
                        : mode == 2 ? "σ N/mm²"
                        : mode == 3 ? "Δσ N/mm²" : "";

            DA.SetDataList(0, tendonCurves);
            DA.SetDataList(1, ductCurves);
            DA.SetDataList(2, factors);
            // For example: "2 tendon(s) @ stage 12 | σ N/mm² 950..1100".
            DA.SetData(3, $"{drawn} tendon(s)" + (filter >= 0 ? $" (#{filter})" : "")
                         + (useStage && stage > 0 ? $" @ stage {stage}" : "")
                         + (HasLegend ? $" | {LegendLabel} {lo:0.##}..{hi:0.##}" : ""));

            Message = $"{drawn} tendons" + (useStage && stage > 0 ? $" · LC{stage}" : "");
        }

        private static int SampleCount(TendonReader.TendonRec t)
        {
            // The station count is raised to at least 12 and capped at 48; for example 5 stations
            // give 12, 30 give 30 and 100 give 48.
            return Math.Max(8, Math.Min(Math.Max(t.Station.Count, 12), 48));
        }

        /// <summary>Scalar of one tendon stage sample for a colour mode.</summary>
        private static double StageVal(TendonStageReader.Sample s, int mode)
        {
            // Mode 2, and any mode other than 3, returns the stress itself.
            return mode == 3 ? (s.Initial - s.Stress) : s.Stress;
        }

        /// <summary>
        /// Builds a parameter→value profile along the tendon: each stage sample
        /// is projected onto the tendon curve to get its normalised 0..1
        /// position, and colour is interpolated across it per mesh param.
        /// </summary>
        private static (double[] t, double[] v) BuildProfile(Curve tc, List<TendonStageReader.Sample> ss, int mode)
        {
            var dom = tc.Domain;
            var pts = new List<(double t, double v)>(ss.Count);
            foreach (var s in ss)
            {
                double par;
                tc.ClosestPoint(s.Pos, out par);
                // Maps the closest-point parameter to 0..1 of the domain, guarding against a
                // zero-length domain; for example a domain of 2..6 and par 3 give 0.25.
                double t01 = dom.Length > 1e-12 ? (par - dom.T0) / dom.Length : 0;
                t01 = Math.Max(0, Math.Min(1, t01));
                pts.Add((t01, StageVal(s, mode)));
            }
            // Sorted ascending so InterpProfile can scan left to right; samples at equal positions
            // are both kept.
            pts.Sort((a, b) => a.t.CompareTo(b.t));
            return (pts.Select(p => p.t).ToArray(), pts.Select(p => p.v).ToArray());
        }

        private static double InterpProfile((double[] t, double[] v) p, double u)
        {
            // Piecewise linear, held at the end values outside the first and last positions. For
            // example, t = [0, 0.5, 1] and v = [100, 200, 150] with u = 0.75 give i = 2, f = 0.5
            // and 175.
            int n = p.t.Length;
            if (n == 0) return 0;
            if (n == 1 || u <= p.t[0]) return p.v[0];
            if (u >= p.t[n - 1]) return p.v[n - 1];
            for (int i = 1; i < n; i++)
            {
                if (u <= p.t[i])
                {
                    double span = p.t[i] - p.t[i - 1];
                    // When two positions coincide the span is zero and the earlier value is used.
                    double f = span > 1e-12 ? (u - p.t[i - 1]) / span : 0;
                    return p.v[i - 1] * (1 - f) + p.v[i] * f;
                }
            }
            return p.v[n - 1];
        }

        /// <summary>Interpolate factor across a tendon's parameter (0..1 of its length).</summary>
        private static double InterpFactor(TendonReader.TendonRec t, double t01)
        {
            // Treats the factors as evenly spaced along 0..1 and returns 1 when there are none.
            // For example, with n = 5 and t01 = 0.6: f = 2.4, i = 2, w = 0.4, giving Factor[2]·0.6
            // + Factor[3]·0.4.
            int n = t.Factor.Count;
            if (n == 0) return 1;
            if (n == 1) return t.Factor[0];
            double f = Math.Max(0, Math.Min(1, t01)) * (n - 1);
            int i = (int)Math.Floor(f);
            if (i >= n - 1) return t.Factor[n - 1];
            double w = f - i;
            return t.Factor[i] * (1 - w) + t.Factor[i + 1] * w;
        }

        // ---------------- custom preview -------------------------------------

        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            // Nothing is drawn while the component is hidden or locked.
            if (Hidden || Locked) return;
            for (int i = 0; i < _tendonMeshes.Count; i++)
            {
                // The material list is checked per index to choose shaded drawing in one colour or
                // drawing from vertex colours.
                if (_tendonMats[i] != null)
                    args.Display.DrawMeshShaded(_tendonMeshes[i], _tendonMats[i]);
                else
                    args.Display.DrawMeshFalseColors(_tendonMeshes[i]);
            }
            // Ducts use a fixed grey-blue with 0.55 transparency, independent of OpacityState.
            var dm = new DisplayMaterial(ColDuct, 0.55);
            foreach (var m in _ductMeshes)
                args.Display.DrawMeshShaded(m, dm);
        }

        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            if (Hidden || Locked) return;
            // Only filled when Tube=false (flat fallback).
            foreach (var c in _tendonLines)
                args.Display.DrawCurve(c, ColTendon, 3);
        }
    }
}
