namespace com.zalrenex
{
	/// <summary>
	/// Read-only indexed view over any list, for the search helpers of ArrayUtilities.
	/// </summary>
	public abstract class ReadArrayProxy<T>
	{
		public abstract T this[int index] { get; }

		public abstract int Count { get; }
	}
}
