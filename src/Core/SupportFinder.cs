using Grasshopper.Kernel;
using Rhino.Geometry;

namespace ALNOVIO.GH.Core
{
    public static class SupportFinder
    {
        /// <summary>
        /// Six bits set, so a value of 63 has all six degree-of-freedom flags on.
        /// </summary>
        private const int DofMask = 63;
    }
}
