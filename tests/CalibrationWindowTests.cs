using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using com.zalrenex;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.comport;
using com.zalrenex.wijilib.config;
using Logger;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The calibration window (CCalibrate.Calibrate, shown as the device page's calibration
    /// field shows it) against a logger: its Measure button, and a filter made in it written with OK.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class CalibrationWindowTests
    {
        public CalibrationWindowTests()
        {
            TestHost.UseTestFolder();
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
            // the echo comes back through the main window's thread: this test's, which runs the window
            ViewServices views = ViewServices.getInstance();
            views.createApp();
            // and so does the actions' waiting box, which the program makes once: one made by an earlier test's thread
            // (which runs no messages) got its events and Invokes there, so this thread, showing it, waited for good
            typeof(ViewServices).GetField("_swb", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(views, null);
            object box = ControllerServices.getInstance().GetSimpleWaitingBox();
            box.GetType().GetField("_view", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(box, views.GetSimpleWaitingBox());
            views.GetSimpleWaitingBox().setController((ICSimpleWaitingBox)box);
        }

        private static T field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>An action queued or running, or one whose end the actions' waiting box has not been told yet.</summary>
        private static bool busy()
        {
            CommunicationManager manager = CommunicationManager.Instance;
            lock (field<object>(manager, "_globalLock"))
                if (field<System.Collections.ICollection>(manager, "_nextActions").Count > 0 || manager.isRunning())
                    return true;
            return !CommunicationManager.IsActionEnded(field<ActionState>(ControllerServices.getInstance().GetSimpleWaitingBox(), "_actionState"));
        }

        private static void click(VCalibrate view, string handler)
        {
            typeof(VCalibrate).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { null, EventArgs.Empty });
        }

        /// <summary>
        /// The calibration window on the level sensor of a logger (the stand-in's board carries it),
        /// driven by steps run in its message loop while the window is enabled; a step returns the window's result when done.
        /// </summary>
        private static void calibrate(string serial, Func<VCalibrate, CCalibrate, DialogResult?> step, Action<LoggerHost> after)
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--board", "0011/01", "--serial", serial))
            {
                JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
                DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
                JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
                global::com.zalrenex.units.UnitHelper.DefaultTimezoneProvider = Settings.Instance;
                global::com.zalrenex.units.UnitHelper.DefaultUnitsProvider = Settings.Instance;
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "CALFT32=" + logger.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI CALFT32");
                    var state = (DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full);
                    CommunicationManager.Instance.setCurrentWijiCom(com);
                    CDevice device = ControllerServices.getInstance().getDevice(logger.Serial, true);
                    device.getDeviceModel().getDeviceState().fromWijilibState(state.InnerState);
                    device.getDeviceModel().setLoadedParams((MemoryFile[])com.runExtendedAction(logger.Serial, V3GetConfig.instance), true, true, true);
                    // the device whose page is shown: the actions go to it
                    ControllerServices.getInstance().setActiveDevice(logger.Serial, false);
                    CCalibrate cal = (CCalibrate)ControllerServices.getInstance().GetCalibrate();
                    VCalibrate view = (VCalibrate)cal.getView();
                    int ticks = 0;
                    using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
                    {
                        timer.Tick += (s, e) =>
                        {
                            // a step acts as a user can: while no waiting box keeps the window disabled
                            DialogResult? end = ++ticks > 300 ? DialogResult.Cancel : view.ParentForm.Enabled ? step(view, cal) : null;
                            if (end.HasValue)
                            {
                                timer.Stop();
                                view.ParentForm.DialogResult = end.Value;
                            }
                        };
                        timer.Start();
                        cal.Calibrate(new USCapabilities(device.getDeviceModel(), "LevelSensor"), true);
                    }
                    Assert.True(ticks <= 300);
                    after(logger);
                }
                finally
                {
                    // OK's writes (the parameters, then /sys.ijsz) go on after the window closes: the line and the
                    // logger stay, and the program's messages run, until the waiting box has seen the last one end
                    for (int i = 0; i < 300 && busy(); i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(100);
                    }
                    ControllerServices.getInstance().setActiveDevice(null, false);
                    ControllerServices.getInstance().removeAvailableDevice(logger.Serial);
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                }
            }
        }

        [Fact]
        public void TheMeasureButtonTakesANewEchoFromTheLogger()
        {
            EchoInfo first = null, second = null;
            calibrate("IJA0102-00003201", (view, cal) =>
            {
                if (first == null)
                {
                    first = cal.getCurrentEcho();
                    if (first != null)
                        field<Button>(view, "_btnMeasure").PerformClick();
                    return null;
                }
                second = cal.getCurrentEcho();
                return second != first ? DialogResult.Cancel : (DialogResult?)null;
            }, logger => { });
            // the logger's next shot (each has its own noise), shown in the window
            Assert.NotNull(second);
            Assert.NotEqual(first.getFrame(), second.getFrame());
        }

        [Fact]
        public void AFilterMadeOnAnEchoWithAnObstacleIsWrittenToTheLoggerWithOk()
        {
            byte[] drawn = null;
            calibrate("IJA0102-00003202", (view, cal) =>
            {
                if (cal.getCurrentEcho() == null)
                    return null;
                // the logger's echo with an obstacle half way to the surface and the surface's distance
                // (the value a sensor's frame carries after its points), dropped on the echo view as a saved echo
                byte[] frame = cal.getCurrentEcho().getFrame();
                int points = cal.getCurrentEcho().getNbPoints(), start = frame.Length - 1 - points;
                int surface = Enumerable.Range(30, points - 31).OrderByDescending(i => frame[start + i]).First();
                var echo = frame.Take(frame.Length - 1).ToList();
                for (int i = -4; i <= 4; i++)
                    echo[start + surface / 2 + i] = (byte)(200 - 20 * Math.Abs(i));
                int distance = (int)cal.getCurrentEcho().getXValues()[surface];
                echo.AddRange(new byte[] { (byte)distance, (byte)(distance >> 8), 0 });
                string file = Path.Combine(TestHost.Folder, DateTime.Now.ToString("yyyyMMddHHmmss") + ".echo");
                DeviceUtilities.WriteEcho(file, echo.ToArray());
                VSensorEcho echoView = field<VSensorEcho>(view, "_sensorEcho");
                echoView.addFiles(new[] { file });
                echoView.setFrameInfo(echoView.Controls.Find("_cmbFrames", true).OfType<ComboAndButtons>().Single().SelectedItem);
                // Create a filter: the obstacle before the measured edge is masked; create
                click(view, "_btnEchoFilter_Click");
                // the surface's row is the measured one
                field<TableLayoutPanel>(view, "_tlpEchoFilter").Controls.OfType<CheckBox>().Where(c => c.Name.StartsWith("_ckbEchoFilter_Measure_")).Last().Checked = true;
                click(view, "_btnEchoFilterDefault_Click");
                drawn = view.getEchoFilter();
                return DialogResult.OK;
            }, logger =>
            {
                string written = Path.Combine(logger.Root, "system", "us.echo");
                for (int i = 0; i < 100 && !File.Exists(written); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
                Assert.Contains(drawn, b => b != 0);
                // the filter drawn, completed with zeros to the sensor's point count
                byte[] held = File.ReadAllBytes(written);
                Assert.Equal(drawn, held.Take(drawn.Length));
                Assert.All(held.Skip(drawn.Length), b => Assert.Equal(0, b));
            });
        }
    }
}
