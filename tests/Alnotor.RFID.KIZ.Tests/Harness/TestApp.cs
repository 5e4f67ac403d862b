using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Alnotor.Core;
using Alnotor.RFID.KIZ.WPF;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alnotor.RFID.KIZ.Tests.Harness
{
    /// <summary>
    /// The application object without WPF: KIZApp's constructor touches the WPF Application, which
    /// Mono lacks, so the object is made without it and put in place as the singleton. The user's
    /// application data goes to a folder of the test run. Each call of NewProfile switches to a
    /// fresh profile, so every test gets its own settings and its own database.
    /// </summary>
    public static class TestApp
    {
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "kiz-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id);

        static TestApp()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataFolder);
            Environment.SetEnvironmentVariable("RFID_SIM_DIR", Path.Combine(DataFolder, "readers"));
            Environment.SetEnvironmentVariable("WAREHOUSE_APPS_DIR", Path.Combine(DataFolder, "terminal"));
            var app = (KIZApp)FormatterServices.GetUninitializedObject(typeof(KIZApp));
            typeof(SingletonBase<KIZApp>).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, app);
        }

        public static KIZApp App => SingletonBase<KIZApp>.Instance;

        /// <summary>
        /// Switches to a new, empty profile and returns its settings.
        /// </summary>
        public static KIZSettings NewProfile(string gln = "4600000000008")
        {
            App.Profile = "T" + Guid.NewGuid().ToString("N");
            var settings = KIZSettings.Instance;
            settings.GLN = gln;
            settings.GLNForMarking = gln;
            settings.PathToExport = Path.Combine(App.ProfileFolder, "Export");
            settings.Save();
            return settings;
        }
    }
}
