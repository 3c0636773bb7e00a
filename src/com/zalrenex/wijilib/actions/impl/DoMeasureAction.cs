/*
 * Takes one measurement by sending the language's measurement command with a 5000 ms timeout, then
 * turns the reply into a result with interpretMeasure.
 */
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.objects;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace com.zalrenex.wijilib.actions.impl
{
    public class DoMeasureAction : BaseAction
    {
        private DoMeasure _parameters;

        /// <summary>
        /// The cast throws for parameters that are not a DoMeasure.
        /// </summary>
        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (DoMeasure)parameters;
        }

        public override object internalRun()
        {
            CommandResult result;
            base.StartStep("DoMeasure");
            // A language without a measurement command throws before anything is sent.
            if (string.IsNullOrEmpty(this.getCurrentLanguage().getCommand(Commands.measurement)))
                throw this.WijiCom.ExceptionFactory.getCommandException(j.ax(61145));
            result = _wijiCom.SendAndGetResult(this.getCurrentLanguage().getCommand(Commands.measurement), 5000, true, null);
            // A negative MessageNumber or an empty reply throws; any other number, positive ones
            // included, is accepted.
            if ((result.MessageNumber < 0 || string.IsNullOrEmpty(result.ReceivedMessage)))
                throw this.WijiCom.ExceptionFactory.getCommandException(j.ax(61166));
            base.StopSteps();
            return this.getCurrentLanguage().interpretMeasure(result.ReceivedMessage);
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            steps.Add(new StepInfos(bto, j.ax(61169)));
            return steps;
        }
    }
}
