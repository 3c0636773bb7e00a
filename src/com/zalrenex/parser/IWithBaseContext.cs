namespace com.zalrenex.parser
{
  /// <summary>
  /// A context layered over another one: gives the context below.
  /// </summary>
  public interface IWithBaseContext
  {
    IContext getBaseContext();
  }
}
