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
            var r = new CLoadCaseCtrl { Kind = 1 };
            CdbFile.Pack(r.Rtex, title, 17);
            return f.Struct(12, lc, r);
        }

        internal static CdbFile Eigen(CdbFile f, int lc, int mode, float omega, string title)
        {
            var e = new CLcEige { Kind = 4, NrMode = mode, Omega = omega, Mk = 2f };
            CdbFile.Pack(e.Rtex, title, 17);
            return f.Struct(12, lc, e);
        }

        [Fact]
        public void ReadLoadCasesAndEigenvaluesShareKey12()
        {
            var f = new CdbFile();
            LoadCase(f, 1, "Dead load"); LoadCase(f, 3, "Traffic");
            Eigen(f, 2001, 1, (float)(2 * System.Math.PI), "Mode 1"); Eigen(f, 2002, 2, (float)(4 * System.Math.PI), "Mode 2");
            string path = f.Save();
            var lc = Run(new ReadLoadCases(), ("CDB", path));
            Assert.Equal(new[] { 1, 3, 2001, 2002 }, Out<int>(lc, "Nr"));
            Assert.Equal("Traffic", Out<string>(lc, "Title")[1]);

            var eig = Run(new ReadEigenvalues(), ("CDB", path));
            Assert.Equal(new[] { 2001, 2002 }, Out<int>(eig, "LC"));
            Assert.Equal(new[] { 1.0, 2.0 }, Out<double>(eig, "f").Select(v => System.Math.Round(v, 5)));
            Assert.Equal(new[] { 1.0, 0.5 }, Out<double>(eig, "T").Select(v => System.Math.Round(v, 5)));
        }

        [Fact]
        public void ReadDisplacementsFiltersNodes()
        {
            var f = new CdbFile()
                .Struct(24, 5, new CNodeDisplacement { Nr = 1, Ux = 3, Uz = 4 })
                .Struct(24, 5, new CNodeDisplacement { Nr = 2, Uy = 1 })
                .Struct(24, 5, new CNodeDisplacement { Nr = 3, Uy = 2 })
                .Struct(24, 6, new CNodeDisplacement { Nr = 1, Ux = 9 });
            var all = Run(new ReadDisplacements(), ("CDB", f.Save()), ("LC", 5));
            Assert.Equal(new[] { 5.0, 1.0, 2.0 }, Out<double>(all, "Mag"));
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
            var c = Run(new ReadQuadForces(), ("CDB", f.Save()), ("LC", 2), ("E", new[] { 2, 3 }));
            Assert.Equal(new[] { 6.0, 8.0 }, Out<double>(c, "mxx"));
            Assert.Equal(new[] { -2.0, -3.0 }, Out<double>(c, "nx"));
        }
    }
}
