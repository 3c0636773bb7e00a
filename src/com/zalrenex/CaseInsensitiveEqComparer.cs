/*
 * Supplies a shared comparer that treats strings as equal regardless of letter case, with null
 * equal only to null, for use as a key comparer in dictionaries and sets.
 */
using System;
using System.Collections.Generic;

namespace com.zalrenex
{
    public class CaseInsensitiveEqComparer : EqualityComparer<string>
    {
        protected static CaseInsensitiveEqComparer _instance = new CaseInsensitiveEqComparer();
        public static CaseInsensitiveEqComparer Instance { get { return _instance; } }
        public override bool Equals(string x, string y)
        {
            if (x == null && y == null) return true;
            if (x == null || y == null) return false;
            return x.Equals(y, StringComparison.OrdinalIgnoreCase);
        }
        public override int GetHashCode(string obj)
        {
            if (obj == null) return 0;
            // Hashing the lowered form makes "ABC" and "abc" hash alike, as equality requires.
            return obj.ToLowerInvariant().GetHashCode();
        }
    }
}
