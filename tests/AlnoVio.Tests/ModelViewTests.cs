/*
 * Builds small CDBs with the Model, Geometry and Result test writers and runs ModelView or
 * DslnView on them through Host.Run. The tests then inspect outputs, private preview lists read by
 * reflection, and the draw calls recorded by Host.Draw. Panel tests lay out the component's
 * attributes, click a control rectangle read from a private field, and compare SolutionCount
 * before and after to show the click started a new solve.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino.Display;
using Rhino.Geometry;
using ALNOVIO.GH.Components;
using Xunit;
using static ALNOVIO.GH.Core.CdbRecords;
using static ALNOVIO.GH.Tests.Host;

namespace ALNOVIO.GH.Tests
{
    /// <summary>Model View and DSLN View through the component, each on a CDB the test writes.</summary>
    public unsafe class ModelViewTests
    {
        /// <summary>
        /// Two beams (one with section geometry), a quad and a triangle, two springs (one to an
        /// unknown node) and, for LC 2, a displacement of node 2 and a reaction at fixed node 1.
        /// </summary>
        static string Model()
        {
            var f = new CdbFile();
            // Node 1 is given 7 as its last argument, the value the support count and reactions
            // below depend on.
            ModelTests.Node(f, 1, 0, 0, 0, 7); ModelTests.Node(f, 2, 4, 0, 0); ModelTests.Node(f, 3, 4, 3, 0);
            ModelTests.Node(f, 4, 0, 3, 0); ModelTests.Node(f, 5, 8, 0, 0);
            // Beam 10001 uses section 1, which gets polygon geometry next; beam 10002 uses section
            // 9, which is never written.
            ModelTests.Beam(f, 10001, 1, 2, 1); ModelTests.Beam(f, 10002, 2, 5, 9);
            GeometryTests.RectSection(f, 1, 0.4f, 0.8f);
            // Quad 20002 has only three nodes, so it is the triangle.
            ModelTests.Quad(f, 20001, 0.2f, 1, 2, 3, 4); ModelTests.Quad(f, 20002, 0.2f, 2, 5, 3);
            var s1 = new CSpring { Nr = 30001 }; s1.Node[0] = 5; s1.Node[1] = 4;
            // Spring 30002 points at node 99, which no node record defines.
            var s2 = new CSpring { Nr = 30002 }; s2.Node[0] = 4; s2.Node[1] = 99;
            f.Struct(170, 0, s1).Struct(170, 0, s2);
            // Load case 2: node 2 moves Uz = -0.01 and node 1 carries Pz = 100 and My = 20, used
            // by the deformation and reaction tests.
            f.Struct(24, 2, new CNodeDisplacement { Nr = 2, Uz = -0.01f, Pz = 7 });
            f.Struct(24, 2, new CNodeDisplacement { Nr = 1, Pz = 100, My = 20 });
            return f.Save();
        }

        static object Get(object o, string name)
            => o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        [Fact]
        public void ModelViewBuildsSectionBodiesThickQuadsAndLines()
        {
            var c = Run(new ModelView(), ("CDB", Model()));
            // Only one spring is counted because spring 30002 ends at the unknown node 99.
            Assert.Equal("5 nodes, 2 beams, 2 quads, 0 cables, 0 trusses, 1 springs, 0 constraints, 3 supports",
                Out<string>(c, "S").Single());
            Assert.Equal("5 elements", c.Message);
            // The sectioned beam's body, the quad mesh and one cap at free end 1 (end 2 is shared).
            var shaded = Draw(c).Where(d => d.Kind == "DrawMeshShaded").Select(d => d.Mesh).ToList();
            Assert.Equal(3, shaded.Count);
            // The body's Z extent equals the 0.8 depth of section 1.
            Assert.Equal(0.8, shaded[0].GetBoundingBox(false).Diagonal.Z, 4);
            var quads = shaded[1].GetBoundingBox(false);
            // Ten vertices are the five distinct nodes of the quad and triangle, once on each
            // face, so shared corners are not duplicated.
            Assert.Equal(10, shaded[1].Vertices.Count);
            Assert.Equal(0.2, quads.Diagonal.Z, 5);
            // A 0.2 thickness centred on the mid-surface: Z runs from -0.1 to 0.1; X reaches 8 at
            // node 5.
            Assert.Equal(0.1, quads.Max.Z, 5); Assert.Equal(8, quads.Max.X);
            // Only beam 10002 stays a plain line, since its section 9 has no geometry.
            Assert.Equal(new Line(new Point3d(4, 0, 0), new Point3d(8, 0, 0)), Field<List<Line>>(c, "_beamLines").Single());
            // Spring 30001 runs from node 5 at (8, 0, 0) to node 4 at (0, 3, 0).
            Assert.Equal(new Line(new Point3d(8, 0, 0), new Point3d(0, 3, 0)), Field<List<Line>>(c, "_springLines").Single());
        }

        [Fact]
        public void ModelViewDeformsColoursByMaterialDrawsReactionsAndFilters()
        {
            string path = Model();
            var c = Run(new ModelView { DeformState = true, ShowReactions = true, ColourByState = 1, BeamSections = false, QuadThickness = false },
                ("CDB", path), ("LC", 2), ("DS", 100.0), ("RS", 0.01));
            Assert.Equal(-1, Field<List<Line>>(c, "_beamLines")[0].To.Z, 5);
            var mesh = Assert.Single(Field<List<Mesh>>(c, "_meshes"));
            // With thickness off the quads form one mesh, and node 2 pulls its lowest point to Z =
            // -1.
            Assert.Equal(-1, mesh.GetBoundingBox(false).Min.Z, 5);
            Assert.Equal(Color.FromArgb(200, 90, 90), Field<List<DisplayMaterial>>(c, "_materials")[0].Diffuse);
            // Node 2 has a record but no support, so only node 1 gets a reaction.
            var r = Assert.Single(Field<IList>(c, "_reactions").Cast<object>());
            // Node 1 is at the origin: Pz 100 × RS 0.01 = 1 gives the force tip, and My 20 × 0.01
            // = 0.2 along Y gives the moment tip.
            Assert.Equal(new Point3d(0, 0, 1), Get(r, "FTip"));
            Assert.Equal(new Point3d(0, 0.2, 0), Get(r, "MTip"));
            Assert.Equal("5 elements · LC 2 ×100", c.Message);

            // With Grp 1 the beams 10001 and 10002 stay, while the 2000x quads and the 3000x
            // spring drop out.
            var g1 = Run(new ModelView(), ("CDB", path), ("Grp", 1));
            Assert.StartsWith("5 nodes, 2 beams, 0 quads, 0 cables, 0 trusses, 0 springs", Out<string>(g1, "S").Single());
        }

        [Fact]
        public void ModelViewPanelClickTogglesBeamsAndResolves()
        {
            var c = Run(new ModelView(), ("CDB", Model()));
            // Kept so the check after the click can show a new solve ran.
            int n = c.SolutionCount;
            // The first show rectangle is the beam toggle; the click must be handled and must turn
            // ShowBeams off.
            Assert.Equal(GH_ObjectResponse.Handled, Click(c, Field<RectangleF[]>(Layout(c), "_showRects")[0]));
            Assert.False(c.ShowBeams);
            Assert.True(c.SolutionCount > n);
            Assert.StartsWith("5 nodes, 2 quads,", Out<string>(c, "S").Single());
            // Hiding beams removes the beam body and its cap, leaving only the quad mesh shaded.
            Assert.Single(Draw(c), d => d.Kind == "DrawMeshShaded");
        }

        /// <summary>
        /// Design elements 1 and 2 along X at y = 0 and y = 5; element 1 has a section box and an
        /// My peak of 100 at mid-length, element 2 a constant My of -50, in LC 1.
        /// </summary>
        static string Dsln()
        {
            var f = new CdbFile();
            // Key 35/0 sub-record 0 headers for elements 1 and 2, naming axis 11 and axis 12.
            f.Add(35, 0, 0, 1, 0, 0, 11, CdbFile.Text("D1", 17)).Add(35, 0, 0, 2, 0, 0, 12, CdbFile.Text("D2", 17));
            // Section stations exist only for element 1, at x = 0 and 10, both 0.3 by 0.6.
            f.Add(35, 0, 1, 1, 0f, 0.3f, 0.6f).Add(35, 0, 1, 1, 10f, 0.3f, 0.6f);
            ModelTests.Line3(f, 11, new Point3d(0, 0, 0), new Point3d(10, 0, 0));
            ModelTests.Line3(f, 12, new Point3d(0, 5, 0), new Point3d(10, 5, 0));
            // Key 35 record 1, sub-record 2: element, station x, then My in the sixth value after
            // x.
            foreach (var (nr, x, my) in new[] { (1, 0f, 0f), (1, 5f, 100f), (1, 10f, 0f), (2, 0f, -50f), (2, 10f, -50f) })
                f.Add(35, 1, 2, nr, x, 0f, 0f, 0f, 0f, my, 0f);
            return f.Save();
        }

        [Fact]
        public void DslnViewDrawsForceDiagramsScaledToTheModel()
        {
            var c = Run(new DslnView(), ("CDB", Dsln()), ("LC", 1));
            // One force curve per design element.
            Assert.Equal(2, Out<Curve>(c, "D").Count);
            Assert.Equal(new[] { "0", "100", "0", "-50", "-50" }, Out<string>(c, "L"));
            // amp = 0.5 * 0.25 * |(10, 5, 0)| / 100, so the peak of 100 stands 1.398 above the line.
            double amp = 0.125 * System.Math.Sqrt(125) / 100;
            var max = Out<Point3d>(c, "Mx").Single();
            Assert.Equal(5, max.X, 6); Assert.Equal(100 * amp, max.Z, 5);
            Assert.Equal(-50 * amp, Out<Point3d>(c, "Mn").Single().Z, 5);
            // The legend's first entry is the maximum 100 and its tenth the minimum -50.
            Assert.Equal(new[] { "100", "-50" }, Out<string>(c, "Leg").Where((s, i) => i == 0 || i == 9));
            Assert.Equal("2 DSLN · My", c.Message);
            // Each diagram is also drawn as a false-colour mesh.
            Assert.Equal(2, Draw(c).Count(d => d.Kind == "DrawMeshFalseColors"));
        }

        [Fact]
        public void DslnViewPanelClickSwitchesToSectionMode()
        {
            var c = Run(new DslnView(), ("CDB", Dsln()), ("LC", 1));
            int n = c.SolutionCount;
            // The second mode rectangle sets ModeState to 1, and the click re-solves the
            // component.
            Assert.Equal(GH_ObjectResponse.Handled, Click(c, Field<RectangleF[]>(Layout(c), "_modeRects")[1]));
            Assert.Equal(1, c.ModeState);
            Assert.True(c.SolutionCount > n);
            // In this mode the force diagram output is empty.
            Assert.Empty(Out(c, "D"));
            // Only element 1 has section stations: a box of 8 corners, drawn shaded.
            Assert.Equal(8, ((Mesh)Out(c, "M").Single()).Vertices.Count);
            Assert.Single(Draw(c), d => d.Kind == "DrawMeshShaded");
        }
    }
}
