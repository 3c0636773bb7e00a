using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using com.zalrenex;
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
    /// The logger jobs of the Actions menu, the device bar, the diagnostics window, the device
    /// password and the asynchronous measures, each built as its handler builds it and run on the
    /// line to a logger (the stand-in, started here) found by the program's device search.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class LoggerCommandsTests
    {
        public LoggerCommandsTests()
        {
            TestHost.UseTestFolder();
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
        }

        private static void withLogger(Action<LoggerHost, WijiCom> job, params string[] args)
        {
            using (LoggerHost logger = LoggerHost.Start(new[] { "--port", "0" }.Concat(args).ToArray()))
            {
                try
                {
                    job(logger, search(logger));
                }
                finally
                {
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                }
            }
        }

        private static WijiCom search(LoggerHost logger)
        {
            Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "TESTFT18=" + logger.Port);
            // A search still winding down (cancelled by an earlier test) would swallow this one.
            TestHost.SearchLines();
            return WijiManager.Instance.getCommunications().SingleOrDefault(c => c.CommunicationInterface?.ToString() == "FTDI TESTFT18" && c.GetCurrentAccessPointState() != null);
        }

        private static CommunicationServices Services => CommunicationServices.getInstance();

        [Fact]
        public void SetDateSetsTheLoggerClock()
        {
            withLogger((logger, com) =>
            {
                logger.Device.Execute("setdate 01/01/2000 00:00:00", new Output(), null);
                Assert.Equal(true, com.runExtendedAction(logger.Serial, Services.GetAction_SetDate()));
                Assert.True(Math.Abs((logger.Device.Date - DateTime.Now).TotalSeconds) < 60);
            });
        }

        [Fact]
        public void AnActionWhoseSensorNameIsRefusedEndsItsRun()
        {
            withLogger((logger, com) =>
            {
                var action = (ExtendedAction)com.getAction(Services.GetAction_SetDate());
                Assert.ThrowsAny<Exception>(() => com.runExtendedAction("", action));
                Assert.False(action.IsRunning);
            });
        }

        [Fact]
        public void StopAndStartRecording()
        {
            withLogger((logger, com) =>
            {
                logger.Device.Execute("rec on", new Output(), null);
                com.runExtendedAction(logger.Serial, Services.GetAction_Rec(false, logger.Serial));
                Assert.False(logger.Device.Recording);
                com.runExtendedAction(logger.Serial, Services.GetAction_Rec(true, logger.Serial));
                Assert.True(logger.Device.Recording);
            });
        }

        [Fact]
        public void QuickReinitAndResetSensorEraseTheMeasures()
        {
            withLogger((logger, com) =>
            {
                string data = Path.Combine(logger.Root, "DATA");
                Assert.NotEmpty(Directory.GetFiles(data));
                com.runExtendedAction(logger.Serial, Services.GetAction_Reinit(logger.Serial));
                Assert.Empty(Directory.GetFiles(data));
                Assert.False(logger.Device.CronStopped || logger.Device.ProcessesSuspended || logger.Device.ScannerStopped);

                File.WriteAllText(Path.Combine(data, "m_0009.bin"), "x");
                logger.Device.Execute("rec on", new Output(), null);
                // Actions > reset sensor: recording stopped, then the quick format.
                com.runExtendedAction(logger.Serial, Services.GetAction_Format(true, logger.Serial, true));
                Assert.False(logger.Device.Recording);
                Assert.Empty(Directory.GetFiles(data));
            });
        }

        [Fact]
        public void RestoreReadWriteClearsTheVoltageLimits()
        {
            withLogger((logger, com) =>
            {
                com.runExtendedAction(logger.Serial, Services.GetAction_RestoreReadWrite(false));
                Assert.Equal("0", logger.Device.Setting("VMIN"));
                Assert.Equal("0", logger.Device.Setting("SAFEMODE"));
            });
        }

        [Fact]
        public void DiagnosticsSendCommandGivesEachReplyAndAnEmptyOneForNothing()
        {
            withLogger((logger, com) =>
            {
                // Options > Diagnostics > send command, as CSensorTroubleShoot.Launch builds it.
                var results = (string[])com.runExtendedAction(logger.Serial, new SendCommands("timer 600\nrec on", true, -1, 300000, 0));
                Assert.Equal(2, results.Length);
                Assert.Contains("Timer: 600", results[0]);
                Assert.True(logger.Device.Recording);
                Assert.Empty((string[])com.runExtendedAction(logger.Serial, new SendCommands("", true, -1, 300000, 0)));
            });
        }

        [Fact]
        public void DevicePasswordIsAskedCheckedRememberedAndChanged()
        {
            var asked = new List<RequestType>();
            string[] answers = { "wrong", "secret" };
            EventHandler<PasswordRequestEventArgs> dialog = (s, e) =>
            {
                e.Password = answers[Math.Min(asked.Count, answers.Length - 1)];
                e.RememberPassword = true;
                asked.Add(e.Type);
            };
            DevicePasswordManager.PasswordRequested += dialog;
            DevicePasswordManager.SetAllowPasswordSaving(true);
            try
            {
                withLogger((logger, com) =>
                {
                    Assert.NotNull(com);
                    Assert.Equal("Invite,Retry", string.Join(",", asked));
                    Assert.True(DevicePasswordManager.IsRemembered(logger.Serial));

                    foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                        c.Dispose();
                    // a search of its own disposes the lines found before, so the line found is kept
                    WijiCom again = search(logger);
                    Assert.NotNull(again);
                    Assert.Equal(2, asked.Count);

                    Assert.Equal(PasswordAction.PasswordActionResult.SUCCESS,
                        again.runExtendedAction(logger.Serial, new PasswordAction(PasswordAction.PasswordOperation.Change, "s3cond")));
                    Assert.Equal("s3cond", logger.Device.Password);
                }, "--password", "secret");
            }
            finally
            {
                DevicePasswordManager.PasswordRequested -= dialog;
                DevicePasswordManager.SetAllowPasswordSaving(false);
                DevicePasswordManager.RemovePassword("IJA0102-00012345");
            }
        }

        [Fact]
        public void MeasuresTheSensorsSendAppearAsUnsolicitedData()
        {
            withLogger((logger, com) =>
            {
                var received = new List<BaseSensorUnsolicitedDataEvent>();
                com.SensorUnsolicitedData += (s, e) => { lock (received) received.Add(e); };
                for (int i = 0; i < 150 && received.Count < 2; i++)
                    Thread.Sleep(100);
                lock (received)
                {
                    Assert.Equal(new[] { "IJT3020-00000101", "IJT3020-00000102" }, received.Select(e => e.SensorName).OrderBy(n => n).Take(2));
                    IMeasurement m = received[0].DataInterpreted;
                    Assert.Equal(2, m.getDataTypes().Length);
                    Assert.InRange(Convert.ToDouble(m.getValueAsObject(1)), 1000, 1030);
                }
            }, "--sensors", "IJT3020-00000101,IJT3020-00000102");
        }

        [Fact]
        public void Activate4DigitalInputsRestartsTheLoggerWithTheInputsMask()
        {
            withLogger((logger, com) =>
            {
                com.runExtendedAction(logger.Serial, Services.GetAction_Activate4DI());
                Assert.Equal("0x3CEB37", logger.Device.BoardMask);
                Assert.DoesNotContain("Mask", File.ReadAllText(Path.Combine(logger.Root, "system", "list.ini")));
            });
        }

        [Fact]
        public void DiagnosticsLogOfTheLineIsWrittenToItsFileUpToTheLastEntry()
        {
            string dir = Path.GetFullPath("LogData");
            ComLogger.logEnabled = true; // the diagnostics window's LogComPort box
            try
            {
                withLogger((logger, com) =>
                {
                    com.runExtendedAction(logger.Serial, new SendCommands("timer 600", true, -1, 300000, 0));
                    ComLogger.log("FTDI TESTFT18", "last entry");
                    ComLogger.doWriteLog();
                    Assert.True(ComLogger.logEnabled);
                    string file = Directory.GetFiles(dir, "wijiFTDI_TESTFT18.log*").Single();
                    using (var r = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                        Assert.Contains("last entry", r.ReadToEnd());
                });
            }
            finally
            {
                ComLogger.logEnabled = false;
                ComLogger.endLog();
                Directory.Delete(dir, true);
            }
        }
    }
}
