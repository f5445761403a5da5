/*
 * Turns per-load-case result records from an open CdbWrapper into dictionaries keyed by node or
 * element number. Each reader skips records whose number is zero or negative. Beam readers keep
 * the value of largest magnitude when an element has several records, while node and quad readers
 * let a later record overwrite an earlier one. Integer component codes choose the returned field,
 * falling back to a default on unknown codes. Quad stresses can be read raw or derived from forces
 * and a plate thickness, both through the same component switch.
 */
using System.Collections.Generic;

namespace ALNOVIO.GH.Core
{
    /// <summary>
    /// Reads analysis results from an open CDB: node displacements and reactions, beam and quad
    /// forces and stresses.
    /// </summary>
    public static class SectionResultReader
    {
        public struct NodeDisp
        {
            /// <summary>
            /// U fields hold translations and R fields rotations; Magnitude uses only the
            /// translations.
            /// </summary>
            public double Ux, Uy, Uz;
            public double Rx, Ry, Rz;
            /// <summary>Support reaction: force / moment.</summary>
            public double Px, Py, Pz;
            public double Mx, My, Mz;
            /// <summary>
            /// Example: Ux=3, Uy=4, Uz=0 gives a magnitude of 5.
            /// </summary>
            public double Magnitude => System.Math.Sqrt(Ux * Ux + Uy * Uy + Uz * Uz);
            public double ReactionForce => System.Math.Sqrt(Px * Px + Py * Py + Pz * Pz);
            public double ReactionMoment => System.Math.Sqrt(Mx * Mx + My * My + Mz * Mz);
        }

        /// <summary>Node displacements and support reactions for load case lc.</summary>
        public static Dictionary<int, NodeDisp> ReadDisplacements(CdbWrapper cdb, int lc)
        {
            var result = new Dictionary<int, NodeDisp>();
            foreach (var d in cdb.ReadAll<CdbRecords.CNodeDisplacement>(CdbRecords.KwhDisplacements, lc))
            {
                // A node that appears more than once keeps its last record.
                if (d.Nr <= 0) continue;
                result[d.Nr] = new NodeDisp
                {
                    Ux = d.Ux, Uy = d.Uy, Uz = d.Uz,
                    Rx = d.Urx, Ry = d.Ury, Rz = d.Urz,
                    Px = d.Px, Py = d.Py, Pz = d.Pz,
                    Mx = d.Mx, My = d.My, Mz = d.Mz,
                };
            }
            return result;
        }

        /// <summary>Beam forces (the largest by magnitude among the beam's records).</summary>
        public static Dictionary<int, double> ReadBeamForces(CdbWrapper cdb, int lc, int component)
        {
            var result = new Dictionary<int, double>();
            foreach (var f in cdb.ReadAll<CdbRecords.CBeamForce>(CdbRecords.KwhBeamForces, lc))
            {
                if (f.Nr <= 0) continue;
                double v = ForceComponent(f, component);
                // Comparison is by absolute value but the sign is kept; records of -8 and 5 for
                // one beam store -8.
                if (!result.TryGetValue(f.Nr, out var cur) || System.Math.Abs(v) > System.Math.Abs(cur))
                    result[f.Nr] = v;
            }
            return result;
        }

        /// <summary>
        /// Codes 0 to 5 select a field; any other code falls back to My.
        /// </summary>
        private static double ForceComponent(CdbRecords.CBeamForce f, int c)
        {
            switch (c)
            {
                case 0: return f.N;
                case 1: return f.Vy;
                case 2: return f.Vz;
                case 3: return f.Mt;
                case 4: return f.My;
                case 5: return f.Mz;
                default: return f.My;
            }
        }

        /// <summary>Beam stresses (the largest by magnitude among the beam's records).</summary>
        public static Dictionary<int, double> ReadBeamStress(CdbWrapper cdb, int lc, int component)
        {
            var result = new Dictionary<int, double>();
            foreach (var s in cdb.ReadAll<CdbRecords.CBeamStress>(CdbRecords.KwhBeamStress, lc))
            {
                if (s.Nr <= 0) continue;
                double v = StressComponent(s, component);
                if (!result.TryGetValue(s.Nr, out var cur) || System.Math.Abs(v) > System.Math.Abs(cur))
                    result[s.Nr] = v;
            }
            return result;
        }

        /// <summary>The chosen quad force component.</summary>
        public static Dictionary<int, double> ReadQuadForces(CdbWrapper cdb, int lc, int component)
        {
            var result = new Dictionary<int, double>();
            foreach (var f in cdb.ReadAll<CdbRecords.CQuadForce>(CdbRecords.KwhQuadForces, lc))
            {
                if (f.Nr <= 0) continue;
                result[f.Nr] = QuadComponent(f, component);
            }
            return result;
        }

        /// <summary>
        /// Codes 0 to 7 select a field; any other code falls back to Mxx.
        /// </summary>
        private static double QuadComponent(CdbRecords.CQuadForce f, int c)
        {
            switch (c)
            {
                case 0: return f.Mxx;
                case 1: return f.Myy;
                case 2: return f.Mxy;
                case 3: return f.Vx;
                case 4: return f.Vy;
                case 5: return f.Nx;
                case 6: return f.Ny;
                case 7: return f.Nxy;
                default: return f.Mxx;
            }
        }

        /// <summary>Quad stresses from the raw 220 records (each value divided by 1000).</summary>
        public static Dictionary<int, double> ReadQuadStress(CdbWrapper cdb, int lc, int component)
        {
            var result = new Dictionary<int, double>();
            // Each GetRaw call fills this buffer with one record of length rl, and reading stops
            // at the first nonzero return code.
            var raw = new byte[4096];
            while (true)
            {
                if (cdb.GetRaw(CdbRecords.KwhQuadStress, lc, raw, out int rl, 1) != 0) break;
                // A record needs 20 bytes: an int number followed by four single-precision floats.
                if (rl < 20) continue;
                // BitConverter reads in the machine's byte order.
                int nr = System.BitConverter.ToInt32(raw, 0);
                if (nr <= 0) continue;
                double sx = System.BitConverter.ToSingle(raw, 4);
                double sy = System.BitConverter.ToSingle(raw, 8);
                double tx = System.BitConverter.ToSingle(raw, 12);
                double sz = System.BitConverter.ToSingle(raw, 16);
                // The division is applied after the component is chosen, so principal and
                // equivalent values are scaled too.
                result[nr] = QuadStressComponent(sx, sy, tx, sz, component) / 1000.0;
            }
            return result;
        }

        /// <summary>
        /// Quad moments and membrane forces (Mxx, Myy, Mxy, Nx, Ny, Nxy).
        /// </summary>
        public static Dictionary<int, (double Mxx, double Myy, double Mxy, double Nx, double Ny, double Nxy)> ReadQuadForcesAll(CdbWrapper cdb, int lc)
        {
            var result = new Dictionary<int, (double, double, double, double, double, double)>();
            foreach (var f in cdb.ReadAll<CdbRecords.CQuadForce>(CdbRecords.KwhQuadForces, lc))
            {
                if (f.Nr <= 0) continue;
                result[f.Nr] = (f.Mxx, f.Myy, f.Mxy, f.Nx, f.Ny, f.Nxy);
            }
            return result;
        }

        /// <summary>
        /// Stress from the forces and thickness t: sigma = (N/t ± M*6/t²)/1000.
        /// Fibres: 0 = bottom, 1 = top, 2 = mid.
        /// </summary>
        public static double DerivedQuadStress((double M_a, double M_b, double M_ab, double N_a, double N_b, double N_ab) f,
                                               double t, int component, int fibre)
        {
            // Thickness below 1e-6 returns 0 rather than dividing by a near-zero value.
            if (t < 1e-6) return 0;
            double aN = 1.0 / t;
            double m = 6.0 / (t * t);
            // Fibre 0 subtracts the bending term, fibre 2 drops it, and any other value adds it as
            // for the top.
            double e = fibre == 2 ? 0 : (fibre == 0 ? -1.0 : 1.0);
            // Example: N_a=100, M_a=10, t=0.2 gives aN=5 and m=150. The top fibre is then
            // (500+1500)/1000=2.0, the bottom -1.0 and the mid 0.5.
            double sx = (f.N_a * aN + e * f.M_a * m) / 1000.0;
            double sy = (f.N_b * aN + e * f.M_b * m) / 1000.0;
            double tx = (f.N_ab * aN + e * f.M_ab * m) / 1000.0;
            // sz is passed as 0, so component 3 always returns 0 for derived stresses.
            return QuadStressComponent(sx, sy, tx, 0, component);
        }

        /// <summary>
        /// Codes 4 and 5 are the larger and smaller in-plane principal stresses (Mohr circle), and
        /// 6 is the plane-stress von Mises value. Example: sx=3, sy=-1, txy=0 gives centre 1 and
        /// radius 2, so 3 and -1. Von Mises is then sqrt(9+3+1), about 3.61.
        /// </summary>
        private static double QuadStressComponent(double sx, double sy, double txy, double sz, int c)
        {
            switch (c)
            {
                case 0: return sx;
                case 1: return sy;
                case 2: return txy;
                case 3: return sz;
                case 4: return (sx + sy) * 0.5 + System.Math.Sqrt((sx - sy) * 0.5 * ((sx - sy) * 0.5) + txy * txy);
                case 5: return (sx + sy) * 0.5 - System.Math.Sqrt((sx - sy) * 0.5 * ((sx - sy) * 0.5) + txy * txy);
                case 6: return System.Math.Sqrt(sx * sx - sx * sy + sy * sy + 3.0 * txy * txy);
                default: return sx;
            }
        }

        /// <summary>
        /// Only codes 6 to 13 are mapped; codes 0 to 5, like any other unmapped code, return Sigv.
        /// </summary>
        private static double StressComponent(CdbRecords.CBeamStress s, int c)
        {
            switch (c)
            {
                case 6: return s.Sigc;
                case 7: return s.Sigt;
                case 8: return s.Tau;
                case 9: return s.Sigv;
                case 10: return s.Si;
                case 11: return s.Sii;
                case 12: return s.Sigo;
                case 13: return s.Sigu;
                default: return s.Sigv;
            }
        }
    }
}
