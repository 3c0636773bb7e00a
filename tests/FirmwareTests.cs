using System;
using System.IO;
using System.Linq;
using System.Threading;
using com.zalrenex.binary;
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
    /// The firmware update over the line is offered (Actions menu, connect) when the firmware list
    /// holds a newer file for the connected logger's type, board and software type.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class FirmwareTests
    {
        public FirmwareTests()
        {
            TestHost.UseTestFolder();
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
        }

        [Fact]
        public void TheFirmwareListOffersANewerFileForTheConnectedLogger()
        {
            string folder = Path.Combine(Path.GetTempPath(), "avelour-fw-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "IJA0102_0011A01_2_22_00.hex"), ":00000001FF\n");
            File.WriteAllText(Path.Combine(folder, "IJA0102_0012A01_2_23_00.hex"), ":00000001FF\n");
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--board", "0011/01", "--firmware", "21.03"))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "TESTFW01=" + logger.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI TESTFW01");
                    var state = (DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full);

                    FirmwareInfo offered = new FirmwareList(folder).getFirmware(state, false);

                    Assert.NotNull(offered);
                    Assert.Equal("IJA0102_0011A01_2_22_00.hex", Path.GetFileName(offered.GetFilePath()));
                    Assert.Equal(22m, offered.FirmwareRevision);
                    // a newer file whose board is written in digits alone (001101) is for the same board
                    File.WriteAllText(Path.Combine(folder, "IJA0102_001101_2_23_00.hex"), ":00000001FF\n");
                    Assert.Equal("IJA0102_001101_2_23_00.hex", Path.GetFileName(new FirmwareList(folder).getFirmware(state, false)?.GetFilePath()));

                    // The update dialog counts down the device's restart from the steps of the update it would launch.
                    CommunicationManager.Instance.setCurrentWijiCom(com);
                    var update = new VProgress.ProgressInfos(CommunicationServices.getInstance().GetAction_UpdateFirmware(offered, true), null, false, null)
                        .addElement("restart", true, false, "reset");
                    Assert.True(update.getElements()[0].getCountDownValue() > 0);
                }
                finally
                {
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().Where(c => c.CommunicationInterface?.ToString() == "FTDI TESTFW01").ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void ALinkThatResolvesToNoFirmwareFileIsLeftOutOfTheFirmwareList()
        {
            string folder = Path.Combine(Path.GetTempPath(), "avelour-fw-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "IJA0102_0011A01_2_22_00.hex"), ":00000001FF\n");
            File.WriteAllText(Path.Combine(folder, "IJA0102_0011A01_2_23_00.ifl"), "IJA0102_0011A01_2_23_00.ifl\r\n");
            try
            {
                // the link resolves to nothing, as one whose file cannot be read
                Assert.Equal(1, new FirmwareList(folder).FirmwareCount);
                // a link to a missing file, and two links naming each other, resolve to nothing either
                File.WriteAllText(Path.Combine(folder, "IJA0102_0011A01_2_24_00.ifl"), "IJA0102_0011A01_2_30_00.hex\r\n");
                File.WriteAllText(Path.Combine(folder, "IJA0102_0011A01_2_25_00.ifl"), "IJA0102_0011A01_2_26_00.ifl\r\n");
                File.WriteAllText(Path.Combine(folder, "IJA0102_0011A01_2_26_00.ifl"), "IJA0102_0011A01_2_25_00.ifl\r\n");
                // while a link to the firmware file is listed
                File.WriteAllText(Path.Combine(folder, "IJA0102_0011A01_2_27_00.ifl"), "IJA0102_0011A01_2_22_00.hex\r\n");
                Assert.Equal(2, new FirmwareList(folder).FirmwareCount);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
