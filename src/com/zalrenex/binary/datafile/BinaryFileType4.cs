/*
 * Parses a version-4 binary sensor file held in a byte buffer. The constructor reads the 20-byte
 * header through setBytes. Later, getRecords parses the fixed-size records that follow the header,
 * does this once, caches the result and releases the buffer. Each record is a 4-byte timestamp
 * followed by a payload whose layout depends on the header's record version byte (1 to 4);
 * createReleve turns that payload into a Measurement tied to the shared data provider. While
 * records are read, gaps between consecutive timestamps go to updateCycles, which tracks the
 * shortest and longest sampling interval in seconds.
 */
using System;

using com.zalrenex.units;

namespace com.zalrenex.binary.datafile
{
    /// <summary>
    /// Fichier binaire meassure
    /// </summary>
    public class BinaryFileType4 : IAsyncBinaryFile
    {
        protected byte[] _bytes;
        /// <summary>
        /// _beginOffset is where the header starts in the buffer. _dataOffset is the absolute
        /// offset of the first record, or 0 when the header was rejected.
        /// </summary>
        protected int _beginOffset, _dataOffset;
        protected IMeasurement[] _measurements;
        protected BinaryFileDataProvider _provider;
        private string _deviceId;
        private int[] _possibleCycles;

        private int _releveVersion;
        private int _releveSize;
        private uint _releveMax, _releveCount;
        private DateTime _creationDate;
        private uint _releveTotalCount;
        public int _relevesReadCount;

        public string getDeviceId() {
            return _deviceId;
        }

        public void setDeviceId(string deviceId)
        {
            _deviceId = deviceId;
        }

        /// <summary>
        /// Both stay -1 until readReleves sees a gap of at least 15 seconds between two records.
        /// </summary>
        public int _longerCycle=-1;
        public int _shorterCycle=-1;

        public static readonly int version = 4;
        public static readonly int headerSize = 20;

        public BinaryFileType4(byte[] bytes, int offset, string sensor, int[] possibleCycles)
        {
            _deviceId = sensor;
            // setBytes fills the header fields. Its result is not checked here, so a rejected
            // header simply leaves _dataOffset at 0.
            setBytes(bytes, offset);
            _provider = new BinaryFileDataProvider(this);
        }

        /// <summary>
        /// Exploitation des données 
        /// fixe le tableau de données après en avoir extrait l'entête
        /// </summary>
        /// <param name='bytes'>
        /// buffer d'octets
        /// </param>
        /// <param name='offset'>
        /// Debut des données
        /// </param>
        protected bool setBytes(byte[] bytes, int offset)
        {
            _bytes = bytes;
            _beginOffset = offset;
            // readHeader returns the header length relative to offset, so it is made absolute
            // here: offset 100 puts the data at 120.
            _dataOffset = readHeader(_bytes, offset);
            if (_dataOffset > 0)
            {
                _dataOffset = _beginOffset + _dataOffset;
            }
            return _dataOffset > 0;
        }

        /// <summary>
        /// Retourne les enregistrements de ce fichier binaire.
        /// Si non lu, le contenu du fichier est lu et converti au besoin.
        /// 
        /// A partir de la version 5,
        /// les valeurs sont converties pour chaque unité de mesure en-tête par l'utilisateur.
        /// </summary>
        /// <returns>
        /// The releves.
        /// </returns>
        public IMeasurement[] getRecords()
        {
            if (_measurements == null)
            {
                if (_bytes != null)
                {
                    readReleves(_bytes, _dataOffset);
                } 
            }
            // Clearing the buffer means parsing happens at most once; later calls only return the
            // cached array.
            _bytes = null;

            return _measurements;
        }

        /// <summary>
        /// Returns an object providing data for this data file
        /// according to its version
        /// </summary>
        /// <returns>
        /// DataProvider
        /// </returns>
        public IDataProvider getProvider()
        {
            return _provider;
        }

        public int getVersion()
        {
            return version;
        }

        public int getHeaderSize()
        {
            return headerSize;
        }

        public void setPossibleCycles(int[] possibleCycles)
        {
            _possibleCycles = possibleCycles;
        }

        public bool isInPossibleCycles(double cycle)
        {
            // Only whole-second intervals qualify: 60.0 passes and 59.5 is rejected. With no list
            // set, any whole number is accepted.
            if (cycle != (int)cycle) return false;
            if (_possibleCycles == null)
            {
                return true;
            }
            return Array.IndexOf(_possibleCycles, (int)cycle) >= 0;
        }

        public bool canBeAsync()
        {
            return true;
        }

        public int getReleveVersion()
        {
            return _releveVersion;
        }

        public int getReleveSize()
        {
            return _releveSize;
        }

        public uint getReleveMax()
        {
            return _releveMax;
        }

        public uint getReleveCount()
        {
            return _releveCount;
        }

        public DateTime getCreationDate()
        {
            return _creationDate;
        }

        public uint geReleveTotalCount()
        {
            return _releveTotalCount;
        }

        public  int getLongerCycle()
        {
            return _longerCycle;
        }

        public int getShorterCycle()
        {
            return _shorterCycle;
        }

        public int getRelevesReadCount()
        {
            return _relevesReadCount;
        }

        public int readHeader(byte[] bytes, int offset)
        {
            // After offset, the buffer must hold more than the 20 header bytes, and the first byte
            // must equal version 4. Otherwise 0 signals a rejected header.
            if (bytes == null || offset + headerSize >= bytes.Length)
            {
                return 0;
            }
            if (bytes[offset] != version)
            {
                return 0;
            }
            try
            {
                // After the version byte the layout is: record version (1 byte), record size (2),
                // max records (4), record count (4), creation timestamp (4), total count (4).
                _releveVersion = bytes[offset + 1];
                _releveSize = Utilities.getInt16(bytes, offset + 2);
                _releveMax = (uint)(Utilities.getInt32(bytes, offset + 4) & 0xffffffff);
                _releveCount = (uint)(Utilities.getInt32(bytes, offset + 8) & 0xffffffff);
                _creationDate = Utilities.getDateTimestamp(bytes, offset + 12);
                _releveTotalCount = (uint)(Utilities.getInt32(bytes, offset + 16) & 0xffffffff);
            }
            catch
            {
                // Any read failure also rejects the header by returning 0.
                return 0;
            }

            return headerSize;
        }

        public IMeasurement[] readReleves(byte[] bytes, int offset)
        {
            IMeasurement[] _releves = null;

            // Array size is the header count bounded by the complete slots left in the buffer, so
            // a count larger than the data cannot overrun the array.
            _releves = new IMeasurement[boundRecordCount(_releveCount, bytes.Length, offset, _releveSize)];
            DateTime previousDate = DateTime.MinValue;
            _relevesReadCount = 0;
            // Records are read in file order, one slot of _releveSize bytes each.
            for (int i = offset; i < bytes.Length; i += _releveSize)
            {
                // ignore incomplete last releve
                if ((i - offset) / _releveSize >= _releveCount) break;
                if (i + _releveSize > bytes.Length) break;
                // Only complete slots reach this read.
                DateTime date = Utilities.getDateTimestamp(bytes, i);
                if (previousDate > DateTime.MinValue)
                {
                    // The gap is taken in file order, so a record older than its predecessor gives
                    // a negative gap, which updateCycles ignores.
                    updateCycles(date - previousDate);
                }
                previousDate = date;
                // The payload starts right after the 4-byte timestamp.
                _releves[_relevesReadCount++] = createReleve(bytes, i + 4, date);
            }
            // The sort is stable, so records with equal timestamps keep their file order.
            Utilities.InsertionStableSort(_releves, Measurement.DateCompare);
            _measurements = _releves;

            return _releves;
        }

        private static uint boundRecordCount(uint count, int dataLength, int offset, int recordSize)
        {
            if (recordSize <= 0 || offset >= dataLength) return 0;
            // Whole slots only: 25 bytes left with 10-byte records gives 2 slots.
            long slots = ((long)dataLength - offset) / recordSize;
            return count < slots ? count : (uint)slots;
        }

        public void updateCycles(TimeSpan ts)
        {
            // Gaps under 15 seconds, including negative ones, are ignored.
            if (ts.TotalSeconds < 15) return;
            if (isInPossibleCycles( ts.TotalSeconds))
            {
                // The longest cycle only grows with gaps that pass isInPossibleCycles, while the
                // shortest takes any gap of 15 seconds or more. For example, gaps 60, 600 and 45
                // with possible cycles {60, 600} give longer 600 and shorter 45.
                if (ts.TotalSeconds > _longerCycle)
                {
                    _longerCycle = (int)ts.TotalSeconds;
                }
            }
            if (_shorterCycle < 0 || ts.TotalSeconds < _shorterCycle)
            {
                _shorterCycle = (int)ts.TotalSeconds;
            }
        }

        public IDataTypeProbe[] getDataTypes(string sensorType)
        {
            // Each record version maps to a fixed list of data types; any other version yields
            // null.
            if (_releveVersion == 1)
            {
                return Measurement.frameDataTypes;
            }
            if (_releveVersion == 2)
            {
                return Measurement.ovDataTypes;
            }
            if (_releveVersion == 3)
            {
                return Measurement.heightDataTypes;
            }
            if (_releveVersion == 4)
            {
                return Measurement.heightTempDataTypes;
            }
            return null;
        }

        public int getDataIndice(IDataTypeProbe dt,string sensorType)
        {
            return Array.IndexOf(getDataTypes(sensorType), dt);
        }

        public IMeasurement createReleve(byte[] bytes, int offset, DateTime date)
        {
            if (_releveVersion == 1)
            {
                // Version 1 keeps the whole payload as raw bytes, which is the record size minus
                // the timestamp: a 12-byte record gives 8 bytes.
                byte[] bytesv = new byte[_releveSize - 4];
                Array.Copy(bytes, offset, bytesv, 0, _releveSize - 4); 
                return new Measurement(date, _provider, bytesv);
            }
            if (_releveVersion == 2)
            {
                // Version 2 keeps a single flag, true for any non-zero first byte.
                return new Measurement(date, _provider, bytes[offset] != 0);
            }
             if (_releveVersion == 3)
            {
                int height = Utilities.getInt16(bytes, offset);
                return new Measurement(date, _provider, (double)height);
            }
            if (_releveVersion == 4)
            {
                // Version 4 reads two 16-bit values. The second is a temperature in hundredths, so
                // 2150 becomes 21.5.
                double height = Utilities.getInt16(bytes, offset);
                double temperature = Utilities.getInt16(bytes, offset + 2) / 100.0f;
                return new Measurement(date, _provider, height,temperature);
            }
            // Any other version gives null, which readReleves stores in the records array as is.
            return null;
        }

        public long getSize()
        {
            // Returns the byte span from the start of the header to the end of the declared
            // records: begin 0, data offset 20 and 100 records of 8 bytes give 820.
            if (_bytes == null) return 0;
            if (_bytes.Length == 0) return 0;
            if (_dataOffset == 0)
            {
                _dataOffset = readHeader(_bytes, _beginOffset);
            }
            if (_dataOffset == 0) return 0;
            return _dataOffset + _releveCount * _releveSize - _beginOffset;
        }
    }
}
