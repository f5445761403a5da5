/*
 * Maps each positive node number in the CDB node table to its XYZ point; a number read twice keeps
 * its last coordinates.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace ALNOVIO.GH.Core
{
    public static class NodeLookup
    {
        /// <summary>NR -> coordinates from the CNODE table.</summary>
        public static Dictionary<int, Point3d> Build(CdbWrapper cdb)
        {
            var d = new Dictionary<int, Point3d>();
            foreach (var n in cdb.ReadAll<CdbRecords.CNode>(CdbRecords.KwhNodes, CdbRecords.KwlNodeXyz))
                if (n.Nr > 0) d[n.Nr] = new Point3d(n.X, n.Y, n.Z);
            return d;
        }
    }
}
