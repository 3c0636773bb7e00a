/*
 * Downloads the sensor's recorded data as an array of MemoryFile, and can stop, reconfigure and
 * restart recording around the download. internalRun reads the state, decides through needToStop
 * whether to stop, and works out whether to restart afterwards. It then sets the date or
 * configures, and moves the default data file aside before a restart. Devices with a file system
 * are read through GetAllDatas after recording restarts; devices without one only get the default
 * file, fetched before the restart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.wijilib.actions.steps;

namespace com.zalrenex.wijilib.actions.impl
{
    public class GetDatasAction : StartRecordingAction
    {
        private GetDatas _gdParameters;
        protected List<MemoryFile> _result;
      
        public GetDatasAction(GetDatas parameters) : base(parameters)
        {
           this.setParameters(parameters);
        }

        public override void setParameters(IActionParameters parameters)
        {
            this._gdParameters = (GetDatas)parameters;
            base.setParameters(parameters);
        }

        /// <summary>
        /// Stopping is required when asked for explicitly, when a delayed start above 2 is
        /// requested (After = 3 always stops), or when Update is set and the cycle or timer must
        /// change for this state.
        /// </summary>
        public bool needToStop(BaseSensorState state)
        {
            if (this._gdParameters.StopRecording)
                return true;

            if (this._gdParameters.After > 2)
                return true;

            if (this._gdParameters.Update)
            {
                if (needToChangeCycle(state))
                    return true;
                if (needTochangeTimer(state))
                    return true;
            }
            
            return false;
        }

        public override object internalRun()
        {
            initSensor();
            this._result = new List<MemoryFile>();
            
            BaseSensorState bState = null;

            this.StartStep("Sensor state");
            bState = this.GetSensorState(true, _parameters.Update, true, false, false, true, true).InnerState as BaseSensorState;

            bool stopSensor = false;
            if (needToStop(bState))
            {
                this.StartStep("Stop recording");
                this.RecOff();
                stopSensor = true;
            }

            // Restarts when recording was stopped here and continuing or forcing is asked for, or
            // when forcing and the sensor was idle. For example, ContinueRecording with no stop
            // needed gives false, so a running sensor keeps recording untouched.
            bool start = (_gdParameters.ContinueRecording || _gdParameters.ForceRecording) && stopSensor ||
                (_gdParameters.ForceRecording && !bState.IsRecording);

            // A stopped or idle sensor may be reconfigured. A running one only gets its date set,
            // and only when the requested year is after 1970; a year after 3000 means the
            // computer's current time.
            if (stopSensor || !bState.IsRecording)
                this.configureIfNeeded(bState);
            else if (_parameters.Date.Year > 1970)
            {
                this.StartStep("Set Date");
                if (this._parameters.Date.Year > 3000)
                    this.SetDate(System.DateTime.Now);
                else
                   this.SetDate(_parameters.GetDateNow());
            }
                

            DirStruct dir = bState.getDir();
            string filename = dir.Exists(this._defaultDataName) ? this._defaultDataName : string.Empty;
            
            if(start && dir.hasFileSystem)
            {
                this.StartStep("Rename Data File");
                // filename becomes the save slot the default file was moved to, or empty, and
                // GetAllDatas uses it to know where the numbered sequence ends.
                filename = RenameDataFile(dir);
                this.WijiCom.Sleep(200);
                this.StartStep("Delete Data");
                DelData();
            }

            if (!dir.hasFileSystem && !string.IsNullOrEmpty(filename))
            {
                GetDataAndAdd(filename);
            }

            if (start)
            {
                try
                {
                    this.StartStep("Sensor recording");
                    RecOn(this._gdParameters.After);
                }
                catch (Exception ex)
                {
                    // Without a file system a failed restart is ignored, because the default file
                    // was already fetched above.
                    if (dir.hasFileSystem)
                        throw ex;
                }
            }
                

            if (dir.hasFileSystem)
            { 
                this.StartStep("Get Datas");
                GetAllDatas(_sensorName, filename, dir);
                if (_gdParameters.DeleteDatas)
                    DelDatas(filename, dir, null);
            }
           
            
            this.StopSteps();
            
            return this._result.ToArray();
        }

        protected void GetDataAndAdd(string filename)
        {
            MemoryFile mf = this.GetData(filename);
            if (mf != null)
                this._result.Add(mf);
        }

        protected void AddDatas(MemoryFile values)
        {
            this._result.Add(values);
        }

        /// <summary>
        /// Fetches the default file while it still has its default name, then save slots 00 to 31
        /// in order. The loop stops at the slot equal to filename, or, when filename is empty, at
        /// the first slot that could not be downloaded and is not in the directory. Finally it
        /// downloads every data file whose name starts with the auto-save prefix.
        /// </summary>
        private void GetAllDatas(string sensorName, string filename, DirStruct dir)
        {
            if (filename.Equals(_defaultDataName))
            {
                GetDataAndAdd(filename);
                // Clearing filename switches the loop to its stop-at-first-gap rule.
                filename = string.Empty;
            }

            int index = 0;
            // Les 32 premier fichiers si ils existe
            for (; index < 32; index++)
            {
                string isavefiles = string.Format(this._saveFilesFormat, index);
                MemoryFile values = this.GetData(isavefiles);
                if (values != null)
                {
                    this.AddDatas(values);
                }

                if (string.IsNullOrEmpty(filename) && values == null && !dir.Exists(isavefiles))
                    break;
                else if (isavefiles.Equals(filename, StringComparison.OrdinalIgnoreCase))
                    break;
            }

            if (!string.IsNullOrEmpty(dir.dirLine) && dir.GetDataFiles(_sensorName)!=null && _autoSaveFilesId!=null)
                foreach(FileStruct fs in dir.GetDataFiles(_sensorName))
                {
                    if (fs.getName() != null && _autoSaveFilesId != null && fs.getName().StartsWith(_autoSaveFilesId))
                    {
                        GetDataAndAdd(fs.getName());
                    }
                }
        }

       /// <summary>
       /// The five Update steps are added only when Update is set, and the download step is sized
       /// from YModem with 50 rather than from bto.
       /// </summary>
       public override List<StepInfos> addSteps(List<StepInfos> steps, int bto)
        {
            steps.Add(new StepInfos(bto * 3, "Getting device state"));
            if (this._gdParameters.Update)
            {
                steps.Add(new StepInfos(bto, "Stop recording if needed"));
                steps.Add(new StepInfos(bto, "Update device configuration"));
                steps.Add(new StepInfos(bto, "Calculate Cycle In Minute"));
                steps.Add(new StepInfos(bto, "Send commands to device"));
                steps.Add(new StepInfos(bto, "Refresh state"));
            }

            steps.Add(new StepInfos(bto, "Set date to sensor"));
            steps.Add(new StepInfos(bto, "Rename default data file"));
            steps.Add(new StepInfos(bto, "Delete default file"));
            steps.Add(new StepInfos(_wijiCom.YModem, 50, "ReceiveData [" + this._defaultDataName + "]"));
            if (this._gdParameters.DeleteDatas)
                steps.Add(new StepInfos(bto * 2, "Delete Datas"));

            return steps;
        }
    }
}
