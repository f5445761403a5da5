/*
 * Draws a settings panel under the Tendon View component's standard box and turns left clicks on
 * it into changes to the host's display state. Layout widens the box to at least MinWidth, appends
 * a fixed-height panel, and computes one rectangle per widget. Render draws the widgets from those
 * rectangles, and RespondToMouseDown hit-tests the same rectangles, so Layout must run before
 * either of them gives meaningful results. Every edit goes through Set, which records an undo
 * step, applies the change, and expires the solution so the component recomputes with the new
 * state.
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
    /// <summary>
    /// The embedded UI of the Tendon View component — all display settings are
    /// controlled here as widgets. Each change records an
    /// undo event and expires the solution.
    /// </summary>
    public class TendonViewAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Null when the owner is not a TendonView; Render and RespondToMouseDown then skip all
        /// panel work.
        /// </summary>
        private TendonView Host => Owner as TendonView;
        /// <summary>
        /// Pixel metrics shared by Layout and Render; changing one shifts rows without updating the
        /// fixed section heights summed in Layout.
        /// </summary>
        private const int RowH = 19, Pad = 4, HeaderH = 14, MinWidth = 196;
        private const int ChipH = 18, ChipGap = 3, BarH = 14, SliderH = 16, TextH = 14;
        private static readonly string[] ShowNames = { "Tendon", "Duct", "Tube" };
        private static readonly string[] ResultNames = { "None", "Factor", "Stress", "Loss" };
        /// <summary>
        /// Hit and draw rectangles, index-aligned with ShowNames and ResultNames and with the order
        /// ToggleShow and ResultState use.
        /// </summary>
        private readonly RectangleF[] _showRects = new RectangleF[3];
        private readonly RectangleF[] _resultRects = new RectangleF[4];
        private RectangleF _opacityRect;
        private RectangleF _gradientRect;
        /// <summary>
        /// Cached at layout time so the panel height and the legend row drawn in Render agree.
        /// </summary>
        private bool _legendShown;
        private float _panelH;

        public TendonViewAttributes(TendonView owner) : base(owner) { }

        protected override void Layout()
        {
            base.Layout();
            float oldRight = Bounds.Right;
            var b = Bounds;
            if (b.Width < MinWidth) b.Width = MinWidth;

            // Cached at layout time so the panel height and the legend row drawn in Render agree.
            _legendShown = Host != null && Host.HasLegend;
            // Tight stack: caption+chips / result chips / opacity / gradient.
            _panelH = 71f;
            // The first 71 is HeaderH 14 plus three check rows of ChipH+1 = 19 each; the other
            // sections are 14+18, 14+4+16 and 14+4+14, matching the y steps below.
            _panelH += 32f;                      // result header + chips
            _panelH += 34f;                      // opacity section
            _panelH += 32f;                      // gradient section
            if (_legendShown) _panelH += TextH;
            _panelH += Pad;
            b.Height += _panelH;
            Bounds = b;
            // When the box grew to MinWidth, output parameter grips are moved right by the same
            // amount so they stay on the new right edge.
            float widen = Bounds.Right - oldRight;
            if (widen > 0 && Owner != null)
                foreach (var p in Owner.Params.Output)
                {
                    p.Attributes.Pivot = new PointF(p.Attributes.Pivot.X + widen, p.Attributes.Pivot.Y);
                    var ob = p.Attributes.Bounds;
                    p.Attributes.Bounds = new RectangleF(ob.X + widen, ob.Y, ob.Width, ob.Height);
                }

            float x = Bounds.X + Pad, w = Bounds.Width - 2 * Pad;
            // The panel starts _panelH above the new bottom; HeaderH is skipped so the "Show"
            // caption fits above the first row.
            float y = Bounds.Bottom - _panelH + HeaderH;
            for (int i = 0; i < 3; i++) { _showRects[i] = new RectangleF(x, y, w, ChipH); y += ChipH + 1; }
            y += HeaderH;
            // Four chips share the width with three gaps; at MinWidth, w = 188 and cw = (188 − 9)
            // / 4 = 44.75.
            float cw = (w - 3 * ChipGap) / 4f;
            for (int i = 0; i < 4; i++) _resultRects[i] = new RectangleF(x + i * (cw + ChipGap), y, cw, ChipH);
            y += ChipH;
            y += HeaderH + 4;
            _opacityRect = new RectangleF(x, y, w, SliderH);
            y += SliderH;
            y += HeaderH + 4;
            _gradientRect = new RectangleF(x, y, w, BarH);
        }

        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            base.Render(canvas, g, channel);
            // Custom widgets are drawn only on the objects channel, after the standard component
            // body.
            if (channel != GH_CanvasChannel.Objects || Host == null) return;
            float x = Bounds.X + Pad;

            Header(g, "Show", x, _showRects[0].Y - HeaderH);
            // Order must match ShowNames and ToggleShow's cases.
            bool[] on = { Host.ShowTendon, Host.ShowDuct, Host.TubeState };
            for (int i = 0; i < 3; i++) Check(g, _showRects[i], ShowNames[i], on[i]);

            Header(g, "Result", x, _resultRects[0].Y - HeaderH);
            for (int i = 0; i < 4; i++) Chip(g, _resultRects[i], ResultNames[i], i == Host.ResultState);

            Header(g, $"Opacity  {(int)Math.Round(Host.OpacityState * 100)}%", x, _opacityRect.Y - HeaderH);
            Slider(g, _opacityRect, Host.OpacityState);

            string cap = _legendShown ? Host.LegendLabel : "Gradient";
            Header(g, cap, x, _gradientRect.Y - HeaderH);
            // When VsState is null, a settings object carrying only the current colour mode is
            // used so the bar still previews that mode.
            GradientBar(g, _gradientRect,
                Host.VsState ?? new VisSettingsData { ColorMode = Host.ColorModeState });
            g.DrawRectangle(Pens.Gray, _gradientRect.X, _gradientRect.Y, _gradientRect.Width, _gradientRect.Height);
            if (_legendShown)
            {
                using (var t = new SolidBrush(Color.FromArgb(70, 70, 70)))
                using (var lf = new StringFormat { Alignment = StringAlignment.Near })
                using (var rf = new StringFormat { Alignment = StringAlignment.Far })
                {
                    // Min and max share one text row under the bar, left- and right-aligned, at
                    // most three decimals.
                    var tr = new RectangleF(_gradientRect.X, _gradientRect.Bottom + 1, _gradientRect.Width, TextH);
                    g.DrawString(Host.LegendMin.ToString("0.###"), GH_FontServer.Small, t, tr, lf);
                    g.DrawString(Host.LegendMax.ToString("0.###"), GH_FontServer.Small, t, tr, rf);
                }
            }
        }

        /// <summary>
        /// Captions are drawn at the y each caller passes, one HeaderH above its row, in the gap
        /// Layout reserves.
        /// </summary>
        private static void Header(Graphics g, string text, float x, float y)
        {
            using (var br = new SolidBrush(Color.FromArgb(110, 110, 110)))
                g.DrawString(text, GH_FontServer.Small, br, x, y);
        }

        private static void Chip(Graphics g, RectangleF r, string text, bool active)
        {
            using (var bg = new SolidBrush(active ? Color.FromArgb(210, 40, 110) : Color.FromArgb(214, 214, 214)))
                g.FillRectangle(bg, r);
            g.DrawRectangle(Pens.Silver, r.X, r.Y, r.Width, r.Height);
            using (var tb = new SolidBrush(active ? Color.White : Color.FromArgb(55, 55, 55)))
            using (var sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                g.DrawString(text, GH_FontServer.Small, tb, r, sf);
        }

        private static void Check(Graphics g, RectangleF r, string text, bool on)
        {
            // A 14×14 box; when on it is filled and a two-segment tick is drawn, and the label
            // starts 20 px right.
            var box = new RectangleF(r.X, r.Y + 1, 14, 14);
            using (var bg = new SolidBrush(on ? Color.FromArgb(210, 40, 110) : Color.White))
                g.FillRectangle(bg, box);
            g.DrawRectangle(Pens.Gray, box.X, box.Y, box.Width, box.Height);
            if (on)
                using (var pen = new Pen(Color.White, 2))
                    g.DrawLines(pen, new[] { new PointF(box.X + 3, box.Y + 7), new PointF(box.X + 6, box.Y + 11), new PointF(box.X + 11, box.Y + 3) });
            using (var tb = new SolidBrush(Color.FromArgb(55, 55, 55)))
                g.DrawString(text, GH_FontServer.Standard, tb, r.X + 20, r.Y + 2);
        }

        private static void Slider(Graphics g, RectangleF r, double t)
        {
            float cy = r.Y + r.Height / 2f;
            using (var pen = new Pen(Color.FromArgb(150, 150, 150), 3))
                g.DrawLine(pen, r.X + 2, cy, r.Right - 2, cy);
            // t is clamped to [0, 1] and mapped onto the track inset 2 px each side; with width
            // 188, t = 0.5 puts the knob at X + 94.
            float kx = r.X + 2 + (float)Math.Max(0, Math.Min(1, t)) * (r.Width - 4);
            var kb = new RectangleF(kx - 4, cy - 6, 8, 12);
            using (var br = new SolidBrush(Color.FromArgb(210, 40, 110)))
                g.FillRectangle(br, kb);
            g.DrawRectangle(Pens.Gray, kb.X, kb.Y, kb.Width, kb.Height);
        }

        private static void GradientBar(Graphics g, RectangleF r, VisSettingsData vs)
        {
            // About one strip per pixel, at least 8; t = i/(steps−1) spans exactly 0 to 1, and
            // each strip is drawn 1 px wider to avoid seams.
            int steps = (int)Math.Max(8, r.Width);
            for (int i = 0; i < steps; i++)
            {
                double t = (double)i / (steps - 1);
                using (var br = new SolidBrush(vs.GetColor(t)))
                    g.FillRectangle(br, r.X + i * r.Width / steps, r.Y, r.Width / steps + 1, r.Height);
            }
        }

        /// <summary>
        /// Widgets are tested in drawing order and the first hit wins; right clicks and clicks
        /// elsewhere fall through to the base handling.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left && Host != null)
            {
                PointF p = e.CanvasLocation;
                for (int i = 0; i < 3; i++)
                    if (_showRects[i].Contains(p)) { int k = i; return Set(() => ToggleShow(k)); }
                for (int i = 0; i < 4; i++)
                    if (_resultRects[i].Contains(p)) { int k = i; return Set(() => Host.ResultState = k); }
                if (_opacityRect.Contains(p))
                {
                    // Inverse of Slider's mapping: with width 188, a click at X + 94 gives (94 −
                    // 2) / 184 = 0.5, and the result is clamped to [0, 1].
                    double v = Math.Max(0f, Math.Min(1f, (p.X - (_opacityRect.X + 2)) / (_opacityRect.Width - 4)));
                    return Set(() => Host.OpacityState = v);
                }
                // Clicking the gradient cycles the colour mode through 0–3, wrapping 3 back to 0.
                if (_gradientRect.Contains(p))
                    return Set(() => Host.ColorModeState = (Host.ColorModeState + 1) % 4);
            }
            return base.RespondToMouseDown(canvas, e);
        }

        /// <summary>
        /// Indices outside 0–2 change nothing.
        /// </summary>
        private void ToggleShow(int i)
        {
            switch (i)
            {
                case 0: Host.ShowTendon = !Host.ShowTendon; break;
                case 1: Host.ShowDuct = !Host.ShowDuct; break;
                case 2: Host.TubeState = !Host.TubeState; break;
            }
        }

        private GH_ObjectResponse Set(Action apply)
        {
            // The undo event is recorded before the change so undo restores the prior state;
            // expiring afterwards recomputes with the new one.
            Host.RecordUndoEvent("TendonView UI");
            apply();
            Host.ExpireSolution(true);
            return GH_ObjectResponse.Handled;
        }
    }
}
