// Stand-in for a logger: the commands of the device page's actions (a measure run in the background).
using System;
using System.Globalization;

namespace Logger
{
    public partial class Device
    {
        /// <summary>
        /// The device page's action commands; false when the command is none of them.
        /// </summary>
        private bool actions(string command, string args, Output output)
        {
            if (command.StartsWith("*RUN_"))
            {
                // a background run: the commands after it run as a process until the line is quiet
                startProcess(command.TrimEnd('&'));
                return true;
            }
            switch (command)
            {
                case "*PING":
                    return true;
                case "measure":
                    // the header (serial, date) then one line per channel: "<data type>=<probe>: <value>"
                    output.Line(Serial + " : " + Now.ToString("yy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
                    output.Line(string.Format(CultureInfo.InvariantCulture, "1=0: {0:0.0}", 1200 + 100 * Math.Sin(Now.TimeOfDay.TotalHours)));
                    return true;
            }
            return false;
        }
    }
}
