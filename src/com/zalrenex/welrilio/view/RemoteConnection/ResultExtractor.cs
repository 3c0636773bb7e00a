/*
 * Generic delegate that takes no arguments and returns a T result.
 */
namespace com.zalrenex.welrilio.view.RemoteConnection
{
    public delegate T ResultExtractor<T>();
}
