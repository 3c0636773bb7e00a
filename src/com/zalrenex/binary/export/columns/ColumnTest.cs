/*
 * Reports, for each measurement, whether one data type and probe passes a Test, written out as
 * configurable true and false strings. It never creates lines and needs no neighbouring data, so
 * each value depends only on the current measurement.
 */
using System;


namespace com.zalrenex.binary.export.columns
{
    public class ColumnTest : AbstractColumnTest
    {
        protected string _trueValue = h.ap(20704);
        protected string _falseValue = h.ap(20718);

        protected ColumnTest() : base() { }

        public ColumnTest(int dataType, byte probe, Test test) : base(dataType, probe, test)
        {
            // Replaces the defaults from the field initialisers for columns built from a data
            // type, probe and test.
            _trueValue = h.ap(20716);
            _falseValue = h.ap(20714);

            // The name combines the default data column name for this type and probe with the
            // test's own text.
            _name = h.ap(20712) + DataColumn.getDefaultDataColumnName(dataType, probe) + h.ap(20722) + _test + h.ap(20720);
            _innerType = typeof(bool);
        }

        public override bool createLines()
        {
            return false;
        }

        public override DateTime getNextCreatedLineDate(DateTime date)
        {
            return DateTime.MinValue;
        }

        public override bool needPreviousData()
        {
            return false;
        }
        public override bool needNextData()
        {
            return false;
        }

        public string getTrueValue()
        {
            return _trueValue;
        }

        public void setTrueValue(string value)
        {
            _trueValue = value;
        }

        public string getFalseValue()
        {
            return _falseValue;
        }

        public void setFalseValue(string value)
        {
            _falseValue = value;
        }

        public override object getValue(IExportElement file, IMeasurement rel, int i)
        {
            double dValue = rel.getDataAsDouble(i);
            // A NaN sample gives null rather than a test result, because Test would return false
            // for most comparisons and true for neq.
            if (double.IsNaN(dValue))
                return null;
            return _test.test(dValue);
        }

        public override string getStringValue(IExportElement file, IMeasurement rel)
        {
            object val = getValue(file, rel);
            // A null value passes through, so unusable samples get no text instead of the false
            // string.
            if (val == null)
                return null;
            return ((bool)val) ? _trueValue : _falseValue;
        }

        public override void init()
        {
        }

        public override string ToString()
        {
            return _name;
        }

        public override bool isFakeValue(object o)
        {
            return false;
        }
    }
}
