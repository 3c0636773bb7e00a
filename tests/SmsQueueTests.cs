using System;
using System.IO;
using System.Linq;
using System.Reflection;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.objects;
using Logger;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The SMS a GSM box holds in its queue reach Actions > delete SMS (its count,
    /// CDevice.getSMSInQueueCount, enables the item) through the box's state read, and delete SMS
    /// empties the queue.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class SmsQueueTests
    {
        public SmsQueueTests()
        {
            TestHost.UseTestFolder();
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
        }

        /// <summary>
        /// The state read (the connection's, Actions > reload the state) handed to the device as
        /// the program hands it.
        /// </summary>
        private static BridgeBoxState readState(WijiCom com, string serial, CDevice box)
        {
            var state = (DeviceState)com.runExtendedAction(serial, CommunicationServices.getInstance().GetAction_ReadState());
            box.getDeviceModel().getDeviceState().fromWijilibState(state.InnerState);
            return (BridgeBoxState)state.InnerState;
        }

        /// <summary>
        /// Finds the box on its own line (each logger its own serial) and gives its device.
        /// </summary>
        private static void withBox(LoggerHost logger, string line, Action<WijiCom, CDevice> job)
        {
            Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", line + "=" + logger.Port);
            try
            {
                TestHost.SearchLines();
                WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI " + line);
                job(com, ControllerServices.getInstance().getDevice(logger.Serial, true));
            }
            finally
            {
                foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                    c.Dispose();
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
            }
        }

        [Fact]
        public void TheQueuedSmsEnableDeleteSmsWhichEmptiesTheQueue()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--serial", "IJA0102-00001717"))
            {
                string tmp = Path.Combine(logger.Root, "TMP");
                Directory.CreateDirectory(tmp);
                File.WriteAllText(Path.Combine(tmp, "s_0001.sms"), "level 1.25");
                File.WriteAllText(Path.Combine(tmp, "s_0002.sms"), "level 1.26");
                withBox(logger, "SMSQFT01", (com, box) =>
                {
                    readState(com, logger.Serial, box);
                    Assert.Equal(2, box.getSMSInQueueCount());

                    // Actions > delete SMS (AvelourMain.OnDeleteSMSMenuClick), then the state read
                    com.runExtendedAction(logger.Serial, CommunicationServices.getInstance().GetAction_WijiBoxDeleteSMS(box));
                    Assert.Empty(Directory.GetFiles(tmp));
                    readState(com, logger.Serial, box);
                    Assert.Equal(0, box.getSMSInQueueCount());
                });
            }
        }

        /// <summary>
        /// The box's modem diagnosis (GET DIAG MODEM, whose "DIAG" lines the box language
        /// reads first) fills the modem values the information page shows; the box has its modem (the
        /// boards' in/out names as the periph search cuts them) and the modem diagnosis window reads it.
        /// </summary>
        [Fact]
        public void TheStateReadGivesTheModemDiagnosis()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--serial", "IJA0102-00002117"))
            {
                withBox(logger, "SMSQFT02", (com, box) =>
                {
                    BridgeBoxState state = readState(com, logger.Serial, box);
                    Assert.Equal("1", state.ModemService);
                    Assert.Equal(TaskState.Idle, state.ModemState);
                    Assert.InRange(state.ModemRSSI, -113, -1);
                    Assert.True(box.getDeviceModel().HasModem());
                    Assert.NotEmpty(box.getDeviceModel().getDeviceState().getPeriphIdsFromStringDesc(new[] { "level" }, 0, out bool one));

                    // the device page's modem diagnosis (WebWForms.showVDiagModem): the window's reading
                    using (var diag = new VDiagModem())
                    {
                        diag.setAction(null, true);
                        var action = (IActionParameters)typeof(VDiagModem).GetField("_action", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(diag);
                        object result = com.runExtendedAction(logger.Serial, action);
                        VDiagModem.ModemDiagResult reading = VDiagModem.ModemDiagResult.get(result, com.getSensorInfoState(logger.Serial));
                        Assert.InRange(reading.RssiValue, -113, -1);
                        Assert.Equal("20801", reading.Operator);
                    }
                });
            }
        }
    }
}
