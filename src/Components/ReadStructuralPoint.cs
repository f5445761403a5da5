/*
 * Reads structural points and returns their positions, numbers and names as three parallel lists
 * sorted by point number. The points come from the same StructuralReader.ReadPoints call that the
 * structural line reader uses. An empty result still sets empty outputs and adds a warning.
 */
using System;
using System.Linq;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;
using static ALNOVIO.GH.Core.CdbRecords;
using static ALNOVIO.GH.Core.StructuralReader;

namespace ALNOVIO.GH.Components
{
    public class ReadStructuralPoint : AlnovioCdbComponent
    {
        public ReadStructuralPoint()
            : base("Read Structural Points", "SPts",
                   "Read the design structural points (kwh=30) from a SOFiSTiK CDB.",
                   SubCategories.Geometry)
        { }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-600000000001");
        protected override Color IconColor => Color.FromArgb(22, 163, 74);

        /// <summary>
        /// This component adds no inputs of its own.
        /// </summary>
        protected override void RegisterExtraInputParams(GH_InputParamManager pManager) { }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "Pt", "Structural point positions", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Numbers", "Nr", "Structural point numbers", GH_ParamAccess.list);
            pManager.AddTextParameter("Names", "Nm", "Structural point designations", GH_ParamAccess.list);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            // ReadPoints returns a keyed collection whose Values have no guaranteed order, so they
            // are sorted by number. The result is materialized once, so all three outputs share
            // that order.
            var pts = StructuralReader.ReadPoints(cdb).Values.OrderBy(p => p.Nr).ToList();

            DA.SetDataList(0, pts.Select(p => p.Pos));
            DA.SetDataList(1, pts.Select(p => p.Nr));
            DA.SetDataList(2, pts.Select(p => p.Name));

            // Checked after the outputs are set, so empty lists are delivered alongside the
            // warning.
            if (pts.Count == 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No structural points (kwh=30) found.");

            Message = $"{pts.Count} points";
        }
    }
}
