using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading;
using com.zalrenex;
using com.zalrenex.welrilio.view;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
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
    /// The device page's Modbus read (a register row of the Modbus block) and report table (the GSM
    /// box's report times) against the logger, reached as the page's ACTION reaches them.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class ModbusReportTests : IDisposable
    {
        private readonly object _application, _box, _boxView;

        public ModbusReportTests()
        {
            // the main window and the waiting box of the earlier tests, put back at the end
            _application = typeof(ViewServices).GetField("_application", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ViewServices.getInstance());
            _box = typeof(ViewServices).GetField("_swb", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ViewServices.getInstance());
            ICSimpleWaitingBox controller = ControllerServices.getInstance().GetSimpleWaitingBox();
            _boxView = controller.GetType().GetField("_view", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller);
            TestHost.UseTestFolder();
            LocalDirectory.BaseTranslation.GetResourceSet(CultureInfo.InvariantCulture, true, true);
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
            // the Modbus read is launched as an action (its waiting box shown on the UI thread)
            CertificateActionTests.UseUiThread();
        }

        public void Dispose()
        {
            typeof(ViewServices).GetField("_application", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ViewServices.getInstance(), _application);
            typeof(ViewServices).GetField("_swb", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ViewServices.getInstance(), _box);
            ICSimpleWaitingBox controller = ControllerServices.getInstance().GetSimpleWaitingBox();
            controller.GetType().GetField("_view", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, _boxView);
            ((IVSimpleWaitingBox)_boxView)?.setController(controller);
        }

        /// <summary>
        /// A logger (a serial of its own) found on its line, its state and configuration read into its
        /// device as the connection does, the line made current as the connection makes it.
        /// </summary>
        private static CDeviceWeb connect(LoggerHost logger, string line)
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
            var device = (CDeviceWeb)ControllerServices.getInstance().getDevice(logger.Serial, true);
            device.getDeviceModel().getDeviceState().fromWijilibState(state.InnerState);
            device.getDeviceModel().setLoadedParams((MemoryFile[])com.runExtendedAction(logger.Serial, V3GetConfig.instance), true, true, true);
            device.setIsEditing(true);
            return device;
        }

        private static void disconnect(LoggerHost logger)
        {
            ControllerServices.getInstance().setActiveDevice(null, false);
            ControllerServices.getInstance().removeAvailableDevice(logger.Serial);
            foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                c.Dispose();
            Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
        }

        /// <summary>The device's view, keeping what it is asked to show (the program shows it in a message box).</summary>
        private class ShownView : IVDevice
        {
            public readonly BlockingCollection<string> Shown = new BlockingCollection<string>();
            private CDevice _controller;
            public void setController(CDevice controller) { _controller = controller; }
            public CDevice getController() => _controller;
            public void setState(IDictionary<string, object> value) { }
            public void setEnabled(bool p) { }
            public void showInformations(string infos, string title, bool error = false) { Shown.Add(infos); }
            public void showComponent(object component) { }
        }

        [Fact]
        public void ARegisterRowsReadShowsTheValueTheLoggersSlaveHolds()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--serial", "IJA0102-00002171", "--board", "0129/02"))
            {
                try
                {
                    CDeviceWeb box = connect(logger, "TESTFT71");
                    // the device whose page acts (its actions go to the active device)
                    ControllerServices.getInstance().setActiveDevice(logger.Serial, false);
                    var view = new ShownView();
                    typeof(CDevice).GetField("_view", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(box, view);
                    // the Modbus block's register rows, as the page's Read buttons send them
                    string[] rows = ((string)box.getParams().getValue("Modbus.registers", default(ParamReturnType))).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    Assert.True(box.DoAction("Modbus.registers:" + rows[0], "m1"));
                    Assert.True(view.Shown.TryTake(out string level, 30000));
                    Assert.Contains("Value: " + logger.Device.Register(1, 3, 100), level);
                    Assert.True(box.DoAction("Modbus.registers:" + rows[1], "m2"));
                    Assert.True(view.Shown.TryTake(out string temperature, 30000));
                    byte[] water = BitConverter.GetBytes((uint)logger.Device.Register(1, 3, 200) << 16 | (uint)logger.Device.Register(1, 3, 201));
                    Assert.Contains("Value: " + BitConverter.ToSingle(water, 0).ToString(CultureInfo.InvariantCulture), temperature);
                    // a row whose function is not a read ("r3" / "r4") sends nothing
                    Assert.False(box.DoAction("Modbus.registers:w" + rows[0].Substring(1), "m3"));
                    Assert.False(view.Shown.TryTake(out string _, 3000));
                }
                finally
                {
                    disconnect(logger);
                }
            }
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

        private static void send(ClientWebSocket ws, JObject msg)
        {
            ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(msg.ToString())), WebSocketMessageType.Text, true, CancellationToken.None).Wait(15000);
        }

        /// <summary>The next message of the given type whose text holds the given part (the others are skipped).</summary>
        private static JObject receive(ClientWebSocket ws, string type, string part = "")
        {
            byte[] buffer = new byte[4 * 1024 * 1024];
            while (true)
            {
                int count = 0;
                WebSocketReceiveResult r;
                do
                {
                    r = ws.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), new CancellationTokenSource(30000).Token).Result;
                    count += r.Count;
                } while (!r.EndOfMessage);
                Assert.NotEqual(WebSocketMessageType.Close, r.MessageType);
                string text = Encoding.UTF8.GetString(buffer, 0, count);
                JObject msg = JObject.Parse(text);
                if ((string)msg["type"] == type && text.Contains(part))
                    return msg;
            }
        }

        [Fact]
        public void TheReportTableEditedOnThePageIsSavedToTheLogger()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--serial", "IJA0102-00002172"))
            using (WebServer server = startServer(out int port))
            {
                try
                {
                    CDeviceWeb box = connect(logger, "TESTFT72");
                    using (var ws = new ClientWebSocket())
                    {
                        ws.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/?confId=" + logger.Serial), new CancellationTokenSource(15000).Token).Wait(15000);
                        receive(ws, "REPLACE");
                        send(ws, new JObject { ["type"] = "ACTION", ["id"] = "GsmBox.reportTable", ["ackId"] = "r1", ["confId"] = logger.Serial });
                        JObject table = receive(ws, "OPEN_EDITABLE_TABLE");
                        Assert.Equal(new[] { "Hour", "Minute" }, ((JObject)table["data"]["columns"]).Properties().Select(p => (string)p.Value));
                        // the table's OK: its two rows
                        send(ws, new JObject { ["type"] = "CLOSE_EDITABLE_TABLE", ["id"] = "GsmBox.reportTable", ["ackId"] = "r2", ["confId"] = logger.Serial, ["data"] = "8\t0\r\n18\t30" });
                        Assert.Equal("8\t0\r\n18\t30", (string)receive(ws, "CHANGE", "reportTable")["data"]["blocks"]["GsmBox"]["reportTable"]["value"]);
                    }
                    // the toolbar's Save: the changed files sent
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface.ToString() == "FTDI TESTFT72");
                    com.runExtendedAction(logger.Serial, CommunicationServices.getInstance().GetAction_SetWijiBoxParams(false, box.getDeviceModel()));
                    Assert.Equal("8\t0\r\n18\t30", File.ReadAllText(Path.Combine(logger.Root, "system", "conf", "report.tab")));
                }
                finally
                {
                    disconnect(logger);
                }
            }
        }
    }
}
