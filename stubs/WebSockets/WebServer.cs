// Stand-in for the WebSockets library (namespace WebSockets.Server): the TCP server that hands each connection to a service.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using WebSockets.Common;

namespace WebSockets.Server
{
    /// <summary>
    /// Accepts TCP connections, reads the HTTP request header of each, builds its
    /// ConnectionDetails, asks the service factory for a service and runs it on its own thread.
    /// </summary>
    public class WebServer : IDisposable
    {
        // Longest request header read; a longer one is answered as a bad request.
        private const int MaxHeaderLength = 16 * 1024;

        private readonly IServiceFactory _serviceFactory;
        private readonly IWebSocketLogger _logger;
        private TcpListener _listener;
        private bool _disposed;

        public WebServer(IServiceFactory serviceFactory, IWebSocketLogger logger)
        {
            _serviceFactory = serviceFactory;
            _logger = logger;
        }

        /// <summary>
        /// Starts listening on the loopback interface at the given port (the pages are for the
        /// browsers of this machine); returns at once.
        /// </summary>
        public void Listen(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            _logger.Information(GetType(), "Server started listening on port {0}", port);
            Thread thread = new Thread(AcceptLoop);
            thread.Name = "WebServer accept";
            thread.IsBackground = true;
            thread.Start(_listener);
        }

        private void AcceptLoop(object state)
        {
            TcpListener listener = (TcpListener)state;
            while (!_disposed)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    break; // listener stopped
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                Thread t = new Thread(HandleClient);
                t.Name = "WebServer connection";
                t.IsBackground = true;
                t.Start(client);
            }
        }

        private void HandleClient(object state)
        {
            TcpClient client = (TcpClient)state;
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    string header = ReadHeader(stream);
                    ConnectionDetails details = GetConnectionDetails(stream, client, header);
                    using (IService service = _serviceFactory.CreateInstance(details))
                    {
                        service.Respond();
                    }
                }
            }
            catch (IOException)
            {
                // client went away
            }
            catch (ObjectDisposedException)
            {
                // connection closed while the service ran
            }
            catch (Exception e)
            {
                _logger.Error(GetType(), e);
            }
        }

        /// <summary>
        /// Reads byte by byte up to the blank line, so nothing after the header is taken from the stream.
        /// Returns null when the header is too long or the stream ends first.
        /// </summary>
        private static string ReadHeader(Stream stream)
        {
            StringBuilder sb = new StringBuilder();
            byte[] one = new byte[1];
            while (sb.Length < MaxHeaderLength)
            {
                if (stream.Read(one, 0, 1) != 1)
                {
                    return null;
                }
                sb.Append((char)one[0]);
                int n = sb.Length;
                if (n >= 4 && sb[n - 4] == '\r' && sb[n - 3] == '\n' && sb[n - 2] == '\r' && sb[n - 1] == '\n')
                {
                    return sb.ToString();
                }
            }
            return null;
        }

        private static ConnectionDetails GetConnectionDetails(Stream stream, TcpClient client, string header)
        {
            Match request = header == null ? Match.Empty : Regex.Match(header, @"^(GET|HEAD) (\S+) HTTP/1\.[01]\r\n");
            if (!request.Success)
            {
                return new ConnectionDetails(stream, client, null, ConnectionType.ConnectionTypeBadRequest, header ?? string.Empty, null);
            }
            string url = request.Groups[2].Value;
            string opts = string.Empty;
            int q = url.IndexOf('?');
            if (q >= 0)
            {
                opts = url.Substring(q + 1);
                url = url.Substring(0, q);
            }
            int hash = opts.IndexOf('#');
            if (hash >= 0)
            {
                opts = opts.Substring(0, hash);
            }
            string path = Uri.UnescapeDataString(url);
            bool upgrade = Regex.IsMatch(header, @"^Upgrade:\s*websocket\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            ConnectionType type = upgrade ? ConnectionType.ConnectionTypeWebsocket : ConnectionType.ConnectionTypeHttp;
            return new ConnectionDetails(stream, client, path, type, header, opts);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (_listener != null)
            {
                _listener.Stop();
                _logger.Information(GetType(), "Server stopped");
            }
        }
    }
}
