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
using Logger;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The calibration's echo filter (CCalibrate.saveParams) reaching the logger as the level
    /// sensor's echo filter file, and read back with the configuration.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class CalibrationEchoFilterTests
    {
        public CalibrationEchoFilterTests()
        {
            TestHost.UseTestFolder();
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
            com.zalrenex.units.UnitHelper.DefaultTimezoneProvider = Settings.Instance;
            com.zalrenex.units.UnitHelper.DefaultUnitsProvider = Settings.Instance;
        }

        [Fact]
        public void TheEchoFilterIsWrittenToTheLoggersEchoFileAndReadBack()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--board", "0011/01"))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "CALFT03=" + logger.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI CALFT03");
                    var state = (DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full);
                    var device = new IJIDevice(logger.Serial);
                    device.getDeviceState().fromWijilibState(state.InnerState);
                    device.setLoadedParams((MemoryFile[])com.runExtendedAction(logger.Serial, V3GetConfig.instance), true, true, true);
                    IUsCapabilities us = new USCapabilities(device, "LevelSensor");

                    // A filter of one point per sample, every byte value among them.
                    byte[] filter = Enumerable.Range(0, us.getNombrePoints()).Select(i => (byte)(i * 7)).ToArray();
                    us.setEchoFilter(filter);
                    com.runExtendedAction(logger.Serial, CommunicationServices.getInstance().LaunchWriteUsParamsAction(us, true, true));
                    Assert.Equal(filter, File.ReadAllBytes(Path.Combine(logger.Root, "system", "us.echo")));

                    // Read back: the configuration read gives /system/conf/us.sh; the echo file, outside the
                    // folders it reads, is read (GetFile) and handed to the device with it.
                    var again = new IJIDevice(logger.Serial);
                    again.getDeviceState().fromWijilibState(state.InnerState);
                    var files = ((MemoryFile[])com.runExtendedAction(logger.Serial, V3GetConfig.instance)).ToList();
                    files.AddRange((MemoryFile[])com.runExtendedAction(logger.Serial, CommunicationServices.getInstance().GetAction_ReadFiles(new[] { "/system/us.echo" })));
                    again.setLoadedParams(files, true, true, true);
                    Assert.Equal(filter, new USCapabilities(again, "LevelSensor").getEchoFilter());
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
