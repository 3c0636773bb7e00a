/*
 * Static helpers for configuration parameters. They order blocks and fields by UI weight, read and
 * build bracketed list names such as "a[2].b", resolve a parameter name to its block templates,
 * and coerce loosely typed values into strings, doubles, ints, bools or the stored form of a
 * ConfigType. getTemplate chains cleanDefinitionName, separateName and the two template lookups,
 * and the comparers in this namespace call back into the Compare overloads. The only mutable state
 * is the static _tabFileReader, which must be assigned before correctValue can turn byte arrays
 * into tab-file values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;

using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    public static class PHU
    {
        /// <summary>
        /// Shared comparer instances; each forwards to a Compare overload below and holds no state
        /// of its own.
        /// </summary>
        public static readonly ViewInfosSorter ControlSorter = new ViewInfosSorter();
        public static readonly ConfigTemplatesSorter TemplateSorter = new ConfigTemplatesSorter();

        /// <summary>
        /// Stays null until assigned elsewhere; while it is null, correctValue rejects byte-array
        /// input for tabFileType.
        /// </summary>
        public static ITabFileReader _tabFileReader = null;

        public static int Compare(IBlockInfo x, IBlockInfo y)
        {
            // Null sorts first as -1, and a negative weight counts as 100. So a block of weight -1
            // goes after one of weight 50 but before one of weight 120.
            double d1 = (x == null ? -1 : (x.getUiWeight() < 0 ? 100 : x.getUiWeight()));
            double d2 = (y == null ? -1 : (y.getUiWeight() < 0 ? 100 : y.getUiWeight()));
            return d1.CompareTo(d2);
        }

        public static int Compare(IFieldInfo x, IFieldInfo y)
        {
            // Unlike blocks, negative field weights are kept as they are, so such fields sort
            // before every field of non-negative weight; null still counts as -1.
            double d1 = (x == null ? -1 : x.getUiWeight());
            double d2 = (y == null ? -1 : y.getUiWeight());
            // When both weights are non-negative and the fields hold different template objects
            // (reference comparison), template order decides first. A weight-9 field in a weight-2
            // template sorts before a weight-1 field in a weight-5 template. A null field gives
            // -1, so its template is never read.
            if (d1 >= 0 && d2 >= 0 && x.getTemplate() != y.getTemplate())
            {
                return PHU.Compare(x.getTemplate(), y.getTemplate());
            }
            return d1.CompareTo(d2);
        }

        /// <summary>
        /// Removes the contents of each bracket pair so indexed names map to their definition.
        /// "a[3].b" gives "a[].b", and "a[1]b[2].c" gives "a[].b[].c", with the missing '.' after
        /// ']' inserted. A pair that closes the name is dropped with its brackets ("a[3]" gives
        /// "a"). An unclosed '[' or an empty name gives null.
        /// </summary>
        public static string cleanDefinitionName(string name)
        {
            if (!String.IsNullOrEmpty(name))
            {
                int begin = 0;
                int lastEnd = 0;
                int end = -1;
                String toReturn = String.Empty;
                // lastEnd marks where the next copy starts: the ']' of the last group emptied, or
                // one past a trailing group. While it is 0, nothing has been rewritten yet.
                int crochet = 0;

                while (true)
                {
                    crochet = name.IndexOf('[', begin);
                    if (crochet < 0)
                    {
                        // No group was rewritten, so the name is returned unchanged. "a[].b" comes
                        // back as it is, since empty groups are skipped.
                        if (lastEnd == 0)
                            toReturn = name;
                        else if (lastEnd + 1 < name.Length && name[lastEnd + 1] != '.')
                            toReturn = toReturn + "]." + name.Substring(lastEnd + 1);
                        else
                            toReturn += name.Substring(lastEnd);

                        return toReturn;
                    }

                    end = name.IndexOf(']', crochet + 1);
                    if (end < 0)
                        return null;

                    // A group that ends the name is cut off entirely: only the text before its '['
                    // is copied.
                    if (end == name.Length - 1)
                    {
                        toReturn += name.Substring(lastEnd, crochet - lastEnd);
                        lastEnd = end + 1;
                    }
                    else if (crochet + 1 < end)
                    {
                        // The copy runs from the previous ']' through this '['. If the text after
                        // that ']' lacks a leading '.', "]." is emitted and the ']' is skipped,
                        // turning "]b[" into "].b[".
                        if (lastEnd > 0 && lastEnd + 1 < name.Length && name[lastEnd + 1] != '.')
                            toReturn = toReturn + "]." + name.Substring(lastEnd + 1, crochet - lastEnd);
                        else
                            toReturn += name.Substring(lastEnd, crochet + 1 - lastEnd);

                        // Pointing at the ']' rather than past it makes the next copy start with
                        // it, which is how "[]" survives in the output.
                        lastEnd = end;
                    }

                    // Empty groups such as "[]" match neither branch and are searched past without
                    // changing lastEnd.
                    begin = end + 1;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns everything before the last '[', so "a[1].b[2]" gives "a[1].b"; returns null when
        /// there is no '['.
        /// </summary>
        public static string getListName(string name)
        {
            if (String.IsNullOrEmpty(name))
                return null;

            int crochet = name.LastIndexOf('[');
            if (crochet < 0)
                return null;

            return name.Substring(0, crochet); ;
        }

        /// <summary>
        /// Keeps the name up to and including its last ']' and appends the template's name.
        /// "a[1].x" with a template named "t" gives "a[1].t".
        /// </summary>
        public static string getListTemplateSubName(string name, IBlockInfo template)
        {
            if (String.IsNullOrEmpty(name) || template == null)
                return null;

            int crochet = name.LastIndexOf(']');
            if (crochet < 0)
                return null;

            return name.Substring(0, crochet + 1) + "." + template.name();
        }

        /// <summary>
        /// Reads the index inside the last bracket pair, as in "a[12]". Gives -1 for a null or
        /// empty name, no '[', no ']' after it, empty brackets, or text for which
        /// StringUtilities.getIntValue returns no value.
        /// </summary>
        public static int getListIndex(string name)
        {
            if (String.IsNullOrEmpty(name))
                return -1;

            int crochetBegin = name.LastIndexOf('[');
            if (crochetBegin < 0)
                return -1;

            int crochetEnd = name.IndexOf(']', crochetBegin + 1);
            if (crochetEnd < 0 || (crochetEnd == (crochetBegin + 1)))
                return -1;

            int? os = StringUtilities.getIntValue(name, crochetBegin + 1, (crochetEnd - crochetBegin));
            return (os.HasValue ? os.Value : -1);
        }

        /// <summary>
        /// Appends subName as a member of a list element. "a[2]" and "a[2]." give "a[2].b", while
        /// "a." and "a" give "a[].b". An empty list name returns subName alone.
        /// </summary>
        public static string getListName(string listName, string subName)
        {
            if (String.IsNullOrEmpty(listName))
                return subName;

            if (listName[listName.Length - 1] == ']')
                return listName + '.' + subName;

            if (listName.EndsWith("]."))
                return listName + subName;

            if (listName[listName.Length - 1] == '.')
                return listName.Substring(0, listName.Length - 1) + "[]." + subName;

            return listName + "[]." + subName;
        }

        /// <summary>
        /// Splits at the first '[': the key is the text before it and the value is the text after
        /// the first ']', minus one leading '.'. "a[1].b.c" gives ("a", "b.c") and "a[1]b" gives
        /// ("a", "b"). With no '[', or a '[' at position 0, the whole name is the key and the value
        /// is empty; nothing after ']' also gives an empty value.
        /// </summary>
        public static KeyValuePair<String, String> separateName(string name)
        {
            string propToRead = name;
            int indexCrochet = name.IndexOf('[');
            if (indexCrochet > 0)
            {
                propToRead = name.Substring(0, indexCrochet);
                indexCrochet = name.IndexOf(']');
                if (indexCrochet > 0 && name.Length > indexCrochet + 1)
                {
                    if (name[indexCrochet + 1] == '.')
                        return new KeyValuePair<String, String>(propToRead, name.Substring(indexCrochet + 2));
                    else
                        return new KeyValuePair<String, String>(propToRead, name.Substring(indexCrochet + 1));
                }
            }
            return new KeyValuePair<String, String>(propToRead, string.Empty);
        }

        /// <summary>
        /// Joins name with whichever key the dictionary enumerates first; "a" with keys {"x", ...}
        /// gives "a[].x". A null or empty dictionary returns name unchanged.
        /// </summary>
        public static String getFirstNameFromList(String name, Dictionary<String, Object> dic)
        {
            String firstP = null;
            if (dic != null && dic.Count > 0)
            {
                foreach (String pName in dic.Keys)
                {
                    firstP = pName;
                    break;
                }
                return getListName(name, firstP);
            }
            return name;
        }

        /// <summary>
        /// Resolves a possibly indexed name to its templates in two stages. First, the part before
        /// the bracket is matched against block families, dropping its last dotted segment until
        /// something matches. Then, if several templates match and a member part remains, that part
        /// is matched against template names. Example: "cfg[2].eth.ip" is cleaned to "cfg[].eth.ip"
        /// and split into "cfg" and "eth.ip". If family "cfg" holds "eth" and "wifi", "eth.ip"
        /// matches no name, so it is cut to "eth" and [eth] is returned.
        /// </summary>
        public static IBlockInfo[] getTemplate(string name, IEnumerable<IBlockInfo> templates)
        {
            // Remove all [X] to get template name

            name = cleanDefinitionName(name);

            KeyValuePair<string, string> defNameSplit = separateName(name);
            int p;
            IBlockInfo[] keyTemplates;
            while (true)
            {
                keyTemplates = getTemplatesWithPrefix(defNameSplit.Key, templates);
                if (keyTemplates.Length > 0)
                    break;

                p = defNameSplit.Key.LastIndexOf('.');
                // With no '.' past position 0 left to cut at, the empty array is returned.
                if (p <= 0)
                    return keyTemplates;

                // After shortening the family, the member part is emptied, so the name search
                // below is skipped and every template of the shorter family is returned.
                defNameSplit = new KeyValuePair<String, String>(defNameSplit.Key.Substring(0, p), string.Empty);
            }

            // A single family match is returned as it is, without checking its name.
            if (keyTemplates.Length != 1 && defNameSplit.Value.Length > 0)
            {
                while (true)
                {
                    IBlockInfo template = getTemplateWithName(defNameSplit.Value, keyTemplates);
                    if (template != null)
                        return new IBlockInfo[] { template };

                    p = defNameSplit.Value.LastIndexOf('.');
                    int c = defNameSplit.Value.LastIndexOf('[');
                    // Cuts at whichever of the last '.' or last '[' lies further right. The loop
                    // ends when neither lies past position 0, and then all family matches are
                    // returned.
                    if (p < 0 || p < c)
                        p = c;
                    if (p <= 0)
                        break;

                    defNameSplit = new KeyValuePair<String, String>(defNameSplit.Key, defNameSplit.Value.Substring(0, p));
                }
            }
            return keyTemplates;
        }

        /// <summary>
        /// Collects templates whose block family equals prefix exactly, in enumeration order; this
        /// is an equality test, not a starts-with test. An empty array means no match.
        /// </summary>
        public static IBlockInfo[] getTemplatesWithPrefix(string prefix, IEnumerable<IBlockInfo> templates)
        {
            List<IBlockInfo> l = new List<IBlockInfo>();
            foreach (IBlockInfo t in templates)
            {
                if (t.getBlockFamily() == prefix)
                    l.Add(t);
            }
            return l.ToArray();
        }

        /// <summary>
        /// Returns the first template whose name equals the given name, or null.
        /// </summary>
        public static IBlockInfo getTemplateWithName(string name, IEnumerable<IBlockInfo> templates)
        {
            foreach (IBlockInfo t in templates)
            {
                if (t.name() == name)
                    return t;
            }
            return null;
        }

        /// <summary>
        /// Qualifies localName with path: "ip" under "net" gives "net.ip". A name not beginning
        /// with "//" that already starts with path gives null. Names beginning with "//" are tried
        /// through getSpecialPrefixFullName first.
        /// </summary>
        public static string getAbsolutePath(string localName, string path)
        {
            string alt = getSpecialPrefixFullName(localName, path);
            if (alt == null && !localName.StartsWith(path))
                alt = path + '.' + localName;

            return alt;
        }

        /// <summary>
        /// For names beginning with "//", inserts path after the last '/': "//dev/ip" under "net"
        /// gives "//dev/net.ip". Returns null for other names, and when the part after the last '/'
        /// already starts with path.
        /// </summary>
        public static string getSpecialPrefixFullName(string name, string path)
        {
            if (name.StartsWith("//"))
            {
                String toReturn = name.Substring(0, name.LastIndexOf('/') + 1) + path;
                name = name.Substring(name.LastIndexOf('/') + 1);
                if (name.StartsWith(path))
                    return null;
                return toReturn + '.' + name;
            }
            return null;
        }

        /// <summary>
        /// Only doubles and strings can compare equal. Null against null is equal, and null against
        /// a value differs. Doubles differ unless they are numerically equal or both NaN, strings
        /// compare by value, and a double never equals a string. Any other type counts as different
        /// even against an equal value: isDifferent(5, 5) is true because boxed ints are neither
        /// double nor string.
        /// </summary>
        public static bool isDifferent(object one, object two)
        {
            if ((one != null) != (two != null))
                return true;
            if (one == null && two == null)
                return false;
            // The NaN check makes two NaNs count as equal, although NaN != NaN is true for
            // doubles.
            if ((one is double) && (two is double) && ((double)one != (double)two) && (!double.IsNaN((double)one) || !double.IsNaN((double)two)))
                return true;
            if ((one is string) && (two is string) && ((string)one != (string)two))
                return true;
            if ((!(two is double) && !(two is string)) || (!(one is double) && !(one is string)))
                return true;
            if ((two is double && !(one is double)) || (one is double && !(two is double)))
                return true;
            return false;
        }

        /// <summary>
        /// Turns a value into its stored text form. A bool becomes "1" or "0", a DateTime its
        /// getEpochFromTime value, and a TimeSpan whole seconds truncated by the int cast (90.7 s
        /// gives "90"). Floating and decimal values go through StringUtilities with the invariant
        /// culture, and anything else through ToString.
        /// </summary>
        public static string asString(object value)
        {
            if (value == null)
                return null;
            if (value is string)
                return (string)value;

            String s = null;
            if (value is bool)
                s = ((bool)value) ? "1" : "0";
            else if (value is DateTime)
                s = ((DateTime)value).getEpochFromTime().ToString();
            else if (value is TimeSpan)
                s = ((int)((TimeSpan)value).TotalSeconds).ToString();
            else if (value is double)
                s = StringUtilities.getFloatString((double)value, CultureInfo.InvariantCulture, null, null, null);
            else if (value is float)
                s = StringUtilities.getFloatString((float)value, CultureInfo.InvariantCulture, null, null, null);
            else if (value is decimal)
                s = StringUtilities.getDecimalString((decimal)value, CultureInfo.InvariantCulture, null, null, null);
            else
                s = value.ToString();
            return s;
        }

        public static string[] asStringArray(Object v)
        {
            if (v == null)
                return null;

            // A string[] is returned as the same instance; other arrays are converted element by
            // element through asString.
            if (v is string[])
                return (string[])v;

            if (v is Array)
            {
                Array c = (Array)v;
                String[] s = new String[c.Length];
                for (int i = 0; i < s.Length; i++)
                {
                    s[i] = asString(c.GetValue(i));
                }
                return s;
            }


            String value = asString(v);
            if (value == null)
                return null;

            // A scalar is split on the first separator kind it contains, in this priority:
            // line-break characters, then tab, then comma. "a,b\tc" splits on the tab into "a,b"
            // and "c".
            if (value.IndexOfAny(StringUtilities.CRLN) >= 0)
                return value.Split(StringUtilities.CRLN);

            if (value.IndexOf('\t') >= 0)
                return value.Split(new char[] { '\t' });

            if (value.IndexOf(',') >= 0)
                return value.Split(new char[] { ',' });

            return new String[] { value };
        }

        /// <summary>
        /// Numeric, bool, DateTime, TimeSpan and string values become doubles, with strings read by
        /// StringUtilities.getDoubleValue. Null and any type not listed, such as byte or ulong,
        /// give NaN.
        /// </summary>
        public static double asDouble(object value)
        {
            if (value == null)
                return Double.NaN;

            if (value is double)
                return (double)value;

            double d = Double.NaN;
            if (value is Int32)
                d = (int)value;
            else if (value is UInt32)
                d = (uint)value;
            else if (value is Boolean)
                d = ((bool)value) ? 1 : 0;
            else if (value is Single)
                d = (float)value;
            else if (value is Decimal)
                d = (double)(decimal)value;
            else if (value is Int16)
                d = (short)value;
            else if (value is UInt16)
                d = (ushort)value;
            else if (value is Int64)
                d = (long)value;
            else if (value is DateTime)
                d = ((DateTime)value).getEpochFromTime();
            else if (value is TimeSpan)
                d = ((TimeSpan)value).TotalSeconds;
            else if (value is string)
                d = StringUtilities.getDoubleValue((string)value);
            return d;
        }

        /// <summary>
        /// Non-int values go through asDouble, and the cast truncates toward zero, so 3.9 gives 3
        /// and -3.9 gives -3. NaN, including unsupported types, gives elseValue.
        /// </summary>
        public static int asInt(object value, int elseValue)
        {
            if (value == null)
                return elseValue;

            if (value is int)
                return (int)value;

            double dValue = asDouble(value);
            if (!double.IsNaN(dValue))
                return (int)dValue;
            return elseValue;
        }

        /// <summary>
        /// Falls back to defaultValue whenever the nullable overload returns null.
        /// </summary>
        public static bool asBool(object value, bool defaultValue)
        {
            bool? b = PHU.asBool(value);
            return b.HasValue ? b.Value : defaultValue;
        }

        /// <summary>
        /// Non-bool values are read as numbers through asDouble: 0 is false, any other number is
        /// true, and NaN gives null. Strings are therefore read numerically, not with a boolean
        /// parser.
        /// </summary>
        public static bool? asBool(object value)
        {
            if (value == null)
                return null;

            if (value is bool)
                return (((bool)value));

            double dValue = asDouble(value);
            if (double.IsNaN(dValue))
                return null;

            if (dValue == 0)
                return (false);

            return (true);
        }

        /// <summary>
        /// Convert into a numeric or a string, depending of type. If the conversion is not possible, set value to null.
        /// </summary>
        /// <param name="type">Target type of the param</param>
        /// <param name="value">Value to convert</param>
        /// <returns>true if the convertion is a possibility, else false</returns>
        public static bool correctValue(ConfigType type, ref object value, bool verify)
        {
            // Null is accepted and left null.
            if (value == null)
                return true;

            // It is a number. We only keep number in double
            if (FBase.isInDouble(type))
            {
                // NaN becomes null and fails. Any other double is accepted here as it is,
                // returning before the verify truncation further down.
                if (value is double && double.IsNaN((double)value))
                {
                    value = null;
                    return false;
                }
                else if (value is double)
                    return true;

                // Automatic conversion if another number
                if (value is Int32)
                    value = (double)(int)value;
                else if (value is UInt32)
                    value = (double)(uint)value;
                else if (value is Boolean)
                    value = ((bool)value) ? 1d : 0d;
                else if (value is Single)
                    value = (double)(float)value;
                else if (value is Decimal)
                    value = (double)(decimal)value;
                else if (value is Int16)
                    value = (double)(short)value;
                else if (value is UInt16)
                    value = (double)(ushort)value;
                else if (value is Int64)
                    value = (double)(long)value;
                else if (value is DateTime)
                    value = (double)((DateTime)value).getEpochFromTime();
                else if (value is TimeSpan)
                    value = ((TimeSpan)value).TotalSeconds;

                // It is a string which represent a number
                else if (value is String)
                {
                    // For boolType, a string goes through parseBool and is stored as 1 or 0; this
                    // path always succeeds.
                    if (type == ConfigType.boolType)
                    {
                        value = StringUtilities.parseBool((string)value) ? 1d : 0;
                        return true;
                    }
                    else if (type == ConfigType.dateType || type == ConfigType.dateTimeType)
                    {
                        int os;
                        // Date strings become getEpochFromTime values. A string that parseDateTime
                        // cannot read falls through to the plain number parse below, so numeric
                        // text is still accepted.
                        DateTime? d = StringUtilities.parseDateTime((string)value, 0, -1, out os);
                        if (d.HasValue)
                        {
                            value = (double)d.Value.getEpochFromTime();
                            return true;
                        }
                    }
                    else if (type == ConfigType.timeType)
                    {
                        // Time strings follow the same pattern and are stored as total seconds.
                        TimeSpan? d = StringUtilities.parseTime((string)value);
                        if (d.HasValue)
                        {
                            value = d.Value.TotalSeconds;
                            return true;
                        }
                    }

                    // Any string not handled above must parse as a number; otherwise it becomes
                    // null and fails.
                    double toConv = StringUtilities.getDoubleValue((string)value);
                    if (Double.IsNaN(toConv))
                    {
                        value = null;
                        return false;
                    }
                    value = toConv;
                }

                // Reaching here with a non-double means none of the conversions handled the type.
                // It fails, but the value is left unchanged.
                if (value is double)
                {
                    // With verify, every numeric type except float and time is cut to a whole
                    // number toward zero: 3.7 gives 3 and -3.7 gives -3.
                    if (verify && type != ConfigType.floatType && type != ConfigType.timeType)
                        value = Math.Truncate((double)value);
                    return true;
                }
                else
                    return false;
            }

            // It is a string, converts everything in string
            else if (type == ConfigType.stringType)
            {
                // Converts any non-string to text: numbers in the invariant culture, DateTime as
                // its epoch value and TimeSpan as whole seconds. The string branch always
                // succeeds.
                Object toConverts = value;
                if (!(value is string))
                {
                    if (value is DateTime)
                        toConverts = ((DateTime)value).getEpochFromTime().ToString();
                    else if (value is TimeSpan)
                        toConverts = ((int)((TimeSpan)value).TotalSeconds).ToString();
                    else if (value is Double)
                        toConverts = ((Double)value).ToString(CultureInfo.InvariantCulture.NumberFormat);
                    else if (value is Single)
                        toConverts = ((Single)value).ToString(CultureInfo.InvariantCulture.NumberFormat);
                    else if (value is Decimal)
                        toConverts = ((Decimal)value).ToString(CultureInfo.InvariantCulture.NumberFormat);
                    else
                        toConverts = value.ToString();
                }
                value = toConverts;
            }
            else if (type == ConfigType.timezoneType)
            {
                // A value that is not a key of the Olson file map becomes an empty string; the
                // conversion still reports success.
                if (!TimeZoneUtilities.GetOlsonFilesMap().ContainsKey(value as string))
                    value = string.Empty;
            }
            else if (type == ConfigType.cronType)
            {
                // dCron holds the value in minutes, and -1 marks a value that could not be read as
                // a number. A blank string counts as 0. Strings containing a space, newline or tab
                // skip the number parse and keep -1. A TimeSpan counts as its whole minutes.
                double dCron = -1;
                if (value is String)
                {
                    String toConvert = ((String)value).Trim();
                    if (String.IsNullOrEmpty(toConvert))
                        dCron = 0;
                    else
                    {
                        if (toConvert.IndexOfAny(new char[] { ' ', '\n', '\t' }) < 0)
                            Double.TryParse(toConvert, out dCron);
                    }
                }
                else if (value is TimeSpan)
                    dCron = (int)((TimeSpan)value).TotalMinutes;
                else if (value is Int32)
                    dCron = (int)value;
                else if (value is Double)
                    dCron = (double)value;
                else if (value is Single)
                    dCron = (float)value;
                else if (value is Decimal)
                    dCron = (double)(decimal)value;

                // A non-negative minute count becomes a generated cron line. 0 gives an empty
                // string, and 15 gives an every-15-minutes line. 90 gives an every-hour line with
                // (int)90/60 = 1. 1440 or more gives the createEveryDay line.
                if (!Double.IsNaN(dCron) && dCron >= 0)
                {
                    if (dCron == 0)
                        value = string.Empty;
                    else
                    {
                        CronLine cL = null;
                        if (dCron < 60)
                            cL = CronLine.createEveryMinute(string.Empty, (int)dCron);
                        else if (dCron < 60 * 24)
                            cL = CronLine.createEveryHour(string.Empty, (int)dCron/60, 0);
                        else
                            cL = CronLine.createEveryDay(string.Empty, 1, 0, 0);
                        value = cL.ToString();
                        return true;
                    }
                }
                else if (verify && value is string && (string)value != string.Empty)
                {
                    // With verify, each non-empty line of the text must parse as a cron line.
                    // Commands are cleared and the lines are rejoined with CRLF, and any
                    // unparsable line makes the value null and fails. Without verify, text passes
                    // unchanged.
                    if (((string)value).IndexOf('\n') >= 0)
                    {
                        string s2 = "";
                        String[] n2 = ((string)value).Split(new String[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i2 = 0; i2 < n2.Length; i2++)
                        {
                            CronLine cL2 = CronLine.parseLine(n2[i2]);
                            if (cL2 == null)
                            {
                                value = null;
                                return false;
                            }
                            cL2.Command = string.Empty;
                            if (i2 > 0)
                                s2 += "\r\n";
                            s2 += cL2.ToString();
                        }
                        value = s2.Trim();
                        return true;
                    }
                    else
                    {
                        CronLine cL2 = CronLine.parseLine((string)value);
                        if (cL2 == null)
                        {
                            value = null;
                            return false;
                        }
                        cL2.Command = string.Empty;
                        value = cL2.ToString().Trim();
                        return true;
                    }
                }
            }
            else if (type == ConfigType.sensorType)
            {
                // Strings pass. With verify they are normalized first, and a normalization
                // exception fails while leaving the original string in place. Non-strings become
                // null and fail.
                if (value is String)
                {
                    if (verify)
                    {
                        try
                        {
                            value = StringUtilities.normalizeSensorName((string)value);
                        }
                        catch
                        {
                            return false;
                        }
                    }
                    return true;
                }
                value = null;
                return false;
            }
            else if (type == ConfigType.tabFileType)
            {
                if (value is String)
                {
                    if (verify)
                    {
                        String s = ((string)value);
                        bool good = false;
                        // With verify, a tab-file string is kept only if it holds nothing but
                        // digits, '.', '-' and whitespace: "1.5 -2" is kept and "1.5a" becomes
                        // null. good is set by the first other character.
                        for (int i = 0; i < s.Length && !good; i++)
                            if (!char.IsDigit(s, i) && s[i] != '.' && s[i] != '-' && !char.IsWhiteSpace(s[i]))
                                good = true;

                        if (good)
                            value = null;
                    }
                    return value != null;
                }
                else if (value is byte[] && _tabFileReader != null)
                {
                    // Byte arrays are handed to _tabFileReader; a null result falls through to
                    // failure.
                    value = _tabFileReader.readTabFile((byte[])value);
                    if (value != null)
                        return true;
                }
                value = null;
                return false;
            }
            else if (type == ConfigType.binFileType)
            {
                if (value is byte[])
                {
                    // Binary content is kept as a string with one char per byte, in the 8-bit
                    // encoding the file writers turn it back into bytes with.
                    value = StringUtilities.get8BitEncoding().GetString((byte[])value);
                    return true;
                }
                else if (value is String)
                    return true;
                // Anything other than a byte array or a string is rejected.
                value = null;
                return false;
            }
            else if (type == ConfigType.fileType)
            {
                // Non-strings are turned into text first. With verify, the text is cut at the
                // first character that is not an ASCII letter, digit, '/', '\' or '.', so "logs/a
                // b.txt" gives "logs/a". A bad first character makes the value null and fails.
                if (!(value is string))
                    value = value.ToString();

                if (verify)
                {
                    string s = (string)value;
                    for (int i = 0; i < s.Length; i++)
                    {
                        if (s[i] < '0' || s[i] > '9')
                        {
                            if (s[i] < 'A' || s[i] > 'Z')
                            {
                                if (s[i] < 'a' || s[i] > 'z')
                                {
                                    if (s[i] != '/' && s[i] != '\\' && s[i] != '.')
                                    {
                                        if (i == 0)
                                        {
                                            value = null;
                                            return false;
                                        }
                                        value = s.Substring(0, i);
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                    return true;
                }
            }
            // Every other type, and any branch that did not return, ends here as accepted.
            return true;
        }


        /// <summary>
        /// The four leading markers that nameWithType recognizes.
        /// </summary>
        public static readonly char[] RETURN_TYPE_PREFIX = { '~', '>', '^', '!' };

        /// <summary>
        /// A leading marker sets the return type and is stripped from the name: '~' gives
        /// transform-out, '&gt;' or '^' gives all, and '!' gives the raw current value.
        /// </summary>
        public static KeyValuePair<String, ParamReturnType> nameWithType(string name, ParamReturnType defaultReturnType)
        {
            // Only one marker is stripped: "~!x" gives "!x" with TRANSFORM_OUT. A null or empty
            // name keeps the default.
            if (name == null || name.Length == 0)
                return new KeyValuePair<string, ParamReturnType>(name, defaultReturnType);

            if (name[0] == '~')
                return new KeyValuePair<string, ParamReturnType>(name.Substring(1), ParamReturnType.TRANSFORM_OUT);

            if (name[0] == '>')
                return new KeyValuePair<string, ParamReturnType>(name.Substring(1), ParamReturnType.ALL);

            if (name[0] == '^')
                return new KeyValuePair<string, ParamReturnType>(name.Substring(1), ParamReturnType.ALL);

            if (name[0] == '!')
                return new KeyValuePair<string, ParamReturnType>(name.Substring(1), ParamReturnType.ONLY_CURRENT);

            return new KeyValuePair<string, ParamReturnType>(name, defaultReturnType);
        }
    }
}
