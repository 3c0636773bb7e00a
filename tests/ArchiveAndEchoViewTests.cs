using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using com.zalrenex;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.welrilio.view;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.comport;
using com.zalrenex.wijilib.config;
using Logger;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// The device list's archive on a saved device, and the echo view showing the echoes it is
    /// given one after the other (an .echo file dropped on the calibration's echo view).
    /// </summary>
    [Collection("JsonConfigReader")]
    public class ArchiveAndEchoViewTests : IDisposable
    {
        private const string Sn = "IJT3020-00000043";
        private readonly string _dir;

        public ArchiveAndEchoViewTests()
        {
            TestHost.UseTestFolder();
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
            com.zalrenex.units.UnitHelper.DefaultTimezoneProvider = Settings.Instance;
            com.zalrenex.units.UnitHelper.DefaultUnitsProvider = Settings.Instance;
            _dir = Path.Combine(Path.GetTempPath(), "avelour-jobs2-" + Guid.NewGuid().ToString("N"));
            DeviceUtilities.setSavedSensorsDataPath(Path.Combine(_dir, "SavedSensors"));
        }

        public void Dispose()
        {
            DeviceUtilities.setSavedSensorsDataPath(null);
            try { Directory.Delete(_dir, true); } catch { }
        }

        [Fact]
        public void AnArchivedFileLeavesTheListAtOnceAndShowsAmongTheArchivedItems()
        {
            string device = Path.Combine(_dir, "SavedSensors", Sn + " Tank");
            Directory.CreateDirectory(device);
            foreach (int hour in new[] { 8, 12 })
                File.WriteAllText(Path.Combine(device, "d_20240305_" + hour.ToString("00") + "00.csv"), "DV1\tVersion\t14[0\r\n"
                    + "2024-03-05T" + hour.ToString("00") + ":00:00\t" + Sn + "\t" + hour + "\r\n");
            DataFileInfo file = SavedFilesManager.DEFAULT.getDevicesBySn(false)[Sn].getDataFiles().Single(f => f.getFileName().Contains("_0800"));
            var notices = new List<string>();
            EventHandler<GEventArgs2<string, object>> saved = (s, e) => notices.Add(e.Value);
            SavedFilesManager.DEFAULT.SomethingSaved += saved;
            // as the device list's "archive" on the file's row
            new Element(Element.ElementType.OneFile, null, file.getFileName(), file).setArchived(true);
            SavedFilesManager.DEFAULT.SomethingSaved -= saved;

            // the list is told, and rebuilt without it
            Assert.Contains(Sn, notices);
            Assert.Single(SavedFilesManager.DEFAULT.getDevicesBySn(false)[Sn].getDataFiles());
            // "show archived items" (SavedList hands null) lists it again, archived
            List<DataFileInfo> all = SavedFilesManager.DEFAULT.getDevicesBySn(null)[Sn].getDataFiles();
            Assert.Equal(2, all.Count);
            Assert.True(all.Single(f => f.getFileName().Contains("_0800")).isArchived());
        }

        [Fact]
        public void AnEchoChosenAfterAnotherInTheEchoViewShowsItsOwnEdges()
        {
            JsonConfigReader.Instance.ReadBoardsInfos(true, Path.Combine(TestHost.Folder, "HardwareConfig"));
            JsonConfigReader.Instance.ReadConfigTemplates(true, Path.Combine(TestHost.Folder, "HardwareConfig"), Path.Combine(TestHost.Folder, "UserHardwareConfig"));
            DeviceInformations.setBoardInfosReader(JsonConfigReader.Instance);
            using (LoggerHost logger = LoggerHost.Start("--port", "0", "--board", "0011/01"))
            {
                Environment.SetEnvironmentVariable("AVELOUR_FTDI_PORTS", "ECHO2T=" + logger.Port);
                try
                {
                    TestHost.SearchLines();
                    WijiCom com = WijiManager.Instance.getCommunications().Single(c => c.CommunicationInterface?.ToString() == "FTDI ECHO2T");
                    var state = (DeviceState)com.runExtendedAction(logger.Serial, GetSensorState.full);
                    var device = new IJIDevice(logger.Serial);
                    device.getDeviceState().fromWijilibState(state.InnerState);
                    device.setLoadedParams((MemoryFile[])com.runExtendedAction(device.getDeviceId(), V3GetConfig.instance), true, true, true);
                    IUsCapabilities us = new USCapabilities(device, "LevelSensor");
                    byte[] first = (byte[])com.runExtendedAction(logger.Serial, CommunicationServices.getInstance().GetAction_GetEcho(us, false));
                    // the second echo: its water surface 20 samples further
                    int surface = Enumerable.Range(30, first.Length - 31).OrderByDescending(i => first[i]).First();
                    byte[] second = (byte[])first.Clone();
                    for (int i = surface - 8; i <= surface + 8; i++)
                    {
                        second[i + 20] = first[i];
                        second[i] = 0;
                    }
                    // kept as the calibration keeps its echoes, both dropped on the echo view
                    string[] files = { Path.Combine(_dir, "20240305100000.echo"), Path.Combine(_dir, "20240305110000.echo") };
                    DeviceUtilities.WriteEcho(files[0], first);
                    DeviceUtilities.WriteEcho(files[1], second);
                    var view = new VSensorEcho();
                    var form = new System.Windows.Forms.Form();
                    form.Controls.Add(view);
                    form.Show();
                    view.setParameters(us);
                    view.addFiles(files);
                    var frames = view.Controls.Find("_cmbFrames", true).OfType<ComboAndButtons>().Single();
                    VSensorEchoGraph graph = view.Controls.Find("vSensorEchoGraph1", true).OfType<VSensorEchoGraph>().Single();
                    string obstacles = TranslationManager.Default.t("VSensorEchoGraph_Curve_Obstacles_Title");
                    var drawn = new List<double[]>();
                    // each frame chosen in turn, as the frame list's selection hands it on
                    foreach (object frame in frames.Items)
                    {
                        view.setFrameInfo(frame);
                        drawn.Add(graph.GraphPane.CurveList.Where(c => c.Label.Text == obstacles).Select(c => c.Points[0].X).ToArray());
                    }

                    Assert.Equal(2, drawn.Count);
                    for (int f = 0; f < 2; f++)
                    {
                        // the edges the echo classes find again on that frame for the same sensor
                        var again = new EchoInfo(f == 0 ? first : second, 66);
                        us.updateEchoInfo(again);
                        again.setSensor(us);
                        again.setEchoFilter(us.getEchoFilter(), new byte[0]);
                        Assert.Equal(again.getEdges().Where(e => !e.ContainsValue).Select(e => e.EdgeDistance), drawn[f]);
                    }
                    Assert.NotEqual(drawn[0], drawn[1]);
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
