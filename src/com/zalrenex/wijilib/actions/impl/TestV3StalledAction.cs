/*
 * Runs the V3 stalled-status check on a sensor by delegating to ResolveV3Stalled and returning its
 * result. addSteps plans three steps, each given bto, for loading the status, resolving it and
 * retrieving the stalled log.
 */
using System.Collections.Generic;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.objects;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
    public class TestV3StalledAction : BaseAction
    {
        #region Fields

        private TestV3Stalled _parameters;

        #endregion

        #region Methods

        #region Methods : BaseAction

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            // The typed parameters are stored after the base receives them.
            _parameters = (TestV3Stalled)parameters;
        }

        public override object internalRun()
        {

            return ResolveV3Stalled();
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            // Each of the three steps gets the same time budget, bto.
            steps.Add(new StepInfos(bto, "Loading current V3 stalled status"));
            steps.Add(new StepInfos(bto, "Resolving V3 stalled status"));
            steps.Add(new StepInfos(bto, "Retrieving stalled log"));
            return steps;
        }

        #endregion

        #endregion
    }
}
