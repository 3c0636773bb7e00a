using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using com.zalrenex;
using com.zalrenex.welrilio.view;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// File > go to the data folder hands the folder to the desktop's opener and
    /// the mouse wheel does not close the program, under Mono.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class WindowsUnderMonoTests : IDisposable
    {
        private readonly AvelourMain _main;

        public WindowsUnderMonoTests()
        {
            TestHost.UseTestFolder();
            _main = ViewServices.getInstance().createApp();
        }

        public void Dispose()
        {
            for (int i = 0; i < 10; i++)
                DevicePasswordManager.PasswordRequested -= _main.OnPasswordRequested;
            _main.Dispose();
        }

        [Fact]
        public void TheDataFolderIsHandedToTheDesktopsOpener()
        {
            // an xdg-open first on the PATH that writes down what it is asked to open
            string bin = Path.Combine(Path.GetTempPath(), "avelour-opener-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            string opened = Path.Combine(bin, "opened.txt");
            string opener = Path.Combine(bin, "xdg-open");
            File.WriteAllText(opener, "#!/bin/sh\nprintf '%s' \"$1\" > '" + opened + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + opener + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                typeof(AvelourMain).GetMethod("OpenConfigFolder", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_main, new object[] { null, EventArgs.Empty });
                for (int i = 0; i < 100 && !File.Exists(opened); i++)
                    Thread.Sleep(100);
                Assert.Equal(LocalDirectory.getApplicationDataPath(), File.ReadAllText(opened));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(bin, true);
            }
        }

        [Fact]
        public void TheMouseWheelStaysWithTheFocusedControl()
        {
            // WM_MOUSEWHEEL, one notch down, at 200,300
            Message wheel = Message.Create(_main.Handle, 0x20A, new IntPtr(-120 << 16), new IntPtr((300 << 16) | 200));
            Assert.False(_main.PreFilterMessage(ref wheel));
        }

        /// <summary>
        /// A page closed right after its showing queued its load (delayedLoad, 500 ms) does
        /// not load into its disposed browser (the tick ended the program).
        /// </summary>
        [Fact]
        public void APageClosedRightAfterItsShowingKeepsNoLoadQueued()
        {
            string zone = Settings.Instance.DefaultTimeZone;
            Settings.Instance.DefaultTimeZone = "Etc/UTC"; // no time zone chooser over the main window
            try
            {
                _main.Show();
                WebView page = ViewServices.getInstance().CreateWebView();
                _main.ShowView(page);
                Application.DoEvents();
                page.delayedLoad();
                page.Close();
                Assert.False(((System.Windows.Forms.Timer)typeof(WebView).GetField("t", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page)).Enabled);
            }
            finally
            {
                Settings.Instance.DefaultTimeZone = zone;
            }
        }
    }
}
