/*
 * Reads structural lines as curves together with their numbers, names and start/end point numbers.
 * Structural points are read first because ReadLines takes the point map to build each curve. All
 * five outputs project the same list, so they share one order. Outputs are set even when the list
 * is empty, and in that case a warning is added.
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
    public class ReadStructuralLines : AlnovioCdbComponent
    {
        public ReadStructuralLines()
            : base("Read Structural Lines", "SLines",
                   "Read the design structural lines (kwh=31) as curves from a SOFiSTiK CDB.",
                   SubCategories.Geometry)
        { }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-600000000002");
        protected override Color IconColor => Color.FromArgb(22, 163, 74);

        /// <summary>
        /// This component adds no inputs of its own.
        /// </summary>
        protected override void RegisterExtraInputParams(GH_InputParamManager pManager) { }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Lines", "Ln", "Structural lines as curves (straight or curved)", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Numbers", "Nr", "Structural line numbers", GH_ParamAccess.list);
            pManager.AddTextParameter("Names", "Nm", "Structural line designations", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Start", "S", "Start structural point number", GH_ParamAccess.list);
            pManager.AddIntegerParameter("End", "E", "End structural point number", GH_ParamAccess.list);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            var pts = StructuralReader.ReadPoints(cdb);
            // The point collection from ReadPoints is passed in so each line can locate its start
            // and end points.
            var lines = StructuralReader.ReadLines(cdb, pts);

            // Each Select walks the same list, so item i in every output belongs to the same line.
            DA.SetDataList(0, lines.Select(l => l.Curve));
            DA.SetDataList(1, lines.Select(l => l.Nr));
            DA.SetDataList(2, lines.Select(l => l.Name));
            DA.SetDataList(3, lines.Select(l => l.P0));
            DA.SetDataList(4, lines.Select(l => l.P1));

            // The warning comes after the outputs are set, so empty lists are still delivered.
            if (lines.Count == 0)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No structural lines (kwh=31) found.");

            Message = $"{lines.Count} lines";
        }
    }
}
