/*
 * Builds a panel where the user picks a unit for each named data type. Each entry gets one row
 * with a label, a unit drop-down and a reset button, and the panel ends with a default-units
 * checkbox and three action buttons. Rows are linked through Tag: labels and drop-downs carry
 * their UnitHelper, and each reset button carries its drop-down, so the handlers find each other
 * without fields. Changing a selection toggles the matching reset button. Both validate buttons
 * write the selections to Settings through saveUnits before raising their events, while cancel
 * raises its event without saving.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Net.Miginfocom.Winforms;
using System.Drawing;
using com.zalrenex.Windows.Forms;
using com.zalrenex.units;
using com.zalrenex.binary;

namespace com.zalrenex.welrilio.view.Forms
{
    public class UnitChooserControl : MigLayout
    {
        /// <summary>
        /// Passed to the available-unit lookup and to the first settings write, so the same panel
        /// can edit either the configuration units or the ordinary ones.
        /// </summary>
        private bool _forConfig;
        /// <summary>
        /// The row constraint gives label, drop-down and reset button their columns. forConfig is
        /// stored before Initialize because Initialize reads it when listing available units.
        /// </summary>
        public UnitChooserControl(KeyValuePair<string, UnitHelper>[] units, bool forConfig)
            : base("hidemode 1, gap 0,ins 0, nocache", "[fill]5[min!]", "[min!]")
        {
            _forConfig=forConfig;
            Initialize(units);
        }
        #region Events
        /// <summary>
        /// Raised after saveUnits when the user validates without conversion, with this control as
        /// sender.
        /// </summary>
        public event EventHandler validate;
        public event EventHandler validateAndConvert;
        public event EventHandler cancel;
        #endregion
        protected void Initialize(KeyValuePair<string, UnitHelper>[] units)
        {
            bool autoSize;
            SuspendLayout();
            autoSize = true;
            AutoSize = autoSize;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Localizer.Localizer loc = new Localizer.Localizer();
            _units = new Unit[units.Length];
            // Counts only accepted entries, so skipped pairs leave no empty row: with three pairs
            // where the second lacks type info, rows 0 and 1 are used.
            int i = 0;
            foreach (KeyValuePair<string,UnitHelper> pair in units)
            {
                // An entry with no helper or no data type info gets no row at all.
                if (pair.Value!=null && pair.Value.getDataTypeInfo()!=null)
                {
                    DataTypeInfo info = pair.Value.getDataTypeInfo();
                    Label label = new Label();
                    label.Text = pair.Key;
                    label.Margin = new Padding(0, 9, 0, 0);
                    label.Padding = new Padding(0);
                    label.AutoSize = true;
                    label.Tag = pair.Value;
                    Unit[] availables=info.getAvailableUnits(_forConfig);
                    Add(label, "grow,push"+",cell 0 " + i);
                    LookupComboBox combo = new LookupComboBox();
                    combo.Name = "edit_"+i;
                    combo.AllowTypeAllSymbols = false;
                    combo.AutoSize = true;
                    combo.AutoSizeDropDown = true;
                    // The drop-down and its reset button are both placed in cell 2 of the same
                    // row.
                    this.Add(combo, "cell 2 " + i);
                    combo.Tag=pair.Value;
                    Button editUnit = new LittleButton();
                    editUnit.AutoSize = false;
                    editUnit.Margin = new Padding(0);
                    editUnit.MinimumSize = new Size(23, 22);
                    editUnit.MaximumSize=new Size(24,0); 
                    editUnit.TextImageRelation = TextImageRelation.ImageBeforeText;
                    editUnit.Image = com.zalrenex.welrilio.view.Properties.Resources.etk;
                    this.Add(editUnit, "cell 2 " + i);
                    // This link has to exist before the initial selection is set below, because
                    // combo_SelectedValueChanged locates the button through it.
                    editUnit.Tag = combo;
                    // Attached before the items and initial selection are set, so a change event
                    // raised by that selection already updates the reset button.
                    combo.SelectedValueChanged += combo_SelectedValueChanged;
                    editUnit.Click +=editUnit_Click;
                    combo.Items.AddRange(availables);
                    combo.SelectedItem = pair.Value.getUserUnit();
                    i++;
                }
            }
            _chkDefineAsDefault=new CheckBox();
            _chkDefineAsDefault.Text = "Set as default units for data visualisation";
            loc.SetResourceID(_chkDefineAsDefault, "UnitChooser_SetAsDefault");
            // Span and wrap put the checkbox on its own full-width row below the unit rows.
            Add(_chkDefineAsDefault,"newline,grow, push,span, wrap 0");
            _btnValidate = new Button();
            _btnValidate.Text = "Valider sans convertir";
            _btnValidate.TextImageRelation = TextImageRelation.ImageBeforeText;
            _btnValidate.Image = com.zalrenex.welrilio.view.Properties.Resources.dxp;
            loc.SetResourceID(_btnValidate, "UnitChooser_ValidateOnly");
            _btnValidate.Dock = DockStyle.Fill;
            _btnValidate.Click += _btnValidate_Click;
            _btnValidateAndConvert = new Button();
            _btnValidateAndConvert.Text = "Valider et convertir";
            _btnValidateAndConvert.TextImageRelation = TextImageRelation.ImageBeforeText;
            _btnValidateAndConvert.Image = com.zalrenex.welrilio.view.Properties.Resources.dyt;
            loc.SetResourceID(_btnValidateAndConvert, "UnitChooser_ValidateAndConvert");
            _btnValidateAndConvert.Dock = DockStyle.Fill;
            _btnValidateAndConvert.Click += _btnValidateAndConvert_Click;
            _btnCancel = new Button();
            _btnCancel.Text = "Annuler";
            _btnCancel.TextImageRelation = TextImageRelation.ImageBeforeText;
            _btnCancel.Image = com.zalrenex.welrilio.view.Properties.Resources.eni;
            _btnCancel.Dock = DockStyle.Fill;
            loc.SetResourceID(_btnCancel, "TableControl_Cancel");
            _btnCancel.Click += _btnCancel_Click;
            // Newline starts the action buttons on a fresh row after the checkbox, one button per
            // row.
            this.Add(_btnValidate, "newline,grow, push,span, wrap 0");
            this.Add(_btnValidateAndConvert, "grow, push,span, wrap 0");
            this.Add(_btnCancel, "grow, push,span, wrap 0");
            loc.ResourceManager = TranslationManager.Default;
            AutoScroll = true;
            ResumeLayout();
        }

        /// <summary>
        /// Puts the row's drop-down back on the data type's default unit, and does nothing if the
        /// default is already selected. Any resulting selection change goes through
        /// combo_SelectedValueChanged like a user choice.
        /// </summary>
        void editUnit_Click(object sender, EventArgs e)
        {
            Control b=sender as Control;
            if (b != null)
            {
                LookupComboBox cmb = ((Control)sender).Tag as LookupComboBox;
                if (cmb != null)
                {
                    if (cmb.Tag is UnitHelper)
                    {
                        if (cmb.SelectedItem != ((UnitHelper)cmb.Tag).getDataTypeInfo().DefaultUnit)
                            cmb.SelectedItem = ((UnitHelper)cmb.Tag).getDataTypeInfo().DefaultUnit;
                    }
                }
            }
        }

        /// <summary>
        /// Scans the parent's controls for the LittleButton whose Tag is this drop-down and stops
        /// at the first match. Nothing happens if the drop-down has no parent or no UnitHelper.
        /// </summary>
        void combo_SelectedValueChanged(object sender, EventArgs e)
        {
            LookupComboBox combo = sender as LookupComboBox;
            if (combo != null)
            {
                if (combo.Parent != null && combo.Tag is UnitHelper)
                {
                    DataTypeInfo info = ((UnitHelper)combo.Tag).getDataTypeInfo();
                    foreach (Control ctl in combo.Parent.Controls)
                    {
                        if (ctl.Tag == combo)
                        {
                            if (ctl is LittleButton)
                            {
                                // Enabled only while the selection differs from the default, e.g.
                                // selecting the default unit disables the reset button.
                                bool v=combo.SelectedItem!=info.DefaultUnit;
                                ctl.Enabled=v; 
                                return;
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Does not call saveUnits, so Settings keep their previous units.
        /// </summary>
        void _btnCancel_Click(object sender, EventArgs e)
        {
            if (cancel!=null)
                cancel(this, EventArgs.Empty);
        }

        /// <summary>
        /// Saving comes first, so listeners of validateAndConvert already find the new units in
        /// Settings.
        /// </summary>
        void _btnValidateAndConvert_Click(object sender, EventArgs e)
        {
            saveUnits();
            if (validateAndConvert != null)
            {
                validateAndConvert(this, EventArgs.Empty);
            }
        }
        void _btnValidate_Click(object sender, EventArgs e)
        {
            saveUnits();
            if (validate != null)
            {
                validate(this, EventArgs.Empty);
            }
        }
        public Unit[] getUnits()
        {
            return _units;
        }
        /// <summary>
        /// Walks the direct child controls and, for each drop-down with a UnitHelper and a selected
        /// Unit, writes that unit to Settings. Rows with no selection are left unchanged.
        /// </summary>
        public void saveUnits()
        {
            foreach (Control ctl in Controls)
            {
                if (ctl is LookupComboBox)
                {
                    if (ctl.Tag is UnitHelper)
                    {
                        LookupComboBox cmb = (LookupComboBox)ctl;
                        UnitHelper info = (UnitHelper)ctl.Tag;
                        Unit unit=cmb.SelectedItem as Unit; 
                        if(unit != null)
                        {
                            if (info != null)
                            {
                                // Keyed by the unit definition's string, in the scope chosen by
                                // _forConfig.
                                Settings.Instance.setDataTypeUnit(info.getUnitDefinition().ToString(), unit.ToString(),_forConfig);
                                if (_chkDefineAsDefault.Checked)
                                {
                                    try
                                    {
                                        // The default is stored under the data type name with "[]"
                                        // appended and always with false. Any exception here is
                                        // swallowed, so a row whose default cannot be written does
                                        // not stop later rows from being saved.
                                        Settings.Instance.setDataTypeUnit(info.getUnitDefinition().getDataTypeProbe().getDataType().ToString() + "[]", unit.ToString(), false);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        private Unit[] _units;
        private Button _btnValidate;
        private Button _btnValidateAndConvert;
        private Button _btnCancel;
        /// <summary>
        /// Read by saveUnits to decide whether each selection is also stored as the default.
        /// </summary>
        private CheckBox _chkDefineAsDefault;
    }
}
