/*
 * Buffers serial-style traffic and event text in memory and writes it, one file per channel name,
 * as HTML logs. The log overloads wrap data in logElement entries, and addElement stores them in a
 * fixed 1024-slot array under lockObject. A full array, or ten seconds since the last write,
 * triggers doWriteLog, which selects each entry's writer through GetStreamWriter and then lets the
 * entry render itself. GetStreamWriter and CreateStreamWriter share _sw, _swDic, _dicLogBegin and
 * lastCom, and open a fresh file for a channel after an hour. Nothing is recorded unless
 * logEnabled is set.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace com.zalrenex.wijilib
{
    public static class ComLogger
    {
        public static bool logEnabled = false;
        /// <summary>
        /// {0} receives the channel name after getNormalizedPathString and {1} the time the file is
        /// opened, so each reopen gives a new file name; a relative pattern resolves against the
        /// current directory.
        /// </summary>
        private static string path = "LogData"+Path.DirectorySeparatorChar+"wiji{0}.log{1:yyyyMMdd_HHmmss}";

        /// <summary>
        /// Bytes per line in both the hex and the character parts of a byte dump.
        /// </summary>
        public static int lineLength = 32;

        /// <summary>
        /// Writer used by the next logElement.Write; GetStreamWriter sets it as a side effect, so
        /// it must be called first.
        /// </summary>
        private static StreamWriter _sw = null;
        /// <summary>
        /// Open writer per channel name, reused when the channel changes back within the hour.
        /// </summary>
        private static Dictionary<String, StreamWriter> _swDic = new Dictionary<string, StreamWriter>();

        /// <summary>
        /// Guards the buffer indices, the path and the writer state shared by the flushing and
        /// logging callers.
        /// </summary>
        private static object lockObject = new object();

        /// <summary>
        /// Affects only files opened afterwards; already open writers keep their files until the
        /// hourly reopen.
        /// </summary>
        public static void setPath(string thepath)
        {
            lock (lockObject)
            {
                path = thepath;
            }
        }

        public static int ClearOldLogs(int days)
        {
            return ComLogger.ClearOldLogs(days, path);
        }

        /// <summary>
        /// Returns how many files were deleted; errors are swallowed, so a missing directory yields
        /// 0.
        /// </summary>
        public static int ClearOldLogs(int days, string mypath)
        {
            int delCount = 0;
            try
            {
                // A string argument ignores the date format, so the default pattern becomes
                // "wiji*.log*" for the file mask.
                string tempPath = String.Format(mypath, "*", "*");
                // Filling the placeholders with "_" yields a concrete path, so the directory can
                // be resolved even when the pattern is relative.
                String dir = Path.GetDirectoryName(Path.GetFullPath(String.Format(mypath, "_", "_")));
                DateTime targetDate = DateTime.Now.AddDays(-days);
                foreach (String file in Directory.GetFiles(dir, Path.GetFileName(tempPath)))
                {
                    try
                    {
                        // With days = 7, any matching file last written more than seven days
                        // before now is deleted; days = 0 deletes everything older than this
                        // moment.
                        if (File.GetLastWriteTime(file) < targetDate)
                        {
                            File.Delete(file);
                            delCount++;
                        }
                    }
                    catch { }
                }
            }
            catch { }
            return delCount;
        }

        public enum ComType { read, write, decodedread, decodedwrite, events }

        /// <summary>
        /// _elementBegin is only ever set to 0 in this class, so the array fills from slot 1 up to
        /// 1023 and then forces a flush.
        /// </summary>
        private static logElement[] _elements = new logElement[1024];
        /// <summary>
        /// Index of the last filled slot; 0 means empty, because addElement never writes slot 0.
        /// </summary>
        private static int _elementOffset = 0;
        private static int _elementBegin = 0;

        /// <summary>
        /// Tick count of the last flush, compared by doPeriodicWrite.
        /// </summary>
        private static int _lastLogWrite = 0;

        /// <summary>
        /// Tick count at which each channel's current file was opened, used for the hourly reopen.
        /// </summary>
        private static Dictionary<String, int> _dicLogBegin = new Dictionary<string, int>();

        private struct logElement
        {
            public ComType type;
            public Byte[] bs;
            public String str;
            public int time;
            public string com;
            public logElement(string c, ComType t, Byte b)
            {
                type = t;
                bs = new Byte[] { b };
                str = null;
                // Tick count at creation; discardBefore sets it to 0 to make the flush skip the
                // entry.
                time = Environment.TickCount;
                com = c;
            }
            public logElement(string c, string s)
            {
                type = ComType.events;
                bs = null;
                str = s;
                time = Environment.TickCount;
                com = c;
            }
            /// <summary>
            /// Keeps the caller's array itself, so later changes to it show up when the entry is
            /// written.
            /// </summary>
            public logElement(string c, ComType t, Byte[] b)
            {
                type = t;
                bs = b;
                str = null;
                time = Environment.TickCount;
                com = c;
            }
            /// <summary>
            /// Copies only the slice; Array.Copy throws if offset and length exceed the array, and
            /// the log overload lets that propagate.
            /// </summary>
            public logElement(string c, ComType t, Byte[] b, int o, int l)
            {
                type = t;
                bs = new Byte[l];
                Array.Copy(b, o, bs, 0, l);
                str = null;
                time = Environment.TickCount;
                com = c;
            }
            /// <summary>
            /// Rebuilds wall-clock time by subtracting the elapsed ticks from now; the uint cast
            /// keeps the difference positive across a TickCount wrap.
            /// </summary>
            public DateTime getDate() { return DateTime.Now.AddMilliseconds(-(uint)(Environment.TickCount - time)); }
            public String getDateString() { return getDate().ToString(""); }
            public Char getTypeChar()
            {
                switch (type)
                {
                    case ComType.read: return 'r';
                    case ComType.write: return 'w';
                    case ComType.decodedread: return 'R';
                    case ComType.decodedwrite: return 'W';
                    case ComType.events: return 'e';
                    default: return ' ';

                }
            }
            /// <summary>
            /// Event entries print as one "[time] text" line; byte entries print a type prefix, a
            /// hex dump and a character dump, each wrapped by lineLength.
            /// </summary>
            public void Write(StreamWriter sw)
            {
                try
                {
                    if (str != null)
                    {
                        sw.Write("[" + getDateString() + "] " + str + "\n");
                    }
                    else
                    {
                        if (bs == null)
                            return;

                        string stf = "'" + getTypeChar()+" "+ getTypeChar() + "' " + getDateString() + "' ";
                        sw.Write(stf);

                        int posCounter = ComLogger.lineLength;
                        int val = 0;
                        for (int p = 0; p < bs.Length; p++)
                        {
                            // Bytes 0x01 and 0x04 are framed by ANSI escapes, a reset before and
                            // reverse video after, unless the previous byte was 0x10.
                            if (bs[p] == 0x01 || bs[p] == 0x04)
                            {
                                if (val != 0x10)
                                    sw.Write("\u001b[0m");
                            }
                            sw.Write(bs[p].ToString("X2"));
                            if (bs[p] == 0x01 || bs[p] == 0x04)
                            {
                                if (val != 0x10)
                                    sw.Write("\u001b[7m");
                            }
                            val = bs[p];
                            posCounter--;
                            // With lineLength 32, the first line holds 32 bytes; the counter is
                            // then reset to 33, so later lines hold 33.
                            if (posCounter <= 0)
                            {
                                sw.Write("\r\n");
                                posCounter = ComLogger.lineLength + 1;
                            }
                            else
                                sw.Write(" ");

                        }
                        sw.Write("' ");

                        posCounter = ComLogger.lineLength;
                        for (int i = 0; i < bs.Length; i++)
                        {
                            byte b = bs[i];

                            // Only 33 to 126 print as characters, with angle brackets escaped
                            // because the output sits inside HTML; space and control bytes print
                            // as '.'.
                            if (b > 32 && b < 127)
                            {
                                if (b == '<')
                                    sw.Write("&lt;");
                                else if (b == '>')
                                    sw.Write("&gt;");
                                else
                                    sw.Write((char)b);
                            }
                            else
                                sw.Write('.');
                            posCounter--;
                            if (posCounter <= 0)
                            {
                                sw.Write("\r\n");
                                posCounter = ComLogger.lineLength + 1;
                            }
                        }

                        sw.Write("\n");
                    }
                    // Flushing each entry keeps the file current; any write error drops just this
                    // entry.
                    sw.Flush();
                }
                catch { }
            }
        }

        /// <summary>
        /// Returns -1 when the buffer is full; with _elementBegin at 0, el = 1022 gives 1023 and el
        /// = 1023 gives -1.
        /// </summary>
        private static int getNextElementOffset(int el)
        {
            if (el == (_elementBegin - 1))
                return -1;
            int i = el + 1;
            if (i < 1024)
                return i;
            if (_elementBegin > 0)
                return 0;

            return -1;
        }

        private static int getPreviousElementOffset(int el)
        {
            if (el == _elementBegin)
                return -1;
            int i = el - 1;
            if (i > 0)
                return i;
            if (_elementBegin > 0)
                return 1024 - 1;

            return -1;
        }

        /// <summary>
        /// A full buffer is flushed outside the lock, and the entry is then stored in the emptied
        /// buffer; otherwise a time-based flush is checked.
        /// </summary>
        private static void addElement(logElement e)
        {
            if (!logEnabled)
                return;

            int offset;
            lock (lockObject)
            {
                offset = getNextElementOffset(_elementOffset);
                if (offset >= 0) { _elementOffset = offset; _elements[offset] = e; }
            }
            if (offset < 0)
            {
                doWriteLog();
                lock (lockObject)
                {
                    offset = getNextElementOffset(_elementOffset);
                    if (offset >= 0) { _elementOffset = offset; _elements[offset] = e; }
                }
            }
            else
                doPeriodicWrite();
        }


        public static void doPeriodicWrite()
        {
            if (!logEnabled) return;
            // The uint difference survives TickCount wrap; 10000 ms means at most ten seconds
            // between flushes while logging continues.
            if ((uint)(Environment.TickCount - _lastLogWrite) > 10000)
                doWriteLog();
        }

        public static void doWriteLog()
        {
            int time = Environment.TickCount;
            // The timestamp is updated even when logging is off or the buffer is empty, so
            // doPeriodicWrite waits another ten seconds.
            _lastLogWrite = time;

            if (!logEnabled) return;
            if (_elementOffset == 0) return;

            lock (lockObject)
            {
                try
                {
                    // With _elementBegin at 0, this walks slots 0 through _elementOffset in order.
                    for (int i = _elementBegin; i >= 0; i = getNextElementOffset(i))
                    {
                        if (_elementOffset >= _elementBegin)
                        { if (i > _elementOffset || i < _elementBegin) break; }
                        else
                        { if (i > _elementOffset) break; }

                        // Slot 0 and entries cleared by discardBefore have time 0 and are skipped.
                        if (_elements[i].time == 0) continue;

                        // Must precede Write, which uses the _sw chosen here for the entry's
                        // channel.
                        GetStreamWriter(_elements[i].com);
                        _elements[i].Write(_sw);
                    }
                    // Resetting the indices empties the buffer; old entries stay in the array and
                    // are overwritten.
                    _elementOffset = 0;
                    _elementBegin = 0;
                }
                catch { }
            }

        }


        /// <summary>
        /// Null or empty names map to "noCom"; an entry for a channel seen for the first time
        /// starts at tick 0, so it usually opens a file at once.
        /// </summary>
        private static StreamWriter GetStreamWriter(string com)
        {
            lock (lockObject)
            {
                if (string.IsNullOrEmpty(com))
                    com = "noCom";

                if (!_dicLogBegin.ContainsKey(com)) _dicLogBegin.Add(com, 0);

                // 3600000 ms is one hour; past that, a new file is opened even if the channel has
                // a cached writer.
                if ((uint)(Environment.TickCount - _dicLogBegin[com]) > 3600000)
                {
                    _sw = CreateStreamWriter(com);
                    lastCom = com;
                }
                else
                {
                    // Consecutive entries on the same channel reuse _sw without a dictionary
                    // lookup.
                    if (lastCom.Equals(com))
                        return _sw;
                    lastCom = com;

                    if (!_swDic.ContainsKey(com))
                        _sw = CreateStreamWriter(com);
                    else
                        _sw = _swDic[com];
                }

            }
            return _sw;
        }

        private static StreamWriter CreateStreamWriter(string com)
        {
            lock (lockObject)
            {
                try
                {

                    // A channel " COM 3" becomes "COM_3" in the file name, with the current time
                    // in the second placeholder.
                    String path2 = String.Format(path, getNormalizedPathString(com), DateTime.Now);


                    String dir = Path.GetDirectoryName(Path.GetFullPath(path2));

                    if (!string.IsNullOrEmpty(dir))
                        Directory.CreateDirectory(dir);


                    if (!_dicLogBegin.ContainsKey(com)) _dicLogBegin.Add(com, 0);

                    _dicLogBegin[com] = Environment.TickCount;

                    _sw = new StreamWriter(File.Open(path2, FileMode.Append, FileAccess.Write, FileShare.Read));
                    // A new file gets the HTML header and white-on-black page; appending to an
                    // existing one only adds a rule as a separator.
                    if (_sw.BaseStream.Position == 0)
                        _sw.Write("<html><head><meta http-equiv=\"content-type\" content=\"text/html; charset=UTF-8\"></meta></head><body bgcolor=\"#000000\" text=\"#FFFFFF\"><pre>\n");
                    else
                        _sw.Write("<hr>");

                    if (!_swDic.ContainsKey(com))
                        _swDic.Add(com, _sw);
                    else
                        _swDic[com] = _sw;
                    return _sw;

                }
                catch
                {
                    // Any failure to open the file switches all logging off, and the caller
                    // receives null.
                    logEnabled = false;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: " COM 3/a " trims to "COM 3/a" and becomes "COM_3_a"; null gives an empty
        /// string.
        /// </summary>
        public static String getNormalizedPathString(String path)
        {
            if (path == null) return string.Empty;
            path = path.Trim();

            char[] cha = new char[path.Length];

            for (int i = 0; i < path.Length; i++)
            {
                char c = path[i];
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '-' || c == '.')
                    cha[i] = c;
                else
                    cha[i] = '_';
            }

            return new String(cha);
        }

        /// <summary>
        /// Closes only the writer currently in _sw, after appending the closing HTML tags.
        /// </summary>
        public static void endLog()
        {
            StreamWriter _sw2 = _sw;
            if (_sw2 != null)
            {
                if (_sw.BaseStream.CanWrite)
                {
                    try
                    {
                        _sw.Write("</pre></body></html>");
                    }
                    catch { }
                }
            }
            try
            {
                _sw.Close();
                _sw.Dispose();
            }
            catch { }
            _sw = null;
        }

        private static String lastCom = String.Empty;

        /// <summary>
        /// Each overload checks logEnabled before building an entry, so no copy is made while
        /// logging is off.
        /// </summary>
        public static void log(string com, ComType type, Byte b) 
        { if (!logEnabled) return; addElement(new logElement(com, type, b)); }
        public static void log(string com, ComType type, Byte[] bs) 
        { if (!logEnabled) return; addElement(new logElement(com, type, bs)); }
        /// <summary>
        /// ToArray copies the stream contents, and any exception is swallowed.
        /// </summary>
        public static void log(string com, ComType type, MemoryStream ms) 
        { if (!logEnabled) return; try { addElement(new logElement(com, type, ms.ToArray())); } catch { } }
        public static void log(string com, ComType type, Byte[] bs, int offset, int length) { if (!logEnabled) return; addElement(new logElement(com, type, bs, offset, length)); }
        public static void log(string com, string s) { if (!logEnabled) return; addElement(new logElement(com, s)); }

        /// <summary>
        /// Only the end index is reset, so the next flush finds an empty buffer and later entries
        /// overwrite the old slots.
        /// </summary>
        public static void discardAll() { lock (lockObject) _elementOffset = 0; }
        /// <summary>
        /// Seconds become milliseconds, so s = 5 discards entries older than 5000 ticks before now.
        /// </summary>
        public static void discardBeforeSeconds(int s) { discardBefore(Environment.TickCount - (s * 1000)); }
        /// <summary>
        /// Marks entries older than ticks by setting their time to 0, so the next flush skips them;
        /// the slots up to _elementOffset, the last one filled, are checked.
        /// </summary>
        public static void discardBefore(int ticks)
        {
            lock (lockObject)
            {
                for (int i = 0; i < 1024 && i <= _elementOffset; i++)
                    if (_elements[i].time != 0)
                        if (_elements[i].time < ticks)
                            _elements[i].time = 0;

            }
        }


        public static event EventHandler<TagEvent> TagReceived;

        /// <summary>
        /// Raises TagReceived synchronously on the caller's thread, and only while logging is
        /// enabled.
        /// </summary>
        public static void sendTag(object sender, string com, int tag, string s)
        {
            if (!logEnabled) return;
            if (TagReceived != null)
            {
                TagReceived(sender, new TagEvent(com, tag, s));
            }
        }

    }
    /// <summary>
    /// Carries a tagged message from sendTag, stamped with the time it was created.
    /// </summary>
    public class TagEvent : EventArgs
    {
        private string _com;
        private int _tag;
        private string _msg;
        private DateTime _date;

        public string getCom() { return _com; }
        public int getTag() { return _tag; }
        public string getMessage() { return _msg; }
        public DateTime getDate() { return _date; }

        public TagEvent(string com, int tag, string message)
        { _date = System.DateTime.Now; _com = com; _tag = tag; _msg = message; }

    }
}
