/*
 * Collects messages raised while reading configuration templates into one static list shared
 * across threads. Each Add method builds an entry stamped with the current thread's name and the
 * local time. An entry more verbose than LogLevel is dropped and the method returns null; an
 * accepted entry is appended under LIST_LOCK, and NEW_INFO is raised after the lock is released.
 * GroupFrom later moves the entries a thread logged after a given index under a parent entry,
 * optionally lifting the parent's level to that of its most or least severe child. AddCantRead
 * formats unread files and file parts as nested div markup and logs them as one error.
 */
using com.zalrenex.wijilib.config.paramsHolder;
using System;
using System.Collections.Generic;
using System.Threading;

namespace com.zalrenex.wijilib.config
{
    public class TemplateReadingInfo
    {
        /// <summary>
        /// Shared by all threads. The Add methods and GroupFrom change it only while holding
        /// LIST_LOCK, and GroupFrom removes the entries it groups.
        /// </summary>
        public static List<TemplateReadingInfo> LIST = new List<TemplateReadingInfo>();
        private static readonly object LIST_LOCK = new object();
        /// <summary>
        /// Threshold compared in TraceLevel order (Off &lt; Error &lt; Warning &lt; Info &lt;
        /// Verbose): an entry is kept only when its level is at most this value. With Warning, the
        /// Info and Verbose calls return null; with Off, every Add call returns null.
        /// </summary>
        public static System.Diagnostics.TraceLevel LogLevel = System.Diagnostics.TraceLevel.Verbose;


        /// <summary>
        /// Raised after each accepted entry, with LIST itself as the sender and the new entry
        /// carried in the event args.
        /// </summary>
        public static event EventHandler<GEventArgs<TemplateReadingInfo>> NEW_INFO;

        /// <summary>
        /// Parts of the entry type of a key or section match: SWITCH_ + template name + MIDDLE_ +
        /// path. SPECIAL_END ends the root section name ("theme"), which no option may end with.
        /// </summary>
        public const string SWITCH_KEY = "Key: ";
        public const string MIDDLE_KEY = " - ";
        public const string SWITCH_SECTION = "Section: ";
        public const string MIDDLE_SECTION = " - ";
        public const string SPECIAL_END = "theme";

        /// <summary>
        /// Exceptions thrown by handlers are swallowed so a failing listener cannot interrupt
        /// template reading. Callers invoke this after releasing LIST_LOCK.
        /// </summary>
        protected static void LaunchEvent(TemplateReadingInfo tri)
        {
            try
            {
                if (NEW_INFO != null)
                    NEW_INFO(LIST, new GEventArgs<TemplateReadingInfo>(tri));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Error entries pass the filter unless LogLevel is Off. The other Add overloads follow the
        /// same steps with a fixed or given level, and use -1 for line and character when no
        /// position is passed.
        /// </summary>
        public static TemplateReadingInfo AddError(string errorType, string source, string desc, int line, int charInLine, Exception ex)
        {
            System.Diagnostics.TraceLevel level = System.Diagnostics.TraceLevel.Error;
            if (level > LogLevel)
                return null;
            TemplateReadingInfo tri = new TemplateReadingInfo(level, errorType, source, desc, line, charInLine, ex);
            lock (LIST_LOCK)
                LIST.Add(tri);
            LaunchEvent(tri);
            return tri;
        }

        public static TemplateReadingInfo AddWarning(string errorType, string source, string desc, int line, int charInLine)
        {
            System.Diagnostics.TraceLevel level = System.Diagnostics.TraceLevel.Warning;
            if (level > LogLevel)
                return null;
            TemplateReadingInfo tri = new TemplateReadingInfo(level, errorType, source, desc, line, charInLine, null);
            lock (LIST_LOCK)
                LIST.Add(tri);
            LaunchEvent(tri);
            return tri;
        }

        public static TemplateReadingInfo AddWarning(string errorType, string source, string desc)
        {
            System.Diagnostics.TraceLevel level = System.Diagnostics.TraceLevel.Warning;
            if (level > LogLevel)
                return null;
            TemplateReadingInfo tri = new TemplateReadingInfo(level, errorType, source, desc, -1, -1, null);
            lock (LIST_LOCK)
                LIST.Add(tri);
            LaunchEvent(tri);
            return tri;
        }

        public static TemplateReadingInfo AddInfo(string errorType, string source, string desc, int line, int charInLine)
        {
            System.Diagnostics.TraceLevel level = System.Diagnostics.TraceLevel.Info;
            if (level > LogLevel)
                return null;
            TemplateReadingInfo tri = new TemplateReadingInfo(level, errorType, source, desc, line, charInLine, null);
            lock (LIST_LOCK)
                LIST.Add(tri);
            LaunchEvent(tri);
            return tri;
        }

        public static TemplateReadingInfo AddInfo(string errorType, string source, string desc)
        {
            System.Diagnostics.TraceLevel level = System.Diagnostics.TraceLevel.Info;
            if (level > LogLevel)
                return null;
            TemplateReadingInfo tri = new TemplateReadingInfo(level, errorType, source, desc, -1, -1, null);
            lock (LIST_LOCK)
                LIST.Add(tri);
            LaunchEvent(tri);
            return tri;
        }

        public static TemplateReadingInfo AddVerbose(string errorType, string source, string desc)
        {
            System.Diagnostics.TraceLevel level = System.Diagnostics.TraceLevel.Verbose;
            if (level > LogLevel)
                return null;
            TemplateReadingInfo tri = new TemplateReadingInfo(level, errorType, source, desc, -1, -1, null);
            lock (LIST_LOCK)
                LIST.Add(tri);
            LaunchEvent(tri);
            return tri;
        }

        public static TemplateReadingInfo AddVerbose(string errorType, string source, string desc, int line, int charInLine)
        {
            System.Diagnostics.TraceLevel level = System.Diagnostics.TraceLevel.Verbose;
            if (level > LogLevel)
                return null;
            TemplateReadingInfo tri = new TemplateReadingInfo(level, errorType, source, desc, line, charInLine, null);
            lock (LIST_LOCK)
                LIST.Add(tri);
            LaunchEvent(tri);
            return tri;
        }

        /// <summary>
        /// The caller supplies the level, so the LogLevel check applies to whatever level is
        /// passed.
        /// </summary>
        public static TemplateReadingInfo AddInfo(System.Diagnostics.TraceLevel level, string errorType, string source, string desc)
        {
            if (level > LogLevel)
                return null;
            TemplateReadingInfo tri = new TemplateReadingInfo(level, errorType, source, desc, -1, -1, null);
            lock (LIST_LOCK)
                LIST.Add(tri);
            LaunchEvent(tri);
            return tri;
        }

        public static TemplateReadingInfo AddInfo(System.Diagnostics.TraceLevel level, string errorType, string source, string desc, int line, int charInLine)
        {
            if (level > LogLevel)
                return null;
            TemplateReadingInfo tri = new TemplateReadingInfo(level, errorType, source, desc, line, charInLine, null);
            lock (LIST_LOCK)
                LIST.Add(tri);
            LaunchEvent(tri);
            return tri;
        }

        public static TemplateReadingInfo AddInfo(System.Diagnostics.TraceLevel level, string errorType, string source, string desc, int line, int charInLine, Exception ex)
        {
            if (level > LogLevel)
                return null;
            TemplateReadingInfo tri = new TemplateReadingInfo(level, errorType, source, desc, line, charInLine, ex);
            lock (LIST_LOCK)
                LIST.Add(tri);
            LaunchEvent(tri);
            return tri;
        }

        public static TemplateReadingInfo AddCantRead(string sn, List<string> filesNotRead, List<TemplateMatchResult> partsNotRead)
        {
            try
            {
                if (filesNotRead != null || partsNotRead != null)
                {
                    string msg = string.Format("<div border='1'><b>Device configuration for {0} can't be loaded:</b>",sn);
                    if (filesNotRead != null)
                    {
                        msg += "<div margin-left='10px'>Files not interpreted : " + string.Join(", ", filesNotRead.ToArray()) + "</div>";
                    }
                    if (partsNotRead != null)
                    {
                        msg += "<div  margin-left='10px'>Files parts not interpreted :";
                        foreach (TemplateMatchResult mr in partsNotRead)
                        {
                            msg += "<div margin-left='10px'>" + mr.ConfigFile.getPath();
                            foreach (object fp in mr.MatchedFileParts)
                            {
                                // A null part is written as an empty div through the
                                // null-conditional ToString.
                                msg += "<div margin-left='5px'>" + fp?.ToString() + "</div>";
                            }
                            msg += "</div>";
                        }
                        msg += "</div>";
                    }
                    msg += "</div>";
                    return AddError("Device Configuration can't be loaded", "", msg, 0,0,null);
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Returns -1 for a null readingInfo or when the scan throws; otherwise returns the number
        /// of children readingInfo holds afterwards.
        /// </summary>
        public static int GroupFrom(int i ,int updateLevel, TemplateReadingInfo readingInfo)
        {
            if (readingInfo == null)
                return -1;
            lock (LIST_LOCK)
            if (i < LIST.Count)
            {
                try
                {
                    for (int j = i; j < LIST.Count; j++)
                    {
                        if (readingInfo.Thread == LIST[j].Thread)
                        {
                            // Returning here leaves readingInfo in LIST; only the entries between
                            // i and readingInfo have been moved.
                            if (readingInfo == LIST[j])
                                return readingInfo.Childs == null ? 0 : readingInfo.Childs.Count;
                            if (readingInfo.Childs == null)
                                readingInfo.Childs = new List<TemplateReadingInfo>();
                            readingInfo.Childs.Add(LIST[j]);
                            // Lower TraceLevel values are more severe. With updateLevel > 0, an
                            // Info parent with an Error child becomes Error; with updateLevel < 0
                            // it would take a Verbose child's level; with 0, Level is left alone.
                            if (updateLevel > 0 && readingInfo.Level > LIST[j].Level)
                                readingInfo.Level = LIST[j].Level;
                            else if(updateLevel < 0 && readingInfo.Level < LIST[j].Level)
                                readingInfo.Level = LIST[j].Level;
                            // Removing an entry shifts the next one into index j, so j is stepped
                            // back to avoid skipping it.
                            LIST.RemoveAt(j);
                            j--;
                        }
                    }
                }
                catch
                {
                    return -1;
                }
            }
            return readingInfo.Childs == null ? 0 : readingInfo.Childs.Count;
        }

        private System.DateTime _time;
        private string _thread;
        private System.Diagnostics.TraceLevel _level;

        private string _errorType;
        private string _source;
        private string _description;
        private int _line;
        private int _char;
        private Exception _exception;
        /// <summary>
        /// Stays null until GroupFrom moves in the first child; GroupFrom reports 0 children while
        /// it is null.
        /// </summary>
        private List<TemplateReadingInfo> _childs;

        public System.DateTime Time
        {
            get { return this._time; }
            set { this._time = value; }
        }

        public string Thread
        {
            get { return this._thread; }
            set { this._thread = value; }
        }

        public System.Diagnostics.TraceLevel Level
        {
            get { return this._level; }
            set { this._level = value; }
        }

        public string ErrorType
        {
            get { return this._errorType; }
            set { this._errorType = value; }
        }

        public string Source
        {
            get { return this._source; }
            set { this._source = value; }
        }

        public string Description
        {
            get { return this._description; }
            set { this._description = value; }
        }

        public int Line
        {
            get { return this._line; }
            set { this._line = value; }
        }

        public int Char
        {
            get { return this._char; }
            set { this._char = value; }
        }

        public Exception Exception
        {
            get { return this._exception; }
            set { this._exception = value; }
        }

        public List<TemplateReadingInfo> Childs
        {
            get { return this._childs; }
            set { this._childs = value; }
        }

        public TemplateReadingInfo(System.Diagnostics.TraceLevel level, string errorType, string source, string desc, int line, int charInLine, Exception exception)
        {
            // Records the name of the creating thread, which is the value GroupFrom matches on,
            // and the local creation time.
            this._thread = System.Threading.Thread.CurrentThread.Name;
            this._time = DateTime.Now;
            this._level = level;
            this._errorType = errorType;
            this._source = source;
            this._description = desc;
            this._line = line;
            this._char = charInLine;
            this._exception = exception;
        }
    }
}
