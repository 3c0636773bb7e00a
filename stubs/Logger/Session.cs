// Stand-in for a logger: one connection of the line (console: echo, output lines, "# " prompt; YModem transfers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Logger
{
    /// <summary>
    /// One opening of the line. Bytes come in as typed on the console and are echoed: CR ends a
    /// command, LF is dropped, the single control bytes (^C, ESC, CAN, ACK) are ignored. The device
    /// answers each command with its output lines and the prompt. Frames of the access point dialog
    /// (FRAME_START .. FRAME_END) carry commands for a linked logger.
    /// </summary>
    public partial class Session
    {
        internal const byte FRAME_START = 0x01, FRAME_END = 0x04, FRAME_ESC = 0x10;
        internal const byte ACK = 0x06, CAN = 0x18;

        private readonly Device _device;
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private bool _locked;
        // The logger the access point links the line to (CONNECT), until ^C or ESC.
        private Device _bridged;
        // While a command that came in a frame runs, its dialog (YModem) goes in frames too.
        private Device _frameTarget;
        private readonly Queue<byte> _framed = new Queue<byte>();
        private readonly StringBuilder _line = new StringBuilder();
        private readonly byte[] _buffer = new byte[4096];
        private int _pos, _len;

        public Session(Device device, TcpClient client)
        {
            _device = device;
            _client = client;
            _client.NoDelay = true;
            _stream = client.GetStream();
            _locked = device.Password != null;
        }

        public void Close()
        {
            _closed = true;
            try { _client.Close(); } catch (Exception) { }
        }

        public void Run()
        {
            startSensorMeasures();
            try
            {
                while (true)
                {
                    int b = readLineByte(-1);
                    if (b < 0) break;
                    if (b == FRAME_START && _device.IsAccessPoint)
                    {
                        readFrame();
                        continue;
                    }
                    if (b == 0x03 || b == 0x1B)
                        _bridged = null;
                    if (b == 0x03 || b == 0x1B || b == CAN || b == ACK || b == '\n' || b == 0)
                        continue;
                    if (b != '\r')
                    {
                        // Typed characters are echoed as they come (not the password).
                        _line.Append((char)b);
                        if (!_locked) writeBytes(new[] { (byte)b });
                        continue;
                    }
                    string line = _line.ToString();
                    _line.Clear();
                    if (_locked)
                    {
                        login(line);
                        continue;
                    }
                    if (codeLine(ref line)) continue;
                    execute(line, null);
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
            }
            Close();
        }

        private void login(string line)
        {
            if (line == _device.Password)
            {
                _locked = false;
                write("\r\n# ");
                return;
            }
            // The locked console tells who it is and asks for the password again.
            write("\r\n" + _device.Serial + "\r\nPassword:");
        }

        /// <summary>
        /// Runs one command line and answers it (echo, output, prompt); through a frame when
        /// the access point relays it to a linked logger.
        /// </summary>
        private void execute(string line, Device target)
        {
            var output = new Output();
            Device device = target ?? _bridged ?? _device;
            string command = line.Trim();
            // The line is echoed before the command runs (a framed line in a frame of its own), as
            // the console echoes what is typed: a command that then reads data (crc -c) is seen waiting.
            if (target == null) write("\r\n");
            else writeFrame(target, line + "\r\n");
            if (command.Length > 0)
            {
                device.Log(command);
                _frameTarget = target;
                try { device.Execute(command, output, this); }
                finally { _frameTarget = null; _framed.Clear(); }
            }
            string text = output.Text + (output.Silent ? "" : "# ");
            if (target != null) writeFrame(target, text);
            else write(text);
            if (output.PromptAfter > 0)
            {
                Thread.Sleep(output.PromptAfter);
                _frameTarget = target;
                write(output.Restarted ? "\r\nCONNECT\r\n# " : "\r\n# ");
                _frameTarget = null;
            }
        }

        /// <summary>
        /// The access point links the line to one of its loggers.
        /// </summary>
        internal void Bridge(Device target)
        {
            _bridged = target;
        }

        #region access point frames

        /// <summary>
        /// A frame to a linked logger: version, address (2 bytes), port; the payload, escaped.
        /// The answer goes back in frames from that address (header version 2: to address, net,
        /// from address, port, signal level, size).
        /// </summary>
        private void readFrame()
        {
            byte[] f = readFrameBytes();
            if (f == null) return;
            int address = f[1] | f[2] << 8;
            Device target = _device.LinkedDevice(address);
            if (target == null) return;
            foreach (char c in Encoding.ASCII.GetString(f, 4, f.Length - 4))
            {
                if (c == '\r')
                {
                    string line = _line.ToString();
                    _line.Clear();
                    execute(line, target);
                }
                else if (c != '\n' && c >= ' ')
                    _line.Append(c);
            }
        }

        /// <summary>
        /// The rest of a frame (after FRAME_START), unescaped; null when cut or too short.
        /// </summary>
        private byte[] readFrameBytes()
        {
            var frame = new MemoryStream();
            bool esc = false;
            while (true)
            {
                int b = readLineByte(2000);
                if (b < 0) return null;
                if (b == FRAME_END) break;
                if (b == FRAME_ESC) { esc = true; continue; }
                if (esc) { b ^= 0x40; esc = false; }
                frame.WriteByte((byte)b);
            }
            return frame.Length < 4 ? null : frame.ToArray();
        }

        private void writeFrame(Device from, string text)
        {
            byte[] payload = Encoding.GetEncoding("ISO-8859-1").GetBytes(text);
            writeFrame(from, payload, 0, payload.Length);
        }

        private void writeFrame(Device from, byte[] bytes, int offset, int count)
        {
            var payload = new ArraySegment<byte>(bytes, offset, count);
            var frame = new MemoryStream();
            frame.WriteByte(FRAME_START);
            void put(int b)
            {
                b &= 0xFF;
                if (b == FRAME_START || b == FRAME_END || b == FRAME_ESC) { frame.WriteByte(FRAME_ESC); frame.WriteByte((byte)(b ^ 0x40)); }
                else frame.WriteByte((byte)b);
            }
            put(0x82);
            put(0); put(0); put(0); put(0);
            put(from.Address); put(from.Address >> 8);
            put(0x3C);
            foreach (byte b in BitConverter.GetBytes(-60f - from.Address)) put(b);
            put(count); put(count >> 8);
            foreach (byte b in payload) put(b);
            frame.WriteByte(FRAME_END);
            writeRaw(frame.ToArray(), 0, (int)frame.Length);
        }

        #endregion

        #region line

        /// <summary>
        /// Next byte of the dialog: of the line, or, while a command that came in a frame runs,
        /// of the frames' payloads (other bytes are dropped). -1 at its end, -2 after timeoutMs.
        /// </summary>
        internal int readByte(int timeoutMs)
        {
            if (_frameTarget == null) return readLineByte(timeoutMs);
            int end = Environment.TickCount + timeoutMs;
            while (_framed.Count == 0)
            {
                int b = readLineByte(timeoutMs < 0 ? -1 : Math.Max(0, end - Environment.TickCount));
                if (b < 0) return b;
                byte[] f = b == FRAME_START ? readFrameBytes() : null;
                if (f != null)
                    for (int i = 4; i < f.Length; i++) _framed.Enqueue(f[i]);
            }
            return _framed.Dequeue();
        }

        /// <summary>
        /// Next byte of the line, -1 at its end or -2 after timeoutMs (-1: no limit).
        /// </summary>
        private int readLineByte(int timeoutMs)
        {
            if (_pos < _len) return _buffer[_pos++];
            Socket socket = _client.Client;
            if (timeoutMs >= 0 && !socket.Poll(timeoutMs * 1000, SelectMode.SelectRead))
                return -2;
            _len = socket.Receive(_buffer);
            _pos = 0;
            _lastActivity = Environment.TickCount;
            if (_len <= 0) return -1;
            return _buffer[_pos++];
        }

        internal void write(string text)
        {
            writeBytes(Encoding.GetEncoding("ISO-8859-1").GetBytes(text));
        }

        internal void writeBytes(byte[] bytes)
        {
            writeBytes(bytes, 0, bytes.Length);
        }

        internal void writeBytes(byte[] bytes, int offset, int count)
        {
            if (_frameTarget != null) writeFrame(_frameTarget, bytes, offset, count);
            else writeRaw(bytes, offset, count);
        }

        internal void writeRaw(byte[] bytes, int offset, int count)
        {
            lock (_stream)
            {
                _stream.Write(bytes, offset, count);
                _stream.Flush();
            }
        }

        #endregion
    }

    /// <summary>
    /// What a command prints; Silent leaves out the prompt (the prompt comes PromptAfter ms later).
    /// </summary>
    public class Output
    {
        private readonly StringBuilder _text = new StringBuilder();
        public bool Silent;
        public int PromptAfter;
        /// <summary>The logger restarted: it says CONNECT when it is up again.</summary>
        public bool Restarted;

        public string Text => _text.ToString();

        public void Line(string line) { _text.Append(line).Append("\r\n"); }

        public void Raw(string text) { _text.Append(text); }
    }
}
