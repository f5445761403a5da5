/*
 * Draws a control panel under a DslnView component on the Grasshopper canvas and turns clicks on
 * it into changes of the host's state. Layout grows the node's bounds by a computed panel height
 * and widens it to a minimum width, moving the output parameters by that widening. It also stores
 * a hit rectangle for every control. Render draws from those rectangles and the host's current
 * values, and RespondToMouseDown tests the same rectangles, so Layout must run before either.
 * Every change goes through Set, which records undo, applies the change and expires the solution
 * so the node recomputes and redraws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Built-in display controls as a Grasshopper-style panel under the
    /// component: buttons for Render Mode / Component / Diagram Plane / Fill /
    /// Scale, plus a live gradient preview.
    /// </summary>
    public class DslnViewAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Null when the owner is not a DslnView; Render and the mouse handler both return early or
        /// defer to the base class in that case.
        /// </summary>
        private DslnView Host => Owner as DslnView;

        /// <summary>
        /// Sizes in canvas units. The height sum in Layout and the y walk that places the
        /// rectangles must stay in step, or controls drift out of the reserved panel area.
        /// </summary>
        private const int RowH = 20, Pad = 4, HeaderH = 14, MinWidth = 176;
        private const int ChipH = 18, ChipGap = 3, BarH = 14, TextH = 14;
        /// <summary>
        /// One rectangle per option, and the index is the state value written to the host, so the
        /// order must match ModeNames, CompLabels and DirNames.
        /// </summary>
        private readonly RectangleF[] _modeRects = new RectangleF[ModeNames.Length];
        private readonly RectangleF[] _compRects = new RectangleF[DslnView.CompLabels.Length];
        private readonly RectangleF[] _dirRects = new RectangleF[2];
        private RectangleF _fillRect, _baseRect, _scaleRect, _gradientRect;
        /// <summary>
        /// Cached by Layout so that Render's label row and the reserved height agree until the next
        /// layout.
        /// </summary>
        private bool _legendShown;
        /// <summary>
        /// Render finds the top of the panel as Bounds.Bottom minus this value.
        /// </summary>
        private float _panelH;

        public DslnViewAttributes(DslnView owner) : base(owner) { }

        protected override void Layout()
        {
            base.Layout();
            // Taken before the width clamp so the widening can be measured afterwards.
            float oldRight = Bounds.Right;
            var b = Bounds;
            if (b.Width < MinWidth) b.Width = MinWidth;

            // The panel lives under the component, below the parameter rows.
            int chipRows = (DslnView.CompLabels.Length + 2) / 3;
            _legendShown = Host != null && Host.HasLegend;
            // chipRows rounds up to whole rows of three, so 7 labels need 3 rows. The fixed terms
            // are the remaining sections, and 14 more is reserved only when the min/max legend
            // line is shown.
            _panelH = HeaderH + ModeNames.Length * RowH
                    + HeaderH + chipRows * (ChipH + ChipGap)   // components chips
                    + 32        // diagram-plane chips
                    + 44        // checkboxes
                    + 38        // scale slider
                    + 32        // gradient bar
                    + (_legendShown ? 14 : 0)  // legend min/max labels
                    + 4;
            // The height is added below the base layout's bounds, so the parameter rows keep their
            // place above the panel.
            b.Height += _panelH;
            Bounds = b;

            // When the panel widens the node, shift the output params with it
            // so they keep their offset to the body.
            float shift = Bounds.Right - oldRight;
            // The base layout placed the outputs at the old right edge. Without this move they
            // would sit inside the widened body.
            if (shift > 0 && Owner != null)
            {
                foreach (IGH_Param op in Owner.Params.Output)
                {
                    op.Attributes.Pivot = new PointF(op.Attributes.Pivot.X + shift,
                                                     op.Attributes.Pivot.Y);
                    RectangleF r = op.Attributes.Bounds;
                    op.Attributes.Bounds = new RectangleF(r.X + shift, r.Y, r.Width, r.Height);
                }
            }

            // Controls are inset by Pad on both sides, so with the minimum width of 176, w is 168.
            float x = Bounds.X + Pad, w = Bounds.Width - 2 * Pad;
            // The walk starts at the panel top and skips the first header.
            float y = Bounds.Bottom - _panelH + HeaderH;   // after the Render Mode header
            for (int i = 0; i < _modeRects.Length; i++)
            {
                _modeRects[i] = new RectangleF(x, y, w, ChipH);
                y += RowH;
            }
            y += HeaderH; // "Component" header
            // Three columns share two gaps, so w = 168 gives cw = (168 - 6) / 3 = 54.
            float cw = (w - 2 * ChipGap) / 3;
            for (int i = 0; i < _compRects.Length; i++)
            {
                // Chips fill row by row, so index 4 lands in column 1 of row 1.
                int col = i % 3, row = i / 3;
                _compRects[i] = new RectangleF(x + col * (cw + ChipGap),
                                               y + row * (ChipH + ChipGap), cw, ChipH);
            }
            // The walk advances by full rows, even when the last row is partly empty.
            y += chipRows * (ChipH + ChipGap);
            y += HeaderH; // "Diagram Plane" header
            // Two columns with one gap between them.
            float dw = (w - ChipGap) / 2;
            for (int i = 0; i < 2; i++)
                _dirRects[i] = new RectangleF(x + i * (dw + ChipGap), y, dw, ChipH);
            y += ChipH;
            y += Pad;
            _fillRect = new RectangleF(x, y, w, ChipH);
            y += RowH;
            _baseRect = new RectangleF(x, y, w, ChipH);
            y += RowH;
            y += HeaderH + Pad;   // "Scale" label
            // The slider's hit area is 2 units taller than the bar so clicks near the track still
            // register.
            _scaleRect = new RectangleF(x, y, w, BarH + 2);
            y += RowH;
            y += HeaderH + Pad;   // gradient label
            // The legend labels are drawn just below this rectangle, in the 14 units reserved by
            // Layout.
            _gradientRect = new RectangleF(x, y, w, TextH);
        }

        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            base.Render(canvas, g, channel);
            // The base call still draws the node itself. The panel is only painted on the Objects
            // channel.
            if (channel != GH_CanvasChannel.Objects || Host == null) return;

            float x = Bounds.X + Pad;

            Header(g, "Render Mode", x, Bounds.Bottom - _panelH + 1);
            for (int i = 0; i < _modeRects.Length; i++)
                Button(g, _modeRects[i], ModeNames[i], i == Host.ModeState);

            // Each header is placed relative to the first rectangle of its section, so it follows
            // any change in Layout.
            Header(g, "Component", x, _compRects[0].Y - HeaderH);
            for (int i = 0; i < _compRects.Length; i++)
                Chip(g, _compRects[i], DslnView.CompLabels[i], i == Host.ComponentState);

            Header(g, "Diagram Plane", x, _dirRects[0].Y - HeaderH);
            for (int i = 0; i < 2; i++) Chip(g, _dirRects[i], DirNames[i], i == Host.DirState);

            Check(g, _fillRect, "Fill diagram", Host.FillState);
            Check(g, _baseRect, "Show design line", Host.BaseState);

            // ScaleState is a 0 to 1 fraction shown as a percentage, so 0.75 shows "75%".
            Header(g, "Scale  " + ((int)System.Math.Round(Host.ScaleState * 100)) + "%", x, _scaleRect.Y - HeaderH);
            Slider(g, _scaleRect, Host.ScaleState);

            // The section is labelled by the loaded result field; with none
            // loaded it shows a plain gradient.
            string label = _legendShown ? Host.LegendLabel : "Gradient";
            Header(g, label, x, _gradientRect.Y - HeaderH);
            // With no VsState, a temporary settings object carrying only the colour mode is used,
            // so the preview still follows ColorModeState.
            GradientBar(g, _gradientRect, Host.VsState
                ?? new VisSettingsData { ColorMode = Host.ColorModeState });
            g.DrawRectangle(Pens.Gray, _gradientRect.X, _gradientRect.Y, _gradientRect.Width, _gradientRect.Height);
            if (_legendShown)
            {
                using (var dk = new SolidBrush(Color.FromArgb(70, 70, 70)))
                using (var nearF = new StringFormat { Alignment = StringAlignment.Near })
                using (var farF = new StringFormat { Alignment = StringAlignment.Far })
                {
                    RectangleF r = new RectangleF(_gradientRect.X, _gradientRect.Bottom + 1,
                                                  _gradientRect.Width, TextH);
                    // The "0.###" format keeps up to three decimals: 2.5 gives "2.5" and 1.23456
                    // gives "1.235".
                    g.DrawString(Host.LegendMin.ToString("0.###"), GH_FontServer.Small, dk, r, nearF);
                    g.DrawString(Host.LegendMax.ToString("0.###"), GH_FontServer.Small, dk, r, farF);
                }
            }
        }

        private static readonly string[] ModeNames = { "Diagram", "Section", "Both" };

        private static readonly string[] DirNames = { "Vertical", "Horizontal" };
        /// <summary>
        /// Shared highlight colour for active buttons, chips, ticked boxes and the slider knob.
        /// </summary>
        private static readonly Color Accent = Color.FromArgb(245, 158, 11);

        private static void Header(Graphics g, string text, float x, float y)
        {
            using (var b = new SolidBrush(Color.FromArgb(110, 110, 110)))
                g.DrawString(text, GH_FontServer.Small, b, x, y);
        }

        /// <summary>
        /// Differs from Chip by left-aligned standard-size text and a gray border. It is used for
        /// the full-width mode rows.
        /// </summary>
        private static void Button(Graphics g, RectangleF r, string text, bool active)
        {
            using (var fill = new SolidBrush(active ? Accent : Color.FromArgb(228, 228, 228)))
                g.FillRectangle(fill, r);
            g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width, r.Height);
            using (var tb = new SolidBrush(active ? Color.White : Color.FromArgb(55, 55, 55)))
                g.DrawString(text, GH_FontServer.Standard, tb, r.X + 6, r.Y + 2);
        }

        private static void Chip(Graphics g, RectangleF r, string text, bool active)
        {
            using (var fill = new SolidBrush(active ? Accent : Color.FromArgb(214, 214, 214)))
                g.FillRectangle(fill, r);
            g.DrawRectangle(Pens.Silver, r.X, r.Y, r.Width, r.Height);
            using (var tb = new SolidBrush(active ? Color.White : Color.FromArgb(55, 55, 55)))
            using (var fmt = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                g.DrawString(text, GH_FontServer.Small, tb, r, fmt);
        }

        /// <summary>
        /// Draws a 14-unit box at the left edge with its label 20 units in. The whole row rectangle
        /// is the click target.
        /// </summary>
        private static void Check(Graphics g, RectangleF r, string text, bool on)
        {
            var box = new RectangleF(r.X, r.Y + 1, 14, 14);
            using (var fill = new SolidBrush(on ? Accent : Color.White))
                g.FillRectangle(fill, box);
            g.DrawRectangle(Pens.Gray, box.X, box.Y, box.Width, box.Height);
            if (on)
            {
                // The tick is a three-point white polyline drawn inside the box only when the
                // option is on.
                using (var pen = new Pen(Color.White, 2))
                    g.DrawLines(pen, new[]
                    {
                        new PointF(box.X + 3, box.Y + 7), new PointF(box.X + 6, box.Y + 11),
                        new PointF(box.X + 11, box.Y + 3),
                    });
            }
            using (var tb = new SolidBrush(Color.FromArgb(55, 55, 55)))
                g.DrawString(text, GH_FontServer.Standard, tb, r.X + 20, r.Y + 2);
        }

        private static void Slider(Graphics g, RectangleF r, double t)
        {
            float cy = r.Y + r.Height / 2;
            using (var track = new Pen(Color.FromArgb(150, 150, 150), 3))
                g.DrawLine(track, r.X + 2, cy, r.Right - 2, cy);
            // t is clamped to [0,1] and mapped onto the track inset 2 units at each end. With t =
            // 0.5 and width 168, the knob sits 2 + 82 = 84 units from the left.
            float knobX = r.X + 2 + (float)(System.Math.Max(0, System.Math.Min(1, t))) * (r.Width - 4);
            var knob = new RectangleF(knobX - 4, cy - 6, 8, 12);
            using (var kb = new SolidBrush(Accent))
                g.FillRectangle(kb, knob);
            g.DrawRectangle(Pens.Gray, knob.X, knob.Y, knob.Width, knob.Height);
        }

        private static void GradientBar(Graphics g, RectangleF r, VisSettingsData vs)
        {
            // One strip per unit of width, but at least 8, so a 168-wide bar gets 168 strips.
            int steps = (int)System.Math.Max(8, r.Width);
            for (int i = 0; i < steps; i++)
            {
                // t runs from 0 at the first strip to exactly 1 at the last. Because steps is at
                // least 8, the divisor is never zero.
                double t = (double)i / (steps - 1);
                using (var b = new SolidBrush(vs.GetColor(t)))
                    g.FillRectangle(b, r.X + i * r.Width / steps, r.Y, r.Width / steps + 1, r.Height);
            }
        }

        // Respond to clicks on the panel's controls.
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            // Only left clicks are handled here; other buttons go straight to the base class.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && Host != null)
            {
                var pt = e.CanvasLocation;
                for (int i = 0; i < _modeRects.Length; i++)
                    if (_modeRects[i].Contains(pt)) { int k = i; return Set(() => Host.ModeState = k); }
                for (int i = 0; i < _compRects.Length; i++)
                    if (_compRects[i].Contains(pt)) { int k = i; return Set(() => Host.ComponentState = k); }
                for (int i = 0; i < _dirRects.Length; i++)
                    if (_dirRects[i].Contains(pt)) { int k = i; return Set(() => Host.DirState = k); }
                if (_fillRect.Contains(pt)) return Set(() => Host.FillState = !Host.FillState);
                if (_baseRect.Contains(pt)) return Set(() => Host.BaseState = !Host.BaseState);
                if (_scaleRect.Contains(pt))
                {
                    // This inverts the Slider mapping: the click's distance past the 2-unit inset,
                    // divided by the track length and clamped, becomes the new scale.
                    double t = System.Math.Max(0, System.Math.Min(1, (pt.X - (_scaleRect.X + 2)) / (_scaleRect.Width - 4)));
                    return Set(() => Host.ScaleState = t);
                }
                if (_gradientRect.Contains(pt))
                {
                    // Clicking the gradient cycles through the colour modes.
                    return Set(() => Host.ColorModeState = (Host.ColorModeState + 1) % 4);
                }
            }
            // Clicks outside every control keep the default canvas behaviour.
            return base.RespondToMouseDown(canvas, e);
        }

        private GH_ObjectResponse Set(Action apply)
        {
            // Undo is recorded before the change is applied, so it holds the previous state.
            Host.RecordUndoEvent("DslnView UI");
            apply();
            // Recomputes the solution so outputs and the panel reflect the new value.
            Host.ExpireSolution(true);
            return GH_ObjectResponse.Handled;
        }
    }
}
