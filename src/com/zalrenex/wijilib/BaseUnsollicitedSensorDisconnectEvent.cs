/*
 * Recognizes a disconnect notice arriving as an unsolicited text line and extracts the name of the
 * sensor that dropped.
 */
using System;

namespace com.zalrenex.wijilib {
    public class BaseUnsollicitedSensorDisconnectEvent : BaseUnsollicitedWijiLineEvent {

        protected string _sensorName;

        /// <summary>
        /// Returns the sensor name for a line that starts with the full-width marker and contains
        /// the disconnect phrase, an empty string for the bare disconnect line, and null otherwise.
        /// If the phrase starts at index 24, the name is the 9 characters at indexes 14 to 22, and
        /// the character just before the phrase is dropped.
        /// </summary>
        public static string isDisconnect(string line) {
            int firstCharPos = line.IndexOf("ＷＩＪＩ");
            if(firstCharPos == 0) {
                int index;
                if((index = line.IndexOf("が切断されました")) > 0) {
                    return line.Substring(14, index - 14 - 1);
                }
            }
            if(line.IndexOf("ＷＩＪＩ：切断") == 0) {
                return string.Empty;
            }
            return null;
        }

        public BaseUnsollicitedSensorDisconnectEvent(string line, WijiCom wiji) : base(line, wiji) {
            // SensorName is null only for a line that is not a disconnect notice, and createEvent
            // never builds this event from such a line.
            this._sensorName = isDisconnect(line);
        }

        public string SensorName { get { return this._sensorName; } }
    }
}
