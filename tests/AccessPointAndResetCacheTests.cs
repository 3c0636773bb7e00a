using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
    /// A logger reached through an access point (File > connect to a
    /// sensor), run as CommunicationServices.LoadDevice runs it on the chosen sensor; the reset of
    /// the cache on the crontabs of the configuration read at connection.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class AccessPointAndResetCacheTests
    {
        public AccessPointAndResetCacheTests()
        {
            TestHost.UseTestFolder();
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
            com.zalrenex.units.UnitHelper.DefaultTimezoneProvider = Settings.Instance;
        }

        [Fact]
        public void SensorThroughTheAccessPointIsLoadedAndGivesItsMeasures()
        {
            const string sensor = "IJA0102-00012346", level = "IJM0112-00012347";
            using (LoggerHost ap = LoggerHost.Start("--port", "0", "--ap", "IJT2000-00000017", "--sensors", "IJA0102-00012345," + sensor + "," + level))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "JOBS4FT1=" + ap.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI JOBS4FT1");
                    // the sensor choice lists the loggers the access point hears
                    for (int i = 0; i < 150 && !(com.GetConnectedSensors().Contains(sensor) && com.GetConnectedSensors().Contains(level)); i++)
                        Thread.Sleep(100);
                    Assert.Contains(sensor, com.GetConnectedSensors());
                    var state = (DeviceState)com.runExtendedAction(sensor, CommunicationServices.getInstance().GetAction_ReadState());
                    Assert.Equal(sensor, state.SerialNumber);
                    var device = new IJIDevice(sensor);
                    device.getDeviceState().fromWijilibState(state.InnerState);
                    var files = (MemoryFile[])com.runExtendedAction(sensor, CommunicationServices.getInstance().GetAction_RetrieveDataFiles(device, true, false, true));
                    string data = Path.Combine(ap.Root + "-" + sensor, "DATA");
                    // m_0003.bin is large enough to come by YModem
                    Assert.Equal(new[] { "m_0001.bin", "m_0002.bin", "m_0003.bin" }, files.Select(f => f.getFileNameOnly()).OrderBy(n => n));
                    foreach (MemoryFile f in files)
                        Assert.Equal(File.ReadAllBytes(Path.Combine(data, f.getFileNameOnly())), f.getContent());
                    // a level sensor's state, which has no board table, is read too
                    var levelState = (DeviceState)com.runExtendedAction(level, CommunicationServices.getInstance().GetAction_ReadState());
                    Assert.False(((LevelSensorState)levelState.InnerState).IsRecording);
                    // its page's Start, with the progress shown as the program shows it, starts it
                    Device levelLogger = ((List<Device>)typeof(Device).GetField("_linked", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ap.Device)).Single(d => d.Serial == level);
                    com.UseProgress = true;
                    com.runExtendedAction(level, CommunicationServices.getInstance().GetAction_Rec(true, level));
                    Assert.True(levelLogger.Recording);

                    // a level sensor that stays silent once linked (busy): the connect gives up
                    // after its attempts instead of breaking on the missing answer
                    lock (typeof(Device).GetField("_lock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(levelLogger))
                        Assert.False(com.connectToSensor(level, 3000));
                }
                finally
                {
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                }
            }
        }

        [Fact]
        public void ResetCacheSetsTheCronsOfTheConfigurationRead()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0"))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "JOBS4FT2=" + logger.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI JOBS4FT2");
                    var state = (DeviceState)com.runExtendedAction(logger.Serial, CommunicationServices.getInstance().GetAction_ReadState());
                    var device = new IJIDevice(logger.Serial);
                    device.getDeviceState().fromWijilibState(state.InnerState);
                    // the configuration as the connection reads it (LoadDevice)
                    device.setLoadedParams((MemoryFile[])com.runExtendedAction(logger.Serial, CommunicationServices.getInstance().GetAction_GetWijiBoxParams(true)), true, true, true);
                    // Actions > reset the cache takes the crontab numbers of its files: the GSM
                    // box's measure cron runs, its report cron (the aux one) is off
                    string[] names = device.getLoadedParams().toFiles().Select(f => f.getAbsoluteName()).ToArray();
                    Assert.Contains("/system/crontab0", names);
                    Assert.Contains("/system/_crontab1", names);
                    Assert.Equal(true, com.runExtendedAction(logger.Serial, new InitVar(new[] { 0 }, new[] { 1 })));
                    Assert.Equal("1", logger.Device.Env("CRON0"));
                    Assert.Equal("0", logger.Device.Env("CRON1"));
                }
                finally
                {
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                }
            }
        }

        [Fact]
        public void SensorChoiceShowsWhenTheSensorWasLastHeard()
        {
            const string sensor = "IJA0102-00012346";
            using (LoggerHost ap = LoggerHost.Start("--port", "0", "--ap", "IJT2000-00000017", "--sensors", sensor))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "JOBS4FT3=" + ap.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI JOBS4FT3");
                    // CSensorChoice lists each sensor with its LastSeen; this one sends every 5 s
                    ISensorLinkInfo sli = null;
                    for (int i = 0; i < 150 && (sli == null || sli.LastSeenInt == 0 || Environment.TickCount - sli.LastSeenInt < 1500); i++)
                    {
                        Thread.Sleep(100);
                        sli = com.GetSensorLinkInfos().FirstOrDefault(s => s.SensorName == sensor);
                    }
                    Assert.InRange((DateTime.Now - sli.LastSeen).TotalMilliseconds, 1400, 4000);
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
