/*
 * Reads the prestressing tendons stored in a SOFiSTiK CDB and emits, for each tendon, its number,
 * name, scheme, material, count, and optionally its tendon and duct curves. Scalar outputs are
 * parallel lists indexed by the tendon's position in the read order. The per-station prestress
 * factors and the optional construction-stage stresses are trees whose branch {t} matches that
 * position. Curves are decoded only for outputs that have recipients. When a stage is requested
 * but yields no stress, a remark lists the stage load cases that are present.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    /// <summary>SOFiSTiK prestressing tendons: one tendon curve per number, scheme/material and the
    /// per-segment prestress-factor schedule.</summary>
    public class ReadTendons : AlnovioCdbComponent
    {
        public ReadTendons()
            : base("Read Tendons", "Tend",
                   "Read prestressing tendons (geometry, scheme, jacking factor, per-stage stress) " +
                   "from a SOFiSTiK CDB.", SubCategories.Model) { }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-100000000003");
        protected override Color IconColor => Color.FromArgb(59, 130, 246);

        protected override void RegisterExtraInputParams(GH_InputParamManager pManager)
        {
            // This is input index 1, placed after the base component's own input at index 0. The
            // default of 0 means the stage stress step is skipped.
            pManager.AddIntegerParameter("Stage", "St", "Construction-stage load case for effective stress (0 = none)",
                GH_ParamAccess.item, 0);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Every list output holds one item per tendon in the same order, so item i in each
            // list describes the same tendon.
            pManager.AddIntegerParameter("Numbers", "Nr", "Tendon numbers", GH_ParamAccess.list);
            pManager.AddTextParameter("Name", "Nm", "Tendon designations", GH_ParamAccess.list);
            pManager.AddCurveParameter("Tendon", "T", "Tendon curve (built when wired)", GH_ParamAccess.list);
            pManager.AddCurveParameter("Duct", "D", "Duct curve (built when wired)", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Scheme", "Sys", "Prestress system number", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Material", "Mat", "Prestressing-steel material", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Count", "N", "Number of individual tendons", GH_ParamAccess.list);
            pManager.AddNumberParameter("Station", "s", "Station along the tendon per tendon (branch = tendon)",
                GH_ParamAccess.tree);
            pManager.AddNumberParameter("Factor", "f", "Prestress factor at each station per tendon",
                GH_ParamAccess.tree);
            pManager.AddNumberParameter("Stress", "σ", "Effective stress [N/mm²] at the Stage LC, per tendon",
                GH_ParamAccess.tree);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            int stage = 0; DA.GetData(1, ref stage);     // 0 = no effective stress

            var tens = TendonReader.Read(cdb);
            // Returning here leaves every output unset, so downstream components receive no data.
            if (tens.Count == 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No tendons (kwh=44) found."); return; }

            // Only decode curves for tendons actually wired — BuildCurve walks the geometry blocks and
            // is the expensive part; the data outputs don't need it.
            bool wantTendon = Params.Output[2].Recipients.Count > 0;
            bool wantDuct = Params.Output[3].Recipients.Count > 0;

            // Construction-stage effective stress per tendon (empty when no stage stress).
            Dictionary<int, List<TendonStageReader.Sample>> stageStress = null;
            // Any stage of 0 or below leaves stageStress null, and no stress tree data is
            // produced.
            if (stage > 0) stageStress = TendonStageReader.Read(cdb, stage);

            var nums = new List<int>(); var names = new List<string>();
            var tndCrv = new List<Curve>(); var ducCrv = new List<Curve>();
            var scheme = new List<int>(); var mat = new List<int>(); var nten = new List<int>();
            var station = new GH_Structure<GH_Number>(); var factor = new GH_Structure<GH_Number>();
            var stress = new GH_Structure<GH_Number>();
            for (int t = 0; t < tens.Count; t++)
            {
                // The branch path uses the list position t, not the tendon number, so it lines up
                // with the list outputs.
                var rt = tens[t]; var path = new GH_Path(t);
                nums.Add(rt.Nr); names.Add(rt.Name);
                scheme.Add(rt.Scheme); mat.Add(rt.Mat); nten.Add(rt.Nten);
                tndCrv.Add(wantTendon ? TendonReader.BuildCurve(cdb, rt.TndGeo) : null);
                // An unwired curve output still gets a null entry, which keeps both curve lists
                // the same length as the other lists.
                ducCrv.Add(wantDuct ? TendonReader.BuildCurve(cdb, rt.DucGeo) : null);
                // Factor is read at the same index as Station, so each station is paired with its
                // prestress factor in the same branch.
                for (int k = 0; k < rt.Station.Count; k++)
                {
                    station.Append(new GH_Number(rt.Station[k]), path);
                    factor.Append(new GH_Number(rt.Factor[k]), path);
                }
                List<TendonStageReader.Sample> ss;
                // Stage stress is looked up by tendon number. A tendon with no entry gets no
                // stress branch, so the stress tree can have fewer branches than there are
                // tendons.
                if (stageStress != null && stageStress.TryGetValue(rt.Nr, out ss))
                    foreach (var sm in ss) stress.Append(new GH_Number(sm.Stress), path);
            }
            DA.SetDataList(0, nums); DA.SetDataList(1, names);
            DA.SetDataList(2, tndCrv); DA.SetDataList(3, ducCrv);
            DA.SetDataList(4, scheme); DA.SetDataList(5, mat); DA.SetDataList(6, nten);
            DA.SetDataTree(7, station); DA.SetDataTree(8, factor); DA.SetDataTree(9, stress);

            // This remark appears only when a stage was requested and nothing was found. For
            // example, stage 5 in a CDB with stage cases 1,2,3 gives "No tendon stress at stage 5.
            // Available: 1,2,3".
            if (stage > 0 && (stageStress == null || stageStress.Count == 0))
            {
                var lcs = TendonStageReader.StageLoadCases(cdb);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, lcs.Count == 0
                    ? "No construction-stage stress (kwh=104) in this CDB."
                    : $"No tendon stress at stage {stage}. Available: {string.Join(",", lcs)}");
            }
            // For example, 12 tendons read at stage 5 show "12 tendons @ LC 5", and with no stage
            // they show "12 tendons".
            Message = $"{tens.Count} tendons" + (stage > 0 ? $" @ LC {stage}" : "");
        }
    }
}
