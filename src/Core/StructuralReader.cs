using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ALNOVIO.GH.Core
{
    /// <summary>
    /// Structural LINES (KWH 31) and POINTS (KWH 30) for the structure background.
    /// Read directly from the CDB through CdbWrapper. Lines without a usable
    /// geometry reference are drawn as straight chords between their end points.
    ///
    /// Line record KWH 31 (type 0): p0node at word 1, p1node at word 2, char[17] name at byte 88.
    /// A record with a negative type is the line geometry reference and indexes KWH 3.
    /// Point record KWH 30 (type 0): X,Y,Z at words 2-4, char[17] name at byte 76.
    /// </summary>
    public static class StructuralReader
    {
        public sealed class StructPoint
        {
            public int Nr;
            public Point3d Pos;
            public string Name = "";
        }

        public sealed class StructLine
        {
            public int Nr;
            public string Name = "";
            public int P0, P1;         // point node numbers
            public Curve Curve;        // line centreline
        }

        /// <summary>
        /// Reads little-endian 32-bit words at a byte offset; the offset must leave four bytes
        /// inside the buffer or BitConverter throws.
        /// </summary>
        private static int I(byte[] b, int o) => BitConverter.ToInt32(b, o);
        private static float F(byte[] b, int o) => BitConverter.ToSingle(b, o);

        /// <summary>
        /// Unpacks characters stored four per 32-bit word, lowest byte first, and keeps only
        /// printable ASCII (32 to 126), so padding and NULs vanish.
        /// </summary>
        internal static string Txt(byte[] b, int o, int words)
        {
            var sb = new System.Text.StringBuilder();
            // Stops at the buffer end instead of throwing, so a short record yields a truncated
            // name rather than an exception.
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

        public static Dictionary<int, StructPoint> ReadPoints(CdbWrapper cdb)
        {
            // Only positive record numbers are points; the list keeps enumeration order, which
            // does not matter since results go into a dictionary.
            var keys = cdb.EnumerateKeys().Where(k => k.kwh == CdbRecords.KwhStructPoints && k.no > 0).Select(k => k.no).ToList();
            var dict = new Dictionary<int, StructPoint>(keys.Count);
            var buf = new byte[8192];
            foreach (int nr in keys)
            {
                // Each call returns the next record under the key; a nonzero status ends the key,
                // so the loop must drain or break before the next key is read.
                while (cdb.GetRaw(CdbRecords.KwhStructPoints, nr, buf, out int len, 1) == 0)
                {
                    // The length check covers the three floats at bytes 8 to 19; the name at byte
                    // 76 is read only as far as the record goes, so a shorter record gives "" or a
                    // partial name rather than bytes left in the buffer by an earlier record.
                    if (I(buf, 0) == 0 && len >= 20)   // type==0: point record
                    {
                        dict[nr] = new StructPoint
                        {
                            Nr = nr,
                            Pos = new Point3d(F(buf, 8), F(buf, 12), F(buf, 16)),  // X/Y/Z at words 2-4
                            Name = Txt(buf, 76, Math.Max(0, Math.Min(17, (len - 76) / 4))),
                        };
                        // Breaking leaves any later records of this key unread; the next GetRaw
                        // call uses a different key.
                        break;
                    }
                }
            }
            return dict;
        }

        public static List<StructLine> ReadLines(CdbWrapper cdb, Dictionary<int, StructPoint> points)
        {
            // Sorted by number so the returned list has a stable order for display and matching.
            var keys = cdb.EnumerateKeys().Where(k => k.kwh == CdbRecords.KwhStructLines && k.no > 0).Select(k => k.no).OrderBy(x => x).ToList();
            var lines = new List<StructLine>();
            var buf = new byte[32768];
            foreach (int nr in keys)
            {
                int p0 = 0, p1 = 0, geoRef = 0;
                string name = ""; bool ok = false;
                // Unlike points, all records are drained, because the geometry reference may
                // follow the line record.
                while (cdb.GetRaw(CdbRecords.KwhStructLines, nr, buf, out int len, 1) == 0)
                {
                    int t = I(buf, 0);
                    // 92 bytes is the minimum that reaches the name at byte 88 with one full word.
                    if (t == 0 && len >= 92)            // type==0: line record
                    {
                        p0 = I(buf, 4);
                        p1 = I(buf, 8);
                        name = Txt(buf, 88, Math.Min(17, (len - 88) / 4));
                        ok = true;
                    }
                    else if (t < 0) geoRef = t;         // negative = geometry id
                }
                // Lines named INTREF are skipped and never drawn.
                if (!ok || name == "INTREF") continue;
                Curve c = null;
                // The negative type is negated to get the positive geometry id in KWH 3; a failed
                // NURBS build falls back to the straight chord below.
                if (geoRef < 0) c = TendonReader.BuildCurve(cdb, -geoRef);   // KWH 3
                if (c == null && points.TryGetValue(p0, out var a) && points.TryGetValue(p1, out var b))
                    c = new LineCurve(a.Pos, b.Pos);
                // Lines with neither a geometry curve nor both end points known are dropped
                // silently.
                if (c != null) lines.Add(new StructLine { Nr = nr, Name = name, P0 = p0, P1 = p1, Curve = c });
            }
            return lines;
        }
    }
}
