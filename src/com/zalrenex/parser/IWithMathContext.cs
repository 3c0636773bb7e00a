namespace com.zalrenex.parser
{
  /// <summary>
  /// Gives the context in which an object's expressions are evaluated.
  /// </summary>
  public interface IWithMathContext
  {
    IContext getMathContext();
  }
}
