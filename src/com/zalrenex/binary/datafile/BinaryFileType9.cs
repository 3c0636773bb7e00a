/*
 * Stores a table of 32-bit floats behind a 7-byte header made of a version byte and three unsigned
 * 16-bit sizes: row count, column count (0 means one value per row) and a third size that is
 * stored but not read here. The constructor parses the header straight away. getRecords later
 * decodes the rows into measurements without dates and releases the buffer, and readAsString
 * renders the same grid as text. staticWriteString builds this format from tab-separated text.
 * staticWriteCrypt keeps a process-wide cache of named tables unpacked from an encrypted,
 * gzip-compressed file in the application data folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using com.zalrenex.units;
using com.zalrenex.wijilib.config;

namespace com.zalrenex.binary.datafile;

public class BinaryFileType9 : IBinaryFile
{
	public static readonly int version = 9;

	protected byte[] _bytes;

	protected int _beginOffset;

	protected int _dataOffset;

	protected IMeasurement[] _measurements;

	protected BinaryFileDataProvider _provider;

	private string _deviceId;

	public static readonly int HeaderSize = 7;

	protected int _dim1;

	/// <summary>
	/// Column count; 0 means a single value per row, and the data types then hold one probe-0
	/// entry.
	/// </summary>
	protected int _dim2;

	protected int _dim3;

	/// <summary>
	/// Built by readHeader, with one entry per column and the column index as its probe.
	/// </summary>
	private IDataTypeProbe[] dts;

	/// <summary>
	/// Named tables built once by staticWriteCrypt and shared by all instances; null until the
	/// first call.
	/// </summary>
	protected static Dictionary<string, byte[]> cryptedFiles = null;

	#region IBinaryFile

	public string getDeviceId()
	{
		return _deviceId;
	}

	public void setDeviceId(string deviceId)
	{
		_deviceId = deviceId;
	}

	public BinaryFileType9(byte[] bytes, int offset, string sensor, int[] possibleCycles)
	{
		_deviceId = sensor;
		setBytes(bytes, offset);
		_provider = new BinaryFileDataProvider(this);
	}

	protected bool setBytes(byte[] bytes, int offset)
	{
		_bytes = bytes;
		_beginOffset = offset;
		_dataOffset = readHeader(_bytes, offset);
		return _dataOffset > 0;
	}

	public IMeasurement[] getRecords()
	{
		// Decodes once and caches the result; the buffer is released afterwards, so getSize
		// returns 0 from then on.
		if (_measurements == null)
		{
			if (_bytes != null)
			{
				_measurements = readReleves(_bytes, _dataOffset);
			}
			_bytes = null;
		}
		return _measurements;
	}

	public IDataProvider getProvider()
	{
		return _provider;
	}

	public long getSize()
	{
		if (_bytes == null)
		{
			return 0L;
		}
		int endOffset = _bytes.Length;
		if (endOffset == 0)
		{
			return 0L;
		}
		// A zero data offset means the header was rejected earlier, so it is parsed again before
		// giving up.
		if (_dataOffset == 0)
		{
			_dataOffset = readHeader(_bytes, _beginOffset);
		}
		if (_dataOffset == 0)
		{
			return 0L;
		}
		// Header end plus four bytes per cell minus the start; with the header at 0, 3 rows and 2
		// columns give 7 + 24 = 31 bytes.
		return _dataOffset + _dim1 * 4 * ((_dim2 <= 0) ? 1 : _dim2) - _beginOffset;
	}

	public int getVersion()
	{
		return version;
	}

	public int getHeaderSize()
	{
		return HeaderSize;
	}

	public int getReleveVersion()
	{
		return -1;
	}

	public int getReleveSize()
	{
		return 4;
	}

	public uint getReleveMax()
	{
		return 1000u;
	}

	public uint getReleveCount()
	{
		return (uint)_dim1;
	}

	public DateTime getCreationDate()
	{
		return DateTime.MinValue;
	}

	public int readHeader(byte[] bytes, int offset)
	{
		if (bytes == null || offset + getHeaderSize() >= bytes.Length)
		{
			return 0;
		}
		if (bytes[offset] != getVersion())
		{
			return 0;
		}
		try
		{
			offset++;
			int dim1 = (Utilities.getInt16(bytes, offset) & 0xFFFF);
			offset += 2;
			int dim2 = (Utilities.getInt16(bytes, offset) & 0xFFFF);
			offset += 2;
			int dim3 = (Utilities.getInt16(bytes, offset) & 0xFFFF);
			offset += 2;
			// Checks that every cell fits in the buffer before accepting the sizes; the long cast
			// keeps 65535 × 65535 × 4 from overflowing int.
			if (offset + (long)dim1 * ((dim2 <= 0) ? 1 : dim2) * 4 > bytes.Length)
			{
				_dim1 = 0;
				_dim2 = 0;
				_dim3 = 0;
				return 0;
			}
			_dim1 = dim1;
			_dim2 = dim2;
			_dim3 = dim3;
			DataTypeInfo dataTypeInfo = DataTypeManager.getDT(4);
			// Columns take the base id of data type 4 when one is found, otherwise 4 itself.
			int baseId = ((dataTypeInfo == null) ? 4 : dataTypeInfo.getBaseId());
			if (_dim2 == 0)
			{
				dts = DataTypeProbe.fromIdsProbes(new int[1]
				{
					baseId
				}, new int[1]);
			}
			else
			{
				dts = new IDataTypeProbe[_dim2];
				for (int idx = 0; idx < _dim2; idx++)
				{
					dts[idx] = DataTypeProbe.get(baseId, idx);
				}
			}
			return offset;
		}
		catch
		{
		}
		return 0;
	}

	public string readAsString(byte[] bytes, int offset)
	{
		int start = readHeader(bytes, offset);
		if (start == 0)
		{
			return null;
		}
		offset = start;
		StringBuilder result = new StringBuilder();
		// Each row ends with a line break; in multi-column tables a fixed separator goes between
		// cells.
		if (_dim2 == 0)
		{
			for (int i = 0; i < _dim1; i++)
			{
				float v = Utilities.getFloat(bytes, offset);
				offset += 4;
				StringUtilities.printFloatString(result, v);
				result.AppendLine();
			}
		}
		else
		{
			for (int j = 0; j < _dim1; j++)
			{
				for (int k = 0; k < _dim2; k++)
				{
					float v2 = Utilities.getFloat(bytes, offset);
					offset += 4;
					if (k > 0)
					{
						result.Append(h.ap(21410));
					}
					StringUtilities.printFloatString(result, v2);
				}
				result.AppendLine();
			}
		}
		return result.ToString();
	}

	public byte[] writeString(string s)
	{
		return staticWriteString(s, null);
	}

	public static byte[] staticWriteString(string s, StringBuilder sb0)
	{
		if (s == null)
		{
			return null;
		}
		if (s.Length == 0)
		{
			return new byte[0];
		}
		// Splitting on both CR and LF with empty entries removed treats CRLF as one break and
		// drops blank lines.
		string[] allLines = s.Split(new char[2]
		{
			'\r',
			'\n'
		}, StringSplitOptions.RemoveEmptyEntries);
		byte[] result = null;
		int dim1 = 0;
		int off = 0;
		for (int i = 0; i < allLines.Length; i++)
		{
			string[] currLine = allLines[i].Split('\t');
			// The first row fixes the column count; later rows with fewer cells are padded with 0,
			// and extra cells are ignored.
			if (result == null)
			{
				dim1 = currLine.Length;
				if (string.IsNullOrEmpty(currLine[0]))
				{
					return new byte[0];
				}
				// Row count goes at byte 1 and column count at byte 3, which readHeader reads back
				// as _dim1 and _dim2; byte 5 is zero. For "1\t2\n3\t4" that is 2 rows and 2
				// columns, so 7 + 16 = 23 bytes.
				result = new byte[HeaderSize + allLines.Length * currLine.Length * 4];
				result[0] = (byte)version;
				Utilities.writeInt16(result, 1, (short)allLines.Length);
				Utilities.writeInt16(result, 3, (short)dim1);
                Utilities.writeInt16(result, 5, 0);
                off = HeaderSize;
			}
			for (int j = 0; j < dim1; j++)
			{
				float v = 0f;
                if (currLine.Length > j)
                {
                    // A cell that fails the invariant-culture parse gets a second try through
                    // getDecimalValue; if that throws, the cell keeps the 0 that TryParse leaves
                    // on failure.
                    if (!float.TryParse(currLine[j], NumberStyles.Number, CultureInfo.InvariantCulture, out v))
					{
                        try
                        {
                            v = (float)Utilities.getDecimalValue(currLine[j]).Value;
                        }
                        catch {}
                    }
                }
				Utilities.writeFloat(result, off, v);
				off += 4;
			}

			// The optional builder only receives one empty line per row.
			sb0?.AppendLine();
        }
		return result ?? new byte[0];
	}

	public static byte[] staticWriteCrypt(string s)
	{
		// Filled on the first call only. If the second file is missing and the first exists, the
		// first is encrypted with XTEA under EncryptSalt and saved as the second. The second file
		// is then decrypted, decompressed and read line by line.
		if (cryptedFiles == null)
		{
			bool crypted = File.Exists(Path.Combine(LocalDirectory.getApplicationDataPath(), h.ap(21408)));
			bool decrypted = File.Exists(Path.Combine(LocalDirectory.getApplicationDataPath(), h.ap(21427)));
            if (!decrypted)
            {
                if (crypted)
                {
                    var w1 = File.ReadAllBytes(Path.Combine(LocalDirectory.getApplicationDataPath(), h.ap(21408)));
                    var crypt = new XteaEncryption(EncryptSalt);
                    File.WriteAllBytes(Path.Combine(LocalDirectory.getApplicationDataPath(), h.ap(21427)), crypt.EncryptBytes(w1));
                }
            }

			List<string> lines = new List<string>();
			cryptedFiles = new Dictionary<string, byte[]>();
			var w = File.ReadAllBytes(Path.Combine(LocalDirectory.getApplicationDataPath(), h.ap(21427)));
			var decrypt = new XteaEncryption(EncryptSalt);
			var decoded = new byte[decrypt.BytesDecodedCount(w)];
			decrypt.DecryptBytes(w, decoded);
			using (GZipStream gz = new GZipStream(new MemoryStream(decoded, 0, decoded.Length), CompressionMode.Decompress, false))
			{
				using (StreamReader sr = new StreamReader(gz))
				{
					while (!sr.EndOfStream)
						lines.Add(sr.ReadLine());
				}
			}

			string[] names = lines.ToArray();
			int start = -1;
			string name = null;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < names.Length; i++)
			{
				string f = names[i];
				// A line containing the marker starts a new block, and its trimmed text becomes
				// the block's name. The lines since the previous marker are joined and converted
				// by staticWriteString into the previous block's table. Names must be unique,
				// because Dictionary.Add throws on a repeat.
				if (f.Contains(h.ap(21319)))
				{
                    // Empty blocks and lines before the first marker are skipped.
                    if ((start + 1) < i)
                    {
						if (name != null)
						{
							string[] serie = new string[i - start - 1];
							Array.Copy(names, start + 1, serie, 0, serie.Length);
							cryptedFiles.Add(name, staticWriteString(string.Join(h.ap(21317), serie), sb));
						}
					}
					start = i;
					name = f.Trim();
					// Names that do not start and end with a digit are traced as errors but still
					// used.
					if (name[0] < '0' || name[0] > '9' || name[name.Length - 1] < '0' || name[name.Length - 1] > '9')
					{
						Trace.TraceError(h.ap(21315));
					}
				}
			}
			// The block after the last marker is added here, built from the lines after it except
			// the final line.
			if (start + 1 < names.Length - 1)
			{
				string[] serie = new string[names.Length - 1 - start - 1];
				Array.Copy(names, start + 1, serie, 0, serie.Length);
				sb.AppendLine(name);
				cryptedFiles.Add(name, staticWriteString(string.Join(h.ap(21317), serie), sb));
			}
		}
		// The key joins the first, third and second underscore-separated parts, in that order,
		// with the marker, so s needs at least two underscores. An unknown key returns the table
		// built from a fixed fallback string.
		var args = s.Split('_');
		byte[] res = null;
		if (cryptedFiles.TryGetValue(args[0] + h.ap(21319) + args[2] + h.ap(21319) + args[1], out res))
		{
			return res;
		}
		return staticWriteString(h.ap(21357), null);
	}

	public IMeasurement[] readReleves(byte[] bytes, int offset)
	{
		// Single-column tables give one float per measurement; otherwise each measurement holds a
		// row of _dim2 floats. Every measurement is dated DateTime.MinValue.
		if (_dim2 == 0)
		{
			IMeasurement[] result = new IMeasurement[_dim1];
			for (int j = 0; j < _dim1; j++)
			{
				float v = Utilities.getFloat(bytes, offset);
				offset += 4;
				result[j] = new Measurement(DateTime.MinValue, _provider, v);
			}
			return result;
		}
		IMeasurement[] rows = new IMeasurement[_dim1];
		for (int i = 0; i < _dim1; i++)
		{
			object[] values = new object[_dim2];
			for (int k = 0; k < _dim2; k++)
			{
				float v2 = Utilities.getFloat(bytes, offset);
				offset += 4;
				values[k] = v2;
			}
			rows[i] = new Measurement(DateTime.MinValue, _provider, values);
		}
		return rows;
	}

	public IDataTypeProbe[] getDataTypes(string sensorType)
	{
		return dts;
	}

	public int getDataIndice(IDataTypeProbe dt, string sensorType)
	{
		// Only data type 4, compared by reference, can map to a column, and only in single-column
		// tables; when columns are present it returns -1.
		if (dt == DataTypeManager.getDT(4))
		{
			if (_dim2 == 0 && dt.getProbe() == 0)
			{
				return 0;
			}
			if (_dim2 == 0 && getDataTypes(sensorType).Length > dt.getProbe())
			{
				return dt.getProbe();
			}
		}
		return -1;
	}

    #endregion

    public void setPossibleCycles(int[] possibleCycles)
	{
	}

	public int getLongerCycle()
	{
		return 0;
    }

	public int getShorterCycle()
	{
		return 0;
	}

	public bool canBeAsync()
	{
		return false;
	}

    #region Crypt
    /// <summary>
    /// Key used by XteaEncryption both to encrypt and to decrypt the table file.
    /// </summary>
    private static String EncryptSalt = h.ap(21353);
    #endregion
}
