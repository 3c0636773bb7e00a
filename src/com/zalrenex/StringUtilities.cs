/*
 * Collects static text helpers: Latin-1 conversion between strings and bytes, lenient parsers that
 * pull numbers, dates and durations out of substrings, begin_end range handling, a translation
 * engine that expands [[...]] tokens, wildcard and grouping parsers, cron and duration wording
 * from localised date fields, number printing without exponents, escape handling and byte-level
 * find/replace. The integer and decimal scanners feed parseInt, parseBool, parseBeginEnd,
 * parseTime and getDoubleValue. getTranslation and resolveTranslationToken call each other
 * recursively and share a parents list that stops a name from expanding inside itself.
 * replaceInString and replaceInFile run countStringsInFile first and pass its match positions to
 * replaceInfile.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Resources;
using com.zalrenex.parser;
namespace com.zalrenex {

  /// <summary>
  /// Utils for strings
  /// </summary>
  /// <lang eng>General string cleaning and manipulation functions.</lang>
  public static class StringUtilities {
    /// <summary>
    /// Shared comparer that orders strings by descending ordinal value, because it calls
    /// StringComparer.Ordinal with its arguments swapped; it is handed out through
    /// OrdinalReverseComparer.
    /// </summary>
    private static StringUtilities.ReverseComparer<string> inverseOrdinal = new StringUtilities.ReverseComparer<string>(StringComparer.Ordinal);
    /// <summary>
    /// Single-byte Latin-1 encoding used by bytes2String, by string2Bytes when no encoding is
    /// given, and by the replace functions. It writes one byte per character, so byte offsets found
    /// in replaceInfile line up with character offsets in the decoded string.
    /// </summary>
    private static Encoding _encoding = Encoding.GetEncoding("iso-8859-1");
    /// <summary>
    /// Separator set for Split in interpretList and isCronFilesDifferent. Combined with
    /// RemoveEmptyEntries it makes CRLF, LF and CR endings all yield one entry per non-blank line.
    /// </summary>
    public static readonly char[] CRLN = new char[2]
    {
      '\r',
      '\n'
    };
    /// <summary>
    /// For getTranslation: show a visible missing translation like [[not_a_valid_key]]
    /// </summary>
    public static bool TranslationsShowMissing = true;
    /// <summary>
    /// Language that the char-typed getTimespanFormat compares against the requested one before it
    /// reloads _lastFormatSearchDateFields.
    /// </summary>
    private static string _lastFormatSearchLang = null;
    /// <summary>
    /// Date-field patterns (keys such as minute_other or minute_othershort) used by the char-typed
    /// getTimespanFormat overload.
    /// </summary>
    private static Dictionary<string, string> _lastFormatSearchDateFields = null;
    /// <summary>
    /// Type selectors for isPossibleChar and the replace functions: each one picks which bytes
    /// count as continuing a token after a match, and RIF_FILE also turns on case-folding of
    /// uppercase ASCII bytes in countStringsInFile.
    /// </summary>
    public static readonly int RIF_FILE = 0;
    public static readonly int RIF_ID = 1;
    public static readonly int RIF_ID_PART = 2;

    public static StringUtilities.ReverseComparer<string> OrdinalReverseComparer => StringUtilities.inverseOrdinal;

    public static CaseInsensitiveEqComparer CaseInsensitiveEqComparer => CaseInsensitiveEqComparer.Instance;

    public static Encoding get8BitEncoding() => StringUtilities._encoding;

    /// <summary>
    /// Date and time format of the device text files (ISO 8601 without zone).
    /// </summary>
    public static readonly string dateIsoFormat = "yyyy-MM-ddTHH:mm:ss";

    /// <summary>
    /// Decodes with the shared Latin-1 encoding. A null array gives null and an empty array gives
    /// string.Empty, so callers can tell a missing buffer from an empty one.
    /// </summary>
    public static string bytes2String(byte[] bs)
    {
      if (bs == null)
        return null;
      return bs.Length != 0 ? StringUtilities._encoding.GetString(bs) : string.Empty;
    }

    public static byte[] string2Bytes(string s) => StringUtilities.string2Bytes(s, null);

    /// <summary>
    /// Mirrors bytes2String: null maps to null, "" maps to a new empty array, and a null encoding
    /// falls back to Latin-1.
    /// </summary>
    public static byte[] string2Bytes(string s, Encoding encoding)
    {
      switch (s)
      {
        case null:
          return null;
        case "":
          return new byte[0];
        default:
          if (encoding == null)
            encoding = StringUtilities._encoding;
          return encoding.GetBytes(s);
      }
    }

    /// <summary>
    /// Linear scan from the front; null or empty builders return -1, the same as not found.
    /// </summary>
    public static int indexOf(StringBuilder sb, char c)
    {
      if (sb == null || sb.Length <= 0)
        return -1;
      for (int index = 0; index < sb.Length; ++index)
      {
        if (sb[index] == c)
          return index;
      }
      return -1;
    }

    /// <summary>
    /// Naive substring search over a StringBuilder. It returns -1 for null or empty s and when sb
    /// is shorter than s; otherwise it returns the start index of the first occurrence.
    /// </summary>
    public static int indexOf(StringBuilder sb, string s)
    {
      if (sb == null || s == null || (s.Length == 0 || sb.Length < s.Length))
        return -1;
      int matched = 0;
      for (int index = 0; index < sb.Length; ++index)
      {
        if (sb[index] == s[matched])
        {
          ++matched;
        }
        else
        {
          // On a mismatch after a partial match, steps back by the matched count so the loop
          // increment resumes one character after where the failed attempt began. Example: sb
          // "aab", s "ab": the mismatch at index 1 rewinds to 0, the loop moves to 1, then "ab"
          // matches and 2 - 2 + 1 = 1 is returned.
          index -= matched;
          matched = 0;
        }
        if (matched >= s.Length)
          return index - matched + 1;
      }
      return -1;
    }

    /// <summary>
    /// Scans backwards, so it returns the last position of c, or -1 for a null or empty builder.
    /// </summary>
    public static int lastIndexOf(StringBuilder sb, char c)
    {
      if (sb == null || sb.Length <= 0)
        return -1;
      for (int index = sb.Length - 1; index >= 0; --index)
      {
        if (sb[index] == c)
          return index;
      }
      return -1;
    }

    /// <summary>
    /// Joins the ToString of each item with separator. A null item becomes "" unless noNullsOrEmpty
    /// is set, in which case null and empty texts are skipped. While the accumulated text is still
    /// empty, an item replaces it without a separator, so ["", "a"] with "," gives "a".
    /// </summary>
    public static string Join<T>(string separator, IEnumerable<T> objects, bool noNullsOrEmpty)
    {
      string result = "";
      foreach (T obj in objects)
      {
        string s = string.Empty;
        if (obj != null)
        {
          s = obj.ToString();
          if (s == null)
            s = "";
        }
        else if (noNullsOrEmpty)
          continue;
        if (!noNullsOrEmpty || s.Length > 0)
          result = result.Length <= 0 ? s : result + separator + s;
      }
      return result;
    }

    /// <summary>
    /// Returns the index of the first entry, starting at beginIndex, that equals s or whose text
    /// before a final '*' is a prefix of s. Comparison is ordinal or per-char ToLower. An empty
    /// entry never matches, and "*" alone matches any s, including "".
    /// </summary>
    public static int indexInList(string s, string[] l, int beginIndex, bool caseSensitive)
    {
      if (s == null || l == null || l.Length == 0)
        return -1;
      for (int listIndex = beginIndex; listIndex < l.Length; ++listIndex)
      {
        string entry = l[listIndex];
        for (int charIndex = 0; charIndex < entry.Length; ++charIndex)
        {
          // The trailing-star test runs before the length test, so "ab*" also matches "ab" itself:
          // at charIndex 2 the star is found before s runs out.
          if (charIndex == entry.Length - 1 && entry[charIndex] == '*')
            return listIndex;
          if (charIndex >= s.Length || caseSensitive && entry[charIndex] != s[charIndex] || !caseSensitive && char.ToLower(entry[charIndex]) != char.ToLower(s[charIndex]))
            break;
          // A full match needs the last pattern char to be reached with both lengths equal; "abc"
          // does not match "abcd" unless it is written "abc*".
          if (charIndex == entry.Length - 1 && entry.Length == s.Length)
            return listIndex;
        }
      }
      return -1;
    }

    /// <summary>
    /// Wraps every item as before + item + after and concatenates the pieces with no separator.
    /// Example: "&lt;", "&gt;" and {"a", "", "b"} with allowEmpty false give "&lt;a&gt;&lt;b&gt;".
    /// </summary>
    public static string Join(string before, string after, IEnumerable<string> l, bool allowEmpty)
    {
      string result = "";
      foreach (string s in l)
      {
        if (allowEmpty || !string.IsNullOrEmpty(s))
          result = result + before + s + after;
      }
      return result;
    }

    /// <summary>
    /// Extension form over the whole string; null gives null instead of throwing.
    /// </summary>
    public static int? getIntValue(this string s)
    {
      if (s == null)
        return null;
      return StringUtilities.getIntValue(s, 0, s.Length);
    }

    /// <summary>
    /// Returns defaultValue when getIntValue finds no digits at all; text around the first number
    /// is ignored, so "x12y" gives 12.
    /// </summary>
    public static int parseInt(string s, int defaultValue)
    {
      int? intValue = StringUtilities.getIntValue(s);
      if (!intValue.HasValue)
        return defaultValue;
      return intValue.GetValueOrDefault();
    }

    /// <summary>
    /// Parses "begin_end" ranges. Null or empty gives {0, int.MaxValue}; "5" gives {5, 5}; "3_7"
    /// gives {3, 7}; "3_" gives {3, int.MaxValue} because the empty end part falls back to
    /// MaxValue; "5:" also gives {5, int.MaxValue} because of the trailing colon. Negative values
    /// are left for updateBeginEnd to count from the end.
    /// </summary>
    public static int[] parseBeginEnd(string s)
    {
      int[] beginEnd = new int[2]{ 0, int.MaxValue };
      if (!string.IsNullOrEmpty(s))
      {
        string[] parts = s.Split('_');
        beginEnd[0] = StringUtilities.parseInt(parts[0], 0);
        beginEnd[1] = parts.Length > 1 ? StringUtilities.parseInt(parts[1], int.MaxValue) : (!parts[0].EndsWith(":") ? beginEnd[0] : int.MaxValue);
      }
      return beginEnd;
    }

    /// <summary>
    /// Same parse, then resolves negatives and clamps the end against max through updateBeginEnd.
    /// </summary>
    public static int[] parseBeginEnd(string s, int max)
    {
      return StringUtilities.updateBeginEnd(StringUtilities.parseBeginEnd(s), max);
    }

    /// <summary>
    /// True when any of the ranges contains n once each range is resolved against max.
    /// </summary>
    public static bool isInBeginEnds(int[][] beginend, int n, int max)
    {
      for (int index = 0; index < beginend.Length; ++index)
      {
        if (StringUtilities.isInBeginEnd(beginend[index], n, max))
          return true;
      }
      return false;
    }

    public static bool isInBeginEnd(int[] beginend, int n, int max)
    {
      // Works on a copy so the caller's stored range keeps its negative, relative form.
      beginend = StringUtilities.updateNewBeginEnd(beginend, max);
      return n >= beginend[0] && n <= beginend[1];
    }

    /// <summary>
    /// Copies the two values into a new array before updating, so updateBeginEnd's in-place edits
    /// do not reach the caller's array.
    /// </summary>
    public static int[] updateNewBeginEnd(int[] beginEnd, int max)
    {
      return StringUtilities.updateBeginEnd(new int[2]
      {
        beginEnd[0],
        beginEnd[1]
      }, max);
    }

    /// <summary>
    /// Resolves a range in place against the highest valid index max. A negative value counts from
    /// the end (-1 means max), and an end above max is clamped. Example: max 9 with {-3, -1}
    /// becomes {7, 9}; {2, int.MaxValue} becomes {2, 9}. It returns null when both values are still
    /// negative after resolving; otherwise any remaining negative is raised to 0.
    /// </summary>
    public static int[] updateBeginEnd(int[] res, int max)
    {
      if (res[0] < 0)
        res[0] = max + 1 + res[0];
      if (res[1] > max)
        res[1] = max;
      if (res[1] < 0)
        res[1] = max + 1 + res[1];
      if (res[0] < 0 && res[1] < 0)
        return null;
      if (res[0] < 0)
        res[0] = 0;
      if (res[1] < 0)
        res[1] = 0;
      return res;
    }

    /// <summary>
    /// Returns true, ignoring case, for "1", "true", "on", "yes", "oui", "vrai", any text starting
    /// with "enable", or text starting with a digit whose leading number is above zero ("10abc"
    /// gives true, "0" gives false). value must be non-null: every Equals is false for null and
    /// StartsWith then dereferences it.
    /// </summary>
    public static bool parseBool(string value)
    {
      if ("1".Equals(value, StringComparison.OrdinalIgnoreCase) || "true".Equals(value, StringComparison.OrdinalIgnoreCase) || ("on".Equals(value, StringComparison.OrdinalIgnoreCase) || "yes".Equals(value, StringComparison.OrdinalIgnoreCase)) || ("oui".Equals(value, StringComparison.OrdinalIgnoreCase) || "vrai".Equals(value, StringComparison.OrdinalIgnoreCase) || (value.StartsWith("enable", StringComparison.OrdinalIgnoreCase) || value.Length > 0 && char.IsDigit(value[0]) && StringUtilities.parseInt(value, 0) > 0)))
        return true;
      return false;
    }

    /// <summary>
    /// Range form of parseInt; the offset and length rules are those of getIntValue.
    /// </summary>
    public static int parseInt(string s, int offset, int length, int defaultValue)
    {
      int? intValue = StringUtilities.getIntValue(s, offset, length);
      if (!intValue.HasValue)
        return defaultValue;
      return intValue.GetValueOrDefault();
    }

    /// <summary>
    /// Returns defaultValue when no digit is found; otherwise the first number in s, with its sign
    /// and decimal part.
    /// </summary>
    public static Decimal parseDecimal(string s, Decimal defaultValue)
    {
      Decimal? decimalValue = StringUtilities.getDecimalValue(s);
      if (!decimalValue.HasValue)
        return defaultValue;
      return decimalValue.GetValueOrDefault();
    }

    public static Decimal parseDecimal(string s, int offset, int length, Decimal defaultValue)
    {
      int endIndex;
      // endIndex is required by the callee's signature; its value is not used here.
      Decimal? decimalValue = StringUtilities.getDecimalValue(s, offset, length, out endIndex);
      if (!decimalValue.HasValue)
        return defaultValue;
      return decimalValue.GetValueOrDefault();
    }

    public static int? getIntValue(string s, int offset, int length)
    {
      int endIndex;
      return StringUtilities.getIntValue(s, offset, length, out endIndex);
    }

    /// <summary>
    /// Lenient integer scan over s[offset .. offset+length). Characters before the first digit are
    /// skipped except that a '-' is remembered; digits are then accumulated until the first
    /// non-digit. Example: "ab-12x3" gives -12, while "- 5" gives 5 because the minus is not
    /// directly before the digit. It returns null when the range holds no digit. endIndex ends on
    /// the character that stopped the scan, or on the last index of the range.
    /// </summary>
    public static int? getIntValue(string s, int offset, int length, out int endIndex)
    {
      endIndex = offset;
      if (string.IsNullOrEmpty(s))
        return null;
      // A length that runs past the end is cut to the remaining characters, so callers may pass
      // s.Length together with a non-zero offset.
      if (length + offset > s.Length)
        length = s.Length - offset;
      if (offset < 0 || length < 0 || offset + length > s.Length)
        return null;
      int firstDigit = -1;
      int minusIndex = -2;
      int value = 0;
      for (int index = offset; index < offset + length; ++index)
      {
        endIndex = index;
        // The char is cast to a byte and '0' (48) is subtracted; any result from 0 to 9 is taken
        // as a digit.
        int digit = (byte) s[index] - 48;
        if (digit >= 0 && digit <= 9)
        {
          value = value * 10 + digit;
          if (firstDigit < 0)
            firstDigit = index;
        }
        else if (s[index] == '-' && firstDigit < 0)
          minusIndex = index;
        else if (firstDigit >= 0)
          break;
      }
      if (firstDigit < 0)
        return null;
      // minusIndex starts at -2, not -1, so a number that begins at index 0 is not read as
      // negative; only a '-' right before the first digit negates.
      return minusIndex == firstDigit - 1 ? -value : value;
    }

    /// <summary>
    /// s must be non-null, because s.Length is read before any check.
    /// </summary>
    public static long? getLongValue(this string s)
    {
      return StringUtilities.getLongValue(s, 0, s.Length);
    }

    public static long? getLongValue(string s, int offset, int length)
    {
      int endIndex;
      return StringUtilities.getLongValue(s, offset, length, out endIndex);
    }

    /// <summary>
    /// Same scanning rules as the int version of getIntValue, but accumulates into a long.
    /// </summary>
    public static long? getLongValue(string s, int offset, int length, out int endIndex)
    {
      endIndex = offset;
      if (string.IsNullOrEmpty(s))
        return null;
      if (length + offset > s.Length)
        length = s.Length - offset;
      if (offset < 0 || length < 0 || offset + length > s.Length)
        return null;
      int firstDigit = -1;
      int minusIndex = -2;
      long value = 0;
      for (int index = offset; index < offset + length; ++index)
      {
        endIndex = index;
        int digit = (byte) s[index] - 48;
        if (digit >= 0 && digit <= 9)
        {
          value = value * 10L + digit;
          if (firstDigit < 0)
            firstDigit = index;
        }
        else if (s[index] == '-' && firstDigit < 0)
          minusIndex = index;
        else if (firstDigit >= 0)
          break;
      }
      if (firstDigit < 0)
        return null;
      return minusIndex == firstDigit - 1 ? -value : value;
    }

    /// <summary>
    /// s must be non-null, because s.Length is read before any check.
    /// </summary>
    public static long? parseHexValue(this string s)
    {
      return StringUtilities.parseHexValue(s, 0, s.Length);
    }

    public static long? parseHexValue(string s, int offset, int length)
    {
      int endIndex;
      return StringUtilities.parseHexValue(s, offset, length, out endIndex);
    }

    /// <summary>
    /// Hex scan with the same skip-and-stop rules as getIntValue, accepting 0-9, A-F and a-f.
    /// Unlike the decimal scanners, endIndex ends one past the last consumed hex digit, and it is
    /// reset to offset when no digit is found. Example: "x1aF;" gives 0x1AF (431) with endIndex 4.
    /// </summary>
    public static long? parseHexValue(string s, int offset, int length, out int endIndex)
    {
      endIndex = offset;
      if (string.IsNullOrEmpty(s))
        return null;
      if (length + offset > s.Length)
        length = s.Length - offset;
      if (offset < 0 || length < 0 || offset + length > s.Length)
        return null;
      int firstDigit = -1;
      int minusIndex = -2;
      long value = 0;
      for (int index = offset; index < offset + length; ++index)
      {
        endIndex = index + 1;
        long digit = (byte) s[index] - 48;
        if (digit >= 0L && digit <= 9L)
        {
          value = value * 16L + digit;
          if (firstDigit < 0)
            firstDigit = index;
        }
        else if (s[index] == '-' && firstDigit < 0)
          minusIndex = index;
        else
        {
          // Tests for A-F first; a char past 'F' is retried as a lowercase letter, and characters
          // below 'A' give negatives that fall outside 0..5.
          long letter = (byte) s[index] - 65;
          if (letter > 5L)
            letter = (byte) s[index] - 97;
          if (letter >= 0L && letter <= 5L)
          {
            value = value * 16L + letter + 10L;
            if (firstDigit < 0)
              firstDigit = index;
          }
          else if (firstDigit >= 0)
          {
            endIndex = index;
            break;
          }
        }
      }
      if (firstDigit < 0)
      {
        endIndex = offset;
        return null;
      }
      return minusIndex == firstDigit - 1 ? -value : value;
    }

    /// <summary>
    /// Reads pairs of uppercase hex digits (0-9, A-F only) into bytes. When allowErrors is false it
    /// stops at the first invalid character. When it is true the invalid character is skipped and
    /// pairing restarts at the next one, so "0A FF" gives {0x0A, 0xFF}. A final unpaired character
    /// is ignored.
    /// </summary>
    public static byte[] parseByteArray(string s, int offset, int length, bool allowErrors)
    {
      // length is turned into an exclusive end index and clamped to the string.
      length += offset;
      if (length > s.Length)
        length = s.Length;
      List<byte> byteList = new List<byte>();
      // Stops one short of the end so that s[index + 1] always exists for the low nibble.
      for (int index = offset; index < length - 1; ++index)
      {
        byte value;
        if (s[index] >= '0' && s[index] <= '9')
          value = (byte) ((uint) (s[index] - 48) << 4);
        else if (s[index] >= 'A' && s[index] <= 'F')
        {
          value = (byte) ((uint) (s[index] - 65 + 10) << 4);
        }
        else
        {
          if (!allowErrors)
            break;
          continue;
        }
        if (s[index + 1] >= '0' && s[index + 1] <= '9')
          value += (byte) (s[index + 1] - 48U);
        else if (s[index + 1] >= 'A' && s[index + 1] <= 'F')
        {
          value += (byte) (s[index + 1] - 65 + 10);
        }
        else
        {
          if (!allowErrors)
            break;
          continue;
        }
        byteList.Add(value);
        // Skips the low-nibble character that was just used; with the loop increment this moves to
        // the next pair.
        ++index;
      }
      return byteList.ToArray();
    }

    /// <summary>
    /// Returns double.NaN instead of null for null input or text without digits, so callers test
    /// with double.IsNaN.
    /// </summary>
    public static double getDoubleValue(string s)
    {
      int endIndex = 0;
      if (s == null)
        return double.NaN;
      return StringUtilities.getDoubleValue(s, 0, s.Length, out endIndex);
    }

    /// <summary>
    /// Delegates to the decimal scanner and converts the result, so the parsing rules are those of
    /// getDecimalValue.
    /// </summary>
    public static double getDoubleValue(string s, int offset, int length, out int endIndex)
    {
      Decimal? decimalValue = StringUtilities.getDecimalValue(s, offset, length, out endIndex);
      if (decimalValue.HasValue)
        return (double) decimalValue.GetValueOrDefault();
      return double.NaN;
    }

    /// <summary>
    /// Extension form over the whole string; null gives null.
    /// </summary>
    public static Decimal? getDecimalValue(this string s)
    {
      if (s == null)
        return null;
      int endIndex;
      return StringUtilities.getDecimalValue(s, 0, s.Length, out endIndex);
    }

    /// <summary>
    /// Lenient decimal scan. Before the first digit, a '-' or '.' is remembered and other
    /// characters are skipped. After it, digits extend the integer part until a '.', and later
    /// digits add digit / 10^(distance from the dot). A second '.' or any other character stops the
    /// scan. Example: "x12.50" gives 12.5, and "-.5" gives -0.5 because the minus sits directly
    /// before the dot that precedes the first digit.
    /// </summary>
    public static Decimal? getDecimalValue(string s, int offset, int length, out int endIndex)
    {
      endIndex = -1;
      if (string.IsNullOrEmpty(s))
        return null;
      // length becomes an exclusive end index clamped to s.Length; offset equal to that end yields
      // an empty range and so null.
      length += offset;
      if (length > s.Length)
        length = s.Length;
      if (offset < 0 || offset > length)
        return null;
      int firstDigit = -1;
      int minusIndex = -2;
      int dotIndex = -2;
      Decimal value = 0M;
      for (int index = offset; index < length; ++index)
      {
        endIndex = index;
        int digit = (byte) s[index] - 48;
        if (firstDigit < 0)
        {
          if (digit >= 0 && digit <= 9)
          {
            firstDigit = index;
            value = digit;
            // A dot directly before the first digit makes that digit the first fractional one, as
            // in ".25", which gives 0.2 then 0.25.
            if (dotIndex == index - 1)
              value /= new Decimal(10);
          }
          else if (s[index] == '-' && firstDigit < 0)
            minusIndex = index;
          else if (s[index] == '.')
            dotIndex = index;
        }
        else if (digit >= 0 && digit <= 9)
        {
          if (dotIndex < 0)
            value = value * new Decimal(10) + digit;
          else
            value += (Decimal) digit / (Decimal) Math.Pow(10.0, index - dotIndex);
        }
        else if (dotIndex < 0 && s[index] == '.')
          dotIndex = index;
        else
          return minusIndex == firstDigit - 1 || minusIndex == dotIndex - 1 ? -value : value;
      }
      if (firstDigit < 0)
        return null;
      return minusIndex == firstDigit - 1 || minusIndex == dotIndex - 1 ? -value : value;
    }

    /// <summary>
    /// Splits text into non-blank, trimmed lines, and each line into trimmed cells on separator, up
    /// to maxColumns cells; the last allowed column takes the rest of the line. Empty cells between
    /// adjacent separators are dropped, so "a;;b" gives {"a", "b"}. maxColumns of zero or less
    /// means 1000. With maxColumnsFromFirstLine, the cell count of the first stored row becomes the
    /// limit for the rows after it.
    /// </summary>
    public static List<List<string>> interpretList(string lines, int maxColumns, string separator, bool maxColumnsFromFirstLine)
    {
      List<List<string>> rows = new List<List<string>>();
      if (maxColumns <= 0)
        maxColumns = 1000;
      foreach (string rawLine in lines.Split(StringUtilities.CRLN, StringSplitOptions.RemoveEmptyEntries))
      {
        string line = rawLine.Trim();
        int startIndex = 0;
        List<string> cells = new List<string>();
        while (cells.Count < maxColumns && startIndex < line.Length)
        {
          int sepIndex = line.IndexOf(separator, startIndex);
          // When only one column is left, the separator search is replaced by the line end, so
          // with maxColumns 2, "a;b;c" gives {"a", "b;c"}.
          if (maxColumns == cells.Count + 1)
            sepIndex = line.Length;
          if (sepIndex > startIndex)
          {
            string cell = line.Substring(startIndex, sepIndex - startIndex).Trim();
            cells.Add(cell);
            startIndex = sepIndex + separator.Length;
          }
          else if (sepIndex == startIndex)
          {
            // A separator right at the current position produces no cell; the scan just moves past
            // it.
            startIndex = sepIndex + separator.Length;
          }
          else
          {
            if (sepIndex >= 0 || startIndex >= line.Length)
              break;
            // No separator remains, so the rest of the line becomes the last cell.
            string cell = line.Substring(startIndex, line.Length - startIndex).Trim();
            cells.Add(cell);
            break;
          }
        }
        if (cells.Count > 0)
        {
          // Lines that yield no cells are not stored, so the first row that does have cells sets
          // the limit.
          if (rows.Count == 0 & maxColumnsFromFirstLine)
            maxColumns = cells.Count;
          rows.Add(cells);
        }
      }
      return rows;
    }

    /// <summary>
    /// Extracts up to six numbers separated by any non-digit characters and builds a DateTime from
    /// them. One or two numbers are read as compact forms: yyyyMMdd, yyyyMM or a bare year,
    /// optionally followed by HHmmss. Three numbers are year, month and day; five or six numbers
    /// add hour, minute and second. A count of four leaves the year at -1 and so returns null, as
    /// do out-of-range fields and values the DateTime constructor rejects.
    /// </summary>
    public static DateTime? parseDateTime(string s, int offset, int length, out int endIndex)
    {
      endIndex = -1;
      if (string.IsNullOrEmpty(s))
        return null;
      // A negative length means "to the end of the string from offset".
      if (length < 0)
        length = s.Length - offset;
      if (length == 0)
        return null;
      int[] parts = new int[6];
      if (offset < 0 || length < 0 || offset + length > s.Length)
        return null;
      int firstDigit = -1;
      int numberBegin = -1;
      int current = 0;
      int count = 0;
      for (int position = offset; position < offset + length; ++position)
      {
        endIndex = position;
        int digit = (byte) s[position] - 48;
        if (digit >= 0 && digit <= 9)
        {
          current = current * 10 + digit;
          if (firstDigit < 0)
            firstDigit = position;
          if (numberBegin < 0)
            numberBegin = position;
          // A run of digits is cut once it passes seven digits, so a 14-digit run yyyyMMddHHmmss
          // splits into an 8-digit date part and a 6-digit time part.
          if (current > 9999999)
          {
            parts[count++] = current;
            current = 0;
            if (count >= 6)
              break;
            numberBegin = -1;
          }
        }
        else if (firstDigit >= 0 && numberBegin >= 0)
        {
          parts[count++] = current;
          current = 0;
          if (count >= 6)
            break;
          numberBegin = -1;
        }
      }
      if (firstDigit < 0)
        return null;
      // Stores a number that ends at the end of the range, since no separator followed it.
      if (count < 6 && numberBegin >= 0)
        parts[count++] = current;
      int year = -1;
      int month = 1;
      int day = 1;
      int hour = 0;
      int minute = 0;
      int second = 0;
      if (count > 0 && count <= 2)
      {
        if (parts[0] > 9999)
        {
          if (parts[0] > 999999)
          {
            year = parts[0] / 10000;
            // For an eight-digit value n: year = n / 10000, month = the fifth and sixth digits,
            // and day = n mod 100.
            month = parts[0] / 100 - parts[0] / 10000 * 100;
            day = parts[0] - parts[0] / 100 * 100;
          }
          else
          {
            year = parts[0] / 100;
            month = parts[0] - parts[0] / 100 * 100;
          }
        }
        else
          year = parts[0];
        if (count > 1)
        {
          // HHmmss split: 134502 gives hour 13, minute 45, second 2.
          hour = parts[1] / 10000;
          minute = parts[1] / 100 - parts[1] / 10000 * 100;
          second = parts[1] - parts[1] / 100 * 100;
        }
      }
      else if (count == 3)
      {
        year = parts[0];
        month = parts[1];
        day = parts[2];
      }
      else if (count >= 5)
      {
        year = parts[0];
        month = parts[1];
        day = parts[2];
        hour = parts[3];
        minute = parts[4];
        if (count == 6)
          second = parts[5];
      }
      // A coarse range check that lets hour 24 and minute or second 60 through; the constructor
      // below rejects those, and the catch turns the rejection into null.
      if (year <= 0 || month < 1 || (month > 12 || day < 1) || (day > 31 || hour < 0 || (hour > 24 || minute < 0) || (minute > 60 || second < 0 || second > 60)))
        return null;
      try
      {
        return new DateTime(year, month, day, hour, minute, second);
      }
      catch
      {
      }
      return null;
    }

    /// <summary>
    /// Parses a duration into a TimeSpan. A single part is seconds, possibly fractional ("90.5").
    /// Two parts without a dot in the second are hours:minutes, where the first part may be
    /// days.hours ("2:30" gives 9000 s; "1.2:30" gives 1 day, 2 h, 30 min). Otherwise the last part
    /// is seconds, the one before it minutes and, if present, the one before that hours or
    /// days.hours ("5:30.5" gives 330.5 s; "1:02:03.5" gives 3723.5 s). Parts beyond the last three
    /// are ignored.
    /// </summary>
    public static TimeSpan? parseTime(string time)
    {
      try
      {
        if (string.IsNullOrEmpty(time))
          return null;
        string[] parts = time.Split(':');
        double seconds = double.NaN;
        if (parts.Length == 1)
        {
          seconds = StringUtilities.getDoubleValue(parts[0]);
        }
        else if (time.Length > 1)
        {
          if (parts.Length == 2 && parts[1].IndexOf('.') < 0)
          {
            int? intValue = StringUtilities.getIntValue(parts[1]);
            if (intValue.HasValue)
              seconds = intValue.Value * 60;
            int dotIndex = parts[0].IndexOf('.');
            if (dotIndex >= 0)
            {
              // Reads the number after the dot as hours; the over-long length is clamped by
              // getIntValue.
              intValue = StringUtilities.getIntValue(parts[0], dotIndex + 1, parts[0].Length);
              if (intValue.HasValue)
                seconds += intValue.Value * 3600;
              // getIntValue stops at the dot, so this reads the leading day count.
              intValue = StringUtilities.getIntValue(parts[0]);
              if (intValue.HasValue)
                seconds += intValue.Value * 3600 * 24;
            }
            else
            {
              intValue = StringUtilities.getIntValue(parts[0]);
              if (intValue.HasValue)
                seconds += intValue.Value * 3600;
            }
          }
          else
          {
            seconds = StringUtilities.getDoubleValue(parts[parts.Length - 1]);
            int? intValue = StringUtilities.getIntValue(parts[parts.Length - 2]);
            if (intValue.HasValue)
              seconds += intValue.Value * 60;
            if (parts.Length > 2)
            {
              int dotIndex = parts[parts.Length - 3].IndexOf('.');
              if (dotIndex >= 0)
              {
                intValue = StringUtilities.getIntValue(parts[parts.Length - 3], dotIndex + 1, parts[parts.Length - 3].Length);
                if (intValue.HasValue)
                  seconds += intValue.Value * 3600;
                intValue = StringUtilities.getIntValue(parts[parts.Length - 3]);
                if (intValue.HasValue)
                  seconds += intValue.Value * 3600 * 24;
              }
              else
              {
                intValue = StringUtilities.getIntValue(parts[parts.Length - 3]);
                if (intValue.HasValue)
                  seconds += intValue.Value * 3600;
              }
            }
          }
        }
        if (double.IsNaN(seconds))
          return null;
        // Converts seconds to 100-nanosecond ticks (10,000,000 per second), rounding to the
        // nearest tick.
        return new TimeSpan((long) Math.Round(seconds * 10000000.0));
      }
      catch
      {
      }
      return null;
    }

    /// <summary>
    /// Finds the first run of exactly 12 or 14 consecutive digits at or after index that parses as
    /// yyyyMMddHHmmss. It returns that DateTime with begin and len set, or DateTime.MinValue with
    /// both set to -1. Nothing is searched unless more than 12 characters remain after index.
    /// </summary>
    public static DateTime findDate(string s, int index, out int begin, out int len)
    {
      DateTime result = DateTime.MinValue;
      begin = -1;
      len = -1;
      if (s != null && s.Length - index > 12)
      {
        int digitsBegin = -1;
        int digitsLength = -1;
        // Runs one step past the end so that a digit run ending at the last character is still
        // closed and checked.
        for (int position = index; position <= s.Length; ++position)
        {
          if (position < s.Length && char.IsDigit(s, position))
          {
            if (digitsBegin < 0)
              digitsBegin = position;
            digitsLength = position - digitsBegin + 1;
          }
          else if (digitsBegin >= 0)
          {
            if (digitsLength == 12 || digitsLength == 14)
            {
              string digits = s.Substring(digitsBegin, digitsLength);
              if (digitsLength == 12)
                digits = digits[0] < '7' ? "20" + digits : "19" + digits;
              if (DateTime.TryParseExact(digits, "yyyyMMddHHmmss", null, DateTimeStyles.AssumeLocal, out result))
              {
                begin = digitsBegin;
                len = digitsLength;
                break;
              }
            }
            // A run that has the wrong length or fails to parse is dropped, and the search
            // continues with the next run.
            digitsBegin = -1;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Normalises a sensor name to a three-letter prefix, a four-character model, a dash and an
    /// eight-digit number (16 characters). Names already in that form are returned as is; anything
    /// that cannot be mapped gives null. Example: "AB1234-56" has prefix "AB" and model "1234", and
    /// becomes "IAB1234-00000056".
    /// </summary>
    public static string normalizeSensorName(this string sensorName)
    {
      if (string.IsNullOrEmpty(sensorName))
        return null;
      if (sensorName.Length == 16 && sensorName[7] == '-' && (char.IsLetter(sensorName[0]) && char.IsLetter(sensorName[1])) && char.IsLetter(sensorName[2]) && char.IsDigit(sensorName[8]))
        return sensorName;
      int dashIndex = sensorName.IndexOf("-");
      // Rejects early only when all three conditions hold; other malformed names reach the later
      // checks, which still return null unless a prefix and a four-character model are found.
      if (dashIndex <= 1 && dashIndex + 1 >= sensorName.Length && !char.IsLetter(sensorName[0]))
        return null;
      // Reads the number after the dash leniently, so non-digits before it are skipped; the length
      // past the end is clamped by getIntValue.
      int? number = StringUtilities.getIntValue(sensorName, dashIndex + 1, sensorName.Length);
      if (number.HasValue)
      {
        string prefix = null;
        string model;
        // The prefix is everything before the first digit that comes ahead of the dash; with no
        // digit there the prefix stays null and the name is rejected.
        for (int index = 0; index < dashIndex; ++index)
        {
          if (prefix == null && char.IsDigit(sensorName[index]))
          {
            prefix = sensorName.Substring(0, index);
            break;
          }
        }
        // Exactly four characters must lie between the end of the prefix and the dash, and only
        // prefixes of one to three characters are padded or kept.
        if (!string.IsNullOrEmpty(prefix) && dashIndex - prefix.Length == 4)
        {
          model = sensorName.Substring(prefix.Length, 4);
          if (prefix.Length == 1)
            return "IJ" + prefix + model + "-" + number.Value.ToString("00000000");
          if (prefix.Length == 2)
            return "I" + prefix + model + "-" + number.Value.ToString("00000000");
          if (prefix.Length == 3)
            return prefix + model + "-" + number.Value.ToString("00000000");
        }
      }
      return null;
    }

    /// <summary>
    /// Returns the value of s[begin .. begin+length) when every character is an ASCII digit, and -1
    /// otherwise or for bad arguments. length is clamped to the string, and an empty range returns
    /// 0. Example: ("x123", 1, 10) gives 123.
    /// </summary>
    public static int isAllDigit(string s, int begin, int length)
    {
      if (s == null || s.Length < begin || (begin < 0 || length < 0))
        return -1;
      if (length > s.Length - begin)
        length = s.Length - begin;
      int value = 0;
      for (int index = begin; index < length + begin; ++index)
      {
        if (s[index] < 48 || s[index] > 57)
          return -1;
        value = value * 10 + (s[index] - 48);
      }
      return value;
    }

    public static string getTranslation(string name, string ifNoValue, CultureInfo culture, ResourceManager[] trans)
    {
      // Wraps each ResourceManager as a translation provider, so every overload ends up in the
      // same provider-based lookup.
      ITranslationProvider[] transFromResource = TranslationProviderFromResource.fromResources(trans);
      return StringUtilities.getTranslation(name, ifNoValue, culture, transFromResource, null, null);
    }

    public static string getTranslation(string name, string ifNoValue, CultureInfo culture, ITranslationProvider[] trans)
    {
      return StringUtilities.getTranslation(name, ifNoValue, culture, trans, null, null);
    }

    /// <summary>
    /// Changes case with culture's TextInfo. upperFirst applies to the first letter, found after
    /// skipping leading non-letters, and upperNext to everything after it; null leaves that part
    /// unchanged. When both flags are set and equal, the whole string is upper- or lower-cased.
    /// Example: ("  aBC", true, false) gives "  Abc". Strings with no letter come back unchanged.
    /// </summary>
    public static string transformString(string s, bool? upperFirst, bool? upperNext, CultureInfo culture)
    {
      if (culture == null)
        culture = CultureInfo.CurrentCulture;
      if (string.IsNullOrEmpty(s))
        return s;
      if (!upperFirst.HasValue && !upperNext.HasValue)
        return s;
      if (upperFirst.GetValueOrDefault() == upperNext.GetValueOrDefault() & upperFirst.HasValue == upperNext.HasValue)
      {
        if (upperFirst.GetValueOrDefault() & upperFirst.HasValue)
          return culture.TextInfo.ToUpper(s);
        return culture.TextInfo.ToLower(s);
      }
      int index;
      for (index = 0; index < s.Length && !char.IsLetter(s[index]); ++index)
        ;
      if (index >= s.Length)
        return s;
      char first = upperFirst.HasValue ? (upperFirst.Value ? culture.TextInfo.ToUpper(s[index]) : culture.TextInfo.ToLower(s[index])) : s[index];
      string rest = upperNext.HasValue ? (upperNext.Value ? culture.TextInfo.ToUpper(s.Substring(index + 1)) : culture.TextInfo.ToLower(s.Substring(index + 1))) : s.Substring(index + 1);
      return (index > 0 ? s.Substring(0, index) : "") + first.ToString() + rest;
    }

    /// <summary>
    /// Locates and describes the first [[...]] token at or after start. Because no values are
    /// passed, a numeric placeholder yields null, as does text with no complete token. An empty
    /// "[[]]" returns a token whose fields are still reset.
    /// </summary>
    public static TranslationToken resolveTranslationToken(string text, int start, CultureInfo culture, ITranslationProvider[] trans)
    {
      TranslationToken outToken = new TranslationToken();
      if (StringUtilities.resolveTranslationToken("", text, start, null, culture, trans, null, null, outToken) >= 0)
        return outToken;
      return null;
    }

    /// <summary>
    /// Handles one [[...]] token from start: the text before it is copied to sb, and the returned
    /// index lies just after "]]", or is -1 when no token or value applies. A leading '&gt;' or
    /// '&lt;' sets upper or lower case for the first letter, and a second one sets it for the rest
    /// ("[[&gt;&lt;x]]"). An all-digit name is a placeholder into values. Otherwise name=a=b, or
    /// name==;a;b with a custom separator, supplies parameters, which are passed as values when the
    /// name is translated.
    /// </summary>
    public static int resolveTranslationToken(string name, string text, int start, StringBuilder sb, CultureInfo culture, ITranslationProvider[] trans, List<string> parents, string[] values, TranslationToken outToken)
    {
      if (outToken != null)
        outToken.reset();
      int startIndex = text.IndexOf("[[", start);
      if (startIndex < 0)
        return -1;
      int endIndex = text.IndexOf("]]", startIndex);
      if (endIndex < 0)
        return -1;
      if (sb != null && startIndex > start)
        sb.Append(text, start, startIndex - start);
      // "[[]]" has nothing inside, so it is copied unchanged into the output and scanning goes on
      // after it.
      if (endIndex <= startIndex + 2)
      {
        if (sb != null)
          sb.Append(text, startIndex, endIndex - startIndex + 2);
        return endIndex + 2;
      }
      if (outToken != null)
      {
        outToken.begin = startIndex;
        outToken.end = endIndex;
      }
      bool? upperFirst = null;
      bool? upperNext = null;
      string inner = text.Substring(startIndex + 2, endIndex - startIndex - 2);
      // The missing-translation text is built before the case markers are stripped, so the
      // placeholder shows exactly what was written.
      string missing = StringUtilities.TranslationsShowMissing ? "[[" + inner + "]]" : "";
      if (inner.Length > 0 && inner[0] == '>')
      {
        upperFirst = true;
        inner = inner.Substring(1);
      }
      else if (inner.Length > 0 && inner[0] == '<')
      {
        upperFirst = false;
        inner = inner.Substring(1);
      }
      if (inner.Length > 0 && inner[0] == '>')
      {
        upperNext = true;
        inner = inner.Substring(1);
      }
      else if (inner.Length > 0 && inner[0] == '<')
      {
        upperNext = false;
        inner = inner.Substring(1);
      }
      if (outToken != null)
      {
        outToken.upperFirst = upperFirst;
        outToken.upperNext = upperNext;
      }
      bool allDigits = true;
      foreach (char ch in inner)
      {
        if (!char.IsDigit(ch))
        {
          allDigits = false;
          break;
        }
      }
      if (allDigits)
      {
        int valueIndex = int.Parse(inner);
        if (outToken != null)
          outToken.digit = valueIndex;
        // When values is absent or too short, the method falls through to return -1, which ends
        // the caller's resolution loop.
        if (values != null && values.Length > valueIndex)
        {
          if (outToken != null)
            outToken.resolved = values[valueIndex];
          if (sb != null)
            sb.Append(values[valueIndex]);
          return endIndex + 2;
        }
      }
      else
      {
        if (outToken != null)
          outToken.innerName = inner;
        // Creates the cycle-guard list only when translating and seeds it with the outer name, so
        // a token that refers back to its own key resolves to empty.
        if (parents == null && trans != null)
        {
          parents = new List<string>();
          parents.Add(name);
        }
        int eqIndex = inner.IndexOf('=');
        string[] parameters = null;
        if (eqIndex > 0)
        {
          char separator = '=';
          // A doubled '=' means the next character is the parameter separator: "name==;a;b" splits
          // "a;b" on ';'.
          if (inner.Length > eqIndex + 2 && inner[eqIndex + 1] == '=')
          {
            separator = inner[eqIndex + 2];
            parameters = inner.Substring(eqIndex + 3).Split(separator);
          }
          else
            parameters = inner.Substring(eqIndex + 1).Split(separator);
          inner = inner.Substring(0, eqIndex);
          if (outToken != null)
            outToken.innerName = inner;
          if (outToken != null)
            outToken.mvalues = parameters;
          if (trans != null)
          {
            for (int index = 0; index < parameters.Length; ++index)
            {
              string parameter = parameters[index];
              // A parameter ":3" takes values[3], or "" when it is out of range; a parameter
              // ":key" is replaced by the translation of key, with this token's case markers
              // applied.
              if (parameter.Length > 1 && parameter[0] == ':')
              {
                bool isIndex = true;
                for (int charIndex = 1; charIndex < parameter.Length; ++charIndex)
                {
                  if (!char.IsDigit(parameter[charIndex]))
                  {
                    isIndex = false;
                    break;
                  }
                }
                if (isIndex)
                {
                  int valueIndex = int.Parse(parameter.Substring(1));
                  if (values != null && values.Length > valueIndex)
                    parameters[index] = values[valueIndex];
                  else
                    parameters[index] = string.Empty;
                }
                else
                  parameters[index] = StringUtilities.transformString(StringUtilities.getTranslation(parameters[index].Substring(1), StringUtilities.TranslationsShowMissing ? parameters[index] : "", culture, trans, parents, values), upperFirst, upperNext, culture);
              }
            }
          }
        }
        // Records the chain depth before the lookup, so that entries added by nested lookups past
        // this token's own name can be removed afterwards.
        int count = parents == null ? 0 : parents.Count;
        if (trans != null)
        {
          string resolved = StringUtilities.transformString(StringUtilities.getTranslation(inner, missing, culture, trans, parents, parameters), upperFirst, upperNext, culture);
          if (outToken != null)
            outToken.resolved = resolved;
          if (sb != null)
            sb.Append(resolved);
          if (parents != null && parents.Count > count)
            parents.RemoveRange(count + 1, parents.Count - count - 1);
        }
        return endIndex + 2;
      }
      return -1;
    }

    /// <summary>
    /// Looks up name through each provider in order and takes the first non-null answer; a provider
    /// that throws counts as having no answer. When none answers, ifNoValue is returned. Any
    /// [[...]] tokens in the answer are then expanded recursively, with values filling numeric
    /// placeholders. A name already in parents returns "" to stop cycles, and an exception during
    /// expansion returns the unexpanded text.
    /// </summary>
    public static string getTranslation(string name, string ifNoValue, CultureInfo culture, ITranslationProvider[] trans, List<string> parents, string[] values)
    {
      if (name != null)
        name = name.Trim();
      if (parents != null)
      {
        if (parents.Contains(name))
          return string.Empty;
        parents.Add(name);
      }
      if (culture == null)
        culture = System.Threading.Thread.CurrentThread.CurrentCulture;
      string translation = null;
      if (trans != null)
      {
        for (int index = 0; index < trans.Length; ++index)
        {
          try
          {
            translation = trans[index].getTranslation(name, culture);
          }
          catch
          {
            translation = null;
          }
          if (translation != null)
            break;
        }
      }
      if (translation == null)
        return ifNoValue;
      try
      {
        int startIndex = translation.IndexOf("[[", 0);
        int next = 0;
        StringBuilder stringBuilder = null;
        if (startIndex >= 0)
        {
          // Starts the builder with the text before the first token and reserves twice the
          // translation's length.
          stringBuilder = new StringBuilder(translation, 0, startIndex, translation.Length * 2);
          // Each call appends the text up to and including one resolved token and returns where to
          // continue; -1 ends the loop, and the tail is appended afterwards.
          while ((next = StringUtilities.resolveTranslationToken(name, translation, startIndex, stringBuilder, culture, trans, parents, values, null)) >= 0)
            startIndex = next;
          if (startIndex < translation.Length)
            stringBuilder.Append(translation, startIndex, translation.Length - startIndex);
        }
        if (stringBuilder != null)
          return stringBuilder.ToString();
      }
      catch
      {
      }
      return translation;
    }

    /// <summary>
    /// When ignoreCase is set, both strings are lower-cased with the current culture and then
    /// compared with the same rules.
    /// </summary>
    public static bool CompareWWc(string strA, string strB, bool ignoreCase)
    {
      if (ignoreCase)
        return StringUtilities.CompareWWc(strA.ToLower(), strB.ToLower());
      return StringUtilities.CompareWWc(strA, strB);
    }

    /// <summary>
    /// Wildcard match of text strB against pattern strA, where '?' matches any one character and
    /// '*' any run. The literal part before the first '*' must match at the start; a pattern
    /// without '*' must also have the same length. Each later segment is searched left to right
    /// from the current position. Example: "a*c" against "abc" matches 'a', tries "c" at 1, finds
    /// it at 2, and ends at 3 == length, so the result is true.
    /// </summary>
    public static bool CompareWWc(string strA, string strB)
    {
      int index = 0;
      if (strB.Length >= strA.Length)
      {
        while (true)
        {
          if (index == strA.Length)
            return strA.Length == strB.Length;
          if (strA[index] == '*')
            break;
          if (strA[index] != strB[index] && strA[index] != '?')
            return false;
          ++index;
        }
      }
      else
      {
        // strB is shorter than the pattern here, so the text running out before a '*' is reached
        // means no match.
        while (true)
        {
          if (strA[index] == '*')
            break;
          if (index == strB.Length)
            return false;
          if (strA[index] != strB[index] && strA[index] != '?')
            return false;
          ++index;
        }
      }
      int segmentStart;
      int positionB = index;
      do
      {
        segmentStart = index = index + 1;
        // A pattern that ends in '*' accepts whatever text remains.
        if (segmentStart == strA.Length)
          return true;
        while (index != strA.Length && strA[index] != '*')
          ++index;
        while (true)
        {
          // The segment is longer than the text that is left, so it can no longer be placed.
          if (index - segmentStart > strB.Length - positionB)
            return false;
          int indexA = segmentStart;
          int indexB = positionB;
          bool matched = true;
          while (indexA < index)
          {
            if (strA[indexA] != strB[indexB] && strA[indexA] != '?')
            {
              matched = false;
              break;
            }
            ++indexA;
            ++indexB;
          }
          if (matched)
            break;
          // The segment did not fit at this position, so the attempt moves one character further
          // into strB.
          ++positionB;
        }
        positionB += index - segmentStart;
      }
      while (index != strA.Length);
      return positionB == strB.Length;
    }

    /// <summary>
    /// Scans s for groups and returns them as a flat list in the order they open. escape makes the
    /// next character literal. A character in beginGroup opens a group that closes at the endGroup
    /// character with the same index; a begin character whose index has no end counterpart becomes
    /// a one-position marker with begin == end. Each element records its enclosing open group in
    /// inGroup.
    /// </summary>
    public static List<StringParseResultElement> parseString(string s, char escape, char[] beginGroup, char[] endGroup)
    {
      List<StringParseResultElement> elements = new List<StringParseResultElement>();
      if (s == null)
        return null;
      bool escaped = false;
      StringParseResultElement openGroup = null;
      for (int index = 0; index < s.Length; ++index)
      {
        char ch = s[index];
        if (!escaped && ch == escape)
        {
          escaped = true;
        }
        else
        {
          if (!escaped)
          {
            // The innermost open group closes first; for quotes the begin and end character are
            // the same, so a second '"' closes the group the first one opened.
            if (openGroup != null && openGroup.endChar == ch)
            {
              openGroup.end = index;
              openGroup = openGroup.inGroup;
              escaped = false;
              continue;
            }
            int lastElement;
            // Otherwise an end character may close an older unclosed element that getLastElement
            // accepts, and the enclosing group then becomes current again.
            if (Array.IndexOf<char>(endGroup, ch) >= 0 && (lastElement = StringUtilities.getLastElement(elements, ch)) >= 0)
            {
              elements[lastElement].end = index;
              escaped = false;
              openGroup = elements[lastElement].inGroup;
              continue;
            }
            int groupIndex = Array.IndexOf<char>(beginGroup, ch);
            if (groupIndex >= 0)
            {
              StringParseResultElement parseResultElement;
              // Begin characters beyond the endGroup list (':' in the default set) are markers
              // that close on the spot.
              if (groupIndex >= endGroup.Length)
              {
                parseResultElement = new StringParseResultElement(ch, ch, index, openGroup);
                parseResultElement.end = index;
              }
              else
                parseResultElement = openGroup = new StringParseResultElement(ch, endGroup[groupIndex], index, openGroup);
              elements.Add(parseResultElement);
            }
          }
          escaped = false;
        }
      }
      return elements;
    }

    /// <summary>
    /// Returns the closed elements whose inGroup is group (null selects the top level), optionally
    /// only those starting with c; it returns null rather than an empty list when none match.
    /// </summary>
    public static List<StringParseResultElement> findElementsInGroup(
      List<StringParseResultElement> l,
      StringParseResultElement group,
      char? c)
    {
      List<StringParseResultElement> elements = null;
      foreach (StringParseResultElement parseResultElement in l)
      {
        if (parseResultElement.inGroup == group && parseResultElement.end >= 0 && (!c.HasValue || c.Value == parseResultElement.beginChar))
        {
          if (elements == null)
            elements = new List<StringParseResultElement>();
          elements.Add(parseResultElement);
        }
      }
      return elements;
    }

    /// <summary>
    /// Maps each element to its text in s. A closed group gives the text between its delimiters. A
    /// marker gives the text from the start of its group's content, or from just after the previous
    /// marker of the same character, up to the marker. An unclosed group gives null. Example with
    /// the default parser: "a:b:c" yields "a" and "b"; the text after the last ':' has no marker
    /// and is not returned.
    /// </summary>
    public static string[] parseResultToStrings(List<StringParseResultElement> l, string s)
    {
      if (l == null)
        return null;
      string[] texts = new string[l.Count];
      for (int index = 0; index < l.Count; ++index)
      {
        if (l[index].begin == l[index].end)
        {
          int valueBegin = 0;
          foreach (StringParseResultElement parseResultElement in l)
          {
            if (valueBegin == 0 && parseResultElement == l[index].inGroup)
            {
              valueBegin = parseResultElement.begin + 1;
            }
            else if (parseResultElement.beginChar == l[index].beginChar && parseResultElement.begin > valueBegin && parseResultElement.begin < l[index].begin)
              valueBegin = parseResultElement.begin + 1;
          }
          // A marker with no earlier boundary inside a group starts right after the group's
          // opening delimiter.
          if (valueBegin == 0 && l[index].inGroup != null)
            valueBegin = l[index].inGroup.begin + 1;
          texts[index] = s.Substring(valueBegin, l[index].end - valueBegin);
        }
        else if (l[index].end >= 0)
          texts[index] = s.Substring(l[index].begin + 1, l[index].end - l[index].begin - 1);
      }
      return texts;
    }

    /// <summary>
    /// Searches backwards for an unclosed element that ends with c and whose enclosing groups are
    /// all still open; it returns -1 when there is none.
    /// </summary>
    private static int getLastElement(List<StringParseResultElement> l, char c)
    {
      int lastElement = -1;
      for (int index = l.Count - 1; index >= 0; --index)
      {
        if (l[index].endChar == c && l[index].end < 0)
        {
          lastElement = index;
          StringParseResultElement parseResultElement = l[index].inGroup;
          while (parseResultElement != null)
          {
            if (parseResultElement.end >= 0)
            {
              lastElement = -1;
              break;
            }
            parseResultElement = parseResultElement.inGroup;
          }
          if (lastElement >= 0)
            return lastElement;
        }
      }
      return lastElement;
    }

    public static List<StringParseResultElement> parseString(string s)
    {
      // Default syntax: '^' escapes, quotes, brackets, parentheses and braces pair up, and ':' is
      // a marker because it has no matching end character.
      return StringUtilities.parseString(s, '^', new char[6]
      {
        '"',
        '\'',
        '[',
        '(',
        '{',
        ':'
      }, new char[5]{ '"', '\'', ']', ')', '}' });
    }

    /// <summary>
    /// Describes several cron lines. In short mode with more than one line, each line's period is
    /// Seconds.Each, or else Minute.Each*60 plus Hour.Each*3600, counting only fields whose
    /// BaseElement is continuous. Different minimum and maximum periods produce
    /// betweenTranslationTemplate with the shortest line's text as {0} and the longest line's text
    /// as {1}. Otherwise the lines with a continuous day, if any, replace the list, and each line
    /// with a description gives description + withAtTemplate + its at-text, joined by
    /// andTranslation.
    /// </summary>
    public static string getCronString(
      CronLine[] cronlines,
      string language,
      bool shortstring,
      string andTranslation,
      string betweenTranslationTemplate,
      string withAtTemplate)
    {
      if (cronlines == null || cronlines.Length == 0)
        return string.Empty;
      int minPeriod = int.MaxValue;
      CronLine minCronLine = null;
      CronLine maxCronLine = null;
      int maxPeriod = int.MinValue;
      if (shortstring && cronlines.Length > 1)
      {
        List<CronLine> cronLineList = new List<CronLine>();
        foreach (CronLine cronLine in cronlines)
        {
          int period = cronLine.Seconds == null || !cronLine.Seconds.BaseElement.isContinuous ? (cronLine.Minute.BaseElement.isContinuous ? cronLine.Minute.BaseElement.Each * 60 : 0) + (cronLine.Hour.BaseElement.isContinuous ? cronLine.Hour.BaseElement.Each * 60 * 60 : 0) : cronLine.Seconds.BaseElement.Each;
          if (period > 0)
          {
            if (period < minPeriod)
            {
              minPeriod = period;
              minCronLine = cronLine;
            }
            if (period > maxPeriod)
            {
              maxPeriod = period;
              maxCronLine = cronLine;
            }
          }
          else if (cronLine.Day.BaseElement.isContinuous)
            cronLineList.Add(cronLine);
        }
        // Both bounds must have been set and differ; when every line has the same period, the
        // lines are described one by one instead.
        if (minPeriod != maxPeriod && minPeriod != int.MaxValue && maxPeriod != int.MinValue)
          return string.Format(betweenTranslationTemplate, StringUtilities.getCronString(minCronLine, language, shortstring), StringUtilities.getCronString(maxCronLine, language, shortstring));
        if (cronLineList.Count > 0)
          cronlines = cronLineList.ToArray();
      }
      string result = "";
      for (int index = 0; index < cronlines.Length; ++index)
      {
        string cronString = StringUtilities.getCronString(cronlines[index], language, shortstring);
        if (!string.IsNullOrEmpty(cronString))
        {
          if (result.Length > 0)
            result += andTranslation;
          result = result + cronString + withAtTemplate + StringUtilities.getCronStringAt(cronlines[index], language, shortstring);
        }
      }
      return result;
    }

    /// <summary>
    /// Returns the first period in the order seconds, minutes, hours, days, months whose
    /// BaseElement is continuous with a positive Each, formatted with the localised date-field
    /// pattern for that count; it returns "" when none applies.
    /// </summary>
    public static string getCronString(CronLine cronline, string language, bool shortstring)
    {
      if (string.IsNullOrEmpty(language))
        language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
      // A language without localisation data gets an empty dictionary, so each pattern lookup
      // simply finds nothing.
      Dictionary<string, Dictionary<string, string>> unicodeLocalisation = TimeZoneUtilities.GetUnicodeLocalisation(language);
      Dictionary<string, string> data = null;
      if (unicodeLocalisation != null)
        unicodeLocalisation.TryGetValue("datefields", out data);
      if (data == null)
        data = new Dictionary<string, string>();
      int seconds = cronline.Seconds != null && cronline.Seconds.BaseElement.isContinuous ? cronline.Seconds.BaseElement.Each : 0;
      if (seconds > 0)
        return string.Format(StringUtilities.getTimespanFormat(data, "second", seconds, shortstring), seconds);
      int minutes = cronline.Minute.BaseElement.isContinuous ? cronline.Minute.BaseElement.Each : 0;
      if (minutes > 0)
        return string.Format(StringUtilities.getTimespanFormat(data, "minute", minutes, shortstring), minutes);
      int hours = cronline.Hour.BaseElement.isContinuous ? cronline.Hour.BaseElement.Each : 0;
      if (hours > 0)
        return string.Format(StringUtilities.getTimespanFormat(data, "hour", hours, shortstring), hours);
      int days = cronline.Day.BaseElement.isContinuous ? cronline.Day.BaseElement.Each : 0;
      if (days > 0)
        return string.Format(StringUtilities.getTimespanFormat(data, "day", days, shortstring), days);
      int months = cronline.Month.BaseElement.isContinuous ? cronline.Month.BaseElement.Each : 0;
      if (months > 0)
        return string.Format(StringUtilities.getTimespanFormat(data, "month", months, shortstring), months);
      return string.Empty;
    }

    /// <summary>
    /// Describes the fixed hour and fixed minute (the Begin values), each with its localised
    /// pattern. Zero values are left out, and a hour text is followed by a space.
    /// </summary>
    public static string getCronStringAt(CronLine cronline, string language, bool shortstring)
    {
      if (string.IsNullOrEmpty(language))
        language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
      Dictionary<string, Dictionary<string, string>> unicodeLocalisation = TimeZoneUtilities.GetUnicodeLocalisation(language);
      Dictionary<string, string> data = null;
      if (unicodeLocalisation != null)
        unicodeLocalisation.TryGetValue("datefields", out data);
      if (data == null)
        data = new Dictionary<string, string>();
      string result = string.Empty;
      string format = null;
      int hours = cronline.Hour.BaseElement.isFixed ? cronline.Hour.BaseElement.Begin : 0;
      if (hours > 0)
      {
        format = StringUtilities.getTimespanFormat(data, "hour", hours, shortstring);
        if (format != null)
          result = result + string.Format(format, hours) + " ";
      }
      int minutes = cronline.Minute.BaseElement.isFixed ? cronline.Minute.BaseElement.Begin : 0;
      if (minutes > 0)
      {
        format = StringUtilities.getTimespanFormat(data, "minute", minutes, shortstring);
        if (format != null)
          result += string.Format(format, minutes);
      }
      return result;
    }

    /// <summary>
    /// Words a duration using localised date fields, with "- " in front for negative spans. In
    /// fuzzy mode it first tries years (days / 365 when over 365 days) and months ((remaining days)
    /// / 30, shown only when above 1); if either produced text, only that is returned. Otherwise
    /// days, hours and minutes above zero are listed, and seconds only when nothing else was.
    /// Example: fuzzy, 400 days gives one year, since (400 - 365) / 30 = 1 month is not shown.
    /// TimeSpan.ToString is the fallback when no pattern is found.
    /// </summary>
    public static string getTimeSpanString(TimeSpan ts, string language, bool shortstring, bool fuzzy)
    {
      bool negative = false;
      if (ts.TotalSeconds < 0.0)
      {
        negative = true;
        ts = ts.Negate();
      }
      if (string.IsNullOrEmpty(language))
        language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
      Dictionary<string, Dictionary<string, string>> unicodeLocalisation = TimeZoneUtilities.GetUnicodeLocalisation(language);
      Dictionary<string, string> data = null;
      if (unicodeLocalisation != null)
        unicodeLocalisation.TryGetValue("datefields", out data);
      if (data == null)
        data = new Dictionary<string, string>();
      string result = string.Empty;
      string format = null;
      int years = 0;
      if (ts.Days > 365 & fuzzy)
        years = ts.Days / 365;
      if (years > 0)
      {
        format = StringUtilities.getTimespanFormat(data, "year", years, shortstring);
        if (format != null)
          result = result + string.Format(format, years) + " ";
      }
      int months = 0;
      if (ts.Days > 30 & fuzzy)
        months = (ts.Days - years * 365) / 30;
      if (months > 1)
      {
        format = StringUtilities.getTimespanFormat(data, "month", months, shortstring);
        if (format != null)
          result = result + string.Format(format, months) + " ";
      }
      if (fuzzy && !string.IsNullOrEmpty(result))
        return result;
      if (ts.Days > 0)
      {
        format = StringUtilities.getTimespanFormat(data, "day", ts.Days, shortstring);
        if (format != null)
          result = result + string.Format(format, ts.Days) + " ";
      }
      if (ts.Hours > 0)
      {
        format = StringUtilities.getTimespanFormat(data, "hour", ts.Hours, shortstring);
        if (format != null)
          result = result + string.Format(format, ts.Hours) + " ";
      }
      if (ts.Minutes > 0)
      {
        format = StringUtilities.getTimespanFormat(data, "minute", ts.Minutes, shortstring);
        if (format != null)
          result = result + string.Format(format, ts.Minutes) + " ";
      }
      if (string.IsNullOrEmpty(result) && ts.Seconds >= 0)
      {
        // A span under one second picks the singular pattern while the printed number is still
        // ts.Seconds.
        int formatSeconds = ts.Seconds < 1 ? 1 : ts.Seconds;
        format = StringUtilities.getTimespanFormat(data, "second", formatSeconds, shortstring);
        if (format != null)
          result = result + string.Format(format, ts.Seconds) + " ";
      }
      if (!string.IsNullOrEmpty(result))
        return (negative ? "- " : "") + result;
      if (negative)
        return ts.Negate().ToString();
      return ts.ToString();
    }

    /// <summary>
    /// Public entry that loads the date fields for language, or for the current culture's
    /// two-letter language when none is given, and picks the pattern.
    /// </summary>
    public static string getTimespanFormat(string type, int value, bool shortstring, string language)
    {
      if (string.IsNullOrEmpty(language))
        language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
      Dictionary<string, Dictionary<string, string>> unicodeLocalisation = TimeZoneUtilities.GetUnicodeLocalisation(language);
      Dictionary<string, string> data = null;
      if (unicodeLocalisation != null)
        unicodeLocalisation.TryGetValue("datefields", out data);
      if (data == null)
        data = new Dictionary<string, string>();
      return StringUtilities.getTimespanFormat(data, type, value, shortstring);
    }

    /// <summary>
    /// Picks a plural pattern from dateFields: 0 uses type_0, 1 uses type_one, 2 or more use
    /// type_other. With shortstring the key ending in "short" is tried first and the plain key
    /// second; otherwise the order is reversed; the bare type is the last fallback. Example:
    /// ("minute", 5, true) tries minute_othershort, then minute_other, then minute. Negative values
    /// give null.
    /// </summary>
    private static string getTimespanFormat(
      Dictionary<string, string> dateFields,
      string type,
      int value,
      bool shortstring)
    {
      if (value < 0)
        return null;
      string format = null;
      string prefix = string.Empty;
      string key1 = shortstring ? "short" : "";
      string key2 = shortstring ? "" : "short";
      if (value == 0)
        prefix = type + "_0";
      else if (value >= 2)
        prefix = type + "_other";
      else
        prefix = type + "_one";
      if (!dateFields.TryGetValue(prefix + key1, out format) && !dateFields.TryGetValue(prefix + key2, out format))
        dateFields.TryGetValue(type, out format);
      return format;
    }

    public static string getTimespanFormat(char type, int value)
    {
      return StringUtilities.getTimespanFormat(type, value, true, null);
    }

    public static string getTimespanFormat(char type, int value, bool shortString)
    {
      return StringUtilities.getTimespanFormat(type, value, shortString, null);
    }

    /// <summary>
    /// Compact duration text in which a count of one drops the number ("s", "mn", "h", "d", "w",
    /// "m", "y") and "mn" means minutes while "m" means months. Without allowFuzzy, a value that is
    /// not an exact multiple of the unit gives null. Exact months are preferred to exact weeks, so
    /// 210 days gives "7m". Negative input gives null and 0 gives "0s".
    /// </summary>
    public static string secondsToSmallText(int seconds, bool allowminusOne, bool allowFuzzy)
    {
      if (seconds < 0)
        return null;
      if (seconds == 1)
        return "s";
      if (seconds < 60)
        return seconds.ToString() + "s";
      int minutes = seconds / 60;
      // True only when seconds is one short of a whole minute; it is then rounded up and "-1" is
      // appended. Example: 119 becomes 120 and gives "2mn-1".
      bool minusOne = allowminusOne && (seconds + 1) / 60 == minutes + 1;
      if (minusOne)
        ++seconds;
      if (minusOne)
        minutes = seconds / 60;
      if (!allowFuzzy && minutes * 60 != seconds)
        return null;
      if (minutes == 1)
        return "mn" + (minusOne ? "-1" : "");
      if (minutes < 60)
        return minutes.ToString() + "mn" + (minusOne ? "-1" : "");
      int hours = minutes / 60;
      if (!allowFuzzy && hours * 60 * 60 != seconds)
        return null;
      if (hours == 1)
        return "h" + (minusOne ? "-1" : "");
      if (hours < 24)
        return hours.ToString() + "h" + (minusOne ? "-1" : "");
      int days = hours / 24;
      int weeks = days / 7;
      int months = days / 30;
      bool isWeeks = weeks > 0 && weeks * 7 == days;
      bool isMonths = months > 0 && months * 30 == days;
      if (!allowFuzzy && days * 60 * 60 * 24 != seconds)
        return null;
      if (days == 1)
        return "d" + (minusOne ? "-1" : "");
      if (isWeeks && weeks == 1)
        return "w" + (minusOne ? "-1" : "");
      if (isMonths && months == 1)
        return "m" + (minusOne ? "-1" : "");
      if (isMonths)
        return months.ToString() + "m" + (minusOne ? "-1" : "");
      if (isWeeks)
        return weeks.ToString() + "w" + (minusOne ? "-1" : "");
      if (days < 365)
        return days.ToString() + "d" + (minusOne ? "-1" : "");
      if (days == 365)
        return "y" + (minusOne ? "-1" : "");
      int years = days / 365;
      if (!allowFuzzy && years * 60 * 60 * 24 * 365 != seconds)
        return null;
      return years.ToString() + "y" + (minusOne ? "-1" : "");
    }

    /// <summary>
    /// Maps 'y', 'M', 'w', 'd', 'h', 'm' and 's' to date-field names, reloads the static date
    /// fields when the language test passes, and returns null when the loaded fields are empty.
    /// </summary>
    public static string getTimespanFormat(char type, int value, bool shortString, string lang)
    {
      string key = null;
      if (type == 'y')
        key = "year";
      else if (type == 'M')
        key = "month";
      else if (type == 'w')
        key = "week";
      else if (type == 'd')
        key = "day";
      else if (type == 'h')
        key = "hour";
      else if (type == 'm')
        key = "minute";
      else if (type == 's')
        key = "second";
      if (lang == null)
        lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
      if (StringUtilities._lastFormatSearchLang == null || StringUtilities._lastFormatSearchLang != lang)
      {
        Dictionary<string, Dictionary<string, string>> unicodeLocalisation = TimeZoneUtilities.GetUnicodeLocalisation(lang);
        if (unicodeLocalisation != null)
          unicodeLocalisation.TryGetValue("datefields", out StringUtilities._lastFormatSearchDateFields);
        if (StringUtilities._lastFormatSearchDateFields == null)
          StringUtilities._lastFormatSearchDateFields = new Dictionary<string, string>();
      }
      if (StringUtilities._lastFormatSearchDateFields != null && StringUtilities._lastFormatSearchDateFields.Count > 0)
        return StringUtilities.getTimespanFormat(StringUtilities._lastFormatSearchDateFields, key, value, shortString);
      return null;
    }

    /// <summary>
    /// Decomposes to FormD, drops every NonSpacingMark (the separated accents), then recomposes to
    /// FormC, so "é" becomes "e". stIn must be non-null.
    /// </summary>
    public static string RemoveDiacritics(string stIn)
    {
      string normalizedString = stIn.Normalize(NormalizationForm.FormD);
      StringBuilder stringBuilder = new StringBuilder();
      for (int index = 0; index < normalizedString.Length; ++index)
      {
        if (CharUnicodeInfo.GetUnicodeCategory(normalizedString[index]) != UnicodeCategory.NonSpacingMark)
          stringBuilder.Append(normalizedString[index]);
      }
      return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
    }

    public static void printFloatString(StringBuilder sb, float f)
    {
      // Uses the invariant culture and passes three fixed strings that replace negative infinity,
      // NaN and positive infinity in the output.
      StringUtilities.printFloatString(sb, f, CultureInfo.InvariantCulture, "-79228162514264337593543950335", "-79228162514264337593543950335  ", "79228162514264337593543950335");
    }

    public static void printFloatString(StringBuilder sb, double d)
    {
      StringUtilities.printFloatString(sb, d, CultureInfo.InvariantCulture, "-79228162514264337593543950335", "-79228162514264337593543950335  ", "79228162514264337593543950335");
    }

    public static string getFloatString(float f)
    {
      return StringUtilities.getFloatString(f, CultureInfo.InvariantCulture, "-79228162514264337593543950335", "-79228162514264337593543950335  ", "79228162514264337593543950335");
    }

    public static string getFloatString(double d)
    {
      return StringUtilities.getFloatString(d, CultureInfo.InvariantCulture, "-79228162514264337593543950335", "-79228162514264337593543950335  ", "79228162514264337593543950335");
    }

    public static string getDecimalString(Decimal d)
    {
      return StringUtilities.getDecimalString(d, CultureInfo.InvariantCulture, "-79228162514264337593543950335", "-79228162514264337593543950335  ", "79228162514264337593543950335");
    }

    public static void printFloatString(StringBuilder sb, double d, CultureInfo ci, string minInfinityValue, string nanValue, string maxInfinityValue)
    {
      // The "r" round-trip format keeps every significant digit, and the core printer then expands
      // any exponent into plain digits.
      StringUtilities.printFloatString(sb, d.ToString("r", ci), ci, minInfinityValue, nanValue, maxInfinityValue);
    }

    public static void printFloatString(StringBuilder sb, float f, CultureInfo ci, string minInfinityValue, string nanValue, string maxInfinityValue)
    {
      StringUtilities.printFloatString(sb, f.ToString("r", ci), ci, minInfinityValue, nanValue, maxInfinityValue);
    }

    public static string getFloatString(double d, CultureInfo ci, string minInfinityValue, string nanValue, string maxInfinityValue)
    {
      StringBuilder sb = new StringBuilder();
      StringUtilities.printFloatString(sb, d.ToString("r", ci), ci, minInfinityValue, nanValue, maxInfinityValue);
      return sb.ToString();
    }

    public static string getFloatString(float f, CultureInfo ci, string minInfinityValue, string nanValue, string maxInfinityValue)
    {
      StringBuilder sb = new StringBuilder();
      StringUtilities.printFloatString(sb, f.ToString("r", ci), ci, minInfinityValue, nanValue, maxInfinityValue);
      return sb.ToString();
    }

    public static string getDecimalString(
      Decimal f,
      CultureInfo ci,
      string minInfinityValue,
      string nanValue,
      string maxInfinityValue)
    {
      StringBuilder sb = new StringBuilder();
      // G30 prints the decimal with up to 30 significant digits.
      StringUtilities.printFloatString(sb, f.ToString("G30", ci), ci, minInfinityValue, nanValue, maxInfinityValue);
      return sb.ToString();
    }

    /// <summary>
    /// Writes floatString without exponent notation. The culture's infinity and NaN symbols are
    /// replaced by the given strings, or kept when those are null. A negative exponent moves the
    /// separator left, padding with zeros ("1.5E-05" becomes "0.000015"). A positive one moves it
    /// right, padding with trailing zeros ("1.5E+20" becomes 15 followed by 19 zeros). Text without
    /// an exponent is appended unchanged.
    /// </summary>
    private static void printFloatString(
      StringBuilder sb,
      string floatString,
      CultureInfo ci,
      string minInfinityValue,
      string nanValue,
      string maxInfinityValue)
    {
      if (floatString == ci.NumberFormat.NegativeInfinitySymbol)
      {
        sb.Append(minInfinityValue != null ? minInfinityValue : ci.NumberFormat.NegativeInfinitySymbol);
      }
      else
      {
        if (floatString == ci.NumberFormat.PositiveInfinitySymbol)
        {
          sb.Append(maxInfinityValue != null ? maxInfinityValue : ci.NumberFormat.PositiveInfinitySymbol);
        }
        else
        {
          if (floatString == ci.NumberFormat.NaNSymbol)
          {
            sb.Append(nanValue != null ? nanValue : ci.NumberFormat.NaNSymbol);
          }
          else
          {
            string separator = ci.NumberFormat.NumberDecimalSeparator;
            int expIndex = floatString.IndexOf('E');
            if (expIndex < 0)
              expIndex = floatString.IndexOf('e');
            if (expIndex > 0)
            {
              int sepIndex = floatString.IndexOf(separator);
              int exponent = int.Parse(floatString.Substring(expIndex + 1));
              if (exponent < 0)
              {
                string sign = string.Empty;
                if (floatString.StartsWith(ci.NumberFormat.NegativeSign))
                  sign = ci.NumberFormat.NegativeSign;
                else if (floatString.StartsWith(ci.NumberFormat.PositiveSign))
                  sign = ci.NumberFormat.PositiveSign;
                sb.Append(sign);
                // shift is the number of places the separator moves left.
                int shift = -exponent;
                if (sepIndex >= 0)
                {
                  int intDigits = sepIndex - sign.Length;
                  if (intDigits <= shift)
                  {
                    // With all integer digits consumed by the shift, the result is "0." plus the
                    // missing zeros plus all digits without the separator: 1.5E-05 gives 4 zeros
                    // and then "15".
                    int zeros = shift - intDigits;
                    sb.Append('0').Append(separator).Append('0', zeros);
                    sb.Append(floatString, sign.Length, sepIndex - sign.Length).Append(floatString, sepIndex + separator.Length, expIndex - sepIndex - separator.Length);
                  }
                  else
                  {
                    sb.Append(floatString, sign.Length, intDigits - shift);
                    sb.Append(separator);
                    sb.Append(floatString, intDigits - shift + sign.Length, expIndex - (intDigits - shift) - sign.Length);
                  }
                }
                else
                {
                  sb.Append('0').Append(separator).Append('0', shift - 1).Append(floatString, sign.Length, expIndex - sign.Length);
                }
              }
              else if (sepIndex >= 0)
              {
                // decimals is the digit count after the separator; exponent of them move before
                // it, and any shortfall is filled with zeros.
                int decimals = expIndex - sepIndex - separator.Length;
                sb.Append(floatString, 0, sepIndex).Append(floatString, sepIndex + separator.Length, exponent < decimals ? exponent : decimals);
                if (exponent > decimals)
                  sb.Append('0', exponent - decimals);
                else if (exponent < decimals)
                  sb.Append(separator).Append(floatString, sepIndex + separator.Length + exponent, decimals - exponent);
              }
              else
                sb.Append(floatString, 0, expIndex).Append('0', exponent);
            }
            else
              sb.Append(floatString);
          }
        }
      }
    }

    /// <summary>
    /// Puts a backslash before each backslash and each double quote, so a"b becomes a\"b; null
    /// gives "". The marked character itself stays in the pending segment and is copied with the
    /// next piece.
    /// </summary>
    public static string escape(string s)
    {
      int startIndex = 0;
      string result = string.Empty;
      if (s == null)
        return result;
      for (int index = 0; index < s.Length; ++index)
      {
        if (s[index] == '\\' || s[index] == '"')
        {
          result = result + s.Substring(startIndex, index - startIndex) + "\\";
          startIndex = index;
        }
      }
      if (startIndex < s.Length)
        result += s.Substring(startIndex, s.Length - startIndex);
      return result;
    }

    public static string getStandardEscapedString(string s)
    {
      if (s.Length < 2)
        return s;
      StringBuilder stringBuilder = null;
      int copyFrom = 0;
      for (int index = 0; index < s.Length; ++index)
      {
        if (s[index] == '\\' && index + 1 < s.Length)
        {
          switch (s[index + 1])
          {
            case '0':
              if (stringBuilder == null)
                stringBuilder = new StringBuilder();
              stringBuilder.Append(s, copyFrom, index - copyFrom).Append('\0');
              copyFrom = index + 2;
              break;
            case 'a':
              if (stringBuilder == null)
                stringBuilder = new StringBuilder();
              stringBuilder.Append(s, copyFrom, index - copyFrom).Append('\a');
              copyFrom = index + 2;
              break;
            case 'b':
              if (stringBuilder == null)
                stringBuilder = new StringBuilder();
              stringBuilder.Append(s, copyFrom, index - copyFrom).Append('\b');
              copyFrom = index + 2;
              break;
            case 'c':
              char? control = s.Length <= index + 2 ? new char?() : new char?(char.ToLower(s[index + 2]));
              if (control.HasValue)
              {
                if (stringBuilder == null)
                  stringBuilder = new StringBuilder();
                stringBuilder.Append(s, copyFrom, index - copyFrom).Append((char) (control.Value - 97 + 1));
                copyFrom = index + 3;
              }
              break;
            case 'f':
              if (stringBuilder == null)
                stringBuilder = new StringBuilder();
              stringBuilder.Append(s, copyFrom, index - copyFrom).Append('\f');
              copyFrom = index + 2;
              break;
            case 'n':
              if (stringBuilder == null)
                stringBuilder = new StringBuilder();
              stringBuilder.Append(s, copyFrom, index - copyFrom).Append('\n');
              copyFrom = index + 2;
              break;
            case 'r':
              if (stringBuilder == null)
                stringBuilder = new StringBuilder();
              stringBuilder.Append(s, copyFrom, index - copyFrom).Append('\r');
              copyFrom = index + 2;
              break;
            case 't':
              if (stringBuilder == null)
                stringBuilder = new StringBuilder();
              stringBuilder.Append(s, copyFrom, index - copyFrom).Append('\t');
              copyFrom = index + 2;
              break;
            case 'u':
              if (s.Length >= index + 6)
              {
                int endIndex;
                long? hexValue = StringUtilities.parseHexValue(s, index + 2, 4, out endIndex);
                if (hexValue.HasValue && endIndex == index + 6)
                {
                  if (stringBuilder == null)
                    stringBuilder = new StringBuilder();
                  stringBuilder.Append(s, copyFrom, index - copyFrom).Append((char) hexValue.Value);
                  copyFrom = index + 6;
                }
              }
              break;
            case 'v':
              if (stringBuilder == null)
                stringBuilder = new StringBuilder();
              stringBuilder.Append(s, copyFrom, index - copyFrom).Append('\v');
              copyFrom = index + 2;
              break;
            default:
              if (stringBuilder == null)
                stringBuilder = new StringBuilder();
              stringBuilder.Append(s, copyFrom, index - copyFrom).Append(s[index + 1]);
              copyFrom = index + 2;
              break;
          }
          // Moves the scan past the characters consumed by the escape, so an escaped backslash
          // cannot start another escape.
          if (index < copyFrom - 1)
            index = copyFrom - 1;
        }
      }
      if (stringBuilder != null)
      {
        if (s.Length > copyFrom)
          stringBuilder.Append(s, copyFrom, s.Length - copyFrom);
        return stringBuilder.ToString();
      }
      return s;
    }

    /// <summary>
    /// Finds toFind at or after begin, skipping text inside double quotes and treating a backslash
    /// as escaping the next character. It returns the start index, or -1. A null or empty toFind
    /// returns begin + 1. A partial match that fails rewinds like indexOf, and a backslash or an
    /// opening quote resets the match.
    /// </summary>
    public static int indexOfWithQuotes(string s, string toFind, int begin)
    {
      if (s == null || s.Length < begin || begin < 0)
        return -1;
      bool inQuotes = false;
      int matched = 0;
      if (toFind == null || toFind.Length == 0)
        return begin = begin + 1;
      for (int index = begin; index < s.Length; ++index)
      {
        if (s[index] == '\\')
        {
          ++index;
          matched = 0;
        }
        else if (!inQuotes)
        {
          if (s[index] == toFind[matched])
          {
            ++matched;
            if (matched >= toFind.Length)
              return index - toFind.Length + 1;
          }
          else if (matched > 0)
          {
            index -= matched;
            matched = 0;
            continue;
          }
          // A quote that was not consumed as part of toFind opens a quoted section, which is
          // skipped until the next unescaped quote.
          if (s[index] == '"')
          {
            inQuotes = true;
            matched = 0;
          }
        }
        else
        {
          matched = 0;
          if (s[index] == '"')
            inQuotes = false;
        }
      }
      return -1;
    }

    /// <summary>
    /// Removes each backslash and keeps the character after it, so "a\b" gives "ab" and a doubled
    /// backslash gives one. s must be non-null.
    /// </summary>
    public static string unescape(string s)
    {
      return StringUtilities.unescape(s, 0, s.Length);
    }

    public static string unescape(string s, int begin, int length)
    {
      int startIndex = begin;
      string result = string.Empty;
      if (begin < 0)
        begin = 0;
      if (length < 0)
        length = s.Length - begin;
      if (begin >= s.Length)
        return string.Empty;
      if (length + begin > s.Length)
        length = s.Length - begin;
      for (int index = begin; index < length; ++index)
      {
        if (s[index] == '\\')
        {
          result += s.Substring(startIndex, index - startIndex);
          // Jumps over the escaped character so that a second backslash is kept as text and not
          // treated as another escape.
          startIndex = index = index + 1;
        }
      }
      // Nothing was removed over the whole string, so the original instance is returned.
      if (startIndex == 0 && begin == 0 && length == s.Length)
        return s;
      if (startIndex < length)
        result += s.Substring(startIndex, length - startIndex);
      return result;
    }

    /// <summary>
    /// Appends only when List.Contains finds no equal element, which costs a linear search for each
    /// call.
    /// </summary>
    public static void AddUnique<A>(List<A> l, A elem)
    {
      if (l.Contains(elem))
        return;
      l.Add(elem);
    }

    public static void AddAllUnique<A>(List<A> l, IEnumerable<A> elems)
    {
      foreach (A elem in elems)
        StringUtilities.AddUnique<A>(l, elem);
    }

    /// <summary>
    /// Treats null and empty arrays alike, requires the same length, and checks that every item of
    /// s1 appears somewhere in s2, ignoring order. Presence is checked one way only, so {"a", "a"}
    /// against {"a", "b"} is reported as not different.
    /// </summary>
    public static bool isUnorderedDifferent(string[] s1, string[] s2)
    {
      bool s1HasItems = s1 != null && s1.Length != 0;
      bool s2HasItems = s2 != null && s2.Length != 0;
      if (s1HasItems != s2HasItems)
        return true;
      if (s1HasItems && s1.Length != s2.Length)
        return true;
      if (!s1HasItems)
        return false;
      foreach (string b in s1)
      {
        bool found = false;
        foreach (string a in s2)
        {
          if (b.Equals(a))
          {
            found = true;
            break;
          }
        }
        if (!found)
          return true;
      }
      return false;
    }

    public static bool isCronFilesDifferent(byte[] oldFile, byte[] newFile)
    {
      // When ByteUtilities.BytesAreDifferentBasic reports a difference, the result is true at
      // once; otherwise the non-blank lines of the Latin-1 text are compared as unordered sets.
      if (ByteUtilities.BytesAreDifferentBasic(oldFile, newFile))
        return true;
      string[] s1 = StringUtilities.bytes2String(oldFile).Split(StringUtilities.CRLN, StringSplitOptions.RemoveEmptyEntries);
      string[] s2 = StringUtilities.bytes2String(newFile).Split(StringUtilities.CRLN, StringSplitOptions.RemoveEmptyEntries);
      return StringUtilities.isUnorderedDifferent(s1, s2);
    }

    public static string[] replaceInStrings(string[] cf, SortedList<string, string> findReplace)
    {
      return StringUtilities.replaceInStrings(cf, findReplace, StringUtilities.RIF_FILE);
    }

    /// <summary>
    /// Replaces inside each element of cf in place and returns the same array.
    /// </summary>
    public static string[] replaceInStrings(string[] cf, SortedList<string, string> findReplace, int type)
    {
      if (cf != null)
      {
        for (int index = 0; index < cf.Length; ++index)
          cf[index] = StringUtilities.replaceInString(cf[index], findReplace, type);
      }
      return cf;
    }

    public static string replaceInString(string cf, SortedList<string, string> findReplace)
    {
      return StringUtilities.replaceInString(cf, findReplace, StringUtilities.RIF_FILE);
    }

    /// <summary>
    /// Replaces keys of findReplace with their values in cf, working on its Latin-1 bytes so that
    /// type-specific boundary rules apply. With RIF_FILE, strings without a '/' are returned
    /// unchanged. SortedList keeps Keys[i] and Values[i] paired, so a key index also selects its
    /// replacement.
    /// </summary>
    public static string replaceInString(
      string cf,
      SortedList<string, string> findReplace,
      int type)
    {
      if (string.IsNullOrEmpty(cf) || type == StringUtilities.RIF_FILE && cf.IndexOf('/') < 0 || findReplace == null)
        return cf;
      byte[] bytes = StringUtilities.get8BitEncoding().GetBytes(cf);
      IList<string> strList1 = findReplace.Keys;
      IList<string> strList2 = findReplace.Values;
      List<int>[] countStringsInFile = StringUtilities.countStringsInFile(bytes, strList1, type);
      if (countStringsInFile != null && countStringsInFile.Length != 0)
      {
        byte[] buffer = StringUtilities.replaceInfile(bytes, countStringsInFile, strList1, strList2);
        // replaceInfile returns the same array when nothing was replaced, and this reference test
        // then skips decoding.
        if (buffer != bytes)
          return StringUtilities.get8BitEncoding().GetString(buffer);
      }
      return cf;
    }

    public static byte[] replaceInFile(byte[] cf, SortedList<string, string> findReplace)
    {
      return StringUtilities.replaceInFile(cf, findReplace, StringUtilities.RIF_FILE);
    }

    public static byte[] replaceInFile(byte[] cf, SortedList<string, string> findReplace, int type)
    {
      if (cf == null || cf.Length == 0)
        return cf;
      IList<string> strList1 = findReplace.Keys;
      IList<string> strList2 = findReplace.Values;
      List<int>[] countStringsInFile = StringUtilities.countStringsInFile(cf, strList1, type);
      if (countStringsInFile != null && countStringsInFile.Length != 0)
        return StringUtilities.replaceInfile(cf, countStringsInFile, strList1, strList2);
      return cf;
    }

    /// <summary>
    /// Decides whether byte c could continue a token of the given type. A match followed by such a
    /// byte is not counted. RIF_ID allows ASCII letters, digits, ':', '_', '.' and '|'; RIF_ID_PART
    /// allows letters, digits and '_'; unknown types allow none.
    /// </summary>
    public static bool isPossibleChar(byte c, int type)
    {
      if (type == StringUtilities.RIF_FILE)
        return StringUtilities.isFileCharacter(c);
      if (type == StringUtilities.RIF_ID)
        return c >= 48 && c <= 57 || c >= 65 && c <= 90 || c >= 97 && c <= 122 || c == 58 || c == 95 || c == 46 || c == 124;
      if (type == StringUtilities.RIF_ID_PART)
        return c >= 48 && c <= 57 || c >= 65 && c <= 90 || c >= 97 && c <= 122 || c == 95;
      return false;
    }

    public static bool isFileCharacter(byte c)
    {
      // Allows '-', '.', '/', digits, ASCII letters, '\' and '_' (codes 45 to 57 cover the first
      // three along with the digits).
      return c >= 45 && c <= 57 || c >= 65 && c <= 90 || c == 92 || c == 95 || c >= 97 && c <= 122;
    }

    /// <summary>
    /// Single pass over the bytes that keeps a match counter per key and returns, for each key, the
    /// start offsets of its matches. A list is null for keys without matches, and the whole result
    /// is null when nothing matched. With RIF_FILE an uppercase ASCII byte also matches the same
    /// letter in lowercase in the key, so lowercase keys match in a case-insensitive way.
    /// </summary>
    public static List<int>[] countStringsInFile(byte[] file, IList<string> toFind, int type)
    {
      if (file == null || file.Length == 0 || (toFind == null || toFind.Count == 0))
        return null;
      List<int>[] matches = new List<int>[toFind.Count];
      int[] matchedCounts = new int[toFind.Count];
      bool found = false;
      int matched = 0;
      for (int fileIndex = 0; fileIndex < file.Length; ++fileIndex)
      {
        for (int findIndex = 0; findIndex < matchedCounts.Length; ++findIndex)
        {
          string key = toFind[findIndex];
          matched = matchedCounts[findIndex];
          if (file[fileIndex] == key[matched] || type == StringUtilities.RIF_FILE && file[fileIndex] >= 65 && file[fileIndex] <= 90 && file[fileIndex] + 32 == key[matched])
          {
            ++matched;
            if (matched >= key.Length)
            {
              // A complete match counts only at the end of the data or when the next byte could
              // not continue a token; otherwise a console message is written and the match is not
              // recorded.
              if (fileIndex == file.Length - 1 || !StringUtilities.isPossibleChar(file[fileIndex + 1], type))
              {
                if (matches[findIndex] == null)
                  matches[findIndex] = new List<int>();
                matches[findIndex].Add(fileIndex - key.Length + 1);
                found = true;
              }
              else
                Console.WriteLine("Strange 1 in countStringsInFile");
              // The counter resets after a complete match, so matches of one key never overlap.
              matched = 0;
            }
          }
          else
          {
            matched = 0;
            // After a mismatch the current byte is retried as the first byte of the key, so "ab"
            // is still found in "aab" at offset 1.
            if (file[fileIndex] == key[0] || type == StringUtilities.RIF_FILE && file[fileIndex] >= 65 && file[fileIndex] <= 90 && file[fileIndex] + 32 == key[0])
              matched = 1;
          }
          matchedCounts[findIndex] = matched;
        }
      }
      if (!found)
        return null;
      return matches;
    }

    /// <summary>
    /// Builds a new array with every accepted match replaced. Matches are kept in a list sorted by
    /// position as {start, key index, shifted start}. A match that overlaps one already accepted,
    /// from any key, is rejected with a console message, so earlier keys win. Example: key "/a/"
    /// with value "/bb/" in "x/a/y" gives "x/bb/y". The input array is returned when no match was
    /// accepted.
    /// </summary>
    public static byte[] replaceInfile(
      byte[] file,
      List<int>[] findResults,
      IList<string> toFind,
      IList<string> toReplace)
    {
      if (file == null || findResults == null || (toFind == null || toFind.Count == 0))
        return file;
      int sizeChange = 0;
      List<int[]> replacements = new List<int[]>();
      for (int keyIndex = 0; keyIndex < findResults.Length; ++keyIndex)
      {
        if (findResults[keyIndex] != null)
        {
          for (int matchIndex = 0; matchIndex < findResults[keyIndex].Count; ++matchIndex)
          {
            int position = findResults[keyIndex][matchIndex];
            int positionEnd = position + toFind[keyIndex].Length;
            int insertIndex = 0;
            // Finds the insertion point: the first accepted entry that starts after this match.
            for (; insertIndex < replacements.Count && position >= replacements[insertIndex][0]; ++insertIndex)
              ;
            // The preceding entry must end at or before this start, and the following entry must
            // start at or after this end.
            if (insertIndex == 0 || replacements[insertIndex - 1][0] + toFind[replacements[insertIndex - 1][1]].Length <= position)
            {
              if (insertIndex >= replacements.Count || positionEnd <= replacements[insertIndex][0])
              {
                if (insertIndex >= replacements.Count)
                  replacements.Add(new int[3]
                  {
                    position,
                    keyIndex,
                    position
                  });
                else
                  replacements.Insert(insertIndex, new int[3]
                  {
                    position,
                    keyIndex,
                    position
                  });
              }
              else
                Console.WriteLine("Strange 1 in replaceInfile");
            }
            else
              Console.WriteLine("Strange 1 in replaceInfile");
          }
        }
      }
      if (replacements.Count == 0)
        return file;
      for (int index = 0; index < replacements.Count; ++index)
      {
        int findIndex = replacements[index][1];
        // The third slot gets the start shifted by the net growth of all earlier replacements, and
        // sizeChange ends as the total length difference of the result.
        replacements[index][2] += sizeChange;
        int difference = toReplace[findIndex].Length - toFind[findIndex].Length;
        sizeChange += difference;
      }
      byte[] result = new byte[file.Length + sizeChange];
      int sourceIndex = 0;
      int destinationIndex = 0;
      for (int index = 0; index < replacements.Count; ++index)
      {
        // Copies the unchanged bytes between the previous match and this one.
        int length = replacements[index][0] - sourceIndex;
        Array.ConstrainedCopy(file, sourceIndex, result, destinationIndex, length);
        sourceIndex += length;
        destinationIndex += length;
        string s = toReplace[replacements[index][1]];
        // GetBytes returns the count it wrote, which equals the replacement length because Latin-1
        // writes one byte per character, so the precomputed size fits.
        destinationIndex += StringUtilities.get8BitEncoding().GetBytes(s, 0, s.Length, result, destinationIndex);
        sourceIndex += toFind[replacements[index][1]].Length;
      }
      if (sourceIndex < file.Length)
        Array.ConstrainedCopy(file, sourceIndex, result, destinationIndex, file.Length - sourceIndex);
      return result;
    }

    /// <summary>
    /// Comparer that swaps its arguments to reverse the wrapped ordering; a null inner comparer is
    /// rejected when it is constructed.
    /// </summary>
    public sealed class ReverseComparer<T> : IComparer<T>
    {
      private readonly IComparer<T> originalComparer;

      public IComparer<T> OriginalComparer => this.originalComparer;

      public ReverseComparer(IComparer<T> original)
      {
        if (original == null)
          throw new ArgumentNullException(nameof (original));
        this.originalComparer = original;
      }

      public int Compare(T x, T y) => this.originalComparer.Compare(y, x);
    }

    /// <summary>
    /// Receives what resolveTranslationToken found: begin is the index of "[[" and end the index of
    /// "]]", upperFirst and upperNext are the case markers, digit is the placeholder number,
    /// innerName is the key without parameters, mvalues are the parameters, and resolved is the
    /// final text.
    /// </summary>
    public class TranslationToken
    {
      public int begin;
      public int end;
      public bool? upperFirst;
      public bool? upperNext;
      public int digit;
      public string innerName;
      public string resolved;
      public string[] mvalues;

      public void reset()
      {
        // -1 and null mark fields that the latest resolution did not fill.
        this.begin = this.end = this.digit = -1;
        this.upperFirst = this.upperNext = null;
        this.innerName = null;
        this.mvalues = null;
        this.resolved = null;
      }
    }
  }
}
