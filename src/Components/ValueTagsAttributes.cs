/*
 * Extends the Value Tags component's box downward by a fixed-height panel holding three toggles
 * and a row of three orientation buttons, all bound to the host's state fields. Layout widens the
 * box to at least MinWidth and computes the widget rectangles. Render draws them through
 * PanelWidgets, and RespondToMouseDown hit-tests the same rectangles. Each edit passes through
 * Set, which records an undo step, applies the change and expires the solution so the host
 * recomputes with the new settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// The embedded Text panel of the Value Tags component — shared widgets
    /// from PanelWidgets, with edits routed through the Host's panel-state
    /// fields.
    /// </summary>
    public class ValueTagsAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Null when the owner is not a ValueTags; drawing and click handling then skip the panel.
        /// </summary>
        private ValueTags Host => Owner as ValueTags;
        private static readonly string[] OrientNames = { "XY", "XZ", "YZ" };
        private const int MinWidth = 150;
        private readonly RectangleF[] _orientRects = new RectangleF[3];
        private RectangleF _autoRect, _overlapRect, _hiliteRect;
        private float _panelH;

        public ValueTagsAttributes(ValueTags owner) : base(owner) { }

        protected override void Layout()
        {
            base.Layout();
            float oldRight = Bounds.Right;
            var b = Bounds;
            if (b.Width < MinWidth) b.Width = MinWidth;

            // Header + three checkboxes + orientation header / buttons.
            _panelH = 116f;
            // Rows use 14 header + 3 × 20 checkbox rows + 18 orientation header + 18 buttons = 110
            // of the 116 px.
            b.Height += _panelH;
            Bounds = b;
            // Output grips are shifted right by any widening so they stay on the box edge.
            float widen = Bounds.Right - oldRight;
            if (widen > 0 && Owner != null)
                foreach (var p in Owner.Params.Output)
                {
                    p.Attributes.Pivot = new PointF(p.Attributes.Pivot.X + widen, p.Attributes.Pivot.Y);
                    var ob = p.Attributes.Bounds;
                    p.Attributes.Bounds = new RectangleF(ob.X + widen, ob.Y, ob.Width, ob.Height);
                }

            float x = Bounds.X + 4, w = Bounds.Width - 8;
            float y = Bounds.Bottom - _panelH + 14;
            _autoRect = new RectangleF(x, y, w, 18);
            y += 20;
            _overlapRect = new RectangleF(x, y, w, 18);
            y += 20;
            _hiliteRect = new RectangleF(x, y, w, 18);
            y += 20;
            y += 18;
            // Three buttons with two 3 px gaps; at MinWidth, w = 142 gives sw = 136 / 3 ≈ 45.3.
            float sw = (w - 2 * 3) / 3f;
            for (int i = 0; i < 3; i++)
                _orientRects[i] = new RectangleF(x + i * (sw + 3), y, sw, 18);
        }

        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            base.Render(canvas, g, channel);
            // Widgets are drawn only on the objects channel, above the standard body.
            if (channel != GH_CanvasChannel.Objects || Host == null) return;
            float x = Bounds.X + 4;
            PanelWidgets.Header(g, "Text", x, _autoRect.Y - 14);
            PanelWidgets.Check(g, _autoRect, "Auto-orient (face camera)", Host.AutoOrientState);
            PanelWidgets.Check(g, _overlapRect, "Avoid overlap", Host.AvoidOverlapState);
            PanelWidgets.Check(g, _hiliteRect, "Highlight min / max", Host.HighlightExtremesState);
            PanelWidgets.Header(g, "Orientation", x, _orientRects[0].Y - 14);
            for (int i = 0; i < 3; i++)
                PanelWidgets.Button(g, _orientRects[i], OrientNames[i], i == Host.OrientState);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            // Checks run in panel order and the first hit wins; other clicks go to the base
            // handler.
            if (e.Button == MouseButtons.Left && Host != null)
            {
                PointF p = e.CanvasLocation;
                if (_autoRect.Contains(p)) return Set(() => Host.AutoOrientState = !Host.AutoOrientState);
                if (_overlapRect.Contains(p)) return Set(() => Host.AvoidOverlapState = !Host.AvoidOverlapState);
                if (_hiliteRect.Contains(p)) return Set(() => Host.HighlightExtremesState = !Host.HighlightExtremesState);
                for (int i = 0; i < 3; i++)
                {
                    if (_orientRects[i].Contains(p)) { int k = i; return Set(() => Host.OrientState = k); }
                }
            }
            return base.RespondToMouseDown(canvas, e);
        }

        private GH_ObjectResponse Set(Action apply)
        {
            // The undo step is recorded before the change so undo restores the previous value.
            Host.RecordUndoEvent("ValueTags UI");
            apply();
            Host.ExpireSolution(true);
            return GH_ObjectResponse.Handled;
        }
    }
}
