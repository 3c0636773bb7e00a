using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Help window that shows pages by name or for a given control.
    /// </summary>
    public interface IVHelp
    {
        /// <summary>
        /// Shows the Auto-Help sequence.
        /// </summary>
        /// <returns>value returned by the form, true for Ok and false for cancel</returns>
        bool showAutoHelp(string helpPage);

        void showHelp(string helpPage);

        
        void showHelp(Control c);
        
        /// <summary>
        /// Resizes the window to fit its content.
        /// </summary>
        void adjustWidth();

        void adjustHeight();
    }
}
