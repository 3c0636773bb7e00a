/*
 * Carries a sensor power value for SetRFPowerAction, together with a flag that marks the value as
 * relative; both are fixed when the object is built and can only be read afterwards.
 */
using com.zalrenex.wijilib.actions.impl;
using System;
namespace com.zalrenex.wijilib.actions
{
    public class SetRFPower : BaseActionParameters
    {
        private int _sensorPower;
        public int SensorPower
        {
            get
            {
                return _sensorPower;
            }
        }
        private bool _isRelativeSensorPower;
        public bool IsRelativeSensorPower
        {
            get
            {
                return _isRelativeSensorPower;
            }
        }

        /// <summary>
        /// The one-argument form always sets the relative flag to false.
        /// </summary>
        public SetRFPower(int sensorPower)
        {
            this._sensorPower = sensorPower;
            this._isRelativeSensorPower = false;
        }

        public SetRFPower(int sensorPower, bool relative)
        {
            this._sensorPower = sensorPower;
            this._isRelativeSensorPower = relative;
        }

        public override Type getActionType()
        {
            return typeof(SetRFPowerAction);
        }

        public override IExtendedAction getNewAction()
        {
            return new SetRFPowerAction();
        }
    }
}
