/*
 * A node applying an OperatorInfo to an operand array. getValue re-runs the operation when the
 * operand count fits the info's limits and caches the result. When the count does not fit, the
 * previous result, or null if none was computed, is returned. The typed getters all go through
 * getValue and turn a null result into NaN, null or false. Constancy comes from the info's flag
 * when set, otherwise from every operand being constant.
 */
namespace com.zalrenex.parser
{
  public class Operator : MathElement, _MathElementWithPosition
  {
    protected OperatorInfo _infos;
    protected MathElement[] _operands;
    /// <summary>
    /// Last computed result; kept as is when a later call fails the operand check.
    /// </summary>
    protected ValueElement _result;

    #region Constructor
    public Operator(OperatorInfo info)
    {
      _infos = info;
    }

    public Operator(OperatorInfo info, params MathElement[] operands) : this(info)
    {
      _operands = operands;
    }
    #endregion

    #region Operands management
    public void setOperands(MathElement[] operands)
    {
      _operands = operands;
    }

    public MathElement[] getOperands()
    {
      return _operands;
    }

    #endregion

    #region MathElementInterface

    public ValueElement getValue(IContext context)
    {
      if(TestOperands()) 
        _result = _infos.DoOperation(context, _operands);
      return _result;
    }

    public bool TestOperands()
    {
      if (_operands == null)
        return false;
      // A max of -1 means unlimited. Example: min 1, max 2 accepts 1 or 2 operands and rejects 0
      // or 3.
      if (_infos.getMinOperandsCount() > _operands.Length
        || (_infos.getMaxOperandsCount() < _operands.Length && _infos.getMaxOperandsCount() != -1))
        return false;
      return true;
    }

    public bool isConstant()
    {
      if (_infos != null && _infos.isConstant().HasValue)
        return _infos.isConstant().Value;
      // With no operands the operator counts as constant.
      if (_operands == null)
        return true;
      foreach (MathElement op in _operands)
      {
        if (!op.isConstant())
          return false;
      }
      return true;
    }

    public double getDoubleValue(IContext context)
    {
      // Each typed getter calls getValue, so the operation runs again on every call.
      ValueElement el = this.getValue(context);
      if (el != null) 
        return el.getDoubleValue(context);
      else 
        return double.NaN;
    }

    public bool hasDoubleValue(IContext context)
    {
      ValueElement el = this.getValue(context);
      if (el == null) return false;
      return el.hasDoubleValue(context);
    }

    public bool getBoolValue(IContext context)
    {
      ValueElement el = this.getValue(context);
      if (el == null) return false;
      return el.getBoolValue(context);
    }

    public string getStringValue(IContext context)
    {
      ValueElement el = this.getValue(context);
      if (el != null) 
        return el.getStringValue(context);
      else 
        return null;
    }

    public bool hasStringValue(IContext context)
    {
      ValueElement el = this.getValue(context);
      if (el == null) return false;
      return el.hasStringValue(context);
    }

    public MathInfo getMathInfo()
    {
      return _infos;
    }
    #endregion

    #region object
    public override string ToString()
    {
      return "op " + _infos.ToString();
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
