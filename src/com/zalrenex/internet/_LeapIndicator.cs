/*
 * Four leap indicator states, numbered 0 to 3 in declaration order.
 */
namespace com.zalrenex.internet
{
    public enum _LeapIndicator
  {
    NoWarning,
    LastMinute61,
    LastMinute59,
    Alarm

  }
}
