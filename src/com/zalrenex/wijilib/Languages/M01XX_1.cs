/*
 * Adapts the shared old-language base to one device model. After the base fills them, it replaces
 * selected file-name, message and command entries. It also parses measurement replies and
 * configuration and diagnostic lines, and supplies a directory interpreter for its listings. Each
 * init override calls the base first, so its own assignments land last. The nested interpreter
 * reads directory lines by fixed character offsets. To decide whether a file is a data file, it
 * calls back into the owning language's isCorrectDataFile with the unfiltered Everything
 * selection.
 */
using com.zalrenex;
using System;
using System.Collections.Generic;

namespace com.zalrenex.wijilib.Languages
{
    public class M01XX_1 : BaseOldLanguage, ILanguage
    {
        public M01XX_1()
        {
            // The interpreter keeps a reference to this instance so isDataFile can consult this
            // language's data-file rules.
            _directoryInterpreter = new DirectoryInterpreter_M01XX_V1(this);
        }

        public override bool limitYModemTo128()
        {
            return true;
        }

        protected override void initFileNames()
        {
            // Base first, so the indexed assignments below overwrite slots the base has already
            // set.
            base.initFileNames();
            dataFilesTypes[0] = "$L";
            dataFilesTypes[1] = "$B";
            dataTypes[0] = DataTypes.LEVEL.ToString();
            dataTypes[2] = DataTypes.LEVEL.ToString();
            dataTypes[3] = DataTypes.TEMP.ToString();
            dataTypes[7] = DataTypes.OVER.ToString();
            fileNames[0] = "Mesures";
            fileNames[1] = "DiagGénéral";
            fileNames[2] = null;
        }

        protected override void initMessages()
        {
            base.initMessages();
            messages[0] = null;
            messages[1] = null;
        }

        protected override void initCommands()
        {
            base.initCommands();
            // One string carrying two mread requests, each ended by CR LF; the nulls that follow
            // clear command slots the base filled.
            commands[79] = "mread 0,900,266 \r\nmread 0,900,267\r\n";
            commands[22] = null;
            commands[23] = null;
            commands[24] = null;
            commands[51] = null;
            commands[83] = null;
            commands[84] = null;
            commands[85] = null;
        }

        /// <summary>
        /// Collects the first two values parsed from lines that contain "-&gt;". It parses after
        /// the first '=', or from the start of the line when there is none. For example, "a -&gt;
        /// x=12.5\r\nb -&gt; y=3" gives [12.5, 3]. Fewer than two parsed values returns an empty
        /// array, so a partial reply yields nothing.
        /// </summary>
        public override double[] interpretMeasure(string lines)
        {
            var values = new double[2];
            int valueCount = 0;
            // Splitting on both CR and LF leaves empty entries between the two characters, which
            // the Length check skips.
            string[] lineList = lines.Split(new[] { '\r', '\n' });
            foreach (string line in lineList)
            {
                if (line.Length > 0 && line.Contains("->"))
                {
                    int start = line.IndexOf('=');
                    if (start < 0)
                        start = 0;
                    else
                        start++;
                    var value = Utilities.getDecimalValue(line, start, line.Length);
                    // A line whose value does not parse is passed over without using a slot.
                    if (value.HasValue)
                    {
                        values[valueCount++] = (double)value.Value;
                    }
                    // Returns as soon as both slots are filled, so later lines are never read.
                    if (valueCount >= values.Length)
                        return values;
                }
            }
            return new double[0];
        }

        #region Diag / Config

        /// <summary>
        /// Power is checked before the base, so this class's handling of that key replaces the
        /// base's. Version and Mode are reached only when the base leaves the key unhandled. Keys
        /// match by case-insensitive prefix, and returning false reports the key as unhandled.
        /// </summary>
        protected override bool TreatConfigLine(List<KeyValuePair<string, object>> config, string key, string value, string command)
        {
            if (key.IndexOf("Power", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The parsed integer goes through BaseRFState.getPowerAsInt before it is stored.
                config.Add(new KeyValuePair<string, object>("Power", BaseRFState.getPowerAsInt(Utilities.getIntValue(value).Value)));
            }
            else if (base.TreatConfigLine(config, key, value, command))
                return true;
            else if (key.IndexOf("Version", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // The parsed hex value is split into bit fields: bits 20–31 give the major version
                // and bits 12–19 the minor. For example, 0x01203000 gives major 0x012 = 18 and
                // minor 0x03 = 3.
                var version = StringUtilities.parseHexValue(value);
                if (version.HasValue)
                {
                    config.Add(new KeyValuePair<string, object>("VersionMajor", (version.Value & 0xFFF00000L) >> 20));
                    config.Add(new KeyValuePair<string, object>("VersionMinor", (version.Value & 0xFF000L) >> 12));
                }
                else
                {
                    // Both keys are still added, with null, when the value is not hex, so readers
                    // find them either way.
                    config.Add(new KeyValuePair<string, object>("VersionMajor", null));
                    config.Add(new KeyValuePair<string, object>("VersionMinor", null));
                }
            }
            else if (key.IndexOf("Mode", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Case-sensitive substring test: "ON" anywhere in the value gives true, while "on"
                // gives false.
                config.Add(new KeyValuePair<string, object>("ModeEnabled", value.IndexOf("ON", StringComparison.Ordinal) >= 0));
            }
            else
            {
                return false;
            }
            return true;
        }

        public override int interpretConfigLineCount()
        {
            return 6;
        }

        /// <summary>
        /// The base gets the first chance, so a key it recognizes never reaches the checks below.
        /// Each remaining key is matched by case-insensitive prefix in the order written, and is
        /// stored under the first name it begins with. For example, "Retry count" is stored as
        /// Retries.
        /// </summary>
        protected override bool TreatDiagLine(List<KeyValuePair<string, object>> diags, string key, string value, string command)
        {
            if (base.TreatDiagLine(diags, key, value, command))
                return true;
            else if (key.IndexOf("LastCount", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(diags, "LastFrame_Count", value);
            }
            else if (key.IndexOf("SYNC LOSS", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(diags, "Syncloss", value);
            }
            else if (key.IndexOf("Nb Frame Discarded", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(diags, "FramesDiscarded", value);
            }
            else if (key.IndexOf("Checksum Err", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(diags, "ChecksumErr", value);
            }
            else if (key.IndexOf("Bit Err", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(diags, "BitErr", value);
            }
            else if (key.IndexOf("Frame Received", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(diags, "FramesReceived", value);
            }
            else if (key.IndexOf("Frame Sent", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(diags, "FramesSent", value);
            }
            else if (key.IndexOf("Retry", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(diags, "Retries", value);
            }
            else if (key.IndexOf("Bit Changed", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // These two counters are stored as whatever getLongValue returns, rather than
                // going through AddIntValue.
                diags.Add(new KeyValuePair<string, object>("Bit Changed", Utilities.getLongValue(value)));
            }
            else if (key.IndexOf("Data Err Sent", StringComparison.OrdinalIgnoreCase) == 0)
            {
                diags.Add(new KeyValuePair<string, object>("Data_Err_Sent", Utilities.getLongValue(value)));
            }
            else if (key.IndexOf("Master Id", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(diags, "MasterId", value);
            }
            else if (key.IndexOf("Slave_Id", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(diags, "SlaveId", value);
            }
            else
            {
                return false;
            }
            return true;
        }

        public override int interpretDiagLineCount()
        {
            return 8;
        }

        #endregion

        public override IDirectoryInterpreter getDirectoryInterpreter()
        {
            return _directoryInterpreter;
        }

        public class DirectoryInterpreter_M01XX_V1 : IDirectoryInterpreter
        {
            private ILanguage _language;

            public DirectoryInterpreter_M01XX_V1(ILanguage language)
            {
                _language = language;
            }

            /// <summary>
            /// Recognizes a listing line by fixed offsets from begin. The line needs at least 32
            /// characters, with '-' at 15 and 18 and ':' at 24 and 27, which are the separators of
            /// the date and time read by getDate.
            /// </summary>
            public bool isFileLine(bool shortDir, DirStruct dir, int begin, int end)
            {
                int len = end - begin;
                if (len >= 32 && dir.dirLine[begin + 15] == '-' && dir.dirLine[begin + 18] == '-' && dir.dirLine[begin + 24] == ':' && dir.dirLine[begin + 27] == ':')
                    return true;
                else
                    return false;
            }

            public bool isDir(bool shortDir, DirStruct dir, int begin, int end)
            {
                // A directory line is a file line with 'd' at offset 1.
                return isFileLine(shortDir, dir, begin, end) && dir.dirLine[begin + 1] == 'd';
            }

            /// <summary>
            /// Size is read from the 8 characters at offset 2. The result is -1 for a line that is
            /// not a file line or a size that does not parse.
            /// </summary>
            public int getSize(bool shortDir, DirStruct dir, int begin, int end)
            {
                if (!isFileLine(shortDir, dir, begin, end))
                    return -1;
                var size = Utilities.getIntValue(dir.dirLine, begin + 2, 8);
                if (!size.HasValue)
                    return -1;
                return size.GetValueOrDefault();
            }

            /// <summary>
            /// Fields by offset from begin: year 11–14, month 16–17, day 19–20, hour 22–23, minutes
            /// 25–26, seconds 28–29. DateTime.MinValue is returned for a non-file line or when any
            /// field does not parse.
            /// </summary>
            public DateTime getDate(bool shortDir, DirStruct dir, int begin, int end)
            {
                if (!isFileLine(shortDir, dir, begin, end))
                    return DateTime.MinValue;
                var yearo = Utilities.getIntValue(dir.dirLine, begin + 11, 4);
                var montho = Utilities.getIntValue(dir.dirLine, begin + 16, 2);
                var dayo = Utilities.getIntValue(dir.dirLine, begin + 19, 2);
                var houro = Utilities.getIntValue(dir.dirLine, begin + 22, 2);
                var minutesO = Utilities.getIntValue(dir.dirLine, begin + 25, 2);
                var secondsO = Utilities.getIntValue(dir.dirLine, begin + 28, 2);
                if (yearo.HasValue && montho.HasValue && dayo.HasValue && houro.HasValue && minutesO.HasValue && secondsO.HasValue)
                    return new DateTime(yearo.Value, montho.Value, dayo.Value, houro.Value, minutesO.Value, secondsO.Value);
                return DateTime.MinValue;
            }

            public string getName(bool shortDir, DirStruct dir, int begin, int end)
            {
                if (!isFileLine(shortDir, dir, begin, end))
                    return null;
                // The name runs from offset 31 to end.
                return dir.dirLine.Substring(begin + 31, end - begin - 31);
            }

            public bool hasFileSystem()
            {
                return true;
            }

            public bool hasDirectories()
            {
                return false;
            }

            /// <summary>
            /// A data file is any non-directory file line whose name the owning language accepts
            /// under the Everything selection or, failing that, whose name starts with "M0". With a
            /// null language, only the "M0" prefix test applies.
            /// </summary>
            public bool isDataFile(DirStruct dir, int begin, int end, string sensorName)
            {
                if (isDir(dir.isShortDir, dir, begin, end))
                    return false;
                // getName returns null for a line that isn't a file line, and such a line is not
                // a data file.
                string name = getName(dir.isShortDir, dir, begin, end);
                if (name == null)
                    return false;
                if (_language != null && _language.isCorrectDataFile(sensorName, name, FilesTypeInfos.Everything))
                {
                    return true;
                }
                if (name.StartsWith("M0"))
                    return true;
                return false;
            }
        }
    }
}
