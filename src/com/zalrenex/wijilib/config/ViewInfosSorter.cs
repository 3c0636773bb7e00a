/*
 * Orders (name, field info) pairs by field info alone through PHU.Compare, so names never affect
 * the order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace com.zalrenex.wijilib.config
{
    public class ViewInfosSorter : IComparer<KeyValuePair<String, IFieldInfo>>
    {
        public int Compare(KeyValuePair<String, IFieldInfo> x, KeyValuePair<String, IFieldInfo> y)
        {
            return PHU.Compare(x.Value, y.Value);
        }
    }
}
