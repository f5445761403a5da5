using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ALNOVIO.GH.Core
{
    /// <summary>
    /// TENDONS (KWH 44) with the prestress factor along the tendon, read through the
    /// CdbWrapper. Records per tendon, by type (word 0):
    ///   5  definition: duct geometry id at word 5, scheme at word 6, material at word 7,
    ///      number of tendons/strands at word 8, char[17] name at byte 76
    ///   7  geometry id of the TENDON axis in KWH 3 at word 1
    ///   8  (station, factor) pair, one per prestress step
    ///
    /// Geometry KWH 3:
    ///   type 190: word[1] = degree, doubles from byte 8 = NURBS knot vector
    ///   type 191: weighted control point: W, X, Y, Z as doubles from byte 8
    /// </summary>
    public static class TendonReader
    {
        static int I(byte[] b, int o) => BitConverter.ToInt32(b, o);
        static float F(byte[] b, int o) => BitConverter.ToSingle(b, o);
        static double D(byte[] b, int o) => BitConverter.ToDouble(b, o);

        static string Txt(byte[] b, int o, int words)
        {
            var sb = new System.Text.StringBuilder();
            for (int k = 0; k < words && o + k * 4 + 4 <= b.Length; k++)
            {
                int v = I(b, o + k * 4);
                for (int c = 0; c < 4; c++)
                {
                    char ch = (char)((v >> (c * 8)) & 0xFF);
                    if (ch >= 32 && ch < 127) sb.Append(ch);
                }
            }
            return sb.ToString().Trim();
        }

        public sealed class TendonRec
        {
            /// <summary>
            /// TndGeo and DucGeo stay 0 when no type 7 or type 5 record was seen; 0 means no
            /// geometry.
            /// </summary>
            public int Nr, Nten, TndGeo, DucGeo, Scheme, Mat;
            public string Name = "";
            public readonly List<double> Station = new List<double>();
            public readonly List<double> Factor = new List<double>();
            /// <summary>
            /// Starts inverted so the first factor sets both bounds; still inverted after reading
            /// means no factor steps.
            /// </summary>
            public double MinFactor = double.MaxValue, MaxFactor = double.MinValue;
        }

        public static List<TendonRec> Read(CdbWrapper cdb)
        {
            // Unlike the other readers, non-positive key numbers are not filtered out here.
            var keys = cdb.EnumerateKeys().Where(k => k.kwh == CdbRecords.KwhTendons).Select(k => k.no).ToList();
            var result = new List<TendonRec>(keys.Count);
            var buf = new byte[262144];
            foreach (int nr in keys)
            {
                var rec = new TendonRec { Nr = nr };
                while (cdb.GetRaw(CdbRecords.KwhTendons, nr, buf, out int len, 1) == 0)
                {
                    // Too short to hold a type word plus one value; such records are skipped but
                    // the loop keeps draining the key.
                    if (len < 8) continue;
                    switch (I(buf, 0))
                    {
                        case 5:                                  // definition
                            if (len >= 36)
                            {
                                rec.DucGeo = I(buf, 20);
                                rec.Scheme = I(buf, 24);
                                rec.Mat    = I(buf, 28);
                                rec.Nten   = I(buf, 32);
                            }
                            // 144 bytes covers the full 17-word name at byte 76 (76 + 68).
                            if (len >= 144) rec.Name = Txt(buf, 76, 17);
                            break;
                        case 7:                                  // axis geometry
                            if (len >= 8) rec.TndGeo = I(buf, 4);
                            break;
                        case 8:                                  // factor step
                            if (len >= 12)
                            {
                                // Station and factor are stored as 32-bit floats and widened to
                                // double.
                                double stn = F(buf, 4), fac = F(buf, 8);
                                rec.Station.Add(stn);
                                rec.Factor.Add(fac);
                                if (fac < rec.MinFactor) rec.MinFactor = fac;
                                if (fac > rec.MaxFactor) rec.MaxFactor = fac;
                            }
                            break;
                    }
                }
                // No factor steps found: defaults to a 0..1 range so colour scaling downstream
                // never divides by an empty range.
                if (rec.MinFactor > rec.MaxFactor) { rec.MinFactor = 0; rec.MaxFactor = 1; }
                // Tendons with neither an axis nor a duct geometry are dropped.
                if (rec.TndGeo != 0 || rec.DucGeo != 0) result.Add(rec);
            }
            return result;
        }

        /// <summary>
        /// Builds a NURBS curve from a KWH 3 geometry record: header (190, word[1] = degree,
        /// doubles from byte 8 = knots) followed by weighted control points (191).
        /// </summary>
        public static NurbsCurve BuildCurve(CdbWrapper cdb, int geomId)
        {
            // Id 0 means no geometry reference and returns no curve.
            if (geomId == 0) return null;
            int degree = -1;
            double[] knots = null;
            var pts = new List<Point4d>();
            var buf = new byte[262144];
            while (true)
            {
                // Reads until the key is exhausted; a KWH 3 key may hold one header and many
                // control point records.
                if (cdb.GetRaw(CdbRecords.KwhGeometry, geomId, buf, out int len, 1) != 0) break;
                if (len < 8) continue;
                int kind = I(buf, 0);
                if (kind == 190) // NURBS header: word[1] = degree, doubles from byte 8 = knot vector
                {
                    degree = I(buf, 4);
                    // Every double after the 8-byte header is a knot; e.g. len 72 gives 8 knots.
                    int nk = (len - 8) / 8;
                    knots = new double[nk];
                    for (int k = 0; k < nk; k++) knots[k] = D(buf, 8 + k * 8);
                }
                else if (kind == 191 && len >= 40) // weighted control point: W(8), X(16), Y(24), Z(32)
                {
                    double w = D(buf, 8);
                    // Non-positive weights are replaced by 1 so the rational curve stays valid.
                    if (w <= 0) w = 1;
                    pts.Add(new Point4d(D(buf, 16), D(buf, 24), D(buf, 32), w));
                }
            }
            // A curve needs at least degree + 1 control points; otherwise no curve.
            if (degree < 1 || pts.Count < degree + 1) return null;
            var crv = new NurbsCurve(3, true, degree + 1, pts.Count);
            for (int k = 0; k < pts.Count; k++) crv.Points.SetPoint(k, pts[k].X, pts[k].Y, pts[k].Z, pts[k].W);
            // Rhino stores count + degree - 1 knots, without the two outer superfluous ones; e.g.
            // 4 points at degree 3 need 6 knots. A stored full vector (count + degree + 1, the 8
            // knots above) starts with a superfluous knot, which is skipped.
            int knotCount = pts.Count + degree - 1;
            if (knots != null && knots.Length >= knotCount)
            {
                int off = knots.Length >= knotCount + 2 ? 1 : 0;
                for (int k = 0; k < knotCount; k++) crv.Knots[k] = knots[k + off];
            }
            else crv.Knots.CreateUniformKnots(1.0);
            // Inconsistent knots make the curve invalid, and the caller then gets null rather than
            // a broken curve.
            return crv.IsValid ? crv : null;
        }
    }
}
