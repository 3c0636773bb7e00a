/*
 * Graph window view bound to the concrete CGraphWindow controller rather than to an interface.
 */
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    public interface IVGraphWindow
    {
        void setController(CGraphWindow controller);
    }
}
