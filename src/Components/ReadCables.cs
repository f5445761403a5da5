/*
 * Reads either cable or truss element records from an open CDB and turns each one into Grasshopper
 * data: the element number, its end nodes, a line between the node positions, its length, its
 * prestress and its section number. A node table built once from the same CDB supplies the end
 * points. Each element with a positive number whose two nodes are both in that table becomes one
 * entry in all seven output lists, in read order. When nothing qualifies, a warning is raised and
 * no output is set.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;
using static ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    public class ReadCables : AlnovioCdbComponent
    {
        public ReadCables()
            : base("Read Cables", "Cable", "Read cable and truss elements from a SOFiSTiK CDB file.", SubCategories.Model)
        {
        }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-100000000006");

        protected override System.Drawing.Color IconColor => System.Drawing.Color.FromArgb(0x3B, 0x82, 0xF6);

        protected override void RegisterExtraInputParams(GH_InputParamManager pManager)
        {
            // Only the value 1 selects truss records; 0 and any other integer read cables.
            pManager.AddIntegerParameter("Source", "Src", "0 = Cable elements (kwh=160), 1 = Truss elements (kwh=150)",
                GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Numbers", "Nr", "Element numbers", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Node1", "N1", "Start node", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Node2", "N2", "End node", GH_ParamAccess.list);
            pManager.AddLineParameter("Lines", "L", "Element lines", GH_ParamAccess.list);
            pManager.AddNumberParameter("Length", "Dl", "Element length [m]", GH_ParamAccess.list);
            pManager.AddNumberParameter("Prestress", "Pre", "Prestress force", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Section", "Sec", "Cross-section number", GH_ParamAccess.list);
        }

        protected override unsafe void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            int source = 0;
            // The Source input sits at index 1. If it is not supplied, source keeps its initial 0
            // and cables are read.
            DA.GetData(1, ref source);
            bool truss = source == 1;
            // Built before the records are read, so each element end can be resolved to a point by
            // its node number in the loop below.
            var nodes = NodeLookup.Build(cdb);

            // Cable and truss records share one layout, so both read into the same fields.
            var elems = new List<(int nr, int a, int b, int nrq, float dl, float pre)>();
            if (truss)
                foreach (var t in cdb.ReadAll<CTruss>(KwhTruss, 0)) elems.Add((t.Nr, t.Node[0], t.Node[1], t.Nrq, t.Dl, t.Pre));
            else
                foreach (var c in cdb.ReadAll<CCable>(KwhCable, 0)) elems.Add((c.Nr, c.Node[0], c.Node[1], c.Nrq, c.Dl, c.Pre));

            var numbers = new List<GH_Integer>();
            var node1 = new List<GH_Integer>(); var node2 = new List<GH_Integer>();
            var lines = new List<GH_Line>();
            var length = new List<GH_Number>(); var pre = new List<GH_Number>();
            var sec = new List<GH_Integer>();
            foreach (var e in elems)
            {
                // Records with a non-positive number are dropped before any output list grows.
                if (e.nr <= 0) continue;
                // Elements whose line cannot be built are skipped, so every list stays
                // index-aligned with Lines.
                if (!nodes.TryGetValue(e.a, out var pa) || !nodes.TryGetValue(e.b, out var pb)) continue;
                numbers.Add(new GH_Integer(e.nr));
                node1.Add(new GH_Integer(e.a)); node2.Add(new GH_Integer(e.b));
                lines.Add(new GH_Line(new Rhino.Geometry.Line(pa, pb)));
                length.Add(new GH_Number(e.dl)); pre.Add(new GH_Number(e.pre));
                sec.Add(new GH_Integer(e.nrq));
            }

            string kind = truss ? "truss" : "cable";
            // This counts what survived both filters, so a file holding only elements with unknown
            // nodes also ends here.
            if (numbers.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"No {kind} elements (kwh {(truss ? KwhTruss : KwhCable)}) found.");
                return;
            }
            DA.SetDataList(0, numbers);
            DA.SetDataList(1, node1); DA.SetDataList(2, node2);
            DA.SetDataList(3, lines);
            DA.SetDataList(4, length); DA.SetDataList(5, pre);
            DA.SetDataList(6, sec);
            // Shows the kept count, e.g. "12 cable elements", which can be lower than the number
            // of records read.
            Message = $"{numbers.Count} {kind} elements";
        }
    }
}
