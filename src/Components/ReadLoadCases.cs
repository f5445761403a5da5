/*
 * Probes every load case number from 1 to 9999 in the CDB. For each one whose control record reads
 * successfully, it lists the number, the raw Kind value and the decoded title. The three outputs
 * are parallel lists in ascending load case order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;
using static ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    /// <summary>Reads load case control records (RecKind = CLoadCaseCtrl, kwh=12).</summary>
    public class ReadLoadCases : AlnovioCdbComponent
    {
        public ReadLoadCases() : base("Read Load Cases", "LC",
            "Read load case information from a SOFiSTiK CDB file.", SubCategories.Results) { }

        public override Guid ComponentGuid => new Guid("F1A2B3C4-D5E6-7890-ABCD-444444444444");
        protected override Color IconColor => Color.FromArgb(245, 158, 11);

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Numbers", "Nr", "Load case numbers", GH_ParamAccess.list);
            pManager.AddTextParameter("Titles", "Title", "Load case designations", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Types", "Type", "Load case type (m_kind)", GH_ParamAccess.list);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            var nrList = new List<int>();
            var titleList = new List<string>();
            var typeList = new List<int>();

            for (int nr = 1; nr <= 9999; nr++)
            {
                CLoadCaseCtrl rec = default;
                // A nonzero return means no usable record for this number, so it is left out of
                // all three lists.
                if (cdb.Get(KwhLoadCaseCtrl, nr, ref rec, 1) != 0) continue;
                nrList.Add(nr);
                typeList.Add(rec.Kind);
                // Rtex is read as 17 ints, which gives at most 68 characters before trimming.
                unsafe { titleList.Add(DecodeText(rec.Rtex, 17)); }
            }

            DA.SetDataList(0, nrList);
            DA.SetDataList(1, titleList);
            DA.SetDataList(2, typeList);
            Message = $"{nrList.Count} load cases";
        }

        /// <summary>Decodes a fixed int buffer of packed characters to text.</summary>
        private static unsafe string DecodeText(int* data, int count)
        {
            // Reserves room for four characters per int, the most the loop can append.
            var sb = new System.Text.StringBuilder(count * 4);
            for (int i = 0; i < count; i++)
            {
                int w = data[i];
                for (int b = 0; b < 4; b++)
                {
                    // Bytes are taken from the lowest upward, so the int 0x00434241 yields "ABC"
                    // and its zero byte ends the text. Each byte is cast straight to a char.
                    byte c = (byte)((w >> (b * 8)) & 0xFF);
                    if (c == 0) return sb.ToString().Trim();
                    sb.Append((char)c);
                }
            }
            return sb.ToString().Trim();
        }
    }
}
