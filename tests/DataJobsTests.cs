using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using com.zalrenex;
using com.zalrenex.binary.Datafiles.export;
using com.zalrenex.binary.export;
using com.zalrenex.units;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using com.zalrenex.welrilio.view;
using Newtonsoft.Json.Linq;
using SavedDefinitions = com.zalrenex.welrilio.view.exporter.ExporterServices;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// Data jobs on a saved device holding a type 5 binary file and a DV1 text file: the files
    /// read through the saved-data folder, exported with a shipped definition, and a drift filter.
    /// </summary>
    public class DataJobsTests : IDisposable
    {
        private const string Sn = "IJT3020-00000042";
        private static readonly DateTime T0 = new DateTime(2024, 3, 5, 10, 0, 0, DateTimeKind.Utc);
        private readonly string _dir;

        public DataJobsTests()
        {
            TestHost.UseTestFolder();
            // as the program's start does
            UnitHelper.DefaultUnitsProvider = Settings.Instance;
            _dir = Path.Combine(Path.GetTempPath(), "avelour-jobs-" + Guid.NewGuid().ToString("N"));
            DeviceUtilities.setSavedSensorsDataPath(Path.Combine(_dir, "SavedSensors"));
            string device = Path.Combine(_dir, "SavedSensors", Sn + " Tank");
            Directory.CreateDirectory(device);
            // type 5: version, id (5 letters, number on 3 bytes), 2 fields, cycle ms, max, count,
            // oldest, shift, creation, descriptors (id, size), then records (short height, float)
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((byte)5); w.Write(Encoding.ASCII.GetBytes("T3020")); w.Write(new byte[] { 42, 0, 0 });
            w.Write((byte)2);
            foreach (int v in new[] { 60000, 5, 5, 0, 0, (int)(T0 - new DateTime(1970, 1, 1)).TotalSeconds }) w.Write(v);
            w.Write((byte)14); w.Write((short)2); w.Write((byte)26); w.Write((short)4);
            for (int i = 0; i < 5; i++) { w.Write((short)(100 + i)); w.Write(20.5f + i); }
            File.WriteAllBytes(Path.Combine(device, "m_20240305_1000.bin"), ms.ToArray());
            // DV1: the header names the columns, each row holds date, device and values
            File.WriteAllText(Path.Combine(device, "d_20240305_1200.csv"), "DV1\tVersion\t14[0\t11[0\r\n"
                + "2024-03-05T12:00:00\t" + Sn + "\t200\t15.5\r\n2024-03-05T12:01:00\t" + Sn + "\t201\t16.5\r\n");
        }

        public void Dispose()
        {
            DeviceUtilities.setSavedSensorsDataPath(null);
            try { Directory.Delete(_dir, true); } catch { }
        }

        private List<DataFileInfo> savedFiles()
        {
            string device = Directory.GetDirectories(DeviceUtilities.getSavedSensorsDataPath())[0];
            var dir = (SavedFilesDirectory)SavedFilesManager.DEFAULT.findByPath(device);
            return dir.updateList(false, true, false).getDataFiles();
        }

        [Fact]
        public void TheDevicesFilesExportWithTheShippedDefinitionWhereTheUserChose()
        {
            List<DataFileInfo> files = savedFiles();
            // both formats belong to the device (the DV1 file by the id its rows carry)
            Assert.Equal(2, files.Count);
            Assert.All(files, f => Assert.Equal(Sn, f.getDeviceSn()));

            var sensor = new SensorDataProvidersExporter(Sn, Sn, "Tank", new Dictionary<string, string>());
            foreach (DataFileInfo f in files)
                sensor.AddDataProvider(f.getDataProvider(true));
            IExportDefinition csv = SavedDefinitions.getInstance().getSavedDefinitions(TestHost.Folder).Single(d => d.getName() == "CSV");
            string chosen = Path.Combine(_dir, "chosen");
            Directory.CreateDirectory(chosen);
            csv.setDirectory(chosen);
            Assert.True(csv.export(new ISensorExportInfos[] { sensor }, null, null));

            string[] lines = File.ReadAllLines(Path.Combine(chosen, Sn + ".csv"));
            Assert.Equal(1 + 5 + 2, lines.Length);
            // columns by data type: InternTemperature, Height, Conductivity
            Assert.Equal("2024-03-05 10:00:00,,100,20.5", lines[1]);
            Assert.StartsWith("2024-03-05 12:01:00,16.5,201", lines[7]);
        }

        [Fact]
        public void AFixedDriftStepIsWhollyAppliedFromItsDate()
        {
            IOneDataProvider height = savedFiles().Select(f => f.getDataProvider(true))
                .SelectMany(p => p.getOneDataProviders()).First(o => o.getDataTypeProbe().getImportNum() == 14);
            var step = new List<Doublet<DateTime, double>> { new Doublet<DateTime, double>(height.getFirstDataDate().AddMinutes(2), 5) };
            var drift = new OneDriftDataProvider("drift", height, new DriftFilterDefinition(step, true));
            Assert.Equal(0, drift.getOffsetAt(height.getFirstDataDate().AddMinutes(1)), 6);
            Assert.Equal(5, drift.getOffsetAt(height.getFirstDataDate().AddMinutes(2)), 6);
        }

        [Fact]
        public void AnImportedBackupsDeviceJoinsTheSavedDevicesAtOnce()
        {
            // a backup holding another device, as File > export all to zip writes it
            string other = Path.Combine(_dir, "other");
            Directory.CreateDirectory(Path.Combine(other, "IJT3020-00000077 Well"));
            File.Copy(Directory.GetFiles(Directory.GetDirectories(DeviceUtilities.getSavedSensorsDataPath())[0], "*.bin")[0],
                Path.Combine(other, "IJT3020-00000077 Well", "m_20240305_1000.bin"));
            string zip = Path.Combine(_dir, "backup.zip");
            new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(zip, other, true, null);
            Assert.Single(SavedFilesManager.DEFAULT.getDirectories());
            var notices = new List<string>();
            EventHandler<GEventArgs2<string, object>> saved = (s, e) => notices.Add(e.Value);
            SavedFilesManager.DEFAULT.SomethingSaved += saved;
            Assert.True(DeviceUtilities.LoadAsZip(zip));
            SavedFilesManager.DEFAULT.SomethingSaved -= saved;

            Assert.Single(SavedFilesManager.DEFAULT.getDirectories("IJT3020-00000077"));
            Assert.Contains("IJT3020-00000077", notices);
        }

        [Fact]
        public void TheFilterWindowBuildsADriftFilterOfTheDevicesHeight()
        {
            // the window's texts, as the main window has read them
            LocalDirectory.BaseTranslation.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, true, true);
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
            // as the device list's "create a filter" on a data row, then the drift kind chosen
            ISavedInfos device = SavedFilesManager.DEFAULT.getDevicesBySn(false)[Sn];
            var form = new com.zalrenex.welrilio.view.Forms.FilterCreation();
            form.newFilter(device, savedFiles()[0]);
            var window = (com.zalrenex.welrilio.view.Forms.SpecificControls.FilterConfiguration)form.Controls.Find("filterConfiguration1", true)[0];
            var type = (System.Windows.Forms.ComboBox)window.Controls.Find("_cmbFilterType", true)[0];
            type.SelectedValue = window.availableFilters.OfType<com.zalrenex.welrilio.view.Forms.SpecificControls.DriftFilterConfiguration>().Single();

            // what Show hands to the graph
            Assert.IsType<DriftFilterDefinition>(window.Filter.Definition);
            Assert.NotNull(window.Filter.getProvider(device));
        }

        [Fact]
        public void TheDriftWindowShowsTheRowsOfTheFilterItEdits()
        {
            LocalDirectory.BaseTranslation.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, true, true);
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
            // as the filter window's drift kind: a fixed drift of two steps opened in it
            var window = new com.zalrenex.welrilio.view.Forms.SpecificControls.DriftFilterConfiguration();
            var steps = new List<Doublet<DateTime, double>> { new Doublet<DateTime, double>(T0, 1), new Doublet<DateTime, double>(T0.AddHours(1), 2) };
            window.Filter = new DriftFilterDefinition(steps, true);

            var shown = new List<com.zalrenex.welrilio.view.Forms.SpecificControls.DriftFilterConfiguration.OneDriftElement>();
            var controls = new Stack<System.Windows.Forms.Control>(new[] { (System.Windows.Forms.Control)window });
            while (controls.Count > 0)
                foreach (System.Windows.Forms.Control c in controls.Pop().Controls)
                {
                    if (c is com.zalrenex.welrilio.view.Forms.SpecificControls.DriftFilterConfiguration.OneDriftElement d && d.Parent.Visible)
                        shown.Add(d);
                    controls.Push(c);
                }
            // no row of the window's first empty rows is left beside the filter's
            Assert.Equal(2, shown.Count);
            Assert.Equal(2, ((DriftFilterDefinition)window.Filter).Offset.Count);
        }

        [Fact]
        public void ADroppedCsvJoinsItsDeviceAndAnUnknownFileIsRefused()
        {
            // as the device list's drop (SavedList.dropFileIn): the file's type by its name, its device by its rows
            string dropped = Path.Combine(_dir, "d_20240306_0800.csv");
            File.WriteAllText(dropped, "DV1\tVersion\t14[0\r\n2024-03-06T08:00:00\tIJT3020-00000099\t300\r\n");
            Assert.False(SavedFilesDirectory.isValidDataFileName("notes.txt"));
            Assert.True(SavedFilesDirectory.isValidDataFileName(Path.GetFileName(dropped)));
            IDataProvider provider = com.zalrenex.binary.datafile.BinaryFileDataProvider.fromFile(dropped, "");

            DataFileInfo[] saved = SavedFilesManager.DEFAULT.saveData(new[] { new MemoryFile(dropped, File.ReadAllBytes(dropped)) }, provider.getDeviceSn(), null);

            Assert.Equal("IJT3020-00000099", provider.getDeviceSn());
            Assert.Equal(File.ReadAllBytes(dropped), File.ReadAllBytes(saved.Single().getFilePath()));
            Assert.Single(SavedFilesManager.DEFAULT.getDirectories("IJT3020-00000099"));
        }

        [Fact]
        public void ADeletedFileLeavesTheDevicesListAtOnce()
        {
            DataFileInfo file = savedFiles().Single(f => f.getFileName().EndsWith(".bin"));
            var notices = new List<string>();
            EventHandler<GEventArgs2<string, object>> saved = (s, e) => notices.Add(e.Value);
            SavedFilesManager.DEFAULT.SomethingSaved += saved;
            // as the device list's "delete" on a data row
            file.moveTo(null);
            SavedFilesManager.DEFAULT.SomethingSaved -= saved;

            Assert.Contains(Sn, notices);
            Assert.DoesNotContain(SavedFilesManager.DEFAULT.getDevicesBySn(false)[Sn].getDataFiles(), f => f.getFileName().EndsWith(".bin"));
        }

        [Fact]
        public void TheDevicesListKeepsEveryRetrievalOfTheSameDate()
        {
            // two more files recorded while the device's clock was unset: dates before the valid ones,
            // so each is its own retrieval, both ending at the same date
            string device = Directory.GetDirectories(DeviceUtilities.getSavedSensorsDataPath())[0];
            File.WriteAllText(Path.Combine(device, "d_20240306_0800.csv"), "DV1\tVersion\t14[0\r\n1999-01-01T00:00:00\t" + Sn + "\t300\r\n1999-01-01T00:01:00\t" + Sn + "\t301\r\n");
            File.WriteAllText(Path.Combine(device, "d_20240306_0900.csv"), "DV1\tVersion\t14[0\r\n1999-01-01T00:00:00\t" + Sn + "\t310\r\n1999-01-01T00:01:00\t" + Sn + "\t311\r\n");
            List<DataFileInfo> files = savedFiles();
            // as the device list's retrievals (Element, GroupFiles)
            Dictionary<DateTime, List<DataFileInfo>> retrievals = BaseDataFileInfo.findDataProvidersRetrievals(files);
            Assert.Equal(files.Count, retrievals.Values.Sum(r => r.Count));
        }

        [Fact]
        public void ARecordingsSummaryKeepsTheDataTypesOfItsFile()
        {
            // as the saved devices list reads a recording: its summary (.nfo) written from the file, then read back
            string file = Directory.GetFiles(Directory.GetDirectories(DeviceUtilities.getSavedSensorsDataPath())[0], "*.bin")[0];
            var recording = new SavedDeviceData(file);
            Assert.Equal(new[] { DataTypeManager.getDTId(14), DataTypeManager.getDTId(26) }, recording.getDataTypes());
            Assert.Equal(recording.getDataTypes(), new SavedDeviceData(file).getDataTypes());
        }

        /// <summary>The export window, its state check (Export's testOverflow) called as Export calls it.</summary>
        private class ExportWindow : com.zalrenex.welrilio.view.Forms.VExportNew
        {
            /// <summary>(Device <paramref name="before"/>, without saved states, is checked first.)</summary>
            public string StateCheck(SensorDataProvidersExporter s, DateTime? begin, DateTime? end, IDataTypeProbe state,
                List<KeyValuePair<SensorDataProvidersExporter, IDataProvider>> added, SortedList<DateTime, bool?> savedStates, SensorDataProvidersExporter before = null)
            {
                var saved = new Dictionary<SensorDataProvidersExporter, Dictionary<int, SortedList<DateTime, bool?>>> { { s, new Dictionary<int, SortedList<DateTime, bool?>> { { 0, savedStates } } } };
                var devices = before == null ? new List<SensorDataProvidersExporter> { s } : new List<SensorDataProvidersExporter> { before, s };
                return testOverflow(devices, null, begin, end, new List<IDataTypeProbe> { state }, added, saved)[s][state].ToString();
            }
        }

        [Fact]
        public void AnExportEndingBeforeTheFirstStateTakesTheSavedStateBeforeTheEnd()
        {
            LocalDirectory.BaseTranslation.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, true, true);
            TranslationManager.Default.InsertResourceManager(LocalDirectory.BaseTranslation);
            // a device's recorded states (boolean, type 20) from T0; the period has no start and ends a day before
            IDataTypeProbe state = DataTypeProbe.get(20, 0);
            var dp = new SimpleDataProvider("d", Sn, new[] { state }, new IMeasurement[] {
                new Measurement(T0, new[] { state }, new object[] { true }), new Measurement(T0.AddHours(1), new[] { state }, new object[] { false }) }, T0, T0);
            var s = new SensorDataProvidersExporter(Sn, Sn, "Tank", new Dictionary<string, string>());
            s.AddDataProvider(dp);
            DateTime end = T0.AddDays(-1);
            var added = new List<KeyValuePair<SensorDataProvidersExporter, IDataProvider>>();
            using (var window = new ExportWindow())
            {
                // a configuration saved before the end gives the state from its date to the end
                Assert.Equal("DURING_VALUE", window.StateCheck(s, null, end, DataTypeProbe.get(20, 255), added, new SortedList<DateTime, bool?> { { T0.AddDays(-2), true } }));
                Assert.Equal(new[] { T0.AddDays(-2), end }, added.Select(a => a.Value.getFirstDataDate()).OrderBy(d => d));
                // one saved after the end only: the device seems to start after the period
                Assert.Equal("SEEMS_TO_START_AFTER", window.StateCheck(s, null, end, DataTypeProbe.get(20, 255), added, new SortedList<DateTime, bool?> { { T0.AddHours(-1), true } }));
                // no period: the state saved before the first recorded one is added too
                added.Clear();
                Assert.Equal("DURING_VALUE", window.StateCheck(s, null, null, DataTypeProbe.get(20, 255), added, new SortedList<DateTime, bool?> { { T0.AddDays(-2), true } }));
                Assert.Equal(T0.AddDays(-2), added.Single().Value.getFirstDataDate());
                // checked after a device recorded days later: its own states' dates decide, the state saved after its last is added
                var other = new SensorDataProvidersExporter("IJABCDE-00000009", "IJABCDE-00000009", "Well", new Dictionary<string, string>());
                other.AddDataProvider(new SimpleDataProvider("o", "IJABCDE-00000009", new[] { state }, new IMeasurement[] {
                    new Measurement(T0.AddDays(5), new[] { state }, new object[] { true }), new Measurement(T0.AddDays(6), new[] { state }, new object[] { false }) }, T0, T0));
                added.Clear();
                window.StateCheck(s, null, null, DataTypeProbe.get(20, 255), added, new SortedList<DateTime, bool?> { { T0.AddDays(5).AddHours(12), true } }, other);
                Assert.Contains(added, a => a.Key == s && a.Value.getFirstDataDate() == T0.AddDays(5).AddHours(12));
            }
        }

        [Fact]
        public void AnExportWithAStateColumnAndNoListOfNeededTypesWritesItsFile()
        {
            // a saved definition with a column of the state (boolean) type and no list of needed data types
            string defs = Path.Combine(_dir, "definitions"), chosen = Path.Combine(_dir, "chosen");
            Directory.CreateDirectory(defs);
            Directory.CreateDirectory(chosen);
            File.WriteAllText(Path.Combine(defs, "States.exp"), "<object type=\"com.zalrenex.binary.export.ExportDefinition, Avelour\"><_name>States</_name><_fileType>CSV</_fileType>"
                + "<_columns><item type=\"com.zalrenex.binary.export.columns.DataColumn, Avelour\"><_dataType>14</_dataType><_probe>0</_probe><_name>Height</_name></item>"
                + "<item type=\"com.zalrenex.binary.export.columns.TimeElapsedSinceColumn, Avelour\"><_dataType>" + DataTypeProbe.fromDataType(DataTypes.BOOLEAN).getDataType()
                + "</_dataType><_probe>255</_probe><_test><_test>eq</_test><_testValue>1</_testValue></_test><_name>Overflow</_name></item></_columns><_neededDataTypes null=\"true\" />"
                + "<_extension type=\"com.zalrenex.binary.export.exporter.csv.CsvExportDefinitionExtender, Avelour\"><_exportFileName><_path>{root:userSelect}/{sn}</_path></_exportFileName></_extension></object>");
            IExportDefinition states = SavedDefinitions.getInstance().getSavedDefinitions(defs).Single();
            Settings.Instance.setExportDirectory("States", chosen);
            // as the measures window's Export: the device's data, then the definition chosen and Export
            var device = new CombinedDataProvider(null, Sn, savedFiles().Select(f => f.getDataProvider(true)).ToArray());
            device.setDeviceSn(Sn);
            using (var window = new com.zalrenex.welrilio.view.Forms.VExportNew())
            {
                window.setData(new Dictionary<string, Doublet<CombinedDataProvider, IOneDataProvider[]>> { { Sn, new Doublet<CombinedDataProvider, IOneDataProvider[]>(device, device.getOneDataProviders()) } });
                window.setAvailableExportDefinition(new[] { states });
                window.setType(states);
                window.Export();
                // the Export button comes back once the export has finished
                System.Windows.Forms.Control button = window.Controls.Find("_btnExport", true)[0];
                for (int i = 0; i < 100 && !button.Enabled; i++)
                    System.Threading.Thread.Sleep(100);
                Assert.Equal("\"Date\",\"Height\",\"Overflow\"", File.ReadAllLines(Path.Combine(chosen, Sn + ".csv"))[0]);
            }
        }

        [Fact]
        public void AChangedFileShowsItsNewDataTypesInTheDevicesList()
        {
            DataFileInfo file = savedFiles().Single(f => f.getFileName().EndsWith(".bin"));
            Assert.Equal(2, file.getDataTypes(true).Count);
            // the device's file written again with its height alone
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((byte)5); w.Write(Encoding.ASCII.GetBytes("T3020")); w.Write(new byte[] { 42, 0, 0 });
            w.Write((byte)1);
            foreach (int v in new[] { 60000, 5, 5, 0, 0, (int)(T0 - new DateTime(1970, 1, 1)).TotalSeconds }) w.Write(v);
            w.Write((byte)14); w.Write((short)2);
            for (int i = 0; i < 5; i++) w.Write((short)(100 + i));
            File.WriteAllBytes(file.getFilePath(), ms.ToArray());
            File.SetLastWriteTime(file.getFilePath(), DateTime.Now.AddMinutes(1));

            Assert.True(file.update());
            Assert.Single(file.getDataTypes(true));
        }

        /// <summary>
        /// A type 5 file of the device: count records (height 1000.., conductivity 20.5..) one cycle
        /// apart from start, as a measure file dropped on the graph window.
        /// </summary>
        private string measureFile(string name, DateTime start, int count, int cycleMs)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write((byte)5); w.Write(Encoding.ASCII.GetBytes("T3020")); w.Write(new byte[] { 42, 0, 0 });
            w.Write((byte)2);
            foreach (int v in new[] { cycleMs, count, count, 0, 0, (int)(start - new DateTime(1970, 1, 1)).TotalSeconds }) w.Write(v);
            w.Write((byte)14); w.Write((short)2); w.Write((byte)26); w.Write((short)4);
            for (int i = 0; i < count; i++) { w.Write((short)(1000 + i % 100)); w.Write(20.5f + i % 10); }
            string path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, ms.ToArray());
            return path;
        }

        /// <summary>
        /// The graph window of the main window and its page: the page's socket on the program's
        /// server, its messages kept in order (text as JSON, data frames as their doubles).
        /// </summary>
        private class GraphPage : IDisposable
        {
            public readonly CGraphWindow Graph;
            private readonly AvelourMain _main = ViewServices.getInstance().createApp();
            private WebSockets.Server.WebServer _server;
            private ClientWebSocket _ws;
            private readonly System.Collections.Concurrent.BlockingCollection<object> _messages = new System.Collections.Concurrent.BlockingCollection<object>();

            public GraphPage()
            {
                LocalDirectory.BaseTranslation.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, true, true);
                Graph = ControllerServices.getInstance().GetGraphWindow(null);
                Graph.GetView();
            }

            /// <summary>The page opened: its first fill.</summary>
            public List<object> Open()
            {
                _server = WebPagesTests.startServer(out int port);
                // off the window's thread, whose context would wait for it
                _ws = Task.Run(() => WebPagesTests.open(port, "graph?confId=_GRAPH_" + Graph.GraphId)).Result;
                Task.Run(async () =>
                {
                    byte[] buffer = new byte[64 * 1024];
                    while (_ws.State == WebSocketState.Open)
                    {
                        var data = new MemoryStream();
                        WebSocketReceiveResult r;
                        do
                        {
                            r = await _ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                            data.Write(buffer, 0, r.Count);
                        } while (!r.EndOfMessage);
                        byte[] bytes = data.ToArray();
                        if (r.MessageType == WebSocketMessageType.Text)
                            _messages.Add(JObject.Parse(Encoding.UTF8.GetString(bytes)));
                        else if (r.MessageType == WebSocketMessageType.Binary)
                            _messages.Add(Enumerable.Range(0, bytes.Length / 8).Select(i => BitConverter.ToDouble(bytes, 8 * i)).ToArray());
                    }
                });
                return Next("GRAPH_SENDING_END");
            }

            /// <summary>The messages up to the next text message of that type, which is last.</summary>
            public List<object> Next(string type)
            {
                var seen = new List<object>();
                object m;
                do
                {
                    Assert.True(_messages.TryTake(out m, 60000), "no " + type);
                    seen.Add(m);
                } while (!(m is JObject) || (string)((JObject)m)["type"] != type);
                return seen;
            }

            /// <summary>What the page sends: {type, ackId, confId, data: {GraphElement, Index, Data}}.</summary>
            public void Send(string type, string ackId, object data = null)
            {
                var msg = new JObject { ["type"] = type, ["ackId"] = ackId, ["confId"] = "_GRAPH_" + Graph.GraphId };
                if (data != null) msg["data"] = JObject.FromObject(data).ToString();
                WebPagesTests.send(_ws, msg).Wait();
            }

            /// <summary>The data frames' values per info index (time, value pairs after each segment's start).</summary>
            public static Dictionary<int, List<double>> Values(IEnumerable<object> messages)
            {
                var values = new Dictionary<int, List<double>>();
                foreach (double[] frame in messages.OfType<double[]>())
                    for (int p = 1; p + 3 <= frame.Length; p += 3 + (int)frame[p + 1])
                    {
                        if (!values.ContainsKey((int)frame[p])) values[(int)frame[p]] = new List<double>();
                        values[(int)frame[p]].AddRange(frame.Skip(p + 3).Take((int)frame[p + 1]).Where((v, i) => i % 2 == 1));
                    }
                return values;
            }

            public void Dispose()
            {
                Graph.Close();
                _server?.Dispose();
                _ws?.Dispose();
                _main.Dispose();
            }
        }

        [Fact]
        public void DataDroppedAfterTheChartReorderedItsCurvesGoesToTheCurvesOfItsTypes()
        {
            using (var page = new GraphPage())
            {
                page.Open();
                page.Graph.AddProvidersFromDropEventFiles(new List<string> { measureFile("m_first.bin", T0, 5, 60000) });
                JObject infos = (JObject)page.Next("GRAPH_SENDING_END").OfType<JObject>().First(m => m["data"]?["infos"] != null)["data"]["infos"];
                int height = (int)infos.Properties().Single(i => i.Name.StartsWith("Height")).Value["index"];
                // the chart's curves swapped, as the page tells it
                page.Send("GRAPH_UPDATE", "u1", new { GraphElement = "INFOS", Index = 1, Data = new { index = 0 } });
                page.Send("GRAPH_UPDATE", "u0", new { GraphElement = "INFOS", Index = 0, Data = new { index = 1 } });
                page.Next("GRAPH_UPDATED");
                page.Next("GRAPH_UPDATED");

                page.Graph.AddProvidersFromDropEventFiles(new List<string> { measureFile("m_next.bin", T0.AddHours(1), 5, 60000) });

                Dictionary<int, List<double>> sent = GraphPage.Values(page.Next("GRAPH_SENDING_END"));
                Assert.Equal(new[] { 1000.0, 1001, 1002, 1003, 1004 }, sent[1 - height]);
                Assert.Equal(new[] { 20.5, 21.5, 22.5, 23.5, 24.5 }, sent[height]);
            }
        }

        [Fact]
        public void TwoFilesOfTheDeviceOpenedBeforeTheGraphsPageAreBothShownOnIt()
        {
            using (var page = new GraphPage())
            {
                // as the device list's double-clicks on the two files, the page not yet opened
                page.Graph.AddProviders(com.zalrenex.binary.datafile.BinaryFileDataProvider.fromFile(measureFile("m_first.bin", T0, 5, 60000), Sn));
                page.Graph.AddProviders(com.zalrenex.binary.datafile.BinaryFileDataProvider.fromFile(measureFile("m_next.bin", T0.AddHours(1), 5, 60000), Sn));

                Dictionary<int, List<double>> shown = GraphPage.Values(page.Open());
                Assert.Equal(new[] { 10, 10 }, shown.Values.Select(v => v.Count));
            }
        }

        [Fact]
        public void AFileDroppedOnTheGraphBeforeItsPageIsShownOnIt()
        {
            using (var page = new GraphPage())
            {
                page.Graph.AddProvidersFromDropEventFiles(new List<string> { measureFile("m_first.bin", T0, 5, 60000) });

                Dictionary<int, List<double>> shown = GraphPage.Values(page.Open());
                Assert.Equal(new[] { 5, 5 }, shown.Values.Select(v => v.Count));
            }
        }

        /// <summary>
        /// The page opened on a shown file, then a file a day before it and one a day after it
        /// dropped: 160000 measures of each type, over the 150000 of a frame.
        /// </summary>
        private void dropLargeFilesAroundAShownOne(GraphPage page)
        {
            page.Open();
            page.Graph.AddProvidersFromDropEventFiles(new List<string> { measureFile("m_mid.bin", T0.AddDays(1), 5, 60000) });
            page.Next("GRAPH_SENDING_END");
            page.Graph.AddProvidersFromDropEventFiles(new List<string> { measureFile("m_before.bin", T0, 80000, 1000), measureFile("m_after.bin", T0.AddDays(2), 80000, 1000) });
        }

        [Fact]
        public void FilesDroppedAroundTheShownOneSendEachMeasureOnceAcrossSeveralFrames()
        {
            using (var page = new GraphPage())
            {
                dropLargeFilesAroundAShownOne(page);

                Dictionary<int, List<double>> sent = GraphPage.Values(page.Next("GRAPH_SENDING_END"));
                Assert.Equal(new[] { 160000, 160000 }, sent.Values.Select(v => v.Count));
            }
        }

        [Fact]
        public void ACurveDeletedWhileDataIsSentGoesOnceTheDataIsSent()
        {
            using (var page = new GraphPage())
            {
                dropLargeFilesAroundAShownOne(page);

                // the page's delete of the first curve, while the data comes
                page.Next("GRAPH_SENDING_START");
                page.Send("GRAPH_DELETE", "d0", new { GraphElement = "INFOS", Index = 0 });

                List<object> sending = page.Next("GRAPH_SENDING_END");
                Assert.DoesNotContain(sending, m => m is JObject && (string)((JObject)m)["type"] == "GRAPH_DELETED");
                Assert.Equal(new[] { 160000, 160000 }, GraphPage.Values(sending).Values.Select(v => v.Count));
                Assert.True((bool)((JObject)page.Next("GRAPH_DELETED").Last())["isSuccessful"]);
                Assert.Single(page.Graph.GraphInfos);
            }
        }

        [Fact]
        public void TheDefaultViewAskedWhileDataIsSentComesOnceTheDataIsSent()
        {
            using (var page = new GraphPage())
            {
                dropLargeFilesAroundAShownOne(page);

                // the page's Default view, while the data comes
                page.Next("GRAPH_SENDING_START");
                page.Send("GRAPH_RESTORE", "r0");

                Assert.Equal(new[] { 160000, 160000 }, GraphPage.Values(page.Next("GRAPH_SENDING_END")).Values.Select(v => v.Count));
                Assert.True((bool)((JObject)page.Next("GRAPH_RESTORED").Last())["isSuccessful"]);
                Assert.Equal(2, page.Graph.GraphInfos.Count);
            }
        }
    }
}
