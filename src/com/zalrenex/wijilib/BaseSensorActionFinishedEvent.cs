/*
 * Carries the outcome of a finished sensor action to event handlers: the sensor name, the action,
 * its arguments, and either a result or an error, never both at once.
 */
using System;

namespace com.zalrenex.wijilib {
    public class BaseSensorActionFinishedEvent : BaseWijiComActivity {

        protected string _sensorName;
        protected TempAction _action;
        protected object[] _args;
        protected Exception _error;
        protected object _result;

        /// <summary>
        /// A result that is itself an Exception is moved into Error and Result is left null, so
        /// handlers can test Error alone; a null result leaves both null.
        /// </summary>
        public BaseSensorActionFinishedEvent(string sensor, TempAction action, object[] actionParams, object result, WijiCom origin) : base(origin) {
            this._sensorName = sensor;
            this._action = action;
            this._args = actionParams;
            if(result is Exception) {
                this._result = null;
                this._error = (Exception)result;
            } else {
                this._result = result;
                this._error = null;
            }
        }

        /// <summary>
        /// Chosen by overload resolution when the argument's static type is Exception; Result is
        /// always null here, and a null ex leaves both properties null.
        /// </summary>
        public BaseSensorActionFinishedEvent(string sensor, TempAction action, object[] actionParams, Exception ex, WijiCom origin) : base(origin) {
            this._sensorName = sensor;
            this._action = action;
            this._args = actionParams;
            this._result = null;
            this._error = ex;
        }

        public string SensorName { get { return this._sensorName; } }

        public TempAction Action { get { return this._action; } }

        public object[] ActionParams { get { return this._args; } }

        public object Result { get { return this._result; } }

        public Exception Error { get { return this._error; } }
    }
}
