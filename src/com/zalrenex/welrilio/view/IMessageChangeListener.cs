/*
 * Callback carrying the WijiCom link, the sensor, the action and the new message text.
 */
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;

namespace com.zalrenex.welrilio.view
{
    public interface IMessageChangeListener
    {
        void MessageChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, string message);
    }
}
