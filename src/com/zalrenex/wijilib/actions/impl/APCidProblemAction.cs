/*
 * Brings an access point's radio settings to fixed target values and reports which ones it had to
 * change. internalRun reads the current AccessPointState once, then walks six checks in a fixed
 * order: client ID, application ID, HID, RF power, address allocation and lease. It sends a
 * command only for a value that differs, adding that check's bit to cpt. A reply other than 0
 * throws and ends the run before the reboot and disconnect. When cpt is non-zero the access point
 * is rebooted, then disconnected in every case that gets that far.
 */
using System;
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
    public class APCidProblemAction : SendFileAction
    {
        protected APCidProblem _params;

        /// <summary>
        /// The cast throws if parameters is not an APCidProblem; the typed object is kept only in
        /// _params and the base receives null.
        /// </summary>
        public override void setParameters(IActionParameters parameters)
        {
            _params = (APCidProblem)parameters;
            base.setParameters(null);
        }

        /// <summary>
        /// Returns false when _sensorName is not an access point, otherwise the int bit mask held
        /// in cpt.
        /// </summary>
        public override object internalRun()
        {
            if (!DeviceInformations.isAccessPoint(_sensorName))
                return false;

            // Only the error replies the current language defines are collected; the resulting
            // array is passed to every SendAndGetResult call below.
            List<string> errorsNumbers = new List<string>();
            if (this.getCurrentLanguage().getError(ErrorsMessages.Arguments) != null)
                errorsNumbers.Add(this.getCurrentLanguage().getError(ErrorsMessages.Arguments));
            if (this.getCurrentLanguage().getError(ErrorsMessages.ExecutionError) != null)
                errorsNumbers.Add(this.getCurrentLanguage().getError(ErrorsMessages.ExecutionError));
            if (this.getCurrentLanguage().getError(ErrorsMessages.IncorrectCommand) != null)
                errorsNumbers.Add(this.getCurrentLanguage().getError(ErrorsMessages.IncorrectCommand));

            // Les numéros d'erreurs qui peuvent être retournées par le logger.
            String[] errorsMessagesNumbers = errorsNumbers.ToArray();

            // Each changed setting adds its own power of two (1, 2, 4, 8, 16, 32), so the result
            // tells which ones were sent: a wrong client ID and a wrong lease give 1 + 32 = 33.
            int cpt = 0;
            base.StartStep(j.ax(59616));

            // The state is read once, and every comparison below uses this snapshot rather than
            // values re-read after each command.
            AccessPointState aps = (this._wijiCom.GetCurrentAccessPointState() as AccessPointState);

            // On envoie les informations, et on vérifie à chaque fois que l'on n'a pas d'erreur.
            if (aps.NetClientID != this._params.getNormalCid())
            {
                cpt++;
                if (this._wijiCom.SendAndGetResult(j.ax(59631) + this._params.getNormalCid(), this._wijiCom.ComTimeout, true, errorsMessagesNumbers).MessageNumber != 0)
                    throw this._wijiCom.ExceptionFactory.getCommandException(j.ax(59639));
            }

            base.StartStep(j.ax(59398));
            if (aps.NetApplicationID != this._params.getNormalAid())
            {
                cpt += 2;
                if (this._wijiCom.SendAndGetResult(j.ax(59414) + this._params.getNormalAid(), this._wijiCom.ComTimeout, true, errorsMessagesNumbers).MessageNumber != 0)
                    throw this._wijiCom.ExceptionFactory.getCommandException(j.ax(59422));
            }
            
            base.StartStep(j.ax(59442));
            // HID is derived from the device index and lies in 1..254 for a non-negative index:
            // 300 % 254 + 1 = 47, and 254 % 254 + 1 = 1.
            int hid = aps.DeviceIndice % 254 + 1;
            if (aps.NetHID != hid)
            {
                cpt += 4;
                if (this._wijiCom.SendAndGetResult(j.ax(59444) + hid, this._wijiCom.ComTimeout, true, errorsMessagesNumbers).MessageNumber != 0)
                    throw this._wijiCom.ExceptionFactory.getCommandException(j.ax(59452));
            }
            
            base.StartStep(j.ax(59466));
            // Si la puissance RF est différente de 0.
            if (aps.NetRFPower != 0)
            {
                cpt += 8;
                if (this._wijiCom.SendAndGetResult(j.ax(59474) + 0, this._wijiCom.ComTimeout, true, errorsMessagesNumbers).MessageNumber != 0)
                    throw this._wijiCom.ExceptionFactory.getCommandException(j.ax(59480));
            }
            
            base.StartStep(j.ax(59492));
            // Si l'attribution d'adresse n'est pas en manuelle.
            if (aps.NetAddressAllocationType != AddressAllocationType.Manual)
            {
                cpt += 16;
                // Whenever the type is not Manual, the fixed value 2 is sent as the allocation
                // setting.
                if (this._wijiCom.SendAndGetResult(j.ax(59500) + 2, this._wijiCom.ComTimeout, true, errorsMessagesNumbers).MessageNumber != 0)
                    throw this._wijiCom.ExceptionFactory.getCommandException(j.ax(59514));
            }

            base.StartStep(j.ax(61318));
            // Si le temps de lease n'est pas bon.
            if (aps.NetLease != 30)
            {
                cpt += 32;
                if (this._wijiCom.SendAndGetResult(j.ax(61326) + 30, this._wijiCom.ComTimeout, true, errorsMessagesNumbers).MessageNumber != 0)
                    throw this._wijiCom.ExceptionFactory.getCommandException(j.ax(61332));
            }

            base.StartStep(j.ax(61344));
            // S'il y a eu des modifications, on reboot le AP
            if (cpt > 0)
            {
                // The reboot uses a fixed 2000 ms timeout rather than ComTimeout, and is skipped
                // when nothing changed, so an already correct access point is only disconnected.
                if (this._wijiCom.SendAndGetResult(this.getCurrentLanguage().getCommand(Commands.reboot), 2000, true, errorsMessagesNumbers).MessageNumber != 0)
                    throw this._wijiCom.ExceptionFactory.getCommandException(j.ax(61358));
            }

            // On se déconnecte du AP.
            this._wijiCom.DisconnectAccessPoint(true);
            return cpt;
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            steps.Add(new StepInfos(bto, j.ax(61367)));
            steps.Add(new StepInfos(bto, j.ax(61378)));
            steps.Add(new StepInfos(bto, j.ax(61394)));
            steps.Add(new StepInfos(bto, j.ax(61396)));
            steps.Add(new StepInfos(bto, j.ax(61404)));
            steps.Add(new StepInfos(bto, j.ax(61412)));
            // The reboot step's timeout scales with retries: with Retries = 2 it is 2000 * 3 =
            // 6000 ms, while the other six steps use bto.
            steps.Add(new StepInfos(2000 * (this._wijiCom.Retries + 1), j.ax(61420)));

            return steps;
        }
    }
}
