// Stand-in for GH_IO (GH_IO.Serialization), written for this project: the writer and reader the
// plug-in saves its panel state through, behind an archive kept in a plain text file (one
// "type key value" line per item).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GH_IO.Serialization
{
    /// <summary>
    /// Only these three setters exist here. Grasshopper's GH_IWriter also has setters for strings
    /// and many other types, and for nested chunks.
    /// </summary>
    public interface GH_IWriter
    {
        void SetInt32(string key, int value);
        void SetDouble(string key, double value);
        void SetBoolean(string key, bool value);
    }

    public interface GH_IReader
    {
        bool TryGetInt32(string key, ref int value);
        bool TryGetDouble(string key, ref double value);
        bool TryGetBoolean(string key, ref bool value);
    }

    /// <summary>Named items of one object's saved state.</summary>
    public class GH_Archive : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

        public void SetInt32(string key, int value) => _items[key] = value;
        public void SetDouble(string key, double value) => _items[key] = value;
        public void SetBoolean(string key, bool value) => _items[key] = value;

        private bool TryGet<T>(string key, ref T value)
        {
            if (!_items.TryGetValue(key, out var v) || !(v is T t)) return false;
            value = t;
            return true;
        }

        public bool TryGetInt32(string key, ref int value) => TryGet(key, ref value);
        public bool TryGetDouble(string key, ref double value) => TryGet(key, ref value);
        public bool TryGetBoolean(string key, ref bool value) => TryGet(key, ref value);

        public IEnumerable<string> Keys => _items.Keys;

        /// <summary>
        /// Grasshopper's GH_Archive writes XML or binary archives, not these text lines.
        /// </summary>
        public void WriteToFile(string path)
        {
            File.WriteAllLines(path, _items.Select(kv =>
                (kv.Value is int ? "int" : kv.Value is double ? "double" : "bool") + " " + kv.Key + " "
                + (kv.Value is double d ? d.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
        }

        public static GH_Archive ReadFromFile(string path)
        {
            var a = new GH_Archive();
            foreach (var line in File.ReadAllLines(path))
            {
                var f = line.Split(' ');
                if (f.Length != 3) continue;
                switch (f[0])
                {
                    case "int": a.SetInt32(f[1], int.Parse(f[2], CultureInfo.InvariantCulture)); break;
                    case "double": a.SetDouble(f[1], double.Parse(f[2], CultureInfo.InvariantCulture)); break;
                    case "bool": a.SetBoolean(f[1], bool.Parse(f[2])); break;
                }
            }
            return a;
        }
    }
}
