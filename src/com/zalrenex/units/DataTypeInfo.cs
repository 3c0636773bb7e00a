/*
 * Describes a configured data type: a name, a default unit, an async-only flag and a set of import
 * variants keyed by integer id, each with its own raw encoding, size and scaling. Answers about
 * the data type's values, such as its CLR type, whether it is analog, boolean or flags, and its
 * base id, are derived by scanning those variants. Each variant turns a raw reading into a value
 * either by a parsed formula in x or by factor and offset, and reports the scaled range its raw
 * encoding allows. Unit lists come from the attached unit registry and are cached until a
 * recalculation is requested.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.parser;
using System.Globalization;

namespace com.zalrenex.units
{
    /// <summary>
    /// A datatype info is showing all information about a datatype as configured.
    /// </summary>
    public class DataTypeInfo
    {
        protected string _name;
        protected Unit _defaultUnit;
        /// <summary>
        /// Keyed by import id; addImportInfo replaces any entry already stored under the same id.
        /// </summary>
        protected Dictionary<int, DataTypeImportInfo> _importInfos = new Dictionary<int, DataTypeImportInfo>();
        /// <summary>
        /// Source of the unit lists built by getAvailableUnits; it is assigned through
        /// UnitRegister.
        /// </summary>
        protected IUnitRegistry _unitRegister;
        protected bool _async;

        //Enumeration
        public enum DataTypeImportTypes { SIGNED, UNSIGNED, DATE, CHARS, REAL, SN, BOOLEAN, ARRAY, FLAGS };
        /// <summary>
        /// A negative value means no explicit id, so getBaseId derives one from the import infos
        /// instead.
        /// </summary>
        protected int _id = -1;

        /// <summary>
        /// Filled by the first call to getAvailableUnits and reused until a call passes recalc as
        /// true.
        /// </summary>
        private Unit[] _compatibleUnits;

        public DataTypeInfo()
        {
        }

        /// <summary>
        /// Delegates with async set to false, so isOnlyAsync reports false for data types built
        /// this way.
        /// </summary>
        public DataTypeInfo(string name)
            : this(name, false)
        {
        }

        public DataTypeInfo(string name, bool async)
        {
            _name = name;
            _async = async;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public Unit DefaultUnit
        {
            get { return _defaultUnit; }
            set { _defaultUnit = value; }
        }

        /// <summary>
        /// Returns the live dictionary, so callers that add or remove entries change this data type
        /// directly.
        /// </summary>
        public Dictionary<int, DataTypeImportInfo> ImportInfos
        {
            get { return _importInfos; }
        }

        public IUnitRegistry UnitRegister
        {
            get { return _unitRegister; }
            set { _unitRegister = value; }
        }

        /// <summary>
        /// Returns false as soon as any import info is ARRAY, DATE, SN or CHARS; with no import
        /// infos at all the answer is true.
        /// </summary>
        public bool canBeExpressedAsDouble()
        {
            foreach (DataTypeImportInfo ii in _importInfos.Values)
            {
                if (ii.Type == DataTypeImportTypes.ARRAY || ii.Type == DataTypeImportTypes.DATE || ii.Type == DataTypeImportTypes.SN || ii.Type == DataTypeImportTypes.CHARS)
                {
                    return false;
                }
            }
            return true;
        }

        public bool isOnlyAsync()
        {
            return _async;
        }

        /// <summary>
        /// The first import info in dictionary enumeration order whose type is ARRAY, DATE, SN,
        /// BOOLEAN or CHARS decides the type. SIGNED, UNSIGNED, REAL and FLAGS entries are skipped,
        /// so a data type with only those, or with none, maps to double.
        /// </summary>
        public Type getCSharpType()
        {
            foreach (DataTypeImportInfo ii in _importInfos.Values)
            {
                if (ii.Type == DataTypeImportTypes.ARRAY)
                {
                    return typeof(byte[]);
                }
                if (ii.Type == DataTypeImportTypes.DATE)
                {
                    return typeof(DateTime);
                }
                if (ii.Type == DataTypeImportTypes.SN)
                {
                    return typeof(long);
                }
                if (ii.Type == DataTypeImportTypes.BOOLEAN)
                {
                    return typeof(bool);
                }
                if (ii.Type == DataTypeImportTypes.CHARS)
                {
                    return typeof(string);
                }

            }
            return typeof(double);
        }

        /// <summary>
        /// True for every data type whose getCSharpType falls back to double, which includes flag
        /// types and data types with no import infos.
        /// </summary>
        public bool isAnalog()
        {
            return getCSharpType() == typeof(double);
        }

        public bool isBoolean()
        {
            return getCSharpType() == typeof(bool);
        }

        /// <summary>
        /// An explicit non-negative id wins. Otherwise, with import ids 3, 1 and -1, negative ids
        /// are ignored and 1 is returned; with no non-negative ids the result is 0.
        /// </summary>
        public int getBaseId()
        {
            if (_id >= 0)
            {
                return _id;
            }
            int minId = int.MaxValue;
            foreach (DataTypeImportInfo ii in _importInfos.Values)
            {
                if (ii.Id < minId && ii.Id >= 0)
                {
                    minId = ii.Id;
                }
            }
            if (minId == int.MaxValue || minId < 0)
            {
                return 0;
            }
            return minId;
        }

        /// <summary>
        /// Only the first import info enumerated is inspected, and an empty dictionary gives false.
        /// </summary>
        public bool isFlag()
        {
            foreach (DataTypeImportInfo ii in _importInfos.Values)
            {
                if (ii.Type == DataTypeImportTypes.FLAGS)
                {
                    return true;
                }
                else
                {
                    // First is enough
                    return false;
                }
            }
            return false;
        }

        public DataTypeImportInfo getImportInfo(int id)
        {
            DataTypeImportInfo ot;
            if (_importInfos.TryGetValue(id, out ot))
            {
                return ot;
            }
            return null;
        }

        /// <summary>
        /// Passes the base type as text, so unrecognised type text ends up as UNSIGNED.
        /// </summary>
        public void addImportInfo(int id, double factor, double offset, string baseType, int size, string calcin, string calcout)
        {
            _importInfos[id] = new DataTypeImportInfo(this, id, factor, offset, baseType, size, calcin, calcout);
        }

        /// <summary>
        /// Comparer that is comparing datatypeinfo by name
        /// </summary>
        public static IComparer<DataTypeInfo> NameComparer = new NameCompare();


        /// <summary>
        /// Implementation of NameComparer
        /// </summary>
        protected class NameCompare : IComparer<DataTypeInfo>
        {
            #region IComparer Members

            /// <summary>
            /// Null sorts before any instance. Two instances are ordered by the ordinal comparison
            /// of their translated names for the current culture, as supplied by DataTypeManager.
            /// </summary>
            public int Compare(DataTypeInfo x, DataTypeInfo y)
            {
                if (x == null && y == null)
                {
                    return 0;
                }
                if (x == null || y == null)
                {
                    if (x != null)
                    {
                        return 1;
                    }
                    else
                    {
                        return -1;
                    }
                }
                return string.CompareOrdinal(DataTypeManager.Instance.getTranslation(x, System.Globalization.CultureInfo.CurrentCulture),
                    DataTypeManager.Instance.getTranslation(y, System.Globalization.CultureInfo.CurrentCulture)
                );

            }

            #endregion
        }
        /// <summary>
        /// Import infos for a special import type of this datatype.
        /// </summary>
        public class DataTypeImportInfo
        {
            private int _id;
            private double _offset;
            private DataTypeImportTypes _type;
            private DataTypeInfo _dt;
            /// <summary>
            /// Kept so ToString can show the input formula as written rather than as parsed.
            /// </summary>
            private string _calcinString;
            private MathElement _calcin;
            private MathElement _calcout;

            public int Id
            {
                get { return _id; }
            }

            public DataTypeImportTypes Type
            {
                get { return _type; }
            }

            public double Factor
            {
                get { return _factor; }
            }

            public double Offset
            {
                get { return _offset; }
            }

            public DataTypeInfo DataType
            {
                get { return _dt; }
            }

            public int Size
            {
                get { return _size; }
            }

            public MathElement CalcIn
            {
                get
                {
                    return _calcin;
                }
            }

            public MathElement CalcOut
            {
                get
                {
                    return _calcout;
                }
            }

            private double _factor = 1;

            private int _size = 2;

            protected void setType(string s)
            {
                _type = parseType(s);
            }

            /// <summary>
            /// Matching is exact and case-sensitive; any other text, null included, becomes
            /// UNSIGNED.
            /// </summary>
            protected static DataTypeImportTypes parseType(string s)
            {
                switch (s)
                {
                    case "int":
                    case "s":
                        return DataTypeImportTypes.SIGNED;
                    case "uint":
                    case "u":
                        return DataTypeImportTypes.UNSIGNED;
                    case "flags":
                    case "f":
                        return DataTypeImportTypes.FLAGS;
                    case "bool":
                    case "b":
                        return DataTypeImportTypes.BOOLEAN;
                    case "date":
                    case "datetime":
                        return DataTypeImportTypes.DATE;
                    case "float":
                    case "real":
                        return DataTypeImportTypes.REAL;
                    case "sn":
                        return DataTypeImportTypes.SN;
                    case "string":
                    case "c":
                        return DataTypeImportTypes.CHARS;
                    case "a":
                        return DataTypeImportTypes.ARRAY;
                    default: // defaults to unsigned
                        return DataTypeImportTypes.UNSIGNED;
                }
            }

            /// <summary>
            /// Booleans start at 0, and unsigned and flags at the offset alone, since zero times
            /// the factor is zero. Other types scale their raw minimum: SIGNED with size 2, factor
            /// 0.1 and offset 0 gives -32768 * 0.1 = -3276.8. Sizes other than 1 and 2 use the
            /// 32-bit limits, and REAL, DATE and the remaining types use -float.MaxValue.
            /// </summary>
            public double getMin()
            {
                if (_type == DataTypeImportTypes.BOOLEAN)
                {
                    return 0;
                }
                if (_type == DataTypeImportTypes.UNSIGNED || _type == DataTypeImportTypes.FLAGS)
                {
                    return 0 + Offset;
                }
                double answer = -float.MaxValue;
                if (_type == DataTypeImportTypes.SIGNED)
                {
                    answer = _size == 1 ? -128 : (_size == 2 ? -32768 : int.MinValue);
                }
                return answer * _factor + _offset;
            }

            /// <summary>
            /// UNSIGNED size 1 with factor 0.5 and offset 10 gives 255 * 0.5 + 10 = 137.5, and
            /// SIGNED size 1 starts from 127 before scaling. Types other than signed, unsigned and
            /// boolean, flags included, start from float.MaxValue.
            /// </summary>
            public double getMax()
            {
                if (_type == DataTypeImportTypes.BOOLEAN)
                {
                    return 1;
                }
                double answer = float.MaxValue;
                if (_type == DataTypeImportTypes.UNSIGNED)
                {
                    double umax = _size == 1 ? 255 : (_size == 2 ? 65535 : uint.MaxValue);
                    answer = (uint)umax; // Just to get the cast right.
                }
                else if (_type == DataTypeImportTypes.SIGNED)
                {
                    answer = _size == 1 ? 127 : (_size == 2 ? 32767 : int.MaxValue);
                }
                return answer * _factor + _offset;
            }

            /// <summary>
            /// ARRAY, SN and CHARS have no base code and give a space character.
            /// </summary>
            public static char getBaseType(DataTypeImportTypes dt)
            {
                if (dt == DataTypeImportTypes.BOOLEAN ||
                    dt == DataTypeImportTypes.DATE ||
                    dt == DataTypeImportTypes.UNSIGNED ||
                    dt == DataTypeImportTypes.FLAGS)
                {
                    return 'u';
                }
                if (dt == DataTypeImportTypes.SIGNED)
                {
                    return 's';
                }
                if (dt == DataTypeImportTypes.REAL)
                {
                    return 'f';
                }
                return ' ';

            }

            public char getBaseType()
            {
                return getBaseType(_type);
            }

            /// <summary>
            /// With an input formula, the raw value is bound to the variable x and the formula
            /// result is returned, so factor and offset play no part. Otherwise the mapping is
            /// linear: raw 100 with factor 0.1 and offset -40 gives 100 * 0.1 - 40 = -30.
            /// </summary>
            public double transformValue(double originalValue)
            {
                if (_calcin != null)
                {
                    DictionaryContext dx = new DictionaryContext();
                    dx.setValue("x", originalValue);
                    return _calcin.getValue(dx).getDoubleValue(dx);
                }
                return originalValue * _factor + _offset;
            }

            public DataTypeImportInfo(DataTypeInfo dt, int id, double factor, double offset, string baseType, int size, string calcin, string calcout)
            {
                _dt = dt;
                _id = id;
                _factor = factor;
                _offset = offset;
                _type = parseType(baseType);
                _size = size;
                _calcinString = calcin;
                // Null or empty formulas leave CalcIn and CalcOut null, which makes transformValue
                // and ToString use factor and offset instead.
                _calcin = string.IsNullOrEmpty(calcin) ? null : parseCalc(calcin);
                _calcout = string.IsNullOrEmpty(calcout) ? null : parseCalc(calcout);
            }



            /// <summary>
            /// Same as the string overload, except that the type is taken as given instead of
            /// parsed.
            /// </summary>
            public DataTypeImportInfo(DataTypeInfo dt, int id, double factor, double offset, DataTypeImportTypes baseType, int size, string calcin, string calcout)
            {
                _dt = dt;
                _id = id;
                _factor = factor;
                _offset = offset;
                _type = baseType;
                _size = size;
                _calcinString = calcin;
                _calcin = string.IsNullOrEmpty(calcin) ? null : parseCalc(calcin);
                _calcout = string.IsNullOrEmpty(calcout) ? null : parseCalc(calcout);
            }

            /// <summary>
            /// The parser is static: it is created on first use with the default infix operators
            /// and then shared by every import info.
            /// </summary>
            protected  static MathElement parseCalc(string calc)
            {
                if (_mathparser == null)
                {
                    _mathparser = new MathParser();
                    _mathparser._operators = MathParser.getDefaultInfixOperators();
                }
                return _mathparser.parseInfix(calc, 0);
            }

            protected static MathParser _mathparser = null;

            /// <summary>
            /// Id 5, SIGNED, factor 0.1 and offset 2 give "5 SIGNED = x * 0.1 + 2". Factor 1 and
            /// offset 0 drop both parts, leaving "5 SIGNED = x ".
            /// </summary>
            public override string ToString()
            {
                if (_calcin != null)
                {
                    return _id + " " + _type.ToString() + " = " + _calcinString;
                }
                else
                    return _id + " " + _type.ToString() + " = x " + (_factor == 1 ? "" : "* " + _factor) + (_offset == 0 ? "" : " + " + _offset);
            }
        }

        /// <summary>
        /// Without a default unit, every registered unit is offered; a dimensionless default gives
        /// an empty array; any other default gives the registry's units compatible with it. The
        /// registry has to be set whenever the list is computed. Setting DefaultUnit afterwards
        /// does not refresh the cached array, so pass recalc as true after such a change.
        /// </summary>
        public Unit[] getAvailableUnits(bool recalc)
        {
            if (_compatibleUnits == null | recalc )
            {
                if (_defaultUnit == null)
                {
                    _compatibleUnits = _unitRegister.getAllRegisteredUnits();
                }
                else
                {
                    if (_defaultUnit == Unit.Dimensionless)
                        _compatibleUnits = new Unit[0];
                    else
                        _compatibleUnits = _unitRegister.getCompatibleUnits(_defaultUnit);
                }
            }
            return _compatibleUnits;
        }
    }
}
