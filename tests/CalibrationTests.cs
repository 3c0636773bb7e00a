using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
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
    /// The ultrasound calibration against a logger (the stand-in, a GSM box whose board carries the
    /// level sensor), as CCalibrate joins it: the parameters written, held by the logger and its next echo taken with them.
    /// </summary>
    [Collection("JsonConfigReader")]
    public class CalibrationTests
    {
        public CalibrationTests()
        {
            TestHost.UseTestFolder();
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
            com.zalrenex.units.UnitHelper.DefaultTimezoneProvider = Settings.Instance;
            com.zalrenex.units.UnitHelper.DefaultUnitsProvider = Settings.Instance;
        }

        private static void reload(WijiCom com, IJIDevice device)
        {
            device.setLoadedParams((MemoryFile[])com.runExtendedAction(device.getDeviceId(), V3GetConfig.instance), true, true, true);
        }

        [Fact]
        public void CalibratedParametersAreWrittenToTheLoggerAndReadBackAndItsShotFollowsThem()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--board", "0011/01"))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "CALFT01=" + logger.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI CALFT01");
                    var state = (DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full);
                    var device = new IJIDevice(logger.Serial);
                    device.getDeviceState().fromWijilibState(state.InnerState);
                    reload(com, device);
                    // The device page's calibration field names the level sensor's block (CDeviceWeb "VCalibrate").
                    IUsCapabilities us = new USCapabilities(device, "LevelSensor");
                    // The copy CCalibrate keeps (clone) given the values of toDictionary, which hands its numbers on as ints.
                    IUsCapabilities copy = us.clone();
                    copy.fromDictionary(us.toDictionary());
                    Assert.Equal(Math.Truncate(us.getResolution()), copy.getResolution());

                    // The window's values (VCalibrate.getParams) taken by CCalibrate.saveParams; the
                    // filter coefficient is beyond its limit (0..100) and is not taken as typed.
                    us.fromDictionary(new Dictionary<string, object> { ["voltage"] = 100, ["pulseNumber"] = 20, ["OrdonneeFiltre"] = 40, ["CoefFiltre"] = 250 });
                    us.setEchoFilter(new byte[0]);
                    IActionParameters write = CommunicationServices.getInstance().LaunchWriteUsParamsAction(us, false, true);
                    com.runExtendedAction(logger.Serial, write);
                    string[] script = File.ReadAllLines(Path.Combine(logger.Root, "system", "conf", "us.sh"));
                    Assert.Contains("voltage=100", script);
                    Assert.Contains("slopeFilterHeight=40", script);
                    Assert.Contains("slopeFilterCoef=100", script);

                    // The next shot (GetEchoAction) is taken with them.
                    byte[] frame = (byte[])com.runExtendedAction(logger.Serial, CommunicationServices.getInstance().GetAction_GetEcho(us, false));
                    var echo = new EchoInfo(frame, -1);
                    Assert.Equal(100, echo.getVAlim());
                    Assert.Equal(20, echo.getNbPulses());
                }
                finally
                {
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                }
            }
        }
    

        [Fact]
        public void AnEchoFileOpenedInTheEchoViewShowsTheEdgesOfItsRecalculationAndReachesTheCalibration()
        {
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--board", "0011/01"))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "CALFT02=" + logger.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI CALFT02");
                    var state = (DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full);
                    var device = new IJIDevice(logger.Serial);
                    device.getDeviceState().fromWijilibState(state.InnerState);
                    reload(com, device);
                    IUsCapabilities us = new USCapabilities(device, "LevelSensor");
                    byte[] frame = (byte[])com.runExtendedAction(logger.Serial, CommunicationServices.getInstance().GetAction_GetEcho(us, false));
                    // An obstacle half way to the water surface (the highest point after the shot's own pulse).
                    int surface = Enumerable.Range(30, frame.Length - 31).OrderByDescending(i => frame[i]).First();
                    for (int i = -4; i <= 4; i++)
                        frame[(surface + 18) / 2 + i] = (byte)(200 - 20 * Math.Abs(i));
                    // The echo kept as the calibration keeps it (DeviceUtilities.WriteEcho), opened in the echo view.
                    string file = Path.Combine(TestHost.Folder, DateTime.Now.ToString("yyyyMMddHHmmss") + ".echo");
                    DeviceUtilities.WriteEcho(file, frame);
                    var view = new VSensorEcho();
                    var form = new System.Windows.Forms.Form();
                    form.Controls.Add(view);
                    form.Show();
                    view.setParameters(us);
                    int changes = 0;
                    view.EchoChanged += (s, e) => changes++;
                    view.addFiles(new[] { file });
                    var combo = view.Controls.Find("_cmbFrames", true).OfType<ComboAndButtons>().Single();
                    // The frame the list shows first, handed on as its selection handler does.
                    view.setFrameInfo(combo.SelectedItem);
                    Assert.True(changes > 0);
                    VSensorEchoGraph graph = view.Controls.Find("vSensorEchoGraph1", true).OfType<VSensorEchoGraph>().Single();
                    Assert.Equal(frame, graph.getEcho().getFrame());
                    // The edges drawn are those the echo classes find again on the same frame for the same sensor.
                    var again = new EchoInfo(frame, 66);
                    us.updateEchoInfo(again);
                    again.setSensor(us);
                    again.setEchoFilter(us.getEchoFilter(), new byte[0]);
                    double[] expected = again.getEdges().Where(e => !e.ContainsValue).Select(e => e.EdgeDistance).ToArray();
                    string obstacles = TranslationManager.Default.t("VSensorEchoGraph_Curve_Obstacles_Title");
                    double[] drawn = graph.GraphPane.CurveList.Where(c => c.Label.Text == obstacles).Select(c => c.Points[0].X).ToArray();
                    Assert.NotEmpty(drawn);
                    Assert.Equal(expected, drawn);
                    form.Dispose();
                }
                finally
                {
                    foreach (WijiCom c in WijiManager.Instance.getCommunications().ToList())
                        c.Dispose();
                    Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", null);
                }
            }
        }
    }
}
