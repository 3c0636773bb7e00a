using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.zalrenex.wijilib.comport;
using FTD2XX_NET;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// Parts 010 and 002: COM ports (FTDICom through the FTD2XX stand-in).
    /// </summary>
    public class WijilibObjectsTests
    {
        /// <summary>
        /// A device end on a loopback socket: connections closed without a byte are the driver's
        /// probes; on a real connection each line received is answered with "OK " and the line.
        /// </summary>
        private static void runDevice(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream stream = client.GetStream();
                        StringBuilder line = new StringBuilder();
                        int b;
                        while ((b = stream.ReadByte()) >= 0)
                        {
                            if (b == '\r')
                            {
                                byte[] answer = Encoding.ASCII.GetBytes("OK " + line + "\r\n");
                                stream.Write(answer, 0, answer.Length);
                                line.Clear();
                            }
                            else
                            {
                                line.Append((char)b);
                            }
                        }
                    }
                }
            }
            catch (SocketException)
            {
                // listener stopped
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        [Fact]
        public void FtdiComFindsDeviceAndExchangesLine()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            string oldSetting = Environment.GetEnvironmentVariable(FTDI.PortsSetting);
            Environment.SetEnvironmentVariable(FTDI.PortsSetting, "FTTEST01=" + port);
            Thread device = new Thread(() => runDevice(listener));
            device.IsBackground = true;
            device.Start();
            FTDICom com = null;
            try
            {
                string[] serials = FTDICom.getDeviceSerials();
                Assert.Equal(new string[] { "FTDI FTTEST01" }, serials);

                com = new FTDICom(serials[0]);
                Assert.True(com.Connect());
                Assert.True(com.IsConnected);
                Assert.True(com.Write(Encoding.ASCII.GetBytes("sn\r")));

                StringBuilder answer = new StringBuilder();
                int b;
                while ((b = com.ReadByte(1000)) >= 0 && b != '\n')
                {
                    answer.Append((char)b);
                }
                Assert.Equal("OK sn\r", answer.ToString());

                Assert.True(com.Disconnect());
                Assert.False(com.IsConnected);
            }
            finally
            {
                if (com != null)
                {
                    com.Dispose();
                }
                Environment.SetEnvironmentVariable(FTDI.PortsSetting, oldSetting);
                listener.Stop();
            }
        }
    }
}
