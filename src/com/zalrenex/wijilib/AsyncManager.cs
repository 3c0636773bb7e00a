/*
 * Coordinates a shared set of AsyncWijiCom objects so that each picks, in the background, which
 * queued sensor action to launch next, and relays their action-finished events to outside
 * receivers. Add and Remove keep the list and start the worker thread on the first Add; the thread
 * exits once the list empties. Each pass of the worker snapshots the list, holds launchListsLock
 * while it ranks each com's launch list by poll timing, settles clashes where two coms want the
 * same sensor, and copies the winner into that com's _actionToLaunch. The public launch-list
 * methods fan out to every registered com under listLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using com.zalrenex.comport;

namespace com.zalrenex.wijilib
{
    /// <summary>
    /// Singleton; the private constructor and the static instance mean every caller shares one list
    /// and at most one running worker thread.
    /// </summary>
    public sealed class AsyncManager : IActionFinishedReceiver
    {
        private static AsyncManager _instance = new AsyncManager();
        /// <summary>
        /// Each com appears once; Add checks Contains before inserting.
        /// </summary>
        private List<AsyncWijiCom> _list = new List<AsyncWijiCom>();
        private object listLock = new object();
        /// <summary>
        /// Tells the worker its array snapshot is stale; it starts true so the first pass takes a
        /// snapshot.
        /// </summary>
        private bool listChanged = true;

        /// <summary>
        /// Held by the worker for a whole ranking pass and by suspendAction, so launch-list entries
        /// are not changed while they are being ranked.
        /// </summary>
        internal object launchListsLock = new object();

        /// <summary>
        /// Also serves as the worker's run flag: the loop keeps going only while this field still
        /// points at the running thread.
        /// </summary>
        private Thread _searchActionsToLaunchThread;
        private bool _prioritizeDbm = false;

        /// <summary>
        /// Randomizes where each scan starts and how long the worker sleeps, so no com or entry is
        /// always checked first.
        /// </summary>
        internal System.Random _rand = new Random();

        public static AsyncManager Instance
        {
            get
            {
                return _instance;
            }
        }

        private AsyncManager() { }

        /// <summary>
        /// Only the first Add into an empty manager finds the thread field null and starts the
        /// worker; later Adds just mark the snapshot stale.
        /// </summary>
        internal void Add(AsyncWijiCom async)
        {
            lock (listLock)
            {
                if (! _list.Contains(async))
                {
                    _list.Add(async);
                    if (_searchActionsToLaunchThread == null)
                        StartLaunchThread();
                    listChanged = true;
                    // Registers this manager as a finished-action receiver on the new com only if
                    // outside receivers already exist.
                    UpdateActionFinished(async);
                }
            }
        }

        internal void Remove(AsyncWijiCom async)
        {
            lock (listLock)
            {
                try
                {
                    _list.Remove(async);
                    // Clearing the thread field makes the running loop fail its while test and end
                    // after its current sleep; a later Add starts a new thread.
                    if (_list.Count == 0 && _searchActionsToLaunchThread != null)
                        StopLaunchThread();
                    listChanged = true;
                    UpdateActionFinished(async);
                }
                catch { }
            }
        }

        private void StartLaunchThread()
        {
            // Rebuilt for each new thread, which is then the only user of it inside the loop.
            _rand = new Random();
            _searchActionsToLaunchThread = new Thread(new ThreadStart(searchActionsToLaunch))
            {
                IsBackground = true,
                Name = "WijiLib_searchActionsToLaunch"
            };
            _searchActionsToLaunchThread.Start();
            // The thread is also recorded in the comport Threads.threads list.
            com.zalrenex.comport.Threads.threads.Add(_searchActionsToLaunchThread);
        }

        private void StopLaunchThread()
        {
            _searchActionsToLaunchThread = null;
        }

        public bool PrioritizeDbm
        {
            get { return this._prioritizeDbm; }
            set { this._prioritizeDbm = value; }
        }

        /// <summary>
        /// Worker loop. Pass one walks the coms from a random offset and proposes at most one
        /// _nextActionToLaunch per com; pass two resolves clashes on the same sensor and commits
        /// winners. waitTime starts at 100 and may drop to 30 or 0 for a quicker next pass.
        /// </summary>
        private void searchActionsToLaunch()
        {
            AsyncWijiCom[] _array = null;
            int waitTime = 100;
            int lastBestComIndex = -1;
            do
            {
                try
                {
                    // The snapshot is taken at start and refreshed after Add or Remove, so the scan
                    // runs unlocked against listLock; an empty list makes _rand.Next(0, 0) return 0
                    // and the loops do nothing.
                    if (listChanged || _array == null)
                        lock (listLock)
                        {
                            // Copying under listLock lets the rest of the pass run without
                            // listLock, so Add/Remove are not blocked by ranking.
                            _array = _list.ToArray();
                            listChanged = false;
                        }
                    Monitor.Enter(launchListsLock);
                    try
                    {
                        int index, i, j;
                        // With three coms and randTabIndex 2, the visit order is 2, 0, 1.
                        int randTabIndex = _rand.Next(0, _array.Length);
                        for (i = 0; i < _array.Length; i++)
                        {
                            int iArray = (randTabIndex + i) % _array.Length;
                            AsyncWijiCom awc = _array[iArray];
                            if (awc.WijiCom != null)
                                if (awc.WijiCom.getAsyncPlugin() != null)
                                    if (awc.WijiCom._currentState != null)
                                    {
                                        // Proposals are rebuilt from scratch each pass, and the
                                        // DBM comparison only looks at candidates of this com.
                                        awc._nextActionToLaunch = null;
                                        lastBestComIndex = -1;
                                        // Ranking runs only when nothing is queued or the queued
                                        // action is just a test launch, which a real candidate may
                                        // replace.
                                        if (awc._actionToLaunch.action == TempAction.None || awc._actionToLaunch._testLaunch)
                                        {
                                            index = -1;
                                            List<LaunchSensorInfo> n_lli = awc._launchList;
                                            int asyncConnectWait = awc._asyncConnectWait;
                                            int asyncTimeBefore = awc._asyncTimeBefore;
                                            int randomIndex = _rand.Next(0, n_lli.Count);
                                            for (j = 0; j < n_lli.Count; j++)
                                            {
                                                int ii = (randomIndex + j) % n_lli.Count;
                                                LaunchSensorInfo lsi = n_lli[ii];
                                                if (lsi != null && lsi.action != TempAction.None && lsi.sensor != 0)
                                                    if (lsi.suspended == 0 || !ETCU.GE(lsi.suspended, Environment.TickCount))
                                                    {
                                                        lsi.suspended = 0;
                                                        // is sensor already locked by other com ?
                                                        bool isLocked = false;
                                                        // A sensor counts as locked when a com with a
                                                        // different WijiCom already has a live
                                                        // _actionToLaunch on it with an async plugin.
                                                        foreach (AsyncWijiCom awc1 in _array)
                                                            if (awc1!=awc && awc.WijiCom != awc1.WijiCom)
                                                                if (awc1._actionToLaunch.sensor == lsi.sensor
                                                                    && awc1._actionToLaunch.action != TempAction.None &&
                                                                    awc1.WijiCom != null && awc1.WijiCom.getAsyncPlugin() != null)
                                                                {
                                                                    isLocked = true;
                                                                    break;
                                                                }
                                                        if (!isLocked)
                                                        {
                                                            // Stale entries get action None, so later passes
                                                            // skip them at the filter above.
                                                            if (ETCU.isTooOld(lsi.timeLaunched))
                                                                lsi.action = TempAction.None;
                                                            else
                                                            {
                                                                // is it the best one to launch ?
                                                                int timeBeforeNextPoll = lsi.sli.getTimeBeforeNextPoll();
                                                                // The entry qualifies when its next poll is more
                                                                // than 30 and less than asyncTimeBefore away; with
                                                                // asyncConnectWait 200 and asyncTimeBefore 500 that
                                                                // is 31 to 499.
                                                                if (timeBeforeNextPoll < asyncConnectWait + asyncTimeBefore && timeBeforeNextPoll > 30 && timeBeforeNextPoll < asyncTimeBefore)
                                                                {
                                                                    // In DBM mode a later entry replaces the current
                                                                    // best only if its DBM is more than 2 higher: best
                                                                    // -70 gives way to -67 but not to -68.
                                                                    if (_prioritizeDbm && lastBestComIndex >= 0)
                                                                        if (!(n_lli[lastBestComIndex].sli.DBM + 2 < lsi.sli.DBM))
                                                                            continue;
                                                                    Trace.TraceInformation("WijiLib: candidate for [async] measurement at time " + Environment.TickCount + ": " + lsi.SensorName);
                                                                    awc._nextActionIndex = ii; awc._nextActionToLaunch = lsi;
                                                                    awc._nextActionToLaunch._testLaunch = false; lastBestComIndex = ii;
                                                                    // Without DBM priority the scan ends at the first
                                                                    // entry this com may serve, either because it is the
                                                                    // only com or because WijiManager maps the sensor to
                                                                    // it; otherwise later qualifying entries overwrite
                                                                    // this one.
                                                                    if (!_prioritizeDbm && (_array.Length == 1 || WijiManager.Instance.getTempCommunicationForSensor(lsi.sensor, lsi.sli, awc.WijiCom) == awc.WijiCom))
                                                                    {
                                                                        Trace.TraceInformation("WijiLib: early wins [async] measurement at time " + Environment.TickCount + ": " + lsi.SensorName);
                                                                        break;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // did this state close to become the one ?
                                                                    if (timeBeforeNextPoll < 2.5 * (asyncConnectWait + asyncTimeBefore))
                                                                        index = Int32.MaxValue;
                                                                    else if (index < 0 || (index < int.MaxValue && n_lli[index].sli.getTimeBeforeNextPoll() == int.MaxValue))
                                                                    {
                                                                        // The test candidate is judged by its second poll:
                                                                        // it must be more than 40 and less than
                                                                        // asyncConnectWait away, or unknown.
                                                                        timeBeforeNextPoll = lsi.sli.getTimeNextSecondPoll();
                                                                        if (timeBeforeNextPoll > 40 && timeBeforeNextPoll < asyncConnectWait)
                                                                            index = ii;
                                                                        if (timeBeforeNextPoll == Int32.MaxValue)
                                                                            index = ii;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                            } // for (j)
                                            // A test launch is proposed only when no real
                                            // candidate was found and nothing is queued; it is
                                            // marked _testLaunch so a later pass may replace it.
                                            if (index >= 0 && index < Int32.MaxValue && awc._nextActionToLaunch == null && awc._actionToLaunch.action == TempAction.None)
                                            {
                                                Trace.TraceInformation("WijiLib: candidate TEST [async] measurement at time " + Environment.TickCount + ": " + n_lli[index].SensorName);
                                                awc._nextActionIndex = index; awc._nextActionToLaunch = n_lli[index];
                                                awc._nextActionToLaunch._testLaunch = true;
                                            }
                                            else if (index == Int32.MaxValue && awc._actionToLaunch._testLaunch && awc._actionToLaunch.isRunning < 3)
                                            {
                                                if (awc._actionToLaunch.isRunning > 1)
                                                    awc.WijiCom.CancelCurrentCommand();
                                                awc._actionToLaunch.action = TempAction.None;
                                                waitTime = 30;
                                            }
                                        }
                                    }
                        } // for (i)

                        // Pass two: when two coms propose the same sensor, the one whose sli
                        // isNearer keeps it and the next pass runs without sleeping.
                        foreach (AsyncWijiCom awc in _array)
                        {
                            if (awc.WijiCom != null && awc.WijiCom._currentState != null)
                                if (awc.WijiCom.getAsyncPlugin() != null)
                                    if (awc._nextActionToLaunch != null && awc._nextActionToLaunch.sensor > 0 && awc._nextActionToLaunch.suspended == 0)
                                    {
                                        foreach (AsyncWijiCom awc1 in _array)
                                            if (awc != awc1 && awc.WijiCom != awc1.WijiCom && awc1.WijiCom != null && awc1.WijiCom._currentState != null)
                                                if (awc1._nextActionToLaunch != null && awc1._nextActionToLaunch.sensor != 0)
                                                    if (awc._nextActionToLaunch.sensor == awc1._nextActionToLaunch.sensor && awc1.WijiCom.getAsyncPlugin() != null)
                                                    {
                                                        waitTime = 0;
                                                        // The loser's proposal is dropped; if it is this
                                                        // com, it stops comparing against the others.
                                                        if (awc._nextActionToLaunch.sli.isNearer(awc1._nextActionToLaunch.sli))
                                                            awc1._nextActionToLaunch = null;
                                                        else
                                                        {
                                                            awc._nextActionToLaunch = null;
                                                            break;
                                                        }
                                                    }
                                        if (awc._nextActionToLaunch != null && awc._nextActionIndex >= 0 && awc._nextActionToLaunch.action != TempAction.None)
                                        {
                                            // isRunning 2 means a command is under way that is
                                            // cancelled so the new action can take over; 3 or
                                            // above is left alone.
                                            if (awc._actionToLaunch.isRunning == 2)
                                            {
                                                Trace.TraceInformation("WijiLib: restart async command at time " + Environment.TickCount + ": cancel " + awc._nextActionToLaunch.SensorName);
                                                awc.WijiCom.CancelCurrentCommand();
                                            }

                                            if (awc._actionToLaunch.isRunning < 3)
                                            {
                                                Trace.TraceInformation("WijiLib: good chance for async command at time " + Environment.TickCount + ": do " + awc._nextActionToLaunch.SensorName);
                                                // The proposal is copied into the com's own
                                                // _actionToLaunch, and the launch-list entry itself
                                                // is marked with isRunning 1.
                                                awc._nextActionToLaunch.copyTo(awc._actionToLaunch);
                                                awc._nextActionToLaunch.isRunning = 1;
                                            }
                                            else
                                                Trace.TraceInformation("WijiLib: good chance BUT running at time " + Environment.TickCount + " for " + awc._nextActionToLaunch.SensorName);
                                        }
                                        else
                                        {
                                            Trace.TraceInformation("WijiLib: not yet the good time for async command at time " + Environment.TickCount + ": " + awc._nextActionToLaunch.SensorName);
                                            // A queued action with a negative isRunning is dropped
                                            // when no candidate wins this pass.
                                            if (awc._actionToLaunch.isRunning < 0 && awc._actionToLaunch.action != TempAction.None)
                                            {
                                                awc._actionToLaunch.action = TempAction.None;
                                            }
                                        }
                                    }
                        }
                    }
                    finally
                    {
                        Monitor.Exit(launchListsLock);
                    }
                }
                catch { }
                if (waitTime > 0)
                    Thread.Sleep(_rand.Next(waitTime / 2, waitTime));
                waitTime = 100;
            } while (_searchActionsToLaunchThread == Thread.CurrentThread);
        }

        /// <summary>
        /// Takes listLock before launchListsLock; the worker never holds both at once.
        /// </summary>
        internal void suspendAction(ulong sensor, TempAction action)
        {
            lock (listLock)
                lock (launchListsLock)
                    foreach (AsyncWijiCom async in _list)
                    {
                        List<LaunchSensorInfo> launchList = async._launchList;
                        int asyncConnectWait = async._asyncConnectWait;
                        for (int i = 0; i < launchList.Count; i++)
                        {
                            LaunchSensorInfo lsi = launchList[i];
                            if (lsi.sensor == sensor && lsi.action == action)
                                lsi.suspended = Environment.TickCount + 1000;
                        }
                    }
        }

        public void AddToLaunchList(string sensor, TempAction action, params object[] args)
        {
            lock (listLock)
                foreach(AsyncWijiCom async in _list)
                    async.AddToLaunchList(sensor, action, args);
        }

        public void AddToLaunchList(List<string> sensors, TempAction action, params object[] args)
        {
            lock (listLock)
                foreach (AsyncWijiCom async in _list)
                    async.AddToLaunchList(sensors, action, args);
        }

        /// <summary>
        /// Returns how many coms reported a removal, not how many entries were removed.
        /// </summary>
        public int RemoveAsyncAction(string sensor)
        {
            int n = 0;
            lock (listLock)
                foreach (AsyncWijiCom async in _list)
                    if (async.RemoveAsyncAction(sensor))
                        n++;
            return n;
        }

        /// <summary>
        /// Sums the counts each com returns, as does RemoveAllAsyncActions below.
        /// </summary>
        public int RemoveAsyncActions(TempAction action)
        {
            int n = 0;
            lock (listLock)
                foreach (AsyncWijiCom async in _list)
                    n += async.RemoveAsyncActions(action);
            return n;
        }

        public int RemoveAllAsyncActions()
        {
            int n = 0;
            lock (listLock)
                foreach (AsyncWijiCom async in _list)
                    n += async.RemoveAllAsyncActions();
            return n;
        }

        /// <summary>
        /// True while any outside receiver is registered; it decides whether this manager
        /// subscribes to the coms' finished events.
        /// </summary>
        private bool hasActionFinished()
        {
            return this._receiverList.Count > 0;
        }

        private List<IActionFinishedReceiver> _receiverList = new List<IActionFinishedReceiver>();
        public void AddActionFinishedReceiver(IActionFinishedReceiver receiver)
        {
            lock (this._receiverList)
            {
                // Only the first receiver changes the answer of hasActionFinished, so only then is
                // this manager subscribed on every com; duplicates are ignored.
                var hadHandler = hasActionFinished();

                if(!this._receiverList.Contains(receiver))
                    this._receiverList.Add(receiver);

                if(!hadHandler)
                    UpdateActionFinished(null);
            }
        }

        /// <summary>
        /// Re-syncs the subscription after each removal, so once the last receiver leaves, every
        /// com drops this manager.
        /// </summary>
        public void RemoveActionFinishedReceiver(IActionFinishedReceiver receiver)
        {
            lock (this._receiverList)
            {
                if (this._receiverList.Count == 0)
                    return;

                if (this._receiverList.Contains(receiver))
                    this._receiverList.Remove(receiver);
                UpdateActionFinished(null);
            }
        }

        /// <summary>
        /// Removing before adding keeps this manager registered at most once per com; null means
        /// all listed coms, otherwise only the given one.
        /// </summary>
        private void UpdateActionFinished(AsyncWijiCom async)
        {
            bool shouldAdd = hasActionFinished();
            if (async == null)
            {
                lock(listLock)
                    foreach (AsyncWijiCom awc in _list)
                    {
                        awc.RemoveActionFinishedReceiver(this);
                        if (shouldAdd)
                            awc.AddActionFinishedReceiver(this);
                    }
            }
            else
            {
                async.RemoveActionFinishedReceiver(this);
                if (shouldAdd)
                    async.AddActionFinishedReceiver(this);
            }
        }

        /// <summary>
        /// async com finished one action
        /// </summary>
        /// <param name="com"></param>
        /// <param name="ev"></param>
        public void ActionFinished(WijiCom com, BaseSensorActionFinishedEvent ev)
        {
            // Quick exit without locking when there is nobody to forward to.
            if (!hasActionFinished())
                return;

            lock (this._receiverList)
            {
                // Each receiver is called while _receiverList is locked, so add or remove calls
                // from other threads wait until the forwarding ends.
                foreach (var receiver in this._receiverList)
                    receiver.ActionFinished(com, ev);
            }
        }
    }
}
