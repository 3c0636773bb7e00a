namespace com.zalrenex.parser
{
  /// <summary>
  /// A named variable of an expression. The real name is the name without its prefix and block
  /// delimiters (e.g. "${a}" gives "a").
  /// </summary>
  public interface MathElementVariable : MathElement
  {
    void setName(string name);
    string getName();
    string getRealName();
    void setValue(double value, IContext context);
    void setValue(string value, IContext context);
    void setValue(ValueElement value, IContext context);
    void unsetValue(IContext context);
    bool hasValue(IContext context);
  }
}
