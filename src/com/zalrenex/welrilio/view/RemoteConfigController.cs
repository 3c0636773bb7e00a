/*
 * Runs the remote-configuration page for one device. It builds an HTTP, MQTT or FTP connection
 * from the global Settings and wraps it in a response cache. It tests that connection, queries the
 * server for the device, its last config and its last log, and collects level-coded messages that
 * decide whether sending is allowed. refresh() runs these checks in a fixed order,
 * getControllerState() turns the shared fields into JSON for the page, and handleAction dispatches
 * page commands such as send-config, the downloads and the expert edits. Sending builds a zip of
 * the device's current files plus shell scripts named by a CRC16 hash, and a cmd.sh that fetches
 * and applies that zip. Work on pool threads checks _pageOpen, _refreshCancelled and _disposed
 * before it touches the view, and closePage/Dispose cancel downloads and unhook the history event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using com.zalrenex.welrilio.remote;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib;
using com.zalrenex.binary;
using System.Collections.Concurrent;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.model.savedfiles;
using System.Linq;
using System.IO.Compression;
using System.Text;
using System.Globalization;
using System.Threading;
using com.zalrenex.welrilio.view.RemoteConnection;
using com.zalrenex.Encryption;
using com.zalrenex.wijilib.config;
using System.Diagnostics;
using com.zalrenex;
using com.zalrenex.welrilio.view.Forms;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Page controller that owns one device's remote-configuration state: the connection, the
    /// status enums shown in the page, the message list that gates sending, and the send options
    /// (_forceModemConfig, _resetSav, _reconnectSeconds, _doUpdateBeforeReset, _masterSn) that go
    /// into both the config hash and the generated scripts.
    /// </summary>
    public class RemoteConfigController : CGenericPageControllerBase, IRemoteConfigController, IDisposable
    {
        /// <summary>
        /// Messages shown in the page, each tagged as connection or configuration by IsConnection.
        /// The levels work as follows: 0 to 3 are informational, 4 to 7 are warnings that must be
        /// validated before sending, and 8 or more are critical and block sending in canEnableSend.
        /// </summary>
        protected List<RemoteConfigMessage> _messages = new List<RemoteConfigMessage>();
        /// <summary>
        /// Device passed to setDevice; its model supplies the files, params and device state used
        /// to build the zip and the scripts.
        /// </summary>
        private ICDevice _device;
        /// <summary>
        /// Built by reloadFiles from the device id, the last good saved config and the model. Most
        /// checks return early or do nothing while it is null.
        /// </summary>
        private DeviceConfigInfo _deviceConfigInfo;
        private RemoteConnection.IRemoteConnection _currentConnection;
        private ConnectionStatus _connectionStatus;
        private DeviceFoundStatus _deviceFoundStatus;
        /// <summary>
        /// Dates read from the server's last config and last log by updateLastDates; null when the
        /// server has none or after resetAllStatuses.
        /// </summary>
        private DateTime? _lastConfigDate;
        private DateTime? _lastLogDate;
        private LoadingStatus _lastConfigStatus;
        private LoadingStatus _lastLogStatus;
        private bool _isExpertMode;
        private string _globalProtocol;
        /// <summary>
        /// When true, communication files and modem/net commands are kept in the generated package,
        /// and checkModemChange skips its comparison.
        /// </summary>
        private bool _forceModemConfig;
        private bool _resetSav;
        private string _masterSn;
        /// <summary>
        /// Delay passed to "cron -ruc 99999" in startup.first. A value of 0 or less leaves out both
        /// that line and the sendOnce99999.sh file.
        /// </summary>
        private int _reconnectSeconds = 7200; // 2H
        /// <summary>
        /// Set as a side effect of createConfigZip. It names the package ("m" or "s" + hash +
        /// ".zip"), the /cfg_&lt;hash&gt; folder on the device and the log lines, so any code that
        /// reads it must run after a zip has been built.
        /// </summary>
        private string _configHash;
        private bool _doUpdateBeforeReset;
        /// <summary>
        /// Takes precedence over _deviceConfigInfo.m_sn in GetDeviceSn, which also gives the slave
        /// SN written into cmd.sh.
        /// </summary>
        private string _currentDeviceSn; // SN éditable du capteur

        // == Tracking cancellation / disposal =====================
        // _isRefreshing empeche les refresh() concurrents.
        private bool _isRefreshing = false;
        // _refreshCancelled : pose a true a la fermeture de la page,
        // pose a false par refreshState(force) / setDevice() / initialize().
        private volatile bool _refreshCancelled;
        // _pageOpen : true entre setDevice() et la fermeture de la page.
        // Combine avec _disposed dans isPageAlive() pour decider si on peut
        // rendre l'IHM.
        private volatile bool _pageOpen;
        // _downloadCts : CancellationTokenSource des downloads actifs
        private System.Threading.CancellationTokenSource _downloadCts;
        /// <summary>
        /// Count of downloads in flight, changed only through Interlocked in beginDownload and
        /// endDownload.
        /// </summary>
        private int _activeDownloads;
        // Progression des telechargements (action, current, total)
        private string _downloadProgressAction;
        /// <summary>
        /// Progress values written by the progress callback and cleared by endDownload and
        /// resetDownloadProgress. getControllerState reports them only while the action is set and
        /// the total is above zero.
        /// </summary>
        private int _downloadProgressCurrent;
        private int _downloadProgressTotal;
        private bool _disposed;
        // Connexion avec cache des reponses serveur
        private CachedRemoteConnection _cachedConnection;

        /// <summary>
        /// Static, so a validation given to a message type is shared by every controller instance
        /// and survives page reopening until setDevice changes device and calls
        /// ClearValidatedMessages.
        /// </summary>
        private static Dictionary<RemoteConfigMessageType, bool> _validatedMessages = new Dictionary<RemoteConfigMessageType, bool>();

        // ===============================================================
        // Initialisation du protocole

        private void initializeProtocol()  // Initialise le protocole
        {
            // Reads expert mode and the protocol name fresh each time, so changes made in the
            // Settings are picked up on the next setDevice or saveScripts call.
            _isExpertMode = ControllerServices.getInstance().getApplication().isExpert();
            // Upper-cased so the switch in createProtocolSettings matches "HTTP", "MQTT" or "FTP"
            // whatever case the setting uses.
            _globalProtocol = Settings.Instance.RemoteConfigType.ToUpper();
            // With no device info nothing is built and _currentConnection stays null, so the page
            // actions answer with the noProtocolInitialized notice.
            if (_deviceConfigInfo != null)
            {
                try
                {
                    // An empty protocol setting is reported as a critical level-8 connection
                    // message, which also blocks sending through canEnableSend.
                    if (string.IsNullOrEmpty(_globalProtocol))
                    {
                        addConnectionMessage(8, TranslationManager.Default.tf("_.remote.config.connection.protocolNotSupported", _globalProtocol), null, null, false);
                        return;
                    }

                    RemoteConnection.IRemoteConnectionSettings protocolSettings = createProtocolSettings(_globalProtocol);
                    if (protocolSettings == null)
                    {
                        addConnectionMessage(8, TranslationManager.Default.tf("_.remote.config.connection.cannotCreateConfig", _globalProtocol), null, null, false);
                        return;
                    }

                    // The raw connection is wrapped so that InvalidateCache can drop cached server
                    // answers. The same wrapper is stored in both fields, so code that tests
                    // _currentConnection for a type sees CachedRemoteConnection.
                    RemoteConnection.IRemoteConnection rawCurrentConnection = RemoteConnectionFactory.CreateProtocol(protocolSettings);
                    _cachedConnection = new com.zalrenex.welrilio.view.RemoteConnection.CachedRemoteConnection(rawCurrentConnection);
                    _currentConnection = _cachedConnection;
                    // Status changes recorded by the history singleton come back through
                    // OnRemoteConfigStatusChanged. setDevice and Dispose remove this handler.
                    RemoteConfigHistory.Instance.ConfigStatusChanged += OnRemoteConfigStatusChanged;
                    // Stays Testing until startConnectionTest or testConnection sets it to Active
                    // or Failed.
                    _connectionStatus = ConnectionStatus.Testing; // En cours de test
                }
                catch (RemoteConnection.RemoteConnectionException ex)
                {
                    // Any failure while building the connection leaves _currentConnection as it
                    // was before and shows a level-8 message.
                    _connectionStatus = ConnectionStatus.Failed;
                    addConnectionMessage(8, TranslationManager.Default.tf("_.remote.config.connection.protocolInitError", ex.Message), null, null, false);
                    System.Diagnostics.Trace.TraceError("Erreur lors de l'initialisation du protocole: " + ex.Message);
                }
                catch (Exception ex)
                {
                    _connectionStatus = ConnectionStatus.Failed;
                    addConnectionMessage(8, TranslationManager.Default.tf("_.remote.config.connection.unexpectedInitError", ex.Message), null, null, false);
                    System.Diagnostics.Trace.TraceError("Erreur inattendue lors de l'initialisation: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Maps a protocol name to a settings object filled from the global Settings, and returns
        /// null for any other name. The device id is the device SN, or "UNKNOWN" without device
        /// info. sendConfig reuses this method and then overwrites DeviceId with the master SN for
        /// slave mode.
        /// </summary>
        private RemoteConnection.IRemoteConnectionSettings createProtocolSettings(string protocol)
        {
            Settings settings = Settings.Instance;
            switch (protocol)
            {
                case "HTTP":
                    return new RemoteConnection.HTTPSettings
                    {
                        DeviceId = _deviceConfigInfo?.m_sn ?? "UNKNOWN",
                        Server = settings.HttpServer,
                        Port = settings.HttpPort,
                        User = settings.HttpUser,
                        ApiKey = settings.GetDecryptedHttpApiKey(),
                        Secure = settings.HttpSecure,
                        IgnoreCertErrors = settings.HttpIgnoreCertErrors,
                        Timeout = 30,
                        // mTLS client certificate
                        UseMutualTls = settings.HttpUseMutualTls,
                        ClientCertificatePath = settings.HttpClientCertificatePath,
                        ClientCertificatePassword = settings.HttpClientCertificatePassword
                    };

                case "MQTT":
                    return new RemoteConnection.MQTTSettings
                    {
                        DeviceId = _deviceConfigInfo?.m_sn ?? "UNKNOWN",
                        Server = settings.MqttServer,
                        Port = settings.MqttPort,
                        Username = settings.MqttUsername,
                        Password = settings.GetDecryptedMqttPassword(),
                        ClientId = settings.MqttClientId,
                        TopicPrefix = settings.MqttTopicPrefix,
                        Secure = settings.MqttSecure,
                        IgnoreCertErrors = settings.MqttIgnoreCertErrors,
                        Timeout = settings.MqttTimeout,
                        Qos = settings.MqttQos,
                        // mTLS client certificate
                        UseMutualTls = settings.MqttUseMutualTls,
                        ClientCertificatePath = settings.MqttClientCertificatePath,
                        ClientCertificatePassword = settings.MqttClientCertificatePassword
                    };

                case "FTP":
                    return new RemoteConnection.FTPSettings
                    {
                        DeviceId = _deviceConfigInfo?.m_sn ?? "UNKNOWN",
                        Server = settings.FtpServer,
                        Port = settings.FtpPort,
                        Username = settings.FtpUser,
                        Password = settings.GetDecryptedFtpPassword(),
                        Directory = settings.FtpDirectory,
                        Passive = settings.FTPPassive,
                        UseSSL = settings.FtpSecure,
                        IgnoreCertErrors = settings.FtpIgnoreCertErrors,
                        // mTLS client certificate
                        UseMutualTls = settings.FtpUseMutualTls,
                        ClientCertificatePath = settings.FtpClientCertificatePath,
                        ClientCertificatePassword = settings.GetDecryptedFtpClientCertificatePassword(),
                        Timeout = 30
                    };

                default:
                    return null;
            }
        }

        /// <summary>
        /// Reacts only to history events whose DeviceId equals this device's SN, and asks for a
        /// state refresh, which requestStatusRefresh skips once the page is closed. Exceptions are
        /// logged so they do not reach whoever raised the event.
        /// </summary>
        private void OnRemoteConfigStatusChanged(object sender, RemoteConfigStatusChangedEventArgs e)
        {
            try
            {
                if (e.Config.DeviceId == _deviceConfigInfo?.m_sn)
                {
                    Trace.TraceInformation($"Statut de configuration changé pour {e.Config.DeviceId}: {e.Config.Status} - {e.Config.LastMessage}");
                    requestStatusRefresh();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur lors du traitement du changement de statut de configuration: " + ex.Message);
            }
        }

        public override String getConfigId()
        {
            return "_REMOTE_CONFIG_";
        }

        public override String getWebPageUri()
        {
            return "remote-config";
        }

        /// <summary>
        /// Pushes new state from a pool thread. A forced call reopens the controller by resetting
        /// all three lifecycle flags. An unforced call made after the page has closed does nothing.
        /// </summary>
        public override void refreshState(bool force = false)
        {
            if (force)
            {
                // Lors d'un refresh explicite, on remet les drapeaux a zero.
                _refreshCancelled = false;
                _pageOpen = true;
                _disposed = false;
            }

            // La page est fermee : pas de refresh implicite.
            if (!_pageOpen && !force)
            {
                return;
            }

            // The work is queued so the calling thread returns at once. The flags are checked
            // again inside because the page may close between queueing and running.
            ThreadPool.QueueUserWorkItem((_) =>
            {
                if (_refreshCancelled) return;
                if (!_pageOpen) return;
                // A request that arrives while another refresh runs is dropped rather than queued
                // behind it.
                if (_isRefreshing) return;
                _isRefreshing = true;
                try
                {
                    base.refreshState(force);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError("Erreur refresh RemoteConfig en arriere-plan: " + ex.Message);
                    try
                    {
                        // On failure the page is shown Failed/Unknown, but only if it is still
                        // open and no cancellation came in meanwhile.
                        if (!_refreshCancelled && _pageOpen)
                        {
                            _connectionStatus = ConnectionStatus.Failed;
                            _deviceFoundStatus = DeviceFoundStatus.Unknown;
                            sendStateOnUiThread();
                        }
                    }
                    catch { }
                }
                finally
                {
                    // Cleared in finally so one failed refresh does not block every later one.
                    _isRefreshing = false;
                }
            });
        }

        /// <summary>
        /// Handles "refresh" here, before the base class sees it: it clears cancellation,
        /// acknowledges, queues a refresh and returns true. "close" and "cancel" only raise the
        /// cancellation flag and are then passed on to the base.
        /// </summary>
        public override bool handleActionBase(IJIWebSocketProtocol wsp, Act<JToken> sendAcknowledgement)
        {
            if (wsp.Id == "refresh")
            {
                _refreshCancelled = false;
                if (sendAcknowledgement != null)
                {
                    sendAcknowledgement.Invoke(getWebService().getNotifyJObject(TranslationManager.Default.t("_.refreshed"), BaseWebService.NOTIFY_TYPE.INFO));
                }
                refreshState(false);
                return true;
            }

            if (wsp.Id == "close" || wsp.Id == "cancel")
            {
                _refreshCancelled = true;
            }

            return base.handleActionBase(wsp, sendAcknowledgement);
        }

        /// <summary>
        /// Routes page commands to their handlers. Each returns a notification JToken, or null when
        /// the page should get no notification. Unknown ids are logged and also return null.
        /// </summary>
        public override JToken handleAction(IJIWebSocketProtocol wsp)
        {
            JToken response = null;

            switch (wsp.Id)
            {
                case "send-config":
                    response = this.sendConfigAction(wsp);
                    break;

                case "test-connection":
                    response = this.testConnectionAction(wsp);
                    break;

                case "refresh":
                    // Runs refresh() synchronously on the calling thread. The "refresh" id
                    // reaching handleActionBase is queued instead.
                    refresh();
                    return null;    // Pas de message de notification pour un refresh

                case "toggle-expert-mode":
                    response = this.toggleExpertMode(wsp);
                    break;

                case "change-device-sn":
                    response = this.changeDeviceSn(wsp);
                    break;

                case "set-master-sn":
                    response = this.setMasterSnAction(wsp);
                    break;

                case "download-logs":
                    response = this.downloadLogs(wsp);
                    break;

                case "download-config":
                    response = this.downloadConfig(wsp);
                    break;

                case "download-data":
                    response = this.downloadData(wsp);
                    break;

                case "fix-config":
                    response = this.fixConfig();
                    break;

                case "check-status":
                    // Rafraîchir manuellement le statut des messages en attente
                    refreshState(false);
                    response = getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.statusCheckStarted"), BaseWebService.NOTIFY_TYPE.INFO);
                    break;

                case "clear-history":
                    // Effacer l'historique des configurations envoyées
                    response = this.clearHistory(wsp);
                    break;

                case "clear-errors":
                    // Effacer les messages d'erreur et notices
                    clearMessages(true, true);
                    refreshState(false);
                    response = getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.errorsCleared"), BaseWebService.NOTIFY_TYPE.SUCCESS);
                    break;

                case "acknowledge":
                    // Valider un message d'erreur (l'utilisateur a pris connaissance)
                    response = this.acknowledgeMessage(wsp);
                    break;

                case "update-force-modem-config":
                    // Changement de valeur sans appel serveur
                    response = this.updateForceModemConfig(wsp);
                    break;

                case "download-echo":
                    // Telecharger les donnees d'echo MQTT
                    response = this.downloadEcho(wsp);
                    break;

                case "save-scripts":
                    // Sauvegarder un package pour depot manuel broker/serveur
                    response = this.saveScripts(wsp);
                    break;

                default:
                    System.Diagnostics.Trace.TraceError("Action inconnue dans RemoteConfigController : " + wsp.Id);
                    break;
            }

            return response;
        }

        // ==================== Gestion des erreurs avec acquittement ====================

        /// <summary>
        /// Acquitte (valide) un message d'avertissement.
        /// L'utilisateur prend connaissance du message mais peut quand même vouloir envoyer la configuration.
        /// </summary>
        private JToken acknowledgeMessage(IJIWebSocketProtocol wsp)
        {
            try
            {
                var data = JObject.Parse(wsp.Data);
                string messageTypeStr = data["messageType"]?.Value<string>();
                bool validated = data["validated"]?.Value<bool>() ?? false;

                if (string.IsNullOrEmpty(messageTypeStr))
                {
                    System.Diagnostics.Trace.TraceWarning("Type de message manquant dans la requête de validation");
                    return getWebService().getNotifyJObject("Type de message manquant", BaseWebService.NOTIFY_TYPE.ERROR);
                }

                // Convert the message type string to enum
                RemoteConfigMessageType messageType;
                // Enum.TryParse is case-sensitive here, so the page must send the exact enum name.
                if (!Enum.TryParse(messageTypeStr, out messageType))
                {
                    System.Diagnostics.Trace.TraceWarning("Type de message invalide: " + messageTypeStr);
                    return getWebService().getNotifyJObject("Type de message invalide", BaseWebService.NOTIFY_TYPE.ERROR);
                }

                var message = _messages.FirstOrDefault(rcm => rcm.Type == messageType);
                if (message != null)
                {
                    // Erreur critique : ne peut pas être ignorée
                    if (message.Level >= 8)
                    {
                        return getWebService().getNotifyJObject("Impossible d'ignorer cette erreur critique. Elle doit être résolue avant de pouvoir envoyer la configuration.", BaseWebService.NOTIFY_TYPE.WARNING);
                    }

                    // The choice is stored by type as well, so a message of the same type added
                    // again later, such as on the next refresh, starts with the same Validated
                    // value.
                    _validatedMessages[messageType] = validated;
                    message.Validated = validated;

                    sendState();
                    return getWebService().getNotifyJObject("Erreur validée", BaseWebService.NOTIFY_TYPE.SUCCESS);
                }

                System.Diagnostics.Trace.TraceWarning($"Message non trouvé - Type: {messageType} (total messages: {_messages.Count})");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Erreur lors de la validation d'erreur: " + ex.Message);
            }

            return getWebService().getNotifyJObject("Erreur lors de la validation", BaseWebService.NOTIFY_TYPE.ERROR);
        }

        /// <summary>
        /// Sets the force-modem flag from {"forceModemConfig": bool}; a missing key counts as
        /// false. It then queues a refresh so the page shows the ModemChange message removed or
        /// checked again.
        /// </summary>
        private JToken updateForceModemConfig(IJIWebSocketProtocol wsp) // Mise à jour du forçage de la config modem
        {
            try
            {
                var data = JObject.Parse(wsp.Data);
                bool forceModemConfig = data["forceModemConfig"]?.Value<bool>() ?? false;
                SetForceModemConfig(forceModemConfig);
                refreshState(false);
                return getWebService().getNotifyJObject("Configuration modem mise à jour", BaseWebService.NOTIFY_TYPE.SUCCESS);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Erreur lors de la mise à jour de la configuration modem: " + ex.Message);
                return getWebService().getNotifyJObject("Erreur lors de la mise à jour", BaseWebService.NOTIFY_TYPE.ERROR);
            }
        }

        /// <summary>
        /// Checks the connection and the local device folder on the calling thread, then downloads
        /// logs on a pool thread and returns an "in progress" notice at once. The result arrives
        /// later as a modal, or not at all if the page has closed.
        /// </summary>
        private JToken downloadLogs(IJIWebSocketProtocol wsp)
        {
            if (_currentConnection == null)
            {
                return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.noProtocolInitialized"), BaseWebService.NOTIFY_TYPE.ERROR);
            }

            var devicePath = getDevicePath();
            if (string.IsNullOrEmpty(devicePath))
            {
                getWebService().SendShowModal(TranslationManager.Default.t("_.remote.config.notify.cannotDetermineDevicePath"), TranslationManager.Default.t("_.remote.config.notify.errorLogs"), "ERROR", "OK", null, null, false);
                return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.error"), BaseWebService.NOTIFY_TYPE.ERROR);
            }

            if (!Directory.Exists(devicePath))
            {
                Directory.CreateDirectory(devicePath);
            }

            // Capturer la connexion / le chemin / le protocole dans des
            // locales AVANT de queuer le thread : un refresh ulterieur
            // pourrait remplacer _currentConnection pendant le download.
            var dlConnection = _currentConnection;
            var dlPath = devicePath;
            var dlProgress = this.createProgressHandler("download-logs");
            // Starting a download cancels the token of any download still running, so only the
            // newest one reports back.
            var dlToken = this.beginDownload();
            var dlProtocol = dlConnection.ProtocolName;

            ThreadPool.QueueUserWorkItem((_) =>
            {
                try
                {
                    var downloadedFiles = dlConnection.DownloadLogs(dlPath, dlProgress, dlToken);
                    // The download can take long, so the page and token are checked again before
                    // any modal is shown.
                    if (!isPageAlive()) return;
                    if (dlToken.IsCancellationRequested) return;
                    if (downloadedFiles != null && downloadedFiles.Length > 0)
                    {
                        // Lists at most ten names. For 13 files the modal shows ten names followed
                        // by the "andOthers" text with 3.
                        var fileList = string.Join("<br>", downloadedFiles.Take(10).Select(f => f.Name));
                        var message = TranslationManager.Default.tf("_.remote.config.notify.downloadCompletedLogs", downloadedFiles.Length.ToString()) + " <br>" + fileList;
                        if (downloadedFiles.Length > 10)
                        {
                            message += TranslationManager.Default.tf("_.remote.config.notify.andOthers", (downloadedFiles.Length - 10).ToString());
                        }

                        // Only the "logs" subfolder is opened in the shell, and only if the
                        // download created it.
                        var devicelogsPath = Path.Combine(dlPath, "logs");
                        if (Directory.Exists(devicelogsPath))
                        {
                            try
                            {
                                Forms.FormsUtilities.OpenWithShell(devicelogsPath);
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.TraceError("Erreur lors de l'ouverture de l'explorateur: " + ex.Message);
                            }
                        }

                        getWebService()?.SendShowModal(message, TranslationManager.Default.tf("_.remote.config.notify.logsTitle", dlProtocol), "SUCCESS", "OK", null, null, false);
                    }
                    else
                    {
                        getWebService()?.SendShowModal(TranslationManager.Default.t("_.remote.config.notify.noNewLogsToDownload"), TranslationManager.Default.tf("_.remote.config.notify.logsTitle", dlProtocol), "INFO", "OK", null, null, false);
                    }
                }
                catch (OperationCanceledException)
                {
                    System.Diagnostics.Trace.TraceInformation("Download logs annule (fermeture page remote config)");
                }
                catch (Exception ex)
                {
                    if (isPageAlive())
                    {
                        getWebService()?.SendShowModal(TranslationManager.Default.tf("_.remote.config.notify.error", ex.Message), TranslationManager.Default.t("_.remote.config.notify.errorLogs"), "ERROR", "OK", null, null, false);
                    }
                    else
                    {
                        System.Diagnostics.Trace.TraceError("Download logs apres fermeture: " + ex.Message);
                    }
                }
                finally
                {
                    // Runs on every path, so the counter and progress fields are reset even after
                    // an error or cancellation.
                    endDownload();
                }
            });

            return getWebService().getNotifyJObject(TranslationManager.Default.tf("_.remote.config.notify.retrievingLogs", dlProtocol), BaseWebService.NOTIFY_TYPE.INFO);
        }

        /// <summary>
        /// Fetches the server's last config synchronously and writes it into the device folder,
        /// unless a local file of that name is at least as recent. Errors are shown as modals, and
        /// the returned notice is the generic "retrieving" one unless an early return gives an
        /// error.
        /// </summary>
        private JToken downloadConfig(IJIWebSocketProtocol wsp) // Télécharger la dernière config
        {
            if (_currentConnection == null)
            {
                return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.noProtocolInitialized"), BaseWebService.NOTIFY_TYPE.ERROR);
            }

            try
            {
                try
                {
                    var devicePath = getDevicePath();
                    if (string.IsNullOrEmpty(devicePath))
                    {
                        getWebService().SendShowModal(TranslationManager.Default.t("_.remote.config.notify.cannotDetermineDevicePath"), TranslationManager.Default.t("_.remote.config.notify.errorConfig"), "ERROR", "OK", null, null, false);
                        return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.error"), BaseWebService.NOTIFY_TYPE.ERROR);
                    }

                    if (!Directory.Exists(devicePath))
                    {
                        Directory.CreateDirectory(devicePath);
                    }

                    var lastConfig = _currentConnection.GetLastConfig();
                    if (lastConfig != null)
                    {
                        if (isLocalConfigUpToDate(lastConfig))
                        {
                            string message = TranslationManager.Default.tf("_.remote.config.notify.configAlreadyUpToDate", lastConfig.Name) + string.Format("<br>Date: {0:yyyy-MM-dd HH:mm:ss}", lastConfig.Date);
                            getWebService().SendShowModal(message, TranslationManager.Default.tf("_.remote.config.notify.configsTitle", _currentConnection.ProtocolName), "INFO", "OK", null, null, false);
                        }
                        else
                        {
                            try
                            {
                                // GetFile is given the name and path exactly as the server listing
                                // reported them.
                                byte[] configContent = _currentConnection.GetFile(lastConfig.Name, lastConfig.Path);
                                if (configContent != null && configContent.Length > 0)
                                {
                                    string fullPath = Path.Combine(devicePath, lastConfig.Name);
                                    // The file name comes from the server, so a name that resolves
                                    // outside the device folder, such as "..\\x.zip", is refused
                                    // before anything is written.
                                    if (!isInsideFolder(devicePath, fullPath))
                                    {
                                        getWebService().SendShowModal(TranslationManager.Default.t("_.remote.config.notify.errorDownloadingConfig"), TranslationManager.Default.tf("_.remote.config.notify.configsTitle", _currentConnection.ProtocolName), "ERROR", "OK", null, null, false);
                                        return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.error"), BaseWebService.NOTIFY_TYPE.ERROR);
                                    }
                                    File.WriteAllBytes(fullPath, configContent);
                                    // Setting the write time to the server date makes
                                    // isLocalConfigUpToDate treat the file as current on the next
                                    // download-config.
                                    File.SetLastWriteTime(fullPath, lastConfig.Date);

                                    string message = TranslationManager.Default.tf("_.remote.config.notify.downloadCompletedLastConfig", lastConfig.Name);
                                    getWebService().SendShowModal(message, TranslationManager.Default.tf("_.remote.config.notify.configsTitle", _currentConnection.ProtocolName), "SUCCESS", "OK", null, null, false);

                                    // Mettre à jour le chemin SavedFiles apres download d'un fichier conf
                                    refreshSavedFiles();
                                }
                                else
                                {
                                    getWebService().SendShowModal(TranslationManager.Default.t("_.remote.config.notify.errorDownloadingConfig"), TranslationManager.Default.tf("_.remote.config.notify.configsTitle", _currentConnection.ProtocolName), "ERROR", "OK", null, null, false);
                                }
                            }
                            catch (Exception ex)
                            {
                                getWebService().SendShowModal(TranslationManager.Default.tf("_.remote.config.notify.error", ex.Message), TranslationManager.Default.t("_.remote.config.notify.errorConfig"), "ERROR", "OK", null, null, false);
                            }
                        }
                    }
                    else
                    {
                        getWebService().SendShowModal(TranslationManager.Default.t("_.remote.config.notify.noConfigsAvailable"), TranslationManager.Default.tf("_.remote.config.notify.configsTitle", _currentConnection.ProtocolName), "INFO", "OK", null, null, false);
                    }
                }
                catch (Exception ex)
                {
                    getWebService().SendShowModal(TranslationManager.Default.tf("_.remote.config.notify.error", ex.Message), TranslationManager.Default.t("_.remote.config.notify.errorConfig"), "ERROR", "OK", null, null, false);
                }

                return getWebService().getNotifyJObject(TranslationManager.Default.tf("_.remote.config.notify.retrievingConfigs", _currentConnection.ProtocolName), BaseWebService.NOTIFY_TYPE.INFO);
            }
            catch (Exception ex)
            {
                return getWebService().getNotifyJObject(TranslationManager.Default.tf("_.remote.config.notify.error", ex.Message), BaseWebService.NOTIFY_TYPE.ERROR);
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and tests the prefix, ignoring case. A separator is
        /// appended to the base, so with base "C:\\d\\dev" the candidate "C:\\d\\dev2\\a.zip" does
        /// not match "C:\\d\\dev\\" and is refused.
        /// </summary>
        private static bool isInsideFolder(string baseFolder, string candidate)
        {
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(candidate);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Hands the device folder to SavedFilesManager on a pool thread. It does nothing when no
        /// folder can be determined.
        /// </summary>
        private void refreshSavedFiles()
        {
            try
            {
                var devicePath = getDevicePath();
                if (string.IsNullOrEmpty(devicePath))
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem((_) =>
                {
                    try
                    {
                        SavedFilesManager.DEFAULT.updatePath(devicePath);
                        Trace.TraceInformation("SavedFiles mis a jour apres telechargement conf distante: " + devicePath);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Erreur updatePath apres telechargement conf: " + ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur lors du rafraichissement SavedFiles apres telechargement: " + ex.Message);
            }
        }

        /// <summary>
        /// Downloads MQTT echo files synchronously into the device folder, opens that folder and
        /// shows the list. Other protocols get a warning without any server call.
        /// </summary>
        private JToken downloadEcho(IJIWebSocketProtocol wsp) //Download echo files from MQTT
        {
            if (_currentConnection == null)
            {
                return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.noProtocolInitialized"), BaseWebService.NOTIFY_TYPE.ERROR);
            }

            if (_currentConnection.ProtocolName.ToUpper() != "MQTT")
            {
                return getWebService().getNotifyJObject(TranslationManager.Default.tf("_.remote.config.notify.echoOnlyMqtt", _currentConnection.ProtocolName), BaseWebService.NOTIFY_TYPE.WARNING);
            }

            try
            {
                try
                {
                    var devicePath = getDevicePath();
                    if (string.IsNullOrEmpty(devicePath))
                    {
                        getWebService().SendShowModal(TranslationManager.Default.t("_.remote.config.notify.cannotDetermineDevicePath"), TranslationManager.Default.t("_.remote.config.notify.errorEcho"), "ERROR", "OK", null, null, false);
                        return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.error"), BaseWebService.NOTIFY_TYPE.ERROR);
                    }

                    if (!Directory.Exists(devicePath))
                    {
                        Directory.CreateDirectory(devicePath);
                    }

                    RemoteFileInfo[] downloadedEchos = null;

                    // Support both standard MQTT and cached MQTT connections
                    if (_currentConnection is RemoteConnection.MQTTRemoteConnection mqttConnection)
                    {
                        downloadedEchos = mqttConnection.DownloadEcho(devicePath);
                    }
                    else if (_currentConnection is RemoteConnection.CachedRemoteConnection cachedConnection)
                    {
                        downloadedEchos = cachedConnection.DownloadEcho(devicePath);
                    }
                    else
                    {
                        return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.echoConnectionError"), BaseWebService.NOTIFY_TYPE.ERROR);
                    }

                    if (downloadedEchos != null && downloadedEchos.Length > 0)
                    {
                        string fileList = string.Join("<br>", downloadedEchos.Take(10).Select(f => f.Name));
                        string message = TranslationManager.Default.tf("_.remote.config.notify.downloadCompletedEchos", downloadedEchos.Length.ToString()) + " <br>" + fileList;
                        if (downloadedEchos.Length > 10)
                        {
                            message += TranslationManager.Default.tf("_.remote.config.notify.andOthers", (downloadedEchos.Length - 10).ToString());
                        }

                        getWebService().SendShowModal(message, TranslationManager.Default.t("_.remote.config.notify.echoTitle"), "SUCCESS", "OK", null, null, false);

                        // Open the device folder
                        if (Directory.Exists(devicePath))
                        {
                            try
                            {
                                Forms.FormsUtilities.OpenWithShell(devicePath);
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.TraceError("Erreur lors de l'ouverture de l'explorateur: " + ex.Message);
                            }
                        }
                    }
                    else
                    {
                        getWebService().SendShowModal(TranslationManager.Default.t("_.remote.config.notify.noNewEchoAvailable"), TranslationManager.Default.t("_.remote.config.notify.echoTitle"), "INFO", "OK", null, null, false);
                    }
                }
                catch (Exception ex)
                {
                    getWebService().SendShowModal(TranslationManager.Default.tf("_.remote.config.notify.error", ex.Message), TranslationManager.Default.t("_.remote.config.notify.errorEcho"), "ERROR", "OK", null, null, false);
                }

                return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.retrievingEcho"), BaseWebService.NOTIFY_TYPE.INFO);
            }
            catch (Exception ex)
            {
                return getWebService().getNotifyJObject(TranslationManager.Default.tf("_.remote.config.notify.error", ex.Message), BaseWebService.NOTIFY_TYPE.ERROR);
            }
        }

        /// <summary>
        /// Same pattern as downloadLogs, for data files: checks on the calling thread, downloads on
        /// a pool thread, returns at once. canRetrieveData turns MQTT away first.
        /// </summary>
        private JToken downloadData(IJIWebSocketProtocol wsp)
        {
            if (_currentConnection == null)
            {
                return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.noProtocolInitialized"), BaseWebService.NOTIFY_TYPE.ERROR);
            }

            if (!canRetrieveData())
            {
                return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.dataNotSupportedMqtt"), BaseWebService.NOTIFY_TYPE.WARNING);
            }

            var devicePath = getDevicePath();
            if (string.IsNullOrEmpty(devicePath))
            {
                getWebService().SendShowModal(TranslationManager.Default.t("_.remote.config.notify.cannotDetermineDevicePath"), TranslationManager.Default.t("_.remote.config.notify.errorData"), "ERROR", "OK", null, null, false);
                return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.error"), BaseWebService.NOTIFY_TYPE.ERROR);
            }

            if (!Directory.Exists(devicePath))
            {
                Directory.CreateDirectory(devicePath);
            }

            // Capturer en local avant de queuer le thread (meme raison
            // que pour download-logs : _currentConnection peut changer).
            var dlConnection = _currentConnection;
            var dlPath = devicePath;
            var dlProgress = this.createProgressHandler("download-data");
            var dlToken = this.beginDownload();
            var dlProtocol = dlConnection.ProtocolName;

            ThreadPool.QueueUserWorkItem((_) =>
            {
                try
                {
                    var downloadedFiles = dlConnection.DownloadData(dlPath, dlProgress, dlToken);
                    if (!isPageAlive()) return;
                    if (dlToken.IsCancellationRequested) return;
                    if (downloadedFiles != null && downloadedFiles.Length > 0)
                    {
                        var fileList = string.Join("<br>", downloadedFiles.Take(10).Select(f => f.Name));
                        var message = TranslationManager.Default.tf("_.remote.config.notify.downloadCompletedData", downloadedFiles.Length.ToString()) + " <br>" + fileList;
                        if (downloadedFiles.Length > 10)
                        {
                            message += TranslationManager.Default.tf("_.remote.config.notify.andOthers", (downloadedFiles.Length - 10).ToString());
                        }

                        // Unlike the logs case, the whole device folder is opened.
                        if (Directory.Exists(dlPath))
                        {
                            try
                            {
                                Forms.FormsUtilities.OpenWithShell(dlPath);
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Trace.TraceError("Erreur lors de l'ouverture de l'explorateur: " + ex.Message);
                            }
                        }

                        getWebService()?.SendShowModal(message, TranslationManager.Default.tf("_.remote.config.notify.dataTitle", dlProtocol), "SUCCESS", "OK", null, null, false);
                    }
                    else
                    {
                        getWebService()?.SendShowModal(TranslationManager.Default.t("_.remote.config.notify.noNewDataToDownload"), TranslationManager.Default.tf("_.remote.config.notify.dataTitle", dlProtocol), "INFO", "OK", null, null, false);
                    }
                }
                catch (OperationCanceledException)
                {
                    System.Diagnostics.Trace.TraceInformation("Download data annule (fermeture page remote config)");
                }
                catch (Exception ex)
                {
                    if (isPageAlive())
                    {
                        getWebService()?.SendShowModal(TranslationManager.Default.tf("_.remote.config.notify.error", ex.Message), TranslationManager.Default.t("_.remote.config.notify.errorData"), "ERROR", "OK", null, null, false);
                    }
                    else
                    {
                        System.Diagnostics.Trace.TraceError("Download data apres fermeture: " + ex.Message);
                    }
                }
                finally
                {
                    endDownload();
                }
            });

            return getWebService().getNotifyJObject(TranslationManager.Default.tf("_.remote.config.notify.retrievingData", dlProtocol), BaseWebService.NOTIFY_TYPE.INFO);
        }

        /// <summary>
        /// Each callback stores the action name and counts and pushes state, which
        /// getControllerState turns into downloadProgress. For example, (3, 10) on "download-data"
        /// shows 3 of 10 over that button. Callbacks after the page closes are ignored.
        /// </summary>
        private DownloadProgressHandler createProgressHandler(string action)
        {
            return (current, total) =>
            {
                if (!isPageAlive()) return;
                _downloadProgressAction = action;
                _downloadProgressCurrent = current;
                _downloadProgressTotal = total;
                sendStateOnUiThread();
            };
        }

        // ===============================================================
        // Gestion de cancellation et de disposal

        private CancellationToken beginDownload()
        {
            var oldCts = Interlocked.Exchange(ref _downloadCts, new CancellationTokenSource());
            try { oldCts?.Cancel(); } catch { }
            try { oldCts?.Dispose(); } catch { }
            Interlocked.Increment(ref _activeDownloads);
            return _downloadCts.Token;
        }

        /// <summary>
        /// Clears progress even if another download is still counting, then pushes state if the
        /// page is alive so the progress bar disappears.
        /// </summary>
        private void endDownload()
        {
            int remaining = Interlocked.Decrement(ref _activeDownloads);
            _downloadProgressAction = null;
            _downloadProgressCurrent = 0;
            _downloadProgressTotal = 0;
            if (isPageAlive())
            {
                sendStateOnUiThread();
            }
        }

        /// <summary>
        /// True only while the page is open, the controller is not disposed and a web service is
        /// still available. Every push from a pool thread goes through this check.
        /// </summary>
        private bool isPageAlive()
        {
            if (!_pageOpen) return false;
            if (_disposed) return false;
            return getWebService() != null;
        }

        /// <summary>
        /// Marks the page closed first, so running refreshes and downloads stop pushing state. It
        /// then closes the view on its UI thread through Invoke, drops the view reference, and
        /// disposes on a pool thread so closing does not wait for the connection teardown.
        /// </summary>
        public override void closePage(DialogResult dialogResult)
        {
            // Marque la page fermee avant de fermer la vue pour bloquer
            // les mises a jour IHM du thread de refresh en cours.
            markPageClosed(false);
            VGenericPage view = tryGetLiveView();
            if (view != null)
            {
                try
                {
                    view.Invoke(new MethodInvoker(delegate()
                    {
                        view.DialogResult = dialogResult;
                        view.Close();
                    }));
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("closePage Invoke: " + ex.Message);
                }
            }
            clearViewReference();

            ThreadPool.QueueUserWorkItem((_) =>
            {
                try { Dispose(); }
                catch { }
            });
        }

        /// <summary>
        /// Called when the view closes by itself. It does the same marking as closePage and also
        /// clears the view reference.
        /// </summary>
        public override void onViewClosing()
        {
            markPageClosed(true);
        }

        /// <summary>
        /// Stops background work: it makes isPageAlive false, sets the cancellation flag checked by
        /// refresh steps, and cancels the current download token without disposing it, because
        /// Dispose does that later.
        /// </summary>
        private void markPageClosed(bool clearView = true)
        {
            _pageOpen = false;
            _refreshCancelled = true;
            try
            {
                var cts = _downloadCts;
                if (cts != null) cts.Cancel();
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("markPageClosed cancel download: " + ex.Message);
            }
            resetDownloadProgress();
            if (clearView)
            {
                clearViewReference();
            }
        }

        private void resetDownloadProgress()
        {
            _downloadProgressAction = null;
            _downloadProgressCurrent = 0;
            _downloadProgressTotal = 0;
        }

        /// <summary>
        /// Pushes from pool threads can arrive after closing, so they are dropped here when the
        /// page is no longer alive.
        /// </summary>
        public override void sendState()  // Protège les appels tardifs depuis threads background
        {
            if (!isPageAlive()) return;
            base.sendState();
        }

        /// <summary>
        /// Runs once per lifecycle because of _disposed, but refreshState(true), initialize and
        /// setDevice clear that flag, so a disposed controller can be brought back. It closes the
        /// page state, disposes the connection, unhooks the history event and disposes the token
        /// source.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            markPageClosed(true);
            try
            {
                if (_currentConnection != null)
                {
                    _currentConnection.Dispose();
                    _currentConnection = null;
                }
                _cachedConnection = null;
                // Retire le handler de RemoteConfigHistory qui retenait le controleur.
                RemoteConfigHistory.Instance.ConfigStatusChanged -= OnRemoteConfigStatusChanged;
                // Exchanged to null so a later beginDownload starts from a new source instead of
                // cancelling a disposed one.
                var cts = Interlocked.Exchange(ref _downloadCts, null);
                try { cts?.Dispose(); }
                catch { }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur lors du nettoyage du contrôleur: " + ex.Message);
            }
        }

        /// <summary>
        /// Falls back to the same cleanup if Dispose was never called, so the history handler is
        /// also removed during finalization.
        /// </summary>
        ~RemoteConfigController()
        {
            Dispose();
        }

        /// <summary>
        /// Builds the JSON the page renders from the current fields. Device identity comes from
        /// _deviceConfigInfo, or from _device with status "Ready" as a fallback. Expert-only fields
        /// and masterSn are included only when relevant, and downloadProgress appears only while a
        /// download reports a total.
        /// </summary>
        public override JObject getControllerState()
        {
            JObject state = new JObject();
            Settings settings = Settings.Instance;
            string protocol = settings.RemoteConfigType.ToLower();
            if (_deviceConfigInfo != null)
            {
                state["device"] = new JObject
                {
                    ["sn"] = _deviceConfigInfo.m_sn,
                    ["protocol"] = protocol,
                    ["status"] = _deviceConfigInfo.m_loadingStatus.ToString()
                };
            }
            else if (_device != null)
            {
                state["device"] = new JObject
                {
                    ["sn"] = _device.getDeviceId() ?? "unknown",
                    ["protocol"] = protocol,
                    ["status"] = "Ready"
                };
            }
            state["protocol"] = protocol;
            // Enum names are lower-cased here, so the page compares strings such as "active",
            // "failed" or "retrievinginfo".
            state["connectionStatus"] = this._connectionStatus.ToString().ToLower();
            state["deviceFoundStatus"] = this._deviceFoundStatus.ToString().ToLower();
            state["isRetrievingInfo"] = (this._deviceFoundStatus == DeviceFoundStatus.RetrievingInfo);
            state["lastConfigDate"] = formatDate(this._lastConfigDate);
            state["lastLogDate"] = formatDate(this._lastLogDate);
            state["lastLogElapsed"] = getElapsedTimeString();
            state["lastConfigStatus"] = this._lastConfigStatus.ToString().ToLower();
            state["lastLogStatus"] = _lastLogStatus.ToString().ToLower();
            state["canSend"] = this.canSendConfig();
            state["canTest"] = this.canTestConfig();
            // Data download is offered only once the device was found on the server and the
            // protocol is not MQTT.
            state["canRetrieveData"] = (this._deviceFoundStatus == DeviceFoundStatus.Found) && canRetrieveData();
            state["isExpertMode"] = this._isExpertMode;
            state["hasHttpConfigured"] = settings.HasHttpConfigured;
            state["hasMqttConfigured"] = settings.HasMqttConfigured;
            state["hasFtpConfigured"] = settings.HasFtpConfigured;
            state["needMaster"] = NeedMaster();
            if (_isExpertMode)
            {
                state["resetSav"] = _resetSav;
                state["reconnectSeconds"] = _reconnectSeconds;
                state["currentDeviceSn"] = this.GetDeviceSn();
                state["doUpdateBeforeReset"] = _doUpdateBeforeReset;
            }
            // The master SN is shown when the device has no modem or in expert mode, matching the
            // cases where it can be edited.
            if (NeedMaster() || _isExpertMode)
            {
                state["masterSn"] = _masterSn;
            }

            // Last sent config info
            var effectiveLastSentConfig = getLastSentConfig();
            if (effectiveLastSentConfig != null)
            {
                state["lastSentConfig"] = new JObject
                {
                    ["hash"] = effectiveLastSentConfig.ConfigHash,
                    ["date"] = formatDate(effectiveLastSentConfig.SentDate),
                    ["status"] = effectiveLastSentConfig.Status.ToString().ToLower(),
                    ["message"] = effectiveLastSentConfig.LastMessage
                };
                // Pending means the last sent config is Uploaded, Downloaded or Started in the
                // history; with no sent config it is false.
                state["hasPendingUpdates"] = hasPendingUpdates();
            }
            else
            {
                state["hasPendingUpdates"] = false;
            }
            state["messages"] = getMessagesJArray();
            state["hasMessages"] = _messages.Count > 0;
            // État de validation des messages (autorise l'envoi)
            state["canSendAfterValidation"] = canEnableSend();

            // Download progress (for progress bar over browse buttons)
            if (!string.IsNullOrEmpty(_downloadProgressAction) && _downloadProgressTotal > 0)
            {
                state["downloadProgress"] = new JObject
                {
                    ["action"] = _downloadProgressAction,
                    ["current"] = _downloadProgressCurrent,
                    ["total"] = _downloadProgressTotal
                };
            }

            return state;
        }

        protected override Size getPageSize()
        {
            return new Size(800, 600);
        }

        protected override string getWindowTitle()
        {
            return TranslationManager.Default.t("_.remote.config.title") + (_deviceConfigInfo != null ? " - " + _deviceConfigInfo.m_sn : "");
        }

        /// <summary>
        /// Reopens the controller for a new page session and clears every message, both connection
        /// and config.
        /// </summary>
        public override void initialize()
        {
            _refreshCancelled = false;
            _pageOpen = true;
            _disposed = false;
            clearMessages(true, true);
        }

        /// <summary>
        /// Runs the full check sequence synchronously and keeps the order shown: cache and statuses
        /// reset, config messages cleared, device checks, connection test, package hash, then
        /// history, dates and cleanup. It returns false only when the page was closed part-way
        /// through, and true otherwise, including when there is no device info.
        /// </summary>
        public override bool refresh()
        {
            if (_deviceConfigInfo != null)
            {
                if (_refreshCancelled) return false;

                // Step 1: Reset cache and all statuses
                InvalidateCache();
                resetAllStatuses();

                // Step 2: Configuration messages, cleared before the connection test, whose modem check adds one
                clearMessages(false, true);

                // Step 3 : Check Device
                testDevice();

                // Step 4: Loading state, then connection test
                _lastConfigStatus = LoadingStatus.Loading;
                _lastLogStatus = LoadingStatus.Loading;
                startConnectionTest();
                if (_refreshCancelled) return false;

                // Step 5: Prepare Configuration
                if (_deviceFoundStatus == DeviceFoundStatus.Found && hasSendableConfig())
                {
                    createConfigZip();

                    if (!string.IsNullOrEmpty(_configHash))
                    {
                        addConnectionMessage(0, TranslationManager.Default.tf("_.remote.config.connection.configHash", _configHash), null, null, true);
                    }
                }

                if (_refreshCancelled) return false;

                // Remote status check stays off the browser roundtrip path.
                ThreadPool.QueueUserWorkItem(checkConfigStatusInBackground);

                updateConfigHistoryMessages();

                updateLastDates();

                // Runs last, after every step has added its messages.
                cleanupObsoleteMessages();
            }
            return true;
        }

        /// <summary>
        /// Pool-thread entry for checkConfigStatus. It is skipped once the page is closed, and
        /// exceptions are only traced because nothing on this thread could report them.
        /// </summary>
        private void checkConfigStatusInBackground(object state) // Vérification du statut des configurations distantes en arrière-plan
        {
            try
            {
                if (!_refreshCancelled) checkConfigStatus();
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("forceCheckConfigStatus en arriere-plan: " + ex.Message);
            }
        }

        /// <summary>
        /// Copies the list before sorting so the shared _messages order is left unchanged, and
        /// sorts by level in descending order so critical messages come first. List.Sort is not
        /// stable, so messages with equal levels may change places between calls.
        /// </summary>
        private JArray getMessagesJArray()
        {
            JArray messagesArray = new JArray();

            var tempSortedMessages = new List<RemoteConfigMessage>(_messages);
            tempSortedMessages.Sort((a, b) => b.Level.CompareTo(a.Level));

            foreach (var message in tempSortedMessages)
            {
                JObject messageObj = new JObject();
                messageObj["type"] = message.Type.ToString();
                messageObj["level"] = message.Level;
                messageObj["message"] = message.Message;
                messageObj["isConnection"] = message.IsConnection;
                // Critical messages are never offered for validation, whatever CanValidate says,
                // matching the refusal in acknowledgeMessage.
                messageObj["canValidate"] = message.CanValidate && message.Level < 8;
                messageObj["validated"] = message.Validated;
                messageObj["action"] = message.Action;
                messageObj["extraAction"] = message.ExtraAction;
                messageObj["color"] = getLevelColor(message.Level);
                messageObj["icon"] = getLevelIcon(message.Level);
                messageObj["isCritical"] = message.Level >= 8;

                messagesArray.Add(messageObj);
            }

            return messagesArray;
        }

        /// <summary>
        /// Levels 0 to 3 map to "info", 4 to 7 to "warning" and 8 or more to "negative"; for
        /// example, level 6 gives "warning".
        /// </summary>
        private string getLevelColor(int level)
        {
            if (level < 4)
            {
                return "info";
            }
            return level < 8 ? "warning" : "negative";
        }

        /// <summary>
        /// Same bands as getLevelColor, except that level 0 gets a check icon; for example, level 0
        /// gives "check_circle" and level 10 gives "error".
        /// </summary>
        private string getLevelIcon(int level)
        {
            if (level == 0)
            {
                return "check_circle";
            }
            if (level < 4)
            {
                return "info";
            }
            return level < 8 ? "warning" : "error";
        }

        /// <summary>
        /// Shorthand that files the message under type Info; cleanupObsoleteMessages later removes
        /// the Info messages of level 0.
        /// </summary>
        public void addConnectionMessage(int level, string message, string action = null, string extraAction = null, bool isUnique = false)
        {
            addConnectionMessage(RemoteConfigMessageType.Info, level, message, action, extraAction, isUnique);
        }

        public void addConfigMessage(int level, string message, string action = null, string extraAction = null, bool isUnique = false)
        {
            addConfigMessage(RemoteConfigMessageType.Info, level, message, action, extraAction, isUnique);
        }

        /// <summary>
        /// With isUnique, any connection message of the same type and level is replaced, such as
        /// the single "testing" line. Otherwise an exact duplicate of type, level, text and actions
        /// is skipped, so repeated refreshes do not stack identical lines.
        /// </summary>
        public void addConnectionMessage(RemoteConfigMessageType type, int level, string message, string action = null, string extraAction = null, bool isUnique = false)
        {
            if (isUnique)
            {
                _messages.RemoveAll(rcm => rcm.Type == type && rcm.Level == level && rcm.IsConnection);
            }
            else
            {
                if (messageExists(type, level, true, message, action, extraAction))
                {
                    return;
                }
            }
            var rcmMessage = new RemoteConfigMessage(type, level, true, message, action, extraAction);
            // A new message inherits any validation stored for its type in the static map.
            if (_validatedMessages.ContainsKey(type))
            {
                rcmMessage.Validated = _validatedMessages[type];
            }
            _messages.Add(rcmMessage);
        }

        /// <summary>
        /// Same rules as addConnectionMessage, applied to configuration messages only, so a unique
        /// add never removes a connection message.
        /// </summary>
        public void addConfigMessage(RemoteConfigMessageType type, int level, string message, string action = null, string extraAction = null, bool isUnique = false)
        {
            if (isUnique)
            {
                _messages.RemoveAll(rcm => rcm.Type == type && rcm.Level == level && !rcm.IsConnection);
            }
            else
            {
                if (messageExists(type, level, false, message, action, extraAction))
                {
                    return;
                }
            }
            var rcmMessage = new RemoteConfigMessage(type, level, false, message, action, extraAction);
            if (_validatedMessages.ContainsKey(type))
            {
                rcmMessage.Validated = _validatedMessages[type];
            }
            _messages.Add(rcmMessage);
        }

        /// <summary>
        /// Efface les messages par type connexion ou configuration
        /// </summary>
        /// <param name="connection">Effacer les messages de type connexion</param>
        /// <param name="config">Effacer les messages de type configuration</param>
        public void clearMessages(bool connection, bool config)
        {
            if (connection && config)
            {
                _messages.Clear();
            }
            else
            {
                // && binds tighter than ||, so a message is removed when its category was
                // requested: connection-only removes IsConnection messages, config-only removes
                // the others.
                _messages.RemoveAll(rcm => connection && rcm.IsConnection || config && !rcm.IsConnection);
            }
        }

        /// <summary>
        /// Exact match on every field, so the same text with a different action counts as a
        /// different message.
        /// </summary>
        private bool messageExists(RemoteConfigMessageType type, int level, bool isConnection, string message, string action, string extraAction)
        {
            return _messages.Any(rcm => rcm.Type == type && rcm.Level == level && rcm.IsConnection == isConnection &&
                                       rcm.Message == message && rcm.Action == action && rcm.ExtraAction == extraAction);
        }

        /// <summary>
        /// Makes the next connection calls go to the server again. It does nothing while no cached
        /// connection exists.
        /// </summary>
        public void InvalidateCache()
        {
            _cachedConnection?.InvalidateCache();
            Trace.TraceInformation("Cache RemoteConfig invalidé - données seront rafraîchies au prochain appel");
        }

        public void RefreshData()
        {
            InvalidateCache();
            Trace.TraceInformation("Rafraîchissement des données RemoteConfig demandé par l'utilisateur");
        }

        private void requestStatusRefresh()  // Demande un rafraîchissement si la page est ouverte
        {
            if (!_pageOpen) return;
            refreshState(false);
        }

        /// <summary>
        /// Drops all Info messages of level 0 and keeps only the last ConnectionSuccessful message
        /// of level 0 in list order. For example, with three such messages, the first two are
        /// removed.
        /// </summary>
        private void cleanupObsoleteMessages()  // Nettoyage des messages obsolètes
        {
            try
            {
                _messages.RemoveAll(rcm => rcm.Type == RemoteConfigMessageType.Info && rcm.Level == 0);
                if (_messages.Any(m => m.Type == RemoteConfigMessageType.ConnectionSuccessful && m.Level == 0))
                {
                    var successMessages = _messages.Where(m => m.Type == RemoteConfigMessageType.ConnectionSuccessful && m.Level == 0).ToList();
                    if (successMessages.Count > 1)
                    {
                        foreach (var oldMessage in successMessages.Take(successMessages.Count - 1))
                        {
                            _messages.Remove(oldMessage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur lors du nettoyage des messages obsolètes: " + ex.Message);
            }
        }

        /// <summary>
        /// Clears validations for every instance, because the map is static.
        /// </summary>
        public static void ClearValidatedMessages()
        {
            _validatedMessages.Clear();
        }

        public static bool IsMessageTypeValidated(RemoteConfigMessageType type)
        {
            // A type that was never validated counts as not validated.
            return _validatedMessages.ContainsKey(type) && _validatedMessages[type];
        }

        /// <summary>
        /// Vérifie si la configuration peut être envoyée en tenant compte des messages.
        /// Les messages critiques bloquent l'envoi, les avertissements doivent être validés.
        /// </summary>
        private bool canEnableSend()
        {
            // Vérifier s'il y a des messages critiques
            bool hasCriticalMessages = _messages.Any(rcm => rcm.Level >= 8);

            if (hasCriticalMessages)
            {
                return false;
            }

            // Vérifier s'il reste des messages d'avertissement non validés
            bool hasUnvalidatedWarnings = _messages.Any(rcm => rcm.Level >= 4 && rcm.Level < 8 && !rcm.Validated);

            return !hasUnvalidatedWarnings;
        }

        /// <summary>
        /// Device checks need a loaded sensor whose params hold at least one block.
        /// </summary>
        private bool canTestDevice()
        {
            return _deviceConfigInfo?.m_sensor != null && hasLoadedParamBlocks(_deviceConfigInfo.m_sensor);
        }

        private static bool hasLoadedParamBlocks(IJIDevice device)  // vérifie que le device a une config adéquate
        {
            var ibbp = device?.getLoadedParams();
            return hasParamBlocks(ibbp);
        }

        /// <summary>
        /// True only when the params expose a NewParamsHolder with at least one block. Null params,
        /// another holder type or an exception all give false.
        /// </summary>
        private static bool hasParamBlocks(IBridgeBoxParams ibbp)
        {
            try
            {
                if (ibbp != null)
                {
                    var ibbp2 = ibbp as IDeviceParams;
                    var paramsHolder = ibbp2?.getTemplatedParams()?.getParamsHolder();
                    var newParamsHolder = paramsHolder as NewParamsHolder;
                    if (newParamsHolder != null)
                    {
                        var blocs = newParamsHolder.getBlocks();
                        if (blocs != null && blocs.Count > 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning("Impossible de verifier les blocs de configuration: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the device-side config messages. A modem device that is not sending gets level
        /// 8, a device that is not recording gets level 3 or 4, a forced-off device gets 7, and a
        /// modem-less device without a master SN gets 10. It returns quietly when no param blocks
        /// are loaded.
        /// </summary>
        public void testDevice()  // vérifie l'envoi et l'enregistrement du capteur
        {
            clearMessages(false, true);

            if (!canTestDevice())
                return;

            try
            {
                var sensor = _deviceConfigInfo.m_sensor;

                // Vérifie l'envoi du capteur
                var sendingStatus = sensor.isRecordingSending(true);
                if (sensor.HasModem())
                {
                    if (sendingStatus.Value != true)
                    {
                        addConfigMessage(RemoteConfigMessageType.DeviceNoSend, 8, TranslationManager.Default.t("_.remote.config.device.noSend"));
                    }
                }

                // Vérifie l'enregistrement du capteur
                if (!sendingStatus.Key)
                {
                    // A device that needs a master only gets an informational level 3; others get
                    // a level-4 warning that must be validated before sending.
                    int level = NeedMaster() ? 3 : 4;
                    addConfigMessage(RemoteConfigMessageType.DeviceNoRec, level, TranslationManager.Default.t("_.remote.config.device.noRec"));
                }

                // Vérifie si le capteur est éteint
                if (sensor.getIsForcedOff())
                {
                    addConfigMessage(RemoteConfigMessageType.DeviceOff, 7, TranslationManager.Default.t("_.remote.config.device.off"));
                }

                // Vérifie la nécessité du master
                if (isMissingMaster())
                {
                    addConfigMessage(RemoteConfigMessageType.DeviceNeedMaster, 10, TranslationManager.Default.t("_.remote.config.device.needMaster"));
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Erreur lors du test du capteur: " + ex.Message);
            }
        }

        /// <summary>
        /// A device without a modem needs a master to relay its config. With no device, the answer
        /// is false.
        /// </summary>
        public bool NeedMaster()
        {
            var device = _deviceConfigInfo?.m_sensor ?? _device?.getDeviceModel();
            return device != null ? !device.HasModem() : false;
        }

        private bool isMissingMaster()
        {
            return NeedMaster() && string.IsNullOrEmpty(_masterSn);
        }

        /// <summary>
        /// Stores the normalized SN and returns false when normalization gives null. In that case
        /// _masterSn becomes null, which turns slave mode off for the file names and scripts.
        /// </summary>
        public bool SetMasterSn(string sn)
        {
            _masterSn = StringUtilities.normalizeSensorName(sn);
            // Pas de refresh ici pour laisser à l'appelant le contrôle du timing
            return _masterSn != null;
        }

        /// <summary>
        /// Same normalization rule as SetMasterSn; a null result makes GetDeviceSn fall back to the
        /// device info SN.
        /// </summary>
        public bool SetDeviceSn(string sn)
        {
            // Normaliser le SN
            _currentDeviceSn = StringUtilities.normalizeSensorName(sn);
            // Pas de refresh ici pour laisser à l'appelant le contrôle du timing
            return _currentDeviceSn != null;
        }

        public string GetDeviceSn()
        {
            return _currentDeviceSn ?? _deviceConfigInfo?.m_sn;
        }

        /// <summary>
        /// Turning force on removes every ModemChange message, which unblocks sending. Turning it
        /// off compares the package with the server again, which can add the level-8 ModemChange
        /// message back.
        /// </summary>
        public void SetForceModemConfig(bool value)
        {
            _forceModemConfig = value;
            if (_forceModemConfig)
            {
                _messages.RemoveAll(crm => crm.Type == RemoteConfigMessageType.ModemChange);
                return;
            }
            var currentSensor = _device?.getDeviceModel();
            if (currentSensor != null)
            {
                try
                {
                    checkModemChange();
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Erreur lors de la vérification des modifications modem: " + ex.Message);
                }
            }
        }

        public void SetResetSav(bool value)
        {
            _resetSav = value;
        }

        /// <summary>
        /// Not range-checked; a value of 0 or less disables the reconnect cron entry in the
        /// package.
        /// </summary>
        public void SetReconnectSeconds(int value)
        {
            _reconnectSeconds = value;
        }

        public void SetDoUpdateBeforeReset(bool value)
        {
            _doUpdateBeforeReset = value;
        }

        /// <summary>
        /// Applies the send options from the request, checks canSendConfig, sends through
        /// sendConfig and reports the result. If the options cannot be parsed, that is only traced
        /// and the previous values are used.
        /// </summary>
        private JToken sendConfigAction(IJIWebSocketProtocol wsp)  // Envoi de la configuration via le protocole actuel
        {
            // Charger les paramètres depuis wsp.Data
            try
            {
                var data = JObject.Parse(wsp.Data ?? "{}");

                // The master SN in the request is used only when the device has no modem.
                if (NeedMaster() && data["masterSn"] != null)
                {
                    SetMasterSn(data["masterSn"]?.ToString());
                }
                if (data["forceModem"] != null)
                {
                    SetForceModemConfig(data["forceModem"].ToObject<bool>());
                }
                if (data["cleanSav"] != null)
                {
                    SetResetSav(data["cleanSav"].ToObject<bool>());
                }
                if (data["updateBeforeReset"] != null)
                {
                    SetDoUpdateBeforeReset(data["updateBeforeReset"].ToObject<bool>());
                }
                if (data["reconnectSeconds"] != null)
                {
                    SetReconnectSeconds(data["reconnectSeconds"].ToObject<int>());
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur lors de la lecture des paramètres d'envoi: " + ex.Message);
            }

            // On refusal the state is pushed, so the page shows the messages that block sending.
            if (!this.canSendConfig())
            {
                sendState();
                return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.send.preconditions"), BaseWebService.NOTIFY_TYPE.WARNING);
            }

            try
            {
                // Envoi de la configuration via le protocole actuel
                bool success = sendConfig();

                // Rafraîchissement des informations
                sendState();

                if (success)
                {
                    // The device info is marked Sent, so canTestConfig turns false until its
                    // status changes again.
                    _deviceConfigInfo.m_loadingStatus = ConfigStatus.Sent;
                    requestStatusRefresh();

                    return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.send.success"), BaseWebService.NOTIFY_TYPE.SUCCESS);
                }
                else
                {
                    return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.send.error"), BaseWebService.NOTIFY_TYPE.ERROR);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Erreur lors de l'envoi de la configuration: " + ex.Message);
                return getWebService().getNotifyJObject($"{TranslationManager.Default.tf("_.remote.config.send.error")}: {ex.Message}", BaseWebService.NOTIFY_TYPE.ERROR);
            }
        }

        /// <summary>
        /// Expert-only, MQTT-only export of what sendConfig would upload, for manual publishing. It
        /// builds the config zip (which sets _configHash), builds cmd.sh, asks for a folder and
        /// writes one zip holding cmd.sh, the config zip and a README. An empty choice counts as
        /// cancellation.
        /// </summary>
        private JToken saveScripts(IJIWebSocketProtocol wsp)
        {
            try
            {
                if (!_isExpertMode)
                {
                    return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.saveScripts.expertOnly"), BaseWebService.NOTIFY_TYPE.WARNING);
                }

                var device = _deviceConfigInfo?.m_sensor;
                if (device == null)
                {
                    return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.noDeviceSelected"), BaseWebService.NOTIFY_TYPE.ERROR);
                }

                if (_currentConnection == null)
                {
                    initializeProtocol();
                }
                if (_currentConnection == null)
                {
                    return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.noProtocolInitialized"), BaseWebService.NOTIFY_TYPE.ERROR);
                }
                if (!"MQTT".Equals(_currentConnection.ProtocolName, StringComparison.OrdinalIgnoreCase))
                {
                    return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.saveScripts.onlyMqtt"), BaseWebService.NOTIFY_TYPE.WARNING);
                }

                var configContent = createConfigZip();
                if (configContent == null || configContent.Length == 0 || string.IsNullOrEmpty(_configHash))
                {
                    return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.saveScripts.errorNoConfig"), BaseWebService.NOTIFY_TYPE.ERROR);
                }

                var commandContent = getCommandContent(device, _currentConnection?.ProtocolName ?? _globalProtocol ?? "ftp");
                // Same naming rule as sendConfig: "s" prefix in slave mode and "m" otherwise,
                // followed by the hash.
                var configFilename = _masterSn != null ? "s" + _configHash + ".zip" : "m" + _configHash + ".zip";
                var initialPath = selectFolder(TranslationManager.Default.t("_.remote.config.saveScripts.chooseFolder"));
                if (string.IsNullOrWhiteSpace(initialPath))
                {
                    return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.saveScripts.cancelled"), BaseWebService.NOTIFY_TYPE.INFO);
                }

                var zipName = $"avelour-remote-config-{_deviceConfigInfo.m_sn}-{_configHash}.zip";
                var zipPath = Path.Combine(initialPath, zipName);

                using (var zipMemoryStream = new MemoryStream())
                {
                    // The archive is opened with leaveOpen, so it can be disposed (which writes
                    // the zip directory) before the memory stream is read with ToArray.
                    using (var archive = new ZipArchive(zipMemoryStream, ZipArchiveMode.Create, true))
                    {
                        createZipEntry(archive, "cmd.sh", commandContent);
                        createZipEntry(archive, configFilename, configContent);

                        var readmeContent = UTF8Encoding.UTF8.GetBytes(getInstructions(configFilename));
                        createZipEntry(archive, "README.txt", readmeContent);
                    }

                    File.WriteAllBytes(zipPath, zipMemoryStream.ToArray());
                }

                return getWebService().getNotifyJObject(TranslationManager.Default.tf("_.remote.config.saveScripts.success", zipPath), BaseWebService.NOTIFY_TYPE.SUCCESS);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur lors de la sauvegarde des scripts: " + ex.Message);
                return getWebService().getNotifyJObject(TranslationManager.Default.tf("_.remote.config.saveScripts.error", ex.Message), BaseWebService.NOTIFY_TYPE.ERROR);
            }
        }

        /// <summary>
        /// Shows a folder dialog on a new STA thread, which the WinForms dialog requires, and
        /// blocks the caller until it closes. It returns null when the dialog is cancelled or the
        /// path is blank, and rethrows on the caller any exception raised on the dialog thread.
        /// </summary>
        private string selectFolder(string description)
        {
            string selectedPath = null;
            Exception threadException = null;
            using (var reset = new ManualResetEvent(false))
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        using (var dialog = new FolderBrowserDialog())
                        {
                            dialog.Description = description;
                            dialog.ShowNewFolderButton = true;
                            if (dialog.ShowDialog() == DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
                            {
                                selectedPath = dialog.SelectedPath;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        threadException = ex;
                    }
                    finally
                    {
                        reset.Set();
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                reset.WaitOne();

                if (threadException != null)
                {
                    throw threadException;
                }
            }
            return selectedPath;
        }

        /// <summary>
        /// Silently skips a null or empty payload or name, so an empty cmd.sh would simply be
        /// missing from the package.
        /// </summary>
        private void createZipEntry(ZipArchive archive, string pathfile, byte[] content)
        {
            if (archive == null || content == null || content.Length == 0 || string.IsNullOrEmpty(pathfile))
            {
                return;
            }

            using (var entryStream = archive.CreateEntry(pathfile, CompressionLevel.Optimal).Open())
            {
                entryStream.Write(content, 0, content.Length);
            }
        }

        /// <summary>
        /// Writes the README text: device, protocol, hash, optional master, file list and MQTT
        /// retained topics. Dots in a file name become "__" in the topic, so "m&lt;hash&gt;.zip" is
        /// published under ".../file/m&lt;hash&gt;__zip".
        /// </summary>
        private string getInstructions(string configFilename)
        {
            var settings = Settings.Instance;
            string protocol = _currentConnection?.ProtocolName ?? _globalProtocol ?? "FTP";
            var protocolUpper = protocol.ToUpperInvariant();
            var deviceId = _deviceConfigInfo?.m_sn ?? "unknown";
            var mqttTopicPrefix = string.IsNullOrWhiteSpace(settings.MqttTopicPrefix) ? "<TopicPrefix>" : settings.MqttTopicPrefix;
            var baseMqttTopic = $"{mqttTopicPrefix}/{deviceId}";

            // Command and config paths are read here, and a blank path is shown as the device's
            // root folder.
            var commandPath = _currentConnection?.GetCommandPath();
            var configPath = _currentConnection?.GetConfigPath();
            commandPath = string.IsNullOrWhiteSpace(commandPath) ? "(root folder for this device)" : commandPath;
            configPath = string.IsNullOrWhiteSpace(configPath) ? "(root folder for this device)" : configPath;

            var builder = new System.Text.StringBuilder();
            builder.AppendLine("Avelour remote configuration scripts package");
            builder.AppendLine($"Device: {deviceId}");
            builder.AppendLine($"Protocol: {protocolUpper}");
            builder.AppendLine($"Config hash: {_configHash}");

            if (_masterSn != null)
            {
                builder.AppendLine($"Master device: {_masterSn} (slave mode)");
            }

            builder.AppendLine();
            builder.AppendLine("Included files:");
            builder.AppendLine($"- cmd.sh : command script to trigger the download/apply sequence.");
            builder.AppendLine($"- {configFilename} : configuration archive for this device.");
            builder.AppendLine();

            builder.AppendLine("Upload paths:");
            builder.AppendLine($"- MQTT: publish the files as retained messages on:");
            builder.AppendLine($"    {baseMqttTopic}/file/cmd__sh");
            builder.AppendLine($"    {baseMqttTopic}/file/{configFilename.Replace(".", "__")}");
            builder.AppendLine($"  Keep QoS 2 and retained flag if your broker supports it.");
            builder.AppendLine();

            builder.AppendLine("After uploading the files, trigger a reconnect or wait for the next session of the device.");

            return builder.ToString();
        }

        /// <summary>
        /// Runs the connection test synchronously before answering, so the notice is sent after the
        /// test ends.
        /// </summary>
        private JToken testConnectionAction(IJIWebSocketProtocol wsp) // Redémarrage des tests de connexion
        {
            startConnectionTest();
            return getWebService().getNotifyJObject(TranslationManager.Default.tf("_.remote.config.test.started"), BaseWebService.NOTIFY_TYPE.INFO);
        }

        /// <summary>
        /// Passes the password to the application and reads back whether expert mode is now on. The
        /// answer is {"success": bool}, or null when no password was given.
        /// </summary>
        private JToken toggleExpertMode(IJIWebSocketProtocol wsp)  // Changement du mode expert
        {
            var dataToken = JObject.Parse(wsp.Data);
            JObject requestParams;
            switch (dataToken)
            {
                case JObject jcontainer:
                    requestParams = jcontainer;
                    break;
                default:
                    return null;
            }

            var passwordValue = requestParams["password"];
            string password = null;

            // Gère tous les cas de valeur JSON
            if (passwordValue != null)
            {
                password = passwordValue.ToString(); // ToString gère tous les cas
            }

            if (string.IsNullOrEmpty(password))
            {
                return null;
            }
            ControllerServices.getInstance().getApplication().setExpert(password);
            _isExpertMode = ControllerServices.getInstance().getApplication().isExpert();

            refreshState(false);
            return new JObject
            {
                ["success"] = _isExpertMode
            };
        }

        /// <summary>
        /// Expert-only. Normalizes the requested SN, finds the device and switches this controller
        /// to it, keeping the expert state and the open page. An invalid SN or an unknown device
        /// gives an error notice; a cancelled password prompt gives no notice at all.
        /// </summary>
        private JToken changeDeviceSn(IJIWebSocketProtocol wsp)
        {
            if (!_isExpertMode) return null;

            try
            {
                var data = JObject.Parse(wsp.Data);
                var newSn = data["deviceSn"]?.ToString();
                if (!string.IsNullOrEmpty(newSn))
                {
                    string normalizedSn = StringUtilities.normalizeSensorName(newSn);
                    if (normalizedSn == null)
                    {
                        return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.sn.invalid"), BaseWebService.NOTIFY_TYPE.ERROR);
                    }
                    CDevice newDevice;
                    try
                    {
                        newDevice = GetDeviceFromSn(normalizedSn);
                    }
                    catch (DevicePasswordCanceledException)
                    {
                        return null; // user cancelled, no notification
                    }
                    if (newDevice == null)
                    {
                        return getWebService().getNotifyJObject($"Capteur {normalizedSn} non trouvé", BaseWebService.NOTIFY_TYPE.ERROR);
                    }

                    // Changer uniquement l'équipement, garder le même contrôleur
                    // Cela évite de perdre l'état expert et de fermer la page
                    setDevice(newDevice);
                    // Set after setDevice, which would otherwise overwrite it with the device id.
                    _currentDeviceSn = normalizedSn;
                    refreshState(false);

                    return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.sn.changed"), BaseWebService.NOTIFY_TYPE.SUCCESS);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Erreur lors du changement de SN: " + ex.Message);
            }

            return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.sn.error"), BaseWebService.NOTIFY_TYPE.ERROR);
        }

        private JToken setMasterSnAction(IJIWebSocketProtocol wsp)
        {
            // Allowed in expert mode or for devices without a modem; other requests get no answer.
            if (!_isExpertMode && !NeedMaster()) return null;

            try
            {
                var data = JObject.Parse(wsp.Data);
                var newMasterSn = data["masterSn"]?.ToString();
                if (SetMasterSn(newMasterSn))
                {
                    refreshState(false);
                    return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.masterSn.changed"), BaseWebService.NOTIFY_TYPE.SUCCESS);
                }
                return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.masterSn.invalid"), BaseWebService.NOTIFY_TYPE.ERROR);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Erreur lors du changement de SN maître: " + ex.Message);
                return getWebService().getNotifyJObject(TranslationManager.Default.tf("_.remote.config.masterSn.error"), BaseWebService.NOTIFY_TYPE.ERROR);
            }
        }

        // ==================== Logique métier ====================

        private bool sendConfig()
        {
            bool needMaster = isMissingMaster();
            if (needMaster)
            {
                addConfigMessage(RemoteConfigMessageType.DeviceNeedMaster, 10, TranslationManager.Default.t("_.remote.config.device.needMaster"));
                return false;
            }

            if (_currentConnection == null)
            {
                addConfigMessage(8, TranslationManager.Default.t("_.remote.config.config.noProtocolInitialized"));
                return false;
            }

            var connectionToUse = _currentConnection;
            bool needDispose = false;

            try
            {
                InvalidateCache();

                if (_masterSn != null)
                {
                    System.Diagnostics.Trace.TraceInformation("Mode slave détecté: envoi vers le master " + _masterSn);

                    // If no settings can be built for the protocol, the regular connection is used
                    // even in slave mode.
                    var masterSettings = createProtocolSettings(_globalProtocol);
                    if (masterSettings != null)
                    {
                        masterSettings.DeviceId = _masterSn;
                        var tempConnection = RemoteConnectionFactory.CreateProtocol(masterSettings);
                        connectionToUse = new CachedRemoteConnection(tempConnection);
                        needDispose = true;
                    }
                }

                addConfigMessage(0, TranslationManager.Default.tf("_.remote.config.config.sendingVia", connectionToUse.ProtocolName));

                var configContent = createConfigZip();
                if (configContent == null || configContent.Length == 0)
                {
                    addConfigMessage(8, TranslationManager.Default.t("_.remote.config.config.cannotCreateArchive"));
                    return false;
                }

                // cmd.sh is built after the zip because it embeds _configHash.
                byte[] commandContent = getCommandContent(_deviceConfigInfo.m_sensor, connectionToUse.ProtocolName);
                string filename = _masterSn != null ? "s" + _configHash + ".zip" : "m" + _configHash + ".zip";

                bool success = connectionToUse.SendConfiguration(configContent, commandContent, filename);

                if (success)
                {
                    addConfigMessage(0, TranslationManager.Default.tf("_.remote.config.config.sentSuccessfully", connectionToUse.ProtocolName));
                    // The history entry is keyed by the device's own SN and the protocol of the
                    // connection actually used.
                    RemoteConfigHistory.Instance.addSentConfig(_deviceConfigInfo.m_sn, connectionToUse.ProtocolName, _configHash);
                    return true;
                }
                else
                {
                    addConfigMessage(8, TranslationManager.Default.tf("_.remote.config.config.sendFailed", connectionToUse.ProtocolName));
                    return false;
                }
            }
            catch (RemoteConnectionException ex)
            {
                addConfigMessage(8, TranslationManager.Default.tf("_.remote.config.config.protocolErrorSend", ex.Message));
                System.Diagnostics.Trace.TraceError("Erreur de protocole lors de l'envoi: " + ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                addConfigMessage(8, TranslationManager.Default.tf("_.remote.config.config.unexpectedErrorSend", ex.Message));
                System.Diagnostics.Trace.TraceError("Erreur inattendue lors de l'envoi: " + ex.Message);
                return false;
            }
            finally
            {
                // Nettoyer la connexion temporaire si créée
                if (needDispose && connectionToUse != null)
                {
                    try
                    {
                        connectionToUse.Dispose();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.TraceError("Erreur lors de la libération de la connexion temporaire: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// In master mode the hash goes into masterHash. In slave mode the device SN gets an entry
        /// holding the hash, updating an existing entry for that SN or appending a new one.
        /// </summary>
        private byte[] getCommandContent(IJIDevice device, string protocol)
        {
            // En mode slave, le capteur est déclaré comme esclave du master
            string slaveSn = _masterSn != null ? GetDeviceSn() : null;
            var commandInfo = new CommandShInfos();
            if (slaveSn == null)
            {
                commandInfo.masterHash = _configHash;
            }
            else
            {
                int slaveIndex = -1;
                for (int i = 0; i < commandInfo.slaves.Count && slaveIndex < 0; i++)
                {
                    if (commandInfo.slaves[i].Key == slaveSn) { slaveIndex = i; }
                }
                if (slaveIndex >= 0)
                {
                    commandInfo.slaves[slaveIndex].Value = _configHash;
                }
                else
                {
                    commandInfo.slaves.Add(new Doublet<string, string>(slaveSn, _configHash));
                }
            }

            return finalizeCommand(commandInfo);
        }

        /// <summary>
        /// Builds cmd.sh with CRLF line ends. In order it contains: an optional password/crypto
        /// check, a fetch of the master zip, a fetch and RF dialog for each slave, cleanup, then
        /// extraction of the master zip and execution of the /tmp/cfg.sh it contains. Each step
        /// uses commands() to log success and exit on failure.
        /// </summary>
        private byte[] finalizeCommand(CommandShInfos infos)
        {
            var list = new List<string>();
            list.Add("echo $LOGDATE get config >> /LOG/cfg.log");

            if (infos.masterHash != null)
            {
                // Security verification
                if (_device.getDeviceModel().getDeviceState().SupportsCrypto)
                {
                    list.Add("crc -c /ETC/passwd && setenv -o pwderr 0 || setenv -o pwderr 1");
                    if (_device.getDeviceModel().getDeviceState().IsPasswordProtected)
                    {
                        // no password set while file has password
                        list.Add($"test $pwderr -eq 1 && echo \"error {infos.masterHash}: no pwd set but cfg has pwd\" >> /LOG/cfg.log");
                        list.Add($"test $pwderr -eq 1 && rm /TMP/cmd.sh && exit");
                    }
                    else
                    {
                        // password set while file has no password
                        list.Add($"test $pwderr -eq 0 && echo \"error {infos.masterHash}: pwd set but cfg has no pwd\" >> /LOG/cfg.log");
                        list.Add($"test $pwderr -eq 0 && rm /TMP/cmd.sh && exit");
                    }

                    // test password inside cfg
                    var cryptofile = CryptoUtilities.CreateCryptoTestFile(_device.getDeviceModel());
                    list.Add("echo \"" + Convert.ToBase64String(cryptofile.getContent()) + "\" > " + cryptofile.getFileNameOnly());
                    list.Add("crypto -d --b64 " + cryptofile.getFileNameOnly() + " && setenv -o cryptoerr 0 || setenv -o cryptoerr 1");
                    list.Add($"test $cryptoerr -eq 1 && rm /TMP/cmd.sh && echo \"error {infos.masterHash}: cfg has bad pwd\" >> /LOG/cfg.log");
                    list.Add("rm " + cryptofile.getFileNameOnly());
                    list.Add($"test $cryptoerr -eq 1 && exit"); // mot de passe incorrect, abandonne l'update
                }

                list.Add($"#master {infos.masterHash}");
                // Any protocol other than http or mqtt uses the FTP form. For example,
                // FtpDirectory "cfg" gives "ftp get cfg/$ID/m<hash>.zip /TMP/m<hash>.zip", and an
                // empty directory gives "/$ID/...".
                switch (_currentConnection.ProtocolName.ToLower())
                {
                    case "http":
                        list.Add($"http get {_currentConnection.GetConfigPath()}/m{infos.masterHash}.zip /TMP/m{infos.masterHash}.zip"
                            + commands("HTTP get master config " + infos.masterHash));
                        break;
                    case "mqtt":
                        list.Add($"mqtt subscribe m{infos.masterHash}.zip"
                            + commands("MQTT subscribe master config " + infos.masterHash));
                        break;
                    default:
                        var ftpdir = Settings.Instance.FtpDirectory;
                        var ftpdirstring = !string.IsNullOrEmpty(ftpdir) ? ftpdir + "/$ID" : "/$ID";
                        list.Add($"ftp get {ftpdirstring}/m{infos.masterHash}.zip /TMP/m{infos.masterHash}.zip"
                            + commands("FTP get master config " + infos.masterHash));
                        break;
                }

            }

            if (infos.slaves.Count > 0)
            {
                // Slaves that share a hash download its zip only once, but each slave still gets
                // its own RF dialog line.
                var existing = new List<string>();
                foreach (var pair in infos.slaves)
                {
                    list.Add($"#slave {pair.Key} {pair.Value}");
                    if (!existing.Contains(pair.Value))
                    {
                        switch (_currentConnection.ProtocolName.ToLower())
                        {
                            case "http":
                                list.Add($"http get {_currentConnection.GetConfigPath()}/s{pair.Value}.zip /TMP/s{pair.Value}.zip"
                                    + commands("HTTP get slave config " + pair.Value));
                                break;
                            case "mqtt":
                                list.Add($"mqtt subscribe s{pair.Value}.zip"
                                    + commands("MQTT subscribe slave config " + pair.Value));
                                break;
                            default:
                                var ftpdir = Settings.Instance.FtpDirectory;
                                var ftpdirstring = !string.IsNullOrEmpty(ftpdir) ? ftpdir + "/$ID" : "/$ID";
                                list.Add($"ftp get {ftpdirstring}/s{pair.Value}.zip /TMP/s{pair.Value}.zip"
                                    + commands("FTP get slave config " + pair.Value));
                                break;
                        }
                        existing.Add(pair.Value);
                    }
                    list.Add($"echo $LOGDATE send config {pair.Value} to {pair.Key} >> /log/cfg.log");
                    list.Add($"rf dialog --config=/TMP/s{pair.Value}.zip {pair.Key}" + commands("RF dialog send config " + pair.Value + " to " + pair.Key));
                }
                // Waits a second, then up to 300 for RF dialogs to finish, before the downloaded
                // slave zips are removed.
                list.Add("delay 1000");    // attend 1s avant fin du programme
                list.Add("wait -t 300 --rf_dialog");
                foreach (var e in existing) list.Add($"rm /TMP/s{e}.zip");
            }

            list.Add("rm /TMP/cmd.sh"); // Effacement du fichier cmd.sh si on passe ici

            if (infos.masterHash != null)
            {
                // An older /tmp/cfg.sh is removed before extraction; the master zip carries a new
                // /tmp/cfg.sh built by createConfigZip.
                list.Add("rm /tmp/cfg.sh");
                list.Add($"echo $LOGDATE zip extract /TMP/m{infos.masterHash}.zip >> /log/cfg.log");
                list.Add($"zip extract --root=/ /TMP/m{infos.masterHash}.zip" + commands("ZIP extract master config " + infos.masterHash));
                list.Add($"rm /TMP/m{infos.masterHash}.zip");
                list.Add($"echo $LOGDATE launch cfg.sh {infos.masterHash} >> /log/cfg.log");
                list.Add($"sh -s /tmp/cfg.sh" + commands("Execute cfg.sh " + infos.masterHash));
            }

            return StringUtilities.string2Bytes(string.Join("\r\n", list) + "\r\n");
        }

        /// <summary>
        /// Suffix for a device command. It sets error_flag from the command's result, logs
        /// "&lt;msg&gt; failed" and exits on failure, otherwise logs "&lt;msg&gt; successed" and
        /// resets the flag. The leading " &amp;&amp;" makes it part of the same line as the command
        /// it follows.
        /// </summary>
        private string commands(string msg)
        {
            return $" && setenv -o error_flag 0 || setenv -o error_flag 1\ntest $error_flag -eq 1 && {echo_LOG(msg + " failed")} && exit\n{echo_LOG(msg + " successed")}\nsetenv -o error_flag 0\n";
        }

        private string echo_LOG(string msg)
        {
            return $"echo $LOGDATE Config: {msg} >> /LOG/cfg.log";
        }

        /// <summary>
        /// Checks the loaded sensor params against the global remote settings and adds level-6
        /// connection messages for mismatches. It returns quietly when the sensor or its params are
        /// missing.
        /// </summary>
        private void loadConfiguration()  // Vérifie la cohérence de la configuration du capteur avec la config distante
        {
            try
            {
                var device = _deviceConfigInfo?.m_sensor;
                if (device == null) return;

                var globalProtocol = Settings.Instance.RemoteConfigType;

                var loadedParams = _deviceConfigInfo.m_sensor.getCurrentParams();
                if (loadedParams == null) return;

                // Vérifier la cohérence type capteur vs config globale
                try
                {
                    checkSensorSettingsConsistency(loadedParams, globalProtocol);
                }
                catch (Exception ex)
                {
                    addConnectionMessage(4, TranslationManager.Default.tf("_.remote.config.connection.consistencyCheckError", ex.Message), null, null, false);
                    Trace.TraceError("Erreur lors de la vérification de cohérence: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur vérification cohérence configuration: " + ex.Message);
            }
        }

        /// <summary>
        /// A sensor configured for another protocol gives one type-mismatch message with the
        /// fix-config action and stops there. Otherwise the field checks for the global protocol
        /// run; an unknown protocol adds nothing.
        /// </summary>
        private void checkSensorSettingsConsistency(IDeviceParams deviceConfig, string globalProtocol)
        {
            try
            {
                string sensorProtocol = DetectSensorConfigType(deviceConfig);
                if (!string.IsNullOrEmpty(sensorProtocol) && sensorProtocol != globalProtocol)
                {
                    addConnectionMessage(6, TranslationManager.Default.tf("_.remote.config.connection.typeInconsistency", globalProtocol, sensorProtocol), null, "fix-config", false);
                    return;
                }
                switch (globalProtocol.ToUpper())
                {
                    case "FTP":
                        CheckFtpSettingsConsistency(deviceConfig);
                        break;
                    case "HTTP":
                        CheckHttpSettingsConsistency(deviceConfig);
                        break;
                    case "MQTT":
                        CheckMqttSettingsConsistency(deviceConfig);
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur vérification cohérence configuration interne: " + ex.Message);
            }
        }

        /// <summary>
        /// Works out which protocol the sensor's params use. It first looks at the FTP, HTTP and
        /// MQTT "config" flags, each set to "true" with a config server, in that order, then at
        /// send.protocol with its main server. For example, httpConfig "true" with httpConfigServer
        /// set gives "HTTP" even if send.protocol says ftp. It returns null when nothing matches or
        /// on error.
        /// </summary>
        private string DetectSensorConfigType(IDeviceParams iDeviceSettings)
        {
            try
            {
                var templatedParams = iDeviceSettings.getTemplatedParams();
                var sendFtpConfig = templatedParams.getValue("send.ftpConfig", false);
                var sendHttpConfig = templatedParams.getValue("send.httpConfig", false);
                var sendMqttConfig = templatedParams.getValue("send.mqttConfig", false);
                if (sendFtpConfig != null && sendFtpConfig.ToString().ToLower() == "true" &&
                     !string.IsNullOrEmpty(templatedParams.getValue("send.ftpConfigServer", false) as string))
                {
                    return "FTP";
                }
                if (sendHttpConfig != null && sendHttpConfig.ToString().ToLower() == "true" &&
                     !string.IsNullOrEmpty(templatedParams.getValue("send.httpConfigServer", false) as string))
                {
                    return "HTTP";
                }
                if (sendMqttConfig != null && sendMqttConfig.ToString().ToLower() == "true" &&
                     !string.IsNullOrEmpty(templatedParams.getValue("send.mqttConfigServer", false) as string))
                {
                    return "MQTT";
                }
                var protocol = templatedParams.getValue("send.protocol", false) as string;
                if (!string.IsNullOrEmpty(protocol))
                {
                    switch (protocol.ToLower())
                    {
                        case "ftp":
                            if (!string.IsNullOrEmpty(templatedParams.getValue("send.ftpServer", false) as string)) return "FTP";
                            break;
                        case "http":
                            if (!string.IsNullOrEmpty(templatedParams.getValue("send.httpServer", false) as string)) return "HTTP";
                            break;
                        case "mqtt":
                            if (!string.IsNullOrEmpty(templatedParams.getValue("send.mqttServer", false) as string)) return "MQTT";
                            break;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur détection type config capteur: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Compares the sensor's FTP server and user with the global ones, using the separate
        /// config-server keys when ftpConfig is "true" and the main keys otherwise. Only non-empty
        /// sensor values that differ are reported, all in one level-6 message with the fix-config
        /// action.
        /// </summary>
        private void CheckFtpSettingsConsistency(IDeviceParams iDeviceSettings)
        {
            try
            {
                var sensorIssues = new List<string>();
                var templatedParams = iDeviceSettings.getTemplatedParams();
                var sendFtpConfig = templatedParams.getValue("send.ftpConfig", false);
                bool usesFtpConfig = sendFtpConfig != null && sendFtpConfig.ToString().ToLower() == "true";
                if (usesFtpConfig)
                {
                    var sensorConfigServer = templatedParams.getValue("send.ftpConfigServer", false) as string;
                    var globalConfigServer = Settings.Instance.getConfigValue("ftpConfigServer");
                    if (!string.IsNullOrEmpty(sensorConfigServer) && sensorConfigServer != globalConfigServer)
                    {
                        sensorIssues.Add($"Serveur FTP Config: Global='{globalConfigServer}', Capteur='{sensorConfigServer}'");
                    }

                    var sensorConfigUser = templatedParams.getValue("send.ftpConfigUser", false) as string;
                    var globalConfigUser = Settings.Instance.getConfigValue("ftpConfigUser");
                    if (!string.IsNullOrEmpty(sensorConfigUser) && sensorConfigUser != globalConfigUser)
                    {
                        sensorIssues.Add($"Utilisateur FTP Config: Global='{globalConfigUser}', Capteur='{sensorConfigUser}'");
                    }
                }
                else
                {
                    var sensorServer = templatedParams.getValue("send.ftpServer", false) as string;
                    var globalServer = Settings.Instance.FtpServer;
                    if (!string.IsNullOrEmpty(sensorServer) && sensorServer != globalServer)
                    {
                        sensorIssues.Add($"Serveur FTP: Global='{globalServer}', Capteur='{sensorServer}'");
                    }

                    var sensorUser = templatedParams.getValue("send.ftpUser", false) as string;
                    var globalUser = Settings.Instance.FtpUser;
                    if (!string.IsNullOrEmpty(sensorUser) && sensorUser != globalUser)
                    {
                        sensorIssues.Add($"Utilisateur FTP: Global='{globalUser}', Capteur='{sensorUser}'");
                    }
                }
                if (sensorIssues.Count > 0)
                {
                    var ftpType = usesFtpConfig ? "FTP Config distinct" : "FTP principal";
                    var issuesText = $"Incohérences configuration {ftpType}:\n" + string.Join("\n", sensorIssues);
                    addConnectionMessage(6, issuesText, null, "fix-config", false);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur vérification cohérence FTP: " + ex.Message);
            }
        }

        /// <summary>
        /// HTTP version of the same check. API keys are compared only when both are set, and are
        /// shown cut to 8 characters; for example, an 11-character key shows its first 8 followed
        /// by "...".
        /// </summary>
        private void CheckHttpSettingsConsistency(IDeviceParams iDeviceSettings)
        {
            try
            {
                var sensorIssues = new List<string>();
                var templatedParams = iDeviceSettings.getTemplatedParams();
                var sendHttpConfig = templatedParams.getValue("send.httpConfig", false);
                bool usesHttpConfig = sendHttpConfig != null && sendHttpConfig.ToString().ToLower() == "true";
                if (usesHttpConfig)
                {
                    var sensorConfigServer = templatedParams.getValue("send.httpConfigServer", false) as string;
                    var globalConfigServer = Settings.Instance.HttpServer;
                    if (!string.IsNullOrEmpty(sensorConfigServer) && sensorConfigServer != globalConfigServer)
                    {
                        sensorIssues.Add($"Serveur HTTP Config: Global='{globalConfigServer}', Capteur='{sensorConfigServer}'");
                    }

                    var sensorConfigApiKey = templatedParams.getValue("send.httpConfigApiKey", false) as string;
                    var globalConfigApiKey = Settings.Instance.GetDecryptedHttpApiKey();
                    if (!string.IsNullOrEmpty(sensorConfigApiKey) && !string.IsNullOrEmpty(globalConfigApiKey))
                    {
                        var maskedSensorKey = sensorConfigApiKey.Length > 8 ? sensorConfigApiKey.Substring(0, 8) + "..." : sensorConfigApiKey;
                        var maskedGlobalKey = globalConfigApiKey.Length > 8 ? globalConfigApiKey.Substring(0, 8) + "..." : globalConfigApiKey;
                        if (sensorConfigApiKey != globalConfigApiKey)
                        {
                            sensorIssues.Add($"API Key HTTP Config: Global='{maskedGlobalKey}', Capteur='{maskedSensorKey}'");
                        }
                    }
                }
                else
                {
                    var sensorServer = templatedParams.getValue("send.httpServer", false) as string;
                    var globalServer = Settings.Instance.HttpServer;
                    if (!string.IsNullOrEmpty(sensorServer) && sensorServer != globalServer)
                    {
                        sensorIssues.Add($"Serveur HTTP: Global='{globalServer}', Capteur='{sensorServer}'");
                    }

                    var sensorApiKey = templatedParams.getValue("send.httpApiKey", false) as string;
                    var globalApiKey = Settings.Instance.GetDecryptedHttpApiKey();
                    if (!string.IsNullOrEmpty(sensorApiKey) && !string.IsNullOrEmpty(globalApiKey))
                    {
                        var maskedSensorKey = sensorApiKey.Length > 8 ? sensorApiKey.Substring(0, 8) + "..." : sensorApiKey;
                        var maskedGlobalKey = globalApiKey.Length > 8 ? globalApiKey.Substring(0, 8) + "..." : globalApiKey;
                        if (sensorApiKey != globalApiKey)
                        {
                            sensorIssues.Add($"API Key HTTP: Global='{maskedGlobalKey}', Capteur='{maskedSensorKey}'");
                        }
                    }
                }
                if (sensorIssues.Count > 0)
                {
                    var httpType = usesHttpConfig ? "HTTP Config distinct" : "HTTP principal";
                    var issuesText = TranslationManager.Default.tf("_.remote.config.connection.configInconsistencies", httpType) + "\n" + string.Join("\n", sensorIssues);
                    addConnectionMessage(6, issuesText, null, "fix-config", false);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur vérification cohérence HTTP: " + ex.Message);
            }
        }

        /// <summary>
        /// MQTT version of the same check, covering broker, client id and topic prefix.
        /// </summary>
        private void CheckMqttSettingsConsistency(IDeviceParams iDeviceSettings)
        {
            try
            {
                var sensorIssues = new List<string>();
                var templatedParams = iDeviceSettings.getTemplatedParams();
                var sendMqttConfig = templatedParams.getValue("send.mqttConfig", false);
                bool usesMqttConfig = sendMqttConfig != null && sendMqttConfig.ToString().ToLower() == "true";
                if (usesMqttConfig)
                {
                    var sensorConfigServer = templatedParams.getValue("send.mqttConfigServer", false) as string;
                    var globalConfigServer = Settings.Instance.MqttServer;
                    if (!string.IsNullOrEmpty(sensorConfigServer) && sensorConfigServer != globalConfigServer)
                    {
                        sensorIssues.Add($"Broker MQTT Config: Global='{globalConfigServer}', Capteur='{sensorConfigServer}'");
                    }

                    var sensorConfigClientId = templatedParams.getValue("send.mqttConfigClientId", false) as string;
                    var globalConfigClientId = Settings.Instance.MqttClientId;
                    if (!string.IsNullOrEmpty(sensorConfigClientId) && sensorConfigClientId != globalConfigClientId)
                    {
                        sensorIssues.Add($"Client ID MQTT Config: Global='{globalConfigClientId}', Capteur='{sensorConfigClientId}'");
                    }

                    var sensorConfigTopicPrefix = templatedParams.getValue("send.mqttConfigTopicPrefix", false) as string;
                    var globalConfigTopicPrefix = Settings.Instance.MqttTopicPrefix;
                    if (!string.IsNullOrEmpty(sensorConfigTopicPrefix) && sensorConfigTopicPrefix != globalConfigTopicPrefix)
                    {
                        sensorIssues.Add($"Topic Prefix MQTT Config: Global='{globalConfigTopicPrefix}', Capteur='{sensorConfigTopicPrefix}'");
                    }
                }
                else
                {
                    var sensorServer = templatedParams.getValue("send.mqttServer", false) as string;
                    var globalServer = Settings.Instance.MqttServer;
                    if (!string.IsNullOrEmpty(sensorServer) && sensorServer != globalServer)
                    {
                        sensorIssues.Add($"Broker MQTT: Global='{globalServer}', Capteur='{sensorServer}'");
                    }

                    var sensorClientId = templatedParams.getValue("send.mqttClientId", false) as string;
                    var globalClientId = Settings.Instance.MqttClientId;
                    if (!string.IsNullOrEmpty(sensorClientId) && sensorClientId != globalClientId)
                    {
                        sensorIssues.Add($"Client ID MQTT: Global='{globalClientId}', Capteur='{sensorClientId}'");
                    }

                    var sensorTopicPrefix = templatedParams.getValue("send.mqttTopicPrefix", false) as string;
                    var globalTopicPrefix = Settings.Instance.MqttTopicPrefix;
                    if (!string.IsNullOrEmpty(sensorTopicPrefix) && sensorTopicPrefix != globalTopicPrefix)
                    {
                        sensorIssues.Add($"Topic Prefix MQTT: Global='{globalTopicPrefix}', Capteur='{sensorTopicPrefix}'");
                    }
                }
                if (sensorIssues.Count > 0)
                {
                    var mqttType = usesMqttConfig ? "MQTT Config distinct" : "MQTT principal";
                    var issuesText = TranslationManager.Default.tf("_.remote.config.connection.configInconsistencies", mqttType) + "\n" + string.Join("\n", sensorIssues);
                    addConnectionMessage(6, issuesText, null, "fix-config", false);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur vérification cohérence MQTT: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the global settings for the current protocol into the sensor's params and, if any
        /// value changed, runs the consistency check again. An unknown protocol changes nothing and
        /// gets the "no modification needed" notice.
        /// </summary>
        private JToken fixConfig()  // Corriger les incohérences de configuration
        {
            try
            {
                var device = _deviceConfigInfo?.m_sensor;
                if (device == null) return getWebService().getNotifyJObject(TranslationManager.Default.tf("_.remote.config.notify.noDeviceSelected"), BaseWebService.NOTIFY_TYPE.ERROR);

                var globalProtocol = Settings.Instance.RemoteConfigType;
                var loadedParams = _deviceConfigInfo.m_sensor.getCurrentParams();
                if (loadedParams == null) return getWebService().getNotifyJObject(TranslationManager.Default.tf("_.remote.config.notify.cannotAccessDeviceParams"), BaseWebService.NOTIFY_TYPE.ERROR);
                bool hasChanges = false;
                switch (globalProtocol.ToUpper())
                {
                    case "FTP":
                        hasChanges = FixFtpConsistency(loadedParams);
                        break;
                    case "HTTP":
                        hasChanges = FixHttpConsistency(loadedParams);
                        break;
                    case "MQTT":
                        hasChanges = FixMqttConsistency(loadedParams);
                        break;
                }
                if (hasChanges)
                {
                    loadConfiguration();
                    return getWebService().getNotifyJObject(TranslationManager.Default.tf("_.remote.config.notify.configSynchronizedSuccessfully", globalProtocol), BaseWebService.NOTIFY_TYPE.SUCCESS);
                }
                else
                {
                    return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.noModificationNeeded"), BaseWebService.NOTIFY_TYPE.INFO);
                }
            }
            catch (Exception ex)
            {
                return getWebService().getNotifyJObject(TranslationManager.Default.tf("_.remote.config.notify.correctionError", ex.Message), BaseWebService.NOTIFY_TYPE.ERROR);
            }
        }

        /// <summary>
        /// Forgets the sent-config history entry for this device and protocol, so the pending
        /// status and its message disappear on the next refresh.
        /// </summary>
        private JToken clearHistory(IJIWebSocketProtocol wsp)  // Effacer l'historique des configurations envoyées
        {
            try
            {
                removeSentConfig();
                clearMessages(false, true);
                refreshState(false);

                return getWebService().getNotifyJObject(TranslationManager.Default.t("_.remote.config.notify.configHistoryCleared"), BaseWebService.NOTIFY_TYPE.SUCCESS);
            }
            catch (Exception ex)
            {
                return getWebService().getNotifyJObject(TranslationManager.Default.tf("_.remote.config.notify.error", ex.Message), BaseWebService.NOTIFY_TYPE.ERROR);
            }
        }

        /// <summary>
        /// Each setValue returning true counts as a change. Passive and secure are written as "1"
        /// unless the setting is exactly "false"; for example, a missing setting gives "1".
        /// </summary>
        private bool FixFtpConsistency(IDeviceParams iDeviceSettings)
        {
            bool hasChanges = false;
            try
            {
                var templatedParams = iDeviceSettings.getTemplatedParams();
                if (templatedParams.setValue("send.ftpConfigServer", Settings.Instance.getConfigValue("ftpConfigServer"), true))
                    hasChanges = true;
                if (templatedParams.setValue("send.ftpConfigUser", Settings.Instance.getConfigValue("ftpConfigUser"), true))
                    hasChanges = true;
                if (templatedParams.setValue("send.ftpConfigPassword", Settings.Instance.getConfigValueSecure("ftpConfigPassword"), true))
                    hasChanges = true;
                if (templatedParams.setValue("send.ftpConfigUserSubDir", Settings.Instance.getConfigValue("ftpConfigUserSubDir"), true))
                    hasChanges = true;
                string passiveValue = Settings.Instance.getConfigValue("ftpConfigPassive") != "false" ? "1" : "0";
                if (templatedParams.setValue("send.ftpConfigPassive", passiveValue, true))
                    hasChanges = true;
                string secureValue = Settings.Instance.getConfigValue("ftpConfigSecure") != "false" ? "1" : "0";
                if (templatedParams.setValue("send.ftpConfigSecure", secureValue, true))
                    hasChanges = true;
                string wildcardValue = Settings.Instance.FTPAllowListWildcards ? "1" : "0";
                if (templatedParams.setValue("FTP_WILDCARDS", wildcardValue, true))
                    hasChanges = true;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur synchronisation FTP: " + ex.Message);
            }
            return hasChanges;
        }

        /// <summary>
        /// The config URI falls back to "/devices" when the setting is missing.
        /// </summary>
        private bool FixHttpConsistency(IDeviceParams iDeviceSettings)
        {
            bool hasChanges = false;
            try
            {
                var templatedParams = iDeviceSettings.getTemplatedParams();
                if (templatedParams.setValue("send.httpConfigServer", Settings.Instance.HttpServer, true))
                    hasChanges = true;
                if (templatedParams.setValue("send.httpConfigPort", Settings.Instance.HttpPort.ToString(), true))
                    hasChanges = true;
                string secureValue = Settings.Instance.HttpSecure ? "1" : "0";
                if (templatedParams.setValue("send.httpConfigSecure", secureValue, true))
                    hasChanges = true;
                if (templatedParams.setValue("send.httpConfigUri", Settings.Instance.getConfigValue("httpConfigUri") ?? "/devices", true))
                    hasChanges = true;
                if (templatedParams.setValue("send.httpConfigApiKey", Settings.Instance.GetDecryptedHttpApiKey(), true))
                    hasChanges = true;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur synchronisation HTTP: " + ex.Message);
            }
            return hasChanges;
        }

        /// <summary>
        /// The MQTT timeout is written to both send.mqttConfigTimeout and MQTT_TIMEOUT.
        /// </summary>
        private bool FixMqttConsistency(IDeviceParams iDeviceSettings)
        {
            bool hasChanges = false;
            try
            {
                var templatedParams = iDeviceSettings.getTemplatedParams();
                if (templatedParams.setValue("send.mqttConfigServer", Settings.Instance.MqttServer, true))
                    hasChanges = true;
                if (templatedParams.setValue("send.mqttConfigPort", Settings.Instance.MqttPort.ToString(), true))
                    hasChanges = true;
                string secureValue = Settings.Instance.MqttSecure ? "1" : "0";
                if (templatedParams.setValue("send.mqttConfigSecure", secureValue, true))
                    hasChanges = true;
                if (templatedParams.setValue("send.mqttConfigClientId", Settings.Instance.MqttClientId, true))
                    hasChanges = true;
                if (templatedParams.setValue("send.mqttConfigTopicPrefix", Settings.Instance.MqttTopicPrefix, true))
                    hasChanges = true;
                if (templatedParams.setValue("send.mqttConfigTimeout", Settings.Instance.MqttTimeout.ToString(), true))
                    hasChanges = true;
                if (templatedParams.setValue("send.mqttConfigQos", Settings.Instance.MqttQos, true))
                    hasChanges = true;
                if (templatedParams.setValue("MQTT_TIMEOUT", Settings.Instance.MqttTimeout.ToString(), true))
                    hasChanges = true;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur synchronisation MQTT: " + ex.Message);
            }
            return hasChanges;
        }

        /// <summary>
        /// Shows Testing/Searching at once, then runs testConnection and, on success,
        /// retrieveDeviceInfo, both synchronously on the calling thread. Any failure leaves the
        /// page on Failed/Unknown. The final push is skipped once cancellation is raised.
        /// </summary>
        private void startConnectionTest() // démarre la vérification de la connexion et la récupération des informations du capteur
        {
            if (_deviceConfigInfo == null) return;

            _connectionStatus = ConnectionStatus.Testing;
            _deviceFoundStatus = DeviceFoundStatus.Searching;
            sendStateOnUiThread();

            try
            {
                if (_refreshCancelled) return;

                bool connectionOk = testConnection();
                if (connectionOk)
                {
                    retrieveDeviceInfo();
                }
                else
                {
                    _connectionStatus = ConnectionStatus.Failed;
                    _deviceFoundStatus = DeviceFoundStatus.Unknown;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur lors du test de connexion: " + ex.Message);
                _connectionStatus = ConnectionStatus.Failed;
                _deviceFoundStatus = DeviceFoundStatus.Unknown;
            }

            if (!_refreshCancelled)
            {
                sendStateOnUiThread();
            }
        }

        /// <summary>
        /// Asks the server, in order, whether the device exists, for its info, and for its last
        /// config. It then checks for an identical package and for modem changes. The status
        /// becomes Found only when every call succeeds; a missing device or an error gives NotFound
        /// with a level-8 message.
        /// </summary>
        private void retrieveDeviceInfo()
        {
            if (_currentConnection == null) return;
            if (_refreshCancelled) return;

            // Removes every connection message, including the success line testConnection has just
            // added.
            clearMessages(true, false);
            _deviceFoundStatus = DeviceFoundStatus.RetrievingInfo;
            addConnectionMessage(0, TranslationManager.Default.t("_.remote.config.connection.retrievingInfo"));
            sendStateOnUiThread();

            try
            {
                if (_refreshCancelled) return;

                if (!_currentConnection.CheckDeviceExists())
                {
                    _deviceFoundStatus = DeviceFoundStatus.NotFound;
                    addConnectionMessage(8, TranslationManager.Default.t("_.remote.config.connection.deviceNotFoundOnServer"));
                }
                else
                {
                    addConnectionMessage(0, TranslationManager.Default.t("_.remote.config.connection.deviceFoundOnServer"));

                    var deviceInfo = _currentConnection.GetDeviceInfo();
                    if (deviceInfo != null)
                    {
                        if (deviceInfo.LastSeen.HasValue)
                        {
                            addConnectionMessage(0, TranslationManager.Default.tf("_.remote.config.connection.lastActivity", formatDate(deviceInfo.LastSeen.Value, false)));
                        }

                        addConnectionMessage(0, TranslationManager.Default.tf("_.remote.config.connection.onlineStatus", deviceInfo.IsOnline ? "Oui" : "Non"));
                    }

                    // Vérifier s'il existe une configuration récente
                    var lastConfig = _currentConnection.GetLastConfig();
                    if (lastConfig != null)
                    {
                        var devicePath = DeviceUtilities.getDevicePath(_deviceConfigInfo.m_sensor);
                        if (devicePath == null)
                        {
                            devicePath = Path.Combine(DeviceUtilities.getSavedSensorsDataPath(), _deviceConfigInfo.m_sn);
                        }
                        if (File.Exists(Path.Combine(devicePath, lastConfig.Name)))
                        {
                            // La dernière config est déjà présente dans le répertoire de l'appareil
                            addConnectionMessage(0, TranslationManager.Default.tf("_.remote.config.connection.lastConfigPresent", lastConfig.Name, formatDate(lastConfig.Date, false)));
                        }
                        else
                        {
                            // A server config missing from the local folder is offered with the
                            // download-config action.
                            addConnectionMessage(1, TranslationManager.Default.tf("_.remote.config.connection.lastConfig", lastConfig.Name, formatDate(lastConfig.Date, false)), null, "download-config");
                        }
                        checkConfigExists(lastConfig);
                        checkModemChange();
                    }
                    else
                    {
                        addConnectionMessage(RemoteConfigMessageType.NoConfigOnServer, 3, TranslationManager.Default.t("_.remote.config.connection.noConfigOnServer"));
                    }

                    _deviceFoundStatus = DeviceFoundStatus.Found;
                }
                return;
            }
            catch (RemoteConnectionException ex)
            {
                if (ex.ErrorCode == "DEVICE_NOT_FOUND")
                {
                    _deviceFoundStatus = DeviceFoundStatus.NotFound;
                    if (_deviceConfigInfo != null)
                    {
                        _deviceConfigInfo.m_loadingStatus = ConfigStatus.Error;
                    }
                    addConnectionMessage(8, TranslationManager.Default.tf("_.remote.config.connection.deviceNotFoundOnServerProtocol", _currentConnection.ProtocolName));
                }
                else
                {
                    addConnectionMessage(8, "Erreur de protocole lors de la récupération d'informations: " + ex.Message);
                }
                return;
            }
            catch (Exception ex)
            {
                _deviceFoundStatus = DeviceFoundStatus.NotFound;
                addConnectionMessage(8, TranslationManager.Default.tf("_.remote.config.connection.protocolErrorRetrievingInfo", ex.Message));
                Trace.TraceError("Erreur inattendue lors de la récupération d'informations: " + ex.Message);
                return;
            }
            finally
            {
                // A status left as RetrievingInfo by cancellation becomes Unknown so the page does
                // not keep showing a spinner.
                if (_refreshCancelled && _deviceFoundStatus == DeviceFoundStatus.RetrievingInfo)
                {
                    _deviceFoundStatus = DeviceFoundStatus.Unknown;
                }
                if (!_refreshCancelled)
                {
                    sendStateOnUiThread();
                }
            }
        }

        /// <summary>
        /// Sending needs all of the following: device info, an Active connection, a device Found on
        /// the server, files to send, a master SN when one is required, and no blocking messages.
        /// </summary>
        private bool canSendConfig()
        {
            return _deviceConfigInfo != null && _connectionStatus == ConnectionStatus.Active && _deviceFoundStatus == DeviceFoundStatus.Found && hasSendableConfig() && !isMissingMaster() && canEnableSend();
        }

        private bool canTestConfig()
        {
            return _deviceConfigInfo != null && _deviceConfigInfo.m_loadingStatus == ConfigStatus.Ready;
        }

        /// <summary>
        /// Data download is refused for MQTT; before a connection exists, the configured protocol
        /// name decides.
        /// </summary>
        private bool canRetrieveData()
        {
            // Le téléchargement des données n'est pas disponible en MQTT
            if (_currentConnection != null)
                return !String.Equals(_currentConnection.ProtocolName, "MQTT", StringComparison.OrdinalIgnoreCase);
            else
                return !String.Equals(Settings.Instance.RemoteConfigType, "MQTT", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The history is looked up by SN and the current protocol, so switching protocol shows a
        /// different entry.
        /// </summary>
        public com.zalrenex.welrilio.remote.RemoteConfigSentInfo getLastSentConfig()
        {
            if (_deviceConfigInfo?.m_sn == null) return null;
            return com.zalrenex.welrilio.remote.RemoteConfigHistory.Instance.getSentConfig(_deviceConfigInfo.m_sn, _currentConnection?.ProtocolName);
        }

        public List<com.zalrenex.welrilio.remote.RemoteConfigSentInfo> getSentConfigs()
        {
            if (_deviceConfigInfo?.m_sn == null) return new List<com.zalrenex.welrilio.remote.RemoteConfigSentInfo>();
            return com.zalrenex.welrilio.remote.RemoteConfigHistory.Instance.getSentConfigs(_deviceConfigInfo.m_sn);
        }

        /// <summary>
        /// Uploaded, Downloaded and Started count as pending; any other status, or no entry at all,
        /// does not.
        /// </summary>
        public bool hasPendingUpdates()
        {
            if (_deviceConfigInfo?.m_sn == null) return false;
            var sentConfig = getLastSentConfig();
            if (sentConfig == null) return false;
            return sentConfig.Status == com.zalrenex.welrilio.remote.ConfigUpdateStatus.Uploaded ||
                   sentConfig.Status == com.zalrenex.welrilio.remote.ConfigUpdateStatus.Downloaded ||
                   sentConfig.Status == com.zalrenex.welrilio.remote.ConfigUpdateStatus.Started; // en attente application par le capteur apres envoi
        }

        public void updateConfigStatus(com.zalrenex.welrilio.remote.ConfigUpdateStatus status, string message = null)
        {
            if (_deviceConfigInfo?.m_sn == null || _currentConnection == null) return;
            com.zalrenex.welrilio.remote.RemoteConfigHistory.Instance.updateConfigStatus(_deviceConfigInfo.m_sn, _currentConnection.ProtocolName, status, message);
        }

        public void removeSentConfig()
        {
            if (_deviceConfigInfo?.m_sn == null || _currentConnection == null) return;
            com.zalrenex.welrilio.remote.RemoteConfigHistory.Instance.removeSentConfig(_deviceConfigInfo.m_sn, _currentConnection.ProtocolName);
        }

        /// <summary>
        /// Adds a level-3 PendingStatus message with the clear-history action while an update is
        /// pending, and removes it otherwise. refresh() clears config messages first, so the text
        /// is rebuilt from the current status on each refresh.
        /// </summary>
        private void updateConfigHistoryMessages()  // Met à jour le message de configuration en attente
        {
            try
            {
                if (_deviceConfigInfo?.m_sn == null) return;
                var config = getLastSentConfig();
                if (config == null) return;

                var state = config.Status;
                if (hasPendingUpdates())
                {
                    string statusMessage = $"Configuration en attente: {state}";
                    if (!string.IsNullOrEmpty(config.LastMessage))
                    {
                        statusMessage += " - " + config.LastMessage;
                    }

                    if (!_messages.Any(m => m.Type.Equals(RemoteConfigMessageType.PendingStatus)))
                    {
                        addConfigMessage(RemoteConfigMessageType.PendingStatus, 3, statusMessage, null, "clear-history");
                    }
                }
                else
                {
                    _messages.RemoveAll(m => m.Type.Equals(RemoteConfigMessageType.PendingStatus));
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Erreur lors du rafraîchissement de l'historique: " + ex.Message);
            }
        }

        private void checkConfigStatus()  // Vérification du statut de la dernière configuration envoyée
        {
            try
            {
                if (_deviceConfigInfo?.m_sn == null) return;

                var lastConfig = getLastSentConfig();
                if (lastConfig == null) return;

                // Utiliser le service de vérification du statut
                com.zalrenex.welrilio.remote.RemoteConfigHistory.Instance.checkConfigStatusByProtocol(lastConfig);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur lors de la vérification forcée du statut: " + ex.Message);
            }
        }

        /// <summary>
        /// Looks for the device in three places: in memory, then the last good config saved within
        /// 60 days, then a full load. A cancelled password prompt is passed to the caller; other
        /// errors are logged and give null.
        /// </summary>
        public CDevice GetDeviceFromSn(string sn)
        {
            // 1) Equipement deja charge en memoire
            // 2) Derniere configuration valide sur disque
            // 3) Chargement complet de l'equipement
            try
            {
                var byMemory = ControllerServices.getInstance().getDevice(sn, false);
                if (byMemory != null)
                {
                    return byMemory;
                }

                var lastGoodKnown = SavedFilesManager.DEFAULT.getLastGoodConfig(sn, DateTime.Now.AddDays(-60));
                if (lastGoodKnown != null)
                {
                    return new CDeviceWeb(lastGoodKnown);
                }

                return ControllerServices.getInstance().getDevice(sn, true);
            }
            catch (DevicePasswordCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur lors de la récupération du CDevice pour " + sn + ": " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Uses the saved path of the device if it has one. Otherwise it builds one under the
        /// saved-sensors folder from the device id and name; for example, id "X1" with name "Pump"
        /// gives ".../X1 Pump", and an empty name gives ".../X1".
        /// </summary>
        private string getDevicePath()  // Déterminer le chemin du capteur
        {
            var savedDefaultPath = DeviceUtilities.getDevicePath(_deviceConfigInfo.m_sensor);
            if (savedDefaultPath == null)
            {
                savedDefaultPath = DeviceUtilities.getSavedSensorsDataPath();
                var deviceName = DeviceUtilities.getNormalizedPathString(_deviceConfigInfo.m_sensor.getDeviceInfos().getName());
                if (!string.IsNullOrEmpty(deviceName))
                {
                    deviceName = " " + deviceName;
                }
                savedDefaultPath = System.IO.Path.Combine(savedDefaultPath, _deviceConfigInfo.m_sensor.getDeviceId() + deviceName);
            }
            return savedDefaultPath;
        }

        /// <summary>
        /// From a pool thread the push is posted to the view with BeginInvoke and does not wait.
        /// Without a view, or when already on the UI thread, it calls sendState directly.
        /// </summary>
        private void sendStateOnUiThread()  // Marshalle sendState() sur UI si controller encore actif
        {
            if (!isPageAlive()) return;
            try
            {
                VGenericPage view = tryGetLiveView();
                if (view != null && view.InvokeRequired)
                {
                    view.BeginInvoke(new MethodInvoker(delegate() { sendState(); }));
                    return;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("sendStateOnUiThread: " + ex.Message);
                return;
            }
            sendState();
        }

        /// <summary>
        /// Binds the controller to a device and reopens it. A different device clears messages,
        /// validations, statuses, cache and connection first. Whenever the device is not null, it
        /// reloads the device info, sets the editable SN and builds a new connection.
        /// </summary>
        public void setDevice(ICDevice device)
        {
            _disposed = false;
            _pageOpen = true;
            _refreshCancelled = false;
            var oldDevice = _device;
            if (oldDevice != device)
            {
                clearMessages(true, true);
                ClearValidatedMessages();
                resetAllStatuses();
                InvalidateCache();
                if (_currentConnection != null)
                {
                    _currentConnection = null;
                }
                _cachedConnection = null;
                // Retirer le handler a chaque changement de device
                RemoteConfigHistory.Instance.ConfigStatusChanged -= OnRemoteConfigStatusChanged;
            }

            _device = device;

            if (_device != null)
            {
                reloadFiles();

                if (_deviceConfigInfo != null)
                {
                    _currentDeviceSn = _deviceConfigInfo.m_sn;
                }
                else
                {
                    _currentDeviceSn = _device.getDeviceId();
                }
                initializeProtocol();
            }
        }

        /// <summary>
        /// Returns every status the page shows to Unknown and clears the dates, so stale values
        /// from an earlier device or run are not shown.
        /// </summary>
        private void resetAllStatuses()
        {
            _connectionStatus = ConnectionStatus.Unknown;
            _deviceFoundStatus = DeviceFoundStatus.Unknown;
            _lastConfigDate = null;
            _lastLogDate = null;
            _lastConfigStatus = LoadingStatus.Unknown;
            _lastLogStatus = LoadingStatus.Unknown;
        }

        /// <summary>
        /// Clears connection messages, shows a unique "testing" line, and calls TestConnection on
        /// the current connection. Success sets Active and adds a unique ConnectionSuccessful line.
        /// Failure or an exception sets Failed with a level-8 message, worded apart when the server
        /// reports DEVICE_NOT_FOUND.
        /// </summary>
        private bool testConnection()  // Test de la connexion au serveur
        {
            if (_currentConnection == null) return false;

            clearMessages(true, false);

            try
            {
                addConnectionMessage(RemoteConfigMessageType.Info, 0, TranslationManager.Default.tf("_.remote.config.connection.testingConnection", _currentConnection.ProtocolName), null, null, true);
                sendState();

                if (_currentConnection.TestConnection())
                {
                    _connectionStatus = ConnectionStatus.Active;
                    addConnectionMessage(RemoteConfigMessageType.ConnectionSuccessful, 0, TranslationManager.Default.tf("_.remote.config.connection.connectionSuccessful", _currentConnection.ProtocolName), null, null, true);
                    sendState();
                    return true;
                }

                _connectionStatus = ConnectionStatus.Failed;
                addConnectionMessage(8, TranslationManager.Default.tf("_.remote.config.connection.connectionFailed", _currentConnection.ProtocolName));
                return false;
            }
            catch (RemoteConnection.RemoteConnectionException ex)
            {
                _connectionStatus = ConnectionStatus.Failed;
                // Check if it's a specific "device not found" error
                if (ex.ErrorCode == "DEVICE_NOT_FOUND")
                {
                    addConnectionMessage(8, TranslationManager.Default.tf("_.remote.config.connection.deviceNotFoundOnServerProtocolTest", _currentConnection.ProtocolName));
                }
                else
                {
                    addConnectionMessage(8, TranslationManager.Default.tf("_.remote.config.connection.protocolErrorTest", _currentConnection.ProtocolName, ex.Message));
                }
                return false;
            }
            catch (Exception ex)
            {
                _connectionStatus = ConnectionStatus.Failed;
                addConnectionMessage(8, TranslationManager.Default.tf("_.remote.config.connection.protocolErrorTest", _currentConnection.ProtocolName, ex.Message));
                Trace.TraceError("Erreur inattendue lors du test de connexion: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Builds _deviceConfigInfo from the device id, taken from the device or else from its
        /// model, and the last good config saved within 60 days. Without an id it uses "unknown",
        /// and after an unexpected error it uses "error". A cancelled password prompt is passed to
        /// the caller.
        /// </summary>
        private void reloadFiles()  // recharge les fichiers associés au capteur
        {
            try
            {
                string deviceId = _device.getDeviceId();
                if (string.IsNullOrEmpty(deviceId))
                {
                    var deviceModel = _device.getDeviceModel();
                    deviceId = deviceModel?.getDeviceId();
                }

                if (string.IsNullOrEmpty(deviceId))
                {
                    var deviceModel = _device.getDeviceModel();
                    if (deviceModel != null)
                    {
                        _deviceConfigInfo = new DeviceConfigInfo("unknown", null, deviceModel);
                        _currentDeviceSn = "unknown";
                    }
                    return;
                }

                var deviceInfo = _device.getDeviceModel();
                ConfigFileInfo savedFile = null;

                try
                {
                    savedFile = SavedFilesManager.DEFAULT.getLastGoodConfigFile(deviceId, DateTime.Now.AddDays(-60));
                }
                catch (DevicePasswordCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceWarning($"Impossible de récupérer la dernière configuration pour {deviceId}: {ex.Message}");
                }

                _deviceConfigInfo = new DeviceConfigInfo(deviceId, savedFile, deviceInfo);
                _currentDeviceSn = deviceId;

                // Charger la configuration après l'initialisation du device
                loadConfiguration();
            }
            catch (DevicePasswordCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Erreur lors de l'initialisation de l'équipement: {ex.Message}");

                // Créer une config minimale avec ce qui est disponible
                try
                {
                    var deviceModel = _device.getDeviceModel();
                    if (deviceModel != null)
                    {
                        _deviceConfigInfo = new DeviceConfigInfo("error", null, deviceModel);
                        _currentDeviceSn = "error";
                    }
                }
                catch (Exception fallbackEx)
                {
                    Trace.TraceError($"Impossible de créer un DeviceConfigInfo minimal: {fallbackEx.Message}");
                }
            }
        }

        /// <summary>
        /// Looks in the server's config list for "m" + the current _configHash + ".zip" and adds a
        /// level-1 SameConfigExists message when found. The hash is whatever the last
        /// createConfigZip computed.
        /// </summary>
        private void checkConfigExists(RemoteFileInfo lastConfig)
        {
            try
            {
                if (_device == null) return;
                var deviceModel = _device.getDeviceModel();
                if (deviceModel == null) return;
                if (_currentConnection == null) return;

                // Vérifier si la configuration actuelle existe déjà sur le serveur
                var files = _currentConnection.ListConfigs();
                string filename = "m" + _configHash + ".zip";
                var existingFile = files?.FirstOrDefault(f => f.Name == filename);
                if (existingFile != null)
                {
                    addConnectionMessage(RemoteConfigMessageType.SameConfigExists, 1, TranslationManager.Default.tf("_.remote.config.connection.sameConfigExists", filename));
                    sendState();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur lors de la vérification de l'existence de configuration: " + ex.Message);
            }
        }

        /// <summary>
        /// True only when a local file with the server config's name exists and its write time is
        /// not older than the server date. For example, a local file dated 10:00 against a server
        /// date of 09:59 counts as up to date.
        /// </summary>
        private bool isLocalConfigUpToDate(RemoteFileInfo lastConfig)  // vérifie s'il un fichier équivalent existe déjà localement
        {
            try
            {
                if (lastConfig == null) { return false; }
                var device = _deviceConfigInfo?.m_sensor;
                if (device == null) { return false; }
                // Récupérer le chemin de destination
                var devicePath = DeviceUtilities.getDevicePath(_deviceConfigInfo.m_sensor);
                if (string.IsNullOrEmpty(devicePath))
                {
                    return false;
                }
                var localPath = Path.Combine(devicePath, lastConfig.Name);
                if (File.Exists(localPath))
                {
                    var localModifiedDate = File.GetLastWriteTime(localPath);
                    var serverModifiedDate = lastConfig.Date;
                    return localModifiedDate >= serverModifiedDate;
                }
                return false;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur lors de la vérification de l'existence locale de la configuration: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Compares the server's last config with the local one. It skips the comparison when there
        /// are no params, when force-modem is on or when the firmware version is unknown. After
        /// loading the remote package, it copies the local params into it so that only differences
        /// in generated files remain. No difference gives a level-4 SameConfigExists; a changed
        /// communication file gives a level-8 ModemChange, which blocks sending until force-modem
        /// is turned on.
        /// </summary>
        private void checkModemChange() // detection des changements modem par rapport à la config distante
        {
            try
            {
                var device = _device?.getDeviceModel();
                if (device == null) return;

                // Pas de comparaison si le device local n'a pas de parametres
                if (!hasParamBlocks(device.getCurrentParams()) && !hasLoadedParamBlocks(device))
                {
                    return;
                }

                // si l'utilisateur a deja active le force modem-config, ou sans
                // version de firmware, inutile de comparer
                if (_forceModemConfig || device.getDeviceState().FirmwareCardVersion == null)
                {
                    return;
                }

                // Récupérer la dernière config distante
                var remoteConfigInfo = _currentConnection?.GetLastConfig();
                if (remoteConfigInfo == null) return;

                var remoteConfigContent = _currentConnection.GetFile(remoteConfigInfo.Name, remoteConfigInfo.Path);
                if (remoteConfigContent == null || remoteConfigContent.Length == 0) return;
                if (_device.getDeviceModel() != null
                    && _device.getDeviceModel().getDeviceState() != null
                    && _device.getDeviceModel().getDeviceState().IsPasswordProtected)
                {
                    // For a password-protected device, the local file's password is stored under
                    // the remote file's key when none is remembered for it yet, so the remote zip
                    // can be read without a prompt.
                    var deviceKey = Crypto.GetPasswordManagerKey(_device.getDeviceModel().getDeviceId(), remoteConfigInfo.Name);
                    if (DevicePasswordManager.TryGetPasswordFromMemory(deviceKey) == null
                        && _device.getDeviceModel().isLoadedDevice()
                        && _device.getDeviceModel().getOriginFilePath() != null)
                    {
                        var localPassword = DevicePasswordManager.GetPassword(
                            Crypto.GetPasswordManagerKey(_device.getDeviceModel().getDeviceId(), _device.getDeviceModel().getOriginFilePath()),
                            false,
                            null);
                        // Reprendre le mot de passe local uniquement s'il est connu
                        if (localPassword != null)
                        {
                            var remoteisEncrypted = DevicePasswordManager.IsRemembered(deviceKey);
                            DevicePasswordManager.SetPassword(deviceKey, localPassword, remoteisEncrypted);
                        }
                    }
                }
                var remoteDevice = DeviceUtilities.ReadDeviceFromZip(
                    DeviceUtilities.getZipContent(new MemoryStream(remoteConfigContent), _deviceConfigInfo.m_sn, remoteConfigInfo.Name, MemoryFile.Origin.Ftp),
                    remoteConfigInfo.Name, null, true);

                if (remoteDevice != null)
                {
                    // On remplace les parametres du device distant par ceux du device local
                    // pour eliminer les differences generees par l'evolution de la structure
                    remoteDevice.getCurrentParams().fromDictionary(device.getCurrentParams().toDictionary());
                    var differences = remoteDevice.changedFiles();

                    if (differences == null || differences.Length == 0)
                    {
                        addConfigMessage(RemoteConfigMessageType.SameConfigExists, 4, TranslationManager.Default.t("_.remote.config.noDifferenceWithRemoteConfig"));
                        return;
                    }

                    foreach (var file in differences)
                    {
                        // Fichiers de communication modifiés
                        if (file.getFullName().EndsWith("modem.ini")
                            || file.getFullName().EndsWith("net.ini")
                            || file.getFullName().EndsWith("http.ini")
                            || file.getFullName().EndsWith("xfer.sh")
                            || file.getFullName().EndsWith("mqtt.ini"))
                        {
                            addConfigMessage(RemoteConfigMessageType.ModemChange, 8, TranslationManager.Default.t("_.remote.config.sendConfigModified"));
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Erreur lors de la vérification des modifications modem: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the server's last config and last log dates, pushing state after each step so the
        /// page shows progress. The last log also gets a level-1 connection message. An error marks
        /// both as Error.
        /// </summary>
        private void updateLastDates()  // Met à jour les dates de dernière configuration et de dernier log
        {
            try
            {
                if (_currentConnection == null) return;

                _lastConfigStatus = LoadingStatus.Loading;
                sendState();

                var lastConfig = _currentConnection.GetLastConfig();
                if (lastConfig != null)
                {
                    _lastConfigDate = lastConfig.Date;
                    _lastConfigStatus = LoadingStatus.Loaded;
                    Trace.TraceInformation(string.Format("Dernière configuration: {0} ({1:dd/MM/yyyy HH:mm})", lastConfig.Name, lastConfig.Date));
                }
                else
                {
                    _lastConfigDate = null;
                    _lastConfigStatus = LoadingStatus.NotFound;
                    Trace.TraceInformation("Aucune configuration trouvée sur le serveur");
                }
                sendState();

                var lastLog = _currentConnection.GetLastLog();
                if (lastLog != null)
                {
                    _lastLogDate = lastLog.Date;
                    _lastLogStatus = LoadingStatus.Loaded;
                    // Les listings FTP ne donnent pas l'heure des fichiers des années précédentes
                    bool dateOnly = _currentConnection != null
                        && string.Equals(_currentConnection.ProtocolName, "FTP", StringComparison.OrdinalIgnoreCase)
                        && lastLog.Date.Year != DateTime.Now.Year;
                    string dateText = formatDate(lastLog.Date, false, dateOnly);
                    Trace.TraceInformation("Dernier log: " + lastLog.Name + " (" + dateText + ")");
                    addConnectionMessage(1, TranslationManager.Default.tf("_.remote.config.connection.lastLog", lastLog.Name, dateText));
                }
                else
                {
                    _lastLogDate = null;
                    _lastLogStatus = LoadingStatus.NotFound;
                    Trace.TraceInformation("Aucun log trouvé sur le serveur");
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur lors de la mise à jour des dates: " + ex.Message);
                _lastConfigStatus = LoadingStatus.Error;
                _lastLogStatus = LoadingStatus.Error;
            }
            finally
            {
                sendState();
            }
        }

        private string formatDate(DateTime? date, bool includeTime = true, bool useShortDateFormat = false)
        {
            if (!date.HasValue) return null;
            return formatDate(date.Value, includeTime, useShortDateFormat);
        }

        /// <summary>
        /// Formats with the current culture. includeTime chooses the long time pattern, otherwise
        /// the short one, so the time is still shown. For example, en-US with includeTime=false
        /// gives "M/d/yyyy h:mm tt". useShortDateFormat gives the date alone.
        /// </summary>
        private string formatDate(DateTime date, bool includeTime = true, bool useShortDateFormat = false)
        {
            var culture = CultureInfo.CurrentCulture;
            var dtfi = culture.DateTimeFormat;

            if (useShortDateFormat)
                return date.ToString(dtfi.ShortDatePattern, culture);

            string timePattern = includeTime ? dtfi.LongTimePattern : dtfi.ShortTimePattern;
            return date.ToString(dtfi.ShortDatePattern + " " + timePattern, culture);
        }

        /// <summary>
        /// Elapsed time since the last log, measured against the local clock; null when no log date
        /// is known.
        /// </summary>
        private string getElapsedTimeString()
        {
            if (!_lastLogDate.HasValue) return null;
            TimeSpan delta = DateTime.Now - _lastLogDate.Value;
            return getElapsedTimeString(delta);
        }

        /// <summary>
        /// Picks the largest unit that fits. For example, 45 s gives "less than a minute", 90 min
        /// gives the one-hour-and-minutes text with 30, 5 h gives hours with 5, and 26.5 h gives
        /// the one-day-and-hours text with 2. Remainders of zero use the shorter texts.
        /// </summary>
        private string getElapsedTimeString(TimeSpan delta)
        {
            if (delta.TotalMinutes < 1)
                return TranslationManager.Default.t("_.remote.config.elapsed.lessThanMinute");

            if (delta.TotalMinutes < 60)
            {
                int minutes = (int)delta.TotalMinutes;
                return minutes == 1
                    ? TranslationManager.Default.t("_.remote.config.elapsed.oneMinute")
                    : TranslationManager.Default.tf("_.remote.config.elapsed.minutes", minutes.ToString());
            }

            if (delta.TotalHours < 24)
            {
                int hours = (int)delta.TotalHours;
                int minutes = delta.Minutes;
                if (hours == 1)
                {
                    return minutes == 0
                        ? TranslationManager.Default.t("_.remote.config.elapsed.oneHour")
                        : TranslationManager.Default.tf("_.remote.config.elapsed.oneHourAndMinutes", minutes.ToString());
                }
                return minutes == 0
                    ? TranslationManager.Default.tf("_.remote.config.elapsed.hours", hours.ToString())
                    : TranslationManager.Default.tf("_.remote.config.elapsed.hoursAndMinutes", hours.ToString(), minutes.ToString());
            }

            int days = (int)delta.TotalDays;
            int hoursRemainder = delta.Hours;
            if (days == 1)
            {
                return hoursRemainder == 0
                    ? TranslationManager.Default.t("_.remote.config.elapsed.oneDay")
                    : TranslationManager.Default.tf("_.remote.config.elapsed.oneDayAndHours", hoursRemainder.ToString());
            }
            return hoursRemainder == 0
                ? TranslationManager.Default.tf("_.remote.config.elapsed.days", days.ToString())
                : TranslationManager.Default.tf("_.remote.config.elapsed.daysAndHours", days.ToString(), hoursRemainder.ToString());
        }

        /// <summary>
        /// Builds the package the device applies and sets _configHash. It takes the current files,
        /// drops empty ones, hashes the system and info files together with the send options, and
        /// moves system files into /cfg_&lt;hash&gt;. It then filters the post-change commands into
        /// __update.sh and adds cfg.sh, startup.first and sendOnce99999.sh. Sensitive files are
        /// encrypted before zipping. It returns null when there is no device or on error.
        /// </summary>
        private byte[] createConfigZip()
        {
            try
            {
                var device = _device?.getDeviceModel();
                if (device == null)
                {
                    return null;
                }

                // Récupère les fichiers de la configuration locale
                var files = device.getCurrentParams().toFiles();
                string[] commands = device.getCommandsToDoAfterFilesChange(files, null, false, true, true);
                if (commands == null) commands = new string[0];
                var cmdList = new List<string>(commands);
                bool startupSh = false;
                var fileslist = new List<MemoryFile>(files);
                // CRC16 starts at 0xFFFF over the system and info files in list order, then over
                // the option line. Changing only reconnectSeconds from 7200 to 3600 therefore
                // changes the hash even when the files are the same.
                ushort crc = 0xffff;
                for (int i = 0; i < fileslist.Count; i++)
                {
                    if (fileslist[i].getContent() == null || fileslist[i].getContent().Length == 0)
                    {
                        fileslist.RemoveAt(i--);
                        continue;
                    }

                    // Calcul du hash sur les fichiers system
                    if (fileslist[i].getFullName().StartsWith("/system/", StringComparison.OrdinalIgnoreCase)
                        || fileslist[i].getFullName().StartsWith("/info"))
                    {
                        if (fileslist[i].getFullName().EndsWith("/startup.sh", StringComparison.OrdinalIgnoreCase))
                        {
                            startupSh = true;
                        }
                        crc = ByteUtilities.CRC16_Calc(crc, fileslist[i].getContent(), 0, fileslist[i].getContent().Length);
                    }
                }

                var cfgLine = $"forceModem:{_forceModemConfig};resetSav:{_resetSav};reconnect:{_reconnectSeconds};updateBeforeReset:{_doUpdateBeforeReset};masterSn:{_masterSn ?? ""}";
                var cfgLineArray = UTF8Encoding.UTF8.GetBytes(cfgLine);
                crc = ByteUtilities.CRC16_Calc(crc, cfgLineArray, 0, cfgLineArray.Length);
                _configHash = ByteUtilities.CRC16ToString(crc);

                // Placement des fichiers system dans un sous-répertoire versionné
                for (int i = 0; i < fileslist.Count; i++)
                {
                    if (fileslist[i].getFullName().StartsWith("/system/", StringComparison.OrdinalIgnoreCase))
                    {
                        // System files are moved into /cfg_<hash>, which cfg.sh later moves into
                        // /system after /system has been copied to /system.old.
                        fileslist[i] = new MemoryFile("/cfg_" + _configHash + "/" + fileslist[i].getFileNameOnly(), fileslist[i].getFullName(), fileslist[i]);
                    }
                }

                // Modification des commandes pour tenir compte de la copie dans un répertoire temporaire
                for (int i = 0; i < cmdList.Count; i++)
                {
                    if (!_forceModemConfig)
                    {
                        // Without force-modem, any command containing "modem" or "net" as a
                        // substring is dropped.
                        if (cmdList[i].Contains("modem") || cmdList[i].Contains("net"))
                        {
                            cmdList.RemoveAt(i--);
                            continue;
                        }
                    }
                    // Reset and "periph --off" commands are dropped because cfg.sh ends with its
                    // own reset and startup.first begins with "periph --off --disable".
                    if (cmdList[i].Contains("reset"))
                    {
                        cmdList.RemoveAt(i--);
                        continue;
                    }
                    else if (cmdList[i].Contains("periph --off"))
                    {
                        cmdList.RemoveAt(i--);
                        continue;
                    }
                    else if (_resetSav && cmdList[i].StartsWith("rm /sav/"))
                    {
                        cmdList.RemoveAt(i--);
                        continue;
                    }
                }
                if (cmdList.Count > 0)
                {
                    // __update.sh first moves itself to /tmp, then logs its end and deletes
                    // itself. It runs either from cfg.sh before the reset or from startup.first
                    // after it.
                    cmdList.Insert(0, "mv /system/__update.sh /tmp/__update.sh");
                    cmdList.Add("echo $LOGDATE __update.sh ended " + _configHash + " >> /LOG/cfg.log");
                    cmdList.Add("rm /tmp/__update.sh");
                    fileslist.Add(new MemoryFile("/cfg_" + _configHash + "/__update.sh", StringUtilities.string2Bytes(string.Join("\r\n", cmdList) + "\r\n")));
                }

                // Création du programme de mise a jour
                var cfg_sh = createUpdateScript(startupSh, false, _forceModemConfig);
                // cmd.sh runs /tmp/cfg.sh once the zip has been extracted at the root.
                fileslist.Add(new MemoryFile("/tmp/cfg.sh", StringUtilities.string2Bytes(cfg_sh)));

                // Creation du fichier startup.first
                var language = LanguageFactory.instance.getLanguage(device.getDeviceState());
                bool supportBackup = com.zalrenex.wijilib.DeviceInformations.supportsFlashConfigBackup(GetDeviceSn(), device.getDeviceState());
                bool hasConfigBackupCommands = supportBackup && language is BaseLanguage baseLangCmd && baseLangCmd.hasFlashConfigBackupCommands();
                var startupfirstContent = createStartupFirst(startupSh, false, _reconnectSeconds, _masterSn, language as BaseLanguage, hasConfigBackupCommands);
                fileslist.Add(new MemoryFile("/cfg_" + _configHash + "/startup.first", StringUtilities.string2Bytes(startupfirstContent)));

                if (_reconnectSeconds > 0)
                {
                    // Runs the transfer once, through the master's RF dialog in slave mode, then
                    // removes its own cron entry and itself. startup.first schedules it under cron
                    // id 99999 with the reconnect delay.
                    string crontabContent = "rm /system/crontab99999\r\nsh /system/xfer.sh\r\ncron -u\r\nrm /system/sendOnce99999.sh\r\n";
                    if (_masterSn != null)
                    {
                        crontabContent = "rm /system/crontab99999\r\nrf dialog --command=\"sh /system/xfer.sh\" " + _masterSn + "\r\ncron -u\r\nrm /system/sendOnce99999.sh\r\n";
                    }
                    fileslist.Add(new MemoryFile("/cfg_" + _configHash + "/sendOnce99999.sh", StringUtilities.string2Bytes(crontabContent)));
                }

                // Apres toutes modifications, on bascule les fichiers sensibles a chiffrer dans un
                // fichier chiffre pour le sous-repertoire cfg
                files = CryptoUtilities.GetFilesToWrite(fileslist.ToArray(), device, true);

                // Création du ZIP
                return DeviceUtilities.createDeviceZipFromFiles(files);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Erreur création ZIP config: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds /tmp/cfg.sh: it backs up /system to /system.old, moves the new files into
        /// /system, installs startup.first as the next startup.sh, runs __update.sh before the
        /// reset when requested, and resets. When the device had a startup.sh, it is kept aside as
        /// startup.wait. createConfigZip always passes reset as false.
        /// </summary>
        private string createUpdateScript(bool startupSh, bool reset, bool forceModem)
        {
            var list = new List<string>();
            list.Add("echo $LOGDATE updating config " + _configHash + " >> /LOG/cfg.log");
            if (_masterSn != null)
            {
                list.Add("rm /tmp/cfg.zip");
            }

            if (!reset)
            {
                list.Add("mkdir /system.old");
                list.Add("rm /system.old/*");
                list.Add("mv /system/* /system.old/");
                list.Add("mv /cfg_" + _configHash + "/* /system/");
                list.Add("rmdir /cfg_" + _configHash);
            }

            if (startupSh)
            {
                list.Add("mv /system/startup.sh /system/startup.wait");
            }

            list.Add("mv /system/startup.first /system/startup.sh");
            list.Add("echo $LOGDATE updating config end " + _configHash + " >> /LOG/cfg.log");
            if (_doUpdateBeforeReset)
            {
                list.Add("sh -s /system/__update.sh");
            }
            list.Add("reset");

            return string.Join("\r\n", list) + "\r\n";      // fin de ligne CRLF pour ftp
        }

        /// <summary>
        /// Builds the script that runs once at the next boot. It stops peripherals, removes itself,
        /// optionally wipes /VAR, puts back the original startup.sh, and restores communication
        /// files unless forced or in slave mode. It also runs __update.sh when it was not run
        /// before the reset, archives the new config, sends once, schedules the reconnect and
        /// optionally saves the config to flash.
        /// </summary>
        private string createStartupFirst(bool startupSh, bool reset, int reconnect, string masterSn, com.zalrenex.wijilib.Languages.BaseLanguage language = null, bool configBackup = false)
        {
            var content = new List<string>();
            content.Add("periph --off --disable");
            if (!reset)
            {
                content.Add("rm /system/startup.sh");
            }

            if (_resetSav)
            {
                content.Add("rm /VAR/*");
            }
            if (startupSh)
            {
                content.Add("mv /system/startup.wait /system/startup.sh");
            }
            // Outside force-modem and slave mode, the device keeps the communication files from
            // /system.old in place of the ones just installed.
            if (!_forceModemConfig && masterSn == null)
            {
                content.Add("cp /system.old/modem.ini /system/modem.ini");
                content.Add("cp /system.old/net.ini /system/net.ini");
                content.Add("cp /system.old/xfer.sh /system/xfer.sh");
                content.Add("cp /system.old/http.ini /system/http.ini");
                content.Add("cp /system.old/mqtt.ini /system/mqtt.ini");
            }
            if (!_doUpdateBeforeReset)
            {
                content.Add("sh -s /system/__update.sh");
            }
            // The applied config is archived into /DATA/m_cfg.zip.
            content.Add("zip add -o --root=/ /DATA/m_cfg.zip /SYSTEM/* /info /_nfo /sys.ijsz /epmf.ijsz");
            content.Add("mv -d /DATA/m_cfg.zip /DATA/");
            if (startupSh)
            {
                content.Add("sh /system/startup.sh\r\n");
            }
            content.Add("echo $LOGDATE config updated " + _configHash + " >> /LOG/cfg.log");
            if (masterSn == null)
            {
                content.Add("sh /system/xfer.sh");
            }
            else
            {
                content.Add("rf dialog --command=\"sh /system/xfer.sh\" " + masterSn);
            }
            if (reconnect > 0)
            {
                content.Add("cron -ruc 99999 " + reconnect + " \"sh /SYSTEM/sendOnce99999.sh\"");
            }

            // Sauvegarde des fichiers de configuration sur le flash
            if (configBackup && language != null)
            {
                language.appendFlashConfigBackupSaveCommands(content);
            }

            return string.Join("\r\n", content) + "\r\n";   // fin de ligne CRLF pour ftp
        }

        /// <summary>
        /// True when the device has params holding at least one block and at least one generated
        /// file with content; params without blocks or an error give false.
        /// </summary>
        private bool hasSendableConfig()
        {
            var device = _device?.getDeviceModel();
            if (device?.getCurrentParams() == null)
            {
                return false;
            }

            if (!hasParamBlocks(device.getCurrentParams()) && !hasLoadedParamBlocks(device))
            {
                return false;
            }

            try
            {
                var files = device.getCurrentParams().toFiles();
                return files != null && files.Any(file => file.getContent() != null && file.getContent().Length > 0);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Impossible de verifier la configuration envoyable: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Contents of one cmd.sh: the device's own hash, and a list of slave SN/hash pairs that
        /// the generated script passes on through RF dialog.
        /// </summary>
        public class CommandShInfos
        {
            public string masterHash;
            public List<Doublet<string, string>> slaves = new List<Doublet<string, string>>();

            /// <summary>
            /// Looks up a slave by SN, ignoring case, and returns null when it is absent.
            /// </summary>
            public Doublet<string, string> getSlave(string sn)
            {
                for (int i = 0; i < slaves.Count; i++)
                {
                    if (string.Equals(slaves[i].Key, sn, StringComparison.OrdinalIgnoreCase))
                    {
                        return slaves[i];
                    }
                }
                return null;
            }

            public bool hasSlave(string sn)
            {
                return getSlave(sn) != null;
            }

            /// <summary>
            /// Counts how often a hash is used: once for the master match, plus either the named
            /// slave or every matching slave. For example, master "A" with slaves (S1, A) and (S2,
            /// B) gives 2 for a null SN and hash "A", and 1 for "S2" and hash "A".
            /// </summary>
            public int hasSameConfig(string sn, string configHash)
            {
                int count = 0;
                if (string.Equals(masterHash, configHash, StringComparison.OrdinalIgnoreCase))
                {
                    count++;
                }

                if (sn != null)
                {
                    var slave = getSlave(sn);
                    if (slave != null && string.Equals(slave.Value, configHash, StringComparison.OrdinalIgnoreCase))
                    {
                        return count + 1;
                    }
                    return count;
                }

                for (int i = 0; i < slaves.Count; i++)
                {
                    if (string.Equals(slaves[i].Value, configHash, StringComparison.OrdinalIgnoreCase))
                    {
                        count++;
                    }
                }
                return count;
            }
        }
    }
}
