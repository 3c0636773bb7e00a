using System.Collections.Generic;

namespace com.zalrenex
{
	public static class ArrayUtilities
	{
		/// <summary>
		/// Same length and equal elements in the same order. Two nulls are equal; null and an array
		/// are not.
		/// </summary>
		public static bool ArrayEquals<T>(T[] a, T[] b)
		{
			if (a == null || b == null)
			{
				return a == null && b == null;
			}
			if (a.Length != b.Length)
			{
				return false;
			}
			EqualityComparer<T> eq = EqualityComparer<T>.Default;
			for (int i = 0; i < a.Length; i++)
			{
				if (!eq.Equals(a[i], b[i]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Binary search in a list sorted by comparer. With greater, the index of the first element
		/// not below value; otherwise the index of the last element not above value. -1 when there
		/// is none.
		/// </summary>
		public static int BinarySearchGL<T>(ReadArrayProxy<T> list, T value, bool greater, IComparer<T> comparer)
		{
			int lo = 0;
			int hi = list.Count - 1;
			int found = -1;
			while (lo <= hi)
			{
				int mid = lo + (hi - lo) / 2;
				int c = comparer.Compare(list[mid], value);
				if (greater)
				{
					if (c >= 0)
					{
						found = mid;
						hi = mid - 1;
					}
					else
					{
						lo = mid + 1;
					}
				}
				else
				{
					if (c <= 0)
					{
						found = mid;
						lo = mid + 1;
					}
					else
					{
						hi = mid - 1;
					}
				}
			}
			return found;
		}
	}
}
