/*
 * Each test builds a CDB in memory with CdbFile, writes records under a key and number (9 for
 * sections, 30 and 31 for structural points and lines, 3 for axes), and saves it. It then runs one
 * Geometry reader component on the saved file through Host.Run and checks its outputs by nickname.
 * The static writers are internal so that other test classes can reuse them; ModelViewTests builds
 * its sectioned beam with RectSection.
 */
using System.Linq;
using Rhino.Geometry;
using ALNOVIO.GH.Components;
using Xunit;
using static ALNOVIO.GH.Core.CdbRecords;
using static ALNOVIO.GH.Tests.Host;

namespace ALNOVIO.GH.Tests
{
    /// <summary>The Geometry readers, each on a CDB the test writes.</summary>
    public class GeometryTests
    {
        /// <summary>A polygon point of a section (PPTSEC 101); opt 128 closes the loop.</summary>
        internal static CdbFile Poly(CdbFile f, int sec, int mno, float y, float z, int opt = 0)
            => f.Add(9, sec, 101, mno, opt, 0, y, z);

        /// <summary>
        /// Writes the section record with the area and second moments of a b × h rectangle, then
        /// its four corners in order with 128 on the last. For b = 0.4 and h = 0.8: A = 0.32, Iy =
        /// 0.4 × 0.512 / 12 ≈ 0.01707 and Iz = 0.8 × 0.064 / 12 ≈ 0.00427.
        /// </summary>
        internal static CdbFile RectSection(CdbFile f, int sec, float b, float h)
        {
            f.Struct(9, sec, new CSection { Id = sec, Mno = 1, A = b * h, Iy = b * h * h * h / 12, Iz = h * b * b * b / 12 });
            Poly(f, sec, 1, -b / 2, -h / 2); Poly(f, sec, 1, b / 2, -h / 2);
            Poly(f, sec, 1, b / 2, h / 2); return Poly(f, sec, 1, -b / 2, h / 2, 128);
        }

        [Fact]
        public void ReadCrossSectionsUsesPolygonElseEquivalentRectangle()
        {
            var f = new CdbFile();
            RectSection(f, 1, 0.4f, 0.8f);
            // Section 2 gets no polygon points, so only A and Iy describe it.
            f.Struct(9, 2, new CSection { Id = 2, A = 0.06f, Iy = 0.00045f });
            var c = Run(new ReadCrossSections(), ("CDB", f.Save()));
            Assert.Equal(new[] { 1, 2 }, Out<int>(c, "Nr"));
            var p = Out<Curve>(c, "P");
            var b0 = p[0].GetBoundingBox(false);
            // The polygon's z extent comes out as the curve's Z extent, here h = 0.8.
            Assert.Equal(0.8, b0.Max.Z - b0.Min.Z, 5);
            var b1 = p[1].GetBoundingBox(false);
            // 0.3 is the depth h of a rectangle with b·h = A and b·h³/12 = Iy: h = sqrt(12 ×
            // 0.00045 / 0.06) = sqrt(0.09).
            Assert.Equal(0.3, b1.Max.Z - b1.Min.Z, 4);
            Assert.Equal("2 sections (1 real profiles)", c.Message);
        }

        /// <summary>
        /// Key 30 record: two zeros, x, y, z, fourteen zero fields, then the name packed into a
        /// text field of width 17.
        /// </summary>
        internal static CdbFile SPoint(CdbFile f, int nr, float x, float y, float z, string name)
            => f.Add(30, nr, new object[] { 0, 0, x, y, z }.Concat(Enumerable.Repeat((object)0, 14))
                .Concat(new object[] { CdbFile.Text(name, 17) }).ToArray());

        /// <summary>
        /// Key 31 record: a zero, the start and end point numbers, nineteen zero fields, then the
        /// name.
        /// </summary>
        internal static CdbFile SLine(CdbFile f, int nr, int p0, int p1, string name)
            => f.Add(31, nr, new object[] { 0, p0, p1 }.Concat(Enumerable.Repeat((object)0, 19))
                .Concat(new object[] { CdbFile.Text(name, 17) }).ToArray());

        [Fact]
        public void StructuralPointsAndLinesJoinByPointNumber()
        {
            var f = new CdbFile();
            // The points are written out of order, so the sorted output 1, 2, 3 shows the reader
            // orders by number.
            SPoint(f, 2, 10, 0, 0, "B"); SPoint(f, 1, 0, 0, 0, "A"); SPoint(f, 3, 10, 5, 0, "C");
            SLine(f, 20, 2, 3, "L2"); SLine(f, 10, 1, 2, "L1"); SLine(f, 30, 1, 9, "NoEnd");
            var pts = Run(new ReadStructuralPoint(), ("CDB", f.Save()));
            Assert.Equal(new[] { 1, 2, 3 }, Out<int>(pts, "Nr"));
            Assert.Equal(new[] { "A", "B", "C" }, Out<string>(pts, "Nm"));

            var lines = Run(new ReadStructuralLines(), ("CDB", f.Save()));
            Assert.Equal(new[] { 10, 20 }, Out<int>(lines, "Nr"));
            Assert.Equal(new Point3d(10, 5, 0), Out<Curve>(lines, "Ln")[1].PointAtEnd);
            Assert.Equal(new[] { 2, 3 }, Out<int>(lines, "E"));
        }

        internal static CdbFile AxisHeader(CdbFile f, int nr, int sub, string name)
            => f.Add(3, nr, 0, sub, 0, 0, 0, 0, CdbFile.Text(name, 17));

        [Fact]
        public void AxisViewReadsAxesWithStationsAndSkipsTendonAxes()
        {
            var f = new CdbFile();
            AxisHeader(f, 1, 1, "MAIN");
            // Two key 97 stations for axis 1, at 0 and 50, with x rising from 0 to 50, so the
            // curve ends at X = 50.
            f.Add(3, 1, 97, 0f, 0, 0f, 0f, 0f, 1f, 0f, 0f).Add(3, 1, 97, 50f, 0, 50f, 0f, 0f, 1f, 0f, 0f);
            AxisHeader(f, 2, 12, "TND");
            f.Add(3, 2, 92, 0f, 0f, 0f, 0f).Add(3, 2, 92, 1f, 5f, 0f, 0f);
            var c = Run(new AxisView(), ("CDB", f.Save()));
            Assert.Equal(new[] { "MAIN" }, Out<string>(c, "Nm"));
            Assert.Equal(new[] { 0.0, 50.0 }, Out<double>(c, "S"));
            Assert.Equal(50.0, Out<Curve>(c, "A")[0].PointAtEnd.X, 6);

            // With T set, the axis with sub-type 12 is read as well and is typed TEND.
            var all = Run(new AxisView(), ("CDB", f.Save()), ("T", true));
            Assert.Equal(new[] { "AXIS", "TEND" }, Out<string>(all, "Ty"));
        }
    }
}
