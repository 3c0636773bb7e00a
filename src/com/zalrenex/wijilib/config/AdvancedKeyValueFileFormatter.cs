/*
 * Pairs a key formatter with a value formatter. The string constructor builds each one through
 * AdvancedFormatter.getFormatter, so either may be null. updateConfigInfos forwards to the key
 * side first and then to the value side. As a result, with forceNew, a field named on both sides
 * ends up as the entry created by the value formatter.
 */
using com.zalrenex.wijilib.config;
using System.Collections.Generic;

namespace com.zalrenex.wijilib.config
{
    public class AdvancedKeyValueFileFormatter : IAdvancedKeyValueFileFormatter
    {
        protected AdvancedFormatter _keyFormatter, _valueFormatter;

        public AdvancedKeyValueFileFormatter(AdvancedFormatter key, AdvancedFormatter value)
        {
            _keyFormatter = key;
            _valueFormatter = value;
        }

        /// <summary>
        /// Each argument is a format string. A string that no formatter accepts leaves its side
        /// null, and that side is then skipped in updateConfigInfos.
        /// </summary>
        public AdvancedKeyValueFileFormatter(string key, string value)
        {
            _keyFormatter = AdvancedFormatter.getFormatter(key);
            _valueFormatter = AdvancedFormatter.getFormatter(value);
        }

        public AdvancedFormatter getKeyFormatter()
        {
            return _keyFormatter;
        }

        public AdvancedFormatter getValueFormatter()
        {
            return _valueFormatter;
        }

        public virtual void updateConfigInfos(Dictionary<string, IFieldInfo> l, bool forceNew, IBlockInfo template)
        {
            if(_keyFormatter!=null)
            {
                _keyFormatter.updateConfigInfos(l, forceNew, template);
            }
            if(_valueFormatter != null)
            {
                _valueFormatter.updateConfigInfos(l, forceNew, template);
            }
        }
    }
}
