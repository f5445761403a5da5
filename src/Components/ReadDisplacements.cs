/*
 * Reads nodal displacement records for one load case from a CDB and outputs node numbers,
 * translation vectors, rotation vectors and translation magnitudes as four index-aligned lists. An
 * optional list of node numbers narrows the output. Results keep the CDB read order, not the
 * filter order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;
using static ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    public class ReadDisplacements : AlnovioResultsComponent
    {
        public ReadDisplacements()
            : base("Read Displacements", "Disp", "Read nodal displacements for a load case from a SOFiSTiK CDB file.", SubCategories.Results) { }

        public override Guid ComponentGuid => new Guid("F1A2B3C4-D5E6-7890-ABCD-888888888888");

        protected override void RegisterResultInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Nodes", "N", "Optional node filter (empty = all)", GH_ParamAccess.list);
            pManager[pManager.ParamCount - 1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Numbers", "Nr", "Node numbers", GH_ParamAccess.list);
            pManager.AddVectorParameter("Vectors", "V", "Translation vectors (ux, uy, uz)", GH_ParamAccess.list);
            pManager.AddVectorParameter("Rotations", "R", "Rotation vectors (urx, ury, urz)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Magnitudes", "Mag", "|Displacement| magnitude", GH_ParamAccess.list);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            // Without a valid load case, the method returns before reading anything and leaves the
            // outputs unset.
            if (!GetLoadCase(DA, out int lc)) return;

            var filter = new List<int>();
            DA.GetDataList(2, filter);
            // An empty filter becomes null, which means every node is kept. Duplicates in the
            // filter collapse in the set, and numbers absent from the CDB simply produce nothing.
            var filterSet = filter.Count > 0 ? new HashSet<int>(filter) : null;

            var numbers = new List<int>();
            var vectors = new List<Vector3d>();
            var rotations = new List<Vector3d>();
            var magnitudes = new List<double>();

            // lc goes in as the second ReadAll key, where the model readers pass 0.
            foreach (var nd in cdb.ReadAll<CNodeDisplacement>(KwhDisplacements, lc))
            {
                if (nd.Nr <= 0) continue;
                if (filterSet != null && !filterSet.Contains(nd.Nr)) continue;

                var v = new Vector3d(nd.Ux, nd.Uy, nd.Uz);
                numbers.Add(nd.Nr);
                vectors.Add(v);
                rotations.Add(new Vector3d(nd.Urx, nd.Ury, nd.Urz));
                // The magnitude uses translations only; for example, ux = 3, uy = 4 and uz = 0
                // give 5. Rotations do not enter it.
                magnitudes.Add(v.Length);
            }

            // Also reached when the filter matches no node of this load case.
            if (numbers.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"No displacement data for LC {lc}.");
                return;
            }

            DA.SetDataList(0, numbers);
            DA.SetDataList(1, vectors);
            DA.SetDataList(2, rotations);
            DA.SetDataList(3, magnitudes);
            Message = $"LC {lc}: {numbers.Count} nodes";
        }
    }
}
