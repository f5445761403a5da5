/*
 * Reads axis geometry from the database's geometry key range through CdbWrapper.GetRaw,
 * dispatching each record on the integer type in its first four bytes. Read lists the group
 * numbers, takes the first record of each group as a header giving subtype and name, then calls
 * GetRaw with the same key until it returns non-zero, collecting NURBS data, points, stations,
 * element segments, placements and variables. CurveById runs the same loop for one group but keeps
 * only the records that feed the centre line. Both hand their collected data to BuildCurve, which
 * picks the first usable source in priority order and calls Nurbs for the spline cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rhino.Geometry;

namespace ALNOVIO.GH.Core
{
    /// <summary>
    /// AXIS records (database key 3). Each axis group starts with a header
    /// record (subtype at byte 4, name from byte 24); the following records
    /// are read by their type:
    ///   190 / 90   NURBS degree and knots (DOUBLE / REAL)
    ///   191 / 91   weighted control points (DOUBLE / REAL)
    ///   192 / 92   data points with their curve parameter (DOUBLE / REAL)
    ///   97         stations: station value, position, direction
    ///   1–10 (not 2 and 9)
    ///              elements: station, start / end point and direction, length
    ///   107        placement points (station, point, group, offsets, rotation, name)
    ///   110        named variable values
    ///
    /// The centre line is taken from the NURBS records, else from the ordered
    /// data points or stations, else joined from the element records.
    /// </summary>
    public static class AxisReader
    {
        /// <summary>One station along the axis: station value, position and
        /// direction.</summary>
        public sealed class Station
        {
            public double S;
            public Point3d Pos;
            public Vector3d Normal;
        }

        /// <summary>One placement point (station, point index, group, lateral /
        /// vertical offsets, rotation, name).</summary>
        public sealed class Placement
        {
            public string Name = "";
            public double S;
            public int Point;
            public int Group;
            public double OffY;
            public double OffZ;
            public double Rot;
        }

        /// <summary>
        /// Named variable values over the chainage evaluation stations.
        /// </summary>
        public sealed class Variable
        {
            public string Name = "";
            /// <summary>
            /// Pairs of (first, second) float values from each type-110 record with this name, kept
            /// in record order.
            /// </summary>
            public readonly List<(double S, double V)> Vals = new List<(double, double)>();
        }

        public sealed class Axis
        {
            public int Nr;
            public int Subtype;       // 1 axis, 10 lane, 19 AXIaux, …
            public Curve Curve;
            public string Name = "";
            public readonly List<Station> Stations = new List<Station>();
            public readonly List<Placement> Placements = new List<Placement>();
            public readonly List<Variable> Variables = new List<Variable>();
        }

        /// <summary>
        /// All readers decode at a byte offset in the machine's byte order and do not check the
        /// record length themselves.
        /// </summary>
        static int I(byte[] b, int o) { return BitConverter.ToInt32(b, o); }
        static float F(byte[] b, int o) { return BitConverter.ToSingle(b, o); }
        static double D(byte[] b, int o) { return BitConverter.ToDouble(b, o); }

        /// <summary>
        /// Three consecutive floats at o, o+4 and o+8 become x, y and z, widened to double.
        /// </summary>
        static Point3d P3f(byte[] b, int o) { return new Point3d(F(b, o), F(b, o + 4), F(b, o + 8)); }
        static Vector3d V3f(byte[] b, int o) { return new Vector3d(F(b, o), F(b, o + 4), F(b, o + 8)); }

        /// <summary>
        /// Each 4-byte word is unpacked low byte first into four characters, keeping only printable
        /// ASCII (32 to 126) and trimming the result. Reading stops early when a whole word would
        /// pass the buffer end. For example the word 0x53495841 yields bytes 41 58 49 53, which
        /// gives "AXIS".
        /// </summary>
        static string Txt(byte[] b, int o, int words)
        {
            var sb = new StringBuilder();
            for (int w = 0; w < words && o + w * 4 + 4 <= b.Length; w++)
            {
                int v = I(b, o + w * 4);
                for (int k = 0; k < 4; k++)
                {
                    char c = (char)((v >> (k * 8)) & 0xFF);
                    if (c >= 32 && c < 127) sb.Append(c);
                }
            }
            return sb.ToString().Trim();
        }

        public static string SubtypeName(int s)
        {
            switch (s)
            {
                case 1: return "AXIS";
                case 10: return "LANE";
                case 11: return "BGEO";
                case 12: return "TEND";
                case 15: return "POST";
                case 19: return "AUXI";
                // Unknown subtypes give a marker with the number, e.g. 7 gives "?7".
                default: return "?" + s;
            }
        }

        /// <summary>
        /// Reads every AXIS record; axes without a centre line are skipped,
        /// tendons only when <paramref name="includeTendon"/> is set.
        /// </summary>
        public static List<Axis> Read(CdbWrapper cdb, bool includeTendon)
        {
            var groups = cdb.EnumerateKeys()
                .Where(k => k.kwh == CdbRecords.KwhGeometry && k.no != 0)
                .Select(k => k.no).ToList();

            var axes = new List<Axis>();
            // One 256 KB buffer is reused for every record of every group, so each record must be
            // decoded before the next GetRaw call overwrites it.
            var buf = new byte[256 * 1024];
            foreach (int no in groups)
            {
                int len;
                // This first call consumes the group's header record, so the loop below starts at
                // the record after it.
                if (cdb.GetRaw(CdbRecords.KwhGeometry, no, buf, out len, 1) != 0) continue;
                // A header must have type 0 and at least 28 bytes, covering the subtype at byte 4
                // and the name from byte 24; any other first record skips the whole group.
                if (I(buf, 0) != 0 || len < 28) continue;

                int sub = I(buf, 4);
                // The name takes at most 17 words and never passes the record length, e.g. a
                // 60-byte header gives (60 - 24) / 4 = 9 words.
                string name = Txt(buf, 24, Math.Min(17, (len - 24) / 4));
                // Subtype 12 is the tendon subtype (see SubtypeName).
                if (!includeTendon && sub == 12) continue;

                var ax = new Axis { Nr = no, Subtype = sub, Name = name };

                // ---- piecewise NURBS records (SOFiPLUS 190/191, REAL 90/91) ----
                int degD = -1; int degS = -1;
                // The D variables collect double-precision records 190/191 and the S variables
                // single-precision records 90/91; a degree of -1 means no knot record was seen.
                double[] knD = null; float[] knS = null;
                var cpD = new List<Point4d>();
                var cpS = new List<Point4d>();
                var dataD = new List<(double, Point3d)>();
                var segs = new List<(double S0, Point3d P0, Vector3d U0, Point3d P1, Vector3d U1, double L)>();

                // Records of unknown types, or too short for their type, are passed over without
                // stopping the loop.
                while (true)
                {
                    int l2;
                    if (cdb.GetRaw(CdbRecords.KwhGeometry, no, buf, out l2, 1) != 0) break;
                    int typ = I(buf, 0);
                    if (typ == 190 && l2 >= 8)
                    {
                        degD = I(buf, 4);
                        // Knots are 8-byte doubles after an 8-byte prefix, e.g. l2 = 64 gives (64
                        // - 8) / 8 = 7 knots; a later 190 record replaces the earlier knot vector.
                        int n = (l2 - 8) / 8;
                        knD = new double[n];
                        for (int i = 0; i < n; i++) knD[i] = D(buf, 8 + i * 8);
                    }
                    else if (typ == 191 && l2 >= 40)
                    {
                        double w = D(buf, 8);
                        // A non-positive weight is replaced by 1 so the rational control point
                        // stays usable.
                        if (w <= 0) w = 1.0;
                        cpD.Add(new Point4d(D(buf, 16), D(buf, 24), D(buf, 32), w));
                    }
                    else if (typ == 90 && l2 >= 8)
                    {
                        degS = I(buf, 4);
                        // Single-precision knots take 4 bytes each, e.g. l2 = 48 gives 10 knots.
                        int n = (l2 - 8) / 4;
                        knS = new float[n];
                        for (int i = 0; i < n; i++) knS[i] = F(buf, 8 + i * 4);
                    }
                    else if (typ == 91 && l2 >= 28)
                    {
                        // The REAL layout holds the weight at byte 4 and xyz from byte 8, whereas
                        // the DOUBLE record above holds the weight at 8 and xyz from 16.
                        float w = F(buf, 4);
                        if (w <= 0) w = 1f;
                        cpS.Add(new Point4d(F(buf, 8), F(buf, 12), F(buf, 16), w));
                    }
                    else if ((typ == 192 || typ == 92) && l2 >= 20)
                    {
                        // Type 192 holds a double parameter at 8 and a point at 16, while type 92
                        // holds a float parameter at 4 and a point at 8.
                        var pt = typ == 192
                            ? new Point3d(D(buf, 16), D(buf, 24), D(buf, 32))
                            : P3f(buf, 8);
                        double u = typ == 192 ? D(buf, 8) : F(buf, 4);
                        dataD.Add((u, pt));
                    }
                    else if (typ == 97 && l2 >= 36)
                    {
                        // station at 4, POS(3) at 12, DIR(3) at 24
                        ax.Stations.Add(new Station
                        {
                            S = F(buf, 4),
                            Pos = P3f(buf, 12),
                            Normal = V3f(buf, 24)
                        });
                    }
                    else if ((typ >= 1 && typ <= 10 && typ != 9 && typ != 2) && l2 >= 80)
                    {
                        // element record: length at 12, station at 16, start
                        // point / direction at 20 / 32, end point / direction
                        // at 56 / 68
                        segs.Add((
                            F(buf, 16),
                            P3f(buf, 20), V3f(buf, 32),
                            P3f(buf, 56), V3f(buf, 68),
                            F(buf, 12)));
                    }
                    else if (typ == 107 && l2 >= 80)
                    {
                        // placement point: POINT index at 3 (byte 12), station
                        // at byte 64, GPOINT nr at 4 (16), OFFY 17 (68), OFFZ
                        // 18 (72), rotation 19 (76), name from byte 120
                        ax.Placements.Add(new Placement
                        {
                            Name = Txt(buf, 120, Math.Max(0, Math.Min(17, (l2 - 120) / 4))),
                            S = F(buf, 64),
                            Point = I(buf, 12),
                            Group = I(buf, 16),
                            OffY = F(buf, 68),
                            OffZ = F(buf, 72),
                            Rot = F(buf, 76)
                        });
                    }
                    else if (typ == 110)
                    {
                        // user variable value: name, two values
                        if (l2 >= 28)
                        {
                            // The name comes from the 16 bytes at byte 4, and records with the
                            // same name are merged into one Variable in record order.
                            string vn = Txt(buf, 4, 4);
                            var var = ax.Variables.FirstOrDefault(x => x.Name == vn);
                            if (var == null) { var = new Variable { Name = vn }; ax.Variables.Add(var); }
                            var.Vals.Add((F(buf, 24), F(buf, 28)));
                        }
                    }
                }

                // Stations collected above serve both as axis output and as a fallback source for
                // the centre line.
                ax.Curve = BuildCurve(degD, knD, cpD, degS, knS, cpS, dataD, ax.Stations, segs);
                if (ax.Curve != null) axes.Add(ax);
            }
            return axes;
        }

        /// <summary>
        /// The centre line of a single AXIS record (NURBS groups, data points,
        /// stations or element records).
        /// </summary>
        public static Curve CurveById(CdbWrapper cdb, int id)
        {
            // Id 0 is treated as "no axis" and returns null without any read.
            if (id == 0) return null;
            var buf = new byte[256 * 1024];
            int degD = -1, degS = -1;
            double[] knD = null;
            float[] knS = null;
            var cpD = new List<Point4d>();
            var cpS = new List<Point4d>();
            var dataPts = new List<(double, Point3d)>();
            var stations = new List<Station>();
            var segs = new List<(double, Point3d, Vector3d, Point3d, Vector3d, double)>();
            while (true)
            {
                int len;
                // The header record has type 0 and matches no branch, so it is ignored here;
                // placement (107) and variable (110) records are skipped, and the subtype is not
                // checked.
                if (cdb.GetRaw(CdbRecords.KwhGeometry, id, buf, out len, 1) != 0) break;
                int typ = I(buf, 0);
                if (typ == 190 && len >= 8)
                {
                    degD = I(buf, 4);
                    int n = (len - 8) / 8;
                    knD = new double[n];
                    for (int i = 0; i < n; i++) knD[i] = D(buf, 8 + i * 8);
                }
                else if (typ == 191 && len >= 40)
                {
                    double w = D(buf, 8);
                    if (w <= 0) w = 1.0;
                    cpD.Add(new Point4d(D(buf, 16), D(buf, 24), D(buf, 32), w));
                }
                else if (typ == 90 && len >= 8)
                {
                    degS = I(buf, 4);
                    int n = (len - 8) / 4;
                    knS = new float[n];
                    for (int i = 0; i < n; i++) knS[i] = F(buf, 8 + i * 4);
                }
                else if (typ == 91 && len >= 28)
                {
                    float w = F(buf, 4);
                    if (w <= 0) w = 1f;
                    cpS.Add(new Point4d(F(buf, 8), F(buf, 12), F(buf, 16), w));
                }
                else if ((typ == 192 || typ == 92) && len >= 20)
                {
                    var pt = typ == 192
                        ? new Point3d(D(buf, 16), D(buf, 24), D(buf, 32))
                        : P3f(buf, 8);
                    double u = typ == 192 ? D(buf, 8) : F(buf, 4);
                    dataPts.Add((u, pt));
                }
                else if (typ == 97 && len >= 36)
                {
                    stations.Add(new Station { S = F(buf, 4), Pos = P3f(buf, 12), Normal = V3f(buf, 24) });
                }
                else if ((typ >= 1 && typ <= 10 && typ != 9 && typ != 2) && len >= 80)
                {
                    segs.Add((F(buf, 16), P3f(buf, 20), V3f(buf, 32), P3f(buf, 56), V3f(buf, 68), F(buf, 12)));
                }
            }
            return BuildCurve(degD, knD, cpD, degS, knS, cpS, dataPts, stations, segs);
        }

        static Curve BuildCurve(
            int degD, double[] knotsD, List<Point4d> cpD,
            int degS, float[] knotsS, List<Point4d> cpS,
            List<(double S, Point3d P)> dataPts,
            List<Station> stations,
            List<(double S0, Point3d P0, Vector3d U0, Point3d P1, Vector3d U1, double L)> segs)
        {
            // Double NURBS data wins when there is a degree of at least 1 and at least degree + 1
            // control points, e.g. degree 3 needs 4; an invalid result falls through to the next
            // source.
            if (degD >= 1 && cpD.Count >= degD + 1)
            {
                var c = Nurbs(degD, cpD, knotsD);
                if (c != null) return c;
            }
            if (degS >= 1 && cpS.Count >= degS + 1)
            {
                // Float knots are widened to double; a missing knot record stays null, and Nurbs
                // then uses uniform knots.
                var c = Nurbs(degS, cpS, knotsS?.Select(x => (double)x).ToArray());
                if (c != null) return c;
            }

            // ordered data points (192/92), else ordered stations (97)
            List<Point3d> pts = null;
            // Data points take precedence over stations even when both exist; either set is sorted
            // by its parameter or station value before joining.
            if (dataPts.Count > 0)
                pts = dataPts.OrderBy(d => d.S).Select(d => d.P).ToList();
            else if (stations.Count > 0)
                pts = stations.OrderBy(s => s.S).Select(s => s.Pos).ToList();

            // A single point cannot form a polyline, so that case falls through to the element
            // records.
            if (pts != null && pts.Count >= 2)
                return new PolylineCurve(pts);

            // element records in station order, each one a cubic Bezier segment
            // between its end points and directions.
            if (segs.Count > 0)
            {
                // Each segment's Bezier handles are one third of the stored length, or of the
                // chord when the length is not positive; e.g. a chord of 9 with L = 0 gives
                // handles of 3. Zero-length segments are skipped, and a zero or invalid direction
                // is left un-normalised.
                var joined = new PolyCurve();
                foreach (var s in segs.OrderBy(s => s.S0))
                {
                    Point3d p0 = s.P0;
                    if (p0.DistanceTo(s.P1) < 1e-9) continue;
                    double len = s.L > 1e-9 ? s.L : p0.DistanceTo(s.P1);
                    double h = len / 3.0;
                    var u0 = s.U0; var u1 = s.U1;
                    if (u0.IsValid && u0.Length > 1e-9) u0.Unitize();
                    if (u1.IsValid && u1.Length > 1e-9) u1.Unitize();
                    var bez = new BezierCurve(new[]
                    {
                        s.P0, s.P0 + u0 * h,
                        s.P1 - u1 * h, s.P1
                    });
                    var nc = bez.ToNurbsCurve();
                    if (nc != null && nc.IsValid) joined.Append(nc);
                }
                // No appended segment leaves the axis without a curve, so null is returned.
                if (joined.SegmentCount > 0) return joined;
            }
            return null;
        }

        static NurbsCurve Nurbs(int deg, List<Point4d> cp, double[] knots)
        {
            // The curve is 3-dimensional and rational, with order degree + 1.
            var nc = new NurbsCurve(3, true, deg + 1, cp.Count);
            for (int i = 0; i < cp.Count; i++)
                nc.Points.SetPoint(i, cp[i].X, cp[i].Y, cp[i].Z, cp[i].W);
            // Knot count for the curve is control points + degree - 1, e.g. 5 points of degree 3
            // give 7 knots; a stored full vector (control points + degree + 1) has one
            // superfluous knot at each end, which is skipped.
            int kc = cp.Count + deg - 1;
            if (knots != null && knots.Length >= kc)
            {
                // With 5 points of degree 3 (kc = 7), a stored 9-knot vector gives off = 1 and
                // uses knots[1..7], while 7 or 8 stored knots give off = 0.
                int off = knots.Length >= kc + 2 ? 1 : 0;
                for (int i = 0; i < kc; i++) nc.Knots[i] = knots[i + off];
            }
            else
            {
                // A missing or short knot vector gets uniform knots with spacing 1.
                nc.Knots.CreateUniformKnots(1.0);
            }
            // An invalid curve returns null so that BuildCurve moves on to the next source.
            return nc.IsValid ? nc : null;
        }
    }
}
