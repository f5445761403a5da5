/*
 * Grows the owning component's node downward into a control panel and turns clicks on it into
 * state changes. Layout lets the base size the node, widens it to a minimum, adds the panel height
 * and stores a rectangle for every control. Render paints those rectangles from the host's current
 * state, and RespondToMouseDown hit-tests the same rectangles. A click writes one host state field
 * through Set, which records undo and re-runs the solution so that the next paint shows the
 * change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Custom on-canvas UI for <see cref="BeamView"/>: render-mode buttons, component chips, an opacity
    /// slider, edge chips and a gradient bar that cycles the colour mode — all drawn inside the node.
    /// </summary>
    public class BeamViewAttributes : GH_ComponentAttributes
    {
        // changing component labels (kept in sync in Layout()); _chipsCrossColor = the chip row drives
        // the Cross-Section colour-by (mode 0) rather than the display component
        private bool _chipsCrossColor;
        /// <summary>
        /// The mode index is the value written to ModeState; Layout and Render give modes 0, 2 and
        /// 3 a chip row and mode 1 none.
        /// </summary>
        private static readonly string[] ModeNames = { "Cross Section", "Displacement", "Forces", "Stresses" };
        private static readonly string[] ForceLabels = { "N", "Vy", "Vz", "Mt", "My", "Mz" };
        /// <summary>
        /// Chip values are stored in ComponentState and paired with labels by position: force chips
        /// use 0–5 and stress chips 6–13, so the two sets never share a number.
        /// </summary>
        private static readonly int[] ForceVals = { 0, 1, 2, 3, 4, 5 };
        private static readonly string[] StressLabels = { "Sc", "St", "Tau", "Sv", "S1", "S2", "Su", "Sd" };
        private static readonly int[] StressVals = { 6, 7, 8, 9, 10, 11, 12, 13 };
        private static readonly string[] CrossLabels = { "Standard", "Material", "Group" };
        /// <summary>
        /// Mode 0's chips write CrossColorState instead of ComponentState, so their 0–2 range is
        /// separate from the force values.
        /// </summary>
        private static readonly int[] CrossVals = { 0, 1, 2 };
        private static readonly string[] EdgeNames = { "None", "Feature", "All" };

        /// <summary>
        /// Null when the owner is not a BeamView; Layout, Render and the mouse handler each guard
        /// against that before reading state.
        /// </summary>
        private BeamView Host => Owner as BeamView;
        private string _chipHeader = "Component";

        private readonly RectangleF[] _modeRects = new RectangleF[ModeNames.Length];
        private readonly List<RectangleF> _compRects = new List<RectangleF>();
        /// <summary>
        /// Parallel to _compRects: _compVals[i] is the state value of the chip drawn in
        /// _compRects[i].
        /// </summary>
        private readonly List<int> _compVals = new List<int>();
        private RectangleF _deformRect, _opacityRect;
        private readonly RectangleF[] _edgeRects = new RectangleF[3];
        private RectangleF _gradientRect;

        /// <summary>
        /// RowH minus ChipH leaves a 2-pixel gap between stacked mode buttons.
        /// </summary>
        private const int RowH = 20, Pad = 4, HeaderH = 14, MinWidth = 168, ChipH = 18, ChipGap = 3;
        private const int SwatchH = 16, BarH = 14, TextH = 14;
        private bool _legendShown;   // legend label and min/max row shown with the gradient bar
        /// <summary>
        /// Height added below the base node; Render finds the panel top as Bounds.Bottom − _panelH.
        /// </summary>
        private float _panelH;

        public BeamViewAttributes(BeamView owner) : base(owner) { }

        protected override void Layout()
        {
            // The base pass sizes the node for its parameters first, and the panel is appended
            // below that box.
            base.Layout();
            float originalRight = Bounds.Right;
            var b = Bounds;
            if (b.Width < MinWidth) b.Width = MinWidth;

            int mode = Host?.ModeState ?? 0;
            bool hasChips = mode == 0 || mode == 2 || mode == 3;
            int chipCount = mode == 3 ? StressLabels.Length : mode == 0 ? CrossLabels.Length : mode == 2 ? ForceLabels.Length : 0;
            // Chips sit three to a row, so the row count rounds up: 8 stress chips give (8+2)/3 =
            // 3 rows, 6 force chips give 2, and 3 cross-section chips give 1.
            int chipRows = hasChips ? (chipCount + 2) / 3 : 0;
            _legendShown = Host != null && Host.HasLegend;
            // This total must match the y steps taken below. For mode 3 with a legend: 14 + 4·20 +
            // 4 + 20 = 118, chips 14 + 3·21 = 77, fixed rows 106, legend 14 and pad 4, for 319 in
            // all.
            _panelH = HeaderH + ModeNames.Length * RowH + Pad + RowH;          // header + mode rows + deform checkbox
            if (hasChips) _panelH += HeaderH + chipRows * (ChipH + ChipGap);
            // 106 is the advance of the rows below: an 18 label plus a 20 step, 18 plus 18, and 18
            // plus the 14-high bar.
            _panelH += 38 + 36 + 32;   // Opacity + Edges + Colour by
            if (_legendShown) _panelH += HeaderH;   // room for the min/max row
            _panelH += Pad;

            b.Height += _panelH;
            Bounds = b;
            float rightShift = Bounds.Right - originalRight;    // panel adds width → shift the outputs to match
            // Runs only when the node grew. A base width of 120 is widened to 168, and each
            // output's pivot and box then move right by 48 so they stay on the new edge.
            if (rightShift > 0 && Owner != null)
                foreach (var op in Owner.Params.Output)
                {
                    op.Attributes.Pivot = new PointF(op.Attributes.Pivot.X + rightShift, op.Attributes.Pivot.Y);
                    var or = op.Attributes.Bounds; op.Attributes.Bounds = new RectangleF(or.X + rightShift, or.Y, or.Width, or.Height);
                }
            float x = Bounds.X + Pad;
            float w = Bounds.Width - Pad * 2;
            // Panel top plus the Render Mode header; the steps below must add up to _panelH.
            float y = Bounds.Bottom - _panelH + HeaderH;   // controls start under "Render Mode" label

            for (int i = 0; i < _modeRects.Length; i++)
            {
                _modeRects[i] = new RectangleF(x, y, w, ChipH);
                y += RowH;
            }
            y += Pad;
            _deformRect = new RectangleF(x, y, w, ChipH);
            y += RowH;

            _compRects.Clear();
            _compVals.Clear();
            // Mode 0 reuses the chip row for cross-section colouring, and this flag steers both
            // the Render highlight and the click target.
            _chipsCrossColor = mode == 0;
            _chipHeader = mode == 0 ? "Colour by" : "Component";
            if (hasChips)
            {
                y += HeaderH;           // room for the chip row's mode header
                // At the minimum width w = 160, so each chip is (160 − 6)/3 ≈ 51.3 wide.
                float cw = (w - 2 * ChipGap) / 3f;      // three per row
                int[] comps = mode == 3 ? StressVals : mode == 0 ? CrossVals : ForceVals;
                for (int i = 0; i < chipCount; i++)
                {
                    int col = i % 3, row = i / 3;
                    _compRects.Add(new RectangleF(x + col * (cw + ChipGap), y + row * (ChipH + ChipGap), cw, ChipH));
                    _compVals.Add(comps[i]);
                }
                y += chipRows * (ChipH + ChipGap);
            }

            y += 18;                    // "Opacity" header
            _opacityRect = new RectangleF(x, y, w, SwatchH);
            y += ChipH + 2;

            y += 18;                    // "Edges" label
            float ew = (w - 2 * ChipGap) / 3f;
            for (int i = 0; i < 3; i++)
                _edgeRects[i] = new RectangleF(x + i * (ew + ChipGap), y, ew, ChipH);
            y += ChipH;

            y += 18;                    // "Color by" label
            // The gradient bar is the last control; the min/max row and the final Pad below it are
            // space that only Render fills.
            _gradientRect = new RectangleF(x, y, w, HeaderH);
        }

        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            base.Render(canvas, g, channel);
            // Panel controls are drawn only once, on the Objects channel, after the base component
            // is painted.
            if (channel != GH_CanvasChannel.Objects || Host == null) return;

            float x = Bounds.X + Pad;
            Header(g, "Render Mode", x, Bounds.Bottom - _panelH + 1);

            int mode = Host.ModeState;
            for (int i = 0; i < _modeRects.Length; i++) Button(g, _modeRects[i], ModeNames[i], i == mode);
            Check(g, _deformRect, "Deform", Host.DeformState);

            if (_compRects.Count > 0)
            {
                Header(g, _chipHeader, x, _compRects[0].Y - HeaderH);
                string[] labels = mode == 3 ? StressLabels : mode == 0 ? CrossLabels : ForceLabels;
                // The highlighted chip is the one whose stored value equals the active state
                // field, not the one at a fixed index.
                int active = _chipsCrossColor ? Host.CrossColorState : Host.ComponentState;   // dual-role mode-0 row
                for (int i = 0; i < _compRects.Count; i++) Chip(g, _compRects[i], labels[i], _compVals[i] == active);
            }

            // Opacity 0..1 is shown as a whole percent, so 0.456 reads 46%.
            Header(g, $"Opacity  {(int)Math.Round(Host.OpacityState * 100)}%", x, _opacityRect.Y - HeaderH);
            Slider(g, _opacityRect, Host.OpacityState);

            Header(g, "Edges", x, _edgeRects[0].Y - HeaderH);
            for (int i = 0; i < 3; i++) Chip(g, _edgeRects[i], EdgeNames[i], i == Host.EdgesState);

            string gradLabel = _legendShown ? Host.LegendLabel : "Gradient";
            Header(g, gradLabel, x, _gradientRect.Y - HeaderH);
            // Before a solve has stored VsState, a settings object holding only the colour mode is
            // built, so the bar still previews the current preset.
            GradientBar(g, _gradientRect, Host.VsState ?? new Core.VisSettingsData { ColorMode = Host.ColorModeState });
            g.DrawRectangle(Pens.Gray, _gradientRect.X, _gradientRect.Y, _gradientRect.Width, _gradientRect.Height);
            if (_legendShown)   // min/max of the data under the gradient bar
            {
                using (var txt = new SolidBrush(Color.FromArgb(70, 70, 70)))
                using (var right = new StringFormat { Alignment = StringAlignment.Far })
                using (var left = new StringFormat { Alignment = StringAlignment.Near })
                {
                    var row = new RectangleF(_gradientRect.X, _gradientRect.Bottom + 1, _gradientRect.Width, HeaderH);
                    // At most three decimals and no trailing zeros: 12.5 prints as 12.5, and
                    // 0.00042 prints as 0.
                    g.DrawString(Host.LegendMin.ToString("0.###"), GH_FontServer.Small, txt, row, left);
                    g.DrawString(Host.LegendMax.ToString("0.###"), GH_FontServer.Small, txt, row, right);
                }
            }
        }

        private static void Header(Graphics g, string text, float x, float y)
        {
            using (var br = new SolidBrush(Color.FromArgb(110, 110, 110)))
                g.DrawString(text, GH_FontServer.Small, br, x, y);
        }

        private static void Button(Graphics g, RectangleF r, string text, bool active)
        {
            using (var b = new SolidBrush(active ? Color.FromArgb(30, 64, 175) : Color.FromArgb(228, 228, 228)))
                g.FillRectangle(b, r);
            g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width, r.Height);
            using (var f = new SolidBrush(active ? Color.White : Color.FromArgb(55, 55, 55)))
                g.DrawString(text, GH_FontServer.Standard, f, r.X + 6, r.Y + 2);
        }

        private static void Chip(Graphics g, RectangleF r, string text, bool active)
        {
            using (var b = new SolidBrush(active ? Color.FromArgb(30, 64, 175) : Color.FromArgb(214, 214, 214)))
                g.FillRectangle(b, r);
            g.DrawRectangle(Pens.Silver, r.X, r.Y, r.Width, r.Height);
            using (var f = new SolidBrush(active ? Color.White : Color.FromArgb(55, 55, 55)))
            using (var c = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                g.DrawString(text, GH_FontServer.Small, f, r, c);
        }

        private static void Check(Graphics g, RectangleF r, string text, bool on)
        {
            // The 14-pixel box sits one pixel down in the row, and the label starts 20 pixels
            // right of the row's left edge.
            var box = new RectangleF(r.X, r.Y + 1, 14, 14);
            using (var b = new SolidBrush(on ? Color.FromArgb(30, 64, 175) : Color.White))
                g.FillRectangle(b, box);
            g.DrawRectangle(Pens.Gray, box.X, box.Y, box.Width, box.Height);
            if (on)
                using (var p = new Pen(Color.White, 2f))
                    g.DrawLines(p, new[] { new PointF(box.X + 3, box.Y + 7), new PointF(box.X + 6, box.Y + 11), new PointF(box.X + 11, box.Y + 3) });
            using (var f = new SolidBrush(Color.FromArgb(55, 55, 55)))
                g.DrawString(text, GH_FontServer.Standard, f, r.X + 20, r.Y + 2);
        }

        private static void Slider(Graphics g, RectangleF r, double t)
        {
            float cy = r.Y + r.Height / 2f;
            using (var p = new Pen(Color.FromArgb(150, 150, 150), 3f))
                g.DrawLine(p, r.X + 2, cy, r.Right - 2, cy);
            // t is clamped to 0..1 and mapped onto the track, which is inset 2 pixels at each
            // side. With a width of 160 and t = 0.5, the knob centre lands at X + 80.
            float kx = r.X + 2 + (float)Math.Max(0, Math.Min(1, t)) * (r.Width - 4);
            var knob = new RectangleF(kx - 4, cy - 6, 8, 12);
            using (var b = new SolidBrush(Color.FromArgb(30, 64, 175)))
                g.FillRectangle(b, knob);
            g.DrawRectangle(Pens.Gray, knob.X, knob.Y, knob.Width, knob.Height);
        }

        private static void GradientBar(Graphics g, RectangleF r, Core.VisSettingsData vs)
        {
            // One strip per pixel of width, with at least 8. t runs from 0 at the first strip to
            // exactly 1 at the last, and each strip is filled one pixel wider than its slot so
            // rounding leaves no gaps.
            int n = (int)Math.Max(8, r.Width);
            for (int i = 0; i < n; i++)
            {
                double t = i / (double)(n - 1);
                using (var b = new SolidBrush(vs.GetColor(t)))
                    g.FillRectangle(b, r.X + i * r.Width / n, r.Y, r.Width / n + 1, r.Height);
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left && Host != null)
            {
                var p = e.CanvasLocation;
                // Hit order is modes, deform, chips, gradient, opacity, edges. The first rectangle
                // containing the point wins, and a miss falls through to the base handler.
                for (int i = 0; i < _modeRects.Length; i++)
                    if (_modeRects[i].Contains(p)) return Set(() => Host.ModeState = i);
                if (_deformRect.Contains(p)) return Set(() => Host.DeformState = !Host.DeformState);
                for (int i = 0; i < _compRects.Count; i++)
                    if (_compRects[i].Contains(p))
                    {
                        int v = _compVals[i];
                        if (_chipsCrossColor) return Set(() => Host.CrossColorState = v);
                        return Set(() => Host.ComponentState = v);
                    }
                // Each click advances the colour mode by one and wraps, so 3 goes back to 0.
                if (_gradientRect.Contains(p)) return Set(() => Host.ColorModeState = (Host.ColorModeState + 1) % 4);
                if (_opacityRect.Contains(p))
                {
                    // This reverses Slider's mapping. A click 80 px past the track start on a
                    // 160-wide rect gives 80/156 ≈ 0.51, and clicks beyond either end clamp to 0
                    // or 1.
                    double t = Math.Max(0f, Math.Min(1f, (p.X - (_opacityRect.X + 2)) / (_opacityRect.Width - 4)));
                    return Set(() => Host.OpacityState = t);
                }
                for (int i = 0; i < _edgeRects.Length; i++)
                    if (_edgeRects[i].Contains(p)) { int v = i; return Set(() => Host.EdgesState = v); }
            }
            return base.RespondToMouseDown(canvas, e);
        }

        private GH_ObjectResponse Set(Action apply)
        {
            // Undo is recorded before the change so that undoing restores the previous value.
            // ExpireSolution(true) then re-solves with the new state, and Handled marks the click
            // as consumed.
            Host.RecordUndoEvent("BeamView UI");
            apply();
            Host.ExpireSolution(true);
            return GH_ObjectResponse.Handled;
        }
    }
}
