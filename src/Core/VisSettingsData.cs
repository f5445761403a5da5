/*
 * Maps numbers to colours and formats them for plot display, alongside display flags, plot scale,
 * side, decimals and font size. GetColor clamps its input to 0..1. A custom gradient with at least
 * one stop then takes precedence over ColorMode. Otherwise ColorMode picks a built-in ramp, and
 * unknown modes fall back to blue-white-red. The range and diverging overloads turn a value into
 * that 0..1 parameter first. The static Default instance holds the property defaults and can be
 * changed by any caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Rhino.Runtime;

namespace ALNOVIO.GH.Core
{
    public class VisSettingsData
    {
        public bool ShowValues { get; set; } = false;
        public bool ShowSection { get; set; } = false;
        public bool ShowAxes { get; set; } = false;
        public double PlotScale { get; set; } = 1.0;
        public int Side { get; set; } = 1;
        public int ColorMode { get; set; } = 0;  // 0=blue-white-red, 1=rainbow, 2=mono, 3=green-yellow-red
        public List<Color> CustomGradient { get; set; }  // if set, overrides ColorMode
        public bool Filled { get; set; } = true;
        public int Decimals { get; set; } = 2;
        public double FontSize { get; set; } = 12.0;

        public Color GetColor(double t)
        {
            t = Clamp01(t);
            if (CustomGradient != null && CustomGradient.Count > 0)
                return SampleGradient(CustomGradient, t);
            switch (ColorMode)
            {
                case 0: return BlueWhiteRed(t);
                case 1: return Rainbow(t);
                case 2: return Mono(t);
                case 3: return GreenYellowRed(t);
                default: return BlueWhiteRed(t);
            }
        }

        public Color GetColor(double value, double min, double max)
        {
            double range = max - min;
            // A span under 1e-20 would divide by almost zero, so the midpoint colour is returned;
            // a reversed range (max below min) still works and simply inverts the ramp.
            if (Math.Abs(range) < 1e-20) return GetColor(0.5);
            double t = (value - min) / range;
            return GetColor(t);
        }

        public Color GetDivergingColor(double value, double absMax)
        {
            if (absMax < 1e-20)
                return GetColor(0.5);
            // Maps -absMax..absMax onto 0..1 so zero lands on the middle colour, e.g. value -5
            // with absMax 10 gives (-0.5 + 1) * 0.5 = 0.25; values beyond absMax are clamped to
            // the ends.
            double t = (value / absMax + 1.0) * 0.5;
            return GetColor(Clamp01(t));
        }

        public string FormatValue(double value)
        {
            // Decimals 2 builds the format "F2", so 3.14159 prints as 3.14 in the current culture.
            return value.ToString(string.Format("F{0}", Decimals));
        }

        static Color BlueWhiteRed(double t)
        {
            if (t < 0.5)
            {
                // The lower half fades blue to white and the upper half white to red; t 0.25 gives
                // u 0.5, v 127, colour (127, 127, 255).
                double u = t * 2.0;
                int v = (int)(255 * u);
                return Color.FromArgb(255, v, v, 255);
            }
            else
            {
                double u = (t - 0.5) * 2.0;
                int v = (int)(255 * (1.0 - u));
                return Color.FromArgb(255, 255, v, v);
            }
        }

        static Color Rainbow(double t)
        {
            double h;
            int r, g, b;

            // Four equal quarters run blue, cyan, green, yellow, red; t 0.6 falls in the third, h
            // 0.4, giving (102, 255, 0).
            if (t < 0.25)
            {
                h = t / 0.25;
                r = 0; g = (int)(255 * h); b = 255;
            }
            else if (t < 0.5)
            {
                h = (t - 0.25) / 0.25;
                r = 0; g = 255; b = (int)(255 * (1.0 - h));
            }
            else if (t < 0.75)
            {
                h = (t - 0.5) / 0.25;
                r = (int)(255 * h); g = 255; b = 0;
            }
            else
            {
                h = (t - 0.75) / 0.25;
                r = 255; g = (int)(255 * (1.0 - h)); b = 0;
            }

            return Color.FromArgb(255, r, g, b);
        }

        static Color Mono(double t)
        {
            int v = (int)(255 * t);
            return Color.FromArgb(255, v, v, v);
        }

        static Color GreenYellowRed(double t)
        {
            int r, g, b;
            if (t < 0.5)
            {
                double u = t * 2.0;
                r = (int)(255 * u);
                g = 255;
                b = 0;
            }
            else
            {
                double u = (t - 0.5) * 2.0;
                u = Math.Min(u, 1.0);
                r = 255;
                g = (int)(255 * (1.0 - u));
                b = 0;
            }
            return Color.FromArgb(255, r, g, b);
        }

        static Color SampleGradient(List<Color> stops, double t)
        {
            if (stops.Count == 1) return stops[0];
            // The parameter is spread over the gaps between stops; with 3 stops, t 0.75 gives idxF
            // 1.5, lo 1, hi 2, frac 0.5, halfway between stops 1 and 2. At t 1 hi reaches Count,
            // so the last stop is returned.
            double idxF = t * (stops.Count - 1);
            int lo = (int)Math.Floor(idxF);
            int hi = lo + 1;
            if (lo < 0) return stops[0];
            if (hi >= stops.Count) return stops[stops.Count - 1];
            double frac = idxF - lo;
            return LerpColor(stops[lo], stops[hi], frac);
        }

        static Color LerpColor(Color a, Color b, double t)
        {
            int r = (int)(a.R + (b.R - a.R) * t);
            int g = (int)(a.G + (b.G - a.G) * t);
            int bl = (int)(a.B + (b.B - a.B) * t);
            // Alpha is blended like the channels, and every channel is clamped so a fraction
            // outside 0..1 cannot yield an invalid colour.
            return Color.FromArgb(Clamp255((int)(a.A + (b.A - a.A) * t)), Clamp255(r), Clamp255(g), Clamp255(bl));
        }

        static double Clamp01(double v) => v < 0.0 ? 0.0 : (v > 1.0 ? 1.0 : v);
        static int Clamp255(int v) => v < 0 ? 0 : (v > 255 ? 255 : v);

        public static readonly VisSettingsData Default = new VisSettingsData();
    }
}
