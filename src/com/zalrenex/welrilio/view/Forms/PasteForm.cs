/*
 * Hosts a PasteControl in a fixed tool window and turns its validate and cancel events into the
 * dialog results OK and Cancel, closing the window either way. On validate, it copies the chosen
 * separator and column mapping out of the control before closing, so getDecimalSeparator and
 * getColumns still answer after the dialog ends. After cancel, or with the parameterless
 * constructor, both return null.
 */
using System;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    public class PasteForm : Form
    {
        public bool _needsToConvert;

        PasteControl _pasteControl = null;
        private int[] _columns;
        private string _separator;

        public PasteForm()
        {
            Text = TranslationManager.Default.t("TableControl_Paste");
        }

        public PasteForm(string[] columnsNames, string[] pasteColumns, string decimalSeparator)
        {
            _pasteControl = new PasteControl(columnsNames, pasteColumns, decimalSeparator);

            this._pasteControl.Dock = DockStyle.Fill;
            this._pasteControl.validate += C_validate;
            this._pasteControl.cancel += C_cancel;
            Text = TranslationManager.Default.t("TableControl_Paste");
            this.ClientSize = this._pasteControl.PreferredSize;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Controls.Add(this._pasteControl);
        }

        private void C_cancel(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void C_validate(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            _separator = _pasteControl.getDecimalSeparator();
            _columns = _pasteControl.getColumns();
            this.Close();
        }

        public string getDecimalSeparator()
        {
            return _separator;
        }

        public int[] getColumns()
        {
            return _columns;
        }
    }
}
