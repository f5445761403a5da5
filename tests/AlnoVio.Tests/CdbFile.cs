using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ALNOVIO.GH.Tests
{
    /// <summary>
    /// Writes a CDB file in the CDB stand-in's layout (records of int32 kwh, int32 kwl, int32 n,
    /// then n bytes, little-endian) from a test's own values.
    /// </summary>
    internal sealed class CdbFile
    {
        private readonly MemoryStream _ms = new MemoryStream();

        /// <summary>One record from parts: int and float are one word, double two, byte[] as is.</summary>
        public CdbFile Add(int kwh, int kwl, params object[] parts)
        {
            var rec = new MemoryStream();
            var w = new BinaryWriter(rec);
            foreach (var p in parts)
            {
                switch (p)
                {
                    case int i: w.Write(i); break;
                    case float f: w.Write(f); break;
                    case double d: w.Write(d); break;
                    case byte[] b: w.Write(b); break;
                    default: throw new ArgumentException("unsupported part " + p);
                }
            }
            return Raw(kwh, kwl, rec.ToArray());
        }

        /// <summary>One record holding a struct as its bytes.</summary>
        public CdbFile Struct<T>(int kwh, int kwl, T rec) where T : struct
        {
            var bytes = new byte[Marshal.SizeOf(typeof(T))];
            var pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try { Marshal.StructureToPtr(rec, pin.AddrOfPinnedObject(), false); }
            finally { pin.Free(); }
            return Raw(kwh, kwl, bytes);
        }

        public CdbFile Raw(int kwh, int kwl, byte[] rec)
        {
            var w = new BinaryWriter(_ms);
            w.Write(kwh); w.Write(kwl); w.Write(rec.Length); w.Write(rec);
            return this;
        }

        /// <summary>Text packed four characters to a word, padded with NULs to the given words.</summary>
        public static byte[] Text(string s, int words)
        {
            var b = new byte[words * 4];
            Encoding.ASCII.GetBytes(s, 0, Math.Min(s.Length, b.Length), b, 0);
            return b;
        }

        /// <summary>Text packed into a struct's fixed int buffer.</summary>
        public static unsafe void Pack(int* dst, string s, int words)
        {
            var b = Text(s, words);
            for (int i = 0; i < words; i++) dst[i] = BitConverter.ToInt32(b, i * 4);
        }

        /// <summary>Writes the file and returns its path.</summary>
        public string Save()
        {
            string path = Path.Combine(Path.GetTempPath(), "alnovio-" + Guid.NewGuid().ToString("N") + ".cdb");
            File.WriteAllBytes(path, _ms.ToArray());
            return path;
        }
    }
}
