/*
 * Creates connection wrappers for a port by passing it to WijiCom.getNewWijiCom.
 */
using com.zalrenex.comport;
using com.zalrenex.wijilib;

namespace com.zalrenex.wijilib {
    internal class WijiComFactory : IWijiComFactory {
        public WijiCom getWijiCom(ICom com) {
            return WijiCom.getNewWijiCom(com);
        }
    }
}
