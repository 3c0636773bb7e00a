/*
 * Sets the network RF transmit power of the device to a level from 0 to 9, either absolute or as a
 * step relative to the current level. When the language has no direct power command but can write
 * files, the code downloads the general info file, changes its TransmitPower value and uploads it.
 * Otherwise it sends the power command directly. On success it applies or reboots and returns the
 * new level, or the old and new levels in relative mode. On failure it throws.
 */
using com.zalrenex.binary;
using com.zalrenex.parser;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Commands = com.zalrenex.wijilib.Languages.Commands;

namespace com.zalrenex.wijilib.actions.impl
{
    public class SetRFPowerAction : BaseFileAction
    {
        SetRFPower _parameters;

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (SetRFPower)parameters;
        }

        public override object internalRun()
        {
            int sensorPower = _parameters.SensorPower;
            DeviceState state = null;
            BaseRFState rfState = null;
            // Relative mode reads the RF state first. If no RF state can be read, 0 is returned
            // with nothing changed.
            if (_parameters.IsRelativeSensorPower)
            {
                StartStep("state");
                state = GetSensorState(false, true, false, false, true, false, false);

                if (state == null || state.InnerState == null || !(state.InnerState is BaseRFState))
                    return 0;

                rfState = (state.InnerState as BaseRFState);
                // At level 9 a non-negative step, or at level 0 a non-positive step, changes
                // nothing and returns the current level twice.
                if ((rfState.NetRFPower == 9 && _parameters.SensorPower >= 0) || (rfState.NetRFPower == 0 && _parameters.SensorPower <= 0))
                {
                    StopSteps();
                    return new int[] { rfState.NetRFPower, rfState.NetRFPower };
                }
                // Raising from below 3 jumps to 3 and adds the rest of the step, while lowering
                // below 3 drops to 0. Examples: level 0 with +1 gives 3, and with +2 gives 4.
                // Level 5 with -1 gives 4. Level 3 with -1 gives 2, then 0.
                if (_parameters.SensorPower > 0 && rfState.NetRFPower < 3)
                {
                    sensorPower = 3 + (_parameters.SensorPower - 1);
                }
                else
                    sensorPower = rfState.NetRFPower + _parameters.SensorPower;

                if (_parameters.SensorPower < 0 && sensorPower < 3)
                    sensorPower = 0;
            }

            // Clamping also bounds absolute values, so 12 becomes 9 and -1 becomes 0.
            if (sensorPower < 0)
                sensorPower = 0;
            if (sensorPower > 9)
                sensorPower = 9;

            bool success = false;
            // The file route is used only when no SetNetRFPower command exists for this level and
            // Write_File does. It swaps the planned remove step for file transfer steps.
            if (getCurrentLanguage().getCommand(Commands.SetNetRFPower, sensorPower) == null && getCurrentLanguage().getCommand(Commands.Write_File) != null)
            {
                List<actions.steps.StepInfos> steps = new List<actions.steps.StepInfos>();
                if (getStepsManager() != null)
                {
                    addFilesSteps(steps, 1, 30, true);
                    addFilesSteps(steps, 1, 30, false);
                    getStepsManager().ReplaceStep("remove", steps.ToArray());
                }

                FileContainer stream = new FileContainer(BaseFileAction.GeneralInfoFilename, new MemoryStream());
                ReceiveFile(stream);
                // The file is parsed as ASCII INI text, the new value goes into
                // Jupiter_Parameter/TransmitPower, and the whole text is sent back. Write_File
                // must then return MessageNumber 0.
                IniParser iniParser = IniParser.ReadIniFile(((MemoryStream)stream.Stream).ToArray(), Encoding.ASCII);
                iniParser.setValue("Jupiter_Parameter", "TransmitPower", sensorPower.ToString(), false, false);
                stream.Stream = new MemoryStream(Encoding.ASCII.GetBytes(iniParser.ToString()));
                SendFile(stream);
                success = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.Write_File), _wijiCom.ComTimeout, true, null).MessageNumber == 0;
            }
            else
            {
                StartStep("remove");

                success = _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.SetNetRFPower, sensorPower), _wijiCom.ComTimeout, true, getCurrentLanguage().getStandardErrors()).MessageNumber == 0;
            }
            if (success)
            {
                StartStep("config");
                // Replies to the apply or reboot command are not checked.
                if (getCurrentLanguage().getCommand(Commands.ApplyParameters) != null)
                    _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.ApplyParameters), 2000, false, null);
                else if (getCurrentLanguage().getCommand(Commands.Reboot_LPM900_400) != null)
                    _wijiCom.SendAndGetResult(getCurrentLanguage().getCommand(Commands.Reboot_LPM900_400), 2000, false, null);

                StopSteps();
                if (_parameters.IsRelativeSensorPower)
                    return new int[] { rfState.NetRFPower, sensorPower };
                else
                    return sensorPower;
            }
            else
            {
                StopSteps();
                throw _wijiCom.ExceptionFactory.getCommandException(Res.rcErrorOccurred);
            }
        }

        public override List<actions.steps.StepInfos> addSteps(List<actions.steps.StepInfos> steps, int bto)
        {
            int nAllRetries = _wijiCom.Retries + 1;

            // Step names match the StartStep calls in internalRun. config allows 2000 ms per try,
            // the timeout used for the apply or reboot command.
            if (_parameters.IsRelativeSensorPower)
                steps.Add(new actions.steps.StepInfos(bto * (3), "state"));

            steps.Add(new actions.steps.StepInfos(bto, "remove"));
            steps.Add(new actions.steps.StepInfos(2000 * nAllRetries, "config"));

            return steps;
        }
    }
}
