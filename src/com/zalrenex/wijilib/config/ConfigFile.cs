/*
 * Wraps configuration files as typed objects that keep their raw bytes and, for text formats, a
 * parsed form that getContent serialises back. getConfigFile picks the class and FileType from the
 * lower-cased file name. When the name is not listed, it falls back to the extension, to
 * section-name scoring for unknown .ini files, or to a byte sniff. Every constructor hands the
 * bytes to the virtual setContent, so subclass overrides decode and parse during base
 * construction. updateUsedFiles links files whose paths appear in another file's values or lines,
 * and resolveRenumFilenames rewrites file names inside text content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.zalrenex.parser;
using System.IO;
using System.Diagnostics;

namespace com.zalrenex.wijilib.config
{
	public class ConfigFile
	{
		protected object _tag;
		protected FileType _fileType;
		protected string _path;
		/// <summary>
		/// Raw bytes as last passed to setContent; getOriginalContent returns them as stored, while
		/// subclass getContent may regenerate bytes from parsed state.
		/// </summary>
		protected byte[] _content;
		/// <summary>
		/// Reverse links filled by other files' updateUsedFiles: the files whose values or lines
		/// mention this file's path.
		/// </summary>
		protected List<ConfigFile> _usedByFiles;

		/// <summary>
		/// Applies the replacements to a text file's current getContent and returns the result. For
		/// INI and shell subclasses that is the regenerated text, not the original bytes. Binary
		/// and .struct files, and empty content, come back unchanged. With updateConfigFile set,
		/// the new bytes go through setContent, which decodes and parses them again.
		/// </summary>
		public static byte[] resolveRenumFilenames(ConfigFile cf, SortedList<string, string> fileNames, bool updateConfigFile)
		{
			if (fileNames == null || fileNames.Count == 0)
			{
				return cf.getContent();
			}

			if (cf is ConfigTextFile && cf.getContent() != null && cf.getContent().Length > 0)
			{
				byte[] newContent = StringUtilities.replaceInFile(cf.getContent(), fileNames);
				if (updateConfigFile)
				{
					// The comparison is by array reference, so setContent is skipped only when the
					// very same array instance comes back.
					if (newContent != cf.getContent())
					{
						cf.setContent(newContent);
					}
				}

				return newContent;
			}

			return cf.getContent();
		}

		public static ConfigFile getConfigFile(string path, byte[] content)
		{
			return getConfigFile(path, content, false);
		}

		public static ConfigFile getConfigFile(string path, byte[] content, bool templateFile)
		{
			FileType fileType = FileType.UnknowFile;
			// Only the lower-cased file name decides the type, never the directory; a null path
			// fails here at ToLowerInvariant.
			string lwFilename = Path.GetFileName(path).ToLowerInvariant();

			if (content == null)
			{
				// Null becomes an empty array so every class below receives non-null bytes and
				// builds its parsed state.
				content = new byte[]{};
			}

			ConfigFile cf = null;
			switch (lwFilename)
			{
				case "timer.sh":
					fileType = FileType.OldTimerFile;
					cf = new ConfigShellFile(path, content);
					break;
				// RecordFile unless some section has a non-empty data value, which makes it
				// OldRecordFile; the first such section ends the scan.
				case "record.ini":
					ConfigIniFile cif = new ConfigIniFile(path, content, templateFile);
					fileType = FileType.RecordFile;

					foreach (IniSection section in cif.getParser().Sections.Values)
					{
						IniValue dataValue = section.getValue("data");
						if (dataValue != null)
						{
							if (!string.IsNullOrEmpty(dataValue.Value))
							{
								fileType = FileType.OldRecordFile;
								break;
							}
						}
					}
					cf = cif;
					break;
				case "data.ini":
					cf = new ConfigIniFile(path, content, templateFile);
					fileType = FileType.OldDataFile;
					break;
				case "system.ini":
					cf = new ConfigIniFile(path, content, templateFile);
					fileType = FileType.SystemFile;
					break;
				case "us.ini":
					cf = new ConfigIniFile(path, content, templateFile);
					fileType = FileType.UsFile;
					break;
				case "modem.ini":
					cf = new ConfigIniFile(path, content, templateFile);
					fileType = FileType.ModemFile;
					break;
				case "device.ini":
					cf = new ConfigIniFile(path, content, templateFile);
					fileType = FileType.DeviceFile;
					break;
				case "crontab": // El main cron
					cf = new ConfigCronFile(path, content);
					fileType = FileType.MainCronFile;
					break;
				case "info":
					cf = new ConfigIniFile(path, content, templateFile);
					fileType = FileType.InfoFile;
					break;
				case "tzdata":
					cf = new ConfigFile(path, content);
					fileType = FileType.TimeZoneFile;
					break;
				case "startup.sh":
					cf = new ConfigShellFile(path, content);
					fileType = FileType.StartupFile;
					break;
				case "scanner.ini":
					cf = new ConfigIniFile(path, content, templateFile);
					fileType = FileType.ScannerFile;
					break;
				case "retrieve.sh":
					cf = new ConfigShellFile(path, content);
					fileType = FileType.RetrieveFile;
					break;
					
			}

			// Names not listed above are classified by extension or prefix; fileType stays
			// UnknowFile except where set below.
			if (cf == null)
			{
				if (lwFilename.EndsWith(".ini"))
				{
					ConfigIniFile cif = new ConfigIniFile(path, content, templateFile);
					// Scores section names: in, def or out followed by a digit add 1, rec plus a
					// digit adds 2, rpn, sav, task, preact or postact plus a digit add 5, and any
					// other name subtracts 1. A total above 3 means ProcessFile. Sections in1,
					// in2, out1 and general score 1+1+1-1 = 2, so the file stays UnknowFile; a
					// lone task1 scores 5 and qualifies. The prefix checks are case-sensitive, and
					// the object stays a ConfigIniFile either way.
					int isProcessFile = 0;

					foreach (string key in cif.getParser().Sections.Keys)
					{
						if (key.StartsWith("in") && key.Length >= 3 && Char.IsDigit(key[2]))
						{
                            isProcessFile++;
						}
						else if (key.StartsWith("def") && key.Length >= 4 && Char.IsDigit(key[3]))
						{
							isProcessFile++;
						}
						else if (key.StartsWith("out") && key.Length >= 4 && Char.IsDigit(key[3]))
						{
                            isProcessFile++;
						}
						else if (key.StartsWith("rpn") && key.Length >= 4 && Char.IsDigit(key[3]))
						{
                            isProcessFile = isProcessFile + 5;
						}
						else if (key.StartsWith("sav") && key.Length >= 4 && Char.IsDigit(key[3]))
						{
							isProcessFile = isProcessFile + 5;
						}
						else if (key.StartsWith("task") && key.Length >= 5 && Char.IsDigit(key[4]))
						{
							isProcessFile = isProcessFile + 5;
						}
						else if (key.StartsWith("rec") && key.Length >= 4 && Char.IsDigit(key[3]))
						{
							isProcessFile = isProcessFile + 2;
						}
						else if (key.StartsWith("preact") && key.Length >= 7 && Char.IsDigit(key[6]))
						{
							isProcessFile = isProcessFile + 5;
						}
						else if (key.StartsWith("postact") && key.Length >= 8 && Char.IsDigit(key[7]))
						{
							isProcessFile = isProcessFile + 5;
						}
						else
						{
							isProcessFile--;
						}
					}

					if (isProcessFile > 3)
					{
						fileType = FileType.ProcessFile;
					}
					cf = cif;
				}
				else if (lwFilename.EndsWith(".sh") || lwFilename.EndsWith(".json") || lwFilename.EndsWith(".ljson"))
				{
					cf = new ConfigShellFile(path, content);
				}
                else if (lwFilename.EndsWith(".struct"))
				{
					cf = new ConfigStructFile(path, content);
				}
				else if (lwFilename.StartsWith("crontab") || lwFilename.StartsWith("_crontab"))
				{
					cf = new ConfigCronFile(path, content);
					fileType = FileType.AuxCronFile;
				}
				else
				{
					// Looks at no more than the first 50 bytes. A control byte other than tab, LF
					// or CR, or the byte 127, means binary; bytes of 128 and above pass as text.
					// Empty content therefore becomes a text file.
					bool extendedChars = false;
					for (int i = 0; i < content.Length && i < 50; i++)
					{
						if ((content[i] < 32 && content[i] != 13 && content[i] != 10 && content[i] != 9) || content[i] > 255 || content[i] == 127)
						{
							extendedChars = true;
							break;
						}
					}
					if (extendedChars)
					{
						cf = new ConfigFile(path, content);
					}
					else
					{
						cf = new ConfigTextFile(path, content);
					}
				}
			}

			cf._fileType = fileType;
			return cf;
		}

		/// <summary>
		/// Because setContent is virtual, subclass overrides run here before their own constructor
		/// bodies, so fields set in those bodies are not yet assigned; _usedByFiles is created
		/// first so it exists by then.
		/// </summary>
		public ConfigFile(string path, byte[] content)
		{
			_path = path;
			_usedByFiles = new List<ConfigFile>();
			setContent(content);
		}
		
		public FileType getFileType()
		{
			return _fileType;
		}

		public void setFileType(FileType value)
		{
			_fileType = value;
		}

		public String getPath()
		{
			return _path;
		}

		public byte[] getOriginalContent()
		{
			return _content;
		}

		/// <summary>
		/// Never null; subclasses override this to serialise their parsed form instead.
		/// </summary>
		public virtual byte[] getContent()
		{
			return _content == null?new byte[]{}:_content;
		}

		public virtual void setContent(byte[] value)
		{
			_content = value;
		}
		public List<ConfigFile> getUsedByFiles()
		{
			return _usedByFiles;
		}

		public virtual void updateUsedFiles(List<ConfigFile> files)
		{
		}

		public object getTag()
		{
			return _tag;
		}

		public void setTag(object value)
		{
			_tag = value;
		}

		public virtual List<object> getMatchParts()
		{
			return new List<object>() { getContent() };
		}

        public override string ToString()
        {
            return _fileType.ToString() + ":" + _path;
        }

        public static TraceSource LOG = new TraceSource("Templates");
    }

	public class ConfigStructFile: ConfigFile
	{
		public const string EXTENSION = ".struct";

		public ConfigStructFile(string path, byte[] content):base(path, content)
		{
		}
		
	}

	/// <summary>
	/// The decoded string is set only by setContent, so it reflects the last bytes given, not later
	/// edits made through a subclass parser.
	/// </summary>
	public class ConfigTextFile: ConfigFile
	{
		protected string _stringContent;

		public ConfigTextFile(string path, byte[] content):base(path, content)
		{
		}

		public string getOriginalStringContent()
		{
			return _stringContent;
		}

		public override void setContent(byte[] value)
		{
			_content = value;
			if (_content != null)
			{
				try
				{
					// Falls back to ASCII only if UTF-8 decoding throws; null bytes leave the text
					// null.
					_stringContent = UTF8Encoding.UTF8.GetString(_content);
				}
				catch
				{
					_stringContent = ASCIIEncoding.ASCII.GetString(_content);
				}
			}
			else
			{
				_stringContent = null;
			}
		}

		public override List<object> getMatchParts()
		{
			return new List<object>() { _stringContent };
		}
	}

	/// <summary>
	/// The parser is the live model: getContent serialises it, so edits through getParser are what
	/// gets written, while getOriginalContent still returns the parsed bytes.
	/// </summary>
	public class ConfigIniFile: ConfigTextFile
	{
		protected Boolean _allowDuplicate;
		protected IniParser _parser;
		protected List<KeyValuePair<IniValue, ConfigFile>> _usedFiles = new List<KeyValuePair<IniValue, ConfigFile>>();

		public ConfigIniFile(string path, byte[] content, bool allowDuplicate):base(path, content)
		{
			_allowDuplicate = allowDuplicate;
			// The base constructor already ran setContent while _allowDuplicate was still false,
			// so the content is parsed again only when the duplicate postfix is needed.
			if (allowDuplicate)
			{
				setContent(content);
			}
		}

		public ConfigIniFile(string path, byte[] content):base(path, content)
		{
		}

		public override void setContent(byte[] value)
		{
			base.setContent(value);
			if (_content != null)
			{
				IniParser p = new IniParser();

				if (_allowDuplicate)
				{
					p.DuplicatePostfix = "_";
				}
                p.CommentedKeys = ";=";
				p.ReadIniFileFromString(_stringContent, false);
				_parser = p;
			}
			else
			{
				// Null content still leaves a parser, so getParser and getContent need no null
				// check.
				_parser = new IniParser();
			}
		}

		public IniParser getParser()
		{
			return _parser;
		}

		public override byte[] getContent()
		{
			if (_parser.Sections.Count == 0)
			{
				return new byte[]{};
			}
			return UTF8Encoding.UTF8.GetBytes(_parser.ToString());
		}

		public List<KeyValuePair<IniValue, ConfigFile>> getUsedFiles()
		{
			return _usedFiles;
		}

		/// <summary>
		/// Rebuilds _usedFiles by matching each value that contains a slash against every file path
		/// it contains, case-insensitively. Because the match is by substring, a value
		/// /etc/app/data.ini links a file at /etc/app/data.ini and also any file at /etc/app.
		/// Back-links in the other files are added at most once and are not removed here.
		/// </summary>
		public override void updateUsedFiles(List<ConfigFile> files)
		{
			_usedFiles.Clear();
			foreach (IniSection section in _parser.Sections.Values)
			{
				foreach (IniValue value in section.Keys.Values)
				{
					if (value.Value.Contains("/"))
					{
						foreach (ConfigFile cf in files)
						{
							if (value.Value.ToLowerInvariant().Contains(cf.getPath().ToLowerInvariant()))
							{
								_usedFiles.Add(new KeyValuePair<IniValue, ConfigFile>(value, cf));
								if (!cf.getUsedByFiles().Contains(this))
								{
									cf.getUsedByFiles().Add(this);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each section followed by its values, in parser order.
		/// </summary>
		public override List<object> getMatchParts()
		{
			List<object> ret = new List<object>();
			foreach (IniSection section in getParser().Sections.Values)
			{
				ret.Add(section);
				foreach (IniValue value in section.Keys.Values)
				{
					ret.Add(value);
				}
			}
			return ret;
		}
	}
	

	public class ConfigShellFile: ConfigTextFile
	{
		/// <summary>
		/// Line end written between the lines of a shell file (as getContent does).
		/// </summary>
		public const string EOLN_MARK = "\r\n";

		protected List<string> _lines;
		/// <summary>
		/// Runs parallel to _lines: entry i is the priority in force when line i was read.
		/// Priorities start at 0 until a non-zero marker, so the list stays in non-decreasing
		/// order.
		/// </summary>
		protected List<Int32> _linesPriority;
		protected List<KeyValuePair<string, ConfigFile>> _usedFiles = new List<KeyValuePair<string, ConfigFile>>();

		public ConfigShellFile(string path, byte[] content):base(path, content)
		{
		}

		public List<string> getLines()
		{
			return _lines;
		}

		public override void setContent(byte[] value)
		{
			base.setContent(value);
			_lines = new List<string>();
			_linesPriority = new List<int>();

			if (_content != null)
			{
				// Empty entries are removed, so blank lines are dropped and CRLF and LF files read
				// alike.
				string[] lines = _stringContent.Split(new char[]{'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
				Boolean orderByPriority = false;
				int priority = 0;
				int? nPrioriority = null;
				for (int i = 0; i < lines.Length; i++)
				{
					// The integer after #--> becomes the priority, and the first non-zero value
					// turns ordering on for the rest of the file; if no integer can be read, the
					// priority is unchanged.
					if (lines[i].StartsWith("#-->"))
					{
						nPrioriority = StringUtilities.getIntValue(lines[i], 4, lines[i].Length - 4);
						if (nPrioriority != null)
						{
							priority = nPrioriority.Value;
							if (priority != 0)
							{
								orderByPriority = true;
							}
						}
					}
					// Each line, marker lines included, is inserted before the first stored line
					// of higher priority, so equal priorities keep file order. For example, a,
					// #-->5, b, #--, c becomes a, c, #-->5, b, #--. The #-- line resets the
					// priority to 0 after itself, so c moves ahead of the priority-5 block.
					int position = lines.Length;
					if (orderByPriority)
					{
						for (int j = 0; j < _linesPriority.Count; j++)
						{
							if (priority < _linesPriority[j])
							{
								position = j;
                                break;
							}
						}
					}


					if (position >= _lines.Count)
					{
						_lines.Add(lines[i]);
						_linesPriority.Add(priority);
					}
					else
					{
						_lines.Insert(position, lines[i]);
						_linesPriority.Insert(position, priority);
					}



					// A #-- line that is not a #--> marker keeps the current priority itself;
					// later lines fall back to 0.
					if (!lines[i].StartsWith("#-->") && lines[i].StartsWith("#--"))
					{
                        priority = 0;
					}
				}
			}
		}

		public override byte[] getContent()
		{
			// Returns empty bytes for no lines or whitespace-only text. Otherwise the lines are
			// joined and terminated with CRLF, so the original endings and blank lines are not
			// kept.
			if (_lines == null || _lines.Count == 0)
			{
				return new byte[]{};
			}
			string ret = string.Join("\r\n", _lines.ToArray());
			if (!ret.EndsWith("\r\n"))
			{
				ret += "\r\n";
			}
			if (ret.Trim() == string.Empty)
			{
				return new byte[]{};
			}
			return UTF8Encoding.UTF8.GetBytes(ret);

		}

		public List<KeyValuePair<string, ConfigFile>> getUsedFiles()
		{
			return _usedFiles;
		}

		/// <summary>
		/// Same linking as the INI version, but it matches whole lines that contain a slash.
		/// </summary>
		public override void updateUsedFiles(List<ConfigFile> files)
		{
			_usedFiles.Clear();
			foreach (String line in _lines)
			{
				if (line.Contains("/"))
				{
					foreach (ConfigFile cf in files)
					{
						if (line.ToLowerInvariant().Contains(cf.getPath().ToLowerInvariant()))
						{
							_usedFiles.Add(new KeyValuePair<string, ConfigFile>(line, cf));
							if (!cf.getUsedByFiles().Contains(this))
							{
								cf.getUsedByFiles().Add(this);
							}
						}
					}
				}
			}
		}

		public override List<object> getMatchParts()
		{
			List<object> ret = new List<object>();
			foreach (String line in getLines())
			{
				ret.Add(line);
			}
			return ret;
		}

	}

	public class ConfigProcessFile: ConfigIniFile
	{
		public ConfigProcessFile(string path, byte[] content):base(path, content)
		{
		}

		/// <summary>
		/// Adopts the other file's raw bytes and its parser object itself, so edits through either
		/// wrapper show in both. The base call with null content leaves the decoded text null.
		/// </summary>
		public ConfigProcessFile(ConfigIniFile iniFile):base(iniFile.getPath(), null)
		{
			_content = iniFile.getOriginalContent();
			_parser = iniFile.getParser();
        }

        /// <summary>
        /// Takes the integer from the value key of every section whose name starts with in, in
        /// section order, and skips sections whose value does not read as an integer. This prefix
        /// test is looser than the one in getConfigFile, so a section named info counts too.
        /// </summary>
        public int[] getInputs()
        {
            if (_parser != null)
            {
                List<Int32> result = new List<int>();
                foreach (IniSection section in _parser.Sections.Values)
                {
                    if (section.Name.StartsWith("in"))
                    {
                        int? i = StringUtilities.getIntValue(section.Keys["value"].Value);
                        if (i != null)
                        {
                            result.Add(i.Value);
                        }
                    }
                }

                return result.ToArray();
            }

            return new int[] { };
        }
        public int[] getOutputs()
        {
            if (_parser != null)
            {
                List<Int32> result = new List<int>();
                foreach (IniSection section in _parser.Sections.Values)
                {
                    if (section.Name.StartsWith("out"))
                    {
                        int? i = StringUtilities.getIntValue(section.Keys["dataid"].Value);
                        if (i != null)
                        {
                            result.Add(i.Value);
                        }
                    }
                }

                return result.ToArray();
            }

            return new int[] { };
        }
    }

	public class ConfigCronFile: ConfigShellFile
	{
		protected CronParser _parser;

		public ConfigCronFile(string path, byte[] content):base(path, content)
		{
			if (_stringContent != null)
			{
				_parser = CronParser.ReadCronFileFromString(_stringContent);
			}
		}

		public CronParser getParser()
		{
			return _parser;
		}
		
		public override void setContent(byte[] value)
		{
			base.setContent(value);
			if (_content != null)
			{
				_parser = CronParser.ReadCronFileFromString(_stringContent);
			}
			else
			{
				// Null content gives an empty parser rather than null.
				_parser = new CronParser();
			}
		}
	}

}
