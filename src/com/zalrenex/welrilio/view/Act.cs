/*
 * Delegate type for a void callback taking five typed arguments.
 */
namespace com.zalrenex.welrilio.view
{
    public delegate void Act<T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);
}
