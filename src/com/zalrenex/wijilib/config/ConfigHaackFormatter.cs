/*
 * Builds formatters from the fragment lists that HaackFormatter produces when it splits a format
 * string. The annotations are stripped from placeholder names, so formatting and unformatting work
 * on bare field names. The annotated name and bare name map is kept for the field-metadata step in
 * AdvancedFormatter. Format and UnFormat pass the fragments, the dictionary and the shared
 * UnixTimeFormatter instance to HaackFormatter.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    public class ConfigHaackFormatter : AdvancedFormatter
    {
        protected List<ITextExpression> _fragments;

        /// <summary>
        /// TYPE_JSON and TYPE_SPECIAL select their own splitters; any other type value uses the
        /// normal splitter.
        /// </summary>
        public static new ConfigHaackFormatter getFormatter(string value, int type)
        {
            if (type == TYPE_JSON)
            {
                return getFormatter(HaackFormatter.SplitFormatJson(value));
            }
            if (type == TYPE_SPECIAL)
            {
                return getFormatter(HaackFormatter.SplitFormatSpecial(value));
            }
            return getFormatter(HaackFormatter.SplitFormat(value));
        }

        public static new ConfigHaackFormatter getFormatter(string value)
        {
            return getFormatter(HaackFormatter.SplitFormat(value));
        }

        /// <summary>
        /// Returns null when updateFormatDictionary rejects the fragments. Only keys with a marker
        /// after the first character are mapped, for example "level&gt;0&lt;100" to "level". The
        /// FormatExpression fragments of l are renamed in place, so the caller's list is changed
        /// and then kept by the new formatter.
        /// </summary>
        public static ConfigHaackFormatter getFormatter(List<ITextExpression> l)
        {
            ISimpleDic sd = new SimpleDicImpl();
            if (HaackFormatter.updateFormatDictionary(l, sd))
            {
                var nm = new Dictionary<string, string>();
                foreach (var s in sd.keys())
                {
                    // A key that starts with a marker gets k == 0 and is not mapped, so its
                    // fragment keeps its full text.
                    var k = s.IndexOfAny(configSpecialChars);
                    if (k > 0)
                    {
                        nm[s] = s.Substring(0, k);
                    }
                }
                // replace name in keys
                foreach (var s in l)
                {
                    if (s is FormatExpression)
                    {
                        string n = null;
                        if (nm.TryGetValue(((FormatExpression)s).Expression, out n))
                        {
                            ((FormatExpression)s).Expression = n;
                        }
                    }
                }
                return new ConfigHaackFormatter(l, nm);
            }
            return null;
        }

        public ConfigHaackFormatter(List<ITextExpression> fragments, Dictionary<string, string> dic)
        {
            _fragments = fragments;
            _matchingDic = dic;
        }

        public override string Format(ISimpleDic dic)
        {
            return HaackFormatter.HaackFormat(_fragments, dic, UnixTimeFormatter.instance);
        }

        public override bool UnFormat(ISimpleDic dic, string value)
        {
            return HaackFormatter.HaackUnFormat(_fragments, dic, UnixTimeFormatter.instance, value);
        }
    }
}
