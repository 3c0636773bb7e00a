/*
 * Keeps a device's descriptive values as a string-keyed bag and mirrors them onto typed members
 * through MapUtilities. The string overload of fromDictionary replaces or merges into the bag,
 * then maps the whole bag onto members using the type from getMappingType. The object overload
 * sets members directly and stores each value as text. toDictionary and toStringDictionary read
 * members back and append any bag entries the mapping did not produce. Subclasses override
 * getMappingType so the same logic maps their own members.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace com.zalrenex.welrilio.model
{
    public class DeviceInfos
    {
        private IJIDevice _device;
        private string _name;
        private string _commentaires;
        /// <summary>
        /// Holds every raw key/value last supplied, including keys no member maps, so they survive
        /// a round trip through toDictionary.
        /// </summary>
        private Dictionary<string, string> _datas = new Dictionary<string, string>();

        public DeviceInfos(IJIDevice device)
        {
            _device = device;
        }

        public string getName()
        {
            return _name;
        }

        public void setName(string value)
        {
            _name = value;
        }

        public string getCommentaires()
        {
            return _commentaires;
        }

        public void setCommentaires(string value)
        {
            _commentaires = value;
        }



        /// <summary>
        /// Subclasses return their own type so MapUtilities maps their extra members; the base maps
        /// DeviceInfos.
        /// </summary>
        protected virtual Type getMappingType()
        {
            return typeof(DeviceInfos);
        }


        /// <summary>
        /// With update false the bag becomes a copy of datas. With update true, a null value
        /// deletes its key and any other value adds or overwrites it, so {a:null, b:"2"} over
        /// {a:"1"} leaves {b:"2"}.
        /// </summary>
        public virtual void fromDictionary(IDictionary<string, string> datas, bool update)
        {
            if (!update)
                _datas = new Dictionary<string, string>(datas);
            else
            {
                foreach (KeyValuePair<string, string> entry in datas)
                {
                    if (entry.Value == null)
                        _datas.Remove(entry.Key);
                    else if (_datas.ContainsKey(entry.Key))
                        _datas[entry.Key] = entry.Value;
                    else
                        _datas.Add(entry.Key, entry.Value);
                }

            }
            // Maps the full merged bag, so members whose keys were not in this call are set again
            // from earlier values.
            MapUtilities.setValues(_datas, getMappingType(), this, null);
        }

        public IDictionary<string, object> toDictionary()
        {
            // Bag entries are appended only for keys the mapped result lacks, so member values
            // take precedence over raw bag strings.
            Dictionary<string, string> remaining = new Dictionary<string, string>(_datas);

            Dictionary<string, object> res = MapUtilities.getValues(getMappingType(), this, null);
            foreach (KeyValuePair<string, string> entry in remaining)
            {
                if (!res.ContainsKey(entry.Key))
                    res.Add(entry.Key, entry.Value);
            }

            return res;
        }

        public IDictionary<string, string> toStringDictionary()
        {
            Dictionary<string, string> remaining = new Dictionary<string, string>(_datas);

            // Same precedence as toDictionary, but mapped values come back as strings.
            Dictionary<string, string> res = MapUtilities.getValuesAsString(getMappingType(), this, null);
            foreach (KeyValuePair<string, string> entry in remaining)
            {
                if (!res.ContainsKey(entry.Key))
                    res.Add(entry.Key, entry.Value);
            }

            return res;
        }

        /// <summary>
        /// Sets members from the typed values first, then records each value in the bag as text.
        /// With update false the bag is cleared beforehand, and a null value removes its key only
        /// when updating.
        /// </summary>
        public void fromDictionary(IDictionary<string, object> values, bool update)
        {
            MapUtilities.setValues(values, this, null);
            if (!update)
                _datas.Clear();

            foreach (var entry in values)
            {
                if (entry.Value == null)
                {
                    if (update)
                        _datas.Remove(entry.Key);
                }
                else
                {
                    string val;
                    // Text forms: booleans become "1" or "0", floats and doubles use invariant
                    // culture (2.5 gives "2.5" in any locale), dates become yyyyMMddHHmmss, and
                    // anything else uses ToString.
                    if (entry.Value is Boolean)
                        val = (Boolean)entry.Value ? "1" : "0";
                    else if (entry.Value is float)
                        val = ((float)entry.Value).ToString(CultureInfo.InvariantCulture.NumberFormat);
                    else if (entry.Value is double)
                        val = ((double)entry.Value).ToString(CultureInfo.InvariantCulture.NumberFormat);
                    else if (entry.Value is DateTime)
                        val = ((DateTime)entry.Value).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture.DateTimeFormat);
                    else
                        val = entry.Value.ToString();
                    if (_datas.ContainsKey(entry.Key))
                        _datas[entry.Key] = val;
                    else
                        _datas.Add(entry.Key, val);
                }
            }
        }
    }
}
