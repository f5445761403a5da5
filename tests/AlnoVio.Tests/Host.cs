using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

// The host solves one component at a time, as the canvas does.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ALNOVIO.GH.Tests
{
    /// <summary>Runs a component as the stand-in host does: inputs set, solved in a document, outputs read.</summary>
    internal static class Host
    {
        public static IGH_Param Input(GH_Component c, string name)
            => c.Params.Input.First(p => p.NickName == name || p.Name == name);

        /// <summary>Sets each (input, value) pair, adds the component to a new document and solves it.</summary>
        public static T Run<T>(T c, params (string input, object value)[] inputs) where T : GH_Component
        {
            foreach (var (name, value) in inputs)
            {
                var p = Input(c, name);
                p.PersistentData.Clear();
                if (value is System.Collections.IEnumerable list && !(value is string))
                    foreach (var v in list) p.PersistentData.Add(p.Convert(v));
                else p.PersistentData.Add(p.Convert(value));
            }
            new GH_Document().AddObject(c, true);
            return c;
        }

        /// <summary>The output's items, branch by branch, goo unwrapped.</summary>
        public static List<object> Out(GH_Component c, string name)
            => c.Params.Output.First(p => p.NickName == name || p.Name == name).VolatileData.AllData()
                .Select(v => v is IGH_Goo g ? g.ScriptVariable() : v).ToList();

        public static List<T> Out<T>(GH_Component c, string name) => Out(c, name).Cast<T>().ToList();

        public static string[] Messages(GH_Component c, GH_RuntimeMessageLevel level) => c.RuntimeMessagesOf(level).ToArray();

        /// <summary>The calls the component's viewport preview makes, meshes first, then wires.</summary>
        public static List<Rhino.Display.DrawCall> Draw(GH_Component c)
        {
            var a = new GH_PreviewArgs();
            c.DrawViewportMeshes(a);
            c.DrawViewportWires(a);
            return a.Display.Calls;
        }

        /// <summary>Lays out the component's attributes at the origin, as the host example does.</summary>
        public static GH_Attributes<GH_Component> Layout(GH_Component c)
        {
            c.Attributes.Pivot = PointF.Empty;
            c.Attributes.PerformLayout();
            return c.Attributes;
        }

        /// <summary>A private field of the attributes, such as a control's rectangle, after a fresh layout.</summary>
        public static T Field<T>(GH_Attributes<GH_Component> attributes, string name)
        {
            Layout(attributes.Owner);
            return (T)attributes.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(attributes);
        }

        /// <summary>A private field of the component, such as a preview list.</summary>
        public static T Field<T>(GH_Component c, string name)
            => (T)c.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c);

        /// <summary>A left mouse-down at the centre of r, after a fresh layout.</summary>
        public static GH_ObjectResponse Click(GH_Component c, RectangleF r)
        {
            var attr = Layout(c);
            using (var bmp = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(bmp))
                return attr.RespondToMouseDown(new GH_Canvas(g),
                    new GH_CanvasMouseEvent(MouseButtons.Left, new PointF(r.X + r.Width / 2, r.Y + r.Height / 2)));
        }

        /// <summary>Writes the state of one component and reads it into another, as saving and opening do.</summary>
        public static T RoundTrip<T>(GH_Component saved, T opened) where T : GH_Component
        {
            var a = new GH_Archive();
            saved.Write(a);
            opened.Read(a);
            return opened;
        }
    }
}
