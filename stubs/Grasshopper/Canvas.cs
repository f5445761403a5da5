// Stand-in for Grasshopper's canvas and component attributes (Grasshopper.GUI,
// Grasshopper.GUI.Canvas, Grasshopper.Kernel.Attributes), written for this project: layout of a
// component body with its parameter grips, painting onto a System.Drawing Graphics by channel
// (the canvas paints Wires before Objects, and a component's body fills its whole Bounds), and
// mouse-down dispatch.
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.GUI.Canvas
{
    public enum GH_CanvasChannel { Wires, Objects }
    public enum GH_ObjectResponse { Ignore, Capture, Release, Handled }

    /// <summary>A canvas drawing onto one Graphics at scale 1.</summary>
    public class GH_Canvas
    {
        public GH_Canvas(Graphics graphics) { Graphics = graphics; }
        public Graphics Graphics { get; }
    }
}

namespace Grasshopper.GUI
{
    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(MouseButtons button, PointF canvasLocation)
        {
            Button = button; CanvasLocation = canvasLocation;
        }
        public MouseButtons Button { get; }
        public PointF CanvasLocation { get; }
    }
}

namespace Grasshopper.Kernel
{
    public abstract class GH_Attributes<T> : IGH_Attributes where T : class
    {
        protected GH_Attributes(T owner) { Owner = owner; }
        public T Owner { get; }
        public PointF Pivot { get; set; }
        public RectangleF Bounds { get; set; }

        public void PerformLayout() => Layout();
        protected virtual void Layout() { }

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel) => Render(canvas, canvas.Graphics, channel);
        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    }
}

namespace Grasshopper.Kernel.Attributes
{
    public class GH_ComponentAttributes : GH_Attributes<GH_Component>
    {
        /// <summary>Row height of a parameter grip, and width of the body's name column.</summary>
        private const float Row = 20f, NameW = 24f;

        public GH_ComponentAttributes(GH_Component owner) : base(owner) { }

        private static float TextW(System.Collections.Generic.IEnumerable<IGH_Param> ps)
        {
            float w = 20f;
            foreach (var p in ps) w = System.Math.Max(w, 6f * p.NickName.Length + 10f);
            return w;
        }

        /// <summary>Inputs in a column on the left, outputs on the right, the name between.</summary>
        protected override void Layout()
        {
            var ins = Owner.Params.Input; var outs = Owner.Params.Output;
            float inW = TextW(ins), outW = TextW(outs);
            float h = Row * System.Math.Max(1, System.Math.Max(ins.Count, outs.Count));
            Bounds = new RectangleF(Pivot.X, Pivot.Y, inW + NameW + outW, h);
            for (int i = 0; i < ins.Count; i++)
            {
                ins[i].Attributes.Bounds = new RectangleF(Pivot.X, Pivot.Y + i * Row, inW, Row);
                ins[i].Attributes.Pivot = new PointF(Pivot.X + inW / 2, Pivot.Y + i * Row + Row / 2);
            }
            for (int i = 0; i < outs.Count; i++)
            {
                float x = Pivot.X + inW + NameW;
                outs[i].Attributes.Bounds = new RectangleF(x, Pivot.Y + i * Row, outW, Row);
                outs[i].Attributes.Pivot = new PointF(x + outW / 2, Pivot.Y + i * Row + Row / 2);
            }
        }

        /// <summary>The body over the whole Bounds with its name and its parameters' names.</summary>
        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects) return;
            var b = Bounds;
            using (var fill = new SolidBrush(Color.FromArgb(200, 200, 200)))
                g.FillRectangle(fill, b);
            g.DrawRectangle(Pens.Black, b.X, b.Y, b.Width, b.Height);
            using (var ink = new SolidBrush(Color.Black))
            {
                g.DrawString(Owner.NickName, GH_FontServer.Standard, ink, b.X + b.Width / 2 - 3f * Owner.NickName.Length, b.Y + 2);
                foreach (var p in Owner.Params.Input)
                    g.DrawString(p.NickName, GH_FontServer.Small, ink, p.Attributes.Bounds.X + 2, p.Attributes.Bounds.Y + 4);
                foreach (var p in Owner.Params.Output)
                    g.DrawString(p.NickName, GH_FontServer.Small, ink, p.Attributes.Bounds.X + 2, p.Attributes.Bounds.Y + 4);
            }
        }
    }
}
