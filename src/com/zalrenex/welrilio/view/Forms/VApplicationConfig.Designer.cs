using System;
using System.ComponentModel;
using System.Windows.Forms;
using com.zalrenex.welrilio.model;
using com.zalrenex.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
public partial class VApplicationConfig : Form
{
/// <summary>
/// Builds every tab, and the FTP, HTTP and MQTT fields share grid cells, most starting hidden.
/// </summary>
private void InitializeComponent()
{
this.components = new System.ComponentModel.Container();
this._btnOk = new System.Windows.Forms.Button();
this._btnCancel = new System.Windows.Forms.Button();
this._tabControl = new System.Windows.Forms.TabControl();
this._tabColor = new System.Windows.Forms.TabPage();
this._pnlColors = new System.Windows.Forms.TableLayoutPanel();
this._txtFontTest = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this.label6 = new System.Windows.Forms.Label();
this._sldHelpOpacity = new System.Windows.Forms.TrackBar();
this.label13 = new System.Windows.Forms.Label();
this._pnlColorTitle = new System.Windows.Forms.Panel();
this.label14 = new System.Windows.Forms.Label();
this.label15 = new System.Windows.Forms.Label();
this._pnlColorGroup = new System.Windows.Forms.Panel();
this.label16 = new System.Windows.Forms.Label();
this.label27 = new System.Windows.Forms.Label();
this.label28 = new System.Windows.Forms.Label();
this._pnlColorSubtitle = new System.Windows.Forms.Panel();
this._pnlColorSeparator = new System.Windows.Forms.Panel();
this.label29 = new System.Windows.Forms.Label();
this.label30 = new System.Windows.Forms.Label();
this.label3 = new System.Windows.Forms.Label();
this._btnFont = new LittleButton();
this._chkFont = new CheckBoxToggle();
this._lblDensity = new System.Windows.Forms.Label();
this._chkDensity = new CheckBoxToggle();
this._lblThemeMode = new System.Windows.Forms.Label();
this._chkThemeMode = new CheckBoxToggle();
this._lblDarkTheme = new System.Windows.Forms.Label();
this._cmbDarkTheme = new com.zalrenex.Windows.Forms.LookupComboBox();
this._lblLightTheme = new System.Windows.Forms.Label();
this._cmbLightTheme = new com.zalrenex.Windows.Forms.LookupComboBox();
this._tabEcho = new System.Windows.Forms.TabPage();
this._pnlEcho = new System.Windows.Forms.TableLayoutPanel();
this.label1 = new System.Windows.Forms.Label();
this.label2 = new System.Windows.Forms.Label();
this._txtEchoPercent = new com.zalrenex.Windows.Forms.SelectAllUpDown();
this._txtEchoMarginX = new com.zalrenex.Windows.Forms.SelectAllUpDown();
this._lblEchoMarginY = new System.Windows.Forms.Label();
this._txtEchoMarginY = new com.zalrenex.Windows.Forms.SelectAllUpDown();
this.label11 = new System.Windows.Forms.Label();
this.label12 = new System.Windows.Forms.Label();
this._txtEchoEdgesTreshold = new com.zalrenex.Windows.Forms.SelectAllUpDown();
this._tabLanguage = new System.Windows.Forms.TabPage();
this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
this._cbLanguage = new com.zalrenex.Windows.Forms.LookupComboBox();
this.label19 = new System.Windows.Forms.Label();
this.label20 = new System.Windows.Forms.Label();
this.tabPage2 = new System.Windows.Forms.TabPage();
this._pnlMisc = new System.Windows.Forms.TableLayoutPanel();
this._txtAdvanced = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this._cmbAdvanced = new com.zalrenex.Windows.Forms.LookupComboBox();
this._chkReceiveParamsInMultiPart = new System.Windows.Forms.CheckBox();
this.label21 = new System.Windows.Forms.Label();
this.label22 = new System.Windows.Forms.Label();
this._txtStayConnectedBridgeBox = new com.zalrenex.Windows.Forms.SelectAllUpDown();
this._txtStayConnectedSensor = new com.zalrenex.Windows.Forms.SelectAllUpDown();
this.label24 = new System.Windows.Forms.Label();
this.label25 = new System.Windows.Forms.Label();
this.label26 = new System.Windows.Forms.Label();
this.label23 = new System.Windows.Forms.Label();
this._chkBackgroundSearchWiji = new System.Windows.Forms.CheckBox();
this.label31 = new System.Windows.Forms.Label();
this._chkSearchSensorsOnGSMBoxStartup = new System.Windows.Forms.CheckBox();
this.label32 = new System.Windows.Forms.Label();
this.label33 = new System.Windows.Forms.Label();
this._txtSavedDataPath = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this._txtFirmwarePath = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this._btnSavedDataPath = new LittleButton();
this._btnFirmwarePath = new LittleButton();
this.label34 = new System.Windows.Forms.Label();
this._chkHideOnTheFlyRetrieval = new System.Windows.Forms.CheckBox();
this.label86 = new System.Windows.Forms.Label();
this._chkCutEchoOnMax = new System.Windows.Forms.CheckBox();
this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
this._chkDefaultTimeZone = new System.Windows.Forms.CheckBox();
this._ucTimeZone = new TimezoneChooser();
this.label36 = new System.Windows.Forms.Label();
this._chkAllowSpecificTimezone = new System.Windows.Forms.CheckBox();
this.label35 = new System.Windows.Forms.Label();
this._btnClearFirmwarePath = new LittleButton();
this.label37 = new System.Windows.Forms.Label();
this._txtMaxAsyncMeasures = new com.zalrenex.Windows.Forms.SelectAllUpDown();
this.label4 = new System.Windows.Forms.Label();
this._chkTestSendFiles = new System.Windows.Forms.CheckBox();
this.labelAllowPasswordSaving = new System.Windows.Forms.Label();
this._checkBoxAllowPasswordSaving = new System.Windows.Forms.CheckBox();
this._btnAdvancedRemove = new LittleButton();
this._btnAdvancedEdit = new LittleButton();
this._tabUnits = new System.Windows.Forms.TabPage();
this._tabFtp = new System.Windows.Forms.TabPage();
this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
this._lblFTPState = new TheArtOfDev.HtmlRenderer.WinForms.HtmlPanel();
this._lblRemoteConfigType = new System.Windows.Forms.Label();
this._cmbRemoteConfigType = new com.zalrenex.Windows.Forms.LookupComboBox();
this._txtFtpServer = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this.label5 = new System.Windows.Forms.Label();
this.label7 = new System.Windows.Forms.Label();
this.label10 = new System.Windows.Forms.Label();
this._txtFtpUser = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this._txtFtpDirectory = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this._btnFtpTest = new ActionButton();
this._txtFtpPassword = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this.label8 = new System.Windows.Forms.Label();
this.label9 = new System.Windows.Forms.Label();
this._chkFtpPassive = new CheckBoxToggle();
this._lblFtpResult = new System.Windows.Forms.Label();
this.label17 = new System.Windows.Forms.Label();
this._chkFtpWildcards = new CheckBoxToggle();
this._lblFtpPort = new System.Windows.Forms.Label();
this._txtFtpPort = new com.zalrenex.Windows.Forms.SelectAllUpDown();
this._lblFtpSecure = new System.Windows.Forms.Label();
this._chkFtpSecure = new CheckBoxToggle();
this._lblFtpIgnoreCertErrors = new System.Windows.Forms.Label();
this._chkFtpIgnoreCertErrors = new CheckBoxToggle();
this._lblHttpServer = new System.Windows.Forms.Label();
this._txtHttpServer = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this._lblHttpUser = new System.Windows.Forms.Label();
this._txtHttpUser = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this._lblHttpPort = new System.Windows.Forms.Label();
this._txtHttpPort = new com.zalrenex.Windows.Forms.SelectAllUpDown();
this._lblHttpSecure = new System.Windows.Forms.Label();
this._chkHttpSecure = new CheckBoxToggle();
this._lblHttpApiKey = new System.Windows.Forms.Label();
this._txtHttpApiKey = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this._lblHttpIgnoreCertErrors = new System.Windows.Forms.Label();
this._chkHttpIgnoreCertErrors = new CheckBoxToggle();
this._btnHttpTest = new ActionButton();
this._lblMqttServer = new System.Windows.Forms.Label();
this._txtMqttServer = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this._lblMqttPort = new System.Windows.Forms.Label();
this._txtMqttPort = new com.zalrenex.Windows.Forms.SelectAllUpDown();
this._lblMqttSecure = new System.Windows.Forms.Label();
this._chkMqttSecure = new CheckBoxToggle();
this._lblMqttClientId = new System.Windows.Forms.Label();
this._txtMqttClientId = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this._lblMqttTopicPrefix = new System.Windows.Forms.Label();
this._txtMqttTopicPrefix = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this._lblMqttUsername = new System.Windows.Forms.Label();
this._txtMqttUsername = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this._lblMqttPassword = new System.Windows.Forms.Label();
this._txtMqttPassword = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this._lblMqttIgnoreCertErrors = new System.Windows.Forms.Label();
this._chkMqttIgnoreCertErrors = new CheckBoxToggle();
this._lblMqttTimeout = new System.Windows.Forms.Label();
this._txtMqttTimeout = new com.zalrenex.Windows.Forms.SelectAllUpDown();
this._lblMqttQos = new System.Windows.Forms.Label();
this._cmbMqttQos = new System.Windows.Forms.ComboBox();
this._btnMqttTest = new ActionButton();
this._lblUseMutualTls = new System.Windows.Forms.Label();
this._chkUseMutualTls = new CheckBoxToggle();
this._lblClientPfx = new System.Windows.Forms.Label();
this._txtClientPfx = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this._btnClientPfx = new ActionButton();
this._lblClientPfxPassword = new System.Windows.Forms.Label();
this._txtClientPfxPassword = new com.zalrenex.Windows.Forms.SelectAllTextBox();
this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
this.localizer1 = new Localizer.Localizer(this.components);
this._tabControl.SuspendLayout();
this._tabColor.SuspendLayout();
this._pnlColors.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this._sldHelpOpacity)).BeginInit();
this._tabEcho.SuspendLayout();
this._pnlEcho.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this._txtEchoPercent)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this._txtEchoMarginX)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this._txtEchoMarginY)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this._txtEchoEdgesTreshold)).BeginInit();
this._tabLanguage.SuspendLayout();
this.tableLayoutPanel1.SuspendLayout();
this.tabPage2.SuspendLayout();
this._pnlMisc.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this._txtStayConnectedBridgeBox)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this._txtStayConnectedSensor)).BeginInit();
this.flowLayoutPanel2.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this._txtMaxAsyncMeasures)).BeginInit();
this._tabFtp.SuspendLayout();
this.tableLayoutPanel2.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this._txtFtpPort)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this._txtHttpPort)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this._txtMqttPort)).BeginInit();
((System.ComponentModel.ISupportInitialize)(this._txtMqttTimeout)).BeginInit();
this.flowLayoutPanel1.SuspendLayout();
((System.ComponentModel.ISupportInitialize)(this.localizer1)).BeginInit();
this.SuspendLayout();
// 
// _btnOk
// 
this._btnOk.AutoSize = true;
this._btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
this._btnOk.Location = new System.Drawing.Point(587, 3);
this._btnOk.Name = "_btnOk";
this.localizer1.SetProperty(this._btnOk, null);
this.localizer1.SetResourceID(this._btnOk, "Base_Ok");
this._btnOk.Size = new System.Drawing.Size(75, 23);
this._btnOk.TabIndex = 1;
this._btnOk.Text = "Ok";
this._btnOk.UseVisualStyleBackColor = true;
this._btnOk.Click += new System.EventHandler(this.AllowSaveColor);
// 
// _btnCancel
// 
this._btnCancel.AutoSize = true;
this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
this._btnCancel.Location = new System.Drawing.Point(668, 3);
this._btnCancel.Name = "_btnCancel";
this.localizer1.SetProperty(this._btnCancel, null);
this.localizer1.SetResourceID(this._btnCancel, "Base_Cancel");
this._btnCancel.Size = new System.Drawing.Size(75, 23);
this._btnCancel.TabIndex = 1;
this._btnCancel.Text = "Annuler";
this._btnCancel.UseVisualStyleBackColor = true;
// 
// _tabControl
// 
this._tabControl.Controls.Add(this._tabColor);
this._tabControl.Controls.Add(this._tabEcho);
this._tabControl.Controls.Add(this._tabLanguage);
this._tabControl.Controls.Add(this.tabPage2);
this._tabControl.Controls.Add(this._tabUnits);
this._tabControl.Controls.Add(this._tabFtp);
this._tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
this._tabControl.Location = new System.Drawing.Point(0, 0);
this._tabControl.Name = "_tabControl";
this.localizer1.SetProperty(this._tabControl, null);
this.localizer1.SetResourceID(this._tabControl, null);
this._tabControl.SelectedIndex = 0;
this._tabControl.Size = new System.Drawing.Size(746, 501);
this._tabControl.TabIndex = 1;
this._tabControl.SelectedIndexChanged += new System.EventHandler(this.onSelectedTabChanged);
// 
// _tabColor
// 
this._tabColor.Controls.Add(this._pnlColors);
this._tabColor.Location = new System.Drawing.Point(4, 22);
this._tabColor.Name = "_tabColor";
this._tabColor.Padding = new System.Windows.Forms.Padding(3);
this.localizer1.SetProperty(this._tabColor, null);
this.localizer1.SetResourceID(this._tabColor, "VApplicationConfig_Colors_Title");
this._tabColor.Size = new System.Drawing.Size(738, 390);
this._tabColor.TabIndex = 0;
this._tabColor.Text = "Couleurs";
this._tabColor.UseVisualStyleBackColor = true;
// 
// _pnlColors
// 
this._pnlColors.ColumnCount = 4;
this._pnlColors.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
this._pnlColors.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
this._pnlColors.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
this._pnlColors.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
this._pnlColors.Controls.Add(this._txtFontTest, 3, 9);
this._pnlColors.Controls.Add(this.label6, 0, 0);
this._pnlColors.Controls.Add(this._sldHelpOpacity, 2, 0);
this._pnlColors.Controls.Add(this.label13, 0, 5);
this._pnlColors.Controls.Add(this._pnlColorTitle, 2, 5);
this._pnlColors.Controls.Add(this.label14, 3, 5);
this._pnlColors.Controls.Add(this.label15, 0, 6);
this._pnlColors.Controls.Add(this._pnlColorGroup, 2, 6);
this._pnlColors.Controls.Add(this.label16, 3, 6);
this._pnlColors.Controls.Add(this.label27, 0, 7);
this._pnlColors.Controls.Add(this.label28, 0, 8);
this._pnlColors.Controls.Add(this._pnlColorSubtitle, 2, 7);
this._pnlColors.Controls.Add(this._pnlColorSeparator, 2, 8);
this._pnlColors.Controls.Add(this.label29, 3, 7);
this._pnlColors.Controls.Add(this.label30, 3, 8);
this._pnlColors.Controls.Add(this.label3, 0, 9);
this._pnlColors.Controls.Add(this._btnFont, 2, 9);
this._pnlColors.Controls.Add(this._chkFont, 1, 9);
this._pnlColors.Controls.Add(this._lblDensity, 0, 1);
this._pnlColors.Controls.Add(this._chkDensity, 1, 1);
this._pnlColors.Controls.Add(this._lblThemeMode, 0, 2);
this._pnlColors.Controls.Add(this._chkThemeMode, 1, 2);
this._pnlColors.Controls.Add(this._lblDarkTheme, 0, 3);
this._pnlColors.Controls.Add(this._cmbDarkTheme, 1, 3);
this._pnlColors.Controls.Add(this._lblLightTheme, 0, 4);
this._pnlColors.Controls.Add(this._cmbLightTheme, 1, 4);
this._pnlColors.Dock = System.Windows.Forms.DockStyle.Fill;
this._pnlColors.Location = new System.Drawing.Point(3, 3);
this._pnlColors.Name = "_pnlColors";
this.localizer1.SetProperty(this._pnlColors, null);
this.localizer1.SetResourceID(this._pnlColors, null);
this._pnlColors.RowCount = 10;
this._pnlColors.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlColors.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlColors.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlColors.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlColors.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlColors.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
this._pnlColors.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
this._pnlColors.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
this._pnlColors.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
this._pnlColors.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
this._pnlColors.Size = new System.Drawing.Size(732, 384);
this._pnlColors.TabIndex = 0;
// 
// _txtFontTest
// 
this._txtFontTest.AllowEmpty = true;
this._txtFontTest.BackColor = System.Drawing.SystemColors.Window;
this._txtFontTest.Dock = System.Windows.Forms.DockStyle.Top;
this._txtFontTest.Enabled = false;
this._txtFontTest.Location = new System.Drawing.Point(176, 114);
this._txtFontTest.Name = "_txtFontTest";
this.localizer1.SetProperty(this._txtFontTest, "Text");
this._txtFontTest.ReadOnly = true;
this.localizer1.SetResourceID(this._txtFontTest, null);
this._txtFontTest.Size = new System.Drawing.Size(577, 20);
this._txtFontTest.TabIndex = 9;
this._txtFontTest.Text = "Test something";
this._txtFontTest.Visible = false;
// 
// label6
// 
this.label6.AutoSize = true;
this._pnlColors.SetColumnSpan(this.label6, 2);
this.label6.Location = new System.Drawing.Point(3, 6);
this.label6.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label6.Name = "label6";
this.localizer1.SetProperty(this.label6, null);
this.localizer1.SetResourceID(this.label6, "VApplicationConfig_Colors_Title_HelpOpacity");
this.label6.Size = new System.Drawing.Size(137, 13);
this.label6.TabIndex = 0;
this.label6.Text = "Opacité de la fenêtre d\'aide";
// 
// _sldHelpOpacity
// 
this._sldHelpOpacity.AutoSize = false;
this._pnlColors.SetColumnSpan(this._sldHelpOpacity, 2);
this._sldHelpOpacity.Dock = System.Windows.Forms.DockStyle.Fill;
this._sldHelpOpacity.LargeChange = 10;
this._sldHelpOpacity.Location = new System.Drawing.Point(146, 3);
this._sldHelpOpacity.Maximum = 100;
this._sldHelpOpacity.MinimumSize = new System.Drawing.Size(250, 25);
this._sldHelpOpacity.Name = "_sldHelpOpacity";
this.localizer1.SetProperty(this._sldHelpOpacity, null);
this.localizer1.SetResourceID(this._sldHelpOpacity, null);
this._sldHelpOpacity.TabIndex = 2;
this._sldHelpOpacity.TickFrequency = 10;
this._sldHelpOpacity.TickStyle = System.Windows.Forms.TickStyle.None;
// 
// label13
// 
this.label13.AutoSize = true;
this.label13.Location = new System.Drawing.Point(3, 37);
this.label13.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label13.Name = "label13";
this.localizer1.SetProperty(this.label13, null);
this.localizer1.SetResourceID(this.label13, "VApplicationConfig_Colors_Titles");
this.label13.Size = new System.Drawing.Size(27, 13);
this.label13.TabIndex = 0;
this.label13.Text = "Title";
this.label13.Visible = false;
// 
// _pnlColorTitle
// 
this._pnlColorTitle.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
this._pnlColorTitle.Location = new System.Drawing.Point(146, 34);
this._pnlColorTitle.Name = "_pnlColorTitle";
this.localizer1.SetProperty(this._pnlColorTitle, null);
this.localizer1.SetResourceID(this._pnlColorTitle, null);
this._pnlColorTitle.Size = new System.Drawing.Size(24, 14);
this._pnlColorTitle.TabIndex = 1;
this._pnlColorTitle.Visible = false;
this._pnlColorTitle.Click += new System.EventHandler(this.pnlColor_Click);
// 
// label14
// 
this.label14.AutoSize = true;
this.label14.Location = new System.Drawing.Point(176, 37);
this.label14.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label14.Name = "label14";
this.localizer1.SetProperty(this.label14, null);
this.localizer1.SetResourceID(this.label14, "VApplicationConfig_Colors_ColorHelp");
this.label14.Size = new System.Drawing.Size(162, 13);
this.label14.TabIndex = 0;
this.label14.Text = "(Cliquez pour changer la couleur)";
this.label14.Visible = false;
// 
// label15
// 
this.label15.AutoSize = true;
this.label15.Location = new System.Drawing.Point(3, 57);
this.label15.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label15.Name = "label15";
this.localizer1.SetProperty(this.label15, null);
this.localizer1.SetResourceID(this.label15, "VApplicationConfig_Colors_Group");
this.label15.Size = new System.Drawing.Size(65, 13);
this.label15.TabIndex = 0;
this.label15.Text = "Background";
this.label15.Visible = false;
// 
// _pnlColorGroup
// 
this._pnlColorGroup.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
this._pnlColorGroup.Location = new System.Drawing.Point(146, 54);
this._pnlColorGroup.Name = "_pnlColorGroup";
this.localizer1.SetProperty(this._pnlColorGroup, null);
this.localizer1.SetResourceID(this._pnlColorGroup, null);
this._pnlColorGroup.Size = new System.Drawing.Size(24, 14);
this._pnlColorGroup.TabIndex = 1;
this._pnlColorGroup.Visible = false;
this._pnlColorGroup.Click += new System.EventHandler(this.pnlColor_Click);
// 
// label16
// 
this.label16.AutoSize = true;
this.label16.Location = new System.Drawing.Point(176, 57);
this.label16.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label16.Name = "label16";
this.localizer1.SetProperty(this.label16, null);
this.localizer1.SetResourceID(this.label16, "VApplicationConfig_Colors_ColorHelp");
this.label16.Size = new System.Drawing.Size(162, 13);
this.label16.TabIndex = 0;
this.label16.Text = "(Cliquez pour changer la couleur)";
this.label16.Visible = false;
// 
// label27
// 
this.label27.AutoSize = true;
this.label27.Location = new System.Drawing.Point(3, 77);
this.label27.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label27.Name = "label27";
this.localizer1.SetProperty(this.label27, null);
this.localizer1.SetResourceID(this.label27, "VApplicationConfig_Colors_SubTitle");
this.label27.Size = new System.Drawing.Size(42, 13);
this.label27.TabIndex = 0;
this.label27.Text = "Subtitle";
this.label27.Visible = false;
// 
// label28
// 
this.label28.AutoSize = true;
this.label28.Location = new System.Drawing.Point(3, 97);
this.label28.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label28.Name = "label28";
this.localizer1.SetProperty(this.label28, null);
this.localizer1.SetResourceID(this.label28, "VApplicationConfig_Colors_Separator");
this.label28.Size = new System.Drawing.Size(53, 13);
this.label28.TabIndex = 0;
this.label28.Text = "Separator";
this.label28.Visible = false;
// 
// _pnlColorSubtitle
// 
this._pnlColorSubtitle.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
this._pnlColorSubtitle.Location = new System.Drawing.Point(146, 74);
this._pnlColorSubtitle.Name = "_pnlColorSubtitle";
this.localizer1.SetProperty(this._pnlColorSubtitle, null);
this.localizer1.SetResourceID(this._pnlColorSubtitle, null);
this._pnlColorSubtitle.Size = new System.Drawing.Size(24, 14);
this._pnlColorSubtitle.TabIndex = 1;
this._pnlColorSubtitle.Visible = false;
this._pnlColorSubtitle.Click += new System.EventHandler(this.pnlColor_Click);
// 
// _pnlColorSeparator
// 
this._pnlColorSeparator.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
this._pnlColorSeparator.Location = new System.Drawing.Point(146, 94);
this._pnlColorSeparator.Name = "_pnlColorSeparator";
this.localizer1.SetProperty(this._pnlColorSeparator, null);
this.localizer1.SetResourceID(this._pnlColorSeparator, null);
this._pnlColorSeparator.Size = new System.Drawing.Size(24, 14);
this._pnlColorSeparator.TabIndex = 1;
this._pnlColorSeparator.Visible = false;
this._pnlColorSeparator.Click += new System.EventHandler(this.pnlColor_Click);
// 
// label29
// 
this.label29.AutoSize = true;
this.label29.Location = new System.Drawing.Point(176, 77);
this.label29.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label29.Name = "label29";
this.localizer1.SetProperty(this.label29, "Text");
this.localizer1.SetResourceID(this.label29, null);
this.label29.Size = new System.Drawing.Size(162, 13);
this.label29.TabIndex = 0;
this.label29.Text = "(Cliquez pour changer la couleur)";
this.label29.Visible = false;
// 
// label30
// 
this.label30.AutoSize = true;
this.label30.Location = new System.Drawing.Point(176, 97);
this.label30.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label30.Name = "label30";
this.localizer1.SetProperty(this.label30, "Text");
this.localizer1.SetResourceID(this.label30, null);
this.label30.Size = new System.Drawing.Size(162, 13);
this.label30.TabIndex = 0;
this.label30.Text = "(Cliquez pour changer la couleur)";
this.label30.Visible = false;
// 
// label3
// 
this.label3.AutoSize = true;
this.label3.Location = new System.Drawing.Point(3, 117);
this.label3.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label3.Name = "label3";
this.localizer1.SetProperty(this.label3, null);
this.localizer1.SetResourceID(this.label3, "VApplicationConfig_Colors_Font");
this.label3.Size = new System.Drawing.Size(28, 13);
this.label3.TabIndex = 0;
this.label3.Text = "Font";
this.label3.Visible = false;
// 
// _btnFont
// 
this._btnFont.AutoSize = true;
this._btnFont.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
this._btnFont.Enabled = false;
this._btnFont.Location = new System.Drawing.Point(146, 114);
this._btnFont.MaximumSize = new System.Drawing.Size(0, 20);
this._btnFont.Name = "_btnFont";
this.localizer1.SetProperty(this._btnFont, "Text");
this.localizer1.SetResourceID(this._btnFont, null);
this._btnFont.Size = new System.Drawing.Size(24, 20);
this._btnFont.TabIndex = 8;
this._btnFont.Text = "...";
this._btnFont.UseVisualStyleBackColor = true;
this._btnFont.Visible = false;
this._btnFont.Click += new System.EventHandler(this.ChooseNewFont);
// 
// _chkFont
// 
this._chkFont.AutoSize = true;
this._chkFont.BorderColor = System.Drawing.SystemColors.ControlText;
this._chkFont.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
this._chkFont.BorderColorHover = System.Drawing.SystemColors.Highlight;
this._chkFont.ForeColorOff = System.Drawing.SystemColors.ControlText;
this._chkFont.Location = new System.Drawing.Point(74, 114);
this._chkFont.Name = "_chkFont";
this._chkFont.OffColor = System.Drawing.Color.Silver;
this._chkFont.OnColor = System.Drawing.Color.LimeGreen;
this.localizer1.SetProperty(this._chkFont, "Text");
this.localizer1.SetResourceID(this._chkFont, null);
this._chkFont.Size = new System.Drawing.Size(33, 18);
this._chkFont.TabIndex = 10;
this._chkFont.Text = "Off";
this._chkFont.UseSelectable = true;
this._chkFont.UseVisualStyleBackColor = true;
this._chkFont.Visible = false;
this._chkFont.CheckedChanged += new System.EventHandler(this.GrpUserFontCheckedChanged);
// 
// _lblDensity
// 
this._lblDensity.AutoSize = true;
this._lblDensity.Location = new System.Drawing.Point(3, 57);
this._lblDensity.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblDensity.Name = "_lblDensity";
this.localizer1.SetProperty(this._lblDensity, null);
this.localizer1.SetResourceID(this._lblDensity, "_.preferences.density");
this._lblDensity.Size = new System.Drawing.Size(27, 13);
this._lblDensity.TabIndex = 0;
this._lblDensity.Text = "Densité";
// 
// _chkDensity
// 
this._chkDensity.AutoSize = true;
this._chkDensity.BorderColor = System.Drawing.SystemColors.ControlText;
this._chkDensity.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
this._chkDensity.BorderColorHover = System.Drawing.SystemColors.Highlight;
this._chkDensity.ForeColorOff = System.Drawing.SystemColors.ControlText;
this._chkDensity.Location = new System.Drawing.Point(74, 54);
this._chkDensity.Name = "_chkDensity";
this._chkDensity.OffColor = System.Drawing.Color.Silver;
this._chkDensity.OnColor = System.Drawing.Color.LimeGreen;
this.localizer1.SetProperty(this._chkDensity, "_.preferences.density");
this.localizer1.SetResourceID(this._chkDensity, null);
this._chkDensity.Size = new System.Drawing.Size(33, 18);
this._chkDensity.TabIndex = 4;
this._chkDensity.Text = "";
this._chkDensity.UseSelectable = true;
this._chkDensity.UseVisualStyleBackColor = true;
// 
// _lblThemeMode
// 
this._lblThemeMode.AutoSize = true;
this._lblThemeMode.Location = new System.Drawing.Point(3, 81);
this._lblThemeMode.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblThemeMode.Name = "_lblTheme";
this.localizer1.SetProperty(this._lblThemeMode, null);
this.localizer1.SetResourceID(this._lblThemeMode, "_.preferences.themeMode");
this._lblThemeMode.Size = new System.Drawing.Size(27, 13);
this._lblThemeMode.TabIndex = 11;
this._lblThemeMode.Text = "Type de thème";
// 
// _chkThemeMode
// 
this._chkThemeMode.AutoSize = true;
this._chkThemeMode.BorderColor = System.Drawing.SystemColors.ControlText;
this._chkThemeMode.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
this._chkThemeMode.BorderColorHover = System.Drawing.SystemColors.Highlight;
this._chkThemeMode.ForeColorOff = System.Drawing.SystemColors.ControlText;
this._chkThemeMode.Location = new System.Drawing.Point(74, 54);
this._chkThemeMode.Name = "_chkThemeMode";
this._chkThemeMode.OffColor = System.Drawing.Color.Silver;
this._chkThemeMode.OffText = TranslationManager.Default.t("_.thememode.label.light");
this._chkThemeMode.OnColor = System.Drawing.Color.LimeGreen;
this._chkThemeMode.OnText = TranslationManager.Default.t("_.thememode.label.dark");
this.localizer1.SetProperty(this._chkThemeMode, "_.preferences.themeMode");
this.localizer1.SetResourceID(this._chkThemeMode, null);
this._chkThemeMode.Size = new System.Drawing.Size(33, 18);
this._chkThemeMode.TabIndex = 4;
this._chkThemeMode.Text = "";
this._chkThemeMode.UseSelectable = true;
this._chkThemeMode.UseVisualStyleBackColor = true;
// 
// _lblDarkTheme
// 
this._lblDarkTheme.AutoSize = true;
this._lblDarkTheme.Location = new System.Drawing.Point(3, 81);
this._lblDarkTheme.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblDarkTheme.Name = "_lblDarkTheme";
this.localizer1.SetProperty(this._lblDarkTheme, null);
this.localizer1.SetResourceID(this._lblDarkTheme, "_.preferences.darkTheme");
this._lblDarkTheme.Size = new System.Drawing.Size(27, 13);
this._lblDarkTheme.TabIndex = 11;
this._lblDarkTheme.Text = "Thème sombre";
// 
// _cmbDarkTheme
// 
this._cmbDarkTheme.AllowTypeAllSymbols = false;
this._cmbDarkTheme.AutoSize = true;
this._cmbDarkTheme.AutoSizeDropDown = true;
this._cmbDarkTheme.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
this._cmbDarkTheme.ChangedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
this._cmbDarkTheme.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this._cmbDarkTheme.DropDownWidth = 56;
this._cmbDarkTheme.FocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(255)))));
this._cmbDarkTheme.FormattingEnabled = true;
this._cmbDarkTheme.ImageList = null;
this._cmbDarkTheme.Location = new System.Drawing.Point(74, 78);
this._cmbDarkTheme.MinimumSize = new System.Drawing.Size(73, 0);
this._cmbDarkTheme.Name = "_cmbDarkTheme";
this.localizer1.SetProperty(this._cmbDarkTheme, null);
this.localizer1.SetResourceID(this._cmbDarkTheme, "_.preferences.darkTheme");
this._cmbDarkTheme.Size = new System.Drawing.Size(73, 21);
this._cmbDarkTheme.TabIndex = 12;
this._cmbDarkTheme.Text = "";
// 
// _lblLightTheme
// 
this._lblLightTheme.AutoSize = true;
this._lblLightTheme.Location = new System.Drawing.Point(3, 81);
this._lblLightTheme.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblLightTheme.Name = "_lblLightTheme";
this.localizer1.SetProperty(this._lblLightTheme, null);
this.localizer1.SetResourceID(this._lblLightTheme, "_.preferences.lightTheme");
this._lblLightTheme.Size = new System.Drawing.Size(27, 13);
this._lblLightTheme.TabIndex = 11;
this._lblLightTheme.Text = "Thème";
// 
// _cmbLightTheme
// 
this._cmbLightTheme.AllowTypeAllSymbols = false;
this._cmbLightTheme.AutoSize = true;
this._cmbLightTheme.AutoSizeDropDown = true;
this._cmbLightTheme.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
this._cmbLightTheme.ChangedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
this._cmbLightTheme.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this._cmbLightTheme.DropDownWidth = 56;
this._cmbLightTheme.FocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(255)))));
this._cmbLightTheme.FormattingEnabled = true;
this._cmbLightTheme.ImageList = null;
this._cmbLightTheme.Location = new System.Drawing.Point(74, 78);
this._cmbLightTheme.MinimumSize = new System.Drawing.Size(73, 0);
this._cmbLightTheme.Name = "_cmbLightTheme";
this.localizer1.SetProperty(this._cmbLightTheme, null);
this.localizer1.SetResourceID(this._cmbLightTheme, "_.preferences.lightTheme");
this._cmbLightTheme.Size = new System.Drawing.Size(73, 21);
this._cmbLightTheme.TabIndex = 12;
this._cmbLightTheme.Text = "";
// 
// _tabEcho
// 
this._tabEcho.Controls.Add(this._pnlEcho);
this._tabEcho.Location = new System.Drawing.Point(4, 22);
this._tabEcho.Name = "_tabEcho";
this._tabEcho.Padding = new System.Windows.Forms.Padding(3);
this.localizer1.SetProperty(this._tabEcho, null);
this.localizer1.SetResourceID(this._tabEcho, "VApplicationConfig_EchoFilter_Title");
this._tabEcho.Size = new System.Drawing.Size(738, 390);
this._tabEcho.TabIndex = 1;
this._tabEcho.Text = "Création du filtre d\'écho";
this._tabEcho.UseVisualStyleBackColor = true;
// 
// _pnlEcho
// 
this._pnlEcho.ColumnCount = 2;
this._pnlEcho.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
this._pnlEcho.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
this._pnlEcho.Controls.Add(this.label1, 0, 1);
this._pnlEcho.Controls.Add(this.label2, 0, 2);
this._pnlEcho.Controls.Add(this._txtEchoPercent, 1, 1);
this._pnlEcho.Controls.Add(this._txtEchoMarginX, 1, 2);
this._pnlEcho.Controls.Add(this._lblEchoMarginY, 0, 3);
this._pnlEcho.Controls.Add(this._txtEchoMarginY, 1, 3);
this._pnlEcho.Controls.Add(this.label11, 0, 0);
this._pnlEcho.Controls.Add(this.label12, 0, 4);
this._pnlEcho.Controls.Add(this._txtEchoEdgesTreshold, 1, 4);
this._pnlEcho.Dock = System.Windows.Forms.DockStyle.Fill;
this._pnlEcho.Location = new System.Drawing.Point(3, 3);
this._pnlEcho.Name = "_pnlEcho";
this.localizer1.SetProperty(this._pnlEcho, null);
this.localizer1.SetResourceID(this._pnlEcho, null);
this._pnlEcho.RowCount = 6;
this._pnlEcho.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
this._pnlEcho.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlEcho.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlEcho.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlEcho.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlEcho.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
this._pnlEcho.Size = new System.Drawing.Size(732, 384);
this._pnlEcho.TabIndex = 0;
// 
// label1
// 
this.label1.AutoSize = true;
this.label1.Location = new System.Drawing.Point(3, 26);
this.label1.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label1.Name = "label1";
this.localizer1.SetProperty(this.label1, null);
this.localizer1.SetResourceID(this.label1, "VApplicationConfig_EchoFilter_Percent");
this.label1.Size = new System.Drawing.Size(141, 13);
this.label1.TabIndex = 0;
this.label1.Text = "Pourcentage à garder (en Y)";
// 
// label2
// 
this.label2.AutoSize = true;
this.label2.Location = new System.Drawing.Point(3, 52);
this.label2.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label2.Name = "label2";
this.localizer1.SetProperty(this.label2, null);
this.localizer1.SetResourceID(this.label2, "VApplicationConfig_EchoFilter_MarginX");
this.label2.Size = new System.Drawing.Size(143, 13);
this.label2.TabIndex = 0;
this.label2.Text = "Applatissement en mm (en X)";
// 
// _txtEchoPercent
// 
this._txtEchoPercent.InterceptArrowKeys = false;
this._txtEchoPercent.Location = new System.Drawing.Point(171, 23);
this._txtEchoPercent.Name = "_txtEchoPercent";
this.localizer1.SetProperty(this._txtEchoPercent, "Text");
this.localizer1.SetResourceID(this._txtEchoPercent, null);
this._txtEchoPercent.SelectionLength = 0;
this._txtEchoPercent.SelectionStart = 0;
this._txtEchoPercent.Size = new System.Drawing.Size(52, 20);
this._txtEchoPercent.TabIndex = 1;
this._txtEchoPercent.ValidateOnTyping = false;
this._txtEchoPercent.Value = new decimal(new int[] {
50,
0,
0,
0});
// 
// _txtEchoMarginX
// 
this._txtEchoMarginX.InterceptArrowKeys = false;
this._txtEchoMarginX.Location = new System.Drawing.Point(171, 49);
this._txtEchoMarginX.Name = "_txtEchoMarginX";
this.localizer1.SetProperty(this._txtEchoMarginX, "Text");
this.localizer1.SetResourceID(this._txtEchoMarginX, null);
this._txtEchoMarginX.SelectionLength = 0;
this._txtEchoMarginX.SelectionStart = 0;
this._txtEchoMarginX.Size = new System.Drawing.Size(52, 20);
this._txtEchoMarginX.TabIndex = 2;
this._txtEchoMarginX.ValidateOnTyping = false;
this._txtEchoMarginX.Value = new decimal(new int[] {
20,
0,
0,
0});
// 
// _lblEchoMarginY
// 
this._lblEchoMarginY.AutoSize = true;
this._lblEchoMarginY.Location = new System.Drawing.Point(3, 78);
this._lblEchoMarginY.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblEchoMarginY.Name = "_lblEchoMarginY";
this.localizer1.SetProperty(this._lblEchoMarginY, null);
this.localizer1.SetResourceID(this._lblEchoMarginY, "VApplicationConfig_EchoFilter_MarginY");
this._lblEchoMarginY.Size = new System.Drawing.Size(152, 13);
this._lblEchoMarginY.TabIndex = 0;
this._lblEchoMarginY.Text = "Marge à ajouter à l\'écho (en Y)";
// 
// _txtEchoMarginY
// 
this._txtEchoMarginY.InterceptArrowKeys = false;
this._txtEchoMarginY.Location = new System.Drawing.Point(171, 75);
this._txtEchoMarginY.Minimum = new decimal(new int[] {
100,
0,
0,
-2147483648});
this._txtEchoMarginY.Name = "_txtEchoMarginY";
this.localizer1.SetProperty(this._txtEchoMarginY, "Text");
this.localizer1.SetResourceID(this._txtEchoMarginY, null);
this._txtEchoMarginY.SelectionLength = 0;
this._txtEchoMarginY.SelectionStart = 0;
this._txtEchoMarginY.Size = new System.Drawing.Size(52, 20);
this._txtEchoMarginY.TabIndex = 2;
this._txtEchoMarginY.ValidateOnTyping = false;
// 
// label11
// 
this.label11.AutoSize = true;
this._pnlEcho.SetColumnSpan(this.label11, 2);
this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
this.label11.Location = new System.Drawing.Point(3, 0);
this.label11.Name = "label11";
this.localizer1.SetProperty(this.label11, null);
this.localizer1.SetResourceID(this.label11, "VApplicationConfig_EchoFilter_Expert");
this.label11.Size = new System.Drawing.Size(305, 13);
this.label11.TabIndex = 3;
this.label11.Text = "Vous devez être expert pour modifier ces paramètres";
// 
// label12
// 
this.label12.AutoSize = true;
this.label12.Location = new System.Drawing.Point(3, 104);
this.label12.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label12.Name = "label12";
this.localizer1.SetProperty(this.label12, null);
this.localizer1.SetResourceID(this.label12, "VApplicationConfig_EchoFilter_EdgeTreshold");
this.label12.Size = new System.Drawing.Size(162, 13);
this.label12.TabIndex = 0;
this.label12.Text = "Seuil de détection des Obstacles";
// 
// _txtEchoEdgesTreshold
// 
this._txtEchoEdgesTreshold.InterceptArrowKeys = false;
this._txtEchoEdgesTreshold.Location = new System.Drawing.Point(171, 101);
this._txtEchoEdgesTreshold.Name = "_txtEchoEdgesTreshold";
this.localizer1.SetProperty(this._txtEchoEdgesTreshold, "Text");
this.localizer1.SetResourceID(this._txtEchoEdgesTreshold, null);
this._txtEchoEdgesTreshold.SelectionLength = 0;
this._txtEchoEdgesTreshold.SelectionStart = 0;
this._txtEchoEdgesTreshold.Size = new System.Drawing.Size(52, 20);
this._txtEchoEdgesTreshold.TabIndex = 1;
this._txtEchoEdgesTreshold.ValidateOnTyping = false;
this._txtEchoEdgesTreshold.Value = new decimal(new int[] {
50,
0,
0,
0});
// 
// _tabLanguage
// 
this._tabLanguage.Controls.Add(this.tableLayoutPanel1);
this._tabLanguage.Location = new System.Drawing.Point(4, 22);
this._tabLanguage.Name = "_tabLanguage";
this.localizer1.SetProperty(this._tabLanguage, null);
this.localizer1.SetResourceID(this._tabLanguage, "VApplicationConfig_Language_Title");
this._tabLanguage.Size = new System.Drawing.Size(738, 390);
this._tabLanguage.TabIndex = 2;
this._tabLanguage.Text = "Langue";
this._tabLanguage.UseVisualStyleBackColor = true;
// 
// tableLayoutPanel1
// 
this.tableLayoutPanel1.ColumnCount = 2;
this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
this.tableLayoutPanel1.Controls.Add(this._cbLanguage, 1, 0);
this.tableLayoutPanel1.Controls.Add(this.label19, 0, 0);
this.tableLayoutPanel1.Controls.Add(this.label20, 0, 1);
this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
this.tableLayoutPanel1.Name = "tableLayoutPanel1";
this.localizer1.SetProperty(this.tableLayoutPanel1, null);
this.localizer1.SetResourceID(this.tableLayoutPanel1, null);
this.tableLayoutPanel1.RowCount = 2;
this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
this.tableLayoutPanel1.Size = new System.Drawing.Size(738, 390);
this.tableLayoutPanel1.TabIndex = 0;
// 
// _cbLanguage
// 
this._cbLanguage.AllowTypeAllSymbols = false;
this._cbLanguage.AutoSize = true;
this._cbLanguage.AutoSizeDropDown = true;
this._cbLanguage.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
this._cbLanguage.ChangedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
this._cbLanguage.DisplayMember = "NativeName";
this._cbLanguage.DropDownWidth = 56;
this._cbLanguage.FocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(255)))));
this._cbLanguage.FormattingEnabled = true;
this._cbLanguage.ImageList = null;
this._cbLanguage.Location = new System.Drawing.Point(52, 3);
this._cbLanguage.MinimumSize = new System.Drawing.Size(73, 0);
this._cbLanguage.Name = "_cbLanguage";
this.localizer1.SetProperty(this._cbLanguage, "Text");
this.localizer1.SetResourceID(this._cbLanguage, null);
this._cbLanguage.Size = new System.Drawing.Size(73, 21);
this._cbLanguage.TabIndex = 2;
this._cbLanguage.WriteValueOnItemChanged = true;
// 
// label19
// 
this.label19.AutoSize = true;
this.label19.Location = new System.Drawing.Point(3, 6);
this.label19.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label19.Name = "label19";
this.localizer1.SetProperty(this.label19, null);
this.localizer1.SetResourceID(this.label19, "VApplicationConfig_Language_Label_Language");
this.label19.Size = new System.Drawing.Size(43, 13);
this.label19.TabIndex = 0;
this.label19.Text = "Langue";
// 
// label20
// 
this.label20.AutoSize = true;
this.tableLayoutPanel1.SetColumnSpan(this.label20, 2);
this.label20.Location = new System.Drawing.Point(3, 37);
this.label20.Margin = new System.Windows.Forms.Padding(3, 10, 3, 0);
this.label20.Name = "label20";
this.localizer1.SetProperty(this.label20, null);
this.localizer1.SetResourceID(this.label20, "VApplicationConfig_Language_Label_Warning");
this.label20.Size = new System.Drawing.Size(596, 13);
this.label20.TabIndex = 1;
this.label20.Text = "Après avoir modifié la langue de l\'interface, vous devez redémarrer l\'application" +
    " pour que les paramètres soient pris en compte";
// 
// tabPage2
// 
this.tabPage2.Controls.Add(this._pnlMisc);
this.tabPage2.Location = new System.Drawing.Point(4, 22);
this.tabPage2.Name = "tabPage2";
this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
this.localizer1.SetProperty(this.tabPage2, "Text");
this.localizer1.SetResourceID(this.tabPage2, null);
this.tabPage2.Size = new System.Drawing.Size(738, 390);
this.tabPage2.TabIndex = 3;
this.tabPage2.Text = "Misc.";
this.tabPage2.UseVisualStyleBackColor = true;
// 
// _pnlMisc
// 
this._pnlMisc.AutoScroll = true;
this._pnlMisc.ColumnCount = 4;
this._pnlMisc.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
this._pnlMisc.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
this._pnlMisc.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
this._pnlMisc.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
this._pnlMisc.Controls.Add(this._txtAdvanced, 1, 15);
this._pnlMisc.Controls.Add(this._cmbAdvanced, 0, 15);
this._pnlMisc.Controls.Add(this._chkReceiveParamsInMultiPart, 1, 8);
this._pnlMisc.Controls.Add(this.label21, 0, 6);
this._pnlMisc.Controls.Add(this.label22, 0, 7);
this._pnlMisc.Controls.Add(this._txtStayConnectedBridgeBox, 1, 6);
this._pnlMisc.Controls.Add(this._txtStayConnectedSensor, 1, 7);
this._pnlMisc.Controls.Add(this.label24, 0, 4);
this._pnlMisc.Controls.Add(this.label25, 0, 9);
this._pnlMisc.Controls.Add(this.label26, 0, 5);
this._pnlMisc.Controls.Add(this.label23, 0, 8);
this._pnlMisc.Controls.Add(this._chkBackgroundSearchWiji, 1, 9);
this._pnlMisc.Controls.Add(this.label31, 0, 10);
this._pnlMisc.Controls.Add(this._chkSearchSensorsOnGSMBoxStartup, 1, 10);
this._pnlMisc.Controls.Add(this.label32, 0, 0);
this._pnlMisc.Controls.Add(this.label33, 0, 1);
this._pnlMisc.Controls.Add(this._txtSavedDataPath, 1, 0);
this._pnlMisc.Controls.Add(this._txtFirmwarePath, 1, 1);
this._pnlMisc.Controls.Add(this._btnSavedDataPath, 2, 0);
this._pnlMisc.Controls.Add(this._btnFirmwarePath, 2, 1);
this._pnlMisc.Controls.Add(this.label34, 0, 11);
this._pnlMisc.Controls.Add(this._chkHideOnTheFlyRetrieval, 1, 11);
this._pnlMisc.Controls.Add(this.label86, 0, 12);
this._pnlMisc.Controls.Add(this._chkCutEchoOnMax, 1, 12);
this._pnlMisc.Controls.Add(this.flowLayoutPanel2, 1, 2);
this._pnlMisc.Controls.Add(this.label36, 0, 3);
this._pnlMisc.Controls.Add(this._chkAllowSpecificTimezone, 1, 3);
this._pnlMisc.Controls.Add(this.label35, 0, 2);
this._pnlMisc.Controls.Add(this._btnClearFirmwarePath, 3, 1);
this._pnlMisc.Controls.Add(this.label37, 0, 13);
this._pnlMisc.Controls.Add(this._txtMaxAsyncMeasures, 1, 13);
this._pnlMisc.Controls.Add(this.label4, 0, 14);
this._pnlMisc.Controls.Add(this._chkTestSendFiles, 1, 14);
this._pnlMisc.Controls.Add(this.labelAllowPasswordSaving, 0, 16);
this._pnlMisc.Controls.Add(this._checkBoxAllowPasswordSaving, 1, 16);
this._pnlMisc.Controls.Add(this._btnAdvancedRemove, 3, 15);
this._pnlMisc.Controls.Add(this._btnAdvancedEdit, 2, 15);
this._pnlMisc.Dock = System.Windows.Forms.DockStyle.Fill;
this._pnlMisc.Location = new System.Drawing.Point(3, 3);
this._pnlMisc.Name = "_pnlMisc";
this.localizer1.SetProperty(this._pnlMisc, null);
this.localizer1.SetResourceID(this._pnlMisc, null);
this._pnlMisc.RowCount = 17;
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle());
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
this._pnlMisc.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
this._pnlMisc.Size = new System.Drawing.Size(732, 384);
this._pnlMisc.TabIndex = 1;
// 
// _txtAdvanced
// 
this._txtAdvanced.AllowEmpty = true;
this._txtAdvanced.BackColor = System.Drawing.SystemColors.Window;
this._txtAdvanced.Dock = System.Windows.Forms.DockStyle.Top;
this._txtAdvanced.Location = new System.Drawing.Point(189, 326);
this._txtAdvanced.Name = "_txtAdvanced";
this.localizer1.SetProperty(this._txtAdvanced, null);
this._txtAdvanced.ReadOnly = true;
this.localizer1.SetResourceID(this._txtAdvanced, null);
this._txtAdvanced.Size = new System.Drawing.Size(480, 20);
this._txtAdvanced.TabIndex = 11;
// 
// _cmbAdvanced
// 
this._cmbAdvanced.AllowTypeAllSymbols = true;
this._cmbAdvanced.AutoSize = true;
this._cmbAdvanced.AutoSizeDropDown = true;
this._cmbAdvanced.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
this._cmbAdvanced.ChangedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
this._cmbAdvanced.DropDownWidth = 10;
this._cmbAdvanced.FocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(255)))));
this._cmbAdvanced.ImageList = null;
this._cmbAdvanced.Location = new System.Drawing.Point(3, 326);
this._cmbAdvanced.MinimumSize = new System.Drawing.Size(73, 0);
this._cmbAdvanced.Name = "_cmbAdvanced";
this.localizer1.SetProperty(this._cmbAdvanced, "Text");
this.localizer1.SetResourceID(this._cmbAdvanced, null);
this._cmbAdvanced.Size = new System.Drawing.Size(180, 21);
this._cmbAdvanced.Sorted = true;
this._cmbAdvanced.TabIndex = 10;
this._cmbAdvanced.Tag = "";
this._cmbAdvanced.WriteValueOnItemChanged = true;
this._cmbAdvanced.SelectedIndexChanged += new System.EventHandler(this.onChangeAdvancedDelegate);
// 
// _chkReceiveParamsInMultiPart
// 
this._chkReceiveParamsInMultiPart.AutoSize = true;
this._chkReceiveParamsInMultiPart.Location = new System.Drawing.Point(189, 183);
this._chkReceiveParamsInMultiPart.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._chkReceiveParamsInMultiPart.Name = "_chkReceiveParamsInMultiPart";
this.localizer1.SetProperty(this._chkReceiveParamsInMultiPart, null);
this.localizer1.SetResourceID(this._chkReceiveParamsInMultiPart, null);
this._chkReceiveParamsInMultiPart.Size = new System.Drawing.Size(15, 14);
this._chkReceiveParamsInMultiPart.TabIndex = 4;
this._chkReceiveParamsInMultiPart.UseVisualStyleBackColor = true;
// 
// label21
// 
this.label21.AutoSize = true;
this.label21.Location = new System.Drawing.Point(3, 131);
this.label21.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label21.Name = "label21";
this.localizer1.SetProperty(this.label21, "Text");
this.localizer1.SetResourceID(this.label21, null);
this.label21.Size = new System.Drawing.Size(146, 13);
this.label21.TabIndex = 0;
this.label21.Text = "Stay Connected on GSM Box";
// 
// label22
// 
this.label22.AutoSize = true;
this.label22.Location = new System.Drawing.Point(3, 157);
this.label22.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label22.Name = "label22";
this.localizer1.SetProperty(this.label22, "Text");
this.localizer1.SetResourceID(this.label22, null);
this.label22.Size = new System.Drawing.Size(132, 13);
this.label22.TabIndex = 0;
this.label22.Text = "Stay Connected on sensor";
// 
// _txtStayConnectedBridgeBox
// 
this._txtStayConnectedBridgeBox.InterceptArrowKeys = false;
this._txtStayConnectedBridgeBox.Location = new System.Drawing.Point(189, 128);
this._txtStayConnectedBridgeBox.Maximum = new decimal(new int[] {
100000000,
0,
0,
0});
this._txtStayConnectedBridgeBox.Name = "_txtStayConnectedBridgeBox";
this.localizer1.SetProperty(this._txtStayConnectedBridgeBox, "Text");
this.localizer1.SetResourceID(this._txtStayConnectedBridgeBox, null);
this._txtStayConnectedBridgeBox.SelectionLength = 0;
this._txtStayConnectedBridgeBox.SelectionStart = 0;
this._txtStayConnectedBridgeBox.Size = new System.Drawing.Size(87, 20);
this._txtStayConnectedBridgeBox.TabIndex = 1;
this._txtStayConnectedBridgeBox.ValidateOnTyping = false;
this._txtStayConnectedBridgeBox.Value = new decimal(new int[] {
120000,
0,
0,
0});
// 
// _txtStayConnectedSensor
// 
this._txtStayConnectedSensor.InterceptArrowKeys = false;
this._txtStayConnectedSensor.Location = new System.Drawing.Point(189, 154);
this._txtStayConnectedSensor.Maximum = new decimal(new int[] {
100000000,
0,
0,
0});
this._txtStayConnectedSensor.Name = "_txtStayConnectedSensor";
this.localizer1.SetProperty(this._txtStayConnectedSensor, "Text");
this.localizer1.SetResourceID(this._txtStayConnectedSensor, null);
this._txtStayConnectedSensor.SelectionLength = 0;
this._txtStayConnectedSensor.SelectionStart = 0;
this._txtStayConnectedSensor.Size = new System.Drawing.Size(87, 20);
this._txtStayConnectedSensor.TabIndex = 2;
this._txtStayConnectedSensor.ValidateOnTyping = false;
this._txtStayConnectedSensor.Value = new decimal(new int[] {
45000,
0,
0,
0});
// 
// label24
// 
this.label24.AutoSize = true;
this._pnlMisc.SetColumnSpan(this.label24, 3);
this.label24.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
this.label24.Location = new System.Drawing.Point(3, 99);
this.label24.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
this.label24.Name = "label24";
this.localizer1.SetProperty(this.label24, null);
this.localizer1.SetResourceID(this.label24, "VApplicationConfig_EchoFilter_Expert");
this.label24.Size = new System.Drawing.Size(305, 13);
this.label24.TabIndex = 3;
this.label24.Text = "Vous devez être expert pour modifier ces paramètres";
// 
// label25
// 
this.label25.AutoSize = true;
this.label25.Location = new System.Drawing.Point(3, 203);
this.label25.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label25.Name = "label25";
this.localizer1.SetProperty(this.label25, "Text");
this.localizer1.SetResourceID(this.label25, null);
this.label25.Size = new System.Drawing.Size(122, 13);
this.label25.TabIndex = 0;
this.label25.Text = "Background Search Wiji";
// 
// label26
// 
this.label26.AutoSize = true;
this._pnlMisc.SetColumnSpan(this.label26, 2);
this.label26.Location = new System.Drawing.Point(3, 112);
this.label26.Name = "label26";
this.localizer1.SetProperty(this.label26, "Text");
this.localizer1.SetResourceID(this.label26, null);
this.label26.Size = new System.Drawing.Size(222, 13);
this.label26.TabIndex = 3;
this.label26.Text = "Connexion time without activity in milliseconds";
// 
// label23
// 
this.label23.AutoSize = true;
this.label23.Location = new System.Drawing.Point(3, 183);
this.label23.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label23.Name = "label23";
this.localizer1.SetProperty(this.label23, "Text");
this.localizer1.SetResourceID(this.label23, null);
this.label23.Size = new System.Drawing.Size(141, 13);
this.label23.TabIndex = 0;
this.label23.Text = "Receive Params In MultiPart";
// 
// _chkBackgroundSearchWiji
// 
this._chkBackgroundSearchWiji.AutoSize = true;
this._chkBackgroundSearchWiji.Location = new System.Drawing.Point(189, 203);
this._chkBackgroundSearchWiji.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._chkBackgroundSearchWiji.Name = "_chkBackgroundSearchWiji";
this.localizer1.SetProperty(this._chkBackgroundSearchWiji, null);
this.localizer1.SetResourceID(this._chkBackgroundSearchWiji, null);
this._chkBackgroundSearchWiji.Size = new System.Drawing.Size(15, 14);
this._chkBackgroundSearchWiji.TabIndex = 5;
this._chkBackgroundSearchWiji.UseVisualStyleBackColor = true;
// 
// label31
// 
this.label31.AutoSize = true;
this.label31.Location = new System.Drawing.Point(3, 223);
this.label31.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label31.Name = "label31";
this.localizer1.SetProperty(this.label31, "Text");
this.localizer1.SetResourceID(this.label31, null);
this.label31.Size = new System.Drawing.Size(180, 13);
this.label31.TabIndex = 0;
this.label31.Text = "Search Sensors on GSM Box startup";
// 
// _chkSearchSensorsOnGSMBoxStartup
// 
this._chkSearchSensorsOnGSMBoxStartup.AutoSize = true;
this._chkSearchSensorsOnGSMBoxStartup.Location = new System.Drawing.Point(189, 223);
this._chkSearchSensorsOnGSMBoxStartup.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._chkSearchSensorsOnGSMBoxStartup.Name = "_chkSearchSensorsOnGSMBoxStartup";
this.localizer1.SetProperty(this._chkSearchSensorsOnGSMBoxStartup, null);
this.localizer1.SetResourceID(this._chkSearchSensorsOnGSMBoxStartup, null);
this._chkSearchSensorsOnGSMBoxStartup.Size = new System.Drawing.Size(15, 14);
this._chkSearchSensorsOnGSMBoxStartup.TabIndex = 4;
this._chkSearchSensorsOnGSMBoxStartup.UseVisualStyleBackColor = true;
// 
// label32
// 
this.label32.AutoSize = true;
this.label32.Location = new System.Drawing.Point(3, 6);
this.label32.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label32.Name = "label32";
this.localizer1.SetProperty(this.label32, "Text");
this.localizer1.SetResourceID(this.label32, null);
this.label32.Size = new System.Drawing.Size(86, 13);
this.label32.TabIndex = 0;
this.label32.Text = "Saved data path";
this.label32.Visible = false;
// 
// label33
// 
this.label33.AutoSize = true;
this.label33.Location = new System.Drawing.Point(3, 32);
this.label33.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label33.Name = "label33";
this.localizer1.SetProperty(this.label33, "Text");
this.localizer1.SetResourceID(this.label33, null);
this.label33.Size = new System.Drawing.Size(73, 13);
this.label33.TabIndex = 0;
this.label33.Text = "Firmware path";
// 
// _txtSavedDataPath
// 
this._txtSavedDataPath.AllowEmpty = true;
this._txtSavedDataPath.BackColor = System.Drawing.SystemColors.Window;
this._txtSavedDataPath.Dock = System.Windows.Forms.DockStyle.Top;
this._txtSavedDataPath.Location = new System.Drawing.Point(189, 3);
this._txtSavedDataPath.Name = "_txtSavedDataPath";
this.localizer1.SetProperty(this._txtSavedDataPath, null);
this._txtSavedDataPath.ReadOnly = true;
this.localizer1.SetResourceID(this._txtSavedDataPath, null);
this._txtSavedDataPath.Size = new System.Drawing.Size(480, 20);
this._txtSavedDataPath.TabIndex = 6;
this._txtSavedDataPath.Visible = false;
// 
// _txtFirmwarePath
// 
this._txtFirmwarePath.AllowEmpty = true;
this._txtFirmwarePath.BackColor = System.Drawing.SystemColors.Window;
this._txtFirmwarePath.Dock = System.Windows.Forms.DockStyle.Top;
this._txtFirmwarePath.Location = new System.Drawing.Point(189, 29);
this._txtFirmwarePath.Name = "_txtFirmwarePath";
this.localizer1.SetProperty(this._txtFirmwarePath, null);
this._txtFirmwarePath.ReadOnly = true;
this.localizer1.SetResourceID(this._txtFirmwarePath, null);
this._txtFirmwarePath.Size = new System.Drawing.Size(480, 20);
this._txtFirmwarePath.TabIndex = 6;
// 
// _btnSavedDataPath
// 
this._btnSavedDataPath.AutoSize = true;
this._btnSavedDataPath.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
this._btnSavedDataPath.Location = new System.Drawing.Point(675, 3);
this._btnSavedDataPath.MaximumSize = new System.Drawing.Size(0, 20);
this._btnSavedDataPath.Name = "_btnSavedDataPath";
this.localizer1.SetProperty(this._btnSavedDataPath, "Text");
this.localizer1.SetResourceID(this._btnSavedDataPath, null);
this._btnSavedDataPath.Size = new System.Drawing.Size(26, 20);
this._btnSavedDataPath.TabIndex = 7;
this._btnSavedDataPath.Text = "...";
this._btnSavedDataPath.UseVisualStyleBackColor = true;
this._btnSavedDataPath.Visible = false;
this._btnSavedDataPath.Click += new System.EventHandler(this.Btn_folder_dataClick);
// 
// _btnFirmwarePath
// 
this._btnFirmwarePath.AutoSize = true;
this._btnFirmwarePath.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
this._btnFirmwarePath.Location = new System.Drawing.Point(675, 29);
this._btnFirmwarePath.MaximumSize = new System.Drawing.Size(0, 20);
this._btnFirmwarePath.Name = "_btnFirmwarePath";
this.localizer1.SetProperty(this._btnFirmwarePath, "Text");
this.localizer1.SetResourceID(this._btnFirmwarePath, null);
this._btnFirmwarePath.Size = new System.Drawing.Size(26, 20);
this._btnFirmwarePath.TabIndex = 7;
this._btnFirmwarePath.Text = "...";
this._btnFirmwarePath.UseVisualStyleBackColor = true;
this._btnFirmwarePath.Click += new System.EventHandler(this.Btn_folder_firmwareClick);
// 
// label34
// 
this.label34.AutoSize = true;
this.label34.Location = new System.Drawing.Point(3, 243);
this.label34.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label34.Name = "label34";
this.localizer1.SetProperty(this.label34, "Text");
this.localizer1.SetResourceID(this.label34, null);
this.label34.Size = new System.Drawing.Size(117, 13);
this.label34.TabIndex = 0;
this.label34.Text = "Hide On the fly retrieval";
// 
// _chkHideOnTheFlyRetrieval
// 
this._chkHideOnTheFlyRetrieval.AutoSize = true;
this._chkHideOnTheFlyRetrieval.Location = new System.Drawing.Point(189, 243);
this._chkHideOnTheFlyRetrieval.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._chkHideOnTheFlyRetrieval.Name = "_chkHideOnTheFlyRetrieval";
this.localizer1.SetProperty(this._chkHideOnTheFlyRetrieval, null);
this.localizer1.SetResourceID(this._chkHideOnTheFlyRetrieval, null);
this._chkHideOnTheFlyRetrieval.Size = new System.Drawing.Size(15, 14);
this._chkHideOnTheFlyRetrieval.TabIndex = 4;
this._chkHideOnTheFlyRetrieval.UseVisualStyleBackColor = true;
// 
// label86
// 
this.label86.AutoSize = true;
this.label86.Location = new System.Drawing.Point(3, 263);
this.label86.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label86.Name = "label86";
this.localizer1.SetProperty(this.label86, "Text");
this.localizer1.SetResourceID(this.label86, null);
this.label86.Size = new System.Drawing.Size(88, 13);
this.label86.TabIndex = 0;
this.label86.Text = "Cut Echo on max";
// 
// _chkCutEchoOnMax
// 
this._chkCutEchoOnMax.AutoSize = true;
this._chkCutEchoOnMax.Location = new System.Drawing.Point(189, 263);
this._chkCutEchoOnMax.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._chkCutEchoOnMax.Name = "_chkCutEchoOnMax";
this.localizer1.SetProperty(this._chkCutEchoOnMax, null);
this.localizer1.SetResourceID(this._chkCutEchoOnMax, null);
this._chkCutEchoOnMax.Size = new System.Drawing.Size(15, 14);
this._chkCutEchoOnMax.TabIndex = 4;
this._chkCutEchoOnMax.UseVisualStyleBackColor = true;
// 
// flowLayoutPanel2
// 
this.flowLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
this._pnlMisc.SetColumnSpan(this.flowLayoutPanel2, 3);
this.flowLayoutPanel2.Controls.Add(this._chkDefaultTimeZone);
this.flowLayoutPanel2.Controls.Add(this._ucTimeZone);
this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
this.flowLayoutPanel2.Location = new System.Drawing.Point(186, 52);
this.flowLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
this.flowLayoutPanel2.MaximumSize = new System.Drawing.Size(0, 24);
this.flowLayoutPanel2.Name = "flowLayoutPanel2";
this.localizer1.SetProperty(this.flowLayoutPanel2, null);
this.localizer1.SetResourceID(this.flowLayoutPanel2, null);
this.flowLayoutPanel2.Size = new System.Drawing.Size(546, 24);
this.flowLayoutPanel2.TabIndex = 9;
// 
// _chkDefaultTimeZone
// 
this._chkDefaultTimeZone.AutoSize = true;
this._chkDefaultTimeZone.Location = new System.Drawing.Point(3, 6);
this._chkDefaultTimeZone.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._chkDefaultTimeZone.Name = "_chkDefaultTimeZone";
this.localizer1.SetProperty(this._chkDefaultTimeZone, null);
this.localizer1.SetResourceID(this._chkDefaultTimeZone, null);
this._chkDefaultTimeZone.Size = new System.Drawing.Size(15, 14);
this._chkDefaultTimeZone.TabIndex = 4;
this._chkDefaultTimeZone.UseVisualStyleBackColor = true;
this._chkDefaultTimeZone.CheckedChanged += new System.EventHandler(this.ChkDefaultTimeZone_CheckedChanged);
// 
// _ucTimeZone
// 
this._ucTimeZone.AutoSize = true;
this._ucTimeZone.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
this._ucTimeZone.BorderColor = System.Drawing.Color.Black;
this._ucTimeZone.BorderSize = 1;
this._ucTimeZone.BorderStyle = System.Windows.Forms.ButtonBorderStyle.None;
this._ucTimeZone.ColumnConstraints = "";
this._ucTimeZone.LayoutConstraints = "hidemode 1, flowx,gap 0,ins 0, nocache";
this._ucTimeZone.Location = new System.Drawing.Point(21, 0);
this._ucTimeZone.Margin = new System.Windows.Forms.Padding(0);
this._ucTimeZone.MaximumSize = new System.Drawing.Size(0, 19);
this._ucTimeZone.Name = "_ucTimeZone";
this.localizer1.SetProperty(this._ucTimeZone, "Text");
this._ucTimeZone.ReadOnly = true;
this.localizer1.SetResourceID(this._ucTimeZone, null);
this._ucTimeZone.RowConstraints = "";
this._ucTimeZone.Size = new System.Drawing.Size(0, 0);
this._ucTimeZone.TabIndex = 8;
this._ucTimeZone.Text = "Etc/UTC";
// 
// label36
// 
this.label36.AutoSize = true;
this.label36.Location = new System.Drawing.Point(3, 82);
this.label36.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label36.Name = "label36";
this.localizer1.SetProperty(this.label36, "Text");
this.localizer1.SetResourceID(this.label36, null);
this.label36.Size = new System.Drawing.Size(122, 13);
this.label36.TabIndex = 0;
this.label36.Text = "Allow specific TimeZone";
// 
// _chkAllowSpecificTimezone
// 
this._chkAllowSpecificTimezone.AutoSize = true;
this._chkAllowSpecificTimezone.Location = new System.Drawing.Point(189, 82);
this._chkAllowSpecificTimezone.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._chkAllowSpecificTimezone.Name = "_chkAllowSpecificTimezone";
this.localizer1.SetProperty(this._chkAllowSpecificTimezone, null);
this.localizer1.SetResourceID(this._chkAllowSpecificTimezone, null);
this._chkAllowSpecificTimezone.Size = new System.Drawing.Size(15, 14);
this._chkAllowSpecificTimezone.TabIndex = 4;
this._chkAllowSpecificTimezone.UseVisualStyleBackColor = true;
// 
// label35
// 
this.label35.AutoSize = true;
this.label35.Location = new System.Drawing.Point(3, 58);
this.label35.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label35.Name = "label35";
this.localizer1.SetProperty(this.label35, "Text");
this.localizer1.SetResourceID(this.label35, null);
this.label35.Size = new System.Drawing.Size(92, 13);
this.label35.TabIndex = 0;
this.label35.Text = "Default TimeZone";
// 
// _btnClearFirmwarePath
// 
this._btnClearFirmwarePath.AutoSize = true;
this._btnClearFirmwarePath.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
this._btnClearFirmwarePath.Image = ((System.Drawing.Image)(com.zalrenex.welrilio.view.Properties.Resources.Delete));
this._btnClearFirmwarePath.Location = new System.Drawing.Point(707, 29);
this._btnClearFirmwarePath.MaximumSize = new System.Drawing.Size(0, 20);
this._btnClearFirmwarePath.Name = "_btnClearFirmwarePath";
this.localizer1.SetProperty(this._btnClearFirmwarePath, null);
this.localizer1.SetResourceID(this._btnClearFirmwarePath, null);
this._btnClearFirmwarePath.Size = new System.Drawing.Size(22, 20);
this._btnClearFirmwarePath.TabIndex = 7;
this._btnClearFirmwarePath.Text = null;
this._btnClearFirmwarePath.UseVisualStyleBackColor = true;
this._btnClearFirmwarePath.Click += new System.EventHandler(this.Lnl_reset_endpointClick);
// 
// label37
// 
this.label37.AutoSize = true;
this.label37.Location = new System.Drawing.Point(3, 283);
this.label37.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label37.Name = "label37";
this.localizer1.SetProperty(this.label37, "Text");
this.localizer1.SetResourceID(this.label37, null);
this.label37.Size = new System.Drawing.Size(132, 13);
this.label37.TabIndex = 0;
this.label37.Text = "Maximum Async Measures";
// 
// _txtMaxAsyncMeasures
// 
this._txtMaxAsyncMeasures.InterceptArrowKeys = false;
this._txtMaxAsyncMeasures.Location = new System.Drawing.Point(189, 280);
this._txtMaxAsyncMeasures.Maximum = new decimal(new int[] {
100000000,
0,
0,
0});
this._txtMaxAsyncMeasures.Name = "_txtMaxAsyncMeasures";
this.localizer1.SetProperty(this._txtMaxAsyncMeasures, "Text");
this.localizer1.SetResourceID(this._txtMaxAsyncMeasures, null);
this._txtMaxAsyncMeasures.SelectionLength = 0;
this._txtMaxAsyncMeasures.SelectionStart = 0;
this._txtMaxAsyncMeasures.Size = new System.Drawing.Size(87, 20);
this._txtMaxAsyncMeasures.TabIndex = 2;
this._txtMaxAsyncMeasures.ValidateOnTyping = false;
this._txtMaxAsyncMeasures.Value = new decimal(new int[] {
5000,
0,
0,
0});
// 
// label4
// 
this.label4.AutoSize = true;
this.label4.Location = new System.Drawing.Point(3, 309);
this.label4.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label4.Name = "label4";
this.localizer1.SetProperty(this.label4, "Text");
this.localizer1.SetResourceID(this.label4, null);
this.label4.Size = new System.Drawing.Size(75, 13);
this.label4.TabIndex = 0;
this.label4.Text = "Test send files";
// 
// _chkTestSendFiles
// 
this._chkTestSendFiles.AutoSize = true;
this._chkTestSendFiles.Location = new System.Drawing.Point(189, 309);
this._chkTestSendFiles.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._chkTestSendFiles.Name = "_chkTestSendFiles";
this.localizer1.SetProperty(this._chkTestSendFiles, null);
this.localizer1.SetResourceID(this._chkTestSendFiles, null);
this._chkTestSendFiles.Size = new System.Drawing.Size(15, 14);
this._chkTestSendFiles.TabIndex = 4;
this._chkTestSendFiles.UseVisualStyleBackColor = true;
// 
// labelAllowPasswordSaving
// 
this.labelAllowPasswordSaving.AutoSize = true;
this.labelAllowPasswordSaving.Location = new System.Drawing.Point(4, 520);
this.labelAllowPasswordSaving.Margin = new System.Windows.Forms.Padding(4, 9, 4, 0);
this.labelAllowPasswordSaving.Name = "labelAllowPasswordSaving";
this.localizer1.SetProperty(this.labelAllowPasswordSaving, "Text");
this.localizer1.SetResourceID(this.labelAllowPasswordSaving, null);
this.labelAllowPasswordSaving.Size = new System.Drawing.Size(171, 20);
this.labelAllowPasswordSaving.TabIndex = 12;
this.labelAllowPasswordSaving.Text = "Allow Password Saving";
// 
// _checkBoxAllowPasswordSaving
// 
this._checkBoxAllowPasswordSaving.AutoSize = true;
this._checkBoxAllowPasswordSaving.Location = new System.Drawing.Point(283, 520);
this._checkBoxAllowPasswordSaving.Margin = new System.Windows.Forms.Padding(4, 9, 4, 0);
this._checkBoxAllowPasswordSaving.Name = "_checkBoxAllowPasswordSaving";
this.localizer1.SetProperty(this._checkBoxAllowPasswordSaving, null);
this.localizer1.SetResourceID(this._checkBoxAllowPasswordSaving, null);
this._checkBoxAllowPasswordSaving.Size = new System.Drawing.Size(22, 21);
this._checkBoxAllowPasswordSaving.TabIndex = 13;
this._checkBoxAllowPasswordSaving.UseVisualStyleBackColor = true;
// 
// _btnAdvancedRemove
// 
this._btnAdvancedRemove.AutoSize = true;
this._btnAdvancedRemove.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
this._btnAdvancedRemove.Image = ((System.Drawing.Image)(com.zalrenex.welrilio.view.Properties.Resources.Delete));
this._btnAdvancedRemove.Location = new System.Drawing.Point(707, 326);
this._btnAdvancedRemove.MaximumSize = new System.Drawing.Size(0, 20);
this._btnAdvancedRemove.Name = "_btnAdvancedRemove";
this.localizer1.SetProperty(this._btnAdvancedRemove, null);
this.localizer1.SetResourceID(this._btnAdvancedRemove, null);
this._btnAdvancedRemove.Size = new System.Drawing.Size(22, 20);
this._btnAdvancedRemove.TabIndex = 7;
this._btnAdvancedRemove.Text = null;
this._btnAdvancedRemove.UseVisualStyleBackColor = true;
this._btnAdvancedRemove.Click += new System.EventHandler(this.onDeleteAdvancedDelegate);
// 
// _btnAdvancedEdit
// 
this._btnAdvancedEdit.AutoSize = true;
this._btnAdvancedEdit.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
this._btnAdvancedEdit.Image = ((System.Drawing.Image)(com.zalrenex.welrilio.view.Properties.Resources.Edit));
this._btnAdvancedEdit.Location = new System.Drawing.Point(675, 326);
this._btnAdvancedEdit.MaximumSize = new System.Drawing.Size(0, 20);
this._btnAdvancedEdit.Name = "_btnAdvancedEdit";
this.localizer1.SetProperty(this._btnAdvancedEdit, null);
this.localizer1.SetResourceID(this._btnAdvancedEdit, null);
this._btnAdvancedEdit.Size = new System.Drawing.Size(22, 20);
this._btnAdvancedEdit.TabIndex = 7;
this._btnAdvancedEdit.Text = null;
this._btnAdvancedEdit.UseVisualStyleBackColor = true;
this._btnAdvancedEdit.Click += new System.EventHandler(this.onSubmitAdvancedDelegate);
// 
// _tabUnits
// 
this._tabUnits.Location = new System.Drawing.Point(4, 22);
this._tabUnits.Name = "_tabUnits";
this._tabUnits.Padding = new System.Windows.Forms.Padding(3);
this.localizer1.SetProperty(this._tabUnits, "Text");
this.localizer1.SetResourceID(this._tabUnits, "VApplicationConfig_Units_Title");
this._tabUnits.Size = new System.Drawing.Size(738, 390);
this._tabUnits.TabIndex = 4;
this._tabUnits.Text = "Units";
this._tabUnits.UseVisualStyleBackColor = true;
// 
// _tabFtp
// 
this._tabFtp.Controls.Add(this.tableLayoutPanel2);
this._tabFtp.Location = new System.Drawing.Point(4, 22);
this._tabFtp.Name = "_tabFtp";
this._tabFtp.Padding = new System.Windows.Forms.Padding(3);
this.localizer1.SetProperty(this._tabFtp, "Text");
this.localizer1.SetResourceID(this._tabFtp, "VApplicationConfig_RemoteConfig_Title");
this._tabFtp.Size = new System.Drawing.Size(738, 475);
this._tabFtp.TabIndex = 5;
this._tabFtp.Text = "Remote Config";
this._tabFtp.UseVisualStyleBackColor = true;
// 
// tableLayoutPanel2
// 
this.tableLayoutPanel2.AutoSize = true;
this.tableLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
this.tableLayoutPanel2.ColumnCount = 3;
this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 407F));
this.tableLayoutPanel2.Controls.Add(this._lblFTPState, 2, 0);
this.tableLayoutPanel2.Controls.Add(this._lblRemoteConfigType, 0, 0);
this.tableLayoutPanel2.Controls.Add(this._cmbRemoteConfigType, 1, 0);
this.tableLayoutPanel2.Controls.Add(this._txtFtpServer, 1, 1);
this.tableLayoutPanel2.Controls.Add(this.label5, 0, 1);
this.tableLayoutPanel2.Controls.Add(this.label7, 0, 2);
this.tableLayoutPanel2.Controls.Add(this.label10, 0, 5);
this.tableLayoutPanel2.Controls.Add(this._txtFtpUser, 1, 2);
this.tableLayoutPanel2.Controls.Add(this._txtFtpDirectory, 1, 5);
this.tableLayoutPanel2.Controls.Add(this._txtFtpPassword, 1, 3);
this.tableLayoutPanel2.Controls.Add(this.label8, 0, 3);
this.tableLayoutPanel2.Controls.Add(this.label9, 0, 4);
this.tableLayoutPanel2.Controls.Add(this._chkFtpPassive, 1, 4);
this.tableLayoutPanel2.Controls.Add(this._lblFtpResult, 1, 11);
this.tableLayoutPanel2.Controls.Add(this.label17, 0, 6);
this.tableLayoutPanel2.Controls.Add(this._chkFtpWildcards, 1, 6);
this.tableLayoutPanel2.Controls.Add(this._lblFtpPort, 0, 7);
this.tableLayoutPanel2.Controls.Add(this._txtFtpPort, 1, 7);
this.tableLayoutPanel2.Controls.Add(this._lblFtpSecure, 0, 8);
this.tableLayoutPanel2.Controls.Add(this._chkFtpSecure, 1, 8);
this.tableLayoutPanel2.Controls.Add(this._lblFtpIgnoreCertErrors, 0, 9);
this.tableLayoutPanel2.Controls.Add(this._chkFtpIgnoreCertErrors, 1, 9);
this.tableLayoutPanel2.Controls.Add(this._lblUseMutualTls, 0, 10);
this.tableLayoutPanel2.Controls.Add(this._chkUseMutualTls, 1, 10);
this.tableLayoutPanel2.Controls.Add(this._lblClientPfx, 0, 11);
this.tableLayoutPanel2.Controls.Add(this._txtClientPfx, 1, 11);
this.tableLayoutPanel2.Controls.Add(this._btnClientPfx, 2, 11);
this.tableLayoutPanel2.Controls.Add(this._lblClientPfxPassword, 0, 12);
this.tableLayoutPanel2.Controls.Add(this._txtClientPfxPassword, 1, 12);
this.tableLayoutPanel2.Controls.Add(this._btnFtpTest, 1, 10);
this.tableLayoutPanel2.Controls.Add(this._lblHttpServer, 0, 1);
this.tableLayoutPanel2.Controls.Add(this._txtHttpServer, 1, 1);
this.tableLayoutPanel2.Controls.Add(this._lblHttpUser, 0, 2);
this.tableLayoutPanel2.Controls.Add(this._txtHttpUser, 1, 2);
this.tableLayoutPanel2.Controls.Add(this._lblHttpPort, 0, 3);
this.tableLayoutPanel2.Controls.Add(this._txtHttpPort, 1, 3);
this.tableLayoutPanel2.Controls.Add(this._lblHttpSecure, 0, 4);
this.tableLayoutPanel2.Controls.Add(this._chkHttpSecure, 1, 4);
this.tableLayoutPanel2.Controls.Add(this._lblHttpApiKey, 0, 5);
this.tableLayoutPanel2.Controls.Add(this._txtHttpApiKey, 1, 5);
this.tableLayoutPanel2.Controls.Add(this._lblHttpIgnoreCertErrors, 0, 6);
this.tableLayoutPanel2.Controls.Add(this._chkHttpIgnoreCertErrors, 1, 6);
this.tableLayoutPanel2.Controls.Add(this._btnHttpTest, 1, 7);
this.tableLayoutPanel2.Controls.Add(this._lblMqttServer, 0, 1);
this.tableLayoutPanel2.Controls.Add(this._txtMqttServer, 1, 1);
this.tableLayoutPanel2.Controls.Add(this._lblMqttPort, 0, 2);
this.tableLayoutPanel2.Controls.Add(this._txtMqttPort, 1, 2);
this.tableLayoutPanel2.Controls.Add(this._lblMqttSecure, 0, 3);
this.tableLayoutPanel2.Controls.Add(this._chkMqttSecure, 1, 3);
this.tableLayoutPanel2.Controls.Add(this._lblMqttClientId, 0, 4);
this.tableLayoutPanel2.Controls.Add(this._txtMqttClientId, 1, 4);
this.tableLayoutPanel2.Controls.Add(this._lblMqttTopicPrefix, 0, 5);
this.tableLayoutPanel2.Controls.Add(this._txtMqttTopicPrefix, 1, 5);
this.tableLayoutPanel2.Controls.Add(this._lblMqttUsername, 0, 6);
this.tableLayoutPanel2.Controls.Add(this._txtMqttUsername, 1, 6);
this.tableLayoutPanel2.Controls.Add(this._lblMqttPassword, 0, 7);
this.tableLayoutPanel2.Controls.Add(this._txtMqttPassword, 1, 7);
this.tableLayoutPanel2.Controls.Add(this._lblMqttIgnoreCertErrors, 0, 8);
this.tableLayoutPanel2.Controls.Add(this._chkMqttIgnoreCertErrors, 1, 8);
this.tableLayoutPanel2.Controls.Add(this._lblMqttTimeout, 0, 9);
this.tableLayoutPanel2.Controls.Add(this._txtMqttTimeout, 1, 9);
this.tableLayoutPanel2.Controls.Add(this._lblMqttQos, 0, 10);
this.tableLayoutPanel2.Controls.Add(this._cmbMqttQos, 1, 10);
this.tableLayoutPanel2.Controls.Add(this._btnMqttTest, 1, 11);
this.tableLayoutPanel2.Controls.Add(this._lblUseMutualTls, 0, 12);
this.tableLayoutPanel2.Controls.Add(this._chkUseMutualTls, 1, 12);
this.tableLayoutPanel2.Controls.Add(this._lblClientPfx, 0, 13);
this.tableLayoutPanel2.Controls.Add(this._txtClientPfx, 1, 13);
this.tableLayoutPanel2.Controls.Add(this._btnClientPfx, 2, 13);
this.tableLayoutPanel2.Controls.Add(this._lblClientPfxPassword, 0, 14);
this.tableLayoutPanel2.Controls.Add(this._txtClientPfxPassword, 1, 14);
this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 3);
this.tableLayoutPanel2.Name = "tableLayoutPanel2";
this.localizer1.SetProperty(this.tableLayoutPanel2, null);
this.localizer1.SetResourceID(this.tableLayoutPanel2, null);
this.tableLayoutPanel2.RowCount = 15;
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 80F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
this.tableLayoutPanel2.Size = new System.Drawing.Size(732, 384);
this.tableLayoutPanel2.TabIndex = 1;
// 
// _lblFTPState
// 
this._lblFTPState.AutoScroll = true;
this._lblFTPState.BackColor = System.Drawing.Color.White;
this._lblFTPState.BaseStylesheet = null;
this._lblFTPState.Dock = System.Windows.Forms.DockStyle.Fill;
this._lblFTPState.Location = new System.Drawing.Point(352, 3);
this._lblFTPState.Name = "_lblFTPState";
this.localizer1.SetProperty(this._lblFTPState, null);
this.localizer1.SetResourceID(this._lblFTPState, null);
this.tableLayoutPanel2.SetRowSpan(this._lblFTPState, 9);
this._lblFTPState.Size = new System.Drawing.Size(401, 378);
this._lblFTPState.TabIndex = 12;
this._lblFTPState.Text = null;
// 
// _lblRemoteConfigType
// 
this._lblRemoteConfigType.AutoSize = true;
this._lblRemoteConfigType.Location = new System.Drawing.Point(3, 6);
this._lblRemoteConfigType.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblRemoteConfigType.Name = "_lblRemoteConfigType";
this.localizer1.SetProperty(this._lblRemoteConfigType, "Text");
this.localizer1.SetResourceID(this._lblRemoteConfigType, null);
this._lblRemoteConfigType.Size = new System.Drawing.Size(31, 13);
this._lblRemoteConfigType.TabIndex = 0;
this._lblRemoteConfigType.Text = "Type";
// 
// _cmbRemoteConfigType
// 
this._cmbRemoteConfigType.AllowTypeAllSymbols = false;
this._cmbRemoteConfigType.AutoSize = true;
this._cmbRemoteConfigType.AutoSizeDropDown = true;
this._cmbRemoteConfigType.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
this._cmbRemoteConfigType.ChangedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(224)))), ((int)(((byte)(192)))));
this._cmbRemoteConfigType.DropDownWidth = 10;
this._cmbRemoteConfigType.FocusBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(255)))));
this._cmbRemoteConfigType.ImageList = null;
this._cmbRemoteConfigType.Location = new System.Drawing.Point(273, 3);
this._cmbRemoteConfigType.MinimumSize = new System.Drawing.Size(17, 0);
this._cmbRemoteConfigType.Name = "_cmbRemoteConfigType";
this.localizer1.SetProperty(this._cmbRemoteConfigType, null);
this.localizer1.SetResourceID(this._cmbRemoteConfigType, null);
this._cmbRemoteConfigType.Size = new System.Drawing.Size(121, 21);
this._cmbRemoteConfigType.TabIndex = 1;
this._cmbRemoteConfigType.WriteValueOnItemChanged = true;
this._cmbRemoteConfigType.SelectedValueChanged += new System.EventHandler(this.onTypeChange);
// 
// _txtFtpServer
// 
this._txtFtpServer.AllowEmpty = true;
this._txtFtpServer.BackColor = System.Drawing.SystemColors.Window;
this._txtFtpServer.Location = new System.Drawing.Point(82, 23);
this._txtFtpServer.Name = "_txtFtpServer";
this.localizer1.SetProperty(this._txtFtpServer, null);
this.localizer1.SetResourceID(this._txtFtpServer, null);
this._txtFtpServer.Size = new System.Drawing.Size(264, 20);
this._txtFtpServer.TabIndex = 2;
// 
// label5
// 
this.label5.AutoSize = true;
this.label5.Location = new System.Drawing.Point(3, 26);
this.label5.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label5.Name = "label5";
this.localizer1.SetProperty(this.label5, "Text");
this.localizer1.SetResourceID(this.label5, null);
this.label5.Size = new System.Drawing.Size(38, 13);
this.label5.TabIndex = 0;
this.label5.Text = "Server";
// 
// label7
// 
this.label7.AutoSize = true;
this.label7.Location = new System.Drawing.Point(3, 52);
this.label7.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label7.Name = "label7";
this.localizer1.SetProperty(this.label7, "Text");
this.localizer1.SetResourceID(this.label7, null);
this.label7.Size = new System.Drawing.Size(29, 13);
this.label7.TabIndex = 0;
this.label7.Text = "User";
// 
// label10
// 
this.label10.AutoSize = true;
this.label10.Location = new System.Drawing.Point(3, 128);
this.label10.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label10.Name = "label10";
this.localizer1.SetProperty(this.label10, "Text");
this.localizer1.SetResourceID(this.label10, null);
this.label10.Size = new System.Drawing.Size(49, 13);
this.label10.TabIndex = 0;
this.label10.Text = "Directory";
// 
// _txtFtpUser
// 
this._txtFtpUser.AllowEmpty = true;
this._txtFtpUser.BackColor = System.Drawing.SystemColors.Window;
this._txtFtpUser.Location = new System.Drawing.Point(82, 49);
this._txtFtpUser.Name = "_txtFtpUser";
this.localizer1.SetProperty(this._txtFtpUser, null);
this.localizer1.SetResourceID(this._txtFtpUser, null);
this._txtFtpUser.Size = new System.Drawing.Size(209, 20);
this._txtFtpUser.TabIndex = 3;
// 
// _txtFtpDirectory
// 
this._txtFtpDirectory.AllowEmpty = true;
this._txtFtpDirectory.BackColor = System.Drawing.SystemColors.Window;
this._txtFtpDirectory.Location = new System.Drawing.Point(82, 125);
this._txtFtpDirectory.Name = "_txtFtpDirectory";
this.localizer1.SetProperty(this._txtFtpDirectory, null);
this.localizer1.SetResourceID(this._txtFtpDirectory, null);
this._txtFtpDirectory.Size = new System.Drawing.Size(264, 20);
this._txtFtpDirectory.TabIndex = 6;
// 
// _btnFtpTest
// 
this._btnFtpTest.Location = new System.Drawing.Point(82, 175);
this._btnFtpTest.Name = "_btnFtpTest";
this.localizer1.SetProperty(this._btnFtpTest, "Text");
this.localizer1.SetResourceID(this._btnFtpTest, null);
this._btnFtpTest.Size = new System.Drawing.Size(127, 23);
this._btnFtpTest.TabIndex = 8;
this._btnFtpTest.Text = "Test";
this._btnFtpTest.UseVisualStyleBackColor = true;
this._btnFtpTest.UseCompatibleTextRendering = true;
this._btnFtpTest.Click += new System.EventHandler(this._btnFtpTest_Click);
// 
// _txtFtpPassword
// 
this._txtFtpPassword.AllowEmpty = true;
this._txtFtpPassword.BackColor = System.Drawing.SystemColors.Window;
this._txtFtpPassword.Location = new System.Drawing.Point(82, 75);
this._txtFtpPassword.Name = "_txtFtpPassword";
this._txtFtpPassword.PasswordChar = '*';
this.localizer1.SetProperty(this._txtFtpPassword, null);
this.localizer1.SetResourceID(this._txtFtpPassword, null);
this._txtFtpPassword.Size = new System.Drawing.Size(209, 20);
this._txtFtpPassword.TabIndex = 4;
// 
// label8
// 
this.label8.AutoSize = true;
this.label8.Location = new System.Drawing.Point(3, 78);
this.label8.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label8.Name = "label8";
this.localizer1.SetProperty(this.label8, "Text");
this.localizer1.SetResourceID(this.label8, null);
this.label8.Size = new System.Drawing.Size(53, 13);
this.label8.TabIndex = 0;
this.label8.Text = "Password";
// 
// label9
// 
this.label9.AutoSize = true;
this.label9.Location = new System.Drawing.Point(3, 104);
this.label9.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label9.Name = "label9";
this.localizer1.SetProperty(this.label9, "Text");
this.localizer1.SetResourceID(this.label9, null);
this.label9.Size = new System.Drawing.Size(73, 13);
this.label9.TabIndex = 0;
this.label9.Text = "Passive mode";
// 
// _chkFtpPassive
// 
this._chkFtpPassive.AutoSize = true;
this._chkFtpPassive.BorderColor = System.Drawing.SystemColors.ControlText;
this._chkFtpPassive.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
this._chkFtpPassive.BorderColorHover = System.Drawing.SystemColors.Highlight;
this._chkFtpPassive.Checked = true;
this._chkFtpPassive.CheckState = System.Windows.Forms.CheckState.Checked;
this._chkFtpPassive.ForeColorOff = System.Drawing.SystemColors.ControlText;
this._chkFtpPassive.Location = new System.Drawing.Point(82, 101);
this._chkFtpPassive.Name = "_chkFtpPassive";
this._chkFtpPassive.OffColor = System.Drawing.Color.Silver;
this._chkFtpPassive.OnColor = System.Drawing.Color.LimeGreen;
this.localizer1.SetProperty(this._chkFtpPassive, "Text");
this.localizer1.SetResourceID(this._chkFtpPassive, null);
this._chkFtpPassive.Size = new System.Drawing.Size(33, 18);
this._chkFtpPassive.TabIndex = 5;
this._chkFtpPassive.Text = "On";
this._chkFtpPassive.UseSelectable = true;
this._chkFtpPassive.UseVisualStyleBackColor = true;
// 
// _lblFtpResult
// 
this._lblFtpResult.AutoSize = false;
this._lblFtpResult.Dock = System.Windows.Forms.DockStyle.Fill;
this._lblFtpResult.Location = new System.Drawing.Point(82, 207);
this._lblFtpResult.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblFtpResult.Name = "_lblFtpResult";
this.localizer1.SetProperty(this._lblFtpResult, null);
this.localizer1.SetResourceID(this._lblFtpResult, null);
this._lblFtpResult.Size = new System.Drawing.Size(264, 177);
this._lblFtpResult.TabIndex = 0;
// 
// label17
// 
this.label17.AutoSize = true;
this.label17.Location = new System.Drawing.Point(3, 154);
this.label17.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this.label17.Name = "label17";
this.localizer1.SetProperty(this.label17, "Text");
this.localizer1.SetResourceID(this.label17, null);
this.label17.Size = new System.Drawing.Size(54, 13);
this.label17.TabIndex = 0;
this.label17.Text = "Wildcards";
// 
// _chkFtpWildcards
// 
this._chkFtpWildcards.AutoSize = true;
this._chkFtpWildcards.BorderColor = System.Drawing.SystemColors.ControlText;
this._chkFtpWildcards.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
this._chkFtpWildcards.BorderColorHover = System.Drawing.SystemColors.Highlight;
this._chkFtpWildcards.Checked = true;
this._chkFtpWildcards.CheckState = System.Windows.Forms.CheckState.Checked;
this._chkFtpWildcards.ForeColorOff = System.Drawing.SystemColors.ControlText;
this._chkFtpWildcards.Location = new System.Drawing.Point(82, 151);
this._chkFtpWildcards.Name = "_chkFtpWildcards";
this._chkFtpWildcards.OffColor = System.Drawing.Color.Silver;
this._chkFtpWildcards.OffText = "No";
this._chkFtpWildcards.OnColor = System.Drawing.Color.LimeGreen;
this._chkFtpWildcards.OnText = "Yes";
this.localizer1.SetProperty(this._chkFtpWildcards, "Text");
this.localizer1.SetResourceID(this._chkFtpWildcards, null);
this._chkFtpWildcards.Size = new System.Drawing.Size(38, 18);
this._chkFtpWildcards.TabIndex = 7;
this._chkFtpWildcards.Text = "Yes";
this._chkFtpWildcards.UseSelectable = true;
this._chkFtpWildcards.UseVisualStyleBackColor = true;
// 
// _lblFtpPort
// 
this._lblFtpPort.AutoSize = true;
this._lblFtpPort.Location = new System.Drawing.Point(3, 180);
this._lblFtpPort.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblFtpPort.Name = "_lblFtpPort";
this.localizer1.SetProperty(this._lblFtpPort, "Text");
this.localizer1.SetResourceID(this._lblFtpPort, null);
this._lblFtpPort.Size = new System.Drawing.Size(26, 13);
this._lblFtpPort.TabIndex = 0;
this._lblFtpPort.Text = "Port";
this._lblFtpPort.Visible = false;
// 
// _txtFtpPort
// 
this._txtFtpPort.InterceptArrowKeys = false;
this._txtFtpPort.Location = new System.Drawing.Point(82, 177);
this._txtFtpPort.Maximum = new decimal(new int[] {
65535,
0,
0,
0});
this._txtFtpPort.Minimum = new decimal(new int[] {
1,
0,
0,
0});
this._txtFtpPort.Name = "_txtFtpPort";
this.localizer1.SetProperty(this._txtFtpPort, "Text");
this.localizer1.SetResourceID(this._txtFtpPort, null);
this._txtFtpPort.SelectionLength = 0;
this._txtFtpPort.SelectionStart = 0;
this._txtFtpPort.Size = new System.Drawing.Size(87, 20);
this._txtFtpPort.TabIndex = 8;
this._txtFtpPort.ValidateOnTyping = false;
this._txtFtpPort.Value = new decimal(new int[] {
21,
0,
0,
0});
this._txtFtpPort.Visible = false;
// 
// _lblFtpSecure
// 
this._lblFtpSecure.AutoSize = true;
this._lblFtpSecure.Location = new System.Drawing.Point(3, 206);
this._lblFtpSecure.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblFtpSecure.Name = "_lblFtpSecure";
this.localizer1.SetProperty(this._lblFtpSecure, "Text");
this.localizer1.SetResourceID(this._lblFtpSecure, null);
this._lblFtpSecure.Size = new System.Drawing.Size(41, 13);
this._lblFtpSecure.TabIndex = 0;
this._lblFtpSecure.Text = "Secure";
this._lblFtpSecure.Visible = false;
// 
// _chkFtpSecure
// 
this._chkFtpSecure.AutoSize = true;
this._chkFtpSecure.BorderColor = System.Drawing.SystemColors.ControlText;
this._chkFtpSecure.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
this._chkFtpSecure.BorderColorHover = System.Drawing.SystemColors.Highlight;
this._chkFtpSecure.ForeColorOff = System.Drawing.SystemColors.ControlText;
this._chkFtpSecure.Location = new System.Drawing.Point(82, 203);
this._chkFtpSecure.Name = "_chkFtpSecure";
this._chkFtpSecure.OffColor = System.Drawing.Color.Silver;
this._chkFtpSecure.OnColor = System.Drawing.Color.LimeGreen;
this.localizer1.SetProperty(this._chkFtpSecure, "Text");
this.localizer1.SetResourceID(this._chkFtpSecure, null);
this._chkFtpSecure.Size = new System.Drawing.Size(33, 18);
this._chkFtpSecure.TabIndex = 9;
this._chkFtpSecure.Text = "Off";
this._chkFtpSecure.UseSelectable = true;
this._chkFtpSecure.UseVisualStyleBackColor = true;
this._chkFtpSecure.Visible = false;
// 
// _lblFtpIgnoreCertErrors
// 
this._lblFtpIgnoreCertErrors.AutoSize = true;
this._lblFtpIgnoreCertErrors.Location = new System.Drawing.Point(3, 232);
this._lblFtpIgnoreCertErrors.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblFtpIgnoreCertErrors.Name = "_lblFtpIgnoreCertErrors";
this.localizer1.SetProperty(this._lblFtpIgnoreCertErrors, "Text");
this.localizer1.SetResourceID(this._lblFtpIgnoreCertErrors, null);
this._lblFtpIgnoreCertErrors.Size = new System.Drawing.Size(117, 13);
this._lblFtpIgnoreCertErrors.TabIndex = 0;
this._lblFtpIgnoreCertErrors.Text = "Ignore Certificate Errors";
this._lblFtpIgnoreCertErrors.Visible = false;
// 
// _chkFtpIgnoreCertErrors
// 
this._chkFtpIgnoreCertErrors.AutoSize = true;
this._chkFtpIgnoreCertErrors.BorderColor = System.Drawing.SystemColors.ControlText;
this._chkFtpIgnoreCertErrors.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
this._chkFtpIgnoreCertErrors.BorderColorHover = System.Drawing.SystemColors.Highlight;
this._chkFtpIgnoreCertErrors.ForeColorOff = System.Drawing.SystemColors.ControlText;
this._chkFtpIgnoreCertErrors.Location = new System.Drawing.Point(82, 229);
this._chkFtpIgnoreCertErrors.Name = "_chkFtpIgnoreCertErrors";
this._chkFtpIgnoreCertErrors.OffColor = System.Drawing.Color.Silver;
this._chkFtpIgnoreCertErrors.OnColor = System.Drawing.Color.LimeGreen;
this.localizer1.SetProperty(this._chkFtpIgnoreCertErrors, "Text");
this.localizer1.SetResourceID(this._chkFtpIgnoreCertErrors, null);
this._chkFtpIgnoreCertErrors.Size = new System.Drawing.Size(33, 18);
this._chkFtpIgnoreCertErrors.TabIndex = 10;
this._chkFtpIgnoreCertErrors.Text = "Off";
this._chkFtpIgnoreCertErrors.UseSelectable = true;
this._chkFtpIgnoreCertErrors.UseVisualStyleBackColor = true;
this._chkFtpIgnoreCertErrors.Visible = false;
// 
// _lblHttpServer
// 
this._lblHttpServer.AutoSize = true;
this._lblHttpServer.Location = new System.Drawing.Point(3, 31);
this._lblHttpServer.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblHttpServer.Name = "_lblHttpServer";
this.localizer1.SetProperty(this._lblHttpServer, "Text");
this.localizer1.SetResourceID(this._lblHttpServer, null);
this._lblHttpServer.Size = new System.Drawing.Size(38, 13);
this._lblHttpServer.TabIndex = 0;
this._lblHttpServer.Text = "Server";
this._lblHttpServer.Visible = false;
// 
// _txtHttpServer
// 
this._txtHttpServer.AllowEmpty = true;
this._txtHttpServer.BackColor = System.Drawing.SystemColors.Window;
this._txtHttpServer.Location = new System.Drawing.Point(3, 78);
this._txtHttpServer.Name = "_txtHttpServer";
this.localizer1.SetProperty(this._txtHttpServer, null);
this.localizer1.SetResourceID(this._txtHttpServer, null);
this._txtHttpServer.Size = new System.Drawing.Size(264, 20);
this._txtHttpServer.TabIndex = 2;
this._txtHttpServer.Visible = false;
// 
// _lblHttpUser
// 
this._lblHttpUser.AutoSize = true;
this._lblHttpUser.Location = new System.Drawing.Point(3, 106);
this._lblHttpUser.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblHttpUser.Name = "_lblHttpUser";
this.localizer1.SetProperty(this._lblHttpUser, "Text");
this.localizer1.SetResourceID(this._lblHttpUser, null);
this._lblHttpUser.Size = new System.Drawing.Size(29, 13);
this._lblHttpUser.TabIndex = 0;
this._lblHttpUser.Text = "User";
this._lblHttpUser.Visible = false;
// 
// _txtHttpUser
// 
this._txtHttpUser.AllowEmpty = true;
this._txtHttpUser.BackColor = System.Drawing.SystemColors.Window;
this._txtHttpUser.Location = new System.Drawing.Point(3, 153);
this._txtHttpUser.Name = "_txtHttpUser";
this.localizer1.SetProperty(this._txtHttpUser, null);
this.localizer1.SetResourceID(this._txtHttpUser, null);
this._txtHttpUser.Size = new System.Drawing.Size(264, 20);
this._txtHttpUser.TabIndex = 5;
this._txtHttpUser.Visible = false;
// 
// _lblHttpPort
// 
this._lblHttpPort.AutoSize = true;
this._lblHttpPort.Location = new System.Drawing.Point(273, 181);
this._lblHttpPort.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblHttpPort.Name = "_lblHttpPort";
this.localizer1.SetProperty(this._lblHttpPort, "Text");
this.localizer1.SetResourceID(this._lblHttpPort, null);
this._lblHttpPort.Size = new System.Drawing.Size(26, 13);
this._lblHttpPort.TabIndex = 0;
this._lblHttpPort.Text = "Port";
this._lblHttpPort.Visible = false;
// 
// _txtHttpPort
// 
this._txtHttpPort.InterceptArrowKeys = false;
this._txtHttpPort.Location = new System.Drawing.Point(273, 228);
this._txtHttpPort.Maximum = new decimal(new int[] {
65535,
0,
0,
0});
this._txtHttpPort.Minimum = new decimal(new int[] {
1,
0,
0,
0});
this._txtHttpPort.Name = "_txtHttpPort";
this.localizer1.SetProperty(this._txtHttpPort, "Text");
this.localizer1.SetResourceID(this._txtHttpPort, null);
this._txtHttpPort.SelectionLength = 0;
this._txtHttpPort.SelectionStart = 0;
this._txtHttpPort.Size = new System.Drawing.Size(87, 20);
this._txtHttpPort.TabIndex = 6;
this._txtHttpPort.ValidateOnTyping = false;
this._txtHttpPort.Value = new decimal(new int[] {
443,
0,
0,
0});
this._txtHttpPort.Visible = false;
// 
// _lblHttpSecure
// 
this._lblHttpSecure.AutoSize = true;
this._lblHttpSecure.Location = new System.Drawing.Point(543, 231);
this._lblHttpSecure.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblHttpSecure.Name = "_lblHttpSecure";
this.localizer1.SetProperty(this._lblHttpSecure, "Text");
this.localizer1.SetResourceID(this._lblHttpSecure, null);
this._lblHttpSecure.Size = new System.Drawing.Size(41, 13);
this._lblHttpSecure.TabIndex = 0;
this._lblHttpSecure.Text = "Secure";
this._lblHttpSecure.Visible = false;
// 
// _chkHttpSecure
// 
this._chkHttpSecure.AutoSize = true;
this._chkHttpSecure.BorderColor = System.Drawing.SystemColors.ControlText;
this._chkHttpSecure.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
this._chkHttpSecure.BorderColorHover = System.Drawing.SystemColors.Highlight;
this._chkHttpSecure.Checked = true;
this._chkHttpSecure.CheckState = System.Windows.Forms.CheckState.Checked;
this._chkHttpSecure.ForeColorOff = System.Drawing.SystemColors.ControlText;
this._chkHttpSecure.Location = new System.Drawing.Point(273, 278);
this._chkHttpSecure.Name = "_chkHttpSecure";
this._chkHttpSecure.OffColor = System.Drawing.Color.Silver;
this._chkHttpSecure.OnColor = System.Drawing.Color.LimeGreen;
this.localizer1.SetProperty(this._chkHttpSecure, "Text");
this.localizer1.SetResourceID(this._chkHttpSecure, null);
this._chkHttpSecure.Size = new System.Drawing.Size(33, 18);
this._chkHttpSecure.TabIndex = 4;
this._chkHttpSecure.Text = "On";
this._chkHttpSecure.UseSelectable = true;
this._chkHttpSecure.UseVisualStyleBackColor = true;
this._chkHttpSecure.Visible = false;
// 
// _lblHttpApiKey
// 
this._lblHttpApiKey.AutoSize = true;
this._lblHttpApiKey.Location = new System.Drawing.Point(273, 306);
this._lblHttpApiKey.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblHttpApiKey.Name = "_lblHttpApiKey";
this.localizer1.SetProperty(this._lblHttpApiKey, "Text");
this.localizer1.SetResourceID(this._lblHttpApiKey, null);
this._lblHttpApiKey.Size = new System.Drawing.Size(45, 13);
this._lblHttpApiKey.TabIndex = 0;
this._lblHttpApiKey.Text = "API Key";
this._lblHttpApiKey.Visible = false;
// 
// _txtHttpApiKey
// 
this._txtHttpApiKey.AllowEmpty = true;
this._txtHttpApiKey.BackColor = System.Drawing.SystemColors.Window;
this._txtHttpApiKey.Location = new System.Drawing.Point(273, 328);
this._txtHttpApiKey.Name = "_txtHttpApiKey";
this._txtHttpApiKey.PasswordChar = '*';
this.localizer1.SetProperty(this._txtHttpApiKey, null);
this.localizer1.SetResourceID(this._txtHttpApiKey, null);
this._txtHttpApiKey.Size = new System.Drawing.Size(264, 20);
this._txtHttpApiKey.TabIndex = 6;
this._txtHttpApiKey.Visible = false;
// 
// _lblHttpIgnoreCertErrors
// 
this._lblHttpIgnoreCertErrors.AutoSize = true;
this._lblHttpIgnoreCertErrors.Location = new System.Drawing.Point(3, 356);
this._lblHttpIgnoreCertErrors.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblHttpIgnoreCertErrors.Name = "_lblHttpIgnoreCertErrors";
this.localizer1.SetProperty(this._lblHttpIgnoreCertErrors, "Text");
this.localizer1.SetResourceID(this._lblHttpIgnoreCertErrors, null);
this._lblHttpIgnoreCertErrors.Size = new System.Drawing.Size(117, 13);
this._lblHttpIgnoreCertErrors.TabIndex = 0;
this._lblHttpIgnoreCertErrors.Text = "Ignore Certificate Errors";
this._lblHttpIgnoreCertErrors.Visible = false;
// 
// _chkHttpIgnoreCertErrors
// 
this._chkHttpIgnoreCertErrors.AutoSize = true;
this._chkHttpIgnoreCertErrors.BorderColor = System.Drawing.SystemColors.ControlText;
this._chkHttpIgnoreCertErrors.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
this._chkHttpIgnoreCertErrors.BorderColorHover = System.Drawing.SystemColors.Highlight;
this._chkHttpIgnoreCertErrors.Checked = true;
this._chkHttpIgnoreCertErrors.CheckState = System.Windows.Forms.CheckState.Checked;
this._chkHttpIgnoreCertErrors.ForeColorOff = System.Drawing.SystemColors.ControlText;
this._chkHttpIgnoreCertErrors.Location = new System.Drawing.Point(543, 353);
this._chkHttpIgnoreCertErrors.Name = "_chkHttpIgnoreCertErrors";
this._chkHttpIgnoreCertErrors.OffColor = System.Drawing.Color.Silver;
this._chkHttpIgnoreCertErrors.OnColor = System.Drawing.Color.LimeGreen;
this.localizer1.SetProperty(this._chkHttpIgnoreCertErrors, "Text");
this.localizer1.SetResourceID(this._chkHttpIgnoreCertErrors, null);
this._chkHttpIgnoreCertErrors.Size = new System.Drawing.Size(33, 18);
this._chkHttpIgnoreCertErrors.TabIndex = 4;
this._chkHttpIgnoreCertErrors.Text = "On";
this._chkHttpIgnoreCertErrors.UseSelectable = true;
this._chkHttpIgnoreCertErrors.UseVisualStyleBackColor = true;
this._chkHttpIgnoreCertErrors.Visible = false;
// 
// _btnHttpTest
// 
this._btnHttpTest.Location = new System.Drawing.Point(543, 403);
this._btnHttpTest.Name = "_btnHttpTest";
this.localizer1.SetProperty(this._btnHttpTest, "Text");
this.localizer1.SetResourceID(this._btnHttpTest, "_.remote.config.appTest.http.button");
this._btnHttpTest.Size = new System.Drawing.Size(127, 19);
this._btnHttpTest.TabIndex = 7;
this._btnHttpTest.Text = "HTTP Test";
this._btnHttpTest.UseCompatibleTextRendering = true;
this._btnHttpTest.UseVisualStyleBackColor = true;
this._btnHttpTest.Visible = false;
this._btnHttpTest.Click += new System.EventHandler(this.onHttpTestClick);
// 
// _lblMqttServer
// 
this._lblMqttServer.AutoSize = true;
this._lblMqttServer.Location = new System.Drawing.Point(273, 31);
this._lblMqttServer.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblMqttServer.Name = "_lblMqttServer";
this.localizer1.SetProperty(this._lblMqttServer, "Text");
this.localizer1.SetResourceID(this._lblMqttServer, null);
this._lblMqttServer.Size = new System.Drawing.Size(38, 13);
this._lblMqttServer.TabIndex = 0;
this._lblMqttServer.Text = "Broker";
this._lblMqttServer.Visible = false;
// 
// _txtMqttServer
// 
this._txtMqttServer.AllowEmpty = true;
this._txtMqttServer.BackColor = System.Drawing.SystemColors.Window;
this._txtMqttServer.Location = new System.Drawing.Point(273, 53);
this._txtMqttServer.Name = "_txtMqttServer";
this.localizer1.SetProperty(this._txtMqttServer, null);
this.localizer1.SetResourceID(this._txtMqttServer, null);
this._txtMqttServer.Size = new System.Drawing.Size(264, 20);
this._txtMqttServer.TabIndex = 2;
this._txtMqttServer.Visible = false;
// 
// _lblMqttPort
// 
this._lblMqttPort.AutoSize = true;
this._lblMqttPort.Location = new System.Drawing.Point(273, 106);
this._lblMqttPort.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblMqttPort.Name = "_lblMqttPort";
this.localizer1.SetProperty(this._lblMqttPort, "Text");
this.localizer1.SetResourceID(this._lblMqttPort, null);
this._lblMqttPort.Size = new System.Drawing.Size(26, 13);
this._lblMqttPort.TabIndex = 0;
this._lblMqttPort.Text = "Port";
this._lblMqttPort.Visible = false;
// 
// _txtMqttPort
// 
this._txtMqttPort.InterceptArrowKeys = false;
this._txtMqttPort.Location = new System.Drawing.Point(273, 128);
this._txtMqttPort.Maximum = new decimal(new int[] {
65535,
0,
0,
0});
this._txtMqttPort.Minimum = new decimal(new int[] {
1,
0,
0,
0});
this._txtMqttPort.Name = "_txtMqttPort";
this.localizer1.SetProperty(this._txtMqttPort, "Text");
this.localizer1.SetResourceID(this._txtMqttPort, null);
this._txtMqttPort.SelectionLength = 0;
this._txtMqttPort.SelectionStart = 0;
this._txtMqttPort.Size = new System.Drawing.Size(87, 20);
this._txtMqttPort.TabIndex = 3;
this._txtMqttPort.ValidateOnTyping = false;
this._txtMqttPort.Value = new decimal(new int[] {
8883,
0,
0,
0});
this._txtMqttPort.Visible = false;
// 
// _lblMqttSecure
// 
this._lblMqttSecure.AutoSize = true;
this._lblMqttSecure.Location = new System.Drawing.Point(3, 206);
this._lblMqttSecure.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblMqttSecure.Name = "_lblMqttSecure";
this.localizer1.SetProperty(this._lblMqttSecure, "Text");
this.localizer1.SetResourceID(this._lblMqttSecure, null);
this._lblMqttSecure.Size = new System.Drawing.Size(41, 13);
this._lblMqttSecure.TabIndex = 0;
this._lblMqttSecure.Text = "Secure";
this._lblMqttSecure.Visible = false;
// 
// _chkMqttSecure
// 
this._chkMqttSecure.AutoSize = true;
this._chkMqttSecure.BorderColor = System.Drawing.SystemColors.ControlText;
this._chkMqttSecure.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
this._chkMqttSecure.BorderColorHover = System.Drawing.SystemColors.Highlight;
this._chkMqttSecure.Checked = true;
this._chkMqttSecure.CheckState = System.Windows.Forms.CheckState.Checked;
this._chkMqttSecure.ForeColorOff = System.Drawing.SystemColors.ControlText;
this._chkMqttSecure.Location = new System.Drawing.Point(3, 228);
this._chkMqttSecure.Name = "_chkMqttSecure";
this._chkMqttSecure.OffColor = System.Drawing.Color.Silver;
this._chkMqttSecure.OnColor = System.Drawing.Color.LimeGreen;
this.localizer1.SetProperty(this._chkMqttSecure, "Text");
this.localizer1.SetResourceID(this._chkMqttSecure, null);
this._chkMqttSecure.Size = new System.Drawing.Size(33, 18);
this._chkMqttSecure.TabIndex = 4;
this._chkMqttSecure.Text = "On";
this._chkMqttSecure.UseSelectable = true;
this._chkMqttSecure.UseVisualStyleBackColor = true;
this._chkMqttSecure.Visible = false;
// 
// _lblMqttClientId
// 
this._lblMqttClientId.AutoSize = true;
this._lblMqttClientId.Location = new System.Drawing.Point(3, 256);
this._lblMqttClientId.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblMqttClientId.Name = "_lblMqttClientId";
this.localizer1.SetProperty(this._lblMqttClientId, "Text");
this.localizer1.SetResourceID(this._lblMqttClientId, null);
this._lblMqttClientId.Size = new System.Drawing.Size(47, 13);
this._lblMqttClientId.TabIndex = 0;
this._lblMqttClientId.Text = "Client ID";
this._lblMqttClientId.Visible = false;
// 
// _txtMqttClientId
// 
this._txtMqttClientId.AllowEmpty = true;
this._txtMqttClientId.BackColor = System.Drawing.SystemColors.Window;
this._txtMqttClientId.Location = new System.Drawing.Point(3, 278);
this._txtMqttClientId.Name = "_txtMqttClientId";
this.localizer1.SetProperty(this._txtMqttClientId, "Text");
this.localizer1.SetResourceID(this._txtMqttClientId, null);
this._txtMqttClientId.Size = new System.Drawing.Size(264, 20);
this._txtMqttClientId.TabIndex = 5;
this._txtMqttClientId.Text = "Zalrenex";
this._txtMqttClientId.Visible = false;
// 
// _lblMqttTopicPrefix
// 
this._lblMqttTopicPrefix.AutoSize = true;
this._lblMqttTopicPrefix.Location = new System.Drawing.Point(3, 306);
this._lblMqttTopicPrefix.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblMqttTopicPrefix.Name = "_lblMqttTopicPrefix";
this.localizer1.SetProperty(this._lblMqttTopicPrefix, "Text");
this.localizer1.SetResourceID(this._lblMqttTopicPrefix, null);
this._lblMqttTopicPrefix.Size = new System.Drawing.Size(50, 13);
this._lblMqttTopicPrefix.TabIndex = 0;
this._lblMqttTopicPrefix.Text = "Topic Prefix";
this._lblMqttTopicPrefix.Visible = false;
// 
// _txtMqttTopicPrefix
// 
this._txtMqttTopicPrefix.AllowEmpty = true;
this._txtMqttTopicPrefix.BackColor = System.Drawing.SystemColors.Window;
this._txtMqttTopicPrefix.Location = new System.Drawing.Point(543, 303);
this._txtMqttTopicPrefix.Name = "_txtMqttTopicPrefix";
this.localizer1.SetProperty(this._txtMqttTopicPrefix, "Text");
this.localizer1.SetResourceID(this._txtMqttTopicPrefix, null);
this._txtMqttTopicPrefix.Size = new System.Drawing.Size(264, 20);
this._txtMqttTopicPrefix.TabIndex = 6;
this._txtMqttTopicPrefix.Text = "Zalrenex/Logger";
this._txtMqttTopicPrefix.Visible = false;
// 
// _lblMqttUsername
// 
this._lblMqttUsername.AutoSize = true;
this._lblMqttUsername.Location = new System.Drawing.Point(273, 356);
this._lblMqttUsername.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblMqttUsername.Name = "_lblMqttUsername";
this.localizer1.SetProperty(this._lblMqttUsername, "Text");
this.localizer1.SetResourceID(this._lblMqttUsername, null);
this._lblMqttUsername.Size = new System.Drawing.Size(55, 13);
this._lblMqttUsername.TabIndex = 0;
this._lblMqttUsername.Text = "Username";
this._lblMqttUsername.Visible = false;
// 
// _txtMqttUsername
// 
this._txtMqttUsername.AllowEmpty = true;
this._txtMqttUsername.BackColor = System.Drawing.SystemColors.Window;
this._txtMqttUsername.Location = new System.Drawing.Point(273, 378);
this._txtMqttUsername.Name = "_txtMqttUsername";
this.localizer1.SetProperty(this._txtMqttUsername, null);
this.localizer1.SetResourceID(this._txtMqttUsername, null);
this._txtMqttUsername.Size = new System.Drawing.Size(264, 20);
this._txtMqttUsername.TabIndex = 8;
this._txtMqttUsername.Visible = false;
// 
// _lblMqttPassword
// 
this._lblMqttPassword.AutoSize = true;
this._lblMqttPassword.Location = new System.Drawing.Point(543, 381);
this._lblMqttPassword.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblMqttPassword.Name = "_lblMqttPassword";
this.localizer1.SetProperty(this._lblMqttPassword, "Text");
this.localizer1.SetResourceID(this._lblMqttPassword, null);
this._lblMqttPassword.Size = new System.Drawing.Size(53, 13);
this._lblMqttPassword.TabIndex = 0;
this._lblMqttPassword.Text = "Password";
this._lblMqttPassword.Visible = false;
// 
// _txtMqttPassword
// 
this._txtMqttPassword.AllowEmpty = true;
this._txtMqttPassword.BackColor = System.Drawing.SystemColors.Window;
this._txtMqttPassword.Location = new System.Drawing.Point(3, 403);
this._txtMqttPassword.Name = "_txtMqttPassword";
this.localizer1.SetProperty(this._txtMqttPassword, null);
this.localizer1.SetResourceID(this._txtMqttPassword, null);
this._txtMqttPassword.Size = new System.Drawing.Size(264, 20);
this._txtMqttPassword.TabIndex = 9;
this._txtMqttPassword.UseSystemPasswordChar = true;
this._txtMqttPassword.Visible = false;
// 
// _lblMqttIgnoreCertErrors
// 
this._lblMqttIgnoreCertErrors.AutoSize = true;
this._lblMqttIgnoreCertErrors.Location = new System.Drawing.Point(3, 431);
this._lblMqttIgnoreCertErrors.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblMqttIgnoreCertErrors.Name = "_lblMqttIgnoreCertErrors";
this.localizer1.SetProperty(this._lblMqttIgnoreCertErrors, "Text");
this.localizer1.SetResourceID(this._lblMqttIgnoreCertErrors, null);
this._lblMqttIgnoreCertErrors.Size = new System.Drawing.Size(117, 13);
this._lblMqttIgnoreCertErrors.TabIndex = 0;
this._lblMqttIgnoreCertErrors.Text = "Ignore Certificate Errors";
this._lblMqttIgnoreCertErrors.Visible = false;
// 
// _chkMqttIgnoreCertErrors
// 
this._chkMqttIgnoreCertErrors.AutoSize = true;
this._chkMqttIgnoreCertErrors.BorderColor = System.Drawing.SystemColors.ControlText;
this._chkMqttIgnoreCertErrors.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
this._chkMqttIgnoreCertErrors.BorderColorHover = System.Drawing.SystemColors.Highlight;
this._chkMqttIgnoreCertErrors.Checked = true;
this._chkMqttIgnoreCertErrors.CheckState = System.Windows.Forms.CheckState.Checked;
this._chkMqttIgnoreCertErrors.ForeColorOff = System.Drawing.SystemColors.ControlText;
this._chkMqttIgnoreCertErrors.Location = new System.Drawing.Point(273, 428);
this._chkMqttIgnoreCertErrors.Name = "_chkMqttIgnoreCertErrors";
this._chkMqttIgnoreCertErrors.OffColor = System.Drawing.Color.Silver;
this._chkMqttIgnoreCertErrors.OnColor = System.Drawing.Color.LimeGreen;
this.localizer1.SetProperty(this._chkMqttIgnoreCertErrors, "Text");
this.localizer1.SetResourceID(this._chkMqttIgnoreCertErrors, null);
this._chkMqttIgnoreCertErrors.Size = new System.Drawing.Size(33, 18);
this._chkMqttIgnoreCertErrors.TabIndex = 4;
this._chkMqttIgnoreCertErrors.Text = "On";
this._chkMqttIgnoreCertErrors.UseSelectable = true;
this._chkMqttIgnoreCertErrors.UseVisualStyleBackColor = true;
this._chkMqttIgnoreCertErrors.Visible = false;
// 
// _lblMqttTimeout
// 
this._lblMqttTimeout.AutoSize = true;
this._lblMqttTimeout.Location = new System.Drawing.Point(3, 456);
this._lblMqttTimeout.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblMqttTimeout.Name = "_lblMqttTimeout";
this.localizer1.SetProperty(this._lblMqttTimeout, "Text");
this.localizer1.SetResourceID(this._lblMqttTimeout, null);
this._lblMqttTimeout.Size = new System.Drawing.Size(45, 13);
this._lblMqttTimeout.TabIndex = 0;
this._lblMqttTimeout.Text = "Timeout";
this._lblMqttTimeout.Visible = false;
// 
// _txtMqttTimeout
// 
this._txtMqttTimeout.InterceptArrowKeys = false;
this._txtMqttTimeout.Location = new System.Drawing.Point(273, 453);
this._txtMqttTimeout.Maximum = new decimal(new int[] {
999999,
0,
0,
0});
this._txtMqttTimeout.Minimum = new decimal(new int[] {
1,
0,
0,
0});
this._txtMqttTimeout.Name = "_txtMqttTimeout";
this.localizer1.SetProperty(this._txtMqttTimeout, "Text");
this.localizer1.SetResourceID(this._txtMqttTimeout, null);
this._txtMqttTimeout.SelectionLength = 0;
this._txtMqttTimeout.SelectionStart = 0;
this._txtMqttTimeout.Size = new System.Drawing.Size(87, 20);
this._txtMqttTimeout.TabIndex = 7;
this._txtMqttTimeout.ValidateOnTyping = false;
this._txtMqttTimeout.Value = new decimal(new int[] {
2,
0,
0,
0});
this._txtMqttTimeout.Visible = false;
// 
// _lblMqttQos
// 
this._lblMqttQos.AutoSize = true;
this._lblMqttQos.Location = new System.Drawing.Point(3, 481);
this._lblMqttQos.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblMqttQos.Name = "_lblMqttQos";
this.localizer1.SetProperty(this._lblMqttQos, "Text");
this.localizer1.SetResourceID(this._lblMqttQos, "_.remote.config.mqtt.qos");
this._lblMqttQos.Size = new System.Drawing.Size(28, 13);
this._lblMqttQos.TabIndex = 0;
this._lblMqttQos.Text = "QoS";
this._lblMqttQos.Visible = false;
// 
// _cmbMqttQos
// 
this._cmbMqttQos.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
this._cmbMqttQos.FormattingEnabled = true;
this._cmbMqttQos.Location = new System.Drawing.Point(273, 478);
this._cmbMqttQos.Name = "_cmbMqttQos";
this.localizer1.SetProperty(this._cmbMqttQos, null);
this.localizer1.SetResourceID(this._cmbMqttQos, null);
this._cmbMqttQos.Size = new System.Drawing.Size(87, 21);
this._cmbMqttQos.TabIndex = 8;
this._cmbMqttQos.Visible = false;
// 
// _btnMqttTest
// 
this._btnMqttTest.Location = new System.Drawing.Point(543, 503);
this._btnMqttTest.Name = "_btnMqttTest";
this.localizer1.SetProperty(this._btnMqttTest, "Text");
this.localizer1.SetResourceID(this._btnMqttTest, "_.remote.config.appTest.mqtt.button");
this._btnMqttTest.Size = new System.Drawing.Size(127, 19);
this._btnMqttTest.TabIndex = 9;
this._btnMqttTest.Text = "MQTT Test";
this._btnMqttTest.UseCompatibleTextRendering = true;
this._btnMqttTest.UseVisualStyleBackColor = true;
this._btnMqttTest.Visible = false;
this._btnMqttTest.Click += new System.EventHandler(this.onMqttTestClick);
// 
// _lblUseMutualTls
// 
this._lblUseMutualTls.AutoSize = true;
this._lblUseMutualTls.Location = new System.Drawing.Point(3, 481);
this._lblUseMutualTls.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblUseMutualTls.Name = "_lblUseMutualTls";
this.localizer1.SetProperty(this._lblUseMutualTls, "Text");
this.localizer1.SetResourceID(this._lblUseMutualTls, "_.remote.config.appTest.label.useMutualTls");
this._lblUseMutualTls.Size = new System.Drawing.Size(69, 13);
this._lblUseMutualTls.TabIndex = 0;
this._lblUseMutualTls.Text = "Use mTLS";
this._lblUseMutualTls.Visible = false;
// 
// _chkUseMutualTls
// 
this._chkUseMutualTls.AutoSize = true;
this._chkUseMutualTls.BorderColor = System.Drawing.SystemColors.ControlText;
this._chkUseMutualTls.BorderColorDisabled = System.Drawing.SystemColors.InactiveCaption;
this._chkUseMutualTls.BorderColorHover = System.Drawing.SystemColors.Highlight;
this._chkUseMutualTls.ForeColorOff = System.Drawing.SystemColors.ControlText;
this._chkUseMutualTls.Location = new System.Drawing.Point(273, 478);
this._chkUseMutualTls.Name = "_chkUseMutualTls";
this._chkUseMutualTls.OffColor = System.Drawing.Color.Silver;
this._chkUseMutualTls.OnColor = System.Drawing.Color.LimeGreen;
this.localizer1.SetProperty(this._chkUseMutualTls, "Text");
this.localizer1.SetResourceID(this._chkUseMutualTls, null);
this._chkUseMutualTls.Size = new System.Drawing.Size(33, 18);
this._chkUseMutualTls.TabIndex = 4;
this._chkUseMutualTls.Text = "Off";
this._chkUseMutualTls.UseSelectable = true;
this._chkUseMutualTls.UseVisualStyleBackColor = true;
this._chkUseMutualTls.Visible = false;
this._chkUseMutualTls.CheckedChanged += new System.EventHandler(this.updateMtlsControls);
// 
// _lblClientPfx
// 
this._lblClientPfx.AutoSize = true;
this._lblClientPfx.Location = new System.Drawing.Point(543, 481);
this._lblClientPfx.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblClientPfx.Name = "_lblClientPfx";
this.localizer1.SetProperty(this._lblClientPfx, "Text");
this.localizer1.SetResourceID(this._lblClientPfx, "_.remote.config.appTest.label.clientPfx");
this._lblClientPfx.Size = new System.Drawing.Size(76, 13);
this._lblClientPfx.TabIndex = 0;
this._lblClientPfx.Text = "Client PFX certificate";
this._lblClientPfx.Visible = false;
// 
// _txtClientPfx
// 
this._txtClientPfx.AllowEmpty = true;
this._txtClientPfx.BackColor = System.Drawing.SystemColors.Window;
this._txtClientPfx.Location = new System.Drawing.Point(3, 503);
this._txtClientPfx.Name = "_txtClientPfx";
this.localizer1.SetProperty(this._txtClientPfx, null);
this.localizer1.SetResourceID(this._txtClientPfx, null);
this._txtClientPfx.Size = new System.Drawing.Size(264, 20);
this._txtClientPfx.TabIndex = 10;
this._txtClientPfx.Visible = false;
// 
// _btnClientPfx
// 
this._btnClientPfx.Location = new System.Drawing.Point(273, 503);
this._btnClientPfx.Name = "_btnClientPfx";
this.localizer1.SetProperty(this._btnClientPfx, "Text");
this.localizer1.SetResourceID(this._btnClientPfx, "_.remote.config.appTest.browse");
this._btnClientPfx.Size = new System.Drawing.Size(75, 19);
this._btnClientPfx.TabIndex = 11;
this._btnClientPfx.Text = "Browse";
this._btnClientPfx.UseVisualStyleBackColor = true;
this._btnClientPfx.Visible = false;
this._btnClientPfx.Click += new System.EventHandler(this.Btn_firmwareClick);
// 
// _lblClientPfxPassword
// 
this._lblClientPfxPassword.AutoSize = true;
this._lblClientPfxPassword.Location = new System.Drawing.Point(543, 506);
this._lblClientPfxPassword.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
this._lblClientPfxPassword.Name = "_lblClientPfxPassword";
this.localizer1.SetProperty(this._lblClientPfxPassword, "Text");
this.localizer1.SetResourceID(this._lblClientPfxPassword, "_.remote.config.appTest.label.clientPfxPassword");
this._lblClientPfxPassword.Size = new System.Drawing.Size(117, 13);
this._lblClientPfxPassword.TabIndex = 0;
this._lblClientPfxPassword.Text = "Client PFX password";
this._lblClientPfxPassword.Visible = false;
// 
// _txtClientPfxPassword
// 
this._txtClientPfxPassword.AllowEmpty = true;
this._txtClientPfxPassword.BackColor = System.Drawing.SystemColors.Window;
this._txtClientPfxPassword.Location = new System.Drawing.Point(3, 528);
this._txtClientPfxPassword.Name = "_txtClientPfxPassword";
this.localizer1.SetProperty(this._txtClientPfxPassword, null);
this.localizer1.SetResourceID(this._txtClientPfxPassword, null);
this._txtClientPfxPassword.Size = new System.Drawing.Size(264, 20);
this._txtClientPfxPassword.TabIndex = 11;
this._txtClientPfxPassword.UseSystemPasswordChar = true;
this._txtClientPfxPassword.Visible = false;
// 
// flowLayoutPanel1
// 
this.flowLayoutPanel1.AutoSize = true;
this.flowLayoutPanel1.Controls.Add(this._btnCancel);
this.flowLayoutPanel1.Controls.Add(this._btnOk);
this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 501);
this.flowLayoutPanel1.Name = "flowLayoutPanel1";
this.localizer1.SetProperty(this.flowLayoutPanel1, null);
this.localizer1.SetResourceID(this.flowLayoutPanel1, null);
this.flowLayoutPanel1.Size = new System.Drawing.Size(746, 29);
this.flowLayoutPanel1.TabIndex = 2;
// 
// localizer1
// 
this.localizer1.SetProperty(this.localizer1, null);
this.localizer1.SetResourceID(this.localizer1, null);
this.localizer1.ResourceManager = null;
this.localizer1.Tag = "12776";
// 
// VApplicationConfig
// 
this.AcceptButton = this._btnOk;
this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
this.ClientSize = new System.Drawing.Size(825, 560);
this.Controls.Add(this._tabControl);
this.Controls.Add(this.flowLayoutPanel1);
this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
this.MaximizeBox = false;
this.MinimizeBox = false;
this.Name = "VApplicationConfig";
this.localizer1.SetProperty(this, null);
this.localizer1.SetResourceID(this, "VApplicationConfig_Title");
this.ShowInTaskbar = false;
this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
this.Text = "Configuration";
this.VisibleChanged += new System.EventHandler(this.VApplicationConfig_VisibleChanged);
this._tabControl.ResumeLayout(false);
this._tabColor.ResumeLayout(false);
this._pnlColors.ResumeLayout(false);
this._pnlColors.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this._sldHelpOpacity)).EndInit();
this._tabEcho.ResumeLayout(false);
this._pnlEcho.ResumeLayout(false);
this._pnlEcho.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this._txtEchoPercent)).EndInit();
((System.ComponentModel.ISupportInitialize)(this._txtEchoMarginX)).EndInit();
((System.ComponentModel.ISupportInitialize)(this._txtEchoMarginY)).EndInit();
((System.ComponentModel.ISupportInitialize)(this._txtEchoEdgesTreshold)).EndInit();
this._tabLanguage.ResumeLayout(false);
this.tableLayoutPanel1.ResumeLayout(false);
this.tableLayoutPanel1.PerformLayout();
this.tabPage2.ResumeLayout(false);
this._pnlMisc.ResumeLayout(false);
this._pnlMisc.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this._txtStayConnectedBridgeBox)).EndInit();
((System.ComponentModel.ISupportInitialize)(this._txtStayConnectedSensor)).EndInit();
this.flowLayoutPanel2.ResumeLayout(false);
this.flowLayoutPanel2.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this._txtMaxAsyncMeasures)).EndInit();
this._tabFtp.ResumeLayout(false);
this._tabFtp.PerformLayout();
this.tableLayoutPanel2.ResumeLayout(false);
this.tableLayoutPanel2.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this._txtFtpPort)).EndInit();
((System.ComponentModel.ISupportInitialize)(this._txtHttpPort)).EndInit();
((System.ComponentModel.ISupportInitialize)(this._txtMqttPort)).EndInit();
((System.ComponentModel.ISupportInitialize)(this._txtMqttTimeout)).EndInit();
this.flowLayoutPanel1.ResumeLayout(false);
this.flowLayoutPanel1.PerformLayout();
((System.ComponentModel.ISupportInitialize)(this.localizer1)).EndInit();
this.ResumeLayout(false);
this.PerformLayout();

}
}
}
