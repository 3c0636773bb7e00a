/*
 * Runs one WebSocket client session that pushes JSON messages about a base's sensors, interface
 * settings and translations, and shows or hides messages, modals and notifications. The
 * constructor parses the query-string options and subscribes to the application's expert-mode
 * changes and to Settings events, each of which pushes a single-property INFO message; Dispose
 * removes those subscriptions. A static background thread rebuilds the shared sensor list every 20
 * seconds and calls doPeriodicAction on every still-alive service registered through SendInfos.
 * Incoming text frames are parsed under a lock and handed to the overridable treatMessage.
 * setController must run before SendInfos, SendTranslations or updateIsLoading, since they
 * dereference the controller without a null check.
 */
using com.zalrenex.iwindows;
using com.zalrenex.wijilib;
using Localizer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using WebSockets.Common;
using WebSockets.Server.WebSocket;

namespace com.zalrenex.welrilio.view
{
    /// <summary>
    /// Service Web Socket pour l'affichage du Device (les capteurs d'une Base ou des calculs associés à celle-ci)
    /// 
    /// Le Device Panel est composé de deux parties : 
    /// - Une partie interactive, qui agit sur le réseau Wiji associé à la Base, et qui sera marquée comme "GUILayout"
    /// - Une partie informative, qui représente les Etats des composants sur le réseau Wiji, et qui sera marquée comme "GUIState"
    /// </summary>
    public class BaseWebService : WebSocketService, IExpertChangeListener
    {
        /// <summary>
        /// Kept so that OnTextFrame can log every received frame under this service's type.
        /// </summary>
        protected readonly IWebSocketLogger _logger;

        /// <summary>
        /// Parsed options of this connection; only "confId" is read here.
        /// </summary>
        protected NameValueCollection _opts = null;
        protected string _configId = null;
        protected ICWsController _baseController = null;
        /// <summary>
        /// Sensors object last sent to this client, used as the baseline for diffs. It may be the
        /// very object held in the static _devicesList, so code that changes it works on a deep
        /// clone and reassigns the field instead of editing it in place.
        /// </summary>
        protected JObject _lastSentDevices = null;
        /// <summary>
        /// Single thread shared by all instances, created and started in the static constructor.
        /// </summary>
        protected static Thread _periodicActionsThread;
        /// <summary>
        /// Weak references let a service that is no longer referenced be collected without explicit
        /// removal; the array is replaced by a new one each time an actor is added.
        /// </summary>
        protected static WeakReference<BaseWebService>[] _periodicActionsActors = new WeakReference<BaseWebService>[0];

        /// <summary>
        /// Shared sensor list built by getInfosAllSensors, null until the first build completes.
        /// </summary>
        protected static JObject _devicesList=null;

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="tcpClient"></param>
        /// <param name="header"></param>
        /// <param name="logger"></param>
        public BaseWebService(Stream stream, TcpClient tcpClient, string header, IWebSocketLogger logger,string opts)
            : base(stream, tcpClient, header, true, logger)
        {
            _logger = logger;
            // For example "confId=abc&x=1" gives Get("confId") == "abc"; a missing key gives null,
            // and then neither registration nor removal by confId happens.
            _opts = HttpUtility.ParseQueryString(opts);
            _configId= _opts.Get("confId");

            // Every subscription made here is undone in Dispose; expertChanged is the callback for
            // the application listener.
            ControllerServices.getInstance().getApplication().AddListener(this);
            Settings.Instance.LanguageChanged += Instance_LanguageChanged;
            Settings.Instance.ThemeDensityChanged += Instance_ThemeDensityChanged;
            Settings.Instance.ThemeModeChanged += Instance_ThemeModeChanged;
            Settings.Instance.DarkThemeChanged += Instance_DarkThemeChanged;
            Settings.Instance.LightThemeChanged += Instance_LightThemeChanged;
            Trace.TraceInformation("Web Service : Create");
        }

        /// <summary>
        /// Serializes OnTextFrame processing for this instance only; sends from the periodic thread
        /// or from event handlers do not take it.
        /// </summary>
        protected object MyLock = new object();

        /// <summary>
        /// Associe une base aux Web Service Sockets
        /// </summary>
        /// <param name="controller"></param>
        public virtual void setController(ICWsController controller)
        {
            // No null check. OnConnectionOpened sends the initial translations and infos only if
            // this was set before the connection opened.
            _baseController = controller;
        }

        private void Instance_LanguageChanged(object sender, EventArgs e)
        {
            // Each Settings handler pushes one INFO property, so the client updates that value
            // without a full refresh.
            sendInfoMessageString("lang", Settings.Instance.CurrentCulture);
        }

        private void Instance_ThemeDensityChanged(object sender, EventArgs e)
        {
            // true maps to "COMPACT" here and to "dark" in the next handler, the same mapping used
            // by updateInfosUi; the two places must stay in step.
            sendInfoMessageString("uiMode", Settings.Instance.Color_ThemeDensity ? "COMPACT" : "STANDARD");
        }

        private void Instance_ThemeModeChanged(object sender, EventArgs e)
        {
            sendInfoMessageString("themeMode", Settings.Instance.Color_ThemeMode ? "dark" : "light");
        }

        private void Instance_DarkThemeChanged(object sender, EventArgs e)
        {
            sendInfoMessageString("darkTheme", Settings.Instance.Color_DarkTheme);
        }

        private void Instance_LightThemeChanged(object sender, EventArgs e)
        {
            sendInfoMessageString("lightTheme", Settings.Instance.Color_LightTheme);
        }

        static BaseWebService() {
            // Runs once, on first use of the type, before any actor can be added.
            _periodicActionsActors = new WeakReference<BaseWebService>[] { };
            _periodicActionsThread = new Thread(PeriodicRunner);
            // A background thread does not keep the process alive when the foreground threads end.
            _periodicActionsThread.IsBackground = true;
            _periodicActionsThread.Start();
        }

        protected static void AddPeriodicActionsActor(BaseWebService actor) {
            // Fast path: with no entries there can be neither a duplicate nor a dead reference to
            // clean up.
            if (_periodicActionsActors.Length == 0) {
                _periodicActionsActors = new WeakReference<BaseWebService>[] { new WeakReference<BaseWebService>(actor) };
                return;
            }
            // Counts the dead references; when any exist, the list is
            // compacted before the new actor is added.
            int deadCount = 0;
            // A single pass both detects that the actor is already listed, so repeated SendInfos
            // calls register it only once, and counts the dead references.
            for (int i = 0; i < _periodicActionsActors.Length; ++i) {
                BaseWebService was;
                if (_periodicActionsActors[i].TryGetTarget(out was))
                {
                    if (was == actor)
                    {
                        return;
                    }
                }
                else
                {
                    ++deadCount;
                }
            }

            // Example: with [A, dead, B] and new actor C, deadCount is 1, so the list is compacted
            // to [A, B] and then becomes [A, B, C].
            var actors = new List<WeakReference<BaseWebService>>(_periodicActionsActors);
            if (deadCount>0) 
            { 
                for (int i = 0; i < actors.Count;) {
                    BaseWebService was;
                    if (!actors[i].TryGetTarget(out was))
                    {
                        // RemoveAt(i--) followed by ++i leaves i unchanged, so the element that
                        // moved into slot i is checked next instead of being skipped.
                        actors.RemoveAt(i--);
                    }
                    ++i;
                }
            }

            actors.Add(new WeakReference<BaseWebService>(actor));
            // Publishing a new array rather than editing the old one leaves any array already read
            // by the runner untouched.
            _periodicActionsActors = actors.ToArray();
        }

        protected static void PeriodicRunner() 
        {
            // With force false, this returns an existing cache or builds the list when none exists
            // yet.
            JObject newDevicesList = BaseWebService.getInfosAllSensors(false);
            _devicesList = newDevicesList;
            while (true)
            {
                // 20,000 ms, so actors are refreshed about every 20 seconds.
                Thread.Sleep(20_000);
                // force true rebuilds from the Wiji communications, so the actors diff against
                // fresh data.
                var newDevicesList2 = BaseWebService.getInfosAllSensors(true);
                _devicesList= newDevicesList2;
                for (int i=0;i< _periodicActionsActors.Length; ++i) { 
                    BaseWebService actor;
                    // Collected actors are skipped here; their entries are dropped only by a later
                    // AddPeriodicActionsActor that finds dead references.
                    if (!_periodicActionsActors[i].TryGetTarget(out actor))
                        continue;
                    // Runs on the runner thread, outside MyLock.
                    actor.doPeriodicAction();
                }
            }
        }

        /// <summary>
        /// By default sends only the sensor entries that differ from the last snapshot sent to this
        /// client; subclasses can override it.
        /// </summary>
        public virtual void doPeriodicAction() {
            this.SendAllUpdatedSensors();
        }

        /// <summary>
        /// The base handshake runs first, then confId registration, then the initial LANG and INFO
        /// messages if a controller is already set.
        /// </summary>
        protected override void OnConnectionOpened()
        {
            Trace.TraceInformation("Web Service : Open connection");
            base.OnConnectionOpened();
            registerWebSocket();
            if (_baseController != null)
            {
                Trace.TraceInformation("Web Service : Open connection + Controller");
                // Null arguments select the full variants: every translation and the full INFO
                // set.
                SendTranslations(null, null);
                SendInfos(null, null);
            }
        }

        protected virtual void registerWebSocket()
        {
            // Without a confId the service is never registered, and Dispose's removal check is
            // skipped as well.
            if (!string.IsNullOrEmpty(_configId))
            {
                ControllerServices.getInstance().registerWebSocket(_configId, this);
            }
        }

        public override void Dispose() 
        { 
            try
            {
                // Only IOException is caught, so the unsubscriptions below still run when closing
                // the stream fails with it.
                base.Dispose();
            }
            catch (IOException ioe) {
                Console.WriteLine("Erreur à la fermeture de la connexion : "+ioe.Message);
            }
            Settings.Instance.LanguageChanged -= Instance_LanguageChanged;
            Settings.Instance.ThemeDensityChanged -= Instance_ThemeDensityChanged;
            Settings.Instance.ThemeModeChanged -= Instance_ThemeModeChanged;
            Settings.Instance.DarkThemeChanged -= Instance_DarkThemeChanged;
            Settings.Instance.LightThemeChanged -= Instance_LightThemeChanged;
            var app = ControllerServices.getInstance().getApplication();
            app.RemoveListener(this);
            // Removes the registration only if this instance is the socket registered for the
            // confId, so a newer service registered under the same confId stays in place.
            if (!string.IsNullOrEmpty(_configId) && ControllerServices.getInstance().getDeviceSocket(_configId) == this)
            {
                ControllerServices.getInstance().removeWebSocket(_configId);
            }
        }

        /// <summary>
        /// Recevoir un message Textuel en JSON, et les traiter s'il nous concerne
        /// </summary>
        /// <param name="wsp"></param>
        protected virtual bool treatMessage(IJIWebSocketProtocol wsp)
        {
            // The base class handles no message; OnTextFrame ignores the returned value.
            return false;
        }

        /// <summary>
        /// Reception de messages Text
        /// </summary>
        /// <param name="text"></param>
        protected override void OnTextFrame(string text)
        {
            lock (MyLock)
            {
                try
                {
                    // WSMsg.Receive sees the raw text before parsing, so even unparseable frames
                    // reach it. Any exception from receiving, parsing or treatMessage is traced
                    // and swallowed, which keeps the connection open.
                    WSMsg.Receive(_configId, text, this);
                    _logger.Information(this.GetType(), "{0}", text);
                    IJIWebSocketProtocol wsp = JsonConvert.DeserializeObject<IJIWebSocketProtocol>(text);
                    treatMessage(wsp);
                }
                catch (Exception e)
                {
                    Trace.TraceError("OnRequest error : {0}\n{1}", e, e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Envoyer un message Textuel en JSON
        /// </summary>
        /// <param name="text"></param>
        public void SendText(string text)
        {
            Send(text);
        }

        protected override void Send(string text)
        {
            try
            {
                // Every text send is passed to WSMsg before it goes to the socket.
                WSMsg.Send(_configId, text, this);
                base.Send(text);
            }
            catch (ObjectDisposedException) {
                // Should be fine, the websocket is not linked to a controller anymore.
            }
            catch (InvalidOperationException ioe) when (ioe.Message.Contains("disposed") || ioe.Message.Contains("supprimé")) {
                // InvalidOperationException : Underlying socket is closed -> 
                // ObjectDisposedException : No socket available anymore. 
                // In both cases, called in Dispose but lag between disposition and socket deletion (possibly periodic update)
                // We rarely care about the websocket after it has been destroyed anyway, so we simply consider it logged and force the send to continue.
            }
            catch (Exception e)
            {
                // Other failures are written to the console and not rethrown, so callers such as
                // the periodic runner keep going.
                Console.WriteLine("Error Ws Send for "+_configId+" : "+e.Message+"\n"+e.StackTrace);
            }
        }

        protected override void Send(byte[] binary)
        {
            try
            {
                // Binary frames do not go through WSMsg; failures are only written to the console.
                base.Send(binary);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error Ws Binary Send for " + _configId + " : " + e.Message + "\n" + e.StackTrace);
            }
        }

        public void expertChanged(bool value)
        {
            // The argument is not used; SendAdvancedLevelChanged reads the current level from the
            // application.
            this.SendAdvancedLevelChanged();
        }


        //=========================================================================//
        // MESSAGES INFO

        /// <summary>
        /// Envoie un message INFO qui change une seule propriété
        /// Par exemple : la langue ou le thème ont changé...
        /// </summary>
        /// <param name="propName"></param>
        /// <param name="propValue"></param>
        public void sendInfoMessageString(string propName, string propValue)
        {
            // Example: ("lang", "fr-FR") sends {"type":"INFO","data":{"lang":"fr-FR"}}.
            JObject lang = new JObject();
            lang.updateJPropertyString(propName, propValue);
            JObject infoMsg = new JObject();
            infoMsg.updateJPropertyString("type", "INFO");
            infoMsg.Add("data", lang);
            Send(infoMsg.ToString());
        }

        /// <summary>
        /// Envoie un message INFO pour dire que le Level Advanced a changé
        /// </summary>
        public void SendAdvancedLevelChanged()
        {
            JObject advancedLevel = new JObject();
            // The expert mode is shifted by one, so mode 0 is sent as advancedLevel 1, the same
            // value SendInfos puts in the full message.
            advancedLevel.updateJPropertyDouble("advancedLevel", ControllerServices.getInstance().getApplication().getExpertMode()+1);
            JObject infoMsg = new JObject();
            infoMsg.updateJPropertyString("type", "INFO");
            infoMsg.Add("data", advancedLevel);
            Send(infoMsg.ToString());
        }

        /// <summary>
        /// Envoie un message INFO pour dire que la base démarre/finit un chargement/rafraichissement
        /// </summary>
        public void SetIsLoading(bool value)
        {
            JObject globalInfos = new JObject();
            updateIsLoading(globalInfos, value);
            JObject infoMsg = new JObject();
            infoMsg.updateJPropertyString("type", "INFO");
            infoMsg.Add("data", globalInfos);
            Send(infoMsg.ToString());
        }

        /// <summary>
        /// Mettre à jour globalInfos directement...
        /// </summary>
        /// <param name="data"></param>
        /// <param name="value"></param>
        public void updateIsLoading(JObject data, bool value)
        {
            if (value)
            {
                // Needs a controller. The loading text is the controller's translation of
                // "_.loading".
                data.updateJPropertyString("loading", _baseController.getBaseTranslation("_.loading"));
            }
            else
            {
                // An explicit JSON null, rather than omitting the key, so the client clears its
                // loading text.
                data["loading"] = JValue.CreateNull();
            }
        }

        // L'identifiant des infos envoyées de ce côté du Framework, mis à jour à chaque SendInfos
        // Sera checké par rapport à celui côté Controller...
        private string _lastInfosSentFor = null;

        /// <summary>
        /// Envoie l'information comme quoi les infos ont changé côté Controller, mais que celles qu'on a côté Framework sont dépassées
        /// Évite de générer perpétuellement des messages pour des Devices offline, tout en rétablissant la cohérence si besoin
        /// </summary>
        /// <param name="ackId"></param>
        public virtual void SendInfosIfNeeded(string ackId)
        {
            // Value comparison of the id stored by the last SendInfos with the controller's
            // current one; when they are equal, nothing is sent.
            if (_lastInfosSentFor != _baseController.getInfosId())
            {
                SendInfos(null, ackId);
            }
        }

        /// <summary>
        /// Envoyer les Infos de Base : Lang, UI, Canal... plus "sensors" ?
        /// </summary>
        /// <param name="infoRequired"></param>
        /// <param name="ackId"></param>
        public virtual void SendInfos(string infoRequired, string ackId)
        {
            // Any service that sends infos becomes a periodic actor, even when infoRequired is set
            // and nothing is sent below.
            AddPeriodicActionsActor(this);
            // Only the full set is built; a non-empty infoRequired sends nothing.
            if (string.IsNullOrEmpty(infoRequired))
            {
                JObject globalInfos = new JObject();
                globalInfos.updateJPropertyString("lang", Settings.Instance.CurrentCulture);
                // Common properties are written before updateBaseState, so a subclass override can
                // add to them or overwrite them.
                updateIsLoading(globalInfos, _baseController.getIsLoading());
                globalInfos.updateJPropertyDouble("advancedLevel", ControllerServices.getInstance().getApplication().getExpertMode()+1);
                updateInfosUi(globalInfos);

                updateBaseState(globalInfos);


                JObject list = new JObject();
                updateInfosLists(list); // les éléments associés qui ne sont pas présents dans updateBaseState
                // "list" appears only when a subclass filled it, so the client never receives an
                // empty list object.
                if (list.Count > 0)
                {
                    globalInfos.Add("list", list);
                }
                JObject infoMsg = new JObject();
                infoMsg.updateJPropertyString("type", "INFO");
                infoMsg.Add("data", globalInfos);
                // Records the controller's infos id that this message reflects, which lets
                // SendInfosIfNeeded skip resending.
                _lastInfosSentFor = _baseController.getInfosId();
                Send(infoMsg.ToString());
            }
        }

        public void updateInfosUi(JObject data) {
            data.updateJPropertyString("uiMode", Settings.Instance.Color_ThemeDensity ? "COMPACT" : "STANDARD");
            data.updateJPropertyString("themeMode", Settings.Instance.Color_ThemeMode ? "dark" : "light");
            data.updateJPropertyString("darkTheme", Settings.Instance.Color_DarkTheme);
            data.updateJPropertyString("lightTheme", Settings.Instance.Color_LightTheme);
            // uiType is always sent as "LIST".
            data.updateJPropertyString("uiType", "LIST");
        }

        /// <summary>
        /// Hook for subclasses; the base adds nothing.
        /// </summary>
        public virtual void updateInfosLists(JObject list)
        {
        }
        /// <summary>
        /// Hook for subclasses to write the base state into the INFO data; the base writes nothing.
        /// </summary>
        public virtual void updateBaseState(JObject jo)
        {
        }
        //=========================================================================//
        // MESSAGES LANG

        /// <summary>
        /// Envoyer les Lang de la carte : soit une seule traduction demandée, soit toutes les traductions
        /// </summary>
        /// <param name="langRequired"></param>
        /// <param name="ackId"></param>
        public void SendTranslations(string langRequired, string ackId)
        {
            // A null or empty key sends the whole dictionary as one LANG message; otherwise a
            // single translation is sent with its id and an optional ackId.
            if (string.IsNullOrEmpty(langRequired))
            {
                JObject lang = new JObject();

                //Les traductions invariantes de la base
                var e = _baseController.getBaseInvariantTranslations();
                // Only string entries whose key starts with "_" are kept. The value sent is
                // TranslationManager.Default.t of the key, not e.Value, so a key present in both
                // controller dictionaries ends up with the same text either way.
                while (e.MoveNext())
                {
                    if ((e.Key is string) && (e.Value is string) && (e.Key as string).StartsWith("_"))
                    {
                        lang[e.Key as string] = TranslationManager.Default.t(e.Key as string);
                    }
                }

                //Les traductions de la base
                e = _baseController.getBaseTranslations();
                while (e.MoveNext())
                {
                    if ((e.Key is string) && (e.Value is string) && (e.Key as string).StartsWith("_"))
                    {
                        lang[e.Key as string] = TranslationManager.Default.t(e.Key as string);
                    }
                }

                // Subclass hook that may add or replace entries before the message is sent.
                updateTranslations(lang);
                JObject carteMsg = new JObject();
                carteMsg.updateJPropertyString("type", "LANG");
                carteMsg.Add("data", lang);
                Send(carteMsg.ToString());
            }
            else
            {
                // The reply echoes the requested key as "id" and, if given, the ackId, so the
                // client can match it to its request.
                string data=_baseController.getBaseTranslation(langRequired);
                JObject infoMsg = new JObject();
                infoMsg.updateJPropertyString("id", langRequired);
                infoMsg.updateJPropertyString("type", "LANG");
                infoMsg.updateJPropertyString("data", data);
                if (ackId != null)
                {
                    infoMsg.updateJPropertyString("ackId", ackId);
                }
                Send(infoMsg.ToString());
            }
        }

        protected virtual void updateTranslations(JObject lango)
        {
        }

        //=========================================================================//
        // MESSAGES POSITIONS
        protected virtual void _SensorActivity(object sender, BaseSensorActivityEvent e)
        {
            // Sensor events that arrive before a controller is attached are dropped.
            if (_baseController!=null)
            {
                SendUpdatedSensor(e.Infos);
            }
        }

        /// <summary>
        /// Envoie un seul Sensor Info aux utilisateurs (nécessite SensorInfo, et nouveauté par rapport à l'état d'affichage précédent)
        /// </summary>
        /// <param name="sli"></param>
        public void SendUpdatedSensor(ISensorLinkInfo sli)
        {
            JObject oldSli = null;
            JObject theSli = null;
            JObject devices = _lastSentDevices;
            if (devices != null && devices.TryGetValue(sli.SensorName, out JToken xold))
            {
                // DeepClone lets updateInfoOneSensor edit a copy instead of an entry inside the
                // stored snapshot, which may be the shared static list.
                oldSli = (xold as JObject)?.DeepClone() as JObject;
            }
            if (oldSli == null)
            {
                oldSli = new JObject();
            }
            // With both flags false, this returns the entry only when its icon or label changed; a
            // change in rssi alone gives null, and nothing is sent.
            theSli = updateInfoOneSensor(oldSli, sli, false, false);
            if (theSli != null && theSli.Count>0) 
            {
                JObject updatedSensors = new JObject();
                JObject data = new JObject();
                JObject msg = new JObject();
                msg.updateJPropertyString("type", "INFO");
                msg.Add("data", data);
                data.Add("sensors", updatedSensors);
                updatedSensors.Add(sli.SensorName, theSli);
                Send(msg.ToString());
                // Without a full snapshot nothing is recorded, and the next SendAllUpdatedSensors
                // sends the whole list.
                JObject lastSent = _lastSentDevices;
                if (lastSent != null)
                {
                    // Copy-on-write: the snapshot may be the shared static list, which must not be
                    // edited in place.
                    JObject copy = (JObject)lastSent.DeepClone();
                    copy[sli.SensorName] = theSli;
                    _lastSentDevices = copy;
                }
            }
        }

        /// <summary>
        /// Envoyer tous les nouveaux capteurs
        /// </summary>
        public void SendAllUpdatedSensors()
        {
            JObject updatedSensors;
            // force false returns the cached shared list, so between runner rebuilds this is the
            // same object each time.
            var devi = getInfosAllSensors(false);
            if (_lastSentDevices!=null) { 
                // Only the entries that differ from what was last sent; a result that is not a
                // JObject becomes null and sends nothing.
                updatedSensors = JsonUtilities.getDiffFromOld(_lastSentDevices, devi) as JObject;
            }
            else
            {
                updatedSensors = devi;
            }
            
            JObject msg = null;
            if (updatedSensors!=null && updatedSensors.Count > 0) 
            {
                msg = new JObject();
                JObject data = new JObject();
                msg.updateJPropertyString("type", "INFO");
                msg.Add("data", data);
                data.Add("sensors", updatedSensors);
            }

            // The snapshot moves forward only when a message was actually sent.
            if (msg != null)
            {
                _lastSentDevices = devi;
                Send(msg.ToString());
            }
        }

        /// <summary>
        /// Renvoie les infos de tous les capteurs, recalculées si demandé ou si elles ne l'ont pas encore été
        /// </summary>
        /// <param name="force"></param>
        public static JObject getInfosAllSensors(bool force)
        {
            // With a cache present and force false, the cache is returned without touching the
            // communications.
            JObject devices = _devicesList;
            if (devices != null && !force)
            {
                return _devicesList;
            }
            var Droid = new JObject();
            // First pass: communications that are inactive or have no access point state write
            // their sensors with RSSI_NONE, overwriting earlier entries of the same name.
            foreach (var wic in WijiManager.Instance.getCommunications())
            {
                if (!(wic.IsActive && wic.GetCurrentAccessPointState() != null))
                {
                    updateInfosSensorsOneWijiCom(wic, Droid, true, false);
                }
            }
            // Second pass: active communications update an existing entry only when their signal
            // is not weaker. Example: an entry at "-60" and a new reading of -75 is kept at "-60";
            // a reading of -50 updates the entry in place.
            foreach (var wic in WijiManager.Instance.getCommunications())
            {
                if (wic.IsActive && wic.GetCurrentAccessPointState() != null)
                {
                    updateInfosSensorsOneWijiCom(wic, Droid, false, true);
                }
            }

            // The finished object is published as a whole, so readers of the cache never see a
            // half-built list.
            _devicesList = Droid;
            return Droid;
        }

        protected static void updateInfosSensorsOneWijiCom(WijiCom wic, JObject devices, bool forceInactive, bool onlyIfBetter)
        {
            foreach (var sli in wic.GetSensorLinkInfos())
            {
                var sensorName = sli.SensorName;
                // Only level sensors, bridge boxes, standalone overflows, data loggers and
                // temperature sensors appear in the list.
                if (!(DeviceInformations.isLevelSensor(sensorName)
                    || DeviceInformations.isBridgeBox(sensorName)
                    || DeviceInformations.isStandAloneOverflow(sensorName)
                    || DeviceInformations.isDataLogger(sensorName)
                    || DeviceInformations.isTempSensor(sensorName)
                    ))
                    continue;

                // When onlyIfBetter is false, existing entries are ignored and replaced by a fresh
                // object.
                var propDevice = onlyIfBetter ? devices.Property(sensorName) : null;
                var jo = (propDevice != null && propDevice.Value.Type == JTokenType.Object) ? ((JObject)(propDevice.Value)) : null;
                var joDevice = updateInfoOneSensor(jo, sli, forceInactive, onlyIfBetter);
                if (joDevice==null)
                {
                    continue;
                }
                // When an entry existed, updateInfoOneSensor has already changed it in place, so
                // no assignment is needed.
                if (jo == null)
                {
                    devices[sensorName] = joDevice;
                }
            }
        }

        public virtual void updateInfosSensors(JObject data, bool force)
        {
            // The snapshot is set to the full list before the diff is taken. force true sends the
            // full list, and a null diff leaves the "sensors" key unset.
            JObject sensors = getInfosAllSensors(false);
            JObject lastSent = _lastSentDevices;
            _lastSentDevices = sensors;
            if (lastSent != null && !force)
            {
                sensors = JsonUtilities.getDiffFromOld(lastSent, sensors) as JObject;
            }
            if (sensors != null)
            {
                data["sensors"] = sensors;
            }
        }

        /// <summary>
        /// Edite un objet JSON pour contenir les infos standards sur un capteur
        /// Est utilisée avec un objet vide pour créer un nouveau capteur, ou avec un objet existant pour un rafraichissement !
        /// </summary>
        /// <param name="jo"></param>
        /// <param name="sli"></param>
        public static JObject updateInfoOneSensor(JObject jo, ISensorLinkInfo sli, bool forceInactive, bool onlyIfBetter)
        {
            var sensorName = sli.SensorName;
            if (!(DeviceInformations.isLevelSensor(sensorName)
                || DeviceInformations.isBridgeBox(sensorName)
                || DeviceInformations.isStandAloneOverflow(sensorName)
                || DeviceInformations.isDataLogger(sensorName)
                || DeviceInformations.isTempSensor(sensorName)
                ))
                return null;

            bool hasDiff = false;
            // With no object given, a new one is filled, so a first sighting always reports a
            // difference.
            var device = jo ?? new JObject();
            var sliDbm = forceInactive ? DeviceState.RSSI_NONE : sli.DBM;
            // A sensor whose LastSeenInt plus 30000 passes ETCU.GE against the current tick count
            // is shown with RSSI_NONE.
            if (ETCU.GE(Environment.TickCount, sli.LastSeenInt + 30000))
            {
                sliDbm = DeviceState.RSSI_NONE;
            }
            if (onlyIfBetter && jo != null)
            {
                var prop = jo.Property("rssi");
                // The old rssi is stored as a string; a larger old value (a stronger signal) makes
                // the call return null and leaves the entry unchanged.
                if (prop != null && prop.Value.Type== JTokenType.String && float.TryParse(prop.Value.ToString(), out float oldDbm))
                {
                    if (oldDbm>sliDbm)
                    {
                        return null;
                    }
                }
            }
            // hasDiff tracks only icon and label; rssi is always written but does not count as a
            // change.
            hasDiff |= device.updateJPropertyString("icon", DeviceState.getRfImage(sliDbm));
            // A sensor with no configured name gets an empty label, so the text becomes the sensor
            // name followed by a space.
            if (!Settings.Instance.SensorNames.TryGetValue(sensorName, out string sensorLabel))
            {
                sensorLabel = string.Empty;
            }
            device.updateJPropertyString("rssi", StringUtilities.getFloatString(sliDbm));
            hasDiff |= device.updateJPropertyString("label", sensorName + " " + sensorLabel);
            return hasDiff ? device : null;
        }

        //=========================================================================//
        // SEND COMMANDS
        protected void SendHideMessage(string id)
        {
            // Asks the client to hide the message shown with this id.
            JObject jo = new JObject()
            {
                { "type", IJIWebSocketProtocol.RType.MESSAGE_HIDE.ToString() },
                { "id", id },
            };
            SendText(jo.ToString());
        }

        protected JObject CreateShowModal(string msg, string title, string icon, string buttonText, string buttonAction,
            string buttonIcon, bool canDiscard)
        {
            // Built as a message with a null id, then retyped as MODAL_SHOW, with the title added
            // under data.
            var ret = CreateShowMessage(null, msg, icon, buttonText, buttonAction, buttonIcon, canDiscard);
            ret["type"] = IJIWebSocketProtocol.RType.MODAL_SHOW.ToString();
            ret["data"]["title"]= title;
            return ret;
        }

        protected JObject CreateShowModal(string msg, string title, string icon, Dictionary<string,string> buttons,
            bool canDiscard, string closeText=null, string closeAction=null)
        {
            // With no action, CreateShowMessage creates "buttons" only when canDiscard is set.
            // closeText and closeAction are added only when they are non-empty.
            var ret = CreateShowMessage(null, msg, icon, null, null, null, canDiscard);
            ret["type"] = IJIWebSocketProtocol.RType.MODAL_SHOW.ToString();
            ret["data"]["title"] = title;
            if (!string.IsNullOrEmpty(closeText)) { ret["data"]["closeText"] = closeText; }
            if (!string.IsNullOrEmpty(closeAction)) { ret["data"]["closeAction"] = closeAction; }
            JObject jbuttons = null;
            if (buttons != null && buttons.Count>0)
            {
                // Reuses the buttons object that may already hold the discard button, so both stay
                // in the same object.
                jbuttons = ret["data"]["buttons"] as JObject;
                if (jbuttons == null)
                {
                    jbuttons = new JObject();
                    ret["data"]["buttons"] = jbuttons;
                }
                bool first = true;
                foreach (var bb in buttons) {
                    JObject xx = new JObject();
                    xx["text"] = bb.Value;
                    // Only the first button enumerated from the dictionary is marked as the
                    // default.
                    if (first) { xx["default"] = true; first = false; }
                    jbuttons[bb.Key] = xx;
                }
			}
            return ret;
        }

        protected JObject CreateShowMessage(string id, string msg, string icon, string buttonText, string buttonAction,
            string buttonIcon, bool canDiscard)
        {
            JObject data;
            // data.type repeats the message id, so the client receives the id both at the top
            // level and inside data.
            JObject jo = new JObject()
            {
                { "type", IJIWebSocketProtocol.RType.MESSAGE_SHOW.ToString() },
                { "id", id },
                { "data", data = new JObject() {
                    { "type", id },
                    { "message",msg },
                    { "icon",icon }
                }
                },
            };
            // No "buttons" key is created when there is neither an action nor a discard option.
            if(buttonAction!=null || canDiscard)
            {
                JObject buttons;
                data["buttons"] = buttons = new JObject();
                if (canDiscard) {
                    // The discard button uses the translated "ui.button_cancel" text.
                    buttons["discard"] = new JObject() {
                        { "text", TranslationManager.Default.t("ui.button_cancel") },
                        { "icon", "fa fa-times-circle"}
                    };
                }
                if (buttonAction != null) {
                    // The action button is keyed by the action name and always marked as the
                    // default.
                    buttons[buttonAction] = new JObject() {
                        { "text", buttonText }
                    };
                    if (buttonIcon != null) {
                        ((JObject)(buttons[buttonAction]))["icon"] = buttonIcon;
                    }
                    ((JObject)(buttons[buttonAction]))["default"] = true;
                }
            }
            return jo;
        }

        public enum NOTIFY_TYPE
        {
            SUCCESS,
            INFO,
            WARNING,
            ERROR
        }

        /// <summary>
        /// Example: ("Saved", SUCCESS) gives {"status":{"message":"Saved","type":"SUCCESS"}}, with
        /// no top-level "type" key.
        /// </summary>
        public JObject getNotifyJObject(String msg, NOTIFY_TYPE type = NOTIFY_TYPE.INFO)
        {
            JObject data = new JObject();
            JObject status = new JObject();
            data["status"] = status;
            status["message"] = msg;
            status["type"] = type.ToString();
            return data;
        }

        public void sendNotify(String msg, NOTIFY_TYPE type= NOTIFY_TYPE.INFO)
        {
            Send(getNotifyJObject(msg, type).ToString());
        }

        public void SendShowModal(string msg, string title, string icon, string buttonText=null, string buttonAction=null,
            string buttonIcon=null, bool canDiscard=false)
        {
            // Single-action variant: optional button text, action and icon, with the discard
            // button off by default.
            JObject jo = CreateShowModal(msg, title , icon, buttonText, buttonAction, buttonIcon, canDiscard);
            Send(jo.ToString());
        }

        public void SendShowModal(string msg, string title, string icon, Dictionary<string, string> buttons,
            bool canDiscard = true, string closeText = null, string closeAction = null)
        {
            // Multi-button variant: discard is on by default, unlike the single-action overload.
            JObject jo = CreateShowModal(msg, title, icon, buttons, canDiscard, closeText, closeAction);
            Send(jo.ToString());
        }

        public void SendHideModal()
        {
            // Carries no id, only the MODAL_HIDE type.
            JObject jo= new JObject() { { "type", IJIWebSocketProtocol.RType.MODAL_HIDE.ToString() } };
            Send(jo.ToString());
        }
    }
}
