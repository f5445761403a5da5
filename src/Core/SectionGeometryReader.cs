/*
 * Turns the raw geometry records of one CDB cross-section into a SectionProfile. ReadProfile reads
 * records for a section number until GetRaw stops returning 0. Polygon points are grouped into
 * loops that end at fibre-flagged points, while circles and panels are copied directly. BuildLoops
 * then picks one outer loop and adds material-0 loops as holes. ReadAllProfiles repeats this for
 * each distinct positive number and keeps only profiles that have geometry.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;

namespace ALNOVIO.GH.Core
{
    /// <summary>
    /// Reads the binary PPTSEC geometry records of the CDB.
    ///
    /// Each record starts with int Idp:
    ///   101 polygon point: MNo, IdpOpt; float X, Y
    ///   102 circle:        float X, Y, R, Ri
    ///   103 panel:         float X1, Y1, X2, Y2, thickness
    /// </summary>
    public static class SectionGeometryReader
    {
        const int IdpPolygon = 101, IdpCircle = 102, IdpPanel = 103;
        const int PptIdpInner = 1, PptIdpConstruction = 32, PptIdpFibre = 128;

        /// <summary>
        /// Read a 4-byte float or int at a byte offset in the record buffer, in the machine's byte
        /// order.
        /// </summary>
        static float F(byte[] b, int off) => BitConverter.ToSingle(b, off);
        static int I(byte[] b, int off) => BitConverter.ToInt32(b, off);

        /// <summary>
        /// Collects one polygon's points in record order, together with a count of how many points
        /// named each material number.
        /// </summary>
        private sealed class PolyLoop
        {
            public readonly List<Point2d> Pts = new List<Point2d>();
            readonly Dictionary<int, int> _mno = new Dictionary<int, int>();
            public void Vote(int mno) { _mno.TryGetValue(mno, out int c); _mno[mno] = c + 1; }
            /// <summary>
            /// Returns the material named by the most points; on a tie the first one enumerated
            /// wins, and a loop with no points gives 0.
            /// </summary>
            public int Mno
            {
                get
                {
                    int best = 0, bc = -1;
                    foreach (var kv in _mno) if (kv.Value > bc) { bc = kv.Value; best = kv.Key; }
                    return best;
                }
            }
            /// <summary>
            /// Shoelace sum over the closed ring, wrapping the last point to the first; the unit
            /// square (0,0),(1,0),(1,1),(0,1) sums to 2 and gives 1, and dropping the sign lets
            /// loops be compared by size whatever their winding.
            /// </summary>
            public double AbsArea()
            {
                double a = 0; int n = Pts.Count;
                for (int i = 0; i < n; i++)
                {
                    var p = Pts[i]; var q = Pts[(i + 1) % n];
                    a += p.X * q.Y - q.X * p.Y;
                }
                return Math.Abs(a) * 0.5;
            }
        }

        public static SectionProfile ReadProfile(CdbWrapper cdb, int sectionNr)
        {
            var p = new SectionProfile { SectionNr = sectionNr };
            const int MaxSz = 16384;
            // One buffer is reused for every record, and got reports how many bytes the current
            // record filled.
            var buf = new byte[MaxSz];
            var loops = new List<PolyLoop>();
            PolyLoop cur = new PolyLoop();
            while (cdb.GetRaw(CdbRecords.KwhSections, sectionNr, buf, out int got, 1) == 0)
            {
                // Records shorter than 24 bytes lack the two floats at offsets 16 and 20 and are
                // skipped.
                if (got < 24) continue;
                int idp = I(buf, 0);
                switch (idp)
                {
                    case IdpPolygon:
                        {
                            int mno = I(buf, 4);
                            int opt = I(buf, 8);
                            var pt = new Point2d(F(buf, 16), F(buf, 20));
                            cur.Vote(mno);
                            // Construction points still vote for the material but are kept out of
                            // the outline.
                            if ((opt & PptIdpConstruction) == 0) cur.Pts.Add(pt);
                            // A fibre-flagged point ends the current loop after the point is
                            // added; a loop with fewer than three points is dropped.
                            if ((opt & PptIdpFibre) != 0)
                            {
                                if (cur.Pts.Count >= 3) loops.Add(cur);
                                cur = new PolyLoop();
                            }
                            break;
                        }
                    case IdpCircle:
                        // A circle needs 32 bytes to include R at offset 24 and Ri at offset 28;
                        // shorter records are ignored.
                        if (got >= 32)
                            p.Circles.Add(new SectionProfile.CircleSeg
                            {
                                Centre = new Point2d(F(buf, 16), F(buf, 20)),
                                R = F(buf, 24),
                                Ri = F(buf, 28)
                            });
                        break;
                    case IdpPanel:
                        // A panel needs 36 bytes to include its thickness at offset 32.
                        if (got >= 36)
                            p.Panels.Add(new SectionProfile.PanelSeg
                            {
                                A = new Point2d(F(buf, 16), F(buf, 20)),
                                B = new Point2d(F(buf, 24), F(buf, 28)),
                                Thickness = F(buf, 32)
                            });
                        break;
                }
            }
            // The last loop may not end on a fibre-flagged point, so it is added here.
            if (cur.Pts.Count >= 3) loops.Add(cur);
            BuildLoops(p, loops);
            return p;
        }

        static void BuildLoops(SectionProfile prof, List<PolyLoop> loops)
        {
            if (loops.Count == 0) return;
            // outer = MNo>0 loop with the largest absolute area;
            // MNo=0 loops are openings.
            PolyLoop outer = null; double best = -1;
            foreach (var pl in loops)
            {
                if (pl.Mno <= 0) continue;
                double a = pl.AbsArea();
                if (a > best) { best = a; outer = pl; }
            }
            // When no loop has a positive material, the largest loop of any material becomes the
            // outer.
            if (outer == null)
                foreach (var pl in loops)
                {
                    double a = pl.AbsArea();
                    if (a > best) { best = a; outer = pl; }
                }
            if (outer == null) return;
            prof.Material = outer.Mno;
            prof.Loops.Add(outer.Pts);
            prof.LoopIsHole.Add(false);
            foreach (var pl in loops)
            {
                // Only material-0 loops become holes, so loops with a positive material other than
                // the outer are not added.
                if (pl == outer || pl.Mno != 0 || pl.Pts.Count < 3) continue;
                prof.Loops.Add(pl.Pts);
                prof.LoopIsHole.Add(true);
            }
        }

        /// <summary>Read profiles for all distinct section numbers used by a model.</summary>
        public static Dictionary<int, SectionProfile> ReadAllProfiles(
            CdbWrapper cdb, IEnumerable<int> sectionNumbers)
        {
            // The sorted set drops repeated numbers and visits sections in ascending order.
            var set = new SortedSet<int>(sectionNumbers);
            var result = new Dictionary<int, SectionProfile>();
            foreach (int nr in set)
            {
                if (nr <= 0) continue;
                var prof = ReadProfile(cdb, nr);
                // Sections with no geometry are left out, so a requested number may have no key in
                // the result.
                if (prof.HasGeometry) result[nr] = prof;
            }
            return result;
        }
    }
}
