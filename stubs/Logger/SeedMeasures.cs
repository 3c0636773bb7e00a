// Stand-in for a logger: the measure files it holds at first start (written at start, version 4 binary records).
using System;
using System.IO;

namespace Logger
{
    /// <summary>
    /// Measure files as the logger records them: a 20-byte header (version 4, record version 4,
    /// record size, record room, record count, creation time, total count; little-endian, times in
    /// seconds since 1970) then the records: time, level (int16, mm), temperature (int16, 1/100 °C).
    /// </summary>
    internal static class SeedMeasures
    {
        private const int RecordSize = 8;

        public static void Write(Device device, string folder)
        {
            Directory.CreateDirectory(folder);
            DateTime day = DateTime.Today.AddDays(-3);
            // A day at 15 minutes, a day at 30 minutes, then a long run at 5 minutes (over 5,000 bytes).
            write(Path.Combine(folder, "m_0001.bin"), day, 15, 96, 1);
            write(Path.Combine(folder, "m_0002.bin"), day.AddDays(1), 30, 48, 2);
            write(Path.Combine(folder, "m_0003.bin"), day.AddDays(2), 5, 700, 3);
        }

        private static void write(string path, DateTime start, int minutes, int count, int seed)
        {
            var bytes = new byte[20 + count * RecordSize];
            bytes[0] = 4;
            bytes[1] = 4;
            put16(bytes, 2, RecordSize);
            put32(bytes, 4, count);
            put32(bytes, 8, count);
            put32(bytes, 12, epoch(start));
            put32(bytes, 16, count);
            for (int i = 0; i < count; i++)
            {
                DateTime t = start.AddMinutes(i * minutes);
                double hours = (t - start).TotalHours + seed * 5;
                int level = (int)(1200 + 150 * Math.Sin(hours / 24 * 2 * Math.PI) + 20 * Math.Sin(hours * 1.7));
                int temperature = (int)(1150 + 250 * Math.Sin((hours - 8) / 24 * 2 * Math.PI));
                int o = 20 + i * RecordSize;
                put32(bytes, o, epoch(t));
                put16(bytes, o + 4, level);
                put16(bytes, o + 6, temperature);
            }
            File.WriteAllBytes(path, bytes);
            File.SetLastWriteTime(path, start.AddMinutes((count - 1) * minutes));
        }

        private static int epoch(DateTime t)
        {
            return (int)(t - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        private static void put16(byte[] b, int o, int v)
        {
            b[o] = (byte)v;
            b[o + 1] = (byte)(v >> 8);
        }

        private static void put32(byte[] b, int o, int v)
        {
            put16(b, o, v);
            put16(b, o + 2, v >> 16);
        }
    }
}
