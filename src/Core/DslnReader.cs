using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ALNOVIO.GH.Core
{
    /// <summary>
    /// Design elements (DSLN, KWH 35).
    ///
    /// KWL 0 holds the definitions, records by type (word 0):
    ///   0  element: number at word 1, type at word 2, cross-section id at word 3 (0 =
    ///      integration line), geometry id at word 4 (an axis in KWH 3), char[17] name at byte 20
    ///   1  section station: element number at word 1, then floats station, width, depth
    /// KWL = load case holds the forces of that case:
    ///   2  force station: element number at word 1, then floats X, N, Vy, Vz, Mt, My, Mz
    /// Stations lie along the element's curve by their value over the last station's value.
    /// </summary>
    public static class DslnReader
    {
        const int KwhDsln = 35;

        public struct ForcePt
        {
            public double X, N, Vy, Vz, Mt, My, Mz;
        }

        public struct Sect
        {
            public double X, Width, Depth;
            /// <summary>Section centre on the curve, and its across (Y) and up (Z) directions.</summary>
            public Point3d Origin;
            public Vector3d YAxis, ZAxis;
        }

        public sealed class Dsln
        {
            public int Nr, Type, Ncs;
            public string Name = "";
            public Curve Curve;
            public List<ForcePt> Forces = new List<ForcePt>();
            public List<Sect> Sections = new List<Sect>();
        }

        static int I(byte[] b, int o) => BitConverter.ToInt32(b, o);
        static float F(byte[] b, int o) => BitConverter.ToSingle(b, o);

        /// <summary>Every design element with its curve and section stations, by number.</summary>
        public static List<Dsln> ReadDefs(CdbWrapper cdb)
        {
            var defs = new List<Dsln>();
            var byNr = new Dictionary<int, Dsln>();
            var geo = new Dictionary<Dsln, int>();
            var buf = new byte[4096];
            while (cdb.GetRaw(KwhDsln, 0, buf, out int len, 1) == 0)
            {
                if (len < 8) continue;
                int nr = I(buf, 4);
                if (I(buf, 0) == 0 && len >= 20 && nr > 0)
                {
                    var d = new Dsln { Nr = nr, Type = I(buf, 8), Ncs = I(buf, 12), Name = StructuralReader.Txt(buf, 20, Math.Min(17, (len - 20) / 4)) };
                    geo[d] = I(buf, 16);
                    defs.Add(d);
                    byNr[nr] = d;
                }
                else if (I(buf, 0) == 1 && len >= 20 && byNr.TryGetValue(nr, out var owner))
                    owner.Sections.Add(new Sect { X = F(buf, 8), Width = F(buf, 12), Depth = F(buf, 16) });
            }
            foreach (var d in defs)
            {
                d.Curve = AxisReader.CurveById(cdb, geo[d]);
                if (d.Curve == null || d.Sections.Count == 0) continue;
                double last = d.Sections.Max(x => x.X);
                d.Sections = d.Sections.Select(s => Place(d.Curve, s, last)).ToList();
            }
            return defs.OrderBy(d => d.Nr).ToList();
        }

        static Sect Place(Curve c, Sect s, double last)
        {
            double t = last > 1e-9 ? Math.Max(0.0, Math.Min(1.0, s.X / last)) : 0.0;
            if (!c.NormalizedLengthParameter(t, out double p)) p = c.Domain.ParameterAt(t);
            Vector3d tan = c.TangentAt(p);
            tan.Unitize();
            Vector3d y = Vector3d.CrossProduct(Vector3d.ZAxis, tan);
            if (y.Length < 1e-6) y = Vector3d.YAxis;
            y.Unitize();
            Vector3d z = Vector3d.CrossProduct(tan, y);
            z.Unitize();
            s.Origin = c.PointAt(p);
            s.YAxis = y;
            s.ZAxis = z;
            return s;
        }

        /// <summary>Fills each element's force stations for load case lc, in place.</summary>
        public static void ReadForces(CdbWrapper cdb, int lc, List<Dsln> defs)
        {
            var byNr = new Dictionary<int, Dsln>();
            foreach (var d in defs) { d.Forces.Clear(); byNr[d.Nr] = d; }
            var buf = new byte[256];
            while (cdb.GetRaw(KwhDsln, lc, buf, out int len, 1) == 0)
            {
                if (len < 36 || I(buf, 0) != 2 || !byNr.TryGetValue(I(buf, 4), out var d)) continue;
                d.Forces.Add(new ForcePt
                {
                    X = F(buf, 8), N = F(buf, 12), Vy = F(buf, 16), Vz = F(buf, 20),
                    Mt = F(buf, 24), My = F(buf, 28), Mz = F(buf, 32)
                });
            }
        }

        /// <summary>Force component 0..5: N, Vy, Vz, Mt, My, Mz.</summary>
        public static double Component(ForcePt f, int c)
        {
            switch (c)
            {
                case 1: return f.Vy;
                case 2: return f.Vz;
                case 3: return f.Mt;
                case 4: return f.My;
                case 5: return f.Mz;
                default: return f.N;
            }
        }

        /// <summary>The four corners of a station's section box, in loop order.</summary>
        public static Point3d[] Corners(Sect s)
        {
            Vector3d y = s.YAxis * (s.Width / 2), z = s.ZAxis * (s.Depth / 2);
            return new[] { s.Origin - y - z, s.Origin + y - z, s.Origin + y + z, s.Origin - y + z };
        }
    }
}
