/*
 * Runs initSensor, reads the current data under the default data name and returns it. addSteps
 * splits the progress weight evenly across attempts. Example: Retries 1 gives two attempts, each
 * weighted 5 for the read command and 45 for the YModem transfer.
 */
using System.Collections.Generic;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
    public class ReadCurrentDatasAction : BaseDataAction
    {
        public override object internalRun()
        {
            initSensor();
            
            var res = GetData(_defaultDataName);
            
            StopSteps();
            return res;
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            int retries = _wijiCom.Retries + 1;

            
            for (int j = 0; j < retries; j++)
            {
                steps.Add(new StepInfos(_wijiCom.ComTimeout, 10f / retries, READ_SENSOR_DATAS));
                steps.Add(new StepInfos(_wijiCom.YModem, 90f / retries, GETTING_SENSOR_DATAS));
            }

            return steps;
        }
    }
}
