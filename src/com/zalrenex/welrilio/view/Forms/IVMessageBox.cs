/*
 * Message box contract in WinForms style: each showMessage overload adds one more option (buttons,
 * icon, default button) and returns the DialogResult. displayMessage shows text without returning
 * a result.
 */
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    public interface IVMessageBox
    {
        DialogResult showMessage(string title, string text);

        DialogResult showMessage(string title, string text, MessageBoxButtons buttons);

        DialogResult showMessage(string title, string text, MessageBoxButtons buttons, MessageBoxIcon icon);

        DialogResult showMessage(string title, string text, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);

        void displayMessage(string title, string text);

        /// <summary>
        /// This overload takes buttons as nullable, unlike the showMessage overloads; this
        /// interface does not say what null means.
        /// </summary>
        void displayMessage(string title, string text, MessageBoxButtons? buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);
    }

}
