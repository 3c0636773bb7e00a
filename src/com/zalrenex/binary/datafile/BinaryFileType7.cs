/*
 * Version-7 variant that keeps the inherited parsing and changes only the entry layout: a fixed
 * 4-byte descriptor of id, probe and 16-bit size, with the probe read from the file instead of
 * assigned by counting.
 */
using System;

namespace com.zalrenex.binary.datafile;

public class BinaryFileType7 : BinaryFileType5
{
    public static readonly int version = 7;

    public struct DataInfosProbe : IDataInfos
	{
		public static readonly int dataInfosSize = 4;

		public byte _dataId;

		public byte _probe;

		public int _dataSize;

		public DataInfosProbe(byte[] bytes, int offset)
		{
			// The check needs five bytes from offset, one more than the descriptor itself.
			if (bytes == null || offset + dataInfosSize >= bytes.Length)
			{
				throw new ArgumentException();
			}
			_dataId = bytes[offset];
			_probe = bytes[offset + 1];
			_dataSize = (Utilities.getInt16(bytes, offset + 2) & 0xFFFF);
		}

        /// <summary>
        /// The descriptor size does not include the value bytes, unlike the version-6 entry.
        /// </summary>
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

	public BinaryFileType7(byte[] bytes, int offset, int[] possibleCycles)
	: base(bytes, offset, possibleCycles)
	{
	}

	public override int getVersion()
	{
		return version;
	}

	protected override IDataInfos newDataInfos(byte[] bytes, int offset)
	{
		return new DataInfosProbe(bytes, offset);
	}
}
