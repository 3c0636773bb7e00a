/*
 * Generic holders that pair a key with one or two values, with a getter and setter for every part
 * and a ToString that shows only the key. Doublet and MutableTriplet are classes, so every holder
 * of a reference sees a change. Triplet is a struct, so each assignment copies it.
 */
using System;

namespace com.zalrenex
{
    public class Doublet<A, B>
    {
        private A _key = default(A);
        private B _value = default(B);
        /// <summary>
        /// Leaves both parts at their type defaults, which is null for reference types.
        /// </summary>
        public Doublet()
        {
        }
        public Doublet(A key, B value)
        {
            _key = key;
            _value = value;
        }
        public A Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }
        public B Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
        /// <summary>
        /// A null key gives an empty string instead of a null reference exception.
        /// </summary>
        public override String ToString()
        {
            return _key?.ToString() ?? string.Empty;
        }
    }
    /// <summary>
    /// Setting a property on a Triplet changes only that copy. A Triplet kept in a list or in
    /// another object's field must be written back for the change to last.
    /// </summary>
    public struct Triplet<A, B, C>
    {
        private A _key;
        private B _value1;
        private C _value2;

        public Triplet(A key, B value1, C value2
            )
        {
            _key = key;
            _value1 = value1;
            _value2 = value2;
        }
        public A Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }
        public B Value1
        {
            get
            {
                return _value1;
            }
            set
            {
                _value1 = value;
            }
        }
        public C Value2
        {
            get
            {
                return _value2;
            }
            set
            {
                _value2 = value;
            }
        }
        public override String ToString()
        {
            return _key?.ToString() ?? string.Empty;
        }
    }
    /// <summary>
    /// Holds the same three parts as Triplet but is a reference type, and it exposes the first
    /// value as Value rather than Value1.
    /// </summary>
    public class MutableTriplet<A, B, C>
    {
        private A _key = default(A);
        private B _value1 = default(B);
        private C _value2 = default(C);
        public MutableTriplet(A key, B value1, C value2
            )
        {
            _key = key;
            _value1 = value1;
            _value2 = value2;
        }
        public A Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }
        public B Value
        {
            get
            {
                return _value1;
            }
            set
            {
                _value1 = value;
            }
        }
        public C Value2
        {
            get
            {
                return _value2;
            }
            set
            {
                _value2 = value;
            }
        }
        public override String ToString()
        {
            return _key?.ToString() ?? string.Empty;
        }
    }
}
