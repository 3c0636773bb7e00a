namespace com.zalrenex.welrilio.view.Properties {
    internal partial class Resources {        

        internal static string BridgeBoxError_ErrorOnFileSystem {
            get {
                return ResourceManager.GetString("BridgeBoxError_ErrorOnFileSystem", resourceCulture);
            }
        }
        
        internal static string BridgeBoxError_EventsStopSoon {
            get {
                return ResourceManager.GetString("BridgeBoxError_EventsStopSoon", resourceCulture);
            }
        }
        
        internal static string BridgeBoxError_ExternalStopped {
            get {
                return ResourceManager.GetString("BridgeBoxError_ExternalStopped", resourceCulture);
            }
        }
        
        internal static string BridgeBoxError_LowBattery {
            get {
                return ResourceManager.GetString("BridgeBoxError_LowBattery", resourceCulture);
            }
        }
        
        internal static string BridgeBoxError_MeasurementsSoonStop {
            get {
                return ResourceManager.GetString("BridgeBoxError_MeasurementsSoonStop", resourceCulture);
            }
        }
        
        internal static string BridgeBoxError_PeriodicMeasurementsStopped {
            get {
                return ResourceManager.GetString("BridgeBoxError_PeriodicMeasurementsStopped", resourceCulture);
            }
        }
        
        internal static string BridgeBoxError_ReadOnlyFs {
            get {
                return ResourceManager.GetString("BridgeBoxError_ReadOnlyFs", resourceCulture);
            }
        }
        
        internal static string BridgeBoxError_RetrieveMeasures {
            get {
                return ResourceManager.GetString("BridgeBoxError_RetrieveMeasures", resourceCulture);
            }
        }
        
        internal static string BridgeBoxError_TotallyStopped {
            get {
                return ResourceManager.GetString("BridgeBoxError_TotallyStopped", resourceCulture);
            }
        }
        
        internal static string BridgeBoxError_VeryLowBattery {
            get {
                return ResourceManager.GetString("BridgeBoxError_VeryLowBattery", resourceCulture);
            }
        }
        
        internal static string BridgeBoxParams_actions_m {
            get {
                return ResourceManager.GetString("BridgeBoxParams_actions_m", resourceCulture);
            }
        }
        
        internal static string BridgeBoxParams_actions_m_notext {
            get {
                return ResourceManager.GetString("BridgeBoxParams_actions_m_notext", resourceCulture);
            }
        }

        internal static string BridgeBoxParams_actions_rf {
            get {
                return ResourceManager.GetString("BridgeBoxParams_actions_rf", resourceCulture);
            }
        }
        
        internal static string BridgeBoxParams_actions_sms {
            get {
                return ResourceManager.GetString("BridgeBoxParams_actions_sms", resourceCulture);
            }
        }
        
        internal static string CalcFilterConfiguration_Channel {
            get {
                return ResourceManager.GetString("CalcFilterConfiguration_Channel", resourceCulture);
            }
        }
        
        internal static string CalcFilterConfiguration_defaultName {
            get {
                return ResourceManager.GetString("CalcFilterConfiguration_defaultName", resourceCulture);
            }
        }
        
        internal static string CalcFilterConfiguration_Formula {
            get {
                return ResourceManager.GetString("CalcFilterConfiguration_Formula", resourceCulture);
            }
        }
        
        internal static string CalcFilterConfiguration_OutputDataType {
            get {
                return ResourceManager.GetString("CalcFilterConfiguration_OutputDataType", resourceCulture);
            }
        }
        
        internal static string CalcFilterConfiguration_Table {
            get {
                return ResourceManager.GetString("CalcFilterConfiguration_Table", resourceCulture);
            }
        }
        
        internal static string CalcFilterConfiguration_Title {
            get {
                return ResourceManager.GetString("CalcFilterConfiguration_Title", resourceCulture);
            }
        }
        
        internal static string CalcFilterConfiguration_ViewExcelHelpFile {
            get {
                return ResourceManager.GetString("CalcFilterConfiguration_ViewExcelHelpFile", resourceCulture);
            }
        }
        
        internal static string CalculatedVolumeFilter_name {
            get {
                return ResourceManager.GetString("CalculatedVolumeFilter_name", resourceCulture);
            }
        }
        
        internal static string CalcVolumeFilterConfiguration_DefaultName_Aggregate {
            get {
                return ResourceManager.GetString("CalcVolumeFilterConfiguration_DefaultName_Aggregate", resourceCulture);
            }
        }
        
        internal static string CalcVolumeFilterConfiguration_DefaultName_Infinite {
            get {
                return ResourceManager.GetString("CalcVolumeFilterConfiguration_DefaultName_Infinite", resourceCulture);
            }
        }
        
        internal static string CalcVolumeFilterConfiguration_Label_InfiniteSumOfVolume {
            get {
                return ResourceManager.GetString("CalcVolumeFilterConfiguration_Label_InfiniteSumOfVolume", resourceCulture);
            }
        }
        
        internal static string CalcVolumeFilterConfiguration_Label_SumOnAPeriod {
            get {
                return ResourceManager.GetString("CalcVolumeFilterConfiguration_Label_SumOnAPeriod", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap calendar_view_week7 {
            get {
                object obj = ResourceManager.GetObject("calendar_view_week7", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string Calibration {
            get {
                return ResourceManager.GetString("Calibration", resourceCulture);
            }
        }
        
        internal static string CApplication_KillAvelour_Question {
            get {
                return ResourceManager.GetString("CApplication_KillAvelour_Question", resourceCulture);
            }
        }
        
        internal static string CApplication_KillAvelour_Title {
            get {
                return ResourceManager.GetString("CApplication_KillAvelour_Title", resourceCulture);
            }
        }

        internal static string CApplication_WijiNotConnected {
            get {
                return ResourceManager.GetString("CApplication_WijiNotConnected", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_ConfigNotLoaded_Text {
            get {
                return ResourceManager.GetString("CBridgeBox_ConfigNotLoaded_Text", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_ConfigNotLoaded_Title {
            get {
                return ResourceManager.GetString("CBridgeBox_ConfigNotLoaded_Title", resourceCulture);
            }
        }

        internal static string CBridgeBox_DoProcess_Text_MeasuresRetrieved {
            get {
                return ResourceManager.GetString("CBridgeBox_DoProcess_Text_MeasuresRetrieved", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_DoProcess_Text_NoMeasure {
            get {
                return ResourceManager.GetString("CBridgeBox_DoProcess_Text_NoMeasure", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_DoProcess_Title {
            get {
                return ResourceManager.GetString("CBridgeBox_DoProcess_Title", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_GetSensors_SensorsPowerUpdated {
            get {
                return ResourceManager.GetString("CBridgeBox_GetSensors_SensorsPowerUpdated", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_ModemDiagnostic_Title {
            get {
                return ResourceManager.GetString("CBridgeBox_ModemDiagnostic_Title", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_NoChanges_Question {
            get {
                return ResourceManager.GetString("CBridgeBox_NoChanges_Question", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_NoChanges_Title {
            get {
                return ResourceManager.GetString("CBridgeBox_NoChanges_Title", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_NoGetSensors_Text {
            get {
                return ResourceManager.GetString("CBridgeBox_NoGetSensors_Text", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_NoGetSensors_Title {
            get {
                return ResourceManager.GetString("CBridgeBox_NoGetSensors_Title", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_ApnSet {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_ApnSet", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_ApnTestError {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_ApnTestError", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_ApnTestOk {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_ApnTestOk", resourceCulture);
            }
        }

        internal static string CBridgeBox_PinCode_ModemError {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_ModemError", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_ModemReset {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_ModemReset", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_NeedPinCode {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_NeedPinCode", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_Other {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_Other", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_OtherApnSet {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_OtherApnSet", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_OtherError {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_OtherError", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_PIN {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_PIN", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_SeemsOk {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_SeemsOk", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_SIMBlocked {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_SIMBlocked", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_SIMError {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_SIMError", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_SIMReady {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_SIMReady", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_TECHNO_FALLBACK {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_TECHNO_FALLBACK", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_TECHNO_NONE {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_TECHNO_NONE", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_TECHNO_OK {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_TECHNO_OK", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_TECHNO_OTHER {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_TECHNO_OTHER", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_PinCode_Title {
            get {
                return ResourceManager.GetString("CBridgeBox_PinCode_Title", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestConfig_NoDataRecording {
            get {
                return ResourceManager.GetString("CBridgeBox_TestConfig_NoDataRecording", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestConfig_NoDataWillBeSent {
            get {
                return ResourceManager.GetString("CBridgeBox_TestConfig_NoDataWillBeSent", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestConfig_NoRecordingCycle {
            get {
                return ResourceManager.GetString("CBridgeBox_TestConfig_NoRecordingCycle", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestConfig_NoSensorConfigured {
            get {
                return ResourceManager.GetString("CBridgeBox_TestConfig_NoSensorConfigured", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestConfig_NoSmsReceverPhone {
            get {
                return ResourceManager.GetString("CBridgeBox_TestConfig_NoSmsReceverPhone", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestConfig_NoSMSSentCycleConfigured {
            get {
                return ResourceManager.GetString("CBridgeBox_TestConfig_NoSMSSentCycleConfigured", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestConfig_NoSMSWillBeSent {
            get {
                return ResourceManager.GetString("CBridgeBox_TestConfig_NoSMSWillBeSent", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestConfig_SMSSendCycleIsNotConfigured {
            get {
                return ResourceManager.GetString("CBridgeBox_TestConfig_SMSSendCycleIsNotConfigured", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestConfig_SMSSendFileIsNotEnabled {
            get {
                return ResourceManager.GetString("CBridgeBox_TestConfig_SMSSendFileIsNotEnabled", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_testFreeMemoryBeforeUpgrade_NoDiskSpace_Title {
            get {
                return ResourceManager.GetString("CBridgeBox_testFreeMemoryBeforeUpgrade_NoDiskSpace_Title", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_testFreeMemoryBeforeUpgrade_Text {
            get {
                return ResourceManager.GetString("CBridgeBox_testFreeMemoryBeforeUpgrade_Text", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_testFreeMemoryBeforeUpgrade_Text_Beware {
            get {
                return ResourceManager.GetString("CBridgeBox_testFreeMemoryBeforeUpgrade_Text_Beware", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_testFreeMemoryBeforeUpgrade_Text2 {
            get {
                return ResourceManager.GetString("CBridgeBox_testFreeMemoryBeforeUpgrade_Text2", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_testFreeMemoryBeforeUpgrade_Text3 {
            get {
                return ResourceManager.GetString("CBridgeBox_testFreeMemoryBeforeUpgrade_Text3", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestRetrieve_ConnectedToInternet {
            get {
                return ResourceManager.GetString("CBridgeBox_TestRetrieve_ConnectedToInternet", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestRetrieve_FTP_AllFilesSent {
            get {
                return ResourceManager.GetString("CBridgeBox_TestRetrieve_FTP_AllFilesSent", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestRetrieve_FTP_NoFilesSent {
            get {
                return ResourceManager.GetString("CBridgeBox_TestRetrieve_FTP_NoFilesSent", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestRetrieve_FTP_SomeFilesSent {
            get {
                return ResourceManager.GetString("CBridgeBox_TestRetrieve_FTP_SomeFilesSent", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestRetrieve_PPP_ErrorCreatingRemoteDirectory {
            get {
                return ResourceManager.GetString("CBridgeBox_TestRetrieve_PPP_ErrorCreatingRemoteDirectory", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestRetrieve_PPPNoModemConnectionAvailable {
            get {
                return ResourceManager.GetString("CBridgeBox_TestRetrieve_PPPNoModemConnectionAvailable", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestRetrieve_PPPNoNetIniFile {
            get {
                return ResourceManager.GetString("CBridgeBox_TestRetrieve_PPPNoNetIniFile", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestRetrieve_PPPUnableToConnectToInternet {
            get {
                return ResourceManager.GetString("CBridgeBox_TestRetrieve_PPPUnableToConnectToInternet", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestRetrieve_RF_ConnectionDoneWithDevice {
            get {
                return ResourceManager.GetString("CBridgeBox_TestRetrieve_RF_ConnectionDoneWithDevice", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestRetrieve_RF_ConnectionErrorToDevice {
            get {
                return ResourceManager.GetString("CBridgeBox_TestRetrieve_RF_ConnectionErrorToDevice", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestRetrieve_RF_FilesRetrievedOnDevices {
            get {
                return ResourceManager.GetString("CBridgeBox_TestRetrieve_RF_FilesRetrievedOnDevices", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestRetrieve_SMS_AllSmsSent {
            get {
                return ResourceManager.GetString("CBridgeBox_TestRetrieve_SMS_AllSmsSent", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestRetrieve_SMS_NoGSMNetworkAvailable {
            get {
                return ResourceManager.GetString("CBridgeBox_TestRetrieve_SMS_NoGSMNetworkAvailable", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestRetrieve_SMS_NoSmsSent {
            get {
                return ResourceManager.GetString("CBridgeBox_TestRetrieve_SMS_NoSmsSent", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestRetrieve_SMS_SomeSmsSent {
            get {
                return ResourceManager.GetString("CBridgeBox_TestRetrieve_SMS_SomeSmsSent", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_TestRetrieve_Title {
            get {
                return ResourceManager.GetString("CBridgeBox_TestRetrieve_Title", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_UpdateFirmwareSaveParameters_Text {
            get {
                return ResourceManager.GetString("CBridgeBox_UpdateFirmwareSaveParameters_Text", resourceCulture);
            }
        }

        internal static string CBridgeBox_UpdateFirmwareSaveParameters_Title {
            get {
                return ResourceManager.GetString("CBridgeBox_UpdateFirmwareSaveParameters_Title", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_UpdateRfPower_AlreadyMax {
            get {
                return ResourceManager.GetString("CBridgeBox_UpdateRfPower_AlreadyMax", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_UpdateRfPower_AlreadyMin {
            get {
                return ResourceManager.GetString("CBridgeBox_UpdateRfPower_AlreadyMin", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_UpdateRfPower_ConnectAP {
            get {
                return ResourceManager.GetString("CBridgeBox_UpdateRfPower_ConnectAP", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_UpdateRfPower_Error {
            get {
                return ResourceManager.GetString("CBridgeBox_UpdateRfPower_Error", resourceCulture);
            }
        }

        internal static string CBridgeBox_UpdateRfPower_NeedToSelectSensors {
            get {
                return ResourceManager.GetString("CBridgeBox_UpdateRfPower_NeedToSelectSensors", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_UpdateRfPower_NoChange {
            get {
                return ResourceManager.GetString("CBridgeBox_UpdateRfPower_NoChange", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_UpdateRfPower_NothingToDo {
            get {
                return ResourceManager.GetString("CBridgeBox_UpdateRfPower_NothingToDo", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_UpdateRfPower_Raised {
            get {
                return ResourceManager.GetString("CBridgeBox_UpdateRfPower_Raised", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_UpdateRfPower_Reduced {
            get {
                return ResourceManager.GetString("CBridgeBox_UpdateRfPower_Reduced", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_V2DeleteDataFiles_Question {
            get {
                return ResourceManager.GetString("CBridgeBox_V2DeleteDataFiles_Question", resourceCulture);
            }
        }
        
        internal static string CBridgeBox_V2DeleteDataFiles_Title {
            get {
                return ResourceManager.GetString("CBridgeBox_V2DeleteDataFiles_Title", resourceCulture);
            }
        }
        
        internal static string CCalibrate_SaveLoadedSensor_Title {
            get {
                return ResourceManager.GetString("CCalibrate_SaveLoadedSensor_Title", resourceCulture);
            }
        }
        
        internal static string CDevice_AfterInitialize_Text {
            get {
                return ResourceManager.GetString("CDevice_AfterInitialize_Text", resourceCulture);
            }
        }
        
        internal static string CDevice_AfterInitialize_Title {
            get {
                return ResourceManager.GetString("CDevice_AfterInitialize_Title", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap chart_2line {
            get {
                object obj = ResourceManager.GetObject("chart_2line", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap chart_line {
            get {
                object obj = ResourceManager.GetObject("chart_line", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap chart_line_delete {
            get {
                object obj = ResourceManager.GetObject("chart_line_delete", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string CLoadSensor_BatteryChange_Question {
            get {
                return ResourceManager.GetString("CLoadSensor_BatteryChange_Question", resourceCulture);
            }
        }
        
        internal static string CLoadSensor_BatteryChange_Title {
            get {
                return ResourceManager.GetString("CLoadSensor_BatteryChange_Title", resourceCulture);
            }
        }
        
        internal static string CLoadSensor_UpdateSensorDate_Late {
            get {
                return ResourceManager.GetString("CLoadSensor_UpdateSensorDate_Late", resourceCulture);
            }
        }
        
        internal static string CLoadSensor_UpdateSensorDate_Lead {
            get {
                return ResourceManager.GetString("CLoadSensor_UpdateSensorDate_Lead", resourceCulture);
            }
        }
        
        internal static string CLoadSensor_UpdateSensorDate_Question {
            get {
                return ResourceManager.GetString("CLoadSensor_UpdateSensorDate_Question", resourceCulture);
            }
        }
        
        internal static string CLoadSensor_UpdateSensorDate_TextResetted {
            get {
                return ResourceManager.GetString("CLoadSensor_UpdateSensorDate_TextResetted", resourceCulture);
            }
        }
        
        internal static string CLoadSensor_UpdateSensorDate_Title {
            get {
                return ResourceManager.GetString("CLoadSensor_UpdateSensorDate_Title", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap clock {
            get {
                object obj = ResourceManager.GetObject("clock", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap clock_error {
            get {
                object obj = ResourceManager.GetObject("clock_error", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ComActions_State_Aborted {
            get {
                return ResourceManager.GetString("ComActions_State_Aborted", resourceCulture);
            }
        }
        
        internal static string ComActions_State_ComErrorOccured {
            get {
                return ResourceManager.GetString("ComActions_State_ComErrorOccured", resourceCulture);
            }
        }
        
        internal static string ComActions_State_Connecting {
            get {
                return ResourceManager.GetString("ComActions_State_Connecting", resourceCulture);
            }
        }
        
        internal static string ComActions_State_ErrorOccured {
            get {
                return ResourceManager.GetString("ComActions_State_ErrorOccured", resourceCulture);
            }
        }
        
        internal static string ComActions_State_Finished {
            get {
                return ResourceManager.GetString("ComActions_State_Finished", resourceCulture);
            }
        }
        
        internal static string ComActions_State_Running {
            get {
                return ResourceManager.GetString("ComActions_State_Running", resourceCulture);
            }
        }
        
        internal static string ComActions_State_TimedOut {
            get {
                return ResourceManager.GetString("ComActions_State_TimedOut", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_askFile {
            get {
                return ResourceManager.GetString("ComActions_Step_askFile", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_config {
            get {
                return ResourceManager.GetString("ComActions_Step_config", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_configTimer {
            get {
                return ResourceManager.GetString("ComActions_Step_configTimer", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_connect {
            get {
                return ResourceManager.GetString("ComActions_Step_connect", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_cycle {
            get {
                return ResourceManager.GetString("ComActions_Step_cycle", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_delData {
            get {
                return ResourceManager.GetString("ComActions_Step_delData", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_delDatas {
            get {
                return ResourceManager.GetString("ComActions_Step_delDatas", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_deleteFiles {
            get {
                return ResourceManager.GetString("ComActions_Step_deleteFiles", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_dir {
            get {
                return ResourceManager.GetString("ComActions_Step_dir", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_format {
            get {
                return ResourceManager.GetString("ComActions_Step_format", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_getEcho {
            get {
                return ResourceManager.GetString("ComActions_Step_getEcho", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_getParams {
            get {
                return ResourceManager.GetString("ComActions_Step_getParams", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_infos {
            get {
                return ResourceManager.GetString("ComActions_Step_infos", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_netReset {
            get {
                return ResourceManager.GetString("ComActions_Step_netReset", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_power {
            get {
                return ResourceManager.GetString("ComActions_Step_power", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_rec {
            get {
                return ResourceManager.GetString("ComActions_Step_rec", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_receiveFile {
            get {
                return ResourceManager.GetString("ComActions_Step_receiveFile", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_recOff {
            get {
                return ResourceManager.GetString("ComActions_Step_recOff", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_recOn {
            get {
                return ResourceManager.GetString("ComActions_Step_recOn", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_rename {
            get {
                return ResourceManager.GetString("ComActions_Step_rename", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_reset {
            get {
                return ResourceManager.GetString("ComActions_Step_reset", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_sendFile {
            get {
                return ResourceManager.GetString("ComActions_Step_sendFile", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_setParams {
            get {
                return ResourceManager.GetString("ComActions_Step_setParams", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_test {
            get {
                return ResourceManager.GetString("ComActions_Step_test", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_timer {
            get {
                return ResourceManager.GetString("ComActions_Step_timer", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_updateBatteryTimers {
            get {
                return ResourceManager.GetString("ComActions_Step_updateBatteryTimers", resourceCulture);
            }
        }
        
        internal static string ComActions_Step_verify {
            get {
                return ResourceManager.GetString("ComActions_Step_verify", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_DeleteFrames {
            get {
                return ResourceManager.GetString("ComActions_Title_DeleteFrames", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_DeleteMeasures {
            get {
                return ResourceManager.GetString("ComActions_Title_DeleteMeasures", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_GetDate {
            get {
                return ResourceManager.GetString("ComActions_Title_GetDate", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_GetEcho {
            get {
                return ResourceManager.GetString("ComActions_Title_GetEcho", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_GetFiles {
            get {
                return ResourceManager.GetString("ComActions_Title_GetFiles", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_GetInfoFile {
            get {
                return ResourceManager.GetString("ComActions_Title_GetInfoFile", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_GetMeasures {
            get {
                return ResourceManager.GetString("ComActions_Title_GetMeasures", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_GetParams {
            get {
                return ResourceManager.GetString("ComActions_Title_GetParams", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_GetSensorState {
            get {
                return ResourceManager.GetString("ComActions_Title_GetSensorState", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_Initialize {
            get {
                return ResourceManager.GetString("ComActions_Title_Initialize", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_SendCommands {
            get {
                return ResourceManager.GetString("ComActions_Title_SendCommands", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_SendFile {
            get {
                return ResourceManager.GetString("ComActions_Title_SendFile", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_SendInfoFile {
            get {
                return ResourceManager.GetString("ComActions_Title_SendInfoFile", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_SetDate {
            get {
                return ResourceManager.GetString("ComActions_Title_SetDate", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_SetParams {
            get {
                return ResourceManager.GetString("ComActions_Title_SetParams", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_SetParamsAndGetEcho {
            get {
                return ResourceManager.GetString("ComActions_Title_SetParamsAndGetEcho", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_TestHomeRider {
            get {
                return ResourceManager.GetString("ComActions_Title_TestHomeRider", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_TestV3Stalled {
            get {
                return ResourceManager.GetString("ComActions_Title_TestV3Stalled", resourceCulture);
            }
        }
        
        internal static string ComActions_Title_UpdateFirmware {
            get {
                return ResourceManager.GetString("ComActions_Title_UpdateFirmware", resourceCulture);
            }
        }
        
        internal static string CommunicationError {
            get {
                return ResourceManager.GetString("CommunicationError", resourceCulture);
            }
        }
        
        internal static global::System.Drawing.Bitmap connect2 {
            get {
                object obj = ResourceManager.GetObject("connect2", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap control_play_blue {
            get {
                object obj = ResourceManager.GetObject("control_play_blue", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap control_rewind {
            get {
                object obj = ResourceManager.GetObject("control_rewind", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap control_rewind_blue {
            get {
                object obj = ResourceManager.GetObject("control_rewind_blue", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap control_stop_blue {
            get {
                object obj = ResourceManager.GetObject("control_stop_blue", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap cross {
            get {
                object obj = ResourceManager.GetObject("cross", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string CSensor_EndUpdateFirmware_Resend_Text {
            get {
                return ResourceManager.GetString("CSensor_EndUpdateFirmware_Resend_Text", resourceCulture);
            }
        }
        
        internal static string CSensor_EndUpdateFirmware_Resend_Title {
            get {
                return ResourceManager.GetString("CSensor_EndUpdateFirmware_Resend_Title", resourceCulture);
            }
        }
        
        internal static string CSensor_UpdateFirmwareSaveParameters_Text {
            get {
                return ResourceManager.GetString("CSensor_UpdateFirmwareSaveParameters_Text", resourceCulture);
            }
        }
        
        internal static string CSensor_UpdateFirmwareSaveParameters_Title {
            get {
                return ResourceManager.GetString("CSensor_UpdateFirmwareSaveParameters_Title", resourceCulture);
            }
        }
        
        internal static string CSensorTroubleShoot_CommandsSent {
            get {
                return ResourceManager.GetString("CSensorTroubleShoot_CommandsSent", resourceCulture);
            }
        }
        
        internal static string CSensorTroubleShoot_ReadFilesResult {
            get {
                return ResourceManager.GetString("CSensorTroubleShoot_ReadFilesResult", resourceCulture);
            }
        }
        
        internal static string CSensorTroubleShoot_RetrievedLostAccessPoint {
            get {
                return ResourceManager.GetString("CSensorTroubleShoot_RetrievedLostAccessPoint", resourceCulture);
            }
        }
        
        internal static string CSensorTroubleShoot_RetrievedLostAccessPoint_NothingToDo {
            get {
                return ResourceManager.GetString("CSensorTroubleShoot_RetrievedLostAccessPoint_NothingToDo", resourceCulture);
            }
        }
        
        internal static string CSensorTroubleShoot_RetrievedLostSensors {
            get {
                return ResourceManager.GetString("CSensorTroubleShoot_RetrievedLostSensors", resourceCulture);
            }
        }
        
        internal static string CSensorTroubleShoot_SentCommandResult_Error {
            get {
                return ResourceManager.GetString("CSensorTroubleShoot_SentCommandResult_Error", resourceCulture);
            }
        }
        
        internal static string CServices_GetMeasures_Error_Text {
            get {
                return ResourceManager.GetString("CServices_GetMeasures_Error_Text", resourceCulture);
            }
        }
        
        internal static string CServices_GetMeasures_Error_Title {
            get {
                return ResourceManager.GetString("CServices_GetMeasures_Error_Title", resourceCulture);
            }
        }
        
        internal static string CServices_NoData_Text {
            get {
                return ResourceManager.GetString("CServices_NoData_Text", resourceCulture);
            }
        }
        
        internal static string CServices_NoData_Title {
            get {
                return ResourceManager.GetString("CServices_NoData_Title", resourceCulture);
            }
        }
        
        internal static string CStartWindow_DataRetrieval_Text_BaseDevice {
            get {
                return ResourceManager.GetString("CStartWindow_DataRetrieval_Text_BaseDevice", resourceCulture);
            }
        }
        
        internal static string CStartWindow_DataRetrieval_Text_BaseNoData {
            get {
                return ResourceManager.GetString("CStartWindow_DataRetrieval_Text_BaseNoData", resourceCulture);
            }
        }
        
        internal static string CStartWindow_DataRetrieval_Text_BaseOk {
            get {
                return ResourceManager.GetString("CStartWindow_DataRetrieval_Text_BaseOk", resourceCulture);
            }
        }
        
        internal static string CStartWindow_DataRetrieval_Text_DataTypes {
            get {
                return ResourceManager.GetString("CStartWindow_DataRetrieval_Text_DataTypes", resourceCulture);
            }
        }
        
        internal static string CStartWindow_DataRetrieval_Text_DataTypesNone {
            get {
                return ResourceManager.GetString("CStartWindow_DataRetrieval_Text_DataTypesNone", resourceCulture);
            }
        }
        
        internal static string CStartWindow_DataRetrieval_Text_EndOk {
            get {
                return ResourceManager.GetString("CStartWindow_DataRetrieval_Text_EndOk", resourceCulture);
            }
        }

        internal static string CStartWindow_DataRetrieval_Text_MeasuresInfo {
            get {
                return ResourceManager.GetString("CStartWindow_DataRetrieval_Text_MeasuresInfo", resourceCulture);
            }
        }
        
        internal static string CStartWindow_DataRetrieval_Text_SaveAll {
            get {
                return ResourceManager.GetString("CStartWindow_DataRetrieval_Text_SaveAll", resourceCulture);
            }
        }
        
        internal static string CStartWindow_DataRetrieval_Text_SaveOnly {
            get {
                return ResourceManager.GetString("CStartWindow_DataRetrieval_Text_SaveOnly", resourceCulture);
            }
        }
        
        internal static string CStartWindow_DataRetrieval_Title {
            get {
                return ResourceManager.GetString("CStartWindow_DataRetrieval_Title", resourceCulture);
            }
        }
        
        internal static string CUpdateFirmware_Title {
            get {
                return ResourceManager.GetString("CUpdateFirmware_Title", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_CapacitiveSaturation {
            get {
                return ResourceManager.GetString("DataTypes_Name_CapacitiveSaturation", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_Concentration {
            get {
                return ResourceManager.GetString("DataTypes_Name_Concentration", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_Conductivity {
            get {
                return ResourceManager.GetString("DataTypes_Name_Conductivity", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_Current {
            get {
                return ResourceManager.GetString("DataTypes_Name_Current", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_DataTemperature {
            get {
                return ResourceManager.GetString("DataTypes_Name_DataTemperature", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_Date {
            get {
                return ResourceManager.GetString("DataTypes_Name_Date", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_Debug {
            get {
                return ResourceManager.GetString("DataTypes_Name_Debug", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_DissolvedOxygen {
            get {
                return ResourceManager.GetString("DataTypes_Name_DissolvedOxygen", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_DissolvedOxygenSaturation {
            get {
                return ResourceManager.GetString("DataTypes_Name_DissolvedOxygenSaturation", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_Distance {
            get {
                return ResourceManager.GetString("DataTypes_Name_Distance", resourceCulture);
            }
        }

        internal static string DataTypes_Name_Door {
            get {
                return ResourceManager.GetString("DataTypes_Name_Door", resourceCulture);
            }
        }

        internal static string DataTypes_Name_Duration {
            get {
                return ResourceManager.GetString("DataTypes_Name_Duration", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_FlowRate {
            get {
                return ResourceManager.GetString("DataTypes_Name_FlowRate", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_FNUTurbidity {
            get {
                return ResourceManager.GetString("DataTypes_Name_FNUTurbidity", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_Frame {
            get {
                return ResourceManager.GetString("DataTypes_Name_Frame", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_Gsm_Rssi {
            get {
                return ResourceManager.GetString("DataTypes_Name_Gsm_Rssi", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_Height {
            get {
                return ResourceManager.GetString("DataTypes_Name_Height", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_ZalrenexId {
            get {
                return ResourceManager.GetString("DataTypes_Name_ZalrenexId", resourceCulture);
            }
        }

        internal static string DataTypes_Name_InternTemperature {
            get {
                return ResourceManager.GetString("DataTypes_Name_InternTemperature", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_MeasureTemperature {
            get {
                return ResourceManager.GetString("DataTypes_Name_MeasureTemperature", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_Memory {
            get {
                return ResourceManager.GetString("DataTypes_Name_Memory", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_Overflow {
            get {
                return ResourceManager.GetString("DataTypes_Name_Overflow", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_PH {
            get {
                return ResourceManager.GetString("DataTypes_Name_PH", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_Precipitation {
            get {
                return ResourceManager.GetString("DataTypes_Name_Precipitation", resourceCulture);
            }
        }
        
        internal static string DataTypes_Name_Pression {
            get {
                return ResourceManager.GetString("DataTypes_Name_Pression", resourceCulture);
            }
        }
    }
}
