/*
 * Drives a waiting dialog for a communication action. It turns state, progress and message
 * callbacks into text, progress and retry-button updates on a view obtained from ViewServices,
 * looking up state, title and step names through StringManager. When a state reports failure, it
 * copies the listeners registered on CommunicationManager so that askRetry can register them again
 * and relaunch the same action on the remembered communication and sensor. StateChanged also
 * attaches handlers to the communication's activity and event feeds, which update the view only
 * for the current sensor.
 */
namespace com.zalrenex.welrilio.view {
    using System;
    using com.zalrenex.wijilib;
    using com.zalrenex.wijilib.actions;
    using Microsoft.Win32.SafeHandles;

    internal class ActionWaitingBoxController : ICSimpleWaitingBox, IStateChangeListener, IProgressChangeListener, IMessageChangeListener {
        /// <summary>
        /// While true, StateChanged, ProgressChanged and MessageChanged return before touching the
        /// view, but StateChanged still attaches the communication handlers first.
        /// </summary>
        private bool _suspended = false;


        public void Suspend() {
            _suspended = true;
        }

        public void Resume() {
            _suspended = false;
        }

        private IVSimpleWaitingBox _view;
        private IActionParameters _action;
        private object actionslock = new object();
        /// <summary>
        /// This text is the first line of each state message. It is set by setTitle and replaced
        /// with the translated action name once a Connecting, Running or Waiting state arrives.
        /// </summary>
        private String _nextTitle;
        private ActionState _actionState;
        private WijiCom _com;
        private ISensorLinkInfo _sensor;

        public ActionWaitingBoxController() {
            _view = ViewServices.getInstance().GetSimpleWaitingBox();
            _view.setController(this);
        }

        /// <summary>
        /// Shows the view with false and always returns true.
        /// </summary>
        public bool wait() {
            _view.VShow(false);
            return true;
        }

        public IActionParameters getAction() {
            return _action;
        }

        /// <summary>
        /// Hides retry and clears progress before showing the view, so nothing from a previous
        /// action is displayed.
        /// </summary>
        public void setAction(IActionParameters action) {
            _action = action;
            _view.setRetryVisible(false);
            _view.setProgress(0, 0, String.Empty);
            
            _view.VShow(true);
        }

        public void setTitle(String title) {
            _nextTitle = title;
        }

        public void setCloseOnFinished(Boolean value) {
            _view.setCloseOnFinished(value);
        }

        /// <summary>
        /// The listener arrays stay null until a failure state has been seen, so before then no
        /// listeners are added and the action is only relaunched. The sensor name is null when no
        /// sensor was reported.
        /// </summary>
        public void askRetry() {
            if (_action == null) return;
            if (_action != null && _stateChangeListeners != null) {
                foreach (IStateChangeListener listener in _stateChangeListeners) {
                    CommunicationManager.Instance.addStateChangeListener(listener);
                }
            }
            if (_action != null && _progressChangeListeners != null) {
                foreach (IProgressChangeListener listener in _progressChangeListeners) {
                    CommunicationManager.Instance.addProgressChangeListener(listener);
                }
            }
            if (_action != null && _messageListeners!=null) {
                foreach (IMessageChangeListener listener in _messageListeners) {
                    CommunicationManager.Instance.addMessageChangeListener(listener);
                }
            }
            string sensorName = null;
            if (_sensor != null) {
                sensorName = _sensor.SensorName;
            }
            CommunicationServices.getInstance().LaunchAction(_action, sensorName, _com);
        }

        /// <summary>
        /// Cancels the current command on every communication known to WijiManager, not only on the
        /// remembered one.
        /// </summary>
        public void abort() {
            foreach (WijiCom com in WijiManager.Instance.getCommunications()) {
                com.CancelCurrentCommand();
            }
        }


        private IMessageChangeListener[] _messageListeners;
        private IStateChangeListener[] _stateChangeListeners;
        private IProgressChangeListener[] _progressChangeListeners;


        public void StateChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, ActionState state, object arg) {
            // Removing each handler before adding it keeps it attached once, even though
            // StateChanged fires many times for the same communication.
            if (com != null) {
                com.SensorActivity -= ucom_SensorActivity;
                com.WijiEvent -= ucom_WijiEvent;
                com.SensorActivity += ucom_SensorActivity;
                com.WijiEvent += ucom_WijiEvent;
            }

            if (_suspended) return;
            _view.setState(state);
            _view.setMessage(_nextTitle + "\n" + ((StringManager.getTranslation("ComActions_State_" + state.ToString()) ?? state.ToString())));
            _com = com;
            _sensor = sensor;
            _actionState = state;
            _action = action;

            // These four states count as failures: the listeners are captured for a retry and the
            // retry button is shown.
            if (state == ActionState.Aborted || state == ActionState.ErrorOccured || state == ActionState.ComErrorOccured || state == ActionState.TimedOut) {
                _messageListeners = CommunicationManager.Instance.getMessageChangeListeners();
                _progressChangeListeners = CommunicationManager.Instance.getProgressChangeListeners();
                _stateChangeListeners = CommunicationManager.Instance.getStateChangeListeners();

                // Add the error details to the view
                if (arg is Exception) {
                    // The exception text replaces the message set above, so the title line is
                    // dropped.
                    Exception ex = (Exception)arg;
                    _view.setErrorDetails(ex);
                    _view.setMessage(state.ToString() + " : " + ex.GetType().Name + " / " + ex.Message);
                }
                _view.setRetryVisible(true);
            } else {
                _view.setRetryVisible(false);
            }

            // Example: the action name "Read 3" has a space at index 4, giving "Read" and " 3", so
            // the title is the translation of ComActions_Title_Read followed by " 3". With no
            // space, or a space at index 0, the whole name is looked up.
            if (state == ActionState.Connecting || state == ActionState.Running || state == ActionState.Waiting) {
                int c = 0;
                String nameOfAction = action.getName();
                String argsOfAction = String.Empty;
                if ((c = nameOfAction.IndexOf(' ')) > 0) {
                    argsOfAction = nameOfAction.Substring(c);
                    nameOfAction = nameOfAction.Substring(0, c);
                }
                _nextTitle = (StringManager.getTranslation("ComActions_Title_" + nameOfAction) ?? nameOfAction) + argsOfAction;
                _view.setMessage(_nextTitle + "\n" + ((StringManager.getTranslation("ComActions_State_" + state.ToString()) ?? state.ToString())));
                _view.setTitle(_nextTitle);                
            }
        }



        /// <summary>
        /// A text event is shown when its sensor equals the current sensor name, or when both are
        /// null. Other events are ignored without a current sensor. A disconnect is shown when it
        /// names this sensor, or has an empty name and came from the remembered communication.
        /// </summary>
        void ucom_WijiEvent(object sender, EventArgs e) {
            string message = null;
            BaseReadedTextEvent textEvent = e as BaseReadedTextEvent;
            if (textEvent != null) {
                BaseReadedTextEvent StardustEventText = (BaseReadedTextEvent)e;
                if ((_sensor == null && StardustEventText.Sensor == null) || (_sensor != null && StardustEventText.Sensor == _sensor.SensorName)) {
                    message = StardustEventText.Text;
                    _view.AddActivityText(message);
                }
            } else {
                if (_sensor == null) {
                    return;
                }
                if (e is BaseUnsollicitedSensorDisconnectEvent) {
                    BaseUnsollicitedSensorDisconnectEvent ssdEvent = (BaseUnsollicitedSensorDisconnectEvent)e;
                    if (ssdEvent.SensorName == _sensor.SensorName 
                        || (ssdEvent.SensorName == string.Empty && ssdEvent.Origin == _com)) {
                        _view.showDisconnected();
                    }
                }
            }
           
        }

        /// <summary>
        /// Flags activity only when the event's SensorId matches the current sensor's id.
        /// </summary>
        void ucom_SensorActivity(object sender, BaseSensorActivityEvent evt) {
            if (_sensor != null) {
                if (evt.Infos != null) {
                    if (this._sensor.SensorId == evt.Infos.SensorId) {
                        _view.showActivity();
                    }
                }
            }
        }

        /// <summary>
        /// Example: "Write 2|of 5" splits at the space into step "Write" and " 2|of 5". The '|' at
        /// index 2 then gives param2 "of 5" and param " 2". The text shown is the translation of
        /// ComActions_Step_Write, or "Write" if there is none, followed by "of 5" and then " 2".
        /// </summary>
        public void ProgressChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, int progress, int progress2, string stepText) {
            if (_suspended) return;
            int i = 0;
            String param = String.Empty;
            if ((i = stepText.IndexOf(' ')) > 0) {
                param = stepText.Substring(i);
                stepText = stepText.Substring(0, i);
            }
            string param2 = String.Empty;
            if ((i = param.IndexOf('|')) > 0) {
                param2 = param.Substring(i + 1);
                param = param.Substring(0, i);
            }
            _view.setProgress(progress, progress2, ((StringManager.getTranslation("ComActions_Step_" + stepText) ?? stepText)) + param2 + param);
        }

        /// <summary>
        /// Replaces the whole message, including any title line written by StateChanged.
        /// </summary>
        public void MessageChanged(WijiCom com, ISensorLinkInfo sensor, IActionParameters action, string message) {
            if (_suspended) return;
            _view.setMessage(message);
        }
    }

}
