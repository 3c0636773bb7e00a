/*
 * Clears sensor data files. After reading the device state, it can restart recording when
 * ForceRecording is set and the sensor is idle, moving the default data file to a save slot first.
 * It then deletes this sensor's data files with no type filter.
 */
using System.Collections.Generic;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
    public class CleanDatasAction : BaseDataAction
    {
        private CleanDatas _parameters;

        public override void setParameters(IActionParameters parameters)
        {
            base.setParameters(parameters);
            this._parameters = (CleanDatas)parameters;
        }

        public override object internalRun()
        {

            // Must come before _defaultDataName is read, so the sensor-specific name is used.
            initSensor();
            this.StartStep("Getting device state");

            BaseSensorState bState = this.GetSensorState(this._parameters.ForceRecording, false, false, false, false, true, false).InnerState as BaseSensorState;
            DirStruct dir = bState.getDir();
            // Captured from the state read before any rename; DelDatas deletes this name by itself
            // and skips it in its loop.
            string filename = dir.Exists(this._defaultDataName) ? this._defaultDataName : string.Empty;
            
            if (_parameters.ForceRecording && !bState.IsRecording)
            {
                this.StartStep("Rename Data File");
                RenameDataFile(dir);
                this.StartStep("Sensor recording");
                RecOn(0);
            }
                

            this.StartStep("Clean Datas");
            DelDatas(filename, dir, null);
            this.StopSteps();

            return true;
        }

        /// <summary>
        /// Registers four progress steps, and the cleaning step gets three times the base timeout.
        /// </summary>
        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            steps.Add(new StepInfos(bto, "Getting device state"));
            steps.Add(new StepInfos(bto, "Rename Data File name"));
            steps.Add(new StepInfos(bto, "Sensor recording"));
            steps.Add(new StepInfos(bto*3, "Clean Datas"));

            return steps;
        }
    }
}
