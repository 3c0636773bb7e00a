/*
 * Tracks the configuration and readings of a temperature sensor, parsing device text lines and
 * stored key/value pairs into battery voltage, probe temperatures, resolution, lease request and
 * memory mode. Lines are routed by interpretCommandLine or interpretConfigLine, and keys they do
 * not recognize go to BaseSensorState. The parse methods return 1 when a value was stored and 0
 * otherwise. Resolution is held as a step value, and two static helpers convert between that step
 * and its code from 0 to 3.
 */
using System;
using System.Collections.Generic;

using com.zalrenex;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.objects;

namespace com.zalrenex.wijilib {
    public class TempSensorState : BaseSensorState, ISensorState {
        // THE ORDER OF THE VALUES IS IMPORTANT !!!
        private static readonly int[] _resolutions = { 0, 1, 2, 3 };

		/// <summary>
		/// Starts at the finest step, 0.0625, which is code 3.
		/// </summary>
		private float _resolution = 0.0625f;

        /// <summary>
        /// Exact comparison works because these steps are powers of two, held exactly in a double,
        /// including when a float is widened; any other value, such as 0.1, gives null.
        /// </summary>
        public static int? getResolutionAsInt(double resol) {
            if(resol == 0.5) {
                return 0;
            }
            if(resol == 0.25) {
                return 1;
            }
            if(resol == 0.125) {
                return 2;
            }
            if(resol == 0.0625) {
                return 3;
            }
            return null;
        }

        /// <summary>
        /// Inverse of getResolutionAsInt: each halving of the step raises the code by one, and
        /// codes outside 0 to 3 give null.
        /// </summary>
        public static Double? getResolutionAsDouble(int resol) {
            switch(resol) {
                case 0:
                    return 0.5;
                case 1:
                    return 0.25;
                case 2:
                    return 0.125;
                case 3:
                    return 0.0625;
            }
            return null;
        }

        public TempSensorState(DeviceState device) : base(device) { }
        
        public static int[] Resolutions {
            get { return _resolutions; }
        }

        /// <summary>
        /// Returns a new, empty temperature state bound to the given parent device.
        /// </summary>
        public override BaseState getNew(DeviceState parent) {
            return new TempSensorState(parent);
        }

        public float CurrentTemperatureResolution {
            get {
                return _resolution;
            }
        }

        private bool _fifo;

        public bool RecordingMemoryIsLooping {
            get {
                return _fifo;
            }
        }


        /// <summary>
        /// The prefix match ignores case, so VBAT1 or Temperature also match; n reaches only the
        /// base class.
        /// </summary>
        public override int interpretCommandLine(string command, KeyValuePair<string, string> val, int n) {
            if(command.StartsWith("vbat", StringComparison.OrdinalIgnoreCase)) {
                return interpretVBatLine(val);
            }
            if(command.StartsWith("temp", StringComparison.OrdinalIgnoreCase)) {
                return interpretTempLine(val);
            }
            return base.interpretCommandLine(command, val, n);
        }

        /// <summary>
        /// Each accepted line appends one reading: after two lines the array holds two values and
        /// the probe count is 2. The value must contain a colon and parse as a decimal, otherwise
        /// nothing changes and 0 is returned.
        /// </summary>
        public virtual int interpretTempLine(KeyValuePair<string, string> val) {
            if(!string.IsNullOrEmpty(val.Value)) {
                string s = val.Value;
                if(s.IndexOf(":", StringComparison.Ordinal) > -1) {
                    decimal? dFromCom = s.getDecimalValue();
                    if(dFromCom != null) {
                        if(_temperatures == null) {
                            _temperatures = new double[1] { (double)dFromCom.Value };
                            _probeCount = 1;
                        } else {
                            double[] newTemps = new double[_temperatures.Length + 1];
                            Array.Copy(_temperatures, newTemps, _temperatures.Length);
                            newTemps[newTemps.Length - 1] = (double)dFromCom.Value;
                            _temperatures = newTemps;
                            _probeCount = _temperatures.Length;
                        }
                        return 1;
                    }
                }
            }
            return 0;
        }


        public virtual int interpretVBatLine(KeyValuePair<string, string> val) {
            if(!string.IsNullOrEmpty(val.Value)) {
                // The key is checked here rather than the command, and it must start with vbat.
                if(val.Key.IndexOf("vbat", StringComparison.OrdinalIgnoreCase) == 0) {
                    decimal? dFromCom = val.Value.getDecimalValue();
                    if(dFromCom != null) {
                        this._vbat = (double)dFromCom.Value;
                        return 1;
                    }
                }
            }
            return 0; // Bad value from command line
        }

        /// <summary>
        /// Keys are matched by case-sensitive prefix. An empty value returns 0 without reaching the
        /// base class, and a recognized key whose value fails to parse also returns 0 rather than
        /// falling through.
        /// </summary>
        public override int interpretConfigLine(KeyValuePair<String, String> val) {
            if(!string.IsNullOrEmpty(val.Value)) {
                int keyIdx = val.Key.IndexOf("netLeaseRequest", StringComparison.Ordinal);
                if(keyIdx == 0) {
                    int? iFromCom = val.Value.getIntValue();
                    if(iFromCom != null) {
                        this._netLeaseRequest = iFromCom.Value;
                        return 1;
                    }
                    return 0;
                }
                if((keyIdx = val.Key.IndexOf("temperatureResolution", StringComparison.Ordinal)) == 0) {
                    decimal? dFromCom = val.Value.getDecimalValue();
                    if(dFromCom != null) {
                        // The decimal is narrowed to float, and the four defined steps survive
                        // this exactly.
                        this._resolution = (float)dFromCom.Value;
                        return 1;
                    }
                    return 0;
                }
                if((keyIdx = val.Key.IndexOf("memoryOperatingMode", StringComparison.Ordinal)) == 0) {
                    // The search starts at keyIdx, which is 0 here, so a '1' anywhere in the
                    // value marks the memory as looping.
                    _fifo = val.Value.IndexOf("1", keyIdx, StringComparison.Ordinal) >= 0;
                    return 1;
                }
                return base.interpretConfigLine(val);
            }
            return 0; // Empty line
        }

        /// <summary>
        /// Keys are compared as whole names, unlike the prefix match used for device lines; unknown
        /// keys go to the base class.
        /// </summary>
        public override void treatValue(KeyValuePair<string, object> kvp) {
            if(kvp.Key == "NetLeaseRequest") {
                this._netLeaseRequest = Convert.ToInt32(kvp.Value);
            } else if(kvp.Key == "Resolution") {
                // Convert.ToSingle keeps a fractional step such as 0.0625 as it is.
                this._resolution = Convert.ToSingle(kvp.Value);
            } else if(kvp.Key == "RecordingIsLooping") {
                this._fifo = Convert.ToBoolean(kvp.Value);
            } else {
                base.treatValue(kvp);
            }
        }
    }
}
