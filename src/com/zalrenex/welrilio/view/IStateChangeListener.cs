/*
 * State callback passing the link, sensor, action, the new ActionState and a result typed as
 * object.
 */
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;

namespace com.zalrenex.welrilio.view
{
    public interface IStateChangeListener
    {
        void StateChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result);
    }
}
