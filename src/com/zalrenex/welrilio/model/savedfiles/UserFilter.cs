/*
 * Holds a named filter definition together with a reference to its base data, and builds a data
 * provider that applies the definition to that base. getBase resolves the _baseData string against
 * a reference device's data types or its other saved filters. getBaseProvider turns that base into
 * a single-data provider. getProvider then asks the definition to build a filter provider over it
 * and sets the provider's name and device. Equality, hashing and ordering all compare Id strings,
 * and Id is generated on first read when unset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace com.zalrenex.welrilio.model.savedfiles
{
    /// <summary>
    /// The comparer, equality and comparable interfaces all judge filters by Id, so two instances
    /// with the same Id count as the same filter.
    /// </summary>
    public class UserFilter : IUserFilter, IComparer<IUserFilter>, IEquatable<IUserFilter>, IEqualityComparer<IUserFilter>, IComparable<IUserFilter>
    {
        private string _name = null;
        private string _id = null;
        private IFilterDefinition _definition = null;
        private string _for = null;
        /// <summary>
        /// Holds either a data type string, possibly with extra text, or the Id of another saved
        /// filter; getBase tries both interpretations.
        /// </summary>
        private string _baseData = null;
        [JsonIgnore]
        private ISavedInfos _referenceDevice = null;
        [JsonIgnore]
        protected IDataFilterProvider _provider = null;
        private bool _isAutoName = true;

        /// <summary>
        /// Whether the filter name is generated automatically
        /// </summary>
        public bool IsAutoName
        {
            get => _isAutoName;
            set => _isAutoName = value;
        }

        /// <summary>
        /// Filter name
        /// </summary>
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// Filter id
        /// </summary>
        public string Id
        {
            get
            {
                // Double-checked lazy generation: the first read of an unset Id stores a new short
                // GUID, so later reads return that same value. The check inside the lock stops two
                // threads from each assigning a different one.
                if (String.IsNullOrEmpty(_id))
                {
                    lock (this)
                    {
                        if (String.IsNullOrEmpty(_id))
                        {
                            _id = ShortGuid.NewGuid().Value;
                        }
                    }
                }

                return _id;
            }
            set => _id = value;
        }

        /// <summary>
        /// Filter definition
        /// </summary>
        public IFilterDefinition Definition
        {
            get => _definition;
            set
            {
                // The old definition is detached only if it still points at this filter, so a
                // definition already moved to another parent is left alone.
                if (_definition != null && _definition.getParent() == this)
                {
                    _definition.setParent(null);
                }

                _definition = value;
                if (_definition != null)
                {
                    _definition.setParent(this);
                }
            }
        }

        /// <summary>
        /// type of data the filter is for. Id like match, word list, replace, any could be used.
        /// </summary>
        public string For
        {
            get => _for;
            set => _for = value;
        }

        public string BaseData
        {
            get => _baseData;
            set => _baseData = value;
        }

        [JsonIgnore]
        public ISavedInfos ReferenceDevice
        {
            get => _referenceDevice;
            set => _referenceDevice = value;
        }

        public IOneDataProvider getBaseProvider()
        {
            return getBaseProvider(ReferenceDevice);
        }

        public IOneDataProvider getBaseProvider(ISavedInfos referenceDevice)
        {
            var info = getBase(referenceDevice);
            if (info != null)
            {
                IDataProvider provider = null;
                // When the base is another user filter, that filter's own provider is built
                // against the same device, so chained filters stack on one another.
                if (info is UserFilterFileInfo)
                {
                    provider = ((UserFilterFileInfo) info).getFilter().getProvider(referenceDevice);
                }
                else
                {
                    provider = info.getDataProvider(true);
                }

                if (provider is IOneDataProvider)
                {
                    return (IOneDataProvider) provider;
                }

                if (provider != null)
                {
                    // A provider that is not single-data is wrapped, so any non-null result of
                    // this method is an IOneDataProvider.
                    return new RestrictToOneDataProvider(null, provider, 0);
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the chain of bases starting from the candidate's base. It refuses when a link has
        /// no filter or carries this filter's Id, which would form a cycle. Example: this is A and
        /// the candidate B is based on A, so the first link resolves to A and the method returns
        /// false. The walk ends at the first base that is not a user filter.
        /// </summary>
        public bool isAllowedBaseForDevice(ISavedInfos referenceDevice, UserFilterFileInfo filter)
        {
            if (filter == null || filter.getFilter() == null)
            {
                return false;
            }

            var iFileInfoV2 = filter.getFilter().getBase(referenceDevice) as UserFilterFileInfo;
            while (iFileInfoV2 != null)
            {
                if (iFileInfoV2.getFilter() == null || iFileInfoV2.getFilter().Id == Id)
                {
                    //not yet defined or circular dependency
                    return false;
                }

                iFileInfoV2 = iFileInfoV2.getFilter().getBase(referenceDevice) as UserFilterFileInfo;
            }

            return true;
        }

        /// <summary>
        /// Resolution order: a saved filter whose Id equals _baseData supplies its data types
        /// string; otherwise _baseData is parsed; if that gives null, the first data type of the
        /// resolved base is used.
        /// </summary>
        public IDataTypeProbe getBaseDataTypeProbe(ISavedInfos referenceDevice)
        {
            DataTypeProbe dataTypeProbe = null;
            // A null argument falls back to the stored reference device.
            if (referenceDevice == null)
            {
                referenceDevice = _referenceDevice;
            }

            foreach (UserFilterFileInfo filterFileInfoV2 in referenceDevice.getFilters())
            {
                if (!ReferenceEquals(this, filterFileInfoV2.getFilter()) && filterFileInfoV2.getFilter() != null &&
                    string.Equals(filterFileInfoV2.getFilter().Id, _baseData))
                {
                    return DataTypeProbe.fromString(filterFileInfoV2.getDatatypesAsString());
                }
            }

            if (_baseData != null)
            {
                dataTypeProbe = DataTypeProbe.fromString(_baseData);
            }

            if (dataTypeProbe == null)
            {
                var autoFilter = getBase(referenceDevice);
                if (autoFilter != null)
                {
                    var datatypes = autoFilter.getDataTypes(true);
                    if (datatypes != null && datatypes.Count > 0)
                    {
                        return datatypes[0].getDataTypeProbe();
                    }
                }
            }

            return dataTypeProbe;
        }

        public BaseDataFileInfo getBase(ISavedInfos referenceDevice)
        {
            if (_baseData == null || referenceDevice == null)
            {
                return null;
            }

            // Parses _baseData into a Key/Value pair; when Value is empty, data types are matched
            // by parsed type equality rather than exact string.
            var wordInfo = DataTypeProbe.fromStringWithExtraText(_baseData);

            // Data types are checked before filters, so a data type string match wins over a
            // filter Id match.
            foreach (var dataFileInfo in referenceDevice.getDataTypes(true))
            {
                if (string.Equals(dataFileInfo.getDataTypeString(), _baseData))
                {
                    return dataFileInfo;
                }

                if (wordInfo != null && String.IsNullOrEmpty(wordInfo.Value))
                {
                    var listDt = DataTypeProbe.fromString(dataFileInfo.getDataTypeString());
                    if (wordInfo.Key.equals(listDt))
                    {
                        return dataFileInfo;
                    }
                }
            }

            foreach (UserFilterFileInfo filterFileInfoV2 in referenceDevice.getFilters())
            {
                // ReferenceEquals keeps a filter from resolving itself as its own base.
                if (!ReferenceEquals(this, filterFileInfoV2.getFilter()) && filterFileInfoV2.getFilter() != null &&
                    string.Equals(filterFileInfoV2.getFilter().Id, _baseData))
                {
                    return filterFileInfoV2;
                }
            }

            return null;
        }

        public IDataFilterProvider getProvider()
        {
            return getProvider(ReferenceDevice);
        }

        public IDataFilterProvider getProvider(ISavedInfos referenceDevice)
        {
            var basedata = getBaseProvider(referenceDevice);
            // Stored even when no provider is built, so later parameterless calls use this device.
            _referenceDevice = referenceDevice;
            if (basedata != null && _definition != null)
            {
                // The parent is set again before createProvider, since this filter may not be the
                // definition's current parent.
                _definition.setParent(this);
                var provider = _definition.createProvider(basedata);
                provider.setName(Name);
                provider.setDevice(basedata.getDevice());
                // If the base has no device, the device id of an ISavedDeviceData is used,
                // otherwise the reference device's serial number.
                if (provider.getDevice() == null)
                {
                    if (referenceDevice is ISavedDeviceData)
                    {
                        provider.setDevice(((ISavedDeviceData) referenceDevice).getDeviceId());
                    }
                    else if (referenceDevice != null)
                    {
                        provider.setDevice(referenceDevice.getDeviceSn());
                    }
                }

                return provider;
            }

            return null;
        }

        public UserFilter writeToFile(string path)
        {
            // Auto type naming, with object as the declared root type, writes the concrete type of
            // the root and of interface-typed members such as the definition.
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto
            };
            // Overwrites the file as UTF-8 text; returning this allows call chaining.
            File.WriteAllText(path, JsonConvert.SerializeObject(this, typeof(Object), settings), Encoding.UTF8);
            return this;
        }


        public bool isValidFilter(ISavedInfos referenceDevice)
        {
            if (referenceDevice == null)
            {
                return false;
            }

            // Names made only of whitespace are rejected as well as empty ones.
            if (String.IsNullOrEmpty(_name) || _name.Trim().Length == 0)
            {
                return false;
            }

            var provider = getBaseProvider(referenceDevice);
            if (provider == null)
            {
                return false;
            }

            // A filter is valid only when its definition accepts the resolved base provider.
            if (_definition == null || !_definition.isValidFilter(provider))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The Id is copied, so a clone compares equal to its original. The reference device is
        /// shared rather than cloned, and _provider is not carried over.
        /// </summary>
        public IUserFilter clone(bool withDefinition, bool withReferenceDevice)
        {
            var res = new UserFilter();
            res._isAutoName = _isAutoName;
            res._name = _name;
            res._baseData = _baseData;
            res._for = _for;
            res._id = _id;
            if (withDefinition)
            {
                res._definition = _definition?.clone(false);
            }

            if (withReferenceDevice)
            {
                res._referenceDevice = _referenceDevice;
            }

            return res;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is IUserFilter))
            {
                return false;
            }

            // Reads the backing field directly, so this call never generates an Id for this
            // instance.
            return ((IUserFilter) obj).Id == _id;
        }

        public override int GetHashCode()
        {
            // Reads Id, so hashing a filter that has no id yet assigns one.
            return Id.GetHashCode();
        }

        /// <summary>
        /// Nulls sort first: x null with y non-null gives -1. Two non-null filters compare by Id
        /// ordinally.
        /// </summary>
        public int Compare(IUserFilter x, IUserFilter y)
        {
            if (x == null && y == null)
            {
                return 0;
            }

            if (x == null || y == null)
            {
                return x != null ? 1 : -1;
            }

            return string.CompareOrdinal(x.Id, y.Id);
        }

        public bool Equals(IUserFilter other)
        {
            return other != null && other.Id == _id;
        }

        public bool Equals(IUserFilter x, IUserFilter y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return string.Equals(x.Id, y.Id, StringComparison.Ordinal);
        }

        public int GetHashCode(IUserFilter obj)
        {
            // A null filter hashes to 0, consistent with two nulls being equal.
            return obj != null ? obj.Id.GetHashCode() : 0;
        }

        public int CompareTo(IUserFilter other)
        {
            // This instance is passed as x, so a null other yields 1.
            return Compare(this, other);
        }
    }
}
