namespace com.zalrenex {
    /// <summary>
    /// Translation keys used through constants; each value is the key itself.
    /// </summary>
    public static class i18n {
        public const string Base_Button_Save = "Base_Button_Save";
        public const string Base_Button_SaveAndShow = "Base_Button_SaveAndShow";
        public const string Base_Button_Show = "Base_Button_Show";
        public const string Base_CancelButtonText = "Base_CancelButtonText";
        public const string Base_Ok = "Base_Ok";
        public const string FilterConfiguration_Title_Creation = "FilterConfiguration_Title_Creation";
        public const string FilterConfiguration_Title_Update = "FilterConfiguration_Title_Update";
    }
}
