namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// Texts of the template reading reports (see TemplateFileStructHelper) and the path marks of
    /// the special text templates (see TemplateFileTextHelper).
    /// </summary>
    public static class StringLiteral
    {
        public const string SpaceDash2Space = " - ";
        public const string Template0File1FileEmptyCheckForError = "Template {0}, file {1}: file empty, check for error";
        public const string Template0File1PartHasSize2Expecting003 = "Template {0}, file {1}: part [{2}";
        public const string Template0File1PartPartHasAFalseInValue012 = "Template {0}, file {1}: part [{2} has a false 'in' value";
        public const string Template0File1PartTheInValueGivesEvaluationErroOn012012 = "Template {0}, file {1}: part [{2}]: the 'in' value gives an evaluation error";
        public const string Template0File1NotASupportedTypeIn2Field3TypeLength4016 = "Template {0}, file {1}: not a supported type in [{2}";
        public const string Template0File1TheField2InPartIsNotOfFoundAsANumber01234 = "Template {0}, file {1}: the field in part [{2} is not found as a number";
        public const string Template0File1TheField2InPartHasForCauseOfFixedValue012345 = "Template {0}, file {1}: the field in part [{2} has a fixed value";
        public const string Template0File1TheField2InPartHasForCauseOfFileNotRemainingSpaceEnoughEvenDae01LeEvn45678 = "Template {0}, file {1}: the field in part [{2} has value {3} but the file has not enough remaining space ({4} bytes)";
        public const string TypeName001 = "bool";
        public const string TypeName002 = "float";
        public const string ValueForStructHelperByNameIsNotFoundSettingTo0 = "Value for struct helper by name is not found: ";
        public const string MsgTxtSlashSpecialMsgTxt = "/msg.txt";
        public const string IniTxtSlashSpecialIniTxt = "/ini.txt";
        public const string TextSlashSpecialText = "/special.txt";
    }
}
