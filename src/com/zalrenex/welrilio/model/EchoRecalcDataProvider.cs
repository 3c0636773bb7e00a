/*
 * Wraps a single data provider whose values are raw byte arrays. Each value is decoded into an
 * EchoInfo using the base probe's import number, and the recalculation filter is evaluated on it
 * to give one double per date. Dates, counts, retrieval and file dates, version and the child list
 * all come from the base provider. Name, device, serial and device name can be overridden locally
 * and fall back to the base provider while unset. Each probe-typed overload compares its probe
 * with the single output probe built in the constructor and returns a sentinel (MinValue, null,
 * NaN or -1) for any other probe.
 */
using System;
using System.Collections.Generic;

namespace com.zalrenex.welrilio.model
{
	/// <summary>
	/// Wrapper class for IOneDataProvider objects from which EchoInfo instances may be retrieved. The recalculation filter
	/// is applied, and a double value is returned. This double value is the result of the formula applied as per the definition
	/// of the filter with the values of all the parameters taken from the EchoInfo instance.
	/// </summary>
	public class EchoRecalcDataProvider : IDataFilterProvider
	{
		/// <summary>
		/// A null value in these three fields means "ask the base provider"; only null triggers the
		/// fallback, so an empty string set through a setter is returned as is.
		/// </summary>
		protected string _device;
		protected string _deviceSn;
		protected string _deviceName;

		protected IDataTypeProbe _filterDt;
		protected IOneDataProvider _baseDataProvider;
		protected EchoRecalcFilter _definition;

		/// <summary>
		/// While null or empty, getName builds a name from the filter group and the base provider's
		/// name.
		/// </summary>
		protected string _name;

		protected com.zalrenex.parser.DictionaryContext dc = new com.zalrenex.parser.DictionaryContext();

		public EchoRecalcDataProvider(IOneDataProvider baseProvider, EchoRecalcFilter definition)
		{
			this._definition = definition;
			this._baseDataProvider = baseProvider;
			// The output probe is built once, from the filter's output type and the filter itself;
			// isMyDataTypeProbe compares every probe argument against this instance.
			this._filterDt = AdvancedDataTypeProbe.getDt(definition.OutputDataType, definition);
		}

		public IFilterDefinition getFilterDefinition()
		{
			return _definition;
		}

		public EchoRecalcFilter getRecaclDefinition()
		{
			return _definition;
		}

		public object getValueAt(DateTime date)
		{
			return getDoubleValueAt(date);
		}

		public IEnumerable<Doublet<DateTime, object>> getValueEnumerator()
		{
			return new DPOneObjectEnumerable(this);
		}

		/// <summary>
		/// Only a byte[] from the base provider is decoded; any other value, including null, gives
		/// NaN instead of a filter result.
		/// </summary>
		public double getDoubleValueAt(DateTime date)
		{
			object valueO = _baseDataProvider.getValueAt(date);
			EchoInfo ei = null;
			if (valueO is byte[])
			{
				// The EchoInfo is built from the bytes together with the import number of the base
				// provider's probe, not of this provider's output probe.
				ei = new EchoInfo((byte[])valueO, _baseDataProvider.getDataTypeProbe().getImportNum());
			}
			if (ei != null)
			{
				return _definition.getValue(ei);
			}
			else
			{
				return double.NaN;
			}
		}

		public IEnumerable<Doublet<DateTime, double>> getDoubleValueEnumerator()
		{
			return new DPOneDoubleEnumerable(this);
		}

		public IDataTypeProbe getDataTypeProbe()
		{
			return _filterDt;
		}

		public string getName()
		{
			if (string.IsNullOrEmpty(_name))
			{
				// Example: group "G" and base name "Echo1" give "G Echo1".
				return _definition.getGroup() + " " + _baseDataProvider.getName();
			}
			else
			{
				return _name;
			}
		}

		public IDataProvider setName(string value)
		{
			_name = value;
			return this;
		}

		public string getDevice()
		{
			return _device == null ? _baseDataProvider.getDevice() : _device;
		}

		public IDataProvider setDevice(string value)
		{
			this._device = value;
			return this;
		}

		public string getDeviceSn()
		{
			return _deviceSn == null ? _baseDataProvider.getDeviceSn() : _deviceSn;
		}

		public IDataProvider setDeviceSn(string value)
		{
			this._deviceSn = value;
			return this;
		}

		public string getDeviceName()
		{
			return _deviceName == null ? _baseDataProvider.getDeviceName() : _deviceName;
		}

		public IDataProvider setDeviceName(string value)
		{
			this._deviceName = value;
			return this;
		}

		public string getSpecialFunctions()
		{
			string baseFunctions = _baseDataProvider.getSpecialFunctions();
			// The group is put before the base functions, joined by '~'. Example: group "R" and
			// base "x" give "R~x", and an empty base string gives just "R".
			if (baseFunctions.Length > 0)
			{
				return _definition.getGroup() + "~" + baseFunctions;
			}
			else
			{
				return _definition.getGroup();
			}
		}

		public DateTime getRetrievalDate()
		{
			return _baseDataProvider.getRetrievalDate();
		}

		public IDataProvider setRetrievalDate(DateTime value)
		{
			// The date is stored on the base provider, so the change is also seen by anything else
			// reading that provider.
			_baseDataProvider.setRetrievalDate(value);
			return this;
		}

		public DateTime getFileCreatedDate()
		{
			return _baseDataProvider.getFileCreatedDate();
		}

		public IDataProvider setFileCreatedDate(DateTime value)
		{
			_baseDataProvider.setFileCreatedDate(value);
			return this;
		}

		public DateTime getFirstDataDate()
		{
			return _baseDataProvider.getFirstDataDate();
		}

		protected bool isMyDataTypeProbe(IDataTypeProbe dtp)
		{
			// Matches either by Object.Equals or by the probe's own equals method, so an
			// equivalent probe instance is accepted as well as the same one.
			return Object.Equals(dtp, getDataTypeProbe()) || dtp.equals(getDataTypeProbe());
		}

		public DateTime getFirstDataDate(IDataTypeProbe dtp)
		{
			if (!isMyDataTypeProbe(dtp))
			{
				return DateTime.MinValue;
			}
			return getFirstDataDate();
		}

		public DateTime getLastDataDate()
		{
			return _baseDataProvider.getLastDataDate();
		}

		public DateTime getLastDataDate(IDataTypeProbe dtp)
		{
			if (!isMyDataTypeProbe(dtp))
			{
				return DateTime.MinValue;
			}
			return getLastDataDate();
		}

		public IDataTypeProbe[] getDataTypesProbes()
		{
			return new IDataTypeProbe[] { getDataTypeProbe() };
		}

		public object[] getValuesAt(DateTime date)
		{
			return new object[] { getValueAt(date) };
		}

		public object getValueAt(DateTime date, IDataTypeProbe type)
		{
			if (!isMyDataTypeProbe(type))
			{
				return null;
			}
			return getValueAt(date);
		}

		public IEnumerable<Doublet<DateTime, object[]>> getValuesEnumerator()
		{
			return new DPObjectEnumerable(this);
		}

		public double[] getDoubleValuesAt(DateTime date)
		{
			double v = getDoubleValueAt(date);
			return new double[] { v };
		}

		public double getDoubleValueAt(DateTime date, IDataTypeProbe type)
		{
			if (!isMyDataTypeProbe(type))
			{
				return double.NaN;
			}
			return getDoubleValueAt(date);
		}

		public IEnumerable<Doublet<DateTime, double[]>> getDoubleValuesEnumerator()
		{
			return new DPDoubleEnumerable(this);
		}

		public DateTime getDateAfter(DateTime date)
		{
			return _baseDataProvider.getDateAfter(date);
		}

		public DateTime getDateAfter(DateTime date, IDataTypeProbe dtp)
		{
			if (!isMyDataTypeProbe(dtp))
			{
				return DateTime.MinValue;
			}
			return getDateAfter(date);
		}

		public int getDataIndice(IDataTypeProbe type)
		{
			if (!isMyDataTypeProbe(type))
			{
				return -1;
			}
			// There is only one output probe, so a matching probe is always at index 0.
			return 0;
		}

		public IMeasurement[] getAsMeasurementArray()
		{
			List<IMeasurement> res = new List<IMeasurement>();
			foreach (Doublet<DateTime, double> dpl in getDoubleValueEnumerator())
			{
				// One Measurement is built per enumerated date, with the recalculated double as
				// its only value.
				res.Add(new Measurement(dpl.Key, this, new object[] { dpl.Value }));
			}
			return res.ToArray();
		}

		public int getRecordsCount()
		{
			// The count comes from the base provider, so it includes records that evaluate to NaN.
			return _baseDataProvider.getRecordsCount();
		}

		public int getDataCount()
		{
			return getRecordsCount();
		}

		public IOneDataProvider[] getOneDataProviders()
		{
			return new IOneDataProvider[] { this };
		}

		public IDataProvider[] getChildsDataProviders()
		{
			return new IDataProvider[] { _baseDataProvider };
		}

		public IDataProvider resetCache()
		{
			// Nothing is cached here, so there is nothing to clear; the base provider's cache is
			// left untouched.
			return this;
		}

		public int getVersionNumber()
		{
			return this._baseDataProvider.getVersionNumber();
		}
	}
}
