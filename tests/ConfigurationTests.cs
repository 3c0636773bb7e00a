using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using com.zalrenex;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.actions.impl;
using com.zalrenex.wijilib.comport;
using com.zalrenex.wijilib.config;
using Logger;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The configuration jobs against a logger (the stand-in), as the program's handlers run them:
    /// the configuration is read (V3GetConfig) into the device model, edited, and sent back.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class ConfigurationTests
    {
        public ConfigurationTests()
        {
            TestHost.UseTestFolder();
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
            com.zalrenex.units.UnitHelper.DefaultTimezoneProvider = Settings.Instance;
        }

        /// <summary>
        /// Connects as the device search does, reads the state and the configuration of the logger
        /// into a device model (as CDevice does once V3GetConfig has finished), then runs the test.
        /// </summary>
        private static void withLogger(Action<LoggerHost, WijiCom, IJIDevice> job)
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0"))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "CFGFT01=" + logger.Port);
                try
                {
                    FTDICom.StartSearchingWiji(false, false);
                    for (int i = 0; i < 300 && !FTDICom.HasFinishedSearchingWiji(); i++)
                        Thread.Sleep(100);
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface.ToString() == "FTDI CFGFT01");
                    var state = (DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full);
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

        private static void reload(WijiCom com, IJIDevice device)
        {
            var files = (MemoryFile[])com.runExtendedAction(device.getDeviceId(), V3GetConfig.instance);
            device.setLoadedParams(files, true, true, true);
        }

        [Fact]
        public void ReloadReadsTheLoggersParameters()
        {
            withLogger((logger, com, device) =>
            {
                File.WriteAllText(Path.Combine(logger.Root, "conf"), "period=30\npin=1234\napn=m2m\nserver=ftp.example.invalid\nsms=1\nroaming=1\noffset=2.5\nmode=2\ntz=Europe/London\nreport=120\n");
                reload(com, device);
                ITemplatedParams p = device.getCurrentParams().getTemplatedParams();
                Assert.Equal(30d, p.getValue("box.period", false));
                Assert.Equal(2.5, p.getValue("box.offset", false));
                Assert.Equal("Europe/London", p.getValue("box.tz", false));
            });
        }
        /// <summary>As the device page's CHANGED message does (CDeviceWeb.doChange).</summary>
        private static void change(IJIDevice device, string name, string value)
        {
            ITemplatedParams p = device.getCurrentParams().getTemplatedParams();
            p.getParamsHolder().beginTRansaction(default(TransactionOrigin));
            p.setValue(name, value, true);
            p.getParamsHolder().commitTransaction();
        }

        [Fact]
        public void EditedParametersAreSentAndReadBackAndAValueOutsideItsLimitsIsNotTaken()
        {
            withLogger((logger, com, device) =>
            {
                reload(com, device);
                change(device, "box.period", "45");
                change(device, "box.tz", "Europe/London");
                // The field's rule keeps a value in its limits (-100..100 mm): 250 is not taken.
                change(device, "box.offset", "250");
                Assert.Equal(100d, device.getCurrentParams().getTemplatedParams().getValue("box.offset", false));

                // #SAVE: the changed files go to the logger.
                BaseSendFile send = CommunicationServices.getInstance().GetAction_SetWijiBoxParams(false, device);
                Assert.Contains("/conf", send.getFileNames());
                com.runExtendedAction(device.getDeviceId(), send);
                string conf = File.ReadAllText(Path.Combine(logger.Root, "conf"));
                Assert.Contains("period=45\n", conf);
                Assert.Contains("tz=Europe/London\n", conf);
                Assert.Contains("offset=100\n", conf);

                reload(com, device);
                Assert.Equal(45d, device.getCurrentParams().getTemplatedParams().getValue("box.period", false));
            });
        }
    }
}
