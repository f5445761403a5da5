using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ALNOVIO.GH.Core
{
    /// <summary>
    /// Tendon stresses along the curve at loading stages, read straight from the CDB.
    ///
    /// KWH 100, key 5: per record [0] line number, [1] point node number, words 6-8 the
    /// position, word 9 the prestress force and word 10 the area.
    /// KWH 104, key = load case: 20-byte records, [0] line number, [1] negative point node
    /// number, [2] station, [3] additional stress.
    /// </summary>
    public static class TendonStageReader
    {
        /// <summary>
        /// KwlBeamTendon is the fixed key under KWH 100; the load case is the key under KWH 104.
        /// </summary>
        const int KwlBeamTendon = 5, KwhCreep = 104;

        static int I(byte[] b, int o) => System.BitConverter.ToInt32(b, o);
        static float F(byte[] b, int o) => System.BitConverter.ToSingle(b, o);

        public sealed class Sample
        {
            public Point3d Pos;     // model point
            public double Initial;  // initial prestress stress
            public double Delta;    // additional stress of the stage
            public double Stress;   // Initial + Delta
        }

        /// <summary>Load cases that carry per-tendon additional stresses.</summary>
        public static List<int> StageLoadCases(CdbWrapper cdb)
        {
            return cdb.EnumerateKeys()
                .Where(k => k.kwh == KwhCreep && k.no > 0).Select(k => k.no)
                .Distinct().OrderBy(x => x).ToList();
        }

        /// <summary>node -> samples, for one stage.</summary>
        public static Dictionary<int, List<Sample>> Read(CdbWrapper cdb, int lc)
        {
            var buf = new byte[65536];

            // 1. Initial prestress along the curve: KWH 100, key 5
            var initSamples = new Dictionary<long, List<(Point3d pos, double force, double area)>>();
            while (true)
            {
                if (cdb.GetRaw(CdbRecords.KwhBeams, KwlBeamTendon, buf, out int L, 1) != 0) break;
                // 44 bytes reaches the area float at bytes 40 to 43.
                if (L < 44) continue;
                int line = I(buf, 0), node = I(buf, 4);
                if (node <= 0) continue;
                // Packs line and node into one key; the node occupies the low 20 bits, so node
                // numbers must stay below 1048576 or they collide with the line bits.
                long key = ((long)line << 20) | (uint)node;
                if (!initSamples.TryGetValue(key, out var lst))
                    initSamples[key] = lst = new List<(Point3d, double, double)>();
                lst.Add((new Point3d(F(buf, 24), F(buf, 28), F(buf, 32)),
                         F(buf, 36),     // prestress force
                         F(buf, 40)));   // area
            }

            // 2. Additional stresses of the load case, same line+node key
            var deltaSamples = new Dictionary<long, List<(double stn, double stress)>>();
            while (true)
            {
                if (cdb.GetRaw(KwhCreep, lc, buf, out int L, 1) != 0) break;
                if (L != 20) continue;
                int line = I(buf, 0), node = I(buf, 4);
                // Only records with a negative node carry the point stress; the node is negated to
                // match the key built in step 1.
                if (node >= 0) continue;
                long key = ((long)line << 20) | (uint)(-node);
                if (!deltaSamples.TryGetValue(key, out var lst))
                    deltaSamples[key] = lst = new List<(double, double)>();
                lst.Add((F(buf, 8), F(buf, 12)));
            }

            // 3. Pair initial samples with the additional ones sorted by station
            var merged = new Dictionary<int, List<Sample>>();
            foreach (var kv in initSamples)
            {
                // Results are grouped by the node number from the low 20 bits; samples from
                // different lines sharing a node end up in one list.
                int node = (int)(kv.Key & 0xFFFFF);
                var init = kv.Value;
                deltaSamples.TryGetValue(kv.Key, out var delta);
                var deltaSorted = delta != null
                    ? delta.OrderBy(c => c.stn).ToList()
                    : null;
                if (!merged.TryGetValue(node, out var ds))
                    merged[node] = ds = new List<Sample>();

                for (int i = 0; i < init.Count; i++)
                {
                    double force = init[i].force, area = init[i].area;
                    // Force over area, divided by 1000; a zero or near-zero area gives an initial
                    // stress of 0 instead of infinity.
                    double s0 = area > 1e-9 ? force / area / 1000.0 : 0;
                    // Pairing is by index: the i-th initial sample takes the i-th additional
                    // stress in station order; missing extra entries count as 0.
                    double dn = deltaSorted != null && i < deltaSorted.Count ? deltaSorted[i].stress : 0;
                    ds.Add(new Sample { Pos = init[i].pos, Initial = s0, Delta = dn, Stress = s0 + dn });
                }
            }
            return merged;
        }
    }
}
