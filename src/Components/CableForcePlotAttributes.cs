/*
 * Adds an interactive settings panel below a CableForcePlot component's inputs on the Grasshopper
 * canvas: two source chips, four plot-direction chips, a scale slider, two checkboxes and a
 * gradient bar with an optional legend. Layout widens the body to a minimum width, adds a fixed
 * panel height and moves the output parameters right by any widening. It then stacks the hit
 * rectangles downward from the top of the panel. Render and RespondToMouseDown both read those
 * rectangles and the host's state, so they rely on Layout having run first. Every change made by a
 * click goes through Set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    public class CableForcePlotAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// The body is widened to at least this many pixels so the four direction chips stay
        /// readable.
        /// </summary>
        private const int MinWidth = 176;

        /// <summary>
        /// This is null when the owner is not a CableForcePlot, and every render and click path
        /// checks for that before reading state.
        /// </summary>
        private CableForcePlot Host => Owner as CableForcePlot;

        /// <summary>
        /// The index of each rectangle is the index into SourceNames or DirNames and is also the
        /// value stored in the matching state property.
        /// </summary>
        private readonly RectangleF[] _srcRects = new RectangleF[2];
        private readonly RectangleF[] _dirRects = new RectangleF[4];
        private RectangleF _scaleRect, _fillRect, _valuesRect, _gradientRect;

        /// <summary>
        /// This is cached in Layout so that Render draws the legend labels only when Layout
        /// reserved the extra 14-pixel row.
        /// </summary>
        private bool _legendShown;
        private float _panelH;

        public CableForcePlotAttributes(CableForcePlot owner) : base(owner) { }

        protected override void Layout()
        {
            base.Layout();

            // The right edge is captured before widening so the shift applied to the outputs can
            // be measured.
            float oldRight = Bounds.Right;
            RectangleF b = Bounds;
            if (b.Width < MinWidth) b.Width = MinWidth;

            _legendShown = Host != null && Host.HasLegend;

            // The rows sum to 182 pixels, or 196 when the legend row is added.
            _panelH = 32f;
            _panelH += 32f;
            _panelH += 38f;
            _panelH += 44f;
            _panelH += 32f;
            if (_legendShown) _panelH += 14f;
            _panelH += 4f;

            b.Height += _panelH;
            Bounds = b;

            // Output grips sit on the right edge. If a 120-wide body is widened to 176, it yields
            // a shift of 56, which keeps the outputs from overlapping the panel.
            float shift = Bounds.Right - oldRight;
            if (shift > 0 && Owner != null)
                foreach (var op in Owner.Params.Output)
                {
                    op.Attributes.Pivot =
                        new PointF(op.Attributes.Pivot.X + shift, op.Attributes.Pivot.Y);
                    RectangleF r = op.Attributes.Bounds;
                    op.Attributes.Bounds =
                        new RectangleF(r.X + shift, r.Y, r.Width, r.Height);
                }

            // the plot panel below the inputs
            float left = Bounds.X + 4f, width = Bounds.Width - 8f;
            // Each row starts 14 pixels below its slot because Render draws that row's header 14
            // pixels above the rectangle.
            float y = Bounds.Bottom - _panelH + 14f;
            // Two chips share the width with one 3-pixel gap, so an inner width of 168 gives chips
            // 82.5 wide.
            float sw = (width - 3f) / 2f;
            for (int i = 0; i < 2; i++)
                _srcRects[i] = new RectangleF(left + i * (sw + 3f), y, sw, 18f);
            y += 32f;
            // Four chips and three 3-pixel gaps, so an inner width of 168 gives chips 39.75 wide.
            float dw = (width - 9f) / 4f;
            for (int i = 0; i < 4; i++)
                _dirRects[i] = new RectangleF(left + i * (dw + 3f), y, dw, 18f);
            y += 18f;
            y += 18f;                                   // scale header
            _scaleRect = new RectangleF(left, y, width, 16f);
            y += 20f;
            y += 4f;
            _fillRect = new RectangleF(left, y, width, 18f);
            y += 20f;
            _valuesRect = new RectangleF(left, y, width, 18f);
            y += 20f;
            y += 18f;                                   // gradient header
            _gradientRect = new RectangleF(left, y, width, 14f);
        }

        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            base.Render(canvas, g, channel);
            // The panel is drawn only on the Objects channel, and only once a valid host exists.
            if (channel != GH_CanvasChannel.Objects || Host == null) return;

            float left = Bounds.X + 4f;

            PanelWidgets.Header(g, "Source", left, _srcRects[0].Y - 14f);
            for (int i = 0; i < 2; i++)
                PanelWidgets.Chip(g, _srcRects[i], CableForcePlot.SourceNames[i],
                                  i == Host.SourceState);

            PanelWidgets.Header(g, "Plot Direction (local)", left, _dirRects[0].Y - 14f);
            for (int i = 0; i < 4; i++)
                PanelWidgets.Chip(g, _dirRects[i], CableForcePlot.DirNames[i],
                                  i == Host.PlotDirState);

            // ScaleState is a 0–1 fraction shown as a rounded percentage, so 0.347 reads as "35%".
            PanelWidgets.Header(g, $"Scale  {Math.Round(Host.ScaleState * 100)}%", left,
                                _scaleRect.Y - 14f);
            Slider(g, _scaleRect, Host.ScaleState);

            PanelWidgets.Check(g, _fillRect, "Fill diagram", Host.FillState);
            PanelWidgets.Check(g, _valuesRect, "Show values", Host.ValuesState);

            PanelWidgets.Header(g, _legendShown ? Host.LegendLabel : "Gradient", left,
                                _gradientRect.Y - 14f);
            // Without VsState, a settings object carrying only the colour mode is built, so the
            // bar still shows the current scheme.
            PanelWidgets.GradientBar(g, _gradientRect, Host.VsState ?? new VisSettingsData { ColorMode = Host.ColorModeState });
            if (_legendShown)
                PanelWidgets.MinMax(g, _gradientRect, Host.LegendMin, Host.LegendMax);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left && Host != null)
            {
                var p = e.CanvasLocation;
                for (int i = 0; i < 2; i++)
                    if (_srcRects[i].Contains(p))
                    {
                        int v = i;
                        return Set(() => Host.SourceState = v);
                    }
                for (int i = 0; i < 4; i++)
                    if (_dirRects[i].Contains(p))
                    {
                        int v = i;
                        return Set(() => Host.PlotDirState = v);
                    }
                if (_fillRect.Contains(p)) return Set(() => Host.FillState = !Host.FillState);
                if (_valuesRect.Contains(p)) return Set(() => Host.ValuesState = !Host.ValuesState);
                if (_scaleRect.Contains(p))
                {
                    // The click is mapped onto the track, which is inset 2 pixels at each end, and
                    // clamped to 0–1. With X 0 and width 168, a click at x 84 gives (84−2)/164 =
                    // 0.5.
                    double v = Math.Max(0, Math.Min(1, (p.X - (_scaleRect.X + 2)) / (_scaleRect.Width - 4)));
                    return Set(() => Host.ScaleState = v);
                }
                if (_gradientRect.Contains(p))
                    return Set(() => Host.ColorModeState = (Host.ColorModeState + 1) % 4);
            }
            // Right clicks and clicks outside the panel fall through to the default handling.
            return base.RespondToMouseDown(canvas, e);
        }

        /// <summary>
        /// The knob position uses the same 2-pixel inset and clamp as the click mapping, so the
        /// knob lands where the user clicked.
        /// </summary>
        private static void Slider(Graphics g, RectangleF r, double t)
        {
            float cy = r.Y + r.Height / 2f;
            using (var p = new Pen(Color.FromArgb(150, 150, 150), 3f))
                g.DrawLine(p, r.X + 2, cy, r.Right - 2, cy);
            float x = r.X + 2 + (float)(Math.Max(0, Math.Min(1, t))) * (r.Width - 4);
            // The 8×12 knob is centred on both the value position and the track line.
            var knob = new RectangleF(x - 4, cy - 6, 8, 12);
            using (var b = new SolidBrush(PanelWidgets.Accent))
                g.FillRectangle(b, knob);
            g.DrawRectangle(Pens.Gray, knob.X, knob.Y, knob.Width, knob.Height);
        }

        /// <summary>
        /// The undo record is made before the mutation so it holds the prior state. The solution is
        /// expired after it so the recompute sees the new value. Returning Handled stops the base
        /// class also treating the click as a selection.
        /// </summary>
        private GH_ObjectResponse Set(Action apply)
        {
            Host.RecordUndoEvent("CableForcePlot UI");
            apply();
            Host.ExpireSolution(true);
            return GH_ObjectResponse.Handled;
        }
    }
}
