/*
 * Exposes one column of a wrapped multi-column data provider as a single-series provider, picked
 * by a probe index given at construction. When the wrapped object is already single-series, most
 * queries are forwarded to it unchanged. Otherwise values, probes and dates are read from the
 * wrapped provider at the chosen index. First and last data dates and the measurement array are
 * computed lazily and cached. resetCache drops the cached dates and bumps a version counter that
 * getVersionNumber adds to the wrapped provider's version.
 */
namespace com.zalrenex {
	using System;
	using System.Collections.Generic;
	public class RestrictToOneDataProvider : IOneDataProvider {
		/// <summary>
		/// Clears the cached date bounds so the next getFirstDataDate/getLastDataDate asks the
		/// wrapped provider again, and increments the local counter so getVersionNumber reports a
		/// change.
		/// </summary>
		public IDataProvider resetCache() {
			_fromDate=null;
			_toDate=null;
			_recordsCount=-1;
			_versionNumber++;
			return this;
		}
		/// <summary>
		/// The local counter and the wrapped provider's counter are summed, so a reset on either
		/// side changes the result; for example, a local value of 2 over a wrapped value of 0 gives
		/// 2.
		/// </summary>
		public virtual int getVersionNumber() {
			return _versionNumber + _dataProvider.getVersionNumber();
		}
		/// <summary>
		/// Shared comparer instance for sorting single-series providers by their probe.
		/// </summary>
		public static readonly CompareByDataTypeProbe ComparerByDataTypeProbe = new CompareByDataTypeProbe();
		protected string _name;
		protected int _index;
		protected IDataProvider _dataProvider;
		/// <summary>
		/// Set only when the wrapped provider is itself single-series; many methods then delegate
		/// to it instead of indexing with _index.
		/// </summary>
		protected IOneDataProvider _oneDataProvider;
		/// <summary>
		/// Override dates set through the setters; while null, the getters fall back to the wrapped
		/// provider.
		/// </summary>
		protected DateTime? _retrievalDate;
		protected DateTime? _createdDate;
		protected DateTime? _fromDate;
		protected DateTime? _toDate;
		/// <summary>
		/// Reference caches for getDateAfter(date, dtp): the last probe object found equal to this
		/// column and the last one found different, so repeated calls with the same instance skip
		/// the equality test.
		/// </summary>
		protected IDataTypeProbe _cacheLastDTPForDateAfter;
		protected IDataTypeProbe _cacheLastFalseDTPForDateAfter;
		protected int _recordsCount = -1;
		protected IMeasurement[] _measurements;
		protected int _versionNumber = 1;
		/// <summary>
		/// dataTypeProbeIndex selects the column in the wrapped provider's probe and value arrays
		/// and is not range-checked here.
		/// </summary>
		public RestrictToOneDataProvider(string name, IDataProvider toRestrict, int dataTypeProbeIndex) {
			_name = name;
			_dataProvider = toRestrict;
			if (_dataProvider is IOneDataProvider)
				_oneDataProvider = (IOneDataProvider)toRestrict;
			_index = dataTypeProbeIndex;
		}
		public IDataProvider setRetrievalDate(DateTime value) {
			_retrievalDate = value;
			return this;
		}
		public IDataProvider setFileCreatedDate(DateTime value) {
			_createdDate = value;
			return this;
		}
		/// <summary>
		/// Takes the whole row from the wrapped provider and picks this column; null when the
		/// wrapped provider has no row at that date.
		/// </summary>
		public virtual object getValueAt(DateTime date) {
			object[] res = _dataProvider.getValuesAt(date);
			if(res==null) return null;
			return res[_index];
		}

		public IEnumerable<Doublet<DateTime, object>> getValueEnumerator() {
			if (_oneDataProvider != null)
				return _oneDataProvider.getValueEnumerator();
			return new DPOneObjectEnumerable(this);
		}

		public virtual double getDoubleValueAt(DateTime date) {
			if (_oneDataProvider != null)
				_oneDataProvider.getDoubleValueAt(date);
			return _dataProvider.getDoubleValueAt(date, getDataTypeProbe());
		}

		public IEnumerable<Doublet<DateTime, double>> getDoubleValueEnumerator() {
			if (_oneDataProvider != null)
				return _oneDataProvider.getDoubleValueEnumerator();
			return new DPOneDoubleEnumerable(this);
		}
		public virtual IDataTypeProbe getDataTypeProbe() {
			if (_oneDataProvider != null)
				return _oneDataProvider.getDataTypeProbe();
			return _dataProvider.getDataTypesProbes()[_index];
		}
		/// <summary>
		/// Name resolution order: the explicit name; else the wrapped name when it has fewer than
		/// two probes; else the wrapped name plus the probe's user string; else the probe's user
		/// string alone. A wrapped provider named "X" with three probes gives "X " followed by the
		/// probe text.
		/// </summary>
		public string getName() {
			if (string.IsNullOrEmpty(_name)) {
				if (_dataProvider.getDataTypesProbes().Length < 2 && !string.IsNullOrEmpty(_dataProvider.getName()))
					return _dataProvider.getName();
				if (!string.IsNullOrEmpty(_dataProvider.getName()))
					return _dataProvider.getName() + " " + getDataTypeProbe().toUserString();
				return getDataTypeProbe().toUserString();
			} else return _name;
		}
		public IDataProvider setName(string value) {
			_name = value;
			return this;
		}
		public virtual string getDevice() {
			return _dataProvider.getDevice();
		}
		public string getDeviceSn() {
			return _dataProvider.getDeviceSn();
		}
		public string getDeviceName() {
			return _dataProvider.getDeviceName();
		}
		public DateTime getRetrievalDate() {
			if (_retrievalDate!=null)
				return _retrievalDate.Value;
			return _dataProvider.getRetrievalDate();
		}
		public DateTime getFileCreatedDate() {
			if (_createdDate != null)
				return _createdDate.Value;
			return _dataProvider.getFileCreatedDate();
		}
		/// <summary>
		/// Computed on first call and then kept until resetCache clears it.
		/// </summary>
		public DateTime getFirstDataDate() {
			if (_fromDate == null) {
				if (_oneDataProvider != null)
					_fromDate = _oneDataProvider.getFirstDataDate();
				else
					_fromDate = _dataProvider.getFirstDataDate(getDataTypeProbe());
			}
			return _fromDate.Value;
		}
		public DateTime getLastDataDate() {
			if (_toDate == null) {
				if (_oneDataProvider != null)
					_toDate = _oneDataProvider.getLastDataDate();
				else
					_toDate = _dataProvider.getLastDataDate(getDataTypeProbe());
			}
			return _toDate.Value;
		}
		/// <summary>
		/// DateTime.MinValue is the "no date" result when dtp is not this column's probe.
		/// </summary>
		public DateTime getFirstDataDate(IDataTypeProbe dtp) {
			if (!getDataTypeProbe().Equals(dtp))
				return DateTime.MinValue;
			return getFirstDataDate();
		}
		public DateTime getLastDataDate(IDataTypeProbe dtp) {
			if (!getDataTypeProbe().Equals(dtp))
				return DateTime.MinValue;
			return getLastDataDate();
		}
		/// <summary>
		/// Without a single-series inner provider, the count comes from building the measurement
		/// array, which walks every date once.
		/// </summary>
		public int getRecordsCount() {
			if (_oneDataProvider != null)
				return _oneDataProvider.getRecordsCount();
			return getAsMeasurementArray().Length;
		}
		public int getDataCount() {
			return getRecordsCount();
		}
		public IDataTypeProbe[] getDataTypesProbes() {
			return new IDataTypeProbe[] { getDataTypeProbe() };
		}
		public object[] getValuesAt(DateTime date) {
			object res = getValueAt(date);
			if(res==null) return null;
			return new object[] { res };
		}
		/// <summary>
		/// Returns null outside the cached first/last date range, and for a null or different
		/// probe.
		/// </summary>
		public object getValueAt(DateTime date, IDataTypeProbe type) {
			if (date < getFirstDataDate() || date > getLastDataDate())
				return null;
			if (type == null || !type.equals(getDataTypeProbe()))
				return null;
			return getValueAt(date);
		}

		public IEnumerable<Doublet<DateTime, object[]>> getValuesEnumerator() {
			if (_oneDataProvider != null)
				return new DPObjectEnumerable(_oneDataProvider);
			return new DPObjectEnumerable(this);
		}
		/// <summary>
		/// A NaN value is reported as a null array rather than a one-element array.
		/// </summary>
		public double[] getDoubleValuesAt(DateTime date) {
			double res = getDoubleValueAt(date);
			if (double.IsNaN(res))
				return null;
			return new double[] { res};
		}
		public double getDoubleValueAt(DateTime date, IDataTypeProbe type) {
			if (date < getFirstDataDate() || date>getLastDataDate())
				return double.NaN;
			if (type == null || !type.equals(getDataTypeProbe()))
				return double.NaN;
			return getDoubleValueAt(date);
		}

		public IEnumerable<Doublet<DateTime, double[]>> getDoubleValuesEnumerator() {
			if (_oneDataProvider != null)
				return new DPDoubleEnumerable(_oneDataProvider);
			return new DPDoubleEnumerable(this);
		}
		/// <summary>
		/// Dates at or after the last data date end the walk at once. The reference caches are
		/// checked before the full DataTypeProbe.Equals test, and each outcome replaces the
		/// matching cache entry.
		/// </summary>
		public DateTime getDateAfter(DateTime date, IDataTypeProbe dtp) {
			if (date >= getLastDataDate())
				return DateTime.MinValue;
			if (object.ReferenceEquals(_cacheLastDTPForDateAfter,dtp))
				return getDateAfter(date);
			if (object.ReferenceEquals(_cacheLastFalseDTPForDateAfter, dtp))
				return DateTime.MinValue;
			if (DataTypeProbe.Equals(dtp, _dataProvider.getDataTypesProbes()[_index])) {
				_cacheLastDTPForDateAfter = dtp;
				return getDateAfter(date);
			} else {
				_cacheLastFalseDTPForDateAfter = dtp;
				return DateTime.MinValue;
			}
		}
		public DateTime getDateAfter(DateTime date) {
			if (_oneDataProvider != null)
				return _oneDataProvider.getDateAfter(date);
			if (getLastDataDate() <= date) return DateTime.MinValue;
			// A date before the first data date jumps straight to the first date;
			// DateTime.MinValue means no later date exists.
			if (getFirstDataDate() > date) return _fromDate.Value;
			return _dataProvider.getDateAfter(date, _dataProvider.getDataTypesProbes()[_index]);
		}
		public int getDataIndice(IDataTypeProbe type) {
			if (type == null || !type.equals(getDataTypeProbe()))
				return -1;
			return 0;
		}

		/// <summary>
		/// Built once: starting from DateTime.MinValue, getDateAfter yields the first date and then
		/// each following one until it returns MinValue, and each date becomes a one-value
		/// measurement. The array stays cached; resetCache does not touch it.
		/// </summary>
		public virtual IMeasurement[] getAsMeasurementArray() {
			if (_measurements == null) {
				if (_oneDataProvider != null)
					_measurements = _oneDataProvider.getAsMeasurementArray();
				else {
					var listMeasure = new List<IMeasurement>();
					var date = DateTime.MinValue;
					date = getDateAfter(date);
					while (date != DateTime.MinValue) {
						listMeasure.Add(new Measurement(date, this, new object[] { getValueAt(date) }));
						date = getDateAfter(date);
					}
					_measurements = listMeasure.ToArray();
				}
			}
				return _measurements;
		}
		public IOneDataProvider[] getOneDataProviders() {
			return new IOneDataProvider[] { this};
		}
		public IDataProvider[] getChildsDataProviders() {
			return new IDataProvider[] { _dataProvider};
		}
		public virtual string getSpecialFunctions() {
			return _dataProvider.getSpecialFunctions();
		}
		/// <summary>
		/// Orders nulls first at both levels: a null provider before a non-null one, then a null
		/// probe before a non-null one. The same probe instance compares equal; otherwise the
		/// probe's CompareTo decides.
		/// </summary>
		public class CompareByDataTypeProbe : IComparer<IOneDataProvider> {
			public int Compare(IOneDataProvider x, IOneDataProvider y) {
				if (x == null && y == null) return 0; else
					if (x == null || y == null) {
					if (x != null)
						return 1;
					else
						return -1;
				} else {
					if (x.getDataTypeProbe() == null && y.getDataTypeProbe() == null) return 0; else
						if (x.getDataTypeProbe() == null || y.getDataTypeProbe() == null) {
						if (x.getDataTypeProbe() != null)
							return 1;
						else
							return -1;
					} else {
						if (object.ReferenceEquals(x.getDataTypeProbe(), y.getDataTypeProbe())) return 0;
						return x.getDataTypeProbe().CompareTo(y.getDataTypeProbe());
					}
				}
			}
		}
	}
}
