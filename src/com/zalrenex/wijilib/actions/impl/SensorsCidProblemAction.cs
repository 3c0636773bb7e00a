/*
 * Moves level sensors and data loggers from a problematic client/application ID pair back to the
 * normal one through the access point. internalRun first sets the access point to the problematic
 * IDs and reboots it if they changed. It then polls the link list for a time window, connecting to
 * each sensor seen after the reboot to write the normal IDs and save. Finally it disconnects,
 * re-reads the access point state, restores the normal IDs there and reboots again if needed. It
 * returns the number of sensors reconfigured, or false when _sensorName is not an access point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.wijilib.actions;
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.objects;
using System.Runtime.CompilerServices;

namespace com.zalrenex.wijilib.actions.impl
{
    public class SensorsCidProblemAction : SendFileAction
    {
        protected SensorsCidProblem _params;
        
        /// <summary>
        /// The typed parameters stay in _params and the base is given null; the cast throws for any
        /// other type.
        /// </summary>
        public override void setParameters(IActionParameters parameters)
        {
            _params = (SensorsCidProblem)parameters;
            base.setParameters(null);
        }

        public override object internalRun()
        {
            if (!DeviceInformations.isAccessPoint(_sensorName))
                return false;

            List<string> errorsNumbers = new List<string>();
            if (this.getCurrentLanguage().getError(ErrorsMessages.Arguments) != null)
                errorsNumbers.Add(this.getCurrentLanguage().getError(ErrorsMessages.Arguments));
            if (this.getCurrentLanguage().getError(ErrorsMessages.ExecutionError) != null)
                errorsNumbers.Add(this.getCurrentLanguage().getError(ErrorsMessages.ExecutionError));
            if (this.getCurrentLanguage().getError(ErrorsMessages.IncorrectCommand) != null)
                errorsNumbers.Add(this.getCurrentLanguage().getError(ErrorsMessages.IncorrectCommand));

            // Les numéros d'erreurs qui peuvent être retournées par le logger.
            String[] errorsMessagesNumbers = errorsNumbers.ToArray();

            // cpt gets 1 for a client ID change plus 2 for an application ID change; it only
            // decides whether a reboot is sent.
            int cpt = 0;

            Int32 endTime = 0;
            Int32 start = 0;
            // This is the length of the polling window in milliseconds, counted from just before
            // the first 500 ms wait.
            Int32 time = 90000;

            int nb = 0;

            base.StartStep(j.ax(61434));

            AccessPointState aps = (this._wijiCom.GetCurrentAccessPointState() as AccessPointState);

            // On envoie les informations, et on vérifie à chaque fois que l'on n'a pas d'erreur.
            if (aps.NetClientID != this._params.getProblematicCid())
            {
                cpt++;
                if (this._wijiCom.SendAndGetResult(j.ax(61185) + this._params.getProblematicCid(), this._wijiCom.ComTimeout, true, errorsMessagesNumbers).MessageNumber != 0)
                    throw this._wijiCom.ExceptionFactory.getCommandException(j.ax(61193));
            }

            base.StartStep(j.ax(61208));
            if (aps.NetApplicationID != this._params.getProblematicAid())
            {
                cpt += 2;
                if (this._wijiCom.SendAndGetResult(j.ax(61224) + this._params.getProblematicAid(), this._wijiCom.ComTimeout, true, errorsMessagesNumbers).MessageNumber != 0)
                    throw this._wijiCom.ExceptionFactory.getCommandException(j.ax(61232));
            }

            base.StartStep(j.ax(61252));
            // S'il y a eu des modifications, on reboot le AP
            if (cpt > 0)
            {
                if (this._wijiCom.SendAndGetResult(this.getCurrentLanguage().getCommand(Commands.reboot), 2000, true, errorsMessagesNumbers).MessageNumber != 0)
                    throw this._wijiCom.ExceptionFactory.getCommandException(j.ax(61266));
                // start stays 0 when no reboot was sent, and then the loop accepts every link
                // rather than only those seen after the reboot.
                start = Environment.TickCount;
            }

            endTime = Environment.TickCount + time;
            int sleepTime;
            // Maps a sensor name to its failed attempts, where 0 or 1 allows another try, or to -1
            // once the sensor has been reconfigured; a name that reaches 2 is no longer tried.
            Dictionary<String, Int32> sensorsLinks = new Dictionary<string, int>();

            // On attend une certaine durée avant de commencer les connexions aux links reçus.
            base.StartStep(j.ax(61275));
            this._wijiCom.Sleep(500);

            // i counts passes: the loop runs at least five passes, then keeps going while
            // ETCU.GT(endTime, Environment.TickCount) holds.
            int i = 0;
            // On boucle pendant un temps donné pour paramétrer les capteurs recontactés et capturés par le AP.
            while ((i < 5) || ETCU.GT(endTime, Environment.TickCount))
            {
                i++;
                foreach (ISensorLinkInfo a in this._wijiCom.GetSensorLinkInfos())
                {
                    SensorLinkInfo sli = (a as SensorLinkInfo);
                    if (sli != null)
                    {
                        // When a reboot was sent, only links for which ETCU.GT(sli.LastSeenInt,
                        // start) holds are handled.
                        if ((start == 0) || ETCU.GT(sli.LastSeenInt, start))
                        {
                            // sleepTime starts at -1, so only names recognised as level sensors or
                            // data loggers ever get an attempt, and a new name starts at 0.
                            sleepTime = -1;
                            if (DeviceInformations.isLevelSensor(sli.SensorName) || DeviceInformations.isDataLogger(sli.SensorName))
                                if (!sensorsLinks.TryGetValue(sli.SensorName, out sleepTime))
                                    sensorsLinks[sli.SensorName] = sleepTime = 0;
                            // Si le lien n'est pas en liste noire et que le lien est bien présent dans le header.
                            if ((sleepTime >= 0) && (sleepTime < 2))
                            {
                                // Any exception from connecting or sending is swallowed, and the
                                // sensor's attempt count is then not increased for that try.
                                try
                                {
                                    if (this._wijiCom.connectToSensor(sli.SensorName, this._wijiCom.WaitSensorTime))
                                    {
                                        DeviceState state = this.GetSensorState(sli.SensorName, true, true, false, false, true, false, false);
                                        if (state.Language != null)
                                        {
                                            // The device type from the state read off the device
                                            // must also be a level sensor or data logger, or
                                            // nothing is written.
                                            if (DeviceInformations.isLevelSensor(state.DeviceType) || DeviceInformations.isDataLogger(state.DeviceType))
                                            {
                                                if (_wijiCom.SendAndGetResult(j.ax(61295) + this._params.getNormalCid(), this._wijiCom.ComTimeout, true, errorsMessagesNumbers).MessageNumber == 0)
                                                {
                                                    if (_wijiCom.SendAndGetResult(j.ax(61310) + this._params.getNormalAid(), this._wijiCom.ComTimeout, true, errorsMessagesNumbers).MessageNumber == 0)
                                                    {
                                                        // The 1000 ms command and the save accept any
                                                        // MessageNumber up to 0, unlike the ID commands,
                                                        // which need exactly 0; && sends the save only after
                                                        // the first command succeeds.
                                                        if ((_wijiCom.SendAndGetResult(j.ax(61065), 1000, true, errorsMessagesNumbers).MessageNumber <= 0) && (_wijiCom.SendAndGetResult(state.Language.getCommand(Commands.save), this._wijiCom.ComTimeout, true, errorsMessagesNumbers).MessageNumber <= 0))
                                                        {
                                                            // Marking -1 counts the sensor once in nb and stops
                                                            // later passes from reconnecting to it.
                                                            sensorsLinks[sli.SensorName] = sleepTime = -1;
                                                            nb++;
                                                        }
                                                    }
                                                }
                                            }                                               
                                        }
                                    }
                                    // SleepSensor runs after each attempt, whether or not the
                                    // connection worked, unless an exception skipped it.
                                    _wijiCom.SleepSensor();
                                    if (sensorsLinks[sli.SensorName] >= 0)
                                    {
                                        sensorsLinks[sli.SensorName]++;
                                        // Capping i at 4 after a failed attempt forces one more
                                        // pass even past endTime: the pass ends with i = 4, the
                                        // test 4 < 5 holds, and i becomes 5 at the start of the
                                        // next pass.
                                        if (i > 4)
                                            i = 4;
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
                _wijiCom.Sleep(500);
            }

            // On se déconnecte du AP.
            this._wijiCom.DisconnectAccessPoint(true);


            // The access point state is read afresh after the disconnect; a missing BaseRFState
            // makes both normal IDs be sent and the access point rebooted.
            DeviceState stateAP = this.GetSensorState(this._wijiCom.GetCurrentAccessPointState().SerialNumber, true, true, false, false, true, false, false);
            cpt = 0;
            BaseRFState rfState = stateAP.InnerState as BaseRFState;
            
            base.StartStep(j.ax(61434));
            if ((rfState == null) || (rfState.NetClientID != this._params.getNormalCid()))
            {
                cpt = 1;
                if (this._wijiCom.SendAndGetResult(j.ax(61185) + this._params.getNormalCid(), this._wijiCom.ComTimeout, true, errorsMessagesNumbers).MessageNumber != 0)
                    throw this._wijiCom.ExceptionFactory.getCommandException(j.ax(61193));
            }
                
            base.StartStep(j.ax(61208));
            if ((rfState == null) || (rfState.NetApplicationID != this._params.getNormalAid()))
            {
                cpt += 2;
                if (this._wijiCom.SendAndGetResult(j.ax(61224) + this._params.getNormalAid(), this._wijiCom.ComTimeout, true, errorsMessagesNumbers).MessageNumber != 0)
                    throw this._wijiCom.ExceptionFactory.getCommandException(j.ax(61232));
            }
         
            base.StartStep(j.ax(61252));
            // S'il y a eu des modifications, on reboot le AP
            if ((cpt > 0) && (this._wijiCom.SendAndGetResult(this.getCurrentLanguage().getCommand(Commands.reboot), 2000, true, errorsMessagesNumbers).MessageNumber != 0))
                throw this._wijiCom.ExceptionFactory.getCommandException(j.ax(61266));

            // nb counts only sensors that completed all four commands; the access point restore
            // above can still throw after those sensors were changed.
            return nb;
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            // There are four steps for the first phase and three for the restore phase, in the
            // order of the StartStep calls; the reboot steps get 2000 * (Retries + 1) ms, for
            // example 6000 ms when Retries = 2.
            steps.Add(new StepInfos(bto, j.ax(61082)));
            steps.Add(new StepInfos(bto, j.ax(61089)));
            steps.Add(new StepInfos(2000 * (this._wijiCom.Retries + 1), j.ax(61105)));
            steps.Add(new StepInfos(120000, j.ax(61119)));

            steps.Add(new StepInfos(bto, j.ax(61082)));
            steps.Add(new StepInfos(bto, j.ax(61089)));
            steps.Add(new StepInfos(2000 * (this._wijiCom.Retries + 1), j.ax(61105)));

            return steps;
        }
    }
}
