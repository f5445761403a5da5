using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Rhino.Geometry;
using ALNOVIO.GH.Core;
using static ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    /// <summary>Element geometry from the node table of an open CDB.</summary>
    internal static class GeometryConverter
    {
        /// <summary>One node table per open database, built on first use.</summary>
        private static readonly ConditionalWeakTable<CdbWrapper, Dictionary<int, Point3d>> Nodes
            = new ConditionalWeakTable<CdbWrapper, Dictionary<int, Point3d>>();

        /// <summary>The beam's start and end points, or null when a node is unknown.</summary>
        public static (Point3d, Point3d)? BeamLine(CdbWrapper cdb, CBeam b)
        {
            var nodes = Nodes.GetValue(cdb, NodeLookup.Build);
            if (!nodes.TryGetValue(b.N1, out var p0) || !nodes.TryGetValue(b.N2, out var p1)) return null;
            return (p0, p1);
        }
    }
}
