/*
 * Waiting-box view driven by ICSimpleWaitingBox; VShow takes an async flag. The view receives
 * overall and step progress with the step name, messages, error details as an Exception, and the
 * ActionState. It also takes the title, the close-on-finish setting and retry visibility, and has
 * activity text it can clear or append to.
 */
using com.zalrenex.wijilib;
using System;

namespace com.zalrenex.welrilio.view
{
    public interface IVSimpleWaitingBox
    {
        void VShow(bool async);

        void setProgress(int Progress, int stepProgress, string step);

        void setMessage(string Message);

        void setErrorDetails(Exception ex);

        void setState(ActionState state);

        void setTitle(string title);

        void setCloseOnFinished(bool close);

        void setController(ICSimpleWaitingBox controller);

        void setRetryVisible(bool visible);

        void showActivity();

        void showDisconnected();

        void clearActivityText();

        void AddActivityText(string text);
    }


}
