/*
 * Sends a list of commands to the device and returns the received text for each, one string per
 * command index. When the parameters are SendModemCommands, it first runs a modem diagnostic
 * exchange and then refreshes the device state. Each entry may be a raw string, a language
 * Commands value, or null for a pause. addSteps uses the same per-command timeout and retry rules
 * to size progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
    public class SendCommandsAction : BaseAction
    {
        private SendCommands _parameters;

        public SendCommandsAction(SendCommands parameters)
        {
            setParameters(parameters);
        }

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (SendCommands)parameters;
        }

        public override object internalRun()
        {
            SendModemCommands smc = _parameters as SendModemCommands;
            if (smc != null)
            {
                StartStep(CLOSING_GSM_CONNECTION);

                string command = getCurrentLanguage().getCommand(Commands.Get_ModemDiag);
                if (!String.IsNullOrEmpty(command))
                {
                    // Message number 0 means the diagnostic answered OK, which is what allows the
                    // raw send and the polling below.
                    CommandResult cr = WijiCom.SendAndGetResult(command, 4000, true, "OK");
                    if (cr.MessageNumber == 0)
                    {
                        // Deadline for the polling loop, compared below with ETCU.GT against the
                        // current tick count.
                        int EndTime = System.Environment.TickCount + 220000; //3min40

                        command = getCurrentLanguage().getCommand(Commands.Raw_Send, true);
                        if (!String.IsNullOrEmpty(command))
                        {
                            cr = WijiCom.SendAndGetResult(command, WijiCom.ComTimeout, true, 1);
                            if (cr.MessageNumber == 0)
                            {
                                command = getCurrentLanguage().getCommand(Commands.Get_ModemDiag);
                                int choTimeout = getCurrentLanguage().specialTimeOut(Commands.Get_ModemDiag, WijiCom.ComTimeout);

                                while (true)
                                {
                                    // Polls every 5 s when the diagnostic timeout exceeds 5 s,
                                    // otherwise every 0.5 s. Example: a timeout of 8000 sleeps
                                    // 5000 between polls.
                                    WijiCom.Sleep((choTimeout > 5000) ? 5000 : 500);
                                    cr = WijiCom.SendAndGetResult(command, choTimeout, true, 0, "OK");
                                    // Message 1 ends polling. A -1 result throws at once only when
                                    // the timeout is under 5 s; otherwise polling continues until
                                    // the deadline.
                                    if (cr.MessageNumber == 1)
                                        break;
                                    else if (cr.MessageNumber == -1 && choTimeout < 5000)
                                        throw WijiCom.ExceptionFactory.getCommandException(RESPONSE_FINISHED_TIMEOUT);

                                    if (!ETCU.GT(EndTime, System.Environment.TickCount))
                                        break;
                                }
                            }
                            else if (cr.MessageNumber == -1)
                            {
                                throw WijiCom.ExceptionFactory.getCommandException(RESPONSE_FINISHED_TIMEOUT);
                            }

                            // Leaving the loop by deadline, or any raw-send result other than 1,
                            // ends up here as a second timeout error.
                            if (cr.MessageNumber != 1)
                                throw WijiCom.ExceptionFactory.getCommandException(RESPONSE_FINISHED_TIMEOUT_2);
                        }
                    }

                    //update modem state
                    GetSensorState(false, false, true, false, false, false, false);
                }
            }
            int count = _parameters.CommandCount;
            string[] results = new string[count];
            for (int i = 0; i < count; i++)
            {
                WijiCommand wc = _parameters.Commands[i];

                bool specialAction = false;
                string cstring = null;
                if (wc.Command is string)
                {
                    cstring = ((string)wc.Command);
                }
                else if (wc.Command is Commands)
                {
                    cstring = getCurrentLanguage().getCommandArgs((Commands)wc.Command, wc.Arguments);

                    // A special timeout of 0 marks a command that drops the link, so it is routed
                    // through sendCommandWithReconnect instead of a normal send.
                    var sto = getCurrentLanguage().specialTimeOut((Commands)wc.Command, 500, wc.Arguments);
                    if (sto == 0)
                        specialAction = true;
                }
                else if (wc.Command == null)
                {
                    // A null command is a pause of wc.Timeout ms with an empty result.
                    results[i] = string.Empty;
                    WijiCom.Sleep(wc.Timeout);
                    continue;
                }

                if (cstring == null)
                    cstring = string.Empty;

                int ctimeout = wc.Timeout;
                // -1 means default timeout: "CE" gets 1500 ms, and every other command gets the
                // connection timeout.
                if (cstring == "CE" && ctimeout == -1)
                    ctimeout = 1500;
                if (ctimeout == -1)
                    ctimeout = WijiCom.ComTimeout;

                bool cwait = wc.WaitSharp;

                int cretries = WijiCom.Retries;
                // A command's own retry count applies only when it is not -1.
                if (wc.Retries > -1)
                    cretries = wc.Retries;

                if (cstring.Contains(Tokens.DATE))
                {
                    cstring = cstring.Replace(Tokens.DATE, DateTime.Now.ToString(Tokens.DATE_FORMAT));
                }

                if (cstring.Contains(Tokens.EPOCH))
                {
                    cstring = cstring.Replace(Tokens.EPOCH, ETCU.getEpoch().ToString());
                }

                // The index in the step name keeps repeated commands apart.
                StartStep(((wc.Command != null) ? wc.Command.ToString() : string.Empty) + " (" + i + ")");

                int cwbr = wc.WaitBetweenRetries;
                // With a wait between retries, attempts are made here one by one and
                // SendAndGetResult gets no retries of its own. The loop stops on a positive
                // message number or on cancel, and otherwise sleeps cwbr after each attempt. The
                // last attempt's text is kept. A special command is sent once and ends the loop.
                if (cwbr > 0)
                {
                    for (int j = 0; j < cretries + 1; j++)
                    {
                        if (specialAction)
                        {
                            sendCommandWithReconnect(cstring, cstring, cstring + " can't send reply from wiji_metP");
                            results[i] = string.Empty;
                            break;
                        }
                        else
                        {
                            CommandResult cr = WijiCom.SendAndGetResult(cstring, ctimeout, cwait, 0, wc.WriteOnWait, wc.AutoAddCr, wc.WaitedResponses);
                            results[i] = cr.ReceivedMessage;
                            if (cr.MessageNumber > 0 || _cancel)
                                break;

                            WijiCom.Sleep(cwbr);
                        }
                    }
                }
                else
                {
                    if (specialAction)
                    {
                        sendCommandWithReconnect(cstring, cstring, cstring + " can't send reply from wiji_metP");
                        results[i] = string.Empty;
                    }
                    else
                    {
                        // Without a wait between retries, the retries are passed straight to
                        // SendAndGetResult.
                        results[i] = WijiCom.SendAndGetResult(cstring, ctimeout, cwait, cretries, wc.WriteOnWait, wc.AutoAddCr, wc.WaitedResponses).ReceivedMessage;
                    }
                }
                
                // On cancel, the remaining entries of results stay null.
                if (_cancel)
                    break;
            }
            StopSteps();

            return results;
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
			// The default count already includes the first attempt, and one more is added below.
			int rtys = WijiCom.Retries + 1;

            SendModemCommands smc = _parameters as SendModemCommands;
            if (smc != null)
            {
                // 220000 matches the polling deadline in internalRun.
                steps.Add(new StepInfos(220000, CLOSING_GSM_CONNECTION));
            }

            for (int i = 0; i < _parameters.CommandCount; i++)
            {
                WijiCommand wc = _parameters.Commands[i];

                int timeout = wc.Timeout;
                if (timeout == -1)
                    timeout = WijiCom.ComTimeout;

                int retries = rtys;
                if (wc.Retries > -1)
                    retries = wc.Retries;
                retries++;

                int bbr = 0;
                if (wc.WaitBetweenRetries > 0)
                    bbr = wc.WaitBetweenRetries;

                // Example: default Retries 1 gives rtys 2, and the increment makes 3; a timeout of
                // 2000 with a 500 wait then gives 2000*3 + 500*3 = 7500.
                steps.Add(new StepInfos(timeout * retries + bbr*retries, ((wc.Command != null) ? wc.Command.ToString() : string.Empty) + " (" + i + ")"));

            }

            return steps;
        }
    }
}
