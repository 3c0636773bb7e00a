using System;
using System.Collections.Generic;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.actions.steps;
using System.Runtime.CompilerServices;

namespace com.zalrenex.wijilib.actions.impl
{
    /// <summary>
    /// Permet de stoker plusieurs actions que l'on souhaite exécuter en même temps.
    /// </summary>
    public class CompositeAction : BaseAction
    {
        /// <summary>
        /// Les paramètres de la composite action.
        /// </summary>
        private CompositeActionParameters _parameters;
        /// <summary>
        /// Les différents paramètres de chacune des actions exécutées.
        /// </summary>
        private IActionParameters[] _actionsParameters;
        /// <summary>
        /// L'ensemble des actions composants la composite action.
        /// </summary>
        private BaseAction[] _actions;
        /// <summary>
        /// L'action en cours d'exécution.
        /// </summary>
        private BaseAction _currentAction;
        /// <summary>
        /// L'index de l'action en cours d'execution.
        /// </summary>
        private int _currentActionIndice = -1;

        /// <summary>
        /// Permet de passer les paramètres de l'action.
        /// </summary>
        /// <param name="parameters">Le paramètre à passer à l'action.</param>
        public override void setParameters(IActionParameters parameters)
        {
            // Clears the cached child actions so that new parameters rebuild them on the next
            // retrieveActions.
            _currentActionIndice = -1;
            _currentAction = null;
            _actionsParameters = null;
            _actions = null;
            
            base.setParameters(parameters);
            _parameters = (CompositeActionParameters)parameters;
        }

        /// <summary>
        /// Permet de configurer l'action après la connexion.
        /// </summary>
        public override void afterConnecting()
        {
            this.retrieveActions();
            if ((_actionsParameters == null) || (_actionsParameters.Length == 0))
                base.afterConnecting();
            else
            {
                // Only the first child takes part in pre-connection setup, and it may change the
                // sensor name used for the connection.
                BaseAction a = _actions[0];
                a.setParameters(_actionsParameters[0]);
                a.setSensorName(_sensorName);
                a.afterConnecting();
                _sensorName = a.getSensorName();
            }
            
        }

        /// <summary>
        /// Permet d'avertir l'action avant que l'on ne se connect, afin qu 'elle puisse effectuer ses prétraitements eventuels.
        /// </summary>
        public override void beforeConnecting()
        {
            this.retrieveActions();
            if ((_actionsParameters == null) || (_actionsParameters.Length == 0))
                base.beforeConnecting();
            else
            {
                BaseAction a = _actions[0];
                a.setParameters(_actionsParameters[0]);
                a.setSensorName(_sensorName);
                a.beforeConnecting();
                _sensorName = a.getSensorName();
            }
        }

        /// <summary>
        /// Méthode appelée quand l'action se finit avec succes.
        /// </summary>
        public override void OnRunEnd()
        {
            if (this._actionsParameters == null)
            {
                // The parameters are reloaded here without rebuilding _actions, so _actions must
                // already exist for the code below to run.
                IActionParameters[] p = this._parameters.getActionParameters();
                this._actionsParameters = p;
            }
            if ((_actionsParameters == null) || (_actionsParameters.Length == 0))
                base.OnRunEnd();
            else
            {
                // Only the last child receives the end-of-run notification.
                BaseAction a = _actions[_actions.Length - 1];
                a.setParameters(_actionsParameters[_actionsParameters.Length - 1]);
                a.setSensorName(_sensorName);
                a.OnRunEnd();
                _sensorName = a.getSensorName();
            }
        }

        /// <summary>
        /// Permet de récupérer les actions composants l'action composite.
        /// </summary>
        protected void retrieveActions()
        {
            // Builds the children once per set of parameters; later calls reuse the cached
            // instances.
            if (this._actionsParameters == null)
            {
                IActionParameters[] p = this._parameters.getActionParameters();
                this._actionsParameters = p;
                this._actions = new BaseAction[this._parameters.getActionParameters().Length];
                for (int i = 0; i < _actionsParameters.Length; i++)
                {
                    IActionParameters currentParametersForAction = _actionsParameters[i];
                    BaseAction action = _wijiCom.getAction(currentParametersForAction) as BaseAction;
                    action.setParameters(currentParametersForAction);
                    action.setSensorName(this._sensorName);
                    _actions[i] = action;
                }
            }                
            
        }

        /// <summary>
        /// Permet d'ajouter les informations sur les etapes possible.
        /// </summary>
        /// <param name="steps">La liste des étapes en cours de formation.</param>
        /// <param name="bto">Le timeout pas default lors de la communication.</param>
        /// <returns>La liste des étapes en cours de formation.</returns>
        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            CompositeActionParameters c = this._parameters;
            if (c != null)
            {
                this.retrieveActions();
                if ((_actionsParameters != null) && (_actionsParameters.Length > 0))
                {
                    Int32 nombre = _actionsParameters.Length;
                    for (int i = 0; i < nombre; i++)
                    {
                        IActionParameters currentParametersForAction = _actionsParameters[i];
                        BaseAction currentAction = _actions[i];
                        // The parameters and sensor name are set again on each call because the
                        // children are shared across setup, steps and run.
                        currentAction.setParameters(currentParametersForAction);
                        currentAction.setSensorName(this._sensorName);
                        if (currentAction != null)
                        {
                            List<StepInfos> stepsForCurrentAction = new List<StepInfos>();
                            IList<StepInfos> result = currentAction.addSteps(stepsForCurrentAction, bto);
                            foreach (StepInfos stepInfo in result)
                            {
                                // Percent-based steps are split across children. For example, with
                                // 4 children a step of 40% becomes 10%.
                                if (stepInfo.getGivenPercents() > 0)
                                {
                                    // We have %
                                    StepInfos newStepInfo = new StepInfos(stepInfo.getAboluteTimeout(), (stepInfo.getGivenPercents() / nombre), stepInfo.getMessage(), stepInfo.getErrorMessage(), stepInfo.getActionName(), stepInfo.getYModem());
                                    steps.Add(newStepInfo);
                                }
                                else
                                    steps.Add(stepInfo);
                            }
                        }
                    }
                }
            }
            return steps;
        }

        /// <summary>
        /// Permet de lancer l'action.
        /// </summary>
        public override object internalRun()
        {            
            this.retrieveActions();
            if ((_actionsParameters == null) || (_actionsParameters.Length == 0))
                return null;

            object[] toReturn = new object[_actionsParameters.Length];

            for (int cpt = 0; cpt < _actionsParameters.Length; cpt++)
            {
                IActionParameters currentParametersForAction = _actionsParameters[cpt];
                BaseAction action = _actions[cpt];
                action.setParameters(currentParametersForAction);
                action.setSensorName(this._sensorName);
                // The index and current action are set before running so that progress and
                // cancellation refer to this child.
                this._currentActionIndice = cpt;
                this._currentAction = action;
                if ((action == null))
                    continue;

                // When throwErrors is set, an exception stops the sequence and propagates.
                // Otherwise it is stored in that slot, and the loop breaks unless continueIfError
                // is set.
                if (this._parameters.getThrowErrors())
                    toReturn[cpt] = action.run(_sensorName, false, false);               
                else
                {
                    try
                    {
                        toReturn[cpt] = action.run(_sensorName, false, false);
                    }
                    catch (Exception ex)
                    {
                        toReturn[cpt] = ex;
                        if (!this._parameters.getContinueIfError())
                            break;
                    }
                }
            }

            // Any slots left unset after a break stay null.
            return toReturn;
        }

        /// <summary>
        /// Méthode permettant de demander l'annulation de l'action.
        /// </summary>
        public override void CancelAction()
        {
            // Cancellation is forwarded to the running child first.
            if (this._currentAction != null)
                this._currentAction.CancelAction();
            base.CancelAction();
        }

        /// <summary>
        /// Permet de récupérer le pourcentage d'avancement en cours.
        /// </summary>
        /// <returns>Le pourcentage d'avancement en cours.</returns>
        public override double getProgress()
        {
            if ((this._currentAction != null) && (_actionsParameters != null) && (_actionsParameters.Length > 0))
                return (int)(((_currentAction.getProgress() / _actionsParameters.Length) * 0.7) + (30) + ((70 / _actionsParameters.Length) * _currentActionIndice));
            else
                return (base.getProgress()*0.3);
        }

        /// <summary>
        /// Permet de récupérer le nom de l'étape en cours.
        /// </summary>
        public override string getStepName()
        {
            if (this._currentAction != null)
                return this._currentAction.getStepName();
            else
                return base.getStepName();
        }

        /// <summary>
        /// Permet de récupérer le pourcentage d'avancement en cours.
        /// </summary>
        /// <returns>Le pourcentage d'avancement en cours.</returns>
        public override double getStepProgress()
        {
            if (this._currentAction != null)
                return this._currentAction.getStepProgress();
            else
                return base.getStepProgress();
        }
    }
}
