using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;
using ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    public class ReadSprings : AlnovioCdbComponent
    {
        public ReadSprings()
            : base("Read Springs", "Spring",
                "Read spring elements from a SOFiSTiK CDB file.",
                "Model")
        { }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-100000000004");
        protected override Color IconColor => Color.FromArgb(59, 130, 246);

        protected override void RegisterExtraInputParams(GH_InputParamManager pManager)
        {
            // A default of -1 means all groups.
            pManager.AddIntegerParameter("Group", "Grp", "Filter by group (-1 = all)",
                GH_ParamAccess.item, -1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Numbers", "Nr", "Spring element numbers", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Node1", "N1", "Start node", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Node2", "N2", "End node", GH_ParamAccess.list);
            // Each line runs from node 1 to node 2, so its direction follows the node order.
            pManager.AddLineParameter("Lines", "L", "Spring lines (node1 → node2)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Stiffness", "Cp", "Spring stiffness", GH_ParamAccess.list);
            pManager.AddNumberParameter("Prestress", "Pre", "Prestress force", GH_ParamAccess.list);
        }
    }
}
