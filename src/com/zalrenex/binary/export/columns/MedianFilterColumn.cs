/*
 * Computes, per sensor and time period, the median of one data type and probe. _sensorsDic keys
 * each sensor uid to a pair holding a sample count and a list of samples. createSensorInfos fills
 * the pair from stored data when a sensor has no entry. getValue appends each usable sample and,
 * when the measurement time equals the period end, sorts the list, returns its median and empties
 * it, and init clears all sensors.
 */
using System;
using System.Collections.Generic;


namespace com.zalrenex.binary.export.columns
{
    public class MedianFilterColumn : AbstractTimePeriodColumn
    {
        /// <summary>
        /// For an even sample count, chooses the lower of the two middle values instead of their
        /// mean.
        /// </summary>
        private bool _medianFirstValue;
        public bool getIsMedianFirst()
        {
            return _medianFirstValue;
        }
        public void setIsMedianFirst(bool value)
        {
            _medianFirstValue = value;
        }

        protected MedianFilterColumn() : base() { }

        public MedianFilterColumn(int dataType, byte probe)
            : base(dataType, probe, null)
        {
            _name = h.ap(20630) + _name;
            _innerType = typeof(double);
        }

        public Dictionary<int, Doublet<int, List<double>>> _sensorsDic = new Dictionary<int, Doublet<int, List<double>>>();

        public override object getValue(IExportElement file, IMeasurement rel, int i)
        {
            var sensor = null as Doublet<int, List<double>>;
            if (!(_sensorsDic.TryGetValue(file.getSensorUid(), out sensor)))//true if the sensor exists in the dictionary
                sensor = null;
            var dData = rel.getDataAsDouble(i);
            if (!double.IsNaN(dData))//data are usable
            {
                if (sensor == null)//new period, create it
                    sensor = createSensorInfos(file, rel);
                sensor.Key++;
                // The list is null when createSensorInfos found no stored data, so it is created
                // on the first usable sample.
                if (sensor.Value == null)
                    sensor.Value = new List<double>();
                sensor.Value.Add(dData);
            }
            if (rel.getTime() == _nextTime)// period end, send back data and prepare other
            {
                double val = 0;
                if (sensor == null)//create empty period
                    sensor = createSensorInfos(file, rel);
                _currentTime = rel.getTime();
                if (sensor != null)
                {
                    //calcul
                    if (sensor.Value == null || sensor.Value.Count == 0)
                        return string.Empty;
                    // Sorts the stored list in place, and the list is cleared below. With an odd
                    // count the middle element is taken, so 5 values give index 2.
                    sensor.Value.Sort();
                    if (sensor.Value.Count % 2 == 1)
                        val = sensor.Value[(sensor.Value.Count - 1) / 2];
                    else
                    {
                        // With an even count, sorted values 1, 3, 7, 10 give 3 when
                        // _medianFirstValue is set and (3 + 7) / 2 = 5 otherwise.
                        if (_medianFirstValue)
                            val = sensor.Value[(sensor.Value.Count - 2) / 2];
                        else
                            val = (sensor.Value[(sensor.Value.Count - 2) / 2] + sensor.Value[sensor.Value.Count / 2]) / 2;
                    }
                    //prepare
                    sensor.Key = 0;
                    // Clearing keeps the list object, so a later period with no samples reaches
                    // Count == 0 and returns an empty string.
                    sensor.Value.Clear();
                }
                return val;
            }
            return base.getValue(file, rel, i);
        }
        public override string getStringValue(IExportElement file, IMeasurement rel)
        {
            // Only a double result is formatted with _dataFormatProvider; the empty string of a
            // period without samples becomes null.
            var val = this.getValue(file, rel);
            if (val is double)
            {
                double dval = (double)val;
                return dval.ToString(_dataFormatProvider);
            }
            return null;
        }

        public Doublet<int, List<double>> createSensorInfos(IExportElement file, IMeasurement rel)
        {
            // Collects samples from the previous created line up to this measurement, so a sensor
            // first seen mid-period still includes earlier values.
            var start = getPreviousCreatedLineDate(rel.getTime());
            int count = 0;
            var sum = new List<double>();
            var pd = file.getSensorExportInfos().findData(start, rel.getTime(), getDataTypeProbe(), null);
            // The last measurement before start, if any, is put first and its value joins the
            // list.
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
                        // Takes only the first matching slot per measurement, so each measurement
                        // adds at most one value.
                        if (p.getDataTypes()[n].equals(getDataType(), getProbe()))
                        {
                            count++;
                            sum.Add(p.getDataAsDouble(n));
                            break;
                        }
                    }
                }
                return _sensorsDic[file.getSensorUid()] = new Doublet<int, List<double>>(count, sum);
            }
            else
            {

                // A null list marks that no stored data was found; getValue creates a list when a
                // sample arrives.
                return _sensorsDic[file.getSensorUid()] = new Doublet<int, List<double>>(count, null);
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
