/*
 * Aggregates one data type and probe per sensor over time periods, giving the sum, mean (MOY),
 * minimum or maximum when a measurement's time reaches the period end. _sensorsDic keys each
 * sensor uid to a pair holding a sample count and a running aggregate. createSensorInfos seeds
 * that pair from stored data when a sensor has none. getValue folds in each usable sample, then
 * emits the result and resets the pair at the period end, and init clears all sensors.
 */
using System;
using System.Collections.Generic;


namespace com.zalrenex.binary.export.columns
{
    public class AggregationColumn : AbstractTimePeriodColumn
    {
        public enum AggregationType
        {
            SUM,
            MOY,
            MIN,
            MAX,
        }

        protected AggregationType _type;

        public AggregationType getAggregationType()
        {
            return _type;
        }

        public void setAggregationType(AggregationType value)
        {
            _type = value;
        }

        protected AggregationColumn() : base() { }

        public AggregationColumn(int dataType, byte probe, AggregationType type)
            : base(dataType, probe, null)
        {
            _name = h.ap(20701) + _name;
            _innerType = typeof(double);

            _type = type;
        }

        /// <summary>
        /// Key counts folded samples and Value holds the running aggregate, with NaN meaning
        /// nothing usable yet.
        /// </summary>
        public Dictionary<int, Doublet<int, double>> _sensorsDic = new Dictionary<int, Doublet<int, double>>();

        public override object getValue(IExportElement file, IMeasurement rel, int i)
        {
            var sensor = null as Doublet<int, double>;
            if (!(_sensorsDic.TryGetValue(file.getSensorUid(), out sensor)))//true if the sensor exists in the dictionary
                sensor = null;
            // A NaN sample is left out of the fold but still reaches the period-end check below.
            var dData = rel.getDataAsDouble(i);
            if (!double.IsNaN(dData))//data are usable
            {
                if (sensor == null)//new period, create it
                    sensor = createSensorInfos(file, rel);
                sensor.Key++;
                if (_type == AggregationType.MIN)
                {
                    if (double.IsNaN(sensor.Value) || sensor.Value > dData)
                        sensor.Value = dData;
                }
                else if (_type == AggregationType.MAX)
                {
                    if (double.IsNaN(sensor.Value) || sensor.Value < dData)
                        sensor.Value = dData;
                }
                else
                {
                    // For SUM and MOY a NaN aggregate means no sample yet, so the first sample
                    // replaces it instead of being added to NaN.
                    if (double.IsNaN(sensor.Value))
                        sensor.Value = dData;
                    else
                        sensor.Value += dData;
                }
            }
            if (rel.getTime() == _nextTime)// period end, send back data and prepare other
            {
                double val = 0;
                // A period that ends with no state for this sensor is seeded from stored data,
                // which may still leave NaN.
                if (sensor == null)//create empty period
                    sensor = createSensorInfos(file, rel);
                _currentTime = rel.getTime();
                if (sensor != null)
                {
                    //calcul
                    if (double.IsNaN(sensor.Value))
                        return string.Empty;
                    // For MOY, samples 2, 4 and 9 leave Value 15 and Key 3, so 15 / 3 = 5 is
                    // returned.
                    val = sensor.Value;
                    if (_type == AggregationType.MOY)
                        val /= sensor.Key;
                    //prepare
                    sensor.Key = 0;
                    // SUM and MOY reset to 0 rather than NaN, so a later period with no samples
                    // returns 0, or NaN for MOY, not an empty string; MIN and MAX reset to NaN.
                    sensor.Value = (_type == AggregationType.MIN || _type == AggregationType.MAX) ? double.NaN : 0;
                }
                return val;
            }
            return base.getValue(file, rel, i);
        }
        public override string getStringValue(IExportElement file, IMeasurement rel)
        {
            // Only a double is formatted with _dataFormatProvider; the empty string of a period
            // without data, or any other result, gives null.
            var val = this.getValue(file, rel);
            if (val is double)
            {
                double dval = (double)val;
                return dval.ToString(_dataFormatProvider);
            }
            return null;
        }

        public Doublet<int, double> createSensorInfos(IExportElement file, IMeasurement rel)
        {
            // Rebuilds state from the previous created line up to this measurement, so a sensor
            // first seen mid-period still aggregates earlier values.
            var start = getPreviousCreatedLineDate(rel.getTime());
            int count = 0;
            double sum = 0;
            var pd = file.getSensorExportInfos().findData(start, rel.getTime(), getDataTypeProbe(), null);
            // The last measurement before start, if any, is put first and folded in with the rest.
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
                        // Only the first slot matching this column's type and probe is used per
                        // measurement, and break ends the scan.
                        if (p.getDataTypes()[n].equals(getDataType(), getProbe()))
                        {
                            count++;
                            double d = p.getDataAsDouble(n);
                            // For MIN and MAX the first matched value replaces the zero start, so
                            // values 5, 3 and 8 give a MIN of 3 rather than 0.
                            if (_type == AggregationType.MIN)
                                sum = count == 1 ? d : Math.Min(sum, d);
                            else if (_type == AggregationType.MAX)
                                sum = count == 1 ? d : Math.Max(sum, d);
                            else
                                sum += d;
                            break;
                        }
                    }
                }
                // Replaces any state stored for this sensor uid and returns that instance, which
                // getValue then updates.
                return _sensorsDic[file.getSensorUid()] = new Doublet<int, double>(count, sum);
            }
            else
            {

                // With no stored data the aggregate starts as NaN, which getValue reads as no
                // sample yet.
                return _sensorsDic[file.getSensorUid()] = new Doublet<int, double>(count, double.NaN);
            }
        }

        public override bool isFakeValue(object o)
        {
            // An empty string is what getValue returns for a period without usable data.
            return string.Empty.Equals(o);
        }

        public override void init()
        {
            base.init();
            // Drops all per-sensor state so the next run starts from empty periods.
            _sensorsDic.Clear();
        }
    }
}
