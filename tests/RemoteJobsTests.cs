using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using com.zalrenex.binary;
using com.zalrenex.welrilio.remote;
using com.zalrenex.welrilio.view;
using com.zalrenex.welrilio.view.RemoteConnection;
using FluentFTP;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The remote jobs against an FTP server of their own: Debian's pyftpdlib (python3-pyftpdlib,
    /// installed by .ci/run) on a free loopback port, serving a temporary folder. The settings point
    /// the program at it, as the configuration dialog would.
    /// </summary>
    public class RemoteJobsTests : IDisposable
    {
        private const string SN = "IJT3020-0000000A";
        private readonly string _root = Path.Combine(Path.GetTempPath(), "avelour-ftp-" + Guid.NewGuid().ToString("N"));
        private readonly Process _server;
        private readonly int _port;

        public RemoteJobsTests()
        {
            TestHost.UseTestFolder();
            Directory.CreateDirectory(Path.Combine(_root, "avelour"));
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _server = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p {_port} -w -d {_root} -u dev -P secret")
            {
                UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true
            });
            _server.BeginErrorReadLine();
            _server.BeginOutputReadLine();
            for (int i = 0; ; i++)
            {
                try { using (new TcpClient("127.0.0.1", _port)) { } break; }
                catch (SocketException) when (i < 50) { System.Threading.Thread.Sleep(100); }
            }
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
            // the server answers 550 to a wildcard listing: the probe must not take that for support
            Assert.True(Settings.Instance.FTPTested);
            Assert.False(Settings.Instance.FTPAllowListWildcards);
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
    }
}
