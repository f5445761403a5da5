/*
 * Draws and handles a control panel added below the normal body of an AnimatedModes component, and
 * reads and writes that component's state. Layout widens the node and makes it taller by the panel
 * height, then moves the output grips to the new right edge. It also stores one hit rectangle for
 * each control. Render paints headers, a button, two sliders, three pairs of chips and a gradient
 * bar into those rectangles. A left click inside a rectangle changes one owner value. All clicks
 * except Play go through Set, which records undo and re-solves.
 */
using System;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Custom attributes for the Animated Modes component. Widens the node and renders a control panel of
    /// play / speed / amplitude / render / motion / colour / gradient / legend. <see cref="GH_Attributes{T}.RespondToMouseDown"/>
    /// edits the component fields directly.
    /// </summary>
    public class AnimatedModesAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Hides the base Owner with a typed view. The as-cast gives null when the owner is not an
        /// AnimatedModes, which is why Layout, Render and the mouse handler all test for null.
        /// </summary>
        private new AnimatedModes Owner
        {
            get { return base.Owner as AnimatedModes; }
        }

        /// <summary>
        /// Pixel sizes of the panel rows. Both the panel height and Layout's running y offset are
        /// built from them.
        /// </summary>
        private const int RowH = 20, Pad = 4, HeaderH = 14, MinWidth = 184;
        private const int ChipH = 18, ChipGap = 3, BarH = 14, SliderH = 16, TextH = 14;
        /// <summary>
        /// Upper ends of the sliders: a fraction of 0..1 maps to 0..5 for speed and to 0..200 for
        /// amplitude.
        /// </summary>
        private const double MaxSpeed = 5.0, MaxAmp = 200.0;

        // Body buttons.
        private RectangleF _playRect, _renderA, _renderB, _motBounce, _motLoop, _colUni, _colMag,
            _speedRect, _ampRect, _gradientRect;

        /// <summary>
        /// Cached in Layout, so Render draws the legend row only when the panel height has room for
        /// it, even if the owner's flag changes between the two calls.
        /// </summary>
        private bool _legendShown;
        /// <summary>
        /// Height of the control panel in pixels. Layout and Render both find the panel top as
        /// Bounds.Bottom minus this value.
        /// </summary>
        private float _panelH;

        public AnimatedModesAttributes(AnimatedModes owner) : base(owner) { }

        protected override void Layout()
        {
            base.Layout();

            float oldRight = Bounds.Right;
            RectangleF r = Bounds;
            if (r.Width < MinWidth) r.Width = MinWidth;

            _legendShown = Owner != null && Owner.HasLegend;
            // Without a legend this sums to 226 px. A legend adds HeaderH for a total of 240,
            // which makes room for the min/max text row under the gradient bar.
            _panelH = 4 + 30 +      // header + Play
                      30 +          // speed header+slider
                      30 +          // amplitude header+slider
                      32 +          // render header+chips
                      32 +          // motion header+chips
                      32 +          // colour header+chips
                      32 +          // gradient header+bar
                      (_legendShown ? HeaderH : 0) + 4;

            r.Height += _panelH;
            Bounds = r;

            // base.Layout placed the outputs against the old right edge, so they move by the
            // amount of widening. For example, a 120 px node widened to 184 shifts each output's
            // pivot and bounds 64 px to the right.
            float dx = Bounds.Right - oldRight;
            if (dx > 0 && Owner != null)
            {
                foreach (IGH_Param param in Owner.Params.Output)
                {
                    param.Attributes.Pivot = new PointF(param.Attributes.Pivot.X + dx,
                                                        param.Attributes.Pivot.Y);
                    var b = param.Attributes.Bounds;
                    param.Attributes.Bounds = new RectangleF(b.X + dx, b.Y, b.Width, b.Height);
                }
            }

            var pr = Bounds;
            float x = pr.X + Pad, w = pr.Width - 2 * Pad;
            // Starting HeaderH below the panel top leaves room for the "Animate" title that Render
            // draws there.
            float y = pr.Bottom - _panelH + HeaderH;   // body rows start below the summary header

            // Each later section moves y down by its header and then its control, in the same
            // order as the heights summed into _panelH. Only the Play row uses RowH, which leaves
            // 2 px under the 18 px button.
            _playRect = new RectangleF(x, y, w, TextH + 4);
            y += RowH;
            y += HeaderH;
            _speedRect = new RectangleF(x, y, w, SliderH);
            y += SliderH;
            y += HeaderH;
            _ampRect = new RectangleF(x, y, w, SliderH);
            y += SliderH;
            // Two chips share each row, with ChipGap between them. At the minimum width w is 176,
            // so each chip is 86.5 px wide.
            float cw = (w - ChipGap) / 2f;
            y += HeaderH;
            _renderA = new RectangleF(x, y, cw, ChipH); _renderB = new RectangleF(x + cw + ChipGap, y, cw, ChipH);
            y += ChipH;
            y += HeaderH;
            _motBounce = new RectangleF(x, y, cw, ChipH); _motLoop = new RectangleF(x + cw + ChipGap, y, cw, ChipH);
            y += ChipH;
            y += HeaderH;
            _colUni = new RectangleF(x, y, cw, ChipH); _colMag = new RectangleF(x + cw + ChipGap, y, cw, ChipH);
            y += ChipH;
            // This extra ChipH step is the header space above the gradient bar, 18 px instead of
            // HeaderH.
            y += ChipH;
            _gradientRect = new RectangleF(x, y, w, BarH);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            // The panel is drawn only on the Objects channel, over the component body, so it
            // paints once per frame rather than once per channel.
            if (channel != GH_CanvasChannel.Objects) return;
            if (Owner == null) return;

            float x = Bounds.X + Pad;
            Header(graphics, "Animate", x, Bounds.Bottom - _panelH + 1);

            // The label names the action a click would take, and the button fills with the active
            // colour while playing.
            Button(graphics, _playRect, Owner.PlayState ? "⏸  Pause" : "▶  Play", Owner.PlayState);
            // Speed / amplitude sliders.
            Header(graphics, string.Format("Speed  {0:0.0}/s", Owner.SpeedState), x, _speedRect.Y - HeaderH);
            // The fraction is not clamped here. Slider clamps it, so a state above the max pins
            // the knob at the right end.
            Slider(graphics, _speedRect, Owner.SpeedState / MaxSpeed);
            Header(graphics, string.Format("Amplitude  {0:0}", Owner.AmplitudeState), x, _ampRect.Y - HeaderH);
            Slider(graphics, _ampRect, Owner.AmplitudeState / MaxAmp);
            // Render mode / motion / colour toggles.
            Header(graphics, "Render", x, _renderA.Y - HeaderH);
            Chip(graphics, _renderA, RenderNames[0], Owner.RenderState == 0);
            Chip(graphics, _renderB, RenderNames[1], Owner.RenderState == 1);
            Header(graphics, "Motion", x, _motBounce.Y - HeaderH);
            // Motion is stored as one boolean, so Bounce is highlighted whenever LoopState is
            // false.
            Chip(graphics, _motBounce, MotionNames[0], !Owner.LoopState);
            Chip(graphics, _motLoop, MotionNames[1], Owner.LoopState);
            Header(graphics, "Colour", x, _colUni.Y - HeaderH);
            Chip(graphics, _colUni, ColourNames[0], Owner.ColorState == 0);
            Chip(graphics, _colMag, ColourNames[1], Owner.ColorState == 1);
            // Gradient row (legend colour map when present) + Min/Max annotation.
            Header(graphics, _legendShown ? Owner.LegendLabel : "Gradient", x, _gradientRect.Y - HeaderH);
            // When the owner holds no settings, a settings object is built from the current colour
            // mode, so the bar still shows the selected preset.
            GradientBar(graphics, _gradientRect, Owner.VsState ?? new ALNOVIO.GH.Core.VisSettingsData { ColorMode = Owner.ColorModeState });
            graphics.DrawRectangle(Pens.Gray, _gradientRect.X, _gradientRect.Y, _gradientRect.Width, _gradientRect.Height);
            // Min and max sit under the bar, aligned left and right, in the extra HeaderH row that
            // Layout reserved.
            if (_legendShown)
            {
                using (var b = new SolidBrush(Color.FromArgb(70, 70, 70)))
                using (var sfL = new StringFormat { Alignment = StringAlignment.Near })
                using (var sfR = new StringFormat { Alignment = StringAlignment.Far })
                {
                    var lr = new RectangleF(_gradientRect.X, _gradientRect.Bottom + 1, _gradientRect.Width, HeaderH);
                    graphics.DrawString(Owner.LegendMin.ToString("0.###"), GH_FontServer.Small, b, lr, sfL);
                    graphics.DrawString(Owner.LegendMax.ToString("0.###"), GH_FontServer.Small, b, lr, sfR);
                }
            }
        }

        // ------- drawing helpers -------------------------------------------------------

        private static readonly string[] RenderNames = { "Light", "Full" };
        private static readonly string[] MotionNames = { "Bounce", "Loop" };
        private static readonly string[] ColourNames = { "Uniform", "Magnitude" };

        private static void Header(Graphics g, string t, float x, float y)
        {
            using (var b = new SolidBrush(Color.FromArgb(110, 110, 110)))
                g.DrawString(t, GH_FontServer.Small, b, x, y);
        }

        /// <summary>
        /// Filled with a solid colour and white text when active, or light grey with dark text
        /// otherwise, and outlined in grey.
        /// </summary>
        private static void Button(Graphics g, RectangleF r, string t, bool active)
        {
            using (var fill = new SolidBrush(active ? Color.FromArgb(22, 163, 74) : Color.FromArgb(228, 228, 228)))
                g.FillRectangle(fill, r);
            g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width, r.Height);
            using (var br = new SolidBrush(active ? Color.White : Color.FromArgb(55, 55, 55)))
            using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                g.DrawString(t, GH_FontServer.Standard, br, r, sf);
        }

        private static void Chip(Graphics g, RectangleF r, string t, bool active)
        {
            using (var fill = new SolidBrush(active ? Color.FromArgb(147, 51, 234) : Color.FromArgb(214, 214, 214)))
                g.FillRectangle(fill, r);
            g.DrawRectangle(Pens.Silver, r.X, r.Y, r.Width, r.Height);
            using (var br = new SolidBrush(active ? Color.White : Color.FromArgb(55, 55, 55)))
            using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                g.DrawString(t, GH_FontServer.Small, br, r, sf);
        }

        /// <summary>
        /// The track is inset 2 px at each end, and the knob centre moves across the remaining
        /// width. RespondToMouseDown uses the same inset to turn a click back into a fraction.
        /// </summary>
        private static void Slider(Graphics g, RectangleF r, double t)
        {
            float mid = r.Y + r.Height / 2;
            using (var track = new Pen(Color.FromArgb(150, 150, 150), 3f))
                g.DrawLine(track, r.X + 2, mid, r.Right - 2, mid);
            float kx = (float)(r.X + 2 + Math.Max(0, Math.Min(1, t)) * (r.Width - 4));
            var knob = new RectangleF(kx - 4, mid - 6, 8, 12);
            using (var kb = new SolidBrush(Color.FromArgb(147, 51, 234)))
                g.FillRectangle(kb, knob);
            g.DrawRectangle(Pens.Gray, knob.X, knob.Y, knob.Width, knob.Height);
        }

        private static void GradientBar(Graphics g, RectangleF r, ALNOVIO.GH.Core.VisSettingsData vs)
        {
            // Draws about one strip per pixel of width, with at least 8 strips. t runs from 0 at
            // the first strip to exactly 1 at the last. Each strip is drawn 1 px wider than its
            // step so rounding leaves no gaps.
            int steps = (int)Math.Max(8, r.Width);
            for (int i = 0; i < steps; i++)
            {
                double t = (double)i / (steps - 1);
                Color c = vs.GetColor(t);
                using (var b = new SolidBrush(c))
                    g.FillRectangle(b, r.X + i * r.Width / steps, r.Y, r.Width / steps + 1, r.Height);
            }
        }

        /// <summary>
        /// Tests the rectangles in order and acts only on the first hit. Clicks elsewhere, or with
        /// other mouse buttons, fall through to the base behaviour.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left && Owner != null)
            {
                PointF pt = e.CanvasLocation;
                if (_playRect.Contains(pt)) { Owner.SetPlay(!Owner.PlayState); return GH_ObjectResponse.Handled; }
                // Reverses the knob mapping. On a 176 px slider, a click 88 px from the left edge
                // gives (88 - 2) / 172 = 0.5, so speed becomes 2.5. Clicks inside the 2 px insets
                // clamp to 0 or 1.
                if (_speedRect.Contains(pt)) { double t = Clamp01((pt.X - (_speedRect.X + 2)) / (_speedRect.Width - 4)); return Set(() => Owner.SpeedState = t * MaxSpeed); }
                if (_ampRect.Contains(pt)) { double t = Clamp01((pt.X - (_ampRect.X + 2)) / (_ampRect.Width - 4)); return Set(() => Owner.AmplitudeState = t * MaxAmp); }
                if (_renderA.Contains(pt)) return Set(() => Owner.RenderState = 0);
                if (_renderB.Contains(pt)) return Set(() => Owner.RenderState = 1);
                if (_motBounce.Contains(pt)) return Set(() => Owner.LoopState = false);
                if (_motLoop.Contains(pt)) return Set(() => Owner.LoopState = true);
                if (_colUni.Contains(pt)) return Set(() => Owner.ColorState = 0);
                if (_colMag.Contains(pt)) return Set(() => Owner.ColorState = 1);
                // Each click on the gradient bar cycles the colour mode through 0, 1, 2, 3 and
                // back to 0.
                if (_gradientRect.Contains(pt)) return Set(() => Owner.ColorModeState = (Owner.ColorModeState + 1) % 4);
            }
            return base.RespondToMouseDown(canvas, e);
        }

        private static double Clamp01(double v) => Math.Max(0, Math.Min(1, v));

        /// <summary>
        /// The undo record is taken before apply changes the field. ExpireSolution(true) then makes
        /// the owner re-solve, so the canvas reflects the new setting.
        /// </summary>
        private GH_ObjectResponse Set(Action apply)
        {
            Owner.RecordUndoEvent("AnimatedModes UI");
            apply();
            Owner.ExpireSolution(true);
            return GH_ObjectResponse.Handled;
        }
    }
}
