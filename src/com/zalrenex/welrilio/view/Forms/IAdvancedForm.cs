/*
 * Exposes a settable Enabled flag so callers can switch a form through this interface.
 */
namespace com.zalrenex.welrilio.view.Forms
{
    public interface IAdvancedForm
    {
        bool Enabled { get; set; }
    }
}
