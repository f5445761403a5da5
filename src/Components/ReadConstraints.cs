/*
 * Reads kinematic constraint records from a CDB and reports each record with a positive node
 * number: the node, its position, the decoded type and group, a readable DOF label, a direction
 * vector and two reference nodes. The Ktl code is split arithmetically: the last two digits give
 * the type, and integer division by 10000 gives the group. The type's bit flags become the DOF
 * text. All eight lists are filled together, so index i refers to the same record in every list.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using static ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    public class ReadConstraints : AlnovioCdbComponent
    {
        public ReadConstraints()
            : base("Read Constraints", "Const", "Read kinematic constraints (supports, couplings) from a SOFiSTiK CDB file.", Core.SubCategories.Model) { }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-100000000005");
        protected override System.Drawing.Color IconColor => System.Drawing.Color.FromArgb(0x3B, 0x82, 0xF6);

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Nodes", "Nr", "Constrained node numbers", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "Pt", "Node positions", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Type", "T", "Constraint type code (m_ktl mod 100)", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Group", "Grp", "Group number (m_ktl / 10000)", GH_ParamAccess.list);
            pManager.AddTextParameter("DOF", "DOF", "Constrained degrees of freedom", GH_ParamAccess.list);
            pManager.AddVectorParameter("Direction", "Dir", "Coupling direction vector", GH_ParamAccess.list);
            pManager.AddIntegerParameter("RefNode1", "R1", "Reference node 1", GH_ParamAccess.list);
            pManager.AddIntegerParameter("RefNode2", "R2", "Reference node 2", GH_ParamAccess.list);
        }

        protected override unsafe void SolveWithCdb(IGH_DataAccess DA, ALNOVIO.GH.Core.CdbWrapper cdb)
        {
            // The node table is built once, up front, and is used only to place each constrained
            // node.
            var nodes = ALNOVIO.GH.Core.NodeLookup.Build(cdb);
            var nrs = new List<int>();
            var pts = new List<Point3d>();
            var types = new List<int>(); var groups = new List<int>();
            var dofs = new List<string>();
            var dirs = new List<Vector3d>();
            var ref1 = new List<int>(); var ref2 = new List<int>();
            foreach (var k in cdb.ReadAll<CNodeKin>(KwhKinConstraints, 0))
            {
                if (k.Nr <= 0) continue;
                // Example: Ktl 20007 gives type 7 here and group 2 below, and KtlToString(7)
                // yields "UX+UY+UZ".
                int type = k.Ktl % 100;
                nrs.Add(k.Nr);
                // A node missing from the node table falls back to the origin so Points stays
                // index-aligned with Nodes.
                pts.Add(nodes.TryGetValue(k.Nr, out var p) ? p : Point3d.Origin);
                types.Add(type);
                groups.Add(k.Ktl / 10000);
                dofs.Add(KtlToString(type));
                // The direction and the two reference nodes are copied as stored, whatever the
                // type.
                dirs.Add(new Vector3d(k.Dxyz[0], k.Dxyz[1], k.Dxyz[2]));
                ref1.Add(k.Kr[0]); ref2.Add(k.Kr[1]);
            }

            // Reached only when every record had a non-positive node number or none was read; no
            // output is set then.
            if (nrs.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No kinematic constraints (kwh 21) found.");
                return;
            }
            DA.SetDataList(0, nrs); DA.SetDataList(1, pts);
            DA.SetDataList(2, types); DA.SetDataList(3, groups);
            DA.SetDataList(4, dofs); DA.SetDataList(5, dirs);
            DA.SetDataList(6, ref1); DA.SetDataList(7, ref2);
            Message = $"{nrs.Count} constraints";
        }

        /// <summary>
        /// Maps bits 1, 2 and 4 to the translations and bits 8, 16 and 32 to the rotations, joined
        /// with "+". For example, 35 (32+2+1) gives "UX+UY+RZ". Higher bits are ignored, and a
        /// value with none of the six bits set, such as 0 or 64, comes back as its own number text.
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
            return parts.Count > 0 ? string.Join("+", parts) : ktl.ToString();
        }
    }
}
