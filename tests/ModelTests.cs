using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using com.zalrenex;
using com.zalrenex.parser;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using Xunit;

namespace Avelour.Tests
{
    /// <summary>
    /// Jobs of part 007: saved device files, the backup zip, user filters, echo recalculation.
    /// </summary>
    public class ModelTests : IDisposable
    {
        private const string SN = "IJ0123456789ABCD";

        private readonly string _dir;
        private readonly string _saved;

        public ModelTests()
        {
            _dir = Path.Combine(Path.GetTempPath(), "avelour-model-" + Guid.NewGuid().ToString("N"));
            _saved = Path.Combine(_dir, "SavedSensors");
            DeviceUtilities.setSavedSensorsDataPath(_saved);
            TestHost.UseTestFolder();
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch { }
        }

        [Fact]
        public void DeviceFilesAreSavedAndListedAgain()
        {
            SavedFilesManager manager = new SavedFilesManager();
            string upgrade = manager.saveFile("upgrade.txt", "/previous/config.iaz", SN);
            manager.saveExtra("ModemDiag_20240305_143000", new List<string> { "csq 17", "creg 1" }, SN);
            manager.saveExtra("ModemDiag_20240306_090000", new List<string> { "csq 21" }, SN);
            manager.saveExtra("Other_20240306_090000", new List<string> { "x" }, SN);

            // A new manager finds them again on disk.
            SavedFilesManager again = new SavedFilesManager();
            SavedFilesDirectory dir = Assert.Single(again.getDirectories(SN));
            Assert.Equal(Path.GetDirectoryName(upgrade), dir.getFilePath());
            Assert.Equal(SN, dir.getDeviceSn());
            Assert.True(again.hasFile("upgrade.txt", SN, DateTime.Now.AddMinutes(-10)));
            Assert.False(again.hasFile("upgrade.txt", "IJ99999999999999", DateTime.MinValue));
            Assert.Equal("/previous/config.iaz", again.readFileText("upgrade.txt", SN));
            Assert.Equal(3, again.getFiles(SN, "*" + SavedFilesManager.EXTRA_EXT, false).Length);

            List<object> diags = again.loadExtras("ModemDiag_*", SN);
            List<string> read = diags.Select(o => string.Join("|", Assert.IsType<List<string>>(o))).OrderBy(s => s).ToList();
            Assert.Equal(new[] { "csq 17|creg 1", "csq 21" }, read);
        }

        [Fact]
        public void SaveAsZipThenLoadAsZipGivesTheSameFiles()
        {
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>
            {
                { Path.Combine(SN + " Tank_3", "20240305143000.iaz"), new byte[] { 1, 2, 3, 250 } },
                { Path.Combine(SN + " Tank_3", "m_20240305.bin"), Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray() },
                { Path.Combine(SN + " Tank_3", SavedFilesDirectory.ARC_DIR, "20240101000000.iaz"), new byte[] { 9 } },
                { Path.Combine("IJ000000000000AB", "upgrade.txt"), Encoding.UTF8.GetBytes("hello") },
            };
            foreach (var f in files)
            {
                string path = Path.Combine(_saved, f.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, f.Value);
            }
            string zip = Path.Combine(_dir, "backup.zip");

            Assert.True(DeviceUtilities.SaveAsZip(zip));
            Directory.Delete(_saved, true);
            Assert.True(DeviceUtilities.LoadAsZip(zip));

            Assert.Equal(files.Count, Directory.GetFiles(_saved, "*", SearchOption.AllDirectories).Length);
            foreach (var f in files)
            {
                Assert.Equal(f.Value, File.ReadAllBytes(Path.Combine(_saved, f.Key)));
            }
        }

        [Fact]
        public void UserFilterIsSavedAndReadBack()
        {
            UserFilter filter = new UserFilter();
            filter.Name = "Level one hour later";
            filter.IsAutoName = false;
            filter.For = "LEVEL";
            filter.BaseData = "m_20240305.bin#1[0]";
            filter.Definition = new TimeOffsetFilterDefinition(3600);

            UserFilterFileInfo saved = new SavedFilesManager().saveFilter(filter, SN);
            Assert.NotNull(saved);
            Assert.True(File.Exists(saved.getFilePath()));

            SavedFilesManager again = new SavedFilesManager();
            Assert.True(again.hasFilter(filter, SN));
            Assert.False(again.hasFilter(new UserFilter(), SN));
            DeviceSavedInfos device = Assert.IsType<DeviceSavedInfos>(again.getDevicesBySn(false)[SN]);
            UserFilter back = Assert.Single(device.getFilters()).getFilter();
            Assert.Equal(filter.Id, back.Id);
            Assert.Equal("Level one hour later", back.Name);
            Assert.False(back.IsAutoName);
            Assert.Equal("LEVEL", back.For);
            Assert.Equal("m_20240305.bin#1[0]", back.BaseData);
            Assert.Equal(3600L, Assert.IsType<TimeOffsetFilterDefinition>(back.Definition).Offset);
        }

        private const string EDGE_CALC = @"using com.zalrenex.welrilio.model;
public class TestEdgeRecalc : EchoRecalc {
    public override void initConfiguration() { }
    public override EchoRecalcResult treatEcho(EchoInfo echoInfo) {
        EdgeInfo best = null;
        foreach (EdgeInfo edge in echoInfo.getEdges()) {
            if (best == null || edge.EdgeValue > best.EdgeValue) best = edge;
        }
        if (best == null) return null;
        return new EchoRecalcResult(echoInfo.getPoints(), best.EdgeIndice, 0, null);
    }
}
";

        /// <summary>
        /// An ultrasound echo as the sensor answers it: 18 header bytes, then the points, flat at
        /// the noise level but for one echo peaking at peakIndex.
        /// </summary>
        private static byte[] buildEcho(int count, int peakIndex)
        {
            byte[] points = Enumerable.Repeat((byte)10, count).ToArray();
            byte[] shape = { 50, 90, 130, 170, 200, 160, 120, 80, 40 };
            Array.Copy(shape, 0, points, peakIndex - 4, shape.Length);
            List<byte> frame = new List<byte>();
            frame.Add(1); // type
            frame.Add(1); // update period
            frame.AddRange(BitConverter.GetBytes((short)117)); // kHz
            frame.AddRange(BitConverter.GetBytes((short)3600)); // supply
            frame.Add(8); // pulses
            frame.Add(5); // base resolution
            frame.AddRange(BitConverter.GetBytes((short)count));
            frame.Add(1); // integration number
            frame.Add(0); // integration type
            frame.Add(0); // integration threshold
            frame.AddRange(BitConverter.GetBytes(20.0f)); // temperature
            frame.Add(10); // noise
            frame.AddRange(points);
            return frame.ToArray();
        }

        [Fact]
        public void EchoRecalculationFindsTheEdgeOfTheEcho()
        {
            Directory.CreateDirectory(_dir);
            string source = Path.Combine(_dir, "SensorCalc_TestEdge.cs");
            File.WriteAllText(source, EDGE_CALC);

            EchoRecalcProviderCs provider = new EchoRecalcProviderCs();
            Assert.True(provider.treatEchoRecalcFile(source), "" + provider.getEchoRecalcError("TestEdge"));
            EchoRecalc recalc = provider.getEchoRecalc("TestEdge.TestEdgeRecalc");
            Assert.NotNull(recalc);

            EchoInfo echo = new EchoInfo(buildEcho(200, 120), 66);
            Assert.False(echo.isInError());
            EchoRecalcResult result = recalc.treatEcho(echo);
            Assert.NotNull(result);
            Assert.Equal(120, result.CalculatedDistance);
            Assert.Equal(120, recalc.getDistance(echo));
        }

        /// <summary>
        /// A test command (CDevice.LaunchTestRetrieve) for a device forced off (stopped, its files
        /// in /system.off) names the files of /system.off.
        /// </summary>
        [Fact]
        public void ACommandForADeviceForcedOffNamesItsOffFiles()
        {
            var device = new IJIDevice("IJA0102-00012346");
            Assert.Equal("sh /system/retrieve.sh", device.updateCommandToSend("sh /system/retrieve.sh"));
            device.setIsForcedOff(true);
            Assert.Equal("sh /system.off/retrieve.sh", device.updateCommandToSend("sh /system/retrieve.sh"));
        }
    }
}
