/*
 * Runs one device query as a single progress step. The stored parameters choose which parts of the
 * device state GetSensorState fetches: records, configuration, battery voltage, temperature,
 * version, directory and date. The resulting DeviceState is returned as the action result, and
 * addSteps registers the matching state step so the progress estimate covers the same query.
 */
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.wijilib.Languages;


namespace com.zalrenex.wijilib.actions.impl
{
    public class GetSensorStateAction : BaseAction
    {
        protected GetSensorState _parameters;

        public GetSensorStateAction(GetSensorState parameters)
        {
            setParameters(parameters);
        }

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            // base.setParameters runs first, then the typed copy is kept; the cast throws if the
            // parameters are not a GetSensorState.
            _parameters = (GetSensorState)parameters;
        }

        public override object internalRun()
        {
            StartStep("Get all informations from device");

            DeviceState res = GetSensorState(_parameters.RetrieveRec, _parameters.RetrieveConfig, _parameters.RetrieveVbat, _parameters.RetrieveTemp,
                _parameters.RetrieveVersion,_parameters.RetrieveDir,_parameters.RetrieveDate);

            StopSteps();

            return res;
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            steps.Add(getStateStep(_parameters.RetrieveConfig, _parameters.RetrieveRec, _parameters.RetrieveVbat, _parameters.RetrieveTemp, _parameters.RetrieveVersion, _parameters.RetrieveDir, _parameters.RetrieveDate));

            return steps;
        }

    }
}
