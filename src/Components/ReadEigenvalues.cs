/*
 * Scans load case numbers 1 to 9999 in the CDB. For each key whose record, read as CLcEige, has
 * Kind 4, it collects the mode number, circular frequency, derived frequency and period, modal
 * mass and decoded title. The seven output lists are filled in step, so index i in each refers to
 * the same load case.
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
    /// <summary>
    /// Reads eigenvalue results (RecKind = CLcEige) per load case:
    /// natural frequencies, circular frequencies, periods, modal mass and mode title.
    /// </summary>
    public class ReadEigenvalues : AlnovioCdbComponent
    {
        public ReadEigenvalues() : base("Read Eigenvalues", "Eigen",
            "Read eigenvalue results (natural frequencies, mode shapes) from a SOFiSTiK CDB file.", SubCategories.Results) { }

        public override Guid ComponentGuid => new Guid("A1B2C3D4-E5F6-7890-ABCD-200000000002");
        protected override Color IconColor => Color.FromArgb(245, 158, 11);

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("LC", "LC", "Load case numbers of eigenmodes", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Mode", "Mode", "Mode numbers", GH_ParamAccess.list);
            pManager.AddNumberParameter("Frequency", "f", "Natural frequency [Hz]", GH_ParamAccess.list);
            pManager.AddNumberParameter("Omega", "w", "Circular frequency [rad/s]", GH_ParamAccess.list);
            pManager.AddNumberParameter("Period", "T", "Period [s]", GH_ParamAccess.list);
            pManager.AddNumberParameter("ModalMass", "Mk", "Generalised modal mass [t]", GH_ParamAccess.list);
            pManager.AddTextParameter("Title", "Title", "Mode description", GH_ParamAccess.list);
        }

        protected override void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            var lcs = new List<int>();
            var modes = new List<int>();
            var freq = new List<double>();
            var omega = new List<double>();
            var period = new List<double>();
            var mass = new List<double>();
            var titles = new List<string>();

            // Every number in the range is probed one by one. A nonzero return from Get simply
            // moves on to the next number.
            for (int lc = 1; lc <= 9999; lc++)
            {
                CLcEige e = default;
                // Records of any other Kind are skipped, so only load cases that pass this check
                // produce output rows.
                if (cdb.Get(KwhLoadCaseCtrl, lc, ref e, 1) != 0 || e.Kind != 4) continue;

                lcs.Add(lc);
                modes.Add(e.NrMode);
                omega.Add(e.Omega);
                // f = ω / 2π. For example, ω = 6.2832 rad/s gives f ≈ 1.0 Hz and a period of about
                // 1.0 s.
                double f = e.Omega / (2.0 * Math.PI);
                freq.Add(f);
                // A frequency at or below 1e-10, including zero or a negative value, reports a
                // period of 0 instead of dividing by it.
                period.Add(f > 1e-10 ? 1.0 / f : 0.0);
                mass.Add(e.Mk);
                unsafe { titles.Add(DecodeText(e.Rtex, 17)); }
            }

            DA.SetDataList(0, lcs);
            DA.SetDataList(1, modes);
            DA.SetDataList(2, freq);
            DA.SetDataList(3, omega);
            DA.SetDataList(4, period);
            DA.SetDataList(5, mass);
            DA.SetDataList(6, titles);
            Message = $"{lcs.Count} modes";
        }

        /// <summary>
        /// Unpacks count ints of four characters each, taking the low byte first. Decoding stops at
        /// the first zero byte, and the result is trimmed of surrounding whitespace.
        /// </summary>
        private static unsafe string DecodeText(int* data, int count)
        {
            var sb = new System.Text.StringBuilder(count * 4);
            for (int i = 0; i < count; i++)
            {
                int d = data[i];
                for (int b = 0; b < 4; b++)
                {
                    byte c = (byte)((d >> (b * 8)) & 0xFF);
                    if (c == 0) return sb.ToString().Trim();
                    sb.Append((char)c);
                }
            }
            return sb.ToString().Trim();
        }
    }
}
