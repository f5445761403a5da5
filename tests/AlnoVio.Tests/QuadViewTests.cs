/*
 * Runs Quad View on the two-quad slab from Slab, adding displacement or stress records first where
 * a test needs them. Modes are set through the component's state properties or by a simulated
 * click on the panel. The tests check labels, extreme points, legend text, deformed geometry and
 * the preview's draw calls. Expected numbers are traced from the slab data: mxx 4 and -2,
 * thickness 0.2 and unit quads.
 */
using System.Collections.Generic;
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
    /// <summary>Quad View on a slab of two 1 x 1 quads the test writes.</summary>
    public class QuadViewTests
    {
        /// <summary>Quads 10001 (x 0..1) and 10002 (x 1..2), 0.2 thick, with mxx 4 and -2 under LC 1.</summary>
        private static CdbFile Slab()
        {
            var f = new CdbFile();
            // Nodes 1 to 4 form the unit square and nodes 5 and 6 extend it to x 2. Quad 10002
            // uses nodes 2, 5, 6 and 3, so the quads share the edge from node 2 to node 3.
            ModelTests.Node(f, 1, 0, 0, 0); ModelTests.Node(f, 2, 1, 0, 0); ModelTests.Node(f, 3, 1, 1, 0);
            ModelTests.Node(f, 4, 0, 1, 0); ModelTests.Node(f, 5, 2, 0, 0); ModelTests.Node(f, 6, 2, 1, 0);
            ModelTests.Quad(f, 10001, 0.2f, 1, 2, 3, 4); ModelTests.Quad(f, 10002, 0.2f, 2, 5, 6, 3);
            // Force records go under key 210 with number 1, the load case the tests pass as LC.
            return f.Struct(210, 1, new CQuadForce { Nr = 10001, Mxx = 4 })
                    .Struct(210, 1, new CQuadForce { Nr = 10002, Mxx = -2 });
        }

        [Fact]
        public void ForcesColourEachQuadAndDeformTheShell()
        {
            // Only node 6 moves, by Uz 0.01, and DS 10 scales it to 0.1. That gives the Brep a top
            // at 0.1. The minimum quad 10002 has its centre at the average 0.1 / 4 = 0.025.
            var f = Slab().Struct(24, 1, new CNodeDisplacement { Nr = 6, Uz = 0.01f });
            var c = new QuadView { ModeState = 2 };
            c.Params.Output[2].Recipients.Add(new Grasshopper.Kernel.Parameters.Param_Brep());
            Run(c, ("CDB", f.Save()), ("LC", 1), ("DS", 10.0));
            Assert.Equal(new[] { "4", "-2" }, Out<string>(c, "L"));
            Assert.Equal(new Point3d(0.5, 0.5, 0), Out<Point3d>(c, "Mx")[0]);
            Assert.Equal(0.025, Out<Point3d>(c, "Mn")[0].Z, 5);
            // The legend's last entry, index 9, is the minimum, -2.
            Assert.Equal("-2", Out<string>(c, "Leg")[9]);
            Assert.Equal("2 quads · Forces mxx", c.Message);
            Assert.Equal(0.1, Out<Brep>(c, "B").Single().GetBoundingBox(false).Max.Z, 5);

            var calls = Draw(c);
            // Rainbow: the largest value red, the smallest blue; face 2's corners start at vertex 4.
            var m = calls.Single(k => k.Kind == "DrawMeshFalseColors").Mesh;
            Assert.Equal(Color.FromArgb(255, 0, 0), m.VertexColors[0]);
            Assert.Equal(Color.FromArgb(0, 0, 255), m.VertexColors[4]);
            Assert.Equal(6, calls.Count(k => k.Kind == "DrawLine"));   // boundary edges
        }

        [Fact]
        public void ThickenedQuadsAreSolidsWoundOneWay()
        {
            // ThicknessState extrudes each 0.2-thick quad into a closed solid.
            var c = Run(new QuadView { ModeState = 2, ThicknessState = true }, ("CDB", Slab().Save()), ("LC", 1));
            var m = Out<Mesh>(c, "M")[0];
            // Two closed boxes of 6 faces; each directed edge once means every face winds outward.
            Assert.Equal(12, m.Faces.Count);
            // Collects each face's directed edges as (vertex, next vertex) pairs, wrapping from
            // the last vertex to the first.
            var edges = m.Faces.SelectMany(f => { var v = f.IsQuad ? new[] { f.A, f.B, f.C, f.D } : new[] { f.A, f.B, f.C };
                return v.Select((a, i) => (a, v[(i + 1) % v.Length])); }).ToList();
            Assert.Equal(edges.Count, edges.Distinct().Count());
        }

        [Fact]
        public void ClickingStressesModeResolves()
        {
            var c = Run(new QuadView { ModeState = 2 }, ("CDB", Slab().Save()), ("LC", 1));
            int n = c.SolutionCount;
            // Lays out the attributes so that _modeRects holds the button rectangles the click
            // aims at.
            Layout(c);
            // Button 3 switches to stress mode; the click is handled and triggers a new solution.
            Assert.Equal(GH_ObjectResponse.Handled, Click(c, Field<RectangleF[]>(c.Attributes, "_modeRects")[3]));
            Assert.Equal(3, c.ModeState);
            Assert.True(c.SolutionCount > n);
            // No stress records: derived from mxx at the top fibre, 4 · 6 / 0.2² / 1000.
            Assert.Equal(new[] { "0.6", "-0.3" }, Out<string>(c, "L"));
            Assert.Equal("2 quads · Stresses σx Top", c.Message);
        }

        [Fact]
        public void StressRecordsWinAndTheBottomFibreFlipsBending()
        {
            // A stress record under key 220 for quad 10001 holds 1500, which is shown as 1.5. Quad
            // 10002 has no record and is still derived from mxx: on the bottom fibre, -(-2 · 6 /
            // 0.04 / 1000) = 0.3.
            var f = Slab().Add(220, 1, 10001, 1500f, 0f, 0f, 0f);
            var c = Run(new QuadView { ModeState = 3, FibreState = 1 }, ("CDB", f.Save()), ("LC", 1));
            Assert.Equal(new[] { "1.5", "0.3" }, Out<string>(c, "L"));
            Assert.Equal("2 quads · Stresses σx Bot", c.Message);
        }

        [Fact]
        public void DisplacementBandsAndLabelledIsolines()
        {
            var f = Slab();
            // Nodes 2 and 3 get 1 and nodes 5 and 6 get 2, while nodes 1 and 4 stay 0. So the
            // value grows linearly with x across the slab.
            foreach (var (nr, uz) in new[] { (2, 1f), (3, 1f), (5, 2f), (6, 2f) })
                f.Struct(24, 1, new CNodeDisplacement { Nr = nr, Uz = uz });
            // DS 0 leaves the mesh flat, and IsoState 2 asks for labelled isolines.
            var c = Run(new QuadView { ModeState = 1, IsoState = 2 }, ("CDB", f.Save()), ("LC", 1), ("DS", 0.0));
            // Labels are quad averages: (0 + 1 + 1 + 0) / 4 = 0.5 and (1 + 2 + 2 + 1) / 4 = 1.5.
            Assert.Equal(new[] { "0.5", "1.5" }, Out<string>(c, "L"));
            // Node 2 (value 1 of 0..2) lies in band 6 of 10, coloured at 5/9 of the gradient.
            Assert.Equal(Color.FromArgb(56, 255, 0), Out<Mesh>(c, "M")[0].VertexColors[1]);
            // Ten levels 2k/11, each a line across one quad at x = level.
            var labels = Field<List<(Point3d pt, string text)>>(c, "_isoLabels");
            Assert.Equal(10, labels.Count);
            // The first level, 2/11, rounds to 0.182 and is labelled where its line crosses y 0.5.
            Assert.Equal("0.182", labels[0].text);
            Assert.Equal(0, labels[0].pt.DistanceTo(new Point3d(2.0 / 11, 0.5, 0)), 9);
            // Ten isolines plus six feature edges, which are the seven slab edges less the shared
            // one.
            Assert.Equal(10 + 6, Field<List<Line>>(c, "_isoLines").Count + Field<List<Line>>(c, "_featureEdges").Count);
        }
    }
}
