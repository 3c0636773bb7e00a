/*
 * Holds the radio settings of a device state on top of BaseState: application and client IDs, plus
 * power, frequency and mode codes. They are filled either from key/value pairs passed to
 * treatValue or from configuration lines passed to interpretConfigLine. Power and frequency are
 * kept as small integer codes. The static tables convert these codes to dBm or MHz and back, and
 * the Value properties use them to expose readable figures, giving -1 when a code is outside the
 * table. Keys or lines not recognised here fall through to the BaseState handlers.
 */
#define USETYPEDREADJSONMETHODS

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;   // for Marshall
using System.Text;          // for encodings

using com.zalrenex.wijilib.objects;
using com.zalrenex.wijilib.Languages;
using Newtonsoft.Json.Linq;
using com.zalrenex.binary;
using com.zalrenex.wijilib.config;
using Newtonsoft.Json;

namespace com.zalrenex.wijilib
{
    public class BaseRFState : BaseState, IRFState
    {

        protected int _aid, _cid;
        /// <summary>
        /// Only _rfMode gets the -1 initializer; _rfpower and _rfFrequency start at 0, which the
        /// tables read as 10 dBm and 868 MHz until a value arrives.
        /// </summary>
        protected int _rfpower, _rfFrequency, _rfMode = -1;

        public BaseRFState(DeviceState deviceState) : base(deviceState) { }

        public int NetApplicationID
        {
            get { return _aid; }
        }

        public int NetClientID
        {
            get { return _cid; }
        }

        public int NetRFMode
        {
            get{ return _rfMode; }
        }

        public string NetRFModeValue
        {
            // Returns the rf_mode text for the current code; for the initial -1, or for code 0,
            // this is an empty string.
            get{ return getRfModeValue(_rfMode); }
        }

        public int NetRFPower
        {
            get { return _rfpower; }
            set { _rfpower = value; }
        }

        public double NetRFPowerValue
        {
            // Code 1 gives 8.5; a code outside 0 to 9 has no table entry and is reported as -1.
            get { return getPowerAsDbm(_rfpower) ?? -1; }
        }

        public int NetRFFrequency
        {
            get { return _rfFrequency; }
            set { _rfFrequency = value; }
        }

        public double NetRFFrequencyValue
        {
            get { return getFrequencyAsMHz(_rfFrequency) ?? -1; }
        }

        public override void treatValue(KeyValuePair<string, object> kvp)
        {
            // Each recognised key is converted with Convert.ToInt32, so a value that is not
            // numeric throws here; any other key, including ReadOnly, goes to the base handler.
            if (kvp.Key == "aid")
                _aid = Convert.ToInt32(kvp.Value);
            else if (kvp.Key == "cid")
                _cid = Convert.ToInt32(kvp.Value);
            else if (kvp.Key == "rfpower")
                _rfpower = Convert.ToInt32(kvp.Value);
            else if (kvp.Key == "rffreq")
                _rfFrequency = Convert.ToInt32(kvp.Value);
            else if (kvp.Key == "rfmode")
                _rfMode = Convert.ToInt32(kvp.Value);
            else
                base.treatValue(kvp);
        }


        public override int interpretConfigLine(KeyValuePair<string, string> val)
        {
            // An empty value is not consumed (0) and never reaches the base class.
            if (String.IsNullOrEmpty(val.Value))
                return 0;

            // Prefix match, so a key such as rf_channel also matches; the channel number is stored
            // in _aid.
            if (val.Key.IndexOf("rf_chan", StringComparison.Ordinal) == 0)
            {
                int? chan = Utilities.getIntValue(val.Value);
                // If the value is not an integer, control drops to the base handler instead of
                // returning 1.
                if (chan != null)
                {
                    _aid = chan.Value;
                    return 1;
                }
            }
            else if (val.Key.IndexOf("rf_power", StringComparison.Ordinal) == 0)
            {
                int? rfpower = Utilities.getIntValue(val.Value);
                if (rfpower != null)
                {
                    // Config lines give power in dBm, converted here to a table code: a value of 8
                    // becomes code 1, while an integer not in the table, such as 6, yields null
                    // and the line is passed to the base class.
                    rfpower = getPowerAsInt(rfpower.Value);
                    if (rfpower != null)
                    {
                        _rfpower = rfpower.Value;
                        return 1;
                    }

                }

            }
            return base.interpretConfigLine(val);
        }
        
        /// <summary>
        /// Maps a mode code to its config text; negatives and 0 give an empty string, codes above 3
        /// give ???.
        /// </summary>
        public static string getRfModeValue(int value)
        {
            if (value < 0)
                return "";

            switch (value)
            {
                case 0:
                    return "";
                case 1:
                    return "rf_mode=STD";
                case 2:
                    return "rf_mode=LIR";
                case 3:
                    return "rf_mode=LL";
            }

            return "???";
        }


        /// <summary>
        /// Inverse of getPowerAsDbm by exact comparison; both 8 and 8.5 map to code 1, so 8
        /// converted to a code and back comes out as 8.5.
        /// </summary>
        public static int? getPowerAsInt(double dbm)
        {
            if (dbm == 10)
                return 0;
            if (dbm == 8 || dbm == 8.5)
                return 1;
            if (dbm == 7)
                return 2;
            if (dbm == 5)
                return 3;
            if (dbm == 0)
                return 4;
            if (dbm == -5)
                return 5;
            if (dbm == -10)
                return 6;
            if (dbm == -15)
                return 7;
            if (dbm == -20)
                return 8;
            if (dbm == -30)
                return 9;
            return null;
        }

        public static double? getPowerAsDbm(int rfpower)
        {
            switch (rfpower)
            {
                case 0:
                    return 10;
                case 1:
                    return 8.5;
                case 2:
                    return 7;
                case 3:
                    return 5;
                case 4:
                    return 0;
                case 5:
                    return -5;
                case 6:
                    return -10;
                case 7:
                    return -15;
                case 8:
                    return -20;
                case 9:
                    return -30;
            }
            return null;
        }

        /// <summary>
        /// Expects the MHz figures of the table: 868 gives 0, 915 gives 1, anything else null.
        /// </summary>
        public static int? getFrequencyAsInt(double hz)
        {
            if (hz == 868)
                return 0;
            if (hz == 915)
                return 1;
            return null;
        }

        public static double? getFrequencyAsMHz(int rffreq)
        {
            // Codes other than 0 and 1 give null, which NetRFFrequencyValue reports as -1.
            switch (rffreq)
            {
                case 0:
                    return 868;
                case 1:
                    return 915;
            }
            return null;

        }
    }
}
