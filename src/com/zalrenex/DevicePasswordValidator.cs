/*
 * Checks and cleans device passwords against one rule: every character must be printable ASCII
 * from 33 to 126, which leaves out spaces and all non-ASCII text.
 */
using System;
using System.Text.RegularExpressions;

namespace com.zalrenex
{
    public static class DevicePasswordValidator
    {
        private static readonly Regex AsciiPrintableRegex =
            new Regex(@"^[\x21-\x7E]+$", RegexOptions.Compiled);

        public static bool IsValid(string password)
        {
            return !string.IsNullOrEmpty(password) &&
                   AsciiPrintableRegex.IsMatch(password);
        }

        public static string Sanitize(string value)
        {
            // A null input comes back as an empty string.
            if (string.IsNullOrEmpty(value))
                return value ?? string.Empty;

            // Remove any character outside ASCII 33–126
            return Regex.Replace(value, @"[^\x21-\x7E]", string.Empty);
        }
    }
}
