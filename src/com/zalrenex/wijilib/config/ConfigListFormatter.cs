/*
 * Converts between a dictionary of boolean flags and multi-line text, using a "list(key:text,
 * ...)" spec. getFormatter checks the wrapper and the constructor parses the spec into ordered
 * key/text fragments, filling the base class's matching dictionary as it goes. Format writes the
 * text of each fragment whose flag is true. UnFormat reads lines back, sets matched keys true and
 * every other fragment false, and rejects any line matching no fragment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex;

namespace com.zalrenex.wijilib.config
{
    public class ConfigListFormatter : AdvancedFormatter
    {
        protected List<KeyValuePair<string, string>> _fragments;
        protected string _separator;
        protected string[] _altSeparator;
        protected bool _trim;

        public static ConfigListFormatter getFormatter(String value)
        {
            // Returns null unless the value starts with "list(" in any case and ends with ")".
            if (!value.StartsWith("list(", StringComparison.InvariantCultureIgnoreCase)) return null;
            if (!value.EndsWith(")")) return null;
            return new ConfigListFormatter(value);

        }

        public ConfigListFormatter(string value)
        {
            parseList(value);
        }

        public bool parseList(string value)
        {
            if (value.StartsWith("list(", StringComparison.InvariantCultureIgnoreCase))
            {
                _matchingDic = new Dictionary<string, string>();
                _fragments = new List<KeyValuePair<string, string>>();
                // Drops the five-character prefix and the final character, so "list(a:A,b:B)"
                // becomes "a:A,b:B".
                value = value.Substring(5);
                value = value.Substring(0, value.Length - 1);
                foreach (string s in value.Split(','))
                {
                    String[] item = s.Split(':');
                    // Each comma-separated item needs exactly one colon, so neither a key nor a
                    // text may contain ',' or ':'.
                    if (item.Length != 2) throw new Exception("Invalid list format : ");
                    string from = item[0].Trim();
                    int to = from.IndexOfAny(AdvancedFormatter.configSpecialChars);
                    // A special character after the first position truncates the key, with the
                    // full form mapped to the short one; otherwise the key is stored with ":1"
                    // appended.
                    if (to > 0)
                    {
                        _matchingDic[from] = from.Substring(0, to);
                        from = from.Substring(0, to);
                    }
                    else
                    {
                        _matchingDic[from + ":1"] = from;
                    }
                    _fragments.Add(new KeyValuePair<string, string>(from, item[1].Trim()));
                }
                _separator = "\n";
                _altSeparator = new string[] { "\r\n" };
                _trim = true;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the text of each entry set to true in the dictionary, one a line.
        /// </summary>
        public override string Format(ISimpleDic dic)
        {
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> f in _fragments)
            {
                object v = dic.get(f.Key);
                // A bool value is used directly, any other non-null value is parsed from its
                // string form, and null counts as false.
                if (v is bool ? (bool)v : (v != null && StringUtilities.parseBool(v.ToString())))
                    lines.Add(f.Value);
            }
            return String.Join(_separator, lines);
        }

        public override bool UnFormat(ISimpleDic dic, string value)
        {
            String[] dd = value.Split(_altSeparator.Concat(new string[] { _separator }).ToArray(), StringSplitOptions.None);
            // A single blank line is treated as an empty list, so no line is matched and every
            // flag is cleared below.
            if (dd.Length > 1 || (dd.Length == 1 && dd[0].Trim().Length > 0))
            {
                for (int i = 0; i < dd.Length; i++)
                {
                    if (_trim) dd[i] = dd[i].Trim();
                    bool f = false;
                    for (int k = 0; k < _fragments.Count; k++)
                    {
                        if (dd[i].Equals(_fragments[k].Value))
                        {
                            f = true; dic.set(_fragments[k].Key, true);
                        }
                    }
                    // Fails on the first unknown line, leaving any flags already set true in
                    // place.
                    if (!f) return false;
                }
            }
            // Clears the flag of every fragment whose text appears in no line.
            int j = 0;
            while (j < _fragments.Count)
            {
                bool found = false;
                for (int i = 0; i < dd.Length; i++)
                {
                    if (dd[i].Equals(_fragments[j].Value))
                    {
                        found = true;
                    }
                }
                if (!found) dic.set(_fragments[j].Key, false);
                j++;
            }

            return true;
        }
    }
}
