/*
 * Generic page controller that is also bound to one ICDevice through setDevice.
 */
using com.zalrenex.welrilio.view.Forms;

namespace com.zalrenex.welrilio.view
{
    public interface IRemoteConfigController : ICGenericPageController, ICWsController
    {
        void setDevice(ICDevice device);
    }
}
