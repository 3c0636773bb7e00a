/*
 * Connection state: unknown, being tested, active, or failed.
 */
namespace com.zalrenex.welrilio.view
{
    public enum ConnectionStatus
    {
        Unknown,
        Testing,
        Active,
        Failed
    }
}
