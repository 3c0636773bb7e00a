/*
 * Holds only string constants, which serve as fixed text keys and fall into groups by prefix:
 * PROP_ and PROP_RADAR_ names, EXTRA_ names, FILE_ names and UI_ names. The class has no fields,
 * methods or state, so all of its meaning lies in the exact text of each value, and changing one
 * changes the key for every place that uses it.
 */
using System;

namespace com.zalrenex.welrilio.model
{
    public class DataInfosUs
    {
        /// <summary>
        /// Each value is matched as it is written, spelling included, so values such as
        /// "detectionTreshold" and "noiseTreshold" must keep their current letters to keep matching
        /// the same key.
        /// </summary>
        public const String PROP_CHANNEL = "channel";
        public const String PROP_VOLTAGE = "voltage";
        public const String PROP_PULSE_NUMBER = "pulseNumber";
        public const String PROP_RESOLUTION = "resolution";
        public const String PROP_SAMPLE_NUMBER = "sampleNumber";
        public const String PROP_INTEGRATION_NUMBER = "integrationNumber";
        public const String PROP_INTEGRATION_TYPE = "integrationType";
        public const String PROP_MEASURE_TYPE = "measureType";
        public const String PROP_MEASURE_SIGN = "measureSign";
        public const String PROP_EXCLUSION_ZONE = "exclusionZone";
        public const String PROP_DETECTION_TRESHOLD = "detectionTreshold";
        public const String PROP_DISTANCE_CORRECTION_OFFSET = "distanceCorrectionOffset";
        public const String PROP_NOISE_TRESHOLD = "noiseTreshold";
        public const String PROP_ECHO_FILTER_TYPE = "echoFilterType";
        public const String PROP_SLOPE_FILTER_HEIGHT = "slopeFilterHeight";
        public const String PROP_SLOPE_FILTER_COEF = "slopeFilterCoef";
        public const String PROP_DEADZONE_MAX = "deadZoneMax";
        public const String PROP_DEADZONE_RISE = "deadZoneRise";
        public const String PROP_SENSOR_DISTANCE = "sensorDistance";
        /// <summary>
        /// PROP_ECHO_FILTER_FILE and FILE_ECHO_FILTER_FILE hold the same text, so code that
        /// compares by value cannot tell these two constants apart.
        /// </summary>
        public const String PROP_ECHO_FILTER_FILE = "echoFilterFile";
        /// <summary>
        /// Casing differs across the group: "TreatmentType" and "DefineZero" start with a capital
        /// letter while most values here are camelCase. A case-sensitive comparison treats each
        /// value only exactly as written.
        /// </summary>
        public const String PROP_TREATMENT_TYPE = "TreatmentType";
        public const String PROP_SOUND_SPEED = "soundSpeed";
        public const String PROP_SOUND_SPEED_MULT = "soundSpeedTempMultiplier";
        public const String PROP_RELATIVE_HUMIDITY_MULT = "relativeHumidityMultiplier";
        public const String PROP_DEFINE_ZERO = "DefineZero";

        public const String EXTRA_H2 = "totalHeight";
        public const String EXTRA_CALIBRATION_DATE = "calibrationDate";
        /// <summary>
        /// EXTRA_OLD_CALIBRATION_DATE and UI_CALIBRATION_DATE hold the same text, so a lookup by
        /// either constant finds the same entry.
        /// </summary>
        public const String EXTRA_OLD_CALIBRATION_DATE = "DateEtalonnage";
        public const String EXTRA_OLD_H2 = "Hauteur totale H2";
        public const String FILE_LAST_CALIBRATION_ECHO = "LastCalibrationEcho";
        public const String FILE_ECHO_FILTER = "echoFilter";
        public const String FILE_ECHO_FILTER_FILE = "echoFilterFile";
        public const String FILE_FAKE_ECHO_FILTER = "echoFilterFake";
        public const String FILE_FAKE_ECHO_FILTER_FILE = "echoFilterFakeFile";

        public const String UI_H2 = "HauteurCapteur";
        public const String UI_CALIBRATION_DATE = "DateEtalonnage";

        /// <summary>
        /// The PROP_RADAR_ group mixes casing as well ("Start" next to "gain"), and each value has
        /// to be kept exactly as written.
        /// </summary>
        public const String PROP_RADAR_GAIN = "gain";
        public const String PROP_RADAR_Start = "Start";
        public const String PROP_RADAR_Profile = "profile";
        public const String PROP_RADAR_AvgFact = "avgFact";
        public const String PROP_RADAR_DownSamplingFactor = "downSampling";
        public const String PROP_RADAR_HWAAS = "hwaas";
        public const String PROP_RADAR_MaxSignalAtt = "maxSignalAtt";
        public const String PROP_RADAR_NoiseLevelNorm = "noiseLevelNorm";
        public const String PROP_RADAR_DoCalibration = "doCalibration";
        public const String PROP_RADAR_RadarOffset = "radarOffset";
        public const String PROP_RADAR_ScaleRatio = "scaleRatio";
        public const String PROP_RADAR_ScaleAuto = "scaleAuto";
    }



}
