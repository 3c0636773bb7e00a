/*
 * Holds the last known diagnostic and configuration values of a level sensor and fills them from
 * three sources: command replies, config lines and stored key/value pairs. Command replies whose
 * command starts with "diag" are parsed key by key in interpretDiagLine. Config lines with an
 * "aid/cid" key are decoded as packed hex, and treatValue restores values by exact key name. Each
 * parse method returns 1 when it stored a value and 0 when it did not. Several diag keys write
 * fields kept by the base class, such as the battery voltage, the temperature array and the
 * measures memory.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.wijilib.objects;

namespace com.zalrenex.wijilib {
    /// <summary>
    /// Sensor state for level loggers. The memory, timing and battery counters start at -1 until a
    /// diag line or treatValue fills them.
    /// </summary>
    public class LevelSensorState : BaseSensorState, ILevelSensorState {
        /// <summary>
        /// Only passes the device to the base class, so every field here starts from its
        /// initializer.
        /// </summary>
        public LevelSensorState(DeviceState device) : base(device) {
        }

        /// <summary>
        /// Returns a fresh state bound to the given parent, with every value back at its initial
        /// sentinel rather than a copy of this state's readings.
        /// </summary>
        public override BaseState getNew(DeviceState parent) {
            return new LevelSensorState(parent);
        }

        /// <summary>
        /// This pair is set either by the memsfreeframes and memstotframes diag keys or by the
        /// Frame_mem_ keys in treatValue.
        /// </summary>
        private int _freeFrameMemory = -1;

        public int FreeFrameMemory {
            get {
                return _freeFrameMemory;
            }
        }

        private int _totalFrameMemory = -1;

        public int TotalFrameMemory {
            get {
                return _totalFrameMemory;
            }
        }

        /// <summary>
        /// No diag key writes the counter memory pair, so it stays -1 until treatValue restores it.
        /// </summary>
        private int _freeCounterMemory = -1;
        public int FreeCounterMemory {
            get {
                return _freeCounterMemory;
            }
        }

        private int _totalCounterMemory = -1;
        public int TotalCounterMemory {
            get {
                return _totalCounterMemory;
            }
        }

        /// <summary>
        /// This pair is set either by the memsfreeovf and memstotovf diag keys or by the
        /// Overflow_mem_ keys in treatValue.
        /// </summary>
        private int _freeOverflowMemory = -1;

        public int FreeOverflowMemory {
            get {
                return _freeOverflowMemory;
            }
        }

        private int _totalOverflowMemory = -1;

        public int TotalOverflowMemory {
            get {
                return _totalOverflowMemory;
            }
        }

        /// <summary>
        /// Like the counter memory pair, temperature memory is filled only by treatValue.
        /// </summary>
        private int _freeTemperatureMemory = -1;

        public int FreeTemperatureMemory {
            get {
                return _freeTemperatureMemory;
            }
        }

        private int _totalTemperatureMemory = -1;

        public int TotalTemperatureMemory {
            get {
                return _totalTemperatureMemory;
            }
        }

        /// <summary>
        /// Starts at 0 rather than -1, so callers see 0 before any rstcnt line or RebootCount value
        /// arrives.
        /// </summary>
        private int _rebootCount = 0;

        public int RebootCount {
            get {
                return _rebootCount;
            }
        }

        /// <summary>
        /// Read as a 64-bit value, both from the awake_time diag key and from the Awake_time stored
        /// key.
        /// </summary>
        private long _awakeTime = -1;

        public long AwakeTime {
            get {
                return _awakeTime;
            }
        }

        /// <summary>
        /// Holds the raw epoch value from the datebatt diag key or the DateBattery stored key, and
        /// DateBattery converts it on each read.
        /// </summary>
        private long _dateBattery = -1;

        public long DateBatteryEpoch {
            get {
                return _dateBattery;
            }
        }

        /// <summary>
        /// Before any value arrives, the -1 sentinel is what gets passed to the conversion.
        /// </summary>
        public DateTime DateBattery {
            get {
                return ETCU.getTimeFromEpoch(_dateBattery);
            }
        }

        private int _measuresCount = -1;

        public int MeasuresCount {
            get {
                return _measuresCount;
            }
        }

        /// <summary>
        /// Null means no IsOverflow value has been stored yet, and Convert.ToBoolean also accepts
        /// strings such as "True".
        /// </summary>
        private bool? _isOverflow = null;

        public bool? IsOverflow {
            get {
                return _isOverflow;
            }
        }

        /// <summary>
        /// Battery consumption, RSSI, the HRS pair and IsOverflow have no diag key and are set only
        /// through treatValue.
        /// </summary>
        private double _batteryConsommation = -1;

        public double BatteryConsommation {
            get {
                return _batteryConsommation;
            }
        }

        /// <summary>
        /// Starts at 0 rather than a -1 sentinel, so an unset reading also reads as 0.
        /// </summary>
        private double _rssi = 0;

        public double RSSI {
            get {
                return _rssi;
            }
        }

        /// <summary>
        /// Both HRS values start at -1 and are set only from the maximumHRSTimer and
        /// numberOfHRSFramesSentForCurrentHour stored keys.
        /// </summary>
        private int _hrsTimer = -1;

        private int _hrsFramesSent = -1;

        public int HRSTimer {
            get {
                return _hrsTimer;
            }
        }
        public int HRSFramesSent {
            get {
                return _hrsFramesSent;
            }
        }

        /// <summary>
        /// Only "diag" replies go through interpretDiagLine. Every other command goes to the base
        /// class.
        /// </summary>
        public override int interpretCommandLine(string command, KeyValuePair<string, string> val, int n) {
            // The result of interpretDiagLine is returned even when it is 0, so a diag reply with
            // an unknown key never reaches the base class.
            if(command.StartsWith("diag", StringComparison.OrdinalIgnoreCase)) {
                return interpretDiagLine(val);
            }
            return base.interpretCommandLine(command, val, n);
        }

        /// <summary>
        /// Keys are matched exactly, case included. Unknown keys go to the base class.
        /// </summary>
        public override void treatValue(KeyValuePair<string, object> kvp) {
            // Convert.ToInt32 accepts numeric strings and boxed numbers alike and throws on text
            // it cannot read, so a bad stored value aborts the call and leaves the field
            // unchanged.
            if(kvp.Key == "Overflow_mem_free") {
                this._freeOverflowMemory = Convert.ToInt32(kvp.Value);
            } else if(kvp.Key == "Overflow_mem_tot") {
                this._totalOverflowMemory = Convert.ToInt32(kvp.Value);
            } else if(kvp.Key == "Temperature_mem_free") {
                this._freeTemperatureMemory = Convert.ToInt32(kvp.Value);
            } else if(kvp.Key == "Temperature_mem_tot") {
                this._totalTemperatureMemory = Convert.ToInt32(kvp.Value);
            } else if(kvp.Key == "Counter_mem_free") {
                this._freeCounterMemory = Convert.ToInt32(kvp.Value);
            } else if(kvp.Key == "Counter_mem_tot") {
                this._totalCounterMemory = Convert.ToInt32(kvp.Value);
            } else if(kvp.Key == "Frame_mem_free") {
                this._freeFrameMemory = Convert.ToInt32(kvp.Value);
            } else if(kvp.Key == "Frame_mem_tot") {
                this._totalFrameMemory = Convert.ToInt32(kvp.Value);
            } else if(kvp.Key == "Measures") {
                // This key sets the same count as the measures diag key.
                this._measuresCount = Convert.ToInt32(kvp.Value);
            } else if(kvp.Key == "RebootCount") {
                this._rebootCount = Convert.ToInt32(kvp.Value);
            } else if(kvp.Key == "Awake_time") {
                this._awakeTime = Convert.ToInt64(kvp.Value);
            } else if(kvp.Key == "DateBattery") {
                this._dateBattery = Convert.ToInt64(kvp.Value);
            } else if(kvp.Key == "BatteryConsommation") {
                this._batteryConsommation = Convert.ToDouble(kvp.Value);
            } else if(kvp.Key == "IsOverflow") {
                this._isOverflow = Convert.ToBoolean(kvp.Value);
            } else if(kvp.Key == "maximumHRSTimer") {
                this._hrsTimer = Convert.ToInt32(kvp.Value);
            } else if(kvp.Key == "numberOfHRSFramesSentForCurrentHour") {
                this._hrsFramesSent = Convert.ToInt32(kvp.Value);
            } else if(kvp.Key == "RSSI") {
                this._rssi = Convert.ToDouble(kvp.Value);
            } else {
                base.treatValue(kvp);
            }
        }

        /// <summary>
        /// Keys are matched by prefix with case ignored, and the first match wins. Order matters: a
        /// key starting with "memsfreemeas" is handled before any shorter prefix could claim it. A
        /// key that matches but whose value does not parse returns 0 without trying later branches.
        /// </summary>
        public int interpretDiagLine(KeyValuePair<string, string> val) {

            // A null or empty value skips every branch and returns 0.
            if(!string.IsNullOrEmpty(val.Value)) {
                // This is a prefix match, so a key such as "VBAT1" also lands here.
                if(val.Key.IndexOf("vbat", StringComparison.OrdinalIgnoreCase) == 0) {
                    decimal? dFromCom = val.Value.getDecimalValue();
                    if(dFromCom != null) {
                        this._vbat = (double)dFromCom.Value;
                        return 1;
                    }
                } else if(val.Key.IndexOf("temp", StringComparison.OrdinalIgnoreCase) == 0) {
                    decimal? dFromCom = val.Value.getDecimalValue();
                    if(dFromCom != null) {
                        // A level sensor reports a single probe, so each reading replaces the
                        // whole array instead of appending to it.
                        this._probeCount = 1;
                        this._temperatures = new double[] { (double)dFromCom.Value };
                        return 1;
                    }
                } else if(val.Key.IndexOf("memsfreemeas", StringComparison.OrdinalIgnoreCase) == 0) {
                    int? iFromCom = val.Value.getIntValue();
                    if(iFromCom != null) {
                        this._freeMeasuresMemory = iFromCom.Value;
                        return 1;
                    }
                } else if(val.Key.IndexOf("memstotmeas", StringComparison.OrdinalIgnoreCase) == 0) {
                    int? iFromCom = val.Value.getIntValue();
                    if(iFromCom != null) {
                        this._totalMeasuresMemory = iFromCom.Value;
                        return 1;
                    }
                } else if(val.Key.IndexOf("memsfreeframes", StringComparison.OrdinalIgnoreCase) == 0) {
                    int? iFromCom = val.Value.getIntValue();
                    if(iFromCom != null) {
                        this._freeFrameMemory = iFromCom.Value;
                        return 1;
                    }
                } else if(val.Key.IndexOf("memstotframes", StringComparison.OrdinalIgnoreCase) == 0) {
                    int? iFromCom = val.Value.getIntValue();
                    if(iFromCom != null) {
                        this._totalFrameMemory = iFromCom.Value;
                        return 1;
                    }
                } else if(val.Key.IndexOf("memsfreeovf", StringComparison.OrdinalIgnoreCase) == 0) {
                    int? iFromCom = val.Value.getIntValue();
                    if(iFromCom != null) {
                        this._freeOverflowMemory = iFromCom.Value;
                        return 1;
                    }
                } else if(val.Key.IndexOf("memstotovf", StringComparison.OrdinalIgnoreCase) == 0) {
                    int? iFromCom = val.Value.getIntValue();
                    if(iFromCom != null) {
                        this._totalOverflowMemory = iFromCom.Value;
                        return 1;
                    }
                } else if(val.Key.IndexOf("measures", StringComparison.OrdinalIgnoreCase) == 0) {
                    int? iFromCom = val.Value.getIntValue();
                    if(iFromCom != null) {
                        this._measuresCount = iFromCom.Value;
                        return 1;
                    }
                } else if(val.Key.IndexOf("rstcnt", StringComparison.OrdinalIgnoreCase) == 0) {
                    int? iFromCom = val.Value.getIntValue();
                    if(iFromCom != null) {
                        this._rebootCount = iFromCom.Value;
                        return 1;
                    }
                } else if(val.Key.IndexOf("awake_time", StringComparison.OrdinalIgnoreCase) == 0) {
                    long? iFromCom = val.Value.getLongValue();
                    if(iFromCom != null) {
                        this._awakeTime = iFromCom.Value;
                        return 1;
                    }
                } else if(val.Key.IndexOf("datebatt", StringComparison.OrdinalIgnoreCase) == 0) {
                    long? iFromCom = val.Value.getLongValue();
                    if(iFromCom != null) {
                        this._dateBattery = iFromCom.Value;
                        return 1;
                    }
                }
            }
            // Reached for an empty value, an unknown key, or a matched key whose value did not
            // parse.
            return 0; // Bad value from command line
        }

        /// <summary>
        /// The "aid/cid" value is hex. The cid comes from bits 20-31. The aid comes from bits 12-19
        /// when FirmwareSoftwareType is 1, otherwise from bits 12-15.
        /// </summary>
        public override int interpretConfigLine(KeyValuePair<String, String> val) {
            // An empty value returns 0 here without asking the base class.
            if(!string.IsNullOrEmpty(val.Value)) {
                // The match is ordinal at position 0, so the key must start with "aid/cid" in
                // exactly that case.
                int keyIdx = val.Key.IndexOf("aid/cid", StringComparison.Ordinal);
                int? twelveLowestBits;
                if(keyIdx == 0) {
                    long? twentyFourLowestBits = val.Value.parseHexValue();
                    // Narrowing to int keeps the low 32 bits, which covers every bit the masks
                    // read.
                    twelveLowestBits = twentyFourLowestBits == null ? (int?)null : (int)twentyFourLowestBits.Value;
                    if(twelveLowestBits != null) {
                        if(FirmwareSoftwareType == 1) {
                            // Example: 0x12345678 gives aid 0x45 here, 0x5 in the other branch,
                            // and cid 0x123.
                            this._aid = (int)((twelveLowestBits.Value & 0xF_F000L) >> 12);
                        } else {
                            this._aid = (int)((twelveLowestBits.Value & 0xF000L) >> 12);
                        }
                        // The int is widened to long with its sign, but the mask keeps only bits
                        // 20-31, so the result stays positive: 0xFFF00000 gives cid 0xFFF, which
                        // is 4095.
                        this._cid = (int)((twelveLowestBits.Value & 0xFFF0_0000L) >> 20);
                        return 1; // Good value from command line
                    }
                    // A value that is not valid hex returns 0 and is not offered to the base
                    // class.
                    return 0;
                }
                // Any key not starting with "aid/cid" is left to the base class.
                return base.interpretConfigLine(val);
            }
            return 0; // Empty line
        }
    }
}
