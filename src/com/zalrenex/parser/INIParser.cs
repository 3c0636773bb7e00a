/*
 * Reads INI text into sections and keys, keeping each entry's comments, line number and commented
 * state, and writes the whole structure back through ToString. ReadIniFile streams characters,
 * detects the line separator from the input, joins lines ending in a backslash and passes each
 * logical line to parseLine. parseLine classifies the line as a section header, an active or
 * commented key, or comment text, and holds comment text in _currentComments until the next
 * section or key claims it. IniSection and IniValue hold the parsed data and point back to the
 * parser, whose CaseSensitive, LineSeparator, CommentChar and CommentedKeys settings decide both
 * lookup keys and the written form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace com.zalrenex.parser
{
    /// <summary>
    /// Class that represents an INI file.
    /// </summary>
    /// <remarks>
    /// <para>This class allows you to read and modify the contents of an INI file. 
    /// This class supports reading files which contain multiline keys.</para>
    /// </remarks>
    public class IniParser
    {

        /// <summary>
        /// A read that does not append sets this to null until a line ending is seen. ReadIniFile
        /// treats null as not yet detected, while the LineSeparator getter falls back to CR LF.
        /// </summary>
        private string _lineSeparator = "\r\n";
        /// <summary>
        /// A read that does not append resets this to null, and parseLine then sets it to the first
        /// comment character found, so commented keys are written back with the character the file
        /// used.
        /// </summary>
        private string _commentChar = "#";
        /// <summary>
        /// Not changed anywhere in the class, so keys before any section header always go to a
        /// section whose name is the empty string.
        /// </summary>
        private bool _addDefaultSection = true;
        private bool _allowLineComments = true;
        private bool _multilineKeepLineFeed;

        /// <summary>
        /// String that used to separate lines.
        /// </summary>
        public string LineSeparator
        {
            get
            {
                if (string.IsNullOrEmpty(_lineSeparator))
                    return "\r\n";
                return _lineSeparator;
            }
            set
            {
                _lineSeparator = value;
            }
        }

        /// <summary>
        /// Char used to start a commented line. 
        /// The ini file reader always recognizes '#' and ';'.
        /// </summary>
        public string CommentChar
        {
            get
            {
                // With no comment character detected or set, '#' (the first of _commentChars) is
                // reported.
                if(string.IsNullOrEmpty(_commentChar))
                    return _commentChars[0].ToString();
                return _commentChar;
            }
            set
            {
                _commentChar = value;
            }
        }

        /// <summary>
        /// A value indicating if "Inline Comments" can be
        /// added on the file.
        /// </summary>
        /// <remarks>Default value is True. 
        /// <para>Line comments are comments placed after a valid
        /// line; for example:</para>
        /// <code>
        /// Name = Value ; Line comment
        /// </code>
        /// <para>Section Lines (such as <c>[MySection]</c>)
        /// can also contain line comments, if they are enabled.</para>
        /// </remarks>
        public bool AllowLineComments
        {
            get
            {
                return _allowLineComments;
            }
            set
            {
                _allowLineComments = value;
            }
        }

        /// <summary>
        /// If true, a section that is redefined on the ini file
        /// continues the existing one.
        /// If false, a redefined section is rejected.
        /// </summary>
        private bool _allowSectionsRedefinition;
        /// <summary>
        /// Get or set a value indicating if a section
        /// can be redefined in the read file.
        /// </summary>
        public bool AllowSectionsRedefinition
        {
            get
            {
                return _allowSectionsRedefinition;
            }

            set
            {
                _allowSectionsRedefinition = value;
            }
        }

        /// <summary>
        /// If true, a key defined again on a section
        /// overwrites the previous one.
        /// If false, the new definition is rejected.
        /// </summary>
        private bool _allowValuesRedefinition;
        /// <summary>
        /// If true, a key defined again on a section overwrites
        /// the previous one. If false, the new definition is rejected.
        /// </summary>
        public bool AllowValuesRedefinition
        {
            get
            {
                return _allowValuesRedefinition;
            }

            set
            {
                _allowValuesRedefinition = value;
            }
        }

        /// <summary>
        /// When set, a duplicated section or key is stored under its name with this postfix
        /// appended as many times as needed. It takes priority over both redefinition flags.
        /// </summary>
        private string _duplicatePostfix;
        /// <summary>
        /// Null or a string that is appended to a duplicated
        /// key (key with same name existing already in section)
        /// </summary>
        public string DuplicatePostfix
        {
            get
            {
                return _duplicatePostfix;
            }
            set
            {
                _duplicatePostfix = value;
            }
        }

        /// <summary>
        /// Used both to recognise commented keys while reading and as their prefix when writing;
        /// when empty, a single comment character serves instead.
        /// </summary>
        private string _commentedKeys;
        /// <summary>
        /// If null, only one "#" can be placed to comment a key-value
        /// settings. I a string is passed here, then keys that starts
        /// with this string are considered commented and are not included
        /// on parsing.
        /// </summary>
        public string CommentedKeys
        {
            get
            {
                return _commentedKeys;
            }

            set
            {
                _commentedKeys = value;
            }
        }

        /// <summary>
        /// Keyed by getKeyName of the section name, so by default the keys are lowercase while
        /// IniSection.Name keeps the spelling from the file.
        /// </summary>
        private OrderedDictionary<string, IniSection> _sections;
        /// <summary>
        /// Returns the sections of the current ini file.
        /// </summary>
        public OrderedDictionary<string, IniSection> Sections
        {
            get
            {
                return _sections;
            }
        }


        /// <summary>
        /// If true, the keys are looked up with
        /// case sensitivity.
        /// </summary>
        private bool _caseSensitive;
        /// <summary>
        /// If true, the keys are looked up with
        /// case sensitivity.
        /// </summary>
        public bool CaseSensitive
        {
            get
            {
                return _caseSensitive;
            }
            set
            {
                _caseSensitive = value;
            }
        }

        /// <summary>
        /// Value indicating if, when handling multiline, the line feed \n characters
        /// should be kept or removed. Default is false.
        /// </summary>
        public bool MultilineKeepLineFeed
        {
            get
            {
                return _multilineKeepLineFeed;
            }
            set
            {
                _multilineKeepLineFeed = value;
            }
        }

        public static IniParser ReadIniFile(string filename)
        {
            using (StreamReader file = File.OpenText(filename))
            {
                return ReadIniFile(file);
            }
        }

        public static IniParser ReadIniFile(byte[] content, Encoding encoding)
        {
            using (MemoryStream memoryStream = new MemoryStream(content))
            {
                return ReadIniFile(new StreamReader(memoryStream, encoding));
            }
        }

        public static IniParser ReadIniFileFromString(string fileContent)
        {
            using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(fileContent)))
            {
                using (var stream = new StreamReader(memoryStream))
                {
                    return ReadIniFile(stream);
                }
            }
        }

        public static IniParser ReadIniFile(TextReader file)
        {
            IniParser iniParser = new IniParser();
            // A new parser always reads in replace mode, so its separator and comment character
            // come from the input.
            iniParser.ReadIniFile(file, false);
            return iniParser;
        }

        public IniParser()
        {
            _sections = new OrderedDictionary<string, IniSection>();
        }

        public void ReadIniFile(string filename, bool append)
        {
            using (StreamReader file = File.OpenText(filename))
            {
                ReadIniFile(file, append);
            }
        }

        public void ReadIniFile(byte[] content, Encoding encoding, bool append)
        {
            using (MemoryStream memoryStream = new MemoryStream(content))
            {
                ReadIniFile(new StreamReader(memoryStream, encoding), append);
            }
        }

        public void ReadIniFileFromString(string fileContent, bool append)
        {
            using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(fileContent)))
            {
                using (var stream = new StreamReader(memoryStream))
                {
                    ReadIniFile(stream, append);
                }
            }
        }

        public void ReadIniFile(TextReader file, bool append)
        {
            // chartmp holds the previous character and valueLinefeedIndex how many separator
            // characters have matched so far. valueLinefeedCount counts completed physical lines
            // and serves as 1-based line numbers. valueLinefeedShift holds a character held back
            // during separator detection, or -1 when none is held.
            int chartmp = -1;
            int iChar;
            int valueLinefeedIndex = 0;
            int valueLinefeedCount = 0;
            int valueLinefeedShift = -1;
            System.Text.StringBuilder lineBuilder = new System.Text.StringBuilder();

            // Replace mode forgets earlier content and any pending comment, and clears the
            // separator and comment character so this input decides them. Append mode keeps them,
            // so a comment pending at the end of one read attaches to the first entry of the next.
            if (!append)
            {
                _sections.Clear();
                _currentSection = null;
                _currentComments = null;
                // Default line separators and other characters
                _lineSeparator = null;
                _commentChar = null;
            }

            while ((iChar = file.Read()) >= 0)
            {
                lineBuilder.Append((char)iChar);

                // Detection waits for the character after the first CR or LF, because only then
                // can a two-character ending be told from a single one.
                if (_lineSeparator == null)
                {
                    // Check if linefeed
                    if (chartmp == '\r' || chartmp == '\n')
                    {
                        if (iChar == '\r' || iChar == '\n')
                        {
                            // Example: "\r\n" or "\n\r" becomes the separator. The index starts at
                            // 1 because the first character was already consumed, so the match
                            // below completes on this character.
                            if (iChar != chartmp)
                            {
                                // CR_LF or LF_CR
                                _lineSeparator = ((char)chartmp).ToString() + ((char)iChar).ToString();
                                valueLinefeedIndex = 1;
                            }
                        }

                        // If line feed is detected, uses it for separator
                        if (_lineSeparator == null)
                        {
                            // A single CR or LF, also when repeated as in "\n\n", becomes the
                            // separator. The current character is taken out of the buffer and held
                            // in valueLinefeedShift, and iChar is replaced by the previous one, so
                            // the match below ends the line on that earlier CR or LF and the held
                            // character starts the next line. Example: "a=1\nb=2" ends "a=1" when
                            // 'b' is read, then puts 'b' into the empty buffer.
                            _lineSeparator = ((char)chartmp).ToString();
                            valueLinefeedShift = iChar;
                            iChar = chartmp;
                            lineBuilder.Remove(lineBuilder.Length - 1, 1);
                        }
                    }
                }

                if (_lineSeparator != null && _lineSeparator[valueLinefeedIndex] == iChar)
                {
                    valueLinefeedIndex++;
                    // A complete separator ends one physical line and advances the line counter,
                    // even when the line is then joined to the next.
                    if (valueLinefeedIndex >= _lineSeparator.Length)
                    {
                        valueLinefeedCount++;

                        // Remove linefeed
                        if (lineBuilder.Length > _lineSeparator.Length)
                        {
                            // A backslash right before the separator continues the logical line:
                            // the backslash and separator are cut off and reading goes on, so the
                            // line number later passed to parseLine is that of the last physical
                            // line.
                            if (lineBuilder[lineBuilder.Length - _lineSeparator.Length - 1] == '\\')
                            {
                                lineBuilder.Length = lineBuilder.Length - _lineSeparator.Length - 1;
                                // With MultilineKeepLineFeed the separator is put back, so the
                                // value keeps its line breaks; otherwise the parts are joined with
                                // nothing between them.
                                if (this._multilineKeepLineFeed)
                                {
                                    lineBuilder.Append(_lineSeparator);
                                }
                            }
                            else
                            {
                                parseLine(lineBuilder.ToString(), valueLinefeedCount);
                                lineBuilder.Length = 0;
                            }

                        }
                        else
                        {
                            // A buffer holding only the separator is an empty line and is dropped
                            // without reaching parseLine, so it never adds to a pending comment.
                            lineBuilder.Length = 0;
                        }
                        valueLinefeedIndex = 0;
                    }

                    if (valueLinefeedShift >= 0)
                    {
                        lineBuilder.Append((char)valueLinefeedShift);
                        valueLinefeedShift = -1;
                    }
                }
                else
                {
                    // A partial match is abandoned, and its characters stay in the buffer as
                    // ordinary line text.
                    valueLinefeedIndex = 0;
                }
                chartmp = iChar;
            }

            // Last line
            if (lineBuilder.Length > 0)
            {
                // The final line needs no separator; it is parsed with line number -1, and a
                // trailing backslash there is not treated as a continuation.
                parseLine(lineBuilder.ToString());
            }
        }

        protected bool parseLine(string line)
        {
            return parseLine(line, -1);
        }

        protected bool parseLine(string line, int lineCount)
        {
            // Whitespace at both ends, including a CR or LF left in the buffer by separator
            // detection, is removed before any position is computed.
            line = line.Trim();

            int posPointer;
            int posEqual;
            int lineEnd;
            string tmpKeyName;

            // Only the first '#' or ';' counts. Without AllowLineComments, a comment character
            // after position 0 is ignored and becomes part of the key or value, while one at
            // position 0 still marks a comment line.
            int commentPos = line.IndexOfAny(_commentChars);
            if (commentPos > 0 && !_allowLineComments)
            {
                commentPos = -1;
            }
            // The first comment character seen in a read fixes CommentChar for writing.
            if (_commentChar == null && commentPos >= 0)
                _commentChar = line[commentPos].ToString();

            posEqual = line.IndexOf('=');
            posPointer = line.IndexOf('[');

            // If it's a section
            if (posPointer == 0)
            {
                // A line starting with '[' is always handled as a section header, even if it also
                // contains '='.
                if (commentPos < 0 || posPointer < commentPos)
                {
                    lineEnd = commentPos;
                    if (lineEnd < 0)
                    {
                        lineEnd = line.Length;
                    }
                    // The name is the trimmed text between '[' and the first ']'. Example: "[ Net
                    // ] ; main" gives name "Net" and CommentAfter "; main".
                    int posClose = line.IndexOf(']', posPointer);
                    if (posClose < 0)
                        posClose = lineEnd - 1;

                    _currentSection = new IniSection(this, line.Substring(posPointer + 1, posClose - posPointer - 1).Trim());

                    _currentSection.OriginalLine = lineCount;
                    // Only if after the section name there is a comment attachs it to the section
                    if (commentPos >= 0)
                    {
                        _currentSection.CommentAfter = line.Substring(commentPos, line.Length - commentPos);
                    }
                    if (!string.IsNullOrEmpty(_currentComments))
                    {
                        // Comment lines gathered since the previous entry become this section's
                        // CommentBefore, and the pending text is cleared.
                        _currentSection.CommentBefore = _currentComments;
                    }
                    _currentComments = null;

                    tmpKeyName = getKeyName(_currentSection.Name);
                    if (!_sections.ContainsKey(tmpKeyName))
                    {
                        _sections.Add(tmpKeyName, _currentSection);
                    }
                    else
                    {
                        // Example with DuplicatePostfix "_": a second [net] is stored as "net_"
                        // and a third as "net__".
                        if (_duplicatePostfix != null)
                        {
                            // Rename new section
                            do
                            {
                                tmpKeyName += _duplicatePostfix;
                            } while (_sections.ContainsKey(tmpKeyName));
                            _sections.Add(tmpKeyName, _currentSection);
                        }
                        else if (_allowSectionsRedefinition)
                        {
                            // With redefinition allowed, the existing section becomes current, so
                            // following keys are added to it and the repeated header's own
                            // comments are discarded.
                            _currentSection = _sections[tmpKeyName];
                        }
                        else
                            return false;
                    }
                    return true;
                }
            }

            // If it's a key
            if (posEqual >= 0)
            {
                // 0= normal
                // 1= commented key
                // 2= comment line
                int status = 0;
                // A key line starting with a comment character is either a commented key (status
                // 1), kept with Commented set, or plain comment text (status 2), which falls
                // through to comment gathering.
                if (commentPos == 0)
                {
                    // Value line
                    if (!string.IsNullOrEmpty(_commentedKeys) && line.IndexOf(_commentedKeys) != 0)
                    {
                        // With CommentedKeys set, only lines starting with that exact prefix can
                        // be commented keys; e.g. with "##", the line "#a=1" is comment text.
                        status = 2;
                    }
                    else
                    {
                        // The end-of-line comment is searched again from '=' onward, because
                        // position 0 holds the key's own comment marker.
                        commentPos = line.IndexOfAny(_commentChars, posEqual);
                        lineEnd = commentPos;
                        if (lineEnd < 0)
                        {
                            lineEnd = line.Length;
                        }
                        // A commented key needs at least one character between the marker and '='
                        // and no space inside the trimmed name: "#port=80" is a key, while "# set
                        // port = 80" is a comment.
                        if (posEqual < lineEnd && posEqual > 1 && line.Substring(1, posEqual - 1).Trim().IndexOf(' ') < 0)
                        {
                            status = 1;
                        }
                        else
                            status = 2;
                    }
                }

                if (status < 2)
                {
                    lineEnd = commentPos;
                    if (lineEnd < 0)
                    {
                        lineEnd = line.Length;
                    }
                    // A comment character before '=' leaves no value, so the line is rejected.
                    // Example: with line comments allowed, "a;b=c" returns false and is neither
                    // stored nor kept as comment.
                    if (posEqual >= lineEnd)
                        return false;
                    // Keys before any header go to the section whose name is the empty string,
                    // reused if it already exists; ToString writes that section back as "[]".
                    if (_currentSection == null && _addDefaultSection)
                    {
                        //Create default section if isn't defined.
                        _currentSection = new IniSection(this, string.Empty);
                        if (!_sections.ContainsKey(string.Empty))
                        {
                            _sections.Add(string.Empty, _currentSection);

                        }
                        else
                        {
                            _currentSection = _sections[string.Empty];
                        }
                    }

                    IniValue ent;
                    string valor = line.Substring(posEqual + 1, lineEnd - posEqual - 1).Trim();
                    // The escaped \r and \n written by IniValue.ToString become real CR and LF
                    // again, e.g. the text a\nb becomes two lines.
                    if (valor.Contains("\\r") || valor.Contains("\\n"))
                    {
                        valor = valor.Replace("\\r", "\r").Replace("\\n", "\n");
                    }
                    // The name starts after the marker: after the CommentedKeys prefix when one is
                    // set, after the single comment character otherwise (status 1), or at 0
                    // (status 0). Example: "##k=v" with CommentedKeys "##" gives "k".
                    int nameStart = (status == 1 && !string.IsNullOrEmpty(_commentedKeys)) ? Math.Min(_commentedKeys.Length, posEqual) : status;
                    ent = new IniValue(_currentSection, line.Substring(nameStart, posEqual - nameStart).Trim(),
                        valor);

                    ent.OriginalLine = lineCount;
                    ent.Commented = status == 1;

                    // CommentAfter keeps the text from the comment character to the end of the
                    // line, so the value never includes it.
                    if (commentPos >= 0)
                        ent.CommentAfter = line.Substring(commentPos, line.Length - commentPos);
                    if (!string.IsNullOrEmpty(_currentComments))
                    {
                        ent.CommentBefore = _currentComments;
                    }
                    _currentComments = null;

                    tmpKeyName = getKeyName(ent.Name);
                    if (_currentSection != null)
                    {
                        if (!_currentSection.Keys.ContainsKey(tmpKeyName))
                        {
                            _currentSection.Keys.Add(tmpKeyName, ent);
                        }
                        else
                        {
                            // Example with DuplicatePostfix "_": a second "k" in the same section
                            // is stored as "k_".
                            if (_duplicatePostfix != null)
                            {
                                // Rename new key
                                do
                                {
                                    tmpKeyName += _duplicatePostfix;
                                } while (_currentSection.Keys.ContainsKey(tmpKeyName));
                                _currentSection.Keys.Add(tmpKeyName, ent);
                            }
                            else if (_allowValuesRedefinition)
                            {
                                // With redefinition allowed, a later commented copy never replaces
                                // the stored entry, yet the line still counts as accepted. A later
                                // active copy replaces the entry together with its comments.
                                if (!ent.Commented)
                                {
                                    _currentSection.Keys[tmpKeyName] = ent;
                                }
                            }

                            else
                                return false;
                        }
                    }
                    else
                        return false;
                    return true;
                }

            }

            // Every other line, including comment text and lines without '=', is gathered as a
            // pending comment. The first non-empty line starts it, and later lines, even empty
            // ones, are appended with the line separator. The text stays pending until a section
            // or key takes it as CommentBefore.
            if (_currentComments == null)
            {
                if (line.Trim() != string.Empty)
                {
                    _currentComments = line;
                }
            }
            else
            {
                _currentComments += _lineSeparator + line;
            }

            return true;
        }

        /// <summary>
        /// All section and value dictionary keys go through here, and the lowercasing uses the
        /// current culture. Switching CaseSensitive on after reading makes mixed-case lookups miss
        /// the lowercase keys already stored.
        /// </summary>
        public string getKeyName(string key)
        {
            if (_caseSensitive)
                return key;
            return key.ToLower();
        }

        public bool deleteSection(string section)
        {
            if (!_sections.ContainsKey(getKeyName(section)))
                return false;
            _sections.Remove(getKeyName(section));
            return true;
        }

        public IniSection getSection(string section)
        {
            IniSection it;
            if (_sections.TryGetValue(getKeyName(section), out it))
                return it;
            return null;
        }

        public IniValue getValue(string section, string name)
        {
            IniSection it = getSection(section);
            if (it == null)
                return null;
            return it.getValue(name);
        }

        public IniValue getValue(string name)
        {
            // The combined form is "section:key", as produced by IniValue.getFullName; a name with
            // no colon or with more than one gives null. Example: "net:port" finds key port in
            // section net, and ":port" finds it in the section whose name is the empty string.
            string[] s = name.Split(':');
            if (s.Length == 2)
            {
                return getValue(s[0], s[1]);
            }
            return null;
        }

        public string getStringValue(string section, string name)
        {
            IniSection it = getSection(section);
            if (it == null)
                return null;
            return it.getStringValue(name);
        }

        public string getStringValue(string name)
        {
            string[] s = name.Split(':');
            if (s.Length == 2)
            {
                return getStringValue(s[0], s[1]);
            }
            return null;
        }

        public bool setValue(string section, string name, string value, bool? commented, bool onlyUpdate)
        {
            IniSection sect = getSection(section);
            if (sect == null)
            {
                if (onlyUpdate)
                    return false;
                // A missing section is created and the key added unless onlyUpdate is set, and
                // this path always reports true. An existing section returns IniSection.setValue's
                // result, which is false when an existing key was only updated.
                sect = new IniSection(this, section);
                _sections.Add(getKeyName(section), sect);
                sect.setValue(name, value, commented, onlyUpdate);
                return true;
            }
            return sect.setValue(name, value, commented, onlyUpdate);
        }

        public bool setValue(string name, string value, bool? commented, bool onlyUpdate)
        {
            string[] s = name.Split(':');
            if (s.Length == 2)
            {
                return setValue(s[0], s[1], value, commented, onlyUpdate);
            }
            return false;
        }

        public bool deleteValue(string section, string name, bool removeEmptySection)
        {
            IniSection it = getSection(section);
            if (it == null)
                return false;
            // Delete value
            bool ret = it.deleteValue(name);
            // An emptied section is removed and the result of that removal is returned, so the
            // call reports true when the section ends up empty, even if the key itself was not
            // present.
            if (removeEmptySection)
            {
                //Remove section if there is not more values
                if (it.Keys.Count == 0)
                {
                    return deleteSection(section);
                }
            }
            return ret;
        }

        public bool deleteValue(string name, bool removeEmptySection)
        {
            string[] s = name.Split(':');
            if (s.Length == 2)
            {
                return deleteValue(s[0], s[1], removeEmptySection);
            }
            return false;
        }

        public override string ToString()
        {
            StringBuilder ret = new StringBuilder();
            // Sections are written in the enumeration order of _sections, each followed by its
            // keys; comment text still pending at the end of a read is not written.
            foreach (IniSection it in _sections.Values)
            {
                ret.Append(it.ToString());
            }
            return ret.ToString();
        }

        /// <summary>
        /// These are the comment characters recognised while reading, whatever CommentChar is;
        /// IniSection also uses them to strip key-name prefixes.
        /// </summary>
        public static readonly char[] _commentChars = { '#', ';' };

        /// <summary>
        /// Parse state that carries across ReadIniFile calls: the section receiving new keys and
        /// the comment text waiting to be attached.
        /// </summary>
        private IniSection _currentSection;
        private string _currentComments;

        private object _tag;
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }
    }

    /// <summary>
    /// Holds one section's keys, keyed by the parser's getKeyName, and relies on its parser for key
    /// normalisation and for the separator and comment settings used when writing.
    /// </summary>
    public class IniSection
    {

        /// <summary>
        /// Stays -1 for sections created in code or read from the last line; otherwise it is the
        /// 1-based line number of the header.
        /// </summary>
        private int _originalLine = -1;
        public int OriginalLine
        {
            get { return _originalLine; }
            set { _originalLine = value; }
        }

        private IniParser _parser;
        private string _name;
        private string _commentBefore;
        private string _commentAfter;
        private OrderedDictionary<string, IniValue> _keys;

        public IniParser Parser
        {
            get { return _parser; }
        }
        public string Name
        {
            set
            {
                _name = value;
            }
            get
            {
                return _name;
            }
        }

        public string CommentBefore
        {
            get
            {
                return _commentBefore;
            }

            set
            {
                _commentBefore = value;
            }
        }

        public string CommentAfter
        {
            get
            {
                return _commentAfter;
            }

            set
            {
                _commentAfter = value;
            }
        }

        public OrderedDictionary<string, IniValue> Keys
        {
            get { return _keys; }
        }

        private object _tag;
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public IniSection(IniParser parser, string name)
        {
            _parser = parser;
            _name = name;
            // Comments start empty rather than null, so ToString can test them with IsNullOrEmpty
            // and write nothing for them.
            _commentAfter = _commentBefore = string.Empty;
            _keys = new OrderedDictionary<string, IniValue>();
        }

        public bool deleteValue(string name)
        {
            if (!_keys.ContainsKey(_parser.getKeyName(name)))
                return false;
            _keys.Remove(_parser.getKeyName(name));
            return true;
        }

        public IniValue getValue(string name)
        {
            IniValue it;
            if (_keys.TryGetValue(_parser.getKeyName(name), out it))
                return it;
            return null;
        }

        public bool setValue(string name, string value, bool? commented, bool onlyUpdate = false)
        {
            IniValue ins = getValue(name);
            if (ins == null)
            {
                if (onlyUpdate)
                    return false;
                // Returns true only when a new key is added; an update of an existing key returns
                // false. A null commented leaves a new key active and an existing key's state
                // unchanged.
                ins = new IniValue(this, name, value);
                if (commented.HasValue)
                    ins.Commented = commented.Value;
                Keys.Add(_parser.getKeyName(name), ins);
                return true;
            }
            else
            {
                ins.Value = value;
                if (commented.HasValue)
                    ins.Commented = commented.Value;
            }
            return false;
        }

        public string getKeyNameWithoutComment(string keyName)
        {
            if (keyName == null)
                return null;
            // A leading run of '#' and ';' is removed, e.g. "#;port" gives "port" and "##" gives
            // the empty string; other names are returned unchanged.
            if (keyName.IndexOfAny(IniParser._commentChars) == 0)
            {
                for (int i = 1; i < keyName.Length; i++)
                {
                    if (Array.IndexOf(IniParser._commentChars, keyName[i]) < 0)
                        return keyName.Substring(i);
                }
                return string.Empty;
            }
            return keyName;
        }

        public string this[string keyName]
        {
            get
            {
                // Reading ignores the comment prefix, so "#port" and "port" return the same value
                // whether or not the key is commented.
                string cleanKeyName = getKeyNameWithoutComment(keyName);
                if (cleanKeyName != null)
                {
                    IniValue ikey = getValue(cleanKeyName);
                    if (ikey != null)
                    {
                        return ikey.Value;
                    }
                }
                return null;
            }
            set
            {
                string cleanKeyName = getKeyNameWithoutComment(keyName);
                if (cleanKeyName != null)
                {
                    IniValue ikey = getValue(cleanKeyName);
                    if (ikey == null)
                    {
                        setValue(cleanKeyName, value, null, false);
                        ikey = getValue(cleanKeyName);
                    }
                    else
                    {
                        ikey.Value = value;
                    }
                    // A name given with a comment prefix marks the key as commented; a plain name
                    // leaves an existing key's commented state as it is.
                    if (!cleanKeyName.Equals(keyName))
                    {
                        ikey.Commented = true;
                    }
                }
            }
        }

        /// <summary>
        /// Retrieve key string value. A key name starting with # or ; comments the key when set.
        /// </summary>
        /// <param name="keyName">Key name to retrieve with # or ; if comment</param>
        /// <returns>string value</returns>
        public string getStringValue(string keyName)
        {
            return this[keyName];
        }

        public int getIntValue(string keyName, int defaultValue)
        {
            // A missing key passes null to StringUtilities.parseInt together with defaultValue.
            return StringUtilities.parseInt(this[keyName], defaultValue);
        }


        public decimal getDecimalValue(string keyName, decimal defaultValue)
        {
            return StringUtilities.parseDecimal(this[keyName], defaultValue);
        }

        public override string ToString()
        {
            StringBuilder ret = new StringBuilder();
            if (!string.IsNullOrEmpty(_commentBefore))
            {
                ret.Append(_commentBefore);
                // A separator is added only when the comment does not already end with one, so the
                // comment sits on its own lines above the header.
                if (!_commentBefore.EndsWith(_parser.LineSeparator))
                    ret.Append(_parser.LineSeparator);
            }
            // The section whose name is the empty string is written as "[]", which parseLine reads
            // back as that same name.
            ret.Append("[").Append(_name).Append("]");
            if (!string.IsNullOrEmpty(_commentAfter))
            {
                ret.Append(" ").Append(_commentAfter);
            }
            ret.Append(_parser.LineSeparator);
            foreach (IniValue it in _keys.Values)
            {
                it.ToString(ret);
            }
            return ret.ToString();
        }
    }

    public class IniValue
    {
        private IniSection _section;
        private string _name;
        private string _value;
        private bool _commented;
        private string _commentBefore;
        private string _commentAfter;
        /// <summary>
        /// Stays -1 for values created in code or read from the last line; otherwise it holds the
        /// line number from ReadIniFile, which for a continued value is that of its last physical
        /// line.
        /// </summary>
        private int _originalLine = -1;

        public int OriginalLine
        {
            get { return _originalLine; }
            set { _originalLine = value; }
        }

        public IniSection Section
        {
            get { return _section; }
        }

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }

            set
            {
                _value = value;
            }
        }

        public bool Commented
        {
            get
            {
                return _commented;
            }

            set
            {
                _commented = value;
            }
        }

        public string CommentBefore
        {
            get
            {
                return _commentBefore;
            }

            set
            {
                _commentBefore = value;
            }
        }

        public string CommentAfter
        {
            get
            {
                return _commentAfter;
            }

            set
            {
                _commentAfter = value;
            }
        }

        private object _tag;
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        /// <summary>
        /// Produces the "section:key" form accepted by IniParser.getValue(string), e.g. "net:port".
        /// The section name is used as spelled, not as getKeyName stores it.
        /// </summary>
        public string getFullName()
        {
            if (_section != null)
                return _section.Name + ":" + _name;
            else
                return _name;
        }

        public IniValue(IniSection section, string name, string value)
        {
            _section = section;
            _name = name;
            _value = value;
            _commented = false;
            _commentBefore = _commentAfter = string.Empty;
        }

        public override string ToString()
        {
            StringBuilder stout = new StringBuilder();
            ToString(stout);
            return stout.ToString();
        }

        public void ToString(StringBuilder sb)
        {
            if (!string.IsNullOrEmpty(_commentBefore))
            {
                sb.Append(_commentBefore);
                if (!_commentBefore.EndsWith(_section.Parser.LineSeparator))
                    sb.Append(_section.Parser.LineSeparator);
            }
            if (_commented)
            {
                // A commented key is prefixed with CommentedKeys when set, so it is recognised as
                // a commented key on the next read; otherwise it gets CommentChar, which defaults
                // to '#'.
                if (_section != null && _section.Parser != null && !string.IsNullOrEmpty(_section.Parser.CommentedKeys))
                {
                    sb.Append(_section.Parser.CommentedKeys);
                }
                else
                {
                    sb.Append(_section.Parser.CommentChar);
                }
            }
            string v = _value;
            // CR and LF are written as the two-character escapes \r and \n so the value stays on
            // one physical line, and parseLine turns them back. Value is expected to be non-null
            // here.
            if (_value.Contains("\r") || _value.Contains("\n"))
            {
                v = _value.Replace("\r", "\\r");
                v = v.Replace("\n", "\\n");
            }
            sb.Append(_name).Append("=").Append(v);
            if (!string.IsNullOrEmpty(_commentAfter))
            {
                sb.Append(" ").Append(_commentAfter);
            }
            // Each value ends with the parser's separator, which is CR LF when none was detected.
            sb.Append(_section.Parser.LineSeparator);
        }


    }
}
