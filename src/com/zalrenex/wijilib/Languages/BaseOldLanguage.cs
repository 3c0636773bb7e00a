/*
 * Device language profiles that fill the inherited messages, errorMessages, commands, dataTypes,
 * dataFilesTypes and fileNames tables by index, and that parse device replies into lists of
 * key/value pairs. The M01XX and T3020 classes form chains such as M01XX_2 → M01XX_2_2 → M01XX_3 →
 * T3020. In these chains each init override first calls its base and then overwrites or nulls
 * chosen slots, so the most derived assignment wins. Reply parsing follows the same pattern:
 * TreatDiagLine and TreatConfigLine mostly offer a key to the base first, then try their own
 * matches, and return false when nothing matched. Constructors install a directory interpreter,
 * and M01XX_1A uses a nested one that reads names and sizes out of raw directory listing lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex;
using Newtonsoft.Json;

namespace com.zalrenex.wijilib.Languages
{
    ////
    //Base Language 
    ////

    public class BaseOldLanguage : BaseLanguage
    {
        /// <summary>
        /// Fills message slots 0–7 and error slots 0–5 without calling the base version. Slots 0
        /// and 1 share one text, as do slots 5 and 6, and slot 2 is set to null.
        /// </summary>
        protected override void initMessages()
        {
            messages[0] = Res.w_langage_err_message_1;
            messages[1] = Res.w_langage_err_message_1;
            messages[2] = null;
            messages[3] = Res.w_langage_err_message_4;
            messages[4] = Res.w_langage_err_message_5;
            messages[5] = Res.w_langage_err_message_6;
            messages[6] = Res.w_langage_err_message_6;
            messages[7] = Res.w_langage_err_message_7;
            errorMessages[0] = Res.w_langage_err_dirline_size_inconsistent;
            errorMessages[1] = Res.w_langage_err_diag_config_fail_1;
            errorMessages[2] = Res.w_langage_err_diag_config_fail_2;
            errorMessages[3] = Res.w_langage_err_measurement_read_fail;
            errorMessages[4] = Res.w_warn_cant_get_object_from_dir;
            errorMessages[5] = Res.w_err_data_not_found;
        }
        /// <summary>
        /// Sets commands by index without calling the base. Indices not listed here, such as 7,
        /// 12–14 and 17–21, are not written by this method, and the explicit nulls overwrite
        /// whatever those slots held.
        /// </summary>
        protected override void initCommands()
        {
            commands[0] = "117";
            commands[1] = null;
            commands[2] = null;
            commands[3] = null;
            commands[4] = null;
            commands[5] = null;
            commands[6] = null;

            commands[8] = "116";
            commands[9] = "116";
            commands[10] = "116";

            // Slot 11 holds an empty string, which is a different value from the null slots.
            commands[11] = "";
            commands[15] = "0";
            commands[16] = "0";
            commands[22] = "0";
            commands[23] = "0";
            commands[24] = "0";
            // 27.ToString() stores the text "27", the same string form as the literal entries.
            commands[25] = 27.ToString();
            commands[26] = "0";
            commands[27] = "0";
            commands[28] = "0";
            commands[30] = "0";
            commands[31] = null;
            commands[35] = "0";
            commands[36] = "0";
            commands[39] = "0";
            commands[42] = "0";
            commands[43] = "0";
            commands[44] = "0";
            commands[46] = "0";
            commands[47] = null;

            commands[51] = "0";
            commands[52] = null;
            commands[55] = "0";

            commands[57] = "0";
            commands[58] = "0";
            commands[59] = "155";
            commands[60] = "0";
            commands[61] = "160";
            commands[62] = "0";
            commands[63] = null;
            commands[64] = "0";
            commands[65] = "0";
            commands[66] = "0";
            commands[67] = "0";

            commands[68] = "0";
            commands[69] = null;
            commands[70] = null;
            commands[71] = null;
            commands[72] = null;
            commands[73] = "0";
            commands[74] = "0";
            commands[75] = "0";
            commands[76] = "0";
            commands[79] = null;
            commands[80] = "0";

            commands[82] = "0";
            commands[83] = "0";
            commands[84] = "0";
            commands[85] = "0";
            commands[95] = "0";
            commands[96] = null;
            commands[98] = null;
            commands[100] = null;
            commands[101] = null;


            commands[109] = "0";
            commands[110] = "10";
            commands[111] = "0";
        }

        public override bool canUseWildCard() { return false; }

    }


    ////
    //BaseNewLanguage
    ////

    public class BaseNewLanguage : BaseLanguage
    {
        /// <summary>
        /// Both overrides are empty and do not call the base versions, so this class writes nothing
        /// into messages or commands.
        /// </summary>
        protected override void initMessages()
        {
        }
        protected override void initCommands()
        {
        }
    }

    ////
    //M01XX_3
    ////
    public class M01XX_3 : M01XX_2_2, ILanguage
    {
        public M01XX_3() : base()
        {
            // The M01XX_2 constructor has already assigned an interpreter. This assignment runs
            // afterwards and replaces it with a fresh DirectoryInterpreter bound to this instance.
            _directoryInterpreter = new DirectoryInterpreter(this);
        }

        protected override void initFileNames()
        {
            // Base first: M01XX_2 has already filled these tables. The lines below overwrite slots
            // 3 and 7, which held the M01XX name, and add slot 31 and dataFilesTypes[1].
            base.initFileNames();
            dataTypes[0] = Res.w_mb2000_name;
            dataTypes[2] = Res.w_mb2000_name;
            dataTypes[31] = Res.w_mb01XX_name;
            dataTypes[3] = Res.w_mb3040;
            dataTypes[7] = Res.w_mb3040;

            dataFilesTypes[0] = Res.w_mb2000_data_file;
            dataFilesTypes[1] = Res.w_mb2000_old_data_file;
            fileNames[0] = Res.w_mb2000_data_file;
            fileNames[1] = Res.w_mb01XX_data_file;
            fileNames[2] = null;
        }
        protected override void initMessages()
        {
            base.initMessages();
        }
        protected override void initCommands()
        {
            // Runs the M01XX_2 command table first, and the assignments below then replace single
            // slots. For example, slot 79 changes from "6h02" to "1240" and slot 110 is nulled.
            base.initCommands();
            commands[16] = "120a";
            commands[44] = "!GC0";
            commands[17] = "121";
            commands[18] = "0xzc";
            commands[48] = "1220";

            commands[31] = null; // not managed
            commands[63] = null; // not managed
            commands[64] = "12d0";
            commands[65] = null; // not managed
            commands[66] = "12dd";
            commands[67] = null; // not managed
            commands[68] = "1510";

            commands[79] = "1240";
            commands[110] = null;
        }

        ////
        // timeOut
        ////

        public override int specialTimeOut(Commands command, int normalTimeout, params Object[] args)
        {
            // Only sending a file and hard formatting get a timeout of 0. Every other command
            // keeps the base computation with normalTimeout and args.
            switch (command)
            {
                case Commands.File_SendFile:
                case Commands.File_FormatHard:
                    return 0;
            }
            return base.specialTimeOut(command, normalTimeout, args);
        }

        public override int interpretConfigLineCount() { return 6; }

        protected override bool TreatDiagLine(List<KeyValuePair<string, Object>> l, string key, String value, String command)
        {
            // Keys that the M01XX_2 chain recognises are consumed there first, and the empty block
            // falls through to return true. Keys match by case-insensitive prefix, so the VBAT
            // variant is tested before the plain voltage key, and a key starting with both strings
            // lands in the VBAT branch. The stabilisation entry needs a key exactly two characters
            // long. Every flag is true when the value contains the yes text under ordinal,
            // case-sensitive comparison.
            if (base.TreatDiagLine(l, key, value, command)) {
            }
            else if (key.IndexOf(Res.w_mb3040_freq, StringComparison.OrdinalIgnoreCase) == 0) AddDecimalValue(l, Res.w_mb3040_freq, value);
            else if (key.IndexOf(Res.w_mb3040_Wtime, StringComparison.OrdinalIgnoreCase) == 0) AddDecimalValue(l, Res.w_mb3040_Wtime, value);
            else if (key.IndexOf(Res.w_mb3040_voltageVBAT, StringComparison.OrdinalIgnoreCase) == 0) AddTwoIntValue(l, '/', Res.w_mb3040_actualVBAT, Res.w_mb3040_minVBAT, value);
            else if (key.IndexOf(Res.w_mb3040_voltage, StringComparison.OrdinalIgnoreCase) == 0) AddTwoIntValue(l, '/', Res.w_mb3040_actualVoltage, Res.w_mb3040_minVoltage, value);
            else if (key.IndexOf(Res.w_mb01XX_voltageLowV, StringComparison.OrdinalIgnoreCase) == 0) AddTwoIntValue(l, '/', Res.w_mb01XX_actualLowVoltage, Res.w_mb01XX_min1LowVoltage, value);
            else if (key.IndexOf(Res.w_stabTimeFrequency, StringComparison.OrdinalIgnoreCase) == 0 && key.Length == 2) l.Add(new KeyValuePair<string, Object>(Res.w_stabTimeFrequency, (value.IndexOf(Res.w_yes, StringComparison.Ordinal) >= 0)));
            else
                return false;
            // Reached only when a branch handled the key; unrecognised keys return false from the
            // final else.
            return true;
        }

        public override int interpretDiagLineCount() { return 8; }
    }

    ////
    //T3020
    ////
    public class T3020 : M01XX_3, ILanguage
    {
        // Keys of the "(ShowCurrentSetup)" reply.
        private const string EX_LAST_DATA_VERSION = "LastDataVersion";
        /// <summary>
        /// Used only to match reply keys: the stored entry uses
        /// Res.w_mb1020_2030_isSetupCorrection, whereas LastDataVersion is stored under its own
        /// constant.
        /// </summary>
        private const string EX_SETUP_CORECTION = "SetupCorrection";

        public T3020() : base()
        {
            // Replaces the interpreter installed by the M01XX_2 and M01XX_3 constructors with a
            // new one bound to this instance.
            _directoryInterpreter = new DirectoryInterpreter(this);
        }

        protected override void initFileNames()
        {
            // After the M01XX_3 tables are built, slots 2 and 7 are cleared, and slot 1 is set to
            // the experimental data file text.
            base.initFileNames();
            dataTypes[0] = Res.w_mb1020_2030_name;
            dataTypes[2] = null;
            dataTypes[7] = null;
            dataTypes[3] = Res.w_mb1020_2030_name;
            dataTypes[1] = Res.w_mb1020_experimental_data_file;
        }

        protected override void initMessages()
        {
            base.initMessages();
        }

        protected override void initCommands()
        {
            // Inherits the full M01XX_3 table. Slots 31 (nulled there) and 79 ("1240" there)
            // become "0", and slots 33 and 37 get their own values.
            base.initCommands();
            commands[31] = "0";
            commands[79] = "0";
            commands[33] = "0uic";
            commands[37] = "88f9";
        }

        /// <summary>
        /// Reports one config line instead of the six inherited from M01XX_3.
        /// </summary>
        public override int interpretConfigLineCount() { return 1; }

        protected override bool TreatDiagLine(List<KeyValuePair<string, Object>> l, string key, String value, String command)
        {
            // The data count and sensor type keys are swallowed before the base sees them: both
            // return true without adding anything to l. Other keys go to the M01XX_3 chain next
            // and then to the local prefix checks, where the stabilisation flags also need exact
            // key lengths of 2 and 8.
            if (key.IndexOf(Res.w_mb1020_2030_dataCount, StringComparison.OrdinalIgnoreCase) == 0) return true;
            else if (key.IndexOf(Res.w_mb1020_2030_sensorType, StringComparison.OrdinalIgnoreCase) == 0) {}
            else if (base.TreatDiagLine(l, key, value, command)) {}
            else if (key.IndexOf(Res.w_mb1020_2030_voltageVBAT, StringComparison.OrdinalIgnoreCase) == 0) AddTwoIntValue(l, '/', Res.w_mb01XX_actualVBAT, Res.w_mb1020_2030_minVBAT, value);
            else if (key.IndexOf(Res.w_mb01XX_voltage, StringComparison.OrdinalIgnoreCase) == 0) AddTwoIntValue(l, '/', Res.w_mb01XX_actualVoltage, Res.w_mb01XX_minVoltage, value);
            else if (key.IndexOf(Res.w_mb1020_2030_isPressureRecChecking, StringComparison.OrdinalIgnoreCase) == 0) l.Add(new KeyValuePair<string, Object>(Res.w_mb1020_2030_isPressureRecChecking, value.IndexOf(Res.w_yes, StringComparison.Ordinal) >= 0));
            else if (key.IndexOf(Res.w_mb1020_2030_isOverPressureChecking, StringComparison.OrdinalIgnoreCase) == 0) l.Add(new KeyValuePair<string, Object>(Res.w_mb1020_2030_isOverPressureChecking, value.IndexOf(Res.w_yes, StringComparison.Ordinal) >= 0));
            else if (key.IndexOf(Res.w_stabTimeFrequency, StringComparison.OrdinalIgnoreCase) == 0 && key.Length == 2) l.Add(new KeyValuePair<string, Object>(Res.w_stabTimeFrequency, value.IndexOf(Res.w_yes, StringComparison.Ordinal) >= 0));
            else if (key.IndexOf(Res.w_stabTimeWTime, StringComparison.OrdinalIgnoreCase) == 0 && key.Length == 8) l.Add(new KeyValuePair<string, Object>(Res.w_stabTimeWTime, value.IndexOf(Res.w_yes, StringComparison.Ordinal) >= 0));
            else if (key.IndexOf(Res.w_oscillator, StringComparison.OrdinalIgnoreCase) == 0) l.Add(new KeyValuePair<string, Object>(Res.w_oscillator, value.IndexOf(Res.w_yes, StringComparison.Ordinal) >= 0));
            else
                return false;
            return true;
        }
        protected override bool TreatConfigLine(List<KeyValuePair<string, Object>> l, string key, String value, String command)
        {
            // A key the base handles wins. Otherwise keys here must equal the names exactly,
            // ignoring case, rather than match by prefix. Each accepted key yields a bool that is
            // true when the value contains the yes text.
            if (base.TreatConfigLine(l, key, value, command))
            { return true; }

            int i = command.IndexOf("(ShowCurrentSetup)");
            // IndexOf gives -1 when the marker is absent and 0 when the command starts with it.
            // Both fail the i > 0 test, so only a marker found after the first character lets
            // these keys through.
            if (i > 0)
            {
                if (String.Equals(key, EX_LAST_DATA_VERSION, StringComparison.OrdinalIgnoreCase))
                    l.Add(new KeyValuePair<string, Object> (EX_LAST_DATA_VERSION, value.IndexOf(Res.w_yes, StringComparison.Ordinal) >= 0));
                else if (String.Equals(key, EX_SETUP_CORECTION, StringComparison.OrdinalIgnoreCase))
                    l.Add(new KeyValuePair<string, Object>(Res.w_mb1020_2030_isSetupCorrection, value.IndexOf(Res.w_yes, StringComparison.Ordinal) >= 0));
                else if (String.Equals(key, Res.w_mb1020_2030_isFastDataMode, StringComparison.OrdinalIgnoreCase))
                    l.Add(new KeyValuePair<string, Object>(Res.w_mb1020_2030_isFastDataMode, value.IndexOf(Res.w_yes, StringComparison.Ordinal) >= 0));
                else
                    return false;
                return true;
            }
            // Without the marker, every key the base did not take stays unhandled.
            return false;
        }
        /// <summary>
        /// Ten diag lines, two more than M01XX_3 reports.
        /// </summary>
        public override int interpretDiagLineCount() { return 10; }
    }
     
    ////
    //M01XX_1A
    ////
    public class M01XX_1A : M01XX_1, ILanguage
    {
        public M01XX_1A() : base()
        {
            // Uses the nested interpreter below for listings and passes this profile so that
            // isDataFile can call isCorrectDataFile.
            _directoryInterpreter = new DirectoryInterpreter_M01XX_V1A(this);
        }

        protected override void initFileNames()
        {
            // After the base tables are built, the second data file type and the third file name
            // are cleared.
            base.initFileNames();
            dataFilesTypes[1] = null;
            fileNames[2] = null;
        }

        protected override void initMessages()
        {
            base.initMessages();
            // Clears message 7 after the base has set it.
            messages[7] = null;
        }

        protected override void initCommands()
        {
            // Starts from the base table, clears slots 8, 9, 11 and 61, and gives slots 27 and 95
            // their own values.
            base.initCommands();
            commands[8] = null;
            commands[9] = null;
            commands[11] = null;
            commands[27] = "a1a2";
            commands[61] = null;
            commands[95] = "12a0";
        }

        public override int interpretConfigLineCount() { return 6; }

        public override int interpretDiagLineCount() { return 8; }

        //
        //DirectoryInterpreter
        //
        public class DirectoryInterpreter_M01XX_V1A : IDirectoryInterpreter
        {
            /// <summary>
            /// Profile queried by isDataFile. When it is null, only the experimental file prefix
            /// test applies.
            /// </summary>
            private ILanguage _language;
            public DirectoryInterpreter_M01XX_V1A(ILanguage language)
            {
                _language = language;
            }
            /// <summary>
            /// A segment counts as a file entry only when end - begin is at least 16, the character
            /// at begin is a space, and a ':' occurs in the segment. Since begin holds a space, any
            /// ':' found lies past begin, so the &gt; begin test just rejects the -1 no-match
            /// result.
            /// </summary>
            public Boolean isFileLine(Boolean shortDir, DirStruct dir, int begin, int end)
            {
                if (end - begin < 16) return false;
                return dir.dirLine[begin] == ' ' && getSeparatorIndice(dir.dirLine, begin, end) > begin;
            }
            public int getSeparatorIndice(String line, int begin, int end)
            {
                // Forward scan for the first ':' that includes end and also stops at the string
                // length; returns -1 when none is found.
                for (int i = begin; i < line.Length && i <= end; i++)
                {
                    if (line[i] == ':') return i;
                }
                return -1;
            }
            public int getSizeSeparatorIndice(String line, int begin, int end)
            {
                // Scans backwards from end, so it finds the last '-' in the segment. This loop has
                // no length bound, so end must be a valid index into line.
                for (int i = end; i >= begin; i--)
                {
                    if (line[i] == '-') return i;
                }
                return -1;
            }
            public Boolean isDir(Boolean shortDir, DirStruct dir, int begin, int end)
            {
                // No entry is treated as a directory in this format.
                return false;
            }
            public int getSize(Boolean shortDir, DirStruct dir, int begin, int end)
            {
                // Example: in a valid segment ending with "-2048", i is the index of that '-', and
                // the text from i + 1 is handed to Utilities.getIntValue. A segment that fails
                // isFileLine, has no '-' or yields no number gives -1.
                if (!isFileLine(shortDir, dir, begin, end)) return -1;
                int i = getSizeSeparatorIndice(dir.dirLine, begin, end);
                if (i < begin) return -1;
                int? v = Utilities.getIntValue(dir.dirLine, i + 1, 10);
                if (!v.HasValue) return -1;
                return v.Value;
            }
            public DateTime getDate(Boolean shortDir, DirStruct dir, int begin, int end)
            {
                // No date is parsed; every entry gets DateTime.MinValue.
                return DateTime.MinValue;
            }
            public String getName(Boolean shortDir, DirStruct dir, int begin, int end)
            {
                // Invalid segments give an empty name, not null.
                if (!isFileLine(shortDir, dir, begin, end)) return String.Empty;
                int i = getSeparatorIndice(dir.dirLine, begin, end);
                if (i < begin) return String.Empty;
                // The name starts after the leading space and stops one character before the ':'.
                // With begin 0 and ':' at 10, Substring(1, 8) takes indices 1–8 and drops index 9,
                // and the result is then trimmed and lowercased.
                return dir.dirLine.Substring(begin + 1, i - (begin + 2)).Trim().ToLower();
            }
            public Boolean hasFileSystem() { return false; }
            public virtual Boolean hasDirectories() { return false; }
            public Boolean isDataFile(DirStruct dir, int begin, int end, string sensorName)
            {
                // isDir always returns false here, so this check never rejects an entry. A name
                // passes if the profile accepts it under FilesTypeInfos.Everything, or if it
                // starts with the experimental data file text.
                if (isDir(dir.isShortDir, dir, begin, end)) return false;
                String name = getName(dir.isShortDir, dir, begin, end);
                if (_language != null && _language.isCorrectDataFile(sensorName, name, FilesTypeInfos.Everything)) return true;
                if (name.StartsWith(Res.w_mb1020_experimental_data_file)) return true;
                return false;
            }
        }
    }
    //
    //M01XX_2_2
    //
    public class M01XX_2_2 : M01XX_2
    {
        protected override void initMessages()
        {
            base.initMessages();
            // Replaces the M01XX data file text that M01XX_2 put in slot 7 with the 2000 data file
            // text; M01XX_3 and T3020 inherit this.
            messages[7] = Res.w_mb2000_data_file;
        }
    }

    ////
    //M01XX_2
    ////
    public class M01XX_2 : BaseLanguage, ILanguage
    {
        public M01XX_2() : base()
        {
            // The M01XX_3 and T3020 constructors run after this one and assign the same
            // interpreter type again.
            _directoryInterpreter = new DirectoryInterpreter(this);
        }
        public override bool limitYModemTo128()
        {
            return true;
        }
        protected override void initFileNames()
        {
            // Builds on the BaseLanguage tables. Data types 0 and 2 get the 2000 name and 3 and 7
            // the M01XX name, while the second data file type and the third file name are nulled.
            base.initFileNames();
            dataTypes[0] = Res.w_mb2000_name;
            dataTypes[2] = Res.w_mb2000_name;
            dataTypes[3] = Res.w_mb01XX_name;
            dataTypes[7] = Res.w_mb01XX_name;

            dataFilesTypes[0] = Res.w_mb2000_data_file;
            dataFilesTypes[1] = null;
            fileNames[0] = Res.w_mb2000_data_file;
            fileNames[1] = Res.w_mb01XX_data_file;
            fileNames[2] = null;

        }
        protected override void initMessages()
        {
            // After the base messages are set, slots 0 and 1 are cleared and slot 7 names the
            // M01XX data file; M01XX_2_2 overwrites slot 7 again.
            base.initMessages();
            messages[0] = null;
            messages[1] = null;
            messages[7] = Res.w_mb01XX_data_file;
        }
        protected override void initCommands()
        {
            // Commands 0 and 1 become "0" and many slots are nulled over the BaseLanguage table.
            // M01XX_3 and T3020 call this first and then overwrite chosen indices.
            base.initCommands();
            commands[0] = "0";
            commands[1] = "0";
            commands[2] = null;
            commands[3] = null;
            commands[4] = null;
            commands[5] = null;
            commands[6] = null;
            commands[22] = null;
            commands[23] = null;
            commands[24] = null;
            commands[25] = null;
            commands[51] = null;
            commands[52] = null;
            commands[73] = null;
            commands[83] = null;
            commands[84] = null;
            commands[85] = null;

            commands[79] = "6h02";
            commands[96] = null; // not managed
            commands[98] = null; // not managed
            commands[100] = null; // not managed
        }

        public override bool canUseWildCard() { return false; }

        public override double[] interpretMeasure(String lines)
        {
            // Returns either exactly two values or an empty array. Input is split on both '\r' and
            // '\n', so "\r\n" produces empty pieces, which the length check skips. Each "Result="
            // line adds one decimal read after its first '=', and the method returns once two
            // values are stored. For example, two such lines whose decimals parse fill slots 0 and
            // 1 and return at once. A line containing both markers takes the "Result=" branch
            // only.
            double[] ret = new double[2] { 0, 0 };
            int t = 0;
            String[] strs = lines.Split(new char[] {'\r', '\n'});
            foreach (String s in strs)
            {
                if (s.Length > 0 && s.Contains("Result="))
                {
                    int i = s.IndexOf('=');
                    if (i < 0) { i = 0; } else { i++; }
                    Decimal? d = Utilities.getDecimalValue(s, i, s.Length);
                    if (d!=null && d != null) ret[t++] = (double)d.Value;
                    if (t >= ret.Length) return ret;
                }
                else if (s.Contains("Absolute=") && t == 0)
                {
                    // The first value is read from the text before the "Absolute=" marker and the
                    // second from the text after that marker.
                    int n = s.IndexOf("Absolute=");
                    Decimal? d = Utilities.getDecimalValue(s, 0, n);
                    if (d!=null && d != null) ret[t++] = (double)d.Value;
                    d = Utilities.getDecimalValue(s, n + "Absolute=".Length, s.Length);
                    if (d != null && d != null) ret[t++] = (double)d.Value;
                    // Returns here when both halves parsed. With only one, t stays at 1, later
                    // "Absolute=" lines are ignored, and only a "Result=" line can supply the
                    // second value.
                    if (t == 2) return ret;
                }
            }
            // Fewer than two parsed values, including exactly one, end here with an empty array
            // rather than a partial result.
            return new double[0];
        }

        protected override bool TreatConfigLine(List<KeyValuePair<string, Object>> l, string key, String value, String command)
        {
            // A key the base handles wins. Otherwise the two service-mode keys match by
            // case-insensitive prefix and are stored as bools that are true when the value
            // contains the yes text.
            if (base.TreatConfigLine(l, key, value, command)) { }
            else if (key.IndexOf(Res.w_mb01XX_isServiceModeFrequency,StringComparison.OrdinalIgnoreCase) == 0)
                l.Add(new KeyValuePair<string, Object>(Res.w_mb01XX_isServiceModeFrequency, (value.IndexOf(Res.w_yes, StringComparison.Ordinal) >= 0)));
            else if (key.IndexOf(Res.w_mb01XX_isServiceModeWTime, StringComparison.OrdinalIgnoreCase) == 0)
                l.Add(new KeyValuePair<string, Object>(Res.w_mb01XX_isServiceModeWTime, (value.IndexOf(Res.w_yes, StringComparison.Ordinal) >= 0)));
            else return false;
            return true;
        }

        public override int interpretConfigLineCount() { return 6; }

        protected override bool TreatDiagLine(List<KeyValuePair<string, Object>> l, string key, String value, String command)
        {
            // Prefix tests run in the order written and the first match wins, so order decides
            // where a key that starts with several of these strings is stored. Two-part values are
            // split at '/' into entries such as actual and minimum voltage. Hardware and software
            // versions are stored as whatever Utilities.getLongValue returns, and the pressure
            // check is stored as an int, not a bool.
            if (base.TreatDiagLine(l, key, value, command)) { }
            else if (key.IndexOf(Res.w_mb01XX_frequency, StringComparison.OrdinalIgnoreCase) == 0) AddDecimalValue(l, Res.w_mb01XX_frequency, value);
            else if (key.IndexOf(Res.w_mb01XX_pressure, StringComparison.OrdinalIgnoreCase) == 0) AddTwoIntValue(l, '/', Res.w_mb01XX_pressure, Res.w_mb01XX_minPressure, value);
            else if (key.IndexOf(Res.w_mb01XX_voltage, StringComparison.OrdinalIgnoreCase) == 0) AddTwoIntValue(l, '/', Res.w_mb01XX_actualVoltage, Res.w_mb01XX_minVoltage, value);
            else if (key.IndexOf(Res.w_mb01XX_voltageVBAT, StringComparison.OrdinalIgnoreCase) == 0) AddTwoIntValue(l, '/', Res.w_mb01XX_actualVBAT, Res.w_mb01XX_minVBAT, value);
            else if (key.IndexOf(Res.w_mb01XX_temperature, StringComparison.OrdinalIgnoreCase) == 0) AddIntValue(l, Res.w_mb01XX_temperature, value);
            else if (key.IndexOf(Res.w_mb01XX_io, StringComparison.OrdinalIgnoreCase) == 0) AddIntValue(l, Res.w_mb01XX_io, value);
            else if (key.IndexOf(Res.w_mb01XX_hardware, StringComparison.OrdinalIgnoreCase) == 0) l.Add(new KeyValuePair<string, Object>(Res.w_mb01XX_hardware, Utilities.getLongValue(value)));
            else if (key.IndexOf(Res.w_mb01XX_software, StringComparison.OrdinalIgnoreCase) == 0) l.Add(new KeyValuePair<string, Object>(Res.w_mb01XX_software, Utilities.getLongValue(value)));
            else if (key.IndexOf(Res.w_mb01XX_battery, StringComparison.OrdinalIgnoreCase) == 0) AddDecimalValue(l, Res.w_mb01XX_battery, value);
            else if (key.IndexOf(Res.w_mb01XX_isRadioChipPresent, StringComparison.OrdinalIgnoreCase) == 0) l.Add(new KeyValuePair<string, Object>(Res.w_mb01XX_isRadioChipPresent, (value.IndexOf(Res.w_yes, StringComparison.Ordinal) >= 0)));
            else if (key.IndexOf(Res.w_mb01XX_isPressureChecking, StringComparison.OrdinalIgnoreCase) == 0) AddIntValue(l, Res.w_mb01XX_isPressureChecking, value);
            else if (key.IndexOf(Res.w_mb01XX_minPressure, StringComparison.OrdinalIgnoreCase) == 0) AddIntValue(l, Res.w_mb01XX_minPressure, value);
            else return false;
            return true;
        }

        public override int interpretDiagLineCount() { return 8; }
    }
}
