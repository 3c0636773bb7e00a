namespace com.zalrenex.welrilio.view.Properties {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    internal partial class Resources {
        
        internal static string VCalibrate_Label_Resolution {
            get {
                return ResourceManager.GetString("VCalibrate_Label_Resolution", resourceCulture);
            }
        }
        
        internal static string VCalibrate_Label_TreatmentType {
            get {
                return ResourceManager.GetString("VCalibrate_Label_TreatmentType", resourceCulture);
            }
        }
        
        internal static string VCalibrate_Label_Z {
            get {
                return ResourceManager.GetString("VCalibrate_Label_Z", resourceCulture);
            }
        }
        
        internal static string VCalibrate_Label_Z_Desc {
            get {
                return ResourceManager.GetString("VCalibrate_Label_Z_Desc", resourceCulture);
            }
        }
        
        internal static string VCalibrate_LaunchMeasure {
            get {
                return ResourceManager.GetString("VCalibrate_LaunchMeasure", resourceCulture);
            }
        }
        
        internal static string VCalibrate_MeasureWithOffset_Text {
            get {
                return ResourceManager.GetString("VCalibrate_MeasureWithOffset_Text", resourceCulture);
            }
        }
        
        internal static string VCalibrate_NeedToRecOff_Text {
            get {
                return ResourceManager.GetString("VCalibrate_NeedToRecOff_Text", resourceCulture);
            }
        }
        
        internal static string VCalibrate_NeedToRecOff_Title {
            get {
                return ResourceManager.GetString("VCalibrate_NeedToRecOff_Title", resourceCulture);
            }
        }
        
        internal static string VCalibrate_NoEcho_DefaultText {
            get {
                return ResourceManager.GetString("VCalibrate_NoEcho_DefaultText", resourceCulture);
            }
        }
        
        internal static string VCalibrate_NoEcho_ExpertEdited {
            get {
                return ResourceManager.GetString("VCalibrate_NoEcho_ExpertEdited", resourceCulture);
            }
        }
        
        internal static string VCalibrate_RawMeasure_Text {
            get {
                return ResourceManager.GetString("VCalibrate_RawMeasure_Text", resourceCulture);
            }
        }
        
        internal static string VCalibrate_StopRecording {
            get {
                return ResourceManager.GetString("VCalibrate_StopRecording", resourceCulture);
            }
        }
        
        internal static string VCalibrate_Title {
            get {
                return ResourceManager.GetString("VCalibrate_Title", resourceCulture);
            }
        }
        
        internal static string VCalibrate_TreatmentType_L {
            get {
                return ResourceManager.GetString("VCalibrate_TreatmentType_L", resourceCulture);
            }
        }
        
        internal static string VCalibrate_TreatmentType_S {
            get {
                return ResourceManager.GetString("VCalibrate_TreatmentType_S", resourceCulture);
            }
        }
        
        internal static string VCalibrateControl_Text {
            get {
                return ResourceManager.GetString("VCalibrateControl_Text", resourceCulture);
            }
        }
        
        internal static string VChangeDate_Description {
            get {
                return ResourceManager.GetString("VChangeDate_Description", resourceCulture);
            }
        }
        
        internal static string VChangeDate_Description_Other {
            get {
                return ResourceManager.GetString("VChangeDate_Description_Other", resourceCulture);
            }
        }
        
        internal static string VChangeDate_Label_FileDate {
            get {
                return ResourceManager.GetString("VChangeDate_Label_FileDate", resourceCulture);
            }
        }
        
        internal static string VChangeDate_Label_FirstData {
            get {
                return ResourceManager.GetString("VChangeDate_Label_FirstData", resourceCulture);
            }
        }
        
        internal static string VChangeDate_Label_LastData {
            get {
                return ResourceManager.GetString("VChangeDate_Label_LastData", resourceCulture);
            }
        }
        
        internal static string VChangeDate_Label_Offset {
            get {
                return ResourceManager.GetString("VChangeDate_Label_Offset", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_AwakeTime {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_AwakeTime", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_BatteryVoltage {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_BatteryVoltage", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_CurrentMeasureInterval {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_CurrentMeasureInterval", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_CurrentTimer {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_CurrentTimer", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_DateBattery {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_DateBattery", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_Device_Version {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_Device_Version", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_DeviceDate {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_DeviceDate", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_DeviceDateString {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_DeviceDateString", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_Diagnostic {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_Diagnostic", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_DialogProtocolVersion {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_DialogProtocolVersion", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_FirmwareCardVersion {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_FirmwareCardVersion", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_FirmwareRevision {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_FirmwareRevision", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_FirmwareSoftwareType {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_FirmwareSoftwareType", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_FreeFrameMemory {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_FreeFrameMemory", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_FreeMeasuresMemory {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_FreeMeasuresMemory", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_FreeOverflowMemory {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_FreeOverflowMemory", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_HasAuxiliaryData {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_HasAuxiliaryData", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_HasMainData {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_HasMainData", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_HrsFramesSent {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_HrsFramesSent", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_HrsTimer {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_HrsTimer", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_IsOverflow {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_IsOverflow", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_MeasuresCount {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_MeasuresCount", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_ModemState {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_ModemState", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_NetAddressAllocationType {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_NetAddressAllocationType", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_NetAddressPoolBegin {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_NetAddressPoolBegin", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_NetApplicationID {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_NetApplicationID", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_NetClientID {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_NetClientID", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_NetHID {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_NetHID", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_NetLease {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_NetLease", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_NetLID {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_NetLID", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_NetRFFrequency {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_NetRFFrequency", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_NetRFPower {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_NetRFPower", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_RebootCount {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_RebootCount", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_RF {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_RF", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_SensorDate {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_SensorDate", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_SensorName {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_SensorName", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_SerialNumber {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_SerialNumber", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_SMS {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_SMS", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_SMSCreatedCount {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_SMSCreatedCount", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_SMSDailyCount {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_SMSDailyCount", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_SMSDeletedCount {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_SMSDeletedCount", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_SMSFailedCount {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_SMSFailedCount", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_SMSFirstSent {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_SMSFirstSent", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_SMSLastSent {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_SMSLastSent", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_SMSQueueCount {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_SMSQueueCount", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_SMSSentCount {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_SMSSentCount", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_StateDate {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_StateDate", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_Statistics {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_Statistics", resourceCulture);
            }
        }
        
        internal static string VDeviceProperties_Label_VBat {
            get {
                return ResourceManager.GetString("VDeviceProperties_Label_VBat", resourceCulture);
            }
        }
        
        internal static string VDiagModem_Button_LaunchAnImmediateDiagnostic {
            get {
                return ResourceManager.GetString("VDiagModem_Button_LaunchAnImmediateDiagnostic", resourceCulture);
            }
        }
        
        internal static string VDiagModem_Error_BatteryLow {
            get {
                return ResourceManager.GetString("VDiagModem_Error_BatteryLow", resourceCulture);
            }
        }
        
        internal static string VDiagModem_StartTheDiagnostic {
            get {
                return ResourceManager.GetString("VDiagModem_StartTheDiagnostic", resourceCulture);
            }
        }
        
        internal static string VDiagModem_TestDuring {
            get {
                return ResourceManager.GetString("VDiagModem_TestDuring", resourceCulture);
            }
        }
        
        internal static string VExport_AdvancedParameters {
            get {
                return ResourceManager.GetString("VExport_AdvancedParameters", resourceCulture);
            }
        }
        
        internal static string VExport_AllSensors {
            get {
                return ResourceManager.GetString("VExport_AllSensors", resourceCulture);
            }
        }
        
        internal static string VExport_Archive_Error {
            get {
                return ResourceManager.GetString("VExport_Archive_Error", resourceCulture);
            }
        }
        
        internal static string VExport_Archive_Text {
            get {
                return ResourceManager.GetString("VExport_Archive_Text", resourceCulture);
            }
        }
        
        internal static string VExport_Archive_Title {
            get {
                return ResourceManager.GetString("VExport_Archive_Title", resourceCulture);
            }
        }
        
        internal static string VExport_Button_Archive {
            get {
                return ResourceManager.GetString("VExport_Button_Archive", resourceCulture);
            }
        }
        
        internal static string VExport_Button_ChangeDate {
            get {
                return ResourceManager.GetString("VExport_Button_ChangeDate", resourceCulture);
            }
        }
        
        internal static string VExport_Button_ChooseFiles {
            get {
                return ResourceManager.GetString("VExport_Button_ChooseFiles", resourceCulture);
            }
        }
        
        internal static string VExport_Button_ChooseSensors {
            get {
                return ResourceManager.GetString("VExport_Button_ChooseSensors", resourceCulture);
            }
        }
        
        internal static string VExport_Button_Delete {
            get {
                return ResourceManager.GetString("VExport_Button_Delete", resourceCulture);
            }
        }
        
        internal static string VExport_Button_ExcelExport {
            get {
                return ResourceManager.GetString("VExport_Button_ExcelExport", resourceCulture);
            }
        }
        
        internal static string VExport_Button_Export {
            get {
                return ResourceManager.GetString("VExport_Button_Export", resourceCulture);
            }
        }
        
        internal static string VExport_Button_ZalrenexExport {
            get {
                return ResourceManager.GetString("VExport_Button_ZalrenexExport", resourceCulture);
            }
        }
        
        internal static string VExport_Button_LerneExport {
            get {
                return ResourceManager.GetString("VExport_Button_LerneExport", resourceCulture);
            }
        }
        
        internal static string VExport_Button_SelectAll {
            get {
                return ResourceManager.GetString("VExport_Button_SelectAll", resourceCulture);
            }
        }
        
        internal static string VExport_Button_SelectInverse {
            get {
                return ResourceManager.GetString("VExport_Button_SelectInverse", resourceCulture);
            }
        }
        
        internal static string VExport_Button_SelectMeasures {
            get {
                return ResourceManager.GetString("VExport_Button_SelectMeasures", resourceCulture);
            }
        }
        
        internal static string VExport_Button_SelectNone {
            get {
                return ResourceManager.GetString("VExport_Button_SelectNone", resourceCulture);
            }
        }
        
        internal static string VExport_Button_SelectPathCsv {
            get {
                return ResourceManager.GetString("VExport_Button_SelectPathCsv", resourceCulture);
            }
        }
        
        internal static string VExport_Button_SelectPathLerne {
            get {
                return ResourceManager.GetString("VExport_Button_SelectPathLerne", resourceCulture);
            }
        }
        
        internal static string VExport_Button_UnArchive {
            get {
                return ResourceManager.GetString("VExport_Button_UnArchive", resourceCulture);
            }
        }
        
        internal static string VExport_Button_ZipExport {
            get {
                return ResourceManager.GetString("VExport_Button_ZipExport", resourceCulture);
            }
        }
        
        internal static string VExport_CantExport_Text {
            get {
                return ResourceManager.GetString("VExport_CantExport_Text", resourceCulture);
            }
        }
        
        internal static string VExport_CantExport_Title {
            get {
                return ResourceManager.GetString("VExport_CantExport_Title", resourceCulture);
            }
        }
        
        internal static string VExport_Check_ViewArchived {
            get {
                return ResourceManager.GetString("VExport_Check_ViewArchived", resourceCulture);
            }
        }
        
        internal static string VExport_DateBeginning {
            get {
                return ResourceManager.GetString("VExport_DateBeginning", resourceCulture);
            }
        }
        
        internal static string VExport_DateEnding {
            get {
                return ResourceManager.GetString("VExport_DateEnding", resourceCulture);
            }
        }
        
        internal static string VExport_Delete_Item_Error {
            get {
                return ResourceManager.GetString("VExport_Delete_Item_Error", resourceCulture);
            }
        }
        
        internal static string VExport_Delete_Prn_Question {
            get {
                return ResourceManager.GetString("VExport_Delete_Prn_Question", resourceCulture);
            }
        }
        
        internal static string VExport_Delete_Question {
            get {
                return ResourceManager.GetString("VExport_Delete_Question", resourceCulture);
            }
        }
        
        internal static string VExport_Delete_Title {
            get {
                return ResourceManager.GetString("VExport_Delete_Title", resourceCulture);
            }
        }
        
        internal static string VExport_Error_Csv_NoPath {
            get {
                return ResourceManager.GetString("VExport_Error_Csv_NoPath", resourceCulture);
            }
        }
        
        internal static string VExport_Error_Ftp_NotConnected {
            get {
                return ResourceManager.GetString("VExport_Error_Ftp_NotConnected", resourceCulture);
            }
        }
        
        internal static string VExport_Error_NoFileToExport {
            get {
                return ResourceManager.GetString("VExport_Error_NoFileToExport", resourceCulture);
            }
        }
        
        internal static string VExport_Error_Prn_NoPath {
            get {
                return ResourceManager.GetString("VExport_Error_Prn_NoPath", resourceCulture);
            }
        }
        
        internal static string VExport_Error_SelectFiles {
            get {
                return ResourceManager.GetString("VExport_Error_SelectFiles", resourceCulture);
            }
        }
        
        internal static string VExport_Export_Item_Error {
            get {
                return ResourceManager.GetString("VExport_Export_Item_Error", resourceCulture);
            }
        }
        
        internal static string VExport_Export_Item_Ok {
            get {
                return ResourceManager.GetString("VExport_Export_Item_Ok", resourceCulture);
            }
        }
        
        internal static string VExport_Files_Selected {
            get {
                return ResourceManager.GetString("VExport_Files_Selected", resourceCulture);
            }
        }
        
        internal static string VExport_FolderBrowser_Csv_Title {
            get {
                return ResourceManager.GetString("VExport_FolderBrowser_Csv_Title", resourceCulture);
            }
        }
        
        internal static string VExport_FolderBrowser_Prn_Title {
            get {
                return ResourceManager.GetString("VExport_FolderBrowser_Prn_Title", resourceCulture);
            }
        }
        
        internal static string VExport_FolderBrowserText {
            get {
                return ResourceManager.GetString("VExport_FolderBrowserText", resourceCulture);
            }
        }
        
        internal static string VExport_Llist_Column_Cycle {
            get {
                return ResourceManager.GetString("VExport_Llist_Column_Cycle", resourceCulture);
            }
        }
        
        internal static string VExport_Llist_Column_Date {
            get {
                return ResourceManager.GetString("VExport_Llist_Column_Date", resourceCulture);
            }
        }
        
        internal static string VExport_Llist_Column_DateRetrieval {
            get {
                return ResourceManager.GetString("VExport_Llist_Column_DateRetrieval", resourceCulture);
            }
        }
        
        internal static string VExport_Llist_Column_Exported {
            get {
                return ResourceManager.GetString("VExport_Llist_Column_Exported", resourceCulture);
            }
        }
        
        internal static string VExport_Llist_Column_MeasureCount {
            get {
                return ResourceManager.GetString("VExport_Llist_Column_MeasureCount", resourceCulture);
            }
        }
        
        internal static string VExport_Llist_Column_SensorName {
            get {
                return ResourceManager.GetString("VExport_Llist_Column_SensorName", resourceCulture);
            }
        }
        
        internal static string VExport_MonthsList {
            get {
                return ResourceManager.GetString("VExport_MonthsList", resourceCulture);
            }
        }
        
        internal static string VExport_NothingToExport {
            get {
                return ResourceManager.GetString("VExport_NothingToExport", resourceCulture);
            }
        }
        
        internal static string VExport_Ov_After {
            get {
                return ResourceManager.GetString("VExport_Ov_After", resourceCulture);
            }
        }
        
        internal static string VExport_Ov_Continue {
            get {
                return ResourceManager.GetString("VExport_Ov_Continue", resourceCulture);
            }
        }
        
        internal static string VExport_Ov_During {
            get {
                return ResourceManager.GetString("VExport_Ov_During", resourceCulture);
            }
        }
        
        internal static string VExport_Ov_Extra {
            get {
                return ResourceManager.GetString("VExport_Ov_Extra", resourceCulture);
            }
        }
        
        internal static string VExport_Ov_NoValue {
            get {
                return ResourceManager.GetString("VExport_Ov_NoValue", resourceCulture);
            }
        }
        
        internal static string VExport_Ov_OnProbe {
            get {
                return ResourceManager.GetString("VExport_Ov_OnProbe", resourceCulture);
            }
        }
        
        internal static string VExport_Ov_Title {
            get {
                return ResourceManager.GetString("VExport_Ov_Title", resourceCulture);
            }
        }
        
        internal static string VExport_Panel_Dates {
            get {
                return ResourceManager.GetString("VExport_Panel_Dates", resourceCulture);
            }
        }
        
        internal static string VExport_Panel_ExportType {
            get {
                return ResourceManager.GetString("VExport_Panel_ExportType", resourceCulture);
            }
        }
        
        internal static string VExport_Panel_Path {
            get {
                return ResourceManager.GetString("VExport_Panel_Path", resourceCulture);
            }
        }
        
        internal static string VExport_Panel_ViewAll {
            get {
                return ResourceManager.GetString("VExport_Panel_ViewAll", resourceCulture);
            }
        }
        
        internal static string VExport_Resume_Base {
            get {
                return ResourceManager.GetString("VExport_Resume_Base", resourceCulture);
            }
        }
        
        internal static string VExport_Resume_Directory {
            get {
                return ResourceManager.GetString("VExport_Resume_Directory", resourceCulture);
            }
        }
        
        internal static string VExport_Resume_ErrorsSensor {
            get {
                return ResourceManager.GetString("VExport_Resume_ErrorsSensor", resourceCulture);
            }
        }
        
        internal static string VExport_Resume_ErrorsWrite {
            get {
                return ResourceManager.GetString("VExport_Resume_ErrorsWrite", resourceCulture);
            }
        }
        
        internal static string VExport_Title {
            get {
                return ResourceManager.GetString("VExport_Title", resourceCulture);
            }
        }
        
        internal static string VExport_WriteErrors_File {
            get {
                return ResourceManager.GetString("VExport_WriteErrors_File", resourceCulture);
            }
        }
        
        internal static string VExport_WriteErrors_Title {
            get {
                return ResourceManager.GetString("VExport_WriteErrors_Title", resourceCulture);
            }
        }
        
        internal static string VExport_ZipExport_Title {
            get {
                return ResourceManager.GetString("VExport_ZipExport_Title", resourceCulture);
            }
        }
        
        internal static string VGeneric_Calibrate_Label_WantedValue {
            get {
                return ResourceManager.GetString("VGeneric_Calibrate_Label_WantedValue", resourceCulture);
            }
        }
        
        internal static string VGenericCalibrate_Label_AdjustmentValue {
            get {
                return ResourceManager.GetString("VGenericCalibrate_Label_AdjustmentValue", resourceCulture);
            }
        }
        
        internal static string VGenericCalibrate_Label_Measure {
            get {
                return ResourceManager.GetString("VGenericCalibrate_Label_Measure", resourceCulture);
            }
        }
        
        internal static string VGenericCalibrate_Label_WantedValue {
            get {
                return ResourceManager.GetString("VGenericCalibrate_Label_WantedValue", resourceCulture);
            }
        }
        
        internal static string VGenericCalibrate_NoMeasure {
            get {
                return ResourceManager.GetString("VGenericCalibrate_NoMeasure", resourceCulture);
            }
        }
        
        internal static string VGenericCalibrate_Title {
            get {
                return ResourceManager.GetString("VGenericCalibrate_Title", resourceCulture);
            }
        }
        
        internal static string VGraphWindow_Message_BrowserCrash {
            get {
                return ResourceManager.GetString("VGraphWindow_Message_BrowserCrash", resourceCulture);
            }
        }
        
        internal static string VGraphWindow_Message_BrowserCrash_OutOfMemory {
            get {
                return ResourceManager.GetString("VGraphWindow_Message_BrowserCrash_OutOfMemory", resourceCulture);
            }
        }
        
        internal static string VGraphWindow_Title {
            get {
                return ResourceManager.GetString("VGraphWindow_Title", resourceCulture);
            }
        }
        
        internal static string VHelp_CheckBox_DontShow {
            get {
                return ResourceManager.GetString("VHelp_CheckBox_DontShow", resourceCulture);
            }
        }
        
        internal static string VHelp_Title {
            get {
                return ResourceManager.GetString("VHelp_Title", resourceCulture);
            }
        }
        
        internal static string ViewService_DataDate_Description {
            get {
                return ResourceManager.GetString("ViewService_DataDate_Description", resourceCulture);
            }
        }
        
        internal static string ViewService_DataDate_Title {
            get {
                return ResourceManager.GetString("ViewService_DataDate_Title", resourceCulture);
            }
        }
        
        internal static string ViewServices_DifferentParams_BridgeBoxQuestion {
            get {
                return ResourceManager.GetString("ViewServices_DifferentParams_BridgeBoxQuestion", resourceCulture);
            }
        }
        
        internal static string ViewServices_DifferentParams_Question {
            get {
                return ResourceManager.GetString("ViewServices_DifferentParams_Question", resourceCulture);
            }
        }
        
        internal static string ViewServices_DifferentParams_Title {
            get {
                return ResourceManager.GetString("ViewServices_DifferentParams_Title", resourceCulture);
            }
        }
        
        internal static string ViewServices_NotRecording_Question {
            get {
                return ResourceManager.GetString("ViewServices_NotRecording_Question", resourceCulture);
            }
        }
        
        internal static string ViewServices_NotRecording_Question_Cancel {
            get {
                return ResourceManager.GetString("ViewServices_NotRecording_Question_Cancel", resourceCulture);
            }
        }
        
        internal static string ViewServices_NotRecording_Title {
            get {
                return ResourceManager.GetString("ViewServices_NotRecording_Title", resourceCulture);
            }
        }
        
        internal static string ViewServices_NotRetrieving_Question {
            get {
                return ResourceManager.GetString("ViewServices_NotRetrieving_Question", resourceCulture);
            }
        }
        
        internal static string ViewServices_NotRetrieving_Question1 {
            get {
                return ResourceManager.GetString("ViewServices_NotRetrieving_Question1", resourceCulture);
            }
        }
        
        internal static string ViewServices_NotRetrieving_Question2 {
            get {
                return ResourceManager.GetString("ViewServices_NotRetrieving_Question2", resourceCulture);
            }
        }
        
        internal static string ViewServices_NotRetrieving_Title {
            get {
                return ResourceManager.GetString("ViewServices_NotRetrieving_Title", resourceCulture);
            }
        }
        
        internal static string VMain_CalibrationUpdate_BadSensorType_Text {
            get {
                return ResourceManager.GetString("VMain_CalibrationUpdate_BadSensorType_Text", resourceCulture);
            }
        }
        
        internal static string VMain_CalibrationUpdate_BadSensorType_Title {
            get {
                return ResourceManager.GetString("VMain_CalibrationUpdate_BadSensorType_Title", resourceCulture);
            }
        }
        
        internal static string VMain_CalibrationUpdate_DifferentSensor_Text {
            get {
                return ResourceManager.GetString("VMain_CalibrationUpdate_DifferentSensor_Text", resourceCulture);
            }
        }
        
        internal static string VMain_CalibrationUpdate_DifferentSensor_Title {
            get {
                return ResourceManager.GetString("VMain_CalibrationUpdate_DifferentSensor_Title", resourceCulture);
            }
        }
        
        internal static string VMain_CalibrationUpdate_Incorrect_Text {
            get {
                return ResourceManager.GetString("VMain_CalibrationUpdate_Incorrect_Text", resourceCulture);
            }
        }
        
        internal static string VMain_CalibrationUpdate_Incorrect_Title {
            get {
                return ResourceManager.GetString("VMain_CalibrationUpdate_Incorrect_Title", resourceCulture);
            }
        }
        
        internal static string VMain_CalibrationUpdate_Title {
            get {
                return ResourceManager.GetString("VMain_CalibrationUpdate_Title", resourceCulture);
            }
        }
        
        internal static string VMain_ClearCache_Confirm_Message {
            get {
                return ResourceManager.GetString("VMain_ClearCache_Confirm_Message", resourceCulture);
            }
        }
        
        internal static string VMain_ClearCache_Confirm_Title {
            get {
                return ResourceManager.GetString("VMain_ClearCache_Confirm_Title", resourceCulture);
            }
        }
        
        internal static string VMain_Delete_Question {
            get {
                return ResourceManager.GetString("VMain_Delete_Question", resourceCulture);
            }
        }
        
        internal static string VMain_Delete_Title {
            get {
                return ResourceManager.GetString("VMain_Delete_Title", resourceCulture);
            }
        }
        
        internal static string VMain_DeleteFrames_Question {
            get {
                return ResourceManager.GetString("VMain_DeleteFrames_Question", resourceCulture);
            }
        }
        
        internal static string VMain_DeleteFrames_Title {
            get {
                return ResourceManager.GetString("VMain_DeleteFrames_Title", resourceCulture);
            }
        }
        
        internal static string VMain_Expert_BadPassword {
            get {
                return ResourceManager.GetString("VMain_Expert_BadPassword", resourceCulture);
            }
        }
        
        internal static string VMain_ImportZip {
            get {
                return ResourceManager.GetString("VMain_ImportZip", resourceCulture);
            }
        }
        
        internal static string VMain_Initialize_Confirm_Message {
            get {
                return ResourceManager.GetString("VMain_Initialize_Confirm_Message", resourceCulture);
            }
        }
        
        internal static string VMain_Initialize_Confirm_Title {
            get {
                return ResourceManager.GetString("VMain_Initialize_Confirm_Title", resourceCulture);
            }
        }
        
        internal static string VMain_InitializeSoft_Confirm_Message {
            get {
                return ResourceManager.GetString("VMain_InitializeSoft_Confirm_Message", resourceCulture);
            }
        }
        
        internal static string VMain_LoadedSensor_Title {
            get {
                return ResourceManager.GetString("VMain_LoadedSensor_Title", resourceCulture);
            }
        }
        
        internal static string VMain_SaveSensorState {
            get {
                return ResourceManager.GetString("VMain_SaveSensorState", resourceCulture);
            }
        }
        
        internal static string VMain_Wiji_NotDetected {
            get {
                return ResourceManager.GetString("VMain_Wiji_NotDetected", resourceCulture);
            }
        }
        
        internal static string VMeasureGraph_Stats_Amplitude {
            get {
                return ResourceManager.GetString("VMeasureGraph_Stats_Amplitude", resourceCulture);
            }
        }
        
        internal static string VMeasureGraph_Stats_Date {
            get {
                return ResourceManager.GetString("VMeasureGraph_Stats_Date", resourceCulture);
            }
        }
        
        internal static string VMeasureGraph_Stats_Max {
            get {
                return ResourceManager.GetString("VMeasureGraph_Stats_Max", resourceCulture);
            }
        }
        
        internal static string VMeasureGraph_Stats_Mean {
            get {
                return ResourceManager.GetString("VMeasureGraph_Stats_Mean", resourceCulture);
            }
        }
        
        internal static string VMeasureGraph_Stats_Min {
            get {
                return ResourceManager.GetString("VMeasureGraph_Stats_Min", resourceCulture);
            }
        }
        
        internal static string VMeasureGraph_Stats_Points {
            get {
                return ResourceManager.GetString("VMeasureGraph_Stats_Points", resourceCulture);
            }
        }
        
        internal static string VMeasureGraph_Stats_StdDeviation {
            get {
                return ResourceManager.GetString("VMeasureGraph_Stats_StdDeviation", resourceCulture);
            }
        }
        
        internal static string VMeasureGraph_Stats_StdError {
            get {
                return ResourceManager.GetString("VMeasureGraph_Stats_StdError", resourceCulture);
            }
        }
        
        internal static string VMeasureGraph_Stats_Variance {
            get {
                return ResourceManager.GetString("VMeasureGraph_Stats_Variance", resourceCulture);
            }
        }
        
        internal static string VMeasureGraphAxisChange_Label_ReverseAxis {
            get {
                return ResourceManager.GetString("VMeasureGraphAxisChange_Label_ReverseAxis", resourceCulture);
            }
        }
        
        internal static string VMeasureGraphAxisChange_Title {
            get {
                return ResourceManager.GetString("VMeasureGraphAxisChange_Title", resourceCulture);
            }
        }
        
        internal static string VMeasuresGraph_AxisName {
            get {
                return ResourceManager.GetString("VMeasuresGraph_AxisName", resourceCulture);
            }
        }
        
        internal static string VMeasuresGraph_Box_CalibrationHeight_Title {
            get {
                return ResourceManager.GetString("VMeasuresGraph_Box_CalibrationHeight_Title", resourceCulture);
            }
        }
        
        internal static string VMeasuresGraph_Box_DeadZone_Title {
            get {
                return ResourceManager.GetString("VMeasuresGraph_Box_DeadZone_Title", resourceCulture);
            }
        }
        
        internal static string VMeasuresGraph_Box_WaterDrainHeight_Title {
            get {
                return ResourceManager.GetString("VMeasuresGraph_Box_WaterDrainHeight_Title", resourceCulture);
            }
        }
        
        internal static string VMeasuresGraph_Curve_Surverse_Title {
            get {
                return ResourceManager.GetString("VMeasuresGraph_Curve_Surverse_Title", resourceCulture);
            }
        }
        
        internal static string VMeasuresGraph_Curve_Temperature_Title {
            get {
                return ResourceManager.GetString("VMeasuresGraph_Curve_Temperature_Title", resourceCulture);
            }
        }
        
        internal static string VMeasuresGraph_Curve_WaterHeight_Title {
            get {
                return ResourceManager.GetString("VMeasuresGraph_Curve_WaterHeight_Title", resourceCulture);
            }
        }
        
        internal static string VMeasuresGraph_XAxis_Format {
            get {
                return ResourceManager.GetString("VMeasuresGraph_XAxis_Format", resourceCulture);
            }
        }
        
        internal static string VMeasuresGraph_XAxis_Title {
            get {
                return ResourceManager.GetString("VMeasuresGraph_XAxis_Title", resourceCulture);
            }
        }
        
        internal static string VMeasuresGraph_Y2Axis_Title {
            get {
                return ResourceManager.GetString("VMeasuresGraph_Y2Axis_Title", resourceCulture);
            }
        }
        
        internal static string VMeasuresGraph_YAxis_Title {
            get {
                return ResourceManager.GetString("VMeasuresGraph_YAxis_Title", resourceCulture);
            }
        }
        
        internal static string VOpenCalibration_Button_OpenFile {
            get {
                return ResourceManager.GetString("VOpenCalibration_Button_OpenFile", resourceCulture);
            }
        }
        
        internal static string VOpenCalibration_ErrorOpen_Text {
            get {
                return ResourceManager.GetString("VOpenCalibration_ErrorOpen_Text", resourceCulture);
            }
        }
        
        internal static string VOpenCalibration_ErrorOpen_Title {
            get {
                return ResourceManager.GetString("VOpenCalibration_ErrorOpen_Title", resourceCulture);
            }
        }
        
        internal static string VOpenCalibration_Group_Title {
            get {
                return ResourceManager.GetString("VOpenCalibration_Group_Title", resourceCulture);
            }
        }
        
        internal static string VOpenCalibration_Label_Calibration {
            get {
                return ResourceManager.GetString("VOpenCalibration_Label_Calibration", resourceCulture);
            }
        }
        
        internal static string VOpenCalibration_Label_Sensor {
            get {
                return ResourceManager.GetString("VOpenCalibration_Label_Sensor", resourceCulture);
            }
        }
        
        internal static string VOpenCalibration_OpenDisk_Title {
            get {
                return ResourceManager.GetString("VOpenCalibration_OpenDisk_Title", resourceCulture);
            }
        }
        
        internal static string VOpenCalibration_Title {
            get {
                return ResourceManager.GetString("VOpenCalibration_Title", resourceCulture);
            }
        }
        
        internal static string VProgress_AbortedByUser {
            get {
                return ResourceManager.GetString("VProgress_AbortedByUser", resourceCulture);
            }
        }
        
        internal static string VProgress_Timeout {
            get {
                return ResourceManager.GetString("VProgress_Timeout", resourceCulture);
            }
        }
        
        internal static string VProgressionElement_TimeRemaining {
            get {
                return ResourceManager.GetString("VProgressionElement_TimeRemaining", resourceCulture);
            }
        }
        
        internal static string VSensor_0 {
            get {
                return ResourceManager.GetString("VSensor_0", resourceCulture);
            }
        }
        
        internal static string VSensor_120 {
            get {
                return ResourceManager.GetString("VSensor_120", resourceCulture);
            }
        }
        
        internal static string VSensor_1200 {
            get {
                return ResourceManager.GetString("VSensor_1200", resourceCulture);
            }
        }
        
        internal static string VSensor_15 {
            get {
                return ResourceManager.GetString("VSensor_15", resourceCulture);
            }
        }
        
        internal static string VSensor_180 {
            get {
                return ResourceManager.GetString("VSensor_180", resourceCulture);
            }
        }
        
        internal static string VSensor_30 {
            get {
                return ResourceManager.GetString("VSensor_30", resourceCulture);
            }
        }
        
        internal static string VSensor_300 {
            get {
                return ResourceManager.GetString("VSensor_300", resourceCulture);
            }
        }
        
        internal static string VSensor_360 {
            get {
                return ResourceManager.GetString("VSensor_360", resourceCulture);
            }
        }
        
        internal static string VSensor_3600 {
            get {
                return ResourceManager.GetString("VSensor_3600", resourceCulture);
            }
        }
        
        internal static string VSensor_60 {
            get {
                return ResourceManager.GetString("VSensor_60", resourceCulture);
            }
        }
        
        internal static string VSensor_600 {
            get {
                return ResourceManager.GetString("VSensor_600", resourceCulture);
            }
        }
        
        internal static string VSensor_900 {
            get {
                return ResourceManager.GetString("VSensor_900", resourceCulture);
            }
        }
        
        internal static string VSensor_Circulaire {
            get {
                return ResourceManager.GetString("VSensor_Circulaire", resourceCulture);
            }
        }
        
        internal static string VSensor_Counter_0 {
            get {
                return ResourceManager.GetString("VSensor_Counter_0", resourceCulture);
            }
        }
        
        internal static string VSensor_EP {
            get {
                return ResourceManager.GetString("VSensor_EP", resourceCulture);
            }
        }
        
        internal static string VSensor_EU {
            get {
                return ResourceManager.GetString("VSensor_EU", resourceCulture);
            }
        }
        
        internal static string VSensor_Fixe {
            get {
                return ResourceManager.GetString("VSensor_Fixe", resourceCulture);
            }
        }
        
        internal static string VSensor_Rectangulaire {
            get {
                return ResourceManager.GetString("VSensor_Rectangulaire", resourceCulture);
            }
        }
        
        internal static string VSensor_ShowMeasure_Text {
            get {
                return ResourceManager.GetString("VSensor_ShowMeasure_Text", resourceCulture);
            }
        }
        
        internal static string VSensor_ShowMeasure_Title {
            get {
                return ResourceManager.GetString("VSensor_ShowMeasure_Title", resourceCulture);
            }
        }
        
        internal static string VSensor_Tournante {
            get {
                return ResourceManager.GetString("VSensor_Tournante", resourceCulture);
            }
        }
        
        internal static string VSensor_U {
            get {
                return ResourceManager.GetString("VSensor_U", resourceCulture);
            }
        }
        
        internal static string VSensorBar_BatteryLevel_Text {
            get {
                return ResourceManager.GetString("VSensorBar_BatteryLevel_Text", resourceCulture);
            }
        }
        
        internal static string VSensorBar_Connect {
            get {
                return ResourceManager.GetString("VSensorBar_Connect", resourceCulture);
            }
        }
    }
}
