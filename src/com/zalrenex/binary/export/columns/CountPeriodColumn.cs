/*
 * Counts, per sensor and time period, how many times a Test on one data type and probe turns from
 * failing to passing. _sensorsDic keys each sensor uid to a pair holding the count so far and the
 * last test result, with null meaning no data seen. createSensorInfos rebuilds that pair from
 * stored data when a sensor has none. getValue updates it on every usable sample and emits the
 * count as a double when the measurement time equals the period end, and init clears all state.
 */
using System;
using System.Collections.Generic;


namespace com.zalrenex.binary.export.columns
{
    public class CountPeriodColumn : AbstractTimePeriodColumn
    {
        /// <summary>
        /// When set, a period that closes while the test still passes makes the next period start
        /// at 1, so a run spanning the boundary counts in both periods.
        /// </summary>
        protected bool _separatePeriodCount;

        public bool getSeparatePeriodCount()
        {
            return _separatePeriodCount;
        }

        public void setSeparatePeriodCount(bool value)
        {
            _separatePeriodCount = value;
        }

        /// <summary>
        /// Key is the number of false-to-true edges in the current period, and Value is the last
        /// test result or null.
        /// </summary>
        public Dictionary<int, Doublet<int, bool?>> _sensorsDic = new Dictionary<int, Doublet<int, bool?>>();

        protected CountPeriodColumn()
        {
        }

        public CountPeriodColumn(int dataType, byte probe, Test test)
            : base(dataType, probe, test)
        {
            _name = h.ap(20656) + _name;
            _innerType = typeof(double);
        }

        public override object getValue(IExportElement file, IMeasurement rel, int i)
        {
            var sensor = null as Doublet<int, bool?>;
            if (!(_sensorsDic.TryGetValue(file.getSensorUid(), out sensor)))//true if the sensor exists in the dictionary
                sensor = null;
            var dData = rel.getDataAsDouble(i);
            if (!double.IsNaN(dData))//data are usable
            {
                if (_test.test(dData))
                {
                    if (sensor == null)//new period, create it
                        sensor = createSensorInfos(file, rel);
                    // Only a change from false or null to true counts, so results false, true,
                    // true, false, true give 2.
                    if (sensor.Value != true)
                    {
                        sensor.Key++;
                        sensor.Value = true;
                    }
                }
                else
                {
                    if (sensor == null)//new period, create it
                        sensor = createSensorInfos(file, rel);
                    if (sensor.Value != false)
                    {
                        sensor.Value = false;
                    }
                }
            }
            if (rel.getTime() == _nextTime)// period end, send back data and prepare other
            {
                int val = 0;
                if (sensor == null)//create empty period
                    sensor = createSensorInfos(file, rel);
                _currentTime = rel.getTime();
                if (sensor != null)
                {
                    // With no stored data and no usable sample, Value stays null and the period
                    // gives an empty string, which isFakeValue treats as fake.
                    if (!sensor.Value.HasValue)
                        return string.Empty;
                    val = sensor.Key;
                    // Value is kept across the reset, so without _separatePeriodCount a run still
                    // passing at the boundary is not counted again in the next period.
                    sensor.Key = 0;
                    if (_separatePeriodCount && sensor.Value == true)
                        sensor.Key = 1;
                }
                return (double)val;
            }
            return base.getValue(file, rel, i);
        }

        public override string getStringValue(IExportElement file, IMeasurement rel)
        {
            var val = this.getValue(file, rel);
            if (val is double)
            {
                double dval = (double)val;
                return dval.ToString(_dataFormatProvider);
            }
            return null;
        }

        public Doublet<int, bool?> createSensorInfos(IExportElement file, IMeasurement rel)
        {
            var start = getPreviousCreatedLineDate(rel.getTime());
            int count = 0;
            // Starting from false makes a first passing sample count as an edge.
            bool last = false;
            var pd = file.getSensorExportInfos().findData(start, rel.getTime(), getDataTypeProbe(), null);
            var pdd = file.getSensorExportInfos().findPreviousData(start, getDataTypeProbe(), null);
            if (pdd != null)
            {
                //put the element in the beginning of the array without creating multi array. convert it to list.
                var list = new List<IMeasurement>(pd.Length + 1) { pdd };
                list.AddRange(pd);
                pd = list.ToArray();
            }
            if (pd != null && pd.Length > 0)
            {
                for (int j = 0; j < pd.Length; j++)
                {
                    var p = pd[j];
                    for (int n = 0; n < p.getDataTypes().Length; n++)
                    {
                        // Matches type and probe through the column's IDataTypeProbe and uses only
                        // the first matching slot of each measurement.
                        if (getDataTypeProbe().equals(p.getDataTypes()[n].getDataType(), (byte)p.getDataTypes()[n].getProbe()))
                        {
                            bool val = _test.test(p.getDataAsDouble(n));
                            if (val && !last)
                                count++;
                            last = val;
                            break;
                        }
                    }
                }
                // Stores the rebuilt pair under the sensor uid, replacing any earlier one, and
                // returns that instance for getValue to update.
                return _sensorsDic[file.getSensorUid()] = new Doublet<int, bool?>(count, last);
            }
            else
            {

                return _sensorsDic[file.getSensorUid()] = new Doublet<int, bool?>(count, null);
            }
        }

        public override bool isFakeValue(object o)
        {
            return string.Empty.Equals(o);
        }

        public override void init()
        {
            base.init();
            _sensorsDic.Clear();
        }
    }
}
