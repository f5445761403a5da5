/*
 * Adds one clickable gradient row below the body of any component that implements IColorPanelHost.
 * Layout widens the body, adds the row height, moves the outputs and places the bar. Render draws
 * a header, the bar and optional min/max labels. A left click on the bar changes the colour mode,
 * records undo and recomputes.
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
    /// On-canvas UI for a visualization component that exposes a colour gradient and
    /// legend: a clickable <i>gradient rendered in the current scheme</i> with
    /// per-end value labels. Clicking cycles through the colour schemes.
    /// </summary>
    public class ColorPanelAttributes : GH_ComponentAttributes
    {
        private const int MinWidth = 160;

        /// <summary>
        /// When the owner does not implement the interface, Layout still reserves 36 pixels but
        /// nothing is drawn and clicks fall through.
        /// </summary>
        private IColorPanelHost Host => Owner as IColorPanelHost;

        private RectangleF _gradientRect;
        private bool _legendShown;
        private float _panelH;

        public ColorPanelAttributes(GH_Component owner) : base(owner) { }

        protected override void Layout()
        {
            base.Layout();

            float oldRight = Bounds.Right;
            RectangleF b = Bounds;
            if (b.Width < MinWidth) b.Width = MinWidth;

            _legendShown = Host != null && Host.HasLegend;
            // There are 32 pixels for the header and bar, 14 for the legend labels and a 4-pixel
            // bottom margin, giving 36 or 50.
            _panelH = 32 + (_legendShown ? 14 : 0) + 4;

            b.Height += _panelH;
            Bounds = b;

            // shift outputs clear of the widened body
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

            float left = Bounds.X + 4f, width = Bounds.Width - 8f;
            // The bar sits 4 pixels into the panel, plus a 14-pixel header row above it.
            _gradientRect = new RectangleF(left, Bounds.Bottom - _panelH + 4f + 14f, width, 14f);
        }

        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            base.Render(canvas, g, channel);
            if (channel != GH_CanvasChannel.Objects || Host == null) return;

            float left = Bounds.X + 4f;
            PanelWidgets.Header(g, _legendShown ? Host.LegendLabel : "Gradient", left,
                                _gradientRect.Y - 14f);
            PanelWidgets.GradientBar(g, _gradientRect, Host.VsState ?? new VisSettingsData { ColorMode = Host.ColorModeState });
            if (_legendShown)
                PanelWidgets.MinMax(g, _gradientRect, Host.LegendMin, Host.LegendMax);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left && Host != null &&
                _gradientRect.Contains(e.CanvasLocation))
            {
                // Undo is recorded on the owner before the scheme changes, so undoing restores the
                // previous scheme.
                Owner.RecordUndoEvent("Colour scheme");
                Host.ColorModeState = (Host.ColorModeState + 1) % 4;
                Owner.ExpireSolution(true);
                return GH_ObjectResponse.Handled;
            }
            return base.RespondToMouseDown(canvas, e);
        }
    }
}
