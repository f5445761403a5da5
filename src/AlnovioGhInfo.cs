/*
 * Supplies the Grasshopper plugin metadata: fixed name, description, id, icon and author fields,
 * plus a version string derived from the compiled assembly's version number.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH
{
    public class AlnovioGhInfo : GH_AssemblyInfo
    {
        public override string Name => "AlnoVio";
        public override string Description => "Read structural results from SOFiSTiK CDB databases in Grasshopper.";
        public override Guid Id => new Guid("A1B2C3D4-E5F6-7890-ABCD-EF1234567890");
        public override Bitmap Icon => IconHelper.Get("AlnoVio", Color.FromArgb(30, 64, 175));
        public override string AuthorName => "Northwind Structures";
        public override string AuthorContact => "contact@northwind.example";
        public override string Version => VersionString;
        public static string VersionString
        {
            get
            {
                Version v = typeof(AlnovioGhInfo).Assembly.GetName().Version;
                if (v == null) return "0.0";
                return v.Build > 0 ? v.Major + "." + v.Minor + "." + v.Build
                     : v.Major + "." + v.Minor;
            }
        }
    }
}
