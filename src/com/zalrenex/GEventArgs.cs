/*
 * Event argument classes that carry one read-only value of any type, or two with GEventArgs2. The
 * values are set once in the constructor, and subclasses can reach the protected fields.
 */
using System;

namespace com.zalrenex
{

    public class GEventArgs<T> : System.EventArgs
    {
        protected T _value;
        public GEventArgs(T value) : base()
        {
            _value = value;
        }
        public T Value
        {
            get
            {
                return _value;
            }
        }
    }
    public class GEventArgs2<T, U> : GEventArgs<T>
    {
        protected U _value2;
        public GEventArgs2(T value, U value2) : base(value)
        {
            _value2 = value2;
        }

        public U Value2
        {
            get
            {
                return _value2;
            }
        }
    }
}
