namespace com.zalrenex.parser
{
  /// <summary>
  /// A node of a parsed expression: a value, a variable or an operator. Every read takes the
  /// context the expression is evaluated in.
  /// </summary>
  public interface MathElement
  {
    ValueElement getValue(IContext context);
    double getDoubleValue(IContext context);
    bool hasDoubleValue(IContext context);
    bool getBoolValue(IContext context);
    string getStringValue(IContext context);
    bool hasStringValue(IContext context);
    MathInfo getMathInfo();
    bool isConstant();
  }
}
