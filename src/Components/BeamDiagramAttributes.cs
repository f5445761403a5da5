using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    /// <summary>
    /// Panel UI of BeamDiagram: result selector (Forces/Stresses) and component, Filled/Values,
    /// plot direction and gradient mode; clicks change the state and expire the solution.
    /// </summary>
    public class BeamDiagramAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Lower bound on the panel width, applied in Layout after the base layout has sized the
        /// component; narrower bounds are stretched to this value.
        /// </summary>
        const int MinWidth = 168;

        /// <summary>
        /// Result button labels; the index of each entry is the value stored in ResultState, so 0
        /// means forces and 1 means stresses.
        /// </summary>
        static readonly string[] ResultNames = { "Forces", "Stresses" };
        static readonly string[] ForceLabels = { "N", "Vy", "Vz", "Mt", "My", "Mz" };
        /// <summary>
        /// State values stored in ComponentState for each force label, paired by position with
        /// ForceLabels; StressVals continues the numbering from 6, so a single ComponentState value
        /// identifies a component in either result set.
        /// </summary>
        static readonly int[]    ForceVals   = { 0, 1, 2, 3, 4, 5 };
        static readonly string[] StressLabels = { "Sc", "St", "Tau", "Sv", "S1", "S2", "Su", "Sd" };
        static readonly int[]    StressVals   = { 6, 7, 8, 9, 10, 11, 12, 13 };
        static readonly string[] DirNames     = { "+Z", "-Z", "+Y", "-Y" };

        BeamDiagram Host => Owner as BeamDiagram;

        /// <summary>
        /// Hit rectangles rebuilt on every Layout and shared with Render and RespondToMouseDown,
        /// which must see the same geometry to draw and hit-test consistently.
        /// </summary>
        readonly RectangleF[] _resultRects = new RectangleF[2];
        readonly List<RectangleF> _compRects = new List<RectangleF>();
        readonly List<int> _compVals = new List<int>();
        readonly RectangleF[] _dirRects = new RectangleF[4];
        RectangleF _filledRect;
        RectangleF _valuesRect;
        RectangleF _gradientRect;
        /// <summary>
        /// Cached during Layout so that Render draws the legend strip only when Layout has already
        /// reserved height for it.
        /// </summary>
        bool _legendShown;
        float _panelH;

        public BeamDiagramAttributes(BeamDiagram owner) : base(owner) {}

        protected override void Layout()
        {
            base.Layout();
            // The right edge is recorded before widening so the shift needed for the output grips
            // can be measured afterwards.
            float oldRight = Bounds.Right;
            RectangleF b = Bounds;
            if (b.Width < MinWidth) b.Width = MinWidth;

            int resultState = Host?.ResultState ?? 0;
            int compCount = resultState == 1 ? StressLabels.Length : ForceLabels.Length;
            // Rounds up to whole rows of three chips: six force components give (6+2)/3 = 2 rows,
            // and eight stress components give 10/3 = 3 rows.
            int compRows = (compCount + 2) / 3;
            _legendShown = Host != null && Host.HasLegend;
            _panelH = 34f;            // Result button row
            _panelH += 14 + compRows * 21;   // Component label + chips
            _panelH += 38f;           // Options: label + checks row
            _panelH += 38f;           // Plot direction: label + 4 buttons
            _panelH += 32f;           // Gradient bar + label
            if (_legendShown) _panelH += 14f; // legend min/max strip below the bar
            // For forces without a legend the total is 34+14+42+38+38+32+4 = 202; for stresses it
            // is 223, and a legend adds 14 to either.
            _panelH += 4f;

            b.Height += _panelH;
            Bounds = b;

            // Widening moves the right edge, so each output parameter's pivot and bounds move by
            // the same amount to keep its grip on the new edge.
            float widen = Bounds.Right - oldRight;
            if (widen > 0 && Owner != null)
            {
                foreach (var outp in Owner.Params.Output)
                {
                    outp.Attributes.Pivot = new PointF(outp.Attributes.Pivot.X + widen, outp.Attributes.Pivot.Y);
                    RectangleF ob = outp.Attributes.Bounds;
                    outp.Attributes.Bounds = new RectangleF(ob.X + widen, ob.Y, ob.Width, ob.Height);
                }
            }

            float x = Bounds.X + 4f;
            float w = Bounds.Width - 8f;
            // The first 14 units of the panel are kept free for the Result header, which Render
            // draws 14 above the button row.
            float y = Bounds.Bottom - _panelH + 14f; // after header reserve

            // Two equal buttons separated by a 3-unit gap fill the inner width.
            float bw = (w - 3f) / 2f;
            for (int i = 0; i < 2; i++)
            {
                _resultRects[i] = new RectangleF(x + i * (bw + 3f), y, bw, 18f);
            }
            y += 20f; // gap

            y += 14f; // Component header
            _compRects.Clear();
            _compVals.Clear();
            float cw = (w - 6f) / 3f;
            int[] vals = resultState == 1 ? StressVals : ForceVals;
            for (int i = 0; i < compCount; i++)
            {
                int col = i % 3;
                int row = i / 3;
                // Chips fill three columns left to right with a 21-unit row pitch, so chip 4
                // (index 3) starts the second row in column 0.
                _compRects.Add(new RectangleF(x + col * (cw + 3f), y + row * 21,
                    cw, 18f));
                // The state value is stored rather than the index, so hit-testing can assign it
                // directly and Render can compare it with ComponentState.
                _compVals.Add(vals[i]);
            }
            y += compRows * 21;
            y += 18f;

            // Filled / Values row
            _filledRect = new RectangleF(x, y, w / 2f, 18f);
            _valuesRect = new RectangleF(x + w / 2f, y, w / 2f, 18f);
            y += 20f;
            y += 18f;

            // Direction row
            float dw = (w - 9f) / 4f;
            for (int i = 0; i < 4; i++)
            {
                _dirRects[i] = new RectangleF(x + i * (dw + 3f), y, dw, 18f);
            }
            y += 20f;

            y += 18f; // Gradient
            _gradientRect = new RectangleF(x, y, w, 14f);
        }

        protected override void Render(GH_Canvas canvas, Graphics g, GH_CanvasChannel channel)
        {
            base.Render(canvas, g, channel);
            // Panel widgets are drawn only on the Objects channel, on top of the component already
            // rendered by the base call.
            if (channel != GH_CanvasChannel.Objects || Host == null) return;
            float x = Bounds.X + 4f;

            int resultState = Host.ResultState;
            PanelWidgets.Header(g, "Result", x, _resultRects[0].Y - 14f);
            for (int i = 0; i < 2; i++)
            {
                PanelWidgets.Button(g, _resultRects[i], ResultNames[i], i == resultState);
            }

            PanelWidgets.Header(g, "Component", x, _compRects[0].Y - 14f);
            var labels = resultState == 1 ? StressLabels : ForceLabels;
            for (int i = 0; i < _compRects.Count; i++)
            {
                // Labels are chosen from the current ResultState and indexed in parallel with the
                // chip rectangles built by Layout.
                PanelWidgets.Chip(g, _compRects[i], labels[i], _compVals[i] == Host.ComponentState);
            }

            PanelWidgets.Header(g, "Options", x, _filledRect.Y - 14f);
            PanelWidgets.Check(g, _filledRect, "Filled", Host.FilledState);
            PanelWidgets.Check(g, _valuesRect, "Values", Host.ShowValuesState);

            PanelWidgets.Header(g, "Plot direction", x, _dirRects[0].Y - 14f);
            for (int i = 0; i < 4; i++)
            {
                PanelWidgets.Button(g, _dirRects[i], DirNames[i], i == Host.PlotDirState);
            }

            PanelWidgets.Header(g, _legendShown ? Host.LegendLabel : "Gradient", x, _gradientRect.Y - 14f);
            // When VsState is null, a settings object is built from ColorModeState alone so that
            // the bar still shows the selected mode.
            PanelWidgets.GradientBar(g, _gradientRect, Host.VsState ?? new VisSettingsData { ColorMode = Host.ColorModeState });
            if (_legendShown)
            {
                PanelWidgets.MinMax(g, _gradientRect, Host.LegendMin, Host.LegendMax);
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Left && Host != null)
            {
                var p = e.CanvasLocation;
                // The regions are tested in order and the first hit wins; clicks outside every
                // region fall through to the base handler.
                for (int i = 0; i < 2; i++)
                {
                    if (_resultRects[i].Contains(p))
                    {
                        // The loop variable is copied so that the closure captures a fixed value.
                        int r = i;
                        return Set(() =>
                        {
                            Host.ResultState = r;
                            // Switching the result set resets the component to a default from the
                            // new set (value 9 in StressVals or 4 in ForceVals), since the old
                            // value would not match any chip.
                            Host.ComponentState = r == 1 ? 9 : 4; // Sv / My
                        });
                    }
                }
                for (int i = 0; i < _compRects.Count; i++)
                {
                    if (_compRects[i].Contains(p))
                    {
                        int v = _compVals[i];
                        return Set(() => { Host.ComponentState = v; });
                    }
                }
                if (_filledRect.Contains(p)) return Set(() => { Host.FilledState = !Host.FilledState; });
                if (_valuesRect.Contains(p)) return Set(() => { Host.ShowValuesState = !Host.ShowValuesState; });
                for (int i = 0; i < 4; i++)
                {
                    if (_dirRects[i].Contains(p))
                    {
                        int v = i;
                        return Set(() => { Host.PlotDirState = v; });
                    }
                }
                // Clicking the gradient bar cycles through four colour modes, so mode 3 wraps back
                // to 0.
                if (_gradientRect.Contains(p)) return Set(() => { Host.ColorModeState = (Host.ColorModeState + 1) % 4; });
            }
            return base.RespondToMouseDown(canvas, e);
        }

        GH_ObjectResponse Set(Action apply)
        {
            // The undo event is recorded before the change so that undo restores the previous UI
            // state; the solution is then expired so the diagram and the panel are recomputed.
            Host.RecordUndoEvent("BeamDiagram UI");
            apply();
            Host.ExpireSolution(true);
            return GH_ObjectResponse.Handled;
        }
    }
}
