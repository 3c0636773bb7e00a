using System;
using System.IO;
using System.Linq;
using System.Reflection;
using com.zalrenex.welrilio.view;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.config;
using Logger;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The GSM box's peripherals go by their names in the boards description ("modem", "level"):
    /// after the box's state read the device has its modem (no "Modem unplugged" prompt), the
    /// modem diagnosis window's reading gets the logger's values, and the level input is found.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class ModemPeriphTests
    {
        public ModemPeriphTests()
        {
            TestHost.UseTestFolder();
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
        }

        [Fact]
        public void TheModemDiagnosisReadsTheBoxModem()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--serial", "IJA0102-00001722"))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "MODEMP01=" + logger.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface.ToString() == "FTDI MODEMP01");
                    CDevice box = ControllerServices.getInstance().getDevice(logger.Serial, true);
                    // the connection's state read, handed to the device as the program hands it
                    var state = (DeviceState)com.runExtendedAction(logger.Serial, CommunicationServices.getInstance().GetAction_ReadState());
                    box.getDeviceModel().getDeviceState().fromWijilibState(state.InnerState);
                    Assert.True(box.getDeviceModel().HasModem());
                    Assert.NotEmpty(box.getDeviceModel().getDeviceState().getPeriphIdsFromStringDesc(new[] { "level" }, 0, out bool one));

                    // the device page's modem diagnosis (WebWForms.showVDiagModem): the window's reading
                    using (var diag = new VDiagModem())
                    {
                        diag.setAction(null, true);
                        var action = (IActionParameters)typeof(VDiagModem).GetField("_action", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(diag);
                        object result = com.runExtendedAction(logger.Serial, action);
                        VDiagModem.ModemDiagResult reading = VDiagModem.ModemDiagResult.get(result, com.getSensorInfoState(logger.Serial));
                        Assert.NotNull(reading);
                        Assert.InRange(reading.RssiValue, -113, -1);
                        Assert.Equal("20801", reading.Operator);
                    }
                }
                finally
                {
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                }
            }
        }
    }
}
