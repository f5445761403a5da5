/*
 * Reads the geometric axes from a CDB through AxisReader and spreads each axis over eight outputs.
 * Four are flat lists with one entry per axis in read order. The other four are trees whose branch
 * path is the axis's position in that list. Stations go out as points and numbers, while
 * placements and variables go out as formatted text.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Imports SOFiSTiK geometric axes (kwh=3) as curves with their stations,
    /// placements and variables.
    /// </summary>
    public class AxisView : AlnovioCdbComponent
    {
        public AxisView()
            : base("Axis View", "Axis",
                "Import SOFiSTiK geometric axes (kwh=3) as curves, with stations, placements and variables.",
                SubCategories.Geometry) { }

        public override System.Guid ComponentGuid =>
            new System.Guid("A1B2C3D4-E5F6-7890-ABCD-600000000003");

        protected override System.Drawing.Color IconColor =>
            System.Drawing.Color.FromArgb(22, 163, 74);

        protected override void RegisterExtraInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Tendon Axes", "T", "Include tendon reference axes (subtype 12)", GH_ParamAccess.item, false);
            // Index 1 follows the inputs the base component registers. The default is false, so
            // tendon axes are left out unless requested.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Outputs 0 to 3 are parallel lists, and outputs 4 to 7 are trees keyed by the same
            // axis index.
            pManager.AddCurveParameter("Axis", "A", "Axis curve (NURBS or evaluated alignment)", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Number", "Nr", "Axis id", GH_ParamAccess.list);
            pManager.AddTextParameter("Name", "Nm", "Axis designation", GH_ParamAccess.list);
            pManager.AddTextParameter("Type", "Ty", "Axis subtype (AXIS/LANE/BGEO/POST/AUXI/TEND)", GH_ParamAccess.list);
            pManager.AddPointParameter("Stations", "St", "Station points per axis (branch = axis)", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Station S", "S", "Station values per axis", GH_ParamAccess.tree);
            pManager.AddTextParameter("Placements", "Pl", "Placements per axis (s / point / group / name)", GH_ParamAccess.tree);
            pManager.AddTextParameter("Variables", "Vr", "Axis variables per axis (name @ s = value)", GH_ParamAccess.tree);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            bool tendons = false;
            // tendons stays false when input 1 supplies no value.
            DA.GetData(1, ref tendons);

            var axes = AxisReader.Read(cdb, tendons);

            var curves = new List<Curve>();
            var nrs = new List<int>();
            var names = new List<string>();
            var types = new List<string>();
            var stPts = new GH_Structure<GH_Point>();
            var stVal = new GH_Structure<GH_Number>();
            var stPl = new GH_Structure<GH_String>();
            var stVr = new GH_Structure<GH_String>();

            for (int a = 0; a < axes.Count; a++)
            {
                var ax = axes[a];
                // The path is the list position a, not the axis number Nr, so branch {a} lines up
                // with item a of the lists. An axis with no stations, placements or variables adds
                // no items to that tree.
                var path = new GH_Path(a);
                curves.Add(ax.Curve);
                nrs.Add(ax.Nr);
                names.Add(ax.Name);
                types.Add(AxisReader.SubtypeName(ax.Subtype));

                foreach (var s in ax.Stations)
                {
                    stPts.Append(new GH_Point(s.Pos), path);
                    stVal.Append(new GH_Number(s.S), path);
                }
                foreach (var pl in ax.Placements)
                {
                    // For example, S 12.5, point 3, group 0 and offsets 0.25 and -1 with no name
                    // give "s=12.5 pt=3 grp=0 dy=0.25 dz=-1". A non-empty name is appended in
                    // single quotes.
                    stPl.Append(new GH_String(
                        $"s={pl.S:0.###} pt={pl.Point} grp={pl.Group} dy={pl.OffY:0.###} dz={pl.OffZ:0.###}"
                        + (string.IsNullOrEmpty(pl.Name) ? "" : $" '{pl.Name}'")), path);
                }
                // Each (s, value) pair of every variable becomes one string, for example "H @ s=10
                // = 2.5", all in the axis's branch.
                foreach (var v in ax.Variables)
                    foreach (var (s, val) in v.Vals)
                        stVr.Append(new GH_String($"{v.Name} @ s={s:0.###} = {val:0.######}"), path);
            }

            DA.SetDataList(0, curves);
            DA.SetDataList(1, nrs);
            DA.SetDataList(2, names);
            DA.SetDataList(3, types);
            DA.SetDataTree(4, stPts);
            DA.SetDataTree(5, stVal);
            DA.SetDataTree(6, stPl);
            DA.SetDataTree(7, stVr);

            // The outputs are still set, as empty lists and trees, when nothing is found, and the
            // remark only reports it.
            if (axes.Count == 0) AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "No axes (kwh=3) found.");
            Message = $"{axes.Count} axes";
        }
    }
}
