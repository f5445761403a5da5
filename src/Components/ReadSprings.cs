/*
 * Reads spring elements and returns their numbers, end nodes, stiffness, prestress and a line
 * between the two end nodes. An optional group filter uses GroupHelper with the file's divisor.
 * End points come from NodeLookup.Build. A spring is output only when both of its nodes are found,
 * so all six lists stay index-aligned.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;
using static ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    public class ReadSprings : AlnovioCdbComponent
    {
        public ReadSprings()
            : base("Read Springs", "Spring",
                "Read spring elements from a SOFiSTiK CDB file.",
                SubCategories.Model)
        { }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-100000000004");
        protected override Color IconColor => Color.FromArgb(59, 130, 246);

        protected override void RegisterExtraInputParams(GH_InputParamManager pManager)
        {
            // Any negative value turns the filter off, since the loop only filters when g >= 0.
            pManager.AddIntegerParameter("Group", "Grp", "Filter by group (-1 = all)",
                GH_ParamAccess.item, -1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Numbers", "Nr", "Spring element numbers", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Node1", "N1", "Start node", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Node2", "N2", "End node", GH_ParamAccess.list);
            pManager.AddLineParameter("Lines", "L", "Spring lines (node1 → node2)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Stiffness", "Cp", "Spring stiffness", GH_ParamAccess.list);
            pManager.AddNumberParameter("Prestress", "Pre", "Prestress force", GH_ParamAccess.list);
        }

        protected override unsafe void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            int g = -1;
            // The group value is read at input index 1.
            DA.GetData(1, ref g);
            int divisor = GroupHelper.GetDivisor(cdb);
            // The node lookup is built once and used for every spring's endpoints.
            var nodes = NodeLookup.Build(cdb);

            var numbers = new List<int>();
            var node1 = new List<int>(); var node2 = new List<int>();
            var lines = new List<Line>();
            var cp = new List<double>(); var pre = new List<double>();
            foreach (var s in cdb.ReadAll<CSpring>(KwhSpring, 0))
            {
                if (s.Nr <= 0) continue;
                // For springs, the group is computed only for filtering and is not output.
                if (g >= 0 && GroupHelper.GetGroup(s.Nr, divisor) != g) continue;
                // Springs whose line cannot be built are skipped, so every list stays index-aligned
                // with Lines.
                if (!nodes.TryGetValue(s.Node[0], out var a) || !nodes.TryGetValue(s.Node[1], out var b)) continue;
                // Everything below runs only after both endpoints resolved, so no list can get
                // ahead of Lines.
                numbers.Add(s.Nr);
                node1.Add(s.Node[0]); node2.Add(s.Node[1]);
                lines.Add(new Line(a, b));
                cp.Add(s.Cp); pre.Add(s.Pre);
            }

            // This warning also fires when springs exist but all were removed by the group filter
            // or missing nodes.
            if (numbers.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No spring elements (kwh 170) found.");
                return;
            }
            DA.SetDataList(0, numbers);
            DA.SetDataList(1, node1); DA.SetDataList(2, node2);
            DA.SetDataList(3, lines);
            DA.SetDataList(4, cp); DA.SetDataList(5, pre);
            Message = $"{numbers.Count} springs";
        }
    }
}
