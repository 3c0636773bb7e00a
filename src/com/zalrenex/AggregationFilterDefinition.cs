/*
 * Collapses the readings of each time period into one value using a chosen function: sum, average,
 * minimum, maximum, median, first or last. createProvider wraps a base provider in a
 * SimpleStatDataProvider bound to this definition, and applyFunction turns a period's list of
 * readings into one value and the date it is reported at. getDateFor decides that date, moving
 * sum, average and median to the middle of the period when the date position is DATA. getGroup
 * builds the '~'-separated key for the filter, and clone copies the period settings into a new
 * definition.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace com.zalrenex
{
    public class AggregationFilterDefinition : PeriodFilterDefinition
    {
        /// <summary>
        /// Each member's name is written as is into the key built by getGroup, so renaming a member
        /// changes that key.
        /// </summary>
        public enum AggregationFunction
        {
            SUM,
            AVG,
            MIN,
            MAX,
            MED,
            FIRST,
            LAST,
        }

        protected AggregationFunction _function = AggregationFunction.AVG;

        public AggregationFilterDefinition() { }
        /// <summary>
        /// Sets the function, the inherited period, the multiple of that period and the date
        /// position; other period settings keep their defaults.
        /// </summary>
        public AggregationFilterDefinition(AggregationFunction function, TimePeriod period, int periodCount, PeriodDatePosition position)
        {
            _function = function;
            _period = period;
            _timePeriodCount = periodCount;
            DatePosition = position;
        }

        public AggregationFunction Function
        {
            get { return _function; }
            set { _function = value; }
        }

        /// <summary>
        /// The period count appears only when it is greater than 1. For example, AVG over 3 periods
        /// whose discriminator is D gives 'AVG~3~D~AGG', and over a single period it gives
        /// 'AVG~D~AGG'. When there is a parent filter, its Id and '~' are put in front.
        /// </summary>
        public override String getGroup()
        {
            String gr = Function.ToString() + "~" + (_timePeriodCount > 1 ? _timePeriodCount.ToString() + "~" : "") + TimePeriodUtilities.discriminator(_period) + "~AGG";
            if (_parent != null) return _parent.Id + "~" + gr;
            return gr;
        }

        /// <summary>
        /// Sum, average and median come from no single reading, so with the DATA position they are
        /// dated at the middle of the period. Other functions and positions follow the base class's
        /// rule.
        /// </summary>
        public override DateTime getDateFor(DateTime dt)
        {
            if ((DatePosition == PeriodDatePosition.DATA) && (Function == AggregationFunction.MED || Function == AggregationFunction.AVG || Function == AggregationFunction.SUM))
            {
                return TimePeriodUtilities.getDateFor(dt, PeriodDatePosition.MIDDLE, PeriodType, _atTime, PeriodCount);
            }
            return base.getDateFor(dt);
        }

        /// <summary>
        /// Null entries are ignored by every function, and a null or empty list gives null. The
        /// date goes through getDateFor and comes from the first non-null reading for SUM and AVG,
        /// from the winning reading for MIN and MAX, and from the picked reading for FIRST and
        /// LAST.
        /// </summary>
        public override Doublet<DateTime, double> applyFunction(List<Doublet<DateTime, double>> l)
        {
            if (l == null || l.Count == 0) return null;
            double doubVal = 0.0;

            switch (_function)
            {
                case AggregationFunction.SUM:
                    for (int i = 0; i < l.Count; ++i)
                    {
                        // Every non-null entry is summed; a null entry is skipped.
                        if (l[i] != null) doubVal += l[i].Value;
                    }
                    // If every entry is null, null is returned instead of a total of zero.
                    int first = firstNonNull(l);
                    if (first < 0) return null;
                    return new Doublet<DateTime, double>(getDateFor(l[first].Key), doubVal);
                case AggregationFunction.AVG:
                    int count = 0;
                    for (int i = 0; i < l.Count; ++i)
                    {
                        if (l[i] != null)
                        {
                            count++;
                            doubVal += l[i].Value;
                        }
                    }
                    // Divides by the number of non-null entries, e.g. readings 2, 4 and 9 give 15 / 3 = 5.
                    if (count == 0) return null;
                    first = firstNonNull(l);
                    return new Doublet<DateTime, double>(getDateFor(l[first].Key), doubVal / count);
                case AggregationFunction.MIN:
                    // NaN stands for 'nothing seen yet', so the first non-null reading always wins
                    // the first comparison. Ties keep the date of the earliest reading.
                    doubVal = double.NaN;
                    DateTime dateVal = DateTime.MinValue;
                    for (int i = 0; i < l.Count; ++i)
                    {
                        if (l[i] != null)
                        {
                            if (double.IsNaN(doubVal) || l[i].Value < doubVal)
                            {
                                doubVal = l[i].Value;
                                dateVal = l[i].Key;
                            }
                        }
                    }
                    return new Doublet<DateTime, double>(getDateFor(dateVal), doubVal);
                case AggregationFunction.MAX:
                    // Same scheme as MIN with the comparison reversed. For example, values 3, 7, 7
                    // report 7 at the date of the first 7.
                    doubVal = double.NaN;
                    dateVal = DateTime.MinValue;
                    for (int i = 0; i < l.Count; ++i)
                    {
                        if (l[i] != null)
                        {
                            if (double.IsNaN(doubVal) || l[i].Value > doubVal)
                            {
                                doubVal = l[i].Value;
                                dateVal = l[i].Key;
                            }
                        }
                    }
                    return new Doublet<DateTime, double>(getDateFor(dateVal), doubVal);
                // Median of the sorted values; the date is always taken from the first non-null
                // reading, not from the median reading.
                case AggregationFunction.MED:
                    if (l.Count == 1 && l[0] != null) return new Doublet<DateTime, double>(getDateFor(l[0].Key), l[0].Value);
                    List<double> temp = new List<double>();
                    for (int i = 0; i < l.Count; i++)
                    {
                        if (l[i] != null) temp.Add(l[i].Value);
                    }
                    temp.Sort();
                    if (temp.Count == 0) return null;
                    first = firstNonNull(l);
                    // An odd count takes the middle element, e.g. sorted 1, 4, 9 gives 4. An even
                    // count averages the two middle ones, e.g. 1, 4, 6, 9 gives (4 + 6) / 2 = 5.
                    if (temp.Count % 2 == 1)
                        return new Doublet<DateTime, double>(getDateFor(l[first].Key), temp[(temp.Count - 1) / 2]);
                    return new Doublet<DateTime, double>(getDateFor(l[first].Key), (temp[temp.Count / 2 - 1] + temp[temp.Count / 2]) / 2.0);
                case AggregationFunction.FIRST:
                    for (int i = 0; i < l.Count; ++i)
                    {
                        if (l[i] != null) return new Doublet<DateTime, double>(getDateFor(l[i].Key), l[i].Value);
                    }
                    // Reached only when every entry is null, so the method returns null.
                    break;
                case AggregationFunction.LAST:
                    for (int i = l.Count - 1; i >= 0; --i)
                    {
                        if (l[i] != null) return new Doublet<DateTime, double>(getDateFor(l[i].Key), l[i].Value);
                    }
                    break;
            }
            return null;
        }

        private static int firstNonNull(List<Doublet<DateTime, double>> l)
        {
            for (int i = 0; i < l.Count; ++i)
            {
                if (l[i] != null) return i;
            }
            return -1;
        }

        public override IDataFilterProvider createProvider(IOneDataProvider baseProvider)
        {
            return new SimpleStatDataProvider(baseProvider, this);
        }

        /// <summary>
        /// Copies the function, period, count, date position, partial-period flag, base time and
        /// offset. The parent is copied only when withParent is set, through its own clone(false,
        /// true).
        /// </summary>
        public override IFilterDefinition clone(bool withParent)
        {
            AggregationFilterDefinition n = new AggregationFilterDefinition(_function, _period, _timePeriodCount, _datePosition);
            n._allowPartialDataPeriod = _allowPartialDataPeriod;
            n._baseTime = _baseTime;
            n._timePeriodOffset = _timePeriodOffset;
            if (withParent && _parent != null)
            {
                n._parent = _parent.clone(false, true);
            }
            return n;
        }
    }
}
