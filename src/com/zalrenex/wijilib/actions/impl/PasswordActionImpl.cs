using System.Collections.Generic;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
    /// <summary>
    /// Activates, deactivates or changes the password of the device. The commands hold "pwd", so
    /// WijiCom masks them in its log.
    /// </summary>
    public class PasswordActionImpl : BaseAction
    {
        private PasswordAction _parameters;

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (PasswordAction)parameters;
        }

        public override object internalRun()
        {
            string command;
            switch (_parameters.Operation)
            {
                case PasswordAction.PasswordOperation.Activate:
                    command = "pwd set " + _parameters.Password;
                    break;
                case PasswordAction.PasswordOperation.Change:
                    command = "pwd change " + _parameters.Password;
                    break;
                default:
                    command = "pwd off";
                    break;
            }
            // An operation that needs a password gets none sent without it.
            if (_parameters.Operation != PasswordAction.PasswordOperation.Deactivate && string.IsNullOrEmpty(_parameters.Password))
                return PasswordAction.PasswordActionResult.ERROR;
            StartStep("Password");
            CommandResult cr = _wijiCom.SendAndGetResult(command, _wijiCom.ComTimeout, true, 0, getCurrentLanguage().getStandardErrors());
            StopSteps();
            return cr.MessageNumber == 0 ? PasswordAction.PasswordActionResult.SUCCESS : PasswordAction.PasswordActionResult.ERROR;
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            steps.Add(new StepInfos(bto, "Password"));
            return steps;
        }
    }
}
