
/*
 * Arms a sensor to start recording. After initialising the sensor and reading its state, it may
 * switch recording off, and it updates date, timer and measure interval when Update is set. It
 * then deletes stored data, programs the start with RecOn and removes leftover files from the
 * directory read before any change. configureIfNeeded relies on TimerAction.Timer for the timer
 * and falls back on the sensor state read in internalRun.
 */
#region Using Directives

using System;
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.wijilib.Languages;

#endregion

namespace com.zalrenex.wijilib.actions.impl
{
    public class StartRecordingAction : BaseDataAction {
        #region Variables Déclarations

        //Structure de paramètres
        protected StartRecording _parameters;

        #endregion

        #region Constructors

        /// <summary>
        /// Calls the virtual setParameters so that both this class and the base class receive the
        /// parameters at construction.
        /// </summary>
        public StartRecordingAction(StartRecording parameters)
        {
            setParameters(parameters);
        }

        #endregion

        

        #region Public Methods

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (StartRecording) parameters;
        }

        #endregion

        #region Protected Methods
        protected override TimerParameters getTimerParameters()
        {
            return _parameters.TimerParameters;
        }

       #endregion

        #region Methodes Métier

        public override object internalRun()
        {
            initSensor(); // Initialisation du wiji
            StartStep(ST_SETTINGUP_RECORDING);
            // Si le capteur n'a pas été configuré en position Normal, mais Locked ou LdNow et que l'on souhaite changer la config du capteur
            // ou si le temps de démarrage est supérior à 2 secondes, alors on arrive en Normal, puis on va en LdNow/Locked
            DeviceState Ds = GetSensorState(false, false, false, false, false, true, true);
            // The directory comes from the first state read, so the cleanup at the end targets the
            // files listed before recording was reprogrammed.
            DirStruct TempFileDir = Ds.getDir();
            // For example, After 3 switches recording off even when Update is false, while After 2
            // with Update false skips this step.
            if (_parameters.Update || _parameters.After > 2)
            {

                StartStep(ST_SWITCHTOOFF);
                RecOff();
            }

            configureIfNeeded(Ds.InnerState as BaseSensorState);
            StartStep(ST_DELDATA);
            DelData();

            //Programmation du départ :
            StartStep(ST_PROGRAMMING);

            RecOn(_parameters.After);

            // Supression des fichiers résiduels
            StartStep(ST_EXITING);
            DelDatas(String.Empty, TempFileDir, null);
            StopSteps();
            return true;
        }
#endregion

        #region Private Methods

        /// <summary>
        /// Does nothing unless Update is set. The interval starts as Cycle and is raised to the
        /// timer when it is at least 5 but smaller. With Cycle 10 and timer 30 the interval sent is
        /// 30, and a Cycle below 5, such as 3, sends no interval at all.
        /// </summary>
        public void configureIfNeeded(BaseSensorState state)
        {

            if (!_parameters.Update )
            {
                return;
            }

            int interval = _parameters.Cycle;
            int timer = getTimerParameters().NormalTimer;

            //si la date est pertinente, on la met a jour
            if (_parameters.Date.Year > 1970)
            {
                StartStep(ST_SETTINGUP_DATE);
                SetDate(_parameters.GetDateNow());
            }


            // Timer(false) returns false only when NormalTimer is 1 or less, and in that case the
            // sensor's current timer is used instead. A failed send throws rather than returning
            // false.
            if (!this.Timer(false))
            {
                StartStep(ST_GETTINGSTATUS);
                // A CurrentTimer of zero or less is not used; the state is read again with a
                // different set of flags.
                if (state.CurrentTimer <= 0)
                {
                    // state n'est pas correcte : on recharge dans le bon mode...
                    state = (BaseSensorState)GetSensorState(false, true, false, false, false, false, false).InnerState;

                }
                timer = state.CurrentTimer;
            }
            _wijiCom.Sleep(100);
            if (interval >= 5 && interval < timer)
            {
                interval = timer;
            }

            if (interval >= 5)
            {
                StartStep(ST_SETTINGUP_INTERVAL);
                SetMeasureInterval(interval);
            }

        }




        /// <summary>
        /// Returns true only when Cycle is above 1, Update is set and the sensor's current interval
        /// differs from Cycle.
        /// </summary>
        protected bool needToChangeCycle(BaseSensorState state)
        {
            if (_parameters.Cycle <= 1)
                return false;

            if (!_parameters.Update)
                return false;

            if (state.CurrentMeasureInterval == _parameters.Cycle)
                return false;

            return true;
        }

        /// <summary>
        /// Returns true only when NormalTimer is at least 2, Update is set and the sensor's current
        /// timer differs from it.
        /// </summary>
        protected bool needTochangeTimer(BaseSensorState state)
        {
            if (getTimerParameters().NormalTimer < 2)
                return false;

            if (!_parameters.Update)
                return false;

            if (state.CurrentTimer == getTimerParameters().NormalTimer)
                return false;

            return true;
        }
        #endregion




        #region AddSteps

        /// <summary>
        /// ST_ENTERING and ST_SETTINGUP_RECORDING are registered with twice the bto value, and the
        /// other steps with bto.
        /// </summary>
        public override System.Collections.Generic.List<StepInfos> addSteps(System.Collections.Generic.List<StepInfos> steps, int bto)
        {
            steps.Add(new StepInfos(bto * 2, ST_ENTERING));
            steps.Add(new StepInfos(bto, ST_GETTINGDIRS));
            steps.Add(new StepInfos(bto, ST_GETTINGID));
            steps.Add(new StepInfos(bto, ST_GETTINGSTATUS));
            steps.Add(new StepInfos(bto, ST_SWITCHTOSTORAGE));
            steps.Add(new StepInfos(bto, ST_GETTINGTIME));
            steps.Add(new StepInfos(bto, ST_GETTINGDATAINFO));
            steps.Add(new StepInfos(bto, ST_DELETINGDATA));
            steps.Add(new StepInfos(bto * 2, ST_SETTINGUP_RECORDING));

            return steps;
        }
        #endregion


    }
}
