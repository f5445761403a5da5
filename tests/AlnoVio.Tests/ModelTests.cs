/*
 * Exercises each model reader component against a CDB file the test builds in memory. Helpers such
 * as Node, Beam, Quad and Tendon append records to a CdbFile and return it, so calls chain, and
 * the other test classes reuse them. Save writes the file and gives its path. Run from Host feeds
 * that path to the component's CDB input, and Out reads a named output back as a list. Each test
 * checks which records survive skipping or filtering and how points, lines, curves, meshes and
 * texts come from them.
 */
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ALNOVIO.GH.Components;
using Xunit;
using static ALNOVIO.GH.Core.CdbRecords;
using static ALNOVIO.GH.Tests.Host;

namespace ALNOVIO.GH.Tests
{
    /// <summary>The Model readers, each on a CDB the test writes.</summary>
    public unsafe class ModelTests
    {
        /// <summary>
        /// Writes one CNode struct under key 20, number 0, with Inr equal to Nr, so callers give
        /// only the number, coordinates and an optional Kfix.
        /// </summary>
        internal static CdbFile Node(CdbFile f, int nr, float x, float y, float z, int kfix = 0)
            => f.Struct(20, 0, new CNode { Nr = nr, Inr = nr, Kfix = kfix, X = x, Y = y, Z = z });

        [Fact]
        public void ReadNodesSkipsUnnumberedRecords()
        {
            var f = new CdbFile();
            // The middle record has number 0 and is dropped, so the outputs hold nodes 1 and 2 and
            // index 1 of Pts is node 2 at (5, 0, 1).
            Node(f, 1, 0, 0, 0); Node(f, 0, 9, 9, 9); Node(f, 2, 5, 0, 1);
            var c = Run(new ReadNodes(), ("CDB", f.Save()));
            Assert.Equal(new[] { 1, 2 }, Out<int>(c, "Nr"));
            Assert.Equal(new Point3d(5, 0, 1), Out<Point3d>(c, "Pts")[1]);
            // The count in the message covers only the nodes that were kept.
            Assert.Equal("2 nodes", c.Message);
        }

        [Fact]
        public void ReadMaterialsTakesHeaderAndProperties()
        {
            // Material 1 gets a title record and a property record, but material 2 gets only a
            // title. So E for material 2 is expected as 0. In this data E comes from the first
            // property value, 33000, and fk from the last, 30.
            var f = new CdbFile()
                .Add(1, 1, 0, 1, 2, CdbFile.Text("C30/37", 17))
                .Add(1, 1, 1, 0, 0, 33000f, 0.2f, 13750f, 0f, 25f, 0f, 1e-5f, 0f, 0f, 0f, 0f, 1.5f, 17f, 30f)
                .Add(1, 2, 0, 2, 0, CdbFile.Text("B500B", 17));
            var c = Run(new ReadMaterials(), ("CDB", f.Save()));
            Assert.Equal(new[] { 1, 2 }, Out<int>(c, "Nr"));
            Assert.Equal(new[] { "C30/37", "B500B" }, Out<string>(c, "Title"));
            Assert.Equal(new[] { 33000.0, 0.0 }, Out<double>(c, "E"));
            Assert.Equal(30.0, Out<double>(c, "fk")[0]);
        }

        [Fact]
        public void ReadSupportsDescribesTypeCodes()
        {
            // The two support records differ only in Ktl and node number; the asserts fix which
            // description each Ktl yields.
            var f = new CdbFile()
                .Struct(21, 0, new CNodeKin { Ktl = 203, Nr = 4 })
                .Struct(21, 0, new CNodeKin { Ktl = 9, Nr = 5 });
            var c = Run(new ReadSupports(), ("CDB", f.Save()));
            Assert.Equal(new[] { 4, 5 }, Out<int>(c, "Nr"));
            Assert.Equal(new[] { "Fix PZ", "Prescribed PY" }, Out<string>(c, "DOF"));
        }

        /// <summary>
        /// Writes a tendon under key 44 as a definition record, with the name as text of width 17
        /// after the fixed leading values. It then writes a record naming geometry id geo, then one
        /// record per (station, factor) step in the given order.
        /// </summary>
        internal static CdbFile Tendon(CdbFile f, int nr, int geo, string name, params (float stn, float fac)[] steps)
        {
            var def = new object[] { 5, 0, 0, 0, 0, 0, 7, 12, 3 }.Concat(Enumerable.Repeat((object)0, 10))
                .Concat(new object[] { CdbFile.Text(name, 17) }).ToArray();
            f.Add(44, nr, def).Add(44, nr, 7, geo);
            // Steps are written in argument order, and the f output lists them flat, tendon after
            // tendon.
            foreach (var (stn, fac) in steps) f.Add(44, nr, 8, stn, fac);
            return f;
        }

        /// <summary>A degree-1 NURBS line in KWH 3 (header 190, control points 191).</summary>
        internal static CdbFile Line3(CdbFile f, int id, Point3d a, Point3d b)
            => f.Add(3, id, 190, 1, 0.0, 1.0)
                .Add(3, id, 191, 0, 1.0, a.X, a.Y, a.Z)
                .Add(3, id, 191, 0, 1.0, b.X, b.Y, b.Z);

        [Fact]
        public void ReadTendonsGivesDefinitionsAndFactorSteps()
        {
            var f = new CdbFile();
            // Tendon 1 has two steps and tendon 2 one, so f reads 1, 0.9, 0.95.
            Tendon(f, 1, 101, "T1", (0f, 1f), (10f, 0.9f));
            Tendon(f, 2, 102, "T2", (0f, 0.95f));
            Line3(f, 101, new Point3d(0, 0, 0), new Point3d(10, 0, 0));
            // Tendon 2 is a cubic whose header stores the full clamped knot vector.
            f.Add(3, 102, 190, 3, 0.0, 0.0, 0.0, 0.0, 1.0, 1.0, 1.0, 1.0);
            // Four control points at x 0, 3, 7 and 10, all at y 1. With the clamped knots the
            // curve ends on the last point, so its end X is 10, the same as the line of tendon 1.
            foreach (double x in new[] { 0.0, 3.0, 7.0, 10.0 }) f.Add(3, 102, 191, 0, 1.0, x, 1.0, 0.0);
            var c = new ReadTendons();
            // Gives output 2 a recipient before running, as when it is wired on a canvas, and the
            // test then reads curves from T.
            c.Params.Output[2].Recipients.Add(new Grasshopper.Kernel.Parameters.Param_Curve());
            Run(c, ("CDB", f.Save()));
            Assert.Equal(new[] { 1, 2 }, Out<int>(c, "Nr"));
            Assert.Equal(new[] { "T1", "T2" }, Out<string>(c, "Nm"));
            Assert.Equal(new[] { 7, 7 }, Out<int>(c, "Sys"));
            // Factors are stored as float, and 0.9f widened to double is not exactly 0.9, so
            // values are rounded before comparing.
            Assert.Equal(new[] { 1.0, 0.9, 0.95 }, Out<double>(c, "f").Select(v => System.Math.Round(v, 3)));
            var crv = Out<Curve>(c, "T");
            Assert.Equal(10.0, crv[0].PointAtEnd.X, 6);
            Assert.Equal(10.0, crv[1].PointAtEnd.X, 6);
            Assert.All(Out(c, "D"), Assert.Null);
        }
        internal static CdbFile Beam(CdbFile f, int nr, int n1, int n2, int sec)
        {
            // Np holds the section number, which the reader returns as Sec.
            var b = new CBeam { Nr = nr, Np = sec };
            b.Node[0] = n1; b.Node[1] = n2;
            return f.Struct(100, 0, b);
        }

        [Fact]
        public void ReadBeamsFiltersByGroupAndSkipsUnknownNodes()
        {
            var f = new CdbFile();
            Node(f, 1, 0, 0, 0); Node(f, 2, 5, 0, 0); Node(f, 3, 10, 0, 0);
            // Beam 10003 ends at node 99, which is never written, so it is left out. Beam 20001
            // spans nodes 1 to 3.
            Beam(f, 10001, 1, 2, 1); Beam(f, 10002, 2, 3, 1); Beam(f, 20001, 1, 3, 2); Beam(f, 10003, 3, 99, 1);
            f.Add(100, 0, 0, 1, 0, 0, 0f).Add(10, 0, 0, 1000);
            string path = f.Save();
            var all = Run(new ReadBeams(), ("CDB", path));
            Assert.Equal(new[] { 10001, 10002, 20001 }, Out<int>(all, "Nr"));
            // Groups 10, 10 and 20 line up with beam numbers 10001, 10002 and 20001.
            Assert.Equal(new[] { 10, 10, 20 }, Out<int>(all, "Grp"));
            // Filtering on Grp 20 keeps only beam 20001, with section 2 and a line from node 1
            // (0,0,0) to node 3 (10,0,0).
            var g2 = Run(new ReadBeams(), ("CDB", path), ("Grp", 20));
            Assert.Equal(new[] { 20001 }, Out<int>(g2, "Nr"));
            Assert.Equal(new[] { 2 }, Out<int>(g2, "Sec"));
            Assert.Equal(new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0)), Out<Line>(g2, "Ln")[0]);
        }

        internal static CdbFile Quad(CdbFile f, int nr, float t, params int[] nodes)
        {
            var q = new CQuad { Nr = nr, Mat = 1 };
            // Only the given node slots are filled; the others keep their default 0. Thick[0]
            // carries the thickness read back as T.
            for (int i = 0; i < nodes.Length; i++) q.Node[i] = nodes[i];
            q.Thick[0] = t;
            return f.Struct(200, 0, q);
        }

        [Fact]
        public void ReadQuadsMeshesQuadsAndTrianglesAndFiltersGroups()
        {
            var f = new CdbFile();
            Node(f, 1, 0, 0, 0); Node(f, 2, 1, 0, 0); Node(f, 3, 1, 1, 0); Node(f, 4, 0, 1, 0); Node(f, 5, 2, 0, 0);
            // Quad 10002 repeats node 3 in its fourth slot, and 20001 leaves the fourth slot at 0.
            // Both are expected to report N4 0, that is, a triangle.
            Quad(f, 10001, 0.2f, 1, 2, 3, 4); Quad(f, 10002, 0.3f, 2, 5, 3, 3); Quad(f, 20001, 0.25f, 3, 5, 4, 0);
            // Node 77 does not exist, so this quad cannot be meshed.
            Quad(f, 10003, 0.2f, 1, 2, 77, 4);
            string path = f.Save();
            // With Grp 1 the three 1xxxx quads are listed, including 10003 with its missing node.
            var c = Run(new ReadQuads(), ("CDB", path), ("Grp", 1));
            Assert.Equal(new[] { 10001, 10002, 10003 }, Out<int>(c, "Nr"));
            Assert.Equal(new[] { 4, 0, 4 }, Out<int>(c, "N4"));
            // Thickness is written as float, so values are rounded to 4 places before comparing.
            Assert.Equal(new[] { 0.2, 0.3, 0.2 }, Out<double>(c, "T").Select(v => System.Math.Round(v, 4)));
            var m = Assert.IsType<Mesh>(Assert.Single(Out(c, "M")));
            // The mesh holds only 10001 as a quad face and 10002 as a triangle. 10003 stays in the
            // tables but adds no face.
            Assert.Equal(2, m.Faces.Count);
            Assert.True(m.Faces[0].IsQuad);
            Assert.False(m.Faces[1].IsQuad);

            var all = Run(new ReadQuads(), ("CDB", path));
            // Without a group filter, 20001 joins the tables with N4 0 and adds the third face.
            Assert.Equal(new[] { 4, 0, 0, 4 }, Out<int>(all, "N4"));
            Assert.Equal(3, ((Mesh)Out(all, "M")[0]).Faces.Count);
        }

        [Fact]
        public void ReadSpringsGivesLinesFromNode1ToNode2()
        {
            var f = new CdbFile();
            Node(f, 1, 0, 0, 0); Node(f, 2, 0, 0, -1); Node(f, 3, 4, 0, 0);
            var s1 = new CSpring { Nr = 1, Cp = 1000, Pre = 5 }; s1.Node[0] = 1; s1.Node[1] = 2;
            var s2 = new CSpring { Nr = 2, Cp = 2000 }; s2.Node[0] = 3; s2.Node[1] = 2;
            var c = Run(new ReadSprings(), ("CDB", f.Struct(170, 0, s1).Struct(170, 0, s2).Save()));
            Assert.Equal(new[] { 1, 2 }, Out<int>(c, "Nr"));
            Assert.Equal(new[] { 1000.0, 2000.0 }, Out<double>(c, "Cp"));
            // Lines run from Node[0] to Node[1], so spring 2 starts at node 3 (4, 0, 0).
            Assert.Equal(new Point3d(4, 0, 0), Out<Line>(c, "L")[1].From);
            Assert.Equal("2 springs", c.Message);
        }

        [Fact]
        public void ReadCablesReadsCablesOrTrussesBySource()
        {
            var f = new CdbFile();
            Node(f, 1, 0, 0, 0); Node(f, 2, 3, 4, 0); Node(f, 3, 6, 0, 0);
            var c1 = new CCable { Nr = 1, Nrq = 5, Dl = 5, Pre = 100 }; c1.Node[0] = 1; c1.Node[1] = 2;
            var c2 = new CCable { Nr = 2, Nrq = 5, Dl = 5, Pre = 120 }; c2.Node[0] = 2; c2.Node[1] = 3;
            var t1 = new CTruss { Nr = 7, Nrq = 3, Dl = 6 }; t1.Node[0] = 1; t1.Node[1] = 3;
            var t2 = new CTruss { Nr = 8, Nrq = 3, Dl = 5 }; t2.Node[0] = 3; t2.Node[1] = 2;
            // Cables go under key 160 and trusses under 150 in the same file, so Src alone picks
            // which set is read.
            string path = f.Struct(160, 0, c1).Struct(160, 0, c2).Struct(150, 0, t1).Struct(150, 0, t2).Save();
            var cables = Run(new ReadCables(), ("CDB", path));
            Assert.Equal(new[] { 1, 2 }, Out<int>(cables, "Nr"));
            Assert.Equal(new[] { 100.0, 120.0 }, Out<double>(cables, "Pre"));
            // Src 1 reads the trusses. Sec comes from Nrq 3, and truss 7 runs from node 1 to node
            // 3 at (6, 0, 0).
            var truss = Run(new ReadCables(), ("CDB", path), ("Src", 1));
            Assert.Equal(new[] { 7, 8 }, Out<int>(truss, "Nr"));
            Assert.Equal(new[] { 3, 3 }, Out<int>(truss, "Sec"));
            Assert.Equal(new Point3d(6, 0, 0), Out<Line>(truss, "L")[0].To);
        }

        [Fact]
        public void ReadConstraintsDecodesKtl()
        {
            var f = new CdbFile();
            Node(f, 4, 1, 2, 3); Node(f, 5, 4, 5, 6);
            // Ktl 20007 is expected to come out as type 7 in group 2, and 40 as type 40 in group
            // 0. Kr[0] is expected back as R1.
            var k1 = new CNodeKin { Ktl = 20007, Nr = 4 }; k1.Kr[0] = 5; k1.Dxyz[2] = 1;
            var k2 = new CNodeKin { Ktl = 40, Nr = 5 };
            var c = Run(new ReadConstraints(), ("CDB", f.Struct(21, 0, k1).Struct(21, 0, k2).Save()));
            Assert.Equal(new[] { 4, 5 }, Out<int>(c, "Nr"));
            Assert.Equal(new[] { 7, 40 }, Out<int>(c, "T"));
            Assert.Equal(new[] { 2, 0 }, Out<int>(c, "Grp"));
            Assert.Equal(new[] { "UX+UY+UZ", "RX+RZ" }, Out<string>(c, "DOF"));
            // Pt is node 4's coordinates, looked up by the constraint's node number.
            Assert.Equal(new Point3d(1, 2, 3), Out<Point3d>(c, "Pt")[0]);
            Assert.Equal(new[] { 5, 0 }, Out<int>(c, "R1"));
        }
    }
}
