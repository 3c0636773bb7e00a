using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder;
using System;
using System.Collections.Generic;

using System.IO;

using com.zalrenex.parser;

namespace com.zalrenex.welrilio.model
{
    public class MultiCron
    {

        /// <summary>
        /// Also returns true if not active
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool isCronFile(String fileName)
        {
            if (fileName == null)
            {
                return false;
            }
            String fnOnly = Path.GetFileName(fileName);

            return (fnOnly.StartsWith("crontab", StringComparison.OrdinalIgnoreCase)
                || fnOnly.StartsWith("_crontab", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns true only for an active cron file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool isActive(String fileName)
        {
            if (fileName == null)
            {
                return false;
            }
            String fnOnly = Path.GetFileName(fileName);

            // An inactive file starts with an underscore, so the plain "crontab" prefix marks an
            // active one.
            return (fnOnly.StartsWith("crontab", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns true only for the main cron file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool isMain(String fileName)
        {
            if (fileName == null)
            {
                return false;
            }
            String fnOnly = Path.GetFileName(fileName);

            // Only the exact name "crontab", ignoring case, counts as main. Numbered files do not.
            return (fnOnly.Equals("crontab", StringComparison.OrdinalIgnoreCase));
        }

        Dictionary<string, CronParser> _cronFiles = new Dictionary<string, CronParser>();

        public void AddCronFile(string fileName, CronParser parsed)
        {
            // Dictionary.Add throws when the same name is added twice.
            _cronFiles.Add(fileName, parsed);
        }
    }
}
