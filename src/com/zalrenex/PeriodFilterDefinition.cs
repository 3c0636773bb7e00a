/*
 * Base for filters that group data into repeating time periods. It keeps the period type and
 * count, a time-of-day offset, the partial-period flag and where in a period a result is dated.
 * All date arithmetic goes to TimePeriodUtilities, using a reference time built from the offset.
 * Subclasses supply the function that reduces a list of date/value pairs, the provider they
 * create, the group name and cloning.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace com.zalrenex
{
    //serialized filter object
    public abstract class PeriodFilterDefinition : IFilterDefinition
    {
        protected TimePeriod _period = TimePeriod.Day;
        /// <summary>
        /// Reference time with no offset: 23:59:59 on DateTime's first day. _baseTime starts here,
        /// and only the TimePeriodOffset setter changes it.
        /// </summary>
        protected static readonly DateTime _atTime = new DateTime(1, 1, 1, 23, 59, 59);
        protected DateTime _baseTime = _atTime;
        protected int _timePeriodCount = 1;
        protected TimeSpan _timePeriodOffset;
        protected bool _allowPartialDataPeriod = true;
        protected PeriodDatePosition _datePosition = PeriodDatePosition.MIDDLE;
        /// <summary>
        /// Not serialized, so a deserialized definition has no parent until setParent is called.
        /// </summary>
        [JsonIgnore]
        protected IUserFilter? _parent;

        public TimePeriod PeriodType
        {
            get
            {
                return _period;
            }
            set
            {
                _period = value;
            }
        }
        public Int32 PeriodCount
        {
            get
            {
                return _timePeriodCount;
            }
            set
            {
                // A value below 1 is ignored and the old count is kept, so this setter never lets
                // the count drop below 1.
                if (value >= 1)
                {
                    _timePeriodCount = value;
                }
            }
        }
        public TimeSpan TimePeriodOffset
        {
            get
            {
                return _timePeriodOffset;
            }
            set
            {
                // A negative offset is ignored. The offset is added to the fixed 23:59:59 base,
                // not to the previous base, so a 2-hour offset always gives 01:59:59 on the next
                // day, however often it is set.
                if (value >= TimeSpan.Zero)
                {
                    _timePeriodOffset = value;
                    _baseTime = _atTime + _timePeriodOffset;
                }

            }
        }

        public bool AllowPartialDataPeriod
        {
            get
            {
                return _allowPartialDataPeriod;
            }
            set
            {
                _allowPartialDataPeriod = value;
            }
        }
        public virtual PeriodDatePosition DatePosition
        {
            get
            {
                return _datePosition;
            }
            set
            {
                _datePosition = value;
            }
        }

        public DateTime getReferenceDate()
        {
            return _baseTime;
        }
        public virtual DateTime getDateFor(DateTime dt)
        {
            return TimePeriodUtilities.getDateFor(dt, DatePosition, PeriodType, getReferenceDate(), PeriodCount);
        }
        public virtual DateTime getDateFor(DateTime dt, DateTime previous, DateTime next)
        {
            return TimePeriodUtilities.getDateFor(dt, DatePosition, previous, next);
        }

        public DateTime getNextDate(DateTime dt)
        {
            return TimePeriodUtilities.getNextDate(dt, PeriodType, getReferenceDate(), PeriodCount);
        }
        public DateTime getPreviousDate(DateTime dt)
        {
            return TimePeriodUtilities.getPreviousDate(dt, PeriodType, getReferenceDate(), PeriodCount);
        }
        /// <summary>
        /// Unlike getPreviousDate, this passes no reference date to TimePeriodUtilities.
        /// </summary>
        public DateTime getPreviousDateWithNext(DateTime nextDate)
        {
            return TimePeriodUtilities.getPreviousDate(nextDate, PeriodType, PeriodCount);
        }
        public TimeSpan getPeriodTimeSpan()
        {
            switch (PeriodType)
            {
                case TimePeriod.Minute:
                    return new TimeSpan(0, PeriodCount, 0);
                case TimePeriod.Hour:
                    return new TimeSpan(PeriodCount, 0, 0);
                case TimePeriod.Day:
                    return new TimeSpan(PeriodCount, 0, 0, 0);
                case TimePeriod.Week:
                    return new TimeSpan(7 * PeriodCount, 0, 0, 0);
                // A month is counted as 31 days, the longest month, so a count of 3 gives 93 days.
                case TimePeriod.Month:
                    return new TimeSpan(31 * PeriodCount, 0, 0, 0);
            }
            // Any other period type has zero length.
            return TimeSpan.Zero;
        }

        public abstract Doublet<DateTime, Double> applyFunction(List<Doublet<DateTime, Double>> l);

        public virtual bool isBaseDataTypeValid(IDataTypeProbe baseDataType)
        {
            if (baseDataType == null)
            {
                return false;
            }
            if (!baseDataType.canBeExpressedAsDouble())
            {
                return false;
            }
            return true;
        }

        public virtual bool isValidFilter(IOneDataProvider baseProvider)
        {
            if (baseProvider == null)
            {
                return false;
            }

            // This check can fail only when a subclass writes _timePeriodCount directly, since the
            // PeriodCount setter refuses values below 1.
            if (_timePeriodCount < 1)
            {
                return false;
            }
            return true;
        }
        public abstract IDataFilterProvider createProvider(IOneDataProvider baseProvider);

        public IUserFilter? getParent() { return _parent; }
        /// <summary>
        /// Returns this so the call can be chained.
        /// </summary>
        public IFilterDefinition setParent(IUserFilter parent)
        {
            _parent = parent;
            return this;
        }

        public abstract string getGroup();

        public abstract IFilterDefinition clone(bool withParent);
    }

}
