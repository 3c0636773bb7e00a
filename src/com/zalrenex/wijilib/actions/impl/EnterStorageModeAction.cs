/*
 * Puts the sensor into storage by switching recording off with RecOff, then sending the storage
 * timer value through TimerAction.Timer(int), which bounds it. setParameters must run before
 * internalRun, because the timer value is read from the stored parameters.
 */
using com.zalrenex.wijilib.actions.steps;

#region Using Directives

using com.zalrenex.wijilib.Languages;

#endregion
namespace com.zalrenex.wijilib.actions.impl
{
    public class EnterStorageModeAction : TimerAction {
        #region Variables Déclarations

        //Structure de paramètres
        private BaseActionParameters _parameters;

        #endregion

        

        #region Public Methods

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (BaseActionParameters) parameters;
        }

        #endregion

        #region Protected Methods
        protected override TimerParameters getTimerParameters()
        {
            // This throws NullReferenceException if setParameters has not run, since _parameters
            // is only assigned there.
            return _parameters.TimerParameters;
        }
        #endregion

        #region Methodes Métier

        public override object internalRun()
        {
            StartStep(ST_SWITCHING_TOOFF);
            RecOff();
            StartStep(ST_INITIALIZATION);
            Timer(getTimerParameters().StorageTimer);
           
            return true;
        }
        #endregion




        #region AddSteps

        /// <summary>
        /// Registers the same two steps that internalRun starts, in the same order, each with the
        /// bto value.
        /// </summary>
        public override System.Collections.Generic.List<StepInfos> addSteps(System.Collections.Generic.List<StepInfos> steps, int bto)
        {
            steps.Add(new StepInfos(bto, ST_SWITCHING_TOOFF));
            steps.Add(new StepInfos(bto, ST_INITIALIZATION));

            return steps;
        }
        #endregion
    }
}
