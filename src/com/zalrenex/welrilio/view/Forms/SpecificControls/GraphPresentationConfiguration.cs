/*
 * Edits a DataProviderPresentation: its color, a graph type picked from a fixed set of type
 * configs, and a display unit for a data provider. Assigning Model fills the controls. Each user
 * change goes through UserControl_Validated, which writes the color and the active editor's model
 * back and raises Validated for the parent. The _updatingUi counter blocks that feedback: while it
 * is positive, fillUi and UserControl_Validated return at once. setDataProvider loads the unit
 * list, and SaveUnit writes a changed unit to Settings.
 */
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using ColorPicker;
using com.zalrenex.units;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms.SpecificControls
{
    public partial class GraphPresentationConfiguration : UserControl
    {
        /// <summary>
        /// This is a counter, not a flag, so nested guards balance. Each increment is paired with a
        /// decrement in a finally block.
        /// </summary>
        protected int _updatingUi = 0;
        protected DataProviderPresentation _model = null;
        protected UnitHelper _unitHelper = null;
        protected IOneDataProvider _dataProvider;
        /// <summary>
        /// Each entry that is also a Control serves as its own editor. The same instances are
        /// reused on every type switch, so an editor keeps its state between selections.
        /// </summary>
        protected IGraphConfigurationTypeConfig[] _availableConfigs = new IGraphConfigurationTypeConfig[]
            {
                new GraphPresentationLineConfig(),
                new GraphPresentationBarConfig(),
                new GraphPresentationStickConfig(),
                new GraphPresentationPointsConfig(),
            };
        private IGraphConfigurationTypeConfig _currentConfiguration = null;
        protected Unit _currentUnit = null;
        public GraphPresentationConfiguration()
        {
            InitializeComponent();

            // Binding DataSource below can raise SelectedIndexChanged. The guard stops that chain
            // in UserControl_Validated, so OnValidated is not raised during construction.
            _updatingUi++;
            try
            {
                List<TranslatedValue<IGraphConfigurationTypeConfig>> availableConfigsTrad = TranslatedValue<IGraphConfigurationTypeConfig>.getListWithtoString(_availableConfigs);
                _cmbPresentationType.DataSource = availableConfigsTrad;
                _cmbPresentationType.DisplayMember = "Translation";
                _cmbPresentationType.ValueMember = "Value";
                _lblColor.Text = TranslationManager.Default.t("VApplicationConfig_Colors_Color");
                _lblUnit.Text = TranslationManager.Default.t("GraphPresentationConfiguration_Label_Unit");
                _lblType.Text = TranslationManager.Default.t("GraphPresentationConfiguration_Label_Type");
                migLayout1.LayoutConstraints = "fillx";
            }
            finally
            {
                _updatingUi--;
            }
        }

        public void setDataProvider(IOneDataProvider odp)
        {
            if (InvokeRequired)
            {
                _updatingUi++;
                try
                {
                    // The counter is raised around the marshalled call as well, so it reads 2
                    // while the inner call does the work.
                    Invoke(new Act<IOneDataProvider>(setDataProvider), odp);
                }
                finally
                {
                    _updatingUi--;
                }
                return;
            }
            _updatingUi++;
            try
            {
                _dataProvider = odp;
                _unitHelper = UnitHelper.get(UnitHelper.getUnitString(odp), false);
                Unit[] availableUnits = _unitHelper.getDataTypeInfo().getAvailableUnits(false);
                // The unit label and list are enabled only when at least one unit exists. A null
                // or empty array leaves the list empty.
                _lblUnit.Enabled = _cmbUnit.Enabled = availableUnits != null && availableUnits.Length > 0;
                _cmbUnit.Items.Clear();
                if (_cmbUnit.Enabled)
                    _cmbUnit.Items.AddRange(availableUnits);
                // Selecting the user unit can fire _cmbUnit_SelectedIndexChanged, but the guard
                // keeps that from reaching the model. Right after this call, hasUnitChanged is
                // false.
                _currentUnit = _unitHelper.getUserUnit();
                _cmbUnit.SelectedItem = _currentUnit;
            }
            finally
            {
                _updatingUi--;
            }

        }

        public DataProviderPresentation Model
        {
            get { return _model; }
            set
            {
                // canConfigureModel returns true for every value, so the setter always stores it.
                // The refresh is skipped if a UI update is already in progress.
                if (!canConfigureModel(value))
                    return;
                _model = value;
                fillUi();
            }
        }

        public bool canConfigureModel(DataProviderPresentation model)
        {
            return true;
        }

        public DataProviderPresentation createModel()
        {
            return new DataProviderPresentation();
        }

        /// <summary>
        /// Copies the UI back into the model: the picked color and the active editor's model.
        /// </summary>
        protected void fillModel()
        {
            if (_model == null) return;
            _model.Color = _txtColor.SelectedItem;
            _model.GraphConfig = _currentConfiguration.Model;
        }
        protected void fillUi()
        {
            if (_updatingUi > 0) return;
            if (InvokeRequired)
            {
                Invoke(new Act(fillUi));
                return;
            }
            _updatingUi++;
            try
            {
                _txtColor.SelectedItem = _model.Color;
                // The first config whose canConfigureModel accepts the GraphConfig wins, so array
                // order settles overlaps. If none accepts it, the previous selection stays.
                foreach (IGraphConfigurationTypeConfig c in _availableConfigs)
                {
                    if (c.canConfigureModel(_model.GraphConfig))
                    {
                        _cmbPresentationType.SelectedValue = c;
                        break;
                    }
                }
                // Called directly because assigning an already selected value raises no event, and
                // the editor must still be rebuilt with this model's GraphConfig.
                _cmbPresentationType_SelectedIndexChanged(this, EventArgs.Empty);
            }
            finally
            {
                _updatingUi--;
            }
        }

        /// <summary>
        /// All change events end here. A disabled sender is ignored. During programmatic filling
        /// nothing is written back, so filling the UI does not echo into the model.
        /// </summary>
        void UserControl_Validated(object sender, EventArgs e)
        {
            Control sndr = sender as Control;
            if (sndr != null && !sndr.Enabled)
                return;
            if (_updatingUi > 0) return;
            fillModel();
            OnValidated(EventArgs.Empty);
        }


        public bool hasUnitChanged()
        {
            // Before setDataProvider, _unitHelper is null, so this returns false.
            return _unitHelper != null && _currentUnit != _unitHelper.getUserUnit();
        }

        public Unit SelectedUnit
        {
            get
            {
                return _currentUnit;
            }
        }

        /// <summary>
        /// When specific is true, the unit's abbreviation is stored under the first search name of
        /// the unit definition. Otherwise the unit is stored under the data type info. Returns true
        /// only when the unit changed and a definition exists.
        /// </summary>
        public bool SaveUnit(bool specific)
        {
            bool changed = hasUnitChanged();
            if (changed)
            {
                UnitHelper.UnitDefinition uld = _unitHelper.getUnitDefinition();
                if (uld != null)
                {
                    Unit selecteUnit = SelectedUnit;
                    if (specific)
                    {
                        string unitName = _unitHelper.getUnitDefinition().getUnitSearchNames()[0];
                        Settings.Instance.setDataTypeUnit(unitName, selecteUnit.Abbreviation, false);
                    }
                    else
                    {
                        Settings.Instance.setDataTypeUnit(_unitHelper.getDataTypeInfo(), selecteUnit, false);
                    }
                    return true;
                }
            }
            return false;
        }

        private void _cmbUnit_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The unit is taken first: hasUnitChanged and SelectedUnit, read by the Validated
            // listeners, then see the new selection.
            _currentUnit = (Unit)_cmbUnit.SelectedItem;
            UserControl_Validated(sender, e);
        }

        private void _cmbPresentationType_SelectedIndexChanged(object sender, EventArgs e)
        {
            _pnlGraphRepresentationType.SuspendLayout();
            try
            {
                foreach (Control c in _pnlGraphRepresentationType.Controls)
                    c.Validated -= _subControl_Validated;
                _pnlGraphRepresentationType.Controls.Clear();
                IGraphConfigurationTypeConfig sel = _cmbPresentationType.SelectedValue as IGraphConfigurationTypeConfig;
                Control editor = sel as Control;
                // With an empty selection or a config that is not a Control, the panel stays empty
                // and _currentConfiguration is cleared.
                if (sel == null || editor == null)
                {
                    _currentConfiguration = null;
                    UserControl_Validated(sender, e);
                    return;
                }

                Label lbl = new Label();
                lbl.Text = sel + " Configuration";
                lbl.Font = new Font(lbl.Font.FontFamily, lbl.Font.Size * 1.2f);
                lbl.BackColor = Color.AliceBlue;
                lbl.Dock = DockStyle.Top;
                lbl.BorderStyle = BorderStyle.FixedSingle;
                editor.Dock = DockStyle.Fill;
                editor.Validated -= _subControl_Validated;
                editor.Validated += _subControl_Validated;
                _pnlGraphRepresentationType.Controls.Add(editor);
                editor.AutoSize = true;
                ((UserControl)editor).AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
                _currentConfiguration = sel;
                // The model's existing GraphConfig is pushed into the editor first, then read
                // back. If a line config is in the model and Bar is picked, the bar editor
                // receives it and the model then holds whatever the bar editor's Model returns.
                if (_model != null && _model.GraphConfig != null)
                    _currentConfiguration.Model = _model.GraphConfig;

                if (_model != null)
                    _model.GraphConfig = _currentConfiguration.Model;
            }
            finally
            {
                _pnlGraphRepresentationType.ResumeLayout();
            }
            // This runs after the finally block, so layout has resumed before the listeners react.
            UserControl_Validated(sender, e);
        }
        /// <summary>
        /// Edits made inside the graph-type editor go through the same path as the color and unit
        /// controls.
        /// </summary>
        void _subControl_Validated(object sender, EventArgs e)
        {
            UserControl_Validated(sender, e);
        }

        private void _txtColor_SelectedItemChanged(object sender, EventArgs e)
        {
            UserControl_Validated(sender, e);
        }
    }
}
