/*
 * Controller contract for a bridge box device, extending ICDevice. Launch methods start device
 * operations such as test retrieval, sensor and modem queries, SMS sending and restores; the other
 * members expose the device model, view parameters, sensor data and parameter definitions.
 */
using System.Collections.Generic;
using com.zalrenex.welrilio.model;
using com.zalrenex.wijilib.config;

namespace com.zalrenex.welrilio.view
{
    public interface ICBridgeBox : ICDevice
    {
        IJIDevice getModel();

        void LaunchTestRetrieve(string command, int timeout, string[] doSave);
        void LaunchGetSensors();
        void LaunchGetModemDiag(string[] doSave);
        void LaunchSendSms(string phoneNumber, string[] doSave);
        /// <summary>
        /// The only Launch method that returns a result.
        /// </summary>
        bool LaunchUpdateSensorsRfPower(string[] sensors, float[] rssi);
        void LaunchRestoreReadWrite();
        void LaunchRestoreErrorStopped();
        void LaunchRestoreExtBat();
        void LaunchV2GetUsMeasurement(IUsCapabilities uscap);
        
        ITemplatedParams getTemplatedParams();
        void saveViewParameters();
        void loadViewParameters(MemoryFile[] parameters);

        int getSMSInQueueCount();
        string TestConfigHtml();

        bool hasTimezone();
        bool canRetrieveSensorData(string sensorName);
        string getParametersListSlotName(string name, IBlockInfo template);
        /// <summary>
        /// Maps sensor names to float values for the current bridge box.
        /// </summary>
        Dictionary<string, float> getCurrentBridgeBoxSensors();
        /// <summary>
        /// Possible paramaters for bridgeboxes
        /// </summary>
        /// <returns>a List of couples Label ( for title). Tag (to avoid duplicate). list of (TAG,Description)</returns>
        List<KeyValuePair<string,List<KeyValuePair<string,IFieldInfo>>>> getParamDefinitions();
    }
}
