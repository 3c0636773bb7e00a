using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using com.zalrenex;
using com.zalrenex.binary.Datafiles.export;
using com.zalrenex.binary.datafile;
using com.zalrenex.binary.export;
using com.zalrenex.binary.export.columns;
using com.zalrenex.binary.export.exporter;
using com.zalrenex.binary.export.exporter.csv;
using com.zalrenex.binary.export.exporter.excel;
using com.zalrenex.units;
using NPOI.HSSF.UserModel;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// Parts 006 and 005: the device data files (binary formats 3 to 9, DV1 text) read back, and
    /// measures exported to CSV, tab, Lern and Excel files, with computed columns.
    /// </summary>
    public class BinaryExportTests : IDisposable
    {
        /// <summary>
        /// The user has chosen no unit: columns show the base units. (The program's Settings
        /// plays this part.)
        /// </summary>
        private class NoUserUnits : IUserUnitsProvider
        {
            public Unit getUnit(string dataType, bool forConfiguration, bool returnDefault) { return null; }
            public object getVisualisationOptions(string target) { return null; }
            public event EventHandler<GEventArgs2<string, bool>> UnitChanged { add { } remove { } }
            public event EventHandler<GEventArgs<string>> VisualisationChanged { add { } remove { } }
        }

        private readonly string _dir;
        private static readonly DateTime T0 = new DateTime(2024, 3, 5, 10, 0, 0);

        public BinaryExportTests()
        {
            TestHost.UseTestFolder();
            if (UnitHelper.DefaultUnitsProvider == null)
                UnitHelper.DefaultUnitsProvider = new NoUserUnits();
            _dir = Path.Combine(Path.GetTempPath(), "avelour-export-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch { }
        }

        // ---- data files -------------------------------------------------------------------

        private static byte[] join(params object[] parts)
        {
            var ms = new MemoryStream();
            foreach (object p in parts)
            {
                if (p is byte b) ms.WriteByte(b);
                else if (p is short s) ms.Write(BitConverter.GetBytes(s), 0, 2);
                else if (p is int i) ms.Write(BitConverter.GetBytes(i), 0, 4);
                else if (p is float f) ms.Write(BitConverter.GetBytes(f), 0, 4);
                else if (p is string t) ms.Write(Encoding.ASCII.GetBytes(t), 0, t.Length);
                else if (p is byte[] a) ms.Write(a, 0, a.Length);
            }
            return ms.ToArray();
        }

        private static int epoch(DateTime d)
        {
            return (int)(d - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// A file of the given format holding three records of two values (10+i, 20+i, except
        /// formats 6 and 9: one record, resp. float rows), dated from T0 a minute apart.
        /// </summary>
        private static byte[] dataFile(int format)
        {
            byte[] id = join("ABCDE", (byte)1, (byte)0, (byte)0);
            byte[] date3 = join((short)T0.Year, (byte)T0.Month, (byte)T0.Day, (byte)T0.Hour, (byte)T0.Minute, (byte)T0.Second, (byte)0);
            switch (format)
            {
                case 3: // version, record layout 1 (two floats), size, cycle ms, max, count, oldest, shift, date
                    return join((byte)3, (byte)1, (short)8, 60000, 3, 3, 0, 0, date3,
                        10f, 20f, 11f, 21f, 12f, 22f);
                case 4: // version, layout 4 (height, temperature / 100), size, max, count, creation, total; records dated
                    return join((byte)4, (byte)4, (short)8, 3, 3, epoch(T0), 3,
                        epoch(T0), (short)10, (short)2000, epoch(T0.AddMinutes(1)), (short)11, (short)2100,
                        epoch(T0.AddMinutes(2)), (short)12, (short)2200);
                case 5: // version, id, 2 fields, cycle ms, max, count, oldest, shift, creation, descriptors (id, size)
                    return join((byte)5, id, (byte)2, 60000, 3, 3, 0, 0, epoch(T0),
                        (byte)14, (short)2, (byte)26, (short)4,
                        (short)10, 20f, (short)11, 21f, (short)12, 22f);
                case 6: // version, id, date, then (id, size, value) for each value
                    return join((byte)6, id, epoch(T0), (byte)14, (short)2, (short)10, (byte)26, (short)4, 20f);
                case 7: // as 5 with descriptors (id, probe, size)
                    return join((byte)7, id, (byte)2, 60000, 3, 3, 0, 0, epoch(T0),
                        (byte)14, (byte)0, (short)2, (byte)26, (byte)0, (short)4,
                        (short)10, 20f, (short)11, 21f, (short)12, 22f);
                case 8: // version, date, then (id, probe << 5 | size, value)
                    return join((byte)8, epoch(T0), (byte)14, (byte)2, (short)10, (byte)26, (byte)4, 20f);
                case 9:
                    return BinaryFileType9.staticWriteString("10\t20\n11\t21\n12.5\t22\n", null);
            }
            return null;
        }

        [Theory]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(5)]
        [InlineData(6)]
        [InlineData(7)]
        [InlineData(8)]
        [InlineData(9)]
        public void ABinaryDataFileReadsBackItsMeasures(int format)
        {
            byte[] bytes = dataFile(format);
            IBinaryFile file = BinaryFiles.createBinaryFile(bytes, 0, "IJABCDE-00000001", null);
            Assert.Equal(format, file.GetType().GetMethod("getVersion").Invoke(file, null));

            DateTime created;
            IMeasurement[] m = BinaryFiles.readBinaryFile(bytes, 0, out created, "IJABCDE-00000001");

            int count = format == 6 || format == 8 ? 1 : 3;
            Assert.Equal(count, m.Length);
            for (int i = 0; i < count; i++)
            {
                Assert.Equal(2, m[i].getValuesAsObjectArray().Length);
                double first = format == 9 && i == 2 ? 12.5 : 10 + i;
                Assert.Equal(first, Convert.ToDouble(m[i].getValueAsObject(0)), 3);
                Assert.Equal(20 + i, Convert.ToDouble(m[i].getValueAsObject(1)), 3);
                if (format == 9)
                    Assert.Equal(DateTime.MinValue, m[i].getTime());
                else if (format == 3)
                    Assert.Equal(T0.AddMinutes(i), m[i].getTime());
                else
                    Assert.Equal(60.0 * i, (m[i].getTime() - m[0].getTime()).TotalSeconds);
            }
            Assert.True(bytes.Length >= file.getSize());
        }

        [Fact]
        public void TheDeviceTextFileReadsBackItsMeasures()
        {
            string text = "DV1\tVersion\t14[0\t11[0\r\n"
                + "2024-03-05T10:00:00\tIJABCDE-00000001\t10\t20.5\r\n"
                + "2024-03-05T10:01:00\tIJABCDE-00000001\t11\t21.5\r\n";
            byte[] bytes = Encoding.ASCII.GetBytes(text);

            IBinaryFile file = BinaryFiles.createBinaryFile(bytes, 0, null, null);
            Assert.IsType<DeviceCsvFile>(file);
            IMeasurement[] m = file.getRecords();

            Assert.Equal(2, m.Length);
            Assert.Equal(T0, m[0].getTime());
            Assert.Equal(T0.AddMinutes(1), m[1].getTime());
            Assert.Equal(11.0, m[1].getDataAsDouble(0), 6);
            Assert.Equal(21.5, m[1].getDataAsDouble(1), 6);
            Assert.Equal("IJABCDE-00000001", file.getDeviceId());
            Assert.Equal(DataTypeProbe.get(14, 0), file.getDataTypes(null)[0]);
        }

        [Fact]
        public void ATruncatedFileKeepsItsCompleteRecords()
        {
            // a format 4 file whose last record was cut short (the header still counts three)
            byte[] whole = dataFile(4);
            byte[] bytes = new byte[whole.Length - 3];
            Array.Copy(whole, bytes, bytes.Length);

            DateTime created;
            IMeasurement[] m = BinaryFiles.readBinaryFile(bytes, 0, out created, "IJABCDE-00000001");

            Assert.Equal(2, m.Length);
            Assert.Equal(11.0, Convert.ToDouble(m[1].getValueAsObject(0)), 3);
        }

        [Fact]
        public void DroppingRecordsUpToALaterEndKeepsThemAll()
        {
            byte[] bytes = dataFile(4);
            DateTime created;
            int longer, shorter;
            IMeasurement[] m = BinaryFiles.readBinaryFile(bytes, 0, RecordsCompressionType.DropRecords, T0.AddHours(1), 0, null,
                out created, out longer, out shorter, "IJABCDE-00000001");

            Assert.Equal(3, m.Length);
        }

        [Fact]
        public void TheDeviceTextFileSortsARowThatStepsBack()
        {
            string text = "DV1\tVersion\t14[0\r\n"
                + "2024-03-05T10:00:00\tIJABCDE-00000001\t10\r\n"
                + "2024-03-05T10:02:00\tIJABCDE-00000001\t12\r\n"
                + "2024-03-05T10:01:00\tIJABCDE-00000001\t11\r\n";
            IBinaryFile file = BinaryFiles.createBinaryFile(Encoding.ASCII.GetBytes(text), 0, null, null);
            IMeasurement[] m = file.getRecords();

            Assert.Equal(new[] { T0, T0.AddMinutes(1), T0.AddMinutes(2) }, m.Select(r => r.getTime()));
        }

        // ---- exports ---------------------------------------------------------------------

        private static readonly IDataTypeProbe Height = DataTypeProbe.get(14, 0);
        private static readonly IDataTypeProbe Temp = DataTypeProbe.get(11, 0);

        /// <summary>
        /// One sensor holding the given heights and temperatures, one measure every 20 minutes
        /// from T0.
        /// </summary>
        private static SensorDataProvidersExporter sensor(double[] heights, double[] temps)
        {
            IDataTypeProbe[] dtps = { Height, Temp };
            var measures = new List<IMeasurement>();
            for (int i = 0; i < heights.Length; i++)
                measures.Add(new Measurement(T0.AddMinutes(20 * i), dtps, new object[] { heights[i], temps[i] }));
            var dp = new SimpleDataProvider("d", "IJABCDE-00000001", dtps, measures.ToArray(), T0, T0);
            var s = new SensorDataProvidersExporter("IJABCDE-00000001", "IJABCDE-00000001", "Tank", new Dictionary<string, string>());
            s.AddDataProvider(dp);
            return s;
        }

        private ExportDefinition definition(string type, params IExportColumnDefinition[] columns)
        {
            var def = new ExportDefinition();
            def.setName("test");
            def.setFileType(type);
            def.setDateFormat("yyyy-MM-dd HH:mm");
            def.setDirectory(_dir);
            def.getColumns().AddRange(columns);
            return def;
        }

        private string[] exportLines(ExportDefinition def, SensorDataProvidersExporter s, DateTime? from = null, DateTime? to = null)
        {
            Assert.True(def.export(new ISensorExportInfos[] { s }, from, to));
            string[] files = def.getLastExporter().getWritenFilesNames();
            Assert.Single(files);
            return File.ReadAllLines(files[0]);
        }

        [Fact]
        public void ACsvExportWritesTheHeaderAndOneRowPerMeasure()
        {
            var def = definition("CSV", new DataColumn(Height), new DataColumn(Temp));
            ((CsvExportDefinitionExtender)def.getExtension()).getExportFileName().setTemplatePath("{root:userSelect}/{sn}.csv");

            string[] lines = exportLines(def, sensor(new[] { 1.5, 2.5 }, new[] { 20.0, 21.25 }));

            Assert.Equal(3, lines.Length);
            Assert.StartsWith("\"Date\",\"Height(0) (m)\",", lines[0]);
            Assert.Equal("2024-03-05 10:00,1.5,20", lines[1]);
            Assert.Equal("2024-03-05 10:20,2.5,21.25", lines[2]);
        }

        [Fact]
        public void ACsvExportLeavesOutTheFileColumnsOfUnknownProbe()
        {
            // the file's columns, those whose probe is unknown left out
            var def = definition("CSV");
            def.setCreateInexistingColumns(CreateColumns.UnknowProbe);
            ((CsvExportDefinitionExtender)def.getExtension()).getExportFileName().setTemplatePath("{root:userSelect}/{sn}.csv");
            IDataTypeProbe[] dtps = { Height, DataTypeProbe.get(11, -1) };
            var s = new SensorDataProvidersExporter("IJABCDE-00000001", "IJABCDE-00000001", "Tank", new Dictionary<string, string>());
            s.AddDataProvider(new SimpleDataProvider("d", "IJABCDE-00000001", dtps, new IMeasurement[] { new Measurement(T0, dtps, new object[] { 1.5, 20.0 }) }, T0, T0));

            Assert.Equal("2024-03-05 10:00,1.5", exportLines(def, s)[1]);
        }

        [Fact]
        public void TabAndLernExportsUseTheirSeparatorsAndHeaders()
        {
            var tab = definition("TAB", new DataColumn(Height), new DataColumn(Temp));
            ((TabExportDefinitionExtender)tab.getExtension()).getExportFileName().setTemplatePath("{root:userSelect}/{sn}.txt");
            string[] lines = exportLines(tab, sensor(new[] { 1.5 }, new[] { 20.0 }));
            Assert.Equal(2, lines.Length);
            Assert.Equal(3, lines[0].Split('\t').Length);
            Assert.Equal("2024-03-05 10:00\t1.5\t20", lines[1]);

            // Lern: no header, ';' separated, one file a day under the data folder (a day's file already
            // there is not written again, so one left by an earlier run goes first).
            string lernFolder = Path.Combine(LocalDirectory.getApplicationDataPath(), "Lern");
            if (Directory.Exists(lernFolder))
                Directory.Delete(lernFolder, true);
            var lern = definition("LERN", new DataColumn(Height), new DataColumn(Temp));
            lines = exportLines(lern, sensor(new[] { 1.5, 2.5 }, new[] { 20.0, 21.0 }));
            Assert.Equal(new[] { "2024-03-05 10:00;1.5;20", "2024-03-05 10:20;2.5;21" }, lines);
            string path = lastFile(lern);
            Assert.StartsWith(LocalDirectory.getApplicationDataPath(), path);
            Assert.Contains(Path.Combine("Lern", "IJABCDE-00000001-Tank", "2024", "03", "2024-03-05.csv"), path.Replace('/', Path.DirectorySeparatorChar));
            File.Delete(path);
        }

        private static string lastFile(ExportDefinition def)
        {
            return def.getLastExporter().getWritenFilesNames()[0];
        }

        [Fact]
        public void AnExcelExportWritesAWorkbookWithTheSameValues()
        {
            ExporterServices.AddExporter(new ExcelExporterInformations());
            var def = definition("xls", new DataColumn(Height), new DataColumn(Temp));
            var ext = (ExcelExportDefinitionExtender)def.getExtension();
            ext.getExportFileName().setTemplatePath("{root:userSelect}/{sn}.xls");
            ext.setAddHeader(true);

            Assert.True(def.export(new ISensorExportInfos[] { sensor(new[] { 1.5, 2.5 }, new[] { 20.0, 21.25 }) }, null, null));
            string file = lastFile(def);

            using (var fs = File.OpenRead(file))
            {
                var wb = new HSSFWorkbook(fs);
                var sheet = wb.GetSheetAt(0);
                Assert.Equal(1.5, sheet.GetRow(1).GetCell(1).NumericCellValue, 6);
                Assert.Equal(20.0, sheet.GetRow(1).GetCell(2).NumericCellValue, 6);
                Assert.Equal(2.5, sheet.GetRow(2).GetCell(1).NumericCellValue, 6);
                Assert.Equal(21.25, sheet.GetRow(2).GetCell(2).NumericCellValue, 6);
                Assert.Equal(T0.AddMinutes(20), sheet.GetRow(2).GetCell(0).DateCellValue);
            }
        }

        /// <summary>The sheets of a workbook export, each with the heights of its rows (column B from row 1).</summary>
        private static Dictionary<string, double[]> sheets(string file)
        {
            using (var fs = File.OpenRead(file))
            {
                var wb = new HSSFWorkbook(fs);
                var r = new Dictionary<string, double[]>();
                for (int i = 0; i < wb.NumberOfSheets; i++)
                {
                    var sh = wb.GetSheetAt(i);
                    r[sh.SheetName] = Enumerable.Range(1, sh.LastRowNum).Select(j => sh.GetRow(j).GetCell(1).NumericCellValue).ToArray();
                }
                return r;
            }
        }

        [Fact]
        public void AnExcelExportWithASheetADayOrASensorKeepsEachSheet()
        {
            ExporterServices.AddExporter(new ExcelExporterInformations());
            var def = definition("xls", new DataColumn(Height));
            var ext = (ExcelExportDefinitionExtender)def.getExtension();
            ext.getExportFileName().setTemplatePath("{root:userSelect}/{sn}.xls");
            ext.getExportSheetName().setTemplatePath("d{day}");
            ext.setAddHeader(true);
            IDataTypeProbe[] dtps = { Height };
            var dp = new SimpleDataProvider("d", "IJABCDE-00000001", dtps, new IMeasurement[] {
                new Measurement(T0, dtps, new object[] { 1.5 }), new Measurement(T0.AddDays(1), dtps, new object[] { 2.5 }),
                new Measurement(T0.AddDays(1).AddHours(1), dtps, new object[] { 3.5 }) }, T0, T0);
            var s = new SensorDataProvidersExporter("IJABCDE-00000001", "IJABCDE-00000001", "Tank", new Dictionary<string, string>());
            s.AddDataProvider(dp);

            Assert.True(def.export(new ISensorExportInfos[] { s }, null, null));

            var written = sheets(lastFile(def));
            Assert.Equal(new[] { 1.5 }, written["d05"]);
            Assert.Equal(new[] { 2.5, 3.5 }, written["d06"]);

            // a second day of one measure: the workbook is still saved, with both days
            File.Delete(lastFile(def));
            Assert.True(def.export(new ISensorExportInfos[] { s }, null, T0.AddDays(1).AddMinutes(30)));
            written = sheets(Path.Combine(_dir, "IJABCDE-00000001.xls"));
            Assert.Equal(new[] { 2.5 }, written["d06"]);

            // a sheet a sensor in one file: both sensors' sheets stay in it
            ext.getExportFileName().setTemplatePath("{root:userSelect}/all.xls");
            ext.getExportSheetName().setTemplatePath("{sn}");
            var s2 = new SensorDataProvidersExporter("IJABCDE-00000002", "IJABCDE-00000002", "Well", new Dictionary<string, string>());
            s2.AddDataProvider(new SimpleDataProvider("d", "IJABCDE-00000002", dtps, new IMeasurement[] { new Measurement(T0, dtps, new object[] { 4.5 }) }, T0, T0));
            Assert.True(def.export(new ISensorExportInfos[] { s, s2 }, null, null));

            written = sheets(Path.Combine(_dir, "all.xls"));
            Assert.Equal(new[] { 1.5, 2.5, 3.5 }, written["IJABCDE-00000001"]);
            Assert.Equal(new[] { 4.5 }, written["IJABCDE-00000002"]);
        }

        [Fact]
        public void ADefinitionChangedToExcelExportsAWorkbook()
        {
            ExporterServices.AddExporter(new ExcelExporterInformations());
            var def = definition("CSV", new DataColumn(Height));
            def.setFileType("xls");
            ((ExcelExportDefinitionExtender)def.getExtension()).getExportFileName().setTemplatePath("{root:userSelect}/{sn}.xls");

            Assert.True(def.export(new ISensorExportInfos[] { sensor(new[] { 1.5 }, new[] { 20.0 }) }, null, null));
            Assert.IsType<ExcelExporter>(def.getLastExporter());
            // its one measure is written
            Assert.True(File.Exists(Path.Combine(_dir, "IJABCDE-00000001.xls")));
        }

        [Fact]
        public void ExportColumnsComputeAggregatesMediansAndElapsedTimes()
        {
            // Heights 1..6 every 20 minutes from 10:00: hourly mean, max and median, on lines the
            // columns create at the end of each hour; and the time the temperature stayed above 1.
            var def = definition("CSV", new DataColumn(Height),
                new AggregationColumn(14, 0, AggregationColumn.AggregationType.MOY),
                new AggregationColumn(14, 0, AggregationColumn.AggregationType.MAX),
                new MedianFilterColumn(14, 0),
                new TimeElapsedSinceColumn(11, 0, new Test(Test.TestType.gt, 1)));
            ((CsvExportDefinitionExtender)def.getExtension()).getExportFileName().setTemplatePath("{root:userSelect}/{sn}.csv");

            string[] lines = exportLines(def, sensor(new double[] { 1, 2, 3, 4, 5, 6 }, new double[] { 0, 5, 5, 0, 0, 5 }), T0, T0.AddHours(2));

            Assert.Equal(new[] {
                "2024-03-05 10:00,1,,,,",
                "2024-03-05 10:20,2,,,,",
                "2024-03-05 10:40,3,,,,",
                "2024-03-05 10:59,,2,3,2,",
                "2024-03-05 11:00,4,,,,00:40:00",
                "2024-03-05 11:20,5,,,,",
                "2024-03-05 11:40,6,,,,",
                "2024-03-05 11:59,,5,6,5,",
            }, lines.Skip(1));
        }

        [Fact]
        public void AMinimumColumnGivesEachHoursOwnMinimum()
        {
            var def = definition("CSV", new DataColumn(Height),
                new AggregationColumn(14, 0, AggregationColumn.AggregationType.MIN));
            ((CsvExportDefinitionExtender)def.getExtension()).getExportFileName().setTemplatePath("{root:userSelect}/{sn}.csv");

            string[] lines = exportLines(def, sensor(new double[] { 1, 2, 3, 4, 5, 6 }, new double[] { 0, 0, 0, 0, 0, 0 }), T0, T0.AddHours(2));

            Assert.Contains("2024-03-05 10:59,,1", lines);
            Assert.Contains("2024-03-05 11:59,,4", lines);
        }

        [Fact]
        public void ACsvExportNamedByTheDayWritesAFileADay()
        {
            var def = definition("CSV", new DataColumn(Height), new DataColumn(Temp));
            ((CsvExportDefinitionExtender)def.getExtension()).getExportFileName().setTemplatePath("{root:userSelect}/{sn}_{day}.csv");
            IDataTypeProbe[] dtps = { Height, Temp };
            var dp = new SimpleDataProvider("d", "IJABCDE-00000001", dtps, new IMeasurement[] {
                new Measurement(T0, dtps, new object[] { 1.5, 20.0 }),
                new Measurement(T0.AddDays(1), dtps, new object[] { 2.5, 21.0 }) }, T0, T0);
            var s = new SensorDataProvidersExporter("IJABCDE-00000001", "IJABCDE-00000001", "Tank", new Dictionary<string, string>());
            s.AddDataProvider(dp);

            Assert.True(def.export(new ISensorExportInfos[] { s }, null, null));

            Assert.Equal("2024-03-05 10:00,1.5,20", File.ReadAllLines(Path.Combine(_dir, "IJABCDE-00000001_05.csv")).Last());
            Assert.Equal("2024-03-06 10:00,2.5,21", File.ReadAllLines(Path.Combine(_dir, "IJABCDE-00000001_06.csv")).Last());
        }

        [Fact]
        public void ACsvExportAppendsToAnEmptyFile()
        {
            var def = definition("CSV", new DataColumn(Height), new DataColumn(Temp));
            var ext = (CsvExportDefinitionExtender)def.getExtension();
            ext.getExportFileName().setTemplatePath("{root:userSelect}/{sn}.csv");
            ext.setOverwriteFiles(false);
            File.WriteAllBytes(Path.Combine(_dir, "IJABCDE-00000001.csv"), new byte[0]);

            string[] lines = exportLines(def, sensor(new[] { 1.5 }, new[] { 20.0 }));

            Assert.Equal("2024-03-05 10:00,1.5,20", lines.Last());
        }
    }
}
