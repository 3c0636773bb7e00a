/*
 * Formats and parses values when used as the format provider for string.Format: Unix timestamps,
 * elapsed seconds, date patterns beginning yyyyMMdd, whole-second time spans, numbers under "a",
 * boolean choice lists and value-to-text maps. Format turns a value into text, and UnFormat reads
 * the same format keys back, returning null when the text does not fit. Formats neither method
 * recognises fall back to the value's own formatting under the instance culture, which is
 * invariant by default.
 */
using System;
using System.Linq;
using System.Globalization;

namespace com.zalrenex
{
    public class UnixTimeFormatter : IFormatProvider, ICustomFormatter, ICustomUnformatter
    {
        public static readonly UnixTimeFormatter instance = new UnixTimeFormatter();
        
        public UnixTimeFormatter() { }
        /// <summary>
        /// Both constructors run this initializer, and the culture constructor then overwrites it.
        /// </summary>
        private CultureInfo _defaultCulture = CultureInfo.InvariantCulture;
        public UnixTimeFormatter(CultureInfo culture)
        {
            _defaultCulture = culture;
        }
        public object GetFormat(Type formatType)
        {
            // Only requests for ICustomFormatter receive this object, which is how string.Format
            // sends each placeholder to Format.
            return formatType == typeof(ICustomFormatter) ? this : null;
        }
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // With any other provider, the custom formats are skipped and the value gets its
            // ordinary formatting.
            if (!formatProvider.Equals(this))
            {
                return HandleOtherFormats(format, arg);
            }

            if (arg is DateTime && !string.IsNullOrEmpty(format))
            {
                if (format.Equals("timestamp"))
                {
                    return ETCU.getEpochFromTime((DateTime)arg).ToString();
                }
                else if (format.Equals("seconds"))
                {
                    // Measures back from the local clock, so a time 90 seconds ago prints as about
                    // 90, possibly with a fraction.
                    return ((DateTime.Now - (DateTime)arg).TotalSeconds).ToString();
                }
                else if (format.StartsWith("yyyyMMdd"))
                {
                    // The whole format string is used as a date pattern, so it can be longer, such
                    // as yyyyMMddHHmm.
                    return ((DateTime)arg).ToString(format, CultureInfo.InvariantCulture);
                }
            }
            else if (arg is TimeSpan && !string.IsNullOrEmpty(format))
            {
                if (format.Equals("ts"))
                {
                    // Truncates to whole seconds: a span of 1 minute 30.7 seconds prints 90.
                    return ((int)((TimeSpan)arg).TotalSeconds).ToString();
                }
            }
            else if (arg is double && "a".Equals(format))
            {
                return StringUtilities.getFloatString((double)arg);
            }
            else if (arg is float && "a".Equals(format))
            {
                return StringUtilities.getFloatString((float)arg);
            }
            else if (arg is int && "a".Equals(format))
            {
                return StringUtilities.getFloatString((int)arg);
            }
            else if (arg is long && "a".Equals(format))
            {
                return StringUtilities.getFloatString((long)arg);
            }
            else if (arg is uint && "a".Equals(format))
            {
                return StringUtilities.getFloatString((uint)arg);
            }
            else if (arg is Byte && "a".Equals(format))
            {
                return StringUtilities.getFloatString((Byte)arg);
            }
            else if (arg is ulong && "a".Equals(format))
            {
                return StringUtilities.getFloatString((ulong)arg);
            }
            else if (arg is Int16 && "a".Equals(format))
            {
                return StringUtilities.getFloatString((Int16)arg);
            }
            else if (arg is UInt16 && "a".Equals(format))
            {
                return StringUtilities.getFloatString((UInt16)arg);
            }
            else if (arg is bool && !string.IsNullOrEmpty(format))
            {
                // A bool format is a semicolon list of true text and false text. For "yes;no",
                // false gives "no". For "yes;;none", the empty second item passes the false answer
                // to the third, giving "none". A format without ';' falls through to ordinary
                // formatting.
                if (format.Contains(";"))
                {
                    string[] arr = format.Split(new char[] { ';' });
                    if ((bool)arg)
                    {
                        return arr[0];
                    }
                    if (arr.Length == 2 || !string.IsNullOrEmpty(arr[1]))
                    {
                        return arr[1];
                    }
                    if (arr.Length > 2)
                    {
                        return arr[2];
                    }
                    return string.Empty;
                }
            }
            else if (!string.IsNullOrEmpty(format) && format.Length > 2 && format[0] == '|' && format[1] == '/')
            {
                // A map format has the shape |/key=text|/key=text|/fallback. The split leaves an
                // empty first piece, which sets the fallback to empty until a later piece without
                // '=' replaces it; the last such piece wins. With "|/1=On|/0=Off|/?", 0 gives
                // "Off" and 5 gives "?".
                string[] arr = format.Split(new string[] { "|/" }, StringSplitOptions.None);
                string str = string.Empty;
                if (arg != null)
                {
                    str = arg.ToString();
                }
                string voidRet = string.Empty;
                for (int i = 0; i < arr.Length; i++)
                {
                    int jj = arr[i].IndexOf('=');
                    if (jj > 0)
                    {
                        // A key matches only the whole text of the argument, ignoring case, so
                        // "10" does not match key "1".
                        if (str.Length == jj && string.Compare(str, 0, arr[i], 0, jj, StringComparison.InvariantCultureIgnoreCase) == 0)
                            return arr[i].Substring(jj + 1);
                    }
                    else
                        voidRet = arr[i];
                }   //end loop
                return voidRet;
            }

            return HandleOtherFormats(format, arg);
        }
        public object UnFormat(string format, string arg)
        {
            // Reads text back under the same format keys that Format writes; text that does not
            // fit the chosen format gives null.
            if (arg == null)
                return null;
            if (!string.IsNullOrEmpty(format) && format.Equals("timestamp"))
            {
                if (string.IsNullOrEmpty(arg))
                {
                    return null;
                }
                // Only text starting with a digit is read, so a leading '-' gives null.
                if (((arg[0] >= '0' && arg[0] <= '9')))
                {
                    int? i = StringUtilities.getIntValue(arg);
                    if (i.HasValue)
                    {
                        return ETCU.getTimeFromEpoch(i.Value);
                    }
                }
                return null;
            }
            if (!string.IsNullOrEmpty(format) && format.StartsWith("yyyyMMdd"))
            {
                if (string.IsNullOrEmpty(arg))
                {
                    return null;
                }
                DateTime dt;
                if (DateTime.TryParseExact(arg, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    return dt;
                return null;
            }
            if (!string.IsNullOrEmpty(format) && format.Equals("seconds"))
            {
                if (string.IsNullOrEmpty(arg))
                    return null;
                // Only text starting with a digit or '-' is parsed. "30" gives the current time
                // minus 30 seconds, which mirrors the "seconds" format that writes elapsed time as
                // now minus the value.
                if ((arg[0] >= '0' && arg[0] <= '9') || arg[0] == '-')
                {
                    int? i = StringUtilities.getIntValue(arg);
                    if (i.HasValue)
                    {
                        return DateTime.Now.AddSeconds(-i.Value);
                    }
                }
                return null;
            }
            if (!string.IsNullOrEmpty(format) && format.Equals("ts"))
            {
                if (string.IsNullOrEmpty(arg))
                    return null;
                if ((arg[0] >= '0' && arg[0] <= '9') || arg[0] == '-')
                {
                    int? i = StringUtilities.getIntValue(arg);
                    if (i.HasValue)
                    {
                        // "90" becomes a span of 1 minute 30 seconds, and a negative count gives a
                        // negative span.
                        return new TimeSpan(0, 0, i.Value);
                    }
                }
                return null;
            }
            if (!string.IsNullOrEmpty(format) && format.Length > 2 && format[0] == '|' && format[1] == '/')
            {
                string[] arr = format.Split(new string[] { "|/" }, StringSplitOptions.None);
                // Starting at 1 skips the empty piece before the first |/. Matching runs opposite
                // to Format: the text is compared, ignoring case, with the part after '=' and the
                // key before it is returned as a string. With |/1=On|/0=Off, "off" gives "0".
                // Pieces without '=' never match, so unknown text gives null rather than the
                // fallback.
                for (int i = 1; i < arr.Length; i++)
                {

                    int jj = arr[i].IndexOf('=');
                    if ((jj > 0) && (arg.Length == arr[i].Length - jj - 1) && (string.Compare(arg, 0, arr[i], jj + 1, arg.Length, StringComparison.InvariantCultureIgnoreCase) == 0))
                        return arr[i].Substring(0, jj);
                }
                return null;
            }
            if (!string.IsNullOrEmpty(format) && format.Equals("a"))
            {
                if (string.IsNullOrEmpty(arg))
                    return null;
                int ii;
                double v = StringUtilities.getDoubleValue(arg, 0, arg.Length, out ii);
                // The value is returned only when ii, filled by getDoubleValue, plus 1 equals the
                // text length; otherwise the result is null.
                if (ii + 1 != arg.Length)
                    return null;
                return v;
            }

            if (!string.IsNullOrEmpty(format) && format.Contains(";"))
            {
                string[] arr = format.Split(new char[] { ';' });
                // Unlike the map format, matching here is case-sensitive. With "yes;no", "yes"
                // gives true, "no" or blank text gives false, and "Yes" gives null.
                if (arg == arr[0])
                    return true;
                if (((arr.Length > 1 && arg == arr[1])) || string.IsNullOrEmpty(arg.Trim()))
                {
                    return false;
                }
                return null;
            }

            // Null, empty and unrecognised formats return the input text unchanged.
            return arg;

        }
        private string HandleOtherFormats(string format, object arg)
        {
            if (arg is IFormattable)
            {
                // The caller's format is applied under the instance culture; for example, 3.14159
                // with "F2" under the invariant culture gives 3.14.
                return ((IFormattable)arg).ToString(format, _defaultCulture);
            }
            return arg != null ? arg.ToString() : string.Empty;
        }
    }
}
