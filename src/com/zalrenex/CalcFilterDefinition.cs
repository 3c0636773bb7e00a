/*
 * Maps each numeric reading to an output value in one of two ways. When an expression is set, it
 * evaluates an infix expression in which v is the reading and t its epoch time. Otherwise it
 * interpolates piecewise-linearly over a table of [x, y] rows. The expression is parsed once on
 * first use and cached, and a parse failure caches NullElement, which isValidFilter rejects.
 * createProvider wraps a base provider in a CalcDataProvider bound to this definition.
 */
using System;
using Newtonsoft.Json;
using com.zalrenex.parser;

namespace com.zalrenex
{
    public class CalcFilterDefinition : IFilterDefinition
    {
        protected double[][] _table;
        protected IDataTypeProbe _outputDataType;
        protected String _calc;

        [JsonIgnore]
        protected MathElement _realCalc;

        [JsonIgnore]
        protected IUserFilter _parent;
        /// <summary>
        /// One parser is shared by every instance.
        /// </summary>
        protected static MathParser _parser = MathParser.createDefaultInfixParser();
        protected CalcFilterDefinition():base() {}
        public CalcFilterDefinition(IDataTypeProbe outputDataType, double[][] table)
        {
            _outputDataType = outputDataType;
            _table = table;
        }
        public CalcFilterDefinition(IDataTypeProbe outputDataType, String calc)
        {
            _outputDataType = outputDataType;
            _calc = calc;
        }
        public double[][] Table { get { return _table; } set { _table = value; } }
        public String Calc { get { return _calc; } set { _calc = value; } }

        public IDataTypeProbe OutputDataType { get { return _outputDataType; } set { _outputDataType = value; } }
        public virtual bool isBaseDataTypeValid(IDataTypeProbe baseDataType)
        {
            return (baseDataType != null && baseDataType.canBeExpressedAsDouble());
        }
        /// <summary>
        /// A non-empty table makes the filter valid without checking the expression. Without a
        /// table, the expression must be non-empty and must parse.
        /// </summary>
        public virtual bool isValidFilter(IOneDataProvider baseProvider)
        {
            if (baseProvider == null || baseProvider.getDataTypeProbe() == null || !baseProvider.getDataTypeProbe().canBeExpressedAsDouble()) return false;
            if (_outputDataType == null || !_outputDataType.canBeExpressedAsDouble()) return false;
            if (_table == null || _table.Length == 0){
                if (String.IsNullOrEmpty(_calc) || getRealCalc() == ValueElement.NullElement) return false;
            }
            return true;
        }
        public IDataFilterProvider createProvider(IOneDataProvider baseProvider)
        {
            return new CalcDataProvider(baseProvider, this);
        }
        /// <summary>
        /// '~' separates the parts of the key, so each '~' inside the expression becomes a space.
        /// For example, calc 'v~2' with an output type whose text is X gives 'v 2~X~CALC'. A
        /// parent's Id takes the place of the expression prefix.
        /// </summary>
        public String getGroup()
        {
            String gr = _outputDataType.ToString()+"~CALC";
            if (_parent != null) return _parent.Id+"~"+gr;
            else if (_calc != null) return _calc.Replace('~',' ')+"~"+gr;
            return gr;
        }
        /// <summary>
        /// When both are set, the expression wins over the table, so the clone keeps only the
        /// expression.
        /// </summary>
        public IFilterDefinition clone(bool withParent)
        {
            CalcFilterDefinition n ;
            if (_calc != null) n = new CalcFilterDefinition(_outputDataType, _calc);
            else n = new CalcFilterDefinition(_outputDataType, _table);
            if (withParent && _parent != null)
            {
                n._parent = _parent.clone(false, true);
            }
            return n;
        }
        public MathElement getRealCalc()
        {
            // Parsed at most once per instance. Later calls return the cached element, including
            // NullElement after a failure.
            if (_calc != null && _realCalc == null)
            {
                try
                {
                    _realCalc = _parser.parseInfix(_calc, 0);
                }catch(Exception){
                    _realCalc = ValueElement.NullElement;
                }
            }
            return _realCalc;
        }
        /// <summary>
        /// Whenever an expression is set it is used, even if a table also exists. The context's
        /// dictionary is left holding the latest v and t.
        /// </summary>
        public double getValue(DateTime date, double value, DictionaryContext context)
        {
            if ( getRealCalc() != null)
            {
                context.dic["v"] = value;
                context.dic["t"] = (double)ETCU.getEpochFromTime(date);
                return _realCalc.getDoubleValue(context);
            }
            else
            {
                // Rows are read as ascending x. Below the first x the first y is returned, past
                // the last x the last y, and in between the value is interpolated on the pair of
                // rows around it. For example, rows [0, 10] and [10, 30] with value 5 give (30 -
                // 10) / (10 - 0) * 5 + 10 = 20.
                if (_table != null && _table.Length > 0)
                {
                    double x1 = double.MinValue;
                    double y1 = double.MinValue;
                    for (int i = 0; i < _table.Length; ++i)
                    {
                        double[] xy = _table[i];
                        if (i == 0 && value < xy[0]) return xy[1];
                        if (i > 0 && value >= x1 && value <= xy[0])
                        {
                            if (x1 != xy[0])
                            {
                                return ((xy[1] - y1) / (xy[0] - x1)) * (value - x1) + y1;
                            }
                            else
                            {
                                // Two rows with the same x form a step, and a value exactly at
                                // that x gets the mean of the two y values.
                                return (y1 + xy[1]) / 2.0;
                            }
                        }
                        x1 = xy[0];
                        y1 = xy[1];
                    }
                    return _table[_table.Length - 1][1];
                }
            }
            return double.NaN;
        }
        public IUserFilter getParent()
        {
            return _parent;
        }
        public IFilterDefinition setParent(IUserFilter parent)
        {
            _parent = parent;
            return this;
        }
    }
}
