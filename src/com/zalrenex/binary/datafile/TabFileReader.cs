/*
 * Converts between text and binary through BinaryFileType9, turning parse failures into null when
 * reading and into an empty array when writing.
 */
using com.zalrenex.wijilib.config;

namespace com.zalrenex.binary.datafile;

public class TabFileReader : ITabFileReader
{
	public string readTabFile(byte[] bytes)
	{
		if (bytes == null)
		{
			return null;
		}
		try
		{
			// The constructor already parses the header; readAsString parses it again and returns
			// null if it is rejected.
			BinaryFileType9 binaryFile = new BinaryFileType9(bytes, 0, null, null);
			return binaryFile.readAsString(bytes, 0);
		}
		catch
		{
		}
		return null;
	}

	public byte[] writeTabFile(string tabValue)
	{
		if (tabValue == null)
		{
			return null;
		}
		try
		{
			return BinaryFileType9.staticWriteString(tabValue, null);
		}
		catch
		{
		}
		return new byte[0];
	}
}
