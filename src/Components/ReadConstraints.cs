using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    public class ReadConstraints : AlnovioCdbComponent
    {
        public ReadConstraints()
            : base("Read Constraints", "Const", "Read kinematic constraints (supports, couplings) from a SOFiSTiK CDB file.", "Model") { }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-100000000005");
        protected override System.Drawing.Color IconColor => System.Drawing.Color.FromArgb(0x3B, 0x82, 0xF6);

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Nodes", "Nr", "Constrained node numbers", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "Pt", "Node positions", GH_ParamAccess.list);
            // Outputs stay parallel: entry i of each list describes the same constrained node.
            pManager.AddIntegerParameter("Type", "T", "Constraint type code (m_ktl mod 100)", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Group", "Grp", "Group number (m_ktl / 10000)", GH_ParamAccess.list);
            pManager.AddTextParameter("DOF", "DOF", "Constrained degrees of freedom", GH_ParamAccess.list);
            pManager.AddVectorParameter("Direction", "Dir", "Coupling direction vector", GH_ParamAccess.list);
            pManager.AddIntegerParameter("RefNode1", "R1", "Reference node 1", GH_ParamAccess.list);
            pManager.AddIntegerParameter("RefNode2", "R2", "Reference node 2", GH_ParamAccess.list);
        }

        /// <summary>
        /// Bit flags 1, 2, 4, 8, 16, 32 map to UX, UY, UZ, RX, RY, RZ; for example 7 gives
        /// "UX+UY+UZ" and 40 gives "RX+RZ".
        /// </summary>
        private static string KtlToString(int ktl)
        {
            var parts = new List<string>();
            if ((ktl & 1) != 0) parts.Add("UX");
            if ((ktl & 2) != 0) parts.Add("UY");
            if ((ktl & 4) != 0) parts.Add("UZ");
            if ((ktl & 8) != 0) parts.Add("RX");
            if ((ktl & 16) != 0) parts.Add("RY");
            if ((ktl & 32) != 0) parts.Add("RZ");
            // With no low bits set, the raw number is returned as text so the code is still
            // visible; for example 64 gives "64".
            return parts.Count > 0 ? string.Join("+", parts) : ktl.ToString();
        }
    }
}
