/*
 * A variable that stores its own value in the inherited double and string pair instead of in a
 * context; the context arguments are passed along but the value stays in this element. _hasValue
 * records whether the last write left a number or a string. The real name is derived through the
 * VariableInfo as in ContextElement.
 */
namespace com.zalrenex.parser
{
  public class VariableElement : ValueElement, MathElementVariable, MathElement
  {
    protected string _name;
    protected string _realname;
    protected VariableInfo _info;
    protected bool _hasValue;

    #region Constructor
    public VariableElement(string name, VariableInfo info)
    {
      _name = name;
      _realname = info.getRealVariableName(_name);
      _info = info;
      _hasValue = false;
    }
    #endregion

    #region MathElementVariable

    public void setName(string name)
    {
      _name = name;
      _realname = this._info.getRealVariableName(_name);
    }

    public string getName()
    {
      return _name;
    }

    public string getRealName()
    {
      return _realname;
    }

    public override MathInfo getMathInfo()
    {
      return _info;
    }

    public void setValue(double value, IContext context)
    {
      internalSetValue(value);
      // Writing NaN leaves _hasValue false.
      _hasValue = hasDoubleValue(context);
    }

    public void setValue(string value, IContext context)
    {
      internalSetValue(value);
      _hasValue = hasStringValue(context);
    }

    public void setValue(ValueElement value, IContext context)
    {
      // Numbers win over strings. A value with neither form leaves the old content in place, and
      // _hasValue then reflects that old content; value must not be null.
      if (value.hasDoubleValue(context))
        internalSetValue(value.getDoubleValue(context));
      else if (value.hasStringValue(context))
        internalSetValue(value.getStringValue(context));
      _hasValue = hasDoubleValue(context) || hasStringValue(context);
    }

    public void unsetValue(IContext context)
    {
      // The cast selects the string overload; a null string sets NaN and null, so _hasValue
      // becomes false.
      setValue((string)null, context);
    }

    public bool hasValue(IContext context)
    {
      return _hasValue;
    }
    #endregion

    #region object
    public override string ToString()
    {
      return "var " + getName() + " : " + getMathInfo()?.ToString();
    }
    #endregion

  }
}
