using System;
using System.Collections.Generic;

namespace com.zalrenex
{
    /// <summary>
    /// Data provider wich takes one data provider and explore further the reserved YDR format for displaying from RemoteCom8
    /// to produce the drifting of the measurements.
    /// </summary>
    public class OneDriftDataProvider : RestrictToOneDataProvider, IDataFilterProvider
    {
        /// <summary>
        /// Definition of the filter
        /// </summary>
        private DriftFilterDefinition _definition;
        /// <summary>
        /// Base data provider
        /// </summary>
        private IOneDataProvider _oneProvider;
        /// <summary>
        /// Type to be filtered
        /// </summary>
        private IDataTypeProbe _filterDt;

        protected long _first;
        protected int _currentDriftOffset;
        protected InnerDrift _currentDrift;
        protected List<InnerDrift> _innerDrifts;
        protected string _device;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="name">Name of the data provider</param>
        /// <param name="baseProvider">Base data provider</param>
        /// <param name="definition">Filter definition</param>
        public OneDriftDataProvider(string name, IOneDataProvider baseProvider, DriftFilterDefinition definition)
            : base(name, baseProvider, 0)
        {
            _definition = definition;
            _oneProvider = baseProvider;
            _filterDt = AdvancedDataTypeProbe.getDt(baseProvider.getDataTypeProbe(), definition);
        }

        /// <summary>
        /// Get the created unique DataTypeProbe
        /// </summary>
        /// <returns>The created unique DataTypeProbe</returns>
        public override IDataTypeProbe getDataTypeProbe()
        {
            return _filterDt;
        }

        /// <summary>
        /// Just a bypass to the getDoubleValueAt operator, for convenience
        /// </summary>
        /// <param name="date">Date where the value should be retrieved.</param>
        public override object getValueAt(DateTime date)
        {
            return getDoubleValueAt(date);
        }

        protected List<InnerDrift> getInnerDrifts()
        {
            if (_innerDrifts == null)
            {
                // Drift segments are anchored to the source's first data date; earlier dates get
                // no drift.
                _first = _oneDataProvider.getFirstDataDate().Ticks;
                _innerDrifts = InnerDrift.fromDoublets(_definition.Offset, _oneDataProvider.getFirstDataDate(), _definition.IsFixedDrift);
                // The search cursor starts at the first segment; fromDoublets always returns at
                // least one.
                _currentDrift = _innerDrifts[0];
                _currentDriftOffset =0;
            }
            return _innerDrifts;
        }

        /// <summary>
        /// Computes the offset at a certain data, by using a dichomotically search for faster results.
        /// </summary>
        /// <param name="date">Date where the drift should be evaluated</param>
        /// <returns>Offset of the drift</returns>
        public double getOffsetAt(DateTime date)
        {
            getInnerDrifts();
            long tick = date.Ticks;
            // Dates before the first data date get a drift of 0.
            if (tick < _first)
                return 0;

            InnerDrift currentDrift = _currentDrift;
            int currentOffset = -1;
            int d1 = 0;
            int d2 = _innerDrifts.Count;
            // The last matching segment is tried first, so sequential reads skip the search. The
            // search window is then narrowed to the side the tick lies on.
            int res = currentDrift.CompareTo(tick);
            if (res == 0)
            {
                return currentDrift.getOffsetAt(tick);
            }
            else if (res < 0)
            {
                d2 = _currentDriftOffset;
            }
            else
            {
                d1 = _currentDriftOffset;
            }

            // Binary search over segments ordered by time; a hit moves the cursor to that segment.
            while (d2 > d1)
            {
                currentOffset = (d2 + d1) / 2;
                currentDrift = _innerDrifts[currentOffset];
                res = currentDrift.CompareTo(tick);
                if (res < 0)
                    d2 = currentOffset;
                else if (res > 0)
                    d1 = currentOffset + 1;
                else
                {
                    _currentDrift = currentDrift;
                    _currentDriftOffset = currentOffset;
                    return currentDrift.getOffsetAt(tick);
                }
            }
            // No segment covers the tick, so the cursor is reset and no drift is applied.
            _currentDriftOffset = 0;
            _currentDrift = _innerDrifts[0];
            return 0;
        }

        /// <summary>
        /// Retrieving the string representation of the special functions that were applied on this Dataprovider.
        /// </summary>
        /// <returns>function name</returns>
        public override string getSpecialFunctions()
        {
            string res = _dataProvider.getSpecialFunctions();
            if (res.Length > 0)
                return _definition.getGroup() + "~" + res;
            else
            {
                return _definition.getGroup();
            }
        }

        /// <summary>
        /// Retreives the double value at a certain date. If the value is not available, then it returns
        /// double.NaN
        /// </summary>
        /// <param name="date">Date where the value should be retrieved.</param>
        /// <returns>Doulbe value</returns>
        public override double getDoubleValueAt(DateTime date)
        {
            // The drift is only added to real values, so NaN still means "unavailable".
            double ret = _oneProvider.getDoubleValueAt(date);
            if (!double.IsNaN(ret)) ret += getOffsetAt(date);
            return ret;
        }

        /// <summary>
        /// Transforms the data provider in an array of measurements.
        /// </summary>
        /// <returns>Array of measurements</returns>
        public override IMeasurement[] getAsMeasurementArray()
        {
            if (_measurements == null)
            {
                List<IMeasurement> ret = new List<IMeasurement>();
                DateTime date = DateTime.MinValue;
                date = getDateAfter(date);
                // Walks every record date in turn. The loop ends only when getDateAfter returns
                // MinValue.
                while (date != DateTime.MinValue)
                {
                    ret.Add(new Measurement(date, this, new object[] { getValueAt(date) }));
                    date = getDateAfter(date);
                }

                // Cached after the first build, so later drift changes are not reflected here.
                _measurements = ret.ToArray();
            }

            return _measurements;
        }

        public IFilterDefinition getFilterDefinition()
        {
            return _definition;
        }

        public IDataProvider setDevice(string device) { _device = device;
            return this;
        }
        
        /// <summary>
        /// Get the device name
        /// </summary>
        public override string getDevice() { if (_device != null) return _device; return base.getDevice(); }

        /// <summary>
        /// Internal structure that hold simple and cheap information about a drift.
        /// </summary>
        protected struct InnerDrift : IComparable<long>
        {
            public long _begin;
            public long _end;

            public double _driftAtBegin;
            public double _driftAtEnd;

            public InnerDrift(DateTime begin, DateTime end, double driftAtBegin, double driftAtEnd)
            {
                this._begin = begin.Ticks;
                this._end = end.Ticks;
                this._driftAtBegin = driftAtBegin;
                this._driftAtEnd = driftAtEnd;
            }

            public double getOffsetAt(long date)
            {
                // A constant segment skips the interpolation, which also avoids dividing by zero
                // when begin equals end.
                if (_driftAtBegin == _driftAtEnd) return _driftAtEnd;
                // Linear interpolation. From 0 to 2 over 10 ticks, tick begin+5 gives 1.
                return ((date - (double)_begin) / (_end - _begin)) * (_driftAtEnd - _driftAtBegin) + _driftAtBegin;
            }

            public static List<InnerDrift> fromDoublets(List<Doublet<DateTime, double>> list, DateTime first, bool fixedDrifts)
            {
                List<InnerDrift> innerDrifts = new List<InnerDrift>();
                if (list == null || list.Count == 0)
                {
                    // With no drift points, one zero segment covers everything from just before
                    // the first date.
                    innerDrifts.Add(new InnerDrift(first.AddMilliseconds(-1), DateTime.MaxValue, 0, 0));
                    return innerDrifts;
                }

                // Sorts the caller's list in place by date; the segments depend on this order.
                list.Sort(DblComparers.instance);
                if (fixedDrifts)
                {

                    // The segment before the first point is zero. Each step value holds until 1 ms
                    // before the next point.
                    DateTime d = first.AddMilliseconds(-1);
                    innerDrifts.Add(new InnerDrift(d, list[0].Key.AddMilliseconds(-1), 0, 0));

                    // segments begin (exclusive) 1 ms before their point, so each point is in its own step
                    d = list[0].Key.AddMilliseconds(-1);
                    double val = list[0].Value;

                    for (int i = 1; i < list.Count; i++)
                    {
                        innerDrifts.Add(new InnerDrift(d, list[i].Key.AddMilliseconds(-1), val, val));
                        d = list[i].Key.AddMilliseconds(-1);
                        val = list[i].Value;
                    }

                    innerDrifts.Add(new InnerDrift(d, DateTime.MaxValue, val, val));
                }
                else
                {
                    int current = 1;
                    double driftAtCurrent = list[0].Value;
                    DateTime previous = first.AddMilliseconds(-1);
                    // If the first point comes after the data start, the ramp starts from 0 at the
                    // data start. Otherwise that point's value is taken as the starting drift.
                    if (list[0].Key > first)
                    {
                        current = 0;
                        driftAtCurrent = 0;

                    }

                    for (; current < list.Count; current++)
                    {
                        innerDrifts.Add(new InnerDrift(previous, list[current].Key, driftAtCurrent, list[current].Value));

                        previous = list[current].Key;
                        driftAtCurrent = list[current].Value;
                    }

                    // The value after the last point is held flat until MaxValue.
                    if (list[list.Count - 1].Key < DateTime.MaxValue)
                    {
                        innerDrifts.Add(new InnerDrift(list[list.Count - 1].Key, DateTime.MaxValue, list[list.Count - 1].Value, list[list.Count - 1].Value));
                    }
                }
                return innerDrifts;

            }

            /// <summary>
            /// Compares the range of this drift with a date given in ticks.
            /// </summary>
            /// <param name="other">Date in ticks to compare with this drift.</param>
            /// <returns>
            /// 1 if the date is after the end of the drift, -1 if it is at or before its beginning, 0 otherwise.</returns>
            public int CompareTo(long other)
            {
                // The beginning is exclusive and the end inclusive, so touching segments never
                // both claim the same tick.
                if (other > _end) return 1;
                if (other <= _begin) return -1;
                return 0;

            }
            public class DblComparers : IComparer<Doublet<DateTime, double>>
            {
                public static DblComparers instance = new DblComparers();
                public int Compare(Doublet<DateTime, double> x, Doublet<DateTime, double> y)
                {
                    if (x == null && y == null) return 0;
                    if (x == null || y == null) return x == null ? -1 : 1;
                    return x.Key.CompareTo(y.Key);
                }
            }
        }
    }
}
