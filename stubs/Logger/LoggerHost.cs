// Stand-in for a logger (a GSM box or an access point) on the program's FTDI line: a loopback TCP server the FTD2XX stand-in connects to.
//
// Command line (also LoggerHost.Start for tests; port 0 takes a free port):
//     --port N [--serial IJA0102-00012345] [--board 0011/01] [--firmware 21.03] [--password PWD]
//     [--root DIR] [--ap IJT200... --sensors SN1,SN2]
// The logger keeps its files in the root folder (a new temporary folder when none is given), seeded
// from the files/ folder beside Logger.exe when the root is empty.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Logger
{
    public class LoggerHost : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly Thread _acceptThread;
        private readonly List<Session> _sessions = new List<Session>();
        private volatile bool _stopped;

        public int Port { get; }
        public string Serial => Device.Serial;
        public string Root => Device.Root;
        public Device Device { get; }

        private LoggerHost(Device device, int port)
        {
            Device = device;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _acceptThread = new Thread(acceptLoop) { IsBackground = true, Name = "Logger accept" };
            _acceptThread.Start();
        }

        /// <summary>
        /// Starts a logger from command line arguments; Dispose stops it.
        /// </summary>
        public static LoggerHost Start(params string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--") || i + 1 >= args.Length)
                    throw new ArgumentException("expected --option value: " + args[i]);
                options[args[i].Substring(2)] = args[++i];
            }
            string get(string key, string def) => options.TryGetValue(key, out var v) ? v : def;
            int port = int.Parse(get("port", "0"));
            string root = get("root", null) ?? Path.Combine(Path.GetTempPath(), "logger-" + Guid.NewGuid().ToString("N"));
            var device = new Device(
                get("serial", "IJA0102-00012345"),
                get("board", "0011/01"),
                get("firmware", "21.03"),
                get("password", null),
                Path.GetFullPath(root),
                get("ap", null),
                get("sensors", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            return new LoggerHost(device, port);
        }

        private void acceptLoop()
        {
            while (!_stopped)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    if (_stopped) return;
                    continue;
                }
                var session = new Session(Device, client);
                lock (_sessions) _sessions.Add(session);
                var thread = new Thread(() =>
                {
                    session.Run();
                    lock (_sessions) _sessions.Remove(session);
                }) { IsBackground = true, Name = "Logger session" };
                thread.Start();
            }
        }

        public void Dispose()
        {
            _stopped = true;
            _listener.Stop();
            lock (_sessions)
                foreach (var s in _sessions) s.Close();
        }

        public static int Main(string[] args)
        {
            LoggerHost host;
            try
            {
                host = Start(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Logger: " + e.Message);
                Console.Error.WriteLine("usage: Logger.exe --port N [--serial SN] [--board 0011/01] [--firmware 21.03] [--password PWD] [--root DIR] [--ap IJT200... --sensors SN1,SN2]");
                return 2;
            }
            Device.Verbose = true;
            Console.WriteLine("Logger {0} on 127.0.0.1:{1}, files in {2}", host.Serial, host.Port, host.Root);
            Console.WriteLine("Start the program with AVELOUR_FTDI_PORTS=\"{0}={1}\"", host.Serial, host.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
