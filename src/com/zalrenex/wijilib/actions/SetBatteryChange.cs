/*
 * Parameters for SetBatteryChangeAction: an optional date and a stop-on-error flag, both read-only
 * after construction. The parameterless constructor, used by the shared instance, leaves the date
 * null and StopOnError false. The other constructor always supplies a date.
 */
using System;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions
{
    public class SetBatteryChange : BaseActionParameters {
        public static readonly SetBatteryChange instance = new SetBatteryChange();

        override public Type getActionType() {
            return typeof(SetBatteryChangeAction);
        }

        override public IExtendedAction getNewAction() {
            return new SetBatteryChangeAction();
        }

        private DateTime? _batteryChangeDate;  // null faire change aujourd'hui
        private bool _stopOnError;

        public DateTime? BatteryChangeDate {
            get { return _batteryChangeDate; }
        }

        public bool StopOnError {
            get { return _stopOnError; }
        }

        public SetBatteryChange() {
        }

        public SetBatteryChange(DateTime dt, bool stopOnError) {
            _batteryChangeDate = dt;
            _stopOnError = stopOnError;
        }                    
    }
}
