// Stand-in for a logger: its maintenance commands (settings, restart, delay, cron / process / scanner, password, environment, crontab count).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Logger
{
    public partial class Device
    {
        private readonly SortedDictionary<string, string> _settings = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private bool _cronStopped, _processesSuspended, _scannerStopped;

        /// <summary>What the settings are now (KEY=VALUE), for whoever reads the logger's state.</summary>
        public string Setting(string key) => _settings.TryGetValue(key, out string v) ? v : null;

        public bool Recording => _recording;
        public DateTime Date => Now;
        public bool CronStopped => _cronStopped;
        public bool ProcessesSuspended => _processesSuspended;
        public bool ScannerStopped => _scannerStopped;

        /// <summary>
        /// The maintenance commands; false when the command is none of them.
        /// </summary>
        private bool maintenance(string command, string args, Output output)
        {
            switch (command)
            {
                case "set":
                    if (args.Length == 0)
                    {
                        foreach (var kv in _settings) output.Line(kv.Key + "=" + kv.Value);
                        return true;
                    }
                    Match m = Regex.Match(args, @"^([A-Za-z_][A-Za-z0-9_]*)\s+(\S+)$");
                    if (!m.Success) return false;
                    _settings[m.Groups[1].Value] = m.Groups[2].Value;
                    output.Line(m.Groups[1].Value + "=" + m.Groups[2].Value);
                    return true;
                case "reboot":
                case "reset":
                    if (command == "reset" && args.Length > 0) return false;
                    if (args == "-s") softReset();
                    // The logger restarts: no prompt until it is up again.
                    output.Silent = true;
                    output.PromptAfter = 1500;
                    output.Restarted = true;
                    return true;
                case "delay":
                    if (!int.TryParse(args, NumberStyles.Integer, CultureInfo.InvariantCulture, out int ms) || ms < 0)
                    {
                        output.Line("argument: " + args);
                        return true;
                    }
                    output.Silent = true;
                    output.PromptAfter = Math.Max(1, ms);
                    return true;
                case "cron":
                    return toggle(args, "--stop", "--start", ref _cronStopped, "Cron", output);
                case "scanner":
                    return toggle(args, "stop", "start", ref _scannerStopped, "Scanner", output);
                case "process":
                    if (args == "--wait")
                    {
                        output.Line("Processes: " + _processes.Count);
                        return true;
                    }
                    return toggle(args, "--suspend", "--resume", ref _processesSuspended, "Processes", output);
                case "pwd":
                    return password(args, output);
                case "env":
                    return env(args, output);
                case "crontab":
                    if (args != "-n") return false;
                    output.Line("Crontabs: " + HardwareCrons);
                    return true;
                case "!":
                    return code(args, output);
            }
            return false;
        }

        /// <summary>The crontabs the logger runs (crontab0, crontab1, ...), as `crontab -n` counts them.</summary>
        public const int HardwareCrons = 4;

        private readonly SortedDictionary<string, string> _env = new SortedDictionary<string, string>(StringComparer.Ordinal);

        /// <summary>A variable of the logger's environment (env set NAME VALUE), null when unset.</summary>
        public string Env(string name) => _env.TryGetValue(name, out string v) ? v : null;

        /// <summary>
        /// env (lists the variables), env set NAME VALUE, env unset NAME.
        /// </summary>
        private bool env(string args, Output output)
        {
            string[] w = args.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
                foreach (var kv in _env) output.Line(kv.Key + "=" + kv.Value);
            else if (w[0] == "set" && w.Length == 3)
                _env[w[1]] = w[2];
            else if (w[0] == "unset" && w.Length == 2)
                _env.Remove(w[1]);
            else
                return false;
            return true;
        }

        /// <summary>
        /// The coded commands ("!" then a code): 20840001 and 207601 format the data (the
        /// measures and logs are erased), 20851001 formats the firmware area (nothing to erase).
        /// </summary>
        private bool code(string args, Output output)
        {
            switch (args)
            {
                case "20840001":
                case "207601":
                    foreach (string folder in new[] { "DATA", "LOG", "VAR" })
                    {
                        string dir = Resolve(folder);
                        if (System.IO.Directory.Exists(dir))
                            foreach (string f in System.IO.Directory.GetFiles(dir)) System.IO.File.Delete(f);
                    }
                    output.Line("Format: done");
                    return true;
                case "20851001":
                    output.Line("Format: done");
                    return true;
            }
            output.Line("! " + args + " incorrect");
            return true;
        }

        /// <summary>The extension board's input mask, read from /SYSTEM/list.ini at a soft restart.</summary>
        public string BoardMask { get; private set; } = "0x0001";

        private void softReset()
        {
            string list = Resolve("/SYSTEM/list.ini");
            if (!System.IO.File.Exists(list)) return;
            foreach (string line in System.IO.File.ReadAllLines(list))
                if (line.StartsWith("Mask=", StringComparison.OrdinalIgnoreCase))
                    BoardMask = line.Substring(5).Trim();
        }

        private static bool toggle(string args, string stop, string start, ref bool stopped, string name, Output output)
        {
            if (args == stop) stopped = true;
            else if (args == start) stopped = false;
            else if (args.Length > 0)
            {
                output.Line("argument: " + args);
                return true;
            }
            output.Line(name + ": " + (stopped ? "stopped" : "running"));
            return true;
        }

        /// <summary>
        /// pwd set PWD / pwd change PWD / pwd off: the console asks for the password at the next
        /// opening of the line.
        /// </summary>
        private bool password(string args, Output output)
        {
            string[] words = args.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string op = words.Length > 0 ? words[0] : "";
            if ((op == "set" || op == "change") && words.Length == 2 && words[1].All(c => c > ' ' && c < 127))
                Password = words[1];
            else if (op == "off" && words.Length == 1)
                Password = null;
            else
            {
                output.Line("argument: " + args);
                return true;
            }
            output.Line("Password: " + (Password == null ? "off" : "on"));
            return true;
        }
    }
}

namespace Logger
{
    public partial class Session
    {
        private bool _codeNext;

        /// <summary>
        /// "!" asks for a code on the next line: the console echoes "!" and its CR alone and
        /// waits; the code line is then run as "! CODE", echoed and answered as any command.
        /// </summary>
        private bool codeLine(ref string line)
        {
            if (line.Trim() == "!" && !_codeNext)
            {
                _codeNext = true;
                write("!\r");
                return true;
            }
            if (!_codeNext) return false;
            _codeNext = false;
            var output = new Output();
            _device.Log("! " + line.Trim());
            _device.Execute("! " + line.Trim(), output, this);
            write(line + "\r\n" + output.Text + "# ");
            return true;
        }
    }
}
