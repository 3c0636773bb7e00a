using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    using global::Localizer;
    using global::System.Resources;
    using global::System.Linq;



    public partial class VBridgeBoxAddSensor : Form
    {
        /// <summary>
        /// Access points offered in the current dialog
        /// </summary>
        private string[] _offeredAccessPoints = new string[0];
        /// <summary>
        /// Constructor
        /// </summary>
        public VBridgeBoxAddSensor()
        {
            InitializeComponent();
            // The resource manager is set after InitializeComponent, because the designer code
            // leaves it null.
            localizer1.ResourceManager = TranslationManager.Default;
        }

        /// <summary>
        /// Support change
        /// </summary>
        protected void EnableChange()
        {
            // The two radio buttons are exclusive, so exactly one of the combo box or the panel is
            // enabled after each change.
            _cbSensorName.Enabled = _chkAddText.Checked;
            _pnlFrom.Enabled = _chkAddFrom.Checked;
        }

        /// <summary>
        /// Update access points
        /// </summary>
        /// <param name="accessPoints">Access points</param>
        protected void updateAccessPoints(string[] accessPoints)
        {
            // Remember the offered access points
            this._offeredAccessPoints = accessPoints;
            // ########################################
            // Remove some components
            // ########################################
            // For each controls in from panel
            foreach (Control item in _pnlFrom.Controls)
            {
                // Support item for bridge box
                if (item == this._chkBridgeBox)
                {
                    // The central-unit checkbox lives in the same panel but is never hidden, so it
                    // stays visible whatever access points are passed.
                    continue;
                }

                // Hide it
                item.Hide();
            }

            // ########################################
            // Add missing components
            // ########################################
            // For each support access points
            foreach (String ap in accessPoints)
            {
                // Find it
                bool bFind = false;

                // For each control in array
                foreach (Control cntrl in this._pnlFrom.Controls)
                {
                    // Support bridge box control
                    if (cntrl == this._chkBridgeBox)
                    {
                        // Skipping the central-unit checkbox here means its Tag is never compared
                        // with an access point name.
                        continue;
                    }

                    // Is it ok ?
                    if (ap.Equals(cntrl.Tag))
                    {
                        // Found it !
                        bFind = true;

                        // Show it ...
                        cntrl.Show();

                        // Stop
                        break;
                    }
                }

                // ########################################
                // Append missing checkbox
                // ########################################
                // Is it not found ?
                if (!bFind)
                {
                    // Create checkbox
                    CheckBox cb = new CheckBox();
                    cb.AutoSize = true;
                    // The Tag holds the access point name; the matching loop above and
                    // getSelectedAccessPoints both rely on it, so a reused dialog shows this
                    // checkbox again instead of adding a duplicate. Controls for points no longer
                    // passed stay hidden but keep their checked state.
                    cb.Tag = ap;
                    // New access points start checked, while hidden ones already present keep
                    // whatever state the user left them in.
                    cb.Checked = true;
                    // The translated text must hold a {0} placeholder, which receives the access
                    // point name.
                    cb.Text = string.Format(TranslationManager.Default.t("VBridgeBoxAddSensor_Option_VisibleByAccessPoint"), ap);

                    // Append it
                    this._pnlFrom.Controls.Add(cb);
                }
            }

            // Update panel
            this._pnlFrom.Update();

            // Update table panel
            this.tableLayoutPanel1.Update();

            // Update minimum size
            this.tableLayoutPanel1.MinimumSize = new Size(300, 300);

            // Update bounds
            this.UpdateBounds();
        }


        /// <summary>
        /// Update sensors name
        /// </summary>
        /// <param name="sensors">Sensor names</param>
        protected void updateSensors(string[] sensors)
        {
            // Support lookup
            if (this._cbSensorName.BindingContext == null)
            {
                // LookupComboBox needs a BindingContext before DataSource can bind; a dialog not
                // yet shown may have none, so one is created here, and an existing context is
                // kept.
                this._cbSensorName.BindingContext = new BindingContext();
            }

            // Affect value
            this._cbSensorName.DataSource = sensors;
        }

        /// <summary>
        /// Show dialog box
        /// </summary>
        /// <param name="accessPoints">Access points</param>
        /// <param name="sensors">Sensors list</param>
        /// <returns>If this box has been validated</returns>
        public bool ShowDialog(String[] accessPoints, string[] sensors)
        {
            // Update access points
            this.updateAccessPoints(accessPoints);

            // Update sensors
            this.updateSensors(sensors);

            // Show it
            return this.ShowDialog() == DialogResult.OK;
        }

        /// <summary>
        /// Get sensor name
        /// </summary>
        /// <returns>Text to add</returns>
        public string getTextSensorName()
        {
            // Not checked ?
            if (!this._chkAddText.Checked)
            {
                // No ...
                return string.Empty;
            }
            else
            {
                // Return texktual name
                return this._cbSensorName.Text;
            }
        }

        /// <summary>
        /// If bridge box is selected
        /// </summary>
        /// <returns>Bridge box is selected</returns>
        public bool isBridgeBoxSelected()
        {
            // Return it
            return this._chkAddFrom.Checked && this._chkBridgeBox.Checked;
        }

        /// <summary>
        /// Get selected access points
        /// </summary>
        /// <returns>Access points</returns>
        public string[] getSelectedAccessPoints()
        {
            // Support array
            List<String> apList = new List<string>();

            // Is it checked
            if (this._chkAddFrom.Checked)
            {
                // For each controls
                foreach (Control cntrl in this._pnlFrom.Controls)
                {
                    // Support bridge box control
                    if (cntrl == this._chkBridgeBox)
                    {
                        // The central-unit option is read separately by isBridgeBoxSelected, so it
                        // is kept out of the access point list.
                        continue;
                    }


                    // Is it a checkbox and found
                    if (cntrl is CheckBox && ((CheckBox)cntrl).Checked && this._offeredAccessPoints.Contains(cntrl.Tag as string))
                    {
                        // Append it
                        apList.Add(cntrl.Tag as string);
                    }
                }
            }

            // Return value
            return apList.ToArray();
        }


        /// <summary>
        /// Change text option
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _chkAddText_CheckedChanged(object sender, EventArgs e)
        {
            // Update
            EnableChange();
        }

        /// <summary>
        /// Change from option
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _chkAddFrom_CheckedChanged(object sender, EventArgs e)
        {
            // Update
            this.EnableChange();
        }
    }
}
