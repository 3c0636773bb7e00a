/*
 * Measures controller that takes MemoryFile objects through addFile, which returns a bool, and
 * exposes its IVSensorMeasures view.
 */
using com.zalrenex.welrilio.view.Forms;
namespace com.zalrenex.welrilio.view
{
    public interface ICMeasures
    {
        IVSensorMeasures getView();

        void clearMeasures();

        bool addFile(MemoryFile file);

        bool hasSomethingToShow();
    }
}
