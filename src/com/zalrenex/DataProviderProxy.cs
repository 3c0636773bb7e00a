/*
 * Wraps another data provider and substitutes its own name, device, device serial number and
 * device name wherever those were given as non-null, falling back to the wrapped provider's values
 * otherwise. Every other query, including values, dates, probes and counts, goes unchanged to the
 * wrapped provider. Setters return the proxy, so chained calls keep going through the overrides.
 * setName changes only proxy state, while the date setters write into the wrapped provider.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.resource;

namespace com.zalrenex {
   /// <summary>
   /// 
   /// 
   ///    Data provider which replace most of info of a dataprovider by another
   /// 
   /// </summary>


    public class DataProviderProxy : IDataProvider{
        protected string _name;
        protected string _device;
        protected string _deviceSn;
        protected string _deviceName;
        /// <summary>
        /// Wrapped provider; it must be non-null, since every fallback and every forwarded call
        /// dereferences it.
        /// </summary>
        protected IDataProvider _base;
        public DataProviderProxy(IDataProvider dp, string name, string device, string deviceSn, string deviceName) {
            _base = dp;
            _name = name;
            _device = device;
            _deviceSn = deviceSn;
            _deviceName = deviceName;
        }

        public string getName() {
            // A null override means pass through: built with a null name over a base named "X",
            // this returns "X", and setName(null) restores that fallback.
            if (_name != null) {
                return _name;
            }
            return _base.getName();
        }

        public IDataProvider setName(string value) {
            _name = value;
            return this;
        }

        public string getDevice() {
            if (_device != null) {
                return _device;
            }
            return _base.getDevice();
        }

        public string getDeviceSn() {
            if (_deviceSn != null) {
                return _deviceSn;
            }
            return _base.getDeviceSn();
        }

        public string getDeviceName() {
            if (_deviceName != null) {
                return _deviceName;
            }
            return _base.getDeviceName();
        }

        public string getSpecialFunctions() {
            // sequential !!
            return _base.getSpecialFunctions();
        }

        public DateTime getRetrievalDate() {
            // never set by dataproviders - so cascade anyway
            return _base.getRetrievalDate();
        }

        public IDataProvider setRetrievalDate(DateTime value) {
            // The retrieval date lives only in the wrapped provider and the proxy keeps no field
            // for it, so the change is also visible through the base.
            _base.setRetrievalDate(value);
            return this;
        }

        public DateTime getFileCreatedDate() {
            return _base.getFileCreatedDate();
        }

        public IDataProvider setFileCreatedDate(DateTime value) {
            _base.setFileCreatedDate(value);
            return this;
        }


        public DateTime getFirstDataDate() {
            return _base.getFirstDataDate();
        }

        public DateTime getFirstDataDate(IDataTypeProbe dtp) {
            return _base.getFirstDataDate(dtp);
        }


        public DateTime getLastDataDate() {
            return _base.getLastDataDate();
        }
        public DateTime getLastDataDate(IDataTypeProbe dtp) {
            return _base.getLastDataDate(dtp);
        }

        // optional for people who only use getDoubleValueAt
        public IDataTypeProbe[] getDataTypesProbes() {
            return _base.getDataTypesProbes();
        }


        /// <summary>
        /// Values come back exactly as the base produces them; the overrides affect only the four
        /// descriptive strings, never the data.
        /// </summary>
        public object[] getValuesAt(DateTime date) {
            return _base.getValuesAt(date);
        }

        public object getValueAt(DateTime date, IDataTypeProbe type) {
            return _base.getValueAt(date, type);
        }

        public IEnumerable<Doublet<DateTime, object[]>> getValuesEnumerator() {
            return _base.getValuesEnumerator();
        }

        // optional for people who only use getValuesAt
        public double[] getDoubleValuesAt(DateTime date) {
            return _base.getDoubleValuesAt(date);
        }

        public double getDoubleValueAt(DateTime date, IDataTypeProbe type) {
            return _base.getDoubleValueAt(date, type);
        }

        public IEnumerable<Doublet<DateTime, double[]>> getDoubleValuesEnumerator() {
            return _base.getDoubleValuesEnumerator();
        }
        // used for next operations like export, automatic interval update ... 
        // for intelligent export
        public DateTime getDateAfter(DateTime date) {
            return _base.getDateAfter(date);
        }

        public DateTime getDateAfter(DateTime date, IDataTypeProbe dtp) {
            return _base.getDateAfter(date, dtp);
        }


        public int getDataIndice(IDataTypeProbe type) {
            return _base.getDataIndice(type);
        }

        public IMeasurement[] getAsMeasurementArray() {
            return _base.getAsMeasurementArray();
        }

        public int getRecordsCount() {
            return _base.getRecordsCount();
        }

        public int getDataCount() {
            return _base.getDataCount();
        }

        // for unsupported features
        public IOneDataProvider[] getOneDataProviders() {
            // In the returned array, each single-series provider from the base is replaced by a
            // proxy that keeps that series' own name but takes this proxy's device, serial number
            // and device name; a null device override still falls back to the series' own value.
            IOneDataProvider[] lbase = _base.getOneDataProviders();
            for (int i = 0; i < lbase.Length; i++) {
                lbase[i] = new OneDataProviderProxy(lbase[i], lbase[i].getName(), _device, _deviceSn, _deviceName);
            }
            return lbase;
        }

        public IDataProvider[] getChildsDataProviders() {
            // The wrapped provider is reported as the only child.
            return new IDataProvider[] { _base };
        }

        // for cache change, memory used
        public IDataProvider resetCache() {
            // Clears the base cache but returns the proxy, so a chained call still sees the
            // overridden names.
            _base.resetCache();
            return this;
        }

        public int getVersionNumber() {
            return _base.getVersionNumber();
        }
    }
}
