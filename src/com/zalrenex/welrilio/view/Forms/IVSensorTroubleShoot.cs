/*
 * Troubleshooting view driven by ICSensorTroubleShoot: it receives the sensor name, the access
 * points together with the current one, and messages, and it exposes a VDeviceProperties.
 */
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    public interface IVSensorTroubleShoot
    {

        void setController(ICSensorTroubleShoot controller);

        void Show();

        void setEnabled(bool value);

        void showMessage(string p);

        void setSensor(string sensorName);

        void setAccessPoints(string[] ap, string currentAp);

        VDeviceProperties getDeviceProperties();
    }
}
