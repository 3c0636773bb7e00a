/*
 * Four orderings: sensor and name in either order, or either one alone.
 */
namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    public enum PresentationType
    {
        BySensorAndName,
        ByNameAndSensor,
        BySensorOnly,
        ByNameOnly
    }
}
