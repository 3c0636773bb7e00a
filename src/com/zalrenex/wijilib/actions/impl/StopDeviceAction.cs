using System.Collections.Generic;
using com.zalrenex.wijilib.Languages;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
    /// <summary>
    /// Stops the device's own work (StopDevice.DoStop) or starts it again (DoRestart).
    /// </summary>
    public class StopDeviceAction : BaseAction
    {
        private StopDevice _parameters;

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            _parameters = (StopDevice)parameters;
        }

        public override object internalRun()
        {
            bool stop = _parameters.isStopDevice();
            StartStep(stop ? "Stopping device" : "Restarting device");
            string command = getCurrentLanguage().getCommand(stop ? Commands.StopDevice : Commands.StartDevice);
            if (command == null)
                throw _wijiCom.ExceptionFactory.getCommandException(stop ? "StopDevice" : "StartDevice");
            if (_wijiCom.Send(command, true, getCurrentLanguage().getStandardErrors()) != 0)
                throw _wijiCom.ExceptionFactory.getCommandException(command);
            StopSteps();
            return true;
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            steps.Add(new StepInfos(bto, _parameters != null && !_parameters.isStopDevice() ? "Restarting device" : "Stopping device"));
            return steps;
        }
    }
}
