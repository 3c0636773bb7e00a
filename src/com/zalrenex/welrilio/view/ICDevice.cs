/*
 * Controller for one device in the UI: it holds an IJIDevice model, refreshes its state and
 * parameter views, and reports identity and status flags. Editing, read-only file system and
 * error-stopped status each have a getter and setter; error-stopped is set through a SafeModeType.
 * The launch methods send commands with a doSave string array.
 */
using System.Collections.Generic;
using com.zalrenex.welrilio.model;
using com.zalrenex.wijilib.objects;
using com.zalrenex.wijilib.actions;

namespace com.zalrenex.welrilio.view
{
    public interface ICDevice
    {
        void ShowView();

        void refreshStateView();

        void refreshParamsView();

        void setModel(IJIDevice model);

        IJIDevice getDeviceModel();

        string getDeviceId();

        string getDeviceName();

        string getDeviceType();

        bool isV3();

        bool isLoadedDevice();
        
        System.DateTime getDeviceLoadedDate();

        bool hasDevice();

        string getUniqueViewId();

        bool getIsForcedOff();

        /// <summary>
        /// Both recording checks take configOnly and return a bool paired with a nullable bool, so
        /// the second part may be unknown.
        /// </summary>
        KeyValuePair<bool, bool?> isRecordingSending(bool configOnly);

        KeyValuePair<bool, bool?> willDoRecordingSending(bool configOnly);

        bool canShowStartButton();

        bool canShowStopButton();


        List<string> getLogFiles();


        /// <summary>
        /// Tests whether file has already parameters, within a guard period.
        /// if file has parameters, it is paired : return true
        /// then add instance to the possible sensors
        /// </summary>
        /// <returns></returns>
        Dictionary<string, int> getPairedSensorsFiles();

        int getUiVersion();

        bool isEditing();
        void setIsEditing(bool p);

        bool isReadOnlyFs();
        void setIsReadOnlyFs(bool p);


        bool isErrorStopped();

        SafeModeType getErrorStoppedType();

        void setIsErrorStopped(SafeModeType p);

        string getExtraInfosNotEditing();

        void setExtraInfosNotEditing(string extra);

        bool canEdit();

        bool isEditAvailable();

        void LaunchSetModemConfig(string techno, string pincode, string apn, 
                                  string[] doSave, bool legacy = true);
        /// <summary>
        /// Each command is a string key with an array of int–byte pairs; dtTranslations maps
        /// strings to strings.
        /// </summary>
        void LaunchDoProcess(KeyValuePair<string,KeyValuePair<int, byte>[]>[] commands, string[] doSave, Dictionary<string, string> dtTranslations);
        void LaunchAction(WijiCommand[] commands, bool doDiag, string[] doSave);
        /// <summary>
        /// This overload adds toFindAndShow, a string array, to the diag and save arguments.
        /// </summary>
        void LaunchAction(WijiCommand[] commands, bool doDiag, string[] doSave, string[] toFindAndShow);
    }
}
