/*
 * Extends the Model Viewer node downward with a control panel and keeps its hit areas, drawing and
 * click handling in step. Layout widens the node to at least MinWidth, adds the panel height,
 * shifts the output parameters by the added width and fills the rectangle arrays. Render reads the
 * host's current settings and draws into those rectangles. RespondToMouseDown tests the same
 * rectangles and routes a hit through Set, which records undo, applies the change and expires the
 * solution. The rectangle arrays are the shared state, so no click can match a hit area until
 * Layout has run.
 */
using System;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Inline control panel for the Model Viewer, drawn under the component's
    /// input column. Five sections:
    /// <para>
    /// <b>Show</b> — one toggle per visible class (Beams/Quads/Cables/Trusses/
    /// Springs/Tendons/Constraints/Supports/Reactions).
    /// </para>
    /// <para>
    /// <b>Geometry</b> — Sections / Thickness / Deform toggles.
    /// </para>
    /// <para>
    /// <b>Colour</b> — what the colour channels encode: per element type or
    /// per material.
    /// </para>
    /// <para>
    /// <b>Opacity</b> — a slider for the global opacity.
    /// </para>
    /// <para>
    /// <b>Edges</b> — None / Feature / All.
    /// </para>
    /// Interactive — RespondToMouseDown clicks mutate the host's properties,
    /// record an undo event and expire the solution.
    /// </summary>
    public class ModelViewAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Heights in canvas units; Layout sums them into the panel height and Render places each
        /// caption HeaderH above the first rect of its section, so changing one value moves both
        /// the drawing and the hit areas.
        /// </summary>
        const int RowH = 18, Pad = 4, HeaderH = 14;
        /// <summary>
        /// Null when the owner is not a ModelView; Render and RespondToMouseDown then skip the
        /// panel entirely.
        /// </summary>
        ModelView Host => Owner as ModelView;
        /// <summary>
        /// Filled by Layout and read by Render and RespondToMouseDown; until Layout runs they are
        /// empty rects, so no click matches them.
        /// </summary>
        readonly RectangleF[] _showRects = new RectangleF[9];
        readonly RectangleF[] _geomRects = new RectangleF[3];
        readonly RectangleF[] _colourRects = new RectangleF[2];
        RectangleF _opacityRect;
        readonly RectangleF[] _edgeRects = new RectangleF[3];
        /// <summary>
        /// Label order must match the bool arrays in Render and the switch cases in the toggle
        /// methods, since one index links name, state and action.
        /// </summary>
        static readonly string[] ShowNames = { "Beams", "Quads", "Cables", "Trusses", "Springs",
                                               "Tendons", "Constraints", "Supports", "Reactions" };
        static readonly string[] GeomNames = { "Sections", "Thickness", "Deform" };
        /// <summary>
        /// Position 0 or 1 is the value written to ColourByState; EdgeNames positions are likewise
        /// the values of EdgesState.
        /// </summary>
        static readonly string[] ColourNames = { "Type", "Material" };
        static readonly string[] EdgeNames = { "None", "Feature", "All" };
        /// <summary>
        /// At this width the usable width is 176, so two-column cells are 86.5 wide and edge chips
        /// about 56.7.
        /// </summary>
        const int MinWidth = 184;
        const int ChipH = 18, ChipGap = 3, SliderH = 16;
        float _panelH;

        public ModelViewAttributes(ModelView owner) : base(owner) { }

        protected override void Layout()
        {
            base.Layout();
            // Everything stacks in the component's left column; the output lane
            // belongs to the node and must stay at the right edge. Capture the
            // right edge BEFORE widening, then shift the outputs by exactly
            // the growth so their sockets land where the wires enter them.
            float prevRight = Bounds.Right;
            // RectangleF is a struct — read-modify-write a local, then assign
            // the whole thing back (`Bounds.Width = …` would silently drop).
            var b = Bounds;
            // Only widens; a node already at least MinWidth wide keeps its width, so growth below
            // is 0 and the outputs stay put.
            if (b.Width < MinWidth) b.Width = MinWidth;
            // Panel content: Show grid + Geometry options + Colour
            // (Type/Material) + Opacity slider + Edges + bottom padding.
            _panelH = HeaderH + 5 * RowH;
            _panelH += HeaderH + 2 * RowH;
            _panelH += HeaderH + ChipH;
            _panelH += RowH + SliderH;
            _panelH += RowH + ChipH;
            _panelH += Pad;
            b.Height += _panelH;
            Bounds = b;
            // Example: a base width of 120 becomes 184, so growth is 64 and every output pivot and
            // bound moves 64 to the right.
            float growth = Bounds.Right - prevRight;
            if (growth > 0 && Owner != null)
                foreach (IGH_Param p in Owner.Params.Output)
                {
                    // per-param pivot: widening the node does not move its children;
                    // carry each output along
                    p.Attributes.Pivot = new PointF(p.Attributes.Pivot.X + growth, p.Attributes.Pivot.Y);
                    RectangleF ob = p.Attributes.Bounds;
                    p.Attributes.Bounds = new RectangleF(ob.X + growth, ob.Y, ob.Width, ob.Height);
                }

            // x and w inset the panel by Pad on each side; cw splits that width into two columns
            // with one ChipGap between them.
            float x = Bounds.X + Pad, w = Bounds.Width - 2 * Pad;
            float cw = (w - ChipGap) / 2;
            // The panel begins _panelH above the new bottom, directly under the base layout's
            // content, and the first row sits one header height below that.
            float y = Bounds.Bottom - _panelH + HeaderH;

            // left column: Beams, Quads, Cables, Trusses, Springs;
            // right column: Tendons, Constraints, Supports, Reactions
            for (int i = 0; i < 5; i++)
            {
                // Cells are RowH - 1 tall, leaving one unit between stacked rows.
                _showRects[i]     = new RectangleF(x, y, cw, RowH - 1);
                // Five left rows and four right rows fill all nine slots; the fifth left row has
                // no partner.
                if (i < 4) _showRects[i + 5] = new RectangleF(x + cw + ChipGap, y, cw, RowH - 1);
                y += RowH;
            }
            // Skips the Geometry caption, which Render draws HeaderH above _geomRects[0].
            y += HeaderH;
            _geomRects[0] = new RectangleF(x, y, cw, RowH - 1);          // "Sections"
            _geomRects[1] = new RectangleF(x + cw + ChipGap, y, cw, RowH - 1); // "Thickness"
            y += RowH;
            _geomRects[2] = new RectangleF(x, y, cw, RowH - 1);          // "Deform"
            y += RowH;
            y += HeaderH;                                                  // "Colour" header
            for (int i = 0; i < 2; i++)
                _colourRects[i] = new RectangleF(x + i * (cw + ChipGap), y, cw, ChipH);
            y += ChipH;
            // Caption rows are RowH tall while Render draws the caption text HeaderH above the
            // next rect, so the extra 4 units sit above the text.
            y += RowH;                                                     // "Opacity" caption
            _opacityRect = new RectangleF(x, y, w, SliderH);              //  slider row
            y += SliderH;
            y += RowH;                                                     // "Edges" caption
            // Three chips with two gaps: (176 - 6) / 3 is about 56.7 at minimum width.
            float ecw = (w - 2 * ChipGap) / 3;                              //  chip row
            for (int i = 0; i < 3; i++)
                _edgeRects[i] = new RectangleF(x + i * (ecw + ChipGap), y, ecw, ChipH);
        }

        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            base.Render(canvas, g, channel);
            // The panel is drawn only on the Objects channel; other channels get the base
            // rendering alone.
            if (channel != GH_CanvasChannel.Objects || Host == null) return;
            float x = Bounds.X + Pad;
            Header(g, "Show", x, _showRects[0].Y - HeaderH);
            // Order must match ShowNames and _showRects; each flag decides whether its box is
            // filled and ticked.
            bool[] onS = { Host.ShowBeams, Host.ShowQuads, Host.ShowCables, Host.ShowTrusses,
                           Host.ShowSprings, Host.ShowTendons, Host.ShowConstraints, Host.ShowSupports,
                           Host.ShowReactions };
            for (int i = 0; i < 9; i++) Check(g, _showRects[i], ShowNames[i], onS[i]);
            Header(g, "Geometry", x, _geomRects[0].Y - HeaderH);
            bool[] onG = { Host.BeamSections, Host.QuadThickness, Host.DeformState };
            for (int i = 0; i < 3; i++) Check(g, _geomRects[i], GeomNames[i], onG[i]);
            Header(g, "Colour", x, _colourRects[0].Y - HeaderH);
            // Only the chip whose index equals the host's state is highlighted; a state outside
            // the index range highlights none.
            for (int i = 0; i < 2; i++) Chip(g, _colourRects[i], ColourNames[i], i == Host.ColourByState);
            // Opacity in [0,1] shown as a rounded percentage, so 0.456 reads 46%.
            Header(g, $"Opacity  {(int)Math.Round(Host.OpacityState * 100)}%", x, _opacityRect.Y - HeaderH);
            Slider(g, _opacityRect, Host.OpacityState);
            Header(g, "Edges", x, _edgeRects[0].Y - HeaderH);
            for (int i = 0; i < 3; i++) Chip(g, _edgeRects[i], EdgeNames[i], i == Host.EdgesState);
        }

        static void Header(Graphics g, string text, float x, float y)
        {
            using (var brush = new SolidBrush(Color.FromArgb(110, 110, 110)))
                g.DrawString(text, GH_FontServer.Small, brush, x, y);
        }

        static void Check(Graphics g, RectangleF r, string text, bool on)
        {
            // Fixed 13-unit box; the label starts 17 units from the cell's left, leaving a 4-unit
            // gap after the box.
            var box = new RectangleF(r.X, r.Y + 1, 13, 13);
            using (var fill = new SolidBrush(on ? Color.FromArgb(147, 51, 234) : Color.White))
                g.FillRectangle(fill, box);
            g.DrawRectangle(Pens.Gray, box.X, box.Y, box.Width, box.Height);
            if (on)
                using (var pen = new Pen(Color.White, 2f))
                    g.DrawLines(pen, new[] { new PointF(box.X + 2, box.Y + 6), new PointF(box.X + 5, box.Y + 10),
                                             new PointF(box.X + 10, box.Y + 2) });
            using (var brush = new SolidBrush(Color.FromArgb(55, 55, 55)))
                g.DrawString(text, GH_FontServer.Small, brush, r.X + 17, r.Y + 1);
        }

        static void Chip(Graphics g, RectangleF r, string text, bool active)
        {
            using (var fill = new SolidBrush(active ? Color.FromArgb(147, 51, 234) : Color.FromArgb(214, 214, 214)))
                g.FillRectangle(fill, r);
            g.DrawRectangle(Pens.Silver, r.X, r.Y, r.Width, r.Height);
            using (var brush = new SolidBrush(active ? Color.White : Color.FromArgb(55, 55, 55)))
            using (var fmt = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                g.DrawString(text, GH_FontServer.Small, brush, r, fmt);
        }

        static void Slider(Graphics g, RectangleF r, double t)
        {
            float y = r.Y + r.Height / 2;
            using (var pen = new Pen(Color.FromArgb(150, 150, 150), 3f))
                g.DrawLine(pen, r.X + 2, y, r.Right - 2, y);
            // t is clamped to [0,1] and mapped onto the track from X+2 to Right-2, the same span
            // RespondToMouseDown inverts, so after a click the knob sits under the cursor.
            float x = r.X + 2 + (float)Math.Max(0, Math.Min(1, t)) * (r.Width - 4);
            // The knob is 8 wide and 12 tall, centred on that x and on the track line.
            var knob = new RectangleF(x - 4, y - 6, 8, 12);
            using (var fill = new SolidBrush(Color.FromArgb(147, 51, 234)))
                g.FillRectangle(fill, knob);
            g.DrawRectangle(Pens.Gray, knob.X, knob.Y, knob.Width, knob.Height);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            // Only left clicks with a ModelView owner are handled; anything else, or a click
            // outside every rect, falls through to the base behaviour.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && Host != null)
            {
                PointF p = e.CanvasLocation;
                // The rects do not overlap, so the first match is the only one and each branch
                // returns at once.
                for (int i = 0; i < _showRects.Length; i++)
                    if (_showRects[i].Contains(p)) { int ci = i; return Set(() => ToggleShow(ci)); }
                for (int i = 0; i < _geomRects.Length; i++)
                    if (_geomRects[i].Contains(p)) { int ci = i; return Set(() => ToggleGeom(ci)); }
                for (int i = 0; i < _colourRects.Length; i++)
                    if (_colourRects[i].Contains(p)) { int ci = i; return Set(() => Host.ColourByState = ci); }
                if (_opacityRect.Contains(p))
                {
                    // Inverse of the slider mapping: with a 176-wide rect, a click 88 units right
                    // of its X gives (88 - 2) / 172 = 0.5; clicks in the 2-unit margins clamp to 0
                    // or 1.
                    double t = Math.Max(0f, Math.Min(1f, (p.X - (_opacityRect.X + 2)) / (_opacityRect.Width - 4)));
                    return Set(() => Host.OpacityState = t);
                }
                for (int i = 0; i < _edgeRects.Length; i++)
                    if (_edgeRects[i].Contains(p)) { int ci = i; return Set(() => Host.EdgesState = ci); }
            }
            return base.RespondToMouseDown(canvas, e);
        }

        /// <summary>
        /// Each index flips the same flag that position i in ShowNames labels; any other index
        /// changes nothing.
        /// </summary>
        void ToggleShow(int i)
        {
            switch (i)
            {
                case 0: Host.ShowBeams = !Host.ShowBeams; break;
                case 1: Host.ShowQuads = !Host.ShowQuads; break;
                case 2: Host.ShowCables = !Host.ShowCables; break;
                case 3: Host.ShowTrusses = !Host.ShowTrusses; break;
                case 4: Host.ShowSprings = !Host.ShowSprings; break;
                case 5: Host.ShowTendons = !Host.ShowTendons; break;
                case 6: Host.ShowConstraints = !Host.ShowConstraints; break;
                case 7: Host.ShowSupports = !Host.ShowSupports; break;
                case 8: Host.ShowReactions = !Host.ShowReactions; break;
            }
        }

        void ToggleGeom(int i)
        {
            switch (i)
            {
                case 0: Host.BeamSections = !Host.BeamSections; break;
                case 1: Host.QuadThickness = !Host.QuadThickness; break;
                case 2: Host.DeformState = !Host.DeformState; break;
            }
        }

        /// <summary>
        /// Records the undo event before apply so it holds the pre-click state, then expires the
        /// solution so the viewer recomputes with the new setting; returning Handled keeps the
        /// canvas from passing the click on.
        /// </summary>
        GH_ObjectResponse Set(Action apply)
        {
            Host.RecordUndoEvent("ModelView UI");
            apply();
            Host.ExpireSolution(true);
            return GH_ObjectResponse.Handled;
        }
    }
}
