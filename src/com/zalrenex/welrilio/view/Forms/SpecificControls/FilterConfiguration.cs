/*
 * A WinForms control that edits a UserFilter: the user picks a reference device, the base data (a
 * raw datatype or another filter of that device), a filter type and a name. The control for the
 * chosen type is placed in row 5 of the MigLayout grid. Callers start with newFilter or
 * modifyFilter, which set the device, fill the device list and then call fillFromFilter to load
 * the filter into the controls. Every control's change event ends in controlChanged, which writes
 * the UI state back into _filter and raises Validated. The counters _updatingUi and
 * _updatingAutoName stop that write-back and the name update from running while the code itself is
 * changing controls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using com.zalrenex.Windows.Forms;
using System.Drawing;
using Net.Miginfocom.Layout;
using com.zalrenex.welrilio.model.savedfiles;
namespace com.zalrenex.welrilio.view.Forms.SpecificControls {
    /// <summary>
    /// Abstracte hierarchie voor het configureren van een filter
    /// </summary>
    public class FilterConfiguration : UserControl
    {
        /// <summary>
        /// Nesting depth of UI loads. While it is above zero, controlChanged returns at once, so
        /// values that are only partly loaded are not written back into _filter. It is raised in
        /// fillFromFilter and updateReferenceDevices and lowered again in their finally blocks.
        /// </summary>
        protected int _updatingUi = 0;
        /// <summary>
        /// Set by newFilter and cleared by modifyFilter. In updateDataFromReferenceDevice a new
        /// filter may take any of the device's filters as its base, while an existing filter only
        /// gets those that isAllowedBaseForDevice accepts.
        /// </summary>
        protected bool _isNew;
        #region Instanties

        /// <summary>
        /// The filter being edited, as the same instance the caller passed in. It is replaced by
        /// newFilter, modifyFilter or the Filter setter, and controlChanged writes into it.
        /// </summary>
        protected com.zalrenex.welrilio.model.savedfiles.UserFilter _filter;
        /// <summary>
        /// Device whose datatypes and filters fill the base data list. If it is set before
        /// initReferenceDeviceList runs, the device chooser is hidden.
        /// </summary>
        protected com.zalrenex.welrilio.model.savedfiles.ISavedInfos _referenceDevice;
        /// <summary>
        /// One instance of each configuration control, created once in the constructor. Order
        /// matters: newFilter takes its definition from index 0, and fillFromFilter picks the first
        /// entry whose canConfigureFilter accepts the definition.
        /// </summary>
        public IFilterConfigurationControl[] availableFilters;
        /// <summary>
        /// Translated wrappers around availableFilters. updateAvailableFilters narrows this list to
        /// the types that are valid for the current base data.
        /// </summary>
        public List<TranslatedValue<IFilterConfigurationControl>> _allFilters;
        /// <summary>
        /// Stops updateAutoName from running inside itself. Setting _txtName.Text raises
        /// TextChanged, which leads through controlChanged back into updateAutoName.
        /// </summary>
        protected int _updatingAutoName = 0;
        /// <summary>
        /// The configuration control now hosted in the layout, or null. It supplies the automatic
        /// name and receives the base provider.
        /// </summary>
        private IFilterConfigurationControl _currentFilterConfiguration;
        private System.ComponentModel.IContainer components;
        private LookupComboBox _cmbFilterType;
        private LookupComboBox _cbOriginalData;
        private Label _lblBaseData;
        private SelectAllTextBox _txtName;
        private CheckBoxToggle _chkAutoName;
        private Label _lblName;
        private Label _lblFilterType;
        private LookupComboBox _lstReferenceDevices;
        private Label _lblReferenceDevice;
        private Net.Miginfocom.Winforms.MigLayout migLayout1;
        private Label _lblFilterTitle;
        /// <summary>
        /// When false, showFilter only writes the UI back into the filter and adds nothing to a
        /// graph.
        /// </summary>
        protected bool _reallyShowOnGraph = true;
        /// <summary>
        /// These three flags are applied to the controls' Enabled state by updateUi.
        /// </summary>
        protected bool _canChangeFilterType = true;
        protected bool _canChangeDataType = true;
        protected bool _canChangeDevice = true;
        #endregion

        #region contstructors

        public FilterConfiguration()
        {
            InitializeComponent();

            this.availableFilters = new IFilterConfigurationControl[] {
                new CalcVolumeFilterConfiguration()
                     ,new AggregationFilterConfiguration()
                     ,new TimeOffsetFilterConfiguration()
                     ,new CalcFilterConfiguration()
                     ,new DriftFilterConfiguration()
                };

            CreateControl(); // Otherwise a part of the subcontrols may not yet have their handle. Making access to them trigger that code
            // The configuration controls are not children of this control until
            // selectedTypeChanged adds one, so the CreateControl call above does not reach them.
            foreach (IFilterConfigurationControl l in this.availableFilters)
            {
                ((Control)l).CreateControl();
            }

            // fix wrong minimumsize in designer
            _chkAutoName.MinimumSize = _chkAutoName.GetPreferredSize(Size.Empty);

            // set all available filters into the type combobox
            _allFilters = TranslatedValue<IFilterConfigurationControl>.getListWithtoString(this.availableFilters);
            // Because ValueMember is "Value", SelectedValue returns the configuration control
            // instance itself, while the list shows its translation.
            _cmbFilterType.DataSource = _allFilters;
            _cmbFilterType.DisplayMember = "Translation";
            _cmbFilterType.ValueMember = "Value";

            // Titles
            Text = TranslationManager.Default.t("FilterConfiguration_Title_Creation"); //"Filtre configuration";
            _lblName.Text = TranslationManager.Default.t("Base_Name"); //"Nom";
            _chkAutoName.OnText = TranslationManager.Default.t("Base_CheckAutomatic");// "Auto";
            _chkAutoName.OffText = TranslationManager.Default.t("Base_CheckCustom");//"Perso";
            _lblBaseData.Text = TranslationManager.Default.t("FilterConfiguration_Label_BaseData"); //"Base Data";
            _lblReferenceDevice.Text = TranslationManager.Default.t("FilterConfiguration_Label_BaseDevice"); //"Base Device";
            _lblFilterType.Text = TranslationManager.Default.t("FilterConfiguration_Label_FilterType"); //"Type de filtre";
            _lblFilterTitle.Text = TranslationManager.Default.t("FilterConfiguration_Label_FilterConfigurationTitle"); //"Param. du filtre";
            _lblFilterTitle.Visible = false;

            // Initialize
            migLayout1.AutoSizeMode = AutoSizeMode.GrowAndShrink; // Needed for winforms <= net 4.0
            // A height of 0 in MaximumSize means no height limit, so only the width is capped, at
            // 250 pixels.
            _lstReferenceDevices.MaximumSize = new Size(250, 0);
        }

        #endregion

        #region public methods
        /**
         * update the Available Filters Combobox
         */
        public void updateAvailableFilters()
        {
            // Limits the type list to types whose definition accepts the current base data type,
            // and keeps the previous choice if it is still valid. foundInNew records whether that
            // choice survived the filtering.
            bool foundInNew = false; // if set to true the current value shold be found in the new values
            IFilterConfigurationControl filterTypeSave = _cmbFilterType.SelectedValue as IFilterConfigurationControl;
            List<TranslatedValue<IFilterConfigurationControl>> selectionData = new List<TranslatedValue<IFilterConfigurationControl>>();

            //foreach only filters that can use the baseData
            IDataTypeProbe dataTypeProbe = _filter?.getBaseDataTypeProbe(ReferenceDevice);
            // With no probe, either because there is no filter or because its base gives none,
            // there is no restriction and every type is offered.
            if (dataTypeProbe != null)
            {
                IDataTypeProbe dataTypeProbe2 = _filter.getBaseDataTypeProbe(ReferenceDevice);                
                for (int i = 0; i < _allFilters.Count; i++)
                {
                    IFilterDefinition filter = _allFilters[i].Value.Filter;
                    // A configuration control that has no definition yet gets one from
                    // createFilter, used here for the validity test.
                    if (filter == null)
                    {
                        filter = _allFilters[i].Value.createFilter();
                    }
                  
                    if (filter.isBaseDataTypeValid(dataTypeProbe2))
                    {
                        selectionData.Add(_allFilters[i]);
                        if (_allFilters[i].Value == filterTypeSave)
                        {
                            foundInNew = true;
                        }
                        Trace.TraceWarning("Valid Datatype : filter=" + filter + " / dtp=" + dataTypeProbe2+ (dataTypeProbe2 != null ? "(" + dataTypeProbe2.getDataType().ToString() + ")" : "(null)") + " / Flow=" + DataTypeProbe.fromDataType(DataTypes.Flow).getDataType().ToString());
                    }
                    else
                    {
                        Trace.TraceWarning("Not valid Datatype : filter=" + filter + " / dtp=" + dataTypeProbe2 + (dataTypeProbe2 != null ? "(" + dataTypeProbe2.getDataType().ToString() + ")" : "(null)") + " / Flow=" + DataTypeProbe.fromDataType(DataTypes.Flow).getDataType().ToString());
                    }
                }
            }
            else
            {
                // The combo is bound to the _allFilters list instance itself, not to a copy.
                selectionData = _allFilters;
            }

            _cmbFilterType.DataSource = selectionData;
            _cmbFilterType.DisplayMember = "Translation";
            _cmbFilterType.ValueMember = "Value";

            try
            {
                // Example: if Aggregation was selected and is still valid, it is reselected. If it
                // was dropped and other types remain, the first remaining one is selected. If none
                // remain, the combo is unbound and selectedTypeChanged is called by hand; it sees
                // a null value and removes the hosted configuration control.
                if (filterTypeSave != null && foundInNew)
                {
                    _cmbFilterType.SelectedValue = filterTypeSave;
                }
                else if(selectionData.Count>0)
                {
                    _cmbFilterType.SelectedValue = selectionData[0].Value;
                }
                else
                {
                    _cmbFilterType.DataSource = null;
                    _cmbFilterType.Text = "";
                    this.selectedTypeChanged(this, EventArgs.Empty);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// SubControls have a vertical to much place
        /// </summary>
        public bool SubScroll
        {
            get
            {
                return this.migLayout1.AutoScroll;
            }
            set
            {
                this.migLayout1.AutoScroll = value;
            }
        }

        /// <summary>
        /// Passes through to the inner MigLayout panel that holds every control of this view.
        /// </summary>
        public bool SubAutoSize
        {
            get { return this.migLayout1.AutoSize; }
            set
            {
                this.migLayout1.AutoSize = value;
            }
        }

        /// <summary>
        /// Read only by showFilter.
        /// </summary>
        public bool ReallyShowOnGraph
        {
            get { return _reallyShowOnGraph; }
            set { _reallyShowOnGraph = value; }
        }

        /// <summary>
        /// Start configuring a new filter for the specified device/datatype
        /// </summary>
        /// <param name="referenceDevice"></param>
        /// <param name="baseData"></param>
        public void newFilter(string referenceDevice, string baseData)
        {
            // The device is given by name here. initReferenceDeviceList looks it up among the
            // saved devices by exact or partial match.
            this.newFilter(null, null, referenceDevice, baseData);
        }
        /// <summary>
        /// The device and the base measure are given as objects, so no name lookup takes place.
        /// </summary>
        public void newFilter(ISavedInfos referenceDevice, BaseDataFileInfo baseMeasure)
        {
            this.newFilter(referenceDevice, baseMeasure, null, null);
        }
        /// <summary>
        /// Order matters. _referenceDevice must be set before initReferenceDeviceList, which either
        /// hides the chooser or fills it and may resolve givenName into a device. Only then is the
        /// fresh UserFilter built and loaded into the controls.
        /// </summary>
        protected void newFilter(ISavedInfos referenceDevice, BaseDataFileInfo baseMeasure, string givenName, string baseData)
        {
            this._isNew = true;
            Text = TranslationManager.Default.t("FilterConfiguration_Title_Creation"); //"Filtre: Creation";
            _referenceDevice = referenceDevice;
            initReferenceDeviceList(givenName);

            _filter = new UserFilter();
            if (baseMeasure != null)
            {
                // A filter used as a base is referenced by its Id, and raw measurements by their
                // datatype string.
                _filter.BaseData = baseMeasure is UserFilterFileInfo ? ((UserFilterFileInfo)baseMeasure).getFilter().Id : baseMeasure.getDatatypesAsString();
            }
            else if (baseData != null)
            {
                _filter.BaseData = baseData;
            }
            // Index 0 is the CalcVolumeFilterConfiguration created in the constructor.
            _filter.Definition = this.availableFilters[0].createFilter();

            this.fillFromFilter();
        }
        protected void fillFromFilter()
        {
            // While the controls are loaded, the raised counter makes controlChanged do nothing.
            // Without it, setting the name box would overwrite the filter with values that are
            // only partly loaded.
            _updatingUi++;
            try
            {
                this._chkAutoName.Checked = this._filter.IsAutoName;
                this._txtName.Text = this._filter.Name;
                
                // If no control accepts the definition, the type combo keeps its current
                // selection.
                for (int i = 0; i < this.availableFilters.Length; i++)
                {
                    if (this.availableFilters[i].canConfigureFilter(this._filter.Definition))
                    {
                        this._cmbFilterType.SelectedValue = this.availableFilters[i];
                        break;
                    }
                }
                
                // Called directly so that the configuration control is placed and bound to
                // _filter.Definition even when the combo selection did not change.
                this.selectedTypeChanged(null, EventArgs.Empty);

                // Order: the base data list comes from the device first, then the name is derived,
                // then the types are limited by the chosen base data.
                this.updateDataFromReferenceDevice();
                this.updateAutoName();
                this.updateAvailableFilters();
            }
            finally
            {
                // Lowered in finally, so an exception during loading does not leave controlChanged
                // switched off.
                _updatingUi--;
            }
        }
        public void modifyFilter(string referenceDevice, com.zalrenex.welrilio.model.savedfiles.UserFilter userFilter)
        {
            this.modifyFilter(null, userFilter, referenceDevice);
        }
        public void modifyFilter(ISavedInfos referenceDevice, com.zalrenex.welrilio.model.savedfiles.UserFilter userFilter)
        {
            this.modifyFilter(referenceDevice, userFilter, null);
        }
        /// <summary>
        /// Same order as in newFilter, but the caller's filter is edited in place rather than a new
        /// one being created.
        /// </summary>
        protected void modifyFilter(ISavedInfos referenceDevice, com.zalrenex.welrilio.model.savedfiles.UserFilter userFilter, string givenName)
        {
            this._isNew = false;
            Text = TranslationManager.Default.t("FilterConfiguration_Title_Update"); //"Filtre: Update";
            _referenceDevice = referenceDevice;
            initReferenceDeviceList(givenName);

            this._filter = userFilter;
            this.fillFromFilter();
        }
        /// <summary>
        /// Initialise the list of referencedevices with all available devices
        /// </summary>
        /// <param name="givenDeviceName">optional device to take (better for static initialisation)</param>
        public void initReferenceDeviceList(string givenDeviceName)
        {
            // With a fixed device, the chooser and its label are hidden. The list gets a single
            // pair, which BindingSource wraps into a one-item list, so updateReferenceDevices
            // selects that device.
            if (this._referenceDevice != null)
            {
                this._lstReferenceDevices.Enabled = false;
                this._lstReferenceDevices.Visible = false;
                this._lblReferenceDevice.Visible = false;

                this.updateReferenceDevices(new KeyValuePair<string, ISavedInfos>(SavedListHelper.getDeviceUserName(this._referenceDevice), this._referenceDevice), givenDeviceName);
                return;
            }
            this._lstReferenceDevices.Enabled = true;
            this._lstReferenceDevices.Visible = true;
            this._lblReferenceDevice.Visible = true;
            
            this.updateReferenceDevices(SavedListHelper.retrieveSavedDevices(null, null, null, true, null, null, false), givenDeviceName);
        }
        /// <summary>
        /// Updates the list of _lstreferencedevices
        /// </summary>
        /// <param name="dic"></param>
        public void updateReferenceDevices(object dic, string givenDeviceName)
        {
            // Raised so that rebinding the combo and changing its selection do not write a
            // half-updated state into the filter.
            _updatingUi++;
            try
            {
                BindingSource bs = new BindingSource();
                bs.DataSource = dic;
                _lstReferenceDevices.DataSource = bs;
                _lstReferenceDevices.DisplayMember = "Key";
                _lstReferenceDevices.ValueMember = "Value";

                // Name matching: an exact key match wins and ends the loop. Otherwise the last key
                // that contains the name, ignoring case, is kept. Example: for "pump" with keys
                // "Pump A" and "Main pump", neither matches exactly, so "Main pump" is used. This
                // only applies if no device was set before.
                if (givenDeviceName != null)
                {
                    ISavedInfos similar = null;
                    foreach (KeyValuePair<string, ISavedInfos> kp in bs)
                    {
                        if (givenDeviceName.Equals(kp.Key))
                        {
                            _referenceDevice = kp.Value;
                            break;
                        }
                        if (kp.Key.IndexOf(givenDeviceName, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            similar = kp.Value;
                        }
                    }
                    if (_referenceDevice == null)
                    {
                        _referenceDevice = similar;
                    }
                }
                // If nothing was given or matched, the first device in the list is used.
                if (_referenceDevice == null && bs.Count > 0 && bs[0] is KeyValuePair<string, ISavedInfos>)
                {
                    _referenceDevice = ((KeyValuePair<string, ISavedInfos>)bs[0]).Value;
                }
                if (_referenceDevice != null)
                {
                    try
                    {
                        _lstReferenceDevices.SelectedValue = _referenceDevice;
                    }
                    catch (Exception)
                    { }
                }
                // Switching AutoSize off and on makes the combo measure itself again for the new
                // items.
                _lstReferenceDevices.AutoSize = false; // In some cases after a refresh the values are changes
                _lstReferenceDevices.AutoSize = true;
            }
            finally
            {
                _updatingUi--;
            }
        }
        /// <summary>
        /// CanChangeFilter
        /// </summary>
        public bool CanChangeFilter
        {
            get { return _canChangeFilterType; }
            set { _canChangeFilterType = value; updateUi(); }
        }
        /// <summary>
        /// CanChangeDataType
        /// </summary>
        public bool CanChangeDataType
        {
            get { return _canChangeDataType; }
            set { _canChangeDataType = value; updateUi(); }
        }
        /// <summary>
        /// CanChangeDevice
        /// </summary>
        public bool CanChangeDevice
        {
            get { return _canChangeDevice; }
            set { _canChangeDevice = value; updateUi(); }
        }
        /// <summary>
        /// Updates the UI
        /// </summary>
        public void updateUi()
        {
            _cbOriginalData.Enabled = _canChangeDataType;
            _cmbFilterType.Enabled = _canChangeFilterType;
            _lstReferenceDevices.Enabled = _canChangeDevice;
            _lstReferenceDevices.DropDownStyle = _canChangeDevice ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList; // The control has difficulties when the value is null and allowed to set values using keys
        }

        public UserFilter Filter
        {
            set
            {
                this._filter = value;
                // Only refreshes the base data list and its selection. The name and type controls
                // keep their current values, because fillFromFilter is not called.
                this.updateDataFromReferenceDevice();
            }
            get
            {
                return _filter;
            }
        }
        public ISavedInfos ReferenceDevice
        {
            get { return this._referenceDevice; }
            set
            {
                this._referenceDevice = value;
                this.updateDataFromReferenceDevice();
            }
        }
        public void updateDataFromReferenceDevice()
        {
            // Without a device the base data list keeps its previous items and only the selection
            // is applied again. Raw datatypes are keyed by their probe string, and filters by Id,
            // the same key newFilter stores when a filter is the base.
            if (this._referenceDevice != null)
            {
                // Update datatypes:
                List<TranslatedValue<string>> selectionData = new List<TranslatedValue<string>>();
                foreach (DataFileDataTypeInfo dftyp in this._referenceDevice.getDataTypes(true))
                {
                    selectionData.Add(new TranslatedValue<string>(dftyp.getDataTypeProbe().ToString()) { Translation = dftyp.getDataTypeProbe().toUserString() });
                }
                foreach (UserFilterFileInfo userFilter in this._referenceDevice.getFilters())
                {
                    if (_isNew || _filter == null || _filter.isAllowedBaseForDevice(this._referenceDevice, userFilter))
                    {
                        if (userFilter.getFilter() != null)
                        {
                            selectionData.Add(new TranslatedValue<string>(userFilter.getFilter().Id) { Translation = userFilter.getFilter().Name });
                        }
                    }
                }

                this._cbOriginalData.DataSource = selectionData;
                this._cbOriginalData.DisplayMember = "Translation";
                this._cbOriginalData.ValueMember = "Value";
            }
            try
            {
                // Take the baseDataValue:
                if(_filter != null)
                {
                    this._cbOriginalData.SelectedValue = _filter.BaseData;
                }
                // When none is selected --> try to select the first
                if (this._cbOriginalData.SelectedValue == null && this._cbOriginalData.Items.Count > 0)
                {
                    this._cbOriginalData.SelectedItem = this._cbOriginalData.Items[0];
                }
            }
            catch
            {

            }
            this.controlChanged();
        }

        #endregion

        #region protected methods
        /// <summary>
        /// Propagates changes of the ui
        /// </summary>
        protected void controlChanged()
        {
            if (_updatingUi > 0)
            {
                return; // No use for updating, also because we need to change a value to finilize the update
            }
            // The name is updated first so that the name box text copied into the filter below is
            // already current.
            updateAutoName();
            if (this._filter != null)
            {
                // The "as string" cast gives null when nothing is selected, which clears BaseData.
                this._filter.BaseData = this._cbOriginalData.SelectedValue as string;
                if (this._currentFilterConfiguration != null)
                {
                    // The base provider is rebuilt on every change, because the base data or the
                    // device may have changed.
                    this._currentFilterConfiguration.setBaseProvider(this._filter.getBaseProvider(this.ReferenceDevice));
                }
                this._filter.IsAutoName = this._chkAutoName.Checked;
                this._filter.Name = this._txtName.Text;
                // Lets a host react to each edit. The hosted configuration control's own Validated
                // event leads back here through configurationControlChanged.
                this.OnValidated(EventArgs.Empty); // fire validated even
            }
        }
        /// <summary>
        /// Updates the Autogenerated name (if needed)
        /// </summary>
        public void updateAutoName()
        {
            if (_updatingAutoName > 0)
            {
                return;
            }
            try
            {
                _updatingAutoName++;
                // Only in automatic mode; a custom name is never touched.
                if (this._chkAutoName.Checked == true)
                {
                    // Only update name if there is new stuff happeing:
                    if (this._currentFilterConfiguration != null)
                    {
                        // The default name is built from the display text of the base data combo,
                        // such as a translated datatype or the base filter's name.
                        string filterName = this._currentFilterConfiguration.getDefaultName(this._cbOriginalData.Text);
                        // Comparing first avoids a TextChanged round trip when the name is
                        // unchanged.
                        if (this._txtName.Text != filterName)
                        {
                            this._txtName.Text = filterName;
                        }
                    }
                    else
                    {
                        this._txtName.Text = string.Empty;
                    }
                }
            }
            finally
            {
                _updatingAutoName--;
            }
        }
        /// <summary>
        /// Shows the filter
        /// </summary>
        public void showFilter()
        {
            // Writes the UI into the filter first, so the graph shows the current settings.
            controlChanged();
            if (_reallyShowOnGraph)
            {
                IDataFilterProvider dataProvider = this._filter.getProvider(this._referenceDevice);
                if (dataProvider != null)
                {
                    // The graph is chosen by the device serial, and the filter's provider is added
                    // to it before the graph is shown.
                    VGraphWindow extraRed = ViewServices.getInstance().GetGraph(null, this._referenceDevice.getDeviceSn());
                    Console.WriteLine("AddP5");
                    extraRed.getController().AddProviders(dataProvider);
                    ViewServices.getInstance().GetApplication().ShowView(extraRed.getController().GetConfiguredGraph());
                }
            }
        }
        /// <summary>
        /// Filter should be saved
        /// </summary>
        public void saveFilter()
        {
            controlChanged();
            // If the device has no serial of its own, the serial of its first child is used.
            string deviceSn = this._referenceDevice.getDeviceSn();
            if(deviceSn == null && this._referenceDevice.getChildren().Count>0)
            {
                deviceSn = this._referenceDevice.getChildren()[0].getDeviceSn();
            }
            SavedFilesManager.DEFAULT.saveFilter(this._filter, deviceSn);
        }
        /// <summary>
        /// event on change of the filter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void selectedTypeChanged(object sender, EventArgs e)
        {
            // Because ValueMember is "Value", SelectedValue is the configuration control instance,
            // or null when the combo is unbound.
            IFilterConfigurationControl fcc = this._cmbFilterType.SelectedValue as IFilterConfigurationControl;
            Control cfcc = fcc as Control;

            // Keep the configuration control when it is already in the layout:
            if (cfcc != null && this.migLayout1.Controls.Contains(cfcc))
            {
                this._currentFilterConfiguration = fcc;
                return;
            }

            // remove all controls placed below the 5th row:
            this.migLayout1.SuspendLayout();
            try
            {
                if (this._currentFilterConfiguration is Control)
                {
                    this.migLayout1.Controls.Remove(this._currentFilterConfiguration as Control); // this will prevent exception when a conrol is added twice or more to the layout
                }
                // The fixed controls occupy cell rows 0 to 4. Any control whose position entry at
                // index 1 is above 4 is a leftover configuration control and is removed.
                Dictionary<object, int[]> gridPositions = Grid.GetGridPositions(this.migLayout1);
                foreach (KeyValuePair<object, int[]> kp in gridPositions)
                {
                    
                    if (kp.Value != null && kp.Key is Control && kp.Value.Length > 1 && kp.Value[1] > 4)
                    {
                        this.migLayout1.Controls.Remove((Control)kp.Key);
                    }
                }

                if (fcc != null && cfcc != null)
                {
                    cfcc.Margin = new Padding(10, 0, 10, 5);
                    ((UserControl)cfcc).BorderStyle = BorderStyle.FixedSingle;
                    // Detaching before attaching keeps a single handler, however often the same
                    // control is added again.
                    cfcc.Validated -= configurationControlChanged;
                    cfcc.Validated += configurationControlChanged;
                    this.migLayout1.add(cfcc, "cell 0 5, span, growx,growy");
                    ((UserControl)cfcc).AutoSize = true;
                    ((UserControl)cfcc).AutoSizeMode = AutoSizeMode.GrowAndShrink;
                    this._currentFilterConfiguration = fcc;
                    if(this._filter != null && this._filter.Definition != null)
                    {
                        // An existing definition is pushed into the control and then read back
                        // into the filter, so both refer to the same definition. If the filter has
                        // no definition yet, it takes the control's own. _filter must already be
                        // set by this point.
                        _currentFilterConfiguration.Filter = this._filter.Definition;                           
                    }
                    _filter.Definition = this._currentFilterConfiguration.Filter;
                    this._currentFilterConfiguration.setBaseProvider(this._filter.getBaseProvider(this.ReferenceDevice));
                }
                else
                {
                    this._currentFilterConfiguration = null;
                }
            }
            finally
            {
                this.migLayout1.ResumeLayout();
            }
            // Does nothing while fillFromFilter is running, because the counter is raised.
            this.controlChanged();
        }
        private void autoNameChanged(object sender, EventArgs e)
        {
            // The name box can only be edited in custom mode.
            this._txtName.Enabled = !_chkAutoName.Checked;
            this.controlChanged();
        }
        private void configurationControlChanged(object sender, EventArgs e)
        {
            this.controlChanged();
        }
        private void txtName_TextChanged(object sender, EventArgs e)
        {
            // Replaces '~', ':' and '/' with spaces, so "a/b:c" becomes "a b c". Setting Text
            // raises this handler again, and that second run passes the check and calls
            // controlChanged, so the return prevents a double update.
            string newVal = this._txtName.Text.Replace('~', ' ').Replace(':', ' ').Replace('/', ' ');
            if (newVal != this._txtName.Text)
            {
                this._txtName.Text = newVal;
                return;
            }
            this.controlChanged();
        }
        private void cbOrgData_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The new base data is written into the filter first, so the type list below is
            // filtered against it.
            this.controlChanged();
            this.updateAvailableFilters();
        }
        private void lstReferenceDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo is disabled when the device is fixed or CanChangeDevice is false, so
            // selection changes made then are ignored.
            if (this._lstReferenceDevices.Enabled)
            {
                ISavedInfos newReferenceDevice = this._lstReferenceDevices.SelectedValue as ISavedInfos;
                if (newReferenceDevice != null)
                {
                    this._referenceDevice = newReferenceDevice;
                    this.updateDataFromReferenceDevice();
                }
                this.controlChanged();
                this.updateAvailableFilters();
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Grid rows: 0 holds the name, 1 the device, 2 the base data, 3 the filter type and 4 the
        /// title. Row 5 is left for the configuration control.
        /// </summary>
        private void InitializeComponent()
        {
            this._lstReferenceDevices = new LookupComboBox();
            this._cmbFilterType = new LookupComboBox();
            this._cbOriginalData = new LookupComboBox();
            this._lblBaseData = new Label();
            this._txtName = new SelectAllTextBox();
            this._chkAutoName = new CheckBoxToggle();
            this._lblName = new Label();
            this._lblFilterType = new Label();
            this._lblReferenceDevice = new Label();
            this.migLayout1 = new Net.Miginfocom.Winforms.MigLayout();
            this._lblFilterTitle = new Label();
            this.migLayout1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _lstReferenceDevices
            // 
            this._lstReferenceDevices.AllowTypeAllSymbols = false;
            this._lstReferenceDevices.AutoSizeDropDown = true;
            this._lstReferenceDevices.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this._lstReferenceDevices.ChangedBackColor = Color.FromArgb(255, 224, 192);
            this.migLayout1.SetControlConstraints(this._lstReferenceDevices, "cell 1 1, span");
            this._lstReferenceDevices.DropDownWidth = 56;
            this._lstReferenceDevices.Enabled = false;
            this._lstReferenceDevices.FocusBackColor = Color.FromArgb(230, 230, 255);
            this._lstReferenceDevices.FormattingEnabled = true;
            this._lstReferenceDevices.ImageList = null;
            this._lstReferenceDevices.Location = new Point(96, 29);
            this._lstReferenceDevices.MinimumSize = new Size(73, 0);
            this._lstReferenceDevices.Name = "_lstReferenceDevices";
            this._lstReferenceDevices.Size = new Size(100, 21);
            this._lstReferenceDevices.TabIndex = 10;
            this._lstReferenceDevices.WriteValueOnItemChanged = true;
            this._lstReferenceDevices.SelectedIndexChanged += new EventHandler(this.lstReferenceDevices_SelectedIndexChanged);
            // 
            // _cmbFilterType
            // 
            this._cmbFilterType.AllowTypeAllSymbols = false;
            this._cmbFilterType.AutoSizeDropDown = true;
            this._cmbFilterType.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this._cmbFilterType.ChangedBackColor = Color.FromArgb(255, 224, 192);
            this.migLayout1.SetControlConstraints(this._cmbFilterType, "cell 1 3, span");
            this._cmbFilterType.DropDownWidth = 56;
            this._cmbFilterType.FocusBackColor = Color.FromArgb(230, 230, 255);
            this._cmbFilterType.ImageList = null;
            this._cmbFilterType.Location = new Point(96, 83);
            this._cmbFilterType.MinimumSize = new Size(73, 0);
            this._cmbFilterType.Name = "_cmbFilterType";
            this._cmbFilterType.Size = new Size(100, 21);
            this._cmbFilterType.TabIndex = 9;
            this._cmbFilterType.WriteValueOnItemChanged = true;
            this._cmbFilterType.SelectedIndexChanged += new EventHandler(this.selectedTypeChanged);
            // 
            // _cbOriginalData
            // 
            this._cbOriginalData.AllowTypeAllSymbols = false;
            this._cbOriginalData.AutoSizeDropDown = true;
            this._cbOriginalData.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this._cbOriginalData.ChangedBackColor = Color.FromArgb(255, 224, 192);
            this.migLayout1.SetControlConstraints(this._cbOriginalData, "cell 1 2, span");
            this._cbOriginalData.DropDownWidth = 56;
            this._cbOriginalData.FocusBackColor = Color.FromArgb(230, 230, 255);
            this._cbOriginalData.FormattingEnabled = true;
            this._cbOriginalData.ImageList = null;
            this._cbOriginalData.Location = new Point(96, 56);
            this._cbOriginalData.MinimumSize = new Size(73, 0);
            this._cbOriginalData.Name = "_cbOriginalData";
            this._cbOriginalData.Size = new Size(100, 21);
            this._cbOriginalData.TabIndex = 8;
            this._cbOriginalData.WriteValueOnItemChanged = true;
            this._cbOriginalData.SelectedIndexChanged += new EventHandler(this.cbOrgData_SelectedIndexChanged);
            // 
            // _lblBaseData
            // 
            this._lblBaseData.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblBaseData, "cell 0 2");
            this._lblBaseData.Location = new Point(3, 59);
            this._lblBaseData.Margin = new Padding(3, 6, 3, 0);
            this._lblBaseData.Name = "_lblBaseData";
            this._lblBaseData.Size = new Size(87, 21);
            this._lblBaseData.TabIndex = 1;
            this._lblBaseData.Text = "Donnée d'origine";
            // 
            // _txtName
            // 
            this._txtName.AllowEmpty = true;
            this._txtName.BackColor = SystemColors.Window;
            this.migLayout1.SetControlConstraints(this._txtName, "cell 2 0, span, growx");
            this._txtName.Enabled = false;
            this._txtName.Location = new Point(184, 3);
            this._txtName.Name = "_txtName";
            this._txtName.ReadOnly = false;
            this._txtName.Size = new Size(100, 20);
            this._txtName.TabIndex = 7;
            this._txtName.TextChanged += new EventHandler(this.txtName_TextChanged);
            // 
            // _chkAutoName
            // 
            this._chkAutoName.AutoSize = true;
            this._chkAutoName.BorderColor = SystemColors.ControlText;
            this._chkAutoName.BorderColorDisabled = SystemColors.InactiveCaption;
            this._chkAutoName.BorderColorHover = SystemColors.Highlight;
            this._chkAutoName.Checked = true;
            this._chkAutoName.CheckState = CheckState.Checked;
            this.migLayout1.SetControlConstraints(this._chkAutoName, "cell 1 0");
            this._chkAutoName.ForeColorOff = SystemColors.ControlText;
            this._chkAutoName.Location = new Point(96, 3);
            this._chkAutoName.Name = "_chkAutoName";
            this._chkAutoName.OffColor = Color.Gainsboro;
            this._chkAutoName.OffText = "Définir";
            this._chkAutoName.OnColor = Color.LimeGreen;
            this._chkAutoName.OnText = "Automatique ";
            this._chkAutoName.Size = new Size(82, 20);
            this._chkAutoName.TabIndex = 1;
            this._chkAutoName.Text = "Automatique ";
            this._chkAutoName.UseSelectable = true;
            this._chkAutoName.UseVisualStyleBackColor = true;
            this._chkAutoName.CheckedChanged += new EventHandler(this.autoNameChanged);
            // 
            // _lblName
            // 
            this._lblName.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblName, "cell 0 0");
            this._lblName.Location = new Point(3, 6);
            this._lblName.Margin = new Padding(3, 6, 3, 0);
            this._lblName.Name = "_lblName";
            this._lblName.Size = new Size(29, 20);
            this._lblName.TabIndex = 0;
            this._lblName.Text = "Nom";
            // 
            // _lblFilterType
            // 
            this._lblFilterType.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblFilterType, "cell 0 3");
            this._lblFilterType.Location = new Point(3, 86);
            this._lblFilterType.Margin = new Padding(3, 6, 3, 0);
            this._lblFilterType.Name = "_lblFilterType";
            this._lblFilterType.Size = new Size(68, 21);
            this._lblFilterType.TabIndex = 1;
            this._lblFilterType.Text = "Type de filtre";
            // 
            // _lblReferenceDevice
            // 
            this._lblReferenceDevice.AutoSize = true;
            this.migLayout1.SetControlConstraints(this._lblReferenceDevice, "cell 0 1");
            this._lblReferenceDevice.Location = new Point(3, 32);
            this._lblReferenceDevice.Margin = new Padding(3, 6, 3, 0);
            this._lblReferenceDevice.Name = "_lblReferenceDevice";
            this._lblReferenceDevice.Size = new Size(86, 21);
            this._lblReferenceDevice.TabIndex = 1;
            this._lblReferenceDevice.Text = "Capteur d'origine";
            // 
            // migLayout1
            // 
            this.migLayout1.AutoSize = true;
            this.migLayout1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.migLayout1.BorderColor = Color.Black;
            this.migLayout1.BorderSize = 1;
            this.migLayout1.BorderStyle = ButtonBorderStyle.None;
            this.migLayout1.ColumnConstraints = "[para]0[para]0[para]0[para]0[ grow, fill]";
            this.migLayout1.Controls.Add(this._lblFilterTitle);
            this.migLayout1.Controls.Add(this._cmbFilterType);
            this.migLayout1.Controls.Add(this._lstReferenceDevices);
            this.migLayout1.Controls.Add(this._lblFilterType);
            this.migLayout1.Controls.Add(this._cbOriginalData);
            this.migLayout1.Controls.Add(this._lblName);
            this.migLayout1.Controls.Add(this._lblBaseData);
            this.migLayout1.Controls.Add(this._chkAutoName);
            this.migLayout1.Controls.Add(this._txtName);
            this.migLayout1.Controls.Add(this._lblReferenceDevice);
            this.migLayout1.Dock = DockStyle.Fill;
            this.migLayout1.LayoutConstraints = "hidemode 1,gap 0,ins 0";
            this.migLayout1.Location = new Point(0, 0);
            this.migLayout1.MinimumSize = new Size(287, 140);
            this.migLayout1.Name = "migLayout1";
            this.migLayout1.RowConstraints = "[al top,min!]0";
            this.migLayout1.Size = new Size(287, 140);
            this.migLayout1.TabIndex = 3;
            // 
            // _lblFilterTitle
            // 
            this._lblFilterTitle.BackColor = SystemColors.Highlight;
            this._lblFilterTitle.BorderStyle = BorderStyle.FixedSingle;
            this.migLayout1.SetControlConstraints(this._lblFilterTitle, "cell 0 4, span, growx");
            this._lblFilterTitle.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this._lblFilterTitle.ForeColor = SystemColors.ButtonHighlight;
            this._lblFilterTitle.Location = new Point(10, 117);
            this._lblFilterTitle.Margin = new Padding(10, 10, 10, 0);
            this._lblFilterTitle.MinimumSize = new Size(2, 23);
            this._lblFilterTitle.Name = "_lblFilterTitle";
            this._lblFilterTitle.Padding = new Padding(0, 3, 0, 0);
            this._lblFilterTitle.Size = new Size(267, 23);
            this._lblFilterTitle.TabIndex = 11;
            this._lblFilterTitle.Text = "Paramètres de calcul";
            // 
            // FilterConfiguration
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.migLayout1);
            this.Name = "FilterConfiguration";
            this.Size = new Size(287, 140);
            this.migLayout1.ResumeLayout(false);
            this.migLayout1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
