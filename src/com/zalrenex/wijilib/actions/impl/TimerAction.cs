
/*
 * Base class for actions that set the sensor's timer. Subclasses supply a TimerParameters through
 * getTimerParameters, which otherwise returns the default instance. Timer(bool) picks the fast or
 * normal value, and Timer(int) bounds it and sends the command.
 */
#region Using Directives

using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.wijilib.Languages;

#endregion
namespace com.zalrenex.wijilib.actions.impl
{
    public abstract class TimerAction : BaseAction{
        #region Variables Déclarations

       #endregion

        #region Protected Methods

        protected virtual TimerParameters getTimerParameters()
        {
            return TimerParameters.defaultInstance;
        }

        #endregion

        #region Methodes Métier

        #region Timer

        /// <summary>
        /// Returns false without sending when the chosen value is 1 or less. Otherwise Timer(int)
        /// either returns true or throws.
        /// </summary>
        internal bool Timer(bool fast)
        {
            int inter = getTimerParameters().NormalTimer;

            if (fast)
            {
                inter = getTimerParameters().FastTimer;
            }

            if (inter > 1)
            {
                return Timer(inter);
            }
            return false;
        }
        internal bool Timer(int timerValue)
        {
            
            // The value is first raised to FastTimer, then refused if still below 1, then bounded
            // to 2..60. With FastTimer 3, a value of 1 becomes 3; with FastTimer 0, a value of 0
            // returns false; 90 becomes 60.
            int min = getTimerParameters().FastTimer;
            if (timerValue < min)
            {
                timerValue = getTimerParameters().FastTimer;
            }
            if (timerValue < 1)
            {
                return false;
            }
            if (timerValue < 2)
            {
                timerValue = 2;
            }
            if (timerValue > 60)
            {
                timerValue = 60;
            }
            string cmd = getCurrentLanguage().getCommand(Commands.Timer, timerValue);
            // Any nonzero Send result becomes a command exception, so callers never get a false
            // return for a rejected command.
            if (_wijiCom.Send(cmd, true, getCurrentLanguage().getStandardErrors()) != 0)
            {
                throw _wijiCom.ExceptionFactory.getCommandException(cmd);
            }
            
            return true;
        }
        #endregion
        
        #endregion
    }
}
