using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using com.zalrenex;
using com.zalrenex.welrilio.view;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// More of the Debug menu's tools, as their handlers join the program's classes. The
    /// expert level is set on the controller directly, behind the password.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class DebugToolsTests : IDisposable
    {
        private readonly AvelourMain _main;
        private readonly ApplicationController _controller;

        public DebugToolsTests()
        {
            TestHost.UseTestFolder();
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
            com.zalrenex.units.UnitHelper.DefaultUnitsProvider = Settings.Instance;
            com.zalrenex.units.UnitHelper.DefaultTimezoneProvider = Settings.Instance;
            _main = ViewServices.getInstance().createApp();
            _controller = ControllerServices.getInstance().getApplication();
            setLevel(ApplicationController.SUPER_SUPER_EXPERT);
        }

        public void Dispose()
        {
            setLevel(0);
            _main.Dispose();
        }

        private void setLevel(int level)
        {
            typeof(ApplicationController).GetField("_expertMode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_controller, level);
        }

        private void call(string handler)
        {
            typeof(AvelourMain).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_main, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// Debug > Generate Templates Translations (refeshJson) writes the translation keys of the
        /// base templates, the user's templates among them, as strings.&lt;lang&gt;.ini beside each; a
        /// second run updates the same file.
        /// </summary>
        [Fact]
        public void TemplateTranslationsAreWrittenBesideAUserTemplate()
        {
            string dir = Path.Combine(TestHost.Folder, "UserHardwareConfig", "Level2");
            Directory.CreateDirectory(Path.Combine(dir, "Templates"));
            File.WriteAllText(Path.Combine(dir, "TemplateInfos.json"), "{ \"ath\": \"Level2\", \"aio\": \"process\", \"fst\": { \"level\": { \"ndt\": \"double\", \"defaultvalue\": \"0\" } } }");
            File.WriteAllText(Path.Combine(dir, "localinfostranslations-.ini"), "Level2=Second level\n");
            try
            {
                JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
                call("refeshJson");
                Assert.Contains("$level", File.ReadAllText(Path.Combine(dir, "strings..ini")));
                call("refeshJson");
                Assert.Equal(new[] { "strings..ini" }, Directory.GetFiles(dir, "strings*").Select(Path.GetFileName).Where(f => f.EndsWith(".ini")));
            }
            finally
            {
                Directory.Delete(Path.Combine(TestHost.Folder, "UserHardwareConfig"), true);
                JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            }
        }
            /// <summary>
        /// From the shipped data the item writes the translation file of the base level's
        /// template, and in a language file already there it comments out a key the template lacks,
        /// a short one too; an empty language file gets the template's keys.
        /// </summary>
        [Fact]
        public void TemplateTranslationsAreWrittenForTheShippedBaseTemplate()
        {
            string dir = Path.Combine(TestHost.Folder, "HardwareConfig", "Threshold");
            File.WriteAllText(Path.Combine(dir, "strings.fr.ini"), "$level=Niveau\n$oldlevel=Ancien niveau\n$lvl=Niv\n");
            File.WriteAllText(Path.Combine(dir, "strings.de.ini"), "");
            try
            {
                call("refeshJson");
                Assert.Contains("$out1=", File.ReadAllLines(Path.Combine(dir, "strings..ini")));
                string[] fr = File.ReadAllLines(Path.Combine(dir, "strings.fr.ini"));
                Assert.Contains("$level=Niveau", fr);
                Assert.Contains("#$oldlevel=Ancien niveau", fr);
                Assert.Contains("#$lvl=Niv", fr);
                Assert.Contains("$level=", File.ReadAllLines(Path.Combine(dir, "strings.de.ini")));
            }
            finally
            {
                foreach (string file in Directory.GetFiles(dir, "strings*"))
                    File.Delete(file);
            }
        }

        /// <summary>
        /// Debug > Save changes to zip on a connected logger takes the files where the
        /// configuration shown differs from the one read from the logger.
        /// </summary>
        [Fact]
        public void TheChangesToZipAreTheFilesThatDifferFromTheLoggersConfiguration()
        {
            using (Logger.LoggerHost logger = Logger.LoggerHost.Start("--port", "0", "--serial", "IJA0102-00003203"))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "DIFFT32=" + logger.Port);
                try
                {
                    TestHost.SearchLines();
                    var line = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI DIFFT32");
                    var state = (DeviceState)line.runExtendedAction(logger.Serial, com.zalrenex.wijilib.actions.GetSensorState.full);
                    var device = (CDeviceWeb)ControllerServices.getInstance().getDevice(logger.Serial, true);
                    device.getDeviceModel().getDeviceState().fromWijilibState(state.InnerState);
                    device.getDeviceModel().setLoadedParams((MemoryFile[])line.runExtendedAction(logger.Serial, com.zalrenex.wijilib.actions.V3GetConfig.instance), true, true, true);
                    Assert.True(device.getTemplatedParams().setValue("Box.period", 20, true));
                    MemoryFile conf = device.getDeviceModel().changedFiles().Single(f => f.getAbsoluteName() == "/conf");
                    Assert.Contains("period=20", com.zalrenex.StringUtilities.bytes2String(conf.getContent()));
                    Assert.Contains("period=15", File.ReadAllText(Path.Combine(logger.Root, "conf")));
                }
                finally
                {
                    ControllerServices.getInstance().removeAvailableDevice(logger.Serial);
                    foreach (var c in WijiManager.Instance.getCommunications().ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                }
            }
        }

        /// <summary>
        /// The data window's Edit button (offered with the data folder's web folder) hands
        /// the template editor page of the template server to the desktop's opener.
        /// </summary>
        [Fact]
        public void TheDataWindowsEditOpensTheTemplateEditor()
        {
            string bin = Path.Combine(Path.GetTempPath(), "avelour-opener-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            string opened = Path.Combine(bin, "opened.txt");
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\nprintf '%s' \"$1\" > '" + opened + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + Path.Combine(bin, "xdg-open") + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            // the template server as the program's start opens it
            using (var server = new TemplateHttpServer(TestHost.Folder))
            using (var values = new com.zalrenex.welrilio.view.Forms.SpecificControls.showValues())
            {
                try
                {
                    com.zalrenex.welrilio.view.Avelour.TemplateBaseUrl = "http://127.0.0.1:" + server.Port + "/";
                    var edit = (System.Windows.Forms.Button)values.GetType().GetField("_btnEdit", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(values);
                    // its own visibility, not that of the tab it sits on
                    edit.Parent.Controls.Remove(edit);
                    Assert.True(edit.Visible);
                    edit.PerformClick();
                    for (int i = 0; i < 100 && !File.Exists(opened); i++)
                        System.Threading.Thread.Sleep(100);
                    Assert.Contains("Template", new System.Net.WebClient().DownloadString(File.ReadAllText(opened)));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("PATH", path);
                    Directory.Delete(bin, true);
                }
            }
        }

        /// <summary>
        /// Help > Show Progress window (VShow(true)) shows the waiting box once an action has made it.
        /// </summary>
        [Fact]
        public void ShowProgressWindowShowsTheWaitingBox()
        {
            using (var box = new VSimpleWaitingBox())
            {
                // an action's wait shows it once
                box.Show();
                box.Hide();
                box.VShow(true);
                Assert.True(box.Visible);
            }
        }
    }
}
