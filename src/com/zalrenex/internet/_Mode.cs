/*
 * Six modes, numbered 0 to 5 in declaration order, with Unknown last.
 */
namespace com.zalrenex.internet
{
    public enum _Mode
  {
    SymmetricActive,
    SymmetricPassive,
    Client,
    Server,
    Broadcast,
    Unknown

  }
}
