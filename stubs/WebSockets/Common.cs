// Stand-in for the WebSockets library (namespace WebSockets.Common): logger, service factory and connection details.
using System;
using System.IO;
using System.Net.Sockets;

namespace WebSockets.Common
{
    /// <summary>
    /// Log sink given to the server and to every service.
    /// </summary>
    public interface IWebSocketLogger
    {
        void Information(Type type, string format, params object[] args);
        void Warning(Type type, string format, params object[] args);
        void Error(Type type, string format, params object[] args);
        void Error(Type type, Exception exception);
    }

    /// <summary>
    /// One answer to one connection: the server calls Respond, then disposes it.
    /// </summary>
    public interface IService : IDisposable
    {
        void Respond();
    }

    /// <summary>
    /// Gives the service that answers a connection.
    /// </summary>
    public interface IServiceFactory
    {
        IService CreateInstance(ConnectionDetails details);
    }

    public enum ConnectionType
    {
        ConnectionTypeHttp,
        ConnectionTypeWebsocket,
        ConnectionTypeBadRequest
    }

    /// <summary>
    /// What the server read of a connection: the request header, the path (before '?') and the
    /// query options (after '?', empty when there are none).
    /// </summary>
    public class ConnectionDetails
    {
        public Stream Stream { get; private set; }
        public TcpClient TcpClient { get; private set; }
        public ConnectionType ConnectionType { get; private set; }
        public string Header { get; private set; }
        public string Path { get; private set; }
        public string Opts { get; private set; }

        public ConnectionDetails(Stream stream, TcpClient tcpClient, string path, ConnectionType connectionType, string header, string opts)
        {
            Stream = stream;
            TcpClient = tcpClient;
            Path = path;
            ConnectionType = connectionType;
            Header = header;
            Opts = opts ?? string.Empty;
        }
    }
}
