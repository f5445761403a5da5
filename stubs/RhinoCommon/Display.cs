// Stand-in for RhinoCommon, written for this project: covers only what the AlnoVio plug-in calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    public enum CoordinateSystem { World = 0, Screen = 3 }
    public enum TextHorizontalAlignment { Left = 0, Center = 1, Right = 2 }
    public enum TextVerticalAlignment { Top = 0, Middle = 3, Bottom = 5 }
}

namespace Rhino.Display
{
    public class DisplayMaterial
    {
        public DisplayMaterial(Color diffuse) { Diffuse = diffuse; }
        public DisplayMaterial(Color diffuse, double transparency) { Diffuse = diffuse; Transparency = transparency; }
        public Color Diffuse { get; set; }
        /// <summary>0 = opaque, 1 = fully transparent.</summary>
        public double Transparency { get; set; }
    }

    /// <summary>Text drawn in a plane.</summary>
    public class Text3d : IDisposable
    {
        public Text3d(string text, Plane plane, double height) { Text = text; TextPlane = plane; Height = height; }
        public string Text { get; set; }
        public Plane TextPlane { get; set; }
        public double Height { get; set; }
        public TextHorizontalAlignment HorizontalAlignment { get; set; }
        public TextVerticalAlignment VerticalAlignment { get; set; }
        public void Dispose() { }
    }

    /// <summary>One recorded draw call: the method name and the mesh argument, if any.</summary>
    public class DrawCall
    {
        public DrawCall(string kind, Mesh mesh) { Kind = kind; Mesh = mesh; }
        public string Kind { get; }
        public Mesh Mesh { get; }
    }

    /// <summary>
    /// Fixed top view: camera above the XY plane looking down -Z; screen is 800 x 600 pixels with
    /// the world origin at its centre, 10 pixels per unit, screen Y pointing down.
    /// </summary>
    public class RhinoViewport
    {
        private const double Scale = 10, Cx = 400, Cy = 300;

        public bool GetCameraFrame(out Plane frame)
        {
            frame = new Plane(new Point3d(0, 0, 100), Vector3d.XAxis, Vector3d.YAxis);
            return true;
        }

        public Transform GetTransform(CoordinateSystem sourceSystem, CoordinateSystem destinationSystem)
        {
            if (sourceSystem == destinationSystem) return Transform.Identity;
            if (sourceSystem == CoordinateSystem.World)
                return new Transform { M00 = Scale, M03 = Cx, M11 = -Scale, M13 = Cy, M22 = 1, M33 = 1 };
            return new Transform { M00 = 1 / Scale, M03 = -Cx / Scale, M11 = -1 / Scale, M13 = Cy / Scale, M22 = 1, M33 = 1 };
        }
    }

    /// <summary>Draws nothing: records each call in Calls so a host run can report what was drawn.</summary>
    public class DisplayPipeline
    {
        public DisplayPipeline() { }
        public List<DrawCall> Calls { get; } = new List<DrawCall>();
        public RhinoViewport Viewport { get; } = new RhinoViewport();

        private void Add(string kind, Mesh mesh = null) => Calls.Add(new DrawCall(kind, mesh));

        public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) => Add(nameof(DrawMeshShaded), mesh);
        public void DrawMeshFalseColors(Mesh mesh) => Add(nameof(DrawMeshFalseColors), mesh);
        public void DrawMeshWires(Mesh mesh, Color color) => Add(nameof(DrawMeshWires), mesh);
        public void DrawMeshWires(Mesh mesh, Color color, int thickness) => Add(nameof(DrawMeshWires), mesh);
        public void DrawLine(Line line, Color color, int thickness) => Add(nameof(DrawLine));
        public void DrawLine(Point3d from, Point3d to, Color color, int thickness) => Add(nameof(DrawLine));
        public void DrawPolyline(IEnumerable<Point3d> polyline, Color color, int thickness) => Add(nameof(DrawPolyline));
        public void DrawCurve(Curve curve, Color color, int thickness) => Add(nameof(DrawCurve));
        public void DrawDottedLine(Point3d from, Point3d to, Color color) => Add(nameof(DrawDottedLine));
        public void DrawArrow(Line line, Color color) => Add(nameof(DrawArrow));
        public void DrawArrowHead(Point3d tip, Vector3d direction, Color color, double screenSize, double worldSize) => Add(nameof(DrawArrowHead));
        public void DrawDot(Point3d worldPosition, string text, Color dotColor, Color textColor) => Add(nameof(DrawDot));
        public void Draw3dText(Text3d text, Color color) => Add(nameof(Draw3dText));
    }
}
