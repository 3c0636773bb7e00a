namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// A control that refills its translated texts when the language changes.
    /// </summary>
    public interface ILocalized
    {
        void LocalizationUpdate();
    }
}
