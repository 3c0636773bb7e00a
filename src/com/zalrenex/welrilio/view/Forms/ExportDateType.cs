/*
 * Names three export date modes; each value is implicit, starting at zero with LastData.
 */
namespace com.zalrenex.welrilio.view.Forms
{
    public enum ExportDateType
    {
        LastData,
        Monthly,
        Advanced
    }
}
