// Stand-in for M2Mqtt (uPLibrary.Networking.M2Mqtt): an MQTT 3.1.1 client over TCP, or TLS when asked.
//
// Publish and subscribe with QoS 0, 1 and 2; received messages are acknowledged as their QoS
// asks (a QoS 2 message is handed on once). Keep-alive: a PINGREQ goes out when nothing was sent
// for the keep-alive period; the connection is closed when its PINGRESP does not come within
// another period. Events are raised on a thread of their own, so a handler may publish or
// disconnect.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt.Exceptions;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    public enum MqttSslProtocols
    {
        TLSv1_2
    }

    public class MqttClient
    {
        public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);
        public delegate void MqttMsgPublishedEventHandler(object sender, MqttMsgPublishedEventArgs e);
        public delegate void ConnectionClosedEventHandler(object sender, EventArgs e);

        public event MqttMsgPublishEventHandler MqttMsgPublishReceived;
        public event MqttMsgPublishedEventHandler MqttMsgPublished;
        public event ConnectionClosedEventHandler ConnectionClosed;

        // Time allowed to the broker to answer CONNECT.
        private const int ConnackTimeoutMs = 30000;

        private const byte CONNECT = 0x10;
        private const byte CONNACK = 0x20;
        private const byte PUBLISH = 0x30;
        private const byte PUBACK = 0x40;
        private const byte PUBREC = 0x50;
        private const byte PUBREL = 0x62; // with its required flags
        private const byte PUBCOMP = 0x70;
        private const byte SUBSCRIBE = 0x82; // with its required flags
        private const byte SUBACK = 0x90;
        private const byte PINGREQ = 0xC0;
        private const byte PINGRESP = 0xD0;
        private const byte DISCONNECT = 0xE0;

        private readonly string _host;
        private readonly int _port;
        private readonly bool _secure;
        private readonly X509Certificate _caCert;
        private readonly X509Certificate _clientCert;
        private readonly MqttSslProtocols _sslProtocol;

        private readonly object _lock = new object();
        private readonly object _writeLock = new object();
        private TcpClient _tcp;
        private Stream _stream;
        private bool _connected;
        private ushort _keepAlive;
        private DateTime _lastSent;
        private DateTime? _pingSent;
        private ushort _lastMessageId;
        // Messages published with QoS 1 or 2 and not acknowledged yet.
        private readonly HashSet<ushort> _inFlight = new HashSet<ushort>();
        // QoS 2 messages received and handed on, waiting for their PUBREL.
        private readonly HashSet<ushort> _receivedQos2 = new HashSet<ushort>();
        private BlockingCollection<Action> _events;

        public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert, X509Certificate clientCert, MqttSslProtocols sslProtocol)
        {
            _host = brokerHostName;
            _port = brokerPort;
            _secure = secure;
            _caCert = caCert;
            _clientCert = clientCert;
            _sslProtocol = sslProtocol;
        }

        public bool IsConnected
        {
            get { return _connected; }
        }

        /// <summary>
        /// Opens the connection and sends CONNECT; returns the broker's CONNACK code
        /// (MqttMsgConnack.CONN_ACCEPTED when connected). The password is sent only with a user name.
        /// </summary>
        public byte Connect(string clientId, string username, string password, bool cleanSession, ushort keepAlivePeriod)
        {
            Close();
            TcpClient tcp = new TcpClient();
            Stream stream;
            try
            {
                tcp.Connect(_host, _port);
                tcp.NoDelay = true;
                stream = tcp.GetStream();
                if (_secure)
                {
                    SslStream ssl = new SslStream(stream, false, ValidateServerCertificate);
                    X509CertificateCollection clientCerts = new X509CertificateCollection();
                    if (_clientCert != null)
                    {
                        clientCerts.Add(_clientCert);
                    }
                    ssl.AuthenticateAsClient(_host, clientCerts, getSslProtocols(), false);
                    stream = ssl;
                }
            }
            catch (Exception e) when (e is SocketException || e is IOException || e is AuthenticationException)
            {
                tcp.Close();
                throw new MqttCommunicationException("Exception connecting to the broker", e);
            }

            byte returnCode;
            try
            {
                byte[] connect = buildConnect(clientId, username, password, cleanSession, keepAlivePeriod);
                stream.Write(connect, 0, connect.Length);
                stream.Flush();
                tcp.ReceiveTimeout = ConnackTimeoutMs;
                byte type;
                byte[] body = readPacket(stream, out type);
                tcp.ReceiveTimeout = 0;
                if ((type & 0xF0) != CONNACK || body.Length != 2)
                {
                    throw new IOException("the broker did not answer CONNECT with CONNACK");
                }
                returnCode = body[1];
            }
            catch (IOException e)
            {
                tcp.Close();
                bool timeout = e.InnerException is SocketException && ((SocketException)e.InnerException).SocketErrorCode == SocketError.TimedOut;
                throw new MqttCommunicationException(timeout ? "Timeout waiting for CONNACK" : "Exception connecting to the broker", e);
            }
            if (returnCode != MqttMsgConnack.CONN_ACCEPTED)
            {
                tcp.Close();
                return returnCode;
            }

            lock (_lock)
            {
                _tcp = tcp;
                _stream = stream;
                _keepAlive = keepAlivePeriod;
                _lastSent = DateTime.UtcNow;
                _pingSent = null;
                _inFlight.Clear();
                _receivedQos2.Clear();
                _events = new BlockingCollection<Action>();
                _connected = true;
            }
            startThread(dispatchEvents, _events, "MQTT events");
            startThread(receive, stream, "MQTT receive");
            if (keepAlivePeriod > 0)
            {
                startThread(keepAlive, stream, "MQTT keep-alive");
            }
            return returnCode;
        }

        private SslProtocols getSslProtocols()
        {
            switch (_sslProtocol)
            {
                case MqttSslProtocols.TLSv1_2:
                    return SslProtocols.Tls12;
                default:
                    throw new ArgumentException("SSL protocol " + _sslProtocol);
            }
        }

        /// <summary>
        /// With a CA certificate, the broker's chain must end at it; without one, the system's trust applies.
        /// </summary>
        private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (_caCert == null)
            {
                return errors == SslPolicyErrors.None;
            }
            if (certificate == null || (errors & (SslPolicyErrors.RemoteCertificateNotAvailable | SslPolicyErrors.RemoteCertificateNameMismatch)) != 0)
            {
                return false;
            }
            X509Certificate2 ca = new X509Certificate2(_caCert);
            X509Chain own = new X509Chain();
            own.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            own.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
            own.ChainPolicy.ExtraStore.Add(ca);
            if (!own.Build(new X509Certificate2(certificate)))
            {
                return false;
            }
            X509ChainElement root = own.ChainElements[own.ChainElements.Count - 1];
            return root.Certificate.Thumbprint == ca.Thumbprint;
        }

        private static void startThread(Action<object> body, object state, string name)
        {
            Thread t = new Thread(s => body(s));
            t.Name = name;
            t.IsBackground = true;
            t.Start(state);
        }

        /// <summary>
        /// Sends DISCONNECT and closes the connection.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                write(new byte[] { DISCONNECT, 0 });
            }
            catch (MqttCommunicationException)
            {
                // already gone
            }
            Close();
        }

        /// <summary>
        /// Publishes a message; returns its id, which MqttMsgPublished gives back once it is sent
        /// (QoS 0) or acknowledged by the broker (QoS 1: PUBACK, QoS 2: PUBCOMP).
        /// </summary>
        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            if (qosLevel > 2)
            {
                throw new ArgumentOutOfRangeException("qosLevel");
            }
            ushort id = nextMessageId();
            MemoryStream body = new MemoryStream();
            writeString(body, topic);
            if (qosLevel > 0)
            {
                writeUShort(body, id);
                lock (_lock)
                {
                    _inFlight.Add(id);
                }
            }
            body.Write(message, 0, message.Length);
            byte type = (byte)(PUBLISH | (qosLevel << 1) | (retain ? 1 : 0));
            byte[] publish = packet(type, body.ToArray());
            if (_stream == null)
            {
                throw new MqttCommunicationException("Not connected to the broker");
            }
            // As the library's own, the message goes out from its queue: its id is handed back
            // before its acknowledgement can be told.
            raise(() => write(publish));
            if (qosLevel == 0)
            {
                raise(() => MqttMsgPublished?.Invoke(this, new MqttMsgPublishedEventArgs(id)));
            }
            return id;
        }

        /// <summary>
        /// Subscribes to the topics (filters may hold + and #), each with its QoS; returns the message id.
        /// </summary>
        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            if (topics == null || qosLevels == null || topics.Length == 0 || topics.Length != qosLevels.Length)
            {
                throw new ArgumentException("one QoS per topic is needed");
            }
            ushort id = nextMessageId();
            MemoryStream body = new MemoryStream();
            writeUShort(body, id);
            for (int i = 0; i < topics.Length; i++)
            {
                writeString(body, topics[i]);
                body.WriteByte(qosLevels[i]);
            }
            write(packet(SUBSCRIBE, body.ToArray()));
            return id;
        }

        private ushort nextMessageId()
        {
            lock (_lock)
            {
                _lastMessageId = (ushort)(_lastMessageId == ushort.MaxValue ? 1 : _lastMessageId + 1);
                return _lastMessageId;
            }
        }

        /// <summary>
        /// Closes the connection without DISCONNECT; raises ConnectionClosed when it was open.
        /// </summary>
        private void Close()
        {
            BlockingCollection<Action> events;
            lock (_lock)
            {
                if (_tcp == null)
                {
                    return;
                }
                _connected = false;
                _stream.Dispose();
                _tcp.Close();
                _tcp = null;
                _stream = null;
                events = _events;
                _events = null;
            }
            events.Add(() => ConnectionClosed?.Invoke(this, EventArgs.Empty));
            events.CompleteAdding();
        }

        private void raise(Action action)
        {
            lock (_lock)
            {
                if (_events != null)
                {
                    _events.Add(action);
                }
            }
        }

        private void dispatchEvents(object state)
        {
            foreach (Action action in ((BlockingCollection<Action>)state).GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError("MQTT event handler: " + e);
                }
            }
        }

        private void write(byte[] data)
        {
            Stream stream = _stream;
            if (stream == null)
            {
                throw new MqttCommunicationException("Not connected to the broker");
            }
            try
            {
                lock (_writeLock)
                {
                    stream.Write(data, 0, data.Length);
                    stream.Flush();
                }
                lock (_lock)
                {
                    _lastSent = DateTime.UtcNow;
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                Close();
                throw new MqttCommunicationException("Exception writing to the broker", e);
            }
        }

        private void receive(object state)
        {
            Stream stream = (Stream)state;
            try
            {
                while (true)
                {
                    byte type;
                    byte[] body = readPacket(stream, out type);
                    handle(type, body);
                }
            }
            catch (Exception)
            {
                // connection ended, or the broker broke the protocol: either way it is closed
            }
            if (stream == _stream)
            {
                Close();
            }
        }

        private void handle(byte type, byte[] body)
        {
            switch (type & 0xF0)
            {
                case PUBLISH:
                    {
                        int qos = (type >> 1) & 3;
                        int topicLength = (body[0] << 8) | body[1];
                        string topic = Encoding.UTF8.GetString(body, 2, topicLength);
                        int at = 2 + topicLength;
                        ushort id = 0;
                        if (qos > 0)
                        {
                            id = (ushort)((body[at] << 8) | body[at + 1]);
                            at += 2;
                        }
                        byte[] message = new byte[body.Length - at];
                        Array.Copy(body, at, message, 0, message.Length);
                        bool deliver = true;
                        if (qos == 2)
                        {
                            lock (_lock)
                            {
                                deliver = _receivedQos2.Add(id);
                            }
                        }
                        if (deliver)
                        {
                            raise(() => MqttMsgPublishReceived?.Invoke(this, new MqttMsgPublishEventArgs(topic, message)));
                        }
                        if (qos == 1)
                        {
                            write(idPacket(PUBACK, id));
                        }
                        else if (qos == 2)
                        {
                            write(idPacket(PUBREC, id));
                        }
                        break;
                    }
                case PUBACK:
                case PUBCOMP:
                    {
                        ushort id = readId(body);
                        bool known;
                        lock (_lock)
                        {
                            known = _inFlight.Remove(id);
                        }
                        if (known)
                        {
                            raise(() => MqttMsgPublished?.Invoke(this, new MqttMsgPublishedEventArgs(id)));
                        }
                        break;
                    }
                case PUBREC:
                    write(idPacket(PUBREL, readId(body)));
                    break;
                case PUBREL & 0xF0:
                    {
                        ushort id = readId(body);
                        lock (_lock)
                        {
                            _receivedQos2.Remove(id);
                        }
                        write(idPacket(PUBCOMP, id));
                        break;
                    }
                case SUBACK:
                    // Granted QoS per topic (0x80: refused); the program does not ask for them.
                    break;
                case PINGRESP:
                    lock (_lock)
                    {
                        _pingSent = null;
                    }
                    break;
                default:
                    throw new IOException("unexpected MQTT packet type " + (type >> 4));
            }
        }

        private void keepAlive(object state)
        {
            Stream stream = (Stream)state;
            TimeSpan period = TimeSpan.FromSeconds(_keepAlive);
            while (stream == _stream)
            {
                Thread.Sleep(500);
                DateTime now = DateTime.UtcNow;
                DateTime? pingSent;
                DateTime lastSent;
                lock (_lock)
                {
                    pingSent = _pingSent;
                    lastSent = _lastSent;
                }
                if (pingSent.HasValue)
                {
                    if (now - pingSent.Value > period)
                    {
                        Close(); // the broker no longer answers
                        return;
                    }
                }
                else if (now - lastSent >= period)
                {
                    try
                    {
                        lock (_lock)
                        {
                            _pingSent = now;
                        }
                        write(new byte[] { PINGREQ, 0 });
                    }
                    catch (MqttCommunicationException)
                    {
                        return;
                    }
                }
            }
        }

        private static ushort readId(byte[] body)
        {
            if (body.Length < 2)
            {
                throw new IOException("MQTT acknowledgement without message id");
            }
            return (ushort)((body[0] << 8) | body[1]);
        }

        private static byte[] buildConnect(string clientId, string username, string password, bool cleanSession, ushort keepAlivePeriod)
        {
            MemoryStream body = new MemoryStream();
            writeString(body, "MQTT");
            body.WriteByte(4); // protocol level 3.1.1
            byte flags = (byte)(cleanSession ? 0x02 : 0);
            if (username != null)
            {
                flags |= 0x80;
                if (password != null)
                {
                    flags |= 0x40;
                }
            }
            body.WriteByte(flags);
            writeUShort(body, keepAlivePeriod);
            writeString(body, clientId ?? string.Empty);
            if (username != null)
            {
                writeString(body, username);
                if (password != null)
                {
                    writeString(body, password);
                }
            }
            return packet(CONNECT, body.ToArray());
        }

        private static byte[] idPacket(byte type, ushort id)
        {
            return new byte[] { type, 2, (byte)(id >> 8), (byte)id };
        }

        /// <summary>
        /// Fixed header (type and flags, remaining length) followed by the body.
        /// </summary>
        private static byte[] packet(byte type, byte[] body)
        {
            MemoryStream p = new MemoryStream();
            p.WriteByte(type);
            int length = body.Length;
            do
            {
                byte b = (byte)(length % 128);
                length /= 128;
                if (length > 0)
                {
                    b |= 0x80;
                }
                p.WriteByte(b);
            } while (length > 0);
            p.Write(body, 0, body.Length);
            return p.ToArray();
        }

        private static byte[] readPacket(Stream stream, out byte type)
        {
            type = readBytes(stream, 1)[0];
            int length = 0;
            int multiplier = 1;
            for (int i = 0; ; i++)
            {
                if (i == 4)
                {
                    throw new IOException("malformed MQTT remaining length");
                }
                byte b = readBytes(stream, 1)[0];
                length += (b & 0x7F) * multiplier;
                multiplier *= 128;
                if ((b & 0x80) == 0)
                {
                    break;
                }
            }
            return readBytes(stream, length);
        }

        private static byte[] readBytes(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int done = 0;
            while (done < count)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                {
                    throw new IOException("connection closed by the broker");
                }
                done += n;
            }
            return buffer;
        }

        private static void writeString(Stream s, string value)
        {
            byte[] b = Encoding.UTF8.GetBytes(value);
            if (b.Length > ushort.MaxValue)
            {
                throw new ArgumentException("MQTT string too long");
            }
            writeUShort(s, (ushort)b.Length);
            s.Write(b, 0, b.Length);
        }

        private static void writeUShort(Stream s, ushort value)
        {
            s.WriteByte((byte)(value >> 8));
            s.WriteByte((byte)value);
        }
    }
}
