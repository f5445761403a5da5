/*
 * Base for Grasshopper components that work on a SOFiSTiK .cdb file. It registers the file path as
 * the first input and checks it in SolveInstance. It then opens a CdbWrapper, passes it to the
 * derived SolveWithCdb and disposes it afterwards. Subclasses add inputs after the path through
 * RegisterExtraInputParams and may override the icon name and colour that Icon hands to
 * IconHelper.Get.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Base
{
    public abstract class AlnovioCdbComponent : GH_Component
    {
        protected const string PluginCategory = "AlnoVio";

        protected AlnovioCdbComponent(string name, string nickname,
            string description, string subcategory)
            : base(name, nickname, description, PluginCategory, subcategory) { }

        protected virtual string IconName => GetType().Name;

        protected virtual Color IconColor
            => Color.FromArgb(59, 130, 246);

        protected override Bitmap Icon
            => IconHelper.Get(IconName, IconColor);

        protected sealed override void RegisterInputParams(
            GH_InputParamManager pManager)
        {
            // Added before any extra inputs, so the path is always index 0, which SolveInstance
            // reads.
            pManager.AddTextParameter("CDB Path", "CDB",
                "Path to the SOFiSTiK .cdb file", GH_ParamAccess.item);
            RegisterExtraInputParams(pManager);
        }

        protected virtual void RegisterExtraInputParams(
            GH_InputParamManager pManager) { }

        protected abstract void SolveWithCdb(IGH_DataAccess DA,
            CdbWrapper cdb);

        protected sealed override void SolveInstance(IGH_DataAccess DA)
        {
            string cdbPath = null;
            // A blank or missing path yields a warning and a missing file yields an error; both
            // return before any wrapper is created.
            if (!DA.GetData(0, ref cdbPath) || string.IsNullOrWhiteSpace(cdbPath))
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,
                "No CDB path supplied."); return; }
            if (!System.IO.File.Exists(cdbPath))
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                "File not found: " + cdbPath); return; }

            using (var cdb = new CdbWrapper())
            {
                try { cdb.Open(cdbPath, 99); }
                catch (Exception ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                        "Cannot open CDB: " + ex.Message);
                    return;
                }
                // Exceptions from the subclass become one error message, and the using block still
                // disposes the wrapper.
                try { SolveWithCdb(DA, cdb); }
                catch (Exception ex)
                { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message); }
            }
        }
    }
}
