/*
 * Start window controller on ICWsController: it acts on or retrieves data for a serial number and
 * updates actions from a serial list, returning a bool. It reports connected serials and offline
 * devices as a string map.
 */
using com.zalrenex.welrilio.view.Forms;
using System.Collections.Generic;

namespace com.zalrenex.welrilio.view
{
    public interface ICStartWindow : ICWsController
    {
        IVStartWindow getView();

        void doAction(string sn);

        void retrieveData(string sn);

        bool updateActions(string[] serials);

        bool updateSearching();

        string[] getConnected();

        Dictionary<string, string> getOffline();
    }
}
