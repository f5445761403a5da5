using System.Collections.Generic;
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

        /// <summary>
        /// Supported nodes: nodes fixed in any of the six freedoms (CNode.Kfix), nodes of
        /// kinematic constraints (21/0) and the first node of springs (170/0); nodeCoords is the
        /// node table.
        /// </summary>
        public static unsafe HashSet<int> Build(CdbWrapper cdb, out Dictionary<int, Point3d> nodeCoords)
        {
            var supported = new HashSet<int>();
            nodeCoords = new Dictionary<int, Point3d>();
            foreach (var n in cdb.ReadAll<CdbRecords.CNode>(CdbRecords.KwhNodes, CdbRecords.KwlNodeXyz))
            {
                if (n.Nr <= 0) continue;
                nodeCoords[n.Nr] = new Point3d(n.X, n.Y, n.Z);
                if ((n.Kfix & DofMask) != 0) supported.Add(n.Nr);
            }
            foreach (var k in cdb.ReadAll<CdbRecords.CNodeKin>(CdbRecords.KwhKinConstraints, 0))
                if (k.Nr > 0) supported.Add(k.Nr);
            foreach (var s in cdb.ReadAll<CdbRecords.CSpring>(CdbRecords.KwhSpring, 0))
                if (s.Nr > 0 && s.Node[0] > 0) supported.Add(s.Node[0]);
            return supported;
        }
    }
}
