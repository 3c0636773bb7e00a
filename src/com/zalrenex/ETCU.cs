/*
 * Converts between DateTime, seconds since EPOCH0 and millisecond counts from
 * Environment.TickCount. It also compares tick counts in a way that survives the counter wrapping
 * from int.MaxValue to int.MinValue. A tick value is read as a distance from the current count, so
 * it only has meaning within about 24.8 days of now.
 */
using System;

namespace com.zalrenex
{
    public static class ETCU
    {
        public static readonly DateTime EPOCH0 = new DateTime(1970, 1, 1);
        public static DateTime getTimeFromEpoch(Int64 epoch)
        {
            try
            {
                // A large value is read as the decimal digits of a yyyyMMddHHmmss timestamp, not
                // as seconds. Digits that don't form a real date make ParseExact throw, and every
                // failure falls back to EPOCH0, as Int64.MinValue does.
                if (epoch >= 19700101000000L)
                {
                    return DateTime.ParseExact(epoch.ToString(), "yyyyMMddHHmmss", null);
                }
                else if (epoch != Int64.MinValue)
                {
                    return EPOCH0.AddSeconds(epoch);
                }
            }
            catch (Exception)
            {
            }
            return EPOCH0;
        }
        public static int getEpoch()
        {
            return getEpochFromTime(DateTime.Now);
        }
        public static int getEpochFromTime(this DateTime time)
        {

            return (Int32)(time - EPOCH0).TotalSeconds;
        }
        public static DateTime getTimeFromTicks(int ticks)
        {
            if (isTooOld(ticks))
            {
                return DateTime.MinValue;
            }
            return DateTime.Now.AddMilliseconds(-(Environment.TickCount - ticks));
        }
        public static int getTicksFromEpoch(int epoch)
        {
            Int64 rt = getEpoch() - epoch;
            // An epoch more than int.MaxValue milliseconds, about 24.8 days, in the past has no
            // tick and gives 0. A future epoch passes this check and gives a tick ahead of the
            // current count.
            if ((rt * 1000) > 0x7fffffff)
            {
                return 0;
            }
            rt = rt * 1000;
            return (int)(Environment.TickCount - rt);
        }
        public static int getEpochFromTicks(int ticks)
        {
            Int32 now = Environment.TickCount;
            if (isTooOld(ticks, now))
            {
                return 0;
            }
            return getEpoch() - ((now - ticks) / 1000);
        }
        public static bool isTooOld(Int32 value, Int32 now)
        {
            // Adding 128 lets a value up to 128 ms ahead of now count as current. Example: with
            // now 1000, value 1100 gives 28 and is not too old, while value 1200 gives -72, read
            // as 4294967224, and is too old.
            UInt32 vall = (UInt32)(now - value + 128);
            if (vall > 0x7FFFFFFF)
            {
                return true;
            }
            return false;
        }
        public static bool isTooOld(Int32 value)
        {
            return isTooOld(value, Environment.TickCount);

        }
        public static bool LT(Int32 value, Int32 value2)
        {
            // The wrapping difference is read as unsigned, so value2 counts as later when it is 1
            // to int.MaxValue steps ahead. Example: LT(int.MaxValue, int.MinValue) gives a
            // difference of 1 and returns true.
            UInt32 v = (UInt32)(value2 - value);
            if (v > 0x7FFFFFFF || v == 0)
            {
                return false;
            }
            return true;
        }
        public static bool LE(Int32 value, Int32 value2)
        {
            UInt32 v = (UInt32)(value2 - value);
            if (v > 0x7FFFFFFF)
            {
                return false;
            }
            return true;
        }
        public static bool GT(this Int32 value, Int32 value2)
        {
            UInt32 v = (UInt32)(value - value2);
            if (v > 0x7FFFFFFF || v == 0)
            {
                return false;
            }
            return true;
        }
        public static bool GE(this Int32 value, Int32 value2)
        {
            UInt32 v = (UInt32)(value - value2);
            if (v > 0x7FFFFFFF)
            {
                return false;
            }
            return true;
        }
        public static DateTime getDate(Int32 value, Int32 now)
        {
            if (LE(value, now))
            {
                // For a value at or before now, the elapsed time is subtracted, so the date lies
                // in the past; later values add their distance ahead of now.
                return DateTime.Now.AddMilliseconds(-(double)(UInt32)(now - value));
            }
            else
            {
                return DateTime.Now.AddMilliseconds(value - now);
            }
        }
    }
}
