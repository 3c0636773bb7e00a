/*
 * Turns records already in memory into an IBinaryFile so they can be used wherever a parsed file
 * is expected. The date/type/value constructors build one Measurement and take its provider. The
 * record-array constructor uses the records as given. The byte-taking constructor keeps the bytes
 * and builds its own BinaryFileDataProvider. getRecords caches on its first call, and readReleves
 * simply hands back the stored records.
 */
using System;

namespace com.zalrenex.binary.datafile;

/// <summary>
/// Wraps measurements already in memory as a file; it parses no bytes and reports sizes and
/// versions of 0.
/// </summary>
public class FakeBinaryFile : IBinaryFile
{
	protected byte[] _bytes;

	protected int _beginOffset;

	protected int _dataOffset;

	protected IMeasurement[] _measurements;

	protected IDataProvider _provider;

	private string _deviceId;

	private IMeasurement[] _records;

	public string getDeviceId()
	{
		return _deviceId;
	}

	public void setDeviceId(string deviceId)
	{
		_deviceId = deviceId;
	}

	public FakeBinaryFile(byte[] bytes, int offset, string sensor, int[] possibleCycles)
	{
		_deviceId = sensor;
		// readHeader here always returns 0, so _dataOffset stays 0 and _records is never set on
		// this path.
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
		if (_measurements == null)
		{
			if (_bytes != null)
			{
				// readReleves ignores its arguments and returns _records, so both branches give
				// the same array.
				_measurements = readReleves(_bytes, _dataOffset);
			}
			else
			{
				_measurements = _records;
			}
			// After the first call the cached array is fixed, and later calls skip both branches.
			_bytes = null;
		}
		return _measurements;
	}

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
		return true;
	}

	public FakeBinaryFile(DateTime date, IDataTypeProbe type, object value)
	{
		_records = new IMeasurement[]
		{
			new Measurement(date, new IDataTypeProbe[] { type }, new object[] { value })
		};
		// The file and its single record share one provider, taken from the measurement.
		_provider = _records[0].getDataProvider();
	}

	public FakeBinaryFile(DateTime date, IDataTypeProbe[] types, object[] values)
	{
		_records = new IMeasurement[]
		{
			new Measurement(date, types, values)
		};
		_provider = _records[0].getDataProvider();
	}

	/// <summary>
	/// Requires at least one record: the provider comes from the first one, and an empty array
	/// throws.
	/// </summary>
	public FakeBinaryFile(IMeasurement[] records)
	{
		_records = records;
		_provider = _records[0].getDataProvider();
	}

	public IDataProvider getProvider()
	{
		return _provider;
	}

	public int getVersion()
	{
		return 0;
	}

	public int getHeaderSize()
	{
		return 0;
	}

	public int getReleveVersion()
	{
		return 0;
	}

	public int getReleveSize()
	{
		return 0;
	}

	public uint getReleveMax()
	{
		// Both the maximum and the count equal the record count, and null records give 0.
		return _records == null ? 0u : (uint)_records.Length;
	}

	public uint getReleveCount()
	{
		return _records == null ? 0u : (uint)_records.Length;
	}

	public DateTime getCreationDate()
	{
		if (_records == null || _records.Length == 0)
		{
			return DateTime.MinValue;
		}
		// This uses the first record's time, not the earliest across all records.
		return _records[0].getTime();
	}

	public int readHeader(byte[] bytes, int offset)
	{
		return 0;
	}

	public IMeasurement[] readReleves(byte[] bytes, int offset)
	{
		return _records;
	}

	public IDataTypeProbe[] getDataTypes(string sensorType)
	{
		if (_records == null || _records.Length == 0)
		{
			return new IDataTypeProbe[0];
		}
		// Only the first record's types are reported, even if later records differ.
		return _records[0].getDataTypes();
	}

	public int getDataIndice(IDataTypeProbe dt, string sensorType)
	{
		// Matches by reference equality against the first record's types and returns -1 when none
		// matches.
		return Array.IndexOf(getDataTypes(sensorType), dt);
	}

	public long getSize()
	{
		return 0L;
	}
}
