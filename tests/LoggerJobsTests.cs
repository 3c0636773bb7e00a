using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using com.zalrenex;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.welrilio.view;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.comport;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.Languages;
using Logger;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The logger jobs of the Actions menu, built by CommunicationServices as the menu
    /// handlers build them and run on the line to the logger (the stand-in, started here) as the
    /// action queue runs them.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class LoggerJobsTests
    {
        public LoggerJobsTests()
        {
            TestHost.UseTestFolder();
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
        }

        /// <summary>
        /// Finds the logger as the device search does and reads its state, then gives the line and
        /// the device model the menu handlers work on.
        /// </summary>
        private static void withLogger(Action<LoggerHost, WijiCom, IJIDevice> job)
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0"))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "JOBSFT01=" + logger.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI JOBSFT01");
                    var state = (DeviceState)com.runExtendedAction(logger.Serial, CommunicationServices.getInstance().GetAction_ReadState());
                    var device = new IJIDevice(logger.Serial);
                    device.getDeviceState().fromWijilibState(state.InnerState);
                    job(logger, com, device);
                }
                finally
                {
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                }
            }
        }

        private static void assertSameFiles(string folder, MemoryFile[] files, params string[] names)
        {
            Assert.Equal(names.OrderBy(n => n), files.Select(f => f.getFileNameOnly()).OrderBy(n => n));
            foreach (MemoryFile f in files)
                Assert.Equal(File.ReadAllBytes(Path.Combine(folder, f.getFileNameOnly())), f.getContent());
        }

        [Fact]
        public void RetrieveMeasuresGivesTheLoggersMeasureFiles()
        {
            withLogger((logger, com, device) =>
            {
                IActionParameters action = CommunicationServices.getInstance().GetAction_RetrieveDataFiles(device, true, false, true);
                var files = (MemoryFile[])com.runExtendedAction(logger.Serial, action);
                string data = Path.Combine(logger.Root, "DATA");
                assertSameFiles(data, files, Directory.GetFiles(data, "m_*.bin").Select(Path.GetFileName).ToArray());
                // stored as the device's data (as CDevice.setMeasures does): in its folder, under its serial number
                string folder = Path.Combine(DeviceUtilities.getSavedSensorsDataPath(), logger.Serial);
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                DataFileInfo[] saved = SavedFilesManager.DEFAULT.resolveRetrievedDataFileInfos(files, logger.Serial, DateTime.Now);
                Assert.Equal(files.Length, saved.Length);
                foreach (DataFileInfo info in saved)
                {
                    Assert.Equal(logger.Serial, info.getDeviceSn());
                    Assert.Equal(File.ReadAllBytes(Path.Combine(data, Path.GetFileName(info.getFilePath()))), File.ReadAllBytes(info.getFilePath()));
                }
            });
        }

        [Fact]
        public void ReadAllLogsReadsTheLanguagesLogFolder()
        {
            withLogger((logger, com, device) =>
            {
                // as the Actions menu tags its "all" entry
                string all = LanguageFactory.instance.getLanguage(device.getDeviceState()).getLogFilesName() + "/*";
                var files = (MemoryFile[])com.runExtendedAction(logger.Serial, CommunicationServices.getInstance().GetAction_ReadFiles(new[] { all }));
                assertSameFiles(Path.Combine(logger.Root, "DIAG_"), files, "diag_0001.log", "diag_0002.log");
            });
        }

        [Fact]
        public void DeleteMeasuresRemovesTheMeasureFilesOnly()
        {
            withLogger((logger, com, device) =>
            {
                string data = Path.Combine(logger.Root, "DATA");
                File.WriteAllText(Path.Combine(data, "a_0001.bin"), "aux");
                IActionParameters action = CommunicationServices.getInstance().LaunchDeleteMeasuresAction(device.getDeviceId(), device.getDeviceState().getFirmwareRevision(), true, true, false);
                com.runExtendedAction(logger.Serial, action);
                Assert.Empty(Directory.GetFiles(data, "m_*"));
                Assert.True(File.Exists(Path.Combine(data, "a_0001.bin")));
            });
        }

        [Fact]
        public void EmptyRecycleBinEmptiesTheBinAndTheQueues()
        {
            withLogger((logger, com, device) =>
            {
                foreach (string dir in new[] { "TRASH", "TMP" })
                    Directory.CreateDirectory(Path.Combine(logger.Root, dir));
                File.WriteAllText(Path.Combine(logger.Root, "TRASH", "old_0001.txt"), "1");
                File.WriteAllText(Path.Combine(logger.Root, "TRASH", "old_0002.txt"), "2");
                File.WriteAllText(Path.Combine(logger.Root, "TMP", "q_0001.blk"), "q");
                CDevice box = ControllerServices.getInstance().getDevice(logger.Serial, true);
                box.getDeviceModel().getDeviceState().fromWijilibState(device.getDeviceState().getWijiState());
                // the queue files the command also names (*.sms, *.lrwn, /LOG/*.bak) are missing: no error
                com.runExtendedAction(logger.Serial, CommunicationServices.getInstance().GetAction_WijiBoxEmptySMSAndData(box));
                Assert.Empty(Directory.GetFiles(Path.Combine(logger.Root, "TRASH")));
                Assert.Empty(Directory.GetFiles(Path.Combine(logger.Root, "TMP")));
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(logger.Root, "DATA"), "m_*"));
            });
        }

        [Fact]
        public void CloseThenOpenTheComPortsDropsAndTakesBackTheLine()
        {
            withLogger((logger, com, device) =>
            {
                // Options > close / open the COM ports, as the menu does: opening the menu sets
                // the item to close or open from the line's state, the click acts
                var main = (AvelourMain)ViewServices.getMainForm();
                MethodInfo opening = typeof(AvelourMain).GetMethod("modeExpertToolStripMenuItem_DropDownOpening", BindingFlags.NonPublic | BindingFlags.Instance);
                MethodInfo click = typeof(AvelourMain).GetMethod("fermerLePortComToolStripMenuItem_Click", BindingFlags.NonPublic | BindingFlags.Instance);
                opening.Invoke(main, new object[] { null, EventArgs.Empty });
                click.Invoke(main, new object[] { null, EventArgs.Empty });
                Assert.False(com.CommunicationInterface.IsConnected);
                opening.Invoke(main, new object[] { null, EventArgs.Empty });
                click.Invoke(main, new object[] { null, EventArgs.Empty });
                Assert.True(com.CommunicationInterface.IsConnected);
                var state = (DeviceState)com.runExtendedAction(logger.Serial, CommunicationServices.getInstance().GetAction_ReadState());
                Assert.Equal(logger.Serial, state.SerialNumber);
                // opening the ports started a search that keeps running in the background
                FTDICom.CancelSearching();
                for (int i = 0; i < 100 && !FTDICom.HasFinishedSearchingWiji(); i++)
                    Thread.Sleep(100);
            });
        }
    }
}
