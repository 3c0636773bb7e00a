/*
 * Presents a base provider's readings as one aggregated value per time period, each computed and
 * dated by the definition's applyFunction. calculateValueBetween gathers one period's base
 * readings and caches the latest period's bounds and result. getDoubleValueAt, getDateAfter and
 * the first and last date lookups all work through this one-period cache. The first and last data
 * dates are computed lazily and, unless the definition allows partial periods, leave out periods
 * the base data covers only in part. Device and file metadata come from the base provider unless
 * set here, and resetCache drops every cached result and raises the version number.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace com.zalrenex
{
    public class SimpleStatDataProvider : PeriodGroupDataProvider, IDataFilterProvider, IOneDataProvider
    {

        #region temp data
        /// <summary>
        /// Local overrides of the name and device fields. A null value, or an empty one for the
        /// name, means the base provider's value is reported.
        /// </summary>
        protected string _device;
        protected string _deviceSn;
        protected string _deviceName;
        protected IDataTypeProbe _filterDt;
        private IOneDataProvider _baseDataProvider;
        /// <summary>
        /// Bounds and result of the most recently calculated period. _currentValue is null when
        /// that period had no usable reading.
        /// </summary>
        protected DateTime? _currentPrev = null;
        protected DateTime? _currentNext = null;
        protected Doublet<DateTime, double> _currentValue = null;
        protected String _name;
        /// <summary>
        /// Null means not computed yet; DateTime.MinValue means there is no aggregated data.
        /// </summary>
        protected DateTime? _realFirstDataDate = null;
        protected DateTime? _realLastDataDate = null;
        /// <summary>
        /// Date of the previous period's value, kept only when the current period directly follows
        /// it. This lets getDateAfter answer dates between two consecutive values without
        /// recalculating.
        /// </summary>
        protected DateTime? _prevValueDate = null;
        private DateTime _firstValue = DateTime.MinValue;
        /// <summary>
        /// Holds the last getDateAfter answer: any query in [Key, Value) returns Value. For
        /// example, after a query at 10:10 answered 10:30, a query at 10:20 returns 10:30 at once.
        /// </summary>
        protected Doublet<DateTime, DateTime> _dateAfterCache = new Doublet<DateTime, DateTime>(DateTime.MinValue, DateTime.MinValue);
        protected int _versionNumber = 1;
        #endregion
        public SimpleStatDataProvider(IOneDataProvider baseProvider, PeriodFilterDefinition definition)
        {
            _baseDataProvider = baseProvider;
            _definition = definition;
            // The output data type is derived from the base provider's type and the definition.
            _filterDt = AdvancedDataTypeProbe.getDt(baseProvider.getDataTypeProbe(), definition);

        }
        

        #region specific to IOneDataProvider interface
        public object getValueAt(DateTime date)
        {
            return getDoubleValueAt(date);
        }

        public IEnumerable<Doublet<DateTime, object>> getValueEnumerator()
        {
            return new DPOneObjectEnumerable(this);
        }

        #endregion

        #region specific to IOneDoubleDataProvider interface
        /// <summary>
        /// Finds the period boundary after date and the boundary before that one, then aggregates
        /// that period. Returns false when there is no next boundary or the period has no value.
        /// </summary>
        protected bool calculateValueAt(DateTime date) // date > dt1, date <= dt2
        {
            DateTime next = _definition.getNextDate(date);
            if (next == DateTime.MinValue) return false;
            return calculateValueBetween(_definition.getPreviousDateWithNext(next), next);
        }
        protected bool calculateValueBetween(DateTime begin, DateTime end)
        {
            // A request for the same period as last time is answered from the cache.
            if (begin == _currentPrev && end == _currentNext)
            {
                return _currentValue != null;
            }
            List<Doublet<DateTime, double>> l = new List<Doublet<DateTime, double>>();
            DateTime date = begin;
            // Walks the base readings after begin up to and including end. The first date past end
            // stops the loop and is dropped, and NaN readings are skipped.
            do
            {
                date = _baseDataProvider.getDateAfter(date); // begin is in the period, it must find at least one date past begin.
                if (date != DateTime.MinValue && date <= end)
                {
                    double dVal = _baseDataProvider.getDoubleValueAt(date);
                    if (!double.IsNaN(dVal)) l.Add(new Doublet<DateTime, double>(date, dVal));
                }
            } while (date != DateTime.MinValue && date <= end);
            _prevValueDate = null;
            // This must run before the bounds are overwritten, because it checks whether the new
            // period starts where the cached one ended.
            if (_currentNext == begin && _currentValue != null)
            {
                _prevValueDate = _currentValue.Key;
            }
            _currentPrev = begin;
            _currentNext = end;
            _currentValue = _definition.applyFunction(l);
            return _currentValue != null;
        }

        /// <summary>
        /// Values exist only at aggregated dates, and every other date gives NaN. A date inside the
        /// cached period is answered from the cache alone. Otherwise the date must lie between the
        /// first and last data dates and must equal what getDateAfter returns for one second
        /// earlier; only then is its period calculated.
        /// </summary>
        public double getDoubleValueAt(DateTime date)
        {
            if ((_currentPrev != null) && (_currentNext != null))
            {
                if ((date > _currentPrev) && (date < _currentNext))
                {
                    if ((_currentValue != null) && (_currentValue.Key == date)) return _currentValue.Value;
                    return double.NaN;
                }
            }
            if (date < getFirstDataDate()) return double.NaN;
            if (date > getLastDataDate()) return double.NaN;
            if (getDateAfter(date.AddSeconds(-1)) == date)
            {
                if ((_currentValue != null) && (_currentValue.Key == date)) return _currentValue.Value;
                if (calculateValueAt(date))
                {
                    if (date == _currentValue.Key) return _currentValue.Value;
                }
            }
            return double.NaN;
        }

        public IEnumerable<Doublet<DateTime, double>> getDoubleValueEnumerator()
        {
            return new DPOneDoubleEnumerable(this);
        }
        #endregion

        #region specific to IDataProvider  interface

        public IDataTypeProbe getDataTypeProbe()
        {
            return _filterDt;
        }

        public String getName()
        {
            // The default name is the group key, a space, then the base provider's name.
            if (String.IsNullOrEmpty(_name)) return _definition.getGroup() + " " + _baseDataProvider.getName();
            return _name;
        }

        public IDataProvider setName(String value)
        {
            _name = value;
            return this;
        }


        public String getDevice()
        {
            if (_device != null) return _device;
            return _baseDataProvider.getDevice();
        }

        public IDataProvider setDevice(String value)
        {
            _device = value;
            return this;
        }

        public String getDeviceSn()
        {
            if (_deviceSn != null) return _deviceSn;
            return _baseDataProvider.getDeviceSn();
        }

        public IDataProvider setDeviceSn(String value)
        {
            _deviceSn = value;
            return this;
        }

        public String getDeviceName()
        {
            if (_deviceName != null) return _deviceName;
            return _baseDataProvider.getDeviceName();
        }

        public IDataProvider setDeviceName(String value)
        {
            _deviceName = value;
            return this;
        }

        /// <summary>
        /// Puts the group key in front of the base's chain, e.g. group G over base chain B gives
        /// 'G~B'.
        /// </summary>
        public String getSpecialFunctions()
        {
            String baseSp = _baseDataProvider.getSpecialFunctions();
            if (baseSp.Length > 0) return _definition.getGroup() + "~" + baseSp;
            return _definition.getGroup();
        }
        public DateTime getRetrievalDate()
        {
            return _baseDataProvider.getRetrievalDate();
        }

        /// <summary>
        /// Passed on to the base provider; nothing is stored here.
        /// </summary>
        public IDataProvider setRetrievalDate(DateTime value)
        {
            _baseDataProvider.setRetrievalDate(value);
            return this;
        }

        public DateTime getFileCreatedDate()
        {
            return _baseDataProvider.getFileCreatedDate();
        }

        public IDataProvider setFileCreatedDate(DateTime value)
        {
            _baseDataProvider.setFileCreatedDate(value);
            return this;
        }

        public DateTime getFirstDataDate()
        {
            if (!_realFirstDataDate.HasValue)
            {
                // Set before any work, so every path that assigns nothing leaves MinValue, meaning
                // no aggregated data.
                _realFirstDataDate = DateTime.MinValue;
                DateTime dt1 = _baseDataProvider.getFirstDataDate();

                if (dt1 != DateTime.MinValue)
                {
                    // With partial periods allowed, the period holding the first reading counts
                    // however little of it is covered.
                    if (_definition.AllowPartialDataPeriod)
                    {
                        if (calculateValueAt(dt1))
                        {
                            _realFirstDataDate = _currentValue.Key;
                        }
                        else
                        {
                            _realFirstDataDate = DateTime.MinValue;
                        }
                    }
                    else
                    {
                        // potFirstHour is the boundary after dt1 and potLastPrevHour the boundary
                        // one period before it. The gap between the first two readings, capped at
                        // one period, serves as the sampling interval ts.
                        DateTime potFirstHour = TimePeriodUtilities.getNextDate(dt1, _definition.PeriodType, _definition.getReferenceDate(), _definition.PeriodCount);
                        DateTime potLastPrevHour = TimePeriodUtilities.getPreviousDate(potFirstHour, _definition.PeriodType, _definition.PeriodCount);
                        DateTime nextPotDate = _baseDataProvider.getDateAfter(dt1);
                        if (nextPotDate != DateTime.MinValue)
                        {
                            TimeSpan ts = nextPotDate - dt1;
                            if (ts > _definition.getPeriodTimeSpan()) ts = _definition.getPeriodTimeSpan();
                            // is se second included date between first in potential and the first in map
                            if (dt1 - ts <= potLastPrevHour)
                            {
                                if (_baseDataProvider.getDateAfter(potFirstHour - ts) != DateTime.MinValue)
                                {
                                    // yes it is included
                                    if (calculateValueAt(dt1))
                                    {
                                        _realFirstDataDate = _currentValue.Key;
                                    }
                                    else
                                    {
                                        _realFirstDataDate = DateTime.MinValue;
                                    }
                                }
                            }
                            else
                            {
                                // Otherwise the first period is skipped, and the next one, ending
                                // at tempLastH, is used if a reading follows tempLastH - ts. For
                                // example, readings from 10:25 give 10:15 > 10:00, so the 11:00 to
                                // 12:00 period is used when a reading follows 11:50.
                                DateTime tempLastH = TimePeriodUtilities.getNextDate(potFirstHour.AddSeconds(1.0), _definition.PeriodType, _definition.getReferenceDate(), _definition.PeriodCount);
                                if (_baseDataProvider.getDateAfter(tempLastH - ts) != DateTime.MinValue)
                                {
                                    if (calculateValueAt(potFirstHour.AddSeconds(1.0)))
                                    {
                                        _realFirstDataDate = _currentValue.Key;
                                    }
                                    else
                                    {
                                        _realFirstDataDate = DateTime.MinValue;
                                    }
                                }
                            }
                         }
                    }
                }
            }
            return _realFirstDataDate.Value;

        }
        /// <summary>
        /// Matches by reference or by the probe's equals. On a mismatch, the typed accessors below
        /// return MinValue, -1, null or NaN.
        /// </summary>
        protected bool isMyDataTypeProbe(IDataTypeProbe dtp)
        {
            return object.Equals(dtp, getDataTypeProbe()) || dtp.equals(getDataTypeProbe());
        }
        public DateTime getFirstDataDate(IDataTypeProbe dtp)
        {
            if (!isMyDataTypeProbe(dtp)) return DateTime.MinValue;
            return getFirstDataDate();
        }

        public DateTime getLastDataDate()
        {
            if (!_realLastDataDate.HasValue)
            {
                DateTime dt1 = _baseDataProvider.getLastDataDate();

                if (dt1 != DateTime.MinValue)
                {
                    // The period holding the last reading is used even if it is incomplete.
                    if (_definition.AllowPartialDataPeriod)
                    {
                        if (calculateValueAt(dt1))
                        {
                            _realLastDataDate = _currentValue.Key;
                        }
                        else
                        {
                            _realLastDataDate = DateTime.MinValue;
                        }
                    }
                    else
                    {
                        _realLastDataDate = DateTime.MinValue;
                        // Without a first aggregated date there is no last one either.
                        if (getFirstDataDate() != DateTime.MinValue)
                        {
                            // potLastH is the boundary before dt1 and tempLastH the one after it.
                            // ts is the sampling interval estimated from the first two base
                            // readings, capped at one period.
                            DateTime potLastH = TimePeriodUtilities.getPreviousDate(dt1, _definition.PeriodType, _definition.getReferenceDate(), _definition.PeriodCount);
                            DateTime tempLastH = TimePeriodUtilities.getNextDate(dt1, _definition.PeriodType, _definition.getReferenceDate(), _definition.PeriodCount);
                            DateTime nextPotDate = _baseDataProvider.getDateAfter(_baseDataProvider.getFirstDataDate());
                            if (nextPotDate != DateTime.MinValue)
                            {
                                TimeSpan ts = nextPotDate - _baseDataProvider.getFirstDataDate();
                                if (ts > _definition.getPeriodTimeSpan()) ts = _definition.getPeriodTimeSpan();
                                // The last period counts when one more interval after dt1 reaches
                                // its end boundary. For example, readings every 10 minutes ending
                                // at 10:55 with an 11:00 boundary give 10:55 + 10 min >= 11:00.
                                if (dt1 + ts >= tempLastH)
                                {
                                    if (calculateValueAt(dt1))
                                    {
                                        _realLastDataDate = _currentValue.Key;
                                    }
                                    else
                                    {
                                        _realLastDataDate = DateTime.MinValue;
                                    }
                                }
                                else
                                {
                                    // Otherwise periods are tried backwards from potLastH, one at
                                    // a time, until one yields a value, which gives the last date.
                                    do
                                    {
                                        if (calculateValueAt(potLastH))
                                        {
                                            break;
                                        }
                                        potLastH = TimePeriodUtilities.getPreviousDate(potLastH, _definition.PeriodType, _definition.getReferenceDate(), _definition.PeriodCount);
                                    } while (true);
                                    if (_currentValue != null)
                                    {
                                        _realLastDataDate = _currentValue.Key;
                                    }
                                    else
                                    {
                                        _realLastDataDate = DateTime.MinValue;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    _realLastDataDate = DateTime.MinValue;
                }
            }
            return _realLastDataDate.Value;
        }
        public DateTime getLastDataDate(IDataTypeProbe dtp)
        {
            if (!isMyDataTypeProbe(dtp)) return DateTime.MinValue;
            return getLastDataDate();
        }

        #endregion

        #region specific to IDataProvider < IOneDataProvider interface

        public IDataTypeProbe[] getDataTypesProbes()
        {
            return new IDataTypeProbe[] { getDataTypeProbe() };
        }

        public Object[] getValuesAt(DateTime date)
        {
            return new object[] { getValueAt(date) };
        }

        public Object getValueAt(DateTime date, IDataTypeProbe type)
        {
            if (!isMyDataTypeProbe(type)) return null;
            return getValueAt(date);
        }

        public IEnumerable<Doublet<DateTime, Object[]>> getValuesEnumerator()
        {
            return new DPObjectEnumerable(this);
        }

        public Double[] getDoubleValuesAt(DateTime date)
        {
            double val = getDoubleValueAt(date);
            return new Double[] { val };
        }

        public Double getDoubleValueAt(DateTime date, IDataTypeProbe type) 
        {
            if (!isMyDataTypeProbe(type)) return double.NaN;
            return getDoubleValueAt(date);
        }
        public IEnumerable<Doublet<DateTime, Double[]>> getDoubleValuesEnumerator()
        {
            return new DPDoubleEnumerable(this);
        }
        #endregion

        #region specific to IDataProvider interface

        /// <summary>
        /// Returns the first aggregated date after date, trying the cheaper answers first. The
        /// order is the last-answer cache, the cached period, the gap between the previous and
        /// current values, the period containing date, and finally later periods one by one.
        /// </summary>
        public DateTime getDateAfter(DateTime date)
        {
            if (date < getFirstDataDate()) return getFirstDataDate();
            // Nothing follows the last aggregated date.
            if (date >= getLastDataDate()) return DateTime.MinValue;
            DateTime tempDate;

            if ((_dateAfterCache.Key <= date) && (_dateAfterCache.Value > date))
            {
                return _dateAfterCache.Value;
            }
            if ((_currentPrev != null) && (_currentNext != null))
            {
                if ((date > _currentPrev) && (date < _currentNext))
                {
                    if ((_currentValue != null) && (_currentValue.Key > date))
                    {
                        _dateAfterCache.Key = date;
                        _dateAfterCache.Value = _currentValue.Key;
                        return _currentValue.Key;
                    }
                }
            }
            if ((_prevValueDate != null) && (_currentNext != null) && (_currentValue != null))
            {
                if ((_prevValueDate < date) && (date < _currentValue.Key))
                {
                    _dateAfterCache.Key = date;
                    _dateAfterCache.Value = _currentValue.Key;
                    return _currentValue.Key;
                }
            }
            if (calculateValueAt(date))
            {
                if ((_currentValue != null) && (_currentValue.Key > date)) return _currentValue.Key;
            }
            // Steps forward one period at a time, finding each next period one second past the
            // current end, until a value after date appears. If the last data date is reached
            // first, that date is returned.
            if (_currentNext != null)
            {
                while (_currentNext != null && _currentNext < getLastDataDate())
                {
                    tempDate = _currentNext.Value;
                    if (calculateValueAt(tempDate.AddSeconds(1.0)))
                    {
                        if ((_currentValue != null) && (_currentValue.Key > date))
                        {
                            _dateAfterCache.Key = date;
                            _dateAfterCache.Value = _currentValue.Key;
                            return _currentValue.Key;
                        }
                    }
                }
                return getLastDataDate();
            }
            else
            {
                return DateTime.MinValue;
            }
        }

        public DateTime getDateAfter(DateTime date, IDataTypeProbe dtp)
        {
            if (!isMyDataTypeProbe(dtp)) return DateTime.MinValue;
            return getDateAfter(date);
        }

        public int getDataIndice(IDataTypeProbe type)
        {
            if (!isMyDataTypeProbe(type)) return -1;
            return 0;
        }

        /// <summary>
        /// Enumerates every aggregated value, so getRecordsCount and getDataCount pay for a full
        /// pass over the data on each call.
        /// </summary>
        public IMeasurement[] getAsMeasurementArray()
        {
            List<IMeasurement> l = new List<IMeasurement>();
            foreach (Doublet<DateTime, double> dd in getDoubleValueEnumerator())
            {
                l.Add(new Measurement(dd.Key, this, new object[] { dd.Value }));
            }
            return l.ToArray();
        }

        public int getRecordsCount()
        {
            return getAsMeasurementArray().Length;
        }
        public int getDataCount()
        {
            return getRecordsCount();
        }

        public IOneDataProvider[] getOneDataProviders()
        {
            return new IOneDataProvider[] { this };
        }

        public IDataProvider[] getChildsDataProviders()
        {
            return new IDataProvider[] { _baseDataProvider };

        }
        #endregion

        /// <summary>
        /// Clears the cached bounds, the current period and the answer cache, and raises the
        /// version so the next calls recompute from the base data.
        /// </summary>
        public IDataProvider resetCache()
        {
            _realLastDataDate = default(DateTime?);
            _realFirstDataDate = default(DateTime?);
            _currentNext = default(DateTime?);
            _currentPrev = default(DateTime?);
            _currentValue = null;
            _prevValueDate = null;
            _dateAfterCache = new Doublet<DateTime, DateTime>(DateTime.MinValue, DateTime.MinValue);
            _versionNumber++;
            return this;
        }
        /// <summary>
        /// Summed with the base provider's version, so a change in either one shows up here.
        /// </summary>
        public int getVersionNumber()
        {
            return _versionNumber + _baseDataProvider.getVersionNumber();
        }
    }
}
