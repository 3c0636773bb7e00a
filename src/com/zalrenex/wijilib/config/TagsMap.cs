/*
 * Holds a case-insensitive map of tag parameter infos keyed by name, with an optional base map
 * that lookups can fall back to. find and the three-argument has look in the local map first and
 * consult the base only when allowed. del hides a base entry by storing null locally instead of
 * removing it. The prefix helpers treat a name made of a prefix followed by '_', '-', '.' or a
 * digit as one element of an indexed array, so getsa, getValueDictionary and
 * getValueArrayOrByDelimiter read "color", "color_1" and "color2" as one group. The get, getd and
 * gets overloads substitute a default for a null or NaN result.
 */
using com.zalrenex.parser;
using com.zalrenex.wijilib.config.paramsHolder;
using System;
using System.Collections.Generic;

namespace com.zalrenex.wijilib.config
{
    public class TagsMap : ParamsMapP<string, FieldParamInfoObject, IContext>, ITagsMap<FieldParamInfoObject>
    {
        /// <summary>
        /// The given dictionary is copied into a new one with a case-insensitive comparer, so later
        /// changes to the caller's dictionary are not seen here; a null dictionary yields an empty
        /// map.
        /// </summary>
        public TagsMap(IDictionary<string, FieldParamInfoObject> dic, MathParser parser)
            : base((dic == null) ? new Dictionary<string, FieldParamInfoObject>(StringUtilities.CaseInsensitiveEqComparer) : new Dictionary<string, FieldParamInfoObject>(dic, StringUtilities.CaseInsensitiveEqComparer), parser)
        {
        }

        /// <summary>
        /// Sets the map that find and has fall back to when a name is not found here.
        /// </summary>
        public void setBase(TagsMap map)
        {
            _base = map;
        }

        /// <summary>
        /// Reads only the other map's own entries, not those of its base. Names already present
        /// here are kept, and composite or translated param infos are never copied.
        /// </summary>
        public void updateMissingFromElMap(TagsMap map)
        {
            foreach (KeyValuePair<string, FieldParamInfoObject> kv in map._elements)
            {
                if (!has(kv.Key) && !(kv.Value is ICompositeFieldParamInfo) && !(kv.Value is FieldParamInfoTranslated))
                {
                    _elements[kv.Key] = kv.Value;
                }
            }
        }

        /// <summary>
        /// A local entry wins even when it is null, because TryGetValue then succeeds and the base
        /// is skipped; this is how del hides base entries. With onlyCreatedByUser, a found entry
        /// marked post-created is reported as missing.
        /// </summary>
        public FieldParamInfoObject find(string name, bool onlyLocal, bool onlyCreatedByUser)
        {
            FieldParamInfoObject prm = null;
            if (!_elements.TryGetValue(name, out prm) && _base != null && !onlyLocal)
            {
                prm = _base.find(name, false);
            }
            if (prm != null && onlyCreatedByUser && prm.isPostCreated())
                return null;
            return prm;
        }

        public List<string> getNames(string begin)
        {
            List<string> lst = new List<string>();
            // A null prefix returns every name. Otherwise a name is kept when it starts with the
            // prefix, ignoring case, so 'col' keeps both 'Color' and 'color_2'.
            if (begin != null)
            {
                begin = begin.ToLowerInvariant();
                foreach (string v in names())
                {
                    if (v == null)
                        continue;
                    if (v.StartsWith(begin, StringComparison.OrdinalIgnoreCase))
                    {
                        lst.Add(v);
                    }
                }
            }
            else
            {
                return new List<string>(names());
            }
            return lst;
        }

        /// <summary>
        /// True only when some name continues past the prefix with '_', '-', '.' or a digit. For
        /// prefix 'color', the names 'color_1', 'color2' and 'color.x' count, but 'color' alone and
        /// 'colors' do not.
        /// </summary>
        public bool hasValueArray(string begin)
        {
            if (begin != null)
            {
                begin = begin.ToLowerInvariant();
                foreach (string v in names())
                {
                    if (v == null)
                        continue;
                    if (v.StartsWith(begin, StringComparison.OrdinalIgnoreCase) && v.Length > begin.Length
                        && (v[begin.Length] == '_' || v[begin.Length] == '-' || v[begin.Length] == '.' || char.IsDigit(v[begin.Length])))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// With no indexed names, the single value under the prefix is split on any of the
        /// delimiter characters and empty pieces are dropped: 'a;b;;c' with ';' gives a, b, c. A
        /// null value or a null delimiter yields an empty array.
        /// </summary>
        public string[] getValueArrayOrByDelimiter(string begin, string delimiter, IContext context)
        {
            if (!hasValueArray(begin))
            {
                string s = gets(begin, context);
                if ((s != null) && (delimiter != null))
                {
                    return s.Split(delimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                }
                return new string[0];
            }
            return getsa(begin, context);
        }

        public string[] getsa(string begin, string delimiter, IContext context)
        {
            return getValueArrayOrByDelimiter(begin, delimiter, context);
        }

        /// <summary>
        /// Collects the suffix of each matching name (empty for the exact prefix), sorts the
        /// suffixes as strings, then reads one value per suffix. Names 'color', 'color_10' and
        /// 'color_2' therefore come back in the order '', '_10', '_2', not numerically.
        /// </summary>
        public override string[] getsa(string begin, IContext context)
        {
            List<string> suffixes = new List<string>();
            if (begin != null)
            {
                begin = begin.ToLowerInvariant();
                foreach (string v in names())
                {
                    if (v == null)
                        continue;
                    if (v.StartsWith(begin, StringComparison.OrdinalIgnoreCase))
                    {
                        if (v.Length == begin.Length)
                            suffixes.Add("");
                        else
                        {
                            char c = v[begin.Length];
                            if (c == '_' || c == '-' || c == '.' || char.IsDigit(c))
                            {
                                suffixes.Add(v.Substring(begin.Length));
                            }
                        }
                    }
                }
                suffixes.Sort();
                string[] strings = new string[suffixes.Count];
                for (int i = 0; i < strings.Length; i++)
                {
                    // The key is the lowercased prefix plus the stored suffix, not the name
                    // exactly as stored.
                    strings[i] = gets(begin + suffixes[i], context);
                }
                return strings;
            }
            return new string[0];
        }

        /// <summary>
        /// Matches names the same way as getsa. The keys are the suffixes ('' for the exact
        /// prefix), ordered by the SortedDictionary's default string comparer, and each value is
        /// read under the stored name.
        /// </summary>
        public SortedDictionary<string, string> getValueDictionary(string begin, IContext context)
        {
            SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
            if (begin != null)
            {
                begin = begin.ToLowerInvariant();
                foreach (string v in names())
                {
                    if (v == null)
                        continue;
                    if (v.StartsWith(begin, StringComparison.OrdinalIgnoreCase))
                    {
                        if (v.Length == begin.Length)
                        {
                            dic.Add("", gets(v, context));
                        }
                        else
                        {
                            char c = v[begin.Length];
                            if (c == '_' || c == '-' || c == '.' || char.IsDigit(c))
                            {
                                dic.Add(v.Substring(begin.Length), gets(v, context));
                            }
                        }
                    }
                }
            }
            return dic;
        }

        /// <summary>
        /// With a base map, a null entry is stored so that find no longer falls back to the base
        /// for this name. Without a base the entry is simply removed. Returns this for chaining.
        /// </summary>
        public IParamInfosMap<string, FieldParamInfoObject> del(string name)
        {
            if (_base != null)
                _elements[name] = null;
            else
                _elements.Remove(name);
            return this;
        }

        /// <summary>
        /// Substitutes the default for a null result; getd below does the same for NaN and gets for
        /// null.
        /// </summary>
        public object get(string tag, IContext context, object defaultValue)
        {
            object o = get(tag, context);
            if (o == null)
                return defaultValue;
            return o;
        }

        public double getd(string tag, IContext context, double defaultValue)
        {
            double d = getd(tag, context);
            if (double.IsNaN(d))
                return defaultValue;
            return d;
        }

        public string gets(string tag, IContext context, string defaultValue)
        {
            string s = gets(tag, context);
            if (s == null)
                return defaultValue;
            return s;
        }

        public void setTag(string name, FieldParamInfoObject value)
        {
            _elements[name] = value;
        }

        public override string ToString()
        {
            return "Tags " + TotalCount.ToString() + ((_base == null) ? "" : " on " + _base?.ToString());
        }

        /// <summary>
        /// With onlyCreatedByUser the check goes through find, so post-created entries and local
        /// null entries count as absent. Otherwise the local has is tried first, and the base only
        /// when onlyLocal is false.
        /// </summary>
        public bool has(string name, bool onlyLocal, bool onlyCreatedByUser)
        {
            if (onlyCreatedByUser)
                return find(name, onlyLocal, onlyCreatedByUser) != null;
            return (has(name) || (!onlyLocal && _base != null && _base.has(name)));
        }
    }
}
