// Stand-in for Grasshopper's goo types (Grasshopper.Kernel.Types) and data trees
// (Grasshopper.Kernel.Data), written for this project: the wrappers and tree members the plug-in
// calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>
    /// Only ScriptVariable is declared here. Grasshopper's IGH_Goo also declares members such as
    /// IsValid, TypeName and Duplicate.
    /// </summary>
    public interface IGH_Goo
    {
        /// <summary>The wrapped value.</summary>
        object ScriptVariable();
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        public T Value { get; set; }
        protected GH_Goo(T value) { Value = value; }
        public object ScriptVariable() => Value;
        public override string ToString() => Value?.ToString() ?? "<null>";
    }

    public class GH_Integer : GH_Goo<int> { public GH_Integer(int v) : base(v) { } }
    public class GH_Number : GH_Goo<double> { public GH_Number(double v) : base(v) { } }
    public class GH_String : GH_Goo<string> { public GH_String(string v) : base(v) { } }
    public class GH_Point : GH_Goo<Point3d> { public GH_Point(Point3d v) : base(v) { } }
    public class GH_Line : GH_Goo<Line> { public GH_Line(Line v) : base(v) { } }
    public class GH_Brep : GH_Goo<Brep> { public GH_Brep(Brep v) : base(v) { } }
}

namespace Grasshopper.Kernel.Data
{
    /// <summary>A branch address: a sequence of integers, shown as {a;b}.</summary>
    public sealed class GH_Path
    {
        private readonly int[] _idx;
        public GH_Path(params int[] indices) { _idx = (int[])indices.Clone(); }
        public override bool Equals(object obj) => obj is GH_Path p && p._idx.SequenceEqual(_idx);
        public override int GetHashCode() => _idx.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", _idx) + "}";
    }

    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
        int PathCount { get; }
    }

    /// <summary>Branches in the order their paths were first used.</summary>
    public class GH_Structure<T> : IGH_Structure
    {
        private readonly List<GH_Path> _paths = new List<GH_Path>();
        private readonly Dictionary<GH_Path, List<T>> _branches = new Dictionary<GH_Path, List<T>>();

        public IList<GH_Path> Paths => _paths;
        public int PathCount => _paths.Count;
        public IList get_Branch(GH_Path path) => _branches.TryGetValue(path, out var b) ? b : null;

        public List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var b))
            {
                _branches[path] = b = new List<T>();
                _paths.Add(path);
            }
            return b;
        }

        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);

        public void Clear() { _paths.Clear(); _branches.Clear(); }

        /// <summary>Every item, branch by branch.</summary>
        public List<T> AllData() => _paths.SelectMany(p => _branches[p]).ToList();
    }
}
