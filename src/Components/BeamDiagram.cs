using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;
using static ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Beam force/stress diagrams as filled polygons along the beam axis, optional value labels.
    /// </summary>
    public class BeamDiagram : AlnovioResultsComponent
    {
        public BeamDiagram()
            : base("Beam Diagram", "BDiag",
                "Beam force / stress diagrams (N, V, M, σ) as filled polygons along beams.",
                SubCategories.Visualise) { }

        public override System.Guid ComponentGuid =>
            new System.Guid("F1A2B3C4-D5E6-7890-ABCD-CCCCCCCCCCCC");

        protected override System.Drawing.Color IconColor =>
            System.Drawing.Color.FromArgb(147, 51, 234);

        // 0: N, 1: Vy, 2: Vz, 3: Mt, 4: My, 5: Mz — forces | 6..9: C/T/Tau/SigV, 10..11: SigI/SigII, 12..13: Sig_up/dn — stresses.
        internal int ResultState = 0;
        internal int ComponentState = 4;
        internal bool FilledState = true;
        internal bool ShowValuesState = false;
        internal int PlotDirState;
        internal int ColorModeState;
        internal bool HasLegend;
        internal double LegendMin, LegendMax;
        internal string LegendLabel = "";
        internal VisSettingsData VsState = VisSettingsData.Default;

        public override void CreateAttributes() => m_attributes = new BeamDiagramAttributes(this);

        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            HideAnchorPreview();
        }

        private void HideAnchorPreview()
        {
            // Output 3 is LabelPts. Hiding its preview keeps the anchor points from being drawn
            // over the diagram. The type check guards against parameter lists that are shorter
            // than expected.
            if (Params.Output.Count > 3 && Params.Output[3] is IGH_PreviewObject p)
                p.Hidden = true;
        }

        /// <summary>
        /// The settings are written before base.Write, under the same keys that Read looks up.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            writer.SetInt32("ResultState", ResultState);
            writer.SetInt32("ComponentState", ComponentState);
            writer.SetBoolean("FilledState", FilledState);
            writer.SetBoolean("ShowValuesState", ShowValuesState);
            writer.SetInt32("PlotDirState", PlotDirState);
            writer.SetInt32("ColorModeState", ColorModeState);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // i and b are reused for every key. Each field is assigned only when its TryGet
            // succeeds, so a stale value from an earlier key is never copied.
            int i = 0; bool b = false;
            // Keep the current value when a saved node omits a setting.
            if (reader.TryGetInt32("ResultState", ref i)) ResultState = i;
            if (reader.TryGetInt32("ComponentState", ref i)) ComponentState = i;
            if (reader.TryGetBoolean("FilledState", ref b)) FilledState = b;
            if (reader.TryGetBoolean("ShowValuesState", ref b)) ShowValuesState = b;
            if (reader.TryGetInt32("PlotDirState", ref i)) PlotDirState = i;
            if (reader.TryGetInt32("ColorModeState", ref i)) ColorModeState = i;

            return base.Read(reader);
        }

        protected override void RegisterResultInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Plot Scale", "PS", "Diagram offset scale (offset = value × scale)", GH_ParamAccess.item, 1.0);
            pManager.AddIntegerParameter("Group", "Grp", "Filter by group (-1 = all)", GH_ParamAccess.item, -1);
            pManager.AddColourParameter("Gradient", "Grad", "Custom colour gradient (list of colours; overrides the panel preset)", GH_ParamAccess.list);
            // Index 4 is the Gradient input. Leaving it unconnected keeps the panel's preset
            // colours.
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Filled diagram meshes", GH_ParamAccess.list);
            pManager.AddCurveParameter("Outlines", "C", "Diagram outline curves", GH_ParamAccess.list);
            pManager.AddTextParameter("Labels", "L", "Value labels as text", GH_ParamAccess.list);
            pManager.AddPointParameter("LabelPts", "LP", "Label anchor points", GH_ParamAccess.list);
            pManager.AddNumberParameter("Max", "Max", "Maximum value", GH_ParamAccess.item);
            pManager.AddNumberParameter("Min", "Min", "Minimum value", GH_ParamAccess.item);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            if (!GetLoadCase(DA, out int lc)) return;
            double scale = 1.0;
            DA.GetData(2, ref scale);
            int groupFilter = -1;
            DA.GetData(3, ref groupFilter);
            var vs = new VisSettingsData { ColorMode = ColorModeState };
            var customGrad = new List<Color>();
            if (DA.GetDataList(4, customGrad) && customGrad.Count > 0) vs.CustomGradient = customGrad;
            // Kept so the panel's gradient bar shows the colours of this solve.
            VsState = vs;

            // Stations per beam number as (X, value) of the selected force or stress component.
            var stations = new Dictionary<int, List<(double x, double v)>>();
            void AddStation(int nr, double x, double v)
            {
                if (!stations.TryGetValue(nr, out var st)) stations[nr] = st = new List<(double x, double v)>();
                st.Add((x, v));
            }
            if (ResultState == 1)
                foreach (CBeamStress s in cdb.ReadAll<CBeamStress>(KwhBeamStress, lc))
                    AddStation(s.Nr, s.X, GetStressValue(s, ComponentState - 6));
            else
                foreach (CBeamForce f in cdb.ReadAll<CBeamForce>(KwhBeamForces, lc))
                    AddStation(f.Nr, f.X, GetForceValue(f, ComponentState));

            Dictionary<int, Point3d> nodes = NodeLookup.Build(cdb);
            int divisor = GroupHelper.GetDivisor(cdb);
            var beams = new List<(BeamSectionReader.BeamRec rec, Point3d p0, Point3d p1, List<(double x, double v)> st)>();
            foreach (BeamSectionReader.BeamRec rec in BeamSectionReader.Read(cdb))
            {
                if (groupFilter >= 0 && GroupHelper.GetGroup(rec.Nr, divisor) != groupFilter) continue;
                if (!nodes.TryGetValue(rec.Node0, out Point3d p0) ||
                    !nodes.TryGetValue(rec.Node1, out Point3d p1)) continue;
                // A band needs two stations, and a zero-length beam has no axis to map X onto.
                if (!stations.TryGetValue(rec.Nr, out var st) || st.Count < 2 || p0.DistanceTo(p1) < 1e-9) continue;
                // Sorting by X keeps the outline and the fill strips in station order.
                beams.Add((rec, p0, p1, st.OrderBy(s => s.x).ToList()));
            }

            // Global range of the drawn stations, shared by the colours and the legend; with no
            // stations it falls back to 0..1.
            double rMin = double.MaxValue, rMax = double.MinValue;
            foreach (var b in beams)
                foreach (var s in b.st) { rMin = Math.Min(rMin, s.v); rMax = Math.Max(rMax, s.v); }
            bool any = beams.Count > 0;
            if (!any) { rMin = 0; rMax = 1; }

            var meshes = new List<Mesh>();
            var outlines = new List<Curve>();
            var labels = new List<string>();
            var labelPts = new List<Point3d>();
            foreach (var (rec, p0, p1, st) in beams)
            {
                // The plane's X is local y and its Y is local z (BeamFrame.Build).
                Plane frame = BeamFrame.Build(p0, p0, p1, rec.T);
                Vector3d dir = PlotDirState == 1 ? -frame.YAxis
                             : PlotDirState == 2 ? frame.XAxis
                             : PlotDirState == 3 ? -frame.XAxis
                             : frame.YAxis;
                double len = p0.DistanceTo(p1);
                var baseP = new List<Point3d>(st.Count);
                var tipP = new List<Point3d>(st.Count);
                foreach (var (x, v) in st)
                {
                    // X is the position along the beam, mapped over the length between its end
                    // nodes; the clamp keeps stations outside 0..L on the beam's ends.
                    Point3d pt = p0 + (p1 - p0) * Math.Max(0.0, Math.Min(1.0, x / len));
                    Point3d tip = pt + dir * (v * scale);
                    baseP.Add(pt);
                    tipP.Add(tip);
                    if (ShowValuesState)
                    {
                        labels.Add(v.ToString("0.###"));
                        labelPts.Add(tip);
                    }
                }

                // Out along the base and back along the tips, closed on the first base point.
                var outline = new Polyline(baseP);
                for (int k = tipP.Count - 1; k >= 0; k--) outline.Add(tipP[k]);
                outline.Add(baseP[0]);
                outlines.Add(outline.ToPolylineCurve());

                if (FilledState)
                {
                    var m = new Mesh();
                    for (int k = 0; k < st.Count; k++)
                    {
                        m.Vertices.Add(baseP[k]);
                        m.Vertices.Add(tipP[k]);
                        // Base and tip share the station's colour, so the fill changes colour
                        // only along the beam.
                        Color col = vs.GetColor(st[k].v, rMin, rMax);
                        m.VertexColors.Add(col);
                        m.VertexColors.Add(col);
                    }
                    // Station k owns vertices 2k (base) and 2k+1 (tip); each quad spans two
                    // consecutive stations.
                    for (int k = 0; k < st.Count - 1; k++)
                        m.Faces.AddFace(2 * k, 2 * k + 1, 2 * k + 3, 2 * k + 2);
                    m.Normals.ComputeNormals();
                    meshes.Add(m);
                }
            }

            string label = ForceNames[Math.Max(0, Math.Min(ComponentState, ForceNames.Length - 1))];
            HasLegend = any;
            LegendMin = rMin;
            LegendMax = rMax;
            LegendLabel = label;

            DA.SetDataList(0, meshes);
            DA.SetDataList(1, outlines);
            DA.SetDataList(2, labels);
            DA.SetDataList(3, labelPts);
            // Max and Min stay empty when no beam was drawn.
            DA.SetData(4, any ? (object)rMax : null);
            DA.SetData(5, any ? (object)rMin : null);
            if (!any)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"No beams with results for LC {lc}.");
            Message = $"{beams.Count} beams · {label}";
        }

        private static readonly string[] ForceNames =
            { "N", "Vy", "Vz", "Mt", "My", "Mz", "SigC", "SigT", "Tau", "SigV", "SigI", "SigII", "Sig_up", "Sig_dn" };

        /// <summary>
        /// Any type outside 0..5 falls back to My.
        /// </summary>
        private static double GetForceValue(CBeamForce f, int type) => type switch
        {
            0 => f.N,
            1 => f.Vy,
            2 => f.Vz,
            3 => f.Mt,
            4 => f.My,
            5 => f.Mz,
            _ => f.My,
        };

        /// <summary>
        /// The index here is counted from SigC as 0, so ComponentState 6 maps to 0 and 13 maps to 7.
        /// Any index outside 0..7 falls back to Sigv.
        /// </summary>
        private static double GetStressValue(CBeamStress s, int type) => type switch
        {
            0 => s.Sigc,
            1 => s.Sigt,
            2 => s.Tau,
            3 => s.Sigv,
            4 => s.Si,
            5 => s.Sii,
            6 => s.Sigo,
            7 => s.Sigu,
            _ => s.Sigv,
        };
    }
}
