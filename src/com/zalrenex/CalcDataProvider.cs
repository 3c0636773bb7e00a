/*
 * Wraps one base single-series provider and passes each numeric value through a
 * CalcFilterDefinition, exposing the result as a one-series provider with a single output data
 * type probe. To read a value at a date, the wrapper fetches the base value and returns NaN if the
 * base gave NaN. Otherwise it hands the date, the value and the shared dictionary context to the
 * definition's getValue. Dates, record counts, retrieval and file dates and the version number
 * come straight from the base. The name and device fields fall back to the base unless set here,
 * and probe-specific calls answer only for the filter's own output probe.
 */
using com.zalrenex.parser;
using System;
using System.Collections.Generic;
namespace com.zalrenex {
	public class CalcDataProvider : IDataFilterProvider, IOneDataProvider, IDataProvider {
		/// <summary>
		/// The same context instance is passed to every getValue call on this provider, so anything
		/// the definition stores in it carries over from one call to the next.
		/// </summary>
		protected com.zalrenex.parser.DictionaryContext dc = new com.zalrenex.parser.DictionaryContext();
		/// <summary>
		/// A null override makes the matching getter read through to the base provider; the same
		/// holds for the serial number and device name below.
		/// </summary>
		protected string _device = null;
		protected string _deviceSn = null;
		protected string _deviceName = null;
        protected IDataTypeProbe _filterDt;
        protected IOneDataProvider _baseDataProvider;
        protected CalcFilterDefinition _definition;
        /// <summary>
        /// A null or empty name makes getName build one from the definition group and the base
        /// name.
        /// </summary>
        protected string _name = null;

		public CalcDataProvider(IOneDataProvider baseProvider, CalcFilterDefinition definition) {
			_definition = definition;
			_baseDataProvider = baseProvider;
			// The output probe is derived once here, and every probe-matching method compares
			// against it.
			_filterDt = AdvancedDataTypeProbe.getDt(definition.OutputDataType, definition);
		}

		public IFilterDefinition getFilterDefinition() {
			return this._definition;
		}

		public object getValueAt(DateTime date) {
			return getDoubleValueAt(date);
		}

		public IEnumerable<Doublet<DateTime, object>> getValueEnumerator() {
			return new DPOneObjectEnumerable(this);
        }

		public double getDoubleValueAt(DateTime date) {
			// A NaN from the base is returned as is, without calling the definition.
			double dbl = _baseDataProvider.getDoubleValueAt(date);
            return (double.IsNaN(dbl)) ? Double.NaN : _definition.getValue(date, dbl, dc);
		}

		public IEnumerable<Doublet<DateTime, double>> getDoubleValueEnumerator() {
            return new DPOneDoubleEnumerable(this);
        }

		public IDataTypeProbe getDataTypeProbe() {
			return _filterDt;
		}

		public string getName() {
			// For example, group "G" and base name "Temp" give "G Temp" while no name is set.
			return String.IsNullOrEmpty(this._name) ? (_definition.getGroup()+" "+ _baseDataProvider.getName()) : _name;
		}
		public IDataProvider setName(string value) {
            this._name = value;
			return this;
		}

		public string getDevice() {
            return _device ?? _baseDataProvider.getDevice();
		}
		public IDataProvider setDevice(string value) {
            _device = value;
			return this;
		}

		public string getDeviceSn() {
            return _deviceSn ?? _baseDataProvider.getDeviceSn();
        }
		public IDataProvider setDeviceSn(string value) {
            _deviceSn = value;
			return this;
		}

		public string getDeviceName() {
            return _deviceName ?? _baseDataProvider.getDeviceName();
        }
		public IDataProvider setDeviceName(string value) {
            _deviceName = value;
			return this;
		}

		public string getSpecialFunctions() {
            string specialFunctions = _baseDataProvider.getSpecialFunctions();
			// For example, base functions "X" give "group~X", and an empty base string gives just
			// the group.
			return (specialFunctions.Length > 0) ? (_definition.getGroup() + "~" +specialFunctions) : _definition.getGroup();
        }

		public DateTime getRetrievalDate() {
			return _baseDataProvider.getRetrievalDate();
		}
		public IDataProvider setRetrievalDate(DateTime value) {
            // The setter changes the base provider itself, so the base sees the new date too.
            _baseDataProvider.setRetrievalDate(value);
			return this;
		}

		public DateTime getFileCreatedDate() {
			return _baseDataProvider.getFileCreatedDate();
		}
		public IDataProvider setFileCreatedDate(DateTime value) {
            _baseDataProvider.setFileCreatedDate(value);
			return this;
		}

		public DateTime getFirstDataDate() {
			return _baseDataProvider.getFirstDataDate();
        }
		protected bool isMyDataTypeProbe(IDataTypeProbe dtp) {
			// Matches first by reference or Equals, then by the probe's own equals method.
			return object.Equals(dtp, this.getDataTypeProbe()) || dtp.equals(this.getDataTypeProbe());
        }
		public DateTime getFirstDataDate(IDataTypeProbe dtp) {
            // DateTime.MinValue is returned for any probe that is not this filter's output probe;
            // the same convention is used below.
            return isMyDataTypeProbe(dtp) ?  getFirstDataDate() : DateTime.MinValue;
        }

		public DateTime getLastDataDate() {
			return _baseDataProvider.getLastDataDate();
        }

		public DateTime getLastDataDate(IDataTypeProbe dtp) {
            return isMyDataTypeProbe(dtp) ? getLastDataDate() : DateTime.MinValue;
        }

		public IDataTypeProbe[] getDataTypesProbes() {
			return new IDataTypeProbe[] { this.getDataTypeProbe() };
		}

		public object[] getValuesAt(DateTime date) {
			return new object[] { getValueAt(date) };
		}

		public object getValueAt(DateTime date, IDataTypeProbe type) {
			return (isMyDataTypeProbe(type)) ? getValueAt(date) : null;
		}

		public IEnumerable<Doublet<DateTime, object[]>> getValuesEnumerator() {
            return new DPObjectEnumerable(this);
        }

		public double[] getDoubleValuesAt(DateTime date) {
			double dbl = getDoubleValueAt(date);
			return new double[] { dbl };
		}

		public double getDoubleValueAt(DateTime date, IDataTypeProbe type) {
			return (isMyDataTypeProbe(type)) ? getDoubleValueAt(date) : Double.NaN;
        }

		public IEnumerable<Doublet<DateTime, double[]>> getDoubleValuesEnumerator() {
			return new DPDoubleEnumerable(this);
        }

		public DateTime getDateAfter(DateTime date) {
			return _baseDataProvider.getDateAfter(date);
        }

		public DateTime getDateAfter(DateTime date, IDataTypeProbe dtp) {
            return isMyDataTypeProbe(dtp) ? getDateAfter(date) : DateTime.MinValue;
        }

		public int getDataIndice(IDataTypeProbe type) {
            // Index 0 is returned because this provider exposes exactly one series.
            return (isMyDataTypeProbe(type)) ? 0 : -1;
		}

		public IMeasurement[] getAsMeasurementArray() {
            List<IMeasurement> lst = new List<IMeasurement>();
			// Every value is materialised through the double enumerator, and each one is boxed in
			// a one-element array with this provider as its source.
			foreach (Doublet<DateTime, double> d in this.getDoubleValueEnumerator()) {
				lst.Add(new Measurement(d.Key, this, new object[] { d.Value }));
			}
			return lst.ToArray();
        }

		public int getRecordsCount() {
			return _baseDataProvider.getRecordsCount();
		}

		public int getDataCount() {
			// The data count is the base record count, one value per base record.
			return getRecordsCount();
		}

		public IOneDataProvider[] getOneDataProviders() {
			return new IOneDataProvider[] { this };
		}

		public IDataProvider[] getChildsDataProviders() {
			// The only child is the wrapped base provider.
			return new IDataProvider[] { _baseDataProvider };
		}

		public IDataProvider resetCache() {
			// No cache is held here, so there is nothing to reset.
			return this;
		}

		public int getVersionNumber() {
			return _baseDataProvider.getVersionNumber();
		}

	}
}
