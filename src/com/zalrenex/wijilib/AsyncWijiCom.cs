/*
 * Schedules sensor actions to run in the background over a WijiCom connection and reports their
 * results to registered receivers. Callers queue one action per sensor with AddToLaunchList, which
 * fills reusable slots of _launchList under AsyncManager.Instance.launchListsLock. AsyncWork works
 * on the single _actionToLaunch slot and launches it only when the sensor's signal strength and
 * poll timing allow. LaunchAction holds _wijiCom.lockObject while it connects, following sensor
 * redirections, and while it runs the resolved action; it then queues a
 * BaseSensorActionFinishedEvent, and LaunchEvent passes such events to the receivers. The instance
 * registers itself with AsyncManager when built and is removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using com.zalrenex.wijilib.actions;

namespace com.zalrenex.wijilib
{
    public class AsyncWijiCom : IAsyncWijiCom, IEventLauncher, IDisposable
    {
        /// <summary>
        /// Supplies the connection, the lock object, the known sensors and the event queue used by
        /// every launch.
        /// </summary>
        private WijiCom _wijiCom;
        /// <summary>
        /// Set again at each LaunchAction and read by getCurrentProgress; it is null when the
        /// launch arguments did not resolve to an action.
        /// </summary>
        private IExtendedAction _currentAction;

        /// <summary>
        /// Speed 0 restores the defaults; any other value scales them, so speed 3 gives a lead time
        /// of 300, a connect wait of 600 and a connect timeout of 600 + 0.2 * 600 = 720. AsyncWork
        /// compares poll timing against lead time plus wait, and LaunchAction passes the timeout to
        /// connectToSensor.
        /// </summary>
        public void setAsyncSpeed(int speed)
        {
            if (0 == speed)
            {
                _asyncTimeBefore = 150;
                _asyncConnectWait = 400;
                _asyncConnectTimeout = 500;
            }
            else
            {
                _asyncTimeBefore = speed * 100;
                _asyncConnectWait = _asyncTimeBefore * 2;
                _asyncConnectTimeout = (int)(_asyncConnectWait + 0.2 * _asyncConnectWait);
            }
        }

        /// <summary>
        /// A sensor is launched only when its link DBM is at or above this value; the setter
        /// rejects positive values, so 0 is the highest allowed.
        /// </summary>
        private int _asyncConnectMinDBM = -100;
        /// <summary>
        /// Get and set sensor's minimum DBM for an async access
        /// </summary>
        public int AsyncMinimumDBM
        {
            get
            {
                return _asyncConnectMinDBM;
            }

            set
            {
                if (value > 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _asyncConnectMinDBM = value;
            }
        }
        public WijiCom WijiCom
        {
            get
            {
                return _wijiCom;
            }
        }

        /// <summary>
        /// These defaults match the values set by setAsyncSpeed(0).
        /// </summary>
        internal int _asyncTimeBefore = 150;
        internal int _asyncConnectWait = 400;
        internal int _asyncConnectTimeout = 500;
        internal int _nextActionIndex = -1;
        /// <summary>
        /// Slots are reused: a cleared slot keeps its sensor and link info with action None, so
        /// AddToLaunchList can fill it again.
        /// </summary>
        internal List<LaunchSensorInfo> _launchList = new List<LaunchSensorInfo>();

        /// <summary>
        /// Infos of the current Access Point, to launch automatic or planned reconnection if needed
        /// </summary>
        internal LaunchSensorInfo _accessPointLaunch = new LaunchSensorInfo();
        /// <summary>
        /// The one launch slot that AsyncWork handles. Its isRunning is -1 when idle or waiting, 2
        /// while connecting and 3 while the command runs; the Remove methods check for a value
        /// above 0 to cancel the current command.
        /// </summary>
        internal LaunchSensorInfo _actionToLaunch = new LaunchSensorInfo();
        internal LaunchSensorInfo _nextActionToLaunch = new LaunchSensorInfo();

        /// <summary>
        /// Guarded by its own lock in add, remove and LaunchEvent.
        /// </summary>
        private List<IActionFinishedReceiver> _receiverList = new List<IActionFinishedReceiver>();

        public AsyncWijiCom(WijiCom wijicom)
        {
            // Registers with the AsyncManager singleton right away; in this class only Dispose
            // removes it again.
            _wijiCom = wijicom;
            AsyncManager.Instance.Add(this);
        }

        /// <summary>
        /// Retourne l'état d'avancement de l'activité asynchrone courante, en pourcentage d'opérations terminées.
        /// Renvoie -1 si l'action ne permet pas de calculer un quelconque progrès, 
        /// ou si la gestion de progression n'est pas activée dans WijiCom
        /// </summary>
        /// <returns></returns>
        public double getCurrentProgress()
        {
            try
            {
                // Only a BaseAction reports progress; any other action type gives -1.
                if (!WijiCom.UseProgress) return -1; // Progression disabled
                if (_currentAction != null)
                {
                    if (_currentAction is com.zalrenex.wijilib.actions.impl.BaseAction)
                    {
                        return ((com.zalrenex.wijilib.actions.impl.BaseAction)_currentAction).getProgress();
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception is written to the console and becomes -1, so callers never see it
                // thrown.
                System.Console.WriteLine("getCurrentProgress error : " + e.Message + "\n" + e.StackTrace);
            }

            return -1;
        }

        /// <summary>
        /// Launch an async action, after it is selected for launching
        /// </summary>
        /// <param name="launch"></param>
        private bool LaunchAction(LaunchSensorInfo launch)
        {
            // Returns false when the connection fails, when the command returns null, or on a
            // non-critical exception. Returns true on success, on a connect-only launch, or when
            // the exception is critical, and AsyncWork handles that case like a success.
            Trace.TraceInformation("AsyncWorker.Run " + Environment.TickCount + " : Launch " + launch.SensorName);
            ComLogger.log("AsyncWorker.Run", "Launch " + launch.SensorName);
            // Keeps the first sensor tried, so the connect loop can tell when
            // _actionToLaunch.sensor has been redirected.
            ulong sensorBefore = launch.sensor;

            object res = null;
            LaunchSensorInfo realAction = new LaunchSensorInfo();
            string logicalname = Utilities.getIdCapteur(launch.sensor);
            bool connectOk = false;
            try
            {
                lock (_wijiCom.lockObject)
                {
                    // The copy keeps the action and args used below fixed even if the shared slot
                    // changes meanwhile; the connect loop still reads the shared _actionToLaunch
                    // so it can follow redirections.
                    launch.copyTo(realAction);
                    launch = realAction;
                    _actionToLaunch.isRunning = 2;

                    _currentAction = null;
                    // A single IExtendedAction argument is used as it is and wired to this
                    // WijiCom; a single IActionParameters argument is turned into an action by
                    // getAction. Any other arguments leave _currentAction null, so the launch only
                    // connects and then reports a null result.
                    if (launch.args.Length == 1 && launch.args[0] is IExtendedAction)
                    {
                        _currentAction = (IExtendedAction)launch.args[0];
                        _currentAction.WijiCom = WijiCom;
                        _currentAction.Com = _wijiCom.CommunicationInterface;
                        _currentAction.ComLink = _wijiCom.ComLink;
                    }
                    else if (launch.args.Length == 1 && launch.args[0] is IActionParameters)
                    {
                        IActionParameters p = (IActionParameters)launch.args[0];
                        _currentAction = _wijiCom.getAction(p);
                        _currentAction.setParameters(p);
                    }


                    // Example: sensor A fails to connect and the slot meanwhile names B;
                    // sensorBefore is A and differs from B, so the loop retries with B. If B also
                    // fails and the slot still names B, the loop stops.
                    while (true)
                    {
                        Trace.TraceInformation("AsyncWorker.Run " + Environment.TickCount + "     : Connect to " + logicalname);
                        connectOk = _wijiCom.connectToSensor(logicalname, _asyncConnectTimeout, _actionToLaunch._testLaunch);
                        // sensorBefore holds the last tried sensor, so the loop ends unless the
                        // sensor was redirected again during the failed connect.
                        if (connectOk || sensorBefore == _actionToLaunch.sensor || (_actionToLaunch.sensor) <= 0 || _actionToLaunch.action == TempAction.None)
                        {
                            break;
                        }

                        sensorBefore = _actionToLaunch.sensor;
                        logicalname = Utilities.getIdCapteur(_actionToLaunch.sensor);
                        Trace.TraceInformation("AsyncWorker.Run " + Environment.TickCount + "     : Try to connect to redirected sensor " + logicalname);
                    }

                    // A failed connect drops the access point and returns without notifying any
                    // receiver.
                    if (!connectOk)
                    {
                        Trace.TraceInformation("AsyncWorker.Run " + Environment.TickCount + "     : Connection to " + logicalname + " rejected, disconnect AP");
                        _wijiCom.DisconnectAccessPoint(false);
                        return false;
                    }

                    // This test uses the copied action, so a connect-only launch also returns
                    // without an event.
                    if (launch.action == TempAction.None)
                    {
                        return true; // Connected and nothing else to launch
                    }

                    if (_currentAction != null)
                    {
                        // Entering lockObject again is allowed because Monitor locks are reentrant
                        // on the same thread.
                        lock (_wijiCom.lockObject)
                        {
                            _actionToLaunch.isRunning = 3;
                            Trace.TraceInformation("AsyncWorker.Run " + Environment.TickCount + "     : Start command : Ecoutes(" + ((Environment.TickCount - _actionToLaunch.timeLaunched) / 1000.0).ToString() + " secondes)");

                            // Warns when more than 22 seconds have passed since timeLaunched:
                            // 23000 ticks elapsed gives 23.0, which is above 22.
                            if ((Environment.TickCount - _actionToLaunch.timeLaunched) / 1000.0 > 22)
                            {
                                System.Console.WriteLine("!!!!! WIJILIB : Ecoutes(" + ((Environment.TickCount - _actionToLaunch.timeLaunched) / 1000.0).ToString() + " secondes) at  : " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"));
                            }

                            res = _wijiCom.runExtendedAction(logicalname, _currentAction, false);
                            Trace.TraceInformation("AsyncWorker.Run " + Environment.TickCount + "     : Command done");
                        }

                        // A null result ends the launch with false and no event.
                        if (res == null)
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception becomes the result, so receivers get it in the finished event.
                res = e;
            }
            finally
            {
                // Runs on every exit, including the early returns, so the slot never stays marked
                // as connecting or running.
                _actionToLaunch.isRunning = -1;
            }

            OnSensorActionFinished(logicalname, launch, res);

            // The exception factory decides the return value, and with it whether AsyncWork takes
            // the success path.
            if (res is Exception)
            {
                return _wijiCom.ExceptionFactory.isCriticalException((Exception)res);
            }

            return true;
        }

        public void AsyncWork()
        {
            // Nothing happens while the slot holds no action.
            if (_actionToLaunch.action != TempAction.None)
            {
                Trace.TraceInformation("AsyncWorker.Run " + Environment.TickCount + "     : LaunchList Check sensor " + _actionToLaunch.SensorName);

                int timeToRead = _actionToLaunch.sli.getTimeBeforeNextPoll();
                if (_actionToLaunch.sli.DBM >= _asyncConnectMinDBM)
                {
                    Trace.TraceInformation("AsyncManager.Run " + Environment.TickCount + "  : TimeRead in " + _actionToLaunch.SensorName + " is small enough");
                    // With the default timings the launch starts when timeToRead is below 400 +
                    // 150 = 550; a test launch skips the timing check.
                    if (_actionToLaunch._testLaunch || timeToRead < _asyncConnectWait + _asyncTimeBefore)
                    {
                        Trace.TraceInformation("AsyncManager.Run " + Environment.TickCount + "  : Launch async connect for " + _actionToLaunch.SensorName + " :  " + timeToRead.ToString() + " < " + _asyncConnectWait.ToString() + _asyncTimeBefore.ToString());
                        // A suspended value of 0 means the slot is not suspended.
                        if (_actionToLaunch.suspended == 0 || ETCU.GE(_actionToLaunch.suspended, Environment.TickCount))
                        {
                            ulong sensorBefore = _actionToLaunch.sensor;
                            if (LaunchAction(_actionToLaunch))
                            {
                                // On success, the queued entry that led to this launch is cleared
                                // only if it still holds the same action and sensor; an entry
                                // queued again meanwhile with another action or sensor is kept.
                                if (null != _actionToLaunch.link)
                                {
                                    lock (AsyncManager.Instance.launchListsLock)
                                    {
                                        if (_actionToLaunch.link.action == _actionToLaunch.action && _actionToLaunch.link.sensor == _actionToLaunch.sensor)
                                        {
                                            _actionToLaunch.link.action = TempAction.None;
                                        }
                                    }
                                }
                                _actionToLaunch.link = null;
                                // The sensor and action are then suspended through AsyncManager.
                                AsyncManager.Instance.suspendAction(_actionToLaunch.sensor, _actionToLaunch.action);
                            }
                            else
                            {
                                // After a failure caused by a redirection, or on a test launch,
                                // the method returns before the reset below, so the slot keeps its
                                // action and link for a later AsyncWork call. Other failures fall
                                // through, and the launch is dropped.
                                if (_actionToLaunch._testLaunch || sensorBefore != _actionToLaunch.sensor)
                                {
                                    Trace.TraceInformation("AsyncWorker.Run " + Environment.TickCount + "     : Stop LaunchList boucle for " + _actionToLaunch.SensorName);
                                    _actionToLaunch.isRunning = -1;
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The poll is too far off; the reset below drops this launch rather than
                        // keeping it for later.
                        Console.Write("x");
                    }
                }

                // Every path that gets here, including low signal, late timing and suspension,
                // empties the slot; the queued entry in _launchList is left as it is.
                _actionToLaunch.action = TempAction.None;

                _actionToLaunch.isRunning = -1;

                _actionToLaunch.link = null;
            }
        }

        /// <summary>
        /// Ajouter une action dans la liste en attente d'exécution
        /// </summary>
        /// <param name="sensor"></param>
        /// <param name="action"></param>
        /// <param name="args"></param>
        public void AddToLaunchList(string sensor, TempAction action, params object[] args)
        {
            _wijiCom.Tests.TestAsyncSensorName(sensor);
            // The name is checked and normalised before its numeric id is worked out.
            sensor = _wijiCom.Tests.getSensorName(sensor);

            try
            {
                Monitor.Enter(AsyncManager.Instance.launchListsLock);
                int index = -1;
                ulong sensorId = Utilities.getIdCapteurAsLong(sensor);
                // A sensor id of 0 queues nothing.
                if (sensorId > 0)
                {
                    // The scan replaces null slots, stops at the sensor's own entry, and otherwise
                    // remembers the last slot whose action is None. If nothing matches and no slot
                    // is free, a new entry is added. Example: with slots [B idle, C busy, A] and
                    // sensor A, slot 2 is picked even though slot 0 is free.
                    for (int i = 0; i < _launchList.Count; i++)
                    {
                        if (_launchList[i] == null)
                        {
                            _launchList[i] = new LaunchSensorInfo();
                        }
                        else if (_launchList[i].sensor == sensorId)
                        {
                            index = i;
                            break;
                        }

                        if (_launchList[i].action == TempAction.None)
                        {
                            index = i;
                        }
                    }

                    if (index < 0)
                    {
                        _launchList.Add(new LaunchSensorInfo());
                        index = _launchList.Count - 1;
                    }

                    if (index >= 0)
                    {
                        // A slot taken over from another sensor loses its link info, so the new
                        // sensor's info is looked up.
                        if (_launchList[index].sensor != sensorId)
                        {
                            _launchList[index].sli = null;
                        }

                        _launchList[index].sensor = sensorId;
                        if (_launchList[index].sli == null)
                        {
                            // Link info comes from WijiCom's known sensors, or is created there
                            // when the sensor is unknown.
                            if (_wijiCom._availableSensors.ContainsKey(sensorId))
                            {
                                _launchList[index].sli = _wijiCom._availableSensors[sensorId];
                            }
                            else
                            {
                                _launchList[index].sli = _wijiCom.AddSensorLinkInfos(sensorId);
                            }
                        }
                        _launchList[index].action = action;
                        _launchList[index].args = args;
                        // timeLaunched feeds the 22-second warning in LaunchAction.
                        _launchList[index].timeLaunched = Environment.TickCount;
                        _launchList[index].isRunning = -1; // L'action est en attente d'exécution
                        _launchList[index].suspended = 0;
                    }
                }
            }
            finally
            {
                Monitor.Exit(AsyncManager.Instance.launchListsLock);
            }
        }

        /// <summary>
        /// Recherche de l'action associée à un sensor pour un lancement asyncrhone
        /// </summary>
        /// <param name="sensor">Sensor's name to check</param>
        /// <returns>Action to lauch next time if sensor is found in the list, and Action.None otherwise</returns>
        private TempAction GetLaunchAction(string sensor)
        {
            try
            {
                Monitor.Enter(AsyncManager.Instance.launchListsLock);
                // The first entry with the sensor's id wins; a cleared entry returns None, just
                // like a missing one.
                ulong sensorId = Utilities.getIdCapteurAsLong(sensor);
                for (int i = 0; i < _launchList.Count; i++)
                {
                    LaunchSensorInfo item = _launchList[i];
                    if (item != null && _launchList[i].sensor == sensorId)
                    {
                        return _launchList[i].action;
                    }
                }

                return TempAction.None;
            }
            finally
            {
                Monitor.Exit(AsyncManager.Instance.launchListsLock);
            }
        }


        /// <summary>
        /// Get the list of all actions to perform asynchronously
        /// </summary>
        /// <returns>The list of async actions info</returns>
        public List<IAsyncActionInfos> GetAsyncActions()
        {
            List<IAsyncActionInfos> ret = new List<IAsyncActionInfos>();
            try
            {
                Monitor.Enter(AsyncManager.Instance.launchListsLock);
                for (int i = 0; i < _launchList.Count; i++)
                {
                    LaunchSensorInfo item = _launchList[i];
                    if (item == null) continue;
                    TempAction action = _launchList[i].action;

                    if (action != TempAction.None)
                    {
                        // The list's own entries are added, not copies, so callers see any later
                        // change made to them.
                        ret.Add(_launchList[i]);
                    }
                }
                return ret;
            }
            finally
            {
                Monitor.Exit(AsyncManager.Instance.launchListsLock);
            }
        }

        /// <summary>
        /// Ajouter une action dans la liste en attente d'exécution
        /// </summary>
        /// <param name="sensors"></param>
        /// <param name="action"></param>
        /// <param name="args"></param>
        public void AddToLaunchList(List<string> sensors, TempAction action, params object[] args)
        {
            // Each sensor is queued in turn and takes the lock for itself; every entry gets the
            // same args array.
            foreach (string sensor in sensors)
            {
                AddToLaunchList(sensor, action, args);
            }
        }

        private bool RemoveFromLaunchList(string sensor)
        {
            try
            {
                ulong sensorId = Utilities.getIdCapteurAsLong(sensor);
                // Cancels the command only while the shared slot for this sensor is connecting or
                // running. The cancel happens before the list lock is taken.
                if (_actionToLaunch.sensor == sensorId && _actionToLaunch.isRunning > 0)
                {
                    _wijiCom.CancelCurrentCommand();
                }

                Monitor.Enter(AsyncManager.Instance.launchListsLock);
                for (int i = 0; i < _launchList.Count; i++)
                {
                    // Only the first entry for the sensor is cleared, and true is returned even if
                    // that entry was already idle.
                    if (_launchList[i].sensor == sensorId)
                    {
                        ClearLaunchListAt(i);
                        return true;
                    }
                }
            }
            finally
            {
                Monitor.Exit(AsyncManager.Instance.launchListsLock);
            }

            return false;
        }

        /// <summary>
        /// Clear all async actions that are not currently launching, and cancel current action execution if it's running
        /// </summary>
        /// <param name="action"></param>
        /// <returns>Return the number of cleared actions, if the current action is taken as running into account</returns>
        private int RemoveFromLaunchList(TempAction action)
        {
            int ret = 0;
            if (action == TempAction.None)
            {
                return 0; // Should not clear info for an async sensor 
            }
            try
            {
                // The running slot is cancelled but not counted; only list entries add to the
                // result.
                if (_actionToLaunch.action == action && _actionToLaunch.isRunning > 0)
                {
                    _wijiCom.CancelCurrentCommand();
                }
                Monitor.Enter(AsyncManager.Instance.launchListsLock);
                for (int i = 0; i < _launchList.Count; i++)
                {
                    if (_launchList[i].action == action)
                    {
                        ClearLaunchListAt(i);
                        ret++;
                    }
                }
            }
            finally
            {
                Monitor.Exit(AsyncManager.Instance.launchListsLock);
            }

            return ret;
        }

        /// <summary>
        /// Clear all async launch actions, and cancel current action execution if it's running
        /// </summary>
        private int RemoveAllFromLaunchList()
        {
            // Any running action is cancelled, whatever its sensor.
            if (_actionToLaunch.action != TempAction.None && _actionToLaunch.isRunning > 0)
            {
                _wijiCom.CancelCurrentCommand();
            }

            int ret = 0;
            try
            {
                Monitor.Enter(AsyncManager.Instance.launchListsLock);
                for (int i = 0; i < _launchList.Count; i++)
                {
                    ClearLaunchListAt(i);
                }
            }
            finally
            {
                Monitor.Exit(AsyncManager.Instance.launchListsLock);
            }

            return ret;
        }

        /// <summary>
        /// Keeps the slot's sensor and link info, so AddToLaunchList can reuse the slot for that
        /// sensor without loading the link info again; an index past the end is ignored.
        /// </summary>
        internal void ClearLaunchListAt(int i)
        {
            if (_launchList.Count > i)
            {
                _launchList[i].args = null;
                _launchList[i].action = TempAction.None;
            }
        }

        public void ClearAsyncInfos()
        {
            // Takes lockObject before launchListsLock. Unlike the Remove methods, it deletes the
            // entries and cancels no running command.
            lock (_wijiCom.lockObject)
            {
                lock (AsyncManager.Instance.launchListsLock)
                {
                    _launchList.Clear();
                    _nextActionToLaunch = null;

                    _actionToLaunch.action = TempAction.None;
                    _actionToLaunch.args = null;
                    _actionToLaunch.link = null;
                }
            }
        }

        /// <summary>
        /// Cancel a previously launched asynchronous action for a sensor.\n
        /// If no async action is currently running, nothing is cancelled.
        /// </summary>
        /// <param name="sensor">Sensor's name</param>
        public bool RemoveAsyncAction(string sensor)
        {
            return RemoveFromLaunchList(sensor);
        }

        /// <summary>
        /// Clear all async tasks for a given action
        /// </summary>
        /// <param name="action"></param>
        /// <returns>Return the number of cleared actions, if the current action is taken as running into account</returns>
        public int RemoveAsyncActions(TempAction action)
        {
            return RemoveFromLaunchList(action);
        }

        /// <summary>
        /// Clear all async tasks
        /// </summary>
        public int RemoveAllAsyncActions()
        {
            return RemoveAllFromLaunchList();
        }

        /// <summary>
        /// Get the asynchronous action planned for a sensor.\n
        /// This method will return TempAction.None if no async action is previously planned
        /// </summary>
        /// <param name="sensor">Sensor's name</param>
        /// <returns> Information about an asynchronous action </returns>
        public TempAction GetAsyncAction(string sensor)
        {
            return GetLaunchAction(sensor);
        }

        public bool LaunchEvent(EventArgs eventToLaunch)
        {
            BaseSensorActionFinishedEvent sa = eventToLaunch as BaseSensorActionFinishedEvent;
            // Only finished-sensor events are handled, and only while receivers exist; any other
            // event returns false.
            if (sa != null && hasActionFinished())
            {
                // The list is copied under its lock, as add and remove take it, so they exclude
                // each other; the receivers are called outside it, so a receiver that takes its
                // own lock (AsyncManager) cannot deadlock against its add or remove.
                IActionFinishedReceiver[] receivers;
                lock (_receiverList)
                    receivers = _receiverList.ToArray();
                foreach (IActionFinishedReceiver receiver in receivers)
                {
                    receiver.ActionFinished(WijiCom, eventToLaunch as BaseSensorActionFinishedEvent);
                }
                return true;
            }

            return false;
        }

        internal virtual bool hasActionFinished()
        {
            // Reads the count without the receiver lock; it only decides whether events are
            // created and handed out.
            return 0 < _receiverList.Count;
        }

        /// <summary>
        /// Gère le cycle d'attente asynchrone et lance la fonction de rappel
        /// </summary>
        private void OnSensorActionFinished(string sensorName, LaunchSensorInfo launch, object res)
        {
            // With no receivers no event is queued at all, so a receiver added later never hears
            // about earlier results.
            if (hasActionFinished())
            {
                WijiCom.AddEvent(new BaseSensorActionFinishedEvent(sensorName, launch.action, launch.args, res, WijiCom));
            }
        }

        public void AddActionFinishedReceiver(IActionFinishedReceiver receiver)
        {
            // A receiver is stored once; adding it again does nothing.
            lock (_receiverList)
            {
                if (_receiverList.Contains(receiver))
                {
                    return;
                }

                _receiverList.Add(receiver);
            }
        }

        public void RemoveActionFinishedReceiver(IActionFinishedReceiver receiver)
        {
            lock (_receiverList)
            {
                if (_receiverList.Count == 0)
                {
                    return;
                }

                if (_receiverList.Contains(receiver))
                {
                    _receiverList.Remove(receiver);
                }
            }
        }


        public void Dispose()
        {
            // Clears the list and the launch slot before unregistering from AsyncManager.
            ClearAsyncInfos();

            AsyncManager.Instance.Remove(this);
        }
    }
}
