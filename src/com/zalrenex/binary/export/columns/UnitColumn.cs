/*
 * Gives a fixed unit string for one data type and probe, resolved once at construction and
 * returned for every measurement. It is static, never creates lines and needs no neighbouring
 * data.
 */
using System;


namespace com.zalrenex.binary.export.columns
{
    public class UnitColumn : IExportColumnDefinition
    {
        protected int _dataType;
        protected byte _probe;
        protected string _unit;
        public bool isStatic() { return true; }
        public bool createLines() { return false; }
        public DateTime getNextCreatedLineDate(DateTime date) { return DateTime.MinValue; }

        //data type & probe of column
        protected IDataTypeProbe _dtp = null;
        //data type & probe of column
        public IDataTypeProbe getDataTypeProbe()
        {
            // Always reports data type -1 and probe 0, not the _dataType and _probe passed to the
            // constructor.
            return _dtp ?? (_dtp = DataTypeProbe.get(-1, 0));
        }

        protected string _name = h.ap(20654);

        protected UnitColumn()
        {
        }

        public UnitColumn(int dataType, byte probe)
        {
            _name = h.ap(20649);
            _dataType = dataType;
            _probe = probe;

            // The helper is fetched with a key built from the data type and probe, and its user
            // unit string is preferred.
            com.zalrenex.units.UnitHelper unit = com.zalrenex.units.UnitHelper.get(dataType + h.ap(20660) + probe + h.ap(20658), false);
            _unit = unit != null ? unit.getUserUnitString() : null;
            // If no helper or an empty string comes back, the data type's default unit is used; if
            // that is missing too, _unit stays null or empty.
            if (string.IsNullOrEmpty(_unit))
            {
                var dataTypeInfo = com.zalrenex.units.DataTypeManager.getDT(dataType);
                if (dataTypeInfo != null && dataTypeInfo.DefaultUnit != null)
                    _unit = dataTypeInfo.DefaultUnit.ToString();
            }
        }

        public string getStringValue(IExportElement file, IMeasurement rel)
        {
            // Returns the same stored unit for every file and measurement, so the arguments are
            // not read.
            return _unit;
        }

        public int getDataType()
        {
            return _dataType;
        }//irrelevant
        public byte getProbe()
        {
            return _probe;
        }//irrelevant
        public bool needPreviousData()
        {
            return false;
        }//irrelevant
        public bool needNextData()
        {
            return false;
        }//irrelevant
        public void init() { }

        public object getValue(IExportElement file, IMeasurement rel)
        {
            return _unit;
        }

        public Type getValueType()
        {
            return typeof(string);
        }

        public string getName()
        {
            return _name;
        }

        public void setName(string name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }

        public bool isFakeValue(object o)
        {
            return false;
        }
    }
}
