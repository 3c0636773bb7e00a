
/*
 * Sets the sensor timer directly from a SetTimer parameter. On success it also stores the new
 * value in the connection's sensor info for _sensorName.
 */
#region Using Directives

using System;
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.wijilib.Languages;
#endregion
namespace com.zalrenex.wijilib.actions.impl
{
    [Obsolete]
    public class SetTimerAction : TimerAction{
        #region Variables Déclarations

        /// <summary>
        /// Structure de paramètres
        /// </summary>
        private SetTimer _parameters;

        #endregion

        #region Public Methods

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (SetTimer) parameters;
        }

        #endregion


        #region Methodes Métier

        public override object internalRun()
        {
            StartStep(ST_SETTIMER);
            // Unlike TimerAction.Timer(int), this sends the value as given: it is not raised to
            // FastTimer and not bounded to 2..60.
            string cmd = getCurrentLanguage().getCommand(Commands.Timer, _parameters.Timer);
            // A MessageNumber of 0 counts as success. Any other number returns false and leaves
            // the stored sensor timer unchanged.
            if (_wijiCom.SendAndGetResult(cmd, _wijiCom.ComTimeout, true, getCurrentLanguage().getStandardErrors()).MessageNumber == 0)
            {
                _wijiCom.setSensorInfoTimer(_sensorName, _parameters.Timer);
                return true;
            }
            return false;

        }

        #region AddSteps

        public override System.Collections.Generic.List<StepInfos> addSteps(System.Collections.Generic.List<StepInfos> steps, int bto)
        {
            steps.Add(new StepInfos(bto, ST_SETTIMER));
            return steps;
        }
        #endregion



        #endregion
    }
}
