/*
 * Something that is given the bridge box controller it works with.
 */
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view
{
    public interface ICBridgeBoxMeasures
    {
        void setController(ICBridgeBox bridgebox);
    }
}
