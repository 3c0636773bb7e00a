// Stand-in for a logger: YModem batch transfers of its files (sx sends, rx receives).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Logger
{
    /// <summary>
    /// YModem batch with CRC-16 (XMODEM: polynomial 0x1021 from 0): a block 0 carries the name
    /// and the size, data goes in 1024-byte blocks (the last one padded with SUB), EOT ends a
    /// file and an empty block 0 ends the batch.
    /// </summary>
    internal static class YModem
    {
        private const byte SOH = 0x01, STX = 0x02, EOT = 0x04, ACK = 0x06, NAK = 0x15, CAN = 0x18, SUB = 0x1A;
        private const int Timeout = 3000, Tries = 10;

        /// <summary>
        /// sx FILE...: sends the files (names or patterns) to the program.
        /// </summary>
        public static void Send(Device device, Session session, string args, Output output)
        {
            var files = new List<string>();
            foreach (string pattern in args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                files.AddRange(device.Match(pattern));
            if (files.Count == 0 || session == null)
            {
                output.Line(Device.FileNotFound + ": " + args);
                return;
            }
            session.write(Device.YModemSendBegin + "\r\n");
            if (!waitFor(session, 'C')) return;
            foreach (string file in files)
            {
                byte[] data = File.ReadAllBytes(file);
                if (!sendBlock(session, 0, header(Path.GetFileName(file), data.Length), 128)) return;
                if (!waitFor(session, 'C')) return;
                int number = 1;
                for (int offset = 0; offset < data.Length; )
                {
                    // 1024-byte blocks, the end in 128-byte blocks (as the program's own sender does).
                    int size = data.Length - offset >= 1024 ? 1024 : 128;
                    byte[] block = new byte[size];
                    int n = Math.Min(size, data.Length - offset);
                    Array.Copy(data, offset, block, 0, n);
                    for (int i = n; i < size; i++) block[i] = SUB;
                    if (!sendBlock(session, number++, block, size)) return;
                    offset += size;
                }
                int tries = 0;
                do
                {
                    session.writeBytes(new[] { EOT });
                } while (!waitFor(session, (char)ACK) && ++tries < Tries);
                if (!waitFor(session, 'C')) return;
            }
            sendBlock(session, 0, new byte[128], 128);
        }

        /// <summary>
        /// rx [FILE]: receives files from the program; a named file is stored under that name,
        /// a batch under the names of its blocks 0.
        /// </summary>
        public static void Receive(Device device, Session session, string args, Output output)
        {
            if (session == null)
            {
                output.Line("rx incorrect");
                return;
            }
            session.write(Device.YModemReceiveBegin + "\r\nC");
            string target = args.Trim().Trim('"');
            FileStream stream = null;
            long left = 0;
            int expected = 0;
            int timeouts = 0;
            try
            {
                while (true)
                {
                    int first = session.readByte(Timeout);
                    if (first == -1) return;
                    if (first == -2)
                    {
                        if (++timeouts >= Tries) return;
                        session.writeBytes(new[] { stream == null ? (byte)'C' : NAK });
                        continue;
                    }
                    timeouts = 0;
                    if (first == CAN) return;
                    if (first == EOT)
                    {
                        stream?.Close();
                        stream = null;
                        // The file is done; the next block 0 is asked for at once.
                        session.writeBytes(new[] { ACK, (byte)'C', (byte)'C' });
                        continue;
                    }
                    if (first != SOH && first != STX) continue;
                    int size = first == SOH ? 128 : 1024;
                    byte[] packet = new byte[size + 4];
                    for (int i = 0; i < packet.Length; i++)
                    {
                        int b = session.readByte(Timeout);
                        if (b < 0) { packet = null; break; }
                        packet[i] = (byte)b;
                    }
                    if (packet == null || packet[0] != (byte)~packet[1] || crc(packet, 2, size) != (packet[size + 2] << 8 | packet[size + 3]))
                    {
                        session.writeBytes(new[] { NAK });
                        continue;
                    }
                    if (packet[0] == 0 && stream == null)
                    {
                        int end = Array.IndexOf(packet, (byte)0, 2);
                        if (end <= 2)
                        {
                            session.writeBytes(new[] { ACK }); // empty block 0: the batch ends
                            return;
                        }
                        string name = Encoding.ASCII.GetString(packet, 2, end - 2);
                        string sizeText = new string(Encoding.ASCII.GetString(packet, end + 1, size + 2 - end - 1).TakeWhile(char.IsDigit).ToArray());
                        left = sizeText.Length > 0 ? long.Parse(sizeText) : long.MaxValue;
                        string path = device.Resolve(target.Length > 0 ? target : name);
                        if (Directory.Exists(path)) path = Path.Combine(path, Path.GetFileName(name));
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        stream = File.Create(path);
                        expected = 1;
                        session.writeBytes(new[] { ACK, (byte)'C' });
                        continue;
                    }
                    if (stream != null && packet[0] == (byte)expected)
                    {
                        int n = (int)Math.Min(left, size);
                        stream.Write(packet, 2, n);
                        left -= n;
                        expected = (expected + 1) & 0xFF;
                    }
                    session.writeBytes(new[] { ACK }); // a repeated block is acknowledged again
                }
            }
            finally
            {
                stream?.Close();
            }
        }

        private static byte[] header(string name, long size)
        {
            byte[] block = new byte[128];
            byte[] text = Encoding.ASCII.GetBytes(name + "\0" + size.ToString());
            Array.Copy(text, block, Math.Min(text.Length, 127));
            return block;
        }

        /// <summary>
        /// Sends one block until it is acknowledged (NAK: again).
        /// </summary>
        private static bool sendBlock(Session session, int number, byte[] data, int size)
        {
            byte[] packet = new byte[size + 5];
            packet[0] = size == 128 ? SOH : STX;
            packet[1] = (byte)number;
            packet[2] = (byte)~number;
            Array.Copy(data, 0, packet, 3, size);
            ushort c = crc(packet, 3, size);
            packet[size + 3] = (byte)(c >> 8);
            packet[size + 4] = (byte)c;
            for (int tries = 0; tries < Tries; tries++)
            {
                session.writeBytes(packet);
                while (true)
                {
                    int b = session.readByte(Timeout);
                    if (b == ACK) return true;
                    if (b == NAK || b == -2) break;
                    if (b == CAN || b == -1) return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Waits for one byte from the program, the others are dropped.
        /// </summary>
        private static bool waitFor(Session session, char wanted)
        {
            while (true)
            {
                int b = session.readByte(Timeout);
                if (b == wanted) return true;
                if (b < 0 || b == CAN) return false;
            }
        }

        private static ushort crc(byte[] data, int offset, int count)
        {
            int c = 0;
            for (int i = offset; i < offset + count; i++)
            {
                c ^= data[i] << 8;
                for (int k = 0; k < 8; k++) c = (c & 0x8000) != 0 ? (c << 1) ^ 0x1021 : c << 1;
                c &= 0xFFFF;
            }
            return (ushort)c;
        }
    }
}
