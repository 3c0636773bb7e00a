/*
 * Provides two orderings: one reverses an ascending comparer, which defaults to the type's default
 * ordering, and one orders strings by the integers StringUtilities.getIntValue returns for them.
 */
using System.Collections.Generic;

namespace com.zalrenex
{
    public class DescComparer<T> : IComparer<T>
    {
        protected IComparer<T> _ascComparer;
        public static DescComparer<T> get()
        {
            return new DescComparer<T>();
        }
        public DescComparer()
            : this(null)
        {
        }
        public DescComparer(IComparer<T> ascComparer)
        {
            this._ascComparer = ascComparer;
            if (this._ascComparer == null)
                this._ascComparer = Comparer<T>.Default;
        }
        public int Compare(T x, T y)
        {
            // Swapping the arguments reverses the order: with default int ordering, Compare(1, 2)
            // is positive, so 2 sorts before 1.
            return _ascComparer.Compare(y, x);
        }
    }
    public class NumComparer : IComparer<string>
    {
        public static NumComparer get()
        {
            return new NumComparer();
        }
        public NumComparer()
        {
        }
        public int Compare(string x, string y)
        {
            int? xx = StringUtilities.getIntValue(x);
            int? yy = StringUtilities.getIntValue(y);
            // Text with no integer value ties with other such text and sorts before any text that
            // has one.
            if (!xx.HasValue && !yy.HasValue)
                return 0;
            if (!xx.HasValue)
                return -1;
            if (!yy.HasValue)
                return 1;
            if (xx.Value != yy.Value)
                return xx.Value > yy.Value ? 1 : -1;
            return 0;
        }
    }
}
