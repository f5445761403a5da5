/*
 * Lists every kinematic constraint record as a node number, a type code and a text label. The code
 * is Ktl mod 100 and KtlToString turns it into the label. Records are read without a load case,
 * and only non-positive node numbers are skipped. A node appears once per constraint record, and
 * no warning is raised when none are found.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;
using static ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Reads kinematic boundary conditions (CNodeKin records): which nodes are fixed
    /// or carry prescribed displacements. The (m_ktl mod 100) code says which
    /// DOF is constrained: 1..6 = fixity (PX,PY,PZ,MX,MY,MZ), 7 = warping (MB),
    /// 8..10 = prescribed PX,PY,PZ.
    /// </summary>
    public class ReadSupports : AlnovioCdbComponent
    {
        public ReadSupports()
            : base("Read Supports", "Supp",
                "Read boundary conditions (kinematic constraints) from a SOFiSTiK CDB file.",
                SubCategories.Model)
        { }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-100000000002");
        protected override Color IconColor => Color.FromArgb(59, 130, 246);

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // These lists are not deduplicated. A node fixed in PX and PZ appears twice, once with
            // type 1 and once with type 3.
            pManager.AddIntegerParameter("Nodes", "Nr", "Constrained node numbers", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Type", "T", "Constraint type code (m_ktl mod 100)", GH_ParamAccess.list);
            pManager.AddTextParameter("DOF", "DOF", "Constrained DOF description", GH_ParamAccess.list);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            var nodeList = new List<int>();
            var ktlList = new List<int>();
            var dofList = new List<string>();

            // All records, no state filter — supports are not load-case dependent.
            foreach (var kin in cdb.ReadAll<CNodeKin>(KwhKinConstraints, 0))
            {
                if (kin.Nr <= 0) continue;
                // Only the last two digits are kept; for example, Ktl 203 gives 3, which maps to
                // "Fix PZ". In C# a negative Ktl gives a negative remainder, which falls to the
                // default label.
                int type = kin.Ktl % 100;

                nodeList.Add(kin.Nr);
                ktlList.Add(type);
                dofList.Add(KtlToString(type));
            }

            DA.SetDataList(0, nodeList);
            DA.SetDataList(1, ktlList);
            DA.SetDataList(2, dofList);

            // The count is of constraint records, not distinct nodes.
            Message = $"{nodeList.Count} constraints";
        }

        /// <summary>
        /// Describes an m_ktl type code: 1..7 fixity, 8..10 prescribed displacement.
        /// </summary>
        private static string KtlToString(int ktl)
        {
            // Codes 1–10 have fixed labels; any other code, such as 0 or 11, becomes "Type 0" or
            // "Type 11".
            switch (ktl)
            {
                case 1: return "Fix PX";     case 2: return "Fix PY";     case 3: return "Fix PZ";
                case 4: return "Fix MX";     case 5: return "Fix MY";     case 6: return "Fix MZ";
                case 7: return "Fix MB (warp)";
                case 8: return "Prescribed PX"; case 9: return "Prescribed PY"; case 10: return "Prescribed PZ";
                default: return $"Type {ktl}";
            }
        }
    }
}
