// Stand-in for the WebSockets library (namespace WebSockets.Server.WebSocket): the server side of an RFC 6455 WebSocket.
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using WebSockets.Common;

namespace WebSockets.Server.WebSocket
{
    /// <summary>
    /// Answers the upgrade request (handshake), then reads frames until the client closes:
    /// text and binary messages (fragmented or not, masked or not), ping (answered by pong),
    /// pong, close (answered by close). Sends unmasked text and binary frames, one at a time.
    /// Subclasses override the On* methods.
    /// </summary>
    public class WebSocketService : IService
    {
        private const string Guid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        private const byte OpContinuation = 0x0;
        private const byte OpText = 0x1;
        private const byte OpBinary = 0x2;
        private const byte OpClose = 0x8;
        private const byte OpPing = 0x9;
        private const byte OpPong = 0xA;

        private readonly Stream _stream;
        private readonly TcpClient _tcpClient;
        private readonly string _header;
        private readonly IWebSocketLogger _logger;
        private readonly object _sendLock = new object();
        private bool _closeSent;
        private bool _disposed;

        public WebSocketService(Stream stream, TcpClient tcpClient, string header, bool noDelay, IWebSocketLogger logger)
        {
            _stream = stream;
            _tcpClient = tcpClient;
            _header = header;
            _logger = logger;
            if (_tcpClient != null)
            {
                _tcpClient.NoDelay = noDelay;
            }
        }

        public void Respond()
        {
            Match key = Regex.Match(_header ?? string.Empty, @"^Sec-WebSocket-Key:\s*(\S+)\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if (!key.Success)
            {
                _logger.Warning(GetType(), "WebSocket request without Sec-WebSocket-Key");
                byte[] bad = Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                _stream.Write(bad, 0, bad.Length);
                return;
            }
            string accept;
            using (SHA1 sha1 = SHA1.Create())
            {
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key.Groups[1].Value + Guid)));
            }
            byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\n"
                + "Connection: Upgrade\r\n"
                + "Upgrade: websocket\r\n"
                + "Sec-WebSocket-Accept: " + accept + "\r\n\r\n");
            lock (_sendLock)
            {
                _stream.Write(response, 0, response.Length);
                _stream.Flush();
            }
            OnConnectionOpened();
            ReadFrames();
        }

        private void ReadFrames()
        {
            MemoryStream message = null; // fragments of the message being received
            byte messageOpCode = 0;
            while (true)
            {
                byte[] head = ReadExactly(2);
                if (head == null)
                {
                    OnConnectionClose(new byte[0]); // stream ended without a close frame
                    return;
                }
                bool fin = (head[0] & 0x80) != 0;
                byte opCode = (byte)(head[0] & 0x0F);
                bool masked = (head[1] & 0x80) != 0;
                long length = head[1] & 0x7F;
                if (length == 126)
                {
                    byte[] b = ReadExactly(2);
                    if (b == null) { OnConnectionClose(new byte[0]); return; }
                    length = (b[0] << 8) | b[1];
                }
                else if (length == 127)
                {
                    byte[] b = ReadExactly(8);
                    if (b == null) { OnConnectionClose(new byte[0]); return; }
                    length = 0;
                    for (int i = 0; i < 8; i++)
                    {
                        length = (length << 8) | b[i];
                    }
                    if (length < 0 || length > int.MaxValue)
                    {
                        throw new IOException("WebSocket frame too long: " + length);
                    }
                }
                byte[] mask = masked ? ReadExactly(4) : null;
                byte[] payload = ReadExactly((int)length);
                if ((masked && mask == null) || payload == null)
                {
                    OnConnectionClose(new byte[0]);
                    return;
                }
                if (masked)
                {
                    for (int i = 0; i < payload.Length; i++)
                    {
                        payload[i] ^= mask[i % 4];
                    }
                }

                switch (opCode)
                {
                    case OpText:
                    case OpBinary:
                        if (fin)
                        {
                            Dispatch(opCode, payload);
                        }
                        else
                        {
                            messageOpCode = opCode;
                            message = new MemoryStream();
                            message.Write(payload, 0, payload.Length);
                        }
                        break;
                    case OpContinuation:
                        if (message == null)
                        {
                            throw new IOException("WebSocket continuation frame without a first frame");
                        }
                        message.Write(payload, 0, payload.Length);
                        if (fin)
                        {
                            Dispatch(messageOpCode, message.ToArray());
                            message = null;
                        }
                        break;
                    case OpPing:
                        WriteFrame(OpPong, payload);
                        break;
                    case OpPong:
                        // answer to a ping: nothing more to do
                        break;
                    case OpClose:
                        OnConnectionClose(payload);
                        // Echo the status code (first two bytes) as the closing handshake asks.
                        byte[] code = new byte[payload.Length >= 2 ? 2 : 0];
                        Array.Copy(payload, code, code.Length);
                        SendClose(code);
                        return;
                    default:
                        throw new IOException("Unknown WebSocket op code: " + opCode);
                }
            }
        }

        private void Dispatch(byte opCode, byte[] payload)
        {
            if (opCode == OpText)
            {
                OnTextFrame(Encoding.UTF8.GetString(payload));
            }
            else
            {
                OnBinaryFrame(payload);
            }
        }

        /// <summary>
        /// Reads count bytes, or returns null when the stream ends or breaks first.
        /// </summary>
        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int done = 0;
            try
            {
                while (done < count)
                {
                    int n = _stream.Read(buffer, done, count - done);
                    if (n <= 0)
                    {
                        return null;
                    }
                    done += n;
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (ObjectDisposedException)
            {
                return null;
            }
            return buffer;
        }

        private void WriteFrame(byte opCode, byte[] payload)
        {
            int len = payload.Length;
            byte[] head;
            if (len < 126)
            {
                head = new byte[] { (byte)(0x80 | opCode), (byte)len };
            }
            else if (len <= 0xFFFF)
            {
                head = new byte[] { (byte)(0x80 | opCode), 126, (byte)(len >> 8), (byte)len };
            }
            else
            {
                head = new byte[10];
                head[0] = (byte)(0x80 | opCode);
                head[1] = 127;
                long l = len;
                for (int i = 9; i >= 2; i--)
                {
                    head[i] = (byte)l;
                    l >>= 8;
                }
            }
            lock (_sendLock)
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }
                if (_closeSent)
                {
                    throw new InvalidOperationException("WebSocket is closed");
                }
                if (opCode == OpClose)
                {
                    _closeSent = true;
                }
                _stream.Write(head, 0, head.Length);
                _stream.Write(payload, 0, payload.Length);
                _stream.Flush();
            }
        }

        private void SendClose(byte[] payload)
        {
            try
            {
                WriteFrame(OpClose, payload);
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException || e is ObjectDisposedException)
            {
                // already closed on either side
            }
        }

        protected virtual void OnConnectionOpened()
        {
            _logger.Information(GetType(), "WebSocket connection opened");
        }

        protected virtual void OnTextFrame(string text)
        {
            _logger.Information(GetType(), "WebSocket text frame of {0} characters", text.Length);
        }

        protected virtual void OnBinaryFrame(byte[] payload)
        {
            _logger.Information(GetType(), "WebSocket binary frame of {0} bytes", payload.Length);
        }

        protected virtual void OnConnectionClose(byte[] payload)
        {
            _logger.Information(GetType(), "WebSocket connection closed by the client");
        }

        protected virtual void Send(string text)
        {
            WriteFrame(OpText, Encoding.UTF8.GetBytes(text));
        }

        protected virtual void Send(byte[] binary)
        {
            WriteFrame(OpBinary, binary);
        }

        /// <summary>
        /// Closes the connection (with a close frame 1001 "going away" when none was sent yet);
        /// later sends throw ObjectDisposedException.
        /// </summary>
        public virtual void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            SendClose(new byte[] { 0x03, 0xE9 });
            lock (_sendLock)
            {
                _disposed = true;
            }
            _stream.Dispose();
            if (_tcpClient != null)
            {
                _tcpClient.Close();
            }
        }
    }
}
