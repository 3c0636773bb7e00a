using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using com.zalrenex.welrilio.remote;
using com.zalrenex.welrilio.view;
using com.zalrenex.welrilio.view.RemoteConnection;
using Xunit;

namespace Avelour.Tests
{
    public class RemoteTests
    {
        public RemoteTests()
        {
            TestHost.UseTestFolder();
        }

        private class ExpertListener : IExpertChangeListener
        {
            public List<bool> Changes = new List<bool>();

            public void expertChanged(bool value)
            {
                Changes.Add(value);
            }
        }

        [Fact]
        public void AWrongExpertPasswordLeavesEveryLevelClosed()
        {
            ApplicationController controller = new ApplicationController(null);
            ExpertListener listener = new ExpertListener();
            controller.AddListener(listener);

            foreach (string wrong in new[] { "12345678", "ADMIN", "" })
            {
                Assert.Equal(0, controller.setExpert(wrong));
                Assert.False(controller.isExpert());
                Assert.False(controller.isSuperSuperExpert());
                Assert.Equal(0, controller.getExpertMode());
            }
            Assert.Equal(0, controller.setExpert(null));
            Assert.False(controller.isExpert());
            Assert.Empty(listener.Changes);
        }

        [Fact]
        public void AServerListingIsParsedIntoRemoteFileInfo()
        {
            string json = "[{\"name\":\"m_20240315.bin\",\"date\":\"2024-03-15T14:25:30Z\",\"size\":2048},"
                + "{\"name\":\"LOG/\",\"date\":\"2024-03-15T14:00:00Z\",\"size\":0},"
                + "{\"name\":\"mA1B2.zip\",\"date\":\"2024-03-16T08:00:00Z\",\"size\":512},"
                + "{\"name\":\"m_cfg_240316.zip\",\"size\":100}]";

            RemoteFileInfo[] files = HTTPRemoteConnection.ParseListing(json, "DATA");

            Assert.Equal(new[] { "m_20240315.bin", "mA1B2.zip", "m_cfg_240316.zip" }, files.Select(f => f.Name).ToArray());
            Assert.Equal(new DateTime(2024, 3, 15, 14, 25, 30, DateTimeKind.Utc).ToLocalTime(), files[0].Date);
            Assert.Equal(2048, files[0].Size);
            Assert.Equal("DATA", files[0].Path);
            Assert.Null(files[0].Hash);
            Assert.Equal("A1B2", files[1].Hash);
            Assert.Null(files[2].Hash);
            Assert.Equal(DateTime.MinValue, files[2].Date);
        }

        [Fact]
        public void RemoteConfigHistoryFollowsTheStatusOfASentConfiguration()
        {
            string path = Path.Combine(Path.GetTempPath(), "RemoteConfigHistory-" + Guid.NewGuid() + ".jsc");
            try
            {
                RemoteConfigHistory history = new RemoteConfigHistory(path);
                List<ConfigUpdateStatus> changes = new List<ConfigUpdateStatus>();
                history.ConfigStatusChanged += (s, e) => changes.Add(e.Config.Status);

                history.addSentConfig("IJT3020-0001", "MQTT", "A1B2");
                Assert.Equal(ConfigUpdateStatus.Uploaded, history.getSentConfig("IJT3020-0001", "MQTT").Status);
                Assert.Null(history.getSentConfig("IJT3020-0001", "FTP"));

                history.updateConfigStatus("IJT3020-0001", "MQTT", ConfigUpdateStatus.Started, null);
                history.updateConfigStatus("IJT3020-0001", "MQTT", ConfigUpdateStatus.Started, null);
                Assert.Equal(new List<ConfigUpdateStatus> { ConfigUpdateStatus.Uploaded, ConfigUpdateStatus.Started }, changes);
                Assert.NotNull(history.getSentConfig("IJT3020-0001", null).LastUpdateDate);

                // kept on disk
                RemoteConfigSentInfo reread = new RemoteConfigHistory(path).getSentConfig("IJT3020-0001", "MQTT");
                Assert.Equal(ConfigUpdateStatus.Started, reread.Status);
                Assert.Equal("A1B2", reread.ConfigHash);

                history.removeSentConfig("IJT3020-0001", "MQTT");
                Assert.Empty(history.getSentConfigs("IJT3020-0001"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void TheDeviceLogTellsHowFarTheConfigurationWent()
        {
            string message;
            string log = "240315 142530 zip extract /TMP/mA1B2.zip\r\n240315 142531 launch cfg.sh A1B2\r\n";
            Assert.Equal(ConfigUpdateStatus.Started, RemoteConfigHistory.getStatusFromLog(log, "A1B2", out message));
            Assert.Equal(ConfigUpdateStatus.Completed, RemoteConfigHistory.getStatusFromLog(log + "240315 142600 __update.sh ended A1B2\r\n", "A1B2", out message));
            Assert.Equal(ConfigUpdateStatus.Failed, RemoteConfigHistory.getStatusFromLog(log + "error A1B2: cfg has bad pwd\r\n", "A1B2", out message));
            Assert.Equal("error A1B2: cfg has bad pwd", message);
            Assert.Null(RemoteConfigHistory.getStatusFromLog(log, "FFFF", out message));
        }

        [Fact]
        public void AFileSentThroughMqttComesBackOnTheSubscriptionOfAnotherConnection()
        {
            // a mosquitto of its own (it must be on PATH: .ci/run installs it) on a free loopback port
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Process broker = Process.Start(new ProcessStartInfo("mosquitto", "-p " + port) { UseShellExecute = false });
            try
            {
                for (int i = 0; ; i++)
                {
                    try { using (new TcpClient("127.0.0.1", port)) { } break; }
                    catch (SocketException) when (i < 50) { System.Threading.Thread.Sleep(100); }
                }
                Func<string, MQTTSettings> settings = id => new MQTTSettings
                {
                    Server = "127.0.0.1", Port = port, DeviceId = "IJT3020-0001", TopicPrefix = "avelour", ClientId = id, Timeout = 5
                };
                byte[] file = Encoding.UTF8.GetBytes("a configuration zip");
                using (MQTTRemoteConnection sender = new MQTTRemoteConnection(settings("tests_sender")))
                using (MQTTRemoteConnection reader = new MQTTRemoteConnection(settings("tests_reader")))
                {
                    Assert.True(sender.SendFile(file, "m_cfg_240316120000.zip", "file"));
                    Assert.Equal(file, reader.GetFile("m_cfg_240316120000.zip", "file"));
                    // a new version sent by the connection that had read it: that one is read back
                    byte[] newer = Encoding.UTF8.GetBytes("a newer configuration zip");
                    Assert.True(reader.SendFile(newer, "m_cfg_240316120000.zip", "file"));
                    Assert.Equal(newer, reader.GetFile("m_cfg_240316120000.zip", "file"));
                    // the logs listed first: the full listing after them still holds the configuration
                    Assert.True(sender.SendFile(Encoding.UTF8.GetBytes("240316 120000 boot\n"), "240316", "LOG"));
                    using (MQTTRemoteConnection lister = new MQTTRemoteConnection(settings("tests_lister")))
                    {
                        Assert.Single(lister.ListLogs());
                        Assert.Contains(lister.ListAll(), f => f.Name == "m_cfg_240316120000.zip");
                    }
                    // deleted, it is gone for the connection that had read it too
                    Assert.True(reader.DeleteFile("m_cfg_240316120000.zip", "file"));
                    Assert.Empty(reader.GetFile("m_cfg_240316120000.zip", "file"));
                }
            }
            finally
            {
                broker.Kill();
                broker.WaitForExit();
            }
        }

        private static string run(string program, string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, program + " " + arguments + ": " + p.StandardError.ReadToEnd());
                return output;
            }
        }

        [Fact]
        public void AnMtlsConnectionTestFailsWhenTheBrokerRefusesTheConnect()
        {
            // a certificate for the broker and the client (openssl), which Mono trusts for the time of the test
            string dir = Path.Combine(Path.GetTempPath(), "mqtls" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=" + Path.GetFileName(dir) + " -addext subjectAltName=DNS:localhost -keyout " + dir + "/key.pem -out " + dir + "/cert.pem");
            run("chmod", "644 " + dir + "/key.pem"); // read by the broker's own user
            run("openssl", "pkcs12 -export -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -in " + dir + "/cert.pem -inkey " + dir + "/key.pem -out " + dir + "/client.pfx");
            string trusted = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust",
                run("openssl", "x509 -hash -noout -in " + dir + "/cert.pem").Trim() + ".0");
            Directory.CreateDirectory(Path.GetDirectoryName(trusted));
            File.Copy(dir + "/cert.pem", trusted);
            // a mosquitto over TLS that lets nobody in
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            File.WriteAllText(dir + "/broker.conf", "listener " + port + " 127.0.0.1\ncertfile " + dir + "/cert.pem\nkeyfile " + dir + "/key.pem\nallow_anonymous false\n");
            Process broker = Process.Start(new ProcessStartInfo("mosquitto", "-c " + dir + "/broker.conf") { UseShellExecute = false });
            try
            {
                for (int i = 0; ; i++)
                {
                    try { using (new TcpClient("127.0.0.1", port)) { } break; }
                    catch (SocketException) when (i < 50) { System.Threading.Thread.Sleep(100); }
                }
                MQTTSettings settings = new MQTTSettings
                {
                    Server = "localhost", Port = port, Secure = true, Username = "dev", Password = "wrong", DeviceId = "IJT3020-0001",
                    TopicPrefix = "avelour", ClientId = "tests_mtls", Timeout = 5, UseMutualTls = true, ClientCertificatePath = dir + "/client.pfx"
                };
                using (MQTTRemoteConnection connection = new MQTTRemoteConnection(settings))
                {
                    Assert.False(connection.Connect());
                    Assert.False(connection.TestConnection());
                }
            }
            finally
            {
                File.Delete(trusted);
                if (!broker.HasExited) broker.Kill();
                broker.WaitForExit();
                Directory.Delete(dir, true);
            }
        }
    }
}
