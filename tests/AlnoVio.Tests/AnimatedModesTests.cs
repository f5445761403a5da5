using System;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ALNOVIO.GH.Components;
using Xunit;
using static ALNOVIO.GH.Core.CdbRecords;
using static ALNOVIO.GH.Tests.Host;

namespace ALNOVIO.GH.Tests
{
    /// <summary>Animated Modes: a mode's deformed frame, its playback and its panel.</summary>
    public class AnimatedModesTests
    {
        /// <summary>A 4×3 plate on nodes 1-4, beam 10001 (1→2) and beam 20001 (2→3); LC 7 lifts nodes 2 and 3 at 2.5 Hz.</summary>
        private static string Model()
        {
            var f = new CdbFile();
            ModelTests.Node(f, 1, 0, 0, 0); ModelTests.Node(f, 2, 4, 0, 0);
            ModelTests.Node(f, 3, 4, 3, 0); ModelTests.Node(f, 4, 0, 3, 0);
            GeometryTests.RectSection(f, 1, 0.2f, 0.4f);
            ModelTests.Beam(f, 10001, 1, 2, 1); ModelTests.Beam(f, 20001, 2, 3, 1);
            ModelTests.Quad(f, 10001, 0.2f, 1, 2, 3, 4);
            f.Struct(24, 7, new CNodeDisplacement { Nr = 2, Uz = 0.02f })
             .Struct(24, 7, new CNodeDisplacement { Nr = 3, Ux = 0.01f, Uz = 0.04f });
            return ResultTests.Eigen(f, 7, 1, (float)(2 * Math.PI * 2.5), "Mode 1").Save();
        }

        [Fact]
        public void LightFrameMovesNodesByModeTimesAmplitudeAndPhaseSine()
        {
            // Phase 1.25 keeps 0.25; Loop gives 50·sin(π/4) ≈ 35.36. Group 1 leaves beam 20001 out.
            var c = Run(new AnimatedModes(), ("CDB", Model()), ("LC", new[] { 7 }), ("Grp", 1), ("P", 1.25));
            double k = 50 * Math.Sin(Math.PI / 4);
            var line = Assert.Single(Out<Line>(c, "L"));
            Assert.Equal(new Point3d(4, 0, 0.02f * k), line.To);
            var mesh = Out<Mesh>(c, "M")[0];
            Point3d v3 = mesh.Vertices[2];
            Assert.Equal(4 + 0.01f * k, v3.X, 4); Assert.Equal(0.04f * k, v3.Z, 4);
            // Nodes 1 and 4 have no displacement: the low end of the scale; node 3 the high end.
            Assert.Equal(mesh.VertexColors[0], mesh.VertexColors[3]);
            Assert.NotEqual(mesh.VertexColors[0], mesh.VertexColors[2]);
            Assert.Equal(2.5, Out<double>(c, "f")[0], 4);
            Assert.Equal("LC7 2.50Hz  φ0.25", c.Message);

            var calls = Draw(c);
            Assert.Equal(new[] { "DrawMeshFalseColors", "DrawLine" }, calls.Select(x => x.Kind));
            Assert.Same(mesh, calls[0].Mesh);
        }

        [Fact]
        public void PlayClickStartsScheduledSolutionsThatAdvancePhaseAndFrame()
        {
            var c = Run(new AnimatedModes(), ("CDB", Model()), ("LC", new[] { 7 }));
            int solved = c.SolutionCount;
            Assert.Equal(GH_ObjectResponse.Handled, Click(c, Field<RectangleF>(Layout(c), "_playRect")));
            Assert.True(c.PlayState);
            Assert.Equal(solved + 1, c.SolutionCount);
            Assert.Equal(1, Out<int>(c, "Fr")[0]);
            double p1 = Out<double>(c, "P")[0];

            // The scheduled solution runs after its 30 ms delay, so at 0.5 Hz the phase grows by
            // at least 0.015 and at most what the 0.2 s cap allows.
            Assert.True(c.OnPingDocument().RunScheduledSolution());
            Assert.Equal(2, Out<int>(c, "Fr")[0]);
            double p2 = Out<double>(c, "P")[0];
            Assert.InRange(p2 - p1, 0.015, 0.1);
            Assert.Equal(0.02f * 50 * Math.Sin(Math.PI * p2), Out<Line>(c, "L")[0].To.Z, 6);
            Assert.StartsWith("▶ LC7 2.50Hz", c.Message);
        }

        [Fact]
        public void FullClickDrawsDeformedSectionBodiesCapsAndShell()
        {
            // Phase 0.5 gives the full amplitude 50: node 2 rises by 1, node 3 by 2.
            var c = Run(new AnimatedModes(), ("CDB", Model()), ("LC", new[] { 7 }), ("P", 0.5));
            int solved = c.SolutionCount;
            Assert.Equal(GH_ObjectResponse.Handled, Click(c, Field<RectangleF>(Layout(c), "_renderB")));
            Assert.Equal(1, c.RenderState);
            Assert.Equal(solved + 1, c.SolutionCount);

            Assert.Empty(Out<Line>(c, "L"));
            var bb = Out<Mesh>(c, "M")[0].GetBoundingBox(false);
            // Beam 20001's end section (0.2 × 0.4) sits on node 3 at (4.5, 3, 2).
            Assert.Equal(2.2, bb.Max.Z, 4); Assert.Equal(-0.2, bb.Min.Z, 4); Assert.Equal(4.6, bb.Max.X, 4);

            // Two bodies, caps at the free ends 1 and 3, and the shell, all in vertex colours.
            Assert.Equal(Enumerable.Repeat("DrawMeshFalseColors", 5), Draw(c).Select(x => x.Kind));
        }
    }
}
