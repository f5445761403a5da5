/*
 * Checks the CDB path rules shared by the reader components. A blank path gives a warning, and a
 * path to no file gives an error naming that path. A file whose last record is cut short gives an
 * open error and empty points. A result reader given no load case warns.
 */
using System.IO;
using Grasshopper.Kernel;
using ALNOVIO.GH.Components;
using Xunit;
using static ALNOVIO.GH.Tests.Host;

namespace ALNOVIO.GH.Tests
{
    /// <summary>The CDB path rules every reader shares (AlnovioCdbComponent).</summary>
    public class BaseTests
    {
        [Fact]
        public void BlankPathWarnsAndMissingFileIsAnError()
        {
            var blank = Run(new ReadNodes(), ("CDB", "  "));
            Assert.Equal(new[] { "No CDB path supplied." }, Messages(blank, GH_RuntimeMessageLevel.Warning));

            string missing = Path.Combine(Path.GetTempPath(), "alnovio-none.cdb");
            var c = Run(new ReadNodes(), ("CDB", missing));
            Assert.Equal(new[] { "File not found: " + missing }, Messages(c, GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void RecordRunningPastTheEndCannotBeOpened()
        {
            string path = new CdbFile().Add(20, 0, 1, 0, 0, 0, 1f, 2f, 3f).Save();
            var bytes = File.ReadAllBytes(path);
            // The record's header announces 28 bytes (seven words), but after the last 4 bytes are
            // dropped only 24 follow it.
            File.WriteAllBytes(path, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Take(bytes, bytes.Length - 4)));
            var c = Run(new ReadNodes(), ("CDB", path));
            var err = Assert.Single(Messages(c, GH_RuntimeMessageLevel.Error));
            Assert.StartsWith("Cannot open CDB: ", err);
            Assert.Empty(Out(c, "Pts"));
        }

        [Fact]
        public void ResultComponentWithoutLoadCaseWarns()
        {
            string path = new CdbFile().Add(20, 0, 1, 0, 0, 0, 1f, 2f, 3f).Save();
            var c = Run(new ReadDisplacements(), ("CDB", path));
            Assert.Equal(new[] { "No load case supplied." }, Messages(c, GH_RuntimeMessageLevel.Warning));
        }
    }
}
