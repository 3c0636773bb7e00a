/*
 * Supports configuration parameter values that are either plain scalars or parsed math
 * expressions. A string that starts with "=" or "#=", or any string when parsing is forced, is
 * parsed with the parent's math parser into a MathElement. The text without its prefix is kept
 * beside the parsed result, and "#=" also turns off placeholder filling. The static asX helpers
 * read a parameter by evaluating its MathElement against a context when it has one. Otherwise they
 * convert the subclass's objectValue with the objectToX converters. The node interface members
 * give fixed answers, so a value is never set or updated through them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// Base class for a parameter value that is either a scalar or a calculated expression.
    /// </summary>
    public abstract class FieldParamInfoBase : IFieldParamInfo
    {
        /// <summary>
        /// Parameter identity: name() and ToString render it, and getBase looks up the same key in
        /// the base layer.
        /// </summary>
        protected FBase _name;


        /// <summary>
        /// Parsed expression, or null for a plain scalar; isCalc, the asX helpers and ToString all
        /// branch on whether it is null.
        /// </summary>
        protected MathElement _calculatedValue;

        /// <summary>
        /// Owning field: it supplies the math parser for interpretCalcValue and the setting used by
        /// inherited isInDouble, and it must be a ParamsInfosMap for getBase to find anything.
        /// </summary>
        protected IBaseFieldInfo _parent;

        /// <summary>
        /// Expression text without its "=" or "#=" prefix, set by updateMathString only after a
        /// successful parse.
        /// </summary>
        protected string _mathString;

        protected bool _isPostCreated;

        /// <summary>
        /// Set to true when "#=" is seen; nothing in this class sets it back to false.
        /// </summary>
        protected bool _mathDontInterpretString;

        /// <summary>
        /// The same list object is handed out by getDependantNodes, so callers add to it directly.
        /// </summary>
        protected List<paramsHolder.INode> _dependantNodes = new List<paramsHolder.INode>();

        public abstract object objectValue(IContext c);

        public abstract object getScalarValue();



        public FBase type()
        {
            return _name;
        }

        public string name()
        {
            return _name.ToString();
        }

        /// <summary>
        /// Example: "=a+1" is parsed from index 1, "#=a" from index 2, and with force "a+1" from
        /// index 0. Null, empty or unforced input without a prefix returns null and records no
        /// error.
        /// </summary>
        protected static MathElement getCalcValue(string value, MathParser parser, bool force)
        {
            if (value != null && value.Length >= 1)
            {
                // "=expr" is parsed after the '=' and "#=expr" after "#=". When force is set, the
                // value is parsed from index 0 unless it has one of those prefixes.
                if (force || value[0] == '=' || (value.Length > 1 && value[0] == '#' && value[1] == '='))
                {
                    try
                    {
                        // parseInfix gets the whole string plus a start offset rather than a
                        // substring.
                        int parseStart = 0;
                        if (value[0] == '=')
                            parseStart = 1;
                        if (value[0] == '#' && value[1] == '=')
                            parseStart = 2;
                        return parser.parseInfix(value, parseStart);
                    }
                    catch (Exception e)
                    {
                        // A parse failure is recorded and traced, and null is returned, so the
                        // caller sees the value as not calculated.
                        TemplateReadingInfo.AddError("CALC", string.Empty,
                            String.Format("Error parsing calculated value \"{0}\" : {1}", value, e.Message)
                            , 0, 0, e);
                        Trace.TraceWarning("Can't parse calculated value \"{0}\" : {1}", value, e.Message);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns 1 when the value parsed, -1 when parsing failed, and 0 when the value is not a
        /// calculation.
        /// </summary>
        protected int interpretCalcValue(string value, bool force)
        {
            if (value != null && value.Length >= 1)
            {
                if (force || value[0] == '=' || (value.Length > 1 && value[0] == '#' && value[1] == '='))
                {
                    // force is passed as true because the prefix test above has already decided
                    // this is a calculation; _parent must be non-null here.
                    _calculatedValue = getCalcValue(value, _parent.getMathParser(), true);

                    // On failure _calculatedValue stays null and _mathString keeps whatever it
                    // held before.
                    if (_calculatedValue != null)
                        updateMathString(value);
                    if (_calculatedValue != null)
                        return 1;
                    return -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// The "#=" prefix also turns off placeholder substitution in updatePlaceHolders.
        /// </summary>
        protected void updateMathString(string value)
        {
            // Example: "=x*2" stores "x*2", "#=x" stores "x", and a forced value without a prefix
            // is stored as is.
            _mathString = value;
            if (value.Length > 0 && value[0] == '=')
                _mathString = value.Substring(1);
            if (value.Length > 1 && value[0] == '#' && value[1] == '=')
            {
                _mathString = value.Substring(2);
                _mathDontInterpretString = true;
            }
        }

        public bool isMathDontInterpretString()
        {
            return _mathDontInterpretString;
        }

        public string getMathString()
        {
            return _mathString;
        }

        public MathElement getMathElement()
        {
            return _calculatedValue;
        }

        /// <summary>
        /// The parameter of the same name in the base layer of the field holding this one, or null.
        /// </summary>
        public FieldParamInfoBase getBase()
        {
            // A parent that is not a ParamsInfosMap, or a map whose base is not one, gives null.
            ParamsInfosMap map = _parent as ParamsInfosMap;
            ParamsInfosMap baseMap = map == null ? null : map.getBaseMap() as ParamsInfosMap;
            return baseMap == null ? null : baseMap.find(_name, false, false);
        }

        public static string asString(IFieldParamInfo el, IContext c)
        {
            if (el == null)
                return null;
            // An expression takes precedence over the subclass's scalar value.
            if (el.getMathElement() != null)
            {
                return el.getMathElement().getStringValue(c);
            }
            else
                return objectToString(el.objectValue(c));
        }

        public static double asDouble(IFieldParamInfo el, IContext c)
        {
            // NaN stands both for a missing parameter and for a value that cannot be converted.
            if (el == null)
                return double.NaN;
            if (el.getMathElement() != null)
            {
                return el.getMathElement().getDoubleValue(c);
            }
            else
                return objectToDouble(el.objectValue(c));
        }

        /// <summary>
        /// Unsupported types and null give NaN, and bool gives 1 or 0.
        /// </summary>
        static public double objectToDouble(object v)
        {
            if (v == null)
                return double.NaN;
            // Only double, int, bool and string are converted; boxed float, long or decimal values
            // fall through to NaN.
            if (v is double)
                return (double)v;
            else if (v is int)
                return (int)v;
            else if (v is bool)
                return ((bool)v) ? 1.0 : 0.0;
            else if (v is string)
                return StringUtilities.getDoubleValue((string)v);
            return double.NaN;
        }

        static public string objectToString(object v)
        {
            if (v == null)
                return null;
            // Booleans become "1" or "0", which matches objectToDouble, so a flag written as text
            // reads back as the same number.
            if (v is string)
                return (string)v;
            else if (v is double)
                return StringUtilities.getFloatString((double)v);
            else if (v is int)
                return ((int)v).ToString();
            else if (v is bool)
                return (((bool)v) ? 1 : 0).ToString();
            return v.ToString();
        }

        /// <summary>
        /// Doubles are rounded, so 2.5 gives 2 with banker's rounding. NaN or an unparsable string
        /// returns defaultValue.
        /// </summary>
        static public int objectToInt(object v, int defaultValue)
        {
            // Starts as NaN, so null and unsupported types reach the defaultValue return. Example:
            // null with default 5 gives 5, and the double 3.7 gives 4.
            double d = double.NaN;
            if (v is double)
                d = (double)v;
            else if (v is int)
                return (int)v;
            else if (v is bool)
            {
                if ((bool)v == false)
                    return 0;
                return 1;
            }
            else if (v is string)
                d = StringUtilities.getDoubleValue((string)v);
            if (!double.IsNaN(d))
                return (int)Math.Round(d);
            return defaultValue;
        }

        public static int asInt(IFieldParamInfo el, IContext c, int defaultValue)
        {
            if (el == null)
                return defaultValue;
            // Expressions follow the same rule as objectToInt: the double result is rounded and
            // NaN gives defaultValue.
            double d = double.NaN;
            if (el.getMathElement() != null)
            {
                d = el.getMathElement().getDoubleValue(c);
            }
            else
                return objectToInt(el.objectValue(c), defaultValue);

            return (!double.IsNaN(d)) ? ((int)Math.Round(d)) : defaultValue;

        }

        /// <summary>
        /// Any non-zero number is true; NaN and null are false.
        /// </summary>
        static public bool objectToBool(object v)
        {
            // Example: 0 and 0.0 give false, 2 and -1.5 give true, and null gives false through
            // NaN.
            if (v is bool)
                return (bool)v;
            double d = objectToDouble(v);
            if (!double.IsNaN(d))
            {
                return (d != 0.0);
            }
            return false;
        }

        public static bool asBool(IFieldParamInfo el, IContext c)
        {
            if (el == null)
                return false;

            // Expressions use their own bool evaluation instead of objectToBool.
            if (el.getMathElement() != null)
                return el.getMathElement().getBoolValue(c);
            else
            {
                return objectToBool(el.objectValue(c));
            }
        }

        public override string ToString()
        {
            // Example: a calculated parameter named X prints "X(c)"; with no name it prints an
            // empty string or "(c)".
            return ((_name != null) ? _name.ToString() : "")
                + ((_calculatedValue == null) ? "" : "(c)");
        }

        public bool isPostCreated()
        {
            return _isPostCreated;
        }

        public FieldParamInfoBase setPostCreated(bool value)
        {
            // Returns this so the call can be chained right after construction.
            _isPostCreated = value;
            return this;
        }

        #region IUpdatableNode Membres

        public object getValue(IContext param)
        {
            return objectValue(param);
        }
        public object getValue()
        {
            // Passes a null context, so subclass objectValue implementations must accept null.
            return objectValue(null);
        }

        public virtual ConfigType getType()
        {
            return ConfigType.stringType;
        }
        public bool isInDouble()
        {
            // An inherited type defers to the parent's setting.
            if (getType() == ConfigType.inheritType)
            {
                if (_parent != null)
                    return _parent.isInDouble();
            }
            // For inheritType with no parent, FBase.isInDouble decides on inheritType itself.
            return FBase.isInDouble(getType());
        }

        public IContext getMathContext()
        {
            // Always null; the evaluation context comes from the caller of the asX helpers.
            return null;
        }

        public bool isCalc()
        {
            return _calculatedValue != null;
        }

        public virtual bool isLangDependant()
        {
            return false;
        }

        public bool isAlwaysRecalc()
        {
            return false;
        }


        /// <summary>
        /// This and the two hooks below do nothing and return false, so a parameter value is never
        /// changed through the node interface.
        /// </summary>
        public bool setValue(object value)
        {
            return false;
        }

        public bool applyConstraints()
        {
            return false;
        }

        public bool updateValue()
        {
            return false;
        }

        public List<paramsHolder.INode> getDependantNodes()
        {
            return _dependantNodes;
        }

        #endregion

        #region INode Membres

        public string fullName()
        {
            return name();
        }

        public paramsHolder.IBaseNode getParentNode()
        {
            // Parameters are not linked into a node tree: parent and top are both null, and
            // fullName is just the name.
            return null;
        }

        public paramsHolder.IBaseNode getTopNode()
        {
            return null;
        }

        /// <summary>
        /// Fills format placeholders from context values; a null-element value becomes null. Plain
        /// literal text is returned unchanged.
        /// </summary>
        protected string updatePlaceHolders(string value, IContext c)
        {
            // value comes back unchanged when there is no context, no value, or the parameter was
            // written with "#=".
            if (value != null && c != null && !_mathDontInterpretString)
            {
                List<ITextExpression> texts = HaackFormatter.SplitFormat(value);
                // Example: plain "abc" splits into one literal segment and is returned as is; a
                // placeholder or several segments start substitution.
                if (texts != null && texts.Count > 0 && (texts.Count > 1 || !(texts[0] is LiteralFormat)))
                {
                    ISimpleDic format = HaackFormatter.getFormatDictionary(texts);

                    ISimpleDic dic = new SimpleDicImpl();
                    IEnumerator<String> iter = format.keys().GetEnumerator();
                    while (iter.MoveNext())
                    {
                        // Each placeholder key is looked up in the context, and its string value
                        // is taken with a null context.
                        string key = iter.Current;
                        ValueElement ve = c.getValue(key);
                        dic[key] = (ve == ValueElement.NullElement) ? null : ve.getStringValue(null);
                    }
                    value = HaackFormatter.HaackFormat(texts, dic, UnixTimeFormatter.instance);
                    return value;

                }
            }
            return value;
        }
        #endregion
    }
}
