/*
 * Keeps a connection busy for a set number of seconds. internalRun sends the configured character
 * about once per second until the stop time passes, and returns either the number of sends or, on
 * a failed send, a time difference.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
    public class WaitAction : BaseAction
    {
        #region Fields

        private Wait _parameters;

        #endregion

        #region Methods

        #region Methods : BaseAction

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (Wait)parameters;
        }

        public override object internalRun()
        {
            int count = 0;
            StartStep("Wait till end...");
            // Example: Seconds = 5 gives a stop time 5000 ms past the current tick count.
            int stopTime = Environment.TickCount + (_parameters.Seconds * 1000);
            while (ETCU.GE(stopTime, Environment.TickCount))
            {
                long _comTime = Environment.TickCount;

                if (_wijiCom.Send(_parameters.CharToSend, true, new string[0]) < 0)
                    return Environment.TickCount - stopTime;

                // Sleeps for the rest of the second after the send. For example, a 300 ms send
                // leaves 700 ms; a 1200 ms send gives -200, which is replaced by 50 ms.
                _comTime = 1000 - (Environment.TickCount - _comTime);

                if (_comTime < 0) _comTime = 50;
                _wijiCom.Sleep((int)_comTime);
                count++;
            }

            StopSteps();

            return count;
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            // The step's budget equals the configured wait, converted to milliseconds.
            steps.Add(new StepInfos(_parameters.Seconds * 1000, "Waiting"));
            return steps;
        }

        #endregion

        #endregion
    }
}
