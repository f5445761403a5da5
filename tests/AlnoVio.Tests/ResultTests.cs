/*
 * Builds CDBs whose records use the CdbRecords structs or raw fields and runs a Results reader on
 * each through Host.Run. Results are then checked per output, per branch count and in the
 * component message. Several tests save one file and run two readers or two load-case inputs on
 * the same path. LoadCase and Eigen both write key 12 records, told apart by Kind. The Dsln
 * helpers write design elements, their axis and their forces for ReadDsln.
 */
using System.Linq;
using Rhino.Geometry;
using ALNOVIO.GH.Components;
using Xunit;
using static ALNOVIO.GH.Core.CdbRecords;
using static ALNOVIO.GH.Tests.Host;

namespace ALNOVIO.GH.Tests
{
    /// <summary>The Results readers, each on a CDB the test writes.</summary>
    public unsafe class ResultTests
    {
        internal static CdbFile LoadCase(CdbFile f, int lc, string title)
        {
            // Kind 1 marks a plain load case; the title is packed into the 17-wide Rtex field.
            var r = new CLoadCaseCtrl { Kind = 1 };
            CdbFile.Pack(r.Rtex, title, 17);
            return f.Struct(12, lc, r);
        }

        internal static CdbFile Eigen(CdbFile f, int lc, int mode, float omega, string title)
        {
            // Kind 4 marks an eigenvalue record with mode number and circular frequency Omega.
            var e = new CLcEige { Kind = 4, NrMode = mode, Omega = omega, Mk = 2f };
            CdbFile.Pack(e.Rtex, title, 17);
            return f.Struct(12, lc, e);
        }

        [Fact]
        public void ReadLoadCasesAndEigenvaluesShareKey12()
        {
            var f = new CdbFile();
            LoadCase(f, 1, "Dead load"); LoadCase(f, 3, "Traffic");
            // Omega = 2π gives f = ω / 2π = 1 and T = 1; Omega = 4π gives f = 2 and T = 0.5.
            Eigen(f, 2001, 1, (float)(2 * System.Math.PI), "Mode 1"); Eigen(f, 2002, 2, (float)(4 * System.Math.PI), "Mode 2");
            string path = f.Save();
            var lc = Run(new ReadLoadCases(), ("CDB", path));
            // The load case reader lists every key 12 record, the eigen ones included, in number
            // order.
            Assert.Equal(new[] { 1, 3, 2001, 2002 }, Out<int>(lc, "Nr"));
            Assert.Equal("Traffic", Out<string>(lc, "Title")[1]);

            var eig = Run(new ReadEigenvalues(), ("CDB", path));
            // The eigenvalue reader returns only the two Kind 4 records.
            Assert.Equal(new[] { 2001, 2002 }, Out<int>(eig, "LC"));
            Assert.Equal(new[] { 1.0, 2.0 }, Out<double>(eig, "f").Select(v => System.Math.Round(v, 5)));
            Assert.Equal(new[] { 1.0, 0.5 }, Out<double>(eig, "T").Select(v => System.Math.Round(v, 5)));
        }

        [Fact]
        public void ReadDisplacementsFiltersNodes()
        {
            // Node 1 in LC 5 has Ux = 3 and Uz = 4, so its magnitude is 5; the LC 6 record must be
            // ignored.
            var f = new CdbFile()
                .Struct(24, 5, new CNodeDisplacement { Nr = 1, Ux = 3, Uz = 4 })
                .Struct(24, 5, new CNodeDisplacement { Nr = 2, Uy = 1 })
                .Struct(24, 5, new CNodeDisplacement { Nr = 3, Uy = 2 })
                .Struct(24, 6, new CNodeDisplacement { Nr = 1, Ux = 9 });
            var all = Run(new ReadDisplacements(), ("CDB", f.Save()), ("LC", 5));
            Assert.Equal(new[] { 5.0, 1.0, 2.0 }, Out<double>(all, "Mag"));
            // With N = {1, 3}, node 2 is left out.
            var some = Run(new ReadDisplacements(), ("CDB", f.Save()), ("LC", 5), ("N", new[] { 1, 3 }));
            Assert.Equal(new[] { 1, 3 }, Out<int>(some, "Nr"));
            Assert.Equal(new Vector3d(3, 0, 4), Out<Vector3d>(some, "V")[0]);
        }

        [Fact]
        public void ReadBeamForcesBranchesByBeam()
        {
            var f = new CdbFile()
                .Struct(102, 1, new CBeamForce { Nr = 10, X = 0, N = -5, My = 1 })
                .Struct(102, 1, new CBeamForce { Nr = 10, X = 2, N = -5, My = 3 })
                .Struct(102, 1, new CBeamForce { Nr = 11, X = 0, N = 7, My = -2 });
            // Records for beams 10 and 11 should land in two branches, one per beam.
            var c = Run(new ReadBeamForces(), ("CDB", f.Save()), ("LC", 1));
            Assert.Equal(new[] { 1.0, 3.0, -2.0 }, Out<double>(c, "My"));
            Assert.Equal(2, c.Params.Output[0].VolatileData.PathCount);
            Assert.Equal("LC 1: 2 beams, 3 records", c.Message);
        }

        [Fact]
        public void ReadQuadForcesFiltersElements()
        {
            var f = new CdbFile()
                .Struct(210, 2, new CQuadForce { Nr = 1, Mxx = 4, Nx = -1 })
                .Struct(210, 2, new CQuadForce { Nr = 2, Mxx = 6, Nx = -2 })
                .Struct(210, 2, new CQuadForce { Nr = 3, Mxx = 8, Nx = -3 });
            // E keeps only elements 2 and 3, in order.
            var c = Run(new ReadQuadForces(), ("CDB", f.Save()), ("LC", 2), ("E", new[] { 2, 3 }));
            Assert.Equal(new[] { 6.0, 8.0 }, Out<double>(c, "mxx"));
            Assert.Equal(new[] { -2.0, -3.0 }, Out<double>(c, "nx"));
        }
        [Fact]
        public void ReadReactionsKeepsFixedConstrainedAndSprungNodes()
        {
            var f = new CdbFile();
            // Node 1 has kfix 4, and node 4 has kfix 64 but still gets no reaction below.
            ModelTests.Node(f, 1, 0, 0, 0, kfix: 4); ModelTests.Node(f, 2, 5, 0, 0); ModelTests.Node(f, 3, 10, 0, 0);
            ModelTests.Node(f, 4, 15, 0, 0, kfix: 64);
            // Node 2 gets a kinematic constraint and node 3 a spring, so each counts as supported
            // without kfix.
            f.Struct(21, 0, new CNodeKin { Ktl = 1, Nr = 2 });
            var s = new CSpring { Nr = 1 }; s.Node[0] = 3;
            f.Struct(170, 0, s);
            // Every node gets Pz = 10n in LC 7, so Pz identifies which nodes were kept.
            for (int n = 1; n <= 4; n++) f.Struct(24, 7, new CNodeDisplacement { Nr = n, Pz = 10 * n, My = n });
            var c = Run(new ReadReactions(), ("CDB", f.Save()), ("LC", 7));
            Assert.Equal(new[] { 1, 2, 3 }, Out<int>(c, "Nr"));
            Assert.Equal(new[] { 10.0, 20.0, 30.0 }, Out<double>(c, "Pz"));
            // Point 2 is node 3 at (10, 0, 0).
            Assert.Equal(new Point3d(10, 0, 0), Out<Point3d>(c, "Pt")[2]);
            Assert.Equal("LC 7: 3 reactions / 3 supports", c.Message);
        }

        [Fact]
        public void ReadCombinationsBranchesActionsByRule()
        {
            // Key 14 per combination: sub-record 0 holds the name, 1 the actions with three
            // factors and a name, and 2 the load cases with a factor. Combination 2 is written
            // first.
            var f = new CdbFile()
                .Add(14, 2, 0, CdbFile.Text("SLS CHAR", 17))
                .Add(14, 2, 1, 1f, 1f, 0.6f, CdbFile.Text("Q", 4))
                .Add(14, 1, 0, CdbFile.Text("ULS STATIC", 17))
                .Add(14, 1, 1, 1.35f, 1f, 1f, CdbFile.Text("G", 4))
                .Add(14, 1, 1, 1.5f, 0f, 0.7f, CdbFile.Text("Q", 4))
                .Add(14, 1, 2, 1, 1.35f).Add(14, 1, 2, 3, 1.5f);
            var c = Run(new ReadCombinations(), ("CDB", f.Save()));
            Assert.Equal(new[] { 1, 2 }, Out<int>(c, "Nr"));
            Assert.Equal(new[] { "ULS STATIC", "SLS CHAR" }, Out<string>(c, "Nm"));
            // The formula uses the first two factors of each action; the third (1 and 0.7) does
            // not appear.
            Assert.Equal("(1.35/1)·G + (1.5/0)·Q", Out<string>(c, "F")[0]);
            // Actions of both combinations in one list: G and Q from combination 1, then Q from
            // combination 2.
            Assert.Equal(new[] { "G", "Q", "Q" }, Out<string>(c, "A"));
            // Only combination 1 has load case records, 1 and 3, yet output 3 still has two
            // branches.
            Assert.Equal(new[] { 1, 3 }, Out<int>(c, "LC"));
            Assert.Equal(2, c.Params.Output[3].VolatileData.PathCount);
        }

        /// <summary>A design element at 35/0 along the straight axis id in KWH 3, with two section stations.</summary>
        internal static CdbFile Dsln(CdbFile f, int nr, int geo, string name, Point3d a, Point3d b)
        {
            // Header with name and axis number geo, then two stations at x = 0 and 1, both 0.4 by
            // 0.8. Two key 3 points make the axis straight from a to b.
            f.Add(35, 0, 0, nr, 1, 0, geo, CdbFile.Text(name, 17))
             .Add(35, 0, 1, nr, 0f, 0.4f, 0.8f).Add(35, 0, 1, nr, 1f, 0.4f, 0.8f);
            return f.Add(3, geo, 92, 0f, (float)a.X, (float)a.Y, (float)a.Z).Add(3, geo, 92, 1f, (float)b.X, (float)b.Y, (float)b.Z);
        }

        internal static CdbFile DslnForce(CdbFile f, int lc, int nr, float x, float n, float my)
            => f.Add(35, lc, 2, nr, x, n, 0f, 0f, 0f, my, 0f);

        [Fact]
        public void ReadDslnGivesGeometryAndForcesOfTheLoadCase()
        {
            var f = new CdbFile();
            Dsln(f, 1, 11, "D1", new Point3d(0, 0, 0), new Point3d(10, 0, 0));
            // Geo 0 gives this element an axis record numbered 0, and it ends up as the one with
            // no resolvable geometry.
            Dsln(f, 2, 0, "NoGeo", Point3d.Origin, Point3d.Origin);
            // Two LC 4 records for element 1, at x = 0 and 10; the LC 5 record must not appear in
            // the LC 4 run.
            DslnForce(f, 4, 1, 0f, -100f, 5f); DslnForce(f, 4, 1, 10f, -100f, -7f); DslnForce(f, 5, 1, 0f, 1f, 1f);
            string path = f.Save();
            var geo = Run(new ReadDsln(), ("CDB", path));
            Assert.Equal(new[] { "D1", "NoGeo" }, Out<string>(geo, "Nm"));
            // Without an LC input, no forces are read.
            Assert.Empty(Out(geo, "My"));
            Assert.Equal(new[] { "1 design element(s) had no resolvable geometry." }, Messages(geo, Grasshopper.Kernel.GH_RuntimeMessageLevel.Remark));

            var lc4 = Run(new ReadDsln(), ("CDB", path), ("LC", 4));
            Assert.Equal(new[] { 5.0, -7.0 }, Out<double>(lc4, "My"));
            // Both elements contribute their two stations, so four depths of 0.8.
            Assert.Equal(new[] { 0.8, 0.8, 0.8, 0.8 }, Out<double>(lc4, "D").Select(v => System.Math.Round(v, 4)));
            Assert.Equal(10.0, Out<Curve>(lc4, "C")[0].PointAtEnd.X, 6);
            Assert.Equal("2 DSLN · LC 4", lc4.Message);
        }
    }
}
