/*
 * Drives one serial link to a radio access point and, through it, to individual sensors. It
 * selects a sensor address on the link, opens and closes sensor connections, sends text or binary
 * commands with retries, and runs actions against the selected sensor. A background read thread
 * polls the access point, queries its state when none is cached, reinitialises it after repeated
 * failures or missing pings, and keeps or ends a stay-connected sensor session. A second
 * background thread drains a queue of sensor activity, unsolicited data and other events and
 * raises them to handlers and plugin launchers. Link traffic from the read thread, actions and
 * configuration setters is serialised by lockObject; _currentState holds the last parsed access
 * point state and is cleared when a state query fails. Dispose stops both threads by setting their
 * fields to null, which their loops test on each pass.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections;
using System.Threading;

using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.objects;
using com.zalrenex.wijilib.impl;
using com.zalrenex.wijilib.actions.impl;
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.comport;
using com.zalrenex.binary;

namespace com.zalrenex.wijilib {
    /// <summary>
    /// Communiquer avec un point d'accès et ses capteurs
    /// </summary>
    public partial class WijiCom: IEventDispatcher {

        /// <summary>
        /// Guards _availableSensors in the table lookup and update methods. Because it is a
        /// different lock from lockObject, a table update does not wait for a command that holds
        /// the link.
        /// </summary>
        internal Object _avaibleSensorsLock = new Object();

        /// <summary>
        /// Sensors heard on the network, keyed by the numeric id from Utilities.getIdCapteurAsLong;
        /// the listing methods skip key 0 and null entries.
        /// </summary>
        internal Dictionary<ulong, SensorLinkInfo> _availableSensors = new Dictionary<ulong, SensorLinkInfo>();
        

        /// <summary>
        /// Events waiting to be raised on the events thread: AddEvent enqueues under _eventsLock
        /// and eventsThreadImpl dequeues one per pass.
        /// </summary>
        Queue<System.EventArgs> _eventsQueue = new Queue<System.EventArgs>();

        object _eventsLock = new object();

        /// <summary>
        /// Serialises use of the link: the read thread, actions, configuration setters,
        /// TestConnected and GetAccessPointState take it before talking to the access point, so a
        /// poll cannot interleave with a running command. Monitor locks are reentrant, which lets
        /// TestConnected call GetAccessPointState while already holding it.
        /// </summary>
        internal object lockObject = new object();
              
              
        #region cycle de vie
        /// <summary>
        /// The order of steps matters: the comlink is built from the port, YModem wraps that
        /// comlink, and only then are the events and read threads started, since the read thread
        /// uses _com, _comLink and Tests on its first pass. A null port throws
        /// ArgumentNullException before anything is created.
        /// </summary>
        protected WijiCom(com.zalrenex.comport.ICom com)
        {
            if (com == null)
            {
                throw new ArgumentNullException();
            }
            this._tests = new TempCommunicationTests(this);
            this._com = com;
            // The -1 dialog protocol version is provisional: GetAccessPointStateInternal rebuilds
            // the link and YModem when getDialogProtocolVersion differs from the version in the
            // saved state.
            this._comLink = ComLinkFactory.Instance.getComLink(this._com, this, -1);
            this._ymodem = new YModemProtocol( this._comLink );

            this.initEvents();
            this.initAsyncTempCommunication();
        }

        /// <summary>
        /// Entry point for creating instances, since the constructor is protected.
        /// </summary>
        internal static WijiCom getNewWijiCom(com.zalrenex.comport.ICom com)
        {
            return new WijiCom(com);
        }
        #endregion
        #region getters/setters

        /// <summary>
        /// Méthode interne qui donne les actions que l'on peut effectuer selon les paramètres
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public IExtendedAction getAction(IActionParameters param)
        {
            // Builds a new action from the parameters and wires it to this instance's port,
            // comlink and itself before handing the parameters to it; the cast routes
            // BaseActionParameters to that class's getNewAction.
            IExtendedAction action;
            if ((param is BaseActionParameters))
            {
                action = ((BaseActionParameters)(param)).getNewAction();
            }
            else
            {
                action = param.getNewAction();
            }
            action.Com = this._com;
            action.ComLink = this._comLink;
            action.WijiCom = this;
            if ((action != null))
            {
                action.setParameters(param);
            }
            return action;
        }
        #endregion

        #region Méthodes de communication
        /// <summary>
        /// Cancel the current executing operation
        /// </summary>
        public void CancelCurrentCommand()
        {
            // Sets the cancel flag first, because the send loops check _cancel after each attempt
            // and throw the canceled exception; the two Abort calls interrupt any dialog or YModem
            // transfer under way, and the running action is told last.
            this._cancel = true;
            this._comLink.Abort();
            this._ymodem.Abort();
            if ((this._currentAction != null))
            {
                this._currentAction.CancelAction();
            }
        }
        
        /// <summary>
        /// verifie si la com est en cours d'annulation d'action
        /// </summary>
        public bool isCanceling()
        {
            return this._cancel;
        }

        /// <summary>
        /// Five CAN bytes followed by a carriage return; written before a close-port retry in
        /// connectToSensor and after a failed erase or eraseall send.
        /// </summary>
        readonly internal static byte[] Terminal_CAN_SEQ_RETURN = new byte[]{Terminal_CAN,
											Terminal_CAN,
											Terminal_CAN,
											Terminal_CAN,
											Terminal_CAN,
											13
										};

        /// <summary>
        /// Sélectionne le capteur avec lequel on communique
        /// </summary>
        /// <param name="sensorname">le sn du capteur (null pour le point d'accès)</param>
        private void setSensor(string sensorname)
        {
            // A name that Tests resolves to the access point's own serial number is turned into
            // null, so the selection falls back to the access point itself.
            if (sensorname != null)
            {
                sensorname = this.Tests.getSensorName(sensorname);
                if (sensorname != null && sensorname == this.getAccessPointSn())
                {
                    sensorname = null;
                }
            }
            // Address -1 and id 0 mean no sensor; they stay so when the name is null or the sensor
            // is absent from _availableSensors, and the comlink then receives -1.
            this._sensorName = sensorname;
            this._sensorAddress = -1;
            this._sensorId = 0;
            if (this._sensorName != null)
            {
                this._sensorId = Utilities.getIdCapteurAsLong(this._sensorName);
                this._sensorInfos = this.getSensorInfos(this._sensorId);
                if (this._sensorInfos != null)
                {
                    this._sensorAddress = this._sensorInfos.Address;
                }
            }
            this._comLink.setAddress(this._sensorAddress);
        }

        /// <summary>
        /// Retourne le mode d'adressage du point d'accès
        /// </summary>
        private AddressAllocationType GetCurrentMode()
        {
            // Calls GetCurrentAccessPointState, which queries the access point when no state is
            // cached; anything other than an AccessPointState gives Dynamic.
            if (this.GetCurrentAccessPointState() is AccessPointState)
            {
                return ((AccessPointState)this.getSavedAccessPointState()).NetAddressAllocationType;
            }
            return AddressAllocationType.Dynamic;
        }


        #region Communication Point d'accès / PC
        /// <summary>
        /// Initialise le thread de lecture / gestion de la communication
        /// </summary>
        public void initAsyncTempCommunication()
        {
            // A background thread, so it does not keep the process alive; its name adds the start
            // tick count, which differs between instances with the same ToString. It is registered
            // in Threads.threads and removes itself when its loop ends.
            this._readThread = new Thread(this.readThreadImpl);
            this._readThread.IsBackground = true;
            this._readThread.Name = "AsyncWijicomReadThread : " + this.ToString() + "@" + Environment.TickCount.ToString();
            this._readThread.Priority = ThreadPriority.Normal;
            this._readThread.Start();
            Threads.threads.Add(this._readThread);
        }


        /// <summary>
        /// Boucle de surveillance de la communication avec le point d'accès
        /// </summary>
        private void readThreadImpl()
        {

            // firstTry stays true until the access point has answered once; counterRetry counts
            // passes of roughly 20 ms each, so the housekeeping below runs every 100th pass, about
            // every 2 s plus the time spent in work.
            bool firstTry = true;
            int counterRetry = 0;
            do
            {
                try
                {
                    try
                    {
                        counterRetry += 1;
                        if ((this._com != null && _com.IsConnected))
                        {
                            // With no cached state, TestConnected queries version and status under
                            // lockObject; any exception is swallowed and the following state check
                            // decides what happens.
                            if ((this._currentState == null))
                            {
                                try
                                {
                                    lock (this.lockObject)
                                        {
                                            if ((this._com != null && this._com.IsConnected))
                                            {
                                                this.TestConnected();
                                            }
                                        }
                                }
                                catch
                                {
                                }

                                // Still no state: the failure is logged, the thread waits up to 5
                                // s in 1 s steps, leaving early once Dispose has cleared
                                // _readThread, and the pass ends.
                                if ((this._currentState == null))
                                {
                                    if ((this.CommunicationInterface != null))
                                    {
                                        ComLogger.log(this.CommunicationInterface.ToString(), "Error : Can't connect to access point " + this.ToString());
                                        Trace.TraceError("Can't connect to access point " + this.ToString());
                                    }
                                    for (int i = 0; i < 5; i++)
                                    {
                                        System.Threading.Thread.Sleep(1000);
                                        if ((this._readThread == null))
                                        {
                                            break;
                                        }
                                    }
                                    // Until the access point has answered once, a failure only
                                    // waits, so a device that is still booting is not reset; once
                                    // it has answered, a failure reinitialises it.
                                    if ((!firstTry && this._readThread != null))
                                    {
                                        Trace.TraceError("{0} Réinitialisation from no response : {1}", DateTime.Now, this);
                                        this.InitializeAccessPoint();
                                        this._connectErrorCount = 0;
                                    }
                                    // In a do-while, continue jumps to the loop condition, so a
                                    // disposed instance exits from here.
                                    continue;
                                }

                                // Reached only after a state was obtained, so later failures are
                                // handled as failures of a device that has answered.
                                firstTry = false;
                            }
                            lock (this.lockObject)
                            {

                                // Drains the receive buffer each pass, under lockObject so it
                                // cannot run while a command is waiting for its answer.
                                this.FlushIn();
                            }
                            // connectToSensor raises _connectErrorCount on some failed
                            // connections; on the fourth such failure (more than 3) the access
                            // point is reinitialised and the count starts again.
                            if (this._connectErrorCount > 3)
                            {
                                Trace.TraceError("{0} Réinitialisation du point d'accès car problème de communication répétés : {1}", DateTime.Now, this);
                                this.InitializeAccessPoint();
                                this._connectErrorCount = 0;
                            }
                            // The async plugin, if one is installed, gets one slice of work per
                            // pass on this thread, outside lockObject.
                            if ((this._asyncPlugin != null))
                            {
                                this._asyncPlugin.AsyncWork();
                            }
                            if (counterRetry >= 100)
                            {
                                counterRetry = 0;
                                // Reinitialises when ping monitoring is on (both intervals above
                                // zero), both timestamps are set, the last ping is at least
                                // _needToReceivePingTime old by the ETCU comparison, and the last
                                // initialisation at least _initialisationMinTime old. With the
                                // defaults that is one hour without any sensor sighting and four
                                // hours since the last reinitialisation.
                                if ((this._needToReceivePingTime > 0 && this._initialisationMinTime > 0 && this._lastReceivedPing != 0 && this._lastInititialization != 0 && ETCU.LE(this._lastReceivedPing + this._needToReceivePingTime, Environment.TickCount) && ETCU.LE(this._lastInititialization + this._initialisationMinTime, Environment.TickCount)))
                                {
                                    Trace.TraceError("{0} Réinitialisation sans ping au plus récent : {1}", DateTime.Now, this);
                                    this.InitializeAccessPoint();
                                    this._connectErrorCount = 0;
                                }
                                // Zero means unset, so the first housekeeping pass starts both
                                // clocks at the current tick.
                                if ((this._lastReceivedPing == 0))
                                {
                                    this._lastReceivedPing = Environment.TickCount;
                                }
                                if ((this._lastInititialization == 0))
                                {
                                    this._lastInititialization = Environment.TickCount;
                                }
                                // Stay-connected housekeeping runs only with a non-zero stay time,
                                // a keep-alive stamp already set and a known sensor entry.
                                if ((this._stayConnectedTime > 0 && this._lastStayConnectedSent != 0 && this._sensorInfos != null))
                                {
                                    // On stay connected
                                    if (ETCU.LE(this._lastConnectedTime + this._stayConnectedTime, Environment.TickCount))
                                    {
                                        // Idle longer than _stayConnectedTime since the last
                                        // connection or action: the sensor gets its language's
                                        // full powerdown command when it has one, then the link is
                                        // dropped and both timers cleared, which stops this
                                        // branch.
                                        if (this._sensorInfos.CurrentState != null && this._sensorInfos.CurrentState.Language != null && this._sensorInfos.CurrentState.Language.getCommand(Commands.FullPowerdown) != null)
                                        {
                                            lock (this.lockObject)
                                                {
                                                    this.Send(this._sensorInfos.CurrentState.Language.getCommand(Commands.FullPowerdown), false, 0);
                                                }
                                        }
                                        this.DisconnectAccessPoint(true);
                                        this._lastStayConnectedSent = 0;
                                        this._lastConnectedTime = 0;
                                    }
                                    else
                                    {
                                        // Otherwise, at most once a second, an empty line with one
                                        // retry serves as a keep-alive to the selected sensor; a
                                        // non-zero result ends the session, while zero restamps
                                        // the keep-alive time.
                                        if (ETCU.LE(this._lastStayConnectedSent + 1000, Environment.TickCount))
                                        {
                                            if ((this._sensorName != null))
                                            {
                                                lock (this.lockObject)
                                                    {
                                                        if ((this.Send("", true, 1) != 0))
                                                        {
                                                            this.DisconnectAccessPoint(true);
                                                            this._lastStayConnectedSent = 0;
                                                            this._lastConnectedTime = 0;
                                                        }
                                                        else
                                                        {
                                                            this._lastStayConnectedSent = Environment.TickCount;
                                                        }
                                                    }
                                            }
                                        }
                                    }
                                }
                                // For ports implementing IAdvancedCom, once TimeBeforeInit reaches
                                // 0 the access point is probed with an empty line (800 ms, one
                                // retry) and, only if that fails, with TestConnected. Success
                                // restarts the port's countdown; failure reopens the port through
                                // initCom and queries the state again.
                                if ((this._com is IAdvancedCom))
                                {
                                    lock (this.lockObject)
                                        {
                                            if (((this._com as IAdvancedCom).TimeBeforeInit() == 0))
                                            {
                                                if (this.SendToAccessPoint("", 800, true, 1).MessageNumber >= 0 || this.TestConnected())
                                                {
                                                    (this._com as IAdvancedCom).UpdateTimeBeforeInit();
                                                }
                                                else
                                                {
                                                    Trace.TraceError("{0} Réinitialisation via le port com : {1}", DateTime.Now, this);
                                                    Console.WriteLine("{0} Réinitialisation via le port com : {1}", DateTime.Now, this);
                                                    (this._com as IAdvancedCom).initCom();
                                                    this.TestConnected();
                                                }
                                            }
                                        }
                                }
                            }
                        }
                        // A 20 ms pause between passes keeps the loop from spinning.
                        System.Threading.Thread.Sleep(20);
                    }
                    catch (Exception ex)
                    {
                        // Any exception from a pass clears the cached state so the next pass
                        // queries the access point again; for IAdvancedCom ports an exception of
                        // the factory's com exception type, directly or as the inner exception,
                        // also reopens the port.
                        if ((this._com is IAdvancedCom))
                        {
                            if ((ex.GetType() == WijiComExceptionsFactory.Instance.getComExceptionType() || ex.InnerException != null && ex.InnerException.GetType() == WijiComExceptionsFactory.Instance.getComExceptionType()))
                            {
                                Console.WriteLine("Réinitialisation du port com pour problèmes répétés");
                                (this._com as IAdvancedCom).initCom();
                            }
                        }
                        this._currentState = null;
                        Console.WriteLine("ERROR : " + ex.ToString() + "\r\n" + ex.StackTrace + "\r\n");

                        // Logs the chain of inner exceptions, numbered from 1.
                        int i = 1;

                        while ((ex.InnerException != null))
                        {
                            Console.WriteLine("INNER ERROR " + (i++).ToString() + ": " + ex.InnerException?.ToString() + "\r\n" + ex.InnerException.StackTrace + "\r\n");
                            ex = ex.InnerException;
                        }
                    }
                    // With the port closed or gone the pass waits one second instead of 20 ms.
                    if (this._com == null || !this._com.IsConnected)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                }
                catch (Exception ex)
                {
                    // Anything escaping the handlers above, including from the logging, is logged
                    // here and the loop carries on.
                    Trace.TraceError("{0} erreur readThreadImpl() : {1} {2}", DateTime.Now, this, ex);
                    Console.WriteLine("{0} erreur readThreadImpl() : {1} {2}", DateTime.Now, this, ex);
                }
            }
            while ((this._readThread != null));
            // The loop ends once _readThread is null, which Dispose sets.
            Trace.TraceInformation("{0} READ THREAD STOPED : {1}", DateTime.Now, this);
            Console.WriteLine("{0} READ THREAD STOPED : {1}", DateTime.Now, this);
            try
            {
                // Remove Teminating  if still in thread pool
                Threads.threads.Remove(Thread.CurrentThread);

                // On exit, if the port is still connected and a state is known, SleepSensor powers
                // down the selected sensor and drops the link.
                if ((this._com != null && this._com.IsConnected && this._currentState != null))
                {
                    this.SleepSensor();
                }
            }
            catch
            {
            }
        }


        #endregion
        #region Connexions


        /// <summary>
        /// Connecte la communication au capteur indiqué en son nom (SN-XXXX-XXXX)
        /// et le temps de connexion maximal
        /// </summary>
        /// <param name="sensorName">Le sn du capteur</param>
        /// <param name="connectTimeOut">le temps d'attente maximal</param>
        /// <returns>true si la connexion a réussi</returns>
        public bool connectToSensor(string sensorName, int connectTimeOut)
        {
            return this.connectToSensor(sensorName, connectTimeOut, false);
        }

        public bool connectToSensor(string sensorName, int connectTimeOut, bool forceSensorName)
        {
            // A negative timeout selects WaitSensorTime, 10 s by default; 0 is kept as given.
            if (connectTimeOut < 0)
            {
                connectTimeOut = this._waitSensorTime;
            }
            // Réinitialiser l'horadatage à zéro avant envoi de la requête de connexion
            this._beginConnect = 0;
            // Réinitialiser la taille du fichier d'image à 0 avant envoi de la requête de connexion
            this._fileSizeConnect = 0;
            // Ne pas annuler l'opération
            this._cancel = false;
            // Videz le port de réception de la trame précédente
            this.FlushIn();
            // finishTime bounds the close-port probes after the link is made; it grows by the
            // network reset wait and, for V3 and bridge-box devices, is pushed to at least 10 s
            // after the link comes up.
            int finishTime = Environment.TickCount + connectTimeOut;
            // Kept to tell, by reference after setSensor, whether an open stay-connected session
            // belongs to this same sensor entry.
            var lastConnectedInfo = this._sensorInfos;
            this.setSensor(sensorName);
            // A null name or the access point's own serial number means the access point itself:
            // any sensor link is dropped and the call succeeds.
            if (sensorName == null || sensorName == this.getAccessPointSn())
            {
                this.DisconnectAccessPoint(true);
                return true;
            }
            // Si le mode d'adressage est statique, on peut connecter en indiquant l'adresse au lieu du sn
            string nameForConnect = sensorName;
            // Static addressing or forceSensorName connects by serial number; dynamic addressing
            // connects by the sensor's numeric address from the table and fails at once when no
            // positive address is known. For example, a dynamic sensor with address 12 is
            // connected with the argument "12".
            if ((this.GetCurrentMode() == AddressAllocationType.Static || forceSensorName))
            {
                nameForConnect = sensorName;
            }
            else if ((this.GetCurrentMode() == AddressAllocationType.Dynamic && this._sensorAddress > 0))
            {
                nameForConnect = this._sensorAddress.ToString();
            }
            else
            {
                return false;
            }
            // Vérifie si le capteur est visible sur le réseau
            if ((forceSensorName == false && this.isSensorVisible(sensorName) == false))
            {
                return false;
            }
            int beginTime = Environment.TickCount;
            CommandResult result = new CommandResult(-1);
            // Vérifie si il n'y a pas déjà une connexion sur le capteur
            if ((this._stayConnectedTime > 0 && this._lastConnectedTime > 0 && ReferenceEquals(lastConnectedInfo, this._sensorInfos)))
            {
                result = this.SendAndGetResult(this.ComLink.getCommandClosePort(), 800, true, 0, sensorName);
                if ((result.MessageNumber == 1))
                {
                    this._connectErrorCount = 0;
                    this._lastConnectedTime = Environment.TickCount;
                    return true;
                }
                // Si on a annulé , on lève l'exception immédiatement
                if ((this._cancel && this._cancel))
                {
                    throw this.ExceptionFactory.getCanceledException();
                }
                this.ComLink.Write(Terminal_CAN_SEQ_RETURN, 0, Terminal_CAN_SEQ_RETURN.Length);
                this.Sleep(100);
                this.ComLink.WriteByte(Terminal_ESC);
                this.Sleep(100);
                result = this.SendAndGetResult(this.ComLink.getCommandClosePort(), 800, true, 0, sensorName);
                if ((result.MessageNumber == 1))
                {
                    this._connectErrorCount = 0;
                    this._lastConnectedTime = Environment.TickCount;
                    return true;
                }
            }
            // No access point state, even after a fresh query, means no connection attempt.
            if ((this.GetCurrentAccessPointState() == null))
            {
                return false;
            }
            Trace.TraceInformation("Connect to : " + sensorName + " at " + DateTime.Now.ToString("dd/MM HH:mm:ss"));
            beginTime = Environment.TickCount;
            // A network reset precedes the connect only when forceNetResetBeforConnect is on and
            // the timeout exceeds it (9 s by default). ResetNetwork2 with a 3.5 s wait is used
            // when RF activity has never been recorded or not for forceResetIfNoRfBeforConnect ms
            // (12 s by default), otherwise ResetNetwork with 1.5 s; either way net and RF status
            // output is turned off and finishTime grows by the wait.
            if ((this.forceNetResetBeforConnect > 0 && connectTimeOut > this.forceNetResetBeforConnect))
            {
                if ((this.forceResetIfNoRfBeforConnect > 0 && (this._lastReceivedRfActivity == 0 || ETCU.GE(Environment.TickCount, this._lastReceivedRfActivity + this.forceResetIfNoRfBeforConnect))))
                {
                    result = this.SendToAccessPoint(this._currentState.Language.getCommand(Commands.ResetNetwork2), 3500, true, 0, false);

                    this.SendToAccessPoint(this._currentState.Language.getCommand(Commands.NetStatusOff), 200, true, 1);
                    this.SendToAccessPoint(this._currentState.Language.getCommand(Commands.RfStatusOff), 200, true, 1);
                    finishTime += 3500;
                }
                else
                {
                    result = this.SendToAccessPoint(this._currentState.Language.getCommand(Commands.ResetNetwork), 1500, true, 0, false);

                    this.SendToAccessPoint(this._currentState.Language.getCommand(Commands.NetStatusOff), 200, true, 1);
                    this.SendToAccessPoint(this._currentState.Language.getCommand(Commands.RfStatusOff), 200, true, 1);
                    finishTime += 1500;
                }
            }

            // Each try waits up to the whole timeout for one of five language messages, and
            // MessageNumber 1 ends the loop as success. A cancel throws; otherwise CancelCommand
            // is sent and, after 100 ms, another try starts while beginTime + connectTimeOut is
            // still ahead.
            do
            {
                // Connecte sur le capteur
                result = this.SendToAccessPoint(this._currentState.Language.getCommand(Commands.ConnectToSensor, nameForConnect), connectTimeOut, false, 0, false, this._currentState.Language.getMessage(Messages.LinkReady), this._currentState.Language.getMessage(Messages.LinkClosed), this._currentState.Language.getError(ErrorsMessages.ExecutionError), this._currentState.Language.getError(ErrorsMessages.IncorrectCommand), this._currentState.Language.getError(ErrorsMessages.Arguments));
                if ((result.MessageNumber == 1))
                {
                    break;
                }
                if ((this._cancel || result.MessageNumber == -3))
                {
                    if ((this._cancel))
                    {
                        throw this.ExceptionFactory.getCanceledException();
                    }
                }
                this.SendToAccessPoint(this._currentState.Language.getCommand(Commands.CancelCommand), connectTimeOut, true, 2);
                this.Sleep(100);
            }
            while (ETCU.GT(beginTime + connectTimeOut, Environment.TickCount));
            // SleepSensor later logs the time elapsed since this stamp as the communication
            // duration.
            this._beginConnect = Environment.TickCount;
            if ((result.MessageNumber == 1))
            {
                Trace.TraceInformation("Connected to : " + sensorName + " at " + DateTime.Now.ToString("dd/MM HH:mm:ss") + " in " + connectTimeOut.ToString());
                // With static addressing or a forced name, the sensor's address is looked up again
                // after the link is made; a missing one fails the connect and counts a connect
                // error.
                if ((this.GetCurrentMode() == AddressAllocationType.Static || forceSensorName))
                {
                    // Récupérer les informations après connexion sur le capteur
                    this.FlushIn();
                    this.setSensor(sensorName);
                    if ((this._sensorAddress <= 0))
                    {
                        Console.Write("getting address ");
                        this._connectErrorCount += 1;
                        return false;
                    }
                }
                // Close-port probes confirm the sensor answers over the new link: 3 retries, or 10
                // for V3 and bridge-box serial numbers. Since the loop runs while time or retries
                // remain, with 3 retries at least four probes are made even after finishTime,
                // unless one succeeds or a cancel stops it.
                int retries = 3;
                if (DeviceInformations.isV3(sensorName) || DeviceInformations.isBridgeBox(sensorName))
                {
                    retries = 10;
                    if (finishTime - Environment.TickCount < 10000)
                    {
                        finishTime = Environment.TickCount + 10000;
                    }
                }
                result = new CommandResult(-1);
                var askPwd = false;
                while ((finishTime > Environment.TickCount || retries >= 0) && !this._cancel)
                {
                    result = this.SendAndGetResult(this.ComLink.getCommandClosePort(), 800, true, 0, sensorName);
                    if ((result.MessageNumber == 1))
                    {
                        break;
                    }
                    // A reply containing "pwd " is a password prompt: the password manager
                    // supplies a password (asking again on later rounds once askPwd is set), it is
                    // sent with a CR and close-port is probed once more. A null password sets the
                    // cancel flag; a rejected one is reported to the manager and earns one extra
                    // retry.
                    if ((result.ReceivedMessage != null && result.ReceivedMessage.ToLower().Contains("pwd ")))
                    {
                        string pwd = null;
                        pwd = DevicePasswordManager.GetPassword(sensorName, askPwd, null);
                        if ((pwd == null))
                        {
                            this._cancel = true;
                        }
                        else
                        {
                            this._comLink.SendText(this._sensorName, pwd + "\r", true, false, null, true, 200, true, true, true);
                            result = this.SendAndGetResult(this.ComLink.getCommandClosePort(), 800, true, 0, sensorName);
                            if ((result.MessageNumber == 1))
                            {
                                break;
                            }
                            askPwd = true;
                            DevicePasswordManager.LoginFailed(sensorName);
                            retries += 1;
                        }
                    }
                    if ((this._cancel && this._cancel))
                    {
                        throw this.ExceptionFactory.getCanceledException();
                    }

                    // Between probes, ESC and then CAN×5+CR are written, 100 ms apart, and one
                    // retry is used up.
                    this.ComLink.WriteByte(Terminal_ESC);
                    this.Sleep(100);
                    this.ComLink.Write(Terminal_CAN_SEQ_RETURN, 0, Terminal_CAN_SEQ_RETURN.Length);
                    this.Sleep(100);
                    retries--;
                }
                if ((result.MessageNumber == 1))
                {
                    this._connectErrorCount = 0;
                    this._lastConnectedTime = Environment.TickCount;
                    Trace.TraceInformation("Connected to : 0x" + this._sensorAddress.ToString() + "(" + sensorName + ") at " + DateTime.Now.ToString("dd/MM HH:mm:ss"));
                    return true;
                }
                else
                {
                    Console.Write("imposible de fermer la communication ");
                }
            }
            else
            {
                Trace.TraceInformation("Impossible to connect to : " + sensorName + " at " + DateTime.Now.ToString("dd/MM HH:mm:ss") + " in " + connectTimeOut.ToString());
            }
            // A sensor whose LastSeenInt is later than beginTime was heard during the attempt;
            // only then does the failure count toward the threshold that makes readThreadImpl
            // reinitialise the access point.
            if ((this._sensorInfos != null && ETCU.GT(this._sensorInfos.LastSeenInt, beginTime)))
            {
                this._connectErrorCount += 1;
                Console.Write("informations obsolète ");
            }
            // The failure paths that reach here drop the link and end with no sensor selected.
            this.DisconnectAccessPoint(true);
            return false;
        }
        
        /// <summary>
        /// Retourne l'état du point d'accès
        /// </summary>
        /// <returns></returns>
        internal BaseState GetAccessPointState(bool echoon)
        {
            // Under lockObject; a failed query (null) also clears _currentState, so later checks
            // treat the access point as unknown.
            lock (this.lockObject)
            {
                BaseState theResult = this.GetAccessPointStateInternal(echoon);
                if (theResult == null)
                {
                    this._currentState = null;
                }
                return theResult;
            }
        }
        
        /// <summary>
        /// Interroge le point d'accès (version et status) et met à jour son état
        /// </summary>
        /// <returns></returns>
        private BaseState GetAccessPointStateInternal(bool echoon)
        {
            // nbLine sums the lines interpreted from the short-version and status replies, and
            // must reach the language's interpretConfigLineCount for the query to succeed.
            int nbLine = 0;
            DeviceState avState = this._currentState;
            try
            {
                // With no cached state the link is force-dropped and a fresh DeviceState is
                // filled; otherwise the cached one is updated in place.
                if ((avState == null))
                {
                    this.DisconnectAccessPoint(true);
                    avState = new DeviceState();
                }
                this._cancel = false;
                this.FlushIn();
                // A non-forced disconnect only resets the selection when no sensor is selected;
                // with a sensor selected it breaks out of that sensor link before the query.
                this.DisconnectAccessPoint(false);
                // A null reply reinitialises the access point, which re-enters this method through
                // TestConnected, and the query then gives null.
                string result = this.SendToAccessPoint(Terminal_Cmd_version, 1200, true, 1).ReceivedMessage;
                if ((result == null))
                {
                    Trace.TraceError("Indetermined result of version ({0},{1})", DateTime.Now, this);
                    this.InitializeAccessPoint();
                    return null;
                }

                // Fewer than 3 lines interpreted from the version reply means the reply was not
                // understood.
                if ((avState.interpretDatas(Terminal_Cmd_version, result) < 3))
                {
                    return null;
                }
                // The version reply sets the language; without it no further command text is
                // known.
                if ((avState.Language == null))
                {
                    return null;
                }

                if ((avState.Language.getCommand(Commands.getVersionShort) != null))
                {
                    result = this.SendToAccessPoint(avState.Language.getCommand(Commands.getVersionShort), 200, true, 1).ReceivedMessage;
                    if ((result == null))
                    {
                        return null;
                    }
                    nbLine += avState.interpretDatas(Terminal_Cmd_version, result);
                }

                // Status is fetched only when its command differs from the short-version command,
                // so the same reply is not counted twice.
                if ((avState.Language.getCommand(Commands.getStatus1) != null) && avState.Language.getCommand(Commands.getStatus1) != avState.Language.getCommand(Commands.getVersionShort))
                {
                    result = this.SendToAccessPoint(avState.Language.getCommand(Commands.getStatus1), 200, true, 1).ReceivedMessage;
                    if ((result == null))
                    {
                        return null;
                    }
                    nbLine += avState.interpretDatas(Terminal_Cmd_version, result);
                }
                if ((nbLine < avState.Language.interpretConfigLineCount()))
                {
                    return null;
                }

                // When echoon is true, net and RF status output are turned off after a successful
                // query.
                if (echoon)
                {
                    this.Sleep(30);
                    this.SendToAccessPoint(avState.Language.getCommand(Commands.NetStatusOff), 200, true, 1);
                    this.SendToAccessPoint(avState.Language.getCommand(Commands.RfStatusOff), 200, true, 1);
                }
                // The state is published only after every query above succeeded.
                this._currentState = avState;
                // The dialog protocol version defaults to 1 when the saved state is not an
                // AccessPointState. When the comlink uses another version, it and YModem are
                // rebuilt, replacing the _comLink that every other method reads.
                int av = 1;

                if ((this.getSavedAccessPointState() is AccessPointState))
                {
                    av = ((AccessPointState)this.getSavedAccessPointState()).DialogProtocolVersion;
                }
                string avName = this.getSavedAccessPointState().DeviceType ?? string.Empty;
                if (this._comLink.getDialogProtocolVersion() != av)
                {
                    this._comLink = ComLinkFactory.Instance.getComLink(this._com, this, av);
                    this._ymodem = new YModemProtocol( this._comLink );
                }

                // Device types starting with W in either case get encapsulation switched off on
                // the link.
                if (avName.StartsWith("W") || avName.StartsWith("w"))
                {
                    this._comLink.setCanEncapsulate(false);
                }
            }
            catch (Exception ex)
            {
                // Any failure drops the link and is rethrown as a com exception;
                // GetCurrentAccessPointState and the read thread's call through TestConnected
                // catch it.
                Console.WriteLine("ERROR GetAccessPointState : " + ex);
                this.DisconnectAccessPoint(true);
                throw this.ExceptionFactory.getComException("Erreur durant l'interprétation du texte du diagnostic du point d'accès", ex);
            }
            // Returns the parsed inner state rather than the DeviceState holding it.
            return avState.InnerState;
        }


        /// <summary>
        /// Retourne l'état du point d'accès
        /// </summary>
        /// <returns></returns>
        public BaseState GetCurrentAccessPointState()
        {
            // Uses the cached state when it has an inner state (the while runs at most once and
            // acts as an if); otherwise queries the access point with echoon true, and a query
            // that throws gives null.
            var avState = this._currentState;
            while ((avState != null))
            {
                if ((this.getSavedAccessPointState() != null))
                {
                    return this.getSavedAccessPointState();
                }
                break;
            }
            try
            {
                return this.GetAccessPointState(true);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Retourne le sn du point d'accès
        /// </summary>
        /// <returns></returns>
        public string getAccessPointSn()
        {
            // Never queries: gives the cached serial number, or null when no state is cached.
            var avState = this._currentState;
            while ((avState != null))
            {
                if ((this.getSavedAccessPointState() != null))
                {
                    return this.getSavedAccessPointState().SerialNumber;
                }
                break;
            }
            return null;
        }

        public bool TestConnected()
        {
            // Under lockObject, queries the access point state again unless the password manager
            // reports a login error for this port, in which case it returns false. A change in
            // IsActive is reported to WijiManager. Returns true only when a state with a non-empty
            // serial number was obtained; the while runs at most once.
            lock (this.lockObject)
            {
                while ((DevicePasswordManager.IsLoginError(_com.ToString()) == false))
                {
                    bool prevState = this.IsActive;
                    this.GetAccessPointState(true);
                    if ((prevState != this.IsActive))
                    {
                        WijiManager.Instance.updateWijiChanged(this);
                    }
                    if ((_currentState != null))
                    {
                        if ((this._currentState.SerialNumber != null))
                        {
                            return this._currentState.SerialNumber.Length > 0;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                return false;
            }
        }
        #endregion
        #endregion
        #region sensor actions

        /// <summary>
        /// Retourne la liste des capteurs qui sont connectés au point d'accès
        /// </summary>
        /// <returns></returns>
        public List<string> GetConnectedSensors()
        {
            // May query the access point for its state before taking the table lock.
            var theList = new List<string>();
            var state = this.GetCurrentAccessPointState() as AccessPointState;
            lock (this._avaibleSensorsLock)
            {
                foreach (var k in this._availableSensors)
                {
                    // A sensor is listed when its key is non-zero and MaxTimeAliveSensor is
                    // negative or its getTimeBeforeNextPoll is within MaxTimeAliveSensor × 1000,
                    // 60000 with the default of 60. It must also belong to this access point's
                    // network: matching NetClientID and NetApplicationID, unless either client id
                    // is 0 or no state is known.
                    if ((k.Key > 0) && k.Value != null && (this.MaxTimeAliveSensor < 0 || ETCU.LE(k.Value.getTimeBeforeNextPoll(), this.MaxTimeAliveSensor * 1000)))
                    {
                        if ((state == null) || k.Value == null || k.Value.NetClientId == 0 || state.NetClientID == 0 || state.NetClientID == k.Value.NetClientId && state.NetApplicationID == k.Value.NetApplicationId)
                        {
                            // Keys are turned back into sensor names with Utilities.getIdCapteur.
                            theList.Add(Utilities.getIdCapteur(k.Key));
                        }
                    }
                }
            }
            return theList;
        }

        /// <summary>
        /// Retourne les informations de connexion associé à chaque capteurs
        /// </summary>
        /// <returns></returns>
        public List<ISensorLinkInfo> GetSensorLinkInfos()
        {
            // Returns the table's own SensorLinkInfo objects, so later updates by
            // AddSensorLinkInfos show through the returned list.
            var theList = new List<ISensorLinkInfo>();
            lock (this._avaibleSensorsLock)
            {
                foreach (var k in this._availableSensors)
                {
                    if ((k.Key > 0) && ((k.Value != null)))
                    {
                        theList.Add(k.Value);
                    }
                }
            }
                return theList;
        }
        

        public List<string> GetSensorsFromAccessPoint()
        {
            // Holds lockObject throughout; connectToSensor(null, 500) drops any sensor link so
            // GetConnected goes to the access point, and its result is not used.
            lock (this.lockObject)
            {
                bool isInState = this.connectToSensor(null, 500);
                
                // get the connected sensors
                this._cancel = false;
                var result = this.SendAndGetResult(this._currentState.Language.getCommand(Commands.GetConnected), 500, true);
                string resultString = result.ReceivedMessage;

                // A null reply gives null rather than an empty list.
                if (resultString == null)
                {
                    return null;
                }

                List<string> namesCollec = new List<string>();

                // The reply is split on CR and LF; each non-empty line containing the
                // serial-number marker contributes the 16 characters starting at the marker.
                string[] iter = resultString.Split(new char[] {'\n', '\r'});
                for (int index = 0; index < iter.Length; index++)
                {
                    string s = iter[index];
                    if (!string.IsNullOrEmpty(s))
                    {
                        int snIndex = s.IndexOf(TempCommunicationTests.Terminal_SN_Hex);
                        if (snIndex >= 0)
                        {
                            namesCollec.Add(s.Substring(snIndex, 16));
                        }
                    }
                }
                return namesCollec;
            }
        }

        #endregion
        #region Configuration du serveur
        /// <summary>
        /// Retourne l'état du point d'accès
        /// </summary>
        /// <returns></returns>
        public IState GetAccessPointState()
        {
            // Passes echoon true only when no state is cached, so the status-off commands are sent
            // on the first query.
            return this.GetAccessPointState(this._currentState == null);
        }

        /// <summary>
        /// Définit la puissance d'émission + sauve dans l'etat SavedState
        /// </summary>
        /// <param name="value">la puissance doit etre (entre 0 et 9)</param>
        /// <returns></returns>
        public bool SetRFPower(int value)
        {
            // Power outside 0 to 9 throws before any traffic.
            if ((value < 0 || value > 9))
            {
                throw new ArgumentException();
            }
            lock (this.lockObject)
            {
                // Selects the access point itself, then sets the power and saves the
                // configuration; both must return message 0, and the save is not sent when the set
                // fails. Only then is NetRFPower updated in the cached state, so a failed save
                // leaves the cached value unchanged.
                this.setSensor(null);
                if ((this.SendAndGetResult(this._currentState.Language.getCommand(Commands.RFPower) + " " + value.ToString(), 500, true, null).MessageNumber == 0) && (this.SendAndGetResult(this._currentState.Language.getCommand(Commands.SaveConfig), 2000, true, null).MessageNumber == 0))
                {
                    if ((this.GetCurrentAccessPointState() != null) && (this.getSavedAccessPointState() is AccessPointState))
                    {
                        ((AccessPointState) this.getSavedAccessPointState()).NetRFPower = value;
                    }
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Définit le mode d'adressegae + sauve dans l'etat SavedState
        /// </summary>
        /// <param name="type">le mode d'adressage</param>
        /// <returns></returns>
        public bool SetAddressAllocationType(AddressAllocationType type)
        {
            lock (this.lockObject)
            {
                this.setSensor(null);
                // The enum is sent as its integer value; the cached mode, read by GetCurrentMode
                // and so by connectToSensor, changes only after both the set and the save return
                // 0.
                if ((this.SendAndGetResult(this._currentState.Language.getCommand(Commands.NetAddressAllocationType) + " " + ((int)type).ToString(), 500, true, null).MessageNumber != 0) || (this.SendAndGetResult(this._currentState.Language.getCommand(Commands.SaveConfig), 2000, true, null).MessageNumber != 0))
                {
                    return false;
                }
                if ((this.GetCurrentAccessPointState() != null) && (this.getSavedAccessPointState() is AccessPointState))
                {
                    ((AccessPointState) this.getSavedAccessPointState()).NetAddressAllocationType = type;
                }
                return true;
            }
        }


        /// <summary>
        /// Définit le bail de l'adresse des capteurs + sauve dans l'etat SavedState
        /// </summary>
        /// <param name="value">le temps du bail</param>
        /// <returns></returns>
        public bool SetLease(int value)
        {
            // A negative lease throws; 0 is accepted and sent.
            if ((value < 0))
            {
                throw new ArgumentException();
            }
            lock (this.lockObject)
            {
                this.setSensor(null);
                // Same set-then-save sequence as SetRFPower; the cached NetLease follows only on
                // success.
                if ((this.SendAndGetResult(this._currentState.Language.getCommand(Commands.NetDefaultLease) + " " + value.ToString(), 500, true, null).MessageNumber != 0) || (this.SendAndGetResult(this._currentState.Language.getCommand(Commands.SaveConfig), 2000, true, null).MessageNumber != 0))
                {
                    return false;
                }
                if ((this.GetCurrentAccessPointState() != null) && (this.getSavedAccessPointState() is AccessPointState))
                {
                    ((AccessPointState) this.getSavedAccessPointState()).NetLease = value;
                }
                return true;
            }
        }

        #endregion
        #region actions de tests


        /// <summary>
        /// Exécute une action sur le capteur indiqué en son nom (SN-XXXX-XXXX)
        /// </summary>
        /// <param name="sensor">le sn du capteur</param>
        /// <param name="action">l'action à exécuter sur le capteur</param>
        /// <returns>le résulat de l'action</returns>
        public object runExtendedAction(string sensor, IExtendedAction action)
        {
            return this.runExtendedAction(sensor, action, true);
        }

        internal object runExtendedAction(string sensor, IExtendedAction action, bool connect)
        {
            // Holds lockObject for the whole action, so the read thread's polling and keep-alives
            // wait until it ends. _currentAction is set so CancelCurrentCommand and the progress
            // getters can reach it. The last argument to run is true only when stay-connected is
            // off.
            lock (this.lockObject)
            {
                this._cancel = false;
                this._currentAction = action;
                var aResult = action.run(sensor, connect, this._stayConnectedTime == 0);
                // An action that returns a ComException as its result, instead of throwing it,
                // triggers a reinitialisation of the access point while the lock is still held.
                if ((aResult is ComException))
                {
                        this.InitializeAccessPoint();
                        
                    }
                this._currentAction = null;
                    // With stay-connected on, both session stamps restart now, so the read thread
                    // keeps the session for another _stayConnectedTime and sends its next
                    // keep-alive a second later.
                    if ((this._stayConnectedTime > 0))
                    {
                        this._lastStayConnectedSent = this._lastConnectedTime = Environment.TickCount;
                    }
                return aResult;
            }
        }

        /// <summary>
        /// Permet de forcer la connexion si le capteur est connecté : à utiliser avec prudence
        /// </summary>
        /// <param name="sn">le sn du capteur</param>
        /// <returns></returns>
        public bool StayConnected(string sn)
        {
            // The serial numbers are compared ignoring case; when the named sensor is the selected
            // one and IsSensorConnected holds, the idle timer restarts so the read thread keeps
            // the link another _stayConnectedTime.
            var isSameSensor = string.Equals(this._sensorName, sn, StringComparison.OrdinalIgnoreCase);// check if same sensor
            if (isSameSensor && this.IsSensorConnected)
            {
                this._lastConnectedTime = Environment.TickCount; // update refresh time


                return true;
            }

            return true;

        }
        
        #region Communication proprement dite

        public virtual object runExtendedAction(string sensor, IActionParameters parameters)
        {
            // getAction builds the action and wires it to this instance's link before it runs with
            // connect set to true.
            var action = this.getAction(parameters);
            action.setParameters(parameters);
            return this.runExtendedAction(sensor, action, true);
        }
        #endregion

        #region Getters / Setters

        /// <summary>
        /// Renvoie l'action en cours d'exécution (null sinon)  
        /// </summary>
        /// <returns></returns>
        public IExtendedAction getCurrentAction()
        {
            return this._currentAction;
        }

        internal void setCurrentAction(IExtendedAction action)
        {
            this._currentAction = action;
        }

        #endregion
        #region STEP ACTION




        public double getCurrentProgress()
        {
            // Gives -1 when progress is disabled, no action runs, the action is not a BaseAction,
            // or the getter throws.
            try
            {
                if (this.UseProgress)
                {
                    if ((this._currentAction != null && (this._currentAction is BaseAction)))
                    {
                        return ((BaseAction)this._currentAction).getProgress();
                    }
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error:getProgress" + ex.Message + "\r\n" + ex.StackTrace);
            }
            return -1;
        }

        public double getCurrentStepProgress()
        {
            // Same fallbacks as getCurrentProgress: -1 when progress is disabled, no BaseAction
            // runs, or the call throws.
            try
            {
                if (this.UseProgress)
                {
                    if ((this._currentAction != null && (this._currentAction is BaseAction)))
                    {
                        return ((BaseAction)this._currentAction).getStepProgress();
                    }
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error:getStepProgress" + ex.Message + "\r\n" + ex.StackTrace);
            }
            return -1;
        }

        public string getCurrentStepName()
        {
            // An empty string stands for no step name in each fallback case.
            try
            {
                if (this.UseProgress)
                {
                    if ((this._currentAction != null && (this._currentAction is BaseAction)))
                    {
                        return ((BaseAction)this._currentAction).getStepName();
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error:getCurrentStepName" + ex.Message + "\r\n" + ex.StackTrace);
            }
            return string.Empty;
        }

        public StepsManager getCurrentStepManager()
        {
            // null in each fallback case, whether progress is disabled, no BaseAction runs or the
            // call throws.
            try
            {
                if (this.UseProgress)
                {
                    if ((this._currentAction != null && (this._currentAction is BaseAction)))
                    {
                        return ((BaseAction)this._currentAction).getStepManager();
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error:getStepManager" + ex.Message + "\r\n" + ex.StackTrace);
            }
            return null;
        }
        #endregion
        #endregion
        #region Gestion des événements

        /// <summary>
        /// Plugin launchers that receive each event LaunchEvent handles, after the typed handlers;
        /// guarded by eventLaunchersLock.
        /// </summary>
        protected List<IEventLauncher> _eventLaunchers = new List<IEventLauncher>();
        protected object eventLaunchersLock = new object();

        private Dictionary<Type, IExtendedAction> _actions = new Dictionary<Type, IExtendedAction>();

        private void initEvents()
        {
            // Runs at below-normal priority, so event delivery yields to the read thread; the
            // thread is registered in Threads.threads and removes itself on exit.
            this._eventsThread = new Thread(this.eventsThreadImpl);
            this._eventsThread.IsBackground = true;
            this._eventsThread.Name = "AsyncWijicomEventThread : " + this.ToString();
            this._eventsThread.Priority = ThreadPriority.BelowNormal;
            this._eventsThread.Start();
            Threads.threads.Add(this._eventsThread);
        }



        #endregion
        #region Gestion des informations des capteurs

        internal int getSensorAddress(string sensorName)
        {
            // Gives -1 for an empty name or for a sensor not in the table.
            if ((!string.IsNullOrEmpty(sensorName)))
            {
                var sensid = Utilities.getIdCapteurAsLong(sensorName);
                lock (this._avaibleSensorsLock)
                {
                    if ((this._availableSensors.ContainsKey(sensid)))
                    {
                        return this._availableSensors[sensid].Address;
                    }
                }
            }
            return -1;
        }

        internal int getSensorAddress(ulong sensorid)
        {
            // Id 0 gives -1 without a lookup, as does an unknown id.
            if ((sensorid > 0))
            {
                lock (this._avaibleSensorsLock)
                {
                    if ((this._availableSensors.ContainsKey(sensorid)))
                    {
                        return this._availableSensors[sensorid].Address;
                    }
                }
            }
            return -1;
        }

        internal SensorLinkInfo getSensorInfos(ulong sensorid)
        {
            // null for id 0 or an unknown id; setSensor fills _sensorInfos from this.
            if ((sensorid > 0))
            {
                lock (this._avaibleSensorsLock)
                {
                    if ((this._availableSensors.ContainsKey(sensorid)))
                    {
                        return this._availableSensors[sensorid];
                    }
                }
            }
            return null;
        }

        internal bool isSensorVisible(string sensorname)
        {
            // Without a cached access point state nothing is visible. An empty name counts as
            // visible, as does the access point's own serial number; other sensors must be in the
            // table and, when MaxTimeAliveSensor is not negative, have getTimeBeforeNextPoll
            // within MaxTimeAliveSensor × 1000.
            if ((this._currentState == null))
            {
                return false;
            }
            if ((!string.IsNullOrEmpty(sensorname)))
            {
                if ((sensorname.Equals(this._currentState.SerialNumber)))
                {
                    // puis que c'est le nom du point d'aeccès, le capteur est visible
                    return true;
                }
                var sensid = Utilities.getIdCapteurAsLong(sensorname);
                lock (this._avaibleSensorsLock)
                {
                    if ((this._availableSensors.ContainsKey(sensid)))
                    {
                        if (this.MaxTimeAliveSensor < 0)
                        {
                            return true;
                        }
                        return ETCU.LE(this._availableSensors[sensid].getTimeBeforeNextPoll(), this.MaxTimeAliveSensor * 1000);
                    }
                }
                return false;
            }
            return true;
        }

        internal void setSensorInfoTimer(string sensorName, int timer)
        {
            if ((!string.IsNullOrEmpty(sensorName)))
            {
                // Timers of 1 or less are ignored, leaving the known timer as it was.
                if ((timer <= 1))
                {
                    return;
                }
                var sensid = Utilities.getIdCapteurAsLong(sensorName);
                lock (this._avaibleSensorsLock)
                {
                    if ((this._availableSensors.ContainsKey(sensid)))
                    {
                        this._availableSensors[sensid]._knownTimer = timer;
                    }
                }
            }
        }

        public DeviceState getSensorInfoState(string sensorName)
        {
            // An empty name or the access point's serial number gives the access point's
            // DeviceState; other names give the sensor's CurrentState from the table, or null when
            // it is absent.
            if ((string.IsNullOrEmpty(sensorName)))
            {
                return this._currentState;
            }
            var thestate = this._currentState;
            if ((thestate != null && this._currentState.SerialNumber == sensorName))
            {
                return this._currentState;
            }

            var sensid = Utilities.getIdCapteurAsLong(sensorName);
            lock (this._avaibleSensorsLock)
            {
                if ((this._availableSensors.ContainsKey(sensid)))
                {
                    return this._availableSensors[sensid].CurrentState;
                }
            }

            return null;
        }

        public ISensorLinkInfo getSensorInfo(string sensorName)
        {
            // Gives the table's own entry, or null for an empty or unknown name.
            if ((!string.IsNullOrEmpty(sensorName)))
            {
                var sensid = Utilities.getIdCapteurAsLong(sensorName);
                lock (this._avaibleSensorsLock)
                {
                    if ((this._availableSensors.ContainsKey(sensid)))
                    {
                        return this._availableSensors[sensid];
                    }
                }
            }
            return null;
        }

        internal void setSensorInfoState(string sensorName, DeviceState state)
        {
            if ((string.IsNullOrEmpty(sensorName)))
            {
                this._currentState = state;
            }
            var sensid = Utilities.getIdCapteurAsLong(sensorName);
            lock (this._avaibleSensorsLock)
            {
                if ((this._availableSensors.ContainsKey(sensid)))
                {
                    this._availableSensors[sensid].CurrentState = state;
                }
            }
        }

        protected int _lastReceivedRfActivity;
        internal void addRfActivity(int lastActivity)
        {
            // Stores the tick of the last RF activity; connectToSensor uses it to choose between
            // the two network reset commands.
            this._lastReceivedRfActivity = lastActivity;
        }
        

        /// <summary>
        /// Adds a sensor not seen on the network yet.
        /// </summary>
        internal SensorLinkInfo AddSensorLinkInfos(ulong sensorname)
        {
            // Registers with lastSeen 0, which leaves the ping clock alone and raises no activity
            // event for a new entry.
            return this.AddSensorLinkInfos(sensorname, 0, false, 0, 0, 0, 0);
        }

        /// <summary>
        /// Mets à jour les informations pour 1 seul capteur
        /// </summary> 
        internal SensorLinkInfo AddSensorLinkInfos(ulong sensorname, int lastSeen, bool poll, int ads, float dbm, int rfProtocolVersion, int net)
        {
            SensorLinkInfo si = null;
            string asN = null;
            lock (this._avaibleSensorsLock)
            {
                // Any non-zero sighting of any sensor counts as a ping for the read thread's
                // no-ping reinitialisation check.
                if ((lastSeen != 0))
                {
                    this._lastReceivedPing = lastSeen;
                }
                // A known sensor is updated in place; an unknown one is added only when Tests can
                // resolve its name, otherwise null is returned and nothing is stored.
                if (this._availableSensors.ContainsKey(sensorname))
                {
                    si = this._availableSensors[sensorname];
                    si.update(lastSeen, ads, poll, dbm, rfProtocolVersion, net);
                    asN = si._sensorName;
                }
                else
                {
                    try
                    {
                        // The sensor name initialisation may fail if sensplayer isn't set
                        asN = this.Tests.getSensorName(Utilities.getIdCapteur(sensorname));
                    }
                    catch
                    {
                    }
                    if ((asN == null))
                    {
                        return null;
                    }
                    this._availableSensors.Add(sensorname, si = new SensorLinkInfo(lastSeen, ads, poll, dbm, rfProtocolVersion, net));
                    si._sensorName = asN;
                    si._sensorid = sensorname;
                }
            }
            // Déclencher activité sur le capteur en dehors du lock
            if (!string.IsNullOrEmpty(asN) && si.LastSeenInt != 0)
            {
                // An event is queued only for a named entry with a non-zero LastSeenInt, so a new
                // entry registered with lastSeen 0 stays silent.
                OnSensorActivity(asN, si);
            }
            return si;
        }


        internal void AddSensorUnsolicitedData(ulong sensorname, byte[] data, int offset, int length)
        {
            // Does nothing without SensorUnsolicitedData subscribers, for unknown or unnamed
            // sensors, or for null data or a length of 5 or less.
            if ((this.hasUnsolicitedData() == false))
            {
                return;
            }
            SensorLinkInfo si = null;
            if (this._availableSensors.ContainsKey(sensorname) == false)
            {
                return;
            }
            si = this._availableSensors[sensorname];
            string asN = si._sensorName;
            if (string.IsNullOrEmpty(asN) || data == null || length <= 5)
            {
                return;
            }
            // The 32-bit value read at index 1 is compared with the last one kept for this sensor;
            // an equal value is dropped as a repeat, so a value is raised only when it changes.
            int whole = Utilities.getInt32(data, 1);
            if ((si._lastUnsolicitedData == whole))
            {
                return;
            }
            si._lastUnsolicitedData = whole;
            // The event gets its own copy of the given range, so the caller's buffer can be reused
            // afterwards.
            var foreignArgsData = new byte[length];
            Array.Copy(data, offset, foreignArgsData, 0, length);
            OnSensorUnsolicitedData(asN, si, foreignArgsData);
        }

        #endregion
        #region EVENTS



        /// <summary>
        /// Handlers of these events run on the events thread, not on the thread that reported the
        /// activity.
        /// </summary>
        public event EventHandler<BaseSensorActivityEvent> SensorActivity;

        public event EventHandler<BaseSensorUnsolicitedDataEvent> SensorUnsolicitedData;
        
        public event EventHandler<EventArgs> WijiEvent;

        /// <summary>
        /// Producers check these before building an event, so nothing is queued while no handler is
        /// attached.
        /// </summary>
        public virtual bool hasEventsOther()
        {
            return this.WijiEvent != null;
        }

        protected virtual bool hasActionActivity()
        {
            return this.SensorActivity != null;
        }


        protected virtual bool hasUnsolicitedData()
        {
            return this.SensorUnsolicitedData != null;
        }



        private void OnSensorActivity(string sensorName, SensorLinkInfo infos)
        {
            if ((this.hasActionActivity()))
            {
                this.AddEvent(new BaseSensorActivityEvent(sensorName, infos, this));
            }
        }

        private void OnSensorUnsolicitedData(string sensorName, SensorLinkInfo infos, byte[] data)
        {
            if ((this.hasUnsolicitedData()))
            {
                Debug.Assert(data != null);
                Debug.Assert(data.Length > 0);
                this.AddEvent(new BaseSensorUnsolicitedDataEvent(sensorName, infos, data, this));
            }
        }

        /// <summary>
        /// Other events are queued only while WijiEvent has a subscriber; plugin launchers receive
        /// them only in that case.
        /// </summary>
        public void AddOtherEvent(EventArgs args)
        {
            if (this.hasEventsOther())
            {
                this.AddEvent(args);
            }
        }

        /// <summary>
        /// Any thread may enqueue; the lock is held only for the Enqueue itself.
        /// </summary>
        public void AddEvent(EventArgs args)
        {
            try
            {
                Monitor.Enter(this._eventsLock);
                this._eventsQueue.Enqueue(args);
            }
            catch
            {
            }
            finally
            {
                Monitor.Exit(this._eventsLock);
            }
        }

        /// <summary>
        /// Delivers at most one event per pass, pausing 10 ms after an event and 200 ms when the
        /// queue is empty, and waiting at most 10 ms for the queue lock. Exceptions from a pass are
        /// swallowed so delivery continues, and the loop ends once Dispose sets _eventsThread to
        /// null.
        /// </summary>
        private void eventsThreadImpl()
        {
            do
            {
                try
                {
                    EventArgs argsFound = null;
                    if (this._eventsQueue.Count > 0)
                    {
                        try
                        {
                            if (Monitor.TryEnter(this._eventsLock, 10))
                            {
                                argsFound = this._eventsQueue.Dequeue();
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            Monitor.Exit(this._eventsLock);
                        }
                    }
                    if ((argsFound != null))
                    {
                        this.LaunchEvent(argsFound);
                        argsFound = null;
                        Thread.Sleep(10);
                    }
                    else
                    {
                        Thread.Sleep(200);
                    }
                }
                catch
                {
                }
            }
            while ((this._eventsThread != null));
            try
            {
                Threads.threads.Remove(Thread.CurrentThread);
            }
            catch
            {
            }
        }

        #endregion
        #region INTERNE

        /// <summary>
        /// Vide le tampon de réception de la communication
        /// </summary>
        protected void FlushIn()
        {
            // A missing comlink is skipped instead of throwing.
            if (this._comLink is object)
            {
                this._comLink.FlushIn();
            }
        }

        /// <summary>
        /// Attendre quelques millisecondes en effectuant les actions en attente
        /// </summary>
        /// <param name="ms">le temps d'attente</param>
        /// <remarks></remarks>
        public void Sleep(int ms)
        {
            this.Sleep(ms, null);
        }

        /// <summary>
        /// Attendre quelques millisecondes en effectuant les actions en attente
        /// </summary>
        /// <param name="ms">le temps d'attente</param>
        /// <param name="tosend">byte à envoyer tous les 5s</param>
        /// <remarks></remarks>
        public void Sleep(int ms, byte? tosend)
        {
            // Waits under 20 ms are a plain Thread.Sleep; longer ones poll in 10 ms steps,
            // draining the receive buffer at each step until ms has passed.
            if (ms < 20)
            {
                Thread.Sleep(ms);
                return;
            }
            int inactive = 0;
            // When a byte is given and a sensor address is selected, that byte is written every 5
            // s of the wait; Sleep(12000, b), for example, writes b at about 5 s and 10 s.
            if ((tosend.HasValue) && (this._sensorAddress > 0))
            {
                inactive = Environment.TickCount + 5000;
            }
            var lastCheck = Environment.TickCount + ms;
            do
            {
                this.FlushIn();
                if ((inactive != 0 && tosend.HasValue && ETCU.GE(Environment.TickCount, inactive)))
                {
                    this.ComLink.WriteByte(tosend.Value);
                    inactive = Environment.TickCount + 5000;
                }
                if ((ETCU.LE(Environment.TickCount, lastCheck)))
                {
                    Thread.Sleep(10);
                }
            }
            while (ETCU.LE(Environment.TickCount, lastCheck));
        }

        private static byte[] _sleepCommand = new byte[] {
						(byte)'s',
						(byte)'l',
						(byte)'e',
						(byte)'e',
						(byte)'p',
						13
						};

        /// <summary>
        /// Met le capteur en veille puis déconnecte le point d'accès
        /// </summary>
        public void SleepSensor()
        {
            try
            {
                try
                {
                    // Sends the sensor's full powerdown command to the current comlink address
                    // when its state is known, and logs how long the link lasted since
                    // _beginConnect plus any file size. The link is dropped afterwards even if
                    // that step failed, and every exception is swallowed, since the read thread
                    // calls this on its way out.
                    var inf = this._sensorInfos;
                    if (inf != null && this._sensorInfos.CurrentState != null)
                    {
                        this._comLink.WriteText(this._comLink.getAddress(), this._sensorInfos.CurrentState.Language.getCommand(Commands.FullPowerdown));
                        Console.WriteLine(this._com.ToString() + "  Disconnected from sensor : " + this._sensorName + " at : " + DateTime.Now.ToString("dd/MM HH:mm:ss") + ((this._beginConnect != 0) ? " communication " + Math.Abs(Environment.TickCount - this._beginConnect).ToString() : "") + (this._fileSizeConnect > 0 ? " file size " + this._fileSizeConnect.ToString() : ""));
                    }
                }
                catch
                {
                }
                this.DisconnectAccessPoint(true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Déconnecte le point d'accés
        /// </summary>
        /// <remarks></remarks>
        public void DisconnectAccessPoint(bool force)
        {
            try
            {
                // Clearing the keep-alive stamp stops the read thread's stay-connected branch for
                // this session.
                this._lastStayConnectedSent = 0;
                // Without force and with no sensor selected there is no sensor link to break, so
                // only the selection is reset.
                if (this._sensorName == null && !force)
                {
                    this.setSensor(null);
                    return;
                }
                if ((this._comLink == null))
                {
                    return;
                }
                // Breaks the link with a fixed sequence sent to address -1: Ctrl-C, ESC, an empty
                // line with a 50 ms wait, and the language's CancelCommand when a state is known,
                // with short pauses between them. Each step's failure is ignored so the later
                // steps still run.
                this.Sleep(20);
                try
                {
                    this._comLink.WriteByte(-1, RFPorts.None, Terminal_ControlC);
                }
                catch
                {
                }
                this.Sleep(20);
                try
                {
                    this._comLink.WriteByte(-1, RFPorts.None, Terminal_ESC);
                }
                catch
                {
                }
                this.Sleep(60);
                try
                {
                    this.SendToAccessPoint(string.Empty, 50, true, 0);
                }
                catch
                {
                }
                this.Sleep(20);
                try
                {
                    if (this._currentState != null)
                    {
                        this.SendToAccessPoint(this._currentState.Language.getCommand(Commands.CancelCommand), 200, true, 1);
                    }
                }
                catch
                {
                }
                this.Sleep(20);
                // Ends with no sensor selected and the comlink set to address -1.
                this.setSensor(null);
            }
            catch
            {
            }
        }


        /// <summary>
        /// Réinitialise la communication avec le point d'accès
        /// </summary>
        /// <remarks></remarks>
        public void InitializeAccessPoint()
        {
            try
            {
                Trace.TraceError("{0} Réinitialisation du point d'accès sur erreur : {1}", DateTime.Now, this);
                Console.WriteLine("{0} Réinitialisation du point d'accès sur erreur : {1}", DateTime.Now, this);
                // Stamped before and again after the reset, so _initialisationMinTime is counted
                // from the latest completion.
                this._lastInititialization = Environment.TickCount;
                this.DisconnectAccessPoint(false);
                // Closes and reopens the port with 50 ms pauses; without a port object nothing
                // more is done.
                if ((this.CommunicationInterface == null))
                {
                    return;
                }
                this.Sleep(50);
                this.CommunicationInterface.Disconnect();
                this.Sleep(50);
                // A line that does not open has no access point to wait for: its state query
                // would come back here at once, over and over, until the stack overflows.
                if (!this.CommunicationInterface.Connect())
                {
                    return;
                }
                this.Sleep(50);
                // Sends "+++" for up to 8 s with one retry, waiting for the reply "To be continued
                // application mode", then an empty line with up to five retries.
                this.SendToAccessPoint("+++", 8000, false, 1, "To be continued application mode");
                this.Sleep(100);
                this.SendToAccessPoint("", 1000, true, 5);
                // Up to five TestConnected tries, 2 s apart and about 10 s in all, stopping at the
                // first success.
                for (int i = 0; i < 5; i++) // attendre 10s  
                {
                    try
                    {
                        if (this.TestConnected())
                        {
                            break;
                        }
                    }
                    catch
                    {
                    }
                    Thread.Sleep(2000);
                }
                // The state is tested once more; when it is known, net and RF status output are
                // turned off. If the test throws, the two commands are sent from the catch
                // instead, and a failure there is swallowed by the outer catch.
                try
                {
                    // Doit forcement s'être synchronisé
                    if (this.TestConnected())
                    {
                        this.SendToAccessPoint(this._currentState.Language.getCommand(Commands.NetStatusOff), 200, true, 1);
                        this.SendToAccessPoint(this._currentState.Language.getCommand(Commands.RfStatusOff), 200, true, 1);
                    }
                    else
                    {
                        Console.WriteLine("Impossible de se synchronisé sur le point d'accès");
                    }
                }
                catch
                {
                    this.SendToAccessPoint(this._currentState.Language.getCommand(Commands.NetStatusOff), 200, true, 1);
                    this.SendToAccessPoint(this._currentState.Language.getCommand(Commands.RfStatusOff), 200, true, 1);
                }


                ComLogger.log(this._com.ToString(), "PARAMETRAGE CAPTEURS");
                Console.Write("reset finished");
                this._lastInititialization = Environment.TickCount;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Envoyer un texte au point d'accès puis connaitre la réponse
        /// </summary>
        /// <param name="message">le message à envoyer au point d'accès</param>
        /// <param name="echoSharpIsWaitedResponse">si #<(n bytes) est reçu le texte est il considéré
        /// comme la réponse attendue ?</param>
        /// <param name="waitedResponses">tableau des réponses attendues</param>
        /// <returns>retourne le numéro la chaine des réponses attendue reçue (index commence par 0)
        /// OU -1 en cas d'erreur OU -2 en cas de timeout</returns>
        /// <remarks></remarks>
        public int Send(string message)
        {
            // Each Send overload returns only the MessageNumber of SendAndGetResult; the defaults
            // are an echo counted as the answer, Retries and ComTimeout.
            return this.Send(message, true);
        }

        public int Send(string message, bool echoSharpIsWaitedResponse, params string[] waitedResponses)
        {
            // Retries 0 is raised to 1. With retries 1 the full SendAndGetResult loop sends at
            // most twice, and with the default of 3 at most four times.
            return this.Send(message, echoSharpIsWaitedResponse, this.Retries == 0 ? 1 : this.Retries, waitedResponses);
        }

        public int Send(string message, bool echoSharpIsWaitedResponse, int retries, params string[] waitedResponses)
        {
            return this.Send(message, this._comTimeOut, echoSharpIsWaitedResponse, retries, waitedResponses);
        }

        public int Send(string message, int giventimeout, bool echoSharpIsWaitedResponse, params string[] waitedResponses)
        {
            return this.Send(message, giventimeout, echoSharpIsWaitedResponse, this.Retries == 0 ? 1 : this.Retries, waitedResponses);
        }

        public int Send(string message, int giventimeout, bool echoSharpIsWaitedResponse, int retries, params string[] waitedResponses)
        {
            return this.SendAndGetResult(message, giventimeout, echoSharpIsWaitedResponse, retries, waitedResponses).MessageNumber;
        }

        /// <summary>
        /// Envoyer un texte au point d'accès puis connaitre la réponse
        /// </summary>
        /// <param name="message">le message à envoyer au point d'accès</param>
        /// <param name="echoSharpIsWaitedResponse">si #<(n bytes) est reçu le texte est il considéré
        /// comme la réponse attendue ?</param>
        /// <param name="waitedResponses">tableau des réponses attendues</param>
        /// <returns>retourne le numéro la chaine des réponses attendue reçue (index commence par 0)
        /// OU -1 en cas d'erreur OU -2 en cas de timeout</returns>
        /// <remarks></remarks>
        public CommandResult SendAndGetResult(string message, int giventimeout)
        {
            return this.SendAndGetResult(message, giventimeout, true);
        }

        public CommandResult SendAndGetResult(string message, int giventimeout, bool echoSharpIsWaitedResponse, params string[] waitedResponses)
        {
            return this.SendAndGetResult(message, giventimeout, echoSharpIsWaitedResponse, this.Retries == 0 ? 1 : this.Retries, waitedResponses);
        }

        public CommandResult SendAndGetResult(string message, int giventimeout, bool echoSharpIsWaitedResponse, int retries, params string[] waitedResponses)
        {
            return this.SendAndGetResult(message, giventimeout, echoSharpIsWaitedResponse, retries, true, true, waitedResponses);
        }

        /// <summary>
        /// Envoyer un texte au point d'accès puis connaitre la réponse
        /// </summary>
        /// <param name="message">le message à envoyer au point d'accès</param>
        /// <param name="echoSharpIsWaitedResponse">si #<(n bytes) est reçu le texte est il considéré
        /// comme la réponse attendue ?</param>
        /// <param name="waitedResponses">tableau des réponses attendues</param>
        /// <returns>retourne le numéro la chaine des réponses attendue reçue (index commence par 0)
        /// OU -1 en cas d'erreur OU -2 en cas de timeout</returns>
        /// <remarks></remarks>
        public CommandResult SendAndGetResult(string message, int giventimeout, bool echoSharpIsWaitedResponse, int retries, bool writeOnWait, bool autoAddCr, params string[] waitedResponses)
        {
            var result = new CommandResult(-1);
            var counter = 0;
            do
            {
                try
                {
                    // Before the first try of a non-empty message with a timeout over 500 ms, the
                    // link is woken up, unless a confirmed answer came in the last 500 ms
                    // (_lastSharp).
                    bool checkLink = message != "" && message != null && giventimeout > 500;
                    checkLink = checkLink && (this._lastSharp == 0 || ETCU.LE(this._lastSharp + 500, Environment.TickCount));
                    if (counter == 0 && checkLink)
                    {
                        // procédure de 'réenervage' de la communication
                        int time = Environment.TickCount + ((giventimeout < 5000) ? giventimeout : 5000);
                        // The wake-up sends empty lines for at most the smaller of the timeout and
                        // 5 s: the first waits ComTimeout + 1 ms, later ones that same bounded
                        // timeout, with 200 ms between failures. With a 3000 ms timeout that is up
                        // to 3 s of probing; if none is answered, the failed result is returned
                        // without sending the message.
                        bool first = true;
                        while (ETCU.GE(time, Environment.TickCount))
                        {
                            result = this._comLink.SendText(this._sensorName, "", true, false, null, true, (first? ComTimeout + 1 : (giventimeout < 5000) ? giventimeout : 5000), true, true, false);
                            this.FlushIn();
                            if (result.MessageNumber < 0)
                            {
                                // attendre
                                Thread.Sleep(200);
                            }
                            else
                            {
                                this._lastSharp = Environment.TickCount;
                                break;
                            }
                            first = false;
                        }
                        if (result.MessageNumber < 0)
                        {
                            this._lastSharp = 0;
                            return result;
                        }
                    }
                    // Retries first check that the link answers an empty line within twice
                    // ComTimeout (1000 ms by default) and send the message only then; a failed
                    // check keeps its negative result for the loop.
                    if (counter > 0)
                    {
                        // Vérifier d'abord que le point d'accès répond
                        result = this._comLink.SendText(this._sensorName, "", true, false, null, true, this.ComTimeout*2, false, true, false);
                        if (result.MessageNumber >= 0)
                        {
                            this._lastSharp = Environment.TickCount;
                            result = this._comLink.SendText(this._sensorName, message, echoSharpIsWaitedResponse, echoSharpIsWaitedResponse, waitedResponses, true, giventimeout, writeOnWait, autoAddCr, false);
                        }
                        else
                        {
                            this._lastSharp = 0;
                        }
                    }
                    else
                    {
                        result = this._comLink.SendText(this._sensorName, message, echoSharpIsWaitedResponse, echoSharpIsWaitedResponse, waitedResponses, true, giventimeout, writeOnWait, autoAddCr, false);
                    }
                    // Result -5 on the first try gets one immediate resend that does not count as
                    // a retry.
                    if (counter == 0 && result.MessageNumber == -5)
                    {
                        result = this._comLink.SendText(this._sensorName, message, echoSharpIsWaitedResponse, echoSharpIsWaitedResponse, waitedResponses, true, giventimeout, writeOnWait, autoAddCr, false);
                    }

                    if ((message != null && result.MessageNumber < 0))
                    {
                        // Messages containing "pwd" are masked in the trace.
                        Trace.TraceInformation("Error sending command : " + ((message != null && message.Contains("pwd")) ? "pwd ***" : message) + " retry " + counter.ToString() + " with retries " + retries.ToString());
                    }
                }
                catch (Exception ex)
                    {
                        this._lastSharp = 0;
                        throw this.ExceptionFactory.getComException("Erreur envoi du message", ex);
                    }

                counter++;

                // After a failed erase or eraseall the CAN sequence is written and the link is
                // marked as unconfirmed before the next try.
                if ((result.MessageNumber < 0 && message != null))
                {
                    if (message.StartsWith("erase") || message.StartsWith("eraseall"))
                    {
                        this._lastSharp = 0;
                        this._comLink.Write(Terminal_CAN_SEQ_RETURN);
                        this.Sleep(100);
                    }
                }
                // Checked after every attempt: either the flag set by CancelCurrentCommand or the
                // abort reply throws the canceled exception, even when an answer was received.
                if ((this._cancel || Cancel_Info.Equals(result.ReceivedMessage)))
                    {
                        throw this.ExceptionFactory.getCanceledException();
                    }
            }
            while (result.MessageNumber < 0 && message != null && counter <= retries);

            // Only message 0 counts as a confirmed answer for the wake-up shortcut; any other
            // result, including other non-negative ones, clears _lastSharp so the next long send
            // probes the link first.
            if ((result.MessageNumber == 0))
            {
                this._lastSharp = Environment.TickCount;
            }
            else
            {
                this._lastSharp = 0;
            }
            return result;
        }

        public byte[] SendAndGetResult(byte[] message, int giventimeout, int retries, byte[] waitedMask, int minLength, bool sizeInMessage)
        {
            // Sends raw bytes through SendCommand and resends while the answer is null, up to
            // retries extra times: retries 2 means at most three sends. The cancel flag is checked
            // after each send and wins over an answer; comlink exceptions become com exceptions.
            var counter = 0;
            byte[] answer;
            while (true)
            {
                try
                {
                    answer = this._comLink.SendCommand(this._sensorName, message, waitedMask, giventimeout, minLength, sizeInMessage);
                }
                catch (Exception ex)
                {
                    throw this.ExceptionFactory.getComException("Erreur envoi du message", ex);
                }
                if ((this._cancel))
                {
                    throw this.ExceptionFactory.getCanceledException();
                }
                if ((answer != null))
                {
                    break;
                }
                if ((++counter > retries))
                {
                    break;
                }
            }
            return answer;
        }

        /// <summary>
        /// Envoyer un texte au point d'accès puis connaitre la réponse
        /// </summary>
        /// <param name="message">le message à envoyer au point d'accès</param>
        /// <param name="echoSharpIsWaitedResponse">si #<(n bytes) est reçu le texte est il considéré
        /// comme la réponse attendue ?</param>
        /// <param name="waitedResponses">tableau des réponses attendues</param>
        /// <returns>retourne le numéro la chaine des réponses attendue reçue (index commence par 0)
        /// OU -1 en cas d'erreur OU -2 en cas de timeout</returns>
        /// <remarks></remarks>
        public CommandResult SendToAccessPoint(string message, int giventimeout)
        {
            // Defaults the echo flag to true and the retries to Retries, with 0 raised to 1.
            return this.SendToAccessPoint(message, giventimeout, true, this.Retries == 0 ? 1 : this.Retries);
        }

        public CommandResult SendToAccessPoint(string message, int giventimeout, bool echoSharpIsWaitedResponse, int retries, params string[] waitedResponses)
        {
            return this.SendToAccessPoint(message, giventimeout, echoSharpIsWaitedResponse, retries, true, waitedResponses);
        }

        /// <summary>
        /// Envoyer un texte au point d'accès puis connaitre la réponse
        /// </summary>
        /// <param name="message">le message à envoyer au point d'accès</param>
        /// <param name="echoSharpIsWaitedResponse">si #<(n bytes) est reçu le texte est il considéré
        /// comme la réponse attendue ?</param>
        /// <param name="waitedResponses">tableau des réponses attendues</param>
        /// <returns>retourne le numéro la chaine des réponses attendue reçue (index commence par 0)
        /// OU -1 en cas d'erreur OU -2 en cas de timeout</returns>
        /// <remarks></remarks>
        public CommandResult SendToAccessPoint(string message, int giventimeout, bool echoSharpIsWaitedResponse, int retries, bool throwCancel, params string[] waitedResponses)
        {
            // Unlike SendAndGetResult, every text here goes to the access point itself (SendText
            // gets a null sensor name), there is no wake-up probe and _lastSharp is left alone.
            CommandResult result;
            var counter = 0;
            do
            {
                try
                {
                    // Retries are preceded by an empty-line check with ComTimeout; when it fails,
                    // the message is not sent and the check's result counts as the failure.
                    if (counter > 0)
                    {
                        // Vérifier d'abord que le point d'accès répond
                        result = this._comLink.SendText(null, "", true, false, null, true, ComTimeout, false);
                        if (result.MessageNumber >= 0)
                        {
                            result = this._comLink.SendText(null, message, echoSharpIsWaitedResponse, echoSharpIsWaitedResponse, waitedResponses, true, giventimeout, false);
                        }
                    }
                    else
                    {
                        result = this._comLink.SendText(null, message, echoSharpIsWaitedResponse, echoSharpIsWaitedResponse, waitedResponses, true, giventimeout, false);
                    }
                    // Result -5 on the first try is resent once without using a retry.
                    if (counter == 0 && result.MessageNumber == -5)
                    {
                        result = this._comLink.SendText(null, message, echoSharpIsWaitedResponse, echoSharpIsWaitedResponse, waitedResponses, true, giventimeout, false);
                    }
                    if ((message != null && result.MessageNumber < 0))
                    {
                        Trace.TraceInformation("Error sending command : " + ((message != null && message.Contains("pwd")) ? "pwd ***" : message) + " retry " + counter.ToString() + " with retries " + retries.ToString());
                    }
                }
                catch (Exception ex)
                {
                    throw this.ExceptionFactory.getComException("Erreur envoi du message", ex);
                }

                counter++;

                if ((result.MessageNumber < 0 && message != null))
                {
                    if (message.StartsWith("erase") || message.StartsWith("eraseall"))
                    {
                        this._comLink.Write(Terminal_CAN_SEQ_RETURN);
                        this.Sleep(100);
                    }
                }
                // With throwCancel false a cancel returns the current result instead of throwing;
                // connectToSensor uses this for its reset and connect commands and checks the flag
                // itself.
                if ((this._cancel || Cancel_Info.Equals(result.ReceivedMessage)))
                {
                    if (throwCancel)
                    {
                        throw this.ExceptionFactory.getCanceledException();
                    }
                    return result;
                }
            }
            while (result.MessageNumber < 0 && counter <= retries);
            return result;
        }

        #endregion
        #region CLASSES INTERNES

        /// <summary>
        /// Renvoie l'état enregistré du point d'accès s'il est connecté à l'ordinateur
        /// </summary>
        /// <returns></returns>
        public BaseState getSavedAccessPointState()
        {
            // Never queries; null when no state is cached.
            if (this._currentState == null)
            {
                return null;
            }
            return this._currentState.InnerState;
        }

        public IAsyncWijiCom getAsyncPlugin()
        {
            return this._asyncPlugin;
        }
        #endregion


        #region PROPERTIES

        /// <summary>
        /// Doubles as the read loop's run flag: Dispose sets it to null and the loop exits at its
        /// next check.
        /// </summary>
        Thread _readThread;

        /// <summary>
        /// Tick when the last sensor link came up, 0 when unset; SleepSensor logs the time elapsed
        /// since it.
        /// </summary>
        int _beginConnect;
        /// <summary>
        /// Reset to 0 by connectToSensor; SleepSensor logs it when positive.
        /// </summary>
        public int _fileSizeConnect;

        /// <summary>
        /// The action run by runExtendedAction, or null; CancelCurrentCommand, IsSensorConnected
        /// and the progress getters read it.
        /// </summary>
        IExtendedAction _currentAction;

        /// <summary>
        /// Run flag of the events loop, cleared by Dispose in the same way as _readThread.
        /// </summary>
        Thread _eventsThread;

        /// <summary>
        /// Tick of the last confirmed answer on the link, or 0; while it is under 500 ms old, long
        /// sends skip the wake-up probe.
        /// </summary>
        int _lastSharp;

        /// <summary>
        /// Le temps qu'elle met à rester connectée à un capteur sans action
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        public int StayConnectedTime 
        {
            get
            {
                return _stayConnectedTime;
            }
            set
            {
                // Zero or negative turns stay-connected off and clears both session stamps, so the
                // read thread sends no further keep-alives.
                if (value <= 0)
                {
                    value = 0;
                    this._lastConnectedTime = 0;
                    this._lastStayConnectedSent = 0;
                }
                this._stayConnectedTime = value;
            }
        }

        /// <summary>
        /// Temps maximal sans ping reçu avant réinitialisation (0 : désactivé)
        /// </summary>
        public int NeedToReceivePingTime
        {
            get
            {
                return this._needToReceivePingTime;
            }
            set
            {
                // Non-positive values become 0, which disables the no-ping reinitialisation
                // because the read thread requires both intervals above zero.
                if (value <= 0)
                {
                    value = 0;
                }
                this._needToReceivePingTime = value;
            }
        }

        /// <summary>
        /// Temps minimal entre deux réinitialisations (0 : désactivé)
        /// </summary>
        public int InitialisationMinTime
        {
            get
            {
                return this._initialisationMinTime;
            }
            set
            {
                // Non-positive values become 0, which also disables the no-ping reinitialisation,
                // since that check requires both intervals above zero.
                if (value <= 0)
                {
                    value = 0;
                }
                this._initialisationMinTime = value;
            }
        }

        public bool UseProgress
        {
            get
            {
                return this._useProgress;
            }
            set
            {
                this._useProgress = value;
            }
        }


        #region INTERNE
        /// <summary>
        /// Defaults in milliseconds: 30 s of idle stay-connected time, 1 h without pings, 4 h
        /// between no-ping reinitialisations.
        /// </summary>
        private int _stayConnectedTime = 30 * 1000;
        private int _needToReceivePingTime = 60 * 60 * 1000;
        private int _initialisationMinTime = 4 * 60 * 60 * 1000;
        // Vérifie si le thread qui essaye de communiquer avec le point d'accès est actif
        public bool IsActive
        {
            get
            {
                // True only when a state is cached and the port reports connected; the while runs
                // at most once and acts as an if.
                var avstate = this._currentState;
                while ((avstate != null))
                {
                    if ((this._com != null))
                    {
                        return this._com.IsConnected;
                    }
                    break;
                }
                return false;
            }
        }

        /// <summary>
        /// Vérifie si le capteur est connecté
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        public bool IsSensorConnected
        {
            get
            {
                // Each nested loop runs at most once and acts as an if: a sensor must be selected,
                // with a known entry and a positive address. A running action then makes it
                // connected; otherwise stay-connected must be on, a keep-alive sent and the idle
                // deadline still ahead.
                var sn = this._sensorName;
                while (sn != null)
                {
                    SensorLinkInfo avInfo = this._sensorInfos;
                    while (avInfo != null)
                    {
                        int av = this._sensorAddress;
                        while (av > 0)
                        {
                            if (this._currentAction != null)
                            {
                                return true;
                            }
                            if (this._stayConnectedTime > 0)
                            {
                                while ((this._lastStayConnectedSent != 0))
                                {
                                    if (ETCU.GT(this._lastConnectedTime + this._stayConnectedTime, Environment.TickCount))
                                    {
                                        return true;
                                    }
                                    break;
                                }
                            }
                            break;
                        }
                        break;
                    }
                    break;
                }
                return false;
            }
        }

        /// <summary>
        /// Renvoi les informations sur le capteur connectée
        /// </summary>
        /// <returns></returns>
        public SensorLinkInfo CurrentConnectedSensor
        {
            get
            {
                return this._sensorInfos;
            }
        }

        /// <summary>
        /// retourne le factory d'exceptions
        /// </summary>
        public IWijiComExceptionsFactory ExceptionFactory
        {
            get
            {
                // Shared instance; the send methods build their com and canceled exceptions from
                // it.
                return WijiComExceptionsFactory.Instance;
            }
        }

        /// <summary>
        /// Replaced or cleared through the plugin methods; setSensor and AddSensorLinkInfos resolve
        /// sensor names through it.
        /// </summary>
        TempCommunicationTests _tests;
        /// <summary>
        /// Les fonctions de tests
        /// </summary>
        public TempCommunicationTests Tests
        {
            get
            {
                return this._tests;
            }
        }
        #endregion
        

        /// <summary>
        /// Seconds; compared with getTimeBeforeNextPoll after multiplying by 1000, and the setter
        /// rejects values under 30.
        /// </summary>
        int _maxTimeAliveSensor = 60;
        /// <summary>
        /// Temps (s) pendant lequel un capteur est considéré visible après son dernier poll
        /// </summary>
        /// <remarks></remarks>
        public int MaxTimeAliveSensor
        {
            get
            {
                return this._maxTimeAliveSensor;
            }
            set
            {
                if ((value < 30))
                {
                    throw new ArgumentException();
                }
                this._maxTimeAliveSensor = value;
            }
        }

        /// <summary>
        /// Milliseconds: a connect with a longer timeout resets the network first, and without RF
        /// activity for forceResetIfNoRfBeforConnect the ResetNetwork2 command is used.
        /// </summary>
        public int forceNetResetBeforConnect = 9000;
        public int forceResetIfNoRfBeforConnect = 12000;


        /// <summary>
        /// Renvoi l'interface de communication
        /// </summary>
        /// <returns></returns>
        public ICom CommunicationInterface
        {
            get
            {
                return this._com;
            }
        }
        #region AUTO TESTS PROPERTIES
        /// <summary>
        /// Extra tries after the first; the overloads that read it raise 0 to 1, and the setter
        /// rejects negatives.
        /// </summary>
        private int _retries = 3;
        /// <summary>
        /// retourne/défini le nombre d'essais
        /// </summary>
        public int Retries
        {
            get
            {
                return this._retries;
            }
            set
            {
                if ((value < 0))
                {
                    throw new ArgumentOutOfRangeException();
                }
                this._retries = value;
            }
        }

        /// <summary>
        /// Used by connectToSensor when it is given a negative timeout; the setter requires at
        /// least 1.
        /// </summary>
        private int _waitSensorTime = 10000;
        /// <summary>
        /// retourne/défini le temps d'attente d'un capteur
        /// </summary>
        /// <returns></returns>
        public int WaitSensorTime
        {
            get
            {
                return this._waitSensorTime;
            }
            set
            {
                if ((value < 1))
                {
                    throw new ArgumentOutOfRangeException();
                }
                this._waitSensorTime = value;
            }
        }

        /// <summary>
        /// Timeout in ms for the Send overloads that take none, and the base of the link checks
        /// made before retries.
        /// </summary>
        private int _comTimeOut = 500;
        /// <summary>
        /// retourne/défini le temps d'attente réponse
        /// </summary>
        /// <returns></returns>
        public int ComTimeout
        {
            get
            {
                return this._comTimeOut;
            }
            set
            {
                if ((value < 0))
                {
                    throw new ArgumentOutOfRangeException();
                }
                this._comTimeOut = value;
            }
        }
        #endregion
        public YModemProtocol YModem
        {
            get
            {
                return this._ymodem;
            }
        }

        /// <summary>
        /// The returned object is replaced when GetAccessPointStateInternal rebuilds the link for
        /// another dialog protocol version, and YModem is replaced with it.
        /// </summary>
        public IAdvancedComLink ComLink
        {
            get
            {
                return this._comLink;
            }
        }


        /// <summary>
        /// -1 means no sensor selected; setSensor is its only writer and passes it on to the
        /// comlink.
        /// </summary>
        private int _sensorAddress = -1;

        string _sensorName;
        ulong _sensorId = 0;
        SensorLinkInfo _sensorInfos;
        /// <summary>
        /// Set by CancelCurrentCommand and cleared at the start of each connect, state query and
        /// action; the send loops throw when they see it.
        /// </summary>
        bool _cancel = false;
        ICom _com;
        IAdvancedComLink _comLink;
        YModemProtocol _ymodem;

        /// <summary>
        /// Sent as the first state query; it is also the tag passed with each reply to
        /// interpretDatas.
        /// </summary>
        internal const string Terminal_Cmd_version = "GET VERSION INFO";

        // ReceivedMessage of a dialog stopped by ComLink.Abort.
        internal const string Cancel_Info = "\u0018Canceled";

        internal const string Terminal_Err_Cmd = "Erreur d\'execution\r\n";

        internal const string Terminal_Err_Cmd2 = "incorrect";


        internal const string Terminal_Err_File = "Fichier introuvable";




        internal const string Terminal_Ok_Ymodem = "Transmission Ymodem initialisee";

        internal const string Terminal_Ok_YModemSend = "Reception Ymodem initialisee";

        internal const string Terminal_Firmware_Copy = "Copie du firmware";

        /// <summary>
        /// The ASCII CAN, ESC and Ctrl-C control bytes, written by the disconnect sequence and the
        /// close-port retries.
        /// </summary>
        internal const byte Terminal_CAN = 24;

        internal const byte Terminal_ESC = 27;

        internal const byte Terminal_ControlC = 3;

        internal const string Terminal_Ok_YModemSend2 = "CC";

        #endregion
        #region dispose

        /// <summary>
        /// null means the access point is unknown: the read thread then queries it again and
        /// GetCurrentAccessPointState queries on demand.
        /// </summary>
        internal DeviceState _currentState;
        int _lastConnectedTime;
        int _lastStayConnectedSent;
        /// <summary>
        /// Counts failed connections; readThreadImpl reinitialises the access point when it exceeds
        /// 3.
        /// </summary>
        internal int _connectErrorCount;
        /// <summary>
        /// Tick of the last sighting of any sensor, 0 until set.
        /// </summary>
        int _lastReceivedPing;
        /// <summary>
        /// Tick of the last reinitialisation, also started by the read thread's first housekeeping
        /// pass.
        /// </summary>
        int _lastInititialization;


        protected IAsyncWijiCom _asyncPlugin;
        bool _useProgress = false;


        bool disposed = false;
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            // The thread references are copied before the fields are cleared, so both threads can
            // still be joined after the lock is released.
            var readThread = this._readThread;
            var eventsThread = this._eventsThread;
            try
            {
                // Taking lockObject waits for any action or poll that holds the link; the disposed
                // flag makes the teardown run once.
                lock (this.lockObject)
                {
                    if ((!this.disposed))
                    {
                        if (disposing)
                        {
                            WijiManager.Instance.RemoveTempCommunication(this);

                            // Setting these to null is the stop signal for both loops.
                            this._readThread = null;
                            this._eventsThread = null;

                            this.CancelCurrentCommand();

                            if ((this._asyncPlugin != null && (this._asyncPlugin is IDisposable)))
                            {
                                ((IDisposable)this._asyncPlugin).Dispose();
                            }
                            try
                            {
                                this.CommunicationInterface.Disconnect();
                                this._com = null;
                            }
                            catch (Exception ex)
                            {
                                Trace.TraceInformation("Exception closing connection {0} ignored {1}", this.CommunicationInterface, ex);
                                Console.WriteLine("Exception closing connection {0} ignored {1}", this.CommunicationInterface, ex);
                            }
                        }
                        this.disposed = true;
                    }
                }
            }
            catch
            {
            }
            // The joins run outside the lock, since the read thread may still take lockObject
            // during its last pass; it gets up to 20 s, the events thread 1 s.
            if ((readThread != null && readThread.IsAlive))
            {
                readThread.Join(20000);
            }
            if ((eventsThread != null && eventsThread.IsAlive))
            {
                eventsThread.Join(1000);
            }
        }

        public override string ToString()
        {
            // Used in thread names and logs; shows the access point's serial number once a state
            // is known.
            if (this._currentState != null && !string.IsNullOrEmpty(this._currentState.SerialNumber))
            {
                return this._currentState.SerialNumber + " on " + this._com?.ToString();
            }
            return "Access point on " + this._com?.ToString();
        }
        #endregion
        #region PLUGINS

        protected virtual void LaunchEvent(EventArgs eventToLaunch)
        {
            // Each event goes to at most one of the typed events or WijiEvent: activity and
            // unsolicited-data events reach WijiEvent only when their own handler is missing.
            // Every event then goes to each plugin launcher under eventLaunchersLock, and since
            // any exception is swallowed, a throwing handler skips the launchers for that event
            // without stopping the events thread.
            try
            {
                if (eventToLaunch is BaseSensorActivityEvent && this.SensorActivity != null)
                {
                    this.SensorActivity(this, ((BaseSensorActivityEvent) eventToLaunch));
                }
                else if (eventToLaunch is BaseSensorUnsolicitedDataEvent && this.SensorUnsolicitedData != null)
                {
                    this.SensorUnsolicitedData(this, ((BaseSensorUnsolicitedDataEvent) eventToLaunch));
                }
                else if ((this.WijiEvent != null))
                {
                    this.WijiEvent(this, eventToLaunch);
                }
                object lockObj = this.eventLaunchersLock;
                bool locked = false;
                try
                {

                    Monitor.Enter(lockObj, ref locked);

                    foreach (var l in this._eventLaunchers)
                    {
                        l.LaunchEvent(eventToLaunch);
                    }

                }
                finally
                {
                    if (locked)
                        Monitor.Exit(lockObj);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// vide la liste des capteurs rencontrés par le point d'accès
        /// </summary> 
        public void ClearSensorsInfos()
        {
            // Empties the table under its lock; visibility checks and dynamic-address connects
            // then fail until sensors are heard again.
            object lockObj = this._avaibleSensorsLock;
            bool locked = false;
            try
            {

                Monitor.Enter(lockObj, ref locked);

                this._availableSensors.Clear();
            }
            finally
            {
                if (locked)
                    Monitor.Exit(lockObj);
            }
        }

        protected void addEventLauncher(IEventLauncher eventLauncher)
        {
            object lockObj = this.eventLaunchersLock;
            bool locked = false;
            try
            {

                Monitor.Enter(lockObj, ref locked);

                this._eventLaunchers.Add(eventLauncher);
            }
            finally
            {
                if (locked)
                    Monitor.Exit(lockObj);
            }
        }

        protected void removeEventLauncher(IEventLauncher eventLauncher)
        {
            try
            {
                object lockObj = this.eventLaunchersLock;
                bool locked = false;
                try
                {

                    Monitor.Enter(lockObj, ref locked);

                    this._eventLaunchers.Remove(eventLauncher);
                }
                finally
                {
                    if (locked)
                        Monitor.Exit(lockObj);
                }
            }
            catch
            {
            }
        }

        public void addPlugin(object o)
        {
            // One object can fill several roles at once: event launcher, async plugin replacing
            // any previous one, and Tests replacing the current one.
            if ((o as IEventLauncher != null))
            {
                this.addEventLauncher((IEventLauncher)o);
            }
            if ((o is IAsyncWijiCom))
            {
                this._asyncPlugin = (IAsyncWijiCom)o;
            }
            if ((o is TempCommunicationTests))
            {
                this._tests = (TempCommunicationTests)o;
            }
        }

        public void removePlugin(object o)
        {
            if ((o as IEventLauncher != null))
            {
                this.removeEventLauncher((IEventLauncher)o);
            }
            // The async plugin and Tests are cleared only when the object given is the one in use.
            if ((o is IAsyncWijiCom && o == this._asyncPlugin))
            {
                this._asyncPlugin = null;
            }
            if ((o is TempCommunicationTests))
            {
                if (o == this._tests)
                {
                    this._tests = null;
                }
            }
        }
        #endregion
    }
}
