/*
 * Represents one crontab entry: five or six time fields, a command and trailing comment text.
 * parseLine reads the entry from a text line and ToString writes it back tab-separated. The
 * Seconds..WeekDay accessors map the slots of a six-slot field array according to whether the
 * sixth slot is in use. The create and set methods rebuild the fields for simple periodic
 * schedules. getCronLine2Seconds and getCronLine2FixedSeconds reduce such schedules to a period
 * and an offset in seconds, and GetNextOccurrence combines the fields from seconds up to months
 * into a run time capped at a limit.
 */
using System;
using System.Text;
using System.Collections.Generic;
using static com.zalrenex.parser.CronLineTimeElement;

namespace com.zalrenex.parser
{
    public class CronLine
    {
        /// <summary>
        /// There are two layouts. In the five-field layout, slots 0–4 hold minute, hour, day, month
        /// and weekday, and slot 5 is null. In the six-field layout, slot 0 holds seconds and the
        /// other fields sit one slot higher. The array is null for a line that is only a comment.
        /// </summary>
        private CronLineTimeElement[] _elements;
        private string _command;
        private bool _commented;
        /// <summary>
        /// Holds the text from the first '#' after the command to the end of the line. For a
        /// comment-only line it holds the whole trimmed line.
        /// </summary>
        private string _comments;
        private CronParser _parser;
        //user-defined value
        private Object _tag;

        public static int getCronLine2Seconds(CronLine cl)
        {
            if (cl == null || cl.Commented)
            {
                return -1;
            }
            if (cl.Minute == null)
            {
                return -1;
            }

            if (cl.Seconds != null && cl.Seconds.BaseElement.isContinuous)
            {
                return cl.Seconds.BaseElement.Each;
            }
            if (cl.Seconds != null && !cl.Seconds.BaseElement.isFixed)
            {
                return -1;
            }

            if (cl.Minute.BaseElement.isContinuous)
            {
                return cl.Minute.BaseElement.Each * 60;
            }
            // With a fixed minute, the first continuous field among hour, day, month and weekday
            // sets the period. Each is checked only while the fields before it are fixed. Any
            // other mix, such as an hour range, ends at one day.
            if (cl.Minute.BaseElement.isFixed)
            {
                if (cl.Hour.BaseElement.isContinuous)
                {
                    return cl.Hour.BaseElement.Each * 60 * 60;
                }
                if (cl.Hour.BaseElement.isFixed)
                {
                    if (cl.Day.BaseElement.isContinuous)
                    {
                        return cl.Day.BaseElement.Each * 24 * 60 * 60;
                    }
                    if (cl.Day.BaseElement.isFixed)
                    {
                        if (cl.Month.BaseElement.isContinuous)
                        {
                            return cl.Month.BaseElement.Each * 30 * 24 * 60 * 60;
                        }
                        if (cl.WeekDay.BaseElement.isContinuous)
                        {
                            return cl.WeekDay.BaseElement.Each * 7 * 24 * 60 * 60;
                        }
                    }
                }
                return 24 * 60 * 60;
            }
            return -1;
        }

        /// <summary>
        /// Returns where in its period the run falls, in seconds: the fixed second plus any fixed
        /// minute and hour. The result is -1 when the seconds field is '*', a step or a range. It
        /// is -2 for a null or commented line, missing fields, or a minute or hour range. Example:
        /// '30 2 * * *' gives 2 * 3600 + 30 * 60 = 9000.
        /// </summary>
        public static int getCronLine2FixedSeconds(CronLine cl)
        {
            if (cl == null || cl.Commented)
            {
                return -2;
            }
            if (cl.Minute == null)
            {
                return -2;
            }

            if (cl.Seconds != null && cl.Seconds.BaseElement.isContinuous)
            {
                return -1;
            }
            if (cl.Seconds != null && !cl.Seconds.BaseElement.isFixed)
            {
                return -1;
            }

            int nSeconds = cl.Seconds == null ? 0 : cl.Seconds.BaseElement.Begin;

            if (cl.Minute.BaseElement.isContinuous)
            {
                return nSeconds;
            }
            if (cl.Minute.BaseElement.isFixed)
            {
                if (cl.Hour.BaseElement.isContinuous)
                {
                    return (cl.Minute.BaseElement.Begin * 60) + nSeconds;
                }
                if (cl.Hour.BaseElement.isFixed)
                {
                    return (cl.Hour.BaseElement.Begin * 60 * 60) + (cl.Minute.BaseElement.Begin * 60) + nSeconds;
                }
            }
            return -2;
        }

        /// <summary>
        /// Each create method starts from a new line, whose constructor has already built five
        /// empty fields, and delegates to the matching set method.
        /// </summary>
        public static CronLine createEveryMinute(string command, int minutes)
        {
            CronLine cronLine = new CronLine();
            cronLine._command = command;
            cronLine.setEveryMinute(minutes);
            return cronLine;
        }

        public void setEveryMinute(int minutes)
        {
            initTime();
            if (minutes > 1)
            {
                Minute.BaseElement.Each = minutes;
            }
        }

        public static CronLine createEveryHour(string command, int hour, int atMinutes)
        {
            CronLine cronLine = new CronLine();
            cronLine._command = command;
            cronLine.setEveryHour(hour, atMinutes);
            return cronLine;
        }

        public void setEveryHour(int hour, int atMinutes)
        {
            initTime();
            Minute.BaseElement.Begin = Minute.BaseElement.End = atMinutes;
            if (hour > 1)
            {
                Hour.BaseElement.Each = hour;
            }
        }

        public static CronLine createEveryDay(string command, int day, int atHour, int atMinutes)
        {
            CronLine cronLine = new CronLine();
            cronLine._command = command;
            cronLine.setEveryDay(day, atHour, atMinutes);
            return cronLine;
        }

        public void setEveryDay(int day, int atHour, int atMinutes)
        {
            initTime();
            Minute.BaseElement.Begin = Minute.BaseElement.End = atMinutes;
            Hour.BaseElement.Begin = Hour.BaseElement.End = atHour;
            if (day > 1)
            {
                Day.BaseElement.Each = day;
            }
        }

        public static CronLine createEveryMonth(string command, int month, int atDay, int atHour, int atMinutes)
        {
            CronLine cronLine = new CronLine();
            cronLine._command = command;
            cronLine.setEveryMonth(month, atDay, atHour, atMinutes);
            return cronLine;
        }

        public void setEveryMonth(int month, int atDay, int atHour, int atMinutes)
        {
            initTime();
            Minute.BaseElement.Begin = Minute.BaseElement.End = atMinutes;
            Hour.BaseElement.Begin = Hour.BaseElement.End = atHour;
            Day.BaseElement.Begin = Day.BaseElement.End = atDay;
            if (month > 1)
            {
                Month.BaseElement.Each = month;
            }
        }

        public static CronLine createFromSeconds(string command, int seconds)
        {
            CronLine cronLine = new CronLine();
            cronLine._command = command;

            if (seconds < 60)
            {
                cronLine.setSeconds("*/" + seconds);
            }
            else if (seconds < 60 * 60)
            {
                cronLine.setEveryMinute(seconds / 60);
            }
            else if (seconds < 24 * 60 * 60)
            {
                cronLine.setEveryHour(seconds / 60 / 60, 0);
            }
            else
            {
                cronLine.setEveryDay(seconds / 60 / 60 / 24, 0, 0);
            }

            return cronLine;
        }

        public string Command
        {
            get
            {
                return _command;
            }
            set
            {
                _command = value;
            }
        }

        public string Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                _comments = value;
            }
        }

        public bool Commented
        {
            get
            {
                return _commented;
            }
            set
            {
                _commented = value;
            }
        }

        public CronParser Parser
        {
            get { return _parser; }
            // Moving a line to another parser removes it from the old parser's Lines and appends
            // it to the new one's. Setting null detaches it. Reassigning the same parser also
            // removes and re-adds the line, which moves it to the end of the list.
            set
            {
                if (_parser != null)
                {
                    _parser.Lines.Remove(this);
                }
                _parser = value;
                if (_parser != null)
                {
                    _parser.Lines.Add(this);
                }
            }
        }

        /// <summary>
        /// A set slot 5 means slot 0 holds seconds, so each field here and below is read one slot
        /// higher.
        /// </summary>
        public CronLineTimeElement Minute
        {
            get
            {
                if (_elements != null)
                {
                    if (_elements[5] != null)
                    {
                        return _elements[1];
                    }
                    else
                    {
                        return _elements[0];
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        public CronLineTimeElement Hour
        {
            get
            {
                if (_elements != null)
                {
                    if (_elements[5] != null)
                    {
                        return _elements[2];
                    }
                    else
                    {
                        return _elements[1];
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        public CronLineTimeElement Day
        {
            get
            {
                if (_elements != null)
                {
                    if (_elements[5] != null)
                    {
                        return _elements[3];
                    }
                    else
                    {
                        return _elements[2];
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        public CronLineTimeElement Month
        {
            get
            {
                if (_elements != null)
                {
                    if (_elements[5] != null)
                    {
                        return _elements[4];
                    }
                    else
                    {
                        return _elements[3];
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        public CronLineTimeElement WeekDay
        {
            get
            {
                if (_elements != null)
                {
                    if (_elements[5] != null)
                    {
                        return _elements[5];
                    }
                    else
                    {
                        return _elements[4];
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        public CronLineTimeElement Seconds
        {
            get
            {
                if (_elements != null)
                {
                    if (_elements[5] != null)
                    {
                        return _elements[0];
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// On a five-field line, slots 4..0 are copied into 5..1 from the top down, so no field is
        /// overwritten before it moves; the new seconds field then goes into slot 0. On a six-field
        /// line, only slot 0 is replaced. Comment-only lines are left alone. Text that fails to
        /// parse puts null in slot 0.
        /// </summary>
        public void setSeconds(string seconds)
        {
            if (_elements == null)
            {
                return;
            }
            if (_elements[5] == null)
            {
                for (int i = _elements.Length - 1; i > 0; i--)
                {
                    _elements[i] = _elements[i - 1];
                }
            }
            _elements[0] = CronLineTimeElement.CreateElement(seconds);
        }

        /// <summary>
        /// True when any field has several comma-separated parts or a range as its first part. A
        /// comment-only line is never complex.
        /// </summary>
        public bool isComplex()
        {
            if (_elements == null)
            {
                return false;
            }
            foreach (CronLineTimeElement cle in _elements)
            {
                if ((cle != null) && cle.isComplex())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A new line uses the five-field layout with every field empty. Empty fields print as '*'
        /// and contain every value.
        /// </summary>
        public CronLine()
        {
            initTime();
            _command = String.Empty;
            _commented = false;
        }

        public void initTime()
        {
            _elements = new CronLineTimeElement[6];
            for (int i = 0; i < 5; i++)
            {
                _elements[i] = new CronLineTimeElement();
            }
        }

        /// <summary>
        /// Scans the trimmed text once, cutting a field at each whitespace character or at the last
        /// character while fewer than six fields have been read. If a sixth token parses as a
        /// field, the line becomes six-field: '0 0 * * * 5' reads as second 0, minute 0, weekday 5
        /// and no command. Returns null for null input, for a bad field on an uncommented line, for
        /// a '#' in fields two to five, or for fewer than five fields.
        /// </summary>
        public static CronLine parseLine(String cronLine)
        {
            int start = 0;
            int element = 0;
            CronLine result;
            if (cronLine == null)
            {
                return null;
            }

            result = new CronLine();
            cronLine = cronLine.Trim();
            result._elements[5] = null;
            for (int i = 0; i < cronLine.Length; i++)
            {
                char c = cronLine[i];
                if (Char.IsWhiteSpace(c) || (i == cronLine.Length - 1))
                {
                    if (element < 6)
                    {
                        if (i == cronLine.Length - 1)
                        {
                            //hack, in case of last element without white-space at the end of the line. add it.
                            i++;
                        }
                        if (i - start > 0)
                        {
                            CronLineTimeElement newElement = CronLineTimeElement.CreateElement(cronLine.Substring(start, i - start));
                            if (newElement == null)
                            {
                                if (element == 5)
                                {
                                    //might be year. mark as empty and try again...
                                    result._elements[element++] = null;
                                    // Setting i to start - 1 makes the loop revisit the rejected
                                    // token with element now at 6. The command branch below then
                                    // takes that token and everything after it.
                                    i = start - 1;
                                    continue;
                                }
                                else
                                {
                                    // A bad field on a line marked commented turns the whole
                                    // trimmed line into a comment-only line with no fields.
                                    // Without the mark, the line is rejected.
                                    if (result._commented)
                                    {
                                        result._comments = cronLine;
                                        result._elements = null;
                                        return result;
                                    }
                                    else
                                        return null;
                                }
                            }
                            else
                            {
                                result._elements[element++] = newElement;
                            }
                        }
                        start = i + 1;
                        continue;
                    }
                }
                // Only a '#' inside the first token marks the line commented. That token is still
                // parsed as a field, so whether the line keeps its fields depends on that parse.
                if ((c == CronParser._commentChar) && !result._commented && (element < 5))
                {
                    if (element == 0)
                    {
                        result._commented = true;
                    }
                    else
                    {
                        return null;
                    }
                }
                else if (!Char.IsWhiteSpace(c) && (element > 5))
                {
                    //extra stuff, need to copy to command
                    start = i;
                    // The command runs up to the first '#' after its start and keeps any
                    // whitespace before it. The '#' and the rest become the comments. If there is
                    // no '#', IndexOf gives -1, which is below start, so the whole rest is the
                    // command.
                    i = cronLine.IndexOf(CronParser._commentChar, start);
                    if (i >= start)
                    {
                        result._command = cronLine.Substring(start, i - start);
                        result._comments = cronLine.Substring(i, cronLine.Length - i);
                    }
                    else
                    {
                        result._command = cronLine.Substring(start, cronLine.Length - start);
                    }

                    return result;
                }
            }
            if (element >= 5)
            {
                result._command = String.Empty;

                return result;
            }
            else
            {
                return null;
            }
        }

        public override String ToString()
        {
            StringBuilder result = new StringBuilder();

            ToString(result);

            return result.ToString();
        }

        /// <summary>
        /// Compares the trimmed commands ordinally and case-sensitively, then every slot in order.
        /// The commented flag, comments and Tag are not compared. Comment-only lines all have an
        /// empty command and no slots, so any two of them are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CronLine))
                return false;
            CronLine cl2 = (CronLine)obj;
            if (!String.Equals(_command.Trim(), cl2.Command.Trim(), StringComparison.Ordinal))
            {
                return false;
            }
            if (_elements == null ^ cl2._elements == null)
            {
                return false;
            }
            if (_elements == null)
            {
                return true;
            }
            if (_elements.Length != cl2._elements.Length)
            {
                return false;
            }
            for (int i = 0; i < _elements.Length; i++)
            {
                if (!CronLineTimeElement.Equals(_elements[i], cl2._elements[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool Equals(CronLine cp1, CronLine cp2)
        {
            if (cp1 == null ^ cp2 == null) return false;
            if (cp1 == null) return true;
            return cp1.Equals(cp2);
        }


        /// <summary>
        /// Writes '#' when the line is commented, then each slot followed by a tab. The null slot 5
        /// of a five-field line still adds a tab, so the command follows two tabs. Comments are set
        /// off by a space after the fields and get a leading '#' if they lack one.
        /// </summary>
        public void ToString(StringBuilder sb)
        {
            if (_elements != null)
            {
                if (_commented)
                {
                    sb.Append(CronParser._commentChar);
                }
                for (int i = 0; i < _elements.Length; i++)
                {
                    if (_elements[i] != null)
                    {
                        _elements[i].ToString(sb);
                    }
                    sb.Append('\t');
                }
                if (Command != null)
                {
                    sb.Append(_command);
                }
            }
            if (!String.IsNullOrEmpty(_comments))
            {
                if (_elements != null)
                {
                    sb.Append(' ');
                }
                if (_comments[0] != CronParser._commentChar)
                {
                    sb.Append(CronParser._commentChar);
                }
                sb.Append(_comments);
            }
        }

        //user-defined value
        public Object Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }

        public int getSecondPeriod()
        {
            return getCronLine2Seconds(this);
        }

        public int getSecondFixed()
        {
            return getCronLine2FixedSeconds(this);
        }

        /**
         * Returns the next occurrence of the command
         */
        public DateTime GetNextOccurrence(DateTime baseTime, DateTime endTime)
        {
            // Builds a candidate one field at a time, from seconds up to months. When a field's
            // GetNext returns -1, that field and all smaller ones restart at their GetFirst values
            // and the next larger field is incremented. When a field moves above its current
            // value, only the smaller fields restart. A candidate at or past endTime is replaced
            // by endTime.
            int nowYears = baseTime.Year;
            int nowMonths = baseTime.Month;
            int nowDays = baseTime.Day;
            int nowHours = baseTime.Hour;
            int nowMinutes = baseTime.Minute;
            int nowSeconds = baseTime.Second;

            int endYears = endTime.Year;
            int endMonths = endTime.Month;
            int endDays = endTime.Day;

            //Get first next value
            int nextYears = nowYears;
            int nextMonths = nowMonths;
            int nextDays = nowDays;
            int nextHours = nowHours;
            int nextMinutes = nowMinutes;
            int nextSeconds = nowSeconds + 1;

            if (Seconds != null)
            {
                nextSeconds = Seconds.GetNext(nextSeconds);
                if (nextSeconds < 0)
                {
                    nextSeconds = Seconds.GetFirst();
                    nextMinutes++;
                }
            }
            else
            {
                nextSeconds = 0;
            }

            nextMinutes = Minute.GetNext(nextMinutes);
            if (nextMinutes < 0)
            {
                nextMinutes = Minute.GetFirst();
                nextHours++;
            }
            else if (nextMinutes > nowMinutes)
            {
                if (Seconds != null)
                {
                    nextSeconds = Seconds.GetFirst();
                }
            }

            // These bounds are written onto the field objects and remain after the call. Because
            // Maximum is exclusive, hours run 0..23, days 1..31, months 1..12 and weekdays below
            // 7. Minutes and seconds keep the default 0..59.
            Hour.Maximum = 24;
            nextHours = Hour.GetNext(nextHours);
            if (nextHours < 0)
            {
                if (Seconds != null)
                {
                    nextSeconds = Seconds.GetFirst();
                }
                nextMinutes = Minute.GetFirst();
                nextHours = Hour.GetFirst();
                nextDays++;
            }
            else if (nextHours > nowHours)
            {
                if (Seconds != null)
                {
                    nextSeconds = Seconds.GetFirst();
                }
                nextMinutes = Minute.GetFirst();
            }

            //Days range can be one bigger in case of Truncating
            Day.Minimum = 1;
            Day.Maximum = 32;

            nextDays = Day.GetNext(nextDays);
            bool biggerDayofMonth;

            while (true)
            {
                if (nextDays < 0)
                {
                    if (Seconds != null)
                    {
                        nextSeconds = Seconds.GetFirst();
                    }
                    nextMinutes = Minute.GetFirst();
                    nextHours = Hour.GetFirst();
                    nextDays = Day.GetFirst();
                    nextMonths++;
                }
                else if (nextDays > nowDays)
                {
                    if (Seconds != null)
                    {
                        nextSeconds = Seconds.GetFirst();
                    }
                    nextMinutes = Minute.GetFirst();
                    nextHours = Hour.GetFirst();
                }

                //Month range can be one bigger in case of Truncating
                Month.Minimum = 1;
                Month.Maximum = 13;
                nextMonths = Month.GetNext(nextMonths);

                if (nextMonths < 0)
                {
                    if (Seconds != null)
                    {
                        nextSeconds = Seconds.GetFirst();
                    }
                    nextMinutes = Minute.GetFirst();
                    nextHours = Hour.GetFirst();
                    nextDays = Day.GetFirst();
                    nextMonths = Month.GetFirst();
                    nextYears++;
                }
                else if (nextMonths > nowMonths)
                {
                    if (Seconds != null)
                    {
                        nextSeconds = Seconds.GetFirst();
                    }
                    nextMinutes = Minute.GetFirst();
                    nextHours = Hour.GetFirst();
                    nextDays = Day.GetFirst();
                }

                biggerDayofMonth = ((nextDays != nowDays) || (nextMonths != nowMonths) || (nextYears != nowYears));
                // A day is accepted if it is 28 or less, if year, month and day all equal
                // baseTime's, or if the calendar month has that many days. Day 31 in a 30-day
                // month fails all three tests.
                if ((nextDays <= 28) || !biggerDayofMonth || (nextDays <= Calendar.GetDaysInMonth(nextYears, nextMonths)))
                    break;

                if ((nextYears >= endYears) && (nextMonths >= endMonths) && (nextDays >= endDays))
                {
                    //in any case (condition,year,month, same days) 
                    //must be past with no changes because we are in end time limit
                    return endTime;
                }
                else
                {
                    // Setting -1 sends the next pass through the day-wrap branch, which resets the
                    // time fields and increments the month.
                    nextDays = -1;
                }
            }

            DateTime timeResult = new DateTime(nextYears, nextMonths, nextDays, nextHours, nextMinutes, nextSeconds, 0, baseTime.Kind);
            if (timeResult >= endTime)
            {
                return endTime;
            }
            WeekDay.Maximum = 7;
            // DayOfWeek counts Sunday as 0 through Saturday as 6, so weekday fields are matched on
            // that scale. Contains ignores the Maximum set above.
            if (WeekDay.Contains((int)timeResult.DayOfWeek))
            {
                return timeResult;
            }

            // Retrying from 23:59:59 of the rejected day moves the search to the next day. Each
            // rejected day adds one recursion level, until a matching day or the deadline is
            // reached.
            return GetNextOccurrence(new DateTime(nextYears, nextMonths, nextDays, 23, 59, 59, 0, baseTime.Kind), endTime);
        }

        /// <summary>
        /// Returns current gregorian calendar instance
        /// </summary>
        protected System.Globalization.Calendar Calendar
        {
            get
            {
                return System.Globalization.CultureInfo.InvariantCulture.Calendar;
            }
        }
    }
}
