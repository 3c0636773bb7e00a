// Stand-in for a logger: its identity, clock, recording, processes and the console commands that read and change them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Logger
{
    /// <summary>
    /// The logger's state. Every answer is made from it: the identity given on the command line,
    /// a clock (the computer's, shifted by what setdate set), the time zone, the recording, the
    /// timer, the processes, and the files under Root (FileSystem).
    /// </summary>
    public partial class Device
    {
        public static bool Verbose;
        public const int DiskSize = 64 * 1024 * 1024;

        public string Serial { get; }
        public string Board { get; }
        public string Firmware { get; }
        public string Password { get; private set; }
        public string Root { get; }
        public int Address { get; }
        public bool IsAccessPoint => Serial.StartsWith("IJT200");

        private readonly object _lock = new object();
        private TimeSpan _clockShift = TimeSpan.Zero;
        private string _timeZone = "Europe/Paris";
        private bool _recording;
        private DateTime _recordingSince;
        private int _timer = 900;
        private readonly List<Process> _processes = new List<Process>();
        private int _nextPid = 100;
        private readonly List<Device> _linked = new List<Device>();
        private int _echoSeed = 1;

        private class Process
        {
            public int Pid;
            public string Name;
            public DateTime Start;
        }

        public Device(string serial, string board, string firmware, string password, string root, string accessPoint, string[] sensors)
        {
            if (accessPoint != null)
            {
                // Played as an access point: the loggers it lists are reached through it.
                Serial = accessPoint;
                Board = "0073/01";
                Firmware = firmware;
                int address = 1;
                foreach (string sensor in sensors)
                    _linked.Add(new Device(sensor, board, firmware, null, root + "-" + sensor, null, new string[0], address++));
            }
            else
            {
                Serial = serial;
                Board = board;
                Firmware = firmware;
            }
            Password = password;
            Root = root;
            RadioSensors = sensors;
            initFiles();
            // At boot, as at a soft restart, the board takes the input mask of its list.ini.
            softReset();
            writeInfo();
            initRegisters();
            startProcess("init");
            startProcess("measured");
            startProcess("modemd");
        }

        private Device(string serial, string board, string firmware, string password, string root, string accessPoint, string[] sensors, int address)
            : this(serial, board, firmware, password, root, accessPoint, sensors)
        {
            Address = address;
        }

        internal Device LinkedDevice(int address)
        {
            return _linked.FirstOrDefault(d => d.Address == address);
        }

        internal void Log(string command)
        {
            if (Verbose) Console.WriteLine("{0} {1:HH:mm:ss.fff} < {2}", Serial, DateTime.Now, command);
        }

        private DateTime Now => DateTime.Now + _clockShift;

        private readonly DateTime _started = DateTime.Now;

        /// <summary>
        /// The battery runs down slowly while the logger runs (from 3.65 V, 10 mV an hour).
        /// </summary>
        private double battery() => Math.Max(3.3, 3.65 - (DateTime.Now - _started).TotalHours * 0.01);

        /// <summary>
        /// The water temperature of the day, as in its measure files: 11.5 °C, ±2.5 °C over the day.
        /// </summary>
        private double temperature() => 11.5 + 2.5 * Math.Sin((Now.TimeOfDay.TotalHours - 8) / 24 * 2 * Math.PI);

        private void startProcess(string name)
        {
            _processes.Add(new Process { Pid = _nextPid++, Name = name, Start = Now });
        }

        private static string format(DateTime d) => d.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>
        /// Runs one console command; its lines go to output.
        /// </summary>
        public void Execute(string command, Output output, Session session)
        {
            lock (_lock)
            {
                string[] words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string args = command.Substring(command.IndexOf(words[0], StringComparison.Ordinal) + words[0].Length).Trim();
                string upper = command.ToUpperInvariant();
                if (upper.StartsWith("GET "))
                {
                    get(upper.Substring(4).Trim(), output);
                    return;
                }
                if (IsAccessPoint && accessPoint(words, output, session))
                    return;
                switch (words[0])
                {
                    case "sn":
                        output.Line(Serial);
                        return;
                    case "+++":
                        output.Line("To be continued application mode");
                        return;
                    case "date":
                        date(args, output);
                        return;
                    case "setdate":
                        setDate(args, output);
                        return;
                    case "timezone":
                        if (args.Length > 0) _timeZone = args;
                        output.Line("Timezone: " + _timeZone);
                        return;
                    case "rec":
                        record(args, output);
                        return;
                    case "start":
                        record("on", output);
                        return;
                    case "stop":
                        record("off", output);
                        return;
                    case "timer":
                        if (args.StartsWith("start")) args = args.Substring(5).Trim();
                        if (args.Length > 0)
                        {
                            if (!int.TryParse(args, out int t) || t <= 0) { output.Line("argument: " + args); return; }
                            _timer = t;
                        }
                        output.Line("Timer: " + _timer);
                        return;
                    case "reset":
                        if (args == "board")
                        {
                            // The board restarts: no prompt until it is up again.
                            _recording = false;
                            output.Silent = true;
                            output.PromptAfter = 1500;
                            output.Restarted = true;
                            return;
                        }
                        break;
                    case "ecart":
                        ecart(args, output);
                        return;
                    case "us":
                        ultrasound(output);
                        return;
                    case "ps":
                        // Each process: its id, its running time (h:mm:ss) and its name, "pid" between.
                        foreach (var p in _processes)
                        {
                            TimeSpan run = Now - p.Start;
                            output.Line(string.Format(CultureInfo.InvariantCulture, "{0,5} pid {1}:{2:mm\\:ss} pid {3}", p.Pid, (int)run.TotalHours, run, p.Name));
                        }
                        return;
                    case "kill":
                        kill(args, output);
                        return;
                    case "vbat":
                        output.Line(string.Format(CultureInfo.InvariantCulture, "Battery: {0:0.00}", battery()));
                        return;
                    case "temp":
                        output.Line(string.Format(CultureInfo.InvariantCulture, "Temperature: {0:0.0}", temperature()));
                        return;
                }
                if (actions(words[0], args, output))
                    return;
                if (maintenance(words[0], args, output))
                    return;
                if (files(words[0], args, output, session))
                    return;
                output.Line(words[0] + " incorrect");
            }
        }

        #region identity

        private void get(string what, Output output)
        {
            switch (what)
            {
                case "VERSION INFO":
                    versionLines(output);
                    hardwareLines(output);
                    return;
                case "VERSION":
                    versionLines(output);
                    return;
                case "STATUS":
                    hardwareLines(output);
                    return;
                case "VERSION DB":
                    boardTable(output);
                    return;
            }
            if (what == "DISKFREE")
            {
                // Its disk: a 64 MiB card. The columns as the program's reader takes them: the
                // size under "available", the free bytes under "used", the reserved under "navailable".
                long used = new DirectoryInfo(Root).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
                output.Line("available used navailable");
                output.Line(string.Format(CultureInfo.InvariantCulture, "{0} {1} 0", DiskSize, Math.Max(0, DiskSize - used)));
                return;
            }
            if (what == "DIAG MODEM")
            {
                modemDiag(output);
                return;
            }
            if (what == "CONNECTED")
            {
                // The loggers it hears: radio address, serial number, level.
                foreach (Device d in _linked)
                    output.Line(string.Format(CultureInfo.InvariantCulture, "{0,3} {1} -{2}dBm", d.Address, d.Serial, 60 + 3 * d.Address));
                return;
            }
            output.Line("GET " + what + " incorrect");
        }

        /// <summary>
        /// The access point's own commands: CONNECT (a logger it lists, by serial number or
        /// address: the line then goes to that logger until ^C / ESC), CANCEL and the network
        /// settings (NETSTATUS, RFSTATUS, NETRESET, NETMODE, NETLEASE, NETPOWER, STAY, SAVE).
        /// </summary>
        private bool accessPoint(string[] words, Output output, Session session)
        {
            switch (words[0].ToUpperInvariant())
            {
                case "CONNECT":
                    string who = words.Length > 1 ? words[1] : "";
                    Device target = _linked.FirstOrDefault(d => d.Serial == who || d.Address.ToString(CultureInfo.InvariantCulture) == who);
                    if (target == null)
                    {
                        output.Line("argument: " + who);
                        return true;
                    }
                    output.Line("CONNECT");
                    if (session != null) session.Bridge(target);
                    return true;
                case "CANCEL":
                case "NETSTATUS":
                case "RFSTATUS":
                case "NETRESET":
                case "NETMODE":
                case "NETLEASE":
                case "NETPOWER":
                case "STAY":
                case "SAVE":
                    return true;
            }
            return false;
        }

        private void versionLines(Output output)
        {
            output.Line("SERIAL NUMBER: " + Serial);
            output.Line("FIRMWARE TYPE: " + Board + " 02");
            output.Line("FIRMWARE VERSION: " + Firmware + ", built 2023 01 15");
        }

        private void hardwareLines(Output output)
        {
            output.Line("UID: " + uid());
            output.Line("BOOTLOADER: 1.04");
            output.Line("FILESYSTEM: LFS 2.5");
            output.Line("RF: " + (IsAccessPoint ? "CC1200 1.2" : "NONE"));
            output.Line("APPLICATION: " + (IsAccessPoint ? "ACCESSPOINT " : "GSMBOX ") + Firmware);
        }

        /// <summary>
        /// Its identity file /info (ini, written at start): uid= the serial number, its boards
        /// (the main board, then the board table's with its mask in decimal; '/' written X) and its
        /// firmware (v&amp;software type&amp;version), as the program reads a configuration zip's info.
        /// </summary>
        private void writeInfo()
        {
            string boards = Board.Replace('/', 'X') + "+0073X01&" + (IsAccessPoint ? 1 : Convert.ToInt32(BoardMask, 16));
            File.WriteAllText(Resolve("/info"), "uid=" + Serial + "+" + boards + "+v&2&" + Firmware + "\r\n");
        }

        private string uid()
        {
            uint h = 2166136261;
            foreach (char c in Serial) h = (h ^ c) * 16777619;
            return h.ToString("X8") + (h * 31u).ToString("X8");
        }

        /// <summary>
        /// The extension boards (0-based; the main board is the one of FIRMWARE TYPE).
        /// </summary>
        private void boardTable(Output output)
        {
            output.Line("Slot,Board,Mask,Comment");
            output.Line(IsAccessPoint ? "0,0073/01,0x0001,radio" : "0,0073/01," + BoardMask + ",modem");
        }

        #endregion

        #region clock, recording, measures

        private void date(string args, Output output)
        {
            if (args == "-u")
                output.Line("Date UTC: " + format(Now.ToUniversalTime()));
            else if (args == "-d")
                output.Line("Delta: " + ((int)_clockShift.TotalSeconds).ToString(CultureInfo.InvariantCulture));
            else
                output.Line("Date: " + format(Now));
        }

        private void setDate(string args, Output output)
        {
            bool utc = args.StartsWith("-u");
            if (utc) args = args.Substring(2).Trim();
            args = args.Trim('"');
            DateTime d;
            if (long.TryParse(args, out long unix))
                d = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unix).ToLocalTime();
            else if (DateTime.TryParseExact(args, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
            {
                if (utc) d = DateTime.SpecifyKind(d, DateTimeKind.Utc).ToLocalTime();
            }
            else
            {
                output.Line("argument: " + args);
                return;
            }
            _clockShift = d - DateTime.Now;
            output.Line("Date: " + format(Now));
        }

        /// <summary>
        /// rec on|off (start / stop) changes the recording; rec alone tells since when it records,
        /// or how to start it.
        /// </summary>
        private void record(string args, Output output)
        {
            if (args == "on" || args == "1" || args == "true" || args == "start")
            {
                if (!_recording) _recordingSince = Now;
                _recording = true;
                // the configuration written while stopped (/system.off, where the program writes a stopped box's files) is taken on
                string off = Resolve("/system.off");
                if (Directory.Exists(off))
                {
                    foreach (string f in Directory.GetFiles(off, "*", SearchOption.AllDirectories))
                    {
                        string on = Resolve("/system/" + f.Substring(off.Length + 1).Replace('\\', '/'));
                        Directory.CreateDirectory(Path.GetDirectoryName(on));
                        File.Copy(f, on, true);
                    }
                    Directory.Delete(off, true);
                }
            }
            else if (args == "off" || args == "0" || args == "false" || args == "stop")
                _recording = false;
            else if (args.Length > 0)
                output.Line("argument: " + args);
            else if (_recording)
                output.Line("Recording since " + format(_recordingSince));
            else
                output.Line("Usage: rec on|off");
        }

        private void kill(string args, Output output)
        {
            string pidText = args.Replace("-9", "").Trim();
            var p = _processes.FirstOrDefault(x => x.Pid.ToString(CultureInfo.InvariantCulture) == pidText || x.Name == pidText);
            if (p == null)
            {
                output.Line("kill: " + pidText + " incorrect");
                return;
            }
            _processes.Remove(p);
        }

        /// <summary>
        /// ecart reads the echo settings: EnabledFlag and MinimumDeviation.
        /// </summary>
        private void ecart(string args, Output output)
        {
            if (args.Equals("EnabledFlag", StringComparison.OrdinalIgnoreCase))
                output.Line("1");
            else if (args.Equals("MinimumDeviation", StringComparison.OrdinalIgnoreCase))
                output.Line("5");
            else
                output.Line("argument: " + args);
        }

        /// <summary>
        /// One ultrasound shot, as hex bytes: an 18-byte header (type, update period, frequency in
        /// kHz, emission voltage, pulses, resolution, sample count, integration count / type /
        /// threshold, temperature as a float, noise), the echo envelope (a pulse, then the echo of
        /// the water surface at a distance that moves a little from shot to shot, over noise), and
        /// a checksum byte that brings the sum of all bytes to 0 (mod 256). The shot is taken with
        /// the level sensor's parameters the logger holds.
        /// </summary>
        private void ultrasound(Output output)
        {
            var rnd = new Random(_echoSeed++);
            int voltage = usParameter("voltage", 70, 1, 255);
            int pulses = usParameter("pulseNumber", 14, 1, 255);
            int resolution = usParameter("resolution", 10, 1, 255);
            int samples = usParameter("sampleNumber", 128, 16, 4096);
            const byte noise = 6;
            var frame = new List<byte> { 3, 1 };
            frame.AddRange(BitConverter.GetBytes((ushort)41));
            frame.AddRange(BitConverter.GetBytes((ushort)voltage));
            frame.AddRange(new byte[] { (byte)pulses, (byte)resolution });
            frame.AddRange(BitConverter.GetBytes((ushort)samples));
            frame.AddRange(new byte[] { 4, 0, 20 });
            frame.AddRange(BitConverter.GetBytes((float)temperature()));
            frame.Add(noise);
            // The water surface lies 400 to 500 mm away; the stronger the shot, the higher its echo.
            double distance = (400 + rnd.NextDouble() * 100) / resolution;
            double height = Math.Min(235, 40 + voltage * pulses / 6.0);
            for (int i = 0; i < samples; i++)
            {
                double pulse = i < 6 ? 220 : 0;
                double echo = height * Math.Exp(-Math.Pow((i - distance) / 3.0, 2));
                frame.Add((byte)Math.Min(255, pulse + echo + rnd.NextDouble() * noise));
            }
            int sum = frame.Sum(b => b);
            frame.Add((byte)((256 - sum % 256) % 256));
            output.Line(string.Join(" ", frame.Select(b => b.ToString("X2"))));
        }

        /// <summary>
        /// A parameter of the level sensor's script (/system/conf/us.sh, name=value lines as the
        /// program writes them), kept within the shot's limits; the default when it is not set.
        /// </summary>
        private int usParameter(string name, int byDefault, int minimum, int maximum)
        {
            string path = Resolve("/system/conf/us.sh");
            if (!File.Exists(path))
                return byDefault;
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.StartsWith(name + "=", StringComparison.Ordinal)
                    && double.TryParse(line.Substring(name.Length + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    return (int)Math.Max(minimum, Math.Min(maximum, Math.Round(value)));
            }
            return byDefault;
        }

        #endregion
    }
}
