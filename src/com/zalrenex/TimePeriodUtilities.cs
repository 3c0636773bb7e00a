/*
 * Turns TimePeriod values into one-letter codes and translated labels, and computes period
 * boundaries lined up on a reference date. getNextDate finds the first boundary at or after a
 * date, taking its time fields from referenceDate and, when the count is above one, shifting it so
 * whole multiples of the count separate it from referenceDate. getPreviousDate steps back one span
 * of periodeCount units from such a boundary. getDateFor joins the two to get the interval (prev,
 * next] and picks a point inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.zalrenex
{
	public static class TimePeriodUtilities
	{
        public static char discriminator(TimePeriod period)
        {
            switch(period)
            {
                case TimePeriod.Minute: return 'm';
                case TimePeriod.Hour: return 'h';
                case TimePeriod.Day: return 'd';
                case TimePeriod.Week: return 'w';
                case TimePeriod.Month: return 'M';
                // Any period not listed here gets a blank code.
                default: return ' ';
            }
        }
        public static string toString(TimePeriod period, int value)
        {
            // Periods not listed keep the month format letter 'M'.
            char timeFormat = 'M';
            switch (period)
            {
                case TimePeriod.Minute: timeFormat = 'm'; break;
                case TimePeriod.Hour: timeFormat = 'h'; break;
                case TimePeriod.Day: timeFormat = 'd'; break;
                case TimePeriod.Week: timeFormat = 'w'; break;
                case TimePeriod.Month: timeFormat = 'M'; break;
            }
            string res = StringUtilities.getTimespanFormat(timeFormat, value, false);
            // A "{0}" placeholder is filled with an empty string so that only the unit label is
            // left; an empty format falls back to the enum name.
            if (!string.IsNullOrEmpty(res) && res.Contains("{0}"))
            {
                res = string.Format(res, string.Empty);
            }
            else if (string.IsNullOrEmpty(res))
            {
                res = period.ToString();
            }
            return res;
        }
        public static List<TranslatedValue<TimePeriod>> TimePeriodTranslate()
        {
            List<TranslatedValue<TimePeriod>> list = new List<TranslatedValue<TimePeriod>>();
			foreach (var v in (TimePeriod[])Enum.GetValues(typeof(TimePeriod)))
			{
                // Each label is the singular form (value 1), one entry per enum member in
                // declaration order.
                list.Add(new TranslatedValue<TimePeriod>(v).translate(TimePeriodUtilities.toString(v, 1)));
			}
            return list;
        }

        /// <summary>
        /// Used as a referenceDate, it puts Day boundaries at 23:59:59, so each day's interval ends
        /// at that day's last second.
        /// </summary>
        public static readonly DateTime REFERENCE_TIME = new DateTime(1, 1, 1, 23, 59, 59);
		public static DateTime getPreviousDate(DateTime forDate, TimePeriod period, DateTime referenceDate, int periodeCount)
		{
			DateTime dt = getNextDate(forDate, period, referenceDate, periodeCount);
			// MinValue is passed through unchanged.
			if(dt == DateTime.MinValue)
            {
                return dt;
            }
			switch (period)
			{
				case TimePeriod.Minute: dt = dt.AddMinutes(-1 * periodeCount); break;
				case TimePeriod.Hour: dt = dt.AddHours(-1 * periodeCount); break;
				case TimePeriod.Day: dt = dt.AddDays(-1 * periodeCount); break;
				case TimePeriod.Week: dt = dt.AddDays(-7 * periodeCount); break;
				case TimePeriod.Month:
					// Month steps work on the day after the boundary, so month-end boundaries stay
					// at month end: boundary Apr 30 gives May 1, then Apr 1, then Mar 31.
					DateTime nextDay = dt.AddDays(1);
					nextDay = nextDay.AddMonths(-1 * periodeCount);
					dt = nextDay.AddDays(-1);
					break;
			}
			return dt;
		}
        /// <summary>Retourne la date précédente en fonction de la date indiquée et de la période</summary>
        public static DateTime getPreviousDate(DateTime nextDate, TimePeriod period, int periodeCount)
        {
            DateTime dt = nextDate;
            if (dt == DateTime.MinValue)
            {
                return dt;
            }
            // Stepping back below DateTime.MinValue throws; any exception is turned into MinValue.
            try
            {
                switch (period)
                {
                    case TimePeriod.Minute: dt = dt.AddMinutes(-1 * periodeCount); break;
                    case TimePeriod.Hour: dt = dt.AddHours(-1 * periodeCount); break;
                    case TimePeriod.Day: dt = dt.AddDays(-1 * periodeCount); break;
                    case TimePeriod.Week: dt = dt.AddDays(-7 * periodeCount); break;
                    case TimePeriod.Month:
                        DateTime nextDay = dt.AddDays(1);
                        nextDay = nextDay.AddMonths(-1 * periodeCount);
                        dt = nextDay.AddDays(-1);
                        break;
                }
            }
            catch
            {
                return DateTime.MinValue;
            }
            return dt;
        }
		public static DateTime getNextDate(DateTime forDate, TimePeriod period, DateTime referenceDate, int periodeCount)
		{
			DateTime dt = DateTime.MinValue;
			switch (period)
			{
				case TimePeriod.Minute:
					// Example: forDate 10:05:30 and reference second 0 give 10:05:00, which is
					// before forDate, so the boundary becomes 10:06:00.
					dt = new DateTime(forDate.Year, forDate.Month, forDate.Day, forDate.Hour, forDate.Minute, referenceDate.Second);
					if (dt < forDate)
					{
						dt = dt.AddMinutes(1);
					}
					if (periodeCount > 1) // on ne regarde pas si les heures sont nulles parce qu on ne sait pas quelle est l intervale entre les mesures
					{
						// The int cast truncates toward zero, so the remainder has the sign of the
						// difference. Example: reference 10:00, dt 10:06 and a count of 15 give
						// -6, which is raised to 9, giving 10:15.
						int count = (int)(referenceDate  - dt).TotalMinutes % periodeCount;
						// This turns a negative remainder into the forward distance to the next
						// aligned boundary.
						if(count < 0)
						{
							count = periodeCount + count;
						}
						if (count > 0)
						{
							dt = dt.AddMinutes(count);
						}
					}
					break;

				case TimePeriod.Hour:
					dt = new DateTime(forDate.Year, forDate.Month, forDate.Day, forDate.Hour, referenceDate.Minute, referenceDate.Second);
					if (dt < forDate)
					{
						dt = dt.AddHours(1);
					}
					if (periodeCount > 1) // on ne regarde pas si les heures sont nulles parce qu on ne sait pas quelle est l interale entre les mesures
					{
						int count = (int)(referenceDate - dt).TotalHours % periodeCount;
						if (count < 0)
						{
							count = periodeCount + count;
						}
						if (count > 0)
						{
							dt = dt.AddHours(count);
						}
					}
					break;
				
				case TimePeriod.Day:
					dt = new DateTime(forDate.Year, forDate.Month, forDate.Day, referenceDate.Hour, referenceDate.Minute, referenceDate.Second);
					if (dt < forDate)
					{
						dt = dt.AddDays(1);
					}
					if (periodeCount > 1) // on ne regarde pas si les heures sont nulles parce qu on ne sait pas quelle est l interale entre les mesures
					{
						int count = (int)(referenceDate - dt).TotalDays % periodeCount;
						if (count < 0)
						{
							count = periodeCount + count;
						}
						if (count > 0)
						{
							dt = dt.AddDays(count);
						}
					}
					break;
				
				case TimePeriod.Week:
					dt = new DateTime(forDate.Year, forDate.Month, forDate.Day, referenceDate.Hour, referenceDate.Minute, referenceDate.Second);
					// Moves forward to the reference weekday. Example: a Monday reference (1) and
					// a Wednesday forDate (3) give (1-3+7)%7 = 5 days.
					dt = dt.AddDays((((int)referenceDate.DayOfWeek - (int)forDate.DayOfWeek) + 7) % 7);
					if (dt < forDate)
					{
						dt = dt.AddDays(7);
					}
					if (periodeCount > 1)
					{
						// The whole weeks between referenceDate and dt are reduced modulo the
						// count, in the same way as the Minute case.
						int count = (int)((referenceDate - dt).TotalDays / 7) % periodeCount;
						if (count < 0)
						{
							count = periodeCount + count;
						}
						if (count > 0)
						{
							dt = dt.AddDays(count*7);
						}
					}
					break;
				
				case TimePeriod.Month:
					// The day is capped at the month's length, so a reference day of 31 becomes 30
					// in April.
					dt = new DateTime(forDate.Year, forDate.Month, Math.Min(referenceDate.Day, DateTime.DaysInMonth(forDate.Year, forDate.Month)), referenceDate.Hour, referenceDate.Minute, referenceDate.Second);
					// The boundary is the day before the reference day. The loop adds months until
					// that day is at or after forDate.
					while (dt.AddDays(-1) < forDate)
					{
						dt = dt.AddMonths(1);
					}
					dt = dt.AddDays(-1);
					
					if (periodeCount > 1)
					{
						// The month difference uses calendar fields only, ignoring days and times.
						int count = (referenceDate.Year - dt.Year) * 12 + referenceDate.Month - dt.Month;
						count %= periodeCount;
						if (count < 0)
						{
							count = periodeCount + count;
						}
						if (count > 0)
						{
							dt = dt.AddMonths(count);
						}
					}
					break;
			}
			return dt;
		}

		public static DateTime getDateFor(DateTime dt, PeriodDatePosition position, TimePeriod period, DateTime referenceDate, int periodCount)
		{
            if (position == PeriodDatePosition.DATA)
            {
                return dt;
            }
			DateTime next = getNextDate(dt, period, referenceDate, periodCount);
			// prev is one span before next, so dt falls in the interval (prev, next].
			DateTime prev = getPreviousDate(next, period, periodCount);
            return getDateFor(dt, position, prev, next);
		}
        public static DateTime getDateFor(DateTime dt, PeriodDatePosition position, DateTime prev, DateTime next)
        {
            // DATA keeps the data's own timestamp; positions not handled in the switch also return
            // dt.
            if (position == PeriodDatePosition.DATA)
            {
                return dt;
            }
            switch (position)
            {
                // The interval excludes prev, so its first second is prev plus one second.
                case PeriodDatePosition.FIRST: dt = prev.AddSeconds(1); break;
                case PeriodDatePosition.LAST: dt = next; break;
                // Adds half the span to the first second. Example: prev 00:00:00 and next 01:00:00
                // give 00:30:01.
                case PeriodDatePosition.MIDDLE: dt = prev.AddSeconds(1 + ((next - prev).TotalSeconds / 2.0)); break;
            }
            return dt;
        }
    }
}
