/*
 * Models one cron time field as a list of comma-separated parts. Each part is '*', a single value
 * or a range, optionally with a '/n' step. CronLineTimeElement parses the text into SubElement
 * objects and answers GetNext, GetFirst and Contains by combining its parts' answers. It keeps
 * only GetNext and GetFirst results within its Minimum..Maximum bounds. Equality and ToString go
 * part by part in list order.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace com.zalrenex.parser
{
    public class CronLineTimeElement
    {
        /// <summary>
        /// Empty only before parsing or for fields built by CronLine.initTime. An empty field
        /// prints as '*', and GetNext, GetFirst and Contains treat it as allowing every value in
        /// range.
        /// </summary>
        private List<SubElement> _subElements = new List<SubElement>();

        /// <summary>
        /// Bounds for GetNext and GetFirst: min is inclusive and max exclusive. The defaults fit
        /// minutes and seconds; GetNextOccurrence sets them for the other fields.
        /// </summary>
        private int max = 60, min = 0;

        public int Maximum
        {
            get
            {
                return max;
            }
            set
            {
                max = value;
            }
        }

        public int Minimum
        {
            get
            {
                return min;
            }
            set
            {
                min = value;
            }
        }

        /// <summary>
        /// Reads BaseElement, so calling this on an empty field adds a '*' part to it.
        /// </summary>
        public bool isComplex()
        {
            if (_subElements.Count > 1)
            {
                return true;
            }
            else
            {
                if (!BaseElement.isContinuous && !BaseElement.isFixed)
                {
                    return true;
                }
            }
            return false;
        }


        public List<SubElement> SubElements
        {
            get
            {
                return _subElements;
            }
        }

        /// <summary>
        /// On an empty field, this creates a '*' part on first access, raising SubElements.Count
        /// from 0 to 1. Equals compares that count.
        /// </summary>
        public SubElement BaseElement
        {
            get
            {
                if (_subElements.Count == 0)
                {
                    _subElements.Add(new SubElement());
                }
                return _subElements[0];
            }
        }

        public static CronLineTimeElement CreateElement(string cronLineElement)
        {
            CronLineTimeElement result = new CronLineTimeElement();
            if (result.parse(cronLineElement))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// If any part fails, the whole field fails: '1,,5' fails on its empty middle part, and ''
        /// fails as a single empty part. Split always yields at least one part, so a successful
        /// parse leaves one or more parts.
        /// </summary>
        protected bool parse(string cronLineElement)
        {
            string[] subElements = cronLineElement.Split(',');
            foreach (string ss in subElements)
            {
                SubElement sub = SubElement.CreateSubElement(ss);
                if (sub == null)
                {
                    return false;
                }
                _subElements.Add(sub);
            }
            return _subElements.Count > 0;
        }

        /// <summary>
        /// Parts are compared pairwise in order, so '1,2' and '2,1' differ. Bounds are not
        /// compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is CronLineTimeElement))
                return false;
            CronLineTimeElement cp2 = (CronLineTimeElement)obj;
            if (_subElements.Count == 0 && cp2._subElements.Count == 0)
            {
                return true;
            }
            if (_subElements.Count != cp2._subElements.Count)
            {
                return false;
            }

            if (!CronLineTimeElement.SubElement.Equals(BaseElement, cp2.BaseElement))
            {
                return false;
            }
            for (int i = 1; i < _subElements.Count; i++)
            {
                if (!CronLineTimeElement.SubElement.Equals(_subElements[i], cp2._subElements[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool Equals(CronLineTimeElement cp1, CronLineTimeElement cp2)
        {
            if (cp1 == null ^ cp2 == null) return false;
            if (cp1 == null) return true;
            return cp1.Equals(cp2);
        }

        public void ToString(StringBuilder sb)
        {
            if (_subElements.Count == 0)
            {
                sb.Append('*');
                return;
            }

            BaseElement.ToString(sb);
            for (int i = 1; i < _subElements.Count; i++)
            {
                sb.Append(',');
                _subElements[i].ToString(sb);
            }
        }

        /// <summary>
        /// Returns the smallest value above start that some part allows within [min, max), or -1.
        /// For '5,20-30/5' with start 21, part '5' gives -1 and the range gives 25, so the result
        /// is 25. A part's -1 is dropped by the res &gt;= min test while min is not negative.
        /// </summary>
        public int GetNext(int start)
        {
            int result = -1;
            if (_subElements == null || _subElements.Count == 0)
            {
                // An empty field steps by one. Below the range it jumps to min: with days (min 1),
                // start -1 gives 1. Past max - 1 it gives -1.
                if ((start + 1 >= min) && (start + 1 < max))
                {
                    return start + 1;
                }
                else
                {
                    if (start + 1 > min)
                    {
                        return -1;
                    }
                    return min;
                }

            }
            for (int i = 0; i < _subElements.Count; i++)
            {
                int res = _subElements[i].GetNext(start);
                if ((res >= min) && (res < max))
                {
                    if ((result == -1) || (result > res))
                    {
                        result = res;
                    }
                }
            }
            return result;
        }

        public int GetFirst()
        {
            int result = -1;
            if (_subElements == null || _subElements.Count == 0)
            {
                return min;
            }
            for (int i = 0; i < _subElements.Count; i++)
            {
                int res = _subElements[i].GetFirst();
                if (res < min && _subElements[i].isContinuous)
                {
                    res = _subElements[i].GetNext(min - 1);
                }
                if ((res >= min) && (res < max))
                {
                    if ((result == -1) || (result > res))
                    {
                        result = res;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Bounds are ignored here, and an empty field contains every value.
        /// </summary>
        public bool Contains(int value)
        {
            if (_subElements == null || _subElements.Count == 0)
            {
                return true;
            }
            for (int i = 0; i < _subElements.Count; i++)
            {
                if (_subElements[i].Contains(value))
                {
                    return true;
                }
            }
            return false;
        }

        public class SubElement
        {
            /// <summary>
            /// A begin of int.MaxValue marks a '*' part. For a single value, end equals begin. each
            /// keeps the raw step, which Each reports as 1 when it is 1 or less.
            /// </summary>
            private int begin = int.MaxValue, end = int.MaxValue;
            public int each = 1;

            public bool isEvery
            {
                get
                {
                    return (begin == int.MaxValue) && (each <= 1);
                }
            }

            /// <summary>
            /// setContinuous also sets each to int.MaxValue, so the step is reset to 1 afterwards.
            /// </summary>
            public void setEvery()
            {
                setContinuous();
                each = 1;
            }

            public int Each
            {
                get
                {
                    if (each > 1)
                    {
                        return each;
                    }
                    else
                    {
                        return 1;
                    }
                }
                set
                {
                    each = value;
                }
            }

            public bool isContinuous
            {
                get { return begin == int.MaxValue; }
            }

            public void setContinuous()
            {
                begin = each = int.MaxValue;
            }

            /// <summary>
            /// A '*' part never counts as fixed, even though its end also holds int.MaxValue.
            /// </summary>
            public bool isFixed
            {
                get { return begin == end && !isContinuous; }
            }

            public int Begin
            {
                get
                {
                    return begin;
                }
                set
                {
                    begin = value;
                }
            }

            public int End
            {
                get
                {
                    return end;
                }
                set
                {
                    end = value;
                }
            }

            public static SubElement CreateSubElement(string cronLineSubElement)
            {
                SubElement result = new SubElement();
                if (result.parse(cronLineSubElement))
                {
                    return result;
                }
                return null;
            }

            /// <summary>
            /// Parses from the right. A '/n' suffix sets the step, and a lone '*' before it ends
            /// the parse. 'a-b' sets end and then begin, while 'a' sets both to the same value. So
            /// '10-20/5' gives 10..20 with step 5, and '5/10' gives the single value 5 with step
            /// 10. '-5' fails for lack of a begin, and '5-' for lack of an end.
            /// </summary>
            public bool parse(string cronLineSubElement)
            {
                begin = int.MaxValue;
                end = int.MaxValue;
                each = 1;

                int lastPosition = cronLineSubElement.Length;
                int p;
                int? iValue;
                p = cronLineSubElement.IndexOf('/');
                if (p >= 0)
                {
                    iValue = StringUtilities.getIntValue(cronLineSubElement, p + 1, lastPosition - p - 1);
                    if (!iValue.HasValue)
                    {
                        return false;
                    }
                    each = iValue.Value;
                    lastPosition = p;
                }
                if (lastPosition == 1)
                {
                    if (cronLineSubElement[0] == '*')
                    {
                        //begin is MaxValue;
                        return true;
                    }
                }
                p = cronLineSubElement.IndexOf('-');
                if (p >= 0)
                {
                    if (lastPosition - p < 2)
                    {
                        return false;
                    }
                    iValue = StringUtilities.getIntValue(cronLineSubElement, p + 1, lastPosition - p - 1);
                    if (!iValue.HasValue)
                    {
                        return false;
                    }
                    end = iValue.Value;
                    lastPosition = p;
                }
                if (lastPosition == 0)
                {
                    return false;
                }
                iValue = StringUtilities.getIntValue(cronLineSubElement, 0, lastPosition);
                if (!iValue.HasValue)
                {
                    return false;
                }
                begin = iValue.Value;
                if (end == int.MaxValue)
                {
                    end = begin;
                }

                return true;
            }
            /// <summary>
            /// Writes '*', the single value or 'begin-end', then '/step' when the step exceeds 1.
            /// </summary>
            public void ToString(StringBuilder sb)
            {

                if (isContinuous)
                {
                    sb.Append('*');
                }
                else if (isFixed)
                {
                    sb.Append(begin);
                }
                else
                {
                    sb.Append(begin).Append('-').Append(end);
                }

                if (Each > 1)
                {
                    sb.Append('/');
                    sb.Append(each);
                }
            }

            /// <summary>
            /// Compares the normalised step, so steps 0 and 1 are equal. Single values compare
            /// begin only.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!(obj is CronLineTimeElement.SubElement))
                    return false;
                CronLineTimeElement.SubElement cp2 = (CronLineTimeElement.SubElement)obj;
                if (isContinuous != cp2.isContinuous)
                {
                    return false;
                }
                if (isFixed != cp2.isFixed || (isFixed && begin != cp2.begin))
                {
                    return false;
                }
                if (!isFixed)
                {
                    if (begin != cp2.begin || end != cp2.end)
                    {
                        return false;
                    }
                }
                return Each == cp2.Each;
            }

            public static bool Equals(CronLineTimeElement.SubElement cp1, CronLineTimeElement.SubElement cp2)
            {
                if (cp1 == null ^ cp2 == null) return false;
                if (cp1 == null) return true;
                return cp1.Equals(cp2);
            }

            /// <summary>
            /// Returns the next value strictly above start, or -1. A '*' part has no upper limit
            /// here; the element's Maximum stops it.
            /// </summary>
            public int GetNext(int start)
            {
                //return next time "start" of a day/hour/minutes/...
                if (Each == 1)
                {
                    if (isContinuous)
                    {
                        return start + 1;
                    }
                    else if (isFixed)
                    {
                        if (begin <= start)
                        {
                            return -1;
                        }
                        return begin;
                    }
                    else
                    {
                        //ranges
                        //we should use the first possitble value from a range
                        if (start < begin)
                        {
                            return begin;
                        }
                        else if (start < end)
                        {
                            return start + 1;
                        }
                    }
                }
                else
                {
                    // A stepped '*' gives the next multiple of the step counted from 0. With step
                    // 15 and start 20: ceil(21 / 15) * 15 = 30.
                    if (isContinuous)
                    {
                        return ((int)Math.Ceiling((double)(start + 1) / (double)Each)) * Each;
                    }
                    else if (isFixed)
                    {
                        // A single value ignores its step.
                        if (begin <= start)
                        {
                            return -1;
                        }
                        return begin;
                    }
                    else
                    {
                        //ranges
                        //we should use the first possitble value from a range
                        if (start < begin)
                        {
                            return begin;
                        }
                        else if (start < end)
                        {
                            // Steps count from begin. For '10-50/15' the values are 10, 25 and 40.
                            // Start 26 gives ceil(17 / 15) * 15 + 10 = 40. Start 45 gives 55,
                            // which is past end, so the result is -1.
                            int res = ((int)Math.Ceiling((double)(start - begin + 1) / (double)Each) * Each) + begin;
                            if (res <= end)
                            {
                                return res;
                            }
                            //next"each"is above range end. use next main step...
                        }
                    }
                }
                return -1; // no match
            }


            /// <summary>
            /// A '*' part starts at 0 whatever its step; the element lifts that to its Minimum.
            /// </summary>
            public int GetFirst()
            {
                if (isContinuous)
                {
                    return 0;
                }
                return begin;
            }

            /// <summary>
            /// Return true if a value matches the Sub Element range and "each"
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public bool Contains(int value)
            {
                // A stepped '*' matches multiples of the step from 0. A single value matches only
                // its begin, whatever its step. A range matches values from begin in step
                // increments up to end inclusive.
                if (isEvery)
                {
                    return true;
                }
                else if (isContinuous)
                {
                    return (value % Each == 0);
                }
                else if (isFixed)
                {
                    return value == begin;
                }
                return value >= begin && value <= end && (value - begin) % Each == 0;
            }


        }
    }

}
