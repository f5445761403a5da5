using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;
using ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    public class ReadCables : AlnovioCdbComponent
    {
        public ReadCables()
            : base("Read Cables", "Cable", "Read cable and truss elements from a SOFiSTiK CDB file.", "Model")
        {
        }

        /// <summary>
        /// The GUID identifies this component in saved definitions, so changing it breaks existing
        /// files that use it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-100000000006");

        protected override System.Drawing.Color IconColor => System.Drawing.Color.FromArgb(0x3B, 0x82, 0xF6);

        protected override void RegisterExtraInputParams(GH_InputParamManager pManager)
        {
            // Defaults to 0 (cable elements); the description ties 0 to kwh=160 and 1 to kwh=150.
            pManager.AddIntegerParameter("Source", "Src", "0 = Cable elements (kwh=160), 1 = Truss elements (kwh=150)",
                GH_ParamAccess.item, 0);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // All list outputs are meant to be index-aligned, one entry per element, so item i of
            // every list describes the same element.
            pManager.AddIntegerParameter("Numbers", "Nr", "Element numbers", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Node1", "N1", "Start node", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Node2", "N2", "End node", GH_ParamAccess.list);
            pManager.AddLineParameter("Lines", "L", "Element lines", GH_ParamAccess.list);
            pManager.AddNumberParameter("Length", "Dl", "Element length [m]", GH_ParamAccess.list);
            pManager.AddNumberParameter("Prestress", "Pre", "Prestress force", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Section", "Sec", "Cross-section number", GH_ParamAccess.list);
        }
    }
}
