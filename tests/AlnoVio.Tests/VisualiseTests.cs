/*
 * Checks Beam View, Tendon View and Value Tags on small models built with the ModelTests and
 * GeometryTests helpers. Run solves a component, and Preview wraps Draw's recorded calls so they
 * can be counted by kind or their meshes collected. Panel buttons are hit by clicking rectangles
 * read from private attribute fields. Each click is expected to change a state property and
 * trigger exactly one new solution.
 */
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
    /// <summary>Beam View, Tendon View and Value Tags: outputs, preview and panel.</summary>
    public class VisualiseTests
    {
        /// <summary>
        /// Two 5 m beams on the x axis share node 2 and use section 1, a 0.3 by 0.6 rectangle. In
        /// load case 1 node 2 moves down 0.1. The method returns the saved path.
        /// </summary>
        internal static string TwoBeams()
        {
            var f = new CdbFile();
            ModelTests.Node(f, 1, 0, 0, 0); ModelTests.Node(f, 2, 5, 0, 0); ModelTests.Node(f, 3, 10, 0, 0);
            ModelTests.Beam(f, 1, 1, 2, 1); ModelTests.Beam(f, 2, 2, 3, 1);
            GeometryTests.RectSection(f, 1, 0.3f, 0.6f);
            f.Struct(24, 1, new CNodeDisplacement { Nr = 2, Uz = -0.1f });
            return f.Save();
        }

        internal static DrawCallCount Preview(GH_Component c) => new DrawCallCount(Draw(c));

        internal sealed class DrawCallCount
        {
            private readonly System.Collections.Generic.List<Rhino.Display.DrawCall> _calls;
            public DrawCallCount(System.Collections.Generic.List<Rhino.Display.DrawCall> calls) { _calls = calls; }
            /// <summary>
            /// Counts the recorded calls of one kind, such as DrawMeshShaded.
            /// </summary>
            public int this[string kind] => _calls.Count(c => c.Kind == kind);
            /// <summary>
            /// Returns the meshes of the calls of one kind, in draw order.
            /// </summary>
            public Mesh[] Meshes(string kind) => _calls.Where(c => c.Kind == kind).Select(c => c.Mesh).ToArray();
        }

        [Fact]
        public void BeamViewSweepsSectionsAndColoursByDisplacementOnClick()
        {
            var c = Run(new BeamView(), ("CDB", TwoBeams()), ("LC", 1));
            Assert.Equal("CrossSection: 2 beams", c.Message);
            var p = Preview(c);
            Assert.Equal(4, p["DrawMeshShaded"]);   // two bodies and the two free-end caps
            // The lowest point is node 2's displacement, -0.1, plus half the 0.6 section depth
            // below it, so Min.Z is -0.4.
            Assert.Equal(-0.1, c.ClippingBox.Min.Z + 0.3, 3);

            int before = c.SolutionCount;
            // Button 1 selects the displacement mode.
            var r = Click(c, Field<RectangleF[]>(c.Attributes, "_modeRects")[1]);
            Assert.Equal(GH_ObjectResponse.Handled, r);
            Assert.Equal(1, c.ModeState);
            Assert.Equal(before + 1, c.SolutionCount);
            Assert.Equal("Displacement: 2 beams", c.Message);
            Assert.True(c.HasLegend);
            // The legend maximum is the size of node 2's Uz, 0.1.
            Assert.Equal(0.1, c.LegendMax, 6);
            Assert.All(Preview(c).Meshes("DrawMeshFalseColors"), m => Assert.True(m.VertexColors.Count == m.Vertices.Count));
            // Button 3 selects the SigV stress mode.
            Click(c, Field<RectangleF[]>(c.Attributes, "_modeRects")[3]);
            Assert.Equal("Stress[SigV]: 2 beams", c.Message);
        }

        [Fact]
        public void TendonViewColoursTubesByFactorAndPanelSwitchesResult()
        {
            var f = new CdbFile();
            // T1 falls from 1 to 0.8 and T2 rises from 0.9 to 1. So F gives each tendon's lowest
            // factor, and the summary spans 0.8 to 1.
            ModelTests.Tendon(f, 1, 101, "T1", (0f, 1f), (10f, 0.8f));
            ModelTests.Tendon(f, 2, 102, "T2", (0f, 0.9f), (10f, 1f));
            ModelTests.Line3(f, 101, new Point3d(0, 0, 0), new Point3d(10, 0, 0));
            ModelTests.Line3(f, 102, new Point3d(0, 1, 0), new Point3d(10, 1, 0));
            var c = Run(new TendonView(), ("CDB", f.Save()));
            Assert.Equal(new[] { 0.8, 0.9 }, Out<double>(c, "F").Select(v => System.Math.Round(v, 4)));
            Assert.Equal("2 tendon(s) | Factor 0.8..1", Out<string>(c, "S")[0]);
            var tubes = Preview(c).Meshes("DrawMeshFalseColors");
            Assert.Equal(2, tubes.Length);
            Assert.All(tubes, m => Assert.Equal(m.Vertices.Count, m.VertexColors.Count));

            // Result button 0 drops the factor colouring. The summary loses its range and the
            // tubes are drawn shaded.
            Assert.Equal(GH_ObjectResponse.Handled, Click(c, Field<RectangleF[]>(c.Attributes, "_resultRects")[0]));
            Assert.Equal(0, c.ResultState);
            Assert.Equal("2 tendon(s)", Out<string>(c, "S")[0]);
            Assert.Equal(2, Preview(c)["DrawMeshShaded"]);

            // A closed ring tendon: its tube joins the last ring to the first, a face per vertex.
            var ring = ModelTests.Tendon(new CdbFile(), 1, 101, "R", (0f, 1f))
                .Add(3, 101, 190, 1, 0.0, 1.0, 2.0, 3.0, 4.0);
            // A degree-1 curve through five points whose last repeats the first, over knots 0 to
            // 4, forms a closed 10 by 10 square.
            foreach (var (x, y) in new[] { (0.0, 0.0), (10.0, 0.0), (10.0, 10.0), (0.0, 10.0), (0.0, 0.0) })
                ring.Add(3, 101, 191, 0, 1.0, x, y, 0.0);
            var tube = Preview(Run(new TendonView(), ("CDB", ring.Save()))).Meshes("DrawMeshFalseColors").Single();
            Assert.Equal(tube.Vertices.Count, tube.Faces.Count);
        }

        [Fact]
        public void ValueTagsPrefixesLabelsAndHighlightsExtremesFromThePanel()
        {
            // The third label is not a number and still gets the prefix. Points are given as x;y;z
            // text.
            var c = Run(new ValueTags(), ("L", new[] { "1.5", "-2", "x" }),
                ("Pt", new[] { "0;0;0", "10;0;0", "20;0;0" }), ("T", "My"));
            Assert.Equal(new[] { "My: 1.5", "My: -2", "My: x" }, Out<string>(c, "T"));
            Assert.Equal(3, Preview(c)["Draw3dText"]);

            int before = c.SolutionCount;
            // The highlight button turns on HighlightExtremesState and triggers one new solution.
            Assert.Equal(GH_ObjectResponse.Handled, Click(c, Field<RectangleF>(c.Attributes, "_hiliteRect")));
            Assert.True(c.HighlightExtremesState);
            Assert.Equal(before + 1, c.SolutionCount);
        }
    }
}
