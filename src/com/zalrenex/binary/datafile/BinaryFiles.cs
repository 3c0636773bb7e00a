namespace com.zalrenex.binary.datafile
{
    using System;
    using System.Text;
    using System.IO;

    public static class BinaryFiles
    {
        /// <summary>
        /// Global switches shared by every reader in the process.
        /// </summary>
        public static bool NEVER_TRUST_STATEMENTS_COUNT = false;
        public static bool ALLOW_CONCAT_FILES = false;


        /// <summary>
        /// Default possible measure cycles.
        /// </summary>
        public static int[] _periodeMesureDefaultValues = new int[] { 0, 15, 30, 60, 120, 180, 300, 600, 900, 1200, 1 * 60 * 60 };

        /// <summary>
        /// Transforms a value to a string.
        /// </summary>
        /// <param name="value">Value to transform.</param>
        /// <param name="innerType">Type of value to convert.</param>
        /// <param name="formatProvider">Class to use (e.g. culture)</param>
        /// <param name="format">Format (e.g. "F02" for floats)</param>
        /// <returns>Transformed stater valie to a neutral string representation.</returns>
        public static string getStringValue(object value, Type innerType, IFormatProvider formatProvider, string format)
        {
            if (value == null)
                return null;
            try
            {
                if (innerType == typeof(double))
                {
                    if (!(value is double))
                        value = Convert.ToDouble(value);
                    if (double.IsNaN((Double)value))
                        return null;
                    // NaN becomes null so a missing reading is not printed as text.
                    return format == null ? ((Double)value).ToString(formatProvider) : ((Double)value).ToString(format, formatProvider);
                }
                else if (innerType == typeof(bool))
                {
                    return (Boolean)value ? "true" : "false";
                }
                else if (innerType == typeof(DateTime))
                {
                    return format == null ? ((DateTime)value).ToString(formatProvider) : ((DateTime)value).ToString(format, formatProvider);
                }
                else if (innerType == typeof(String))
                {
                    return (string)value;
                }
                else if (innerType == typeof(byte[]))
                {
                    byte[] bf = (byte[])value;
                    var sb = new StringBuilder(bf.Length + 2);
                    for (int i = 0; i < bf.Length; i++)
                        sb.Append(bf[i].ToString("X02", formatProvider));
                    return sb.ToString();
                }
            }
            catch { }
            return null;
        }


        /// <summary>
        /// Transforms a binary stream into measures for a given sensor query.
        /// </summary>
        /// <param name="bytes">Binary file content.</param>
        /// <param name="offset">Start point in file content.</param>
        /// <param name="creationDate">Date time when the binary file was created.</param>
        /// <param name="deviceName">Device name</param>
        /// <returns>Measures read from the file.</returns>
        public static IMeasurement[] readBinaryFile(byte[] bytes, int offset, out DateTime creationDate, string deviceName)
        {
            int longerCycle;
            int shorterCycle;
            return readBinaryFile(bytes, offset, null, out creationDate, out longerCycle, out shorterCycle, deviceName);
        }

        /// <summary>
        /// Transforms a byte buffer into data types probes.
        /// </summary>
        /// <param name="sensorType">Currently requested sensor.</param>
        /// <param name="bytes">Array of bytes.</param>
        /// <param name="offset">Current offset to read.</param>
        /// <returns>Array of data types probes.</returns>
        public static IDataTypeProbe[ /**/] getDataTypes(string sensorType, byte[] bytes, int offset)
        {
            if (bytes != null && offset < bytes.Length)
            {
                IBinaryFile file = createBinaryFile(bytes, offset, sensorType, null);
                if (file != null && file.readHeader(bytes, offset) > 0)
                    return file.getDataTypes(sensorType);
            }
            return null;
        }

        /// <summary>
        /// Get some informations from a file.
        /// </summary>
        /// <param name="sensorType">Current sensor type.</param>
        /// <param name="filename">Binary file name</param>
        /// <returns></returns>
        public static IBinaryFile getFileInfos(string sensorType, string filename)
        {
            // Only the first 256 bytes, or the whole file when shorter, are read, which is enough
            // for the header but not for records.
            int readBytes = 256;
            FileInfo fi = new FileInfo(filename);
            if (readBytes > fi.Length)
                readBytes = (int)fi.Length;
            byte[] bytes = new byte[readBytes];
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                // An empty file yields null instead of a header parse of zero bytes.
                if (stream.Read(bytes, 0, readBytes) <= 0)
                    return null;
            }

            IBinaryFile file = createBinaryFile(bytes, 0, sensorType, null);
            if (file != null && file.readHeader(bytes, 0) > 0)
                return file;
            return null;
        }

        /// <summary>
        /// Get some informations from a byte array.
        /// </summary>
        /// <param name="sensorType">Current sensor type.</param>
        /// <param name="bytes">Binary file content.</param>
        /// <param name="offset">Offset into binary file content.</param>
        /// <returns></returns>
        public static IBinaryFile getFileInfos(string sensorType, byte[] bytes, int offset)
        {
            if (bytes != null && offset < bytes.Length)
            {
                IBinaryFile file = createBinaryFile(bytes, offset, sensorType, null);
                if (file != null && file.readHeader(bytes, offset) > 0)
                    return file;
            }
            return null;
        }

        /// <summary>
        /// Create binary file
        /// </summary>
        /// <param name="bytes">bytes</param>
        /// <param name="offset">File offset</param>
        /// <param name="sensor">Device</param>
        /// <param name="possibleCycles">Possible cycles</param>
        /// <returns></returns>
        public static IBinaryFile createBinaryFile(byte[] bytes, int offset, string sensor, int[] possibleCycles)
        {
            if (bytes != null && offset < bytes.Length)
            {
                if (possibleCycles == null)
                    possibleCycles = _periodeMesureDefaultValues;

                // The format is chosen by the first byte at the offset; the CSV check comes first,
                // so a CSV header byte equal to a binary version byte would be read as CSV.
                if (bytes[offset] == DeviceCsvFile.header[0])//csv
                    return new DeviceCsvFile(bytes, offset, sensor, possibleCycles);

                if (bytes[offset] == BinaryFileType3.version)
                    return new BinaryFileType3(bytes, offset, sensor, possibleCycles);

                if (bytes[offset] == BinaryFileType4.version)
                    return new BinaryFileType4(bytes, offset, sensor, possibleCycles);

                if (bytes[offset] == BinaryFileType5.version)
                    return new BinaryFileType5(bytes, offset, possibleCycles);

                if (bytes[offset] == BinaryFileType6.version)
                    return new BinaryFileType6(bytes, offset, possibleCycles);

                if (bytes[offset] == BinaryFileType7.version)
                    return new BinaryFileType7(bytes, offset, possibleCycles);

                if (bytes[offset] == BinaryFileType8.version)
                    return new BinaryFileType8(bytes, offset, possibleCycles);

                if (bytes[offset] == BinaryFileType9.version)
                    return new BinaryFileType9(bytes, offset, sensor, possibleCycles);
            }
            return null;
        }

        /// <summary>
        /// Transforms a binary stream into measures for a given sensor query.
        /// </summary>
        /// <param name="bytes">Binary file content.</param>
        /// <param name="offset">Start point in file content.</param>
        /// <param name="creationDate">Date time when the binary file was created.</param>
        /// <param name="deviceName">Device name</param>
        /// <returns>Measures read from the file.</returns>
        public static IMeasurement[] readBinaryFile(byte[] bytes, int offset, int[] possibleCycles, out DateTime creationDate, out int longerCycle, out int shorterCycle, string deviceName)
        {
            return readBinaryFile(bytes, offset, RecordsCompressionType.None, DateTime.MinValue, 0, possibleCycles, out creationDate, out longerCycle, out shorterCycle, deviceName);
        }

        /// <summary>
        /// Transforms a binary stream into measures for a given sensor query.
        /// </summary>
        /// <param name="bytes">Binary file content.</param>
        /// <param name="offset">Start point in file content.</param>
        /// <param name="timeOffset">Time offset to use on measures date times.</param>
        /// <param name="creationDate">Date time when the binary file was created.</param>
        /// <param name="deviceName">Device name</param>
        /// <returns>Measures read from the file.</returns>
        public static IMeasurement[] readBinaryFile(byte[] bytes, int offset, long timeOffset, int[] possibleCycles, out DateTime creationDate, out int longerCycle, out int shorterCycle, string deviceName)
        {
            return readBinaryFile(bytes, offset, RecordsCompressionType.None, DateTime.MinValue, timeOffset, possibleCycles, out creationDate, out longerCycle, out shorterCycle, deviceName);
        }

        /// <summary>
        /// Transforms a binary stream into measures for a given sensor query.
        /// </summary>
        /// <param name="bytes">Binary file content.</param>
        /// <param name="offset">Start point in file content.</param>
        /// <param name="compression">Compress measures to a waited end datetime.</param>
        /// <param name="timeOffset">Time offset to use on measures date times.</param>
        /// <param name="waitedEndDate">Date situated after that the measures should be ignored.</param>
        /// <param name="possibleCycles">Possible cycles for the current file.</param>
        /// <param name="creationDate">Date time when the binary file was created.</param>
        /// <param name="longerCycle">Longer cycle found in file in seconds. -1 if not found.</param>
        /// <param name="shorterCycle">Shorter cycle found in file in seconds. -1 if not found.</param>
        /// <param name="deviceName">Device name</param>
        /// <returns>Measures read from the file.</returns>
        public static IMeasurement[] readBinaryFile(byte[] bytes, int offset, RecordsCompressionType compression, DateTime waitedEndDate, long timeOffset, int[] possibleCycles, out DateTime creationDate, out int longerCycle, out int shorterCycle, string deviceName)
        {
            longerCycle = shorterCycle = -1;
            creationDate = DateTime.MinValue;
            if (bytes == null || offset >= bytes.Length)
                return null;
            IBinaryFile file = createBinaryFile(bytes, offset, deviceName, possibleCycles);
            if (file == null)
                return null;
            // readHeader returns the header length in bytes; zero or less means the header was
            // rejected and null is returned.
            int readed = file.readHeader(bytes, offset);
            creationDate = file.getCreationDate();
            if (readed > 0)
            {
                offset += readed;
                IMeasurement[] measures = file.readReleves(bytes, offset);
                if (measures != null && measures.Length > 0)
                {
                    // Shifting applies only when the first record is dated 2001 or earlier; each
                    // record dated 2002 or earlier gets the offset, later ones are kept.
                    if (timeOffset != 0)
                        if (measures[0].getTime().Year <= 2001)
                            try
                            {
                                IMeasurement[] shiftedMeasures = new IMeasurement[measures.Length];
                                for (int i = 0; i < shiftedMeasures.Length; i++)
                                    if (measures[i].getTime().Year <= 2002)
                                        shiftedMeasures[i] = new Measurement(measures[i].getTime().AddSeconds(timeOffset), measures[i].getDataProvider(), measures[i].getValuesAsObjectArray());
                                    else
                                        shiftedMeasures[i] = measures[i];
                                // Shifted and unshifted records can interleave, so a stable sort
                                // restores time order while keeping equal times in read order.
                                Utilities.InsertionStableSort(shiftedMeasures, Measurement.DateCompare);
                                measures = shiftedMeasures;
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Failed to insert measures in temporal order via a stable sort : {0}\r\n{1}", ex.Message, ex.StackTrace);
                            }
                    // Compression runs only when the wanted end date lies after the first record
                    // and differs from the last one.
                    if (compression != RecordsCompressionType.None && waitedEndDate > measures[0].getTime() && waitedEndDate != measures[measures.Length - 1].getTime())
                    {
                        IMeasurement[] newMeasures;
                        if (compression == RecordsCompressionType.ChangeRecordsTime)
                        {
                            newMeasures = new IMeasurement[measures.Length];
                            double msDiff = (waitedEndDate - measures[measures.Length - 1].getTime()).TotalMilliseconds;
                            for (int i = 0; i < newMeasures.Length; i++)
                                newMeasures[i] = new Measurement(measures[i].getTime().AddMilliseconds((double)msDiff / (double)newMeasures.Length * i), measures[i].getDataProvider(), measures[i].getValuesAsObjectArray());
                            measures = newMeasures;
                        }
                        else
                        {
                            // The kept share is 1 minus the ratio of the span from creation to the
                            // wanted end date over the span from creation to the last record; e.g.
                            // 100 records with a ratio of 0.75 gives 25.
                            int wantedEvaluatedMeasuresNumber = Math.Max(0, (int)((1.0 - (double)(waitedEndDate.Ticks - file.getCreationDate().Ticks) / (double)(measures[measures.Length - 1].getTime().Ticks - file.getCreationDate().Ticks)) * measures.Length));
                            // A wanted count of zero makes this factor infinite, and the count
                            // recomputed from it is then 0.
                            double compressionFactor = ((double)measures.Length / (double)wantedEvaluatedMeasuresNumber);
                            wantedEvaluatedMeasuresNumber = (int)((double)measures.Length / compressionFactor);

                            // The output holds the records not counted as evaluated, e.g. 100 - 25
                            // = 75 slots.
                            newMeasures = new IMeasurement[measures.Length - wantedEvaluatedMeasuresNumber];
                            int measuresCount = 0;
                            double waitNextSample = compressionFactor;
                            for (int i = 0; i < measures.Length; i++)
                            {
                                // Indexes past the next sample threshold are skipped and the
                                // threshold moves up by one factor.
                                if (i > waitNextSample)
                                {
                                    waitNextSample += compressionFactor;
                                    continue;
                                }

                                // The time comes from the output position, not from i, while the
                                // values come from i.
                                if (measures[measuresCount].getTime() > waitedEndDate)
                                    break;
                                newMeasures[measuresCount] = new Measurement(measures[measuresCount].getTime(), measures[i].getDataProvider(), measures[i].getValuesAsObjectArray());
                                measuresCount++;

                                if (measuresCount >= newMeasures.Length)
                                    break;
                            }
                            // Trims unused slots when the end date stops filling early.
                            if (measuresCount < newMeasures.Length)
                                Array.Resize(ref newMeasures, measuresCount);
                            measures = newMeasures;
                        }
                    }
                }
                // A type 3 file has one fixed cycle, used for both bounds; other files that are
                // not async keep -1.
                if (file is BinaryFileType3)
                {
                    uint cycle = ((BinaryFileType3)file).getCycle();
                    shorterCycle = longerCycle = (int)cycle;
                }
                else if (file is IAsyncBinaryFile)
                {
                    longerCycle = ((IAsyncBinaryFile)file).getLongerCycle();
                    shorterCycle = ((IAsyncBinaryFile)file).getShorterCycle();
                }
                return measures;
            }
            return null;
        }

        /// <summary>
        /// Gets the output directory for sub binary files, created if needed.
        /// </summary>
        /// <param name="originFilePath">File path to content to split.</param>
        /// <returns>Directory path of sub binary files, else null value.</returns>
        public static string separateAppendedBinaryFilesGetOutputDir(string originFilePath)
        {
            // Returns null when the source is missing, so callers skip splitting.
            if (string.IsNullOrEmpty(originFilePath) || !File.Exists(originFilePath))
                return null;

            // Sub files go to a "Robins" folder beside the source file.
            string directory = Path.Combine(Path.GetDirectoryName(originFilePath), "Robins");
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }

        /// <summary>
        /// Separate a binary file content.
        /// </summary>
        /// <param name="filePath">File path to content to split.</param>
        /// <param name="exportDir">Export directory, created beside the file to split if null.</param>
        /// <returns>Number of subfiles created.</returns>
        public static int separateAppendedBinaryFiles(string filePath, string exportDir)
        {
            if (!File.Exists(filePath))
                return 0;
            byte[] mainFileContent = File.ReadAllBytes(filePath);
            if (exportDir == null)
                exportDir = separateAppendedBinaryFilesGetOutputDir(filePath);
            if (exportDir == null)
                return 0;
            IBinaryFile file = createBinaryFile(mainFileContent, 0, "", null);
            if (file == null)
                return 0;
            // Returns 1 without writing anything when the file holds a single recording.
            if ((file.getSize() + 10) >= mainFileContent.Length)
                return 1;

            int exportBytes = 0;
            int fileI = 0;
            byte[] subContent = new byte[file.getSize()];
            Array.Copy(mainFileContent, exportBytes, subContent, 0, file.getSize());
            // Parts are named "<name>_part<n>.DAT" from 0, and an existing part of the same name
            // is overwritten.
            File.WriteAllBytes(Path.Combine(exportDir, Path.GetFileNameWithoutExtension(filePath) + "_part" + fileI.ToString() + ".DAT"), subContent);
            exportBytes += (int)file.getSize();
            fileI++;
            while ((exportBytes + 10) < mainFileContent.Length)
            {
                file = createBinaryFile(mainFileContent, exportBytes, "", null);
                // A null or zero-size part ends the split, and the rest of the file is not
                // written.
                if (file == null || file.getSize() == 0)
                    break;
                subContent = new byte[file.getSize()];
                Array.Copy(mainFileContent, exportBytes, subContent, 0, file.getSize());
                File.WriteAllBytes(Path.Combine(exportDir, Path.GetFileNameWithoutExtension(filePath) + "_part" + fileI.ToString() + ".DAT"), subContent);
                exportBytes += (int)file.getSize();
                fileI++;
            }
            // Counts parts written, including the first.
            return fileI;
        }

    }
}
