/*
 * Runs a continuous temperature calibration session on one sensor until the action is cancelled.
 * internalRun repeatedly sends the calibration measurement command and parses the reply into the
 * TempSensorState held by the DeviceState. Each usable reading is wrapped in a Measurement and
 * passed to the Calibration parameters' event. Between readings it sends keep-alive characters.
 * When the link drops, it reconnects and resumes. Any exception ends the session and is reported
 * through the same event, carrying the exception instead of a measurement.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.wijilib.actions.steps;
using com.zalrenex.wijilib.objects;
using com.zalrenex.wijilib.Languages;

namespace com.zalrenex.wijilib.actions.impl
{
    internal class CalibrationAction : BaseAction
    {
        /// <summary>
        /// Set by setParameters and read for MeasureInterval and for raising events, so
        /// setParameters must run before internalRun.
        /// </summary>
        private Calibration _parameters;
        
        public override void setParameters(IActionParameters parameters)
        {
            _parameters = (Calibration)parameters;
        }

        public override object internalRun()
        {
            // The parsed temperatures land in this state's InnerState, so the same ds instance
            // must be reused for every interpretDatas call below.
            DeviceState ds = GetSensorState(true, false, false, false, false, false, false);
            double[] temperatures = null;
            TempSensorState tempSensorState = (TempSensorState)ds.InnerState;
            // Starts true because the sensor is assumed connected when the action begins; after
            // that it holds the result of the last reconnect attempt.
            bool connected = true;
            try
            {
                while (!_cancel)
                {
                    // Fetched on every outer pass, so a language change between reconnects is
                    // picked up.
                    string str = getCurrentLanguage().getCommand(Commands.CalibrationMeasurementList);

                    if (connected)
                    {
                        bool keepGoing = true;
                        while (keepGoing && !_cancel)
                        {
                            // The deadline is taken before the command is sent, so the command's
                            // own duration counts toward the interval.
                            DateTime nextMeasureTime = DateTime.Now.AddSeconds(_parameters.MeasureInterval);
                            CommandResult commandResult = _wijiCom.SendAndGetResult(str, 1500, true, new string[0]);
                            // Clears the previous reading so a reply with no values cannot leave
                            // stale temperatures in CurrentTemperatures.
                            tempSensorState.initTemperatures();
                            // Fewer than one interpreted value is treated as a lost link: the
                            // inner loop ends and the outer loop tries to reconnect.
                            if (ds.interpretDatas("Calibration", commandResult.ReceivedMessage) < 1)
                            {
                                break;
                            }

                            temperatures = tempSensorState.CurrentTemperatures;

                            if (temperatures.Length != 0)
                            {
                                // Only the first value is tested, so a pair with a valid first
                                // reading and a NaN second reading is still reported.
                                if (!double.IsNaN(temperatures[0]))
                                {
                                    this.OnCalibrationMeasureReceived(this._sensorName, temperatures);
                                }
                            }

                            // Keeps the link alive until less than 500 ms remain before the next
                            // reading; with a 5 s interval this allows at most nine 500 ms sleeps,
                            // each followed by a send.
                            while (!_cancel && DateTime.Now.AddMilliseconds(500.0) < nextMeasureTime)
                            {
                                _wijiCom.Sleep(500);
                                // Any result other than 1 from the keep-alive send ends measuring
                                // and leads to a reconnect attempt.
                                keepGoing = (_wijiCom.Send(string.Empty, false, new string[] { "\n" }) == 1);
                            }

                            if (!keepGoing)
                            {
                                break;
                            }
                        }

                        if (_cancel)
                        {
                            // Puts the sensor to sleep only on cancellation; a broken link skips
                            // this and goes straight to reconnecting.
                            _wijiCom.SleepSensor();
                        }
                    }

                    if (_cancel) continue;

                    // If this fails, connected stays false and the next pass skips measuring and
                    // tries to connect again.
                    connected = _wijiCom.connectToSensor(_sensorName, _wijiCom.ComTimeout);
                }
            }
            catch (Exception ex)
            {
                this.OnCalibrationErrorReceived(this._sensorName, ex);
            }
            return true;
        }

        private void OnCalibrationMeasureReceived(string sensorName, double[] value)
        {
            var values = Measurement.oneTempDataType;

            // The data type is chosen by reading count: one value uses the single-temperature
            // type, and two or more use the two-temperature type.
            if (value.Length > 1)
                values = Measurement.twoTempsDatatype;

            object[] finalValues = new object[value.Length];
            // Copies the doubles into an object array, boxing each one, which is the form the
            // Measurement constructor takes.
            Array.Copy(value, finalValues, finalValues.Length);
            // The array is created before the Measurement so the data provider can hold it, and
            // slot 0 then receives the new Measurement.
            var measurements = new IMeasurement[1];
            measurements[0] = new Measurement(DateTime.Now, new SimpleDataProvider(values, measurements), finalValues);

            _parameters.OnCalibrationReceivedEvent(new CalibrationReceivedEvent(sensorName, measurements[0]));
        }

        private void OnCalibrationErrorReceived(string sensorName, Exception ex)
        {
            _parameters.OnCalibrationReceivedEvent(new CalibrationReceivedEvent(sensorName, ex));
        }

        public override List<StepInfos> addSteps(List<StepInfos> steps, int normalTime)
        {
            // Adds no progress steps and returns the list unchanged.
            return steps;
        }
    }
}
