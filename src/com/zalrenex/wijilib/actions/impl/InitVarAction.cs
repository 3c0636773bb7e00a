using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
    /// <summary>
    /// Sets the variable of each crontab of the configuration (CRON&lt;n&gt; 1 for the active ones,
    /// 0 for the inactive ones) and checks that the device has enough hardware crons for the
    /// highest index.
    /// </summary>
    public class InitVarAction : BaseAction
    {
        private const string ST_VARS = "Initializing variables";
        private const string ST_CRONS = "Checking crons";

        private InitVar _parameters;

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (InitVar)parameters;
        }

        public override object internalRun()
        {
            StartStep(ST_VARS);
            foreach (int i in _parameters.getActiveCrons())
                setVar(i, 1);
            foreach (int i in _parameters.getInactiveCrons())
                setVar(i, 0);

            int required = _parameters.getActiveCrons().Concat(_parameters.getInactiveCrons()).DefaultIfEmpty(-1).Max() + 1;
            if (required > 0)
            {
                StartStep(ST_CRONS);
                CommandResult cr = _wijiCom.SendAndGetResult("crontab -n", _wijiCom.ComTimeout, true, 0, getCurrentLanguage().getStandardErrors());
                int? count = cr.MessageNumber == 0 ? lastInt(cr.ReceivedMessage) : null;
                if (count == null || count.Value < required)
                    throw _wijiCom.ExceptionFactory.getCommandException("Not enough hardware crons: " + required + " needed");
            }
            StopSteps();
            return true;
        }

        private void setVar(int cron, int value)
        {
            string command = "env set CRON" + cron + " " + value;
            if (_wijiCom.Send(command, true, getCurrentLanguage().getStandardErrors()) != 0)
                throw _wijiCom.ExceptionFactory.getCommandException(command);
        }

        /// <summary>
        /// The last number of the reply (the prompt follows it).
        /// </summary>
        private static int? lastInt(string text)
        {
            if (text == null)
                return null;
            int end = text.Length;
            while (end > 0 && !char.IsDigit(text[end - 1]))
                end--;
            int begin = end;
            while (begin > 0 && char.IsDigit(text[begin - 1]))
                begin--;
            if (begin == end)
                return null;
            return int.Parse(text.Substring(begin, end - begin));
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            int count = _parameters == null ? 1 : _parameters.getActiveCrons().Length + _parameters.getInactiveCrons().Length;
            steps.Add(new StepInfos(bto * Math.Max(1, count), ST_VARS));
            steps.Add(new StepInfos(bto, ST_CRONS));
            return steps;
        }
    }
}
