/*
 * Reads the beam elements stored in the open CDB file and returns their numbers, group, end nodes,
 * section number and centreline as six index-aligned lists. The group of each beam is derived from
 * its number with a divisor taken once from the file, and an optional group input restricts output
 * to one group. Centrelines come from GeometryConverter; a beam without a line is dropped from
 * every list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;
using static ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    public class ReadBeams : AlnovioCdbComponent
    {
        public ReadBeams() : base("Read Beams", "Beams",
            "Read beam element data from a SOFiSTiK CDB file.", SubCategories.Model) { }
        public override Guid ComponentGuid => new Guid("F1A2B3C4-D5E6-7890-ABCD-222222222222");
        protected override Color IconColor => Color.FromArgb(34, 99, 235);

        protected override void RegisterExtraInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Group", "Grp",
                "Filter by group number (-1 = all)", GH_ParamAccess.item, -1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Numbers", "Nr", "Beam element numbers", GH_ParamAccess.list);
            // The group output is computed by GroupHelper from the element number, not read from
            // the record.
            pManager.AddIntegerParameter("Groups", "Grp", "Group (Nr / divisor)", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Node1", "N1", "Start node", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Node2", "N2", "End node", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Sections", "Sec", "Cross-section number (m_np)", GH_ParamAccess.list);
            pManager.AddLineParameter("Lines", "Ln", "Beam centrelines (parallel to Numbers)", GH_ParamAccess.list);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            var numbers = new List<GH_Integer>();
            var groups = new List<GH_Integer>();
            var n1 = new List<GH_Integer>();
            var n2 = new List<GH_Integer>();
            var secs = new List<GH_Integer>();
            var lines = new List<GH_Line>();

            int g = -1;
            // If nothing is read, g stays -1 and every group passes.
            DA.GetData(1, ref g);
            bool filter = g >= 0;
            // Read once before the loop so every beam is grouped with the same divisor.
            int divisor = GroupHelper.GetDivisor(cdb);

            foreach (var b in cdb.ReadAll<CBeam>(CBeam.TypeKey))
            {
                if (b.Nr <= 0) continue;
                int grp = GroupHelper.GetGroup(b.Nr, divisor);
                if (filter && grp != g) continue;
                var geo = GeometryConverter.BeamLine(cdb, b);
                // Skipping before any Add keeps the six lists aligned item for item.
                if (!geo.HasValue) continue;
                numbers.Add(new GH_Integer(b.Nr));
                groups.Add(new GH_Integer(grp));
                n1.Add(new GH_Integer(b.N1));
                n2.Add(new GH_Integer(b.N2));
                secs.Add(new GH_Integer(b.SectionNumber));
                var (sp, ep) = geo.Value;
                lines.Add(new GH_Line(new Line(sp, ep)));
            }

            DA.SetDataList(0, numbers);
            DA.SetDataList(1, groups);
            DA.SetDataList(2, n1);
            DA.SetDataList(3, n2);
            DA.SetDataList(4, secs);
            DA.SetDataList(5, lines);
            // Counts only beams that passed the number, group and geometry checks.
            Message = $"{numbers.Count} beams";
        }
    }
}
