/*
 * Runs the Beam Diagram and Cable Force Plot components on small models written through CdbFile.
 * It checks their curves, meshes, colours, label points, message text and draw calls against
 * values traced by hand. Each model builder saves a fresh temporary file. The tests either set a
 * component's state properties before running it, or run it with defaults and then click a button
 * rectangle read from its layout, expecting the click to be handled and to start another solution.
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
    /// <summary>Beam Diagram and Cable Force Plot, each on a CDB the test writes.</summary>
    public unsafe class DiagramTests
    {
        /// <summary>Beam 10001 along X (L 4) and beam 20001 along Y (L 4), My at their stations.</summary>
        static string Beams()
        {
            var f = new CdbFile();
            ModelTests.Node(f, 1, 0, 0, 0); ModelTests.Node(f, 2, 4, 0, 0); ModelTests.Node(f, 3, 4, 4, 0);
            ModelTests.Beam(f, 10001, 1, 2, 1); ModelTests.Beam(f, 20001, 2, 3, 1);
            // Record 102 holds beam forces and record 105 beam stresses, both for load case 1.
            // Only beam 20001 has stress records, so only it appears once stresses are chosen.
            f.Struct(102, 1, new CBeamForce { Nr = 10001, X = 4, My = -1 })
             .Struct(102, 1, new CBeamForce { Nr = 10001, X = 0, My = 2 })
             .Struct(102, 1, new CBeamForce { Nr = 20001, X = 0, My = 3 })
             .Struct(102, 1, new CBeamForce { Nr = 20001, X = 2, My = 3 })
             .Struct(105, 1, new CBeamStress { Nr = 20001, X = 0, Sigv = 5 })
             .Struct(105, 1, new CBeamStress { Nr = 20001, X = 4, Sigv = 7 });
            return f.Save();
        }

        [Fact]
        public void BeamDiagramOffsetsStationsByValueTimesScale()
        {
            var c = Run(new BeamDiagram(), ("CDB", Beams()), ("LC", 1), ("PS", 0.5));
            var o = Out<Curve>(c, "C");
            // Base (0,0,0) → (4,0,0), then the tips reversed: My -1 at X 4, My 2 at X 0, along +z.
            Assert.Equal(new Point3d(4, 0, -0.5), o[0].PointAt(2));
            Assert.Equal(new Point3d(0, 0, 1), o[0].PointAt(3));
            // Beam 20001 starts at node 2 (4,0,0), so its station X 2 lies at (4,2,0), and My 3
            // times the scale 0.5 lifts that point by 1.5.
            Assert.Equal(new Point3d(4, 2, 1.5), o[1].PointAt(2));
            // Max 3 comes from beam 20001 and Min -1 from beam 10001, so the range spans both
            // beams.
            Assert.Equal(new[] { 3.0, -1.0 }, new[] { Out<double>(c, "Max")[0], Out<double>(c, "Min")[0] });
            var m = Out<Mesh>(c, "M");
            // One filled band mesh per beam.
            Assert.Equal(2, m.Count);
            // Blue-white-red over -1..3: My 2 is three quarters up, My -1 is blue.
            Assert.Equal(Color.FromArgb(255, 127, 127), m[0].VertexColors[0]);
            Assert.Equal(Color.FromArgb(0, 0, 255), m[0].VertexColors[2]);
            Assert.Empty(Out(c, "L"));
            Assert.True(c.HasLegend);
            Assert.Equal("2 beams · My", c.Message);
        }

        [Fact]
        public void BeamDiagramStressesFilterGroupAlongMinusYWithValues()
        {
            var c = new BeamDiagram { ResultState = 1, ComponentState = 9, PlotDirState = 3, ShowValuesState = true, FilledState = false };
            Run(c, ("CDB", Beams()), ("LC", 1), ("PS", 0.5), ("Grp", 2));
            // Beam 20001 runs along +Y, so its local y is -X and -y is +X.
            Assert.Equal(new[] { "5", "7" }, Out<string>(c, "L"));
            // Station X 0 sits on node 2 (4,0,0) and Sigv 5 times 0.5 pushes it 2.5 along +X.
            // Station X 4 sits on node 3 (4,4,0) and Sigv 7 times 0.5 pushes it 3.5.
            Assert.Equal(new[] { new Point3d(6.5, 0, 0), new Point3d(7.5, 4, 0) }, Out<Point3d>(c, "LP"));
            // FilledState false leaves out the band meshes, while the value labels stay.
            Assert.Empty(Out(c, "M"));
            Assert.Equal("1 beams · SigV", c.Message);
        }

        [Fact]
        public void BeamDiagramResultClickSwitchesToStresses()
        {
            var c = Run(new BeamDiagram(), ("CDB", Beams()), ("LC", 1));
            int n = c.SolutionCount;
            Assert.Equal(GH_ObjectResponse.Handled, Click(c, Field<RectangleF[]>(Layout(c), "_resultRects")[1]));
            // The second result button selects stresses with component 9, which the message names
            // SigV.
            Assert.Equal((1, 9), (c.ResultState, c.ComponentState));
            Assert.True(c.SolutionCount > n);
            // Only beam 20001's two stresses, 5 and 7, remain, so they become the range ends, and
            // the message counts one beam.
            Assert.Equal(new[] { 7.0, 5.0 }, new[] { Out<double>(c, "Max")[0], Out<double>(c, "Min")[0] });
            Assert.Equal("1 beams · SigV", c.Message);
        }

        /// <summary>Cable 1 along X and cable 2 along Y (model diagonal 10), truss 10001, with NX.</summary>
        static string Cables()
        {
            var f = new CdbFile();
            ModelTests.Node(f, 1, 0, 0, 0); ModelTests.Node(f, 2, 6, 0, 0); ModelTests.Node(f, 3, 6, 8, 0);
            var a = new CCable { Nr = 1 }; a.Node[0] = 1; a.Node[1] = 2;
            var b = new CCable { Nr = 2 }; b.Node[0] = 2; b.Node[1] = 3;
            var t = new CTruss { Nr = 10001 }; t.Node[0] = 1; t.Node[1] = 3;
            var u = new CTruss { Nr = 20001 }; u.Node[0] = 1; u.Node[1] = 2;
            // Kind 160 stores cables and kind 150 trusses. Records 162 and 152 then give load case
            // 1 an NX per element number: cables 40 and -20, trusses 8 and 9.
            f.Struct(160, 0, a).Struct(160, 0, b).Struct(150, 0, t).Struct(150, 0, u);
            f.Add(162, 1, 1, 40f).Add(162, 1, 2, -20f).Add(152, 1, 10001, 8f).Add(152, 1, 20001, 9f);
            return f.Save();
        }

        [Fact]
        public void CableForcePlotScalesBandsToTheModelSize()
        {
            var c = Run(new CableForcePlot(), ("CDB", Cables()), ("LC", 1));
            Assert.Equal(new[] { 40.0, -20.0 }, Out<double>(c, "NX"));
            Assert.Equal(new[] { "40", "-20" }, Out<string>(c, "L"));
            // 50% of a quarter of the diagonal 10 for |NX| 40: 1.25 up, so -20 sits 0.625 down.
            Assert.Equal(new[] { new Point3d(3, 0, 1.25), new Point3d(6, 4, -0.625) }, Out<Point3d>(c, "Pt"));
            // The summary counts the cable elements read and those with an NX, then gives the NX
            // range from its minimum to its maximum.
            Assert.Equal("2 cable elements, 2 with NX | NX -20..40", Out<string>(c, "S")[0]);
            Assert.Equal("2 Cable · LC 1", c.Message);
            var calls = Draw(c);
            var meshes = calls.Where(k => k.Kind == "DrawMeshFalseColors").Select(k => k.Mesh).ToList();
            // 40 is the top of the -20..40 range and comes out red; -20 is the bottom and comes
            // out blue.
            Assert.Equal(new[] { Color.FromArgb(255, 0, 0), Color.FromArgb(0, 0, 255) }, meshes.Select(m => m.VertexColors[0]));
            Assert.Equal(2, calls.Count(k => k.Kind == "DrawLine"));
            // With values left off by default, no text is drawn.
            Assert.DoesNotContain(calls, k => k.Kind == "Draw3dText");
        }

        [Fact]
        public void CableForcePlotTrussGroupOutlineWithTags()
        {
            var c = new CableForcePlot { SourceState = 1, FillState = false, ValuesState = true, PlotDirState = 2 };
            Run(c, ("CDB", Cables()), ("LC", 1), ("Grp", 1));
            Assert.Equal(new[] { 8.0 }, Out<double>(c, "NX"));
            // Truss 10001 runs (0,0,0) → (6,8,0); +Y is Z × axis, (-0.8, 0.6, 0), 1.25 off.
            var p = Out<Point3d>(c, "Pt")[0];
            // The offset is built from the unit axis (0.6, 0.8, 0), so X and Y are rounded to
            // absorb floating-point error before the exact comparison.
            Assert.Equal(new Point3d(2, 4.75, 0), new Point3d(System.Math.Round(p.X, 6), System.Math.Round(p.Y, 6), p.Z));
            // FillState false draws an outline polyline instead of a coloured mesh, and
            // ValuesState true adds the one text tag.
            Assert.Equal(new[] { "DrawLine", "DrawPolyline", "Draw3dText" }, Draw(c).Select(k => k.Kind));
        }

        [Fact]
        public void CableForcePlotSourceClickSwitchesToTruss()
        {
            var c = Run(new CableForcePlot(), ("CDB", Cables()), ("LC", 1));
            int n = c.SolutionCount;
            Assert.Equal(GH_ObjectResponse.Handled, Click(c, Field<RectangleF[]>(Layout(c), "_srcRects")[1]));
            // The second source button selects trusses.
            Assert.Equal(1, c.SourceState);
            Assert.True(c.SolutionCount > n);
            // No group input is given, so both trusses are kept: 10001 with NX 8 and 20001 with NX
            // 9.
            Assert.Equal(new[] { 8.0, 9.0 }, Out<double>(c, "NX"));
            Assert.Equal("2 Truss · LC 1", c.Message);
        }
    }
}
