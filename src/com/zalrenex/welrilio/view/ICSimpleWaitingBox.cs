/*
 * Waiting-box controller that also receives state, progress and message changes through its three
 * base listener interfaces. It holds an IActionParameters action, takes a title and a
 * close-on-finish flag, and offers retry, abort, a bool-returning wait, and Suspend and Resume.
 */
using System.IO.Ports;
using System.Windows.Forms;
using com.zalrenex.welrilio.view.Forms;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;

namespace com.zalrenex.welrilio.view
{
    public interface ICSimpleWaitingBox : IStateChangeListener, IProgressChangeListener, IMessageChangeListener
    {
        void setAction(IActionParameters action);

        IActionParameters getAction();

        void setTitle(string title);

        void setCloseOnFinished(bool close);

        void askRetry();
        
        void abort();
        bool wait();

        void Suspend();
        void Resume();
    }


}
