/*
 * Enumerations of configuration value kinds and configuration file kinds. ConfigType pairs each
 * kind with extra spellings used by the template readers and the views. FileType gives each file
 * kind a fixed number.
 */
using System;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// Members without an initializer count up from the one before: boolType is 0, outputType 16,
    /// modbusTableType 17, inheritType 19 and action 20.
    /// </summary>
    public enum ConfigType {
        boolType, stringType, intType, floatType, dateType, dateTimeType, timeType, cronType,
        fileType, listType, timezoneType, tabFileType, ofFileType, sensorType,
        binFileType, inputType, outputType, modbusTableType, modbusCommandTableType,
        inheritType,
        // Appended: the kinds and element types named by the template readers and the views.
        action, Block, booleanEncode, byteType, CertificateManagement, charType, checkX, command, dataLength, dataRangeLength, Definition, enumeration, enumType, fileC, indexEnumType, interruptCondition, list_checkbox, longDate, OPTIONS, read, Report, shortDate, timeLength, timeRangeLength, tuType,
        // Other names of the kinds above (the views and readers name them so).
        BOOL = boolType, Boolean = boolType, CT_STRING = stringType, INT = intType, DOUBLE = floatType, Float = floatType,
        /// <summary>
        /// The aliases reuse their targets' numbers. So ConfigType.BOOL == ConfigType.boolType, and
        /// Enum.Parse("DOUBLE") yields floatType.
        /// </summary>
        DATE = dateType, DATETIME = dateTimeType, dateTime = dateTimeType, TIME = timeType, CRON = cronType, cron = cronType,
        list = listType, TIMEZONE = timezoneType, timezone = timezoneType, TABLE = tabFileType, STRING_ARRAY = sensorType,
        /// <summary>
        /// A new member added after this line without its own value would take outputType + 1 = 17,
        /// the number modbusTableType already has.
        /// </summary>
        Input = inputType, Output = outputType
    };
    /// <summary>
    /// The numbers fall in groups 0–3, 8–17, 32–34 and 64–68. Because of [Flags], ToString splits a
    /// number that matches no single member into the names of its set bits.
    /// </summary>
    [Flags]
    public enum FileType {
        UnknowFile=0,OldTimerFile=1,OldRecordFile=2,OldDataFile=3,
        MainCronFile=8,UsFile=9,InfoFile=10,
        DeviceFile=11,ModemFile=12,TimeZoneFile=13,
        SystemFile=14,StartupFile=15,ScannerFile=16,
        RetrieveFile=17,
        ProcessFile=32,AuxCronFile=33,RecordFile=34,
        BinMessageDevice=64,
        BinMessageUs=65,
        BinMessageCalc=66,
        BinMessageAlarm=67,
        BinMessageCap=68,
        
    };
}
