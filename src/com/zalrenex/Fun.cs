namespace com.zalrenex
{
	// Delegates with a result; the result type comes last.
	public delegate R Fun<R>();
	public delegate R Fun<T1, R>(T1 arg1);
	public delegate R Fun<T1, T2, R>(T1 arg1, T2 arg2);
	public delegate R Fun<T1, T2, T3, R>(T1 arg1, T2 arg2, T3 arg3);
	public delegate R Fun<T1, T2, T3, T4, R>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
}
