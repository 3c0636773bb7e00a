/*
 * Event handlers for the application settings form. They copy control values into the shared
 * Settings.Instance singleton, manage unit pickers and colour swatches, open file, folder, colour
 * and font dialogs, and run an FTP connection test. AllowSaveColor is the save path: it writes the
 * form fields, refreshes the firmware list and the FTP connection info when needed, calls
 * saveUnits, and only then calls Settings.Instance.Save so all changes are persisted together. The
 * FTP test runs on a worker thread and reports progress through SetFtpStatus. It leaves its
 * outcome in _testResult and _wildCardsOk for SendResult, which switches back to the UI thread and
 * re-enables the test button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using com.zalrenex;
using com.zalrenex.welrilio.model;
using com.zalrenex.units;
using com.zalrenex.Windows.Forms;
using com.zalrenex.welrilio.view.Properties;
using com.zalrenex.welrilio.view.RemoteConnection;

namespace com.zalrenex.welrilio.view.Forms
{
	public partial class VApplicationConfig : Form
	{
        /// <summary>
        /// Walks the controls of _unitPanel and pushes each one into Settings; it does nothing when
        /// the panel was never built. Children are recognised by their Tag: combo boxes tagged with
        /// a DataTypeInfo supply a unit, and plain panels tagged with one supply a colour.
        /// </summary>
        public void saveUnits()
        {
            if(_unitPanel == null)
                return;

            foreach (Control c in _unitPanel.Controls)
            {
                LookupComboBox cb = c as LookupComboBox;
                DataTypeInfo tt = c.Tag as DataTypeInfo;
                if(cb != null && tt != null)
                {
                    // A combo whose Name begins with "edit_" passes true as the last argument to
                    // setDataTypeUnit, and other combos pass false. A combo with no Unit selected
                    // leaves the setting untouched.
                    Unit s = cb.SelectedItem as Unit;
                    if(s != null && tt != null)
                        Settings.Instance.setDataTypeUnit(tt, s, cb.Name.StartsWith("edit_"));
                }
                else if(c is Panel && c.Tag is DataTypeInfo)
                {
                    DataTypeInfo ti = (DataTypeInfo)c.Tag;
                    // The colour map key is the base id followed by "[]", so a data type whose
                    // base id is 12 stores its swatch colour under "12[]".
                    Settings.Instance.DataTypesColors[ti.getBaseId().ToString() + "[]"] = c.BackColor;
                }
            }
        }
		
	
		
		/// <summary>
		/// Handler on a reset button whose Tag holds the unit combo it serves; the combo's own Tag
		/// holds the DataTypeInfo. It puts the combo back on the data type's default unit, and it
		/// returns quietly if either link is missing.
		/// </summary>
		void showUnitConvert(object sender, EventArgs e)
		{
			Control control = sender as Control;
			if(control == null)
				return;
			LookupComboBox ctrl = control.Tag as LookupComboBox;
			if(ctrl == null || !(ctrl.Tag is DataTypeInfo))
				return;
			DataTypeInfo dataType = (DataTypeInfo)ctrl.Tag;

            if (ctrl.SelectedItem != dataType.DefaultUnit)
				ctrl.SelectedItem = dataType.DefaultUnit;
		}
		
		/// <summary>
		/// Enables a unit combo's reset button only while the selected unit differs from the
		/// default. The button is found among the combo's siblings through the same Tag link that
		/// showUnitConvert follows, and the search stops at the first match. A combo with no parent
		/// or no DataTypeInfo tag is ignored.
		/// </summary>
		void changeDefaultUnit(object sender, EventArgs e)
		{
			{
				if(!(sender is LookupComboBox))
					return;
			}
            LookupComboBox ctrl = sender as LookupComboBox;
            if(ctrl.Parent == null)
                return;
			{
				if(!(ctrl.Tag is DataTypeInfo))
					return;
			}
			DataTypeInfo dataType = (DataTypeInfo)ctrl.Tag;
			foreach (Control sibling in ctrl.Parent.Controls)
			{
				if (sibling.Tag == ctrl && sibling is LittleButton)
				{
					sibling.Enabled = (ctrl.SelectedItem != dataType.DefaultUnit);
                    break;
				}
            }
		}
		
		
		void AllowSaveColor(object sender, EventArgs e)
		{
			// The slider value is a percentage turned into a fraction, so 75 becomes 0.75.
			Settings.Instance.Color_HelpOpacityLevel = _sldHelpOpacity.Value / 100.0;
			Settings.Instance.Color_ThemeDensity = _chkDensity.Checked;
			Settings.Instance.Color_ThemeMode = _chkThemeMode.Checked;
			// The theme combos are index-aligned with the DARKTHEMES and LIGHTTHEMES arrays, so
			// the selected index picks the stored theme directly.
			Settings.Instance.Color_DarkTheme = Settings.DARKTHEMES[_cmbDarkTheme.SelectedIndex];
			Settings.Instance.Color_LightTheme = Settings.LIGHTTHEMES[_cmbLightTheme.SelectedIndex];
			
			Settings.Instance.TitleColor = _pnlColorTitle.BackColor;
			Settings.Instance.GroupColor = _pnlColorGroup.BackColor;
			Settings.Instance.SubtitleColor = _pnlColorSubtitle.BackColor;
			Settings.Instance.SeparatorColor = _pnlColorSeparator.BackColor;
			Settings.Instance.AllowPasswordSaving = _checkBoxAllowPasswordSaving.Checked;
            Settings.Instance.ConfigValues["TestSend"] = _chkTestSendFiles.Checked ? "1" : "0";
			Settings.Instance.FirmwaresPath = _txtFirmwarePath.Text;
			Settings.Instance.SavedDataPath = _txtSavedDataPath.Text;
			Settings.Instance.SpecifyTimeZone = _chkAllowSpecificTimezone.Checked;
			// When the checkbox is off, the default time zone is stored as null instead of the
			// picker's value.
			Settings.Instance.DefaultTimeZone = (_chkDefaultTimeZone.Checked ? _ucTimeZone.getTimezone() : null);
			DeviceUtilities.setSavedSensorsDataPath(Settings.Instance.SavedDataPath);

			// A firmware path that is not yet among the list's directory paths is added. A path
			// that is already known only triggers a list refresh, so repeated saves do not call
			// AddFirmwarePath again for the same directory.
			if (Array.IndexOf<string>(ControllerServices.getInstance().getApplication().getFirmwareList().FirmwareDirectoryPath, Settings.Instance.FirmwaresPath) < 0)
				ControllerServices.getInstance().getApplication().getFirmwareList().AddFirmwarePath(Settings.Instance.FirmwaresPath);
			else
				ControllerServices.getInstance().getApplication().getFirmwareList().updateFirmwareList();

			// These fields are written only in expert mode; otherwise the stored values stay as
			// they were.
			if (ControllerServices.getInstance().getApplication().isExpert())
			{
				Settings.Instance.EchoFilterMaxPercentToConserve = (int)_txtEchoPercent.Value;
				Settings.Instance.EchoFilterXMargin = (int)_txtEchoMarginX.Value;
				Settings.Instance.EchoFilterYMargin = (int)_txtEchoMarginY.Value;
				Settings.Instance.EchoEdgesTreshold = (int)_txtEchoEdgesTreshold.Value;
				Settings.Instance.StayConnectedToSensor = (int)_txtStayConnectedSensor.Value;
				Settings.Instance.StayConnectedToBridgeBox = (int)_txtStayConnectedBridgeBox.Value;
				Settings.Instance.ReceiveParamsInMultiPart = _chkReceiveParamsInMultiPart.Checked;
				Settings.Instance.BackgroundSearchWiji = _chkBackgroundSearchWiji.Checked;
                Settings.Instance.SearchSensorsOnGSMBoxStartup = _chkSearchSensorsOnGSMBoxStartup.Checked;
                Settings.Instance.HideOnTheFlyRetrieval = _chkHideOnTheFlyRetrieval.Checked;
				Settings.Instance.CutEchoOnMax = _chkCutEchoOnMax.Checked;
			}

			try
			{
				// The language changes only when a CultureInfo is selected and its name differs
				// from the current one; Resources.Culture and FormsUtilities.ChangeLocalization
				// then get the same culture. Any exception here is caught, so the rest of the save
				// still runs.
				string name = _cbLanguage.SelectedItem is CultureInfo ? (_cbLanguage.SelectedItem as CultureInfo).Name : null;
				if(name != null && Settings.Instance.CurrentCulture != name)
				{
					Settings.Instance.CurrentCulture = name;
					Resources.Culture = CultureInfo.GetCultureInfo(name);
					FormsUtilities.ChangeLocalization(CultureInfo.GetCultureInfo(name));
				}
			}
			catch
			{
			}

            Settings.Instance.MaxAsyncMeasures = (int)_txtMaxAsyncMeasures.Value;

			// The remote mode defaults to "FTP" when nothing is selected. Text from the first "("
			// onward is dropped and the rest trimmed, so an item shown as "FTP (x)" is stored as
			// "FTP".
			string remoteMode = _cmbRemoteConfigType.SelectedItem?.ToString() ?? "FTP";
			if(remoteMode.Contains("("))
				remoteMode = remoteMode.Substring(0, remoteMode.IndexOf("(")).Trim();
			Settings.Instance.setConfigValue("RemoteConfigType", remoteMode);

			if (remoteMode == "FTP")
			{
				// The password box is compared with the value it held when loaded, not with the
				// stored password, so text the user has not edited is not encrypted again.
				bool passwordChanged = _txtFtpPassword.Text != _loadedFtpPassword;
                // FTP settings are rewritten only when at least one field differs from what is
                // stored, so updateFTPConnectionInfo is not called on saves that leave FTP alone.
                if (
					(Settings.Instance.FtpServer != _txtFtpServer.Text || Settings.Instance.FtpUser != _txtFtpUser.Text || passwordChanged) ||
					(Settings.Instance.FtpDirectory != _txtFtpDirectory.Text) || 
					(Settings.Instance.FTPPassive != _chkFtpPassive.Checked) || 
					(Settings.Instance.FTPAllowListWildcards != _chkFtpWildcards.Checked) || 
					(Settings.Instance.FtpPort != (int)_txtFtpPort.Value) || 
					(Settings.Instance.FtpSecure != _chkFtpSecure.Checked) || 
					(Settings.Instance.FtpIgnoreCertErrors != _chkFtpIgnoreCertErrors.Checked))
				{
					Settings.Instance.FtpServer = _txtFtpServer.Text;
					Settings.Instance.FtpUser = _txtFtpUser.Text;
					if(passwordChanged)
						Settings.Instance.SetAndEncryptFtpPassword(_txtFtpPassword.Text);
					Settings.Instance.FtpDirectory = _txtFtpDirectory.Text;
					Settings.Instance.FTPPassive = _chkFtpPassive.Checked;
					Settings.Instance.FTPAllowListWildcards = _chkFtpWildcards.Checked;
					Settings.Instance.FtpPort = (int)_txtFtpPort.Value;
					Settings.Instance.FtpSecure = _chkFtpSecure.Checked;
					Settings.Instance.FtpIgnoreCertErrors = _chkFtpIgnoreCertErrors.Checked;
					// FTPTested is true only when the last completed test used exactly the
					// credentials now stored: server, user and password, joined by NUL characters.
					// The decrypted stored password is used, so the match also holds when the
					// password box was left unchanged.
					Settings.Instance.FTPTested = _lastTestDone == _txtFtpServer.Text + "\0" + _txtFtpUser.Text + "\0" + Settings.Instance.GetDecryptedFtpPassword();
					FTPService.Instance.updateFTPConnectionInfo();
				}

            }

            // Units are saved before Save so that their changes are persisted in the same call.
            saveUnits();
			
			Settings.Instance.Save();
		}

        /// <summary>
        /// Selects a tab by key. An empty string selects the colour tab, and an unknown key leaves
        /// the current tab selected.
        /// </summary>
        public void setTab(string tab)
        {
            if (tab == "FTP")
            {
                _tabControl.SelectedTab = _tabFtp;
            }
            else if (tab == "UNITS")
            {
                _tabControl.SelectedTab = _tabUnits;
            }
            else if (tab == "LANG")
            {
                _tabControl.SelectedTab = _tabLanguage;
            }
            else if (tab == "")
            {
                _tabControl.SelectedTab = _tabColor;
            }
        }

        /// <summary>
        /// Opens a colour dialog seeded with the clicked panel's colour. The choice is kept only in
        /// the panel's BackColor; it reaches Settings when AllowSaveColor or saveUnits reads it
        /// back.
        /// </summary>
        void pnlColor_Click(object sender, EventArgs e)
		{
			{
				if(!(sender is Panel))
					return;
			}
			ColorDialog colorDialog = new ColorDialog();
			colorDialog.Color = (sender as Panel).BackColor;
            colorDialog.AnyColor = true;
            colorDialog.FullOpen = true;
            colorDialog.AllowFullOpen = true;
            if(colorDialog.ShowDialog(this) == DialogResult.OK)
				(sender as Panel).BackColor = colorDialog.Color;
		}
		
		void Btn_folder_dataClick(object sender, EventArgs e)
		{
			_txtSavedDataPath.Text = getPath(Settings.Instance.getDefaultSavedDataPath());
		}
		
		void Btn_folder_firmwareClick(object sender, EventArgs e)
		{
			_txtFirmwarePath.Text = getPath(Settings.Instance.getDefaultFirmwaresPath());
		}
        
        /// <summary>
        /// Shows a folder picker starting at path, or at the application data folder when path is
        /// empty. On cancel it returns that starting folder, so an empty input comes back as the
        /// application data path.
        /// </summary>
        public string getPath(string path)
        {
            FolderBrowserDialog d = new FolderBrowserDialog();
            if(string.IsNullOrEmpty(path))
                path = LocalDirectory.getApplicationDataPath();
			d.SelectedPath = path;
			if (d.ShowDialog(this) == DialogResult.OK)
				return d.SelectedPath;
            return path;
        }

        /// <summary>
        /// Shows a file picker opened in the directory of the current path, with a translated
        /// all-files filter by default. Cancelling returns the path unchanged, including an empty
        /// one.
        /// </summary>
        public string getFilePath(string path, string filter = null)
        {
            OpenFileDialog d = new OpenFileDialog();
            d.Filter = filter ?? TranslationManager.Default.t("_.remote.config.appTest.filter.allFiles");
            if(!string.IsNullOrEmpty(path))
                d.InitialDirectory = Path.GetDirectoryName(path);
            if(d.ShowDialog(this) == DialogResult.OK)
                return d.FileName;
            return path;
        }

		void Btn_firmwareClick(object sender, EventArgs e)
		{
			_txtClientPfx.Text = getFilePath(_txtClientPfx.Text, TranslationManager.Default.t("_.remote.config.appTest.filter.pfx"));
		}
		
		/// <summary>
		/// Returns true at once when mutual TLS is off. Otherwise it shows any errors in a warning
		/// box, one per line, and returns false. ValidateLocalMqttMtlsFiles and
		/// ValidateLocalHttpMtlsFiles follow the same steps and differ only in their message keys.
		/// </summary>
		bool ValidateLocalMtlsFiles()
		{
			if(!_chkUseMutualTls.Checked)
				return true;

			List<string> errors = GetLocalMtlsErrors();
			if(errors.Count > 0)
			{
				MessageBox.Show(this, TranslationManager.Default.tf("_.remote.config.appTest.mtls.invalidFtp", string.Join("\n", errors)), TranslationManager.Default.t("_.remote.config.appTest.mtls.validateFtpTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			return true;
		}

        bool ValidateLocalMqttMtlsFiles()
        {
            if(!_chkUseMutualTls.Checked)
                return true;

            List<string> errors = GetLocalMtlsErrors();
            if(errors.Count > 0)
            {
                MessageBox.Show(this, TranslationManager.Default.tf("_.remote.config.appTest.mtls.invalidMqtt", string.Join("\n", errors)), TranslationManager.Default.t("_.remote.config.appTest.mtls.validateMqttTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports at most one error: either the trimmed path is blank or no file exists at it. An
        /// empty list means the certificate file exists; its password is not checked here.
        /// </summary>
        List<string> GetLocalMtlsErrors()
        {
            List<string> errors = new List<string>();
            string pfx = _txtClientPfx.Text.Trim();
            if(string.IsNullOrEmpty(pfx))
                errors.Add(TranslationManager.Default.t("_.remote.config.appTest.mtls.pfxMissing"));
            else if(!File.Exists(pfx))
                errors.Add(TranslationManager.Default.t("_.remote.config.appTest.mtls.pfxNotFound"));
            return errors;
        }

        /// <summary>
        /// Shows the certificate path, browse button and password fields only while mutual TLS is
        /// checked.
        /// </summary>
        void updateMtlsControls(object sender, EventArgs e)
        {
            bool enabled = _chkUseMutualTls.Checked;
            _lblClientPfx.Visible = _txtClientPfx.Visible = _btnClientPfx.Visible = enabled;
            _lblClientPfxPassword.Visible = _txtClientPfxPassword.Visible = enabled;
        }

        bool ValidateLocalHttpMtlsFiles()
        {
            if(!_chkUseMutualTls.Checked)
                return true;

            List<string> errors = GetLocalMtlsErrors();
            if(errors.Count > 0)
            {
                MessageBox.Show(this, TranslationManager.Default.tf("_.remote.config.appTest.mtls.invalidHttp", string.Join("\n", errors)), TranslationManager.Default.t("_.remote.config.appTest.mtls.validateHttpTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }
        
		/// <summary>
		/// Unchecking the box makes the time zone picker read-only and resets it to its default
		/// zone.
		/// </summary>
		void ChkDefaultTimeZone_CheckedChanged(object sender, EventArgs e)
		{
			_ucTimeZone.ReadOnly = _chkDefaultTimeZone.Checked ? false : true;
            if (_ucTimeZone.ReadOnly)
                _ucTimeZone.setDefaultTimezone();
		}
		
		/// <summary>
		/// Only clears the text box; nothing is stored until AllowSaveColor runs.
		/// </summary>
		void Lnl_reset_endpointClick(object sender, EventArgs e)
		{
			_txtFirmwarePath.Text = string.Empty;
		}
		
		void ChooseNewFont(object sender, EventArgs e)
		{
			FontDialog fd = new FontDialog();
			fd.Font = _txtFontTest.Font;
            if (fd.ShowDialog() == DialogResult.OK)
				_txtFontTest.Font = fd.Font;
		}
		
		/// <summary>
		/// The font sample and its button are usable only while the custom font checkbox is ticked.
		/// </summary>
		void GrpUserFontCheckedChanged(object sender, EventArgs e)
		{
			_txtFontTest.Enabled = _chkFont.Checked;
			_btnFont.Enabled = _chkFont.Checked;
		}

        void _btnFtpTest_Click(object sender, EventArgs e)
        {

			// Server, user and password must all be non-blank before a test starts; values made
			// only of whitespace count as blank.
			if(_txtFtpServer.Text.Trim().Length == 0 || _txtFtpUser.Text.Trim().Length == 0 || _txtFtpPassword.Text.Trim().Length == 0)
			{
                MessageBox.Show(this, TranslationManager.Default.t("_.remote.config.appTest.field.ftpCredentialsRequired"), TranslationManager.Default.t("_.remote.config.appTest.ftp.configTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
			}

            // The button stays disabled until SendResult re-enables it, which prevents a second
            // test from starting while one is running.
            _btnFtpTest.Enabled = false;
            string host = _txtFtpServer.Text;
            // A port written after the last colon of the server text overrides the port field when
            // parseInt returns a positive value. For example, "myhost:2121" tests host "myhost" on
            // port 2121. A colon at position 0 is ignored.
            int index = host.LastIndexOf(':');
            int port = (int)_txtFtpPort.Value;
			if(index > 0)
			{
				int i = StringUtilities.parseInt(host, index + 1, 100, 0);
				if(i > 0)
				{
					port = i;
					host = host.Substring(0, index);
				}
            }
            // The test uses a throwaway device id and sets UseMutualTls to false, whatever the
            // form's mutual TLS fields hold.
            FTPSettings settings = new FTPSettings
            {
                DeviceId = "TEST",
                Server = host,
                Port = port,
                Username = _txtFtpUser.Text,
                Password = _txtFtpPassword.Text,
                Directory = _txtFtpDirectory.Text.Trim(),
                Passive = _chkFtpPassive.Checked,
                UseSSL = _chkFtpSecure.Checked,
                IgnoreCertErrors = _chkFtpIgnoreCertErrors.Checked,
                UseMutualTls = false,
                ClientCertificatePath = null,
                ClientCertificatePassword = null,
                Timeout = 300
            };

            // An empty directory field means the root "/", and test then skips the separate
            // directory check.
            string directory = "/";
            if(_txtFtpDirectory.Text.Trim().Length > 0)
                directory = _txtFtpDirectory.Text.Trim();

            // The test runs off the UI thread. Settings and directory are passed as a two-element
            // object array, which test unpacks by position.
            new Thread(new ParameterizedThreadStart(test)).Start(new object[] { settings, directory });
        }


		
		/// <summary>
		/// Worker-thread body of the FTP test. Each stage appends to currentMsg and republishes the
		/// whole text, so the label shows the accumulated log. The outcome is left in _testResult,
		/// either a string message or the caught Exception, and in _wildCardsOk for SendResult to
		/// report.
		/// </summary>
		void test(object context)
		{
			string okMsg = TranslationManager.Default.t("_.remote.config.appTest.ftp.status.okLine");
			string okMsgInline = TranslationManager.Default.t("_.remote.config.appTest.ftp.status.okInline");
			string errorMsg = TranslationManager.Default.t("_.remote.config.appTest.ftp.status.error");
			string currentMsg = TranslationManager.Default.t("_.remote.config.appTest.ftp.status.connecting");
			SetFtpStatus(currentMsg);

            FTPSettings settings = (context as object[])[0] as FTPSettings;
			string directory = (context as object[])[1] as string;
            // Reset before testing so that values from an earlier run are not reported.
            _testResult = "";
            _wildCardsOk = false;

            try
            {
                FTPRemoteConnection client = new FTPRemoteConnection(settings);
                
				bool connected = client.TestConnectionToRoot();
				SetFtpStatus(currentMsg += okMsg);
				// Only a successful root connection goes on to the directory check and device
				// listing.
				if (connected)
				{
					// A missing directory and an exception while checking it both end the test
					// early, each with its own result text.
					if (!string.IsNullOrEmpty(directory) && directory != "/")
					{
						SetFtpStatus(currentMsg += TranslationManager.Default.t("_.remote.config.appTest.ftp.status.testDirectory"));

						try
						{
							if (client.DirectoryExistsFromRoot(directory))
							{
								SetFtpStatus(currentMsg += okMsg);
							}
							else
							{
								SetFtpStatus(currentMsg += TranslationManager.Default.tf("_.remote.config.appTest.ftp.status.directoryMissing", directory));
								_testResult = TranslationManager.Default.tf("_.remote.config.appTest.ftp.result.directoryMissing", directory);
								SendResult();
								return;
							}
						}
						catch (Exception ex)
						{
							SetFtpStatus(currentMsg += TranslationManager.Default.t("_.remote.config.appTest.ftp.status.koLine"));
							_testResult = TranslationManager.Default.tf("_.remote.config.appTest.ftp.result.directoryAccessError", directory, ex.Message);
							SendResult();
							return;
						}
					}

                    SetFtpStatus(currentMsg += TranslationManager.Default.t("_.remote.config.appTest.ftp.status.listingDevices"));
					IEnumerable<string> devices = null;
					try
					{
                        // Listing failures are only traced; devices then stays null and the else
                        // branch below reports the failure.
                        devices = client.ListAvailableDevices();
                        // Set only when listing succeeds. A failed listing leaves it false and
                        // devices null.
                        _wildCardsOk = true;
                        SetFtpStatus(currentMsg += okMsgInline);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Erreur lors de la liste des capteurs: " + ex.Message);
                    }
					if (devices != null)
					{
						// The listing is turned into an array once so that its count and its first
						// and last entries can be shown. An empty listing reports a count of 0
						// with no range line.
						string[] deviceArray = devices.ToArray<string>();
						int count = deviceArray.Length;
						string first = null;
						string last = null;
						if (deviceArray.Length != 0)
						{
							first = deviceArray[0];
							last = deviceArray[deviceArray.Length - 1];
						}

                        SetFtpStatus(currentMsg += "\n" + TranslationManager.Default.tf("_.remote.config.appTest.ftp.status.devicesDone", count));
                        if (_wildCardsOk == false)
							SetFtpStatus(currentMsg += TranslationManager.Default.t("_.remote.config.appTest.ftp.status.wildcardsWarn"));
						if (first != null && last != null)
							SetFtpStatus(currentMsg += "\n    " + first + " -> " + last);

                        string wcInfo = _wildCardsOk
                            ? TranslationManager.Default.t("_.remote.config.appTest.ftp.result.withWildcards")
                            : TranslationManager.Default.t("_.remote.config.appTest.ftp.result.wildcardsFail");
                        _testResult = TranslationManager.Default.tf("_.remote.config.appTest.ftp.result.connected", count, wcInfo);
					}
					else
					{
                        SetFtpStatus(currentMsg += TranslationManager.Default.t("_.remote.config.appTest.ftp.status.listFailed"));
                        _testResult = TranslationManager.Default.t("_.remote.config.appTest.ftp.result.listFailed");
					}
				}
				else
				{
					// A false connection result gets a generic error text. An exception anywhere
					// in the outer try instead stores the Exception itself, which SendResult shows
					// with an error icon.
					_testResult = TranslationManager.Default.t("_.remote.config.appTest.errorTitle");
					SetFtpStatus(currentMsg += errorMsg);
				}
			}
			catch(Exception ex)
			{
				SetFtpStatus(currentMsg += errorMsg);
				_testResult = ex;
			}
			SendResult();
		}
		
		
		
		/// <summary>
		/// Runs itself again on the UI thread through Invoke when called from the worker. An
		/// Exception result is shown as an error and leaves _lastTestDone unchanged. Any other
		/// result records the tested credentials in the NUL-joined form that AllowSaveColor
		/// compares against. A failed wildcard listing also unticks the wildcard option.
		/// </summary>
		void SendResult()
		{
			if (InvokeRequired)
			{
				Invoke(new Act(SendResult));
				return;
			}
			
			if(_testResult is Exception)
				MessageBox.Show(this, (_testResult as Exception).Message, TranslationManager.Default.t("_.remote.config.appTest.errorTitle"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            else if (_wildCardsOk == false)
            {
                _lastTestDone = _txtFtpServer.Text + "\0" + _txtFtpUser.Text + "\0" + _txtFtpPassword.Text;
                _chkFtpWildcards.Checked = false;
            }
            else
                _lastTestDone = _txtFtpServer.Text + "\0" + _txtFtpUser.Text + "\0" + _txtFtpPassword.Text;
            // A non-empty string result is shown as information, then the test button is enabled
            // again.
            if (_testResult is string && ((string)_testResult).Length > 0)
                MessageBox.Show(this, (string)_testResult, TranslationManager.Default.t("_.remote.config.appTest.ftp.configTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            _btnFtpTest.Enabled = true;
		}
		
		
		
		/// <summary>
		/// Updates the status label, running itself again on the UI thread through Invoke when
		/// called from the test thread. Invoke blocks the worker until the label is set.
		/// </summary>
		void SetFtpStatus(string message)
		{
			if (InvokeRequired)
			{
				Invoke(new Act<string>(SetFtpStatus), message);
				return;
			}
			_lblFtpResult.Text = message;
		}
	}
}
