// Stand-in for a logger: one connection of the line (console: echo, output lines, "# " prompt; YModem transfers).
using System;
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
    public class Session
    {
        internal const byte FRAME_START = 0x01, FRAME_END = 0x04, FRAME_ESC = 0x10;
        internal const byte SOH = 0x01, STX = 0x02, EOT = 0x04, ACK = 0x06, NAK = 0x15, CAN = 0x18;

        private readonly Device _device;
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private bool _locked;
        // The logger the access point links the line to (CONNECT), until ^C or ESC.
        private Device _bridged;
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
            try { _client.Close(); } catch (Exception) { }
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    int b = readByte(-1);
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
            if (target == null) write("\r\n");
            if (command.Length > 0)
            {
                device.Log(command);
                device.Execute(command, output, target == null ? this : null);
            }
            string text = output.Text + (output.Silent ? "" : "# ");
            if (target != null) writeFrame(target, line + "\r\n" + text);
            else write(text);
            if (output.PromptAfter > 0)
            {
                Thread.Sleep(output.PromptAfter);
                write("\r\n# ");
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
        /// The answer goes back in frames from that address.
        /// </summary>
        private void readFrame()
        {
            var frame = new MemoryStream();
            bool esc = false;
            while (true)
            {
                int b = readByte(2000);
                if (b < 0) return;
                if (b == FRAME_END) break;
                if (b == FRAME_ESC) { esc = true; continue; }
                if (esc) { b ^= 0x40; esc = false; }
                frame.WriteByte((byte)b);
            }
            byte[] f = frame.ToArray();
            if (f.Length < 4) return;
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

        private void writeFrame(Device from, string text)
        {
            byte[] payload = Encoding.GetEncoding("ISO-8859-1").GetBytes(text);
            var frame = new MemoryStream();
            frame.WriteByte(FRAME_START);
            void put(int b)
            {
                b &= 0xFF;
                if (b == FRAME_START || b == FRAME_END || b == FRAME_ESC) { frame.WriteByte(FRAME_ESC); frame.WriteByte((byte)(b ^ 0x40)); }
                else frame.WriteByte((byte)b);
            }
            put(0x81);
            put(from.Address); put(from.Address >> 8);
            put(0);
            put(payload.Length); put(payload.Length >> 8);
            foreach (byte b in payload) put(b);
            frame.WriteByte(FRAME_END);
            writeBytes(frame.ToArray());
        }

        #endregion

        #region line

        /// <summary>
        /// Next byte of the line, -1 at its end or after timeoutMs (-1: no limit).
        /// </summary>
        internal int readByte(int timeoutMs)
        {
            if (_pos < _len) return _buffer[_pos++];
            Socket socket = _client.Client;
            if (timeoutMs >= 0 && !socket.Poll(timeoutMs * 1000, SelectMode.SelectRead))
                return -2;
            _len = socket.Receive(_buffer);
            _pos = 0;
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
            _stream.Write(bytes, offset, count);
            _stream.Flush();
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

        public string Text => _text.ToString();

        public void Line(string line) { _text.Append(line).Append("\r\n"); }

        public void Raw(string text) { _text.Append(text); }
    }
}
