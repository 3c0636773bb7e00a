/*
 * Decides whether SetDateAction should update the device date, using three second thresholds.
 * These are the largest allowed lag, the largest allowed lead, and a tolerance below which no
 * update is made. With all thresholds at zero, as in the shared instance, no test is made and an
 * update is always requested.
 */
using System;
using com.zalrenex.wijilib.actions.impl;

namespace com.zalrenex.wijilib.actions
{
    public class SetDate : BaseActionParameters {
        public static readonly SetDate instance = new SetDate();
        public static readonly SetDate instanceSmallDiff = new SetDate(360, 360, 3);

        private int _secondsDiffPositive;
        private int _secondsDiffNegative;
        private int _secondsDiffTooSmall;

        public SetDate() { }

        public SetDate(int secondsDiffPositive, int secondsDiffNegative, int secondsDiffTooSmall) {
            _secondsDiffPositive = secondsDiffPositive;
            _secondsDiffNegative = secondsDiffNegative;
            _secondsDiffTooSmall = secondsDiffTooSmall;
        }

        /// <summary>
        /// indique qu'on utilise les différences
        /// </summary>
        public bool needsToTestDate() {
            return _secondsDiffPositive != 0 || _secondsDiffNegative != 0;
        }

        /// <summary>
        /// indique qu'il est nécessaire  faire un setdate à cause de la différence entre la date du device et l'heure actuelle
        /// </summary>
        public bool needsToUpdateDate(DateTime deviceDate) {
            // Compares the local DateTime.Now with the device date. It returns true only when the
            // gap is above the tolerance and within the limit on its side. With instanceSmallDiff
            // (360, 360, 3), a 2 s gap gives false, a 10 s gap either way gives true, and a device
            // 1000 s behind gives false. A gap of exactly zero goes to the negative branch and
            // falls under the tolerance.
            if (_secondsDiffPositive != 0 || _secondsDiffNegative != 0) {
                TimeSpan ts = (DateTime.Now - deviceDate);
                double secondsDiff = ts.TotalSeconds;
                if (secondsDiff > 0) {
                    if (secondsDiff <= _secondsDiffTooSmall) {
                        return false;
                    }
                    return secondsDiff <= _secondsDiffPositive;
                }
                if (-secondsDiff <= _secondsDiffTooSmall) {
                    return false;
                }
                return -secondsDiff <= _secondsDiffNegative;
            }
            return true;
        }

        public int getSecondsDiffPositive() {
            return _secondsDiffPositive;
        }

        public int getSecondsDiffNegative() {
            return _secondsDiffNegative;
        }

        public override Type getActionType() {
            return typeof(SetDateAction);
        }

        public override IExtendedAction getNewAction() {
            return new SetDateAction();
        }        
    }
}
