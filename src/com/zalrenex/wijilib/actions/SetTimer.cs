/*
 * Holds one integer timer value, set in the constructor and readable only through Timer, for the
 * SetTimerAction that getNewAction creates afresh on each call.
 */
using com.zalrenex.wijilib.actions.impl;
using System;
namespace com.zalrenex.wijilib.actions
{
    public class SetTimer : BaseActionParameters
    {
        private int _timer;

        public SetTimer(int timer) : base()
        {
            this._timer = timer;
        }

        public override Type getActionType()
        {
            return typeof(SetTimerAction);
        }

        public override IExtendedAction getNewAction()
        {
            return new SetTimerAction();
        }

        public int Timer
        {
            get
            {
                return _timer;
            }
        }
    }
}
