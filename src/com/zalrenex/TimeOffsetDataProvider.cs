using System;
using System.Collections.Generic;

namespace com.zalrenex
{
    /// <summary>
    /// Data Provider to simply offset the time
    /// </summary>
    public class TimeOffsetDataProvider : IDataProvider
    {
        /// <summary>
        /// Name of the data provider
        /// </summary>
        protected string _name;
        /// <summary>
        /// Device name
        /// </summary>
        protected string _device;
        /// <summary>
        /// Initial data provider
        /// </summary>
        protected IDataProvider _dataProvider;
        /// <summary>
        /// Offset in seconds
        /// </summary>
        protected long _secondsOffset;
        /// <summary>
        /// Override for the retrieval date
        /// </summary>
        protected DateTime? _retrievalDate;
        /// <summary>
        /// Override for the created date
        /// </summary>
        protected DateTime? _createdDate;
        /// <summary>
        /// Caches the datatypes probes (because for each dataprovider the probe will be different
        /// </summary>
        protected IDataTypeProbe[] _dtps;
        /// <summary>
        /// The version number for this data provider
        /// </summary>
        protected int _versionNumber = 1;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="name">Name of the data</param>
        /// <param name="toRestrict">Initial data provider</param>
        /// <param name="definition">Offset definition. Offset is in seconds.</param>
        public TimeOffsetDataProvider(string name, IDataProvider toRestrict, TimeOffsetFilterDefinition definition)
        {
            _name = name;
            _dataProvider = toRestrict;
            _secondsOffset = definition.Offset;
            // Built eagerly so the probes carry the real offset definition; the lazy path in
            // getDataTypesProbes only runs if this cache is cleared.
            createDtpCache(definition);
        }

        /// <summary>
        /// Might be implemented in further child class. Won't do anything here
        /// </summary>
        /// <returns>this</returns>
        public IDataProvider resetCache()
        {
            return this;
        }

        /// <summary>
        /// gets the version number of this data provider
        /// </summary>
        /// <returns>the version number</returns>
        public int getVersionNumber()
        {
            // Adds the source's version so that any change below, or a date override here, changes
            // the reported version.
            return _versionNumber + _dataProvider.getVersionNumber(); ;
        }
        /// <summary>
        /// Enables the manual change of the retrieval date
        /// </summary>
        /// <param name="value">Retrieval date to set</param>
        /// <returns>this</returns>
        public IDataProvider setRetrievalDate(DateTime value) { _retrievalDate = value; _versionNumber++; return this; }
        /// <summary>
        /// Enables the manual change of the file created date
        /// </summary>
        /// <param name="value">File created date to set</param>
        /// <returns>this</returns>
        public IDataProvider setFileCreatedDate(DateTime value) { _createdDate = value; _versionNumber++; return this; }

        /// <summary>
        /// Get the data provider name
        /// </summary>
        /// <returns>Name of the provider</returns>
        public string getName() { return _name ?? _dataProvider.getName(); }
        /// <summary>
        /// Sets the data provider name
        /// </summary>
        /// <param name="value">Name to set</param>
        /// <returns>this</returns>
        public IDataProvider setName(string value) { _name = value; return this; }

        /// <summary>
        /// Gets the device name
        /// </summary>
        /// <returns>Device name</returns>
        public string getDevice() { if (_device != null) return _device; return _dataProvider.getDevice(); }

        /// <summary>
        /// Sets the device name
        /// </summary>
        /// <param name="value">Device name to set</param>
        /// <returns>this</returns>
        public IDataProvider setDevice(string value) { _device = value; return this; }

        /// <summary>
        /// Gets the device serial number
        /// </summary>
        /// <returns>serial number</returns>
        public string getDeviceSn() { return _dataProvider.getDeviceSn(); }

        /// <summary>
        /// Gets the device name
        /// </summary>
        /// <returns>Device name</returns>
        public string getDeviceName() { return _dataProvider.getDeviceName(); }

        /// <summary>
        /// Gets the retrieval date of the data
        /// </summary>
        /// <returns>Retrieval date</returns>
        public DateTime getRetrievalDate()
        {
            // An explicit override is returned as is and is not shifted by the offset.
            if (_retrievalDate != null) return _retrievalDate.Value;
            return transformOutDate(_dataProvider.getRetrievalDate());
        }

        /// <summary>
        /// Gets the device file created date (if it applies)
        /// </summary>
        /// <returns>created date</returns>
        public DateTime getFileCreatedDate()
        {
            if (_createdDate != null)
                return _createdDate.Value;
            // Only the inherited date is moved into offset time; the override is taken to be in
            // offset time already.
            return transformOutDate(_dataProvider.getFileCreatedDate());
        }

        /// <summary>
        /// Transforms the date from the initial time space to the offset time space
        /// </summary>
        /// <param name="dt">Initial date</param>
        /// <returns>Final date</returns>
        protected DateTime transformOutDate(DateTime dt)
        {
            // Out of bounds
            if (dt == DateTime.MinValue || dt == DateTime.MaxValue) return dt;
            // MinValue and MaxValue act as "no date" markers and are kept unshifted, which also
            // avoids an out-of-range exception from AddSeconds. With an offset of 3600, 10:00
            // becomes 11:00.
            return dt.AddSeconds(_secondsOffset);
        }

        /// <summary>
        /// Transforms the date from the offset time space to the initial time space
        /// </summary>
        /// <param name="dt">Offset date</param>
        /// <returns>Initial date</returns>
        protected DateTime transformInDate(DateTime dt)
        {
            // Out of bounds
            if (dt == DateTime.MinValue || dt == DateTime.MaxValue) return dt;
            // Inverse of transformOutDate: a query at 11:00 with an offset of 3600 reads the
            // source at 10:00.
            return dt.AddSeconds(-_secondsOffset);
        }

        /// <summary>
        /// Gets the first data date, regardless of the type
        /// </summary>
        /// <returns>Date</returns>
        public DateTime getFirstDataDate()
        {
            return transformOutDate(_dataProvider.getFirstDataDate());
        }

        /// <summary>
        /// Gets the last data date, regardless of the type
        /// </summary>
        /// <returns>Date</returns>
        public DateTime getLastDataDate()
        {
            return transformOutDate(_dataProvider.getLastDataDate());
        }

        /// <summary>
        /// Gets the first data date for a specific type
        /// </summary>
        /// <param name="dtp">Type</param>
        /// <returns>First date</returns>
        public DateTime getFirstDataDate(IDataTypeProbe dtp)
        {
            return transformOutDate(_dataProvider.getFirstDataDate(dtp));
        }

        /// <summary>
        /// Gets the last data date for a specific type
        /// </summary>
        /// <param name="dtp">Type</param>
        /// <returns>last date</returns>
        public DateTime getLastDataDate(IDataTypeProbe dtp)
        {
            return transformOutDate(_dataProvider.getLastDataDate(dtp));
        }

        /// <summary>
        /// Retrieves the number of records
        /// </summary>
        /// <returns>Number of records</returns>
        public int getRecordsCount()
        {
            return _dataProvider.getRecordsCount();
        }

        /// <summary>
        /// Retrieves the number of data types
        /// </summary>
        /// <returns>Number of data types</returns>
        public int getDataCount()
        {
            return _dataProvider.getDataCount();
        }
        /// <summary>
        /// <para>Creates a copy of the IDataTypeProbe provided by the _dataProvider but with the definition of offset.</para>
        /// <para> This need to be done because originaly the IDataTypeProbe can not know that it is used by a timeoffsetDataProvider
        /// thus the syle and often the caption of the original the dataprobe is different from the one created here.</para>
        /// </summary>
        /// <param name="def">Offset definition</param>
        public void createDtpCache(TimeOffsetFilterDefinition def)
        {
            // One wrapped probe per source probe, in the same order, so index lookups from
            // getDataIndice stay valid for this provider.
            IDataTypeProbe[] types = _dataProvider.getDataTypesProbes();
            IDataTypeProbe[] ret = new IDataTypeProbe[types.Length];
            IFilterDefinition fd = def;
            for (int i = 0; i < types.Length; i++)
            {
                ret[i] = AdvancedDataTypeProbe.getDt(types[i], fd);
            }
            _dtps = ret;
        }

        /// <summary>
        /// Retrieves all the data type probes
        /// </summary>
        /// <returns>Array of data type probes</returns>
        public IDataTypeProbe[] getDataTypesProbes()
        {
            if (_dtps == null)
            {
                IDataTypeProbe[] types = _dataProvider.getDataTypesProbes();
                IDataTypeProbe[] ret = new IDataTypeProbe[types.Length];
                // Fallback that rebuilds a definition from the offset alone; any other settings of
                // the original definition are not carried over.
                TimeOffsetFilterDefinition def = new TimeOffsetFilterDefinition(_secondsOffset);
                IFilterDefinition fd = def;
                for (int i = 0; i < types.Length; i++)
                {
                    ret[i] = AdvancedDataTypeProbe.getDt(types[i], fd);
                }
                _dtps = ret;
            }

            return _dtps;
        }

        /// <summary>
        /// Retrieves the values at a given date
        /// </summary>
        /// <param name="date">Date at which the values should be retrieved.</param>
        /// <returns>Array of values.</returns>
        public object[] getValuesAt(DateTime date)
        {
            // The query date is moved back into source time; the values themselves are not
            // changed.
            return _dataProvider.getValuesAt(transformInDate(date));
        }

        /// <summary>
        /// Retrieves a specific value from the data
        /// </summary>
        /// <param name="date">Date at which the value should be retrieved.</param>
        /// <param name="type">Type of the value which is going to be retrieved</param>
        /// <returns>Value</returns>
        public object getValueAt(DateTime date, IDataTypeProbe type)
        {
            return _dataProvider.getValueAt(transformInDate(date), type);
        }

        /// <summary>
        /// Get an object enumerable value
        /// </summary>
        /// <returns>The object enumerable</returns>
        public IEnumerable<Doublet<DateTime, object[]>> getValuesEnumerator()
        {
            return new DPObjectEnumerable(this);
        }

        /// <summary>
        /// Retrieves the values at a given date in a double.NaN if not available.
        /// </summary>
        /// <param name="date">Date at which the values should be retrieved.</param>
        /// <returns>Array of values.</returns>
        public double[] getDoubleValuesAt(DateTime date)
        {
            return _dataProvider.getDoubleValuesAt(transformInDate(date));
        }

        /// <summary>
        /// Retrieves a specific value from the data in double. If not not a double, then converted to the nearest double.
        /// </summary>
        /// <param name="date">Date at which the value should be retrieved.</param>
        /// <param name="type">Type of the value which is going to be retrieved</param>
        /// <returns>Value</returns>
        public double getDoubleValueAt(DateTime date, IDataTypeProbe type)
        {
            return _dataProvider.getDoubleValueAt(transformInDate(date), type);
        }

        /// <summary>
        /// Get an double enumerable value
        /// </summary>
        /// <returns>The double enumerable</returns>
        public IEnumerable<Doublet<DateTime, double[]>> getDoubleValuesEnumerator()
        {
            return new DPDoubleEnumerable(this);
        }

        /// <summary>
        /// Retrieves the closest date after the given date, for all data types. If no record after the
        /// given date, then this method will return Date.MaxValue
        /// </summary>
        /// <param name="date">Date</param>
        /// <returns>Closest date</returns>
        public DateTime getDateAfter(DateTime date)
        {
            // Round trip: the query is shifted into source time and the result shifted back. A
            // MaxValue meaning "no later record" stays MaxValue.
            return transformOutDate(_dataProvider.getDateAfter(transformInDate(date)));
        }

        /// <summary>
        /// Retrieves the closest date after the given date for a specific data type. If no record after the
        /// given date for the given type, then this method will return Date.MaxValue
        /// </summary>
        /// <param name="date">Date</param>
        /// <param name="dtp">Type of data</param>
        /// <returns>Closest date</returns>
        public DateTime getDateAfter(DateTime date, IDataTypeProbe dtp)
        {
            return transformOutDate(_dataProvider.getDateAfter(transformInDate(date), dtp));
        }

        /// <summary>
        /// Retrieves the index of the given data type within the object list
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>Indice</returns>
        public int getDataIndice(IDataTypeProbe type)
        {
            // Indices are passed through unchanged, which relies on the probe cache keeping the
            // source order.
            return _dataProvider.getDataIndice(type);
        }

        /// <summary>
        /// Transforms the data provider in an array of measurements.
        /// </summary>
        /// <returns>Array of measurements</returns>
        public IMeasurement[] getAsMeasurementArray()
        {
            // Sized from the source record count; the enumerator has to yield exactly that many
            // rows or the array is short or overflows.
            IMeasurement[] ret = new IMeasurement[getRecordsCount()];
            int cp = 0;
            foreach (Doublet<DateTime, object[]> values in getValuesEnumerator())
                ret[cp++] = new Measurement(values.Key, this, values.Value);
            return ret;
        }

        /// <summary>
        /// Get all the data providers that have only one data type provider. If the current data provider
        /// has one data type provider, then return itself. Otherwise, if the current data provider is 
        /// composite, then return the childs or recursively their childs. The goal is to have a single array
        /// containing all the data types.
        /// </summary>
        /// <returns>Array of one data provider.</returns>
        public IOneDataProvider[] getOneDataProviders()
        {
            IOneDataProvider[] ret = new IOneDataProvider[getDataTypesProbes().Length];
            for (int i = 0; i < ret.Length; i++)
            {
                // Each single-type view wraps this provider, so its reads are time-shifted as
                // well.
                ret[i] = new RestrictToOneDataProvider(null, this, i);
            }
            return ret;
        }

        public virtual IDataProvider[] getChildsDataProviders() { return new IDataProvider[] { _dataProvider }; }

        /// <summary>
        /// Retrieving the string representation of the special functions that were applied on this Dataprovider.
        /// </summary>
        /// <returns>function name</returns>
        public string getSpecialFunctions()
        {
            // The offset in seconds is put in front of the inner chain, for example "3600~OFFS~"
            // followed by the inner text, or "3600~OFFS" when the chain is empty.
            string res = _dataProvider.getSpecialFunctions();
            if (res.Length > 0)
                return _secondsOffset.ToString() + "~OFFS~" + res;
            else
            {
                return _secondsOffset.ToString() + "~OFFS";
            }
        }
    }
}
