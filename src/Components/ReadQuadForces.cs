/*
 * Reads shell force results for one load case and returns them as nine parallel data trees, one
 * branch per element number. The load case comes from the base class helper GetLoadCase; when it
 * fails, nothing is output. Records with a non-positive number, or whose number is not in the
 * optional element filter, are dropped. All trees are filled in the same loop with the same path,
 * so their branches and items stay aligned. If no record survives, a warning is raised and no
 * outputs are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;
using static ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Reads quad force records (mom-xx/yy/xy, V-x/y, N-x/y/xy) for shell/quad elements.
    /// </summary>
    public class ReadQuadForces : AlnovioResultsComponent
    {
        public ReadQuadForces()
            : base("Read Quad Forces", "QForce",
                "Read quad/shell element forces for a load case from a SOFiSTiK CDB file.",
                SubCategories.Results)
        { }

        public override Guid ComponentGuid => new Guid("F1A2B3C4-D5E6-7890-ABCD-AAAAAAAAAAAA");

        protected override void RegisterResultInputParams(GH_InputParamManager pManager)
        {
            // SolveWithCdb reads this filter at input index 2, so that index must keep matching
            // where this parameter ends up after the base class inputs.
            pManager.AddIntegerParameter("Elements", "E", "Optional element filter (empty = all)", GH_ParamAccess.list);
            // Optional, so a component with nothing connected gets an empty list, and an empty
            // list lets every element through.
            pManager[pManager.ParamCount - 1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Every output tree uses the element number as its branch path. If two records share a
            // number, both land in the same branch in read order.
            pManager.AddIntegerParameter("Numbers", "Nr", "Element numbers (branch = element)", GH_ParamAccess.tree);
            pManager.AddNumberParameter("mxx", "mxx", "Bending moment xx", GH_ParamAccess.tree);
            pManager.AddNumberParameter("myy", "myy", "Bending moment yy", GH_ParamAccess.tree);
            pManager.AddNumberParameter("mxy", "mxy", "Torsion moment", GH_ParamAccess.tree);
            pManager.AddNumberParameter("vx", "vx", "Shear force x", GH_ParamAccess.tree);
            pManager.AddNumberParameter("vy", "vy", "Shear force y", GH_ParamAccess.tree);
            pManager.AddNumberParameter("nx", "nx", "Membrane force x", GH_ParamAccess.tree);
            pManager.AddNumberParameter("ny", "ny", "Membrane force y", GH_ParamAccess.tree);
            pManager.AddNumberParameter("nxy", "nxy", "Membrane force xy", GH_ParamAccess.tree);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            if (!GetLoadCase(DA, out int lc)) return;

            var filter = new List<int>();
            DA.GetDataList(2, filter);
            // An empty filter becomes null, which means no filtering. Duplicate numbers in the
            // filter collapse in the set.
            var fset = filter.Count > 0 ? new HashSet<int>(filter) : null;

            var nr = new GH_Structure<GH_Integer>();
            var mxx = new GH_Structure<GH_Number>(); var myy = new GH_Structure<GH_Number>(); var mxy = new GH_Structure<GH_Number>();
            var vx = new GH_Structure<GH_Number>(); var vy = new GH_Structure<GH_Number>();
            var nx = new GH_Structure<GH_Number>(); var ny = new GH_Structure<GH_Number>(); var nxy = new GH_Structure<GH_Number>();

            int count = 0;
            foreach (var q in cdb.ReadAll<CQuadForce>(KwhQuadForces, lc))
            {
                // Records numbered zero or below are skipped before the filter is checked.
                if (q.Nr <= 0) continue;
                if (fset != null && !fset.Contains(q.Nr)) continue;

                // For example, element 1005 goes to branch {1005} in all nine trees. A second
                // record for 1005 becomes item 1 of that branch, so index i means the same record
                // in every tree.
                var path = new GH_Path(q.Nr);
                nr.Append(new GH_Integer(q.Nr), path);
                mxx.Append(new GH_Number(q.Mxx), path); myy.Append(new GH_Number(q.Myy), path); mxy.Append(new GH_Number(q.Mxy), path);
                vx.Append(new GH_Number(q.Vx), path); vy.Append(new GH_Number(q.Vy), path);
                nx.Append(new GH_Number(q.Nx), path); ny.Append(new GH_Number(q.Ny), path); nxy.Append(new GH_Number(q.Nxy), path);
                // This counts appended records, not distinct branches.
                count++;
            }

            // With no surviving record, the outputs stay unset and the message is left unchanged.
            if (count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"No quad force data for LC {lc}.");
                return;
            }

            // These output indices follow the registration order in RegisterOutputParams: 0 is
            // numbers, 1–3 are moments, 4–5 are shear, 6–8 are membrane forces.
            DA.SetDataTree(0, nr);
            DA.SetDataTree(1, mxx); DA.SetDataTree(2, myy); DA.SetDataTree(3, mxy);
            DA.SetDataTree(4, vx); DA.SetDataTree(5, vy);
            DA.SetDataTree(6, nx); DA.SetDataTree(7, ny); DA.SetDataTree(8, nxy);

            Message = $"LC {lc}: {count} elements";
        }
    }
}
