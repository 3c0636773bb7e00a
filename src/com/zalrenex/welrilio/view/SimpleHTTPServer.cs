/*
 * Serves files from a folder over HTTP on the loopback address and fills {{name}} placeholders in
 * .iji templates. The constructor opens the listener and starts a background thread whose loop
 * hands each request to the thread pool. There, Process maps the URL to a file and asks
 * ProcessInterpretExtra for each placeholder. Stop or Dispose closes the listener, which ends that
 * loop.
 */
namespace com.zalrenex.welrilio.view
{
	#region

	using System;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;

	#endregion

	/// <summary>
	/// Serves the files of a folder on 127.0.0.1. In page templates (*.iji) every {{value}} is
	/// replaced by ProcessInterpretExtra's answer; a value it does not know stays as written.
	/// </summary>
	public class SimpleHTTPServer : IDisposable
	{
		/// <summary>
		/// Group 1 holds the text between the double braces, which must be non-empty and
		/// brace-free, so "{{port}}" yields "port".
		/// </summary>
		private static readonly Regex PLACEHOLDER = new Regex(@"\{\{([^{}]+)\}\}");

		private HttpListener _listener;
		private Thread _serverThread;

		/// <summary>
		/// The port is chosen automatically, so callers read Port to learn where the server
		/// listens.
		/// </summary>
		public SimpleHTTPServer(String path) : this(path, GetFreePort())
		{ }

		public SimpleHTTPServer(String path, Int32 port)
		{
			RootDirectory = path;
			Port = port;
			_listener = new HttpListener();
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			// The listener starts before the thread, so the IsListening check in Listen sees it
			// running.
			_listener.Start();
			_serverThread = new Thread(Listen) { IsBackground = true, Name = "SimpleHTTPServer " + port };
			_serverThread.Start();
		}

		public String RootDirectory { get; protected set; }

		public Int32 Port { get; private set; }

		private static Int32 GetFreePort()
		{
			// Port 0 makes the OS assign an unused port; its number is read and the probe released
			// before HttpListener binds it.
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public void Stop()
		{
			_listener.Close();
		}

		public void Dispose()
		{
			Stop();
		}

		private void Listen()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					// This blocks until a request arrives; once Stop closes the listener it throws
					// and the thread exits.
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return; // stopped
				}
				// Each request runs on the pool so accepting is never held up; a failure is only
				// traced.
				ThreadPool.QueueUserWorkItem(o =>
				{
					try
					{
						Process(context);
					}
					catch (Exception ex)
					{
						System.Diagnostics.Trace.TraceError("SimpleHTTPServer: " + ex.Message);
					}
				});
			}
		}

		/// <summary>
		/// Answers with the file under RootDirectory (index.html for a folder), 404 when there is none.
		/// </summary>
		protected virtual void Process(HttpListenerContext context)
		{
			// Root ends in exactly one separator, so the prefix check does not accept a sibling
			// such as C:\site2 for root C:\site.
			String root = Path.GetFullPath(RootDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			// The URL path is decoded and resolved under root, e.g. /docs/a%20b.txt becomes
			// root\docs\a b.txt; GetFullPath collapses any .. first.
			String file = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/').Replace('/', Path.DirectorySeparatorChar)));
			if (Directory.Exists(file)) file = Path.Combine(file, "index.html");
			// A path outside root, or one naming no file, gets a 404 with an empty body.
			if (!file.StartsWith(root, StringComparison.Ordinal) || !File.Exists(file))
			{
				context.Response.StatusCode = (int)HttpStatusCode.NotFound;
				context.Response.OutputStream.Close();
				return;
			}
			byte[] buf;
			String name = Path.GetFileName(file);
			if (name.EndsWith(".iji", StringComparison.OrdinalIgnoreCase))
			{
				// Dropping .iji takes the MIME type from the inner name, so page.html.iji is sent
				// as text/html.
				name = name.Substring(0, name.Length - 4);
				// A null answer keeps the whole match, braces included.
				String text = PLACEHOLDER.Replace(File.ReadAllText(file, Encoding.UTF8), m => ProcessInterpretExtra(context, m.Groups[1].Value) ?? m.Value);
				buf = Encoding.UTF8.GetBytes(text);
			}
			else
			{
				buf = File.ReadAllBytes(file);
			}
			context.Response.ContentType = System.Web.MimeMapping.GetMimeMapping(name);
			context.Response.ContentLength64 = buf.Length;
			context.Response.AddHeader("Date", DateTime.Now.ToString("r"));
			context.Response.StatusCode = (int)HttpStatusCode.OK;
			context.Response.OutputStream.Write(buf, 0, buf.Length);
			context.Response.OutputStream.Close();
		}

		/// <summary>
		/// The text for a {{value}} of a page template, or null when the value is not known.
		/// </summary>
		protected virtual String ProcessInterpretExtra(HttpListenerContext context, String val)
		{
			// Only "port" is known here, matched ignoring case; overrides can answer more.
			if (string.Equals(val, "port", StringComparison.InvariantCultureIgnoreCase)) return Port.ToString();
			return null;
		}
	}
}
