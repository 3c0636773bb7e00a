/*
 * Base for events built from unsolicited text lines the device sends; createEvent turns a raw line
 * into the matching event type, which keeps the line text.
 */
using System;

namespace com.zalrenex.wijilib {
    public class BaseUnsollicitedWijiLineEvent : BaseWijiComActivity {

        protected string _line;

        /// <summary>
        /// Returns null for a null or empty line, a null connection, or any line not recognized;
        /// only disconnect lines yield an event.
        /// </summary>
        public static EventArgs createEvent(string line, WijiCom com) {
            if(line != null) {
                if(com == null) {
                    return null;
                }
                if(line.Length != 0) {
                    if(BaseUnsollicitedSensorDisconnectEvent.isDisconnect(line) != null) {
                        return new BaseUnsollicitedSensorDisconnectEvent(line, com);
                    }
                }
            }
            return null;
        }

        public BaseUnsollicitedWijiLineEvent(string line, WijiCom wiji) : base(wiji) {
            this._line = line;
        }

        public string Line { get { return this._line; } }

    }
}
