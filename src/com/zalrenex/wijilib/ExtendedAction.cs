/*
 * Base for actions run against a sensor through a WijiCom. run sets the running state, can resolve
 * the sensor name and connect, calls the subclass's internalRun, can put the sensor to sleep, and
 * always clears its flags before calling OnRunEnd. Progress is kept by a StepsManager built from
 * the subclass's getSteps plus a "Connection" step, and it is read only while the WijiCom's
 * UseProgress is set. Cancellation is a flag that run checks at fixed points.
 */
using System;
using System.Collections.Generic;

using com.zalrenex.comport;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.actions.steps;
namespace com.zalrenex.wijilib
{
	 public abstract class ExtendedAction : IExtendedAction
	 {
		  public abstract List<StepInfos> getSteps();

		  protected WijiCom _wijiCom;
		  protected ICom _com;
		  protected IAdvancedComLink _comLink;
		  protected bool _cancel;
		  internal bool _running;
		  protected StepsManager _stepsManager;
		  protected bool _connected;
		  protected string _sensorName;

		  public WijiCom WijiCom
		  {
				get
				{
					 return _wijiCom;
				}
				set
				{
					 _wijiCom = value;
				}
		  }
		  public ICom Com
		  {
				get
				{
					 return _com;
				}
				set
				{
					 _com = value;
				}
		  }
		  public IAdvancedComLink ComLink
		  {
				get
				{
					 return _comLink;
				}
				set
				{
					 _comLink = value;
				}
		  }

		  /// <summary>
		  /// A negative value (the default -1) means the WijiCom's WaitSensorTime is used as the
		  /// connection timeout.
		  /// </summary>
		  public int _connectTimeOut = -1;
		  public int ConnectTimeOut
		  {
				get
				{
					 return _connectTimeOut;
				}
				set
				{
					 _connectTimeOut = value;
				}
		  }

		  public virtual void setParameters(IActionParameters parameters)
		  {

		  }

		  public abstract object internalRun();

		  /// <summary>
		  /// Builds the manager on first call only. A "Connection" step is added only when the
		  /// timeout that applies is positive. For example, with _connectTimeOut -1 and
		  /// WaitSensorTime 5000 the step gets 5000, but with no WijiCom the -1 is kept and no step
		  /// is added.
		  /// </summary>
		  public StepsManager getStepManager()
		  {
				if (_stepsManager == null)
				{
					 _stepsManager = new StepsManager(this, this.getSteps());
					 int conntimeout = _connectTimeOut;
					 if (_connectTimeOut < 0 && _wijiCom != null)
						  conntimeout = _wijiCom.WaitSensorTime;
					 if (conntimeout > 0)
						  _stepsManager.AddStep(0, conntimeout, 30, null, null, "Connection");
					 _stepsManager.CalcTimeouts();
				}
				return _stepsManager;
		  }

		  /// <summary>
		  /// Always replaces the existing manager, and unlike getStepManager it adds the Connection
		  /// step even when the timeout is zero. With progress turned off it clears the manager, so
		  /// the getters below return -1 or an empty name.
		  /// </summary>
		  protected void initProgress(string sensor, bool connect, bool sleep)
		  {
				bool dosteps = _wijiCom.UseProgress;
				if (dosteps)
				{
					 _sensorName = sensor;
					 _stepsManager = new StepsManager(this, this.getSteps());
					 int conntimeout = _connectTimeOut < 0 ? _wijiCom.WaitSensorTime : _connectTimeOut;
					 _stepsManager.AddStep(0, conntimeout, 30, null, null, "Connection");
					 _stepsManager.CalcTimeouts();
				}
				else _stepsManager = null;
		  }

		  public virtual double getProgress()
		  {
				bool dosteps = _wijiCom.UseProgress;
				// -1 means there is no progress to report.
				if (!dosteps || _stepsManager == null) return -1;
				return _stepsManager.getProgress();
		  }

		  public virtual double getStepProgress()
		  {
				bool dosteps = _wijiCom.UseProgress;
				if (!dosteps || _stepsManager == null) return -1;
				return _stepsManager.getStepProgress();

		  }

		  public virtual string getStepName()
		  {
				bool dosteps = _wijiCom.UseProgress;
				if (!dosteps || _stepsManager == null) return string.Empty;
				StepInfos stepInfos = _stepsManager.getCurrentStep();
				if (stepInfos != null) return stepInfos.getActionName();
				return string.Empty;
		  }

		  protected virtual void StartStep(string name)
		  {
				bool dosteps = _wijiCom.UseProgress;
				if (dosteps && _stepsManager != null) _stepsManager.StartStep(name);
		  }

		  protected virtual void StopSteps()
		  {
				bool dosteps = _wijiCom.UseProgress;
				if (dosteps && _stepsManager != null) _stepsManager.Stop();
		  }



		  public virtual void CancelAction()
		  {
				_cancel = true;
		  }
		  public bool Canceled
		  {
				get
				{
					 return _cancel;
				}
		  }

		  public virtual bool IsRunning
		  {
				get
				{
					 return _running;
				}
		  }

		  public virtual bool IsConnected
		  {
				get
				{
					 return _connected;
				}
		  }

		  public void setSensorName(string sn)
		  {
				_sensorName = sn;

		  }

		  /// <summary>
		  /// A name set explicitly comes first; the access point's serial number is used only when
		  /// none is set.
		  /// </summary>
		  public string getSensorName()
		  {
				if (_sensorName == null)
				{
					 if (_wijiCom != null) return _wijiCom.getAccessPointSn();
				}
				return _sensorName;
		  }

		  public virtual object run(string sensor, bool connect, bool sleep)
		  {
				object retour = null;
				_running = true;
				_sensorName = sensor;
				_connected = false;
				try
				{
					 if (connect == true)
					 {
						  _sensorName = Test();
					 }
					 // Cancellation is checked here only when not connecting, because the connect
					 // path clears _cancel and checks again before internalRun.
					 if (_cancel && connect == false) throw _wijiCom.ExceptionFactory.getCanceledException();

					 if (connect == true)
					 {
						  _cancel = false;
						  beforeConnecting();
						  try
						  {
								StartStep(WijiStore.CONNECT_ID);
								// Uses the same timeout rule as the progress steps, so the
								// Connection step and the real connect get the same value.
								int conntimeout = _connectTimeOut < 0 ? _wijiCom.WaitSensorTime : _connectTimeOut;
								_connected = _wijiCom.connectToSensor(_sensorName, conntimeout, true);
						  }
						  finally
						  {
								afterConnecting();
						  }
					 }

					 // If connecting was asked for but failed, internalRun is skipped and run
					 // returns null.
					 if (connect == false || _connected == true)
					 {
						  try
						  {
								if (_cancel) throw _wijiCom.ExceptionFactory.getCanceledException();
								retour = internalRun();

						  }
						  finally
						  {
								// Runs in finally, so the sensor is put to sleep even when
								// internalRun throws.
								if (sleep) _wijiCom.SleepSensor();
						  }
					 }
				}
				catch (Exception e)
				{
					 // The flags are reset and OnRunEnd is called before the rethrow, so a failed
					 // run leaves the action ready to run again.
					 _cancel = false;
					 _running = false;
					 _connected = false;
					 retour = e;
					 OnRunEnd();
					 throw;
				}
				_cancel = false;
				_running = false;
				_connected = false;
				OnRunEnd();


				return retour;
		  }

		  public virtual void OnRunEnd()
		  {

		  }

		  public virtual void beforeConnecting()
		  {

		  }
		  public virtual void afterConnecting()
		  {

		  }
		  public virtual string Test()
		  {
				// When no name is set, takes the serial number of the current access point before
				// asking Tests to resolve it.
				if (_wijiCom != null && _wijiCom.GetCurrentAccessPointState() != null && _sensorName == null) _sensorName = _wijiCom.GetCurrentAccessPointState().SerialNumber;
				return _wijiCom.Tests.getSensorName(_sensorName);
		  }

		  public bool IsCanceled(object o)
		  {
				// Matches the exact type only, so a subclass of CommunicationCanceledException
				// returns false. The two checks below work the same way.
				if (o != null && o.GetType() == typeof(CommunicationCanceledException)) return true;
				return false;
		  }
		  public bool IsComError(object o)
		  {
				if (o != null && o.GetType() == typeof(ComException)) return true;

				return false;
		  }

		  public bool IsCommandError(object o)
		  {
				if (o != null && o.GetType() == typeof(CommunicationException)) return true;

				return false;
		  }
	 }
}
