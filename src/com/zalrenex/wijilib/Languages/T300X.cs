/*
 * Defines three device language variants that differ in their base family, in which table slots
 * they overwrite and in which extra keys they parse. Each constructor picks a directory
 * interpreter. The init overrides call the base, then overwrite individual file-name, data-type,
 * message and command slots. The TreatConfigLine and TreatDiagLine overrides turn one key/value
 * line into labelled entries appended to a shared list, returning true when the line counts as
 * handled; keys match by case-insensitive prefix. T300X and T300X_2 also scan raw text line by
 * line for measurement numbers and return them as a double array. M6102 builds on another variant
 * and adds two slash-separated diagnostic keys before passing every line on to its base.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.wijilib.objects;

namespace com.zalrenex.wijilib.Languages
{
    /// <summary>
    /// In this variant, config lines get extra sensor keys, while diagnostic text is not parsed:
    /// interpretDiag returns null.
    /// </summary>
    public class T300X : BaseOldLanguage, ILanguage//-----BaseOldLanguage语言族
    {
        public T300X()
        {
            // getDirectoryInterpreter below returns this old-family interpreter as it is.
            _directoryInterpreter = new DirectoryInterpreter_Old(this);
        }

        protected override void initFileNames()
        {
            base.initFileNames();
            dataFilesTypes[0] = "BIN";
            dataFilesTypes[1] = null;
            dataTypes[0] = "采集数据";
            dataTypes[1] = "采集数据";
            fileNames[0] = "WIFI_";
            fileNames[1] = "WIFI_";
            fileNames[2] = "XML";
        }

        protected override void initMessages()
        {
            base.initMessages();
            messages[0] = null;
            messages[1] = null;
            messages[3] = "MSG_3";
            messages[4] = "MSG_4";
            messages[5] = "MSG_5";
            messages[6] = "MSG_5";
            messages[7] = "MSG_7";
            errorMessages[0] = "模块不响应，未捕获异常。";
            errorMessages[1] = "模块不响应，I2C传输数据失败";
            errorMessages[2] = "模块不响应，软件运行中崩溃";
            errorMessages[3] = "模块不响应，4线接口连接出错";
            errorMessages[4] = "收发信机通讯故障";
            errorMessages[5] = "ERR_5";
        }

        protected override void initCommands()
        {
            base.initCommands();
            commands[22] = null;
            commands[23] = null;
            commands[24] = null;
            commands[25] = null;
            commands[36] = null;
            commands[51] = null;
            commands[59] = null;
            commands[60] = null;
            commands[61] = null;
            commands[62] = null;
            commands[83] = null;
            commands[84] = null;
            commands[85] = null;

            commands[79] = "@Q";
        }

        /// <summary>
        /// Splitting on '\r' and '\n' separately turns each CRLF into an empty entry, which the
        /// length check skips. Each line containing MEASURE: contributes the decimal that
        /// getDecimalValue reads from the whole line, and lines where it finds none are dropped.
        /// The result can therefore be empty but is never null.
        /// </summary>
        public override double[] interpretMeasure(string lines)
        {
            List<double> measure = new List<double>();
            string[] all = lines.Split(new char[] { '\r', '\n' });
            for (int i = 0; i < all.Length; i++)
            {
                string line = all[i];
                if (line.Length > 0)
                {
                    if (line.Contains("MEASURE:"))
                    {
                        decimal? s = com.zalrenex.Utilities.getDecimalValue(line);
                        if (s != null && s.HasValue)
                        {
                            measure.Add((double)s.Value);
                        }
                    }
                }
            }
            return measure.ToArray();
        }

        /// <summary>
        /// TXPower is checked before the base parser, so this conversion through
        /// BaseRFState.getPowerAsInt takes precedence for that key. The sensor keys are tried only
        /// after the base rejects the key, and false comes back only when nothing matched.
        /// </summary>
        protected override bool TreatConfigLine(List<KeyValuePair<String, object>> l, string key, string value, string command)
        {
            int i;
            if ((i = key.IndexOf(@"TXPower", StringComparison.OrdinalIgnoreCase)) == 0)
            {
                // A value with no integer adds nothing, but the line still counts as handled.
                int? s = com.zalrenex.Utilities.getIntValue(value);
                if (s != null && s.HasValue)
                {
                    l.Add(new KeyValuePair<String, Object>("TXPower", BaseRFState.getPowerAsInt(s.Value)));
                }
            }
            else if (base.TreatConfigLine(l, key, value, command))
            {
                return true;
            }
            else if ((i = key.IndexOf(@"Sensor_TempResolution", StringComparison.OrdinalIgnoreCase)) == 0)
            {
                decimal? s = com.zalrenex.Utilities.getDecimalValue(value);
                if (s != null && s.HasValue)
                {
                    l.Add(new KeyValuePair<string, Object>("环温Resolution", TempSensorState.getResolutionAsInt((double)s.Value)));
                }
            }
            else if ((i = key.IndexOf(@"Sensor_TempID", StringComparison.OrdinalIgnoreCase)) == 0)
            {
                AddIntValue(l, "环温ID", value);
            }
            else if ((i = key.IndexOf(@"Sensor_OnOffTemp", StringComparison.OrdinalIgnoreCase)) == 0)
            {
                // The search ignores case, so On or ON anywhere gives true, while Off gives false
                // because it does not contain ON.
                Boolean isOn = false;
                if (value.IndexOf("ON", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    isOn = true;
                }
                l.Add(new KeyValuePair<string, object>("Sensor_OnOffTemp", isOn));
            }
            else if ((i = key.IndexOf(@"WIFI_RFTest", StringComparison.OrdinalIgnoreCase)) == 0)
            {
                // Unlike Sensor_OnOffTemp, this search is case-sensitive, so a lowercase on yields
                // false.
                l.Add(new KeyValuePair<string, object>("WIFI_RFTest", (i = value.IndexOf("ON", StringComparison.Ordinal)) >= 0));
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
        /// Diagnostics are not parsed for this variant, so callers get null rather than an empty
        /// list.
        /// </summary>
        public override List<KeyValuePair<string, object>> interpretDiag(string lines, string command)
        {
            return null;
        }

        public override int interpretDiagLineCount()
        {
            return 0;
        }

        public override IDirectoryInterpreter getDirectoryInterpreter()
        {
            return _directoryInterpreter;
        }

    }

    /// <summary>
    /// A new-family variant with its own command letters and extra diagnostic and config keys.
    /// </summary>
    public class T300X_2 : BaseLanguage, ILanguage//------BaseLanguage语言族
    {
        public T300X_2()
        {
            _directoryInterpreter = new DirectoryInterpreter(this);
        }

        protected override void initFileNames()
        {
            base.initFileNames();
            dataFilesTypes[0] = "TXT";
            dataFilesTypes[1] = "BIN";
            dataTypes[0] = "采集数据";
            dataTypes[1] = "采集数据";
            fileNames[0] = "WIFI_";
            fileNames[1] = "WIFI_";
            fileNames[2] = "WIFI_";
        }

        protected override void initMessages()
        {
            base.initMessages();
            messages[0] = null;
            messages[1] = null;
        }

        /// <summary>
        /// Slots 0, 1, 30 to 32 and 36 get single-letter @ commands, and the null entries clear
        /// inherited slots.
        /// </summary>
        protected override void initCommands()
        {
            base.initCommands();
            commands[0] = "@C";
            commands[1] = "@J";
            commands[2] = null;
            commands[3] = null;
            commands[4] = null;
            commands[5] = null;
            commands[6] = null;
            commands[22] = null;
            commands[23] = null;
            commands[24] = null;
            commands[25] = null;
            commands[36] = "@E";
            commands[30] = "@K";
            commands[31] = "@N";
            commands[32] = "@Z";
            commands[51] = null;
            commands[52] = null;
            commands[58] = "CMD_58";
            commands[57] = "CMD_57";
            commands[68] = "CMD_68";
            commands[78] = "CMD_78";
            commands[64] = "CMD_64";
            commands[66] = "CMD_66";
            commands[68] = "CMD_68";

            commands[59] = null;
            commands[60] = null;
            commands[61] = null;
            commands[62] = null;
            commands[77] = "CMD_77";
            commands[79] = "CMD_79";
            commands[83] = null;
            commands[84] = null;
            commands[85] = null;
            commands[96] = null;
            commands[98] = null;
            commands[100] = null;
            commands[110] = null;
        }

        /// <summary>
        /// Local keys are checked first. Unknown keys go to the base, and UnlockWifiPol and
        /// UnlockCno are tried only when the base rejects the key, so the base wins for those
        /// names.
        /// </summary>
        protected override bool TreatDiagLine(List<KeyValuePair<String, object>> l, string key, string value, string command)
        {
            int i;
            if ((i = key.IndexOf(@"TaskState", StringComparison.OrdinalIgnoreCase)) == 0)
            {
                bool isComplete = false;
                // isComplete is true only when COMPLETE appears before the first slash:
                // COMPLETE/RUNNING gives true and RUNNING/COMPLETE gives false. With no slash at
                // all, IndexOf returns -1, so the test always fails. A TaskState entry is added
                // either way.
                if ((i = value.IndexOf("COMPLETE", StringComparison.OrdinalIgnoreCase)) >= 0 && i < value.IndexOf('/'))
                {
                    isComplete = true;
                }
                l.Add(new KeyValuePair<string, object>("TaskState", isComplete));
            }
            else if ((i = key.IndexOf(@"TaskPercentage", StringComparison.OrdinalIgnoreCase)) == 0)
            {
                // Each slash-separated part becomes one nullable decimal, so 40/100 gives a
                // two-element array. An empty value still yields a one-element array because Split
                // returns a single empty part.
                string[] alls = value.Split(new char[] { '/' });
                decimal?[] onoffs = new decimal?[alls.Length];
                for (int k = 0; k < onoffs.Length; k++)
                {
                    onoffs[k] = com.zalrenex.Utilities.getDecimalValue(alls[k]);
                }
                l.Add(new KeyValuePair<string, object>("TaskPercentage", onoffs));
            }
            else if (key.IndexOf(@"TaskTimes", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddTwoIntValue(l, '/', null, "TaskTimesComplete", value);
            }
            else if (key.IndexOf(@"LOCK_INFO", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddIntValue(l, "LOCK_INFO", value);
            }
            else if (!base.TreatDiagLine(l, key, value, command))
            {
                if (key.IndexOf(@"UnlockWifiPol", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    AddDecimalValue(l, @"UnlockWifiPol", value);
                }
                else if (key.IndexOf(@"UnlockCno", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    AddTwoIntValue(l, '/', "UnlockCno", "LockCno", value);//解码LOCK_INFO命令的结果
                }
                else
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
        /// The base parser runs first, so its keys override any same-named key here. The first
        /// three local keys become flags that are true only when the value contains uppercase ON;
        /// Downtime is read as an integer.
        /// </summary>
        protected override bool TreatConfigLine(List<KeyValuePair<String, object>> l, string key, string value, string command)
        {
            if (base.TreatConfigLine(l, key, value, command))
            {
                return true;
            }

            int i;
            if ((i = key.IndexOf(@"SN_Sensor_On_Off", StringComparison.OrdinalIgnoreCase)) == 0)
            {
                l.Add(new KeyValuePair<string, object>("SN_Sensor_On_Off", (i = value.IndexOf("ON", StringComparison.Ordinal)) >= 0));
            }
            else if ((i = key.IndexOf(@"SensorOnOffTemp", StringComparison.OrdinalIgnoreCase)) == 0)
            {
                l.Add(new KeyValuePair<string, object>("SensorOnOffTemp", (i = value.IndexOf("ON", StringComparison.Ordinal)) >= 0));
            }
            else if ((i = key.IndexOf(@"PowerValue", StringComparison.OrdinalIgnoreCase)) == 0)
            {
                l.Add(new KeyValuePair<string, object>("PowerValue", (i = value.IndexOf("ON", StringComparison.Ordinal)) >= 0));
            }
            else if ((i = key.IndexOf(@"Downtime", StringComparison.OrdinalIgnoreCase)) == 0)
            {
                AddIntValue(l, "Downtime", value);
            }
            else
            {
                return false;
            }

            return true;
        }

        public override int interpretConfigLineCount()
        {
            return 0;
        }

        /// <summary>
        /// Uses the same line scan as T300X.interpretMeasure, but picks lines that contain RSRP/.
        /// </summary>
        public override double[] interpretMeasure(string lines)
        {
            List<double> measure = new List<double>();
            string[] all = lines.Split(new char[] { '\r', '\n' });
            for (int i = 0; i < all.Length; i++)
            {
                string line = all[i];
                if (line.Length > 0)
                {
                    if (line.Contains("RSRP/"))
                    {
                        decimal? s = com.zalrenex.Utilities.getDecimalValue(line);
                        if (s != null && s.HasValue)
                        {
                            measure.Add((double)s.Value);
                        }
                    }
                }
            }
            return measure.ToArray();
        }
    }

    /// <summary>
    /// Keeps the parsing of M01XX_3 and adds two slash-separated diagnostic pairs plus its own file
    /// and command slots.
    /// </summary>
    public class M6102 : M01XX_3
    {
        public M6102()
        {
            _directoryInterpreter = new DirectoryInterpreter(this);//文件夹的解析语言族
        }

        protected override void initFileNames()//日志文件名初始化函数
        {
            base.initFileNames();
            dataFilesTypes[0] = "BIN";
            dataFilesTypes[1] = "TXT";
            dataTypes[0] = "采集数据";
            dataTypes[3] = "采集数据";
            dataTypes[7] = "文本文件";
            dataTypes[14] = "文本文件";

            fileNames[0] = "WIFI_";//写至BIN中的日志文件名
            fileNames[1] = "WIFI_";//写至TXT中的日志文件名
            fileNames[2] = null;
        }

        protected override void initCommands()
        {
            // Only slots 31 and 79 differ from M01XX_3.
            base.initCommands();
            commands[31] = "@F";
            commands[79] = "CMD_79";
        }

        /// <summary>
        /// After the PowerValue or StandbyTimes pairs are added, the line is still passed to the
        /// base. The method returns the base result in every case, so these keys count as handled
        /// only when the base also accepts them.
        /// </summary>
        protected override bool TreatDiagLine(List<KeyValuePair<string, object>> l, string key, string value, string command)
        {
            int i;
            if ((i = key.IndexOf(@"PowerValue", StringComparison.OrdinalIgnoreCase)) == 0)
            {
                AddTwoIntValue(l, '/', "PowervTxComplete", "PowervTxTotal", value);
            }
            else if (key.IndexOf(@"StandbyTimes", StringComparison.OrdinalIgnoreCase) == 0)
            {
                AddTwoIntValue(l, '/', "StandbyTimesComplete", "StandbyTimesTotal", value);
            }
            return base.TreatDiagLine(l, key, value, command);
        }
    }
}
