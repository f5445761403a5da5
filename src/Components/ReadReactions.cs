/*
 * For one load case, reports forces and moments at nodes that carry supports. SupportFinder.Build
 * returns the support node set and also fills a node coordinate map. Node result records for the
 * load case are then scanned, and only support nodes are kept. All nine lists grow together, so
 * index i refers to one node throughout. Outputs are always set, possibly empty; a warning is
 * raised only when no support node exists at all.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using static ALNOVIO.GH.Core.CdbRecords;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Reads support reaction forces from the CDB for the nodes that carry supports.
    /// </summary>
    public class ReadReactions : AlnovioResultsComponent
    {
        public ReadReactions()
            : base("Read Reactions", "React",
                "Read support reaction forces from a SOFiSTiK CDB file.",
                SubCategories.Results)
        { }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-200000000001");

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Nodes", "Nr", "Support node numbers", GH_ParamAccess.list);
            pManager.AddPointParameter("Points", "Pt", "Support node positions", GH_ParamAccess.list);
            pManager.AddNumberParameter("Px", "Px", "Reaction force X", GH_ParamAccess.list);
            pManager.AddNumberParameter("Py", "Py", "Reaction force Y", GH_ParamAccess.list);
            pManager.AddNumberParameter("Pz", "Pz", "Reaction force Z", GH_ParamAccess.list);
            pManager.AddNumberParameter("Mx", "Mx", "Reaction moment X", GH_ParamAccess.list);
            pManager.AddNumberParameter("My", "My", "Reaction moment Y", GH_ParamAccess.list);
            pManager.AddNumberParameter("Mz", "Mz", "Reaction moment Z", GH_ParamAccess.list);
            pManager.AddVectorParameter("Forces", "F", "Reaction force vectors", GH_ParamAccess.list);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            if (!GetLoadCase(DA, out int lc)) return;

            // Which nodes host supports.
            HashSet<int> supportNodes = SupportFinder.Build(cdb, out var nodeCoords);

            var nodeList = new List<int>();
            var ptList = new List<Point3d>();
            var pxList = new List<double>(); var pyList = new List<double>(); var pzList = new List<double>();
            var mxList = new List<double>(); var myList = new List<double>(); var mzList = new List<double>();
            var vecList = new List<Vector3d>();

            // Reaction values are taken from the Px..Mz fields of the CNodeDisplacement records
            // read under KwhDisplacements for this load case.
            foreach (var c in cdb.ReadAll<CNodeDisplacement>(KwhDisplacements, lc))
            {
                // A node with several records for this load case would appear once per record.
                if (c.Nr <= 0 || !supportNodes.Contains(c.Nr)) continue;

                nodeList.Add(c.Nr);
                pxList.Add(c.Px); pyList.Add(c.Py); pzList.Add(c.Pz);
                mxList.Add(c.Mx); myList.Add(c.My); mzList.Add(c.Mz);
                // The vector holds only the force components; the moments are output separately.
                vecList.Add(new Vector3d(c.Px, c.Py, c.Pz));

                // A support node with no coordinate gets the origin, so the point list stays
                // index-aligned with the value lists.
                if (nodeCoords.TryGetValue(c.Nr, out var pt))
                    ptList.Add(pt);
                else
                    ptList.Add(Point3d.Origin);
            }

            // Set even when empty, so downstream components receive empty lists instead of stale
            // data.
            DA.SetDataList(0, nodeList);
            DA.SetDataList(1, ptList);
            DA.SetDataList(2, pxList); DA.SetDataList(3, pyList); DA.SetDataList(4, pzList);
            DA.SetDataList(5, mxList); DA.SetDataList(6, myList); DA.SetDataList(7, mzList);
            DA.SetDataList(8, vecList);

            // If supports exist but the load case has no matching records, there is no warning;
            // the message then shows 0 reactions.
            if (supportNodes.Count == 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No support nodes found (no springs/constraints/fixity).");

            // Example: "LC 2: 3 reactions / 4 supports", meaning three of the four support nodes
            // had result records.
            Message = $"LC {lc}: {nodeList.Count} reactions / {supportNodes.Count} supports";
        }
    }
}
