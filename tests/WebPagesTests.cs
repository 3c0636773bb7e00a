using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using com.zalrenex;
using com.zalrenex.welrilio.view;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.comport;
using com.zalrenex.wijilib.config;
using Logger;
using Newtonsoft.Json.Linq;
using WebSockets.Common;
using WebSockets.Server;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The pages' jobs, driven as the pages drive them: a WebSocket to the program's own server,
    /// routed by the page's query, messages {type, id, ackId, confId, data}.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class WebPagesTests
    {
        public WebPagesTests()
        {
            TestHost.UseTestFolder();
            // in the program the main window has read the translations before a page connects
            LocalDirectory.BaseTranslation.GetResourceSet(CultureInfo.InvariantCulture, true, true);
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
        }

        internal static WebServer startServer(out int port)
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            WebSocketLogger logger = new WebSocketLogger();
            IServiceFactory factory = (IServiceFactory)Activator.CreateInstance(typeof(HomeWebService).Assembly.GetType("com.zalrenex.welrilio.view.ServiceFactory"), TestHost.Folder, logger);
            WebServer server = new WebServer(factory, logger);
            server.Listen(port);
            return server;
        }

        internal static async Task<ClientWebSocket> open(int port, string pathAndQuery)
        {
            ClientWebSocket ws = new ClientWebSocket();
            await ws.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/" + pathAndQuery), new CancellationTokenSource(15000).Token);
            return ws;
        }

        internal static Task send(ClientWebSocket ws, JObject msg)
        {
            return ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(msg.ToString())), WebSocketMessageType.Text, true, CancellationToken.None);
        }

        /// <summary>The next message of the given type (the others are skipped).</summary>
        internal static async Task<JObject> receive(ClientWebSocket ws, string type)
        {
            byte[] buffer = new byte[1024 * 1024];
            while (true)
            {
                int count = 0;
                WebSocketReceiveResult r;
                do
                {
                    r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), new CancellationTokenSource(15000).Token);
                    count += r.Count;
                } while (!r.EndOfMessage);
                Assert.NotEqual(WebSocketMessageType.Close, r.MessageType);
                JObject msg = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, count));
                if ((string)msg["type"] == type)
                    return msg;
            }
        }

        [Fact]
        public async Task TheHomePageListsTheLoggerFoundAndAClickConnectsIt()
        {
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
            JsonConfigReader.Instance.ReadConfigTemplates(true);
            using (LoggerHost logger = LoggerHost.Start("--port", "0"))
            using (WebServer server = startServer(out int port))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "TESTFT02=" + logger.Port);
                try
                {
                    FTDICom.StartSearchingWiji(false, false);
                    for (int i = 0; i < 300 && !FTDICom.HasFinishedSearchingWiji(); i++)
                        await Task.Delay(100);
                    using (ClientWebSocket ws = await open(port, "home?confId=_HOME_"))
                    {
                        JObject info = await receive(ws, "INFO");
                        Assert.NotNull(info["data"]["buttons"]["connected"][logger.Serial]);

                        await send(ws, new JObject { ["type"] = "ACTION", ["id"] = logger.Serial, ["ackId"] = "h1", ["confId"] = "_HOME_" });
                        for (int i = 0; i < 100 && ControllerServices.getInstance().getDevice(logger.Serial, false) == null; i++)
                            await Task.Delay(100);
                        CDevice device = ControllerServices.getInstance().getDevice(logger.Serial, false);
                        Assert.NotNull(device);
                        Assert.Equal(logger.Serial, device.getDeviceId());
                    }
                }
                finally
                {
                    ControllerServices.getInstance().removeAvailableDevice(logger.Serial);
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                }
            }
        }

        [Fact]
        public async Task TheInformationPageSocketSendsItsListsWithTheTimeZones()
        {
            using (WebServer server = startServer(out int port))
            using (ClientWebSocket ws = await open(port, "information?confId=_STATE_"))
            {
                JObject info = await receive(ws, "INFO");
                Assert.NotNull(info["data"]["list"]["timezones"]["Europe"]["timezones"]["Europe/Paris"]);
            }
        }

        [Fact]
        public async Task ThePasswordPageHandsTheEnteredPasswordToItsController()
        {
            DevicePasswordController controller = (DevicePasswordController)ControllerServices.getInstance().GetGenericPageController("_DEVICE_PASSWORD_");
            controller.setDeviceId("IJA0102-00001");
            using (WebServer server = startServer(out int port))
            using (ClientWebSocket ws = await open(port, "device-password?confId=_DEVICE_PASSWORD_"))
            {
                JObject state = await receive(ws, "REFRESHED");
                Assert.Equal("IJA0102-00001", (string)state["data"]["deviceId"]);

                await send(ws, new JObject { ["type"] = "ACTION", ["id"] = "passwordEntered", ["ackId"] = "p1", ["confId"] = "_DEVICE_PASSWORD_",
                    ["data"] = "{\"password\":\"caf\u00e9\",\"remember\":false}" });
                JObject refused = await receive(ws, "ACTION_DONE");
                Assert.Equal("p1", (string)refused["ackId"]);
                Assert.False((bool)refused["valid"]);

                await send(ws, new JObject { ["type"] = "ACTION", ["id"] = "passwordEntered", ["ackId"] = "p2", ["confId"] = "_DEVICE_PASSWORD_",
                    ["data"] = "{\"password\":\"Secret42\",\"remember\":true}" });
                JObject done = await receive(ws, "ACTION_DONE");
                Assert.Equal("p2", (string)done["ackId"]);
                Assert.Equal("Secret42", controller.EnteredPassword);
                Assert.True(controller.RememberPassword);

                // the page then closes: no dialog is open here, and none is built off the UI thread
                await send(ws, new JObject { ["type"] = "ACTION", ["id"] = "close", ["ackId"] = "p3", ["confId"] = "_DEVICE_PASSWORD_" });
                Assert.Equal("p3", (string)(await receive(ws, "ACTION_DONE"))["ackId"]);
            }
        }

        [Fact]
        public async Task ClosingAnOldSocketOfAPageKeepsTheNewerOneRegistered()
        {
            using (WebServer server = startServer(out int port))
            {
                ClientWebSocket first = await open(port, "home?confId=_HOME_");
                await receive(first, "INFO");
                BaseWebService firstService = ControllerServices.getInstance().getDeviceSocket("_HOME_");
                using (ClientWebSocket second = await open(port, "home?confId=_HOME_"))
                {
                    await receive(second, "INFO");
                    BaseWebService secondService = ControllerServices.getInstance().getDeviceSocket("_HOME_");
                    Assert.NotSame(firstService, secondService);
                    await first.CloseAsync(WebSocketCloseStatus.NormalClosure, "", new CancellationTokenSource(15000).Token);
                    first.Dispose();
                    // the server disposes the first service once its connection has closed
                    for (int i = 0; i < 30 && ControllerServices.getInstance().getDeviceSocket("_HOME_") == secondService; i++)
                        await Task.Delay(100);
                    Assert.Same(secondService, ControllerServices.getInstance().getDeviceSocket("_HOME_"));
                }
            }
        }
    }
}
