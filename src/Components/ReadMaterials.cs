/*
 * Collects every material number stored in the CDB and reads all raw records under each number. It
 * picks out a header record and a property record by the integer in their first four bytes. Values
 * are decoded straight from byte offsets in a shared buffer. Each material gets one row across
 * twelve parallel output lists, with zeros and an empty title where a record was not found. If no
 * material numbers exist, only a warning is raised and no output is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using Grasshopper.Kernel;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    /// <summary>Material definitions and their properties (E, ν, G, γ, α, γM, strength).</summary>
    public class ReadMaterials : AlnovioCdbComponent
    {
        public ReadMaterials() : base("Read Materials", "Mat",
            "Read material definitions + properties (E, ν, G, γ, α, γM, strength) from a SOFiSTiK CDB.",
            SubCategories.Model) { }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-100000000001");
        protected override Color IconColor => Color.FromArgb(59, 130, 246);

        /// <summary>
        /// Reads a 4-byte int at byte offset o in the platform's byte order.
        /// </summary>
        private static int I(byte[] b, int o) => BitConverter.ToInt32(b, o);
        private static float F(byte[] b, int o) => BitConverter.ToSingle(b, o);
        /// <summary>
        /// Decodes up to the given number of packed ints, starting at offset o and taking the low
        /// byte first. It stops at a zero byte and keeps only printable ASCII from 32 to 126. The
        /// bound check stops before any int that would run past the buffer.
        /// </summary>
        private static string Txt(byte[] b, int o, int words)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < words && o + i * 4 + 4 <= b.Length; i++)
            {
                int w = I(b, o + i * 4);
                for (int j = 0; j < 4; j++)
                {
                    var c = (char)((w >> (j * 8)) & 0xFF);
                    if (c == 0) return sb.ToString().Trim();
                    if (c >= 32 && c < 127) sb.Append(c);
                }
            }
            return sb.ToString().Trim();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Numbers", "Nr", "Material numbers", GH_ParamAccess.list);
            pManager.AddTextParameter("Titles", "Title", "Material designations", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Types", "Type", "Material type code", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Class", "Cls", "Material classification", GH_ParamAccess.list);
            pManager.AddNumberParameter("E", "E", "Elasticity modulus", GH_ParamAccess.list);
            pManager.AddNumberParameter("Poisson", "ν", "Poisson's ratio", GH_ParamAccess.list);
            pManager.AddNumberParameter("G", "G", "Shear modulus", GH_ParamAccess.list);
            pManager.AddNumberParameter("Weight", "γ", "Nominal weight (unit weight)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Alpha", "αT", "Thermal expansion coefficient", GH_ParamAccess.list);
            pManager.AddNumberParameter("Safety", "γM", "Material safety factor", GH_ParamAccess.list);
            pManager.AddNumberParameter("Strength", "f", "Effective strength (fc / fy)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Strength k", "fk", "Nominal / characteristic strength (fck / ft)", GH_ParamAccess.list);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            var nrs = new List<int>();
            var titles = new List<string>();
            var types = new List<int>();
            var klass = new List<int>();
            var E = new List<double>();
            var nu = new List<double>();
            var G = new List<double>();
            var gam = new List<double>();
            var alpha = new List<double>();
            var safe = new List<double>();
            var fm = new List<double>();
            var fk = new List<double>();

            // All material numbers present (kwh=1)
            var nums = cdb.EnumerateKeys().Where(k => k.kwh == CdbRecords.KwhMaterials && k.no > 0).Select(k => k.no)
                          .OrderBy(x => x).ToList();

            // One buffer is reused for every record, so each value must be read out before the
            // next GetRaw call overwrites it.
            var buf = new byte[8192];
            foreach (var nr in nums)
            {
                string title = ""; int mtyp = 0, cls = 0;
                double modulus = 0, poisson = 0, shear = 0, weight = 0, thermal = 0, safety = 0, strength = 0, strengthK = 0;
                int len;
                // GetRaw is called repeatedly for the same key until it returns nonzero, so every
                // record under this material is visited. A later record of the same kind
                // overwrites values taken from an earlier one.
                while (cdb.GetRaw(CdbRecords.KwhMaterials, nr, buf, out len, 1) == 0)
                {
                    int kind = I(buf, 0);
                    // The header needs at least 12 bytes to read type and class; the title is cut
                    // off at the end of the record.
                    if (kind == 0 && len >= 12)
                    {
                        mtyp = I(buf, 4);
                        cls  = I(buf, 8);
                        // The title word count follows the record length. A length of 40 leaves 28
                        // bytes after offset 12, so (40 - 12) / 4 = 7 words, capped at 17.
                        title = Txt(buf, 12, Math.Min(17, (len - 12) / 4));
                    }
                    else if (kind == 1) // properties
                    {
                        // The last value read is the float at offset 64, which spans bytes 64 to
                        // 67, so 68 is the smallest length that holds all the values. Shorter
                        // property records are ignored.
                        if (len >= 68)
                        {
                            modulus   = F(buf, 12);
                            poisson   = F(buf, 16);
                            shear     = F(buf, 20);
                            weight    = F(buf, 28);
                            thermal   = F(buf, 36);
                            safety    = F(buf, 56);
                            strength  = F(buf, 60);
                            strengthK = F(buf, 64);
                        }
                    }
                }
                // Every number from nums adds a row here, even when no record could be read for
                // it.
                nrs.Add(nr); titles.Add(title); types.Add(mtyp); klass.Add(cls);
                E.Add(modulus); nu.Add(poisson); G.Add(shear); gam.Add(weight); alpha.Add(thermal);
                safe.Add(safety); fm.Add(strength); fk.Add(strengthK);
            }

            if (nrs.Count == 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No materials (kwh=1) found."); return; }

            DA.SetDataList(0, nrs); DA.SetDataList(1, titles); DA.SetDataList(2, types); DA.SetDataList(3, klass);
            DA.SetDataList(4, E); DA.SetDataList(5, nu); DA.SetDataList(6, G); DA.SetDataList(7, gam); DA.SetDataList(8, alpha);
            DA.SetDataList(9, safe); DA.SetDataList(10, fm); DA.SetDataList(11, fk);
            Message = $"{nrs.Count} materials";
        }
    }
}
