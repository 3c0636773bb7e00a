namespace com.zalrenex.welrilio.view.Forms.Controls
{
    /// <summary>
    /// Period chosen in PeriodControl; the values are the indexes of its period type list.
    /// </summary>
    public enum PeriodMode
    {
        PT_ALL = 0,
        PT_MONTH = 1,
        PT_WEEK = 2,
        PT_DAY = 3,
        PT_DATES = 4
    }
}
