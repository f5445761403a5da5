/*
 * Reads the beam internal-force records of one load case from the open CDB file and returns them
 * as eight parallel data trees with one branch per beam element. Each record carries an element
 * number, a position and six force values; records are appended under the path of their element
 * number, so all stations of a beam land in the same branch in read order. An optional list of
 * element numbers restricts the output, and a warning replaces the outputs when nothing matches.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ALNOVIO.GH.Base;
using static ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    public class ReadBeamForces : AlnovioResultsComponent
    {
        public ReadBeamForces() : base("Read Beam Forces", "BForce",
            "Read beam internal forces for a load case from a SOFiSTiK CDB file.", Core.SubCategories.Results) { }
        public override Guid ComponentGuid => new Guid("F1A2B3C4-D5E6-7890-ABCD-999999999999");

        protected override void RegisterResultInputParams(GH_InputParamManager pManager)
        {
            // Read back by index 2 in SolveWithCdb, so its position depends on the inputs
            // registered ahead of it.
            pManager.AddIntegerParameter("Beams", "B", "Optional beam filter (empty = all)", GH_ParamAccess.list);
            pManager[pManager.ParamCount - 1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Numbers", "Nr", "Beam element numbers (branch = element)", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Positions", "x", "Position along beam [m]", GH_ParamAccess.tree);
            pManager.AddNumberParameter("N", "N", "Axial force", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Vy", "Vy", "Shear force Y", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Vz", "Vz", "Shear force Z", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Mt", "Mt", "Torsional moment", GH_ParamAccess.tree);
            pManager.AddNumberParameter("My", "My", "Bending moment Y", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Mz", "Mz", "Bending moment Z", GH_ParamAccess.tree);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, ALNOVIO.GH.Core.CdbWrapper cdb)
        {
            // Nothing is read when no load case is obtained.
            if (!GetLoadCase(DA, out int lc)) return;

            var listB = new List<int>();
            DA.GetDataList(2, listB);
            // Null means no filter; duplicate numbers in the list collapse in the set.
            var filter = listB.Count > 0 ? new HashSet<int>(listB) : null;

            var treeNr = new GH_Structure<GH_Integer>();
            var treeX = new GH_Structure<GH_Number>();
            var treeN = new GH_Structure<GH_Number>();
            var treeVy = new GH_Structure<GH_Number>();
            var treeVz = new GH_Structure<GH_Number>();
            var treeMt = new GH_Structure<GH_Number>();
            var treeMy = new GH_Structure<GH_Number>();
            var treeMz = new GH_Structure<GH_Number>();

            int count = 0;
            foreach (var r in cdb.ReadAll<CBeamForce>(KwhBeamForces, lc))
            {
                // Records with non-positive element numbers are skipped.
                if (r.Nr <= 0) continue;
                if (filter != null && !filter.Contains(r.Nr)) continue;
                // Records of one element share a path, so e.g. three stations of beam 12 form
                // branch {12} with three items in every tree.
                var path = new GH_Path(r.Nr);
                treeNr.Append(new GH_Integer(r.Nr), path);
                treeX.Append(new GH_Number(r.X), path);
                treeN.Append(new GH_Number(r.N), path);
                treeVy.Append(new GH_Number(r.Vy), path);
                treeVz.Append(new GH_Number(r.Vz), path);
                treeMt.Append(new GH_Number(r.Mt), path);
                treeMy.Append(new GH_Number(r.My), path);
                treeMz.Append(new GH_Number(r.Mz), path);
                count++;
            }

            // Also reached when the filter matches no beam; outputs are left unset.
            if (count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                    $"No beam force data for LC {lc}.");
                return;
            }

            DA.SetDataTree(0, treeNr);
            DA.SetDataTree(1, treeX);
            DA.SetDataTree(2, treeN);
            DA.SetDataTree(3, treeVy);
            DA.SetDataTree(4, treeVz);
            DA.SetDataTree(5, treeMt);
            DA.SetDataTree(6, treeMy);
            DA.SetDataTree(7, treeMz);
            // PathCount counts distinct beams: two beams with three stations each give "2 beams, 6
            // records".
            Message = $"LC {lc}: {treeNr.PathCount} beams, {count} records";
        }
    }
}
