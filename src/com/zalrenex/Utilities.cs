using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace com.zalrenex
{
	/// <summary>
	/// Reading and writing of device data: numbers in text answers, little-endian values and sensor
	/// ids in binary frames and files, command answers, sorting of measures.
	/// </summary>
	public static class Utilities
	{
		public static readonly string[] ENDLINESTRINGS = new string[] { "\r\n", "\n", "\r" };

		public enum FILE_TYPE
		{
			FILE_TEXT,
			FILE_BINARY
		}

		/// <summary>
		/// Looks at the first count bytes of the file: a zero byte or a control character other than
		/// tab, line feed, form feed or carriage return makes it binary.
		/// </summary>
		public static FILE_TYPE getFileType(string path, int count)
		{
			byte[] head = new byte[count];
			int read;
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				read = fs.Read(head, 0, count);
			}
			for (int i = 0; i < read; i++)
			{
				byte b = head[i];
				if (b < 0x20 && b != '\t' && b != '\n' && b != '\f' && b != '\r')
				{
					return FILE_TYPE.FILE_BINARY;
				}
			}
			return FILE_TYPE.FILE_TEXT;
		}

		#region numbers in text
		public static int? getIntValue(string s)
		{
			return StringUtilities.getIntValue(s);
		}

		public static int? getIntValue(string s, int offset, int length)
		{
			return StringUtilities.getIntValue(s, offset, length);
		}

		public static long? getLongValue(string s)
		{
			return StringUtilities.getLongValue(s);
		}

		public static decimal? getDecimalValue(string s)
		{
			return StringUtilities.getDecimalValue(s);
		}

		public static decimal? getDecimalValue(string s, int offset, int length)
		{
			int endIndex;
			return StringUtilities.getDecimalValue(s, offset, length, out endIndex);
		}

		public static decimal? getDecimalValue(string s, int offset, int length, out int endIndex)
		{
			return StringUtilities.getDecimalValue(s, offset, length, out endIndex);
		}
		#endregion

		#region binary values (little-endian)
		public static short getInt16(byte[] bytes, int offset)
		{
			return (short)(bytes[offset] | (bytes[offset + 1] << 8));
		}

		public static int getInt32(byte[] bytes, int offset)
		{
			return bytes[offset] | (bytes[offset + 1] << 8) | (bytes[offset + 2] << 16) | (bytes[offset + 3] << 24);
		}

		public static float getFloat(byte[] bytes, int offset)
		{
			return BitConverter.ToSingle(BitConverter.GetBytes(getInt32(bytes, offset)), 0);
		}

		public static void writeInt16(byte[] bytes, int offset, short value)
		{
			bytes[offset] = (byte)value;
			bytes[offset + 1] = (byte)(value >> 8);
		}

		public static void writeInt32(byte[] bytes, int offset, int value)
		{
			bytes[offset] = (byte)value;
			bytes[offset + 1] = (byte)(value >> 8);
			bytes[offset + 2] = (byte)(value >> 16);
			bytes[offset + 3] = (byte)(value >> 24);
		}

		public static void writeFloat(byte[] bytes, int offset, float value)
		{
			writeInt32(bytes, offset, BitConverter.ToInt32(BitConverter.GetBytes(value), 0));
		}

		/// <summary>
		/// A date written as 4-byte seconds since 1970.
		/// </summary>
		public static DateTime getDateTimestamp(byte[] bytes, int offset)
		{
			return ETCU.getTimeFromEpoch((uint)getInt32(bytes, offset));
		}

		/// <summary>
		/// A date written field by field: year on 2 bytes, then month, day, hour, minute, second on
		/// one byte each. A zero month (date never set) gives DateTime.MinValue.
		/// </summary>
		public static DateTime getDate(byte[] bytes, int offset)
		{
			int year = getInt16(bytes, offset) & 0xFFFF;
			if (bytes[offset + 2] == 0)
			{
				return DateTime.MinValue;
			}
			return new DateTime(year, bytes[offset + 2], bytes[offset + 3], bytes[offset + 4], bytes[offset + 5], bytes[offset + 6]);
		}

		/// <summary>
		/// Bits start .. start + count - 1 of b, bit 0 being the least significant.
		/// </summary>
		public static int getByteBits(byte b, int start, int count)
		{
			return (b >> start) & ((1 << count) - 1);
		}

		/// <summary>
		/// Bits from start up to the most significant one.
		/// </summary>
		public static int getByteBits(byte b, int start)
		{
			return getByteBits(b, start, 8 - start);
		}

		public static byte getByteBits2(byte b, int start, int count)
		{
			return (byte)getByteBits(b, start, count);
		}

		/// <summary>
		/// Writes the count low bits of value into bits start .. start + count - 1 of bytes[index],
		/// keeping the other bits.
		/// </summary>
		public static void setByteBits(byte[] bytes, int index, int start, int count, int value)
		{
			int mask = ((1 << count) - 1) << start;
			bytes[index] = (byte)((bytes[index] & ~mask) | ((value << start) & mask));
		}
		#endregion

		#region sensor ids
		// A sensor id "IJM0113-00000056" is 8 bytes on the wire and in files: the five type
		// characters after "IJ" in ASCII, then the number on 3 bytes, little-endian. As a ulong the
		// type characters fill the bytes 7 down to 3 and the number the bytes 2 to 0 (the order
		// ComLink reads from the frame header).

		public static string getIdCapteur(byte[] bytes, int offset)
		{
			int number = bytes[offset + 5] | (bytes[offset + 6] << 8) | (bytes[offset + 7] << 16);
			return "IJ" + Encoding.ASCII.GetString(bytes, offset, 5) + "-" + number.ToString("00000000");
		}

		/// <summary>
		/// The name of an id; null for 0 (no sensor).
		/// </summary>
		public static string getIdCapteur(ulong id)
		{
			if (id == 0)
			{
				return null;
			}
			byte[] bytes = new byte[8];
			for (int i = 0; i < 5; i++)
			{
				bytes[i] = (byte)(id >> ((7 - i) * 8));
			}
			bytes[5] = (byte)id;
			bytes[6] = (byte)(id >> 8);
			bytes[7] = (byte)(id >> 16);
			return getIdCapteur(bytes, 0);
		}

		/// <summary>
		/// The id of a sensor name, normalised first (e.g. "M0113-56" is "IJM0113-00000056"); 0 when
		/// the name is not a sensor name.
		/// </summary>
		public static ulong getIdCapteurAsLong(string name)
		{
			string n = StringUtilities.normalizeSensorName(name);
			if (n == null || n.Length < 16 || n[7] != '-')
			{
				return 0;
			}
			int? number = StringUtilities.getIntValue(n, 8, 8);
			if (!number.HasValue)
			{
				return 0;
			}
			ulong id = (ulong)(number.Value & 0xFFFFFF);
			for (int i = 0; i < 5; i++)
			{
				id |= (ulong)(byte)n[2 + i] << ((7 - i) * 8);
			}
			return id;
		}
		#endregion

		/// <summary>
		/// Splits a device answer into "key: value" pairs, in order, both trimmed. The echo of the
		/// command and lines without ':' (prompt, messages) are left out.
		/// </summary>
		public static List<KeyValuePair<string, string>> treatCommandResult(string command, string result)
		{
			List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
			if (result == null)
			{
				return list;
			}
			string echo = command == null ? null : command.Trim();
			foreach (string line in result.Split(ENDLINESTRINGS, StringSplitOptions.RemoveEmptyEntries))
			{
				string t = line.Trim();
				if (t.Length == 0 || string.Equals(t, echo, StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				int i = t.IndexOf(':');
				if (i <= 0)
				{
					continue;
				}
				list.Add(new KeyValuePair<string, string>(t.Substring(0, i).Trim(), t.Substring(i + 1).Trim()));
			}
			return list;
		}

		#region sorting
		/// <summary>
		/// Stable insertion sort in place (fast on measures that are almost in order).
		/// </summary>
		public static void InsertionStableSort<T>(IList<T> list, Comparison<T> comparison)
		{
			for (int i = 1; i < list.Count; i++)
			{
				T item = list[i];
				int j = i - 1;
				while (j >= 0 && comparison(list[j], item) > 0)
				{
					list[j + 1] = list[j];
					j--;
				}
				list[j + 1] = item;
			}
		}

		/// <summary>
		/// Stable bottom-up merge sort in place.
		/// </summary>
		public static void IterativeMergeSort<T>(IList<T> list, IComparer<T> comparer)
		{
			int n = list.Count;
			T[] src = new T[n];
			list.CopyTo(src, 0);
			T[] dst = new T[n];
			for (int width = 1; width < n; width *= 2)
			{
				for (int lo = 0; lo < n; lo += 2 * width)
				{
					int mid = Math.Min(lo + width, n);
					int hi = Math.Min(lo + 2 * width, n);
					int a = lo, b = mid, k = lo;
					while (a < mid && b < hi)
					{
						dst[k++] = comparer.Compare(src[b], src[a]) < 0 ? src[b++] : src[a++];
					}
					while (a < mid)
					{
						dst[k++] = src[a++];
					}
					while (b < hi)
					{
						dst[k++] = src[b++];
					}
				}
				T[] tmp = src;
				src = dst;
				dst = tmp;
			}
			for (int i = 0; i < n; i++)
			{
				list[i] = src[i];
			}
		}
		#endregion
	}
}
