using System.Collections.Generic;
using System.Drawing;

namespace ALNOVIO.GH.Core
{
    /// <summary>
    /// Component icons: a plain 24×24 tile in the given colour, built once per name and colour.
    /// </summary>
    public static class IconHelper
    {
        private static readonly Dictionary<(string, int), Bitmap> Cache = new Dictionary<(string, int), Bitmap>();

        public static Bitmap Get(string name, Color colour)
        {
            var key = (name, colour.ToArgb());
            lock (Cache)
            {
                if (Cache.TryGetValue(key, out var bmp)) return bmp;
                bmp = new Bitmap(24, 24);
                using (var g = Graphics.FromImage(bmp)) g.Clear(colour);
                Cache[key] = bmp;
                return bmp;
            }
        }
    }
}
