/*
 * Fills, shows and saves the remote-connection settings of the config form for the chosen
 * protocol. Values travel from Settings.Instance into the controls through LoadFtpSettings and
 * FillHttpTab, and back through saveCurrentProtocolSettings. ShowProtocolControls first hides
 * every protocol row through HideAllProtocolControls and then reveals the FTP rows.
 * LoadFtpSettings records the password it shows in _loadedFtpPassword, and saving compares against
 * it, so it should run before the FTP fields are saved.
 */
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    public partial class VApplicationConfig : Form
    {
        /// <summary>
        /// Any other protocol leaves the FTP fields untouched, so they keep whatever they held
        /// before. Null settings are shown as empty text.
        /// </summary>
        private void LoadFtpSettings(string protocol)
        {
            if (protocol != "FTP")
                return;

            _txtFtpServer.Text = Settings.Instance.FtpServer ?? "";
            _txtFtpUser.Text = Settings.Instance.FtpUser ?? "";
            _txtFtpPassword.Text = Settings.Instance.GetDecryptedFtpPassword() ?? "";
            // Snapshot of the password as shown, so saving can tell whether the user edited it.
            _loadedFtpPassword = _txtFtpPassword.Text;
            _txtFtpDirectory.Text = Settings.Instance.FtpDirectory ?? "";
            _chkFtpPassive.Checked = Settings.Instance.FTPPassive;
            _chkFtpWildcards.Checked = Settings.Instance.FTPAllowListWildcards;
            // The stored port is assigned to the control's Value directly.
            _txtFtpPort.Value = Settings.Instance.FtpPort;
            _chkFtpSecure.Checked = Settings.Instance.FtpSecure;
            _chkFtpIgnoreCertErrors.Checked = Settings.Instance.FtpIgnoreCertErrors;
        }

        /// <summary>
        /// Null strings and a null decrypted key become empty text. Nothing here records the shown
        /// key for later comparison.
        /// </summary>
        private void FillHttpTab(string protocol)
        {
            // Like LoadFtpSettings: only HTTP settings are loaded, and only for HTTP.
            if (protocol != "HTTP")
                return;

            _txtHttpServer.Text = Settings.Instance.HttpServer ?? "";
            _txtHttpUser.Text = Settings.Instance.HttpUser ?? "";
            _txtHttpApiKey.Text = Settings.Instance.GetDecryptedHttpApiKey() ?? "";
            _txtHttpPort.Value = Settings.Instance.HttpPort;
            _chkHttpSecure.Checked = Settings.Instance.HttpSecure;
            _chkHttpIgnoreCertErrors.Checked = Settings.Instance.HttpIgnoreCertErrors;
        }

        private void saveCurrentProtocolSettings(string protocol)
        {
            // The chosen protocol is also kept in the config values, where Ok stores it.
            Settings.Instance.setConfigValue("RemoteConfigType", protocol);
            // The fields shown for the protocol are kept with it (only FTP can be chosen).
            if (protocol != "FTP")
                return;
            // Text fields are written back as they stand, so a blank box stores an empty string
            // rather than null.
            Settings.Instance.FtpServer = _txtFtpServer.Text;
            Settings.Instance.FtpUser = _txtFtpUser.Text;
            // Re-encrypts only an edited password: if "abc" was loaded and the box still reads
            // "abc", the stored encrypted value is left as it is.
            if (_txtFtpPassword.Text != _loadedFtpPassword)
                Settings.Instance.SetAndEncryptFtpPassword(_txtFtpPassword.Text);
            Settings.Instance.FtpDirectory = _txtFtpDirectory.Text;
            Settings.Instance.FTPPassive = _chkFtpPassive.Checked;
            Settings.Instance.FTPAllowListWildcards = _chkFtpWildcards.Checked;
            // The control's Value is converted to int for the setting.
            Settings.Instance.FtpPort = (int)_txtFtpPort.Value;
            Settings.Instance.FtpSecure = _chkFtpSecure.Checked;
            Settings.Instance.FtpIgnoreCertErrors = _chkFtpIgnoreCertErrors.Checked;
        }

        /// <summary>
        /// Both arguments are passed by reference, and the caller's list is emptied in place. Each
        /// entry's Key and Value are handed to DeleteFile.
        /// </summary>
        private void CleanupMqttTopics(ref com.zalrenex.welrilio.view.RemoteConnection.MQTTRemoteConnection mqttProtocol, ref System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> filesToCleanup)
        {
            // The test files published so far are removed from the broker, then forgotten.
            foreach (System.Collections.Generic.KeyValuePair<string, string> file in filesToCleanup)
                mqttProtocol.DeleteFile(file.Key, file.Value);
            // Reached only after every delete returns, so if a DeleteFile call throws, the list
            // keeps all its entries.
            filesToCleanup.Clear();
        }

        /// <summary>
        /// Any protocol other than FTP ends with every protocol row hidden and the row count set to
        /// 15.
        /// </summary>
        private void ShowProtocolControls(string protocol)
        {
            HideAllProtocolControls();
            tableLayoutPanel2.RowCount = 15;

            if (protocol != "FTP")
                return;

            label5.Visible = _txtFtpServer.Visible = true;
            label7.Visible = _txtFtpUser.Visible = true;
            label8.Visible = _txtFtpPassword.Visible = true;
            label9.Visible = _chkFtpPassive.Visible = true;
            label10.Visible = _txtFtpDirectory.Visible = true;
            // The wildcard option appears only above expert mode 1: a mode of 2 shows it, and 1 or
            // 0 hide it.
            label17.Visible = _chkFtpWildcards.Visible = ControllerServices.getInstance().getApplication().getExpertMode() > 1;
            _lblFtpPort.Visible = _txtFtpPort.Visible = true;
            _lblFtpSecure.Visible = _chkFtpSecure.Visible = true;
            _lblFtpIgnoreCertErrors.Visible = _chkFtpIgnoreCertErrors.Visible = true;
            // The mutual-TLS and client-certificate rows are hidden again, so FTP never shows
            // them.
            _lblUseMutualTls.Visible = _chkUseMutualTls.Visible = false;
            _lblClientPfx.Visible = _txtClientPfx.Visible = _btnClientPfx.Visible = false;
            _lblClientPfxPassword.Visible = _txtClientPfxPassword.Visible = false;
            _btnFtpTest.Visible = _lblFtpResult.Visible = true;
            label5.Text = "Server";
            tableLayoutPanel2.RowCount = 15;
        }

        /// <summary>
        /// Clears the FTP, HTTP, MQTT and client-certificate rows, so the next caller can start
        /// from a blank panel.
        /// </summary>
        private void HideAllProtocolControls()
        {
            label5.Visible = _txtFtpServer.Visible = false;
            label7.Visible = _txtFtpUser.Visible = false;
            label8.Visible = _txtFtpPassword.Visible = false;
            label9.Visible = _chkFtpPassive.Visible = false;
            label10.Visible = _txtFtpDirectory.Visible = false;
            label17.Visible = _chkFtpWildcards.Visible = false;
            _lblFtpPort.Visible = _txtFtpPort.Visible = false;
            _lblFtpSecure.Visible = _chkFtpSecure.Visible = false;
            _lblFtpIgnoreCertErrors.Visible = _chkFtpIgnoreCertErrors.Visible = false;
            _btnFtpTest.Visible = _lblFtpResult.Visible = false;
            _lblHttpServer.Visible = _txtHttpServer.Visible = false;
            _lblHttpUser.Visible = _txtHttpUser.Visible = false;
            _lblHttpPort.Visible = _txtHttpPort.Visible = false;
            _lblHttpSecure.Visible = _chkHttpSecure.Visible = false;
            _lblHttpApiKey.Visible = _txtHttpApiKey.Visible = false;
            _lblHttpIgnoreCertErrors.Visible = _chkHttpIgnoreCertErrors.Visible = false;
            _btnHttpTest.Visible = false;
            _lblMqttServer.Visible = _txtMqttServer.Visible = false;
            _lblMqttPort.Visible = _txtMqttPort.Visible = false;
            _lblMqttSecure.Visible = _chkMqttSecure.Visible = false;
            _lblMqttClientId.Visible = _txtMqttClientId.Visible = false;
            _lblMqttTopicPrefix.Visible = _txtMqttTopicPrefix.Visible = false;
            _lblMqttUsername.Visible = _txtMqttUsername.Visible = false;
            _lblMqttPassword.Visible = _txtMqttPassword.Visible = false;
            _lblMqttIgnoreCertErrors.Visible = _chkMqttIgnoreCertErrors.Visible = false;
            _lblMqttTimeout.Visible = _txtMqttTimeout.Visible = false;
            _lblMqttQos.Visible = _cmbMqttQos.Visible = false;
            _lblUseMutualTls.Visible = _chkUseMutualTls.Visible = false;
            _lblClientPfx.Visible = _txtClientPfx.Visible = _btnClientPfx.Visible = false;
            _lblClientPfxPassword.Visible = _txtClientPfxPassword.Visible = false;
            _btnMqttTest.Visible = false;
        }

        /// <summary>
        /// The three QoS levels are added only when the list is empty, so repeated calls don't
        /// duplicate them.
        /// </summary>
        private void EnsureMqttQosItems()
        {
            if (_cmbMqttQos.Items.Count == 0)
                _cmbMqttQos.Items.AddRange(new object[] { 0, 1, 2 });

            // Defaults to QoS 2 when nothing is selected. The items are boxed ints, so the boxed 2
            // matches by value.
            if (_cmbMqttQos.SelectedIndex < 0)
                _cmbMqttQos.SelectedItem = 2;
        }

        /// <summary>
        /// The components container is released only on an explicit dispose, and never when called
        /// with disposing false. The base form cleanup always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
    }
}
