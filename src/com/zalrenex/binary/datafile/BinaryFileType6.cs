/*
 * Parses a version-6 record: a version byte, an 8-byte device id and a 4-byte creation timestamp,
 * then entries that each hold an id, a 16-bit length and that many value bytes. readHeader walks
 * the entries to count them, total their sizes and number repeated ids. readReleves then uses
 * createReleve to turn the same bytes into one measurement dated with the creation timestamp.
 * Subclasses change the entry layout by overriding newDataInfos.
 */
using System;
using System.Collections.Generic;

namespace com.zalrenex.binary.datafile;

public class BinaryFileType6 : BinaryFileType5
{
    public static readonly int headerSize = 12;

    public static readonly int version = 6;

    /// <summary>
    /// Entry made of one id byte, an unsigned 16-bit length and then the value bytes, so a length
    /// of 4 gives a 7-byte entry.
    /// </summary>
    public struct DataInfosValue : IDataInfosValue, IDataInfos, IDataInfosSetProbe
	{
		public int _dataInfosSize;

		public byte _dataId;

		public int _dataSize;

		public byte _probe;

		public DataInfosValue(byte[] bytes, int offset)
		{
			if (bytes == null || offset + 3 >= bytes.Length)
			{
				throw new ArgumentException();
			}
			_dataId = bytes[offset];
			// Masking keeps lengths above 32767 positive, so they range from 0 to 65535.
			_dataSize = (Utilities.getInt16(bytes, offset + 1) & 0xFFFF);
			_dataInfosSize = 3 + _dataSize;
			_probe = 0;
		}
        public int getDataInfosSize()
        {
            return this._dataInfosSize;
        }

        public byte getDataId()
        {
            return this._dataId;
        }

        public int getDataSize()
        {
            return this._dataSize;
        }

        public byte getProbe()
        {
            return this._probe;
        }

        public void setProbe(byte probe)
        {
            this._probe = probe;
        }
    }

	public BinaryFileType6(byte[] bytes, int offset, int[] possibleCycles)
	: base(bytes, offset, possibleCycles)
	{
	}

	public override int getHeaderSize()
	{
		return headerSize;
	}

	public override int getVersion()
	{
		return version;
	}

	public override int readHeader(byte[] bytes, int offset)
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
			// Only a header longer than 8 bytes has room for the device id; subclasses with a
			// smaller header leave it empty.
			if (getHeaderSize() > 8)
			{
				_deviceId = Utilities.getIdCapteur(bytes, offset);
				offset += 8;
			}
			else
			{
				_deviceId = string.Empty;
			}
			_nData = 0u;
            _cycle = uint.MaxValue;
			_releveMax = 1u;
			_releveCount = 1u;
			_releveOlder = 0u;
			_releveLastShift = 0u;
            _creationDate = Utilities.getDateTimestamp(bytes, offset);
            offset += 4;
            _dataInfos = new IDataInfos[_nData];
			var byteDIs = new List<IDataInfos>();
			int dataInfosSize = 0;
			_releveSize = 0;
			Dictionary<int, byte> _probEvents = null;
			// If an entry header has only three bytes left, the constructor throws, and the catch
			// below turns that into a return of 0.
			while (offset + 2 < bytes.Length)
			{
				_nData++;
				IDataInfos dataInfos = newDataInfos(bytes, offset);
				byteDIs.Add(dataInfos);                
				offset += dataInfos.getDataInfosSize();
				dataInfosSize += dataInfos.getDataInfosSize();
				_releveSize += dataInfos.getDataSize();

				// Repeated ids get probes counted from zero in order of appearance, so ids 5, 5, 7
				// give probes 0, 1, 0. The pattern variable is the same boxed struct stored in
				// byteDIs, so setProbe changes the entry in the list.
				if (dataInfos is IDataInfosSetProbe dis)
				{
					if (_probEvents == null)
					{
						_probEvents = new Dictionary<int, byte>();
					}
					if (!_probEvents.TryGetValue(dataInfos.getDataId(), out var v))
                    {
						v = 0;
                    }
					_probEvents[dataInfos.getDataId()] = (byte)(v + 1);
					dis.setProbe(v);
				}					
			}
			_dataInfos = byteDIs.ToArray();
			_shorterCycle = 0;
			_longerCycle = 0;
			// The data offset is always the header size plus the version byte, 13 here, whatever
			// offset was passed in.
			return getHeaderSize() + 1;
		}
		catch
		{
		}
		return 0;
	}

	protected override IDataInfos newDataInfos(byte[] bytes, int offset)
	{
		return new DataInfosValue(bytes, offset);
	}

	public override IMeasurement[] readReleves(byte[] bytes, int offset)
	{
		IMeasurement[] releves = new IMeasurement[_releveCount];
		_relevesReadCount = 0;
		releves[0] = createReleve(bytes, offset, _creationDate);
        _measurements = releves;
		return releves;
	}

	public override IMeasurement createReleve(byte[] bytes, int offset, DateTime date)
	{
		var values = new List<object>();
		int i = offset;
		while (i < bytes.Length)
		{
			IDataInfosValue dataInfos = (IDataInfosValue)newDataInfos(bytes, i);
			// Skips the entry's own header (entry size minus value size) to reach the first value
			// byte.
			int start = i + (dataInfos.getDataInfosSize() - dataInfos.getDataSize());
			i = start;
            _releveSize += dataInfos.getDataSize();
			object dataValue = readValue(dataInfos, bytes, i);
			values.Add(dataValue);
			i += dataInfos.getDataSize();
        }
		return new Measurement(date, _provider, values.ToArray());
	}
}
