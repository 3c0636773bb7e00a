namespace com.zalrenex.wijilib
{
    /// <summary>
    /// Keys of the bridge box values given to treatValue. The battery and disk keys are those
    /// that the languages produce (BaseLanguage: diag "Battery", CONDIT HEALTH "Batterie",
    /// GET DISKFREE "DiskSpaceFree"/"DiskSpaceTotal").
    /// </summary>
    public partial class BridgeBoxState
    {
        public const string KEY_MODEM_SIM_STATUS = "ModemSimStatus";
        public const string KEY_MODEM_SERVICEPROVIDER = "ModemServiceProvider";
        public const string KEY_MODEM_SERVICE = "ModemService";
        public const string KEY_MODEM_BAND = "ModemBand";
        public const string KEY_MODEM_TECHNOLOGY = "ModemTechnology";
        public const string KEY_MODEM_SET_TECHNOLOGY = "ModemSetTechnology";
        public const string KEY_MODEM_EXTERNAL_ANTENNA = "ModemExternalAntenna";
        public const string KEY_LORA_DEV_UID = "LoraDevUID";
        public const string KEY_LORA_APP_UID = "LoraAppUID";
        public const string KEY_LORA_APP_KEY = "LoraAppKey";
        public const string KEY_LORA_DEV_ADDR = "LoraDevAddr";
        public const string KEY_LORA_SF = "LoraSF";
        public const string KEY_LORA_ADR = "LoraADR";
        public const string KEY_BATTERY_VOLTAGE = "Battery";
        public const string KEY_BATTERY_PERCENTAGE = "Batterie";
        public const string KEY_DFREEMEM = "DiskSpaceFree";
        public const string KEY_DMEMSIZE = "DiskSpaceTotal";
        public const string KEY_SMS_FIRST_SENT = "SmsFirstSent";
        public const string KEY_SMS_LAST_SENT = "SmsLastSent";
        public const string KEY_SMS_CREATED_COUNT = "SmsCreatedCount";
        public const string KEY_SMS_SENT_COUNT = "SmsSentCount";
        public const string KEY_SMS_FAILE_COUNT = "SmsFailedCount";
        public const string KEY_SMS_DELETED_COUNT = "SmsDeletedCount";
        public const string KEY_SMS_QUEUE_COUNT = "SmsQueueCount";
        public const string KEY_SMS_DAILY_COUNT = "SmsDailyCount";
        public const string BR_SENSOR_SAFEMODE_KEY = "SafeMode";
        public const string BR_SENSOR_SAFEMODE_DNA_KEY = "SafeModeDna";
        public const string BR_SENSOR_GASAGE_KEY = "GasCalibAge";
        public const string GAS_COUNTER_KEY = "GasCounter";
        public const string KEY_DGAUGE = "DGauge";
    }
}
