/*
 * Runs the remote-configuration tab of the settings form: it shows the history of FTP
 * configuration sends as markup in a label, reads, writes and deletes single entries in Settings
 * by key, and runs HTTP and MQTT connection tests. Each test button checks its fields on the UI
 * thread, disables itself and the whole tab control, and starts the matching Perform method with
 * Task.Run. The Perform methods read controls and show dialogs through Invoke, and their finally
 * blocks enable the controls again. A protocol change switches HTTP and MQTT choices back to FTP,
 * strips any bracketed suffix, stores the type in Settings, updates the protocol controls and
 * refreshes the history when the FTP tab is showing.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    public partial class VApplicationConfig : Form
    {
        /// <summary>
        /// Rebuilds _lblFTPState from RemoteConfigHistory; it is called on every tab change and
        /// after a protocol change.
        /// </summary>
        private void fillApplicationConnnectionState()
        {
            // While another tab is selected the method leaves the label untouched, so it keeps
            // whatever text it had before.
            if (_tabControl.SelectedTab != _tabFtp)
            {
                return;
            }
            // Starting from an empty string means a non-FTP type or an empty history clears the
            // label at the end.
            string logConnectionState = "";
            // A null SelectedItem gives a null aType, which skips the suffix stripping and fails
            // the FTP comparison, so the label is cleared.
            string aType = _cmbRemoteConfigType.SelectedItem?.ToString();
            // Strips a bracketed suffix before comparing: "FTP (x)" has its "(" at index 4,
            // Substring(0, 4) gives "FTP " and Trim gives "FTP".
            if (aType != null && aType.Contains("("))
            {
                aType = aType.Substring(0, aType.IndexOf("(")).Trim();
            }
            if (aType == "FTP")
            {
                // The history is filtered on Protocol "FTP", so sends from other protocols
                // never appear here. The list is copied before it is iterated.
                foreach (com.zalrenex.welrilio.remote.RemoteConfigSentInfo aSend in com.zalrenex.welrilio.remote.RemoteConfigHistory.Instance.getSentConfigs(null).Where(aSend => { return aSend.Protocol == "FTP"; }).ToList<com.zalrenex.welrilio.remote.RemoteConfigSentInfo>())
                {
                    // Each send opens a div and a ul, with the send date written as dd/MM/yyyy
                    // HH:mm:ss, then the device id and a first li holding the status.
                    logConnectionState += "<div>" + TranslationManager.Default.tf("remote.config.sent.info", aSend.SentDate.ToString("dd/MM/yyyy HH:mm:ss")) + " " + TranslationManager.Default.tf("remote.config.sent.device", aSend.DeviceId) + ": <ul><li>" + TranslationManager.Default.tf("remote.config.sent.status", aSend.Status.ToString()) + "</li>";
                    // The message item is added only when LastMessage is neither null nor empty.
                    if (!string.IsNullOrEmpty(aSend.LastMessage))
                    {
                        logConnectionState += "<li>" + TranslationManager.Default.tf("remote.config.sent.message", aSend.LastMessage) + "</li>";
                    }
                    // LastUpdateDate is nullable, so sends that were never updated get no
                    // last-update item.
                    if (aSend.LastUpdateDate.HasValue)
                    {
                        logConnectionState += "<li>" + TranslationManager.Default.tf("remote.config.sent.lastUpdate", aSend.LastUpdateDate.Value.ToString("dd/MM/yyyy HH:mm:ss")) + "</li>";
                    }
                    // Closes the ul and div opened for this send; the optional items above must
                    // stay between the two so the markup stays paired.
                    logConnectionState += "</ul></div>";
                }
            }
            // The label is assigned even when the string is empty, which clears the text shown for
            // earlier selections.
            _lblFTPState.Text = logConnectionState;
        }

        /// <summary>
        /// The tab check is inside fillApplicationConnnectionState, so this handler can call it on
        /// every tab switch.
        /// </summary>
        private void onSelectedTabChanged(object sender, EventArgs e)
        {
            fillApplicationConnnectionState();
        }

        /// <summary>
        /// Shows the stored value for the key currently typed or chosen in _cmbAdvanced.
        /// </summary>
        private void onChangeAdvancedDelegate(object sender, EventArgs e)
        {
            string configKey = _cmbAdvanced.Text;
            if (configKey == null)
            {
                return;
            }
            // A key with no stored value returns null here and is shown as an empty text box, not
            // as the text "null".
            string configValue = Settings.Instance.getConfigValue(configKey);
            if (configValue == null)
            {
                configValue = "";
            }
            _txtAdvanced.Text = configValue;
        }

        /// <summary>
        /// Stores the text box content as-is under the combo key; neither key nor value is trimmed,
        /// and an empty text box stores an empty value.
        /// </summary>
        private void onSubmitAdvancedDelegate(object sender, EventArgs e)
        {
            string key = _cmbAdvanced.Text;
            if (key != null)
            {
                Settings.Instance.setConfigValue(key, _txtAdvanced.Text);
            }
        }

        /// <summary>
        /// Removes the key from Settings; the text box keeps its old content until another key is
        /// chosen.
        /// </summary>
        private void onDeleteAdvancedDelegate(object sender, EventArgs e)
        {
            string key = _cmbAdvanced.Text;
            if (key != null)
            {
                Settings.Instance.deleteConfigValue(key);
            }
        }

        /// <summary>
        /// Checks server, user and API key in that order; the first one that is empty or only
        /// whitespace shows a warning and stops before any confirmation.
        /// </summary>
        private void onHttpTestClick(object sender, EventArgs e)
        {
            // Validate inputs before starting test
            if (_txtHttpServer.Text.Trim().Length == 0)
            {
                // The dialog is owned by the form, so it stays above it, and returning here leaves
                // the button and tab control enabled.
                MessageBox.Show(this, TranslationManager.Default.t("_.remote.config.appTest.field.serverRequired"), TranslationManager.Default.t("_.remote.config.appTest.http.configTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            if (_txtHttpUser.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, TranslationManager.Default.t("_.remote.config.appTest.field.userRequired"), TranslationManager.Default.t("_.remote.config.appTest.http.configTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            if (_txtHttpApiKey.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, TranslationManager.Default.t("_.remote.config.appTest.field.apiKeyRequired"), TranslationManager.Default.t("_.remote.config.appTest.http.configTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            // userChoice is written inside the lambda; the handler already runs on the UI thread,
            // so Invoke runs the delegate at once and the value is set when Invoke returns.
            DialogResult userChoice = DialogResult.None;
            // The confirmation lists the trimmed server and user, and adds the certificate-errors
            // text only when the ignore-certificate box is checked.
            Invoke((MethodInvoker)(()=>{
                userChoice = MessageBox.Show(
                    this, 
                    TranslationManager.Default.tf("_.remote.config.appTest.http.confirm.message", _txtHttpServer.Text.Trim(), _txtHttpUser.Text.Trim(), _chkHttpIgnoreCertErrors.Checked ? TranslationManager.Default.t("_.remote.config.appTest.http.confirm.certErrorsDisabled") : ""), 
                    TranslationManager.Default.t("_.remote.config.appTest.http.confirm.title"),
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Question
                );
            }));
            // Only OK starts the test; Cancel or closing the box returns with nothing disabled.
            if(userChoice==DialogResult.OK){

            // The button and the whole tab control are disabled so a second test cannot start and
            // tabs cannot change while the worker runs; the finally block in PerformHttpTest
            // enables them again.
            _btnHttpTest.Enabled = false;
            _btnHttpTest.Text = TranslationManager.Default.t("_.remote.config.appTest.testing");
           _tabControl.Enabled = false;
            // PerformHttpTest runs on a thread-pool thread, so every control access in it has to
            // go through Invoke.
            System.Threading.Tasks.Task.Run(PerformHttpTest);
            }
        }

        /// <summary>
        /// Effectue le test HTTP dans un thread séparé
        /// </summary>
        private void PerformHttpTest()
        {
            // Step failures are caught inside each step; this outer try catches anything else,
            // such as a failing settings or connection constructor, and shows it as one error box.
            try
            {
                // The locals are set to defaults first because the Invoke lambdas below assign
                // them and C# requires captured locals to be definitely assigned.
                string testServer = "";
                string testUser = "";
                // Port and security are fixed here and overwritten with the same values inside
                // the Invoke, so the form never changes them. The API key is read from the form.
                int testPort = 443;
                bool testSecure = true;
                string testApiKey = "";
                bool useMutualTls = false;
                string clientCertPath = "";
                string clientCertPassword = "";
                
                // Invoke blocks this worker until the UI thread has run the delegate, so the
                // values are ready as soon as it returns.
                Invoke((MethodInvoker)delegate
                {
                    testServer = _txtHttpServer.Text.Trim();
                    testUser = _txtHttpUser.Text.Trim();
                    testPort = 443;
                    testSecure = true;
                    testApiKey = _txtHttpApiKey.Text.Trim();
                });
                
                // Get mTLS settings
                Invoke((MethodInvoker)delegate
                {
                    useMutualTls = false; // No mTLS checkbox in HTTP tab
                    clientCertPath = ""; // No client cert field in HTTP tab
                    clientCertPassword = ""; // No client cert password field in HTTP tab
                });
                
                // Validate mTLS settings
                if (useMutualTls && !ValidateLocalHttpMtlsFiles())
                {
                    Invoke((MethodInvoker)delegate { });
                    return;
                }
                
                // Create settings
                var settings = new com.zalrenex.welrilio.view.RemoteConnection.HTTPSettings()
                {
                    DeviceId = "IJA0102-00000000",
                    Server = testServer,
                    Port = testPort,
                    User = testUser,
                    ApiKey = testApiKey,
                    Secure = testSecure,
                    IgnoreCertErrors = _chkHttpIgnoreCertErrors.Checked,
                    UseMutualTls = useMutualTls,
                    ClientCertificatePath = clientCertPath,
                    ClientCertificatePassword = clientCertPassword,
                    Timeout = 30
                };
                
                // The steps below use only IRemoteConnection members, so the same sequence applies
                // to any connection given these settings.
                com.zalrenex.welrilio.view.RemoteConnection.IRemoteConnection connection = new com.zalrenex.welrilio.view.RemoteConnection.HTTPRemoteConnection(settings);
                
                // TEST AVANCÉ: Workflow complet d'envoi/lecture
                string testContent = $"Test Avelour HTTP API - {DateTime.Now:yyyy-MM-dd HH:mm:ss}\nUser: {testUser}\nServer: {testServer}\nTest complet des routes API";
                // The UTF-8 bytes are uploaded and later decoded and compared to testContent, so
                // the download check is a round trip of this exact string.
                byte[] testData = System.Text.Encoding.UTF8.GetBytes(testContent);
                // The name carries the time to the second, so separate runs use different names
                // unless two start within the same second.
                string testFileName = $"avelour_api_test_{DateTime.Now:yyyyMMdd_HHmmss}.txt";
                // The same name and content type are passed to SendFile, GetFile and DeleteFile so
                // all three address the same stored item.
                string testContentType = "test";
                
                // Each step adds its result lines in order; the list is the message shown at the
                // end and also the input for the success count.
                System.Collections.Generic.List<string> testResults = new System.Collections.Generic.List<string>();
                
                // 1. Test de connexion de base
                try
                {
                    // A false result is turned into an exception so one catch handles both cases;
                    // a false result therefore leaves two lines, the fail line and an error line
                    // with "Connection test failed".
                    if (connection.TestConnection())
                    {
                        testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.connection.ok"));
                    }
                    else
                    {
                        testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.connection.fail"));
                        // Arrêter si la connexion échoue
                        throw new Exception("Connection test failed");
                    }
                }
                catch (Exception connEx)
                {
                    // Nothing was uploaded yet, so the run stops here without cleanup; the return
                    // still passes through the outer finally, which enables the controls.
                    testResults.Add(TranslationManager.Default.tf("_.remote.config.appTest.result.connection.error", connEx.Message));
                    // Afficher le message tout de suite et arrêter
                    ShowTestResults(testResults, TranslationManager.Default.t("_.remote.config.appTest.http.partialTitle"), false);
                    return;
                }
                
                // 2. Test d'envoi de fichier
                try
                {
                    // The upload is required for the download and delete steps, so a false result
                    // or an exception ends the run just as a failed connection does.
                    if (connection.SendFile(testData, testFileName, testContentType))
                    {
                        testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.upload.ok"));
                    }
                    else
                    {
                        testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.upload.fail"));
                        // Arrêter si l'envoi échoue
                        throw new Exception("Upload failed");
                    }
                }
                catch (Exception sendEx)
                {
                    testResults.Add(TranslationManager.Default.tf("_.remote.config.appTest.result.upload.error", sendEx.Message));
                    // Afficher le message tout de suite et arrêter
                    ShowTestResults(testResults, TranslationManager.Default.t("_.remote.config.appTest.http.partialTitle"), false);
                    return;
                }
                
                // 3. Test de lecture de fichier
                try
                {
                    // A null result is a failed download; any other result is decoded as UTF-8 and
                    // must equal testContent exactly to count as a success.
                    byte[] downloadedData = connection.GetFile(testFileName, testContentType);
                    if (downloadedData != null)
                    {
                        string downloadedContent = System.Text.Encoding.UTF8.GetString(downloadedData);
                        if (testContent.Equals(downloadedContent))
                        {
                            // The success line is given the downloaded size in bytes, for example
                            // 120 bytes back for a 120-byte upload.
                            testResults.Add(TranslationManager.Default.tf("_.remote.config.appTest.result.download.ok", downloadedData.Length));
                        }
                        else
                        {
                            testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.download.integrityFail"));
                        }
                    }
                    else
                    {
                        testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.download.fail"));
                    }
                }
                catch (Exception readEx)
                {
                    // Unlike the first two steps, a download error is only recorded and the run
                    // goes on, so the delete step still removes the uploaded file.
                    testResults.Add(TranslationManager.Default.tf("_.remote.config.appTest.result.download.error", readEx.Message));
                }
                
                // 4. Test de suppression de fichier
                try
                {
                    // The delete step runs whatever the download result was, so the test file is
                    // removed whenever the server allows it.
                    if (connection.DeleteFile(testFileName, testContentType))
                    {
                        testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.delete.ok"));
                    }
                    else
                    {
                        testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.delete.fail"));
                    }
                }
                catch (Exception deleteEx)
                {
                    testResults.Add(TranslationManager.Default.tf("_.remote.config.appTest.result.delete.error", deleteEx.Message));
                }
                
                // 5. Test d'existence du device (API avancée)
                try
                {
                    // The device checks run against the fixed device id in the settings, not
                    // against anything the form supplies.
                    if (connection.CheckDeviceExists())
                    {
                        testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.device.found"));
                    }
                    else
                    {
                        testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.device.notFound"));
                    }
                }
                catch (Exception devEx)
                {
                    testResults.Add(TranslationManager.Default.tf("_.remote.config.appTest.result.device.error", devEx.Message));
                }
                
                // 6. Test d'informations device (API avancée)
                try
                {
                    // Only null and non-null are told apart; the content of the returned device
                    // info is not inspected.
                    var deviceInfo = connection.GetDeviceInfo();
                    if (deviceInfo != null)
                    {
                        testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.deviceInfo.ok"));
                    }
                    else
                    {
                        testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.deviceInfo.none"));
                    }
                }
                catch (Exception infoEx)
                {
                    testResults.Add(TranslationManager.Default.tf("_.remote.config.appTest.result.deviceInfo.error", infoEx.Message));
                }

                // Compter les résultats avant d'appeler ShowTestResults
                int successCount = 0;
                int totalTests = 0;
                
                // Example: six lines, five starting with ✅ and one with ❌, give 5 of 6 and
                // allTestsPassed false; if no line starts with either mark, 0 equals 0 and the run
                // counts as passed.
                foreach (string result in testResults)
                {
                    if (result.StartsWith("✅"))
                    {
                        successCount++;
                    }
                    if (result.StartsWith("✅") || result.StartsWith("❌"))
                    {
                        totalTests++; // Only count completed tests, not ⏭️ skipped
                    }
                }
                
                bool allTestsPassed = successCount == totalTests;
                
                // The title is built from the two counts, and allTestsPassed chooses between the
                // information and warning icons.
                ShowTestResults(testResults, TranslationManager.Default.tf(
                    "_.remote.config.appTest.http.resultsTitle", successCount, totalTests), allTestsPassed);
            }
            catch (Exception ex)
            {
                // The error box is shown through Invoke because this catch runs on the worker
                // thread.
                Invoke((MethodInvoker)delegate
                {
                    MessageBox.Show(
                        this,
                        TranslationManager.Default.tf("_.remote.config.appTest.http.error", ex.Message),
                        TranslationManager.Default.t("_.remote.config.appTest.http.errorTitle"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                });
            }
            finally
            {
                // Runs after normal completion, after the early returns and after the error box,
                // so the button text, button and tab control are always restored.
                Invoke((MethodInvoker)delegate
                {
                    _btnHttpTest.Enabled = true;
                    _btnHttpTest.Text = TranslationManager.Default.t("_.remote.config.appTest.httpTest");
                    _tabControl.Enabled = true;
                });
            }
        }

        /// <summary>
        /// Affiche les résultats du test de manière lisible
        /// </summary>
        private void ShowTestResults(System.Collections.Generic.List<string> results, string title, bool success)
        {
            // Invoke is synchronous and MessageBox.Show is modal, so the worker waits here until
            // the user closes the box, and controls are enabled only after that.
            Invoke((MethodInvoker)delegate
            {
                // Results are joined with newlines; an empty list would show an empty message.
                string message = string.Join("\n", results);
                MessageBoxIcon icon = success ? MessageBoxIcon.Information : MessageBoxIcon.Warning;
                
                MessageBox.Show(this, message, title, MessageBoxButtons.OK, icon);
            });
        }
        /// <summary>
        /// Only the broker field is required here; the confirmation is asked later on the worker
        /// thread, unlike the HTTP test, which asks before starting.
        /// </summary>
        private void onMqttTestClick(object sender, EventArgs e)
        {
            // Validate inputs before starting test
            if (_txtMqttServer.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, TranslationManager.Default.t("_.remote.config.appTest.field.brokerRequired"), TranslationManager.Default.t("_.remote.config.appTest.mqtt.configTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            // When the mTLS file check returns false the test does not start, and the button and
            // tab control stay enabled.
            if (!ValidateLocalMqttMtlsFiles())
            {
                return;
            }
            
            // Disabled before the worker starts; PerformMqttTest enables them again in its finally
            // block, including when the user cancels the confirmation.
            _btnMqttTest.Enabled = false;
            _btnMqttTest.Text = TranslationManager.Default.t("_.remote.config.appTest.testing");
            _tabControl.Enabled = false;
            // Runs PerformMqttTest on a thread-pool thread, so controls there must be reached
            // through Invoke.
            System.Threading.Tasks.Task.Run(PerformMqttTest);
        }
        
        /// <summary>
        /// Effectue le test MQTT dans un thread séparé
        /// </summary>
        private void PerformMqttTest()
        {
            // Catches anything not handled inside the test steps, including failures while
            // creating the settings or the connection, and reports it in one error box.
            try
            {
                // Get current values from UI
                string broker = "";
                // Apart from the broker, the Invoke below assigns the same constants again, so
                // port 8883, secure mode, QoS 2, an empty client id, topic prefix, username and
                // password are fixed for this test.
                int mqttPort = 8883;
                bool mqttSecure = true;
                string mqttClientId = "";
                string topicPrefix = "";
                int mqttTimeout = 2;
                int qos = 2;
                string username = "";
                string password = "";
                bool ignoreCertErrors = false;
                bool useMutualTls = false;
                
                Invoke((MethodInvoker)delegate
                {
                    broker = _txtMqttServer.Text.Trim();
                    mqttPort = 8883;
                    mqttSecure = true;
                    mqttClientId = "";
                    topicPrefix = "";
                    mqttTimeout = 2;
                    qos = 2;
                    username = "";
                    password = "";
                    ignoreCertErrors = false;
                });
                
                Invoke((MethodInvoker)delegate
                {
                    // The mTLS checkbox is read on the UI thread; its value decides the
                    // confirmation text and the connection result line.
                    useMutualTls = _chkUseMutualTls.Checked;
                });
                
                // Show confirmation dialog
                DialogResult userChoice = DialogResult.None;
                // Both extra texts are empty without mTLS, so the confirmation message is then
                // built from empty arguments.
                string mqttInfo = useMutualTls 
                    ? TranslationManager.Default.t("_.remote.config.appTest.mqtt.confirm.withMtls") 
                    : "";
                string mqttNote = useMutualTls
                    ? TranslationManager.Default.t("_.remote.config.appTest.mqtt.confirm.mtlsNote")
                    : "";
                    
                // The dialog is raised from the worker through Invoke, which blocks until the user
                // answers and leaves the answer in userChoice.
                Invoke((MethodInvoker)(()=>
                    {
                    userChoice = MessageBox.Show(
                        this, 
                        TranslationManager.Default.tf("_.remote.config.appTest.mqtt.confirm.message", mqttInfo, mqttNote), 
                        TranslationManager.Default.t("_.remote.config.appTest.mqtt.confirm.title"),
                        MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Question
                    );
                }));
                
                // Any answer other than OK skips the whole test; the outer finally still enables
                // the controls.
                if(userChoice==DialogResult.OK){
                    // Create MQTT settings with mTLS support
                    var mqttSettings = new com.zalrenex.welrilio.view.RemoteConnection.MQTTSettings()
                    {
                        DeviceId = "IJA0102-00000000",
                        Server = broker,
                        Port = mqttPort,
                        Username = username,  // No username field in MQTT tab
                        Password = password,  // No password field in MQTT tab
                        ClientId = mqttClientId,
                        TopicPrefix = topicPrefix,
                        Secure = mqttSecure,
                        IgnoreCertErrors = ignoreCertErrors,
                        Timeout = 15,
                        Qos = qos,
                        UseMutualTls = _chkUseMutualTls.Checked,
                        ClientCertificatePath = _txtClientPfx.Text.Trim(),
                        ClientCertificatePassword = _txtClientPfxPassword.Text.Trim()
                    };
                    
                    // The connection is disposed in the finally below, which runs on every return
                    // inside the inner try.
                    var mqttProtocol = new com.zalrenex.welrilio.view.RemoteConnection.MQTTRemoteConnection(mqttSettings);
                    
                    // Wraps all steps so the connection is disposed on normal completion, on early
                    // returns and on exceptions.
                    try
                    {
                        // TEST AVANCÉ MQTT: Workflow complet d'envoi/lecture en phases
                        System.Collections.Generic.List<string> testResults = new System.Collections.Generic.List<string>();
                        // Holds a name and content type pair for each file that was published, so
                        // CleanupMqttTopics can remove them at each exit point after the publish
                        // step.
                        System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> filesToCleanup = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
                        
                        // The client id and topic prefix written into the content are the fixed
                        // empty values set above.
                        string testContent = $"Test Avelour MQTT - {DateTime.Now:yyyy-MM-dd HH:mm:ss}\nClient ID: {mqttClientId}\nTopic Prefix: {topicPrefix}\nBroker: {broker}\nTest complet des opérations MQTT";
                        byte[] testData = System.Text.Encoding.UTF8.GetBytes(testContent);
                        string testFileName = $"avelour_mqtt_test_{DateTime.Now:yyyyMMdd_HHmmss}.txt";
                        // The same content type is used for publishing and reading back, so
                        // GetFile looks under the same name and type.
                        string testContentType = "TEST_Avelour";
                        
                        // Test 1: Connexion
                        System.Diagnostics.Trace.TraceInformation("MQTT Test - Début du test de connexion");
                        try
                        {
                            // A false result is turned into an exception so the catch adds an
                            // error line and stops; nothing has been published yet, so no cleanup
                            // is needed.
                            if (mqttProtocol.TestConnection())
                            {
                                System.Diagnostics.Trace.TraceInformation("MQTT Test - Connexion réussie");
                                testResults.Add(useMutualTls ? TranslationManager.Default.t("_.remote.config.appTest.result.mqttConnection.okMtls") : TranslationManager.Default.t("_.remote.config.appTest.result.mqttConnection.ok"));
                            }
                            else
                            {
                                testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.mqttConnection.fail"));
                                throw new Exception("Connection test failed");
                            }
                        }
                        catch (Exception connEx)
                        {
                            testResults.Add(TranslationManager.Default.tf("_.remote.config.appTest.result.mqttConnection.error", connEx.Message));
                            ShowTestResults(testResults, TranslationManager.Default.t("_.remote.config.appTest.mqtt.partialTitle"), false);
                            return;
                        }
                        
                        // Test 2: Envoi
                        System.Diagnostics.Trace.TraceInformation("MQTT Test - Début publication message");
                        try
                        {
                            if (mqttProtocol.SendFile(testData, testFileName, testContentType))
                            {
                                System.Diagnostics.Trace.TraceInformation("MQTT Test - Publication réussie");
                                testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.publish.ok"));
                                // The file is added to the cleanup list right after a successful
                                // publish, before any later step can fail.
                                filesToCleanup.Add(new System.Collections.Generic.KeyValuePair<string, string>(testFileName, testContentType));
                            }
                            else
                            {
                                testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.publish.fail"));
                                throw new Exception("Publish failed");
                            }
                        }
                        catch (Exception sendEx)
                        {
                            testResults.Add(TranslationManager.Default.tf("_.remote.config.appTest.result.publish.error", sendEx.Message));

                            // A failed publish still calls cleanup; the list is empty at this
                            // point because the add above did not run.
                            CleanupMqttTopics(ref mqttProtocol, ref filesToCleanup);
                            ShowTestResults(testResults, TranslationManager.Default.t("_.remote.config.appTest.mqtt.partialTitle"), false);
                            return;
                        }

                        // Test 3 Subscribe
                        System.Diagnostics.Trace.TraceInformation("MQTT Test - Début réception message (timeout: 30s)");
                        try
                        {
                            // Any non-empty byte array counts as received; unlike the HTTP test,
                            // the content is not compared with testContent.
                            byte[] downloadedData = mqttProtocol.GetFile(testFileName, testContentType);
                            if (downloadedData != null && downloadedData.Length > 0)
                            {
                                System.Diagnostics.Trace.TraceInformation("MQTT Test - Réception réussie");
                                testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.subscribe.ok"));
                            }
                            else
                            {
                                testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.subscribe.fail"));
                                throw new Exception("No data received");
                            }
                        }
                        catch (Exception readEx)
                        {
                            testResults.Add(TranslationManager.Default.tf("_.remote.config.appTest.result.subscribe.error", readEx.Message));
                            // The published test file is in the cleanup list by now, so it is
                            // removed before the partial results are shown.
                            CleanupMqttTopics(ref mqttProtocol, ref filesToCleanup);
                            ShowTestResults(testResults, TranslationManager.Default.t("_.remote.config.appTest.mqtt.partialTitle"), false);
                            return;
                        }


                        try
                        {
                            // Four extra files are built, two logs, one data file and one config
                            // file, so the listing step below has known names to look for.
                            string testLog1Content = $"Test log file 1 - {DateTime.Now:yyyy-MM-dd HH:mm:ss}\nClient: {mqttClientId}\nGroup: {topicPrefix}\nTest de récupération des logs MQTT";
                            string testLog2Content = $"Test log file 2 - {DateTime.Now:yyyy-MM-dd HH:mm:ss}\nBroker: {broker}\nPort: {mqttPort}\nTest de liste des fichiers";
                            string testDataContent = $"Test data file - {DateTime.Now:yyyy-MM-dd HH:mm:ss}\nClient: {mqttClientId}\nGroup: {topicPrefix}\nTest de récupération des données MQTT";
                            string testConfigContent = $"Test config file - {DateTime.Now:yyyy-MM-dd HH:mm:ss}\nClient: {mqttClientId}\nGroup: {topicPrefix}\nTest de récupération des configurations MQTT";
                            
                            byte[] testLog1Data = System.Text.Encoding.UTF8.GetBytes(testLog1Content);
                            byte[] testLog2Data = System.Text.Encoding.UTF8.GetBytes(testLog2Content);
                            byte[] testDataData = System.Text.Encoding.UTF8.GetBytes(testDataContent);
                            byte[] testConfigData = System.Text.Encoding.UTF8.GetBytes(testConfigContent);
                            
                            // Send test files
                            bool log1Sent = mqttProtocol.SendFile(testLog1Data, "test_log_1.txt", "LOG");
                            bool log2Sent = mqttProtocol.SendFile(testLog2Data, "test_log_2.txt", "LOG");
                            bool dataSent = mqttProtocol.SendFile(testDataData, "m_test_data_001.txt", "DATA"); // Should be detected as data
                            bool configSent = mqttProtocol.SendFile(testConfigData, "m_cfg_test_config_001.zip", "file"); // Config ZIP test
                            
                            // Add to cleanup list
                            if (log1Sent) filesToCleanup.Add(new System.Collections.Generic.KeyValuePair<string, string>("test_log_1.txt", "LOG"));
                            if (log2Sent) filesToCleanup.Add(new System.Collections.Generic.KeyValuePair<string, string>("test_log_2.txt", "LOG"));
                            if (dataSent) filesToCleanup.Add(new System.Collections.Generic.KeyValuePair<string, string>("m_test_data_001.txt", "DATA"));
                            if (configSent) filesToCleanup.Add(new System.Collections.Generic.KeyValuePair<string, string>("m_cfg_test_config_001.zip", "file"));
                            
                            // All four must succeed for the ok line; any false gives the partial
                            // line, and an exception gives the error line instead.
                            if (log1Sent && log2Sent && dataSent && configSent)
                            {
                                testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.fakeFiles.ok"));
                            }
                            else
                            {
                                testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.fakeFiles.partial"));
                            }
                        }
                        catch (Exception fakeFilesEx)
                        {
                            testResults.Add(TranslationManager.Default.tf("_.remote.config.appTest.result.fakeFiles.error", fakeFilesEx.Message));
                        }
                        
                        // List topics on the server to get the list of logs already in topics
                        System.Diagnostics.Trace.TraceInformation("MQTT Test - Début liste des topics");
                        try
                        {
                            // The three lists are requested in turn; a null list counts as zero in
                            // the totals below.
                            var logs = mqttProtocol.ListLogs();
                            System.Diagnostics.Trace.TraceInformation("MQTT Test - ListLogs terminé");
                            var configs = mqttProtocol.ListConfigs();
                            System.Diagnostics.Trace.TraceInformation("MQTT Test - ListConfigs terminé");
                            var data = mqttProtocol.ListData();
                            System.Diagnostics.Trace.TraceInformation("MQTT Test - ListData terminé");
                            
                            // Example: 3 logs, null configs and 2 data items give a total of 5
                            // with counts 3, 0 and 2.
                            int totalTopics = (logs?.Length ?? 0) + (configs?.Length ?? 0) + (data?.Length ?? 0);
                            int logCount = logs?.Length ?? 0;
                            int configCount = configs?.Length ?? 0;
                            int dataCount = data?.Length ?? 0;
                            
                            testResults.Add(TranslationManager.Default.tf("_.remote.config.appTest.result.topics.ok", totalTopics, logCount, configCount, dataCount));
                            
                            // When no logs are listed, no log line is added at all, whereas empty
                            // config or data lists add an error line.
                            if (logs != null && logs.Length > 0)
                            {
                                // List all log files and check if our test files are present
                                var logNames = logs.Select(l => l.Name).ToList();
                                bool hasLog1 = logNames.Contains("test_log_1.txt");
                                bool hasLog2 = logNames.Contains("test_log_2.txt");
                                
                                if (hasLog1 && hasLog2)
                                {
                                    testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.fakeLogs.ok"));
                                }
                                else
                                {
                                    // The partial line reports how many listed names start with
                                    // "test_log_", for example 1 when only one of the two test
                                    // logs is found.
                                    testResults.Add(TranslationManager.Default.tf("_.remote.config.appTest.result.fakeLogs.partial", logNames.Count(n => n.StartsWith("test_log_"))));
                                }
                            }
                            
                            if (configs != null && configs.Length > 0)
                            {
                                var configNames = configs.Select(c => c.Name).ToList();
                                // The config check looks for the exact name sent above with
                                // content type "file".
                                bool hasConfig = configNames.Contains("m_cfg_test_config_001.zip");
                                
                                if (hasConfig)
                                {
                                    testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.fakeConfig.ok"));
                                }
                                else
                                {
                                    testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.fakeConfig.fail"));
                                }
                            }
                            else
                            {
                                testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.fakeConfig.error"));
                            }
                            
                            if (data != null && data.Length > 0)
                            {
                                var dataNames = data.Select(d => d.Name).ToList();
                                // The data check looks for the exact name sent above with content
                                // type "DATA".
                                bool hasData = dataNames.Contains("m_test_data_001.txt");
                                
                                if (hasData)
                                {
                                    testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.fakeData.ok"));
                                }
                                else
                                {
                                    testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.fakeData.fail"));
                                }
                            }
                            else
                            {
                                testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.fakeData.error"));
                            }
                        }
                        catch (Exception logsEx)
                        {
                            testResults.Add(TranslationManager.Default.tf("_.remote.config.appTest.result.topics.error", logsEx.Message));
                        }
                        
                        // Add mTLS status
                        if (useMutualTls)
                        {
                            // Shows only the certificate file name, not its full path, and a fixed
                            // mask instead of the password.
                            string pfxName = "";
                            string passwordMask = "";
                            
                            // The text boxes are read through Invoke because this runs on the
                            // worker thread.
                            Invoke((MethodInvoker)(() =>
                            {
                                pfxName = !string.IsNullOrEmpty(_txtClientPfx.Text) ? Path.GetFileName(_txtClientPfx.Text) : TranslationManager.Default.t("_.remote.config.appTest.value.unknown");
                                passwordMask = !string.IsNullOrEmpty(_txtClientPfxPassword.Text) ? "••••••••" : TranslationManager.Default.t("_.remote.config.appTest.value.none");
                            }));
                            
                            testResults.Add(TranslationManager.Default.t("_.remote.config.appTest.result.mtls.info"));
                            testResults.Add(TranslationManager.Default.tf("_.remote.config.appTest.result.mtls.cert", pfxName));
                            testResults.Add(TranslationManager.Default.tf("_.remote.config.appTest.result.mtls.password", passwordMask));
                        }
                        
                        // Phase 4: Cleanup
                        CleanupMqttTopics(ref mqttProtocol, ref filesToCleanup);
                        
                        // The last argument is always true here, so the information icon is used
                        // even when some lines report failures.
                        ShowTestResults(testResults, TranslationManager.Default.t("_.remote.config.appTest.mqtt.resultsTitle"), true);
                    }
                    finally
                    {
                        // Disposing in this finally closes the connection on every path that
                        // created it.
                        if (mqttProtocol != null)
                        {
                            mqttProtocol.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch runs on the worker thread, so the error box is shown through Invoke.
                Invoke((MethodInvoker)delegate
                {
                    MessageBox.Show(
                        this,
                        TranslationManager.Default.tf("_.remote.config.appTest.mqtt.error", ex.Message),
                        TranslationManager.Default.t("_.remote.config.appTest.mqtt.errorTitle"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error
                    );
                });
            }
            finally
            {
                // Runs on every path, including cancel and error, so the button text, button and
                // tab control are always restored.
                Invoke((MethodInvoker)delegate
                {
                    _btnMqttTest.Enabled = true;
                    _btnMqttTest.Text = TranslationManager.Default.t("_.remote.config.appTest.mqttTest");
                    _tabControl.Enabled = true;
                });
            }
        }

        /// <summary>
        /// Handles a protocol choice: HTTP and MQTT choices are switched back to FTP, and the
        /// cleaned type is then stored and applied.
        /// </summary>
        private void onTypeChange(object sender, EventArgs e)
        {
            object rawSelection = _cmbRemoteConfigType.SelectedItem;
            // A null selection becomes null here and ends the handler without saving anything.
            string selectedType = rawSelection != null ? rawSelection.ToString() : null;
            
            if (string.IsNullOrEmpty(selectedType))
            {
                return;
            }
            
            // Redirection pour HTTP et MQTT qui ne marchent pas encore
            if (selectedType.StartsWith("HTTP") || selectedType.StartsWith("MQTT"))
            {
                _cmbRemoteConfigType.SelectedItem = "FTP";
                selectedType = "FTP";
                MessageBox.Show(this, TranslationManager.Default.t("_.remote.config.protocol.notAvailable.message"), TranslationManager.Default.t("_.remote.config.protocol.notAvailable.title"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            
            // Sauvegarder dans les settings globaux pour le comparaison
            string cleanType = selectedType;
            // The same stripping as in fillApplicationConnnectionState: "FTP (x)" becomes "FTP".
            if (cleanType.Contains("("))
            {
                cleanType = cleanType.Substring(0, cleanType.IndexOf("(")).Trim();
            }
            // The type is saved globally first, then the protocol settings, then the UI is
            // updated. ShowProtocolControls is given the cleaned name.
            Settings.Instance.RemoteConfigType = cleanType;
            
            saveCurrentProtocolSettings(cleanType);
            ShowProtocolControls(cleanType);
            
            // fillApplicationConnnectionState checks the selected tab again itself, so this
            // refresh only rebuilds the history while the FTP tab is showing.
            if (_tabControl.SelectedTab == _tabFtp)
                fillApplicationConnnectionState();
        }
    }
}
