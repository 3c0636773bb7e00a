/*
 * Version-8 variant of the version-6 parser with a 4-byte header (version byte and timestamp, no
 * device id) and 2-byte entry headers that pack probe and length into a single byte.
 */
using System;

namespace com.zalrenex.binary.datafile;

public class BinaryFileType8 : BinaryFileType6
{
    public static readonly int version = 8;

    public static readonly int headerSize = 4;

    /// <summary>
    /// Because this struct does not implement IDataInfosSetProbe, the inherited readHeader leaves
    /// its packed probe unchanged.
    /// </summary>
    public struct DataInfosProbe : IDataInfosValue, IDataInfos
	{
		public int dataInfosSize;

		public byte _dataId;

		public byte _probe;

		public int _dataSize;

		public DataInfosProbe(byte[] bytes, int offset)
		{
			if (bytes == null || offset + 2 >= bytes.Length)
			{
				throw new ArgumentException();
			}
			_dataId = bytes[offset];
			// The top three bits give the probe (0 to 7) and the low five bits the value length (0
			// to 31). For example, 0xA3 is probe 5 and length 3, an entry of 5 bytes.
			_probe = (byte)((bytes[offset + 1] & 0xE0) >> 5);
			_dataSize = bytes[offset + 1] & 0x1F;
			dataInfosSize = 2 + _dataSize;
		}
        public int getDataInfosSize()
        {
            return dataInfosSize;
        }

        public byte getDataId()
        {
            return _dataId;
        }

        public int getDataSize()
        {
            return _dataSize;
        }

        public byte getProbe()
        {
            return _probe;
        }
    }

	public BinaryFileType8(byte[] bytes, int offset, int[] possibleCycles)
	: base(bytes, offset, possibleCycles)
	{
	}

	public override int getVersion()
	{
		return version;
	}

	public override int getHeaderSize()
	{
		return headerSize;
	}

	protected override IDataInfos newDataInfos(byte[] bytes, int offset)
	{
		return new DataInfosProbe(bytes, offset);
	}
}
