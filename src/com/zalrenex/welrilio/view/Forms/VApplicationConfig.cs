/*
 * Settings dialog that copies the application's stored settings into its tabs (colours, echo
 * filter, language, miscellaneous, remote configuration and units) each time it becomes visible.
 * The constructor fills the lists that never change (remote protocols, cultures, themes) and
 * subscribes to remote-configuration status changes. The visibility handler refills every control
 * from Settings.Instance and ControllerServices, enabling or hiding controls by expert level. The
 * units tab is built on first display and only refreshed afterwards. The FTP connection state is
 * refreshed only while the FTP tab is selected, both on show and on status events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using com.zalrenex.binary;
using com.zalrenex.welrilio.remote;
using com.zalrenex.welrilio.view;
using ICSharpCode.SharpZipLib.Zip;
using Net.Miginfocom.Winforms;
using com.zalrenex.units;
using com.zalrenex.welrilio;
using com.zalrenex.Windows.Forms;
using System.Threading;
using com.zalrenex.Windows;
using System.Resources;
using FluentFTP;
using System.Runtime.CompilerServices;
using System.Linq;

namespace com.zalrenex.welrilio.view.Forms
{
	public partial class VApplicationConfig : Form
	{
		private bool _oldVisible;
		/// <summary>
		/// Null until createUnitPanel first runs; from then on it marks the units tab as built, and
		/// later calls only refresh its controls.
		/// </summary>
		protected MigLayout _unitPanel;
		private Object _testResult;
		private bool _wildCardsOk;
		private IContainer components;
		private Button _btnOk;
		private Button _btnCancel;
		private TabControl _tabControl;
		private TabPage _tabColor;
		private TabPage _tabEcho;
		private FlowLayoutPanel flowLayoutPanel1;
		private TableLayoutPanel _pnlColors;
		private TableLayoutPanel _pnlEcho;
		private Label label1;
		private Label label2;
		private SelectAllUpDown _txtEchoPercent;
		private SelectAllUpDown _txtEchoMarginX;
		private Label _lblEchoMarginY;
		private SelectAllUpDown _txtEchoMarginY;
		private Label label6;
		private TrackBar _sldHelpOpacity;
		private Label label11;
		private Label label12;
		private SelectAllUpDown _txtEchoEdgesTreshold;
		private Label label13;
		private Panel _pnlColorTitle;
		private Label label14;
		private Label label15;
		private Panel _pnlColorGroup;
		private Label label16;
		private Localizer.Localizer localizer1;
		private TabPage _tabLanguage;
		private TableLayoutPanel tableLayoutPanel1;
		private Label label19;
		private Label label20;
		private LookupComboBox _cbLanguage;
		private TabPage tabPage2;
		private TableLayoutPanel _pnlMisc;
		private Label label21;
		private Label label22;
		private SelectAllUpDown _txtStayConnectedBridgeBox;
		private SelectAllUpDown _txtStayConnectedSensor;
		private Label label23;
		private Label label24;
		private Label label25;
		private Label label26;
		private CheckBox _chkReceiveParamsInMultiPart;
		private CheckBox _chkBackgroundSearchWiji;
		private Label label31;
		private CheckBox _chkSearchSensorsOnGSMBoxStartup;
		private Label label32;
		private Label label33;
		private SelectAllTextBox _txtSavedDataPath;
		private SelectAllTextBox _txtFirmwarePath;
		private LittleButton _btnSavedDataPath;
		private LittleButton _btnFirmwarePath;
		private Label label34;
		private Label label86;
		private CheckBox _chkCutEchoOnMax;
		private CheckBox _chkHideOnTheFlyRetrieval;
		private Label label35;
		private TimezoneChooser _ucTimeZone;
		private FlowLayoutPanel flowLayoutPanel2;
		private CheckBox _chkDefaultTimeZone;
		private Label label36;
		private CheckBox _chkAllowSpecificTimezone;
		private LittleButton _btnClearFirmwarePath;
		private Label label37;
		private SelectAllUpDown _txtMaxAsyncMeasures;
		private TabPage _tabUnits;
		private Label label27;
		private Label label28;
		private Panel _pnlColorSubtitle;
		private Panel _pnlColorSeparator;
		private Label label29;
		private Label label30;
		private SelectAllTextBox _txtFontTest;
		private Label label3;
		private LittleButton _btnFont;
		private CheckBoxToggle _chkFont;
		private Label label4;
		private CheckBox _chkTestSendFiles;
		private TabPage _tabFtp;
		private TableLayoutPanel tableLayoutPanel2;
		private SelectAllTextBox _txtFtpServer;
		private Label label5;
		private Label label7;
		private Label label8;
		private Label label10;
		private SelectAllTextBox _txtFtpUser;
		private SelectAllTextBox _txtFtpPassword;
		private SelectAllTextBox _txtFtpDirectory;
		private FlatButton _btnFtpTest;
		private Label label9;
		private CheckBoxToggle _chkFtpPassive;
		private Label _lblFtpResult;
		private TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel _lblFTPState;
		private LookupComboBox _cmbAdvanced;
		private SelectAllTextBox _txtAdvanced;
		private LittleButton _btnAdvancedRemove;
		private LittleButton _btnAdvancedEdit;
		private Label label17;
		private CheckBoxToggle _chkFtpWildcards;
		private Label _lblFtpPort;
		private SelectAllUpDown _txtFtpPort;
		private Label _lblFtpSecure;
		private CheckBoxToggle _chkFtpSecure;
		private Label _lblFtpIgnoreCertErrors;
		private CheckBoxToggle _chkFtpIgnoreCertErrors;
		private Label _lblDensity;
		private CheckBoxToggle _chkDensity;
		private Label _lblThemeMode;
		private CheckBoxToggle _chkThemeMode;
		private Label _lblDarkTheme;
		private LookupComboBox _cmbDarkTheme;
		private Label _lblLightTheme;
		private LookupComboBox _cmbLightTheme;
		private Label labelAllowPasswordSaving;
		private CheckBox _checkBoxAllowPasswordSaving;
		private Label _lblRemoteConfigType;
		private LookupComboBox _cmbRemoteConfigType;
		private Label _lblHttpServer;
		private SelectAllTextBox _txtHttpServer;
		private Label _lblHttpUser;
		private SelectAllTextBox _txtHttpUser;
		private Label _lblHttpPort;
		private SelectAllUpDown _txtHttpPort;
		private Label _lblHttpSecure;
		private CheckBoxToggle _chkHttpSecure;
		private Label _lblHttpApiKey;
		private SelectAllTextBox _txtHttpApiKey;
		private FlatButton _btnHttpTest;
		private Label _lblHttpIgnoreCertErrors;
		private CheckBoxToggle _chkHttpIgnoreCertErrors;
		private Label _lblMqttServer;
		private SelectAllTextBox _txtMqttServer;
		private Label _lblMqttPort;
		private SelectAllUpDown _txtMqttPort;
		private Label _lblMqttSecure;
		private CheckBoxToggle _chkMqttSecure;
		private Label _lblMqttClientId;
		private SelectAllTextBox _txtMqttClientId;
		private Label _lblMqttTopicPrefix;
		private SelectAllTextBox _txtMqttTopicPrefix;
		private Label _lblMqttTimeout;
		private SelectAllUpDown _txtMqttTimeout;
		private Label _lblMqttQos;
		private ComboBox _cmbMqttQos;
		private Label _lblMqttUsername;
		private SelectAllTextBox _txtMqttUsername;
		private Label _lblMqttPassword;
		private SelectAllTextBox _txtMqttPassword;
		private FlatButton _btnMqttTest;
		private Label _lblMqttIgnoreCertErrors;
		private CheckBoxToggle _chkMqttIgnoreCertErrors;
		private Label _lblUseMutualTls;
		private CheckBoxToggle _chkUseMutualTls;
		private Label _lblMqttClientCertificate;
		private SelectAllTextBox _txtMqttClientCertificate;
		private FlatButton _btnMqttClientCertificate;
		private Label _lblClientPfx;
		private SelectAllTextBox _txtClientPfx;
		private FlatButton _btnClientPfx;
		private Label _lblClientPfxPassword;
		private SelectAllTextBox _txtClientPfxPassword;
		// Remote config state
		private string _loadedFtpPassword = "";
		private string _loadedHttpApiKey = "";
		private string _loadedHttpClientCertificatePassword = "";
		private string _loadedMqttPassword = "";
		private string _loadedMqttClientCertificatePassword = "";
		private string _lastTestDone = "";
		
		public VApplicationConfig()
		{
			// Must run first: it creates localizer1 and the combo boxes that the following lines
			// fill.
			InitializeComponent();
			localizer1.ResourceManager = TranslationManager.Default;
			// Clears whatever items the designer added, so the list holds exactly these three
			// entries in this order.
			this._cmbRemoteConfigType.Items.Clear();
			this._cmbRemoteConfigType.Items.Add("FTP");
			// HTTP and MQTT are listed with a translated suffix, so their text never equals the
			// plain "HTTP" or "MQTT"; only "FTP" can match a bare type name when selecting by
			// value later.
			string notAvailableLabel = TranslationManager.Default.t("_.remote.config.protocol.notAvailable.label");
			this._cmbRemoteConfigType.Items.Add("HTTP (" + notAvailableLabel + ")");
			this._cmbRemoteConfigType.Items.Add("MQTT (" + notAvailableLabel + ")");
			
			// Each culture name becomes a CultureInfo so the combo can show and sort by its
			// display name.
			String[] cs = TranslationManager.PossibleCultures;
			List<CultureInfo> cultures = new List<CultureInfo>();
			foreach (String s in cs)
			{
				cultures.Add(CultureInfo.GetCultureInfo(s));
			}
			// Sorts alphabetically by DisplayName, so for example "English" comes before "French"
			// whatever order PossibleCultures uses.
			cultures.Sort(delegate(CultureInfo o1, CultureInfo o2)
			          {
			          	return o1.DisplayName.CompareTo(o2.DisplayName);
			          });
			_cbLanguage.DataSource = cultures;
			
			// The theme combos hold translated labels, not theme ids, so the visibility handler
			// selects a theme by translating the stored id with the same key prefix.
			_cmbDarkTheme.DataSource = Settings.DARKTHEMES.ConvertAll<string>(delegate(string input) { return TranslationManager.Default.t("_.theme.label." + input); });
			_cmbLightTheme.DataSource = Settings.LIGHTTHEMES.ConvertAll<string>(delegate(string input) { return TranslationManager.Default.t("_.theme.label." + input); });

			// Subscribes to a shared singleton event; the handler below filters out calls that
			// arrive while the form is hidden.
			RemoteConfigHistory.Instance.ConfigStatusChanged += RemoteConfigHistory_ConfigStatusChanged;
		}

		/// <summary>
		/// Refreshes the FTP connection state on a status change, but only while the form is
		/// visible and the FTP tab is selected; other tabs ignore the event.
		/// </summary>
		private void RemoteConfigHistory_ConfigStatusChanged(object sender, RemoteConfigStatusChangedEventArgs e)
		{
			if (!this.Visible)
				return;
			if (_tabControl.SelectedTab == _tabFtp)
			{
				// The event can be raised on a non-UI thread, so the refresh is marshalled onto
				// the form's thread with Invoke before touching controls.
				if (this.InvokeRequired)
					this.Invoke(new MethodInvoker(() => fillApplicationConnnectionState()));
				else
					fillApplicationConnnectionState();
			}
		}

		private void VApplicationConfig_VisibleChanged(object sender, EventArgs e)
		{
			if (this.Visible)
			{
				if (_oldVisible == this.Visible)
					return;
				// Builds the units tab on the first show; on later shows it only reloads the
				// selected units and colours.
				createUnitPanel();
				// Fill
				_pnlEcho.Enabled = ControllerServices.getInstance().getApplication().isExpert();
				// The stored opacity is a fraction scaled to the trackbar's integer range; for
				// example 0.75 gives 75, and the cast truncates, so 0.755 also gives 75.
				_sldHelpOpacity.Value = (Int32)(Settings.Instance.Color_HelpOpacityLevel * 100.0);
				_chkDensity.Checked = Settings.Instance.Color_ThemeDensity;
				_chkThemeMode.Checked = Settings.Instance.Color_ThemeMode;
				_cmbDarkTheme.SelectedItem = TranslationManager.Default.t("_.theme.label." + Settings.Instance.Color_DarkTheme);
				_cmbLightTheme.SelectedItem = TranslationManager.Default.t("_.theme.label." + Settings.Instance.Color_LightTheme);
				_pnlColorTitle.BackColor = Settings.Instance.TitleColor;
				_pnlColorGroup.BackColor = Settings.Instance.GroupColor;
				_pnlColorSubtitle.BackColor = Settings.Instance.SubtitleColor;
				_pnlColorSeparator.BackColor = Settings.Instance.SeparatorColor;
				// The font toggle reflects whether a custom font is stored; with one, the preview
				// box uses it.
				if (Settings.Instance.AppFont == null)
				{
					_chkFont.Checked = false;
				}
				else
				{
					_chkFont.Checked = true;
					_txtFontTest.Font = Settings.Instance.AppFont;
				}
				// The three font controls are hidden whatever the stored font is.
				_txtFontTest.Visible = _btnFont.Visible = _chkFont.Visible = false;
				_txtEchoPercent.Value = Settings.Instance.EchoFilterMaxPercentToConserve;
				_txtEchoMarginX.Value = Settings.Instance.EchoFilterXMargin;
				_txtEchoMarginY.Value = Settings.Instance.EchoFilterYMargin;
				_txtEchoEdgesTreshold.Value = Settings.Instance.EchoEdgesTreshold;
				// Selection matches the list item because CultureInfo equality compares the
				// culture, not the reference.
				_cbLanguage.SelectedItem = CultureInfo.GetCultureInfo(Settings.Instance.CurrentCulture);
				_pnlMisc.Enabled = true;
				// These options are loaded for every user but can be changed only in expert mode.
				_txtStayConnectedSensor.Enabled = ControllerServices.getInstance().getApplication().isExpert();
				_txtStayConnectedBridgeBox.Enabled = ControllerServices.getInstance().getApplication().isExpert();
				_chkReceiveParamsInMultiPart.Enabled = ControllerServices.getInstance().getApplication().isExpert();
				_chkSearchSensorsOnGSMBoxStartup.Enabled = ControllerServices.getInstance().getApplication().isExpert();
				_chkHideOnTheFlyRetrieval.Enabled = ControllerServices.getInstance().getApplication().isExpert();
				_chkCutEchoOnMax.Enabled = ControllerServices.getInstance().getApplication().isExpert();
				_txtStayConnectedSensor.Value = Settings.Instance.StayConnectedToSensor;
				_txtStayConnectedBridgeBox.Value = Settings.Instance.StayConnectedToBridgeBox;
				_chkReceiveParamsInMultiPart.Checked = Settings.Instance.ReceiveParamsInMultiPart;
				_chkBackgroundSearchWiji.Checked = Settings.Instance.BackgroundSearchWiji;
				_chkSearchSensorsOnGSMBoxStartup.Checked = Settings.Instance.SearchSensorsOnGSMBoxStartup;
				_chkCutEchoOnMax.Checked = Settings.Instance.CutEchoOnMax;
				_txtFirmwarePath.Text = Settings.Instance.FirmwaresPath;
				_txtSavedDataPath.Text = Settings.Instance.SavedDataPath;
				_chkHideOnTheFlyRetrieval.Checked = Settings.Instance.HideOnTheFlyRetrieval;

				// The raw configuration editor needs the highest expert level: below it the
				// controls are disabled, hidden and the text is read-only.
				_cmbAdvanced.Enabled = ControllerServices.getInstance().getApplication().isSuperSuperExpert();
				_txtAdvanced.Enabled = ControllerServices.getInstance().getApplication().isSuperSuperExpert();
				_btnAdvancedEdit.Enabled = ControllerServices.getInstance().getApplication().isSuperSuperExpert();
				_btnAdvancedRemove.Enabled = ControllerServices.getInstance().getApplication().isSuperSuperExpert();
				
				_cmbAdvanced.Visible = ControllerServices.getInstance().getApplication().isSuperSuperExpert();
				_txtAdvanced.Visible = ControllerServices.getInstance().getApplication().isSuperSuperExpert();
				_btnAdvancedEdit.Visible = ControllerServices.getInstance().getApplication().isSuperSuperExpert();
				_btnAdvancedRemove.Visible = ControllerServices.getInstance().getApplication().isSuperSuperExpert();
				
				_txtAdvanced.ReadOnly = ! ControllerServices.getInstance().getApplication().isSuperSuperExpert();
				_cmbAdvanced.Items.Clear();
				// Copies the key names into an array so the combo lists every stored configuration
				// key, in the dictionary's enumeration order.
				_cmbAdvanced.Items.AddRange(new List<string>(Settings.Instance.ConfigValues.Keys).ToArray());
				
				_chkAllowSpecificTimezone.Checked = Settings.Instance.SpecifyTimeZone;
				// With no stored default zone the override is shown unchecked and the chooser falls
				// back to the system default. Otherwise the stored zone is shown as an explicit
				// override (OK saves only a ticked zone).
				if (String.IsNullOrEmpty(Settings.Instance.DefaultTimeZone)) {
					_chkDefaultTimeZone.Checked = false;
					_ucTimeZone.setDefaultTimezone();
				} else {
					_chkDefaultTimeZone.Checked = true;
					_ucTimeZone.setTimezone(Settings.Instance.DefaultTimeZone);
				}
				// Assigning Value to the up-down control requires the stored number to lie within
				// its Minimum and Maximum.
				_txtMaxAsyncMeasures.Value = Settings.Instance.MaxAsyncMeasures;
				
				// The box is ticked for any stored value other than exactly "0", including a null
				// return.
				_chkTestSendFiles.Checked = Settings.Instance.getConfigValue("TestSend") != "0";
				
				_txtFtpServer.Enabled = false;
				Settings.Instance.FtpServer = null;
				_txtFtpServer.Text = Settings.Instance.FtpServer;
				_txtFtpUser.Text = Settings.Instance.FtpUser;
				_txtFtpPassword.Text = Settings.Instance.GetDecryptedFtpPassword();
				// The null-coalescing keeps the snapshot a non-null string even if Text returns
				// null.
				_loadedFtpPassword = _txtFtpPassword.Text ?? "";
				_txtFtpDirectory.Text = Settings.Instance.FtpDirectory;
				_chkFtpPassive.Checked = Settings.Instance.FTPPassive;
				// The wildcard option and its label appear only above expert level 1.
				_chkFtpWildcards.Visible = ControllerServices.getInstance().getApplication().getExpertMode() > 1;
				label17.Visible = ControllerServices.getInstance().getApplication().getExpertMode() > 1;
				_chkFtpWildcards.Checked = Settings.Instance.FTPAllowListWildcards;
				
				// Migrate obsolete remote config types
				string configType = Settings.Instance.RemoteConfigType;
				// HTTP and MQTT are no longer offered as plain items, so a stored HTTP or MQTT
				// type is switched to FTP both for this form and in the saved settings.
				if (configType == "HTTP" || configType == "MQTT")
				{
					configType = "FTP";
					Settings.Instance.RemoteConfigType = "FTP";
				}
				// The fields are filled before the type is selected: its change handler keeps the shown fields.
				LoadFtpSettings(configType);
				// Selecting by string matches only the plain "FTP" item; an HTTP or MQTT value
				// cannot reach this line because it was migrated just above.
				_cmbRemoteConfigType.SelectedItem = configType;
				FillHttpTab(configType);
				// Password saving can be seen and changed only above expert level 2, but its
				// checked state is always loaded.
				labelAllowPasswordSaving.Visible = ControllerServices.getInstance().getApplication().getExpertMode() > 2;
				_checkBoxAllowPasswordSaving.Visible = ControllerServices.getInstance().getApplication().getExpertMode() > 2;
				_checkBoxAllowPasswordSaving.Checked = Settings.Instance.AllowPasswordSaving;
				
				// Same tab filter as the status-event handler: the connection state is filled only
				// when the FTP tab is the current one.
				if (_tabControl.SelectedTab == _tabFtp)
				{
					fillApplicationConnnectionState();
				}
			}
		}
		
		#region unit choice
		/// <summary>
		/// Lays out one row per data type that has a numeric value, a non-dimensionless default
		/// unit and at least one available unit. Each row has a name label, a colour swatch, an
		/// edit-unit combo with a convert button and a view-unit combo with a convert button. Row 0
		/// holds the column headers. The first call builds the grid; later calls walk the existing
		/// controls and reload their selections and colours from Settings.
		/// </summary>
		protected void createUnitPanel() {
			if (_unitPanel == null) {
				Panel sc = new Panel();
				sc.Dock = DockStyle.Fill;
				MigLayout unitPanel = new MigLayout("hidemode 1,gap 0,wrap 2","[fill, al left,pref!,800lp]5[fill, al left,pref!]5[fill, al left,pref!]",
				                                    "[al top,min!]10[al top,min!]10");
				// Layout is suspended while many controls are added and resumed once at the end,
				// so the grid is laid out only once.
				unitPanel.SuspendLayout();
				// Despite the variable name, the header font is underlined at 10 points, not bold.
				Font bold = new Font(unitPanel.Font.FontFamily,10f,FontStyle.Underline);
				Label lb = new Label();
				lb.Font = bold;
				lb.Text = TranslationManager.Default.t("SavedList_Column_DataTypes");
				unitPanel.add(lb,"grow,push,cell 0 "+0);
				lb = new Label();
				lb.Font = bold;
				lb.Text = TranslationManager.Default.t("VApplicationConfig_Units_ColumnColor");
				unitPanel.add(lb,"grow,push,cell 1 "+0);
				lb = new Label();
				lb.Font = bold;
				lb.Text = TranslationManager.Default.t("VApplicationConfig_Units_ColumnEdition");
				unitPanel.add(lb,"grow,push,cell 2 "+0);
				lb = new Label();
				lb.Font = bold;
				lb.Text = TranslationManager.Default.t("VApplicationConfig_Units_ColumnView");
				unitPanel.add(lb,"grow,push,cell 3 "+0);
				_unitPanel = unitPanel;
				unitPanel.AutoSize = true;
				unitPanel.Dock = DockStyle.Top;
				// Row counter for data rows; it advances only for data types that pass the
				// filters, so shown rows stay contiguous under the header row.
				int i = 1;
				List <DataTypeInfo> infos = new List<DataTypeInfo>(DataTypeManager.Instance.getAllDataTypes());
				// sort by name
				infos.Sort(DataTypeInfo.NameComparer);
				foreach (DataTypeInfo info in infos)
				{
					// Skips types that cannot be shown as a double or that have no default unit or
					// a dimensionless one, since there is nothing to choose.
					if (!info.canBeExpressedAsDouble() || info.DefaultUnit == null || info.DefaultUnit == Unit.Dimensionless)
						continue;
					Unit[] possibleUnits = info.getAvailableUnits(false);
					if (possibleUnits == null || possibleUnits.Length==0)
						continue;
					lb = new Label();
					lb.Margin = new Padding(0,9,0,0);
					lb.Padding = new Padding(0);
					lb.AutoSize = true;
					lb.Text = DataTypeManager.Instance.getTranslation(info, Thread.CurrentThread.CurrentUICulture);
					// The DataTypeInfo in Tag lets the refresh branch and the click handlers know
					// which type a control belongs to.
					lb.Tag = info;
					unitPanel.add(lb,"grow,push,cell 0 "+i);
					Panel p = new Panel();
					p.Size = p.MinimumSize = p.MaximumSize = new Size(24, 20);
					p.BorderStyle = BorderStyle.FixedSingle;
					p.Click += new EventHandler(pnlColor_Click);
					p.Tag = info;
					// Colours and units are stored under the base id with "[]" appended, and both
					// the build and the refresh use that same key.
					p.BackColor = Settings.Instance.getDataTypeColor(info.getBaseId() + "[]");
					unitPanel.add(p,"cell 1 "+i);
					LookupComboBox cb = new LookupComboBox();
					// The "edit_" prefix is what the refresh branch tests to tell the edit column
					// from the view column; for example the third shown type gets "edit_3" and
					// "view_3".
					cb.Name = "edit_" + i;
					cb.AllowTypeAllSymbols = false;
					cb.AutoSize = true;
					cb.AutoSizeMode = AutoSizeMode.GrowOnly;
					cb.AutoSizeDropDown = true;
					unitPanel.add(cb,"cell 2 "+i);
					cb.Tag = info;
					Button bt = new LittleButton();
					bt.AutoSize = false;
					bt.Margin = new Padding(0);
					bt.MinimumSize = new Size(23, 22);
					bt.MaximumSize = new Size(24, 0);
					bt.TextImageRelation = TextImageRelation.ImageBeforeText;
					bt.Image = Properties.Resources.etk;
					unitPanel.add(bt,"cell 2 "+i);
					// The convert button carries its combo in Tag, not the data type, so its click
					// handler reaches the data type through the combo.
					bt.Tag = cb;
					cb.SelectedValueChanged += new EventHandler(changeDefaultUnit);
					bt.Click += new EventHandler(showUnitConvert);
					cb.Items.AddRange(possibleUnits);
					// The second argument selects the edit unit (true) or the view unit (false);
					// the change handler is already attached here, so setting the selection raises
					// SelectedValueChanged.
					cb.SelectedItem = Settings.Instance.getUnit(info.getBaseId() + "[]", true, true);
					cb = new LookupComboBox();
					cb.Name = "view_" + i;
					cb.AllowTypeAllSymbols = false;
					cb.AutoSize = true;
					cb.AutoSizeMode = AutoSizeMode.GrowOnly;
					cb.AutoSizeDropDown = true;
					unitPanel.add(cb,"cell 3 "+i);
					cb.Tag = info;
					bt = new LittleButton();
					bt.AutoSize = false;
					bt.Margin = new Padding(0);
					bt.MinimumSize = new Size(23, 22);
					bt.MaximumSize = new Size(24, 0);
					bt.TextImageRelation = TextImageRelation.ImageBeforeText;
					bt.Image = Properties.Resources.etk;
					unitPanel.add(bt,"cell 3 "+i);
					bt.Tag = cb;
					cb.SelectedValueChanged += new EventHandler(changeDefaultUnit);
					bt.Click += new EventHandler(showUnitConvert);
					cb.Items.AddRange(possibleUnits);
					cb.SelectedItem = Settings.Instance.getUnit(info.getBaseId() + "[]", false, true);
					// Incremented only after a row is fully added, so skipped types leave no gaps
					// in the row numbers.
					i++;
				}
				
				sc.Controls.Add(unitPanel);
				// Replaces whatever the tab held before with the scrolling container.
				_tabUnits.Controls.Clear();
				_tabUnits.Controls.Add(sc);
				// The grid is docked to the top and auto-sized, so it grows with its rows and the
				// outer panel scrolls when it is taller than the tab.
				sc.AutoScroll = true;
				unitPanel.ResumeLayout();
			} else {
				// Refresh path: no controls are created; only the tagged combos and colour panels
				// are updated, while the header and name labels are left unchanged.
				foreach (Control c in _unitPanel.Controls)
				{
					if (c is LookupComboBox && c.Tag is DataTypeInfo)
					{
						LookupComboBox combo = (LookupComboBox)c;
						DataTypeInfo info = (DataTypeInfo)c.Tag;
						// The second argument is derived from the combo name, giving true for
						// "edit_" combos and false for "view_" ones, which matches the flags used
						// when they were built.
						combo.SelectedItem = Settings.Instance.getUnit(info.getBaseId() + "[]", combo.Name.StartsWith("edit_"), true);
					}
					else if (c is Panel && c.Tag is DataTypeInfo)
					{
						DataTypeInfo info = (DataTypeInfo)c.Tag;
						c.BackColor = Settings.Instance.getDataTypeColor(info.getBaseId() + "[]");
					}
				}
			}
		}
		#endregion
	}
}
