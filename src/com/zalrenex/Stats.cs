/*
 * Accumulates the count, minimum, maximum, running mean and sum of squared deviations of values
 * pushed one at a time, so that no values are stored. The array overloads feed the half-open range
 * [from, to) through the single-value push. Every push and clear returns the same instance, so
 * calls can be chained.
 */
using System;
using System.Linq;

namespace com.zalrenex
{
    public class Stats
    {
        protected double oldM;
        protected double newM;
        protected double oldS;
        protected double newS;
        protected double _min;
        protected double _max;
        protected int n;
        /// <summary>
        /// Only the count is reset: the first later push sees n == 1 and overwrites the min, max,
        /// mean and deviation sum.
        /// </summary>
        public Stats clear()
        {
            n = 0;
            return this;
        }
        public Stats push(double[] arr, int from, int to)
        {
            // A range is used only when 0 <= from < to <= arr.Length; an empty, reversed or
            // out-of-bounds range adds nothing.
            if (from < 0 || from >= to || arr == null || arr.Length < to)
                return this;
            for (int i = from; i < to; i++)
            {
                push(arr[i]);
            }
            return this;
        }
        public Stats push(float[] arr, int from, int to)
        {
            if (from < 0 || from >= to || arr == null || arr.Length < to)
                return this;
            for (int i = from; i < to; i++)
            {
                push(arr[i]);
            }
            return this;
        }
        public Stats push(byte[] arr, int from, int to)
        {
            if (from < 0 || from >= to || arr == null || arr.Length < to)
                return this;
            for (int i = from; i < to; i++)
            {
                push(arr[i]);
            }
            return this;
        }
        public Stats push(int[] arr, int from, int to)
        {
            if (from < 0 || from >= to || arr == null || arr.Length < to)
                return this;
            for (int i = from; i < to; i++)
            {
                push(arr[i]);
            }
            return this;
        }
        public Stats push(double x)
        {
            n++;
            // See Knuth TAOCP vol 2, 3rd edition, page 232
            if (n == 1)
            {
                _min = _max = x;
                oldM = newM = x;
                oldS = 0;
            }
            else
            {
                if (x < _min)
                    _min = x;
                if (x > _max)
                    _max = x;
                newM = oldM + (x - oldM) / n;
                // The deviation sum grows by the product of the distances from the old and new
                // means: pushing 2 then 4 gives oldM 2, newM 3 and newS 0 + (4-2)*(4-3) = 2.
                newS = oldS + (x - oldM) * (x - newM);

                // set up for next iteration
                oldM = newM;
                oldS = newS;
            }
            return this;
        }
        public int length()
        {
            return n;
        }
        public double amplitude()
        {
            return n > 0 ? (_max - _min) : 0.0;
        }
        public double min()
        {
            // Min and max report NaN when no values are held, while amplitude and mean report 0.
            return n > 0 ? _min : double.NaN;
        }
        public double max()
        {
            return n > 0 ? _max : double.NaN;
        }
        public double mean()
        {
            return n > 0 ? newM : 0.0;
        }
        public double variance()
        {
            // This is the sample variance, dividing by n - 1: for 2 and 4 it is 2 / 1 = 2.
            return (n > 1) ? newS / (n - 1) : 0.0;
        }
        public double standardDeviation()
        {
            return Math.Sqrt(variance());
        }
        public double standardError()
        {
            // With n = 0 this divides 0 by 0 and yields NaN.
            return standardDeviation() / (Math.Sqrt(n));
        }

        public object Tag { get; set; }
    }
}
