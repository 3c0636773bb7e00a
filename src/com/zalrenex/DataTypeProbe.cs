/*
 * Identifies a measured channel by a data type id and a probe number, and looks up type details
 * lazily in DataTypeManager. get interns instances in a static dictionary keyed by both values
 * packed into one int. fromStringWithExtraText reads the same "type[probe]" form that id writes
 * and returns any text after it. Equality compares base data type ids rather than import ids and
 * treats probe 255 as matching any probe, while probes 128 to 254 mark raw readings. The static
 * helpers give null-safe comparisons and searches over arrays of probes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using com.zalrenex;
using com.zalrenex.units;

namespace com.zalrenex
{
    public class DataTypeProbe : IDataTypeProbe, IComparable, IComparable<IDataTypeProbe>
    {
        #region Cache
        public static object _cacheLock = new object();
        /// <summary>
        /// Keyed by the packed value built in get; get reads and writes it only under _cacheLock.
        /// </summary>
        public static Dictionary<int, DataTypeProbe> _cache = new Dictionary<int, DataTypeProbe>();

        public static DataTypeProbe get(int dataType, int probe)
        {
            // Probe is clamped to -1..255, so any negative value becomes -1 and anything above 255
            // becomes 255.
            if (probe < 0)
                probe = -1;
            if (probe > 255)
                probe = 255;

            // Packs the type above nine probe bits: type 3, probe 2 gives 3 * 512 + 2 = 1538.
            // Probe -1 masks to 511, so (3, -1) gives 2047 and stays apart from (3, 255) at 1791.
            int hash = (dataType << 9) + (probe & 511);

            DataTypeProbe instance = null;
            // The lookup and the store both take the lock, so only one instance is stored per key.
            lock (_cacheLock)
            {
                if (_cache.TryGetValue(hash, out instance))
                    return instance;

                // The shift pair drops the top nine bits and sign-extends from bit 22, so ids that
                // fit in 23 signed bits are unchanged.
                dataType = (dataType << 9) >> 9; // Just in case (< 0)
                instance = new DataTypeProbe(dataType, probe);

                _cache[hash] = instance;

                return instance;
            }
        }

        public static DataTypeProbe fromString(string s)
        {
            // Returns null when the text has no leading type number.
            Doublet<DataTypeProbe, string> r = fromStringWithExtraText(s);
            if (r == null)
                return null;
            return r.Key;
        }

        public static Doublet<DataTypeProbe, string> fromStringWithExtraText(string s)
        {
            if (string.IsNullOrEmpty(s))
                return null;

	        // -1 means not seen yet; a probe left at -1 reaches get unchanged.
	        int dataType = -1;
            int probe = -1;
            int probeStart = -1;
            int probeEnd = -1;

            // Digits before '[' build the type and digits after it build the probe; spaces and
            // tabs are skipped anywhere, and the first other character ends the scan. Example:
            // "12[3] abc" gives type 12, probe 3 and extra text " abc"; "7 x" gives type 7, probe
            // -1 and "x".
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '[')
                {
                    probeStart = i;
                    continue;
                }
                if (c == ' ' || c == '\t')
                    continue;

                if (c >= '0' && c <= '9')
                {
                    if (probeStart >= 0)
                    {
                        if (probe == -1)
                            probe = (c - '0');
                        else
                            probe = probe * 10 + (c - '0');
                    }
                    else
                    {
                        if (dataType == -1)
                            dataType = (c - '0');
                        else
                            dataType = dataType * 10 + (c - '0');
                    }
                }
                else
                {
                    probeEnd = i;
                    // A closing ']' belongs to the token, so the extra text starts after it.
                    if (probeStart >= 0 && c == ']')
                        probeEnd++;

                    break;
                }
            }

	        // A string with no type digit gives null. If the scan ran to the end without a
	        // stopping character, probeEnd stays -1 and the extra text is empty.
	        if (dataType >= 0)
		        return new Doublet<DataTypeProbe, string>(DataTypeProbe.get(dataType, probe), (probeEnd > 0?s.Substring(probeEnd):string.Empty));
            return null;
        }

        public static DataTypeProbe fromDataType(DataTypes staticDataType)
        {
            // Builds a new instance with the wildcard probe 255, without going through the cache.
            return new DataTypeProbe(DataTypeManager.getDTId(staticDataType), 255);
        }

        #endregion

        /// <summary>
        /// Compares element by element with the wildcard rules of equals; two null arrays count as
        /// equal.
        /// </summary>
        public static bool ArraysEquals(IDataTypeProbe[] dp1, IDataTypeProbe[] dp2)
        {
            if (dp1 == null && dp2 == null)
                return true;
            if (dp1 == null || dp2 == null)
                return false;
            if (dp1.Length != dp2.Length)
                return false;
            for (int i = 0; i < dp1.Length; i++)
            {
                if (!Equals(dp1[i], dp2[i]))
                    return false;
            }

            return true;
        }

        public static bool Equals(IDataTypeProbe dp1, IDataTypeProbe dp2)
        {
            if (dp1 == null && dp2 == null)
                return true;
            if (dp1 == null || dp2 == null)
                return false;
            return dp1.equals(dp2);
        }

        public static bool BaseEquals(IDataTypeProbe dp1, IDataTypeProbe dp2)
        {
            if (dp1 == null && dp2 == null)
                return true;
            if (dp1 == null || dp2 == null)
                return false;
            // Compares against the other probe's base type and probe number. The byte cast turns
            // -1 into 255 in the default unchecked context, and 255 then matches any probe.
            return dp1.equals(dp2.getDataType(), (byte)dp2.getProbe());
        }

        public static bool Contains(IDataTypeProbe[] arr, IDataTypeProbe dp)
        {
            return IndexOf(arr, dp, 0) >= 0;
        }

        /// <summary>
        /// Returns -1 for null inputs or a start index outside the array. Matching uses dp.equals,
        /// so a probe of 255 finds the first entry with the same base type.
        /// </summary>
        public static int IndexOf(IDataTypeProbe[] arr, IDataTypeProbe dp, int startsAt)
        {
            if (dp == null || arr == null || startsAt >= arr.Length || startsAt < 0)
                return -1;
            for (int i = startsAt; i < arr.Length; i++)
            {
                if (dp.equals(arr[i]))
                    return i;
            }
            return -1;
        }

        public static bool ContainsOne(IDataTypeProbe[] src, IDataTypeProbe[] needle)
        {
            return IndexOf(src, needle, 0) >= 0;
        }

        /// <summary>
        /// Returns the first index in src whose element appears anywhere in needle.
        /// </summary>
        public static int IndexOf(IDataTypeProbe[] src, IDataTypeProbe[] needle, int startsAt)
        {
            if (src == null || needle == null || startsAt >= src.Length || startsAt < 0)
                return -1;
            for (int i = startsAt; i < src.Length; i++)
            {
                if (IndexOf(needle, src[i], 0) >= 0)
                    return i;
            }
            return -1;
        }

        public static bool isOnlyAsync(IDataTypeProbe[] dts)
        {
            // True as soon as one probe's type is async-only; an empty array gives false.
            foreach(IDataTypeProbe dp in dts)
            {
                DataTypeInfo dti = dp.getDataTypeInfo();
                if (dti != null && dti.isOnlyAsync())
                    return true;
            }
            return false;
        }

        public static IDataTypeProbe[] getDistinctDataTypeProbe(List<IDataTypeProbe[]> dataTypesProbesList)
        {
            if (dataTypesProbesList == null)
                return null;

            List<IDataTypeProbe> alreadyIn = new List<IDataTypeProbe>();
            foreach (IDataTypeProbe[] l in dataTypesProbesList)
            {
                foreach (IDataTypeProbe dp in l)
                {
                    // List.Contains calls Equals, so the probe-255 wildcard applies: an entry
                    // equal to one already kept is dropped, and the first one seen keeps its
                    // place.
                    if (!alreadyIn.Contains(dp))
                        alreadyIn.Add(dp);
                }
            }
            return alreadyIn.ToArray();
        }

        public static DataTypeProbe[] fromIdsProbes(int[] importId, int[] probes)
        {
            if (importId == null)
                return null;

            // ProbesCanBeNull
            if (probes != null && probes.Length != importId.Length)
                return null;

            DataTypeProbe[] res = new DataTypeProbe[importId.Length];
            for(int i = 0; i < importId.Length; i++)
            {
                // Creates new instances directly rather than through get, so they are not shared
                // with the cache; a null probes array gives probe 0.
                res[i] = new DataTypeProbe(importId[i], probes != null?probes[i] : 0);
            }
            return res;
        }

        /// <summary>
        /// -100 marks the base id as not yet resolved; getDataType fills it on first use.
        /// </summary>
        protected int _baseId = -100;

        /// <summary>
        /// Only the import id and probe are marked for JSON; the other fields are caches rebuilt on
        /// demand.
        /// </summary>
        [JsonProperty]
        protected int _importDataTypeId = -100;
        [JsonProperty]
        protected int _probe;

        protected DataTypeInfo _dataTypeInfo = null;
        protected DataTypes? _fixedDataType = null;

        protected string _id = null;

        protected DataTypeProbe()
        {

        }

        protected DataTypeProbe(int importDataTypeId, int probe)
        {
            this._importDataTypeId = importDataTypeId;
            this._probe = probe;
        }

        public DataTypes getFixedDataType()
        {
            if (!_fixedDataType.HasValue)
            {
                _fixedDataType = DataTypeManager.convertToDataType(this._importDataTypeId);
            }
            return _fixedDataType.Value;
        }

        public DataTypeInfo getDataTypeInfo()
        {
            if (_dataTypeInfo == null)
            {
                _dataTypeInfo = DataTypeManager.getDT(this._importDataTypeId);
            }
            return _dataTypeInfo;
        }

		public int getDataType()
		{
            // The first call clears the cached info and fixed type before resolving. It then uses
            // the info's base id, or the import id when DataTypeManager has no entry. A base id of
            // -100 would be resolved again on every call.
            if (_baseId == -100)
            {
                this._dataTypeInfo = null;
                this._fixedDataType = null;
                if (getDataTypeInfo() != null)
                {
                    _baseId = getDataTypeInfo().getBaseId();
                }
                else
                {
                    _baseId = _importDataTypeId;
                }
            }
            return _baseId;
		}

        public int getImportNum()
        {
            return _importDataTypeId;
        }

		public int getProbe()
		{
			return _probe;
		}

        public Unit getBaseUnit()
		{
            if (this.getDataTypeInfo() != null)
            {
                return this.getDataTypeInfo().DefaultUnit;
            }
            return null;
		}

        public bool canBeExpressedAsDouble()
        {
            if (this.getDataTypeInfo() != null)
            {
                return this.getDataTypeInfo().canBeExpressedAsDouble();
            }
            return false;
        }

        public bool isAnalog()
        {
            return this.getCSharpType() == typeof(double);
        }

        public bool isBoolean()
        {
            return this.getCSharpType() == typeof(bool);
        }

        public System.Type getCSharpType()
        {
            if (getDataTypeInfo() != null)
            {
                return getDataTypeInfo().getCSharpType();
            }
            return null;
        }

		public bool isRaw()
		{
			// Probes 128 to 254 are raw; 255 is the wildcard and is not raw.
			return _probe >= 128 && _probe != 255;
		}

		public int getRawProbe()
		{
            // Raw probes lose the 128 offset: 130 gives 2, while 5 and 255 come back unchanged.
            return (_probe >= 128 && _probe != 255)?(_probe - 128):_probe;
		}

		public bool isSameDataType(int dataTypeId)
		{
            // An exact import id matches first; without DataTypeManager info it is the only way to
            // match.
            if (dataTypeId == _importDataTypeId) // Just in case
                return true;

			if (this.getDataTypeInfo() != null)
			{
                if (getDataType() == dataTypeId)
                    return true;

                // Also matches when the other id resolves to this probe's base id, so two import
                // ids that share a base count as the same type.
                DataTypeInfo dti2 = DataTypeManager.getDT(dataTypeId);
                if (dti2 != null)
                {
                    if (getDataType() == dti2.getBaseId())
                        return true;
                }
			}
			return false;
		}

		public bool isSameDataType(DataTypeInfo dtp)
		{
			return dtp != null && getDataType() == dtp.getBaseId();
		}

		public bool isSameDataType(IDataTypeProbe dtp)
		{
            // Needs this probe's info to be known; the other side only has to report its base id.
            return dtp != null && getDataTypeInfo() != null && getDataType() == dtp.getDataType();
		}

		public bool isSameDataType(DataTypes fixedDataType)
		{
			return getFixedDataType() == fixedDataType;
		}

		public bool equals(IDataTypeProbe dtp)
		{
			// Requires the same concrete class, so a DataTypeProbe never equals an
			// AdvancedDataTypeProbe. The two must also share a base id, and their probes must
			// match or one of them must be 255.
			return dtp is DataTypeProbe &&  dtp != null && dtp.GetType() == this.GetType()
                && dtp.getDataType() == this.getDataType() && (dtp.getProbe() == _probe || dtp.getProbe() == 255 || _probe == 255);
		}

		public bool equals(int dataTypeId, byte probe)
		{
			// Taking the probe as a byte keeps it in 0..255. The type test goes through
			// isSameDataType, so import ids with the same base also match.
			return (probe == _probe || probe == 255 || _probe == 255) && isSameDataType(dataTypeId);
		}

		public override bool Equals(Object obj)
		{
			return this.equals(obj as IDataTypeProbe);
		}

		/// <summary>
		/// Example: base type 12 and probe 3 give (12 &lt;&lt; 16) | 3 = 786435.
		/// </summary>
		public override int GetHashCode()
		{
			// NB: Assuming probe < 255 (< 2^9)
			return (getDataType() << 16) | (_probe & 511);
		}

		/// <summary>
		/// Pour affichage, en langue de l'utilisateur.
		/// </summary>
		public string toUserString()
		{
            // Shows "Raw : " for raw probes, then the type name in the current UI culture, then
            // the stored probe rather than the raw one, so probe 130 shows " [130]". Probes 0 and
            // 128 get no suffix. A type unknown to DataTypeManager falls back to id().
            if (getDataTypeInfo() != null)
				return (isRaw()?"Raw : ":"") + DataTypeManager.Instance.getTranslation(getDataTypeInfo(), System.Threading.Thread.CurrentThread.CurrentUICulture) + ((getRawProbe() > 0)?" ["+_probe+"]":string.Empty);
			return this.ToString();
		}

        /// <summary>
        /// Pour affichage général
        /// </summary>
		public override string ToString()
		{
            return this.id();
		}

        /// <summary>
        /// Chaîne de caractère unique.
        /// </summary>
		public string id()
		{
            // Cached on first call: base type 12 and probe 3 give "0012[003]", which fromString
            // parses back to type 12, probe 3.
            if (_id == null)
			    _id = String.Format("{0:0000}[{1:000}]", this.getDataType(), this._probe);
            return _id;
		}

        public int CompareTo(Object obj)
        {
            if (!(obj is IDataTypeProbe))
                return 1;
            // Orders by hash code. For base ids below 32768 and non-negative probes this sorts by
            // base type first, then probe; a probe of -1 masks to 511 and sorts after 255.
            return this.GetHashCode().CompareTo(obj.GetHashCode());
        }

        public int CompareTo(IDataTypeProbe other)
        {
            // null sorts before any probe.
            if (other == null)
                return 1;
            return this.GetHashCode().CompareTo(other.GetHashCode());
        }
    }
    }
