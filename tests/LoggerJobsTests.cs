using System;
using System.IO;
using System.Linq;
using System.Threading;
using com.zalrenex;
using com.zalrenex.welrilio.model;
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
    /// Issue 17: the logger jobs of the Actions menu, built by CommunicationServices as the menu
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
                    FTDICom.StartSearchingWiji(false, false);
                    for (int i = 0; i < 300 && !FTDICom.HasFinishedSearchingWiji(); i++)
                        Thread.Sleep(100);
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface.ToString() == "FTDI JOBSFT01");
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
    }
}
