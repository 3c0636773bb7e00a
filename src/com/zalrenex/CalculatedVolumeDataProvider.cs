/*
 * Turns the readings of one base provider into volumes by the trapezoid rule: each output is the
 * mean of two consecutive readings times the seconds between them. getAsMeasurementArray does the
 * whole pass once, optionally keeping a running total and cutting intervals at aggregation period
 * boundaries. It then wraps the result in a single-channel provider that the query methods forward
 * to. The channel's type is an AdvancedDataTypeProbe over data type id 39 with the base probe
 * number, while device, serial, version and the two date setters go to the base provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.zalrenex
{
    /// <summary>
    /// Wraps one base provider and exposes the running volume of its readings as a single value
    /// channel. The result is built lazily on first use and cached, so each query that uses
    /// _createdDp calls getAsMeasurementArray first, because _createdDp stays null until then.
    /// </summary>
    public class CalculatedVolumeDataProvider : IOneDataProvider, IDataFilterProvider
    {
        protected IOneDataProvider _baseDp = null;
        /// <summary>
        /// Null until the first build; afterwards holds the final series, which is the aggregated
        /// one when the filter aggregates.
        /// </summary>
        protected IMeasurement[] _measurements = null;
        /// <summary>
        /// Built together with _measurements; every forwarding query reads from it.
        /// </summary>
        protected IOneDataProvider _createdDp = null;
        protected string _name = null;
        private VolumeFilterDefinition _filter = null;
        /// <summary>
        /// Built once in the constructor; it is the only type this provider answers to.
        /// </summary>
        private IDataTypeProbe _filterDt = null;
        protected string _device = null;

        public CalculatedVolumeDataProvider(string name, IOneDataProvider basedp, VolumeFilterDefinition filter)
        {
            _name = name;
            _baseDp = basedp;
            this._filter = filter;

            // getDt caches by filter group and base id, so providers with the same filter group
            // and base probe share one probe instance.
            _filterDt = AdvancedDataTypeProbe.getDt(DataTypeProbe.get(39, _baseDp.getDataTypeProbe().getProbe()), filter);
        }

        public IMeasurement[] getAsMeasurementArray()
        {
            if (_measurements == null)
            {
                IMeasurement prev = null;
                List<IMeasurement> measurements = new List<IMeasurement>();

                DateTime date = DateTime.MinValue;
                date = _baseDp.getDateAfter(date);

                double prevVal = double.NaN;
                double val = double.NaN;
                double resultVal = 0;

                // Without aggregation nextDate stays at DateTime.MaxValue, so the boundary loop
                // below never runs and _filter.Aggregation is never read there.
                DateTime nextDate = DateTime.MaxValue;

                // getDateAfter returns DateTime.MinValue once there are no more dates, so an empty
                // base provider yields an empty series.
                while (date != DateTime.MinValue)
                {
                    if (prev == null) // First loop
                    {
                        val = _baseDp.getDoubleValueAt(date);
                        // This first measurement is never added to the output; it only marks where
                        // the first interval starts.
                        prev = new Measurement(date, this, new object[] { val });

                        if (_filter.IsAggregation)
                            nextDate = TimePeriodUtilities.getNextDate(date, _filter.Aggregation.PeriodType, _filter.Aggregation.getReferenceDate(), _filter.Aggregation.PeriodCount);
                    }
                    else
                    {
                        val = _baseDp.getDoubleValueAt(date);

                        bool foundNextDataPoint = false;

                        // Emits one marker for each aggregation boundary passed since the last
                        // output, so no interval spans a period edge.
                        while (nextDate < date)
                        {
                            // The boundary is moved one second forward; if that lands exactly on
                            // the reading's date, the marker stands in for the reading and no
                            // separate point is added below.
                            nextDate = nextDate.AddSeconds(1);
                            if (nextDate == date)
                                foundNextDataPoint = true;

                            // Example: prevVal 10, val 20 and 60 seconds since the last output
                            // give (20 + 10) / 2 * 60 = 900. The two raw readings are used for the
                            // whole span, not values interpolated at the boundary.
                            double vol = (val + prevVal) / 2 * (nextDate - prev.getTime()).TotalSeconds;
                            // With IsInfinite each value is a running total; otherwise each output
                            // holds only its own interval's volume.
                            if (_filter.IsInfinite)
                                vol += resultVal;

                            resultVal = vol;

                            // Timestamped back at the boundary itself; becoming prev makes the
                            // next interval start there.
                            IMeasurement postMarker = new Measurement(nextDate.AddSeconds(-1), this, new object[] { vol });
                            measurements.Add(postMarker);
                            prev = postMarker;

                            // Setting next values
                            nextDate = TimePeriodUtilities.getNextDate(nextDate, _filter.Aggregation.PeriodType, _filter.Aggregation.getReferenceDate(), _filter.Aggregation.PeriodCount);
                        }

                        // The usual case: one output at the reading's date, covering the time
                        // since the previous output.
                        if (!foundNextDataPoint)
                        {
                            double vol = (val + prevVal) / 2 * (date - prev.getTime()).TotalSeconds;
                            if (_filter.IsInfinite)
                                vol += resultVal;
                            resultVal = vol;

                            IMeasurement newv = new Measurement(date, this, new object[] { vol });
                            measurements.Add(newv);
                            prev = newv;
                        }
                    }

                    // prevVal is updated only after both kinds of output, because both use the
                    // reading before this one.
                    prevVal = val;
                    date = _baseDp.getDateAfter(date);
                }

                _measurements = measurements.ToArray();

                // Index 0 picks the only column of the SimpleDataProvider, which is built from
                // this provider's own type list.
                _createdDp = new RestrictToOneDataProvider(_name, new SimpleDataProvider(this.getDataTypesProbes(), _measurements), 0);

                // Aggregation runs over the values just built, and its output replaces
                // _measurements, so callers never see the pre-aggregation array.
                if (_filter.IsAggregation)
                {
                    _createdDp = _filter.Aggregation.createProvider(_createdDp);
                    _createdDp.setName(_name);
                    _measurements = _createdDp.getAsMeasurementArray();
                }
            }
            
            return _measurements;
        }

        public IDataProvider[] getChildsDataProviders()
        {
            IDataProvider[] childs = new IDataProvider[1];
            childs[0] = _baseDp;
            return childs;
        }

        public int getDataCount()
        {
            getAsMeasurementArray();
            return _createdDp.getDataCount();
        }

        public int getDataIndice(IDataTypeProbe type)
        {
            // Matching goes through AdvancedDataTypeProbe.equals, so null or the base provider's
            // own type gives -1.
            if (type == null || !type.equals(getDataTypeProbe()))
                return -1;
            return 0;
        }

        public IDataTypeProbe getDataTypeProbe()
        {
            return _filterDt;
        }

        public IDataTypeProbe[] getDataTypesProbes()
        {
            return new IDataTypeProbe[] { getDataTypeProbe() };
        }

        public DateTime getDateAfter(DateTime date)
        {
            getAsMeasurementArray();
            return _createdDp.getDateAfter(date);
        }

        public DateTime getDateAfter(DateTime date, IDataTypeProbe dtp)
        {
            // Other types get DateTime.MinValue, the same value that signals the end of data.
            if (getDataIndice(dtp) != 0)
                return DateTime.MinValue;

            return getDateAfter(date);
        }

        public string getDevice()
        {
            // A device set by setDevice takes precedence; otherwise the base provider's device is
            // reported.
            if (this._device != null)
                return this._device;

            return _baseDp.getDevice();
        }

        public string getDeviceName()
        {
            return _baseDp.getDeviceName();
        }

        public string getDeviceSn()
        {
            return _baseDp.getDeviceSn();
        }

        public double getDoubleValueAt(DateTime date)
        {
            getAsMeasurementArray();
            return _createdDp.getDoubleValueAt(date);
        }

        public double getDoubleValueAt(DateTime date, IDataTypeProbe type)
        {
            getAsMeasurementArray();
            // A type other than _filterDt gives NaN.
            if (!this.getDataTypeProbe().equals(type))
                return double.NaN;
            return _createdDp.getDoubleValueAt(date);
        }

        public IEnumerable<Doublet<DateTime, double>> getDoubleValueEnumerator()
        {
            getAsMeasurementArray();
            return _createdDp.getDoubleValueEnumerator();
        }

        public double[] getDoubleValuesAt(DateTime date)
        {
            getAsMeasurementArray();
            return _createdDp.getDoubleValuesAt(date);
        }

        public IEnumerable<Doublet<DateTime, double[]>> getDoubleValuesEnumerator()
        {
            getAsMeasurementArray();
            return _createdDp.getDoubleValuesEnumerator();
        }

        public DateTime getFileCreatedDate()
        {
            return _baseDp.getFileCreatedDate();
        }

        public DateTime getFirstDataDate()
        {
            getAsMeasurementArray();
            return _createdDp.getFirstDataDate();
        }

        public DateTime getFirstDataDate(IDataTypeProbe dtp)
        {
            getAsMeasurementArray();
            // Any other type gets DateTime.MinValue, as in getDateAfter.
            if (!this.getDataTypeProbe().equals(dtp))
                return DateTime.MinValue;
            return _createdDp.getFirstDataDate();
        }

        public DateTime getLastDataDate()
        {
            getAsMeasurementArray();
            return _createdDp.getLastDataDate();
        }

        public DateTime getLastDataDate(IDataTypeProbe dtp)
        {
            getAsMeasurementArray();
            if (!this.getDataTypeProbe().equals(dtp))
                return DateTime.MinValue;
            return _createdDp.getLastDataDate();
        }

        public string getName()
        {
            return _name;
        }

        public IOneDataProvider[] getOneDataProviders()
        {
            IOneDataProvider[] res = new IOneDataProvider[1];
            res[0] = this;
            return res;
        }

        public int getRecordsCount()
        {
            getAsMeasurementArray();
            return _createdDp.getRecordsCount();
        }

        public DateTime getRetrievalDate()
        {
            return _baseDp.getRetrievalDate();
        }

        public string getSpecialFunctions()
        {
            // Puts this provider's marker in front of the base's: base "X" gives "CVOL~X", and an
            // empty base gives just "CVOL".
            string baseSpecialFunctions = _baseDp.getSpecialFunctions();
            if (baseSpecialFunctions.Length > 0)
                return "CVOL~" + baseSpecialFunctions;
            return "CVOL";
        }

        public object getValueAt(DateTime date)
        {
            getAsMeasurementArray();
            return _createdDp.getValueAt(date);
        }

        public object getValueAt(DateTime date, IDataTypeProbe type)
        {
            getAsMeasurementArray();
            // Other types give null.
            if (!this.getDataTypeProbe().equals(type))
                return null;
            return _createdDp.getValueAt(date);
        }

        public IEnumerable<Doublet<DateTime, object>> getValueEnumerator()
        {
            getAsMeasurementArray();
            return _createdDp.getValueEnumerator();
        }

        public object[] getValuesAt(DateTime date)
        {
            getAsMeasurementArray();
            return _createdDp.getValuesAt(date);
        }

        public IEnumerable<Doublet<DateTime, object[]>> getValuesEnumerator()
        {
            getAsMeasurementArray();
            return _createdDp.getValuesEnumerator();
        }

        public int getVersionNumber()
        {
            return _baseDp.getVersionNumber();
        }

        public IDataProvider resetCache()
        {
            // Ignoring, because it's not added as a regular device of the meter
            return this;
        }

        /// <summary>
        /// Forwarded to the base provider; like the other setters it returns this so calls can be
        /// chained.
        /// </summary>
        public IDataProvider setFileCreatedDate(DateTime value)
        {
            _baseDp.setFileCreatedDate(value);
            return this;
        }

        public IDataProvider setName(string value)
        {
            // Only the stored name changes; a _createdDp that is already built keeps the name it
            // was given.
            this._name = value;
            return this;
        }

        public IDataProvider setRetrievalDate(DateTime value)
        {
            _baseDp.setRetrievalDate(value);
            return this;
        }

        public IDataProvider setDevice(string device)
        {
            this._device = device;
            return this;
        }

        /// <summary>
        /// Returns the filter given to the constructor; the probe in _filterDt keeps whichever
        /// clone getDt cached for this group and base id.
        /// </summary>
        public IFilterDefinition getFilterDefinition()
        {
            return _filter;
        }
    }
}
