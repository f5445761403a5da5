// Stand-in for Grasshopper's kernel (Grasshopper.Kernel), written for this project: only what
// the AlnoVio plug-in and the host example call. It solves a component as the canvas does: each
// input's data (what was set on it, else its registered default), SolveInstance, then outputs
// holding what SetData/SetDataList/SetDataTree gave them, with runtime messages and Message kept
// for the host to read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }
    /// <summary>
    /// Only two levels are defined. Grasshopper's GH_Exposure also has secondary, tertiary and
    /// further levels.
    /// </summary>
    public enum GH_Exposure { hidden = 0, primary = 2 }
    public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }

    /// <summary>What a plug-in assembly says about itself.</summary>
    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => "";
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual Bitmap Icon => null;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string Version => "";
    }

    public sealed class GH_InstanceDescription
    {
        public string Name, NickName, Description, Category, SubCategory;
    }

    public interface IGH_PreviewArgs { DisplayPipeline Display { get; } }

    /// <summary>Preview arguments over one recording display pipeline.</summary>
    public sealed class GH_PreviewArgs : IGH_PreviewArgs
    {
        public DisplayPipeline Display { get; } = new DisplayPipeline();
    }

    public interface IGH_PreviewObject
    {
        bool Hidden { get; set; }
        bool IsPreviewCapable { get; }
        BoundingBox ClippingBox { get; }
        void DrawViewportMeshes(IGH_PreviewArgs args);
        void DrawViewportWires(IGH_PreviewArgs args);
    }

    public interface IGH_Attributes
    {
        PointF Pivot { get; set; }
        RectangleF Bounds { get; set; }
    }

    public interface IGH_Param
    {
        string Name { get; }
        string NickName { get; }
        string Description { get; }
        GH_ParamAccess Access { get; }
        bool Optional { get; set; }
        List<IGH_Param> Recipients { get; }
        IGH_Attributes Attributes { get; set; }
        /// <summary>Data set on the parameter by the host, in place of its default.</summary>
        List<object> PersistentData { get; }
        /// <summary>The data of the last solution: what the component set, or what an input collected.</summary>
        GH_Structure<object> VolatileData { get; }
        /// <summary>Converts a host value (text, number, colour, point, goo) into this parameter's type.</summary>
        object Convert(object value);
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_Structure tree);
    }

    /// <summary>Stand-in of the font server: the two canvas fonts the panels use.</summary>
    public static class GH_FontServer
    {
        public static Font Small { get; } = new Font(FontFamily.GenericSansSerif, 7f);
        public static Font Standard { get; } = new Font(FontFamily.GenericSansSerif, 8f);
    }

    public delegate void GH_ScheduleDelegate(GH_Document doc);

    /// <summary>
    /// A definition: its objects, and the solutions scheduled by them (each run after its delay
    /// when the host asks for it).
    /// </summary>
    public class GH_Document
    {
        private readonly List<GH_Component> _objects = new List<GH_Component>();
        private readonly List<(DateTime due, GH_ScheduleDelegate callback)> _scheduled = new List<(DateTime, GH_ScheduleDelegate)>();

        public IReadOnlyList<GH_Component> Objects => _objects;

        public void AddObject(GH_Component obj, bool update)
        {
            _objects.Add(obj);
            obj.Document = this;
            obj.AddedToDocument(this);
            if (update) NewSolution(false);
        }

        /// <summary>Solves every expired object (every object when expireAllObjects).</summary>
        public void NewSolution(bool expireAllObjects)
        {
            foreach (var o in _objects.ToList())
                if (expireAllObjects || o.Expired) o.Solve();
        }

        /// <summary>
        /// Only the callback and its due time are recorded, and nothing runs until the host calls
        /// RunScheduledSolution. Grasshopper runs a scheduled solution by itself once the delay has
        /// passed.
        /// </summary>
        public void ScheduleSolution(int millisecondsDelay, GH_ScheduleDelegate callback)
        {
            _scheduled.Add((DateTime.Now.AddMilliseconds(millisecondsDelay), callback));
        }

        public int ScheduledCount => _scheduled.Count;

        /// <summary>
        /// Waits for the earliest scheduled solution, runs the callbacks that are due, then solves
        /// what they expired. False when nothing is scheduled.
        /// </summary>
        public bool RunScheduledSolution()
        {
            if (_scheduled.Count == 0) return false;
            DateTime due = _scheduled.Min(s => s.due);
            while (DateTime.Now < due) System.Threading.Thread.Sleep(1);
            var now = DateTime.Now;
            var run = _scheduled.Where(s => s.due <= now).ToList();
            _scheduled.RemoveAll(s => s.due <= now);
            foreach (var s in run) s.callback?.Invoke(this);
            NewSolution(false);
            return true;
        }
    }

    /// <summary>The inputs and outputs of a component.</summary>
    public sealed class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public abstract class GH_Component : IGH_PreviewObject
    {
        protected GH_ComponentAttributes m_attributes;
        private readonly List<(GH_RuntimeMessageLevel level, string text)> _messages = new List<(GH_RuntimeMessageLevel, string)>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name; NickName = nickname; Description = description;
            Category = category; SubCategory = subCategory;
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
            CreateAttributes();
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;
        public string Message { get; set; }
        public bool Hidden { get; set; }
        public bool Locked { get; set; }
        public bool Expired { get; private set; } = true;
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public GH_ComponentAttributes Attributes => m_attributes;
        internal GH_Document Document { get; set; }
        /// <summary>Undo records taken, by name, for the host to see.</summary>
        public List<string> UndoRecords { get; } = new List<string>();
        public int SolutionCount { get; private set; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public virtual void CreateAttributes() { m_attributes = new GH_ComponentAttributes(this); }
        public virtual void AddedToDocument(GH_Document document) { }
        public GH_Document OnPingDocument() => Document;
        /// <summary>
        /// Only the name is kept. Grasshopper records an undo action in the document's undo
        /// history.
        /// </summary>
        public void RecordUndoEvent(string name) => UndoRecords.Add(name);

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => _messages.Add((level, text));
        public IReadOnlyList<(GH_RuntimeMessageLevel level, string text)> RuntimeMessages => _messages;
        public IEnumerable<string> RuntimeMessagesOf(GH_RuntimeMessageLevel level)
            => _messages.Where(m => m.level == level).Select(m => m.text);

        /// <summary>
        /// Marks the component expired; with recompute the document (or, outside one, the
        /// component itself) solves again at once, as the canvas does.
        /// </summary>
        public void ExpireSolution(bool recompute)
        {
            // Only this component is expired. Grasshopper also expires the objects fed by its
            // outputs.
            Expired = true;
            if (!recompute) return;
            if (Document != null) Document.NewSolution(false);
            else Solve();
        }

        /// <summary>One solution: messages and outputs cleared, inputs collected, SolveInstance.</summary>
        public void Solve()
        {
            _messages.Clear();
            foreach (var p in Params.Input)
            {
                p.VolatileData.Clear();
                var path = new GH_Path(0);
                // Each input's collected data is put in the single branch {0}. Grasshopper keeps
                // the branch paths of the incoming data.
                foreach (var v in ((GH_Param)p).CollectData()) p.VolatileData.Append(v, path);
            }
            foreach (var p in Params.Output) p.VolatileData.Clear();
            // SolveInstance runs once per solution, whereas Grasshopper runs it once per iteration
            // over item or list inputs. So here GetData always sees the first item, and the
            // outputs hold what that single run set.
            try { SolveInstance(new GH_DataAccess(this)); }
            catch (Exception ex) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message); }
            Expired = false;
            SolutionCount++;
        }

        /// <summary>
        /// The base Write and Read store and restore nothing here. Grasshopper's base versions also
        /// save and load the component's own state, such as its parameters.
        /// </summary>
        public virtual bool Write(GH_IO.Serialization.GH_IWriter writer) => true;
        public virtual bool Read(GH_IO.Serialization.GH_IReader reader) => true;

        public virtual bool IsPreviewCapable => false;
        public virtual BoundingBox ClippingBox => BoundingBox.Empty;
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }

        public class GH_InputParamManager
        {
            private readonly GH_Component _owner;
            internal GH_InputParamManager(GH_Component owner) { _owner = owner; }

            public int ParamCount => _owner.Params.Input.Count;
            public IGH_Param this[int index] => _owner.Params.Input[index];

            private int Add(GH_Param p, string name, string nick, string desc, GH_ParamAccess access, object dflt)
            {
                p.Setup(name, nick, desc, access);
                if (dflt != null) p.Default.Add(dflt);
                _owner.Params.Input.Add(p);
                return _owner.Params.Input.Count - 1;
            }

            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(new Param_String(), name, nickname, description, access, null);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default)
                => Add(new Param_String(), name, nickname, description, access, @default);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(new Param_Integer(), name, nickname, description, access, null);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default)
                => Add(new Param_Integer(), name, nickname, description, access, @default);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(new Param_Number(), name, nickname, description, access, null);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default)
                => Add(new Param_Number(), name, nickname, description, access, @default);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default)
                => Add(new Param_Boolean(), name, nickname, description, access, @default);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(new Param_Point(), name, nickname, description, access, null);
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access)
                => Add(new Param_Colour(), name, nickname, description, access, null);
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, Color @default)
                => Add(new Param_Colour(), name, nickname, description, access, @default);
        }

        public class GH_OutputParamManager
        {
            private readonly GH_Component _owner;
            internal GH_OutputParamManager(GH_Component owner) { _owner = owner; }

            private int Add(GH_Param p, string name, string nick, string desc, GH_ParamAccess access)
            {
                p.Setup(name, nick, desc, access);
                _owner.Params.Output.Add(p);
                return _owner.Params.Output.Count - 1;
            }

            public int AddTextParameter(string n, string nn, string d, GH_ParamAccess a) => Add(new Param_String(), n, nn, d, a);
            public int AddIntegerParameter(string n, string nn, string d, GH_ParamAccess a) => Add(new Param_Integer(), n, nn, d, a);
            public int AddNumberParameter(string n, string nn, string d, GH_ParamAccess a) => Add(new Param_Number(), n, nn, d, a);
            public int AddPointParameter(string n, string nn, string d, GH_ParamAccess a) => Add(new Param_Point(), n, nn, d, a);
            public int AddVectorParameter(string n, string nn, string d, GH_ParamAccess a) => Add(new Param_Vector(), n, nn, d, a);
            public int AddLineParameter(string n, string nn, string d, GH_ParamAccess a) => Add(new Param_Line(), n, nn, d, a);
            public int AddCurveParameter(string n, string nn, string d, GH_ParamAccess a) => Add(new Param_Curve(), n, nn, d, a);
            public int AddMeshParameter(string n, string nn, string d, GH_ParamAccess a) => Add(new Param_Mesh(), n, nn, d, a);
            public int AddBrepParameter(string n, string nn, string d, GH_ParamAccess a) => Add(new Param_Brep(), n, nn, d, a);
            public int AddColourParameter(string n, string nn, string d, GH_ParamAccess a) => Add(new Param_Colour(), n, nn, d, a);
        }
    }

    /// <summary>Data access of one solution: reads the inputs' collected data, fills the outputs.</summary>
    internal sealed class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component _c;
        public GH_DataAccess(GH_Component c) { _c = c; }

        private static bool TryCast<T>(object v, out T result)
        {
            result = default;
            // Conversion only unwraps goo and then tries Convert.ChangeType with the invariant
            // culture. Grasshopper instead casts through the goo types' own conversions, which
            // accept more pairs of types.
            if (v is Types.IGH_Goo goo) v = goo.ScriptVariable();
            if (v is T t) { result = t; return true; }
            if (v == null) return false;
            try { result = (T)System.Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture); return true; }
            catch (Exception) { return false; }
        }

        public bool GetData<T>(int index, ref T destination)
        {
            var items = _c.Params.Input[index].VolatileData.AllData();
            if (items.Count == 0 || !TryCast(items[0], out T v)) return false;
            destination = v;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            int n = 0;
            foreach (var item in _c.Params.Input[index].VolatileData.AllData())
                if (TryCast(item, out T v)) { list.Add(v); n++; }
            return n > 0;
        }

        public bool SetData(int index, object data)
        {
            // The whole output is replaced with one item at {0}. In Grasshopper each call adds the
            // item at the current iteration's path.
            var o = _c.Params.Output[index].VolatileData;
            o.Clear();
            o.Append(data, new GH_Path(0));
            return true;
        }

        public bool SetDataList(int index, IEnumerable data)
        {
            // Likewise, the output is replaced with the list at {0} instead of a branch being
            // added for the current iteration.
            var o = _c.Params.Output[index].VolatileData;
            o.Clear();
            var path = new GH_Path(0);
            o.EnsurePath(path);
            if (data != null) foreach (var item in data) o.Append(item, path);
            return true;
        }

        public bool SetDataTree(int index, IGH_Structure tree)
        {
            var o = _c.Params.Output[index].VolatileData;
            o.Clear();
            foreach (var path in tree.Paths)
            {
                o.EnsurePath(path);
                foreach (var item in tree.get_Branch(path)) o.Append(item, path);
            }
            return true;
        }
    }
}
