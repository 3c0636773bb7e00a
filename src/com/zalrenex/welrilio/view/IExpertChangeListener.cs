/*
 * Single callback that receives the new expert flag as a bool.
 */
namespace com.zalrenex.welrilio.view
{
    public interface IExpertChangeListener
    {
        void expertChanged(bool value);
    }
}
