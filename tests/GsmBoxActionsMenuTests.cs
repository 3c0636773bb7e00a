using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using com.zalrenex;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.comport;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.objects;
using Logger;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The Actions menu items of a connected GSM box (stop measures, notify the battery change,
    /// activate the 4 digital inputs, block / template mode) as the menu's opening shows them, and
    /// the action each handler builds run on the line to the logger (the stand-in, started here).
    /// </summary>
    [Collection("JsonConfigReader")]
    public class GsmBoxActionsMenuTests
    {
        public GsmBoxActionsMenuTests()
        {
            TestHost.UseTestFolder();
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
            com.zalrenex.units.UnitHelper.DefaultUnitsProvider = Settings.Instance;
            com.zalrenex.units.UnitHelper.DefaultTimezoneProvider = Settings.Instance;
        }

        /// <summary>
        /// The logger found by the device search, its state and parameters read into the active
        /// device as the connect leaves it (editing), and the main window whose menus act on it.
        /// </summary>
        private static void withBox(Action<LoggerHost, WijiCom, CDeviceWeb, AvelourMain> job, params string[] args)
        {
            using (LoggerHost logger = LoggerHost.Start(new[] { "--port", "0" }.Concat(args).ToArray()))
            using (AvelourMain main = ViewServices.getInstance().createApp())
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "TESTFT05=" + logger.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI TESTFT05");
                    var device = new IJIDevice(logger.Serial);
                    device.getDeviceState().fromWijilibState(((DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full)).InnerState);
                    device.setLoadedParams((MemoryFile[])com.runExtendedAction(logger.Serial, V3GetConfig.instance), true, true, true);
                    var box = new CDeviceWeb(device);
                    ControllerServices.getInstance().addAvailableDevice(logger.Serial, box);
                    ControllerServices.getInstance().setActiveDevice(logger.Serial, false);
                    box.setIsEditing(true);
                    job(logger, com, box, main);
                }
                finally
                {
                    ControllerServices.getInstance().setActiveDevice(null, false);
                    ControllerServices.getInstance().removeAvailableDevice(logger.Serial);
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                }
            }
        }

        private static bool shown(AvelourMain main, string item)
        {
            typeof(AvelourMain).GetMethod("menuStripActions_DropDownOpening", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { null, EventArgs.Empty });
            return ((ToolStripMenuItem)typeof(AvelourMain).GetField(item, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main)).Available;
        }

        private static CommunicationServices Services => CommunicationServices.getInstance();

        [Fact]
        public void StopMeasuresIsOfferedForABoxConfiguredToRecordAndStopsIt()
        {
            withBox((logger, com, box, main) =>
            {
                logger.Device.Execute("rec on", new Output(), null);
                Assert.True(shown(main, "arrêterLesMesuresToolStripMenuItem"));
                // StopRecordingOnDevice: the recording action of the active device
                com.runExtendedAction(logger.Serial, Services.GetAction_Rec(false, box.getDeviceId()));
                Assert.False(logger.Device.Recording);
            });
        }

        [Fact]
        public void BatteryChangeIsOfferedAndRestoresTheVoltageLimits()
        {
            withBox((logger, com, box, main) =>
            {
                logger.Device.Execute("set VMIN 3.4", new Output(), null);
                Assert.True(shown(main, "notifierLeChangementDePileToolStripMenuItem"));
                // ReinitializeCalibration: the restore of the read / write mode
                com.runExtendedAction(logger.Serial, Services.GetAction_RestoreReadWrite(false));
                Assert.Equal("0", logger.Device.Setting("VMIN"));
            });
        }

        [Fact]
        public void FourInputsAreOfferedForABoxWithTwoAndGoneOnceActivated()
        {
            string root = Path.Combine(Path.GetTempPath(), "logger-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "system"));
            // the two-input board's mask, which the board takes from its list.ini at boot
            File.WriteAllText(Path.Combine(root, "system", "list.ini"), "[Settings]\r\nBoards=0073/01\r\nMask=0xCEB37\r\n");
            try
            {
                withBox((logger, com, box, main) =>
                {
                    Assert.True(shown(main, "activate4DIMenuItem"));
                    com.runExtendedAction(logger.Serial, Services.GetAction_Activate4DI());
                    box.getDeviceModel().getDeviceState().fromWijilibState(((DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full)).InnerState);
                    Assert.False(shown(main, "activate4DIMenuItem"));
                }, "--serial", "IJH0102-00054321", "--root", root);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void BlockModeIsOfferedToTheTopExpertAndReachesTheLoggersConfigFile()
        {
            System.Reflection.FieldInfo level = typeof(ApplicationController).GetField("_expertMode", BindingFlags.NonPublic | BindingFlags.Instance);
            withBox((logger, com, box, main) =>
            {
                ApplicationController controller = ControllerServices.getInstance().getApplication();
                try
                {
                    // a block-mode firmware (21.03) on the old templates: nothing without the level
                    Assert.False(shown(main, "upgradeToBlockModeToolStripMenuItem") || shown(main, "downgradeToTemplateModeToolStripMenuItem"));
                    // behind the password: the level is set on the controller, as a good password would
                    level.SetValue(controller, ApplicationController.SUPER_SUPER_EXPERT);
                    Assert.True(shown(main, "upgradeToBlockModeToolStripMenuItem"));
                    typeof(AvelourMain).GetMethod("isponible2Btn_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { null, EventArgs.Empty });
                    level.SetValue(controller, 0);
                    // now in block mode, the way back is offered to anyone
                    Assert.True(shown(main, "downgradeToTemplateModeToolStripMenuItem"));
                    Assert.False(shown(main, "upgradeToBlockModeToolStripMenuItem"));

                    com.runExtendedAction(logger.Serial, Services.GetAction_SetWijiBoxParams(false, box.getDeviceModel()));
                    JObject config = JsonUtilities.decompressJson(File.ReadAllBytes(Path.Combine(logger.Root, "sys.ijsz")));
                    Assert.Null(config["$tv"]);
                }
                finally
                {
                    level.SetValue(controller, 0);
                }
            });
        }

        /// <summary>The program's message box, answering No and keeping the text it was asked to show.</summary>
        private class Questions : IVMessageBox
        {
            public string Text;
            public DialogResult showMessage(string title, string text) => showMessage(title, text, MessageBoxButtons.OK);
            public DialogResult showMessage(string title, string text, MessageBoxButtons buttons) => showMessage(title, text, buttons, MessageBoxIcon.None);
            public DialogResult showMessage(string title, string text, MessageBoxButtons buttons, MessageBoxIcon icon) => showMessage(title, text, buttons, icon, MessageBoxDefaultButton.Button1);
            public DialogResult showMessage(string title, string text, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) { Text = text; return DialogResult.No; }
            public void displayMessage(string title, string text) => Text = text;
            public void displayMessage(string title, string text, MessageBoxButtons? buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) => Text = text;
        }

        [Fact]
        public void TheDateQuestionOfTheConnectGivesTheComputersDateAndHowFarTheLoggerIsLate()
        {
            withBox((logger, com, box, main) =>
            {
                logger.Device.Execute("setdate " + DateTime.Now.AddHours(-2).AddSeconds(-30).ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture), new Output(), null);
                var state = (DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full);
                System.Reflection.FieldInfo messageBox = typeof(ViewServices).GetField("_mb", BindingFlags.NonPublic | BindingFlags.Instance);
                object before = messageBox.GetValue(ViewServices.getInstance());
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                var questions = new Questions();
                messageBox.SetValue(ViewServices.getInstance(), questions);
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
                try
                {
                    // the connect's first step ended with the state read (the line is not used before the question)
                    var connect1 = new CompositeActionParameters();
                    connect1.setTag("connect1");
                    typeof(CDeviceWeb).GetMethod("treatConnectSequence", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { null, null, connect1, ActionState.Finished, new object[] { state } });
                    Assert.Equal("Computer's date: " + ((IDeviceStateDate)state.InnerState).StateDate + ". Device's clock: - 2 hours (late). Set it to the computer's date?", questions.Text);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    messageBox.SetValue(ViewServices.getInstance(), before);
                }
            });
        }
    }
}
