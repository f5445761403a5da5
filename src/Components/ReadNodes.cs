/*
 * Reads all node records through ReadAll<CNode> and turns each one with a positive number into a
 * Rhino point. Points and numbers are kept as two parallel lists.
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
    /// <summary>
    /// Reads nodal point coordinates from a SOFiSTiK CDB file.
    /// </summary>
    public class ReadNodes : AlnovioCdbComponent
    {
        public ReadNodes() : base("Read Nodes", "Nodes",
            "Read node coordinates from a SOFiSTiK CDB file.", SubCategories.Model) { }

        public override Guid ComponentGuid => new Guid("F1A2B3C4-D5E6-7890-ABCD-111111111111");
        protected override Color IconColor => Color.FromArgb(34, 99, 235);

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "Pts", "Node positions as Point3d", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Numbers", "Nr", "Node numbers", GH_ParamAccess.list);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            var pts = new List<Point3d>();
            var numbers = new List<int>();

            // The records are selected by the KwhNodes and KwlNodeXyz keys.
            var nodes = cdb.ReadAll<CNode>(KwhNodes, KwlNodeXyz);
            foreach (var node in nodes)
            {
                // Records numbered zero or below are dropped from both lists, so the indices stay
                // aligned.
                if (node.Nr <= 0) continue;
                // Coordinates are passed through unchanged, with no unit scaling.
                pts.Add(new Point3d(node.X, node.Y, node.Z));
                numbers.Add(node.Nr);
            }

            // When no positive-numbered node remains, a warning is raised and neither output is
            // set.
            if (pts.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    "No node data (kwh 20) found in this CDB.");
                return;
            }

            DA.SetDataList(0, pts);
            DA.SetDataList(1, numbers);
            Message = $"{pts.Count} nodes";
        }
    }
}
