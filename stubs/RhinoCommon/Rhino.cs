// Stand-in for RhinoCommon, written for this project: covers only what the AlnoVio plug-in calls.
using System;
using Rhino.Geometry;

namespace Rhino
{
    /// <summary>The open Rhino document. None is open in this stand-in, so ActiveDoc is null.</summary>
    public sealed class RhinoDoc
    {
        private RhinoDoc() { }
        public static RhinoDoc ActiveDoc => null;
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
    }

    /// <summary>A pair of indices.</summary>
    public struct IndexPair
    {
        public IndexPair(int i, int j) { I = i; J = j; }
        public int I { get; set; }
        public int J { get; set; }
    }
}

namespace Rhino.Runtime
{
    /// <summary>Base of all geometry objects; Dispose releases nothing here.</summary>
    public abstract class CommonObject : IDisposable
    {
        public void Dispose() { GC.SuppressFinalize(this); }
    }
}

namespace Rhino.Geometry
{
    /// <summary>Base of curves, surfaces, meshes and breps.</summary>
    public abstract class GeometryBase : Runtime.CommonObject
    {
        /// <summary>Box around the geometry (exact for meshes and sampled boundaries).</summary>
        public abstract BoundingBox GetBoundingBox(bool accurate);
    }
}
