// Stand-in for Grasshopper's parameters (Grasshopper.Kernel.GH_Param and
// Grasshopper.Kernel.Parameters), written for this project: the parameter types behind the
// Add...Parameter calls the plug-in makes, each converting host values into its own type.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    /// <summary>Attributes of one parameter grip: where it sits beside its component.</summary>
    public sealed class GH_ParamAttributes : IGH_Attributes
    {
        public PointF Pivot { get; set; }
        public RectangleF Bounds { get; set; }
    }

    public abstract class GH_Param : IGH_Param, IGH_PreviewObject
    {
        public string Name { get; private set; }
        public string NickName { get; private set; }
        public string Description { get; private set; }
        public GH_ParamAccess Access { get; private set; }
        public bool Optional { get; set; }
        public bool Hidden { get; set; }
        public List<IGH_Param> Recipients { get; } = new List<IGH_Param>();
        public IGH_Attributes Attributes { get; set; } = new GH_ParamAttributes();
        public List<object> PersistentData { get; } = new List<object>();
        public GH_Structure<object> VolatileData { get; } = new GH_Structure<object>();
        internal List<object> Default { get; } = new List<object>();

        internal void Setup(string name, string nick, string desc, GH_ParamAccess access)
        {
            Name = name; NickName = nick; Description = desc; Access = access;
        }

        /// <summary>What the input holds this solution: what was set on it, else its default.</summary>
        internal IEnumerable<object> CollectData() => PersistentData.Count > 0 ? PersistentData : Default;

        public object Convert(object value)
        {
            if (value is IGH_Goo goo) value = goo.ScriptVariable();
            return value is string s ? Parse(s.Trim()) : value;
        }

        /// <summary>Text as the canvas would cast it into this parameter's type.</summary>
        protected abstract object Parse(string text);

        protected static double Num(string s) => double.Parse(s, CultureInfo.InvariantCulture);
        protected static double[] Nums(string s) => s.Split(';').Select(Num).ToArray();

        /// <summary>
        /// This stub never previews: IsPreviewCapable is false, the clipping box is empty and both
        /// draw methods do nothing, so even point, curve, mesh and brep parameters show nothing in
        /// the viewport, unlike Grasshopper, where those geometry parameters draw their values as a
        /// preview.
        /// </summary>
        public bool IsPreviewCapable => false;
        public BoundingBox ClippingBox => BoundingBox.Empty;
        public void DrawViewportMeshes(IGH_PreviewArgs args) { }
        public void DrawViewportWires(IGH_PreviewArgs args) { }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_String : GH_Param { protected override object Parse(string s) => s; }
    public class Param_Integer : GH_Param { protected override object Parse(string s) => (int)Math.Round(Num(s)); }
    public class Param_Number : GH_Param { protected override object Parse(string s) => Num(s); }
    public class Param_Boolean : GH_Param { protected override object Parse(string s) => bool.Parse(s); }

    public class Param_Colour : GH_Param
    {
        protected override object Parse(string s)
        {
            var v = Nums(s);
            return v.Length == 4 ? Color.FromArgb((int)v[0], (int)v[1], (int)v[2], (int)v[3])
                                 : Color.FromArgb((int)v[0], (int)v[1], (int)v[2]);
        }
    }

    public class Param_Point : GH_Param
    {
        protected override object Parse(string s) { var v = Nums(s); return new Point3d(v[0], v[1], v[2]); }
    }

    public class Param_Vector : GH_Param
    {
        protected override object Parse(string s) { var v = Nums(s); return new Vector3d(v[0], v[1], v[2]); }
    }

    /// <summary>Geometry parameters take no text; they hold what a component gives them.</summary>
    public abstract class GH_GeometryParam : GH_Param
    {
        protected override object Parse(string s) => throw new FormatException(GetType().Name + " takes no text value");
    }

    public class Param_Line : GH_GeometryParam { }
    public class Param_Curve : GH_GeometryParam { }
    public class Param_Mesh : GH_GeometryParam { }
    public class Param_Brep : GH_GeometryParam { }
}
