using System;
using System.IO;
using System.Linq;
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
        /// Connects as the device search does, reads the state of each logger into a device model
        /// (as CDevice does once GetSensorState has finished), then runs the test.
        /// </summary>
        private static void withLoggers(string[] serials, Action<LoggerHost[], WijiCom[], IJIDevice[]> job)
        {
            LoggerHost[] loggers = serials.Select(sn => LoggerHost.Start("--port", "0", "--serial", sn)).ToArray();
            Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", string.Join(",", loggers.Select((l, i) => "CFGFT0" + i + "=" + l.Port)));
            try
            {
                TestHost.SearchLines();
                WijiCom[] coms = loggers.Select((l, i) => WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI CFGFT0" + i)).ToArray();
                IJIDevice[] devices = loggers.Select((l, i) =>
                {
                    var state = (DeviceState)coms[i].runExtendedAction(l.Serial, GetSensorState.full);
                    var device = new IJIDevice(l.Serial);
                    device.getDeviceState().fromWijilibState(state.InnerState);
                    return device;
                }).ToArray();
                job(loggers, coms, devices);
            }
            finally
            {
                foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                    c.Dispose();
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                foreach (LoggerHost l in loggers)
                    l.Dispose();
            }
        }

        internal static void withLogger(Action<LoggerHost, WijiCom, IJIDevice> job)
        {
            withLoggers(new[] { "IJA0102-00012345" }, (l, c, d) => job(l[0], c[0], d[0]));
        }

        internal static void reload(WijiCom com, IJIDevice device)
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
                Assert.Equal(30d, p.getValue("Box.period", false));
                Assert.Equal(2.5, p.getValue("Box.offset", false));
                Assert.Equal("Europe/London", p.getValue("Box.tz", false));
            });
        }

        /// <summary>
        /// CBridgeBox.setViewParams replacing the parameters with text that is not JSON: the error
        /// reaches the caller and the configuration read stays.
        /// </summary>
        [Fact]
        public void ParametersReplacedByTextThatIsNotJsonStay()
        {
            withLogger((logger, com, device) =>
            {
                reload(com, device);
                Assert.ThrowsAny<Newtonsoft.Json.JsonException>(() => new CBridgeBox(device).setViewParams("{\"Box.period\": ", true));
                Assert.Equal(15d, device.getCurrentParams().getTemplatedParams().getValue("Box.period", false));
            });
        }

        /// <summary>
        /// The files of /system/conf, which the read lists by checksum, reach the parameters; the
        /// icon read with them is the box's: interpreted, and a Save does not delete it.
        /// </summary>
        [Fact]
        public void ReloadReadsTheFilesOfSystemConfAndKeepsTheIcon()
        {
            withLogger((logger, com, device) =>
            {
                File.WriteAllText(Path.Combine(logger.Root, "system", "conf", "gsm.sh"), "period=45\r\npin=\r\napn=my.apn\r\n");
                int logged = TemplateReadingInfo.LIST.Count;
                reload(com, device);
                ITemplatedParams p = device.getCurrentParams().getTemplatedParams();
                Assert.Equal(45d, p.getValue("GsmBox.period", false));
                Assert.Equal("my.apn", p.getValue("GsmBox.apn", false));
                // the data window's red "can't be loaded: Files not interpreted" message
                Assert.DoesNotContain(TemplateReadingInfo.LIST.Skip(logged), i => i.Level == System.Diagnostics.TraceLevel.Error);
                Assert.DoesNotContain(device.changedFiles(), f => f.getAbsoluteName() == "/sys/icon.b16");
            });
        }
        /// <summary>As the device page's CHANGED message does (CDeviceWeb.doChange).</summary>
        internal static void change(IJIDevice device, string name, string value)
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
                change(device, "Box.period", "45");
                change(device, "Box.tz", "Europe/London");
                // The field's rule keeps a value in its limits (-100..100 mm): 250 is not taken.
                change(device, "Box.offset", "250");
                Assert.Equal(100d, device.getCurrentParams().getTemplatedParams().getValue("Box.offset", false));

                // #SAVE: the changed files go to the logger.
                BaseSendFile send = CommunicationServices.getInstance().GetAction_SetWijiBoxParams(false, device);
                Assert.Contains("/conf", send.getFileNames());
                com.runExtendedAction(device.getDeviceId(), send);
                string conf = File.ReadAllText(Path.Combine(logger.Root, "conf"));
                Assert.Contains("period=45\n", conf);
                Assert.Contains("tz=Europe/London\n", conf);
                Assert.Contains("offset=100\n", conf);

                reload(com, device);
                Assert.Equal(45d, device.getCurrentParams().getTemplatedParams().getValue("Box.period", false));
            });
        }
        /// <summary>
        /// Edit > save the current configuration as a user template (the zip of the device files
        /// that makeTemplateButton_Click writes), then apply it (configButton_Click:
        /// CDevice.ConfigureWithDefaultParameters) after the parameters were changed again.
        /// </summary>
        [Fact]
        public void ASavedUserTemplateAppliedGivesBackItsParameters()
        {
            withLogger((logger, com, device) =>
            {
                reload(com, device);
                change(device, "Box.period", "50");
                string folder = Path.Combine(LocalDirectory.getApplicationDataPath(), "userTemplates");
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, device.getDeviceState().getSensorIdString() + "+#test.ijcz");
                using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(path)))
                {
                    zip.UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.Off;
                    foreach (MemoryFile f in device.getCurrentParams().toFiles().Where(f => f.getContent() != null && f.getContent().Length > 0))
                    {
                        zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry.CleanName(f.getAbsoluteName())) { Size = f.getContent().Length });
                        zip.Write(f.getContent(), 0, f.getContent().Length);
                    }
                }
                change(device, "Box.period", "20");

                new CDeviceWeb(device).ConfigureWithDefaultParameters(path);
                File.Delete(path);
                Assert.Equal(50d, device.getCurrentParams().getTemplatedParams().getValue("Box.period", false));
            });
        }

        /// <summary>
        /// Edit toggle: leaving edit mode with changed parameters saves the device to an .iau
        /// (editToggleMenuItem_Click: DeviceUtilities.WriteDevice); read back as loaded, it holds
        /// the configuration read from the logger.
        /// </summary>
        [Fact]
        public void LeavingEditModeWithChangesSavesTheDeviceToAnIau()
        {
            withLogger((logger, com, device) =>
            {
                reload(com, device);
                change(device, "Box.period", "40");
                Assert.True(device.hasParametersChanged());
                string path = Path.Combine(Path.GetTempPath(), device.getDeviceId() + DateTime.Now.ToString(" yyyy-MM-dd HHmmss") + ".iau");
                DeviceUtilities.WriteDevice(device, path);
                IJIDevice read = DeviceUtilities.ReadDevice(device.getDeviceId(), path, null, true);
                File.Delete(path);
                Assert.Equal("internet.m2m", read.getLoadedParams().getTemplatedParams().getValue("Box.apn", false));
            });
        }
        /// <summary>
        /// Edit > send this configuration to another logger (copyConfigButton_Click), then #SAVE on
        /// that logger: it stores the first logger's parameters.
        /// </summary>
        [Fact]
        public void AConfigurationCopiedToAnotherLoggerIsSentToIt()
        {
            withLoggers(new[] { "IJA0102-00012345", "IJA0102-00054321" }, (loggers, coms, devices) =>
            {
                reload(coms[0], devices[0]);
                reload(coms[1], devices[1]);
                change(devices[0], "Box.period", "33");
                change(devices[0], "Box.apn", "other.apn");

                devices[1].getCurrentParams().clearConfiguration(false);
                devices[1].getCurrentParams().fromFiles(new System.Collections.Generic.List<MemoryFile>(), devices[0].getCurrentParams(), false);
                coms[1].runExtendedAction(devices[1].getDeviceId(), CommunicationServices.getInstance().GetAction_SetWijiBoxParams(false, devices[1]));

                string conf = File.ReadAllText(Path.Combine(loggers[1].Root, "conf"));
                Assert.Contains("period=33\n", conf);
                Assert.Contains("apn=other.apn\n", conf);
            });
        }
        /// <summary>Export the configuration to zip (OnSaveFileClick): the device files, edited values included.</summary>
        [Fact]
        public void TheExportedConfigurationZipHoldsTheEditedParameters()
        {
            withLogger((logger, com, device) =>
            {
                reload(com, device);
                change(device, "Box.period", "36");
                string path = Path.Combine(Path.GetTempPath(), string.Format("cfg_{0}-{1:yyyyMMddHHmmss}.zip", device.getDeviceId(), DateTime.Now));
                MemoryFile[] files = global::com.zalrenex.Encryption.CryptoUtilities.GetFilesToWrite(((IDeviceParams)device.getCurrentParams()).toFiles(), device, false);
                DeviceUtilities.writeZipContent(path, files);
                MemoryFile conf = DeviceUtilities.getZipContent(path).Single(f => f.getAbsoluteName() == "/conf");
                File.Delete(path);
                Assert.Contains("period=36\n", System.Text.Encoding.ASCII.GetString(conf.getContent()));
            });
        }
        /// <summary>
        /// Edit toggle: the .iau written on leaving edit mode, reopened from the saved list
        /// (Element: SavedList.showSavedConfig, not as loaded), gives back the edited values.
        /// </summary>
        [Fact]
        public void AnIauSavedOnLeavingEditModeReopensWithTheEditedValues()
        {
            withLogger((logger, com, device) =>
            {
                reload(com, device);
                change(device, "Box.period", "40");
                string path = Path.Combine(Path.GetTempPath(), device.getDeviceId() + DateTime.Now.ToString(" yyyy-MM-dd HHmmss") + ".iau");
                DeviceUtilities.WriteDevice(device, path);
                IJIDevice read = DeviceUtilities.ReadDevice(device.getDeviceId(), path, null, false, true);
                File.Delete(path);
                Assert.Equal(40d, read.getCurrentParams().getTemplatedParams().getValue("Box.period", false));
            });
        }
    }
}
