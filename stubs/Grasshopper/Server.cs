// Stand-in for Grasshopper's component server (Grasshopper.Instances.ComponentServer), written
// for this project: it loads a plug-in assembly as Grasshopper does, taking its GH_AssemblyInfo
// and registering every public component type as an object proxy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();
    }
}

namespace Grasshopper.Kernel
{
    public interface IGH_ObjectProxy
    {
        GH_InstanceDescription Desc { get; }
        bool Obsolete { get; }
        Guid Guid { get; }
        Type Type { get; }
        GH_Component CreateInstance();
    }

    internal sealed class GH_ObjectProxy : IGH_ObjectProxy
    {
        public GH_ObjectProxy(GH_Component sample)
        {
            Type = sample.GetType();
            Guid = sample.ComponentGuid;
            Obsolete = Type.IsDefined(typeof(ObsoleteAttribute), false);
            Desc = new GH_InstanceDescription
            {
                Name = sample.Name, NickName = sample.NickName, Description = sample.Description,
                Category = sample.Category, SubCategory = sample.SubCategory
            };
        }
        public GH_InstanceDescription Desc { get; }
        public bool Obsolete { get; }
        public Guid Guid { get; }
        public Type Type { get; }
        public GH_Component CreateInstance() => (GH_Component)Activator.CreateInstance(Type);
    }

    public class GH_ComponentServer
    {
        private readonly List<IGH_ObjectProxy> _proxies = new List<IGH_ObjectProxy>();
        public IEnumerable<IGH_ObjectProxy> ObjectProxies => _proxies;
        public List<GH_AssemblyInfo> Libraries { get; } = new List<GH_AssemblyInfo>();

        /// <summary>
        /// Takes the assembly's GH_AssemblyInfo and one proxy per public, non-abstract component
        /// type with a parameterless constructor; returns the assembly info (null if it has none).
        /// </summary>
        public GH_AssemblyInfo LoadAssembly(Assembly assembly)
        {
            var types = assembly.GetExportedTypes().Where(t => !t.IsAbstract).ToList();
            var infoType = types.FirstOrDefault(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t));
            var info = infoType != null ? (GH_AssemblyInfo)Activator.CreateInstance(infoType) : null;
            if (info != null) Libraries.Add(info);
            foreach (var t in types.Where(t => typeof(GH_Component).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
                if (_proxies.All(p => p.Type != t))
                    _proxies.Add(new GH_ObjectProxy((GH_Component)Activator.CreateInstance(t)));
            return info;
        }

        /// <summary>The proxy whose name or nickname matches, ignoring case; null if none.</summary>
        public IGH_ObjectProxy FindObjectByName(string name)
            => _proxies.FirstOrDefault(p => string.Equals(p.Desc.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? _proxies.FirstOrDefault(p => string.Equals(p.Desc.NickName, name, StringComparison.OrdinalIgnoreCase));
    }
}
