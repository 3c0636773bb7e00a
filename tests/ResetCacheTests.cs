using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using com.zalrenex.welrilio.view;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.comport;
using com.zalrenex.wijilib.config;
using Logger;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// Actions > reset the cache: the cron variables it sets.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class ResetCacheTests
    {
        public ResetCacheTests()
        {
            TestHost.UseTestFolder();
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
        }

        [Fact]
        public void ResetCacheSetsTheCronVariables()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0"))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "JOBS3FT1=" + logger.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI JOBS3FT1");
                    // Actions > reset the cache with /system/crontab0 and /system/_crontab1 in the
                    // configuration: the first runs, the second is switched off
                    Assert.Equal(true, com.runExtendedAction(logger.Serial, new InitVar(new[] { 0 }, new[] { 1 })));
                    Assert.Equal("1", logger.Device.Env("CRON0"));
                    Assert.Equal("0", logger.Device.Env("CRON1"));
                    // more crontabs than the logger runs: refused
                    Assert.ThrowsAny<Exception>(() => com.runExtendedAction(logger.Serial, new InitVar(new[] { Device.HardwareCrons }, new int[0])));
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
