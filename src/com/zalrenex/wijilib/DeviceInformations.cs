/*
 * Classifies devices by prefixes of their type string and by firmware numbers. It also holds one
 * process-wide board-info reader that callers set and read. The prefix tests feed
 * getDeviceGeneration and the support checks, and the order in which they are tried decides which
 * family a type falls into. It also defines an event-argument class that carries a line of text
 * with a sensor name.
 */
using com.zalrenex.wijilib.config;
using System;

namespace com.zalrenex.wijilib
{
    public static class DeviceInformations
    {
        /// <summary>
        /// Static, so one reader is shared by all callers until setBoardInfosReader replaces it.
        /// </summary>
        private static IBoardInfosReader _boardInfosReader;

        public static IBoardInfosReader getBoardInfosReader()
        {
            return _boardInfosReader;
        }

        public static void setBoardInfosReader(IBoardInfosReader reader)
        {
            _boardInfosReader = reader;
        }

        public static bool isBlockModeFirmware(decimal fw)
        {
            // Two ranges qualify: 20.09 to 20.11 inclusive, and everything from 21.0 up; for
            // example 20.10 gives true, 20.12 false and 21.0 true.
            return (fw >= 20.09M && fw <= 20.11M) || (fw >= 21.0M);
        }

        public static bool isLevelSensor(string deviceType)
        {
            if (deviceType == null)
                return false;
            // Each family test accepts the type with or without its leading "IJ".
            return deviceType.StartsWith("IJM01") || deviceType.StartsWith("M01");
        }

        public static bool isDataLogger(string deviceType)
        {
            if (deviceType == null)
                return false;
            return deviceType.StartsWith("IJT3020") || deviceType.StartsWith("T3020");
        }

        public static bool isStandAloneOverflow(string deviceType)
        {
            if (deviceType == null)
                return false;
            return deviceType.StartsWith("IJM6102") || deviceType.StartsWith("M6102");
        }

        public static bool isLevelSensorM12(string deviceType)
        {
            // The isLevelSensor check also covers a null type before the StartsWith calls.
            if (!isLevelSensor(deviceType))
                return false;
            return
                deviceType.StartsWith("IJM0113") ||
                deviceType.StartsWith("M0113") ||
                deviceType.StartsWith("IJM0114") ||
                deviceType.StartsWith("M0114");
        }

        public static bool isTempSensor(string deviceType)
        {
            if (deviceType == null)
                return false;
            return deviceType.StartsWith("IJT300") || deviceType.StartsWith("T300");
        }

        public static bool isBridgeBox(string deviceType)
        {
            if (deviceType == null)
                return false;
            // Every type that isV3 accepts also counts as a bridge box.
            return deviceType.StartsWith("IJT0203") || deviceType.StartsWith("T0203") || isV3(deviceType);
        }

        public static bool isV3(string deviceType)
        {
            if (deviceType == null)
                return false;
            // Besides the T0203 prefixes, any type of at least 7 characters that starts with "IJ"
            // and has a letter from 'A' to 'H' third counts; for example "IJA0102" and "IJH..."
            // types also pass isV4.
            return deviceType.StartsWith("IJT0203") || deviceType.StartsWith("T0203") || (deviceType.StartsWith("IJ") && deviceType.Length >= 7 && deviceType[2] >= 'A' && deviceType[2] <= 'H');
        }

        public static bool isV4(string deviceType)
        {
            if (deviceType == null)
                return false;
            return deviceType.StartsWith("IJA0102") || deviceType.StartsWith("IJH");
        }

        public static bool isV4Plus(string firmwareCardVersion)
        {
            // Exact, case-sensitive match on the whole card version string.
            return firmwareCardVersion == "0129/02";
        }

        public static bool isAccessPoint(string deviceType)
        {
            if (deviceType == null)
                return false;
            return deviceType.StartsWith("IJT200") || deviceType.StartsWith("T200");
        }

        public static bool isCentral(string deviceType)
        {
            if (deviceType == null)
                return false;
            return deviceType.StartsWith("IJT0202") || deviceType.StartsWith("T0202");
        }

        /// <summary>
        /// Returns -1 when either argument is null, otherwise a generation from 1 to 4. Branches
        /// are tried in order, so a type is judged by the first family test it passes.
        /// </summary>
        public static int getDeviceGeneration(string deviceType, IFirmwareState state)
        {
            if (state != null && deviceType != null)
            {
                if (isLevelSensor(deviceType))
                {
                    // A card version longer than 5 characters whose fifth character is 'A' makes
                    // the listed level-sensor models generation 1, before any revision checks.
                    if (state.FirmwareCardVersion != null && state.FirmwareCardVersion.Length>5 && state.FirmwareCardVersion[4]=='A')
                    {
                        // X011 A
                        if (deviceType.StartsWith("IJM0111") ||
                            deviceType.StartsWith("M0111") ||
                            deviceType.StartsWith("IJM0110") ||
                            deviceType.StartsWith("M0110") ||
                            deviceType.StartsWith("IJM0113") ||
                            deviceType.StartsWith("M0113") ||
                            deviceType.StartsWith("IJM0114") ||
                            deviceType.StartsWith("M0114"))                        
                            return 1;
                    }
                    // Software type 1, or type 2 below revision 8, gives 2; any other case below
                    // revision 16 gives 3 and the rest 4. For example, type 3 at revision 10 gives
                    // 3.
                    if (state.FirmwareSoftwareType == 1 || (state.FirmwareSoftwareType == 2 && state.FirmwareRevision < 8))
                        return 2;
                    else if (state.FirmwareRevision < 16)
                        return 3;
                    else
                        return 4;
                }
                else if (isStandAloneOverflow(deviceType)) // IJM6102
                {
                    return 4;
                }
                else if (isDataLogger(deviceType))
                {
                    return 4;
                }
                else if (isBridgeBox(deviceType))
                {
                    // Only software type 1 is graded by revision: below 7 gives 1, below 9 gives
                    // 2, below 18 gives 3; any other software type gives 4.
                    if (state.FirmwareSoftwareType == 1 && state.FirmwareRevision < 7)
                        return 1;
                    if (state.FirmwareSoftwareType == 1 && state.FirmwareRevision < 9)
                        return 2;
                    if (state.FirmwareSoftwareType == 1 && state.FirmwareRevision < 18)
                        return 3;
                    else
                        return 4;
                }
                else if (isTempSensor(deviceType))
                {
                    if (state.FirmwareSoftwareType == 1)
                        return 1;
                    else
                        return 2;
                }
                // Types matching no known family are treated as generation 1.
                return 1;
            }
            else
                return -1;
        }

        public static bool supportsCertificates(string deviceType, IFirmwareState state)
        {
            if (state == null || deviceType == null)
                return false;

            // IJA0102 types need revision 23.10 or later and IJH types 22.10 or later; other types
            // never qualify.
            return
                (isV4(deviceType) && deviceType.StartsWith("IJA0102") && state.FirmwareRevision >= 23.10M) ||
                (isV4(deviceType) && deviceType.StartsWith("IJH") && state.FirmwareRevision >= 22.10M);
        }

        public static bool supportsFlashConfigBackup(string deviceType, IFirmwareState state)
        {
            if (state == null || deviceType == null)
                return false;

            return isV4(deviceType) && state.FirmwareRevision >= 21M;
        }
    }

    /// <summary>
    /// Event arguments that carry a text value and a sensor name, exposed through read-only
    /// properties.
    /// </summary>
    public class BaseReadedTextEvent : EventArgs
    {
        protected string _text;

        protected string _sensorInfos;

        public BaseReadedTextEvent(string text, string sensorName)
        {
            _text = text;
            _sensorInfos = sensorName;
        }

        public String Text
        {
            get { return _text; }
        }

        public String Sensor
        {
            get { return _sensorInfos; }
        }
    }
}
