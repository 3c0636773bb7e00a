// Stand-in for a logger: its file system (a folder on disk) and the console's file commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Logger
{
    public partial class Device
    {
        internal const string FileNotFound = "Fichier introuvable";
        internal const string YModemSendBegin = "Transmission Ymodem initialisee";
        internal const string YModemReceiveBegin = "Reception Ymodem initialisee";

        /// <summary>
        /// A new root is filled from the files/ folder beside Logger.exe.
        /// </summary>
        private void initFiles()
        {
            bool fresh = !Directory.Exists(Root) || !Directory.EnumerateFileSystemEntries(Root).Any();
            Directory.CreateDirectory(Root);
            if (!fresh) return;
            // CodeBase: a test host may run a shadow copy of the assembly from elsewhere.
            string seed = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Device).Assembly.CodeBase).LocalPath), "files");
            if (Directory.Exists(seed))
                foreach (string file in Directory.GetFiles(seed, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(Root, file.Substring(seed.Length + 1));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
            SeedMeasures.Write(this, Path.Combine(Root, "DATA"));
            // Its icon: 16 x 16 pixels of 16 bits (RGB 5-6-5), a white frame around blue.
            var icon = new byte[16 * 16 * 2];
            for (int i = 0; i < 256; i++)
            {
                bool frame = i % 16 == 0 || i % 16 == 15 || i < 16 || i >= 240;
                icon[2 * i] = frame ? (byte)0xFF : (byte)0x1F;
                icon[2 * i + 1] = frame ? (byte)0xFF : (byte)0x00;
            }
            Directory.CreateDirectory(Path.Combine(Root, "sys"));
            File.WriteAllBytes(Path.Combine(Root, "sys", "icon.b16"), icon);
        }

        /// <summary>
        /// The disk path of a device path; names match without regard to case, as on the logger's
        /// FAT file system. A missing last part keeps the case given.
        /// </summary>
        internal string Resolve(string devicePath)
        {
            string path = Root;
            foreach (string part in devicePath.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (part == ".") continue;
                if (part == "..")
                {
                    if (path.Length > Root.Length) path = Path.GetDirectoryName(path);
                    continue;
                }
                string found = Directory.Exists(path)
                    ? Directory.EnumerateFileSystemEntries(path).FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase))
                    : null;
                path = found ?? Path.Combine(path, part);
            }
            return path;
        }

        /// <summary>
        /// The files a pattern names: a path, or a path whose last part holds * or ?.
        /// </summary>
        internal List<string> Match(string pattern)
        {
            pattern = pattern.Trim('"');
            string name = pattern.Replace('\\', '/');
            int slash = name.LastIndexOf('/');
            string last = name.Substring(slash + 1);
            if (last.IndexOfAny(new[] { '*', '?' }) < 0)
            {
                string p = Resolve(pattern);
                return File.Exists(p) ? new List<string> { p } : new List<string>();
            }
            string dir = Resolve(slash >= 0 ? name.Substring(0, slash) : "");
            if (!Directory.Exists(dir)) return new List<string>();
            var regex = new Regex("^" + Regex.Escape(last).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            return Directory.GetFiles(dir).Where(f => regex.IsMatch(Path.GetFileName(f))).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
        }

        internal string DevicePath(string diskPath)
        {
            return "/" + diskPath.Substring(Root.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
        }

        /// <summary>
        /// CRC-16 CCITT (polynomial 0x1021, from 0xFFFF) of a file, as the logger's crc command gives it.
        /// </summary>
        internal static ushort Crc16(byte[] data)
        {
            int c = 0xFFFF;
            foreach (byte b in data)
            {
                c ^= b << 8;
                for (int i = 0; i < 8; i++) c = (c & 0x8000) != 0 ? (c << 1) ^ 0x1021 : c << 1;
                c &= 0xFFFF;
            }
            return (ushort)c;
        }

        /// <summary>
        /// CRC-32 (IEEE, reflected) of a file.
        /// </summary>
        internal static uint Crc32(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                c ^= b;
                for (int i = 0; i < 8; i++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFF;
        }

        private bool files(string command, string args, Output output, Session session)
        {
            switch (command)
            {
                case "ls":
                    list(args, false, output);
                    return true;
                case "dir":
                    list(args, true, output);
                    return true;
                case "cat":
                    cat(args, output);
                    return true;
                case "crc":
                    if (args.StartsWith("-c ")) receiveChecked(args.Substring(3), output, session);
                    else crc(args, output);
                    return true;
                case "r4":
                    // the file check of the 19.x languages (File_Crc, no file named): the CRC-16 of
                    // the file last taken by crc -c, after the marker of a chained answer
                    if (_lastChecked == null) output.Line(FileNotFound);
                    else output.Line("OK: 0x" + _lastChecked.Value.ToString("X4"));
                    return true;
                case "rm":
                    remove(args, output);
                    return true;
                case "mkdir":
                    Directory.CreateDirectory(Resolve(args));
                    return true;
                case "mv":
                    move(args, output);
                    return true;
                case "sx":
                    YModem.Send(this, session, args, output);
                    return true;
                case "rx":
                case "rb":
                    YModem.Receive(this, session, args, output);
                    return true;
                case "F/unzip":
                    unzip(args, output);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// F/unzip [/OPTIONS] ZIP: each entry of the archive (a configuration sent zipped by YModem)
        /// is written to the path it names.
        /// </summary>
        private void unzip(string args, Output output)
        {
            string name = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault(a => !a.StartsWith("/")) ?? "";
            string path = Resolve(name);
            if (name.Length == 0 || !File.Exists(path))
            {
                output.Line(FileNotFound + ": " + name);
                return;
            }
            using (var zip = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
                foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.Name.Length > 0))
                {
                    string target = Resolve(entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                    Log(entry.FullName + ": " + entry.Length + " bytes");
                }
        }

        /// <summary>
        /// Long lines: " YYYY/MM/DD HH:MM:SS" then the size in 8 columns from column 21 and the
        /// name from column 30; short lines: a space and the path. Folders end with '/'.
        /// </summary>
        private void list(string args, bool shortForm, Output output)
        {
            bool withOptions = args.StartsWith("-");
            if (withOptions) args = args.Substring(args.IndexOf(' ') < 0 ? args.Length : args.IndexOf(' ')).Trim();
            string target = args.Length == 0 ? "/" : args;
            string path = Resolve(target);
            IEnumerable<string> entries;
            // The short form names each entry with the folder as it was asked for ("data/m_1.bin").
            string folder = target.Replace('\\', '/');
            if (Directory.Exists(path))
                entries = Directory.EnumerateFileSystemEntries(path).OrderBy(e => Path.GetFileName(e), StringComparer.OrdinalIgnoreCase);
            else if (target.IndexOfAny(new[] { '*', '?' }) >= 0)
            {
                entries = Match(target);
                folder = folder.Substring(0, folder.LastIndexOf('/') + 1);
            }
            else if (File.Exists(path))
            {
                entries = new[] { path };
                folder = folder.Substring(0, folder.LastIndexOf('/') + 1);
            }
            else
                return; // nothing of that name: an empty listing
            if (folder == "/") folder = "";
            else if (folder.Length > 0 && !folder.EndsWith("/")) folder += "/";
            foreach (string e in entries)
            {
                bool isDir = Directory.Exists(e);
                string name = Path.GetFileName(e) + (isDir ? "/" : "");
                if (shortForm)
                {
                    output.Line(" " + folder + name);
                    continue;
                }
                DateTime date = isDir ? Directory.GetLastWriteTime(e) : File.GetLastWriteTime(e);
                long size = isDir ? 0 : new FileInfo(e).Length;
                output.Line(string.Format(CultureInfo.InvariantCulture, " {0} {1,8} {2}", format(date), size, name));
            }
        }

        private void cat(string args, Output output)
        {
            string path = Resolve(args.Trim('"'));
            if (!File.Exists(path))
            {
                output.Line(FileNotFound + ": " + args);
                return;
            }
            output.Raw(Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(path)));
            output.Raw("\r\n");
        }

        /// <summary>
        /// One file: its CRC-16 alone on the first line, then labelled: "4 digits: $XXXX" (CRC-16)
        /// and "8 digits: $XXXXXXXX" (CRC-32). A folder or a pattern: "CRC name" then
        /// "8 digits: $XXXXXXXX" for each file.
        /// </summary>
        private void crc(string args, Output output)
        {
            string folder = Resolve(args);
            bool several = Directory.Exists(folder) || args.IndexOfAny(new[] { '*', '?' }) >= 0;
            List<string> matches = Directory.Exists(folder)
                ? Directory.GetFiles(folder).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList()
                : Match(args);
            if (matches.Count == 0 && !Directory.Exists(folder))
            {
                output.Line(FileNotFound + ": " + args);
                return;
            }
            foreach (string m in matches)
            {
                byte[] data = File.ReadAllBytes(m);
                if (several)
                {
                    output.Line("CRC " + DevicePath(m));
                    output.Line("8 digits: $" + Crc32(data).ToString("X8"));
                    continue;
                }
                output.Line(Crc16(data).ToString("X4"));
                output.Line("4 digits: $" + Crc16(data).ToString("X4"));
                output.Line("8 digits: $" + Crc32(data).ToString("X8"));
            }
        }

        private ushort? _lastChecked;

        /// <summary>
        /// crc -c FILE[; COMMAND...]: the content of FILE comes as it is typed (echoed, no prompt)
        /// until the command's own text "crc -c" ends it (what follows on that line is dropped);
        /// the file is stored, then the chained commands run and answer on the next line.
        /// </summary>
        private void receiveChecked(string args, Output output, Session session)
        {
            string[] parts = args.Split(';');
            string name = parts[0].Trim().Trim('"');
            if (session == null || name.Length == 0)
            {
                output.Line("argument: " + args);
                return;
            }
            const string end = "crc -c";
            var data = new List<byte>();
            while (true)
            {
                int b = session.readByte(10000);
                if (b < 0) return; // the line was cut or stayed quiet: nothing is stored
                session.writeBytes(new[] { (byte)b });
                data.Add((byte)b);
                if (data.Count >= end.Length && Encoding.ASCII.GetString(data.GetRange(data.Count - end.Length, end.Length).ToArray()) == end)
                    break;
            }
            data.RemoveRange(data.Count - end.Length, end.Length);
            for (int b; (b = session.readByte(100)) >= 0;)
                session.writeBytes(new[] { (byte)b });
            output.Raw("\r\n");
            string path = Resolve(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data.ToArray());
            _lastChecked = Crc16(data.ToArray());
            Log(name + ": " + data.Count + " bytes");
            for (int i = 1; i < parts.Length; i++)
                if (parts[i].Trim().Length > 0) Execute(parts[i].Trim(), output, session);
        }

        private void remove(string args, Output output)
        {
            if (args.StartsWith("-f ")) args = args.Substring(3).Trim();
            foreach (string pattern in args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                List<string> matches = Match(pattern);
                string dir = Resolve(pattern);
                if (matches.Count == 0 && Directory.Exists(dir) && dir.Length > Root.Length)
                {
                    Directory.Delete(dir, true);
                    continue;
                }
                if (matches.Count == 0)
                {
                    output.Line(FileNotFound + ": " + pattern);
                    continue;
                }
                foreach (string m in matches) File.Delete(m);
            }
        }

        private void move(string args, Output output)
        {
            string[] parts = args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
            {
                output.Line("argument: " + args);
                return;
            }
            string from = Resolve(parts[0]);
            if (!File.Exists(from))
            {
                output.Line(FileNotFound + ": " + parts[0]);
                return;
            }
            string to = Resolve(parts[1]);
            if (Directory.Exists(to)) to = Path.Combine(to, Path.GetFileName(from));
            File.Move(from, to);
        }
    }
}
