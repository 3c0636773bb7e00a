using System;
using System.IO;
using System.Linq;
using System.Threading;
using com.zalrenex;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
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
    /// The edit toggle's .iau reopened from the device list, against the logger stand-in.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class DeviceListIauTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "avelour-cfg2-" + Guid.NewGuid().ToString("N"));

        public DeviceListIauTests()
        {
            TestHost.UseTestFolder();
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
            com.zalrenex.units.UnitHelper.DefaultTimezoneProvider = Settings.Instance;
            DeviceUtilities.setSavedSensorsDataPath(Path.Combine(_dir, "SavedSensors"));
        }

        public void Dispose()
        {
            DeviceUtilities.setSavedSensorsDataPath(null);
            try { Directory.Delete(_dir, true); } catch { }
        }

        /// <summary>
        /// Edit toggle (editToggleMenuItem_Click) on a saved configuration, its .iau saved beside
        /// it in the device's folder: the device list's refresh lists it among the device's
        /// configurations and its double-click (SavedList.showSavedConfig) shows the edited values.
        /// </summary>
        [Fact]
        public void AnIauSavedInTheDeviceFolderIsListedAndReopensWithTheEditedValues()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--serial", "IJA0102-00012345"))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "CFG2FT=" + logger.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI CFG2FT");
                    var device = new IJIDevice(logger.Serial);
                    device.getDeviceState().fromWijilibState(((DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full)).InnerState);
                    device.setLoadedParams((MemoryFile[])com.runExtendedAction(logger.Serial, V3GetConfig.instance), true, true, true);
                    // as the connection saves it, then edited (the device page's CHANGED)
                    ConfigFileInfo saved = SavedFilesManager.DEFAULT.saveConfig(device, null);
                    ITemplatedParams p = device.getCurrentParams().getTemplatedParams();
                    p.getParamsHolder().beginTRansaction(default(TransactionOrigin));
                    p.setValue("Box.period", "40", true);
                    p.getParamsHolder().commitTransaction();

                    string iau = Path.Combine(Path.GetDirectoryName(saved.getFilePath()), device.getDeviceId() + DateTime.Now.ToString(" yyyy-MM-dd HHmmss") + ".iau");
                    DeviceUtilities.WriteDevice(device, iau);

                    ConfigFileInfo listed = SavedFilesManager.DEFAULT.getDevicesBySn(false)[logger.Serial].getConfigurations().Single(c => c.getFilePath() == iau);
                    IJIDevice reopened = DeviceUtilities.ReadDevice(listed.getDeviceSn(), listed.getFilePath(), null, false, true);
                    Assert.Equal(40d, reopened.getCurrentParams().getTemplatedParams().getValue("Box.period", false));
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
