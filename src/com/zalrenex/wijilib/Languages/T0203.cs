/*
 * Configures one device language variant whose diagnostic output arrives as key/value lines and is
 * turned into labelled values. The constructor installs a nested directory interpreter that
 * reports directories. Each init override calls its base first, then overwrites single slots in
 * the inherited file-name, data-type, command and message tables; a null clears the slot.
 * TreatDiagLine is the main parsing path. It chooses a key set from the command text (DIAG, BUTTON
 * or anything else), matches the key by prefix, appends converted values to the caller's list and
 * hands unknown keys to the base parser. ExtractSfFromDataRate is used only for the DATA_RATES
 * key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using com.zalrenex.wijilib.objects;

namespace com.zalrenex.wijilib.Languages
{
    public class T0203 : BaseLanguage, ILanguage
    {
        public T0203()
        {
            // The nested interpreter below answers true to hasDirectories, and diagnostic log
            // files for this variant use the DIAG_ prefix.
            _directoryInterpreter = new DirectoryInterpreter_T0203(this);
            logFilesName = "DIAG_";
        }

        /// <summary>
        /// The index assignments come after the base call, so any value the base puts in these
        /// slots is replaced rather than the other way round.
        /// </summary>
        protected override void initFileNames()
        {
            base.initFileNames();
            dataFilesTypes[0] = "dal";
            dataTypes[2] = "图片文件";
            dataTypes[1] = "TYPE_1";
            dataTypes[3] = "MDT";
            dataTypes[7] = "WAV";
            dataTypes[6] = "EFS2";
            fileNames[0] = "COST_";
            fileNames[1] = "WIFI_";
            fileNames[2] = "WIFI_";
            dataFilesTypes[1] = "ps";
        }

        protected override void initCommands()
        {
            base.initCommands();
            commands[23] = null;
            commands[24] = null;
            commands[36] = null;
            commands[42] = null;
            commands[43] = null;
            commands[44] = "@Q";

            // Slot 34 holds an Android shell force-stop command for one package name in place of
            // the base entry.
            commands[34] = "AM force-stop com.eg.android.AlipayGphone";
            commands[57] = null;
            commands[58] = null;
            commands[59] = null;
            commands[60] = null;
            commands[61] = null;
            commands[62] = null;
            commands[63] = null;
            commands[64] = null;
            commands[65] = null;
            commands[66] = null;
            commands[67] = null;
            commands[68] = null;
            commands[69] = null;
            commands[70] = null;
            commands[71] = null;
            commands[72] = null;
            commands[73] = null;
            commands[74] = null;
            commands[75] = null;
            commands[76] = null;

            commands[83] = null;
            commands[84] = null;
            commands[85] = null;

            commands[95] = null;
            commands[96] = "CMD_96";
            commands[97] = "CMD_97";
            commands[98] = "CMD_98";
            commands[100] = "CMD_100";
            commands[101] = "CMD_101";
            commands[102] = "CMD_102";
            commands[103] = "CMD_103";
            commands[104] = "CMD_104";
            commands[105] = "CMD_105";
            commands[106] = "CMD_106";
            commands[107] = "CMD_107";

            commands[109] = null;
            commands[110] = null;
            commands[111] = null;

            commands[118] = "@C";
            commands[119] = null;
            commands[120] = null;
        }

        protected override void initMessages()
        {
            base.initMessages();
            messages[0] = null;
        }

        public override double[] interpretMeasure(string lines)
        {
            return null;//DIAG中暂不实现间隔测量
        }

        /// <summary>
        /// Get_ModemDiag always gets 60000, whatever normalTimeout and args hold. Every other
        /// command keeps the base rule.
        /// </summary>
        public override int specialTimeOut(Commands command, int normalTimeout, params Object[] args)
        {
            switch (command)
            {
                case Commands.Get_ModemDiag:
                    return 60000;
            }
            return base.specialTimeOut(command, normalTimeout, args);
        }

        /// <summary>
        /// Converts one diagnostic line into zero or more labelled entries appended to l, and
        /// returns true when the line counts as handled. A key matches when it starts with the
        /// given name in any case, so a key such as TaskStateExtra also lands in the TaskState
        /// branch. Inside each command group, the order of the checks decides which branch wins.
        /// </summary>
        protected override bool TreatDiagLine(List<KeyValuePair<String, object>> l, string key, string value, string command)
        {
            int i;
            if (command.Contains("DIAG"))
            {
                // Enum.GetNames lists names in value order, so casting the index j back to
                // TaskState assumes the enum values run 0, 1, 2 with no gaps. The first name that
                // the value starts with wins. If no name matches, nothing is added and the line
                // still counts as handled.
                if ((i = key.IndexOf(@"TaskState", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    string[] all = Enum.GetNames(typeof(TaskState));
                    for (int j = 0; j < all.Length; j++)
                    {
                        if (value.StartsWith(all[j], StringComparison.OrdinalIgnoreCase))
                        {
                            l.Add(new KeyValuePair<string, object>("任务状态", (TaskState)j));
                            break;
                        }
                    }
                }
                else if ((i = key.IndexOf(@"TaskPercentage", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    AddDecimalValue(l, "任务进度", value);
                }
                else if ((i = key.IndexOf(@"TaskStartTime", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    l.Add(new KeyValuePair<string, object>("开始时间", value));
                }
                else if ((i = key.IndexOf(@"TaskEndTime", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    l.Add(new KeyValuePair<string, object>("结束时间", value));
                }
                else if ((i = key.IndexOf(@"ProductId", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    l.Add(new KeyValuePair<string, object>("产品型号", value));
                }
                else if ((i = key.IndexOf(@"DIAG_KEY_1", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    l.Add(new KeyValuePair<string, object>("DIAG_NAME_1", value));
                }
                else if ((i = key.IndexOf(@"AppVer", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    // Within a DIAG command, AppVer is labelled as the GPS version when the
                    // command text also contains SW, and as the app version otherwise.
                    if (command.Contains("SW"))
                    {
                        l.Add(new KeyValuePair<string, object>("GPS版本号", value));
                    }
                    else
                    {
                        l.Add(new KeyValuePair<string, object>("APP版本号", value));
                    }
                }
                else if ((i = key.IndexOf(@"UID", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    l.Add(new KeyValuePair<string, object>("设备SN号", value));
                }
                // the modem diagnosis (GET DIAG MODEM) is read by the base
                else if (!base.TreatDiagLine(l, key, value, command))
                {
                    return false;
                }
            }
            else if (command.Contains("BUTTON"))
            {
                if ((i = key.IndexOf(@"TaskState", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    // In this branch TaskState is stored as an integer, not mapped to the enum as
                    // in the DIAG branch.
                    AddIntValue(l, "任务状态", value);
                }
                else if ((i = key.IndexOf(@"GPSCno", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    AddDecimalValue(l, "C/No", value);
                }
            }
            else
            {
                // Outside DIAG and BUTTON, the TaskState value may also carry progress in
                // parentheses. For example, Running(45) gives the matching state plus a decimal
                // read from the text after the opening parenthesis.
                if ((i = key.IndexOf(@"TaskState", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    string[] all = Enum.GetNames(typeof(TaskState));
                    for (int j = 0; j < all.Length; j++)
                    {
                        if (value.StartsWith(all[j], StringComparison.OrdinalIgnoreCase))
                        {
                            l.Add(new KeyValuePair<string, object>("任务状态", (TaskState)j));
                            break;
                        }
                    }
                    // i is reused here for the parenthesis position. When it is -1, only the state
                    // is added.
                    i = value.IndexOf('(');
                    if (i >= 0)
                    {
                        l.Add(new KeyValuePair<String, Object>("任务进度", com.zalrenex.Utilities.getDecimalValue(value, i + 1, value.Length)));
                    }
                }
                else if ((i = key.IndexOf(@"Year/Month/Day", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    AddIntValue(l, "Year/Month/Day", value);
                }
                else if ((i = key.IndexOf(@"TestType", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    l.Add(new KeyValuePair<string, object>("TestType", value));
                }
                else if (command.Contains("CAL") || command.Contains("SN"))
                {
                    if ((i = key.IndexOf(@"RSRP", StringComparison.OrdinalIgnoreCase)) == 0)
                    {
                        l.Add(new KeyValuePair<string, object>("RSRP", value));
                    }
                    else if ((i = key.IndexOf(@"TxPower", StringComparison.OrdinalIgnoreCase)) == 0)
                    {
                        l.Add(new KeyValuePair<string, object>("TxPower", value));
                    }
                    else if ((i = key.IndexOf(@"RFMode", StringComparison.OrdinalIgnoreCase)) == 0)
                    {
                        l.Add(new KeyValuePair<string, object>("RFMode", value));
                    }
                    else if ((i = key.IndexOf(@"Frequency", StringComparison.OrdinalIgnoreCase)) == 0)
                    {
                        l.Add(new KeyValuePair<string, object>("Frequency", value));
                    }
                    else if (key.IndexOf(@"DATA_RATES", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // SF is added only when digits follow the sf marker. Otherwise the line
                        // adds nothing.
                        int? sf = ExtractSfFromDataRate(value);
                        if (sf.HasValue)
                        {
                            l.Add(new KeyValuePair<string, object>("SF", sf));
                        }
                    }
                    else if (key.IndexOf(@"RANGING_STATUS", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // The status flag is the text before the first comma, or before the first
                        // space when there is no comma. For example, "true, 12.5" gives "true" and
                        // "false 3" gives "false". A space at position 0 is not treated as a
                        // separator, so in that case the whole value is used.
                        string str = null;
                        int firstComma = value.IndexOf(',');
                        if (firstComma >= 0)
                        {
                            str = value.Substring(0, firstComma);
                        }
                        else
                        {
                            int space = value.IndexOf(' ');
                            str = space > 0 ? value.Substring(0, space) : value;
                        }

                        if (!string.IsNullOrWhiteSpace(str))
                        {
                            bool rangingOk;
                            // bool.TryParse accepts True or False in any case, with surrounding
                            // spaces. Anything else, such as 1 or OK, adds nothing.
                            if (bool.TryParse(str.Trim(), out rangingOk))
                            {
                                l.Add(new KeyValuePair<string, object>("RANGING_STATUS", rangingOk));
                            }
                        }
                    }
                }
                else if ((i = key.IndexOf(@"GPSTime", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    DateTime t;
                    // The value must be fourteen date-time digits, a dot and three millisecond
                    // digits. The null provider selects the current culture, and AllowWhiteSpaces
                    // tolerates extra spaces. A value that does not parse adds nothing.
                    if (DateTime.TryParseExact(value, "yyyyMMddHHmmss.fff", null, DateTimeStyles.AllowWhiteSpaces, out t))
                    {
                        l.Add(new KeyValuePair<string, object>("GPSTime", t));
                    }
                }
                else if ((i = key.IndexOf(@"UnlockTime", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    DateTime t;
                    if (DateTime.TryParseExact(value, "yyyyMMddHHmmss.fff", null, DateTimeStyles.AllowWhiteSpaces, out t))
                    {
                        l.Add(new KeyValuePair<string, object>("UnlockTime", t));
                    }
                }
                else if ((i = key.IndexOf(@"SPS", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    AddIntValue(l, "SPS", value);
                }
                else if ((i = key.IndexOf(@"SateCount", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    AddIntValue(l, "SateCount", value);
                }
                else if ((i = key.IndexOf(@"Firstfix", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    AddIntValue(l, "Firstfix", value);
                }
                else if ((i = key.IndexOf(@"AQCount", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    AddIntValue(l, "AQCount", value);
                }
                else if ((i = key.IndexOf(@"C/No", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    AddIntValue(l, "Cno", value);
                }
                else if ((i = key.IndexOf(@"GPS_KEY_1", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    AddIntValue(l, "GPS_NAME_1", value);
                }
                else if ((i = key.IndexOf(@"TaskState", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    AddIntValue(l, "GPS_NAME_2", value);
                }
                else if ((i = key.IndexOf(@"TaskPercentage", StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    AddDecimalValue(l, "任务进度", value);
                }
                else if (!base.TreatDiagLine(l, key, value, command))
                {
                    return false;
                }
            }
            return true;
        }

        public override int interpretDiagLineCount()
        {
            return 0;
        }

        /// <summary>
        /// 从 DATA_RATES 字段解析扩频因子 (Spread Factor)。
        /// </summary>
        private int? ExtractSfFromDataRate(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            const string marker = "sf";
            int startIndex = value.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            // The second test rejects a marker in the last two characters, which would leave no
            // room for digits.
            if (startIndex < 0 || startIndex + marker.Length >= value.Length)
            {
                return null;
            }

            int numStart = startIndex + marker.Length;

            int numEnd = numStart;
            while (numEnd < value.Length && char.IsDigit(value[numEnd]))
            {
                numEnd++;
            }

            // Reached when the character after the marker is not a digit, e.g. SFx.
            if (numEnd == numStart)
            {
                return null;
            }

            // A digit run too large for int makes TryParse fail, so the method returns null
            // instead of throwing.
            if (int.TryParse(value.Substring(numStart, numEnd - numStart), out int sf))
            {
                return sf;
            }

            return null;
        }

        public override int interpretConfigLineCount()
        {
            return 6;
        }

        /// <summary>
        /// Differs from the plain directory interpreter only by reporting that directories exist.
        /// </summary>
        public class DirectoryInterpreter_T0203 : DirectoryInterpreter
        {
            public DirectoryInterpreter_T0203(ILanguage language):
                base(language)
            {
            }
            override public bool hasDirectories()
            {
                return true;
            }
        }

        }
}
