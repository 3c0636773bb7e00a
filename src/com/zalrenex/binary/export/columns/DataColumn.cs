/*
 * Export column that reads one data type and probe pair out of each measurement and renders it as
 * text. getValue finds the matching slot in the measurement, and getStringValue formats it using
 * the column's value type and format provider. The static getDefaultDataColumnName overloads build
 * the header text that both constructors fall back to.
 */
using System;
using com.zalrenex.binary.datafile;
using com.zalrenex.units;
using System.Globalization;

namespace com.zalrenex.binary.export.columns
{
     public class DataColumn : IExportColumnDefinition
    {
        /// <summary>
        /// The data typeprobe this column is requiering.
        /// </summary>
        protected int _dataType;
        protected byte _probe;

        protected String _name;

        /// <summary>
        /// C# type used by getStringValue for formatting. It stays null after the IDataTypeProbe
        /// constructor until getStringValue resolves it.
        /// </summary>
        protected Type _innerType = null;

        protected IDataTypeProbe _dtp;

  
        /// <summary>
        /// Same as the DataTypeInfo overload, but also reports the C# type through csharpType, or
        /// null when DataTypeManager has no entry for the data type.
        /// </summary>
        public static string getDefaultDataColumnName(int datatype,byte probe,out Type csharpType)
        {
            csharpType = null;
            DataTypeInfo info = DataTypeManager.getDT(datatype);
            if (info != null)
            {
                csharpType = info.getCSharpType();
            }
            return getDefaultDataColumnName(info, datatype, probe);
        }
        /// <summary>
        /// Uses the translated name plus "(probe)" when dti is known, otherwise the raw number plus
        /// "(probe)". Either way " (unit)" is appended when UnitHelper gives a non-empty user unit
        /// for the key "datatype(probe)". For example, data type 12, probe 3, no DataTypeInfo and
        /// unit "V" gives "12(3) (V)".
        /// </summary>
        public static string getDefaultDataColumnName(DataTypeInfo dti, int datatype, byte probe)
        {
            string unit=null;


            if (dti != null)
            {
                string name = DataTypeManager.Instance.getTranslation(dti, null) + "(" + probe + ")";
                unit = UnitHelper.get(datatype + "(" + probe + ")", false)?.getUserUnitString();
                if (!string.IsNullOrEmpty(unit))
                {
                    name = name + " (" + unit + ")";
                }
                return name;
            }
            else
            {
                String ddtmsg = datatype + "(" + probe + ")";
                unit = UnitHelper.get(datatype + "(" + probe + ")", false)?.getUserUnitString();
                if (!string.IsNullOrEmpty(unit))
                {
                    ddtmsg = ddtmsg + " (" + unit + ")";
                }
                return ddtmsg;

            }
        }
		public static string getDefaultDataColumnName(int datatype,byte probe)
		{
			DataTypeInfo das = DataTypeManager.getDT(datatype);
			return getDefaultDataColumnName(das, datatype, probe);
		}

        /// <summary>
        /// Built on first use from _dataType and _probe when the int constructor was used. getValue
        /// compares against it.
        /// </summary>
        public IDataTypeProbe getDataTypeProbe()
        {
            if (_dtp == null)
                _dtp = DataTypeProbe.get(_dataType, _probe);
            return _dtp;
        }
        /// <summary>
        /// Invariant number format by default, so decimal separators do not follow the machine
        /// culture unless setDataFormatProvider replaces it.
        /// </summary>
        protected IFormatProvider _dataFormatProvider = CultureInfo.InvariantCulture.NumberFormat;


		protected DataColumn()
        {
	    }

	    /// <summary>
	    /// The name comes from the filter's parent when the probe is an AdvancedDataTypeProbe with
	    /// a filter that has a parent, otherwise from the default name.
	    /// </summary>
	    public DataColumn(IDataTypeProbe dtp)
        {
            _dtp = dtp;
            _dataType = dtp.getDataType();
            _probe = (byte)dtp.getProbe();
            if (dtp is AdvancedDataTypeProbe)
            {
                if ((dtp as AdvancedDataTypeProbe).getFilter() != null && (dtp as AdvancedDataTypeProbe).getFilter().getParent() != null)
                {
                    _name = (dtp as AdvancedDataTypeProbe).getFilter().getParent().Name;
                    return;
                }
            }
            _name = getDefaultDataColumnName(_dataType, _probe);
        }

        public DataColumn(int dataType, byte probe)
        {
            _dataType = dataType;
            _probe = probe;
            // Also fills _innerType, leaving it null for an unknown data type.
            _name = getDefaultDataColumnName(dataType, probe, out _innerType);
        }

        public bool isStatic()
        {
            return false;
        }

        public bool createLines()
        {
            return false;
        }

        public DateTime getNextCreatedLineDate(DateTime date)
        {
            return DateTime.MinValue;
        }

        /// <summary>
        /// Resolves _innerType once from the data type if it is still null, then formats through
        /// BinaryFiles with no format string.
        /// </summary>
        public virtual string getStringValue(IExportElement file, IMeasurement rel)
        {
            object v = getValue(file, rel);
            if (v == null)
                return null;
            if (_innerType == null)
            {
                DataTypeInfo info = DataTypeManager.getDT(_dataType);
                if (info != null)
                {
                    _innerType = info.getCSharpType();
                }
            }
            return BinaryFiles.getStringValue(v,_innerType,_dataFormatProvider,null);
        }

        /// <summary>
        /// Returns the value at the first index whose data type probe equals this column's. Returns
        /// null when the list is null or has no match.
        /// </summary>
        public object getValue(IExportElement file, IMeasurement rel)
        {
            IDataTypeProbe[] dts = rel.getDataTypes();
            if (dts == null)
                return null;
            for (int i = 0; i < dts.Length; i++)
            {
                if (getDataTypeProbe().equals(dts[i]))
                    return rel.getValueAsObject(i);
            }
            return null;
        }

        public Type getValueType()
        {
            return _innerType;
        }

        public int getDataType()
        {
            return _dataType;
        }

        public byte getProbe()
        {
            return _probe;
        }

        public bool needPreviousData()
        {
            return false;
        }

        public bool needNextData()
        {
            return false;
        }

        public IFormatProvider getDataFormatProvider()
        {
            return _dataFormatProvider;
        }

        public void setDataFormatProvider(IFormatProvider value)
        {
            _dataFormatProvider = value;
        }

        public void init()
        {
            
        }

	    public override string ToString()
	    {
		    return _name;
	    }

        public String getName()
        {
            return _name;
        }

        public void setName(String name)
        {
            _name = name;
        }

        public bool isFakeValue(object o)
        {
            return false;
        }
    }
}
