/*
 * Properties view tied to a CDeviceState controller; it shows or updates a CDevice's properties
 * and exposes BeforeRefresh, a cancellable event.
 */
using System.ComponentModel;

namespace com.zalrenex.welrilio.view.Forms
{
    public interface IVSensorProperties
    {
        void showProperties();

        void showProperties(CDevice value);

        void updateProperties(CDevice value);

        event CancelEventHandler BeforeRefresh;

        void setController(CDeviceState controller);

        CDeviceState getController();
    }
}
