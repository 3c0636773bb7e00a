using System;
using System.Collections.Generic;

namespace com.zalrenex
    {
    /// <summary>
    /// DataProvider child class to limit a datasProvider data between from and to dates
    /// for dataRetrieval and filesCreated dates.
    /// Then FirstData and LastData are :
    ///     if(provider.FirstData &gt;= From) FirstData = Provider.FirstData
    ///     else  FirstData == provider.getDateAfter(From)
    ///     if(provider.LastData &lt; To) LastData == provider.LastData
    ///     else LastData == provider.getLastDataBefore(to)
    /// </summary>
    public class DateRestrictedDataProvider : IDataProvider
        {
        /// <summary>
        /// Name of the DataProvider
        /// </summary>
        protected string _name;

        /// <summary>
        /// Provider in which data are taken
        /// </summary>
        protected IDataProvider _dataProvider;

        /// <summary>
        /// Date from which the data are taken
        /// </summary>
        protected DateTime _from;

        /// <summary>
        /// Date until which the data are taken
        /// </summary>
        protected DateTime _to;

        /// <summary>
        /// Date of retrieval from the Device
        /// </summary>
        protected DateTime _retrievalDate = DateTime.MinValue;

        /// <summary>
        /// Date of file creation
        /// </summary>
        protected DateTime _createdDate = DateTime.MinValue;

        /// <summary>
        /// First data date of the Dataprovider
        /// </summary>
        protected DateTime? _firstData;

        /// <summary>
        /// Last data date of the Data provider
        /// </summary>
        protected DateTime? _lastData;

        /// <summary>
        /// Total number of records
        /// </summary>
        protected int _recordsCount = -1;

        /// <summary>
        /// Total number of non NaN data
        /// </summary>
        protected int _dataCount = -1;

        /// <summary>
        /// Empty double return when date is not between from and to
        /// </summary>
        protected double[] _emptyDouble;

        /// <summary>
        /// Indicate if the method getAsMeasurementArray cache the result or 
        /// redo it when called every time
        /// </summary>
        protected bool _cacheMeasurement;

        /// <summary>
        /// Cache of the result of getAsMeasurementArray
        /// </summary>
        protected IMeasurement[] _measurementCache;

        /// <summary>
        /// Version number to keep track of modifications
        /// </summary>
        protected int _versionNumber = 1;

        /// <summary>
        /// Creator
        /// </summary>
        /// <param name="provider">Provider in which data are taken</param>
        /// <param name="from">Date from which data are taken</param>
        /// <param name="to">Date until which data are taken</param>
        public DateRestrictedDataProvider(IDataProvider provider,
            DateTime from, DateTime to)
            {
                // The window [from, to] is not checked, so from > to gives an empty window rather
                // than an error.
                _dataProvider = provider;
                _from = from;
                _to = to;
            }

        /// <summary>
        /// Update of date from and to
        /// So resetChache
        /// </summary>
        /// <param name="from">New Date from</param>
        /// <param name="to">New Date to</param>
        public void updateDates(DateTime from, DateTime to)
            {
            _from = from;
            _to = to;
            // The first and last dates and the counts depend on the window, so they have to be
            // computed again.
            resetCache();
            }

        /// <summary>
        /// Remet à 0 tous les cache. Nécéssaire à présent car si
        /// c'est le provider sous-jacent qui change (par exemple
        ///, l'ajout d'un provider de plus), il faut recalculer
        /// les dates firstData et lastData ce que le provider
        /// ne peut savoir par lui même
        /// </summary>
        /// <returns>this(patter builder)</returns>
        public IDataProvider resetCache()
            {
            // The wrapped provider can change underneath, so the version counter is bumped here
            // too; it is added to the inner provider's version in getVersionNumber.
            _recordsCount = -1;
            _dataCount = -1;
            _firstData = null;
            _lastData = null;
            _measurementCache = null;
            _versionNumber++;
            return this;
            }

        /// <summary>
        /// All modification of the DataProvider must change this value
        /// </summary>
        /// <returns>Version number of this DataProvider</returns>
        public int getVersionNumber()
            {
            return _versionNumber + _dataProvider.getVersionNumber();
            }

        /// <summary>
        /// Name of the DataProvider
        /// </summary>
        /// <returns>Name of the provider, if null return first provider name or "" if no provider</returns>
        public string getName()
            { return _name != null ? _name : _dataProvider.getName(); }

        /// <summary>
        /// Name of the DataProvider
        /// </summary>
        /// <param name="value">New Name of the DataProvider</param>
        /// <returns>this object (pattern builder)</returns>
        public IDataProvider setName(string value)
            { _name = value; return this; }

        /// <summary>
        /// Type of device name. ex "WEM3"
        /// </summary>
        /// <returns>Type of device name</returns>
        public string getDevice()
            { return _dataProvider.getDevice(); }

        /// <summary>
        /// Device serial number. ex "8002"
        /// </summary>
        /// <returns>Device serial number</returns>
        public string getDeviceSn()
            { return _dataProvider.getDeviceSn(); }

        /// <summary>
        /// Device specific name. ex "résidence sejour"
        /// </summary>
        /// <returns>Device specific name</returns>
        public string getDeviceName()
            { return _dataProvider.getDeviceName(); }

        /// <summary>
        /// Description of special functions implemented in the provider special functions.
        /// </summary>
        /// <returns>Description of special function.</returns>
        public string getSpecialFunctions()
            { return _dataProvider.getSpecialFunctions(); }

        /// <summary>
        /// Date where the device is used
        /// </summary>
        /// <returns>Date where the device is used</returns>
        public DateTime getRetrievalDate()
            {
            // DateTime.MinValue means "not set" and falls through to the wrapped provider.
            return _retrievalDate != DateTime.MinValue ?
                _retrievalDate : _dataProvider.getRetrievalDate();
            }

        /// <summary>
        /// Set date where the device is used ?
        /// </summary>
        /// <param name="value">New Date</param>
        /// <returns>this object (pattern builder)</returns>
        public IDataProvider setRetrievalDate(DateTime value)
            { _retrievalDate = value; return this; }

        /// <summary>
        /// Date where the data were saved from the device
        /// </summary>
        /// <returns>Date where the Data were saved</returns>
        public DateTime getFileCreatedDate()
            {
            return _createdDate != DateTime.MinValue ?
                _createdDate : _dataProvider.getFileCreatedDate();
            }

        /// <summary>
        /// Set the date where the data were saved from the device
        /// </summary>
        /// <param name="value">New Date</param>
        /// <returns>this object (pattern builder)</returns>
        public IDataProvider setFileCreatedDate(DateTime value)
            { _createdDate = value; return this; }

        /// <summary>
        /// Return the first data date of the Data Provider
        /// </summary>
        /// <returns>The first data date of the data provider</returns>
        public DateTime getFirstDataDate()
            {
            if (_firstData == null)
                {
                // If the wrapped provider starts at or after from, its first date is used; otherwise
                // the first record after from is used.
                if ( _dataProvider.getFirstDataDate() >= _from )
                    _firstData = _dataProvider.getFirstDataDate();
                else
                    _firstData = _dataProvider.getDateAfter(_from);
                }
            return _firstData.Value;
            }

        /// <summary>
        /// Return the first data date of the data type for the Data Provider
        /// </summary>
        /// <param name="dtp">DataTypeProbe</param>
        /// <returns>
        /// The first data date of the data type for the Data Provider
        /// </returns>
        public DateTime getFirstDataDate(IDataTypeProbe dtp)
            {
            if (Array.IndexOf(getDataTypesProbes(), dtp) < 0) return DateTime.MinValue;
            DateTime ret = _dataProvider.getFirstDataDate(dtp);
            // A first date equal to from is returned directly.
            if (ret >= _from) return ret;
            return _dataProvider.getDateAfter(_from, dtp);
            }

        /// <summary>
        /// Return the last data date of the Data Provider
        /// </summary>
        /// <returns>The last data date of the data provider</returns>
        public DateTime getLastDataDate()
            {
            if (_lastData == null)
                {
                if (_dataProvider.getLastDataDate() < _to)
                    _lastData = _dataProvider.getLastDataDate();
                else
                    {
                    // One pass keeps the last key before to, and also fills the record count and
                    // the first date for the records in the window.
                    int nRecordCount = 0;
                    var oldestDate = DateTime.MinValue;
                    _lastData = DateTime.MinValue;
                    foreach (var values in _dataProvider.getValuesEnumerator())
                        {
                        // The walk stops at the first record on or after to, so records at to are
                        // excluded here while getValuesAt still includes them.
                        if (!(values.Key < _to))  break;
                        _lastData = values.Key;
                        if (values.Key >= _from)
                            {
                            if (nRecordCount == 0)
                                oldestDate = values.Key;
                            nRecordCount++;
                            }
                        }
                    // Only the record count is cached here; _dataCount stays -1, so getDataCount
                    // still runs its own pass.
                    _recordsCount = nRecordCount;
                    _firstData = oldestDate;
                    }
                }
            return _lastData.Value;
            }

        /// <summary>
        /// Return the last data date of the data type for the Data Provider
        /// </summary>
        /// <param name="dtp">DataTypeProbe</param>
        /// <returns>
        /// The last data date of the data type for the Data Provider
        /// </returns>
        public DateTime getLastDataDate(IDataTypeProbe dtp)
            {
            if (Array.IndexOf(getDataTypesProbes(), dtp) < 0) return DateTime.MinValue;
            DateTime ret = _dataProvider.getLastDataDate(dtp);
            if (ret < _to) return ret;
            DateTime lastRet = DateTime.MinValue;
            // Steps record by record from from with getDateAfter until reaching to; this costs one
            // call per record in the window.
            ret = _from;
            // This relies on the wrapped provider returning a date of to or later, or MinValue, at
            // the end; MinValue is below to, so the loop would not stop on it by itself.
            while ((ret = _dataProvider.getDateAfter(ret, dtp)) < _to)
                lastRet = ret;
            return lastRet;
            }

        /// <summary>
        /// Number of records of this Data Provider
        /// </summary>
        /// <returns>Number of Records of this Data Provider</returns>
        public int getRecordsCount()
            {
            if (_recordsCount < 0 || _dataCount < 0)
                {
                int nRecordCount = 0, nDataCount = 0;
                var firstDate = DateTime.MinValue;
                var lastDate = DateTime.MinValue;
                foreach (var values in _dataProvider.getValuesEnumerator())
                    {
                    // The window is half-open, [from, to), for counting, while lastDate keeps any
                    // record before to, including records before from.
                    if (values.Key >= _to) break;
                    lastDate = values.Key;
                    if (values.Key >= _from)
                        {
                        if (nRecordCount == 0)
                            firstDate = values.Key;
                        foreach (var val in values.Value)
                            {
                            if (val != null && !(val is double && double.IsNaN((double)val)))
                                nDataCount++;
                            }
                        nRecordCount++;
                        }
                    }
                _recordsCount = nRecordCount;
                _firstData = firstDate;
                _lastData = lastDate;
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
                getRecordsCount();
            return _dataCount;
            }

        /// <summary>
        /// Object array of types of data.
        /// </summary>
        /// <returns>Return all different data type of the bases data providers</returns>
        public IDataTypeProbe[] getDataTypesProbes()
            {
            return _dataProvider.getDataTypesProbes();
            }

        /// <summary>
        /// Get a list of data for specified record time
        /// If this provider load file, every call to this method is 
        /// load data from file
        /// </summary>
        /// <param name="date">Record time</param>
        /// <returns>
        /// List of data for specified record time
        /// </returns>
        public object[] getValuesAt(DateTime date)
            {
            // Outside the window, returns one null slot per type, so callers get the same array
            // length as inside it.
            if (date < _from || date > _to)
                    return new object[getDataTypesProbes().Length];
            return _dataProvider.getValuesAt(date);
            }

        /// <summary>
        /// Get one data for a specific date and time 
        /// for a specified data Type
        /// </summary>
        /// <param name="date">Record time</param>
        /// <param name="type">IDataTypeProbe</param>
        /// <returns>data for specified record time and specified data type</returns>
        public object getValueAt(DateTime date, IDataTypeProbe type)
            {
            if (date < _from || date > _to)
                return null;
            return _dataProvider.getValueAt(date, type);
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
        /// <returns>
        /// List of double data for specified record time
        /// or "double.NaN" if data type can't be convert to double
        /// </returns>
        public double[] getDoubleValuesAt(DateTime date)
            {
        if (date >= _from && date <= _to)
                return _dataProvider.getDoubleValuesAt(date);
            // One NaN array is shared by all calls outside the window, so a caller that writes
            // into it changes later results.
            if (_emptyDouble == null)
                {
                _emptyDouble = new double[getDataTypesProbes().Length];
                for (int n = 0; n < _emptyDouble.Length; n++)
                    _emptyDouble[n] = double.NaN;
                }
            return _emptyDouble;
            }

        /// <summary>
        /// Get one double data for a specific date and time 
        /// for a specified data Type
        /// </summary>
        /// <param name="date">Record time</param>
        /// <param name="type">IDataTypeProbe</param>
        /// <returns>
        /// double data for specified record time and specified data type
        /// or NaN if data type can't be convert to double
        /// </returns>
        public double getDoubleValueAt(DateTime date, IDataTypeProbe type)
            {
            if (date >= _from && date <= _to)
                return _dataProvider.getDoubleValueAt(date, type);
            return double.NaN;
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
            if (date > _to)
                return DateTime.MinValue;
            // A date before the window jumps to the first date inside it.
            if (date < _from)
                return getFirstDataDate();
            DateTime ret = _dataProvider.getDateAfter(date);
            if (ret > _to)
                return DateTime.MinValue;
            return ret;
            }

        /// <summary>
        /// Get the next date of record after specific date for
        /// a specific data type
        /// </summary>
        /// <param name="date">Reference date</param>
        /// <param name="dtp">Data type to parse</param>
        /// <returns>Then next date of record for this dtp</returns>
        public DateTime getDateAfter(DateTime date, IDataTypeProbe dtp)
            {
            if (date > _to)
                return DateTime.MinValue;
            // Subtracting 1 ms lets a record exactly at from be returned, on the assumption that
            // getDateAfter is strict.
            if (date < _from)
                return _dataProvider.getDateAfter(_from.AddMilliseconds(-1), dtp);
            DateTime ret = _dataProvider.getDateAfter(date, dtp);
            if (ret > _to)
                return DateTime.MinValue;
            return ret;
            }

        /// <summary>
        /// Get assosicated indice in value array object
        /// </summary>
        /// <param name="type">DataTypeProbe</param>
        /// <returns>Indice in value array object</returns>
        public int getDataIndice(IDataTypeProbe type)
            {
            return _dataProvider.getDataIndice(type);
            }

        /// <summary>
        /// Returns all the data in a MeasurementArray object
        /// </summary>
        /// <returns></returns>
        public IMeasurement[] getAsMeasurementArray()
            {
            // Because _cacheMeasurement is never set in this class, it stays false and the slice
            // is rebuilt on every call.
            if (_measurementCache == null || !_cacheMeasurement)
                {
                IMeasurement[] ret = _dataProvider.getAsMeasurementArray();
                if (ret == null) return null;

                int nFirst = -1, nLast = ret.Length - 1;
                bool bEndFound = false;

                // nLast becomes the index just before the first measurement at or after to; the
                // loop stops once it is found. Otherwise nLast stays the last index.
                for (int n = 0; n < ret.Length && !bEndFound; n++)
                    {
                        if (nFirst < 0 && ret[n].getTime() >= _from)
                            nFirst = n;
                        if (ret[n].getTime() >= _to)
                            {
                            nLast = n - 1;
                            bEndFound = true;
                            }
                    }

                // When no measurement falls inside the window, the result is empty.
                if (nFirst < 0 || nLast < 0 || nFirst > nLast)
                    return new IMeasurement[0];
                else
                    {
                    // The copy has nLast - nFirst + 1 elements, so the element at nLast is
                    // included; for example nFirst = 2 and nLast = 5 copy indices 2 to 5.
                    IMeasurement[] ret2 = new IMeasurement[nLast - nFirst + 1];
                    Array.Copy(ret, nFirst, ret2, 0, nLast - nFirst + 1);
                    _measurementCache = ret2;
                    }
                }
            return _measurementCache;
            }

        /// <summary>
        /// Returns all the data in a OneDataProvider object array
        /// </summary>
        /// <returns></returns>
        public IOneDataProvider[] getOneDataProviders()
            {
            // A new set of views is built on every call, each reading this restricted provider so
            // the date window is applied.
            IDataTypeProbe[] dtp = getDataTypesProbes();
            IOneDataProvider[] ret = new IOneDataProvider[dtp.Length];
            for (int n = 0; n < ret.Length; n++)
                {
                ret[n] = new RestrictToOneDataProvider(
                    null, this, n);
                }
            return ret;
            }

        /// <summary>
        /// Provider list contained in this provider
        /// </summary>
        /// <returns>List of providers</returns>
        public virtual IDataProvider[] getChildsDataProviders()
            { return new IDataProvider[] { _dataProvider }; }
        }
    }
