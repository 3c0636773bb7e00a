/*
 * Progress callback with overall and step progress as ints and the step name, alongside the link,
 * sensor and action.
 */
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.actions;

namespace com.zalrenex.welrilio.view
{
    public interface IProgressChangeListener
    {
        void ProgressChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, int overallProgress, int stepProgress, string stepName);
    }
}
