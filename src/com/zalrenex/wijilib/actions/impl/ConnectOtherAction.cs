/*
 * Runs another action against a different sensor, with both named by the ConnectOther parameters.
 * addSteps and internalRun each look the target action up through _wijiCom by name. Progress steps
 * come from the target action, after its sensor name has been switched to the target sensor.
 * Execution is delegated to runExtendedAction on that sensor.
 */
using System.Collections.Generic;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
    public class ConnectOtherAction : BaseAction
    {
        #region Fields

        private ConnectOther _parameters;

        #endregion

        #region Methods

        #region Methods : BaseAction

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (ConnectOther)parameters;
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int normalTime)
        {
            // The lookup is repeated in internalRun, so planning and running may each use a
            // different action instance.
            IExtendedAction action = _wijiCom.getAction(_parameters.getActionToDo());

            // Targets that are not a BaseAction contribute no steps, and the list is returned as
            // received.
            if (action is BaseAction ba)
            {
                // The target sensor name is set first so the delegated addSteps plans for that
                // sensor.
                ba.setSensorName(_parameters.getSensorToConnect());
                return ba.addSteps(steps, normalTime);
            }

            return steps;
        }

        public override object run(string sensor, bool connect, bool sleep)
        {
            return base.run(sensor, connect, sleep);
        }

        public override object internalRun()
        {
            IExtendedAction action = _wijiCom.getAction(_parameters.getActionToDo());
            // The true argument is passed straight through to runExtendedAction.
            return _wijiCom.runExtendedAction(_parameters.getSensorToConnect(), action, true);
        }
                
        public override string Test()
        {
            return base.Test();
        }

        #endregion

        #endregion
    }
}
