using System;
using System.IO;
using System.Linq;
using System.Threading;
using com.zalrenex;
using com.zalrenex.binary;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.comport;
using com.zalrenex.wijilib.config;
using Logger;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The GSM box's firmware update over the line: the update dialog offers it only when the box's
    /// free disk space (read with its state) holds the firmware and 200 KiB more.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class FirmwareUpdateTests
    {
        public FirmwareUpdateTests()
        {
            TestHost.UseTestFolder();
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
            com.zalrenex.units.UnitHelper.DefaultTimezoneProvider = Settings.Instance;
        }

        [Fact]
        public void TheGsmBoxStateHoldsItsFreeDiskSpaceAndTheFirmwareIsSent()
        {
            string folder = Path.Combine(Path.GetTempPath(), "avelour-fw2-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string hex = Path.Combine(folder, "IJA0102_0011A01_2_22_00.hex");
            File.WriteAllText(hex, string.Concat(Enumerable.Repeat(":10000000000102030405060708090A0B0C0D0E0F78\n", 64)) + ":00000001FF\n");
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--board", "0011/01", "--firmware", "21.03"))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "TESTFW02=" + logger.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI TESTFW02");
                    var state = (DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full);
                    FirmwareInfo offered = new FirmwareList(folder).getFirmware(state, false);

                    // AskUpdateFirmware's check: free space below the firmware size + 200 KiB takes the launch button away
                    BridgeBoxState box = (BridgeBoxState)state.InnerState;
                    Assert.True(box.TotalMemory > 0);
                    Assert.InRange(box.FreeMemory, offered.GetFirmwareContent().Length + 1024 * 200, box.TotalMemory);

                    // "Start the update" launches the update action on the box
                    CommunicationManager.Instance.setCurrentWijiCom(com);
                    com.runExtendedAction(logger.Serial, CommunicationServices.getInstance().GetAction_UpdateFirmware(offered, true));
                    byte[] sent = File.ReadAllBytes(hex);
                    Assert.Contains(Directory.GetFiles(logger.Root), f => File.ReadAllBytes(f).SequenceEqual(sent));
                }
                finally
                {
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().Where(c => c.CommunicationInterface?.ToString() == "FTDI TESTFW02").ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// The update of a logger reached through an access point: the firmware lands on it, then the
        /// update window's reconfiguration (ActionParametersForFirmware on the device shown) writes its
        /// configuration back, which reads back as it was before.
        /// </summary>
        [Fact]
        public void AnUpdateThroughTheAccessPointEndsWithTheLoggersConfigurationWrittenBack()
        {
            const string sensor = "IJA0102-00012346";
            string folder = Path.Combine(Path.GetTempPath(), "avelour-fw4-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string hex = Path.Combine(folder, "IJA0102_0011A01_2_22_00.hex");
            File.WriteAllText(hex, string.Concat(Enumerable.Repeat(":10000000000102030405060708090A0B0C0D0E0F78\n", 64)) + ":00000001FF\n");
            using (LoggerHost ap = LoggerHost.Start("--port", "0", "--ap", "IJT2000-00000017", "--sensors", sensor))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "TESTFW04=" + ap.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI TESTFW04");
                    for (int i = 0; i < 150 && !com.GetConnectedSensors().Contains(sensor); i++)
                        Thread.Sleep(100);
                    var state = (DeviceState)com.runExtendedAction(sensor, CommunicationServices.getInstance().GetAction_ReadState());
                    var device = new IJIDevice(sensor);
                    device.getDeviceState().fromWijilibState(state.InnerState);
                    device.setLoadedParams((MemoryFile[])com.runExtendedAction(sensor, V3GetConfig.instance), true, true, true);
                    var before = device.getLoadedParams().toDictionary();
                    string root = ap.Root + "-" + sensor;
                    // a sensor heard through the access point that does not record is forced off (CommunicationServices' state update)
                    device.setIsForcedOff(true);

                    FirmwareInfo offered = new FirmwareList(folder).getFirmware(state, false);
                    CommunicationManager.Instance.setCurrentWijiCom(com);
                    com.runExtendedAction(sensor, CommunicationServices.getInstance().GetAction_UpdateFirmware(offered, true));
                    Assert.Contains(Directory.GetFiles(root), f => File.ReadAllBytes(f).SequenceEqual(File.ReadAllBytes(hex)));

                    com.runExtendedAction(sensor, new VProgress.ActionParametersForFirmware(new CDeviceWeb(device), offered.FirmwareRevision).getActionParametersGetter()());
                    // each file taken whole (none empty, none named after the ending crc -c's placeholder)
                    Assert.DoesNotContain(Directory.GetFiles(root, "*", SearchOption.AllDirectories), f => new FileInfo(f).Length == 0 || f.Contains("{0}"));
                    // the window's last step starts the measures: the logger runs on the configuration written while it was off
                    com.runExtendedAction(sensor, CommunicationServices.getInstance().GetAction_Rec(true, sensor));
                    foreach (MemoryFile f in device.getCurrentParams().toFiles().Where(f => f.getFullName().StartsWith(DEVUT.D_SYSTEM) && f.getContent()?.Length > 0))
                        Assert.Equal(f.getContent(), File.ReadAllBytes(Path.Combine(root, DEVUT.fileNameToOn(f.getFullName()).Substring(1))));
                    var after = new IJIDevice(sensor);
                    after.getDeviceState().fromWijilibState(state.InnerState);
                    after.setLoadedParams((MemoryFile[])com.runExtendedAction(sensor, V3GetConfig.instance), true, true, true);
                    Assert.Equal(before, after.getLoadedParams().toDictionary());
                }
                finally
                {
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().Where(c => c.CommunicationInterface?.ToString() == "FTDI TESTFW04").ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                    Directory.Delete(folder, true);
                }
            }
        }

        /// <summary>
        /// The saved list offers the remote firmware update (by FTP) for a device whose configuration
        /// sends by GPRS: its "send.sendGprs" parameter is 1.
        /// </summary>
        [Fact]
        public void AGsmBoxConfigurationReadFromTheLoggerSendsByGprs()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0"))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "TESTFW03=" + logger.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI TESTFW03");
                    var state = (DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full);
                    var device = new IJIDevice(logger.Serial);
                    device.getDeviceState().fromWijilibState(state.InnerState);
                    device.setLoadedParams((MemoryFile[])com.runExtendedAction(logger.Serial, V3GetConfig.instance), true, true, true);

                    // SavedList._lstObjects_CellRightClick: the "firmwareUpdate" entry needs a double 1.0
                    Assert.Equal(1.0, device.getLoadedParams().getTemplatedParams().getValue("send.sendGprs", true));
                }
                finally
                {
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().Where(c => c.CommunicationInterface?.ToString() == "FTDI TESTFW03").ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                }
            }
        }
    }
}
