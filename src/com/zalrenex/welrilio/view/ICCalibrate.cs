using System.Collections.Generic;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view.Forms;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Controller for calibrating a device's ultrasonic parameters and measuring its echo.
    /// </summary>
    public interface ICCalibrate
    {
        IVCalibrate getView();
        void Calibrate(IUsCapabilities usParams, bool canModify);
        /// <summary>
        /// Calibrate and copy newValues in device. Will be copied only if the new values differs enought from current ones (power/voltage difference <> power/version
        /// </summary>
        /// <param name="usParams"></param>
        /// <param name="newValues"></param>
        /// <param name="canModify"></param>
        void Calibrate(IUsCapabilities usParams, IUsCapabilities newValues, bool canModify);
        /// <summary>
        /// Measure echo again. The result is the getCurrentEcho result after calibration
        /// </summary>
        void getEcho();
        EchoInfo getCurrentEcho();

        /// <summary>
        /// Save parameters in device and on disk. Show the saved infos.
        /// </summary>
        /// <param name="showCalibrate">true to copy ultrasonic capabilities to the main device. false not to ignore changes from calibrate</param>
        /// <returns> true if no exception</returns>
        bool saveParams(bool showCalibrate);

        /// <summary>
        /// Number of points, maximum height and resolution depend on each other; keep these
        /// conversions consistent.
        /// </summary>
        int calculateNbPoints(int hauteurCapteur, int resolution);
        int calculateMaxHeight(int nombrePoints, int resolution);
        int getValidNbPoints(int nbPoints);
        int calculateResolution(int hauteurCapteur);
        int calculateValue(int echoValue);
        bool hasEchoFilter();
        IUsCapabilities getUsParams();
        /// <summary>
        /// Power conversions depend on the device version number.
        /// </summary>
        int getPuissanceFromPower(int value, int version);
        int getPulsesFromPower(int value, int version);
        bool getCanModify();
        void DoRecOff();

        System.Collections.Generic.Dictionary<string, object> getParamsDefaults();
        System.Collections.Generic.IDictionary<string, object> getParams();

        bool isLoadedFromDisk();
        int getSimplePowerVersions();
        int[] getPossiblePowers();
        /// <summary>
        /// One row of possible voltages per power.
        /// </summary>
        int[][] getPossibleVolts();
        int[][] getPossiblePulseNumbers();
        /// <summary>
        /// exact asks for an exact match of volt and pulse to a power.
        /// </summary>
        int getPowerFromVoltPulse(int volt, int pulse, int version, bool exact);
        string getDeviceSn();
        string getDeviceName();
        void setUseAutoPower(bool useit);
        bool canDoAutoPower();
    }
}
