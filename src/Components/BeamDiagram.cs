using System;
using System.Drawing;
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
                "Visualise") { }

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
        /// The index here is counted from SigC as 0, so ResultState 6 maps to 0 and 13 maps to 7.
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
