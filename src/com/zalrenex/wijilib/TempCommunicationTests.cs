/*
 * Checks the arguments of communication requests before they are sent, throwing on bad input and
 * otherwise returning the sensor name in normalized form. Each Test method runs its own range and
 * null checks first and then calls getSensorName, so an invalid argument is reported before an
 * invalid name. Name failures come from the connection's exception factory, so their type matches
 * the library's other exceptions.
 */
using com.zalrenex.wijilib;
using System;

namespace com.zalrenex.wijilib {
    public class TempCommunicationTests {
        // Serial numbers of the devices begin with it (16 characters in all).
        internal const string Terminal_SN_Hex = "IJ";

        private WijiCom _wijiCom;
        public TempCommunicationTests(WijiCom wijiCom) {
            this._wijiCom = wijiCom;
        }

        /// <summary>
        /// Throws the factory's sensor-name exception when normalization yields null instead of a
        /// name.
        /// </summary>
        public string getSensorName(string sensorName) {
            string normalizedSensorName = sensorName.normalizeSensorName();
            if(normalizedSensorName == null) {
                throw this._wijiCom.ExceptionFactory.getSensorNameException();
            }
            return normalizedSensorName;
        }

        internal string TestGenericAction(string sensor) {
            return getSensorName(sensor);
        }

        /// <summary>
        /// The interval must be at least 5 and the start delay must not be negative.
        /// </summary>
        internal string TestStartRecording(string sensor, DateTime date, int measureInterval, int beginAfter) {
            if(measureInterval < 5) {
                throw new ArgumentOutOfRangeException("measureInterval");
            }
            if(beginAfter < 0) {
                throw new ArgumentOutOfRangeException("beginAfter");
            }

            return getSensorName(sensor);
        }

        internal string TestSendCommand(string sensor, string message) {
            if(message == null) {
                throw new ArgumentNullException("message");
            }
            return getSensorName(sensor);
        }
        /// <summary>
        /// Rejects a null or empty array, and names the index of the first null entry in the
        /// exception, for example messages[2].
        /// </summary>
        internal string TestSendCommand(string sensor, String[] messages) {
            if(messages == null) {
                throw new ArgumentNullException("messages");
            }
            if(messages.Length == 0) {
                throw new ArgumentException("messages", "Can't be empty");
            }
            for(int i = 0; i < messages.Length; i++) {
                if(messages[i] == null) {
                    throw new ArgumentNullException("messages[" + i + "]");
                }
            }
            return getSensorName(sensor);
        }

        /// <summary>
        /// The filename must equal one of the three update file names exactly, case included, and
        /// the content must hold at least one byte.
        /// </summary>
        internal string TestSendFile(string sensor, string filename, byte[] file) {
            if(string.IsNullOrEmpty(filename) ||
                !(filename.Equals(WijiCommunicationInterface.CF_AppUpdateFileName_V5) ||
                filename.Equals(WijiCommunicationInterface.CF_AppUpdateFileName_V6) ||
                filename.Equals(WijiCommunicationInterface.CF_BLEOptiFileName))) {
                throw new ArgumentException("Only CF, BLE modules or firmware files are supported.");
            }
            if(file == null || file.Length == 0) {
                throw new ArgumentException("The file given to update the firmware was empty.");
            }
            return getSensorName(sensor);
        }

        internal string TestSetSensorRFPower(string sensor, int value) {
            if(value < 0) {
                throw new ArgumentException();
            }
            return getSensorName(sensor);
        }

        internal string TestSetTimer(string sensor, int value) {
            // Accepted values are 2 and the multiples of 5 from 5 to 60: 7 fails because 7 % 5 is
            // 2, 2 passes by its own case, and 65 fails the upper bound.
            if(value < 2 || value > 60 || (value != 2 && value % 5 != 0)) {
                throw new ArgumentException();
            }
            return getSensorName(sensor);
        }

        internal void TestAsyncSensorName(string sensorName) {
            // Unlike getSensorName, this only checks the name and returns nothing; names
            // identified as access points are refused along with empty ones.
            if(string.IsNullOrEmpty(sensorName) || DeviceInformations.isAccessPoint(sensorName)) {
                throw this._wijiCom.ExceptionFactory.getSensorNameException("Error while trying to parse a device name the: ");
            }
        }

        internal void TestHasFirmware() {
            // Reads the shared WijiManager instance, so the outcome depends on global firmware
            // state rather than on this object.
            if(WijiManager.Instance.GlobalFirmwareList.FirmwareCount == 0) {
                throw new ArgumentException("no firmware was found in the application.");
            }
        }
    }
}
