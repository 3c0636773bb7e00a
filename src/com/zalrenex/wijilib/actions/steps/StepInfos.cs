/*
 * Describes one step of an action for progress and timing: its action name, the share of progress
 * given to it and the share used, a timeout, optional messages and an optional YModemProtocol
 * transfer. getTime adds up the absolute timeouts of a list and divides by 1000, so a negative
 * timeout never lowers the total. After construction, only UpdateUsedPercent changes a field.
 */
using System.Collections.Generic;
using com.zalrenex.binary;

namespace com.zalrenex.wijilib.actions.steps
{
    public class StepInfos
    {
        public static int getTime(List<StepInfos> list)
        {
            // A null list gives 0. Otherwise integer division truncates: timeouts 1500 and -2000
            // give 3500 / 1000 = 3.
            if (list != null)
            {
                int timeout = 0;
                for (int i = 0; i < list.Count; i++)
                    timeout += list[i].getAboluteTimeout();
                timeout /= 1000;
                return timeout;
            }
            return 0;
        }
        private string _actionName;
        private double _givenPercents;
        private double _usedPercents;
        private int _timeout;
        private string _message;
        private string _errorMessage;
        private YModemProtocol _yModem;

        public string getActionName()
        {
            return _actionName;
        }
        public double getGivenPercents()
        {
            return _givenPercents;
        }
        public double getUsedPercents()
        {
            return _usedPercents;
        }
        public int getTimeout()
        {
            return _timeout;
        }
        /// <summary>
        /// Returns the magnitude, so the -1 stored by the YModem constructor counts as 1.
        /// </summary>
        public int getAboluteTimeout()
        {
            if (_timeout < 0)
                return -_timeout;
            return _timeout;
        }
        public string getMessage()
        {
            return _message;
        }
        public string getErrorMessage()
        {
            return _errorMessage;
        }
        public YModemProtocol getYModem()
        {
            return _yModem;
        }
        public void UpdateUsedPercent(double percent)
        {
            _usedPercents = percent;
        }
        public StepInfos(int timeout, double percent, string message, string errorMessage, string actionName, com.zalrenex.binary.YModemProtocol ymodem)
        {
            this._timeout = timeout;
            this._givenPercents = percent;
            // Only this constructor starts the used share equal to the given share. The others set
            // it to -1 until UpdateUsedPercent is called.
            this._usedPercents = percent;
            this._message = message;
            this._errorMessage = errorMessage;
            this._actionName = actionName;
            this._yModem = ymodem;
        }


        public StepInfos(int timeout, string actionName)
        {
            this._timeout = timeout;
            this._givenPercents = -1;
            this._usedPercents = -1;
            this._message = null;
            this._errorMessage = null;
            this._actionName = actionName;
            this._yModem = null;
        }

        public StepInfos(int timeout, double percent, string actionName)
        {
            this._timeout = timeout;
            this._givenPercents = percent;
            this._usedPercents = -1;
            this._message = null;
            this._errorMessage = null;
            this._actionName = actionName;
            this._yModem = null;
        }

        public StepInfos(YModemProtocol yModem, double percent, string actionName)
        {
            // A YModem step gets timeout -1 instead of a time budget, which getTime counts as 1.
            this._timeout = -1;
            this._givenPercents = percent;
            this._usedPercents = -1;
            this._message = null;
            this._errorMessage = null;
            this._actionName = actionName;
            this._yModem = yModem;
        }

        public override string ToString()
        {

            // Both timeout figures use integer division by 1000 cut toward zero, so a timeout of
            // -1 prints as 0 and 0. The literal after the name depends on whether a YModem is
            // attached.
            return _actionName + j.ax(50152) +
                (getYModem() != null ? j.ax(50162) : j.ax(50159)) + getGivenPercents().ToString()
                + j.ax(50168) + getUsedPercents().ToString()
                + j.ax(49922) + (getTimeout() / 1000).ToString() + j.ax(49925) + (getAboluteTimeout() / 1000).ToString() + j.ax(49935);
        }
    }

}
