/*
 * Parameters for entering storage mode, which can carry a TimerParameters in the inherited
 * _timerParameters field; getNewAction returns a new EnterStorageModeAction on every call.
 */
using com.zalrenex.wijilib.actions.impl;
using System;
namespace com.zalrenex.wijilib.actions
{
    public class EnterStorageMode : BaseActionParameters
    {
        /// <summary>
        /// Shared instance built without a timer, so _timerParameters keeps whatever the base
        /// constructor leaves there.
        /// </summary>
        public static EnterStorageMode instance = new EnterStorageMode();

        public EnterStorageMode(TimerParameters timer) : base()
        {
            _timerParameters = timer;
        }

        public EnterStorageMode() : base()
        {
        }

        public override Type getActionType()
        {
            return typeof(EnterStorageModeAction);
        }

        public override IExtendedAction getNewAction()
        {
            return new EnterStorageModeAction();
        }
    }
}
