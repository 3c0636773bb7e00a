using com.zalrenex.wijilib;
using System.Collections;
using System.Collections.Generic;

namespace com.zalrenex.welrilio.model
{
  /// <summary>
  /// Capabilities and settings of one ultrasonic or radar sensor.
  /// </summary>
  public interface IUsCapabilities
  {
    /// <summary>
    /// Gets the device associated to these capabilities
    /// </summary>
    /// <returns>the device</returns>
    IJIDevice getDevice();

    string getUsFileName();

    byte[] getLastCalibrationEcho();

    void setLastCalibrationEcho(byte[] value);

    byte[] getEchoFilter();

    void setEchoFilter(byte[] value);
    byte[] getFakeEchoFilter();

    void setFakeEchoFilter(byte[] value);

    int getEchoFilterType();

    void setEchoFilterType(int value);

    int getCorrectionOffset();

    bool hasEchoFilter();

    void fromDictionary(IDictionary<string, object> dic);

    IDictionary<string, object> toDictionary();

    /// <summary>
    ///  Calculate the theorical number of points, following the
    /// resolution, the sensor height and the max measuring distance.
    /// </summary>
    /// <param name="distanceSensor">the distance from the sensor</param>
    /// <param name="resolution"> the selected resolution</param>
    /// <returns></returns>
    int calculateNbPoints(int distanceSensor, int resolution);

    /// <summary>
    /// This is the inverse of calculateNbPoints: it gives the height that a number of points covers
    /// at a given resolution.
    /// </summary>
    int calculateMaxHeight(int nombrePoints, int resolution);

    /// <summary>
    /// Transalte the point number given in input in valid point
    /// number which match with the resolution step of the device.
    /// </summary>
    int getValidNbPoints(int pointsNumber);

    /// <summary>
    /// Calculate the theorical resolution based on the distance
    /// between the sensor and the water level and the number of
    /// points.
    /// </summary>
    int calculateResolution(int distanceSensor);

    /// <summary>
    /// The power tables below are indexed by a version argument. Pass the same version to every
    /// call so the values stay consistent.
    /// </summary>
    int getSimplePowerVersions();

    int getPuissanceFromPower(int value, int version);

    int getPulsesFromPower(int value, int version);

    int[] getPulseNumberValues(int version);

    int[] getVoltageValues(int version);

    int[][] getPowerValues(int version);

    /// <summary>
    /// The exact flag controls whether only an exact volt/pulse match is accepted or a nearest
    /// value is allowed.
    /// </summary>
    int getPowerFromVoltPulse(int volt, int pulse, int version, bool exact);

    int[] getResolutionValues();

    int getHauteurCapteur();

    /// <summary>
    /// A copy lets settings be edited without touching the instance held by the device.
    /// </summary>
    IUsCapabilities clone();

    int getZoneExclusion();

    /// <summary>
    /// Check if input consignes are equals to these capabilities.
    /// </summary>
    bool Equals(IUsCapabilities obj, bool simple);

    int getMaxPointNumber();

    int[] getIntegrationNumberValues();

    int getNombrePoints();

    void setNombrePoints(int value);

    double getResolution();

    int getPulseNumber();

    Dictionary<string, object> getParamsDefaults();

    bool canDefineZero();

    int getIntValue(string name);

    object getValue(string name);

    void setValue(string name, object value);

    bool isSolidMeasure();

    bool canHaveSolidMeasure();

    string getTreatmentType();

    string[] getTreatmentTypeValues();

    void setTreatmentType(string type);

    bool hasRealValues();

    void updateEchoInfo(EchoInfo ei);

    bool isRadar();
  }
}
