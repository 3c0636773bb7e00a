// Stand-in for the WebSockets library (namespace WebSockets.Server.Http): file answers from the web root and bad-request answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using WebSockets.Common;

namespace WebSockets.Server.Http
{
    /// <summary>
    /// Answers a GET with the file at the path under the web root (index.html for a folder),
    /// with its content type, or 404 when there is no such file inside the root.
    /// </summary>
    public class HttpService : IService
    {
        private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html; charset=utf-8" },
            { ".htm", "text/html; charset=utf-8" },
            { ".js", "application/javascript; charset=utf-8" },
            { ".mjs", "application/javascript; charset=utf-8" },
            { ".css", "text/css; charset=utf-8" },
            { ".json", "application/json; charset=utf-8" },
            { ".map", "application/json; charset=utf-8" },
            { ".txt", "text/plain; charset=utf-8" },
            { ".md", "text/markdown; charset=utf-8" },
            { ".xml", "application/xml" },
            { ".svg", "image/svg+xml" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".ico", "image/x-icon" },
            { ".bmp", "image/bmp" },
            { ".woff", "font/woff" },
            { ".woff2", "font/woff2" },
            { ".ttf", "font/ttf" },
            { ".eot", "application/vnd.ms-fontobject" },
            { ".pdf", "application/pdf" },
            { ".zip", "application/zip" },
        };

        private readonly Stream _stream;
        private readonly string _path;
        private readonly string _webRoot;
        private readonly IWebSocketLogger _logger;

        public HttpService(Stream stream, string path, string webRoot, IWebSocketLogger logger)
        {
            _stream = stream;
            _path = path;
            _webRoot = webRoot;
            _logger = logger;
        }

        public void Respond()
        {
            string file = getFile();
            if (file == null)
            {
                _logger.Warning(GetType(), "File not found: {0}", _path);
                WriteResponse(_stream, "404 Not Found", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("404 Not Found: " + _path));
                return;
            }
            byte[] body = File.ReadAllBytes(file);
            _logger.Information(GetType(), "Served {0} ({1} bytes)", _path, body.Length);
            WriteResponse(_stream, "200 OK", getContentType(file), body);
        }

        /// <summary>
        /// The file the path names under the web root, or null when it is missing or outside the root.
        /// </summary>
        private string getFile()
        {
            if (string.IsNullOrEmpty(_webRoot) || _path == null)
            {
                return null;
            }
            string root = Path.GetFullPath(_webRoot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string relative = _path.TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            string full = Path.GetFullPath(Path.Combine(root, relative));
            if (!(full + Path.DirectorySeparatorChar).StartsWith(root, StringComparison.Ordinal))
            {
                return null;
            }
            if (Directory.Exists(full))
            {
                full = Path.Combine(full, "index.html");
            }
            return File.Exists(full) ? full : null;
        }

        /// <summary>
        /// Content type from the extension; a trailing ".iji" (page template) is looked through,
        /// so "x.html.iji" is HTML.
        /// </summary>
        private static string getContentType(string file)
        {
            string name = Path.GetFileName(file);
            if (name.EndsWith(".iji", StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - 4);
            }
            string type;
            if (ContentTypes.TryGetValue(Path.GetExtension(name), out type))
            {
                return type;
            }
            return "application/octet-stream";
        }

        internal static void WriteResponse(Stream stream, string status, string contentType, byte[] body)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("HTTP/1.1 ").Append(status).Append("\r\n");
            sb.Append("Content-Type: ").Append(contentType).Append("\r\n");
            sb.Append("Content-Length: ").Append(body.Length).Append("\r\n");
            sb.Append("Cache-Control: no-cache\r\n");
            sb.Append("Connection: close\r\n\r\n");
            byte[] head = Encoding.ASCII.GetBytes(sb.ToString());
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }

    /// <summary>
    /// Answers a request the server could not take (not a GET, or an unreadable header) with 400.
    /// </summary>
    public class BadRequestService : IService
    {
        private readonly Stream _stream;
        private readonly string _header;
        private readonly IWebSocketLogger _logger;

        public BadRequestService(Stream stream, string header, IWebSocketLogger logger)
        {
            _stream = stream;
            _header = header;
            _logger = logger;
        }

        public void Respond()
        {
            string firstLine = _header ?? string.Empty;
            int eol = firstLine.IndexOf('\r');
            if (eol >= 0)
            {
                firstLine = firstLine.Substring(0, eol);
            }
            _logger.Warning(GetType(), "Bad request: {0}", firstLine);
            HttpService.WriteResponse(_stream, "400 Bad Request", "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("400 Bad Request"));
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
