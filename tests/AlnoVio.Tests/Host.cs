using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace ALNOVIO.GH.Tests
{
    /// <summary>Runs a component as the stand-in host does: inputs set, solved in a document, outputs read.</summary>
    internal static class Host
    {
        public static IGH_Param Input(GH_Component c, string name)
            => c.Params.Input.First(p => p.NickName == name || p.Name == name);

        /// <summary>Sets each (input, value) pair, adds the component to a new document and solves it.</summary>
        public static T Run<T>(T c, params (string input, object value)[] inputs) where T : GH_Component
        {
            foreach (var (name, value) in inputs)
            {
                var p = Input(c, name);
                p.PersistentData.Clear();
                if (value is System.Collections.IEnumerable list && !(value is string))
                    foreach (var v in list) p.PersistentData.Add(p.Convert(v));
                else p.PersistentData.Add(p.Convert(value));
            }
            new GH_Document().AddObject(c, true);
            return c;
        }

        /// <summary>The output's items, branch by branch, goo unwrapped.</summary>
        public static List<object> Out(GH_Component c, string name)
            => c.Params.Output.First(p => p.NickName == name || p.Name == name).VolatileData.AllData()
                .Select(v => v is IGH_Goo g ? g.ScriptVariable() : v).ToList();

        public static List<T> Out<T>(GH_Component c, string name) => Out(c, name).Cast<T>().ToList();

        public static string[] Messages(GH_Component c, GH_RuntimeMessageLevel level) => c.RuntimeMessagesOf(level).ToArray();
    }
}
