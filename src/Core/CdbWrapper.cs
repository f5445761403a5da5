using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace ALNOVIO.GH.Core
{
    /// <summary>
    /// One open CDB database, reached through the SOFiSTiK CDB library by P/Invoke. Records are
    /// read key by key (kwh, kwl): each read returns the key's next record, a non-zero status ends
    /// the key, and the key then reads again from its first record.
    /// </summary>
    public sealed class CdbWrapper : IDisposable
    {
        /// <summary>
        /// Library name as DllImport resolves it: sof_cdb.dll on Windows, libsof_cdb.so on Linux.
        /// </summary>
        private const string Lib = "sof_cdb";

        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int cdb_open(string path, int unit);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern void cdb_close(int handle);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int cdb_get(int handle, int kwh, int kwl, byte[] buf, int cap, out int len);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int cdb_key_count(int handle);
        [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
        private static extern int cdb_key_at(int handle, int i, out int kwh, out int kwl);

        private int _handle;
        private byte[] _buf = new byte[4096];

        /// <summary>
        /// Opens the file as database unit index; throws with a readable message when it cannot.
        /// </summary>
        public void Open(string path, int index)
        {
            Close();
            int h = cdb_open(path, index);
            if (h > 0) { _handle = h; return; }
            switch (h)
            {
                case -2: throw new IOException("a record runs past the end of the file (damaged or not a CDB): " + path);
                case -3: throw new IOException("the CDB library has no room for another database: " + path);
                default: throw new IOException("the file cannot be read: " + path);
            }
        }

        /// <summary>
        /// Reads the key's next record into buf (pos 1, the only position the readers use); len is
        /// the number of bytes copied. Returns 0 for a record, non-zero at the end of the key.
        /// </summary>
        public int GetRaw(int kwh, int kwl, byte[] buf, out int len, int pos)
        {
            return cdb_get(_handle, kwh, kwl, buf, buf.Length, out len);
        }

        /// <summary>
        /// GetRaw into a struct; bytes the record lacks are left zero.
        /// </summary>
        public int Get<T>(int kwh, int kwl, ref T rec, int pos) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            if (_buf.Length < size) _buf = new byte[size];
            int rc = GetRaw(kwh, kwl, _buf, out int len, pos);
            if (rc != 0) return rc;
            Array.Clear(_buf, len, size - Math.Min(len, size));
            var pin = GCHandle.Alloc(_buf, GCHandleType.Pinned);
            try { rec = (T)Marshal.PtrToStructure(pin.AddrOfPinnedObject(), typeof(T)); }
            finally { pin.Free(); }
            return 0;
        }

        /// <summary>Every record of the key, in file order.</summary>
        public List<T> ReadAll<T>(int kwh, int kwl = 0) where T : struct
        {
            var list = new List<T>();
            T rec = default;
            while (Get(kwh, kwl, ref rec, 1) == 0) list.Add(rec);
            return list;
        }

        /// <summary>Every key in the file, in order of first appearance.</summary>
        public IEnumerable<(int kwh, int no)> EnumerateKeys()
        {
            int n = cdb_key_count(_handle);
            var keys = new List<(int kwh, int no)>(Math.Max(0, n));
            for (int i = 0; i < n; i++)
                if (cdb_key_at(_handle, i, out int kwh, out int kwl) == 0) keys.Add((kwh, kwl));
            return keys;
        }

        /// <summary>
        /// Full path of the CDB library file found on PATH, or null when no folder on PATH holds
        /// it.
        /// </summary>
        public static string DetectSofistikDll()
        {
            string file = Environment.OSVersion.Platform == PlatformID.Unix ? "lib" + Lib + ".so" : Lib + ".dll";
            foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
            {
                if (dir.Trim().Length == 0) continue;
                string p = Path.Combine(dir.Trim(), file);
                if (File.Exists(p)) return Path.GetFullPath(p);
            }
            return null;
        }

        private void Close()
        {
            if (_handle > 0) cdb_close(_handle);
            _handle = 0;
        }

        public void Dispose() => Close();
    }
}
