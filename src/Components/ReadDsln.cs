/*
 * Reads design elements from an open CDB through DslnReader and publishes them as Grasshopper
 * outputs. SolveWithCdb first loads all element definitions, then, only when the Load Case input
 * is positive, has DslnReader.ReadForces fill per-station forces into those same definitions.
 * Geometry goes out as flat lists indexed like the definitions. Forces and section sizes go into
 * data trees with one branch per element number. An empty definition list ends the solve with a
 * warning before any output is set.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    /// <summary>Design element geometry + (optionally) internal forces per station.</summary>
    public class ReadDsln : AlnovioCdbComponent
    {
        public ReadDsln() : base("Read DSLN", "DSLN",
            "Read design elements (kwh=35): geometry + integrated forces along each design line.", SubCategories.Results) { }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-700000000001");
        protected override Color IconColor => Color.FromArgb(245, 158, 11);

        protected override void RegisterExtraInputParams(GH_InputParamManager pManager)
        {
            // The default of 0 makes the solve read geometry without forces.
            pManager.AddIntegerParameter("Load Case", "LC", "Load case for forces (0 = geometry only)",
                GH_ParamAccess.item, 0);
            // Index 1 is the Load Case input added just above. Marking it optional lets it stay
            // unconnected, and the default 0 then applies.
            pManager[1].Optional = true;
        }

        // Outputs 0..4 geometry (per DSLN), 5..11 forces, 12..13 sections (tree path {dslnNr}, items = stations)
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Numbers", "Nr", "Design element numbers", GH_ParamAccess.list);
            pManager.AddTextParameter("Name", "Nm", "Designations", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Type", "Ty", "Design element type code", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Section", "Sec", "Cross-section id (0 = integration line)", GH_ParamAccess.list);
            pManager.AddCurveParameter("Curve", "C", "Design element geometry curve", GH_ParamAccess.list);
            // Each force tree is filled from d.Forces, so an element with no stored forces gets no
            // branch in these trees.
            pManager.AddNumberParameter("Station", "x", "Force station along each element (branch = element)", GH_ParamAccess.tree);
            pManager.AddNumberParameter("N", "N", "Axial force", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Vy", "Vy", "Shear y", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Vz", "Vz", "Shear z", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Mt", "Mt", "Torsion", GH_ParamAccess.tree);
            pManager.AddNumberParameter("My", "My", "Bending My", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Mz", "Mz", "Bending Mz", GH_ParamAccess.tree);
            pManager.AddNumberParameter("Width", "W", "Section box-cut width per station (branch = element)",
                GH_ParamAccess.tree);
            pManager.AddNumberParameter("Depth", "D", "Section depth (local shell thickness) per station (branch = element)",
                GH_ParamAccess.tree);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            int lc = 0;
            // If the input yields nothing, lc keeps its start value of 0 and no forces are read.
            DA.GetData(1, ref lc);

            var defs = DslnReader.ReadDefs(cdb);
            if (defs.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No design elements (kwh=35) found.");
                return;
            }

            // Forces are written into the definitions themselves, so this call must run before the
            // trees below are built from d.Forces.
            if (lc > 0) DslnReader.ReadForces(cdb, lc, defs);

            var tX = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Number>();
            var tN = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Number>();
            var tVy = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Number>();
            var tVz = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Number>();
            var tMt = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Number>();
            var tMy = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Number>();
            var tMz = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Number>();
            var tW = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Number>();
            var tD = new Grasshopper.Kernel.Data.GH_Structure<Grasshopper.Kernel.Types.GH_Number>();

            foreach (var d in defs)
            {
                // Every station of one element lands in the branch named after its number, so two
                // definitions with the same Nr would share one branch.
                var path = new Grasshopper.Kernel.Data.GH_Path(d.Nr);
                foreach (var f in d.Forces)
                {
                    tX.Append(new Grasshopper.Kernel.Types.GH_Number(f.X), path);
                    tN.Append(new Grasshopper.Kernel.Types.GH_Number(f.N), path);
                    tVy.Append(new Grasshopper.Kernel.Types.GH_Number(f.Vy), path);
                    tVz.Append(new Grasshopper.Kernel.Types.GH_Number(f.Vz), path);
                    tMt.Append(new Grasshopper.Kernel.Types.GH_Number(f.Mt), path);
                    tMy.Append(new Grasshopper.Kernel.Types.GH_Number(f.My), path);
                    tMz.Append(new Grasshopper.Kernel.Types.GH_Number(f.Mz), path);
                }
                // Width and depth come from d.Sections, a list separate from d.Forces, so a branch
                // here can hold a different number of stations than the force trees.
                foreach (var s in d.Sections)
                {
                    tW.Append(new Grasshopper.Kernel.Types.GH_Number(s.Width), path);
                    tD.Append(new Grasshopper.Kernel.Types.GH_Number(s.Depth), path);
                }
            }

            // Each list keeps the order of defs, so index i lines up across outputs 0 to 4.
            DA.SetDataList(0, defs.Select(d => d.Nr));
            DA.SetDataList(1, defs.Select(d => d.Name));
            DA.SetDataList(2, defs.Select(d => d.Type));
            DA.SetDataList(3, defs.Select(d => d.Ncs));
            DA.SetDataList(4, defs.Select(d => d.Curve));
            DA.SetDataTree(5, tX);
            DA.SetDataTree(6, tN);
            DA.SetDataTree(7, tVy);
            DA.SetDataTree(8, tVz);
            DA.SetDataTree(9, tMt);
            DA.SetDataTree(10, tMy);
            DA.SetDataTree(11, tMz);
            DA.SetDataTree(12, tW);
            DA.SetDataTree(13, tD);

            // Elements without a curve still appear in every list, with a null curve. This count
            // only reports how many there are.
            var missing = defs.Count(d => d.Curve == null);
            if (missing > 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, $"{missing} design element(s) had no resolvable geometry.");
            // For example, 12 definitions with LC 3 give "12 DSLN · LC 3", and with LC 0 the
            // message is just "12 DSLN".
            Message = $"{defs.Count} DSLN" + (lc > 0 ? $" · LC {lc}" : "");
        }
    }
}
