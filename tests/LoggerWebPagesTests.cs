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
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.actions.impl;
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
    /// The device page's and the information page's jobs against the logger, driven as the pages
    /// drive them: a WebSocket to the program's own server, messages {type, id, ackId, confId, data}.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class LoggerWebPagesTests
    {
        public LoggerWebPagesTests()
        {
            TestHost.UseTestFolder();
            // in the program the main window has read the translations before a page connects
            LocalDirectory.BaseTranslation.GetResourceSet(CultureInfo.InvariantCulture, true, true);
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
            // the program's calls to its windows go to the main window's thread: this test's
            // thread, which pumps its messages (a main window an earlier test made on its own
            // thread would wait for a thread that no longer pumps)
            ViewServices.getInstance().createApp();
        }

        private static WebServer startServer(out int port)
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

        /// <summary>
        /// The awaits go on off the caller's context: a window context an earlier test left on the
        /// thread would hold them back.
        /// </summary>
        private static async Task<ClientWebSocket> open(int port, string pathAndQuery)
        {
            ClientWebSocket ws = new ClientWebSocket();
            await ws.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/" + pathAndQuery), new CancellationTokenSource(15000).Token).ConfigureAwait(false);
            return ws;
        }

        private static Task send(ClientWebSocket ws, JObject msg)
        {
            return ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(msg.ToString())), WebSocketMessageType.Text, true, CancellationToken.None);
        }

        /// <summary>The next message of the given type (null: any) whose text holds the given part (the others are skipped).</summary>
        private static async Task<JObject> receive(ClientWebSocket ws, string type, string part = null)
        {
            byte[] buffer = new byte[4 * 1024 * 1024];
            while (true)
            {
                int count = 0;
                WebSocketReceiveResult r;
                do
                {
                    r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), new CancellationTokenSource(30000).Token).ConfigureAwait(false);
                    count += r.Count;
                } while (!r.EndOfMessage);
                Assert.NotEqual(WebSocketMessageType.Close, r.MessageType);
                string text = Encoding.UTF8.GetString(buffer, 0, count);
                JObject msg = JObject.Parse(text);
                if ((type == null || (string)msg["type"] == type) && (part == null || text.Contains(part)))
                    return msg;
            }
        }

        /// <summary>Waits for a task while the windows' messages are handled (the program's calls to its windows).</summary>
        private static T pump<T>(Task<T> task, int ms = 60000)
        {
            for (int end = Environment.TickCount + ms; !task.IsCompleted && Environment.TickCount < end; Thread.Sleep(10))
                System.Windows.Forms.Application.DoEvents();
            Assert.True(task.IsCompleted);
            return task.Result;
        }

        private static void pump(Func<bool> done, int ms = 60000)
        {
            for (int end = Environment.TickCount + ms; !done() && Environment.TickCount < end; Thread.Sleep(10))
                System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// A logger (a serial of its own: the program picks an action's line by the device's serial,
        /// and an earlier test's line to the same serial may linger) found on its line, its state and configuration read into its device as the
        /// connection does (GetSensorState, V3GetConfig), without the connection's questions.
        /// </summary>
        private static CDevice connect(LoggerHost logger, string line)
        {
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            global::com.zalrenex.units.UnitHelper.DefaultTimezoneProvider = Settings.Instance;
            Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", line + "=" + logger.Port);
            // a search still winding down (cancelled by an earlier test) would swallow this one
            for (int i = 0; i < 50 && !FTDICom.HasFinishedSearchingWiji(); i++)
                Thread.Sleep(100);
            ControllerServices.getInstance().removeAvailableDevice(logger.Serial);
            TestHost.SearchLines();
            WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI " + line);
            var state = (DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full);
            // the line the program's actions run on (the connection makes it current)
            CommunicationManager.Instance.setCurrentWijiCom(com);
            CDevice device = ControllerServices.getInstance().getDevice(logger.Serial, true);
            device.getDeviceModel().getDeviceState().fromWijilibState(state.InnerState);
            device.getDeviceModel().setLoadedParams((MemoryFile[])com.runExtendedAction(logger.Serial, V3GetConfig.instance), true, true, true);
            // the device hears the ends of the actions run for it, as after its connection
            CommunicationManager.Instance.addStateChangeListener(device);
            return device;
        }

        private static void disconnect(LoggerHost logger)
        {
            ControllerServices.getInstance().removeAvailableDevice(logger.Serial);
            foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                c.Dispose();
            Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
        }

        [Fact]
        public void TheInformationPageShowsTheStateOfTheShownDevice()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--serial", "IJA0102-00002121"))
            using (WebServer server = startServer(out int port))
            {
                try
                {
                    CDevice device = connect(logger, "TESTFT21");
                    // Windows > Sensor properties, with the device's window in front
                    CDeviceState.Instance.setDevice(device);
                    CDeviceState.Instance.getView();
                    using (ClientWebSocket ws = pump(open(port, "information?confId=_STATE_")))
                    {
                        JObject replace = pump(receive(ws, "REPLACE", "\"blocks\""));
                        JToken state = replace["data"]["blocks"]["state"];
                        Assert.True((long)state["DiskSpaceFree"]["value"] > 0); // the logger's GET DISKFREE
                    }
                }
                finally
                {
                    CDeviceState.Instance.setDevice(null);
                    disconnect(logger);
                }
            }
        }

        [Fact]
        public void TheModemDiagnosisWindowNamesItsDelayedStartsInTimeSpanWords()
        {
            // the device page's modem diagnosis (WebWForms.showVDiagModem) builds this window; its
            // delayed starts are named from the time span words of unicode/en.xml
            using (var diag = new global::com.zalrenex.welrilio.view.Forms.SpecificControls.VDiagModem())
            {
                var choices = (System.Collections.IList)((System.Windows.Forms.ListControl)diag.Controls.Find("_lstDelayedStart", true)[0]).DataSource;
                Assert.Equal("in 15 seconds", ((TranslatedValue<int>)choices[1]).Translation);
                Assert.Equal("in 2 minutes", ((TranslatedValue<int>)choices[5]).Translation);
            }
        }
    }
}
