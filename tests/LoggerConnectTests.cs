using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.zalrenex;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.comport;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.Languages;
using Logger;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// Connect to a logger (the stand-in, started here on a free port) as the program does: the
    /// FTDI device search finds and identifies it, then its state is read. The device search, the
    /// FTDI setting and the board descriptions are process-wide: tests using them run one at a time.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class LoggerConnectTests
    {
        public LoggerConnectTests()
        {
            TestHost.UseTestFolder();
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
        }

        [Fact]
        public void DeviceSearchFindsTheLoggerAndItsStateIsRead()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0"))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "TESTFT01=" + logger.Port);
                try
                {
                    TestHost.SearchLines();

                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI TESTFT01");
                    BaseState found = com.GetCurrentAccessPointState();
                    Assert.Equal(logger.Serial, found.SerialNumber);
                    Assert.IsType<T0203_21>(LanguageFactory.instance.getLanguage(found.getBaseState()));

                    var state = (DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full);
                    Assert.Equal(21.03m, state.FirmwareRevision);
                    Assert.Equal(2, state.getBoardInfos().getBoards().Length);
                    var box = (BridgeBoxState)state.InnerState;
                    Assert.True(Math.Abs((box.DeviceDate - DateTime.Now).TotalSeconds) < 60);
                    Assert.True(box.HasMainData);
                }
                finally
                {
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().Where(c => c.CommunicationInterface?.ToString() == "FTDI TESTFT01").ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                }
            }
        }

        /// <summary>
        /// A line to the logger on which the writes holding the given text never reach it: the
        /// logger stays silent to that command.
        /// </summary>
        private static TcpListener lineIgnoring(int loggerPort, string ignored)
        {
            TcpListener line = new TcpListener(IPAddress.Loopback, 0);
            line.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient program = line.AcceptTcpClient(), logger = new TcpClient("127.0.0.1", loggerPort);
                        pass(logger.GetStream(), program.GetStream(), null);
                        pass(program.GetStream(), logger.GetStream(), ignored);
                    }
                }
                catch (SocketException)
                {
                    // line stopped
                }
            }) { IsBackground = true }.Start();
            return line;
        }

        private static void pass(NetworkStream from, NetworkStream to, string ignored)
        {
            new Thread(() =>
            {
                byte[] b = new byte[4096];
                int n;
                try
                {
                    while ((n = from.Read(b, 0, b.Length)) > 0)
                        if (ignored == null || !Encoding.ASCII.GetString(b, 0, n).Contains(ignored))
                            to.Write(b, 0, n);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                }
                to.Close();
            }) { IsBackground = true }.Start();
        }

        [Fact]
        public void ABoxSilentToItsConfigurationPrintIsStillRead()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0"))
            {
                TcpListener line = lineIgnoring(logger.Port, "wijibox_conf print");
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "TESTFT03=" + ((IPEndPoint)line.LocalEndpoint).Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI TESTFT03");
                    var state = (DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full);
                    Assert.Equal(21.03m, state.FirmwareRevision);
                    Assert.False(((BridgeBoxState)state.InnerState).IsPasswordProtected);
                }
                finally
                {
                    line.Stop();
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().Where(c => c.CommunicationInterface?.ToString() == "FTDI TESTFT03").ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                }
            }
        }

        [Fact]
        public void ALoggerGoneFromItsLineIsNoLongerConnected()
        {
            LoggerHost logger = LoggerHost.Start("--port", "0");
            Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "TESTFT02=" + logger.Port);
            try
            {
                TestHost.SearchLines();
                WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI TESTFT02");
                Assert.True(com.TestConnected());

                logger.Dispose();
                Assert.False(com.TestConnected());
            }
            finally
            {
                logger.Dispose();
                foreach (WijiCom c in WijiManager.Instance.getCommunications().Where(c => c.CommunicationInterface?.ToString() == "FTDI TESTFT02").ToList())
                    c.Dispose();
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
            }
        }
    }
}
