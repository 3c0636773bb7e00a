namespace com.zalrenex
{
	public static class ByteUtilities
	{
		private static uint[] _crc32Table;

		/// <summary>
		/// CRC-16 CCITT (polynomial 0x1021, most significant bit first) of count bytes from offset,
		/// continued from crc: seed 0 gives the XMODEM/YMODEM check, 0xFFFF the sensor's file check.
		/// </summary>
		public static ushort CRC16C_Calc(ushort crc, byte[] buffer, int offset, int count)
		{
			int c = crc;
			for (int i = offset; i < offset + count; i++)
			{
				c ^= buffer[i] << 8;
				for (int b = 0; b < 8; b++)
				{
					c = (c & 0x8000) != 0 ? (c << 1) ^ 0x1021 : c << 1;
				}
				c &= 0xFFFF;
			}
			return (ushort)c;
		}

		/// <summary>
		/// CRC-16 (polynomial 0xA001 reflected, as Modbus) of count bytes from offset, continued from
		/// crc; the configuration hash starts from 0xFFFF.
		/// </summary>
		public static ushort CRC16_Calc(ushort crc, byte[] buffer, int offset, int count)
		{
			int c = crc;
			for (int i = offset; i < offset + count; i++)
			{
				c ^= buffer[i];
				for (int b = 0; b < 8; b++)
				{
					c = (c & 1) != 0 ? (c >> 1) ^ 0xA001 : c >> 1;
				}
			}
			return (ushort)c;
		}

		public static string CRC16ToString(ushort crc)
		{
			return crc.ToString("X4");
		}

		/// <summary>
		/// Standard CRC-32 (as zip) of the whole array.
		/// </summary>
		public static uint CRC32_Calc(byte[] buffer)
		{
			if (_crc32Table == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
					{
						c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
					}
					table[n] = c;
				}
				_crc32Table = table;
			}
			uint crc = 0xFFFFFFFF;
			for (int i = 0; i < buffer.Length; i++)
			{
				crc = _crc32Table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFF;
		}

		/// <summary>
		/// True when the contents differ: one null and not the other, another length, or a byte.
		/// </summary>
		public static bool BytesAreDifferent(byte[] a, byte[] b)
		{
			if (BytesAreDifferentBasic(a, b))
			{
				return true;
			}
			if (a == null)
			{
				return false;
			}
			if (a.Length != b.Length)
			{
				return true;
			}
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The quick test only: true when one is null and the other is not.
		/// </summary>
		public static bool BytesAreDifferentBasic(byte[] a, byte[] b)
		{
			return (a == null) != (b == null);
		}
	}
}
