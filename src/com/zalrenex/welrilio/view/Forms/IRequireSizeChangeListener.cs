/*
 * Callback through which a WinForms control passes its listener a minimum Size.
 */
namespace com.zalrenex.welrilio.view.Forms
{
    public interface IRequireSizeChangeListener
    {
        void requireSizeChange(System.Windows.Forms.Control sender, System.Drawing.Size minsize);
    }
}
