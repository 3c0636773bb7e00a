namespace com.zalrenex.parser
{
  /// <summary>
  /// Values seen by an expression while it is evaluated, by name, and the handler of context
  /// operators (ContextOperatorInfo).
  /// </summary>
  public interface IContext
  {
    ValueElement getValue(string name);
    bool hasValue(string name);
    void setValue(string name, double value);
    void setValue(string name, string value);
    void setValue(string name, ValueElement value);
    void unsetValue(string name);
    ValueElement DoContextOperation(ContextOperatorInfo operatorInfo, MathElement[] ops, IContext context);
  }
}
