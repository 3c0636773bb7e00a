// Stand-in for a logger: the commands of the device page's actions (a measure run in the background) and its SMS and modem diagnoses.
using System;
using System.Globalization;
using System.Linq;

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
                case "lora":
                    lora(args, output);
                    return true;
                case "modem":
                    modem(args, output);
                    return true;
                case "cert":
                    certificates(args, output);
                    return true;
                case "19913311":
                    // the SMS diagnosis, under the box language's command (Get_SmsDiag of T0203_2 and later)
                    output.Line("SmsQueueCount: " + (Match("/TMP/*.sms").Count + Match("/SMS/*").Count));
                    output.Line("SmsSentCount: " + _smsSent);
                    if (_smsSent > 0) output.Line("SmsLastSent: " + format(_smsLastSent));
                    return true;
            }
            return false;
        }

        /// <summary>GET DIAG MODEM: the modem as its daemon (the process modemd) keeps it; "[reg" ends it.</summary>
        private void modemDiag(Output output)
        {
            bool up = _processes.Any(p => p.Name == "modemd");
            output.Line("ModemState: " + (up ? "Idle" : "Off"));
            output.Line(string.Format(CultureInfo.InvariantCulture, "ModemRSSI: {0:0}", up ? -75 + 4 * Math.Sin(Now.TimeOfDay.TotalMinutes) : -113));
            output.Line("ModemSimStatus: " + (up ? "READY" : "ERROR"));
            output.Line("ModemServiceProvider: " + (up ? "20801" : ""));
            output.Line("ModemService: " + (up ? "1" : "0"));
            output.Line("ModemBand: " + (up ? "LTE BAND 20" : ""));
            output.Line("ModemTechnology: LTE-M");
            output.Line("ModemExternalAntenna: no");
            output.Line(up ? "[registered]" : "[reg failed]");
        }

        private bool _loraOn, _modemOn;
        private int _smsSent;
        private DateTime _smsLastSent;
        private string _apn = "";

        /// <summary>The LoRa radio: on / off ("lora True|on|False|off"), "lora test" joins, "lora state".</summary>
        private void lora(string args, Output output)
        {
            string[] a = args.Split(' ');
            if (a[0] == "test")
            {
                output.Line(_loraOn ? "LORA_JOINED" : "LORA_NOT_JOINED");
                return;
            }
            if (a[0] == "state")
            {
                output.Line(_loraOn ? "Lora joined" : "Lora off");
                return;
            }
            _loraOn = a[0].Equals("true", StringComparison.OrdinalIgnoreCase) || a[0] == "on";
            output.Line(_loraOn ? "Lora on" : "Lora off");
        }

        /// <summary>The modem: "modem power True|False", "modem apn [APN]", "modem config", "modem sms-test NUMBER".</summary>
        private void modem(string args, Output output)
        {
            string[] a = args.Split(new[] { ' ' }, 2);
            string rest = a.Length > 1 ? a[1].Trim() : "";
            switch (a[0])
            {
                case "power":
                    _modemOn = rest.Equals("true", StringComparison.OrdinalIgnoreCase) || rest == "on";
                    output.Line(_modemOn ? "Modem on" : "Modem off");
                    return;
                case "apn":
                    if (rest.Length > 0) _apn = rest;
                    output.Line("APN: " + _apn);
                    return;
                case "config":
                    output.Line(_modemOn ? "OK" : "ERROR");
                    return;
                case "sms-test":
                    if (_modemOn) { _smsSent++; _smsLastSent = Now; }
                    output.Line(_modemOn ? "SMS sent to " + rest : "ERROR");
                    return;
            }
            output.Line("modem " + a[0] + " incorrect");
        }

        /// <summary>The certificates ("cert info", "cert verify LIST", "cert clean LIST", "cert key create|check"): none is held.</summary>
        private void certificates(string args, Output output)
        {
            if (args == "info")
            {
                // each space (root, intermediate, client) told as the program's reader takes it
                foreach (string space in new[] { "Root", "Intermediate", "Client" })
                {
                    output.Line(space + " certificate space memory");
                    output.Line("Certificate space is empty");
                }
            }
            else if (args.StartsWith("verify") || args.StartsWith("clean") || args.StartsWith("key"))
                output.Line("Certificates: 0");
            else
                output.Line("cert " + args + " incorrect");
        }
    }
}
