using System;
using System.Collections.Generic;

namespace ALNOVIO.GH.Core
{
    /// <summary>
    /// BEAM records (key 100): nodes, point set and LAGE frame matrix of every
    /// beam element, and the sections assigned along it by the records with
    /// no. 0 that follow the element record.
    /// </summary>
    public static class BeamSectionReader
    {
        /// <summary>
        /// Element records are at least 108 bytes; shorter records with a non-zero number are
        /// ignored.
        /// </summary>
        private const int BeamRecLen = 108;
        private const int AssignRecLen = 20;

        public struct BeamRec
        {
            public int Nr, Node0, Node1, Np;
            public float[] T; // LAGE frame matrix row-major (1×9)
            // Sections at the two ends of the beam.
            public int StartSection;
            public int EndSection;
            public bool HasSection => StartSection > 0 || EndSection > 0;
        }

        static float F(byte[] b, int o) { return BitConverter.ToSingle(b, o); }
        static int I(byte[] b, int o) { return BitConverter.ToInt32(b, o); }

        /// <summary>
        /// Reads all BEAM element groups in one pass over the type-100 key range.
        /// </summary>
        public static List<BeamRec> Read(CdbWrapper cdb)
        {
            var beams = new List<BeamRec>();
            var buf = new byte[16 * 1024];
            BeamRec cur = default;
            bool have = false;
            // Section of the assign with the lowest LAST (start) and of the one
            // with the highest LAST (end).
            float posStart = 0f, posEnd = 0f;
            int startSec = 0, endSec = 0;
            bool first = true;

            void Finish()
            {
                // Called before each new element and once after the loop, so the last element is
                // also stored.
                if (!have) return;
                if (cur.Np > 0)
                {
                    // With a point set number every side whose section is still unset takes that
                    // number; assignment records are not used then.
                    if (cur.StartSection <= 0) cur.StartSection = cur.Np;
                    if (cur.EndSection <= 0) cur.EndSection = cur.Np;
                }
                else
                {
                    cur.StartSection = startSec;
                    // Without an end section the end takes the start section.
                    cur.EndSection = endSec > 0 ? endSec : startSec;
                }
                beams.Add(cur);
            }

            while (true)
            {
                int len;
                // Key 100 with number 0 steps through all BEAM records in sequence until GetRaw
                // returns non-zero.
                if (cdb.GetRaw(CdbRecords.KwhBeams, CdbRecords.KwlBeamData, buf, out len, 1) != 0) break; // next
                int nr = len >= 4 ? I(buf, 0) : 0;

                if (len >= BeamRecLen && nr > 0)
                {
                    Finish();
                    var t = new float[9];
                    for (int i = 0; i < 9; i++) t[i] = F(buf, 20 + i * 4);
                    cur = new BeamRec
                    {
                        Nr = nr,
                        Node0 = I(buf, 4),
                        Node1 = I(buf, 8),
                        Np = I(buf, 12),
                        T = t
                    };
                    have = true;
                    first = true;
                    // Per-element tracking is reset so assignments never carry over to the next
                    // element.
                    posStart = posEnd = 0f;
                    startSec = endSec = 0;
                }
                else if (len >= AssignRecLen && nr == 0 && have)
                {
                    // BEAM-ASSIGN tail: no.=0, section at 4, LAST at 16
                    int sec = I(buf, 4);
                    float last = F(buf, 16);
                    // Section 0 is not an assignment and does not affect start or end.
                    if (sec > 0)
                    {
                        // The first assignment sets both ends; on equal positions the later record
                        // wins, e.g. positions 0, 0.5, 1.0 give start from 0 and end from 1.0.
                        if (first || last <= posStart) { posStart = last; startSec = sec; }
                        if (first || last >= posEnd) { posEnd = last; endSec = sec; }
                        first = false;
                    }
                }
            }
            Finish();
            return beams;
        }

        /// <summary>Node degree: 1 → an open cross-section end to cap.</summary>
        public static Dictionary<int, int> NodeDegrees(List<BeamRec> beams)
        {
            var degree = new Dictionary<int, int>();
            foreach (BeamRec b in beams)
            {
                // Degree counts how many beams meet at a node, so a node used by exactly one beam
                // is a free end that gets a cap.
                degree.TryGetValue(b.Node0, out int d0); degree[b.Node0] = d0 + 1;
                degree.TryGetValue(b.Node1, out int d1); degree[b.Node1] = d1 + 1;
            }
            return degree;
        }

        /// <summary>Only reads the (expensive) section geometry for the sections actually used.</summary>
        public static Dictionary<int, SectionProfile> UsedProfiles(CdbWrapper cdb, List<BeamRec> beams)
        {
            var usedSections = new HashSet<int>();
            foreach (BeamRec rec in beams)
            {
                // Section numbers of 0 or less are left out, so they never reach the profile
                // lookup and such beams are skipped as "no-geom".
                if (rec.StartSection > 0) usedSections.Add(rec.StartSection);
                if (rec.EndSection   > 0) usedSections.Add(rec.EndSection);
            }
            return SectionGeometryReader.ReadAllProfiles(cdb, usedSections);
        }
    }
}
