using System;
using System.IO;
using System.Reflection;
using System.Threading;
using com.zalrenex;
using com.zalrenex.wijilib.comport;

// The program's singletons (ControllerServices, the page sockets, LocalDirectory) are shared by
// every test: the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Avelour.Tests
{
    /// <summary>
    /// The test host has no entry assembly, so LocalDirectory cannot find the program's file and
    /// folder (it would ask Windows): both are the test folder, where the shipped data files are.
    /// </summary>
    static class TestHost
    {
        /// <summary>The test folder (the host may run a shadow copy of the assembly from elsewhere).</summary>
        public static readonly string Folder = Path.GetDirectoryName(new Uri(typeof(TestHost).Assembly.CodeBase).LocalPath);

        public static void UseTestFolder()
        {
            setIfUnset("executablePath", Path.Combine(Folder, "Avelour.Tests.dll"));
            setIfUnset("_applicationDataPath", Folder);
            // the texts, as the program's start reads them before any window: a text a window looks
            // up without them is kept as missing for the rest of the run
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
        }

        /// <summary>
        /// The program's FTDI device search over the lines of AVELOUR_FTDI_PORTS, after the one an
        /// earlier test may have left running (its cancel takes a while), as far as its end.
        /// </summary>
        public static void SearchLines()
        {
            for (int i = 0; i < 300 && !FTDICom.HasFinishedSearchingWiji(); i++)
                Thread.Sleep(100);
            FTDICom.StartSearchingWiji(false, false);
            for (int i = 0; i < 300 && !FTDICom.HasFinishedSearchingWiji(); i++)
                Thread.Sleep(100);
        }

        private static void setIfUnset(string name, string value)
        {
            FieldInfo field = typeof(LocalDirectory).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
            if (field.GetValue(null) == null)
            {
                field.SetValue(null, value);
            }
        }
    }
}
