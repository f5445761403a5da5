/*
 * Reports the plugin's name, version, whether a SOFiSTiK CDB library can be found on this machine,
 * a live list of the plugin's components and a fixed description. The component takes no inputs,
 * so each output depends only on the installed plugin and the machine. Library detection and the
 * component listing each catch their own exceptions, so a failure in either still lets every other
 * output be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using ALNOVIO.GH.Core;
using Grasshopper;

namespace ALNOVIO.GH.Components
{
    public class AlnovioInfo : GH_Component
    {
        public AlnovioInfo() : base("AlnoVio Info", "Info",
            "AlnoVio version, requirements, SOFiSTiK detection and a live component overview.",
            "AlnoVio", SubCategories.Utility) { }

        /// <summary>
        /// Grasshopper uses this fixed GUID to match saved definitions to the component, so
        /// changing it would break existing files that contain it.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-900000000001");
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override System.Drawing.Bitmap Icon => IconHelper.Get("AlnovioInfo", System.Drawing.Color.FromArgb(30, 64, 175));

        /// <summary>
        /// With no inputs, SolveInstance runs once per solution and never waits on upstream data.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager) { }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Plugin", "P", "Plugin name", GH_ParamAccess.item);
            pManager.AddTextParameter("Version", "V", "Plugin version", GH_ParamAccess.item);
            pManager.AddTextParameter("SOFiSTiK", "Sof", "Detected SOFiSTiK CDB library on this machine", GH_ParamAccess.item);
            pManager.AddTextParameter("Components", "C", "Available components, grouped by tab", GH_ParamAccess.list);
            pManager.AddTextParameter("About", "A", "Short description of what AlnoVio does", GH_ParamAccess.item);
        }

        /// <summary>
        /// Output indices 0 to 4 follow the order in which RegisterOutputParams added the
        /// parameters.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            DA.SetData(0, "AlnoVio — SOFiSTiK CDB reader for Grasshopper");
            DA.SetData(1, AlnovioGhInfo.VersionString);

            // Any exception thrown during detection is treated the same as finding nothing, so the
            // output shows a message instead of the component turning red.
            string dll = null;
            try { dll = CdbWrapper.DetectSofistikDll(); }
            catch { dll = null; }
            // A found path is split into the file name and its folder; otherwise the text points
            // to installing SOFiSTiK or adding its folder to PATH.
            DA.SetData(2, dll != null
                ? "Detected — " + System.IO.Path.GetFileName(dll) + "  (" + System.IO.Path.GetDirectoryName(dll) + ")"
                : "Not detected — install SOFiSTiK, or put its folder on PATH");

            DA.SetDataList(3, ListComponents());

            DA.SetData(4, "AlnoVio reads structural analysis results from SOFiSTiK CDB (.cdb) databases straight "
                + "into Grasshopper for visualisation and postprocessing. Reader components pull model "
                + "geometry, load cases, displacements, beam and quad forces, stresses, reactions, materials, "
                + "tendons, combinations and design elements (DSLN); the View components turn them into "
                + "coloured diagrams, contours and deformed shapes. Wire a file path into any reader's "
                + "'CDB Path' input to begin." + "\n\n"
                + "AlnoVio began as Halvard Engineering's internal tool. Then she turned out too good to keep to "
                + "ourselves, so we set her free. She is well looked after and always growing, with regular "
                + "updates and a steady stream of new components and features. Treat her well." + "\n\n"
                + "Contact: labs@halvard-engineering.example");
        }

        /// <summary>Distinct AlnoVio component names per tab (gh proxy registry).</summary>
        private static List<string> ListComponents()
        {
            // Lines are added as each tab is processed, so if an exception stops the loop part
            // way, the tabs already listed are still returned.
            var list = new List<string>();
            try
            {
                // Only non-obsolete proxies in the "AlnoVio" category are kept, grouped by their
                // sub-category (tab) and sorted by tab name.
                var groups = Grasshopper.Instances.ComponentServer.ObjectProxies
                    .Where(p => p != null && p.Desc != null && p.Desc.Category == "AlnoVio" && !p.Obsolete)
                    .GroupBy(p => p.Desc.SubCategory)
                    .OrderBy(g => g.Key);

                foreach (var tab in groups)
                {
                    // Distinct collapses proxies that share a display name, and names are sorted
                    // case-insensitively, giving a line such as "Model: Read Tendons, ...".
                    var names = tab.Select(p => p.Desc.Name).Distinct().OrderBy(n => n, StringComparer.OrdinalIgnoreCase);
                    list.Add(tab.Key + ": " + string.Join(", ", names));
                }
            }
            catch { }
            return list;
        }
    }
}
