/*
 * A value-less element for structural tokens such as block delimiters and separators. Every read
 * reports no value (null, NaN or false) and it is always constant, so evaluating it never touches
 * the context. It keeps its token info and a source position that stays -1 until set.
 */
namespace com.zalrenex.parser
{
  public class NoValueElement : MathElement, _MathElementWithPosition
  {

    /// <summary>
    /// May be null, as with ArrayValueElement's shared placeholder.
    /// </summary>
    protected MathInfo _info;

    public NoValueElement(MathInfo info)
    {
      _info = info;
    }

    #region MathElement

    /// <summary>
    /// Returns null, not ValueElement.NullElement, so callers reading through getValue must check
    /// for null.
    /// </summary>
    public ValueElement getValue(IContext context)
    {
      return null;
    }

    public double getDoubleValue(IContext context)
    {
      return double.NaN;
    }

    public bool hasDoubleValue(IContext context)
    {
      return false;
    }

    public bool getBoolValue(IContext context)
    {
      return false;
    }

    public string getStringValue(IContext context)
    {
      return null;
    }

    public bool hasStringValue(IContext context)
    {
      return false;
    }

    public MathInfo getMathInfo()
    {
      return _info;
    }

    public bool isConstant()
    {
      return true;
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
