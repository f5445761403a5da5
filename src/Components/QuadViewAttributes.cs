/*
 * Extends the component's canvas box with a control panel below it and turns clicks on that panel
 * into changes of the owning QuadView's state. Layout sizes the panel from the current mode,
 * widens the box to at least 176 units and stores a rectangle for each visible control. Render
 * draws into those same rectangles and RespondToMouseDown hit-tests them, so both depend on Layout
 * having run for the current state. Every click goes through Set, which records an undo step,
 * applies the change and expires the solution so the component recomputes with the new setting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Control panel for <see cref="QuadView"/>, drawn on-canvas.
    /// </summary>
    public class QuadViewAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Mode button labels; a button's index is the value written to and compared with
        /// ModeState, so this order must follow the ViewMode values.
        /// </summary>
        private static readonly string[] ModeNames =
            { "Mesh", "Displacement", "Forces", "Stresses" };
        /// <summary>
        /// Chip labels per mode; each label array is paired by index with its value array, whose
        /// entry is what a click stores.
        /// </summary>
        private static readonly string[] ForceLabels =
            { "mxx", "myy", "mxy", "vx", "vy", "nx", "ny", "nxy" };
        private static readonly int[] ForceVals = { 0, 1, 2, 3, 4, 5, 6, 7 };
        private static readonly string[] StressLabels =
            { "\u03c3x", "\u03c3y", "\u03c4xy", "\u03c3z", "\u03c31", "\u03c32", "\u03c3v" };
        private static readonly int[] StressVals = { 0, 1, 2, 3, 4, 5, 6 };
        /// <summary>
        /// Mesh-mode chips; their values go to MeshColorState instead of ComponentState.
        /// </summary>
        private static readonly string[] MeshLabels = { "Standard", "Material", "Group" };
        private static readonly int[] MeshVals = { 0, 1, 2 };
        /// <summary>
        /// These label sets have no value arrays: the chip index itself is the stored state value.
        /// </summary>
        private static readonly string[] EdgeNames = { "None", "Feature", "All" };
        private static readonly string[] FillNames = { "Smooth", "Banded" };
        private static readonly string[] IsoNames = { "None", "Lines", "Labelled" };
        private static readonly string[] LevelNames = { "5", "10", "15", "20" };
        private static readonly string[] FibreNames = { "Top", "Bottom", "Mid" };

        /// <summary>
        /// Layout units for the panel; the height sum and the top-down placement of rects in Layout
        /// both use them and must grow by the same amounts.
        /// </summary>
        private const int RowH = 20;
        private const int Pad = 4;
        private const int HeaderH = 14;
        private const int MinWidth = 176;
        private const int ChipH = 18;
        private const int ChipGap = 3;
        private const int BarH = 14;
        private const int TextH = 14;

        /// <summary>
        /// Hit and draw rectangles, rebuilt by each Layout. The fixed arrays keep their old
        /// positions when their section is hidden, which is why Render and the mouse handler check
        /// the matching flags before using them.
        /// </summary>
        private readonly RectangleF[] _modeRects = new RectangleF[ModeNames.Length];
        /// <summary>
        /// Chip rects and their stored values are parallel lists; they are emptied when the mode
        /// has no chips, so Count doubles as the visibility test.
        /// </summary>
        private readonly List<RectangleF> _compRects = new List<RectangleF>();
        private readonly List<int> _compVals = new List<int>();
        private readonly RectangleF[] _fillRects = new RectangleF[2];
        private readonly RectangleF[] _isoRects = new RectangleF[3];
        private readonly RectangleF[] _levelRects = new RectangleF[4];
        private readonly RectangleF[] _fibreRects = new RectangleF[3];
        private readonly RectangleF[] _edgeRects = new RectangleF[3];
        private RectangleF _deformRect, _thickRect, _opacityRect, _gradientRect;
        /// <summary>
        /// Visibility snapshots taken in Layout; Render and click handling read these rather than
        /// re-deriving them from the host.
        /// </summary>
        private bool _contourShown;
        private bool _fibreShown;
        private bool _chipsMeshColor;
        private string _chipHeader = "Component";
        private bool _legendShown;
        /// <summary>
        /// Height of the panel appended below the base bounds; the panel's top is Bounds.Bottom
        /// minus this value.
        /// </summary>
        private float _panelH;

        /// <summary>
        /// Null when the owner is not a QuadView; Layout then falls back to Mesh mode and Render
        /// draws only the base box.
        /// </summary>
        private QuadView Host => Owner as QuadView;

        public QuadViewAttributes(QuadView owner) : base(owner) { }

        protected override void Layout()
        {
            // The base layout sets the standard box first; its right edge is remembered so output
            // grips can be shifted by the amount of widening.
            base.Layout();
            float oldRight = Bounds.Right;

            RectangleF b = Bounds;
            if (b.Width < MinWidth) b.Width = MinWidth;

            int mode = Host?.ModeState ?? (int)ViewMode.Mesh;
            bool hasChips = mode == (int)ViewMode.Stresses || mode == (int)ViewMode.Forces
                          || mode == (int)ViewMode.Mesh;

            int nChips = mode == (int)ViewMode.Stresses ? StressLabels.Length
                       : mode == (int)ViewMode.Forces ? ForceLabels.Length
                       : mode == (int)ViewMode.Mesh ? MeshLabels.Length : 0;
            // Chips sit three per row, rounded up: 7 stress chips give 3 rows, 8 force chips give
            // 3, 3 mesh chips give 1.
            int compRows = hasChips ? (nChips + 2) / 3 : 0;
            // Relies on the ViewMode ordering: every mode from Displacement through Stresses gets
            // fill, isoline and level controls.
            _contourShown = mode >= (int)ViewMode.Displacement && mode <= (int)ViewMode.Stresses;
            _fibreShown = mode == (int)ViewMode.Stresses;
            _legendShown = Host != null && Host.HasLegend;

            // Panel height from what is visible now.
            _panelH = HeaderH + ModeNames.Length * RowH
                    + Pad + RowH + RowH; // checks
            // Each addition must mirror a ty step below. Worked total for Stresses without legend:
            // 138 base + 77 chips + 32 fibre + 96 contour + 38 opacity + 36 edges + 32 gradient +
            // 4 pad = 453.
            if (hasChips) _panelH += HeaderH + compRows * (ChipH + ChipGap);
            if (_fibreShown) _panelH += HeaderH + ChipH;
            if (_contourShown) _panelH += 3 * (HeaderH + ChipH);
            _panelH += 18 + 16 + Pad;          // opacity
            _panelH += 18 + ChipH;              // edges
            _panelH += 18 + BarH;               // gradient
            if (_legendShown) _panelH += TextH; // legend endpoints row
            _panelH += Pad;

            // Grows the box downward by the panel height, so the panel occupies the strip between
            // the old bottom and the new one.
            b.Height += _panelH;
            Bounds = b;

            // Keep the output stubs on the (now wider) right edge.
            float dx = Bounds.Right - oldRight;
            // Only a widening moves the grips; both pivot and bounds are shifted by dx so the
            // outputs stay on the new right edge.
            if (dx > 0 && Owner != null)
                foreach (var p in Owner.Params.Output)
                {
                    p.Attributes.Pivot = new PointF(
                        p.Attributes.Pivot.X + dx, p.Attributes.Pivot.Y);
                    RectangleF pr = p.Attributes.Bounds;
                    p.Attributes.Bounds = new RectangleF(
                        pr.X + dx, pr.Y, pr.Width, pr.Height);
                }

            // Control rects, top-down.
            float x = Bounds.X + Pad, w = Bounds.Width - 2 * Pad;
            // The first row starts one header height below the panel top, leaving room for the
            // Render Mode title.
            float ty = Bounds.Bottom - _panelH + HeaderH;

            for (int i = 0; i < _modeRects.Length; i++)
            { _modeRects[i] = new RectangleF(x, ty, w, ChipH); ty += RowH; }
            ty += Pad;
            _deformRect = new RectangleF(x, ty, w, ChipH); ty += RowH;
            _thickRect = new RectangleF(x, ty, w, ChipH); ty += RowH;

            // Rebuilt from scratch every layout so chips from a previous mode cannot be drawn or
            // clicked.
            _compRects.Clear(); _compVals.Clear();
            _chipsMeshColor = mode == (int)ViewMode.Mesh;
            _chipHeader = mode == (int)ViewMode.Mesh ? "Colour by" : "Component";
            if (hasChips)
            {
                ty += HeaderH;
                // Three columns with two gaps share the inner width: at the minimum width w is
                // 168, so each chip is (168 - 6) / 3 = 54 wide.
                float cw = (w - 2 * ChipGap) / 3f;
                int[] vals = mode == (int)ViewMode.Stresses ? StressVals
                           : mode == (int)ViewMode.Forces ? ForceVals : MeshVals;
                for (int i = 0; i < nChips; i++)
                {
                    // Fills row by row: chip 4 lands in column 1 of row 1.
                    int col = i % 3, row = i / 3;
                    _compRects.Add(new RectangleF(x + col * (cw + ChipGap),
                                                  ty + row * (ChipH + ChipGap), cw, ChipH));
                    _compVals.Add(vals[i]);
                }
                ty += compRows * (ChipH + ChipGap);
            }

            if (_fibreShown)
            {
                ty += HeaderH;
                float fw = (w - 2 * ChipGap) / 3f;
                for (int i = 0; i < 3; i++)
                    _fibreRects[i] = new RectangleF(x + i * (fw + ChipGap), ty, fw, ChipH);
                ty += ChipH;
            }

            if (_contourShown)
            {
                ty += HeaderH;
                // Fill chips split the width with one gap; isolines use three columns and levels
                // four, e.g. level chips at w = 168 are (168 - 9) / 4 = 39.75 wide.
                float fw = (w - ChipGap) / 2f;
                for (int i = 0; i < 2; i++)
                    _fillRects[i] = new RectangleF(x + i * (fw + ChipGap), ty, fw, ChipH);
                ty += ChipH;
                ty += HeaderH;
                float iw = (w - 2 * ChipGap) / 3f;
                for (int i = 0; i < 3; i++)
                    _isoRects[i] = new RectangleF(x + i * (iw + ChipGap), ty, iw, ChipH);
                ty += ChipH;
                ty += HeaderH;
                float lw = (w - 3 * ChipGap) / 4f;
                for (int i = 0; i < 4; i++)
                    _levelRects[i] = new RectangleF(x + i * (lw + ChipGap), ty, lw, ChipH);
                ty += ChipH;
            }

            // Each of the last three sections reserves 18 units above its control for header text,
            // matching the 18s in the height sum.
            ty += 18;
            // The extra 4 after the slider is the Pad counted in the opacity height.
            _opacityRect = new RectangleF(x, ty, w, 16f); ty += 16f + 4;

            ty += 18;
            float ew = (w - 2 * ChipGap) / 3f;
            for (int i = 0; i < 3; i++)
                _edgeRects[i] = new RectangleF(x + i * (ew + ChipGap), ty, ew, ChipH);
            ty += ChipH;

            ty += 18;
            // No ty step follows: the gradient is the last control, and the legend row and bottom
            // pad are only counted in the height.
            _gradientRect = new RectangleF(x, ty, w, BarH);
        }

        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            base.Render(canvas, g, channel);
            // Controls are drawn only on the Objects channel and need a QuadView owner.
            if (channel != GH_CanvasChannel.Objects || Host == null) return;

            float x = Bounds.X + Pad;
            Header(g, "Render Mode", x, Bounds.Bottom - _panelH + 1);

            int mode = Host.ModeState;
            for (int i = 0; i < _modeRects.Length; i++)
                Button(g, _modeRects[i], ModeNames[i], i == mode);

            Check(g, _deformRect, "Deform", Host.DeformState);
            Check(g, _thickRect, "Thickness", Host.ThicknessState);

            // An empty chip list means the current mode has no chips, since Layout cleared it.
            if (_compRects.Count > 0)
            {
                Header(g, _chipHeader, x, _compRects[0].Y - HeaderH);
                string[] labels = mode == (int)ViewMode.Stresses ? StressLabels
                                : mode == (int)ViewMode.Forces ? ForceLabels : MeshLabels;
                // Mesh chips are highlighted from MeshColorState and the others from
                // ComponentState, the same choice the mouse handler makes when storing a click.
                int cur = _chipsMeshColor ? Host.MeshColorState : Host.ComponentState;
                for (int i = 0; i < _compRects.Count; i++)
                    Chip(g, _compRects[i], labels[i], _compVals[i] == cur);
            }

            if (_fibreShown)
            {
                Header(g, "Fibre", x, _fibreRects[0].Y - HeaderH);
                for (int i = 0; i < 3; i++)
                    Chip(g, _fibreRects[i], FibreNames[i], i == Host.FibreState);
            }

            if (_contourShown)
            {
                Header(g, "Fill", x, _fillRects[0].Y - HeaderH);
                for (int i = 0; i < 2; i++)
                    Chip(g, _fillRects[i], FillNames[i], i == Host.FillState);
                Header(g, "Isolines", x, _isoRects[0].Y - HeaderH);
                for (int i = 0; i < 3; i++)
                    Chip(g, _isoRects[i], IsoNames[i], i == Host.IsoState);
                Header(g, "Levels", x, _levelRects[0].Y - HeaderH);
                for (int i = 0; i < 4; i++)
                    Chip(g, _levelRects[i], LevelNames[i], i == Host.LevelsState);
            }

            // Opacity is shown as a rounded percentage, e.g. 0.456 displays as 46%.
            Header(g, string.Format("Opacity  {0}%", (int)Math.Round(Host.OpacityState * 100)),
                x, _opacityRect.Y - HeaderH);
            Slider(g, _opacityRect, Host.OpacityState);

            Header(g, "Edges", x, _edgeRects[0].Y - HeaderH);
            for (int i = 0; i < 3; i++)
                Chip(g, _edgeRects[i], EdgeNames[i], i == Host.EdgesState);

            string gLabel = _legendShown ? Host.LegendLabel : "Gradient";
            Header(g, gLabel, x, _gradientRect.Y - HeaderH);
            // When the host has no settings object, a fresh one carrying only the current colour
            // mode is used so the bar still previews that mode.
            GradientBar(g, _gradientRect, Host.VsState ?? new VisSettingsData
                { ColorMode = Host.ColorModeState });
            // Frame on top of the bar.
            g.DrawRectangle(Pens.Gray, _gradientRect.X, _gradientRect.Y,
                _gradientRect.Width, _gradientRect.Height);

            // Endpoints are printed left- and right-aligned in one row below the bar with up to
            // three decimals, so 12.34567 shows as 12.346.
            if (_legendShown)
            {
                // Numeric endpoints under the bar.
                using (var dark = new SolidBrush(Color.FromArgb(70, 70, 70)))
                using (var near = new StringFormat { Alignment = StringAlignment.Near })
                using (var far = new StringFormat { Alignment = StringAlignment.Far })
                {
                    var r = new RectangleF(_gradientRect.X, _gradientRect.Bottom + 1,
                        _gradientRect.Width, TextH);
                    g.DrawString(Host.LegendMin.ToString("0.###"),
                        GH_FontServer.Small, dark, r, near);
                    g.DrawString(Host.LegendMax.ToString("0.###"),
                        GH_FontServer.Small, dark, r, far);
                }
            }
        }

        // ---- small control primitives ----

        private static void Header(Graphics g, string text, float x, float y)
        {
            using (var dark = new SolidBrush(Color.FromArgb(110, 110, 110)))
                g.DrawString(text, GH_FontServer.Small,
                    dark, x, y);
        }

        private static void Button(Graphics g, RectangleF r, string text, bool active)
        {
            using (var b = new SolidBrush(active
                ? Color.FromArgb(147, 51, 234)
                : Color.FromArgb(228, 228, 228)))
                g.FillRectangle(b, r);
            g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width, r.Height);
            using (var b = new SolidBrush(active
                ? Color.White
                : Color.FromArgb(55, 55, 55)))
                g.DrawString(text, GH_FontServer.Standard, b, r.X + 6, r.Y + 2);
        }

        private static void Chip(Graphics g, RectangleF r, string text, bool active)
        {
            using (var b = new SolidBrush(active
                ? Color.FromArgb(147, 51, 234)
                : Color.FromArgb(214, 214, 214)))
                g.FillRectangle(b, r);
            g.DrawRectangle(Pens.Silver, r.X, r.Y, r.Width, r.Height);
            using (var b = new SolidBrush(active
                ? Color.White
                : Color.FromArgb(55, 55, 55)))
            using (var fmt = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            })
                g.DrawString(text, GH_FontServer.Small, b, r, fmt);
        }

        private static void Check(Graphics g, RectangleF r, string text, bool on)
        {
            // The box is a fixed 14 by 14 square nudged down one unit; the label starts 20 units
            // in, to the right of it.
            var box = new RectangleF(r.X, r.Y + 1, 14, 14);
            using (var b = new SolidBrush(on ? Color.FromArgb(147, 51, 234) : Color.White))
                g.FillRectangle(b, box);
            g.DrawRectangle(Pens.Gray, box.X, box.Y, box.Width, box.Height);
            // The tick is a two-segment polyline drawn only when checked.
            if (on)
                using (var pen = new Pen(Color.White, 2f))
                    g.DrawLines(pen, new[]
                    {
                        new PointF(box.X + 3, box.Y + 7),
                        new PointF(box.X + 6, box.Y + 11),
                        new PointF(box.X + 11, box.Y + 3)
                    });
            using (var b = new SolidBrush(Color.FromArgb(55, 55, 55)))
                g.DrawString(text, GH_FontServer.Standard, b, r.X + 20, r.Y + 2);
        }

        private static void Slider(Graphics g, RectangleF r, double t)
        {
            float mid = r.Y + r.Height / 2f;
            using (var track = new Pen(Color.FromArgb(150, 150, 150), 3f))
                g.DrawLine(track, r.X + 2, mid, r.Right - 2, mid);
            // Knob position maps t, clamped to 0..1, onto the track inset 2 units at each end; the
            // mouse handler uses the inverse mapping.
            float kx = r.X + 2 + (float)Math.Max(0, Math.Min(1, t)) * (r.Width - 4);
            var knob = new RectangleF(kx - 4, mid - 6, 8, 12);
            using (var b = new SolidBrush(Color.FromArgb(147, 51, 234)))
                g.FillRectangle(b, knob);
            g.DrawRectangle(Pens.Gray, knob.X, knob.Y, knob.Width, knob.Height);
        }

        private static void GradientBar(Graphics g, RectangleF r, VisSettingsData vs)
        {
            // About one slice per unit of width, but at least 8, so the divisor steps - 1 is never
            // zero and t runs from 0 at the first slice to 1 at the last.
            int steps = (int)Math.Max(8, r.Width);
            for (int i = 0; i < steps; i++)
            {
                double t = (double)i / (steps - 1);
                // Each slice is drawn one unit wider than its share so rounding leaves no gaps
                // between neighbours.
                using (var b = new SolidBrush(vs.GetColor(t)))
                    g.FillRectangle(b, r.X + i * r.Width / steps, r.Y,
                        r.Width / steps + 1, r.Height);
            }
        }

        // ---- mouse ----

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            // Only left clicks on a QuadView owner are handled here.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && Host != null)
            {
                PointF p = e.CanvasLocation;
                // Controls are tested in a fixed order and the first hit returns at once.
                for (int i = 0; i < _modeRects.Length; i++)
                    if (_modeRects[i].Contains(p))
                    { int v = i; return Set(() => Host.ModeState = v); }
                if (_deformRect.Contains(p))
                    return Set(() => Host.DeformState = !Host.DeformState);
                if (_thickRect.Contains(p))
                    return Set(() => Host.ThicknessState = !Host.ThicknessState);
                for (int i = 0; i < _compRects.Count; i++)
                    if (_compRects[i].Contains(p))
                    {
                        int v = _compVals[i];
                        // Writes to the same state Render highlights from, chosen by the mode
                        // Layout last saw.
                        if (!_chipsMeshColor) return Set(() => Host.ComponentState = v);
                        return Set(() => Host.MeshColorState = v);
                    }
                // Guards are needed because hidden sections keep rects from an earlier layout that
                // may overlap current controls.
                if (_fibreShown)
                    for (int i = 0; i < 3; i++)
                        if (_fibreRects[i].Contains(p))
                        { int v = i; return Set(() => Host.FibreState = v); }
                if (_contourShown)
                {
                    for (int i = 0; i < 2; i++)
                        if (_fillRects[i].Contains(p))
                        { int v = i; return Set(() => Host.FillState = v); }
                    for (int i = 0; i < 3; i++)
                        if (_isoRects[i].Contains(p))
                        { int v = i; return Set(() => Host.IsoState = v); }
                    for (int i = 0; i < 4; i++)
                        if (_levelRects[i].Contains(p))
                        { int v = i; return Set(() => Host.LevelsState = v); }
                }
                // Clicking the bar cycles through four colour modes: 3 wraps to 0.
                if (_gradientRect.Contains(p))
                    return Set(() => Host.ColorModeState = (Host.ColorModeState + 1) % 4);
                if (_opacityRect.Contains(p))
                {
                    // Inverse of the slider mapping: with a 168-wide rect, a click 86 units right
                    // of its left edge gives (86 - 2) / 164 ≈ 0.51.
                    double t = Math.Max(0, Math.Min(1,
                        (p.X - (_opacityRect.X + 2)) / (_opacityRect.Width - 4)));
                    return Set(() => Host.OpacityState = t);
                }
                for (int i = 0; i < _edgeRects.Length; i++)
                    if (_edgeRects[i].Contains(p))
                    { int v = i; return Set(() => Host.EdgesState = v); }
            }
            // Clicks outside every control, and non-left clicks, are passed to the base handler.
            return base.RespondToMouseDown(canvas, e);
        }

        private GH_ObjectResponse Set(Action apply)
        {
            // Undo is recorded before the change so undoing restores the prior value; expiring
            // afterwards makes the component recompute, and Handled reports the click as consumed.
            Host.RecordUndoEvent("QuadView UI");
            apply();
            Host.ExpireSolution(true);
            return GH_ObjectResponse.Handled;
        }
    }
}
