/*
 * Reads quad and triangle element records and returns per-element lists plus one joined mesh. The
 * lists are numbers, group, four node numbers and the first thickness value. An optional group
 * filter limits which elements are read. Node coordinates come from NodeLookup.Build.
 * MeshBuildContext maps each node number to a mesh vertex index, so elements that share a node
 * also share a vertex. GetOrAddVertex is the only place vertices are added. An element whose nodes
 * cannot all be found keeps its list entries but gets no face.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using ALNOVIO.GH.Base;
using ALNOVIO.GH.Core;
using static ALNOVIO.GH.Core.CdbRecords;

namespace ALNOVIO.GH.Components
{
    public class ReadQuads : AlnovioCdbComponent
    {
        public ReadQuads()
            : base("Read Quads", "Quads",
                "Read quad/shell element data from a SOFiSTiK CDB file.",
                SubCategories.Model)
        { }

        public override Guid ComponentGuid => new Guid("F1A2B3C4-D5E6-7890-ABCD-333333333333");
        protected override Color IconColor => Color.FromArgb(34, 99, 235);

        protected override void RegisterExtraInputParams(GH_InputParamManager pManager)
        {
            // Any negative value disables the filter, because SolveWithCdb only filters when g >=
            // 0.
            pManager.AddIntegerParameter("Group", "Grp", "Filter by group number (-1 = all)", GH_ParamAccess.item, -1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddIntegerParameter("Numbers", "Nr", "Element numbers", GH_ParamAccess.list);
            // Each element's group comes from GroupHelper.GetGroup with the divisor read from the
            // same file.
            pManager.AddIntegerParameter("Groups", "Grp", "Group (Nr / divisor)", GH_ParamAccess.list);
            pManager.AddIntegerParameter("N1", "N1", "Node 1", GH_ParamAccess.list);
            pManager.AddIntegerParameter("N2", "N2", "Node 2", GH_ParamAccess.list);
            pManager.AddIntegerParameter("N3", "N3", "Node 3", GH_ParamAccess.list);
            // For a triangle this output is forced to 0, whatever the fourth stored node holds.
            pManager.AddIntegerParameter("N4", "N4", "Node 4 (0 if triangle)", GH_ParamAccess.list);
            pManager.AddNumberParameter("Thickness", "T", "Element thickness [m]", GH_ParamAccess.list);
            pManager.AddMeshParameter("Mesh", "M", "Joined quad/tri mesh", GH_ParamAccess.item);
        }

        protected override unsafe void SolveWithCdb(IGH_DataAccess DA, CdbWrapper cdb)
        {
            int g = -1;
            // The group filter is read at input index 1.
            DA.GetData(1, ref g);
            int divisor = GroupHelper.GetDivisor(cdb);

            var numbers = new List<int>();
            var groups = new List<int>();
            var n1 = new List<int>(); var n2 = new List<int>(); var n3 = new List<int>(); var n4 = new List<int>();
            var thick = new List<double>();
            // The vertex map starts empty, so mesh vertices are created only for nodes of elements
            // that pass the filters.
            var context = new MeshBuildContext { vmap = new Dictionary<int, int>(), nodes = NodeLookup.Build(cdb), mesh = new Mesh() };

            foreach (var q in cdb.ReadAll<CQuad>(KwhQuads, KwlQuadData))
            {
                if (q.Nr <= 0) continue;
                // The group is computed for every element because it is both the filter key and an
                // output value.
                int grp = GroupHelper.GetGroup(q.Nr, divisor);
                if (g >= 0 && grp != g) continue;
                bool tri = q.IsTriangle;
                numbers.Add(q.Nr); groups.Add(grp);
                n1.Add(q.Node[0]); n2.Add(q.Node[1]); n3.Add(q.Node[2]); n4.Add(tri ? 0 : q.Node[3]);
                // Only the first entry of the thickness array is reported.
                thick.Add(q.Thick[0]);

                // Three vertex slots for a triangle, four for a quad, matching the face overload
                // used below.
                var v = new int[tri ? 3 : 4];
                bool known = true;
                // The loop stops at the first node missing from the lookup. Vertices already added
                // for that element's earlier nodes remain in the mesh.
                for (int k = 0; k < v.Length && known; k++) v[k] = GetOrAddVertex(q.Node[k], out known, ref context);
                // An element with an unknown node stays out of the mesh but keeps its list entries.
                if (!known) continue;
                if (tri) context.mesh.Faces.AddFace(v[0], v[1], v[2]);
                else context.mesh.Faces.AddFace(v[0], v[1], v[2], v[3]);
            }

            // The warning depends on the element lists only. If elements exist but none formed a
            // face, an empty mesh is still output.
            if (numbers.Count == 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No quad elements (kwh 200) found.");
                return;
            }
            // Normals are computed once, after all faces exist.
            context.mesh.Normals.ComputeNormals();

            DA.SetDataList(0, numbers);
            DA.SetDataList(1, groups);
            DA.SetDataList(2, n1); DA.SetDataList(3, n2); DA.SetDataList(4, n3); DA.SetDataList(5, n4);
            DA.SetDataList(6, thick);
            DA.SetData(7, context.mesh);
            Message = $"{numbers.Count} quads";
        }

        /// <summary>
        /// Returns the mesh vertex index for node nr, adding the node's point the first time it is
        /// seen. For example, the first call for node 12 adds its point at index 0; later calls for
        /// node 12 return 0 again. An unknown node gives ok = false and -1 and adds nothing.
        /// </summary>
        private static int GetOrAddVertex(int nr, out bool ok, ref MeshBuildContext context)
        {
            ok = true;
            if (context.vmap.TryGetValue(nr, out int idx)) return idx;
            if (!context.nodes.TryGetValue(nr, out Point3d pt)) { ok = false; return -1; }
            idx = context.mesh.Vertices.Count;
            context.mesh.Vertices.Add(pt);
            context.vmap[nr] = idx;
            return idx;
        }

        /// <summary>
        /// Passed by ref to avoid copying the struct. Its fields are references, so the map, lookup
        /// and mesh are the caller's own objects.
        /// </summary>
        private struct MeshBuildContext { public Dictionary<int, int> vmap; public Dictionary<int, Point3d> nodes; public Mesh mesh; }
    }
}
