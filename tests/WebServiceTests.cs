using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using com.zalrenex;
using com.zalrenex.welrilio.view;
using Newtonsoft.Json.Linq;
using WebSockets.Common;
using WebSockets.Server;
using Xunit;

namespace Avelour.Tests
{
    [Collection("JsonConfigReader")]
    public class WebServiceTests
    {
        public WebServiceTests()
        {
            TestHost.UseTestFolder();
        }

        private static async Task<string> receive(ClientWebSocket ws)
        {
            byte[] buffer = new byte[64 * 1024];
            int count = 0;
            WebSocketReceiveResult r;
            do
            {
                r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), new CancellationTokenSource(15000).Token);
                count += r.Count;
            } while (!r.EndOfMessage);
            return Encoding.UTF8.GetString(buffer, 0, count);
        }

        [Fact]
        public async Task TheHomePageSocketAnswersTheDeviceChoiceWithItsPopup()
        {
            // the server as Program.Main starts it, on a free port
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // in the program the main window has read the translations before its page connects
            LocalDirectory.BaseTranslation.GetResourceSet(CultureInfo.InvariantCulture, true, true);
            WebSocketLogger logger = new WebSocketLogger();
            IServiceFactory factory = (IServiceFactory)Activator.CreateInstance(typeof(HomeWebService).Assembly.GetType("com.zalrenex.welrilio.view.ServiceFactory"), TestHost.Folder, logger);
            using (WebServer server = new WebServer(factory, logger))
            using (ClientWebSocket ws = new ClientWebSocket())
            {
                server.Listen(port);
                await ws.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/home?confId=_HOME_"), new CancellationTokenSource(15000).Token);

                // on opening, the start window's translations then its state
                Assert.Equal("LANG", (string)JObject.Parse(await receive(ws))["type"]);
                JObject info = JObject.Parse(await receive(ws));
                Assert.Equal("INFO", (string)info["type"]);
                Assert.NotNull(info["data"]["buttons"]);

                string action = "{\"id\":\"IJT1\",\"ackId\":\"a42\",\"type\":\"ACTION\",\"data\":\"deviceChoiceConfirm\"}";
                await ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(action)), WebSocketMessageType.Text, true, CancellationToken.None);
                JObject popup = JObject.Parse(await receive(ws));
                Assert.Equal("POPUP_SHOW", (string)popup["type"]);
                Assert.Equal("#DEVICE_CHOICE", (string)popup["id"]);
                Assert.Equal("a42", (string)popup["ackId"]);

                await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", new CancellationTokenSource(15000).Token);
            }
        }
    }
}
