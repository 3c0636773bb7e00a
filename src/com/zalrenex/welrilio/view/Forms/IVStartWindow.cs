/*
 * Start window view bound to ICStartWindow; showMenu receives the serial numbers to connect to,
 * and updateSearching takes no arguments.
 */
using System.Windows.Forms;
using com.zalrenex.welrilio.view;

namespace com.zalrenex.welrilio.view.Forms
{
    public interface IVStartWindow
    {
        void setController(ICStartWindow controller);

        void showMenu(string[] serialNumbersToConnect);

        void updateSearching();

        void setEnabled(bool value);
    }
}
