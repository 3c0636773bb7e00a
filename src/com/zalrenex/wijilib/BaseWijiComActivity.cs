/*
 * Root of all connection event arguments, recording the WijiCom connection that raised the event.
 */
using com.zalrenex.wijilib;
using System;

namespace com.zalrenex.wijilib {
    public class BaseWijiComActivity : EventArgs {

        protected WijiCom _origin;

        public BaseWijiComActivity(WijiCom origin) {
            this._origin = origin;
        }

        public WijiCom Origin { get { return this._origin; } }
    }
}
