/*
 * Represents a named variable whose value lives in an IContext, not in the element. Each read,
 * write, unset or presence test is forwarded to the context under the real name, which the
 * VariableInfo derives from the written name by stripping its prefix and block delimiters. The
 * real name is recomputed whenever the name changes, so the two stay in step. A null context makes
 * writes do nothing, makes hasValue return false and makes reads fall back to
 * ValueElement.NullElement.
 */
namespace com.zalrenex.parser
{
  public class ContextElement : MathElement, MathElementVariable, _MathElementWithPosition
  {
    protected string _name;
    protected string _realname;
    /// <summary>
    /// Typed as VariableInfo, but the constructor only accepts a ContextVariableInfo; setName
    /// reuses it to recompute _realname.
    /// </summary>
    protected VariableInfo _info;

    #region Constructor
    public ContextElement(string name, ContextVariableInfo info)
    {
      _name = name;
      // Must run after _name is assigned, because the real name is derived from it; a null name
      // gives a null real name.
      _realname = info.getRealVariableName(_name);
      _info = info;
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

    public MathInfo getMathInfo()
    {
      return _info;
    }    

    public void setValue(double value, IContext context)
    {
      if (context != null)
        context.setValue(_realname, value);
    }

    public void setValue(string value, IContext context)
    {
      if (context != null)
        context.setValue(_realname, value);
    }

    /// <summary>
    /// A number is preferred when the value has both forms, so a numeric string such as "3" reaches
    /// the context as 3.0; a value with neither form writes nothing.
    /// </summary>
    public void setValue(ValueElement value, IContext context)
    {
      if (value == null)
        return;
      if (value.hasDoubleValue(context)) { 
        if (context != null)
          context.setValue(_realname, value.getDoubleValue(context));
      }
      else if (value.hasStringValue(context)) { 
        if (context != null)
          context.setValue(_realname, value.getStringValue(context));
      }
    }

    public void unsetValue(IContext context)
    {
      if (context != null)
        context.unsetValue(_realname);
    }

    public bool hasValue(IContext context)
    {
      if (context != null)
        return context.hasValue(_realname);
      return false;
    }
    #endregion

    #region object
    public override string ToString()
    {
      return "var " + getName() + " : " + getMathInfo()?.ToString();
    }
    #endregion

    #region MathElement

    public ValueElement getValue(IContext context)
    {
      if (context != null)
        return context.getValue(_realname);
      return ValueElement.NullElement;
    }

    public double getDoubleValue(IContext context)
    {
      return this.getValue(context).getDoubleValue(context);
    }

    public bool hasDoubleValue(IContext context)
    {
      // Goes through the context on every call; with DictionaryContext a missing name yields
      // NullElement, whose double is NaN, so this returns false.
      return !double.IsNaN(this.getValue(context).getDoubleValue(context));
    }

    /// <summary>
    /// Always false because the value is looked up in the context at each read and can change
    /// between evaluations.
    /// </summary>
    public bool isConstant()
    {
      return false;
    }

    /// <summary>
    /// Non-zero numbers are true; for a non-numeric value a non-empty string is true, e.g. "abc"
    /// gives true while "" or null gives false. On that path the context is read a second time.
    /// </summary>
    public bool getBoolValue(IContext context)
    {
      double d = this.getValue(context).getDoubleValue(context);
      if (double.IsNaN(d))
        return !string.IsNullOrEmpty(this.getStringValue(context));
      return d != 0;
    }

    public string getStringValue(IContext context)
    {
      return this.getValue(context).getStringValue(context);
    }

    public bool hasStringValue(IContext context)
    {
      return this.getValue(context).getStringValue(context) != null;
    }
    #endregion

    #region Position
    protected int _startPosition = -1;
    protected int _endPosition = -1;

    public int getStartPosition()
    {
      return _startPosition;
    }

    public void setStartPosition(int position)
    {
      _startPosition = position;
    }

    public int getEndPosition()
    {
      return _endPosition;
    }

    public void setEndPosition(int position)
    {
      _endPosition = position;
    }

    public void setPosition(int start, int end)
    {
      _startPosition = start;
      _endPosition = end;
    }

    #endregion
  }
}
