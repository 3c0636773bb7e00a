using System.Collections.Generic;
using System.Globalization;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
    /// <summary>
    /// Reads registers of a Modbus slave through the device:
    /// "modbus read &lt;slave&gt; &lt;address&gt; &lt;length&gt; -t &lt;type&gt; -e &lt;endian&gt; -f &lt;function&gt;"
    /// with "-p &lt;periph&gt; &lt;delay&gt;" when the slave is supplied by the device first. Returns the
    /// device's answer as text.
    /// </summary>
    public class ModbusReadAction : BaseAction
    {
        private const string ST_READ = "Reading Modbus slave";

        private ModbusReadActionParameters _parameters;

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (ModbusReadActionParameters)parameters;
        }

        public override object internalRun()
        {
            CultureInfo ci = CultureInfo.InvariantCulture;
            string command = string.Format(ci, "modbus read {0} {1} {2} -t \"{3}\" -e \"{4}\" -f {5}",
                _parameters.SlaveId, _parameters.Address, _parameters.Length, _parameters.Type, _parameters.Endian, _parameters.ReadFunction);
            if (_parameters.SupplyUse)
                command += string.Format(ci, " -p {0} {1}", _parameters.SupplyPeriph, _parameters.SupplyDelay);
            StartStep(ST_READ);
            // The supply delay is in ms and comes before the reading.
            int timeout = _wijiCom.ComTimeout + (_parameters.SupplyUse ? (int)_parameters.SupplyDelay : 0) + 5000;
            CommandResult cr = _wijiCom.SendAndGetResult(command, timeout, true, 0, getCurrentLanguage().getStandardErrors());
            StopSteps();
            if (cr.MessageNumber != 0)
                throw _wijiCom.ExceptionFactory.getCommandException(command);
            string answer = cr.ReceivedMessage ?? string.Empty;
            int i = answer.IndexOf(command, System.StringComparison.Ordinal);
            if (i >= 0)
                answer = answer.Substring(i + command.Length);
            answer = answer.TrimEnd(' ', '\r', '\n');
            if (answer.EndsWith("#"))
                answer = answer.Substring(0, answer.Length - 1);
            return answer.Trim();
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            steps.Add(new StepInfos(bto, ST_READ));
            return steps;
        }
    }
}
