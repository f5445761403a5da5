/*
 * Stateless drawing helpers that paint panel widgets into a caller-supplied Graphics at
 * caller-computed rectangles, sharing one set of size constants and one accent colour. Active
 * buttons, chips and checks fill with Accent and switch their text to white, while inactive ones
 * use light greys. Every brush, pen and StringFormat is created per call and disposed by a using
 * block. GradientBar and MinMax work as a pair: MinMax writes the range labels in a TextH-tall
 * strip just below the bar rectangle it is given.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using ALNOVIO.GH.Core;

namespace ALNOVIO.GH.Components
{
    /// <summary>Shared chrome for the canvas widgets: section headers, buttons,
    /// toggle chips with the accent colour, check rows, gradient bars and
    /// min/max labels.</summary>
    internal static class PanelWidgets
    {
        /// <summary>
        /// Layout sizes in canvas units for callers arranging their rows; within this class only
        /// TextH is used, by MinMax.
        /// </summary>
        public const int RowH = 20, Pad = 4, HeaderH = 14;
        public const int ChipH = 18, ChipGap = 3, BarH = 14, TextH = 14;

        /// <summary>Accent colour for active widgets.</summary>
        public static readonly Color Accent = Color.FromArgb(30, 64, 175);

        public static void Header(Graphics g, string text, float x, float y)
        {
            using (var brush = new SolidBrush(Color.FromArgb(110, 110, 110)))
                g.DrawString(text, GH_FontServer.Small, brush, x, y);
        }

        /// <summary>
        /// Button text is left-aligned at a fixed 6,2 inset in the standard font, unlike Chip,
        /// which centres smaller text both ways.
        /// </summary>
        public static void Button(Graphics g, RectangleF r, string text, bool active)
        {
            using (var fill = new SolidBrush(active ? Accent : Color.FromArgb(228, 228, 228)))
                g.FillRectangle(fill, r);
            g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width, r.Height);
            using (var brush = new SolidBrush(active ? Color.White : Color.FromArgb(55, 55, 55)))
                g.DrawString(text, GH_FontServer.Standard, brush, r.X + 6, r.Y + 2);
        }

        public static void Chip(Graphics g, RectangleF r, string text, bool active)
        {
            using (var fill = new SolidBrush(active ? Accent : Color.FromArgb(214, 214, 214)))
                g.FillRectangle(fill, r);
            g.DrawRectangle(Pens.Silver, r.X, r.Y, r.Width, r.Height);
            using (var brush = new SolidBrush(active ? Color.White : Color.FromArgb(55, 55, 55)))
            using (var fmt = new StringFormat
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                })
            {
                g.DrawString(text, GH_FontServer.Small, brush, r, fmt);
            }
        }

        public static void Check(Graphics g, RectangleF r, string text, bool on)
        {
            // 14-unit box with the label 20 units from the cell's left, leaving a 6-unit gap after
            // the box.
            var box = new RectangleF(r.X, r.Y + 1, 14, 14);
            using (var fill = new SolidBrush(on ? Accent : Color.White))
                g.FillRectangle(fill, box);
            g.DrawRectangle(Pens.Gray, box.X, box.Y, box.Width, box.Height);
            if (on)
                using (var pen = new Pen(Color.White, 2f))
                    g.DrawLines(pen, new[] { new PointF(box.X + 3, box.Y + 7), new PointF(box.X + 6, box.Y + 11),
                                             new PointF(box.X + 11, box.Y + 3) });
            using (var brush = new SolidBrush(Color.FromArgb(55, 55, 55)))
                g.DrawString(text, GH_FontServer.Standard, brush, r.X + 20, r.Y + 2);
        }

        public static void GradientBar(Graphics g, RectangleF r, VisSettingsData vs)
        {
            // One strip per unit of width, at least 8; u runs from 0 at the first strip to 1 at
            // the last, so both ends of the scale appear. Each strip is drawn one unit wider than
            // its share to cover gaps from fractional positions; width 100 gives 100 strips, each
            // 1 wide but drawn 2 wide.
            int n = (int)Math.Max(8, r.Width);
            for (int i = 0; i < n; i++)
            {
                double u = (double)i / (n - 1);
                using (var brush = new SolidBrush(vs.GetColor(u)))
                    g.FillRectangle(brush, r.X + i * r.Width / n, r.Y, r.Width / n + 1, r.Height);
            }
            g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width, r.Height);
        }

        public static void MinMax(Graphics g, RectangleF bar, double min, double max)
        {
            using (var brush = new SolidBrush(Color.FromArgb(70, 70, 70)))
            using (var near = new StringFormat { Alignment = StringAlignment.Near })
            using (var far = new StringFormat { Alignment = StringAlignment.Far })
            {
                // Labels sit one unit under the bar, min left-aligned and max right-aligned in the
                // same strip, each with up to three decimals, so 12.34567 prints 12.346 and 2.0
                // prints 2.
                var rect = new RectangleF(bar.X, bar.Bottom + 1, bar.Width, TextH);
                g.DrawString(min.ToString("0.###"), GH_FontServer.Small, brush, rect, near);
                g.DrawString(max.ToString("0.###"), GH_FontServer.Small, brush, rect, far);
            }
        }
    }
}
