/*
 * Export column that totals, for each sensor, how long the value passed the column's test within
 * each output period, and reports the total on the rows that close a period. getValue updates
 * per-sensor state on every measurement, seeding it through createSensorInfos from earlier data.
 * On a period boundary it returns the total and resets it. Boundaries come from _nextTime and the
 * created-line date methods of the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.binary.datafile;
using com.zalrenex.units;
using System.Linq.Expressions;
namespace com.zalrenex.binary.export.columns
{
   public class TimeElapsedPeriodColumn : AbstractTimePeriodColumn
    {
        /// <summary>
        /// For each sensor, the key is the total timeElapsed (totalSeconds), the value is the last time the test was validated.
        /// </summary>
       public Dictionary<Int32, MutableTriplet<TimeSpan, DateTime, bool?>> _sensorsDic = new Dictionary<Int32, MutableTriplet<TimeSpan, DateTime, bool?>>(); 
       
       
       
       
       protected TimeElapsedPeriodColumn()
       {}
       public TimeElapsedPeriodColumn(int dataType, byte probe, Test test)
            : base(dataType, probe, test)
        {
            _name = "Time elapsed when " + _name;
            
        }

        /// <summary>
        /// NaN values leave the sensor state untouched.
        /// </summary>
        public override object getValue(IExportElement file, IMeasurement rel, int i)
    {
            
            MutableTriplet<TimeSpan, DateTime, bool?> sensorInfos;
            _sensorsDic.TryGetValue(file.getSensorUid(), out sensorInfos);

            if (!double.IsNaN(rel.getDataAsDouble(i)))
            {
                // A passing value starts a new run at this time unless one is already open.
                if (_test.test(rel.getDataAsDouble(i)))
                {
                    if (sensorInfos == null)
                    {
                        sensorInfos = createSensorInfos(file, rel);
                    }

                    if (sensorInfos.Value2 != true)
                    {
                        sensorInfos.Value = rel.getTime();
                        sensorInfos.Value2 = true;                    
                    }
                }
                else
                {
                    // A failing value with state true or null closes the run and adds its length
                    // up to now to the total.
                    DateTime previousTime = DateTime.MinValue;
                    TimeSpan timeElapsedKey = TimeSpan.Zero;
                    if (sensorInfos == null)
                    {
                        sensorInfos = createSensorInfos(file, rel);
                    }

                    if (sensorInfos.Value2 != false)
                    {
                        previousTime = sensorInfos.Value;
                        timeElapsedKey = sensorInfos.Key;

                        // With an unknown state, the run start is searched for in earlier data.
                        if (sensorInfos.Value2 == null)
                        {
                            previousTime = findPreviousTime(file, rel);
                        }
                        else if (timeElapsedKey.TotalSeconds == 0) //If the time elapsed = 0 it can use the pause !
                        {
                            if (_currentTime == DateTime.MinValue) //init
                                _currentTime = rel.getTime();
                            // With nothing accumulated yet, a run is counted only from the created
                            // line before _currentTime. For example, with that line at 10:00, a
                            // run started at 09:50 that fails at 10:20 adds 20 minutes, not 30.
                            DateTime previousCreatedLineDate =  getPreviousCreatedLineDate(_currentTime);
                            if (previousTime < previousCreatedLineDate)
                            {
                                previousTime = previousCreatedLineDate;
                            }
                        }
                        // MinValue means no start was found, so the state is left unchanged.
                        if (previousTime > DateTime.MinValue)
                        {
                            sensorInfos.Key = rel.getTime() - previousTime + timeElapsedKey;// Add current time to the previous time elapsed (Time elapsed when
                            sensorInfos.Value = DateTime.MinValue; //New time elapsed -> FALSE !
                            sensorInfos.Value2 = false;
                        }
                    }
                }
            }

            // Boundary rows output the accumulated total instead of the base value and reset it to
            // zero.
            if (rel.getTime() == _nextTime || rel.getTime() == getNextCreatedLineDate(rel.getTime()))
            {
                TimeSpan timeElapsedTotalSeconds = TimeSpan.Zero;
                if (sensorInfos == null)
                {
                    sensorInfos = createSensorInfos(file, rel);
                }
                if (sensorInfos != null)
                {
                    timeElapsedTotalSeconds = sensorInfos.Key;
                    sensorInfos.Key = TimeSpan.Zero;
                    DateTime previousTime = sensorInfos.Value;
                    // An open run is counted up to the boundary but its start is kept, so it stays
                    // open into the next period. With the previous line at 10:00, a run open since
                    // 10:50 adds 10 minutes at an 11:00 boundary.
                    if (sensorInfos.Value2 == true) //Reset only if true
                    {
                        if (timeElapsedTotalSeconds.TotalSeconds == 0) //If the time elapsed = 0 it can use the pause !
                        {
                            if (_currentTime == DateTime.MinValue) //init
                                _currentTime = rel.getTime();
                            DateTime previousCreatedLineDate = getPreviousCreatedLineDate(_currentTime);
                            if (previousTime < previousCreatedLineDate)
                            {
                                previousTime = previousCreatedLineDate;
                            }
                        }
                        if (previousTime > DateTime.MinValue)
                        {
                            timeElapsedTotalSeconds = rel.getTime() - previousTime + timeElapsedTotalSeconds;// //Add current time to the previous time elapsed (Time elapsed when
                        }
                    }
                    else if (sensorInfos.Value2 == null)
                    {
                        // No data for this sensor: the empty string marks the cell as fake for
                        // isFakeValue.
                        return string.Empty;
                    }
                }
              
                // Remembered so the clamping above uses the line preceding this boundary.
                _currentTime = rel.getTime();
                return timeElapsedTotalSeconds;
            }
            
        return base.getValue(file, rel, i);
    }
        public override string getStringValue(IExportElement file, IMeasurement rel)
        {
            object value = getValue(file, rel);
            if (value is TimeSpan)
            {
                return value.ToString();
            }else
            return null;
        }
        /// <summary>
        /// Walks the measurement before rel's time plus those found from rel's time onward. For
        /// each, it keeps the first slot of this data type whose probe matches, where probe 255
        /// matches any. A switch to passing records its time, no earlier than the previous created
        /// line, and a failure clears it. If the last one passes, that time is returned, otherwise
        /// rel's own time.
        /// </summary>
        public DateTime findPreviousTime(IExportElement file, IMeasurement rel)
        {
            bool validated = false;
            DateTime previousTime = rel.getTime();
            IMeasurement[] measurements = file.getSensorExportInfos().findData(previousTime,rel.getTime(),getDataTypeProbe(),null);

            IMeasurement previousMeasurement = file.getSensorExportInfos().findPreviousData(previousTime, getDataTypeProbe(), null);
            if (previousMeasurement != null)
            {
                List<IMeasurement> all = new List<IMeasurement>(measurements.Length + 1);
                all.Add(previousMeasurement);
                all.AddRange(measurements);
                measurements = all.ToArray();
            }
            if (measurements != null && measurements.Length > 0)
            {
                DateTime previousCreatedLineDate = getPreviousCreatedLineDate(rel.getTime());
                for (int j = 0; j < measurements.Length; j++)
                {
                    IMeasurement m = measurements[j];
                    for (int i = 0; i < m.getDataTypes().Length; i++)
                    {
                        if (m.getDataTypes()[i] == DataTypeManager.getDT(getDataType()))
                        {
                            if (m.getDataTypes()[i].getProbe() == getProbe() || getProbe() == 255)
                            {
                                bool newvalidated = _test.test(m.getDataAsDouble(i));
                                if (newvalidated && !validated)
                                {
                                    if (m.getTime() > previousCreatedLineDate)
                                    {
                                        previousCreatedLineDate = m.getTime();
                                    }
                                }
                                else if (!newvalidated)
                                {
                                    previousCreatedLineDate = DateTime.MinValue;
                                   
                                }
                                validated = newvalidated;
                                break;
                            }
                        }
                    }
                }
                if (validated)
                {
                    previousTime = previousCreatedLineDate;
                }
            }

            return previousTime;
        }






       /// <summary>
       /// If in the interval there is no measurement and no previous, the time elapsed is = 0
       /// </summary>
        public MutableTriplet<TimeSpan, DateTime, bool?> createSensorInfos(IExportElement file, IMeasurement rel)
        {
            TimeSpan result = TimeSpan.Zero;
            DateTime previousTime = getPreviousCreatedLineDate(rel.getTime());
            bool validated = false;
            IMeasurement[] measurements = file.getSensorExportInfos().findData(previousTime, rel.getTime(), getDataTypeProbe(), null);
            IMeasurement previousMeasurement = file.getSensorExportInfos().findPreviousData(previousTime, getDataTypeProbe(), null);
            if (previousMeasurement != null)
            {
                List<IMeasurement> all = new List<IMeasurement>(measurements.Length + 1);
                all.Add(previousMeasurement);
                all.AddRange(measurements);
                measurements = all.ToArray();
            }
            if (measurements != null && measurements.Length > 0)
            {
                DateTime previousCreatedLineDate = getPreviousCreatedLineDate(rel.getTime());
                for (int j = 0; j < measurements.Length; j++)
                {
                    IMeasurement m = measurements[j];
                   for (int i = 0; i < m.getDataTypes().Length; i++) 
                   {
                       if (m.getDataTypes()[i].getDataType() == getDataType()) 
                       {
                            if (m.getDataTypes()[i].getProbe() == getProbe() || getProbe() == 255) 
                            {
                                bool newvalidated = _test.test(m.getDataAsDouble(i));
                                if (newvalidated && !validated)
                                {
                                    if (m.getTime() > previousCreatedLineDate)
                                    {
                                        previousCreatedLineDate = m.getTime();
                                    }
                                }
                                else if (!newvalidated)
                                {
                                    if (validated && previousCreatedLineDate != DateTime.MinValue)
                                    {
                                        if (m.getTime() > previousCreatedLineDate)
                                        {
                                            result += m.getTime() - previousCreatedLineDate;
                                        }
                                    }
                                    previousCreatedLineDate = DateTime.MinValue;
                                }
                                validated = newvalidated;
                                break;
                           }
                       }
                   }
                }
                if (validated)
                {
                    previousTime = previousCreatedLineDate;
                }
                // If the data ends failing, the start stays at the previous line date with state
                // false.
                return _sensorsDic[file.getSensorUid()] = new MutableTriplet<TimeSpan, DateTime, bool?>(result, previousTime, validated);
            }
            // No measurements gives a zero total, a start at the previous line and state null.
            return _sensorsDic[file.getSensorUid()] = new MutableTriplet<TimeSpan, DateTime, bool?>(result, previousTime, null);
        }


        public override bool isFakeValue(object o)
        {
            // Reference comparison that is true for the empty-string marker returned when a sensor
            // has no data.
            return (o == string.Empty);
        }
        public override void init()
        {
            base.init();
            // Drops all per-sensor state along with the base state.
            _sensorsDic.Clear();
        }
        public override String ToString()
        {
            return _name;
        }

    }
}
