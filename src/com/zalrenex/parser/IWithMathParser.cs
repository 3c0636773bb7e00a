namespace com.zalrenex.parser
{
  /// <summary>
  /// Gives the math parser that goes with an object (usually a context); null if none.
  /// </summary>
  public interface IWithMathParser
  {
    MathParser getMathParser();
  }
}
