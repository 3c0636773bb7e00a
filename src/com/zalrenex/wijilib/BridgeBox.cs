using com.zalrenex.wijilib.Languages;

namespace com.zalrenex.wijilib
{
    public static class BridgeBox
    {
        /// <summary>
        /// A box keeps a time zone when its language knows the time zone reset that
        /// SetBridgeBoxParams sends with the /etc/timezone file.
        /// </summary>
        public static bool HasTimeZone(IFirmwareState state)
        {
            ILanguage language = LanguageFactory.instance.getLanguage(state);
            return language != null && language.getCommand(Commands.RESET_TIMEZONE) != null;
        }
    }
}
