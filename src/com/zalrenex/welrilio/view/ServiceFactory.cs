/*
 * Acts as the factory the websocket server calls for each accepted connection. The constructor
 * settles the web root once, falling back to the executable's directory. CreateInstance then picks
 * a service by connection type. Websocket connections are routed by the prefix of their Opts
 * string, HTTP requests go to a file-serving service rooted at the web root, and anything else
 * gets a bad-request service.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Reflection;
using WebSockets.Common;
using WebSockets.Server;
using com.zalrenex.welrilio.model;

namespace com.zalrenex.welrilio.view
{
    class ServiceFactory : IServiceFactory
    {
        private readonly IWebSocketLogger _logger;
        private readonly string _webRoot;

        /// <summary>
        /// When the constructor calls this, _webRoot has not been assigned yet, so the first branch
        /// is skipped and the executable's directory is returned.
        /// </summary>
        private String getDefaultRoot()
        {
            if (!String.IsNullOrEmpty(_webRoot))
            {
                // Detect virtual directory for webroot.
                if (Directory.Exists(_webRoot))
                {
                    return _webRoot;
                }
            }
            // Default webroot as executable directory
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Replace("file:\\", String.Empty);
        }

        public ServiceFactory(String webRoot, IWebSocketLogger logger)
        {
            _logger = logger;
            _webRoot = String.IsNullOrEmpty(webRoot) ? getDefaultRoot() : webRoot;
            if (!Directory.Exists(_webRoot))
            {
                _logger.Warning(this.GetType(), "Web root not found: {0}", _webRoot);
                // A missing root only logs a warning. The factory is still built, and HTTP
                // services receive that path anyway.
                return;
            }
             
            _logger.Information(this.GetType(), "Web root: {0}", _webRoot);
        }

        public IService CreateInstance(ConnectionDetails details)
        {
            switch (details.ConnectionType)
            {
                case (ConnectionType.ConnectionTypeWebsocket):
                    // Opts must be non-null here, since StartsWith is called on it. These checks
                    // are prefix matches tried in order, so "confId=_HOME_x" reaches
                    // HomeWebService. Any Opts matching none of the prefixes falls through to
                    // IjiWebSocketService.
                    if (details.Opts.StartsWith("confId=_STATE_"))
                        return new DeviceStateWSService(details.Stream, details.TcpClient, details.Header, _logger, details.Opts);
                    if (details.Opts.StartsWith("confId=_FIRMWARE_UPDATE_") || details.Opts.StartsWith("confId=_DEVICE_PASSWORD_") || 
                        details.Opts.StartsWith("confId=_REMOTE_CONFIG_") || details.Opts.StartsWith("confId=_REMOTE_SENSOR_SELECTOR_"))
                        return new GenericPageWebService(details.Stream, details.TcpClient, details.Header, _logger, details.Opts);
                    if (details.Opts.StartsWith("confId=_HOME_"))
                        return new HomeWebService(details.Stream, details.TcpClient, details.Header, _logger, details.Opts);
                    if (details.Opts.StartsWith("confId=_GRAPH_"))
                        return new GraphWebService(details.Stream, details.TcpClient, details.Header, _logger, details.Opts);
                    return new IjiWebSocketService(details.Stream, details.TcpClient, details.Header, _logger, details.Opts);
                case (ConnectionType.ConnectionTypeHttp):
                    // HTTP requests are served from _webRoot whether or not that directory was
                    // found at construction.
                    return new WebSockets.Server.Http.HttpService(details.Stream, details.Path, _webRoot, _logger);
                default:
                    return new WebSockets.Server.Http.BadRequestService(details.Stream, details.Header, _logger);
            }
        }
    }
}
