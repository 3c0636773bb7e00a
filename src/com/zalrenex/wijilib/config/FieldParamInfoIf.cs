/*
 * Combines a boolean condition with a true branch and a false branch into one conditional
 * parameter. When either branch is computed, the constructor builds an expression text in which
 * scalar branches become literals, then parses it. When both branches are scalars, the condition's
 * own expression is kept. objectValue evaluates the condition for each context and returns the
 * chosen branch's value.
 */
using com.zalrenex.parser;
using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.config
{
    public class FieldParamInfoIf : FieldParamInfoBase, ICompositeFieldParamInfo
    {
        private IFieldParamInfo _ifTrue;
        private IFieldParamInfo _ifFalse;
        private FieldParamInfoBool _ifElement;

        public FieldParamInfoIf(FBase name, IBaseFieldInfo bci, FieldParamInfoBool ifElement, IFieldParamInfo ifTrue, IFieldParamInfo ifFalse)
        {
            _name = name;
            _parent = bci;
            // By default the condition's expression stands for the whole parameter.
            _calculatedValue = ifElement.getMathElement();
            _mathString = ifElement.getMathString();
            _mathDontInterpretString = ifElement.isMathDontInterpretString();
            _ifElement = ifElement;
            _ifFalse = ifFalse;
            _ifTrue = ifTrue;
            if (!_ifTrue.isCalc() && !_ifFalse.isCalc()) // scalar value can be evaluated
            {
                if (PHU.asBool(_ifTrue.getScalarValue(),true) && !PHU.asBool(_ifFalse.getScalarValue(),false))
                {
                    _mathString = ifElement.getMathString();
                    _calculatedValue = ifElement.getMathElement();
                }
            }
            else
            {
                // Branches with an expression are wrapped in parentheses. A scalar bool becomes
                // "1" or "0", and any other scalar becomes a quoted string, so a scalar "x" turns
                // into 'x'.
                string cond = ifElement.getMathString();
                string etrue = ifTrue.getMathString();
                if (string.IsNullOrEmpty(etrue))
                    etrue = (ifTrue.getScalarValue() is bool) ? (PHU.asBool(ifTrue.getScalarValue(), true) ? "1" : "0"):
                        "'" + PHU.asString(ifTrue.getScalarValue()) + "'";
                else
                    etrue = "(" + etrue + ")";
                string efalse = ifFalse.getMathString();
                if (string.IsNullOrEmpty(efalse))
                    efalse = ifFalse.getScalarValue() is bool ? (PHU.asBool(ifFalse.getScalarValue(), true) ? "1" : "0"):
                        "'" + PHU.asString(ifFalse.getScalarValue()) + "'";
                else
                    efalse = "(" + efalse + ")";
                // With no condition expression, the branch is chosen once, here, from the
                // condition's scalar value read as false when missing.
                if (string.IsNullOrEmpty(cond))
                {
                    string s = etrue;
                    if (!PHU.asBool(ifElement.getScalarValue(), false))
                    {
                        s = efalse;
                    }
                    _mathString = s;
                    _calculatedValue = getCalcValue(_mathString, _parent.getMathParser(), true);
                }
                else
                {
                    // For example, condition "a>1", true branch "b" and false scalar "x" give
                    // "if(a>1,(b),'x' )".
                    _mathString = "if(" + cond + "," + etrue + "," + efalse + " )";
                    _calculatedValue = getCalcValue(_mathString, _parent.getMathParser(), true);
                }
            }
            _isPostCreated = true;
        }

        public override bool isLangDependant()
        {
            return _ifTrue.isLangDependant() || _ifFalse.isLangDependant();
        }

        public override object objectValue(IContext c)
        {
            // Evaluates the condition for the given context on each call and returns only the
            // chosen branch's value.
            if (!_ifElement.value(c))
                return _ifFalse.objectValue(c);
            return _ifTrue.objectValue(c);
        }

        public override object getScalarValue()
        {
            // Has no single scalar value because the result depends on the condition.
            return null;
        }

        public override string ToString()
        {
            return "(IF)" + base.ToString();
        }
    }
}
