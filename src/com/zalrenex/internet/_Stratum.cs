/*
 * Four stratum categories, numbered 0 to 3 in declaration order, with Reserved last.
 */
namespace com.zalrenex.internet
{
    public enum _Stratum
  {
    Unspecified,
    PrimaryReference,
    SecondaryReference,
    Reserved

  }
}
