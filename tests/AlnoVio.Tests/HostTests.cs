/*
 * Loads the plugin assembly into the component server and runs the info component with PATH
 * temporarily extended. It then checks the per-tab listing and the detected CDB library. The
 * theory writes each stateful component to an archive and reads every archive key as the name of a
 * private instance field. It changes each such field, round-trips the component into a new
 * instance and requires the copy to match the changed value.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using ALNOVIO.GH.Components;
using Xunit;
using static ALNOVIO.GH.Tests.Host;

namespace ALNOVIO.GH.Tests
{
    /// <summary>What the host does around the components: loading, listing, saved state.</summary>
    public class HostTests
    {
        [Fact]
        public void InfoListsLoadedComponentsByTabAndFindsTheCdbLibrary()
        {
            var info = Grasshopper.Instances.ComponentServer.LoadAssembly(typeof(ReadNodes).Assembly);
            Assert.Equal("AlnoVio", info.Name);
            string path = Environment.GetEnvironmentVariable("PATH");
            // The test output directory goes first on PATH so the lookup finds the library copied
            // there. The finally block restores the old value even if Run throws.
            Environment.SetEnvironmentVariable("PATH", AppDomain.CurrentDomain.BaseDirectory + Path.PathSeparator + path);
            GH_Component c;
            try { c = Run(new AlnovioInfo()); }
            finally { Environment.SetEnvironmentVariable("PATH", path); }

            var tabs = Out<string>(c, "C");
            // Each item is "Tab: names", one per tab; the names before the colon must come in this
            // order.
            Assert.Equal(new[] { "Geometry", "Model", "Results", "Utility", "Visualise" }, tabs.Select(t => t.Split(':')[0]));
            Assert.StartsWith("Model: Read Beams, Read Cables, Read Constraints, Read Materials, Read Nodes,", tabs[1]);
            Assert.Equal("Utility: AlnoVio Info", tabs[3]);
            Assert.StartsWith("Detected — libsof_cdb.so", Out<string>(c, "Sof")[0]);
        }

        /// <summary>Every saved key names the state field it keeps.</summary>
        [Theory]
        [InlineData(typeof(BeamView))]
        [InlineData(typeof(TendonView))]
        [InlineData(typeof(ValueTags))]
        [InlineData(typeof(BeamDiagram))]
        [InlineData(typeof(CableForcePlot))]
        [InlineData(typeof(AnimatedModes))]
        [InlineData(typeof(ModelView))]
        [InlineData(typeof(DslnView))]
        [InlineData(typeof(QuadView))]
        public void WriteThenReadKeepsEverySavedField(Type type)
        {
            var saved = (GH_Component)Activator.CreateInstance(type);
            var keys = new GH_Archive();
            saved.Write(keys);
            Assert.NotEmpty(keys.Keys);
            // A key that does not match a private instance field makes F return null, and the
            // GetValue call below then throws.
            FieldInfo F(string key) => type.GetField(key, BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var key in keys.Keys)
            {
                object v = F(key).GetValue(saved);
                // Moves every value off its default: bools flip, ints gain 1, and any other field
                // is cast to double and becomes v/2 + 0.125 (1.0 becomes 0.625, 0 becomes 0.125).
                // The only double this leaves unchanged is 0.25.
                F(key).SetValue(saved, v is bool b ? !b : v is int i ? i + 1 : (object)((double)v / 2 + 0.125));
            }
            var opened = RoundTrip(saved, (GH_Component)Activator.CreateInstance(type));
            var fresh = Activator.CreateInstance(type);
            foreach (var key in keys.Keys)
            {
                Assert.Equal(F(key).GetValue(saved), F(key).GetValue(opened));
                // Differing from a freshly constructed instance shows the value came from the
                // archive, not from the constructor.
                Assert.NotEqual(F(key).GetValue(fresh), F(key).GetValue(opened));
            }
        }
    }
}
