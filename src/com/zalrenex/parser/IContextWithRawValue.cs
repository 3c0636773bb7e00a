namespace com.zalrenex.parser
{
  /// <summary>
  /// A context that can give a value as stored (number, string, array, date...), before it is
  /// turned into a ValueElement.
  /// </summary>
  public interface IContextWithRawValue
  {
    object getRawValue(string name);
  }
}
