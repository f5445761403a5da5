/*
 * Runs one Grasshopper component outside the editor, from the command line, and prints what it
 * produces. It loads the plug-in assemblies beside the program, creates the component named by the
 * first argument, and applies the remaining INPUT=VALUE arguments and options. If a state archive
 * is given and exists, it restores the component from it. It then adds the component to a new
 * document and prints it, replays any clicks against its attributes and runs up to the requested
 * number of scheduled solutions, printing after each. Finally it can render the component to a PNG
 * and write its state back to the same archive.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace ALNOVIO.GH.Host
{
    /// <summary>
    /// The host's part, as Grasshopper plays it: loads every .gha beside this program, creates the
    /// one component named on the command line, sets its inputs, solves it and prints what it
    /// gives. Usage:
    ///   mono AlnoVioHost.exe "component name or nickname" [INPUT=VALUE ...] [--click X,Y ...]
    ///        [--png FILE] [--state FILE] [--frames N]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Invariant culture, so that parsing and printing always use '.' as the decimal point,
        /// whatever the machine's locale; "--click 1.5,20" gives the point (1.5, 20).
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static int Main(string[] args)
        {
            // Exit code 2 is used both for this usage error and for an unknown component name; a
            // completed run returns 0.
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: AlnoVioHost.exe \"<component>\" [INPUT=VALUE ...] [--click X,Y ...] [--png FILE] [--state FILE] [--frames N]");
                return 2;
            }
            var server = Grasshopper.Instances.ComponentServer;
            // Every .gha in the program's base directory is loaded. An assembly that the server
            // does not register (null info) is loaded silently, with no line printed.
            foreach (var gha in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.gha"))
            {
                var info = server.LoadAssembly(Assembly.LoadFrom(gha));
                if (info != null) Console.WriteLine($"Loaded {info.Name} {info.Version} ({Path.GetFileName(gha)})");
            }
            // Only the first argument names the component. All later arguments are options or
            // inputs, so a component name must come first.
            var proxy = server.FindObjectByName(args[0]);
            if (proxy == null) { Console.Error.WriteLine("No component named " + args[0]); return 2; }
            var comp = proxy.CreateInstance();

            var clicks = new List<PointF>();
            string png = null, state = null;
            int frames = 0;
            // Each option takes the argument after it, which is why i is advanced inside the
            // branch. Any argument that is not a recognised option is treated as INPUT=VALUE.
            for (int i = 1; i < args.Length; i++)
            {
                string a = args[i];
                // "X,Y" is split on the comma and each half is parsed in the invariant culture, so
                // a comma cannot also serve as a decimal separator here.
                if (a == "--click") { var v = args[++i].Split(','); clicks.Add(new PointF(float.Parse(v[0], Inv), float.Parse(v[1], Inv))); }
                else if (a == "--png") png = args[++i];
                else if (a == "--state") state = args[++i];
                else if (a == "--frames") frames = int.Parse(args[++i], Inv);
                else SetInput(comp, a);
            }

            // The archive is read only after the command-line inputs have been set, so whatever it
            // restores is applied on top of them. A missing file is skipped, and the same path is
            // written at the end, so the first run creates it.
            if (state != null && File.Exists(state)) comp.Read(GH_Archive.ReadFromFile(state));
            var doc = new GH_Document();
            doc.AddObject(comp, true);
            Print(comp);

            var attr = comp.Attributes;
            // The pivot is placed at the canvas origin, and RenderPng does the same, so a click's
            // X,Y matches a pixel position in the rendered PNG.
            attr.Pivot = PointF.Empty;
            // The 1×1 bitmap exists only to supply a Graphics object for the canvas; nothing drawn
            // on it is kept.
            using (var bmp = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(bmp))
            {
                var canvas = new GH_Canvas(g);
                foreach (var p in clicks)
                {
                    // The layout is redone before every click, because an earlier click may have
                    // changed the attributes and moved their hit regions.
                    attr.PerformLayout();
                    var r = attr.RespondToMouseDown(canvas, new GH_CanvasMouseEvent(MouseButtons.Left, p));
                    Console.WriteLine($"-- click {p.X.ToString(Inv)},{p.Y.ToString(Inv)}: {r}");
                    if (r == GH_ObjectResponse.Handled) Print(comp);
                }
            }
            // At most N scheduled solutions are run, and the loop stops early as soon as
            // RunScheduledSolution returns false. Each solution that runs is printed.
            for (int f = 0; f < frames && doc.RunScheduledSolution(); f++) Print(comp);
            if (png != null) RenderPng(comp, png);
            if (state != null)
            {
                var archive = new GH_Archive();
                comp.Write(archive);
                archive.WriteToFile(state);
            }
            return 0;
        }

        /// <summary>INPUT=VALUE: the input by nickname or name; a list input takes comma-separated values.</summary>
        private static void SetInput(GH_Component comp, string arg)
        {
            // eq <= 0 rejects both a missing '=' and an empty name. The value may be empty.
            int eq = arg.IndexOf('=');
            if (eq <= 0) throw new ArgumentException("expected INPUT=VALUE: " + arg);
            string name = arg.Substring(0, eq), value = arg.Substring(eq + 1);
            // The nickname is tried before the full name, and both comparisons ignore case, so
            // "lc=3" matches an input nicknamed "LC".
            var p = comp.Params.Input.FirstOrDefault(x => string.Equals(x.NickName, name, StringComparison.OrdinalIgnoreCase))
                 ?? comp.Params.Input.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase))
                 ?? throw new ArgumentException("no input " + name);
            // Persistent data is cleared first, so the command-line value replaces what the input
            // held instead of adding to it.
            p.PersistentData.Clear();
            // An item input receives the whole value, commas included. Any other access splits on
            // commas, so "1,2,3" becomes three items, each converted by the parameter itself.
            foreach (var v in p.Access == GH_ParamAccess.item ? new[] { value } : value.Split(','))
                p.PersistentData.Add(p.Convert(v));
        }

        /// <summary>
        /// Prints the solution count, runtime messages and message, then every output's items
        /// branch by branch. For a preview-capable component it also prints a summary of the draw
        /// calls its preview makes, and its clipping box.
        /// </summary>
        private static void Print(GH_Component comp)
        {
            Console.WriteLine($"== {comp.Name} ({comp.NickName}), solution {comp.SolutionCount}");
            foreach (var (level, text) in comp.RuntimeMessages) Console.WriteLine($"{level}: {text}");
            Console.WriteLine("Message: " + comp.Message);
            foreach (var o in comp.Params.Output)
            {
                var data = o.VolatileData;
                Console.WriteLine($"{o.Name} ({o.NickName}): {data.AllData().Count} items");
                foreach (var path in data.Paths)
                {
                    var items = data.get_Branch(path);
                    // Only tree outputs print a per-branch header, and their items are indented
                    // one level deeper beneath it.
                    if (o.Access == GH_ParamAccess.tree) Console.WriteLine($"  {path}: {items.Count} items");
                    for (int i = 0; i < items.Count; i++)
                        Console.WriteLine((o.Access == GH_ParamAccess.tree ? "    " : "  ") + i + ": " + Brief(items[i]));
                }
            }
            if (!comp.IsPreviewCapable) return;
            var args = new GH_PreviewArgs();
            comp.DrawViewportMeshes(args);
            comp.DrawViewportWires(args);
            Console.WriteLine($"Preview: {args.Display.Calls.Count} draw calls");
            // Calls are grouped by their kind. For the calls that carry a mesh, the vertices and
            // faces are summed and the meshes with vertex colours are counted.
            foreach (var kind in args.Display.Calls.GroupBy(c => c.Kind))
            {
                var meshes = kind.Where(c => c.Mesh != null).Select(c => c.Mesh).ToList();
                string m = meshes.Count == 0 ? "" : $" (meshes: {meshes.Sum(x => x.Vertices.Count)} vertices, "
                    + $"{meshes.Sum(x => x.Faces.Count)} faces, {meshes.Count(x => x.VertexColors.Count > 0)} with vertex colours)";
                Console.WriteLine($"  {kind.Key} x{kind.Count()}{m}");
            }
            Console.WriteLine("ClippingBox: " + Box(comp.ClippingBox));
        }

        /// <summary>
        /// At most three decimals, with trailing zeros dropped: (1, 2.5, 0.12345) prints as
        /// "1,2.5,0.123".
        /// </summary>
        private static string P(Point3d p) => string.Format(Inv, "{0:0.###},{1:0.###},{2:0.###}", p.X, p.Y, p.Z);
        /// <summary>
        /// An invalid box, such as one that never received any geometry, prints as "empty".
        /// </summary>
        private static string Box(BoundingBox b) => b.IsValid ? P(b.Min) + " .. " + P(b.Max) : "empty";

        private static string Brief(object v)
        {
            // Goo wrappers are unwrapped to their script value first, so the cases below match the
            // underlying Rhino or .NET type.
            if (v is IGH_Goo goo) v = goo.ScriptVariable();
            switch (v)
            {
                case null: return "<null>";
                case double d: return d.ToString("0.######", Inv);
                case Point3d p: return P(p);
                case Vector3d vec: return string.Format(Inv, "<{0:0.###},{1:0.###},{2:0.###}>", vec.X, vec.Y, vec.Z);
                case Line l: return "Line " + P(l.From) + " -> " + P(l.To);
                case Mesh m: return $"Mesh {m.Vertices.Count} vertices, {m.Faces.Count} faces" + (m.VertexColors.Count > 0 ? ", vertex colours" : "");
                case Curve c: return c.GetType().Name + " " + P(c.PointAtStart) + " -> " + P(c.PointAtEnd);
                case Brep b: return $"Brep {b.Faces.Count} faces, box " + Box(b.GetBoundingBox(false));
                case Color col: return $"{col.R};{col.G};{col.B}";
                // This catch-all must stay after the double case: a double is also IFormattable,
                // but it is handled earlier with up to six decimals.
                case IFormattable f: return f.ToString(null, Inv);
                default: return v.ToString();
            }
        }

        /// <summary>Lays out the attributes at the origin and paints Wires, then Objects, at scale 1.</summary>
        private static void RenderPng(GH_Component comp, string file)
        {
            // The bitmap reaches from the origin to the bounds' right and bottom edges plus one
            // pixel; a Right of 120.3 gives a width of ceil(120.3) + 1 = 122. Wires are painted
            // before Objects, so the component body covers its wires.
            var attr = comp.Attributes;
            attr.Pivot = PointF.Empty;
            attr.PerformLayout();
            var b = attr.Bounds;
            using (var bmp = new Bitmap((int)Math.Ceiling(b.Right) + 1, (int)Math.Ceiling(b.Bottom) + 1))
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                var canvas = new GH_Canvas(g);
                attr.RenderToCanvas(canvas, GH_CanvasChannel.Wires);
                attr.RenderToCanvas(canvas, GH_CanvasChannel.Objects);
                bmp.Save(file, ImageFormat.Png);
            }
            Console.WriteLine($"-- wrote {file} ({(int)Math.Ceiling(b.Right) + 1}x{(int)Math.Ceiling(b.Bottom) + 1})");
        }
    }
}
