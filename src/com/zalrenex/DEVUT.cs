/*
 * Moves device file paths and shell commands between the active "/system" directory and its
 * disabled copy "/system.off". SysPath and SysOffPath build the two forms, and SysFileEquals
 * compares a device path against either form, ignoring case. The fileNameTo helpers move a single
 * path across, and updateCommandToSend rewrites "/system/" references inside command text.
 */
using System;
using System.Text.RegularExpressions;

namespace com.zalrenex
{
    public class DEVUT
    {
        public const string F_JCONFIG = "sys.ijsz";
        public const string P_JCONFIG = "/" + F_JCONFIG;

        public const string D_SYSTEM = "/system";
        public const string D_SYSTEM_OFF = D_SYSTEM + ".off";
        public const string P_INFO = "/info";

        public const string P_NFO = "/_nfo.ini";

        public const string F_CRON = "crontab";

        public static string SysPath(string file)
        {
            return D_SYSTEM + "/" + file;
        }

        public static string SysOffPath(string file)
        {
            return D_SYSTEM_OFF + "/" + file;
        }

        /// <summary>
        /// A null sysOff checks both directories, "/system" first; false checks only "/system" and
        /// true checks only "/system.off".
        /// </summary>
        public static bool SysFileEquals(string file, string pathOnDevice, bool? sysOff)
        {
            bool r = false;
            if (sysOff == false || sysOff == null)
            {
                r = String.Equals(pathOnDevice, SysPath(file), StringComparison.InvariantCultureIgnoreCase);
            }

            if (!r && (sysOff == true || sysOff == null))
            {
                r = String.Equals(pathOnDevice, SysOffPath(file), StringComparison.InvariantCultureIgnoreCase);
            }

            return r;
        }

        public static string fileNameToOff(string fileName)
        {
            // Index 8 is just past "/system/", so a path moves only if a dot or "crontab" follows
            // the directory; for example "/system/app.cfg" becomes "/system.off/app.cfg". Only the
            // prefix test is lowercased, so the tail keeps its own case.
            if (fileName != null && fileName.ToLowerInvariant().StartsWith(SysPath(""))
                                 && (fileName.IndexOf('.', 8) >= 0 || fileName.IndexOf(F_CRON, 8) >= 0))
            {
                return SysOffPath(fileName.Substring(D_SYSTEM.Length + 1));
            }

            return fileName;
        }

        public static string fileNameToOn(string fileName)
        {
            // Searching from index 8 skips the dot of ".off" at index 7, so "/system.off/x" stays
            // unchanged.
            if (fileName != null && fileName.ToLowerInvariant().StartsWith(SysOffPath(""))
                                 && (fileName.IndexOf('.', 8) >= 0 || fileName.IndexOf(F_CRON, 8, StringComparison.InvariantCultureIgnoreCase) >= 0))
            {
                return SysPath(fileName.Substring(D_SYSTEM_OFF.Length + 1));
            }

            return fileName;
        }

        public static string updateCommandToSend(string command, bool forceOff)
        {
            if (!forceOff || command == null || !command.ToLowerInvariant().Contains(SysPath("")))
                return command;

            // Captures an optional underscore with "crontab" and digits, or a name.extension
            // token, and puts it after "/system.off/"; for example "cp /system/a.cfg /tmp" becomes
            // "cp /system.off/a.cfg /tmp".
            Regex r = new Regex(SysPath("") + @"(([_]?crontab[0-9]*)|([\w\-]+\.[\w\-]+))",RegexOptions.IgnoreCase);
            return r.Replace(command, SysOffPath(("$1")));
        }

        public static string[] updateCommandsToSend(string[] commands, bool forceOff)
        {
            if (!forceOff || commands == null || commands.Length == 0)
                return commands;
            for (int i = 0; i < commands.Length; i++)
            {
                // Entries are rewritten in place, so the caller's array is changed and the same
                // reference is returned.
                commands[i] = updateCommandToSend(commands[i], forceOff);
            }

            return commands;
        }

        public static string fileNameForParams(string fileName)
        {
            // Moves a path back to "/system" by the same test as fileNameToOn; for example
            // "/system.off/crontab" becomes "/system/crontab".
            if (fileName != null && fileName.ToLowerInvariant().StartsWith(SysOffPath(""))
                                 && (fileName.IndexOf('.', 8) >= 0 || fileName.IndexOf(F_CRON, 8, StringComparison.InvariantCultureIgnoreCase) >= 0))
            {
                return SysPath(fileName.Substring(D_SYSTEM_OFF.Length + 1));
            }

            return fileName;
        }
    }
}
