using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO.Ports;

using com.zalrenex.wijilib;
using com.zalrenex.wijilib.comport;
using com.zalrenex.wijilib.actions;
using com.zalrenex.comport;
using System.Reflection.Emit;
using System.Net.Sockets;
using com.zalrenex.binary;
using Newtonsoft.Json;

namespace com.zalrenex.welrilio.view
{
	/// <summary>
	/// A class that realise a thread-safe centralised queue of actions send to the wiji ap.
	/// It also provide a centralised system wiith the observer pattern for change listeners
	/// that register into the system to watch and get feadback from async actions.
	/// </summary>
	public class CommunicationManager
	{
		/// <summary>
		/// Structure that contain the different and required information to launch
		/// async action to the wiji network.
		/// </summary>
		private struct PendingAction
		{
			/// <summary>
			/// Sensor name that will receive action.
			/// </summary>
			public string sensor;

			/// <summary>
			/// Action to launch to targetted sensor.
			/// </summary>
			public IActionParameters action;

			public string _wijicomSn;

			public WijiCom TargetWijiCom
			{
				get
				{
					if (string.IsNullOrEmpty(_wijicomSn))
					{
						return null;
					}

					return CommunicationManager.Instance.getWijiComFromSerialNumber(_wijicomSn);
				}
			}

			/// <summary>
			/// Complete constructor.
			/// </summary>
			/// <param name="sensor">Sensor name that will receive action.</param>
			/// <param name="action">Action to launch to targetted sensor.</param>
			/// <param name="wijiCom">Wiji that will run the action.</param>
			public PendingAction(string sensor, IActionParameters action, WijiCom wijiCom)
			{
				this.sensor = sensor;
				this.action = action;

				_wijicomSn = wijiCom == null ? null : wijiCom.getAccessPointSn();
			}
		};


		/// <summary>
		/// Created when the class is first used; the constructor starts both background worker
		/// threads at that point.
		/// </summary>
		private static readonly CommunicationManager _instance = new CommunicationManager();
		private readonly object _globalLock = new object();
		private readonly object _observerLock = new object();

		#region Informations on current and next action


		/// <summary>
		/// Next Action with sensor to launch to wiji network.
		/// </summary>
		private string _nextSensor = null;

		/// <summary>
		/// Current action with sensor launched to wiji network.
		/// </summary>
		private string _currentSensor = null;

		/// <summary>
		/// Next action with sensor to launch to wiji network.
		/// </summary>
		private IActionParameters _nextAction = null;

		/// <summary>
		/// Current action with sensor launched to wiji network.
		/// </summary>
		private IActionParameters _currentAction = null;

		private WijiCom _nextWijiCom = null;
		private WijiCom _currentWijiCom = null;

		/// <summary>
		/// Dee queue for action to launch with specified sensors.
		/// </summary>
		private Queue<PendingAction> _nextActions = new Queue<PendingAction>(3);
		#endregion

		#region Observer Lists & cache
		/// <summary>
		/// List of actually known change state listeners.
		/// </summary>
		private List<IStateChangeListener> _stateChangeListeners = new List<IStateChangeListener>();

		/// <summary>
		/// List of actually known message change listeners.
		/// </summary>
		private List<IMessageChangeListener> _messageChangeListeners = new List<IMessageChangeListener>();

		/// <summary>
		/// List of actually known progress change listeners.
		/// </summary>
		private List<IProgressChangeListener> _progressChangeListeners = new List<IProgressChangeListener>();

		private bool _stateChangeListenersChange = false;
		private bool _messageChangeListenersChange = false;
		private bool _progressChangeListenersChange = false;

		private IStateChangeListener[] _stateChangeListenersA = null;
		private IMessageChangeListener[] _messageChangeListenersA = null;
		private IProgressChangeListener[] _progressChangeListenersA = null;

		private AutoResetEvent _workingActionLock = new AutoResetEvent(false);

		private Thread _progressThread = null;
		private Thread _comThread = null;

		private int _oldProgress = -1;
		private int _oldProgressStep = -1;

		private ActionState _currentState = ActionState.Waiting;
		private bool _lastConnected = false;

		#endregion

		#region Constructor/Getters/Static
		public static CommunicationManager Instance
		{
			get
			{
				return _instance;
			}
		}

		/// <summary>
		/// Constructor to create singleton only instance of com manager.
		/// </summary>
		private CommunicationManager()
		{

			this._progressThread = new Thread(this.progressThread);
			this._progressThread.Name = "ComService Progress";
			this._progressThread.IsBackground = true;
			this._progressThread.Start();
			com.zalrenex.comport.Threads.threads.Add(_progressThread);


			_comThread = new Thread(this.comThread);
			this._comThread.Name = "ComService dispatch";
			this._comThread.IsBackground = true;
			this._comThread.Start();
			com.zalrenex.comport.Threads.threads.Add(_comThread);
		}

		public void setCurrentWijiCom(string wijiComSerialNumber)
		{
			this.setCurrentWijiCom(getWijiComFromSerialNumber(wijiComSerialNumber));
		}

		public void setCurrentWijiCom(WijiCom wijiCom)
		{
			lock (_globalLock)
			{
				_nextWijiCom = wijiCom;

				SetupWijiCom(wijiCom);
			}
		}

		private void SetupWijiCom(WijiCom wijiCom)
		{
			if (wijiCom == null)
				return;

			if (!wijiCom.UseProgress)
				wijiCom.UseProgress = true;
			// The timeouts are set again for every link before use, so settings changed elsewhere
			// are put back to 20000 ms and 3500 ms.
			if (wijiCom.WaitSensorTime != 20000)
				wijiCom.WaitSensorTime = 20000;	// 20s at 2 send verif...
			if (wijiCom.ComTimeout != 3500)
			{
				wijiCom.ComTimeout = 3500;
			}



		}

		public WijiCom getRunningWijiCom()
		{
			return _currentWijiCom;
		}

		public WijiCom getCurrentWijiCom()
		{
			if (_nextWijiCom == null)
			{
				if (_currentWijiCom == null)
				{
					// When nothing has been chosen yet, both fields start from the access point
					// reported by CommunicationServices.
					_nextWijiCom = _currentWijiCom = CommunicationServices.getInstance().getCurrentAccessPoint();
				}
			}

			return _nextWijiCom ?? _currentWijiCom;
		}

		public string getCurrentWijiComSn()
		{

			WijiCom _wijiCom = getCurrentWijiCom();

			if (_wijiCom == null)
				return null;
			return _wijiCom.getAccessPointSn();

		}

		/// <summary>
		/// Set next action ti launch to wiji network.
		/// </summary>
		/// <param name="sensor">Sensor name that will receive action.</param>
		/// <param name="action">Action to launch to targetted sensor.</param>
		public void launchAction(string sensor, IActionParameters action)
		{
			lock (_globalLock)
			{
				_nextSensor = sensor;
				_nextAction = action;

				// The target link is chosen when the action is queued, not when it runs; if no
				// link is suitable, the running link is used instead.
				_nextWijiCom = this.getBestWijiCom(sensor);

				// Only the link's serial number is stored, so the queue holds no reference to a
				// link that may be disposed before the action runs.
				this._nextActions.Enqueue(new PendingAction(sensor, action,_nextWijiCom ?? _currentWijiCom));
			}
		}

		/// <summary>
		/// Set next action ti launch to wiji network.
		/// </summary>
		/// <param name="sensor">Sensor name that will receive action.</param>
		/// <param name="action">Action to launch to targetted sensor.</param>
		/// <param name="wijicom">Specify Wiji to run cuurent action.</param>
		public void launchAction(string sensor, IActionParameters action, WijiCom wijicom)
		{
			lock (_globalLock)
			{
				_nextSensor = sensor;
				_nextAction = action;
				// The given link is used as is; a null link makes the pending action resolve to no
				// target.
				this._nextActions.Enqueue(new PendingAction(sensor, action, wijicom));
			}
		}

		/// <summary>
		/// Know if a work thread is running or not.
		/// </summary>
		/// <returns>True if a thread is running. False otherwise.</returns>
		public bool isRunning()
		{
			return this._currentAction != null;
		}
		#endregion


		#region Observer pattern stuff
		/// <summary>
		/// Add a listener for detecting change of state during a current running action.
		/// 
		/// NOTE : might impact performance by keeping list of listener on monitoring.
		/// </summary>
		/// <param name="listener">The listener to add to current detection list.</param>
		public void addStateChangeListener(IStateChangeListener listener)
		{
			lock (_observerLock)
			{
				if (!this._stateChangeListeners.Contains(listener))
				{
					this._stateChangeListeners.Add(listener);
					this._stateChangeListenersChange = true;
				}
			}
		}

		/// <summary>
		/// Remove a listener for detecting change of state.
		/// </summary>
		/// <param name="listener">The listener to remove from current detection list.</param>
		public void removeStateChangeListener(IStateChangeListener listener)
		{
			lock (_observerLock)
			{
				if (this._stateChangeListeners.Contains(listener))
				{
					this._stateChangeListeners.Remove(listener);
					this._stateChangeListenersChange = true;
				}
			}
		}

		/// <summary>
		/// Get any listener actually registered for detection.
		/// </summary>
		/// <returns>List of actual registered listeners for state detection.</returns>
		public IStateChangeListener[] getStateChangeListeners()
		{
			return this._stateChangeListeners.ToArray();
		}


		/// <summary>
		/// Add a listener for detecting change of messages.
		/// 
		/// NOTE : might impact performance by keeping list of listener on monitoring.
		/// </summary>
		/// <param name="listener">The listener to add to current detection list.</param>
		public void addMessageChangeListener(IMessageChangeListener listener)
		{
			lock (_observerLock)
			{
				if (!this._messageChangeListeners.Contains(listener))
				{
					this._messageChangeListeners.Add(listener);

					this._messageChangeListenersChange = true;
				}
			}
		}

		/// <summary>
		/// Remove a listener for detecting change of message.
		/// </summary>
		/// <param name="listener">The listener to remove from current detection list.</param>
		public void removeMessageChangeListener(IMessageChangeListener listener)
		{
			lock (_observerLock)
			{
				if (this._messageChangeListeners.Contains(listener))
				{
					this._messageChangeListeners.Remove(listener);

					this._messageChangeListenersChange = true;
				}
			}
		}

		/// <summary>
		/// Get any listener actually registered for detection.
		/// </summary>
		/// <returns>List of actual registered listeners for state detection.</returns>
		public IMessageChangeListener[] getMessageChangeListeners()
		{
			return this._messageChangeListeners.ToArray();
		}


		/// <summary>
		/// Add a listener for detecting change of messages.
		/// 
		/// NOTE : might impact performance by keeping list of listener on monitoring.
		/// </summary>
		/// <param name="listener">The listener to add to current detection list.</param>
		public void addProgressChangeListener(IProgressChangeListener listener)
		{
			lock (_observerLock)
			{
				if (!this._progressChangeListeners.Contains(listener))
				{
					this._progressChangeListeners.Add(listener);
					this._progressChangeListenersChange = true;
				}
			}
		}

		/// <summary>
		/// Remove a listener for detecting change of message.
		/// </summary>
		/// <param name="listener">The listener to remove from current detection list.</param>
		public void removeProgressChangeListener(IProgressChangeListener listener)
		{
			lock (_observerLock)
			{
				if (this._progressChangeListeners.Contains(listener))
				{
					this._progressChangeListeners.Remove(listener);
					this._progressChangeListenersChange = true;
				}
			}
		}


		/// <summary>
		/// Get any listener actually registered for detection.
		/// </summary>
		/// <returns>List of actual registered listeners for state detection.</returns>
		public IProgressChangeListener[] getProgressChangeListeners()
		{
			return this._progressChangeListeners.ToArray();
		}

		public WijiCom getWijiComFromSerialNumber(string serialNumber)
		{
			try
			{

				// Links with no access point state are skipped; any exception during the scan
				// gives null.
				foreach (WijiCom x in WijiManager.Instance.getCommunications())
				{
					if (x.GetCurrentAccessPointState() == null)
					{
						continue;
					}

					if (x.GetCurrentAccessPointState().SerialNumber == serialNumber)
					{
						return x;
					}
				}

			}
			catch { }
			return null;
		}

		public bool DisconnectDevice(string sn)
		{
			try
			{
				bool _r = false;
				foreach (WijiCom i in WijiManager.Instance.getCommunications())
				{
					SensorLinkInfo _sli = i.CurrentConnectedSensor;

					// Every link connected to the named sensor is disconnected, not just the first
					// one; returns true if at least one was.
					if (_sli != null && _sli.SensorName == sn)
					{
						i.DisconnectAccessPoint(true);
						_r = true;
					}
				}

				return _r;
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Get WijiCom object from serial number.
		/// A com manager instance must exist before first use
		/// </summary>
		/// <param name="serialNumber">Unique Serial Number.</param>
		/// <returns>Wiji communication if any match for serialNumber. Return null if not found</returns>
		public WijiCom getBestWijiCom(string serialNumber)
		{
			// A link whose access point serial matches the given name is used directly if active.
			// Otherwise the active link that already has this sensor connected wins, and failing
			// that, the one with the highest DBM for the sensor; null if none reports it.
			WijiCom _wiji = getWijiComFromSerialNumber(serialNumber);


			if (_wiji != null && _wiji.IsActive)
				return _wiji;

			try
			{
				WijiCom _chosen = null;
				// Starting from float.MinValue lets any reported DBM value, even a very low one,
				// be chosen.
				float _bestdbm = float.MinValue;


				foreach (WijiCom x in WijiManager.Instance.getCommunications())
				{
					if (x.GetCurrentAccessPointState() == null)
					{
						continue;
					}

					if (!x.IsActive)
					{
						continue;
					}

					ISensorLinkInfo _coni = x.CurrentConnectedSensor;

					if (_coni != null && _coni.SensorName == serialNumber)
					{
						return x; // current sensor is connected to the comCom, just use it
					}

					_coni = x.getSensorInfo(serialNumber);
					if (_coni != null && _coni.DBM > _bestdbm)
					{
						_bestdbm = _coni.DBM;
						_chosen = x;
					}
				}

				return _chosen;
			}
			catch { }
			return null;

		}
		#endregion

		#region Event Launcher

		public event EventHandler SensorConnectedChanged;

		private void _launchStateChangeEvent(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result)
		{
			// The state is recorded even when no listener is registered, because the progress
			// thread reads it to detect Connecting.
			this._currentState = state;


			// The listener array is rebuilt only after a change, so notifications go out without
			// holding the lock; a listener added or removed during a notification takes effect
			// from the next event.
			if (this._stateChangeListenersChange)
			{
				lock (this._observerLock)
				{
					if (this._stateChangeListeners.Count == 0)
						this._stateChangeListenersA = null;
					else
						this._stateChangeListenersA = this._stateChangeListeners.ToArray();

					this._stateChangeListenersChange = false;
				}
			}

			if (this._stateChangeListenersA == null)
			{
				return;
			}
			for (int i = 0; i < this._stateChangeListenersA.Length; i++)
			{
				try
				{
					// An exception in one listener is swallowed so the remaining listeners are
					// still notified and the worker thread keeps running.
					this._stateChangeListenersA[i].StateChanged(com, sensor, action, state, result);
				}
				catch
				{

				}
			}
		}

		private void _launchProgressChangeEvent(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, int globalProgress, int currentStepProgress, string currentStep)
		{
			if (this._progressChangeListenersChange)
			{
				lock (this._observerLock)
				{
					if (this._progressChangeListeners.Count == 0)
						this._progressChangeListenersA = null;
					else
						this._progressChangeListenersA = this._progressChangeListeners.ToArray();

					this._progressChangeListenersChange = false;
				}
			}

			if (this._progressChangeListenersA == null)
			{
				return;
			}
			for (int i = 0; i < this._progressChangeListenersA.Length; i++)
			{
				try
				{
					this._progressChangeListenersA[i].ProgressChanged(com, sensor, action, globalProgress, currentStepProgress, currentStep);
				}
				catch
				{
				}

			}
		}

		private void _launchMessageChangeEvent(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, string message)
		{
			if (this._messageChangeListenersChange)
			{
				lock (this._observerLock)
				{
					if (this._messageChangeListeners.Count == 0)
						this._messageChangeListenersA = null;
					else
						this._messageChangeListenersA = this._messageChangeListeners.ToArray();

					this._messageChangeListenersChange = false;
				}
			}

			if (this._messageChangeListenersA == null)
			{
				return;
			}

			// Unlike state and progress events, message listeners are called while holding
			// _observerLock, so a listener that adds or removes listeners from another thread
			// while handling a message will block until the call returns.
			lock (this._observerLock)
			{
				for (int i = 0; i < this._messageChangeListenersA.Length; i++)
				{
					try
					{
						this._messageChangeListenersA[i].MessageChanged(com, sensor, action, message);
					}
					catch { }
				}
			}
		}

		#endregion

		#region Threads

		/// <summary>
		/// Thread that check for running action progress to actualize GUI elements.
		/// </summary>
		private void progressThread()
		{
			string _previousStep = null;
			IActionParameters _oldAction = null;

			while (_progressThread != null)
			{
				// Blocks until the com thread dequeues an action or Quit signals, so the thread
				// does not poll while idle.
				this._workingActionLock.WaitOne();

				try
				{
					while (this._currentAction != null)
					{
						WijiCom _wijiCom = this._currentWijiCom;
						while (_wijiCom != null)
						{

							int _p = (int) Math.Round(_wijiCom.getCurrentProgress());
							int _ps = (int)Math.Round(_wijiCom.getCurrentStepProgress());

							// Listeners are notified only when a rounded progress value (ignoring
							// negatives), the step name, or the action changes, which avoids
							// sending the same values every 100 ms.
							if ((_p >= 0 && _p != this._oldProgress)
								|| (_ps >= 0 && _ps != this._oldProgressStep)
								|| _oldAction != this._currentAction
								|| _previousStep != _wijiCom.getCurrentStepName()
								)
							{
								// _currentAction can be cleared by the com thread while this check
								// runs, so the loop stops instead of reporting progress for an
								// action that has ended.
								if (this._currentAction == null)
									break;

								this._oldProgress = _p;
								this._oldProgressStep = _ps;

								_oldAction = this._currentAction;
								_previousStep = _wijiCom.getCurrentStepName();

								// When the step moves past "connect", the state is advanced from
								// Connecting to Running exactly once, because
								// _launchStateChangeEvent updates _currentState.
								if (this._currentState == ActionState.Connecting && _wijiCom.getCurrentStepName() != "connect")
								{
									// special rule to only cast running (becoze informations about
									// progress and steps are already known at connecting.
									_launchStateChangeEvent(_wijiCom, _wijiCom.CurrentConnectedSensor, this._currentAction, ActionState.Running, null);
								}

								this._launchProgressChangeEvent(
									 _wijiCom,
									 _wijiCom.CurrentConnectedSensor,
									 this._currentAction,
									 _p,
									 _ps,
									 _wijiCom.getCurrentStepName());
							}

							// This inner loop always runs once per poll; the break makes it act
							// like an if.
							break;
						}
						Thread.Sleep(100);
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine("ComManager.ProgressThread Error : " + ex);
				}

			}

			try
			{
				com.zalrenex.comport.Threads.threads.Remove(Thread.CurrentThread);
			}
			catch { }
		}

		/// <summary>
		/// Thread that run actions to wiji network.
		/// </summary>
		private void comThread()
		{
			object _r = null;

			while (this._comThread != null)
			{
				try
				{
					// Connection status is recalculated on every 200 ms pass, but
					// ActualizeConnectStatus raises SensorConnectedChanged only when the value
					// changes.
					if (_currentWijiCom != null && _currentSensor != null && _currentWijiCom.IsSensorConnected)
					{
						ActualizeConnectStatus(true);
					}
					else
					{
						ActualizeConnectStatus(false);
					}


					if (this._nextActions.Count > 0)
					{
						PendingAction _pending;
						lock (this._globalLock)
						{
							if (this._nextActions.Count > 0)
							{
								// The count is checked again under the lock because Quit can clear
								// the queue between the unlocked check and this point.
								_pending = this._nextActions.Dequeue();

								// keep a local ref for action and sensor to let setting to null maybe in current action execution...
								this._currentAction = _pending.action;
								this._currentSensor = _pending.sensor;
								// The access point is looked up again by serial number at dequeue
								// time, so a link disposed since queueing gives null rather than a
								// stale object.
								this._currentWijiCom = _pending.TargetWijiCom;

								SetupWijiCom(_currentWijiCom);

								// Progress baselines are reset to -1 so the progress thread treats
								// the first reading of the new action as a change and always
								// reports it once.
								this._oldProgress = -1;
								this._oldProgressStep = -1;

								this._currentState = ActionState.Waiting;

								this._nextAction = null;
							}
						}

						try
						{
							// Wakes the progress thread, which then polls every 100 ms for as long
							// as _currentAction is set.
							this._workingActionLock.Set();
							_r = null;


							_launchStateChangeEvent(_currentWijiCom, this._currentWijiCom == null ? null : this._currentWijiCom.CurrentConnectedSensor, this._currentAction, ActionState.Connecting, null);


							_r = this._currentWijiCom.runExtendedAction(this._currentSensor, this._currentAction);


						}
						catch (Exception e)
						{

							_r = e;

							// The exception type picks the state: ComException gives
							// ComErrorOccured, CommunicationCanceledException gives Aborted, and
							// any other exception gives ErrorOccured.
							if (e is ComException)
								_launchStateChangeEvent(_currentWijiCom, this._currentWijiCom == null ? null : this._currentWijiCom.CurrentConnectedSensor, this._currentAction, ActionState.ComErrorOccured, _r);
							else if (e is CommunicationCanceledException)
								_launchStateChangeEvent(_currentWijiCom, this._currentWijiCom == null ? null : this._currentWijiCom.CurrentConnectedSensor, this._currentAction, ActionState.Aborted, _r);
							else
								_launchStateChangeEvent(_currentWijiCom, this._currentWijiCom == null ? null : this._currentWijiCom.CurrentConnectedSensor, this._currentAction, ActionState.ErrorOccured, _r);
						}

						// The action is kept locally before _currentAction is cleared, so the
						// final state event still names it while the progress thread sees the
						// action as ended and goes back to waiting.
						IActionParameters _aparam = this._currentAction;
						this._currentAction = null;

						// A null result with no exception is reported as TimedOut; an exception
						// result was already reported by the catch block, and anything else counts
						// as Finished.
						if (_r == null)
						{
							_launchStateChangeEvent(_currentWijiCom, this._currentWijiCom.CurrentConnectedSensor, _aparam, ActionState.TimedOut, _r);
						}
						else if (_r is Exception)
						{
							// skip, already decided before what type of error...
						}
						else
						{
							_launchStateChangeEvent(_currentWijiCom, this._currentWijiCom.CurrentConnectedSensor, _aparam, ActionState.Finished, _r);
						}
					}

					// dispose old not used wiji com

					foreach (WijiCom i in WijiManager.Instance.getCommunications())
					{
						if (i.IsActive == false && i.getCurrentAction() == null)
						{
							if (i.CommunicationInterface == null || i.CommunicationInterface.IsConnected == false)
							{
								// Idle, unconnected links are checked twice, 100 ms apart, so a
								// link that is only briefly idle between two commands is not
								// disposed.
								Thread.Sleep(100);

								if (i.IsActive == false && i.getCurrentAction() == null)
								{
									if (i.CommunicationInterface == null || i.CommunicationInterface.IsConnected == false)
									{
										System.Diagnostics.Trace.TraceWarning("Force dispose " + i);
										i.Dispose();

										// References to a disposed link are cleared so later
										// actions do not run on it.
										if (_currentWijiCom == i)
											_currentWijiCom = null;
										if (_nextWijiCom == i)
											_nextWijiCom = null;


									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine("ComManager.comThread Error : " + ex);
				}
				Thread.Sleep(200);
			}

			try
			{
				com.zalrenex.comport.Threads.threads.Remove(Thread.CurrentThread);
			}
			catch { }
		}

		#endregion




		void ActualizeConnectStatus(bool _connected)
		{
			bool _t = _connected;


			if (_t != _lastConnected)
			{
				_lastConnected = _connected;
				if (this.SensorConnectedChanged != null)
				{
					// The sender argument is the boxed bool connection state, not this manager, so
					// handlers must cast sender to bool.
					this.SensorConnectedChanged(_connected, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Shutdown all access to do, forget future actions and get back to
		/// original starting state.
		/// </summary>
		public void Quit()
		{
			Trace.WriteLine("Quit 1");

			// The worker threads end only at the top of their next loop, because their fields are
			// set to null here; setting the event lets the progress thread leave its wait.
			this._currentAction = null;

			this._nextActions.Clear();

			this._progressThread = null;
			this._workingActionLock.Set();
			this._comThread = null;

			Trace.WriteLine("Quit 2");
			SerialCom.CancelSearching();
			FTDICom.CancelSearching();
			Trace.WriteLine("Quit 3");

			// Waits at most 5000 ms for the serial search to stop; with TickCount, 5000 ms after
			// _total is set, the loop exits.
			int _total = Environment.TickCount + 5000;
			while (SerialCom.HasFinishedSearchingWiji() == false && ETCU.GE(_total, Environment.TickCount))
			{
				Thread.Sleep(300);
			}
			Trace.WriteLine("Quit 4 ("+ (Environment.TickCount - _total + 5000) +"ms)");

			foreach (WijiCom com in WijiManager.Instance.getCommunications())
			{
				// Each connected link is cancelled, its sensor is put to sleep, it is sent
				// "exit\n", and it is disconnected; a failed write is ignored so the disconnect
				// still runs.
				if (com.CommunicationInterface != null && com.CommunicationInterface.IsConnected)
				{
					com.CancelCurrentCommand();
					com.SleepSensor();

					try
					{
                        com.ComLink.Write(-1, RFPorts._UNDEFINED, Encoding.ASCII.GetBytes("exit\n"), 0, "exit\n".Length);
					}
					catch { }

					com.Sleep(20);
					com.CommunicationInterface.Disconnect();
				}
			}
			Trace.WriteLine("Quit 5");

		}

		#region static helpers

		public static bool IsActionEnded(ActionState state)
		{
			// Relies on the enum order: TimedOut and every state declared after it count as ended.
			return (int)state >= (int)ActionState.TimedOut;
		}

		public static bool IsActionError(ActionState state)
		{
			return IsActionEnded(state) && state != ActionState.Finished;
		}

		public static void retreatCompositeParametersState(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object result, IStateChangeListener changeListener)
		{
			CompositeActionParameters _cup = action as CompositeActionParameters;

			if (_cup == null)
				return;

			if (!(result is object[]))
				return;

			try
			{
				IActionParameters[] _action = ((CompositeActionParameters)action).getActionParameters();
				object[] _result = (object[])result;

				// Composite results are paired by index with the sub-actions, so result must hold
				// at least as many items as there are actions; an out-of-range error is caught and
				// logged.
				for (int _i = 0; _i < _action.Length; ++_i)
				{
					changeListener.StateChanged(com, sensor, _action[_i], state, _result[_i]);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("retreatCompositeParametersState : " + e.Message + "\n" + e.StackTrace);
			}
		}
		#endregion
	}
}
