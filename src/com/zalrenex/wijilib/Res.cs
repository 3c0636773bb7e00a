namespace com.zalrenex.wijilib
{
    /// <summary>
    /// Texts of the wijilib: messages, and the names and reply keys of the old devices (see
    /// BaseOldLanguage). The texts themselves are not in the code; each entry holds its own
    /// name, which keeps the keys distinct and names the entry where it is shown.
    /// </summary>
    public static class Res
    {
        public const string rcCouldNotCommunicateStrm = "rcCouldNotCommunicateStrm";
        public const string rcCouldNotCommunicateWithSensorAtLeastOnce = "rcCouldNotCommunicateWithSensorAtLeastOnce";
        public const string rcErrorOccurred = "rcErrorOccurred";
        public const string w_err_data_not_found = "w_err_data_not_found";
        public const string w_langage_err_diag_config_fail_1 = "w_langage_err_diag_config_fail_1";
        public const string w_langage_err_diag_config_fail_2 = "w_langage_err_diag_config_fail_2";
        public const string w_langage_err_dirline_size_inconsistent = "w_langage_err_dirline_size_inconsistent";
        public const string w_langage_err_measurement_read_fail = "w_langage_err_measurement_read_fail";
        public const string w_langage_err_message_1 = "w_langage_err_message_1";
        public const string w_langage_err_message_4 = "w_langage_err_message_4";
        public const string w_langage_err_message_5 = "w_langage_err_message_5";
        public const string w_langage_err_message_6 = "w_langage_err_message_6";
        public const string w_langage_err_message_7 = "w_langage_err_message_7";
        public const string w_mb01XX_actualLowVoltage = "w_mb01XX_actualLowVoltage";
        public const string w_mb01XX_actualVBAT = "w_mb01XX_actualVBAT";
        public const string w_mb01XX_actualVoltage = "w_mb01XX_actualVoltage";
        public const string w_mb01XX_battery = "w_mb01XX_battery";
        public const string w_mb01XX_data_file = "w_mb01XX_data_file";
        public const string w_mb01XX_frequency = "w_mb01XX_frequency";
        public const string w_mb01XX_hardware = "w_mb01XX_hardware";
        public const string w_mb01XX_io = "w_mb01XX_io";
        public const string w_mb01XX_isPressureChecking = "w_mb01XX_isPressureChecking";
        public const string w_mb01XX_isRadioChipPresent = "w_mb01XX_isRadioChipPresent";
        public const string w_mb01XX_isServiceModeFrequency = "w_mb01XX_isServiceModeFrequency";
        public const string w_mb01XX_isServiceModeWTime = "w_mb01XX_isServiceModeWTime";
        public const string w_mb01XX_min1LowVoltage = "w_mb01XX_min1LowVoltage";
        public const string w_mb01XX_minPressure = "w_mb01XX_minPressure";
        public const string w_mb01XX_minVBAT = "w_mb01XX_minVBAT";
        public const string w_mb01XX_minVoltage = "w_mb01XX_minVoltage";
        public const string w_mb01XX_name = "w_mb01XX_name";
        public const string w_mb01XX_pressure = "w_mb01XX_pressure";
        public const string w_mb01XX_software = "w_mb01XX_software";
        public const string w_mb01XX_temperature = "w_mb01XX_temperature";
        public const string w_mb01XX_voltage = "w_mb01XX_voltage";
        public const string w_mb01XX_voltageLowV = "w_mb01XX_voltageLowV";
        public const string w_mb01XX_voltageVBAT = "w_mb01XX_voltageVBAT";
        public const string w_mb1020_2030_dataCount = "w_mb1020_2030_dataCount";
        public const string w_mb1020_2030_isFastDataMode = "w_mb1020_2030_isFastDataMode";
        public const string w_mb1020_2030_isOverPressureChecking = "w_mb1020_2030_isOverPressureChecking";
        public const string w_mb1020_2030_isPressureRecChecking = "w_mb1020_2030_isPressureRecChecking";
        public const string w_mb1020_2030_isSetupCorrection = "w_mb1020_2030_isSetupCorrection";
        public const string w_mb1020_2030_minVBAT = "w_mb1020_2030_minVBAT";
        public const string w_mb1020_2030_name = "w_mb1020_2030_name";
        public const string w_mb1020_2030_sensorType = "w_mb1020_2030_sensorType";
        public const string w_mb1020_2030_voltageVBAT = "w_mb1020_2030_voltageVBAT";
        public const string w_mb1020_experimental_data_file = "w_mb1020_experimental_data_file";
        public const string w_mb2000_data_file = "w_mb2000_data_file";
        public const string w_mb2000_name = "w_mb2000_name";
        public const string w_mb2000_old_data_file = "w_mb2000_old_data_file";
        public const string w_mb3040 = "w_mb3040";
        public const string w_mb3040_Wtime = "w_mb3040_Wtime";
        public const string w_mb3040_actualVBAT = "w_mb3040_actualVBAT";
        public const string w_mb3040_actualVoltage = "w_mb3040_actualVoltage";
        public const string w_mb3040_freq = "w_mb3040_freq";
        public const string w_mb3040_minVBAT = "w_mb3040_minVBAT";
        public const string w_mb3040_minVoltage = "w_mb3040_minVoltage";
        public const string w_mb3040_voltage = "w_mb3040_voltage";
        public const string w_mb3040_voltageVBAT = "w_mb3040_voltageVBAT";
        public const string w_oscillator = "w_oscillator";
        public const string w_stabTimeFrequency = "w_stabTimeFrequency";
        public const string w_stabTimeWTime = "w_stabTimeWTime";
        public const string w_warn_cant_get_object_from_dir = "w_warn_cant_get_object_from_dir";
        public const string w_yes = "w_yes";
    }
}
