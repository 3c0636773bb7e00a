using System;

namespace com.zalrenex.binary.datafile
{
    /// <summary>
    /// A data file read from a device (binary formats 3 to 9, DV1 text): header, records and
    /// the provider serving them.
    /// </summary>
    public interface IBinaryFile
    {
        /// <summary>
        /// Reads the header at offset; returns its length in bytes, 0 or less when it is rejected.
        /// </summary>
        int readHeader(byte[] bytes, int offset);

        IMeasurement[] readReleves(byte[] bytes, int offset);

        IMeasurement[] getRecords();

        IDataTypeProbe[] getDataTypes(string sensorType);

        IDataProvider getProvider();

        DateTime getCreationDate();

        string getDeviceId();

        /// <summary>
        /// Size of the whole file (header and records) in bytes, 0 when unknown.
        /// </summary>
        long getSize();
    }
}
