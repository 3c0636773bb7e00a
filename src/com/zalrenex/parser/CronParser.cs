/*
 * Holds an ordered list of CronLine entries read from a file, byte array, string or reader, and
 * writes them back with the line separator found on input. ReadCronFile(TextReader) splits the
 * text into lines and gives each to CronLine.parseLine. Each accepted line joins the list when its
 * Parser is set to this instance. The lookup and removal methods match lines by command text.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;

namespace com.zalrenex.parser
{
    public class CronParser
    {
        public static readonly char _commentChar = '#';
        private List<CronLine> _lines;
        private string _fileName;
        //user-defined value
        private object _tag;
        /// <summary>
        /// Left null by ReadCronFile(TextReader) until a line break is seen. LineSeparator then
        /// falls back to CRLF.
        /// </summary>
        private string _lineSeparator = "\r\n";

        public CronParser()
        {
            _lines = new List<CronLine>();
        }

        public static CronParser ReadCronFile(string filename)
        {
            return ReadCronFile(File.OpenText(filename));
        }

        public static CronParser ReadCronFile(byte[] content, Encoding encoding)
        {
            return ReadCronFile(new StreamReader(new MemoryStream(content), encoding));
        }

        public static CronParser ReadCronFileFromString(string fileContent)
        {
            // StreamReader reads the bytes back as UTF-8, its default.
            return ReadCronFile(new StreamReader(new MemoryStream(UTF8Encoding.UTF8.GetBytes(fileContent))));
        }

        /// <summary>
        /// Break characters never enter the buffer. A line is parsed at the first break after its
        /// text, and later breaks find an empty buffer, which parseLine skips, so blank lines add
        /// nothing.
        /// </summary>
        public static CronParser ReadCronFile(TextReader file)
        {
            int c, prevC = -1;
            CronParser result = new CronParser();
            StringBuilder line = new StringBuilder();

            result._lineSeparator = null; // find out differently
            while ((c = file.Read()) >= 0)
            {
                if (c == '\r' || c == '\n')
                {
                    if ((prevC != '\r' && prevC != '\n') ||
                        (c == prevC ||
                        (result._lineSeparator != null && result._lineSeparator.Length > 1
                         && result._lineSeparator[0] == prevC && result._lineSeparator[1] == c)))
                    {
                        result.parseLine(line.ToString());
                        line.Length = 0;
                    }
                }
                else
                {
                    line.Append((char)c);
                }
                // The first break decides the separator: two different break characters in a row,
                // as in CRLF, give a two-character separator; otherwise the single character is
                // used. Text whose only break is its last character leaves it null.
                if (result._lineSeparator == null)
                {
                    if (prevC == '\r' || prevC == '\n')
                    {
                        if (c != prevC && (c == '\r' || c == '\n'))
                        {
                            result._lineSeparator = "" + (char)prevC + (char)c;
                        }
                        else
                        {
                            result._lineSeparator = "" + (char)prevC;
                        }
                    }
                }
                prevC = c;
            }
            // A last line without a trailing break is parsed here.
            if (line.Length > 0)
            {
                result.parseLine(line.ToString());
            }
            return result;
        }

        /// <summary>
        /// Lines that CronLine.parseLine rejects are dropped. Accepted lines are appended through
        /// the Parser setter.
        /// </summary>
        protected bool parseLine(String line)
        {
            if (line.Length > 0)
            {
                CronLine m = CronLine.parseLine(line);
                if (m == null)
                {
                    return false;
                }
                m.Parser = this;
            }
            return true;
        }

        /// <summary>
        /// Every line, including the last, is followed by the separator.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            foreach (CronLine k in _lines)
            {
                k.ToString(result);
                result.Append(LineSeparator);
            }
            return result.ToString();
        }

        public object Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }

        /// <summary>
        /// Order is ignored and lines are not paired off. With equal counts, each line here only
        /// needs some equal line in the other parser.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CronParser))
                return false;
            CronParser cp2 = (CronParser)obj;
            if (Lines.Count != cp2.Lines.Count)
            {
                return false;
            }
            foreach (CronLine cl1 in Lines)
            {
                bool match = false;
                foreach (CronLine cl2 in cp2.Lines)
                {
                    if (CronLine.Equals(cl1, cl2))
                    {
                        match = true;
                        break;
                    }
                }
                if (!match)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool Equals(CronParser cp1, CronParser cp2)
        {
            if (cp1 == null ^ cp2 == null) return false;
            if (cp1 == null) return true;
            return cp1.Equals(cp2);
        }

        /// <summary>
        /// This is the live list, which CronLine.Parser adds to and removes from.
        /// </summary>
        public List<CronLine> Lines
        {
            get
            {
                return _lines;
            }
        }

        public string LineSeparator
        {
            get
            {
                if (String.IsNullOrEmpty(_lineSeparator))
                {
                    return "\r\n";
                }
                return _lineSeparator;
            }
            set
            {
                _lineSeparator = value;
            }
        }

        public List<CronLine> getLines(string command, bool startOnly)
        {
            return getLines(command, startOnly, false);
        }
        /// <summary>
        /// With startOnly, the untrimmed line command must start with command, ignoring case;
        /// otherwise both are trimmed and compared ignoring case. Comment-only lines have an empty
        /// command. An empty prefix matches every line. notCommented skips lines marked commented.
        /// </summary>
        public List<CronLine> getLines(string command, bool startOnly, bool notCommented)
        {
            List<CronLine> result = new List<CronLine>();
            if (command == null)
            {
                return result;
            }
            foreach (CronLine k in _lines)
            {
                if ((startOnly && k.Command.StartsWith(command, StringComparison.OrdinalIgnoreCase))
                    || (!startOnly && (k.Command.Trim().Equals(command.Trim(), StringComparison.OrdinalIgnoreCase))))
                {
                    if (!notCommented || !k.Commented)
                    {
                        result.Add(k);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the same matching as getLines and returns the first match in list order, or null.
        /// </summary>
        public CronLine getFirstLine(string command, bool startOnly, bool notCommented)
        {
            if (command == null)
            {
                return null;
            }
            foreach (CronLine k in _lines)
            {
                if ((startOnly && k.Command.StartsWith(command, StringComparison.OrdinalIgnoreCase))
                    || (!startOnly && (k.Command.Trim().Equals(command.Trim(), StringComparison.OrdinalIgnoreCase))))
                {
                    if (!notCommented || !k.Commented)
                    {
                        return k;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uses the same matching, but ignores the commented flag, and command must not be null.
        /// The index steps back after each removal so the line that shifts into place is checked.
        /// Removed lines still name this parser in their Parser property.
        /// </summary>
        public int removeLines(string command, bool startOnly)
        {
            int result = 0;
            for (int i = 0; i < _lines.Count; i++)
            {
                CronLine k = _lines[i];
                if ((startOnly && k.Command.StartsWith(command, StringComparison.OrdinalIgnoreCase))
                    || (!startOnly && (k.Command.Trim().Equals(command.Trim(), StringComparison.OrdinalIgnoreCase))))
                {
                    result++;
                    _lines.RemoveAt(i--);
                }
            }
            return result;
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

    }
}
