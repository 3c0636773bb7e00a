using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using com.zalrenex.binary;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.remote;
using com.zalrenex.welrilio.view;
using com.zalrenex.welrilio.view.RemoteConnection;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.comport;
using com.zalrenex.wijilib.config;
using FluentFTP;
using Logger;
using Newtonsoft.Json.Linq;
using WebSockets.Server;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The remote jobs against an FTP server of their own: Debian's pyftpdlib (python3-pyftpdlib,
    /// installed by .ci/run) on a free loopback port, serving a temporary folder. The settings point
    /// the program at it, as the configuration dialog would.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class RemoteJobsTests : IDisposable
    {
        private const string SN = "IJT3020-0000000A";
        private readonly string _root = Path.Combine(Path.GetTempPath(), "avelour-ftp-" + Guid.NewGuid().ToString("N"));
        private readonly Process _server;
        private readonly int _port;

        public RemoteJobsTests()
        {
            TestHost.UseTestFolder();
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
            com.zalrenex.units.UnitHelper.DefaultTimezoneProvider = Settings.Instance;
            Directory.CreateDirectory(Path.Combine(_root, "avelour"));
            // The server takes a free port itself and names it once it listens (a port taken free
            // beforehand may be taken again by then); its log is drained by a thread of its own.
            _server = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p 0 -w -d {_root} -u dev -P secret")
            {
                UseShellExecute = false, RedirectStandardError = true
            });
            Match started = Match.Empty;
            for (string line; !started.Success && (line = _server.StandardError.ReadLine()) != null;)
                started = Regex.Match(line, @">>> starting FTP server on 127\.0\.0\.1:(\d+),");
            Assert.True(started.Success, "pyftpdlib did not start");
            _port = int.Parse(started.Groups[1].Value);
            new Thread(() => { while (_server.StandardError.ReadLine() != null) { } }) { IsBackground = true }.Start();
            Settings.Instance.RemoteConfigType = "FTP";
            Settings.Instance.FtpServer = "127.0.0.1";
            Settings.Instance.FtpPort = _port;
            Settings.Instance.FtpUser = "dev";
            Settings.Instance.SetAndEncryptFtpPassword("secret");
            Settings.Instance.FtpDirectory = "avelour";
            Settings.Instance.FTPPassive = true;
            Settings.Instance.FTPAllowListWildcards = true;
            Settings.Instance.FTPTested = false;
            FTPService.Instance.updateFTPConnectionInfo();
        }

        public void Dispose()
        {
            _server.Kill();
            _server.WaitForExit();
            try { Directory.Delete(_root, true); } catch { }
        }

        private string onServer(params string[] path)
        {
            return Path.Combine(new[] { _root, "avelour" }.Concat(path).ToArray());
        }

        /// <summary>
        /// The configuration zip a logger leaves on the server, as the program's script has it made
        /// (zip add -o --root=/ /DATA/m_cfg.zip /SYSTEM/* /info /_nfo /sys.ijsz /epmf.ijsz).
        /// </summary>
        private void zipAsTheLoggerDoes(LoggerHost logger, string name)
        {
            Directory.CreateDirectory(onServer(logger.Serial, "DATA"));
            string[] files = Directory.GetFiles(Path.Combine(logger.Root, "system"), "*", SearchOption.AllDirectories)
                .Concat(new[] { "info", "_nfo", "sys.ijsz", "epmf.ijsz" }.Select(f => Path.Combine(logger.Root, f)).Where(File.Exists)).ToArray();
            using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(onServer(logger.Serial, "DATA", name))))
                foreach (string f in files)
                {
                    zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(f.Substring(logger.Root.Length + 1)));
                    byte[] content = File.ReadAllBytes(f);
                    zip.Write(content, 0, content.Length);
                }
        }

        [Fact]
        public void TheFtpDiagnosticReadsTheDeviceOfTheLastConfigurationTheLoggerZipped()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0"))
            {
                zipAsTheLoggerDoes(logger, "m_cfg_261214120000.zip");

                // the device list's FTP diagnostics (FTPConfigController.LaunchFTPWindow)
                FTPConfigController diagnostics = new FTPConfigController(logger.Serial);
                Assert.True(diagnostics.doFTPRetrieval());

                IJIDevice read = diagnostics.getFtpLastConfigObject();
                Assert.NotNull(read);
                Assert.Equal(logger.Serial, read.getDeviceId());
                Assert.True(read.HasModem());
            }
        }

        /// <summary>
        /// The FTP diagnostics window's "View the last logs" when the device's LOG folder on the
        /// server holds no log any more: the window leaves its loading state (Try again usable).
        /// </summary>
        [Fact]
        public void TheLastLogsOfADeviceWithoutLogsLeaveTheFtpWindowReady()
        {
            Directory.CreateDirectory(onServer(SN, "LOG"));
            using (var window = new com.zalrenex.welrilio.view.Forms.VFTPConfig())
            {
                window.setController(new FTPConfigController(SN));
                // as the menu item: loading shown, then the logs read (on its own thread there)
                window.updateConnectingInfos(null, null, true);
                window.startViewLogs();
                var retry = (System.Windows.Forms.Button)typeof(com.zalrenex.welrilio.view.Forms.VFTPConfig)
                    .GetField("_btnRetry", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window);
                Assert.True(retry.Enabled);
            }
        }

        /// <summary>
        /// The FTP window's information list rebuilt (Try again, a serial typed): the entries it
        /// replaces are disposed, so their windows and GDI objects do not pile up.
        /// </summary>
        [Fact]
        public void TheFtpWindowDisposesTheInformationsItReplaces()
        {
            var controller = new FTPConfigController(SN);
            controller.addErrorFtp(0, "found");
            using (var window = new com.zalrenex.welrilio.view.Forms.VFTPConfig())
            {
                window.setController(controller);
                var list = (System.Windows.Forms.Panel)typeof(com.zalrenex.welrilio.view.Forms.VFTPConfig)
                    .GetField("_pnlInfoList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(window);
                var entry = Assert.Single(list.Controls.Cast<System.Windows.Forms.Control>());
                window.init();
                Assert.True(entry.IsDisposed);
                Assert.False(Assert.Single(list.Controls.Cast<System.Windows.Forms.Control>()).IsDisposed);
            }
        }

        /// <summary>
        /// A box whose last configuration is on the server, found by the device search on its line
        /// and read from its logger (state and configuration), as the device page has it.
        /// </summary>
        private IJIDevice boxReadFromItsLine(LoggerHost logger, string line)
        {
            zipAsTheLoggerDoes(logger, "m_cfg_261214120000.zip");
            Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", line + "=" + logger.Port);
            TestHost.SearchLines();
            WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI " + line);
            var state = (DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full);
            var device = new IJIDevice(logger.Serial);
            device.getDeviceState().fromWijilibState(state.InnerState);
            ConfigurationTests.reload(com, device);
            return device;
        }

        /// <summary>
        /// Actions > configure a device remotely on a box read from its logger, a value edited on its
        /// page: the remote configuration page sends it (cmd.sh and the zip it fetches) to the
        /// device's folder on the server.
        /// </summary>
        [Fact]
        public async Task AValueEditedOnABoxIsSentByTheRemoteConfigurationPage()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0"))
            {
                try
                {
                    IJIDevice device = boxReadFromItsLine(logger, "REMOTE01");
                    ConfigurationTests.change(device, "Box.period", "25");

                    RemoteConfigController controller = (RemoteConfigController)ControllerServices.getInstance().GetGenericPageController("_REMOTE_CONFIG_");
                    // as the menu handler on the UI thread: the controls it makes leave their synchronization
                    // context, which this thread has no message loop for
                    SynchronizationContext context = SynchronizationContext.Current;
                    controller.setDevice(new CDeviceWeb(device));
                    SynchronizationContext.SetSynchronizationContext(context);
                    using (WebServer server = WebPagesTests.startServer(out int port))
                    using (ClientWebSocket ws = await WebPagesTests.open(port, "remote-config?confId=_REMOTE_CONFIG_"))
                    {
                        // the page's state once the connection test, the device check and the dates are done
                        JObject page;
                        do page = await WebPagesTests.receive(ws, "REFRESHED");
                        while ((string)page["data"]["lastLogStatus"] == "unknown" || (string)page["data"]["lastLogStatus"] == "loading");
                        // the box has a modem and sends its data: no "The configuration sends no data"
                        JArray messages = (JArray)page["data"]["messages"];
                        Assert.DoesNotContain(messages, m => (string)m["type"] == "DeviceNoSend");
                        // the modem files differ from the last configuration's: the connection test's warning stays and holds the send
                        Assert.Contains(messages, m => (string)m["type"] == "ModemChange");
                        Assert.False((bool)page["data"]["canSend"]);

                        // the page's "Force the modem configuration"
                        await WebPagesTests.send(ws, new JObject { ["type"] = "ACTION", ["id"] = "send-config", ["ackId"] = "r1", ["confId"] = "_REMOTE_CONFIG_",
                            ["data"] = "{\"forceModem\":true}" });
                        JObject done = await WebPagesTests.receive(ws, "ACTION_DONE");
                        Assert.Equal("SUCCESS", (string)done["status"]["type"]);

                        await WebPagesTests.send(ws, new JObject { ["type"] = "ACTION", ["id"] = "close", ["ackId"] = "r2", ["confId"] = "_REMOTE_CONFIG_" });
                        Assert.Equal("r2", (string)(await WebPagesTests.receive(ws, "ACTION_DONE"))["ackId"]);
                    }
                    string zip = Directory.GetFiles(onServer(logger.Serial), "m*.zip").Single();
                    string hash = Path.GetFileNameWithoutExtension(zip).Substring(1);
                    Assert.Contains("ftp get avelour/$ID/m" + hash + ".zip", File.ReadAllText(onServer(logger.Serial, "cmd.sh")));
                    using (var z = new ICSharpCode.SharpZipLib.Zip.ZipFile(zip))
                    using (var conf = new StreamReader(z.GetInputStream(z.GetEntry("conf"))))
                        Assert.Contains("period=25\n", conf.ReadToEnd());
                }
                finally
                {
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                }
            }
        }

        /// <summary>
        /// The FTP configuration window's send with "test the configuration diff" checked, on a box
        /// read from its logger whose last configuration is on the server: cfg.sh takes the startup
        /// script from /system, so the zip must hold it there.
        /// </summary>
        [Fact]
        public void AConfigurationSentAsADiffHoldsTheStartupScriptWhereCfgShTakesIt()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0"))
            {
                try
                {
                    IJIDevice device = boxReadFromItsLine(logger, "REMOTE02");

                    FTPConfigController controller = new FTPConfigController(device);
                    Assert.True(controller.doFTPRetrieval());
                    Assert.NotNull(controller.getFtpLastConfigObject());
                    controller.setForceConfigDiff(true);
                    using (var z = new ICSharpCode.SharpZipLib.Zip.ZipFile(new MemoryStream(controller.createConfigZip())))
                    {
                        string[] names = z.Cast<ICSharpCode.SharpZipLib.Zip.ZipEntry>().Select(e => "/" + e.Name.TrimStart('/')).ToArray();
                        string cfgSh;
                        using (var r = new StreamReader(z.GetInputStream(z.GetEntry(names.Single(n => n.EndsWith("/cfg.sh")).Substring(1)))))
                            cfgSh = r.ReadToEnd();
                        Assert.Contains("mv /system/startup.first /system/startup.sh", cfgSh);
                        Assert.Contains("/system/startup.first", names, StringComparer.OrdinalIgnoreCase);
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

        [Fact]
        public void TheFtpDiagnosticFindsTheLastConfigurationAtThePortOfTheSettings()
        {
            Directory.CreateDirectory(onServer(SN, "DATA"));
            File.WriteAllText(onServer(SN, "DATA", "m_cfg_240101.zip"), "older");
            File.SetLastWriteTimeUtc(onServer(SN, "DATA", "m_cfg_240101.zip"), new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            File.WriteAllText(onServer(SN, "DATA", "m_cfg_240102.zip"), "newer");
            File.WriteAllText(onServer(SN, "DATA", "m_240102.bin"), "data");

            // as FTPConfigController does: a connection from the service, then the last configuration
            using (FtpClient c = FTPService.Instance.getConnection())
            {
                Assert.Equal(_port, c.Port);
                Assert.Equal(new[] { "m_cfg_240101.zip", "m_cfg_240102.zip" }, FTPService.Instance.getConfigs(c, SN).Select(f => f.Name).ToArray());
                Assert.Equal("newer", Encoding.ASCII.GetString(FTPService.Instance.getLastConfig(c, SN).getContent()));
            }
            // without a client of the caller's, the service opens its own
            Assert.Equal("newer", Encoding.ASCII.GetString(FTPService.Instance.getLastConfig(null, SN).getContent()));
            // the server answers 550 to a wildcard listing: the probe must not take that for support
            Assert.True(Settings.Instance.FTPTested);
            Assert.False(Settings.Instance.FTPAllowListWildcards);

            // the diagnostic's data of the last two days, without wildcards: each file of those days once, no other
            File.WriteAllText(onServer(SN, "DATA", "m_1_231231120000.bin"), "before");
            File.WriteAllText(onServer(SN, "DATA", "m_1_240101120000.bin"), "day 1");
            File.WriteAllText(onServer(SN, "DATA", "m_1_240102120000.bin"), "day 2");
            Assert.Equal(new[] { "m_1_240101120000.bin", "m_1_240102120000.bin" },
                FTPService.Instance.getDataFilesSince(null, SN, new DateTime(2024, 1, 2), 2).Select(f => f.Name).OrderBy(n => n).ToArray());
        }

        [Fact]
        public void AConfigurationSentByFtpLandsInADeviceFolderTheServerLacked()
        {
            using (IRemoteConnection connection = RemoteConnectionFactory.CreateProtocolWithGlobalSetting(SN))
            {
                Assert.True(connection.TestConnection());
                Assert.True(connection.SendConfiguration(new byte[] { 1, 2, 3 }, Encoding.ASCII.GetBytes("#cmd"), "m_A1B2.zip"));
                Assert.True(connection.SendFile(new byte[] { 7 }, "fw4update.bin", connection.GetFirmwarePath()));
            }
            Assert.Equal("#cmd", File.ReadAllText(onServer(SN, "cmd.sh")));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(onServer(SN, "m_A1B2.zip")));
            Assert.Equal(new byte[] { 7 }, File.ReadAllBytes(onServer(SN, "firmware", "fw4update.bin")));

            // a wrong password: refused, nothing made on the server
            Settings.Instance.SetAndEncryptFtpPassword("wrong");
            using (IRemoteConnection connection = RemoteConnectionFactory.CreateProtocolWithGlobalSetting("IJT3020-0000000B"))
            {
                Assert.False(connection.TestConnection());
                Assert.Throws<RemoteConnectionException>(() => connection.SendConfiguration(new byte[] { 1 }, new byte[] { 2 }, "m_C3D4.zip"));
            }
            Assert.False(Directory.Exists(onServer("IJT3020-0000000B")));
        }

        /// <summary>
        /// An FTPS server whose certificate errors the settings ignore: only the requests to that
        /// server skip the check (.NET hands the callback the FTP request, Mono the server's name);
        /// any other connection of the program keeps it, and so does a later connection that does not ignore them.
        /// </summary>
        [Fact]
        public void IgnoringTheFtpServerCertificateErrorsKeepsTheOtherConnectionsChecked()
        {
            var previous = ServicePointManager.ServerCertificateValidationCallback;
            try
            {
                using (new FTPRemoteConnection(new FTPSettings { DeviceId = SN, Server = "127.0.0.1", Port = _port, UseSSL = true, IgnoreCertErrors = true }))
                {
                    var check = ServicePointManager.ServerCertificateValidationCallback;
                    SslPolicyErrors untrusted = SslPolicyErrors.RemoteCertificateChainErrors;
                    Assert.True(check(WebRequest.Create($"ftp://127.0.0.1:{_port}/avelour/{SN}/cmd.sh"), null, null, untrusted));
                    Assert.True(check("127.0.0.1", null, null, untrusted));
                    Assert.False(check(WebRequest.Create("https://127.0.0.1:8443/api"), null, null, untrusted));
                    Assert.False(check(WebRequest.Create("ftp://ftp.example.org/"), null, null, untrusted));
                    Assert.True(check(WebRequest.Create("https://127.0.0.1:8443/api"), null, null, SslPolicyErrors.None));
                }
                // a later connection to that server that keeps the check gets the callback of before the first one back
                using (new FTPRemoteConnection(new FTPSettings { DeviceId = SN, Server = "127.0.0.1", Port = _port, UseSSL = true }))
                {
                    var check = ServicePointManager.ServerCertificateValidationCallback;
                    Assert.True(check == null || !check("127.0.0.1", null, null, SslPolicyErrors.RemoteCertificateChainErrors));
                }
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback = previous;
            }
        }

        [Fact]
        public void TheStatusOfASentConfigurationFollowsTheDeviceLogOnTheServer()
        {
            string history = Path.Combine(_root, "history.jsc");
            RemoteConfigHistory sent = new RemoteConfigHistory(history);
            sent.addSentConfig(SN, "FTP", "A1B2");
            Directory.CreateDirectory(onServer(SN, "LOG"));

            File.WriteAllText(onServer(SN, "LOG", RemoteConfigHistory.LOG_FILE_NAME), "240315 142530 zip extract /TMP/mA1B2.zip\n240315 142531 launch cfg.sh A1B2\n");
            sent.checkConfigStatusByProtocol(sent.getSentConfig(SN, "FTP"));
            Assert.Equal(ConfigUpdateStatus.Started, sent.getSentConfig(SN, "FTP").Status);

            File.AppendAllText(onServer(SN, "LOG", RemoteConfigHistory.LOG_FILE_NAME), "240315 142600 __update.sh ended A1B2\n");
            sent.checkConfigStatusByProtocol(sent.getSentConfig(SN, "FTP"));
            Assert.Equal(ConfigUpdateStatus.Completed, new RemoteConfigHistory(history).getSentConfig(SN, "FTP").Status);
        }

        [Fact]
        public void TheFirmwareListOffersTheFirmwareFilesOfItsFolder()
        {
            string folder = Path.Combine(_root, "firmware");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "IJT3020_0129_1_21_04 (23-02-01).hex"), ":00000001FF");
            File.WriteAllText(Path.Combine(folder, "IJA0102_0211_1_21_05.wbxenc"), "x");
            File.WriteAllText(Path.Combine(folder, "readme.txt"), "not a firmware");

            FirmwareList list = new FirmwareList(folder);

            Assert.Equal(2, list.FirmwareCount);
        }

        /// <summary>
        /// A first start with the FTP password kept in plain text by an older version: its move to
        /// the protected store keeps it for the remote jobs.
        /// </summary>
        [Fact]
        public void AnOldPlainFtpPasswordIsKeptByItsProtection()
        {
            string basePath = com.zalrenex.SettingsLoaderSaver.getBasePath();
            com.zalrenex.SettingsLoaderSaver.setBasePath(Directory.CreateDirectory(Path.Combine(_root, "settings")).FullName);
            try
            {
                Settings.Instance.SetAndEncryptFtpPassword(null);
                Settings.Instance.FtpPassword = "secret";
                Settings.Instance.MigrateFTPPasswordsToEncrypted();
                Assert.Equal("secret", Settings.Instance.GetDecryptedFtpPassword());
            }
            finally
            {
                com.zalrenex.SettingsLoaderSaver.setBasePath(basePath);
            }
        }
    }
}
