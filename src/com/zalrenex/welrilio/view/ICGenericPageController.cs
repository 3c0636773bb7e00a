/*
 * Page controller built on ICWsController: handleAction returns a JToken reply, and
 * handleActionBase takes an acknowledgement callback and returns a bool. getControllerState
 * reports state as a JObject; refreshState's force defaults to false.
 */
using Newtonsoft.Json.Linq;
using com.zalrenex.welrilio.view.Forms;

namespace com.zalrenex.welrilio.view
{
    public interface ICGenericPageController : ICWsController
    {
        JToken handleAction(IJIWebSocketProtocol wsp);
        bool handleActionBase(IJIWebSocketProtocol wsp, Act<JToken> sendAcknowledgement);
        string getConfigId();
        string getWebPageUri();
        VGenericPage getView();
        void onViewClosing();
        void initialize();

        void refreshState(bool force=false);

        bool refresh();

        JObject getControllerState();
    }
}
