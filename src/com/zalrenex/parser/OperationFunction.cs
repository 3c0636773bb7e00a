namespace com.zalrenex.parser
{
  /// <summary>
  /// Computes an operator's value from its operands in a context.
  /// </summary>
  public delegate ValueElement OperationFunction(MathElement[] op, IContext context);
}
