using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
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
    /// The device page's action buttons against the logger, pressed as the page presses them (ACTION
    /// blk.field on the device's socket). As in the program, the windows live on one UI thread that
    /// runs its message loop: the socket thread and the action thread call into it while the test
    /// waits for the page's message.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class CertificateActionTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(3);

        /// <summary>The program's one UI thread (Program.Main's): its message loop runs for every test here.</summary>
        private static readonly Control Ui = startUi();

        private static Control startUi()
        {
            Control ui = null;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                ui = new Control();
                ui.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return ui;
        }

        public CertificateActionTests()
        {
            TestHost.UseTestFolder();
            LocalDirectory.BaseTranslation.GetResourceSet(CultureInfo.InvariantCulture, true, true);
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
            UseUiThread();
        }

        /// <summary>The main window and the actions' waiting box on the one UI thread (for every test whose actions show the box).</summary>
        internal static void UseUiThread()
        {
            Ui.Invoke(new MethodInvoker(() =>
            {
                ViewServices.getInstance().createApp().CreateControl();
                // the actions' waiting box belongs to that thread too (Mono's windows hang when one
                // is shown from another thread): one an earlier test made on its own is made again
                if (((Control)ViewServices.getInstance().GetSimpleWaitingBox()).InvokeRequired)
                {
                    typeof(ViewServices).GetField("_swb", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ViewServices.getInstance(), null);
                    IVSimpleWaitingBox box = ViewServices.getInstance().GetSimpleWaitingBox();
                    ICSimpleWaitingBox controller = ControllerServices.getInstance().GetSimpleWaitingBox();
                    controller.GetType().GetField("_view", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, box);
                    box.setController(controller);
                }
            }));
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

        private static T wait<T>(Task<T> task)
        {
            Assert.True(task.Wait(Timeout));
            return task.Result;
        }

        private static void wait(Task task)
        {
            Assert.True(task.Wait(Timeout));
        }

        private static void send(ClientWebSocket ws, string type, string id, string confId)
        {
            var msg = new JObject { ["type"] = type, ["id"] = id, ["ackId"] = "a1", ["confId"] = confId };
            wait(ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(msg.ToString())), WebSocketMessageType.Text, true, CancellationToken.None));
        }

        /// <summary>The next message of the given type whose text holds the given part (the others are skipped).</summary>
        private static async Task<JObject> receive(ClientWebSocket ws, string type, string part = null)
        {
            byte[] buffer = new byte[4 * 1024 * 1024];
            CancellationToken end = new CancellationTokenSource(Timeout).Token;
            while (true)
            {
                int count = 0;
                WebSocketReceiveResult r;
                do
                {
                    r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), end).ConfigureAwait(false);
                    count += r.Count;
                } while (!r.EndOfMessage);
                Assert.NotEqual(WebSocketMessageType.Close, r.MessageType);
                string text = Encoding.UTF8.GetString(buffer, 0, count);
                JObject msg = JObject.Parse(text);
                if ((string)msg["type"] == type && (part == null || text.Contains(part)))
                    return msg;
            }
        }

        /// <summary>The result of the next action of the given kind, at its end (a listener of the actions' states, as the device is).</summary>
        private static Task<object> ended<T>()
        {
            var listener = new EndListener { Type = typeof(T) };
            CommunicationManager.Instance.addStateChangeListener(listener);
            return listener.Done.Task;
        }

        private sealed class EndListener : IStateChangeListener
        {
            public Type Type;
            public readonly TaskCompletionSource<object> Done = new TaskCompletionSource<object>();

            public void StateChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result)
            {
                if (Type.IsInstanceOfType(action) && CommunicationManager.IsActionEnded(state))
                {
                    CommunicationManager.Instance.removeStateChangeListener(this);
                    Done.TrySetResult(result);
                }
            }
        }

        /// <summary>
        /// The logger's page open after its connection: its line found, its state and configuration
        /// read into its device (GetSensorState, V3GetConfig), the device shown and active (the
        /// actions run for the active device), edited live, hearing the ends of its actions.
        /// </summary>
        private static ClientWebSocket openPage(LoggerHost logger, string line, int port)
        {
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            global::com.zalrenex.units.UnitHelper.DefaultTimezoneProvider = Settings.Instance;
            Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", line + "=" + logger.Port);
            ControllerServices.getInstance().removeAvailableDevice(logger.Serial);
            TestHost.SearchLines();
            WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface.ToString() == "FTDI " + line);
            var state = (DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full);
            CommunicationManager.Instance.setCurrentWijiCom(com);
            CDevice device = ControllerServices.getInstance().getDevice(logger.Serial, true);
            device.getDeviceModel().getDeviceState().fromWijilibState(state.InnerState);
            device.getDeviceModel().setLoadedParams((MemoryFile[])com.runExtendedAction(logger.Serial, V3GetConfig.instance), true, true, true);
            CommunicationManager.Instance.addStateChangeListener(device);
            ControllerServices.getInstance().setActiveDevice(logger.Serial, true);
            device.setIsEditing(true);
            // its window made on the UI thread, as the main window's dock shows it
            var view = (Control)typeof(CDevice).GetField("_view", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(device);
            Ui.Invoke(new MethodInvoker(() => view.Handle.ToString()));

            var ws = new ClientWebSocket();
            wait(ws.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/?confId=" + logger.Serial), CancellationToken.None));
            wait(receive(ws, "REPLACE"));
            return ws;
        }

        private static void disconnect(LoggerHost logger)
        {
            ControllerServices.getInstance().setActiveDevice(null, false);
            ControllerServices.getInstance().removeAvailableDevice(logger.Serial);
            foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                c.Dispose();
            Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
        }

        [Fact]
        public void TheCertificatesButtonShowsTheLoggersCertificateSpaces()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--serial", "IJA0102-00002131"))
            using (WebServer server = startServer(out int port))
            {
                try
                {
                    using (ClientWebSocket ws = openPage(logger, "TESTFT31", port))
                    {
                        // the action runs in its turn on the line (cert info); its end sends the popup
                        send(ws, "ACTION", "GsmBox.certificates", logger.Serial);
                        string title = TranslationManager.Default.t("_.device.cert.info.title");
                        JObject modal = wait(receive(ws, "MODAL_SHOW", title));
                        string text = modal.ToString();
                        Assert.Contains(TranslationManager.Default.t("_.device.cert.info.section.root"), text);
                        Assert.Contains(TranslationManager.Default.t("_.device.cert.info.section.client"), text);
                        Assert.Contains(TranslationManager.Default.t("_.device.cert.info.empty"), text);
                    }
                }
                finally
                {
                    disconnect(logger);
                }
            }
        }

        [Fact]
        public void TheLoraTestButtonTellsTheLoggerJoinedItsNetwork()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--serial", "IJA0102-00002132"))
            using (WebServer server = startServer(out int port))
            {
                try
                {
                    using (ClientWebSocket ws = openPage(logger, "TESTFT32", port))
                    {
                        // LoraAction: the radio switched on, then its test answers LORA_JOINED
                        send(ws, "ACTION", "GsmBox.loraTest", logger.Serial);
                        JObject modal = wait(receive(ws, "MODAL_SHOW", TranslationManager.Default.t("_.device.lora.test.title")));
                        Assert.Equal(TranslationManager.Default.t("_.device.lora.test.success.message"), (string)modal["data"]["message"]);
                        Assert.Equal("OK", (string)modal["data"]["icon"]);
                    }
                }
                finally
                {
                    disconnect(logger);
                }
            }
        }

        [Fact]
        public void ABlockDeletedOnThePageLeavesTheDevicesParameters()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--serial", "IJA0102-00002133"))
            using (WebServer server = startServer(out int port))
            {
                try
                {
                    using (ClientWebSocket ws = openPage(logger, "TESTFT33", port))
                    {
                        CDeviceWeb device = (CDeviceWeb)ControllerServices.getInstance().getDevice(logger.Serial, false);
                        Assert.NotNull(device.getTemplatedParams().getValue("LevelSensor.height", false));
                        // the block's delete button, acknowledged once the block is gone
                        send(ws, "DELETE_BLOCK", "LevelSensor", logger.Serial);
                        wait(receive(ws, "DELETE_BLOCK", "LevelSensor"));
                        Assert.Null(device.getTemplatedParams().getValue("LevelSensor.height", false));
                        Assert.NotNull(device.getTemplatedParams().getValue("GsmBox.period", false));
                    }
                }
                finally
                {
                    disconnect(logger);
                }
            }
        }

        [Fact]
        public void TheMeasureButtonRunsTheLoggersMeasureAndTellsItsValue()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--serial", "IJA0102-00002134"))
            using (WebServer server = startServer(out int port))
            {
                try
                {
                    using (ClientWebSocket ws = openPage(logger, "TESTFT34", port))
                    {
                        // DoProcess: the run's measure command, its reply read as the field's level (mm)
                        Task<object> measured = ended<DoProcess>();
                        send(ws, "ACTION", "GsmBox.process", logger.Serial);
                        var measures = (IMeasurement[])wait(measured);
                        Assert.InRange(Convert.ToDouble(measures[0].getValueAsObject(0)), 1100d, 1300d);
                        // the message box telling it (WebView.showInformations, made before this end was heard), answered
                        string title = null;
                        Ui.Invoke(new MethodInvoker(() =>
                        {
                            Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                            title = box?.Text;
                            box?.Close();
                        }));
                        Assert.Equal(TranslationManager.Default.t("CBridgeBox_DoProcess_Title"), title);
                    }
                }
                finally
                {
                    disconnect(logger);
                }
            }
        }
    }
}
