/*
 * Configures a device's modem and SIM, and reports the outcome as a SetPinCodeResult or
 * ModemConfigResult. setParameters must run first, because internalRun and addSteps both read the
 * stored parameters. internalRun picks the legacy or the current sequence from the parameters'
 * legacyConfig flag. Each sequence power-cycles the modem, sends the modem configuration command,
 * then polls the device sensor state and maps the reported SIM status through interpretSimStatus.
 * The legacy path can also check APN and technology settings with testAPN and testTechno. Once
 * either path returns without an exception, the modem is switched off.
 */
using com.zalrenex.wijilib.Languages;
using System;
using System.Collections.Generic;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
    public class SetPinCodeAction : BaseFileAction
    {
        /// <summary>
        /// Expected replies for the configuration command in doInternalRun. That method casts the
        /// matched MessageNumber minus one to ModemConfigResult, so the order of these entries has
        /// to stay aligned with that enum.
        /// </summary>
        public string[] modemConfigReturns =
        {
            "OK",
            ERROR_TIMEOUT,
            "",
            "Request rejected due to bad credentials",
            "Request rejected as not authorized",
            "Aborted by operator",
        };

        /// <summary>
        /// Stays null until setParameters is called. internalRun and addSteps dereference it
        /// without a check.
        /// </summary>
        private SetPinCodeParameters _parameters;

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            // The cast throws if the caller passes any other IActionParameters type. The base
            // class still gets the parameters first.
            _parameters = (SetPinCodeParameters)parameters;
        }

        public override object internalRun()
        {
            object result;
            if (_parameters.legacyConfig)
            {
                result = doInternalRunLegacy();
            }
            else
            {
                result = doInternalRun();
            }
            // Runs only when the chosen path returns normally. If the power-off reply is negative,
            // the exception replaces the result already computed.
            SendModemOffAction();
            return result;
        }

        private object doInternalRun()
        {
            var pin = _parameters.PinCode;
            var apn = _parameters.Apn;
            var techno = _parameters.Technology;
            CommandResult result;
            SetPinCodeResult simStatus = SetPinCodeResult.OTHER;

            // Supplying a PIN adds a power-off before power-on, so the modem restarts. The 1.5 s
            // pause separates the two power commands.
            if (pin != null)
            {
                StartStep("Turning off modem");
                result = this._wijiCom.SendAndGetResult(
                    this.getCurrentLanguage().getCommand(Commands.ModemPower, false), this._wijiCom.ComTimeout, true, this.getCurrentLanguage().getAllErrors());
                if (result.MessageNumber < 0)
                {
                    throw this._wijiCom.ExceptionFactory.getCommandException("Turning off modem");
                }
                WijiCom.Sleep(1500);
            }

            StartStep("Turning on modem");
            result = this._wijiCom.SendAndGetResult
                (this.getCurrentLanguage().getCommand(Commands.ModemPower, true), this._wijiCom.ComTimeout, true, this.getCurrentLanguage().getAllErrors());
            // Power-on replies map as follows: above 1 gives MODEM_ERROR, any negative except -4
            // gives MODEM_RESET, -4 throws, and 0 or 1 continue.
            if (result.MessageNumber > 1)
            {
                return SetPinCodeResult.MODEM_ERROR;
            }
            if (result.MessageNumber < 0 &&
                result.MessageNumber != -4)
            {
                return SetPinCodeResult.MODEM_RESET;
            }
            else if (result.MessageNumber < 0)
            {
                throw this._wijiCom.ExceptionFactory.getCommandException("Turning on modem");
            }

            StartStep("Config modem");

            // Waits up to 300000 ms (five minutes) and matches against modemConfigReturns instead
            // of the language's error list.
            result = this._wijiCom.SendAndGetResult(this.getCurrentLanguage().getCommand(Commands.ModemConfig), 300000, true, 0, modemConfigReturns);

            // A fixed 10 s pause follows the configuration, whatever its reply.
            WijiCom.Sleep(10000);

            // Example: a MessageNumber of 3 gives enum value 2. The returned object is this
            // ModemConfigResult unless the SIM_ERROR branch below replaces it.
            var ret = (ModemConfigResult)(result.MessageNumber - 1);

            // Only SIM_ERROR leads to a SIM status check. Every other configuration result is
            // returned directly after StopSteps.
            if (ret == ModemConfigResult.SIM_ERROR)
            {
                simStatus = getSimStatus();

                // READY, SEEMS_OK and PIN trigger a second power cycle and a fresh status read.
                // Any other status is returned as the result.
                switch (simStatus)
                {
                    case SetPinCodeResult.READY:
                    case SetPinCodeResult.SEEMS_OK:
                    case SetPinCodeResult.PIN:
                        StartStep("Turning off modem");
                        result = this._wijiCom.SendAndGetResult(
                            this.getCurrentLanguage().getCommand(Commands.ModemPower, false), this._wijiCom.ComTimeout, true, this.getCurrentLanguage().getAllErrors());
                        if (result.MessageNumber < 0)
                        {
                            throw this._wijiCom.ExceptionFactory.getCommandException("Turning off modem");
                        }
                        WijiCom.Sleep(1500);

                        StartStep("Turning on modem");
                        result = this._wijiCom.SendAndGetResult
                            (this.getCurrentLanguage().getCommand(Commands.ModemPower, true), this._wijiCom.ComTimeout, true, this.getCurrentLanguage().getAllErrors());
                        if (result.MessageNumber > 1)
                        {
                            return SetPinCodeResult.MODEM_ERROR;
                        }
                        if (result.MessageNumber < 0 &&
                            result.MessageNumber != -4)
                        {
                            return SetPinCodeResult.MODEM_RESET;
                        }
                        else if (result.MessageNumber < 0)
                        {
                            throw this._wijiCom.ExceptionFactory.getCommandException("Turning on modem");
                        }
                        // This 5 s pause is followed by getSimStatus's own 5 s pause, so about 10
                        // s pass before the first read.
                        WijiCom.Sleep(5000);

                        simStatus = getSimStatus();

                        switch (simStatus)
                        {
                            case SetPinCodeResult.READY:
                            case SetPinCodeResult.SEEMS_OK:
                                // result here holds the power-on reply, not the configuration
                                // reply. When it is 0, the method returns ret, which is still
                                // SIM_ERROR at this point, rather than simStatus.
                                if (result.MessageNumber == 0)
                                {
                                    StopSteps();
                                    return ret;
                                }
                                else
                                {
                                    return SetPinCodeResult.OTHER;
                                }
                            default:
                                return simStatus;
                        }
                    default:
                        return simStatus;
                }
            }
            StopSteps();
            return ret;
        }

        /// <summary>
        /// Polls the SIM status and returns once it stops reading OTHER, or after about 35 s.
        /// </summary>
        private SetPinCodeResult getSimStatus()
        {
            WijiCom.Sleep(5000);

            // The 35 s window starts after the initial 5 s sleep. If the status stays OTHER, the
            // total is about 40 s plus polling time, and the last reading is returned.
            int startTime = Environment.TickCount;

            while (true)
            {
                DeviceState simState = this.GetSensorState(false, true, false, false, false, false, false);

                var simStatus = this.interpretSimStatus(simState);

                // OTHER_ERROR, which interpretSimStatus returns when no bridge-box state is
                // available, also counts as not OTHER and ends the loop at once.
                if (simStatus != SetPinCodeResult.OTHER ||
                    ETCU.GE(Environment.TickCount, startTime + 35000))
                {
                    return simStatus;
                }

                WijiCom.Sleep(2000);
            }
        }

        /// <summary>
        /// Legacy sequence: power-cycles the modem, waits for a usable SIM state, sends the
        /// configuration, then verifies APN or technology when they were supplied.
        /// </summary>
        private object doInternalRunLegacy()
        {
            string extapn = _parameters.Apn;
            String extpin = _parameters.PinCode;
            String extTechnology = _parameters.Technology;
            String apn = null;
            String pin = null;
            String Technology = null;
            if (extapn != null)
            {
                apn = extapn;
            }
            if (extpin != null)
            {
                pin = extpin;
            }
            if (extTechnology != null)
            {
                Technology = extTechnology;
            }

            DeviceState simState = null;
            CommandResult result;
            SetPinCodeResult simStatus = SetPinCodeResult.OTHER;

            // As in doInternalRun, a PIN adds the power-off step first.
            if (pin != null)
            {
                StartStep("Turning off modem");
                result = this._wijiCom.SendAndGetResult(
                    this.getCurrentLanguage().getCommand(Commands.ModemPower, false), this._wijiCom.ComTimeout, true, this.getCurrentLanguage().getAllErrors());

                if (result.MessageNumber < 0)
                {
                    throw this._wijiCom.ExceptionFactory.getCommandException("Turning off modem");
                }
                WijiCom.Sleep(1500);
            }

            StartStep("Turning on modem");

            result = this._wijiCom.SendAndGetResult(
                this.getCurrentLanguage().getCommand(Commands.ModemPower, true), this._wijiCom.ComTimeout, true, this.getCurrentLanguage().getAllErrors());

            if (result.MessageNumber > 1)
            {
                return SetPinCodeResult.MODEM_ERROR;
            }
            if (result.MessageNumber < 0 &&
                result.MessageNumber != -4)
            {
                return SetPinCodeResult.MODEM_RESET;
            }
            else if (result.MessageNumber < 0)
            {
                throw this._wijiCom.ExceptionFactory.getCommandException("Turning on modem");
            }

            StartStep("Waiting for SIM state");
            WijiCom.Sleep(5000);

            var start = Environment.TickCount;

            while (true)
            { 
                simState = this.GetSensorState(false, true, false, false, false, false, false);

                simStatus = this.interpretSimStatus(simState);

                // Unlike getSimStatus, this loop keeps polling while the status is SIM_ERROR, for
                // up to 35 s. It stops on any other value, including OTHER.
                if (simStatus != SetPinCodeResult.SIM_ERROR ||
                    ETCU.GE(Environment.TickCount, start + 35000))
                {
                    break;
                }
                WijiCom.Sleep(2000);
            }

            // With neither APN nor technology requested, any settled status except PIN or OTHER
            // ends the action unconfigured. For example, READY is returned as it stands.
            if (apn == null && Technology == null &&
                simStatus != SetPinCodeResult.PIN && simStatus != SetPinCodeResult.OTHER) {
                return simStatus;
            }

            // With APN or technology requested but no PIN, the SIM must read READY, SEEMS_OK or
            // OTHER. A status such as PUK is returned instead of configuring.
            if ((apn != null || Technology != null) &&
                pin == null && simStatus != SetPinCodeResult.READY && simStatus != SetPinCodeResult.SEEMS_OK && simStatus != SetPinCodeResult.OTHER) {
                return simStatus; // Sim NOT ready
            }

            // Firmware at revision 18.01 or later gets an extra wait while the status is still
            // OTHER.
            if (simStatus == SetPinCodeResult.OTHER &&
                simState.FirmwareRevision >= 18.01M)
            { // Hack for new firmwares to allow waiting for result of weardox
	            StartStep("Wait for weardox...");
	            // Up to 20 reads, 2 s apart (about 40 s), with the same early returns as above.
	            // The loop breaks on any status other than OTHER or SIM_ERROR. If all 20 reads
	            // pass, configuration still proceeds.
	            for (int i = 0; i < 20; i++) {
	                WijiCom.Sleep(2000);
	                simState = this.GetSensorState(false, true, false, false, false, false, false);
	                simStatus = this.interpretSimStatus(simState);

	                if (apn == null && Technology == null && simStatus != SetPinCodeResult.PIN && simStatus != SetPinCodeResult.OTHER) {
	                    return simStatus;
	                }

	                if ((apn != null || Technology != null) && pin == null && simStatus != SetPinCodeResult.READY && simStatus != SetPinCodeResult.SEEMS_OK && simStatus != SetPinCodeResult.OTHER) {
	                    return simStatus; // Sim NOT ready
	                }

	                if (simStatus != SetPinCodeResult.OTHER && simStatus != SetPinCodeResult.SIM_ERROR) {
	                    break;
	                }
	            }
            }

            StartStep("Config modem");
            string configDebug = string.Empty;

            // Unlike doInternalRun, this send matches against the language's full error list.
            result = this._wijiCom.SendAndGetResult(
                this.getCurrentLanguage().getCommand(Commands.ModemConfig),
                300000, true, 0, this.getCurrentLanguage().getAllErrors());

            if (!string.IsNullOrEmpty(result.ReceivedMessage))
            {
                configDebug += result.ReceivedMessage;
            }

            // Older firmware that answers -4 is given up to 300000 ms more. The loop sends empty
            // strings, waiting 10 s per read, until a non-negative MessageNumber arrives or the
            // deadline passes.
            if (simState.FirmwareRevision < 18.01M &&
                result.MessageNumber == -4)
            {
                int end = Environment.TickCount + 300000;
                while (ETCU.GE(end, Environment.TickCount) &&
                       result.MessageNumber < 0)
                {
                    result = this._wijiCom.SendAndGetResult(string.Empty, 10000, true, 1, this.getCurrentLanguage().getAllErrors());
                    if (!string.IsNullOrEmpty(result.ReceivedMessage))
                    {
                        configDebug += result.ReceivedMessage;
                    }
                }
            }
            else if (result.MessageNumber >= 0)
            {
                // A non-negative configuration reply leads to another power-on command, whose
                // reply is not checked, then a 5 s pause and a single SIM read.
                result = this._wijiCom.SendAndGetResult(
                    this.getCurrentLanguage().getCommand(Commands.ModemPower, true), this._wijiCom.ComTimeout, true, this.getCurrentLanguage().getAllErrors());
                WijiCom.Sleep(5000);

                StartStep("Waiting for SIM state");

                simState = this.GetSensorState(false, true, false, false, false, false, false);
                simStatus = this.interpretSimStatus(simState);

                // An APN is tested when the SIM reads READY or SEEMS_OK. A passing test gives
                // APN_AND_PIN_SET, and a failing one gives OTHER_APN_SET.
                if (apn != null &&
                    (simStatus == SetPinCodeResult.READY ||
                     simStatus == SetPinCodeResult.SEEMS_OK))
                {
                    return testAPN() ? SetPinCodeResult.APN_AND_PIN_SET : SetPinCodeResult.OTHER_APN_SET;
                }

                if (apn != null && simStatus == SetPinCodeResult.OTHER)
                {
                    return testAPN() ? SetPinCodeResult.APN_AND_PIN_SET : SetPinCodeResult.OTHER_APN_SET;
                }

                // Without an APN, or with an APN but another SIM status, a requested technology is
                // verified next. Otherwise the SIM status is the result.
                if (Technology != null)
                {
                    return testTechno(Technology);
                }

                return simStatus;

            }

            // Only the older-firmware -4 path, or a negative reply, reaches here. Anything other
            // than a final 0 fails, with OTHER_APN_SET when an APN was given.
            if (result.MessageNumber != 0)
            {
                return apn != null ? SetPinCodeResult.OTHER_APN_SET : SetPinCodeResult.OTHER;
            }

            // Technology takes precedence over APN here. When both are set, only testTechno runs.
            if (Technology != null)
            {
                return testTechno(Technology);
            }

            if (apn != null)
            {
                return testAPN() ? SetPinCodeResult.APN_AND_PIN_SET : SetPinCodeResult.OTHER_APN_SET;
            }

            StopSteps();

            return SetPinCodeResult.SEEMS_OK;
        }

        /// <summary>
        /// Sends the modem power-off command and throws on a negative reply, so a failed shutdown
        /// surfaces as an exception.
        /// </summary>
        private CommandResult SendModemOffAction()
        {

            StartStep("Turning off modem");
            var result = this._wijiCom.SendAndGetResult(
                this.getCurrentLanguage().getCommand(Commands.ModemPower, false), this._wijiCom.ComTimeout, true, this.getCurrentLanguage().getAllErrors());
            if (result.MessageNumber < 0)
            {
                throw this._wijiCom.ExceptionFactory.getCommandException(
                    "Turning off modem");
            }

            return result;
        }

        /***
        * Test the 1.7.1 technology management
        * 
        * @param technoToTest
        *            technologie expected
        */
        public SetPinCodeResult testTechno(string technoToTest, int num = 5)
        {
            StartStep("Test techno");
            var simState = this.GetSensorState(false, true, false, false, false, false, false);

            if (simState != null &&
                simState.InnerState is BridgeBoxState)
            {
                string techno = ((BridgeBoxState)(simState.InnerState)).ModemSetTechnology;
                if (techno == null)
                {
                    techno = string.Empty;
                }

                if ((techno.Equals(technoToTest)))
                {
                    return SetPinCodeResult.TECHNO_OK;
                }
                else if (techno.Length == 0)
                {
                    if (num == 0)
                    {
                        return SetPinCodeResult.TECHNO_NONE;
                    }
                    else
                    {
                        WijiCom.Sleep(1000);
                        return testTechno(technoToTest, num - 1);
                    }
                }
                else
                {
                    return SetPinCodeResult.TECHNO_OTHER;
                }
            }
            return SetPinCodeResult.OTHER_ERROR;
        }

        /***
        * Test the 1.7.1 APN management
        * 
        * @return true if successfuls
        */
        public bool testAPN()
        {
            StartStep("Test APN");
            try
            {
                int r = this._wijiCom.SendAndGetResult("AT+CGATT=1", 5 * 60000, true, 1, this.getCurrentLanguage().getAllErrors()).MessageNumber;
                if (r != 0)
                {
                    return false;
                }
                WijiCom.Sleep(500);
                if (this._wijiCom.SendAndGetResult("AT+CGSOCONTEXT=2,1", 5000, true, 1, "0").MessageNumber != 1 &&
                    this._wijiCom.SendAndGetResult("AT+CGACT=1,2", 5000, true, 1, "0").MessageNumber != 1)
                {
                    return false;
                }
            }
            finally
            {
                // The finally block sends the detach on every exit, including a false return or an
                // exception. It uses a short 500 ms timeout and ignores the reply.
                this._wijiCom.SendAndGetResult("AT+CGATT=0", 500, true, 1, this.getCurrentLanguage().getAllErrors());
            }
            // Steps are stopped only on success. A false return leaves them to the caller.
            StopSteps();
            return true;
        }

        /// <summary>
        /// A null state, or one without a BridgeBoxState, gives OTHER_ERROR. That value is distinct
        /// from OTHER, so the polling loops above treat it as a settled status.
        /// </summary>
        public SetPinCodeResult interpretSimStatus(DeviceState state)
        {
            if (state != null &&
                state.InnerState is BridgeBoxState)
            {
                return interpretSimStatus(((BridgeBoxState)(state.InnerState)).ModemSimStatus);
            }
            return SetPinCodeResult.OTHER_ERROR;
        }

        /// <summary>
        /// Matches by substring, and the order of checks matters. ERROR wins over everything else.
        /// PIN2 and PUK2 are tested before PIN and PUK because "PIN" also matches "SIM PIN2". A
        /// null or unmatched string gives OTHER.
        /// </summary>
        public static SetPinCodeResult interpretSimStatus(string status)
        {
            if (status != null)
            {
                if (status.Contains("ERROR"))
                {
                    return SetPinCodeResult.SIM_ERROR;
                }
                else if (status.Contains("READY"))
                {
                    return SetPinCodeResult.READY;
                }
                else if (status.Contains("PIN2"))
                {
                    return SetPinCodeResult.PIN2;
                }
                else if (status.Contains("PUK2"))
                {
                    return SetPinCodeResult.PUK2;
                }
                else if (status.Contains("PIN"))
                {
                    return SetPinCodeResult.PIN;
                }
                else if (status.Contains("PUK"))
                {
                    return SetPinCodeResult.PUK;
                }
            }
            return SetPinCodeResult.OTHER;
        }

        /// <summary>
        /// Builds the progress step plan from the base timeout bto and the same parameters
        /// internalRun uses. For example, bto = 10000 gives 90000 for writing the config, 70000 for
        /// checking the SIM, and 50000 for sending the config ID.
        /// </summary>
        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            // Mirrors the conditional power-off: the disable step appears only when a PIN is
            // given.
            if (_parameters.PinCode != null)
            {
                steps.Add(new StepInfos(bto, "Disable modem"));
            }

            steps.Add(new StepInfos(bto, "Enable modem"));
            steps.Add(new StepInfos(bto * 5 + 40000, "Writing config"));
            steps.Add(new StepInfos(bto * 5 + 20000, "Checking SIM config"));

            steps.Add(new StepInfos(_wijiCom.YModem, 20, "Erase file Config"));
            steps.Add(new StepInfos(_wijiCom.YModem, 20, "Erase file Maint"));

            steps.Add(new StepInfos(bto * 5, "Send config_ID"));
            steps.Add(new StepInfos(300000, "Wait for modem validation"));

            // The APN and technology test steps are added only for the parameters that are set,
            // each with an 80000 budget.
            if (_parameters.Apn != null)
            {
                steps.Add(new StepInfos(80000, "Test APN effectiveness"));
            }

            if (_parameters.Technology != null)
            {
                steps.Add(new StepInfos(80000, "Test Technology effectiveness"));
            }

            return steps;
        }
    }
}
