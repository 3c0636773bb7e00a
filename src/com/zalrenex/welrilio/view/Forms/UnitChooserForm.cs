/*
 * Hosts a UnitChooserControl in a fixed tool window and maps its three events to dialog results:
 * validate gives OK, validateAndConvert gives Yes and sets _needsToConvert, and cancel gives
 * Cancel; each one closes the window. Callers tell the outcomes apart by DialogResult or by the
 * flag, which stays false unless the convert path ran. The parameterless constructor only sets the
 * title and adds no chooser.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using com.zalrenex.units;

namespace com.zalrenex.welrilio.view.Forms
{
    public class UnitChooserForm : Form
    {
        public bool _needsToConvert;


        UnitChooserControl _chooserControl = null;
        public UnitChooserForm()
        {
            Text = TranslationManager.Default.t("TableControl_ModifyUnits");
        }

        public UnitChooserForm(KeyValuePair<string, UnitHelper>[] units, bool forConfig) 
        {
            _chooserControl = new UnitChooserControl(units, forConfig);

            this._chooserControl.Dock = DockStyle.Fill;
            this._chooserControl.validate += C_validate;
            this._chooserControl.validateAndConvert += C_validateAndConvert;
            this._chooserControl.cancel += C_cancel;
            Text = TranslationManager.Default.t("TableControl_ModifyUnits");
            this.ClientSize = this._chooserControl.PreferredSize;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Controls.Add(this._chooserControl);

        }

        private void C_cancel(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void C_validateAndConvert(object sender, EventArgs e)
        {
            // The flag is set before Close, so it is already true when the dialog returns to its
            // caller.
            this.DialogResult = DialogResult.Yes;
            this._needsToConvert = true;
            this.Close();
        }

        private void C_validate(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
    }
}
