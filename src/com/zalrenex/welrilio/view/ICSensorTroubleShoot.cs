/*
 * Troubleshoot controller exposing its IVSensorTroubleShoot view: setAction and Launch both take a
 * TroubleShootAction, setParameter takes a string, and chooseSensor returns one.
 */
using com.zalrenex.welrilio.view.Forms;

namespace com.zalrenex.welrilio.view
{
    public interface ICSensorTroubleShoot
    {

        IVSensorTroubleShoot getView();

        void setParameter(string param);

        string chooseSensor();

        void setAction(TroubleShootAction action);

        void Launch(TroubleShootAction action);

        void Show();

        /// <summary>
        /// Prepare interval updates
        /// </summary>
        /// <param name="ap"></param>
        /// <returns>ap set or not</returns>
        string setAccessPoint(string ap);

        /// <summary>
        /// Takes the access point, the sensor and a refresh flag together.
        /// </summary>
        void UpdateState(string ap, string sensor, bool refresh);
    }
}
