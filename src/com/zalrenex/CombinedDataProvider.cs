using System;
using System.Collections.Generic;
using System.Linq;

namespace com.zalrenex
    {
    /// <summary>
    /// Class to combine DataProvider
    /// </summary>
    public class CombinedDataProvider : IDataProvider
        {
        /// <summary>
        /// Name of the DataProvider
        /// </summary>
        protected string _name;

        /// <summary>
        /// Name of device "type". For example : "WEM3"
        /// </summary>
        protected string _device;

        /// <summary>
        /// Serial number of device. For example : "8002"
        /// </summary>
        protected string _deviceSn;

        /// <summary>
        /// Name of device. For example :"residence séjour"
        /// </summary>
        protected string _deviceName;

        /// <summary>
        /// List of Base DataProvider
        /// </summary>
        protected IDataProvider[] _providers;

        /// <summary>
        /// Minimum date of data of the provider
        /// </summary>
        protected DateTime? _from;

        /// <summary>
        /// Maximum date of data of the provider
        /// </summary>
        protected DateTime? _to;

        /// <summary>
        /// Date of retrieval from the Device
        /// </summary>
        protected DateTime? _retrievalDate;

        /// <summary>
        /// Date of file creation
        /// </summary>
        protected DateTime? _createdDate;

        /// <summary>
        /// First data date of the Dataprovider
        /// </summary>
        protected DateTime? _firstDate;

        /// <summary>
        /// Last data date of the Data provider
        /// </summary>
        protected DateTime? _lastDate;

        /// <summary>
        /// Total number of records
        /// </summary>
        protected int _recordsCount = -1;

        /// <summary>
        /// Total number of non NaN data
        /// </summary>
        protected int _dataCount = -1;

        /// <summary>
        /// List of DataTypeProber of the Data Provider
        /// </summary>
        protected IDataTypeProbe[] _dataTypeProbe;

        /// <summary>
        /// Cache of the result of getAsMeasurementArray
        /// </summary>
        [NonSerialized()] private IMeasurement[] _measurements;

        /// <summary>
        /// Cache of the result of getOneDataProviders
        /// </summary>
        [NonSerialized()] private IOneDataProvider[] _oneDTP;

        /// <summary>
        /// Version number to keep track of modifications
        /// </summary>
        protected int _versionNumber = 1;

        // Cache

        /// <summary>
        /// Used for getValuesAt, getDoubleAt
        /// </summary>
        public int[][][] _optProvidersDtpToDtp;

        /// <summary>
        /// Used for getValueAt, getDoubleValue
        /// Store the IDataProvider for each IDataTypeProbe
        /// </summary>
        public List<KeyValuePair<IDataProvider, int>>[] _cacheDtpToProviders;

        /// <summary>
        /// Store the dates of getDateAfter at the first call of 
        /// getDataTypesProbes() and for each index
        /// If the dataTypeProbe changes _cacheDatesByDataTypeProbe set to null
        /// </summary>
        public KeyValuePair<DateTime, DateTime>[] _cacheDatesByDataTypeProbe;

        /// <summary>
        /// Creator
        /// </summary>
        /// <param name="name">Name of the provider</param>
        /// <param name="device">Name of device "type". For example : "WEM3"</param>
        /// <param name="baseProviders">List of Base DataProvider</param>
        public CombinedDataProvider(string name, string device, IDataProvider[] baseProviders)
            {
            // Stores the array reference as given; a null array is accepted here but getName,
            // getDataCount, createCacheDtpToProvider and getSpecialFunctions dereference it
            // without a null check.
            _name = name;
            _device = device;
            _providers = baseProviders;
            }

        /// <summary>
        /// Reset the cache. 
        /// Calling after a modification done on one of the DataProvider
        /// </summary>
        /// <returns>this(pattern builder)</returns>
        public IDataProvider resetCache()
            {
            // Every derived value is dropped, including the merged probe list, because index
            // mappings built from the old probe list would point at wrong slots once a child's
            // probes change.
            _cacheDtpToProviders = null;
            _cacheDatesByDataTypeProbe = null;
            _optProvidersDtpToDtp = null;
            _recordsCount = -1;
            _dataCount = -1;

            _from = null;
            _to = null;
            _retrievalDate = null;
            _createdDate = null;
            _firstDate = null;
            _lastDate = null;
            _dataTypeProbe = null;

            _measurements = null;
            _oneDTP = null;

            // Bumping the own counter makes getVersionNumber differ from any value a caller saw
            // before this reset, even when the children's counters did not move.
            _versionNumber++;
            return this;
            }

        /// <summary>
        /// All modification of the DataProvider must change this value
        /// </summary>
        /// <returns>Version number of this DataProvider</returns>
        public int getVersionNumber()
            {
            // The result is this provider's own counter plus the sum of the children's counters,
            // so a change in any child also changes it; for example own 3 and children 2 and 5
            // give 10.
            int localVersionNumber = 0;
            foreach (IDataProvider dp in _providers)
                localVersionNumber += dp.getVersionNumber();
            return _versionNumber + localVersionNumber;
            }

        /// <summary>
        /// Complète le tableau
        /// </summary>
        /// <param name="provider">DataProvider à ajouter</param>
        /// <returns>this (pattern builder)</returns> 
        public CombinedDataProvider addProvider(IDataProvider provider)
            {
            // A null provider is ignored and does not count as a change.
            if (provider == null) return this;
            if (_providers == null || _providers.Length == 0)
                {
                _providers = new IDataProvider[] { provider };
                changed();
                }
            else
                {
                // The same instance is never stored twice, because IndexOf compares references; a
                // duplicate still resets the cache below.
                if (Array.IndexOf(_providers, provider) <  0)
                    {
                    Array.Resize(ref _providers, _providers.Length + 1);
                    _providers[_providers.Length - 1] = provider;
                    }
                changed();
                }
            return this;
            }

        /// <summary>
        /// Element supprime
        /// </summary>
        /// <param name="provider">DataProvider à supprimer</param>
        /// <returns>this (pattern builder)</returns>
        public CombinedDataProvider removeProvider(IDataProvider provider)
            {
            // When the provider is not a direct child, each of its own children is removed
            // instead, so removing a combined provider also removes the leaves it was built from.
            if (provider == null || _providers == null) return this;
            int n;
            if ((n = Array.IndexOf(_providers, provider)) >= 0)
                {
                removeProviderAt(n);
                }
            else if (provider.getChildsDataProviders() != null)
                {
                foreach (var dataprovider in provider.getChildsDataProviders())
                    {
                    removeProvider(dataprovider);
                    }
                }
            return this;
            }

        /// <summary>
        /// Remove a provider at specified index
        /// </summary>
        /// <param name="n">Index to remove</param>
        /// <returns></returns>
        public CombinedDataProvider removeProviderAt(int n)
            {
            // An index outside the array is ignored, and in that case the cache is left as it is.
            if (n < 0
                || _providers == null
                || n >= _providers.Length)
                return this;

            if (_providers.Length == 1)
                {
                _providers = new IDataProvider[0];
                }
            else
                {
                // Build the arary n-1
                IDataProvider[] temp = new IDataProvider[_providers.Length - 1];

                // The elements before n keep their places and the ones after it move down by one;
                // for example removing n = 1 from five entries copies entry 0, then entries 2 to 4
                // into slots 1 to 3.
                if (n > 0)
                    {
                    Array.Copy(_providers, temp, n);
                    }

                if (n < _providers.Length - 1)
                    {
                    Array.Copy(_providers, n + 1, temp, n, _providers.Length - n - 1);
                    }

                _providers = temp;
                }
            changed();
            return this;
            }

        /// <summary>
        /// Get the child DataProvider
        /// </summary>
        /// <returns>Array of child "IDataProvider"</returns>
        public IDataProvider[] getDataProviders()
            {
            return _providers;
            }

        /// <summary>
        /// Name of the DataProvider
        /// </summary>
        /// <returns>Name of the provider, if null return first provider name or "" if no provider</returns>
        public string getName()
            {
            var name = _name;
            if (name == null)
                {
                // Falls back to the first child's name; this assumes the provider array is not
                // null.
                if (_providers.Length == 0) return string.Empty;
                name = _providers[0].getName();
                }
            return name;
            }

        /// <summary>
        /// Name of the DataProvider
        /// </summary>
        /// <param name="value">New Name of the DataProvider</param>
        /// <returns>this object (pattern builder)</returns>
        public IDataProvider setName(string value)
            {
            _name = value;
            return this;
            }

        /// <summary>
        /// Type of device name. ex "WEM3"
        /// </summary>
        /// <returns>Type of device name</returns>
        public string getDevice()
            { return _device; }

        /// <summary>
        /// Type of device name. ex "WEM3"
        /// </summary>
        /// <param name="value">New Type of device name</param>
        /// <returns>this object (pattern builder)</returns>
        public IDataProvider setDevice(string value)
            { _device = value; return this; }

        /// <summary>
        /// Device serial number. ex "8002"
        /// </summary>
        /// <returns>Device serial number</returns>
        public string getDeviceSn()
            { return _deviceSn; }

        /// <summary>
        /// Device serial number. ex "8002"
        /// </summary>
        /// <param name="value">New Device serial number</param>
        /// <returns>this object (pattern builder)</returns>
        public IDataProvider setDeviceSn(string value)
            {
            _deviceSn = value; return this;
            }

        /// <summary>
        /// Device specific name. ex "résidence sejour"
        /// </summary>
        /// <returns>Device specific name</returns>
         public string getDeviceName()
            { return _deviceName; }

        /// <summary>
        /// Device specific name. ex "résidence sejour"
        /// </summary>
        /// <param name="value">New Device specific name</param>
        /// <returns></returns>
        public IDataProvider setDeviceName(string value)
            { _deviceName= value; return this; }

        /// <summary>
        /// Indicate that the Combined Provider is changed
        /// </summary>
        protected void changed()
            {
            resetCache();
            }

        /// <summary>
        /// Set date where the device is used ?
        /// </summary>
        /// <param name="value">New Date</param>
        /// <returns>this object (pattern builder)</returns>
        public IDataProvider setRetrievalDate(DateTime value)
            {
            _retrievalDate = value;
            return this;
            }

        /// <summary>
        /// Set the date where the data were saved from the device
        /// </summary>
        /// <param name="value">New Date</param>
        /// <returns>this object (pattern builder)</returns>
        public IDataProvider setFileCreatedDate(DateTime value)
            {
            _createdDate = value;
            return this;
            }

        /// <summary>
        /// Date where the device is used
        /// </summary>
        /// <returns>Date where the device is used</returns>
        public DateTime getRetrievalDate()
            {
            // Once computed, the value is cached until resetCache, even if a child later reports a
            // newer date.
            if (_retrievalDate != null) return _retrievalDate.Value;

            // Takes the latest retrieval date of the children; with no children the result stays
            // DateTime.MinValue.
            DateTime ret = DateTime.MinValue;

            if (_providers != null)
                {
                for (int n = 0; n < _providers.Length; n++)
                    {
                    if (_providers[n].getRetrievalDate() > ret)
                        ret = _providers[n].getRetrievalDate();
                    }
                }
            _retrievalDate = ret;
            return ret;
            }

        /// <summary>
        /// Date where the data were saved from the device
        /// </summary>
        /// <returns>Date where the Data were saved</returns>
        public DateTime getFileCreatedDate()
            {
            if (_createdDate != null) return _createdDate.Value;
            // Takes the earliest creation date of the children; MaxValue is only the start value
            // of the search and is turned into MinValue when there are no children.
            DateTime ret = DateTime.MaxValue;

            if (_providers != null)
                {
                for (int n = 0; n < _providers.Length; n++)
                    {
                    if (_providers[n].getFileCreatedDate() < ret)
                        ret = _providers[n].getFileCreatedDate();
                    }
                }
            if (ret == DateTime.MaxValue) ret = DateTime.MinValue;
            _createdDate = ret;
            return ret;
            }

        /// <summary>
        /// Returns the first data date of the Data Provider
        /// </summary>
        /// <returns>The first data date of this Data Provider</returns>
        public DateTime getFirstDataDate()
            {
            // Takes the earliest first date of the children, with MinValue when there are no
            // children. getRecordsCount also writes this cache, using the first enumerated record
            // instead.
            if (_firstDate != null) return _firstDate.Value;
            DateTime ret = DateTime.MaxValue;

            if (_providers != null)
                {
                for (int n = 0; n < _providers.Length; n++)
                    {
                    if (_providers[n].getFirstDataDate() < ret)
                        ret = _providers[n].getFirstDataDate();
                    }
                }
            if (ret == DateTime.MaxValue) ret = DateTime.MinValue;
            _firstDate = ret;
            return _firstDate.Value;
            }

        /// <summary>
        /// Return the last data date of the Data Provider
        /// </summary>
        /// <returns>The last data date of the data provider</returns>
        public DateTime getLastDataDate()
            {
            if (_lastDate != null) return _lastDate.Value;

            // Takes the latest last date of the children; MinValue stands for "no data".
            DateTime ret = DateTime.MinValue;

            if (_providers != null)
                {
                for (int n = 0; n < _providers.Length; n++)
                    {
                    if (_providers[n].getLastDataDate() > ret)
                        ret = _providers[n].getLastDataDate();
                    }
                }
            _lastDate = ret;
            return _lastDate.Value;
            }

        /// <summary>
        /// Returns the first date of data 
        /// for this data type
        /// </summary>
        /// <param name="dtp">DataTypeProbe</param>
        /// <returns></returns>
        public DateTime getFirstDataDate(IDataTypeProbe dtp)
            {

            // The cache holds one (first, last) pair per slot of the merged probe list, so it has
            // to be built after that list and read with the same index.
            if (_cacheDatesByDataTypeProbe == null) createCacheDatesByDataTypeProbe();

            int n = Array.IndexOf(getDataTypesProbes(), dtp);
            if (n >= 0)
                return _cacheDatesByDataTypeProbe[n].Key;

            return DateTime.MinValue;
            }

        /// <summary>
        /// Returns the first date of data 
        /// for this data type
        /// </summary>
        /// <param name="dtp">DataTypeProbe</param>
        /// <returns></returns>
        protected DateTime getFirstDataDateImpl(IDataTypeProbe dtp)
            {
            // Children that report MinValue or MaxValue for this probe are skipped, so a child
            // without this data type cannot pull the first date down to MinValue.
            DateTime ret = DateTime.MaxValue;
            if (_providers != null)
                {
                for (int n = 0; n < _providers.Length; n++)
                    {
                    DateTime date = _providers[n].getFirstDataDate(dtp);
                    if (date != DateTime.MinValue && date != DateTime.MaxValue && date < ret)
                        ret = date;
                    }
                }
            if (ret == DateTime.MaxValue) ret = DateTime.MinValue;
            return ret;
            }

        /// <summary>
        /// Returns the last date of data
        /// for this Data Type
        /// </summary>
        /// <param name="dtp">DataTypeProbe</param>
        /// <returns></returns>
        public DateTime getLastDataDate(IDataTypeProbe dtp)
            {
            if (_cacheDatesByDataTypeProbe == null) createCacheDatesByDataTypeProbe();

            int n = Array.IndexOf(getDataTypesProbes(), dtp);
            if (n >= 0)
                return _cacheDatesByDataTypeProbe[n].Value;

            return DateTime.MinValue;
            }

        /// <summary>
        /// Returns the last date of data
        /// for this Data Type
        /// </summary>
        /// <param name="dtp">DataTypeProbe</param>
        /// <returns></returns>
        public DateTime getLastDataDateImpl(IDataTypeProbe dtp)
            {
            // Unlike the first-date search, MinValue needs no filtering here because it never wins
            // a maximum.
            DateTime ret = DateTime.MinValue;
            if (_providers != null)
                {
                for (int n = 0; n < _providers.Length; n++)
                    {
                    DateTime date = _providers[n].getLastDataDate(dtp);
                    if (date > ret)
                        ret = date;
                    }
                }
            return ret;
            }

        /// <summary>
        /// Number of records of this Data Provider
        /// </summary>
        /// <returns>Number of Records of this Data Provider</returns>
        public int getRecordsCount()
            {
            // One pass over the merged enumeration fills the record count, the first and last
            // dates and the data count together. -1 means not yet computed, so an empty provider
            // is cached as 0.
            if (_recordsCount < 0)
                {
                DateTime d1 = DateTime.MinValue;
                DateTime d2 = DateTime.MinValue;
                int nRecordsCount = 0, nDataCount = 0;

                foreach (Doublet<DateTime, object[]> actualValues in getValuesEnumerator())
                    {
                    d2 = actualValues.Key;
                    if (nRecordsCount == 0)
                        d1 = actualValues.Key;
                    // Counts only the slots of the record that hold a value other than null or NaN.
                    foreach (var val in actualValues.Value)
                        {
                        if (val != null
                            && !(val is double && double.IsNaN((double)val))
                            && !(val is float && float.IsNaN((float)val)))
                            nDataCount++;
                        }
                    nRecordsCount++;
                    }
                _recordsCount = nRecordsCount;
                _firstDate = d1;
                _lastDate = d2;
                _dataCount = nDataCount;
                }
            return _recordsCount;
            }

        /// <summary>
        /// Number of non NaN data of this Data Provider
        /// </summary>
        /// <returns>Number of non null data of this Data Provider</returns>
        public int getDataCount()
            {
            if (_dataCount < 0)
                {
                int nDataCount = 0;
                for (int n = 0; n < _providers.Length; n++)
                    {
                    nDataCount += _providers[n].getDataCount();
                    }
                _dataCount = nDataCount;
                }
            return _dataCount;
            }

        /// <summary>
        /// Object array of types of data.
        /// </summary>
        /// <returns>Return all different data type of the bases data providers</returns>
        public IDataTypeProbe[] getDataTypesProbes()
            {
            // The merged list is built once and kept until resetCache; its order fixes the index
            // of each data type in every array this class returns.
            if (_dataTypeProbe == null && _providers != null)
                {
                List<IDataTypeProbe[]> dtps = new List<IDataTypeProbe[]>();
                for (int n = 0; n < _providers.Length; n++)
                    if (_providers[n] != null && _providers[n].getDataTypesProbes() != null)
                        dtps.Add(_providers[n].getDataTypesProbes());
                // Children with a null provider or a null probe list add nothing to the merged
                // list.
                _dataTypeProbe = DataTypeProbe.getDistinctDataTypeProbe(dtps);
                }
            return _dataTypeProbe;
            }

        /// <summary>
        /// Create cache for getDateFirst, getDateLast
        /// </summary>
        protected void createCacheDatesByDataTypeProbe()
            {
            IDataTypeProbe[] dtp = getDataTypesProbes();
            _cacheDatesByDataTypeProbe = new KeyValuePair<DateTime, DateTime>[dtp.Length];
            for (int n = 0; n < dtp.Length; n++)
                {
                _cacheDatesByDataTypeProbe[n] = new KeyValuePair<DateTime, DateTime>(
                    getFirstDataDateImpl(dtp[n]), getLastDataDateImpl(dtp[n]));
                }
            }

        /// <summary>
        /// Create cache to store which base provider must be used
        /// for each provider
        /// </summary>
        protected void createCacheDtpToProvider()
            {
            // For each merged probe, this lists every child that has the probe together with the
            // probe's index in that child, in child order; lookups use the first child in this
            // list that gives a value.
            IDataTypeProbe[] dtp = getDataTypesProbes();
            _cacheDtpToProviders = new List<KeyValuePair<IDataProvider, int>>[dtp.Length];

            for (int n = 0; n < dtp.Length; n++)
                {
                _cacheDtpToProviders[n] = new List<KeyValuePair<IDataProvider, int>>();

                for (int np = 0; np < _providers.Length; np++)
                    {
                    if (_providers[np] != null && _providers[np].getDataTypesProbes() != null)
                        {
                        int x = Array.IndexOf(_providers[np].getDataTypesProbes(), dtp[n]);
                        if (x >= 0)
                            {
                            _cacheDtpToProviders[n].Add(
                                new KeyValuePair<IDataProvider, int>(_providers[np], x));
                            }
                        }
                    }
                }
            }

        /// <summary>
        /// Create cache for getValuesAt (and optDataProvided+createCacheDtpToProviders)
        /// </summary>
        protected void createOptProvidersDtpToDtp()
            {
            // Maps each child's probe index to every matching slot of the merged list:
            // _optProvidersDtpToDtp[child][childIndex] holds the merged indices. Entries for null
            // children and children without a probe list stay null.
            _optProvidersDtpToDtp = new int[_providers.Length][][];
            IDataTypeProbe[] adtp = getDataTypesProbes();
            // One scratch buffer sized for the merged list is reused for every child probe,
            // because a probe can match at most that many slots.
            int[] temp = new int[adtp.Length];

            for (int np = 0; np < _providers.Length; np++)
                {
                if (_providers[np] != null && _providers[np].getDataTypesProbes() != null)
                    {
                    IDataTypeProbe[] dtp = _providers[np].getDataTypesProbes();
                    _optProvidersDtpToDtp[np] = new int[dtp.Length][];

                    for (int n = 0; n < dtp.Length; n++)
                        {
                        int ntemp = 0;
                        for (int nt = 0; nt < adtp.Length; nt++)
                            {
                            // Matching here uses equals(), while the other lookups use
                            // Array.IndexOf, so one child probe can fill several merged slots.
                            if (adtp[nt].equals(dtp[n]))
                                temp[ntemp++] = nt;
                            }
                        _optProvidersDtpToDtp[np][n] = new int[ntemp];
                        if (ntemp > 0) Array.Copy(temp, _optProvidersDtpToDtp[np][n], ntemp);
                        }
                    }
                }
            }

        /// <summary>
        /// Get a list of data for specified record time
        /// If this provider load file, every call to this method is 
        /// load data from file
        /// </summary>
        /// <param name="date">Record time</param>
        /// <returns>List of data for specified record time</returns>
        public object[] getValuesAt(DateTime date)
            {
            IDataTypeProbe[] adtp = getDataTypesProbes();
            if (_providers != null && adtp != null)
                {
                if (_optProvidersDtpToDtp == null)
                    createOptProvidersDtpToDtp();

                object[] ret = new object[adtp.Length];

                // Children are read in array order, so where two children give the same slot,
                // the first non-null value is kept.
                for (int np = 0; np < _providers.Length; np++)
                    {
                    if (_providers[np] != null && _optProvidersDtpToDtp[np] != null)
                        {
                        object[] values = _providers[np].getValuesAt(date);
                        if (values != null)
                            {
                            for (int n = 0; n < values.Length; n++)
                                {
                                for (int nt = 0; nt < _optProvidersDtpToDtp[np][n].Length; nt++)
                                    {
                                    if (ret[_optProvidersDtpToDtp[np][n][nt]] == null)
                                        ret[_optProvidersDtpToDtp[np][n][nt]] = values[n];
                                    }
                                }
                            }
                        }
                    }
                return ret;
                }
            // Returns an empty array, not one slot per merged type, when there are no providers or
            // no probe list.
            return new object[0];
            }

        /// <summary>
        /// Get one data for a specific date and time 
        /// for a specified data Type
        /// </summary>
        /// <param name="date">Record time</param>
        /// <param name="type">IDataTypeProbe</param>
        /// <returns>data for specified record time and specified data type
        /// or null if no data</returns>
        public object getValueAt(DateTime date, IDataTypeProbe type)
            {
            IDataTypeProbe[] adtp = getDataTypesProbes();
            int n = -1;
            object ret = null;

            if (_providers != null && adtp != null && type != null)
                {
                if ((n = Array.IndexOf<IDataTypeProbe>(adtp, type)) >= 0)
                    {
                    if (_cacheDtpToProviders == null)
                        createCacheDtpToProvider();

                    foreach (var kvp in _cacheDtpToProviders[n])
                        {
                        object val = null;
                        // A single-type child holds exactly one series, so it is asked without a
                        // probe.
                        if (kvp.Key is IOneDataProvider)
                            {
                            val = ((IOneDataProvider)kvp.Key).getValueAt(date);
                            }
                        else
                            {
                            val = kvp.Key.getValueAt(date, adtp[n]);
                            }
                        // The first non-null value wins, so the order of the children decides
                        // which source takes priority when they overlap.
                        if (val != null)
                            {
                            ret = val;
                            break;
                            }
                        }
                    return ret;
                    }
                }
            return ret;
            }

        /// <summary>
        /// Pour le parcours des données
        /// </summary>
        /// <returns>enumerateur similaire à getValuesAt</returns>
        public IEnumerable<Doublet<DateTime, object[]>> getValuesEnumerator()
            {
            return new DPObjectEnumerable(this);
            }

        /// <summary>
        /// Get a list of double data for specified record time
        /// If this provider load file, every call to this method is 
        /// load data from file
        /// </summary>
        /// <param name="date">Record time</param>
        /// <returns>List of double data for specified record time
        /// or "double.NaN" if data type can't be convert to double</returns>
        public double[] getDoubleValuesAt(DateTime date)
            {
            IDataTypeProbe[] adtp = getDataTypesProbes();
            if (_providers != null && adtp != null)
                {
                if (_cacheDtpToProviders == null)
                    createCacheDtpToProvider();

                // Each slot stays NaN unless some child gives a non-NaN value; the first such
                // child wins.
                double[] ret = new double[adtp.Length];
                for (int n = 0; n < ret.Length; n++)
                    {
                    ret[n] = double.NaN;
                    foreach (var kvp in _cacheDtpToProviders[n])
                        {
                        double val;
                        if (kvp.Key is IOneDataProvider)
                            {
                            val = ((IOneDataProvider)kvp.Key).getDoubleValueAt(date);
                            }
                        else
                            {
                            val = kvp.Key.getDoubleValueAt(date, adtp[n]);
                            }
                        if (!double.IsNaN(val))
                            {
                            ret[n] = val;
                            break;
                            }
                        }
                    }
                return ret;
                }
            return new double[0];
            }

        /// <summary>
        /// Get one double data for a specific date and time 
        /// for a specified data Type
        /// </summary>
        /// <param name="date">Record time</param>
        /// <param name="type">IDataTypeProbe</param>
        /// <returns>double data for specified record time and specified data type
        /// or NaN if data type can't be convert to double</returns>
        public double getDoubleValueAt(DateTime date, IDataTypeProbe type)
            {
            IDataTypeProbe[] adtp = getDataTypesProbes();
            int n = -1;
            double ret = double.NaN;
            // Types that cannot be expressed as a double return NaN without asking any child.
            if (_providers != null
                && adtp != null
                && type != null
                && type.canBeExpressedAsDouble()
                )
                {
                if ((n = Array.IndexOf<IDataTypeProbe>(adtp, type)) >= 0)
                    {
                    if (_cacheDtpToProviders == null)
                        createCacheDtpToProvider();

                        foreach (var kvp in _cacheDtpToProviders[n])
                            {
                            double val;
                            if (kvp.Key is IOneDataProvider)
                                {
                                val = ((IOneDataProvider)kvp.Key).getDoubleValueAt(date);
                                }
                            else
                                {
                                val = kvp.Key.getDoubleValueAt(date, adtp[n]);
                                }
                            if (!double.IsNaN(val))
                                {
                                ret = val;
                                break;
                                }
                            }

                    return ret;
                    }
                }
            return ret;
            }

        /// <summary>
        /// Pour le parcours des données
        /// </summary>
        /// <returns>enumerateur similaire à getDoubleValuesAt</returns>
        public IEnumerable<Doublet<DateTime, double[]>> getDoubleValuesEnumerator()
            {
            return new DPDoubleEnumerable(this);
            }

        /// <summary>
        /// Get the next date of record after specific date
        /// </summary>
        /// <param name="date">Reference date</param>
        /// <returns>Then next date of record</returns>
        public DateTime getDateAfter(DateTime date)
            {
            DateTime dRet = DateTime.MaxValue;
            if (_providers != null)
                {
                foreach (IDataProvider dp in _providers)
                    {
                    DateTime d1 = DateTime.MinValue;
                    // A child that throws is treated as having no later date, so one failing
                    // source does not stop the merge.
                    try
                        {
                        d1 = dp.getDateAfter(date);
                        }
                    catch (Exception)
                        {
                        }
                    // Keeps the earliest later date among the children; MinValue from a child
                    // means it has none.
                    if (d1 > DateTime.MinValue && d1 < dRet)
                        dRet = d1;
                    }
                }
            // MinValue, not MaxValue, is the "no later record" result that callers test.
            if (dRet == DateTime.MaxValue) dRet = DateTime.MinValue;
            return dRet;
            }

        /// <summary>
        /// Get the next date of record after specific date for
        /// a specific data type
        /// </summary>
        /// <param name="date">Reference date</param>
        /// <param name="dtp">Data type to parse</param>
        /// <returns>Then next date of record</returns>
        public DateTime getDateAfter(DateTime date, IDataTypeProbe dtp)
            {
            DateTime dRet = DateTime.MaxValue;
            if (_providers != null)
                {
                var dtps = getDataTypesProbes();
                int x = Array.IndexOf(dtps, dtp);
                if (x >= 0)
                    {
                    if (_cacheDtpToProviders == null)
                        createCacheDtpToProvider();

                    foreach (KeyValuePair<IDataProvider, int> kdp in _cacheDtpToProviders[x])
                        {
                        DateTime d;
                        if (kdp.Key is IOneDataProvider)
                            {
                            d = ((IOneDataProvider)kdp.Key).getDateAfter(date);
                            }
                        else
                            {
                            d = kdp.Key.getDateAfter(date, dtps[x]);
                            }
                        // Same rule as the all-types search, limited to the children that carry
                        // this probe.
                        if (d > DateTime.MinValue && d < dRet)
                            dRet = d;
                        }
                    }
                }
            if (dRet == DateTime.MaxValue) dRet = DateTime.MinValue;
            return dRet;
            }

        /// <summary>
        /// Get assosicated indice in value array object
        /// </summary>
        /// <param name="type">DataTypeProbe</param>
        /// <returns>Indice in value array object</returns>
        public int getDataIndice(IDataTypeProbe type)
            {
            IDataTypeProbe[] ret = getDataTypesProbes();
            return (ret != null && type != null) ? Array.IndexOf(ret, type) : -1;
            }

        /// <summary>
        /// Returns all the data in a MeasurementArray object
        /// </summary>
        /// <returns></returns>
        public IMeasurement[] getAsMeasurementArray()
            {
            // The result is built once and returned as the same array instance until resetCache.
            if (_measurements != null)
                {
                return _measurements;
                    }
            List<IMeasurement> aRet = new List<IMeasurement>();

            if (_providers != null)
                {
                foreach (var actualvalues in getValuesEnumerator())
                    aRet.Add(new Measurement(actualvalues.Key, this, actualvalues.Value));
                    }
            _measurements = aRet.ToArray();
            return _measurements;
                }

        /// <summary>
        /// Returns all the data in a OneDataProvider object array
        /// </summary>
        /// <returns></returns>
        public IOneDataProvider[] getOneDataProviders()
            {
            if (_oneDTP != null)
                {
                return _oneDTP;
                }
            IDataTypeProbe[] dtp = getDataTypesProbes();
            if (_providers != null && dtp != null)
                {
                if (_cacheDtpToProviders == null)
                    createCacheDtpToProvider();

                IOneDataProvider[] oneDPs = new IOneDataProvider[dtp.Length];
                for (int ndtp = 0; ndtp < dtp.Length; ndtp++)
                    {
                    // When only one child has the type, the view reads that child directly at its
                    // own index; otherwise it reads this combined provider so that the
                    // first-non-null rule applies.
                    if (_cacheDtpToProviders[ndtp].Count == 1)
                        {
                        oneDPs[ndtp] = new RestrictToOneDataProvider(null,
                            _cacheDtpToProviders[ndtp][0].Key,
                            _cacheDtpToProviders[ndtp][0].Value);
                        }
                    else
                        {
                        oneDPs[ndtp] = new RestrictToOneDataProvider(null, this, ndtp);
                        }
                    }
                _oneDTP = oneDPs;
                return oneDPs;
                }
            return new IOneDataProvider[0];
            }

        /// <summary>
        /// Provider list contained in this provider
        /// </summary>
        /// <returns>List of providers</returns>
        public virtual IDataProvider[] getChildsDataProviders()
            { return _providers; }

        /// <summary>
        /// Description of special functions implemented in the provider special functions.
        /// </summary>
        /// <returns>Description of special function.</returns>
        public string getSpecialFunctions()
            {
            // Special functions are passed through only with exactly one child; with several
            // children the result is an empty string.
            if (_providers.Length == 1)
                return _providers[0].getSpecialFunctions();
            return string.Empty;
            }
        }
    }
