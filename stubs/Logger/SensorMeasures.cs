// Stand-in for a logger: the measures its radio sensors (--sensors) send by themselves, relayed on the line in frames.
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Logger
{
    /// <summary>
    /// While the line is open and quiet, each radio sensor sends a measure every few seconds: a
    /// frame of header version 3 (addresses, port, signal level, size, the sensor's 8-byte id)
    /// holding a version 8 record (time, then data id, probe and size, value per measure).
    /// </summary>
    public partial class Session
    {
        private const int MeasurePeriod = 5000, QuietBefore = 1000;
        private const byte MeasurePort = 1;
        private int _lastActivity = Environment.TickCount;
        private volatile bool _closed;

        private void startSensorMeasures()
        {
            if (_device.RadioSensors.Length == 0) return;
            new Thread(() =>
            {
                var rnd = new Random(_device.Serial.GetHashCode());
                int next = Environment.TickCount + MeasurePeriod;
                while (!_closed)
                {
                    Thread.Sleep(200);
                    if (_locked || Environment.TickCount - next < 0 || Environment.TickCount - _lastActivity < QuietBefore) continue;
                    next = Environment.TickCount + MeasurePeriod;
                    for (int i = 0; i < _device.RadioSensors.Length; i++)
                    {
                        byte[] frame = sensorFrame(i + 1, _device.RadioSensors[i], measure(rnd));
                        writeRaw(frame, 0, frame.Length);
                    }
                }
            }) { IsBackground = true, Name = "Logger radio sensors" }.Start();
        }

        /// <summary>
        /// A version 8 record: seconds since 1970 (logger time), a temperature (id 12, signed
        /// 16 bits, °C) and a pressure (id 37, real, hPa).
        /// </summary>
        private byte[] measure(Random rnd)
        {
            var m = new MemoryStream();
            m.WriteByte(8);
            m.Write(BitConverter.GetBytes((int)(_device.Clock - new DateTime(1970, 1, 1)).TotalSeconds), 0, 4);
            m.WriteByte(12);
            m.WriteByte(2);
            m.Write(BitConverter.GetBytes((short)(15 + rnd.Next(10))), 0, 2);
            m.WriteByte(37);
            m.WriteByte(4);
            m.Write(BitConverter.GetBytes((float)(1013 + rnd.NextDouble() * 10 - 5)), 0, 4);
            return m.ToArray();
        }

        private static byte[] sensorFrame(int address, string sensor, byte[] payload)
        {
            var header = new MemoryStream();
            header.WriteByte(0x83);
            header.Write(new byte[4], 0, 4); // to address 0, net 0
            header.WriteByte((byte)address);
            header.WriteByte((byte)(address >> 8));
            header.WriteByte((byte)(MeasurePort << 2));
            header.Write(BitConverter.GetBytes(-60f - address), 0, 4);
            header.WriteByte((byte)payload.Length);
            header.WriteByte((byte)(payload.Length >> 8));
            // The id: the five type characters after "IJ", then the number on 3 bytes, little-endian.
            header.Write(Encoding.ASCII.GetBytes(sensor.Substring(2, 5)), 0, 5);
            int number = int.Parse(sensor.Substring(8));
            header.WriteByte((byte)number);
            header.WriteByte((byte)(number >> 8));
            header.WriteByte((byte)(number >> 16));
            header.Write(payload, 0, payload.Length);
            var frame = new MemoryStream();
            frame.WriteByte(FRAME_START);
            foreach (byte b in header.ToArray())
            {
                if (b == FRAME_START || b == FRAME_END || b == FRAME_ESC) { frame.WriteByte(FRAME_ESC); frame.WriteByte((byte)(b ^ 0x40)); }
                else frame.WriteByte(b);
            }
            frame.WriteByte(FRAME_END);
            return frame.ToArray();
        }
    }
}

namespace Logger
{
    public partial class Device
    {
        /// <summary>The radio sensors that send their measures through this logger (--sensors).</summary>
        public string[] RadioSensors { get; private set; } = new string[0];

        internal DateTime Clock => Now;
    }
}
