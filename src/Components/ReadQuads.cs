using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;
using ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    public class ReadQuads : AlnovioCdbComponent
    {
        public ReadQuads()
            : base("Read Quads", "Quads",
                "Read quad/shell element data from a SOFiSTiK CDB file.",
                "Model")
        { }

        public override Guid ComponentGuid => new Guid("F1A2B3C4-D5E6-7890-ABCD-333333333333");
        protected override Color IconColor => Color.FromArgb(34, 99, 235);

        protected override void RegisterExtraInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Group", "Grp", "Filter by group number (-1 = all)", GH_ParamAccess.item, -1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Numbers", "Nr", "Element numbers", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Groups", "Grp", "Group (Nr / divisor)", GH_ParamAccess.list);
            pManager.AddIntegerParameter("N1", "N1", "Node 1", GH_ParamAccess.list);
            pManager.AddIntegerParameter("N2", "N2", "Node 2", GH_ParamAccess.list);
            pManager.AddIntegerParameter("N3", "N3", "Node 3", GH_ParamAccess.list);
            pManager.AddIntegerParameter("N4", "N4", "Node 4 (0 if triangle)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Thickness", "T", "Element thickness [m]", GH_ParamAccess.list);
            pManager.AddMeshParameter("Mesh", "M", "Joined quad/tri mesh", GH_ParamAccess.item);
        }

        /// <summary>
        /// Maps a node number to a mesh vertex index, adding the node's point the first time it is
        /// seen so shared nodes reuse one vertex. If the node has no known coordinates, ok is false
        /// and -1 is returned, and nothing is added.
        /// </summary>
        private static int GetOrAddVertex(int nr, out bool ok, ref MeshBuildContext context)
        {
            ok = true;
            if (context.vmap.TryGetValue(nr, out int idx)) return idx;
            if (!context.nodes.TryGetValue(nr, out Point3d pt)) { ok = false; return -1; }
            // The new index equals the vertex count before the add, so it points at the vertex
            // added next.
            idx = context.mesh.Vertices.Count;
            context.mesh.Vertices.Add(pt);
            context.vmap[nr] = idx;
            return idx;
        }

        /// <summary>
        /// Passed by ref so the lookup maps and the mesh are shared across calls rather than
        /// copied.
        /// </summary>
        private struct MeshBuildContext { public Dictionary<int, int> vmap; public Dictionary<int, Point3d> nodes; public Mesh mesh; }
    }
}
