/*
 * Parses a version-5 sensor file. After fixed fields, its header declares a list of data
 * descriptors that fix each record's layout, size and value types. The constructor parses the
 * header through setBytes. Later, getRecords reads the records once, caches them and releases the
 * buffer; any parse failure becomes an empty result. Records sit in a ring of slots starting at
 * the oldest one. In cyclic files, dates are computed from the creation date and the cycle;
 * otherwise they come from a leading date field, gap frequencies choose the cycles, and
 * out-of-order dates trigger a sort.
 */
using System;
using System.Collections.Generic;

using com.zalrenex.units;

namespace com.zalrenex.binary.datafile
{
    /// <summary>
    /// Fichier binaire contenant des données de capteur ambiance.
    /// 
    /// A partir de la version 5, des fichier peuvent contenir des types déclarativement
    /// dynamiques (à la différence des version précédentes)
    /// 
    /// Les versions préecédentes sont gérées par BinaryFileType4
    /// 
    /// </summary>
    public class BinaryFileType5 : IBinaryFile
    {
        public static readonly int version = 5;
        public static readonly int headerSize = 34;

        protected byte[] _bytes;
        /// <summary>
        /// _beginOffset is where the header starts in the buffer. _dataOffset is the absolute
        /// offset of the first record after the descriptors, or 0 when the header was rejected.
        /// </summary>
        protected int _beginOffset, _dataOffset;
        protected IMeasurement[] _measurements;
        protected BinaryFileDataProvider _provider;

        protected string _deviceId;

        protected int[] _possibleCycles;

        protected int _releveSize;
        protected uint _releveMax, _releveCount;
        protected DateTime _creationDate;
        protected int _relevesReadCount;
        /// <summary>
        /// Number of data descriptors that follow the fixed header.
        /// </summary>
        protected uint _nData;
        /// <summary>
        /// Sampling period in milliseconds. The values 0 and 0xFFFFFFFF both mean the file is not
        /// cyclic.
        /// </summary>
        protected uint _cycle;

        protected uint _releveOlder; // offset of the newest (older) releve
        protected uint _releveLastShift; // identifier of the newest (older) releve

        /// <summary>
        /// One descriptor per data item, in the order its bytes appear in each record.
        /// _usedDataTypesInfos caches what getUsedDataTypes builds from these descriptors.
        /// </summary>
        protected IDataInfos[] _dataInfos;
        protected byte[] _usedDataInfos;
        protected IDataTypeProbe[] _usedDataTypesInfos;
        public string getDeviceId()
        {
            return _deviceId;
        }
        /// <summary>
        /// Informations d'entête d'un type de donnée utile
        /// </summary>
        public class DataInfos : IDataInfos
        {
            /// <summary>
            /// Each descriptor takes 3 bytes: a data id byte, then a 16-bit data size.
            /// </summary>
            public static readonly int dataInfosSize = 3;
            public byte _dataId;
            public int _dataSize;
            public byte _probe;
            public DataInfos(byte[] bytes, int offset)
            {
                // At least one byte must lie past the descriptor. Otherwise the ArgumentException
                // is caught by readHeader, which then rejects the whole header.
                if (bytes == null || offset + dataInfosSize >= bytes.Length)
                {
                    throw new ArgumentException();
                }
                _dataId = bytes[offset];
                // The mask keeps sizes above 32767 positive.
                _dataSize = Utilities.getInt16(bytes, offset + 1) & 0xffff;
                // The probe index is assigned afterwards by readHeader.
                _probe = 0;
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
            public void setProbe(byte probe)
            {
                _probe = probe;
            }
        }
        protected int _longerCycle = -1;
        protected int _shorterCycle = -1;

        /// <summary>
        /// Maps a gap in whole seconds to the number of times it occurred between consecutive
        /// records.
        /// </summary>
        private Dictionary<int, int> _existingCycles = new Dictionary<int, int>();
        public BinaryFileType5(byte[] bytes, int offset,int[] possibleCycles)
        {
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
                    // A failure is logged and replaced by an empty array, so callers never see the
                    // exception. readReleves may already have set that empty array before
                    // rethrowing.
                    try {
                        readReleves(_bytes, _dataOffset);
                    }
                    catch ( Exception ex)
                    {
                        System.Diagnostics.Trace.TraceWarning("Remplacement des donnée lues par un tableau vide", ex);
                        _measurements = new IMeasurement[0];   
                    }
                }
                // The buffer is cleared whether or not parsing succeeded, so later calls only
                // return the cached array.
                _bytes = null;
            }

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

        public virtual int getVersion()
        {
            return version;
        }

        public virtual int getHeaderSize()
        {
            return headerSize;
        }

        public void setPossibleCycles(int[] possibleCycles)
        {
            _possibleCycles = possibleCycles;
        }

        public bool isInPossibleCycles(double cycle)
        {
            if (cycle != (int)cycle) return false;
            if (_possibleCycles == null)
            {
                return true;
            }
            return Array.IndexOf(_possibleCycles, (int)cycle) >= 0;
        }

        public int getReleveVersion()
        {
            return 0;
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

        public bool canBeAsync()
        {
            return true;
        }

        public bool isCyclic()
        {
            return ( _cycle != 0xffffffff) && ( _cycle != 0);
        }

        public IDataTypeProbe[] getUsedDataTypes()
        {
            if (_usedDataTypesInfos == null)
            {
                int offsetSimple = 0;
                // In a non-cyclic file whose first descriptor is a date, that date is the record
                // timestamp and is left out of the types. For example, descriptors date,
                // temperature and humidity give two types. createReleve skips the same descriptor,
                // so indices from getDataIndice match the measurement values.
                if (!isCyclic() && _dataInfos.Length > 0 && _dataInfos[0] != null && _dataInfos[0].getDataId() == (byte)ProbeInfos.DataIdDefs.ELEMENT_DATE)
                {
                    _usedDataTypesInfos = new IDataTypeProbe[_dataInfos.Length - 1];
                    offsetSimple = 1;
                }
                else
                {
                    _usedDataTypesInfos = new IDataTypeProbe[_dataInfos.Length];
                }
                for (int i = 0; i < _usedDataTypesInfos.Length; ++i)
                {
                    // A null descriptor leaves a null slot.
                    if (_dataInfos[i + offsetSimple] != null)
                    {
                        _usedDataTypesInfos[i] = DataTypeProbe.get(_dataInfos[i + offsetSimple].getDataId(), _dataInfos[i + offsetSimple].getProbe());
                    }
                }
            }

            return _usedDataTypesInfos;
        }

        public virtual int readHeader(byte[] bytes, int offset)
        {
            if (bytes == null || offset + headerSize >= bytes.Length)
            {
                return 0;
            }
            // getVersion is virtual, so a derived class can accept its own version byte with the
            // same layout.
            if (bytes[offset] != getVersion())
            {
                return 0;
            }
            try
            {
                // The layout is: version (1 byte), device id (8), descriptor count (1), cycle (4),
                // max records (4), record count (4), oldest slot (4), last shift (4), creation
                // timestamp (4), for 34 bytes in total.
                ++offset;
                _deviceId = Utilities.getIdCapteur(bytes, offset);
                offset += 8; // device identifier 
                _nData = bytes[offset++];
                _cycle = (uint)(Utilities.getInt32(bytes, offset) & 0xffffffff);
                offset += 4;
                _releveMax = (uint)(Utilities.getInt32(bytes, offset) & 0xffffffff);
                offset += 4;
                _releveCount = (uint)(Utilities.getInt32(bytes, offset) & 0xffffffff);
                offset += 4;
                _releveOlder = (uint)(Utilities.getInt32(bytes, offset) & 0xffffffff);
                offset += 4;
                _releveLastShift = (uint)(Utilities.getInt32(bytes, offset) & 0xffffffff);
                offset += 4;
                _creationDate = Utilities.getDateTimestamp(bytes, offset);
                offset += 4;
                _dataInfos = new IDataInfos[_nData];
                int dataInfosSize = 0;
                _releveSize = 0;
                Dictionary<int,byte> _probesCounters = null;
                for (int i = 0; i < _nData; ++i)
                {
                    // newDataInfos is virtual, so a derived class can supply its own descriptor
                    // format. The record size is the sum of all data sizes.
                    IDataInfos di = newDataInfos(bytes, offset);
                    _dataInfos[i] = di;
                    offset += di.getDataInfosSize();
                    dataInfosSize += di.getDataInfosSize();
                    _releveSize += di.getDataSize();
                    // Repeated data ids get successive probe numbers, so two temperature
                    // descriptors get probes 0 and 1; DataTypeProbe.get uses the probe to tell
                    // them apart.
                    if (di is DataInfos)
                    {
                        if (_probesCounters == null)
                        {
                            _probesCounters = new Dictionary<int,byte>();
                        }
                        byte ptype;
                        if (!_probesCounters.TryGetValue(di.getDataId(), out ptype))
                        {
                            ptype = 0;
                        }
                        _probesCounters[di.getDataId()] = (byte)(ptype + 1);
                        ((DataInfos)di).setProbe(ptype);
                    }
                }
                if (isCyclic())
                {
                    // The cycle is stored in milliseconds, but both cycles are kept in seconds, so
                    // 60000 gives 60.
                    _shorterCycle = _longerCycle = (int)_cycle / 1000;
                }
                else if (BinaryFiles.NEVER_TRUST_STATEMENTS_COUNT || _releveCount==0 || _releveCount==0xFFFFFFFFu)
                {
                    // The count is instead derived from the bytes after the descriptors: 1000
                    // bytes with 10-byte records gives 100. A zero record size throws here, and
                    // the header is rejected.
                    _releveCount =  (uint)((bytes.Length-offset)/ _releveSize);
                }
                // The returned length includes the descriptors: three descriptors give 34 + 9 =
                // 43.
                return headerSize + dataInfosSize;
            }
            catch
            {
                return 0;
            }
        }

        protected virtual IDataInfos newDataInfos(byte[] bytes, int offset)
        {
            return new DataInfos(bytes, offset);
        }

        public IDataTypeProbe[] getDataTypes(string sensorType)
        {
            return getUsedDataTypes();
        }

        public int getDataIndice(IDataTypeProbe dt, string sensorType)
        {
            return Array.IndexOf(getDataTypes(sensorType), dt);
        }

        public interface IDataInfos 	{
            int getDataInfosSize();

            byte getDataId();

            int getDataSize();

            byte getProbe();
        }

        public interface IDataInfosSetProbe : IDataInfos 	{
            void setProbe(byte probe);
        }


        public virtual IMeasurement[] readReleves(byte[] bytes, int offset)
        {
            IMeasurement[] _releves = null;
            _relevesReadCount = 0;

            _releves = new IMeasurement[boundRecordCount(_releveCount, bytes.Length, offset, _releveSize)];
            DateTime previousDate = DateTime.MinValue;
            bool timeMiss = false;

            if (_releveCount > 0)
            {
                // Reading starts at the oldest slot of the ring, at byte offset slot times record
                // size.
                uint i = (uint)(_releveOlder * _releveSize);
                for (int c = 0; c < _releveCount; ++c)
                {
                    if (isCyclic())
                    {
                        // A cyclic date is the creation date plus (c + last shift) cycles. With a
                        // 60000 ms cycle and a shift of 10, the first record falls 600 seconds
                        // after creation.
                        DateTime date = _creationDate.AddMilliseconds( (c + _releveLastShift)*_cycle );
                        try
                        {
                            _releves[c] = createReleve(bytes, (int)(offset + i), date);
                        }
                        catch( Exception )
                        {
                            // A failing record stops the loop and leaves the later entries null.
                            break;
                        }
                    }
                    else
                    {
                        // On ignore le dernier
                        if (offset + i + _releveSize > bytes.Length && (c >= _releveCount - 3 && _releveOlder == 0))
                        {
                            // A record that runs past the buffer is dropped, together with all
                            // later ones, only when it is among the last three and the ring has
                            // not wrapped (oldest slot 0). The array is then cut to the c records
                            // already read.
                            IMeasurement[] newReleves = new IMeasurement[c];
                            Array.Copy(_releves, newReleves, newReleves.Length);
                            _releves = newReleves;
                            break;
                        }
                        try
                        {
                            DateTime date;
                            // Without a leading date field, every record gets the creation date.
                            if (_dataInfos[0].getDataId() == (byte)ProbeInfos.DataIdDefs.ELEMENT_DATE)
                            {
                                date = Utilities.getDateTimestamp(bytes, (int)(offset + i));
                            }
                            else
                            {
                                date = _creationDate;
                            }
                            // A date earlier than its predecessor marks the sequence as unsorted,
                            // so it is sorted at the end.
                            if (previousDate > date)
                            {
                                timeMiss = true;
                            }
                            if (previousDate > DateTime.MinValue)
                            {
                                updateCycles(date - previousDate);
                            }

                            previousDate = date;
                            _releves[c] = createReleve(bytes, (int)(offset + i), date);
                        }
                        catch (Exception)
                        {
                            // Any failure leaves an empty result before the exception goes back to
                            // getRecords.
                            _measurements = new IMeasurement[0];
                            throw;
                        }
                    }
                    i += (uint)_releveSize;
                    // The offset wraps to slot 0 after the last of _releveMax slots: with 100
                    // slots of 10 bytes, offset 1000 becomes 0.
                    if (i >= _releveMax * _releveSize)
                    {
                        i = 0;
                    }
                }
            }
            if (!isCyclic())
            {
                int maxCount = 0, secondCount=0;
                int maxCycle = -1, secondCycle = -1;
                // Picks the most frequent gap, and the next most frequent one.
                foreach(var c in _existingCycles)
                {
                    if ( c.Value > maxCount)
                    {
                        secondCount = maxCount;
                        secondCycle = maxCycle;
                        maxCount = c.Value;
                        maxCycle = c.Key;
                    }
                    else if ( c.Value > secondCount)
                    {
                        secondCount = c.Value;
                        secondCycle = c.Key;
                    }
                }
                // The two most frequent gaps are then ordered so the larger one becomes the longer
                // cycle. Counts {60: 50, 300: 10} give longer 300 and shorter 60, which replace
                // the values tracked by updateCycles.
                if ( maxCycle < secondCycle)
                {
                    int t = maxCycle;
                    maxCycle = secondCycle;
                    secondCycle = t;
                    t = maxCount;
                    maxCount = secondCount;
                    secondCount = t;
                }
                _longerCycle = maxCycle;
                // With a single distinct gap, both cycles equal it; with no gap at all, both are
                // -1.
                _shorterCycle = secondCycle < 0 ? maxCycle : secondCycle;
                if (timeMiss)
                {

                    int stc = Environment.TickCount;
                    stc = Environment.TickCount - stc;
                    int sortTicks = Environment.TickCount;
                    // The merge sort reorders the records by date, using the default Measurement
                    // as its comparer.
                    Utilities.IterativeMergeSort(_releves, default(Measurement));
                    sortTicks = Environment.TickCount - sortTicks;
                    System.Diagnostics.Trace.WriteLine("Tri de " + _releves.Length + " en " + stc + " / " + sortTicks);
                }
            }
            _measurements = _releves;

            return _releves;
        }

        private static uint boundRecordCount(uint count, int dataLength, int offset, int recordSize)
        {
            if (recordSize <= 0 || offset >= dataLength) return 0;
            // A partial trailing slot counts here: 25 bytes left with 10-byte records give 3
            // slots.
            long slots = ((long)dataLength - offset + recordSize - 1) / recordSize;
            return count < slots ? count : (uint)slots;
        }

        public void updateCycles(TimeSpan ts)
        {
            // The gap is truncated to whole seconds. Negative gaps and gaps over two days (172800
            // seconds) are neither counted nor tracked.
            int v = (int)ts.TotalSeconds;
            if (v < 0 || v > 60*60*24*2) return ;
            int count;
            if (!_existingCycles.TryGetValue(v, out count))
            {
                count = 0;
            }
            _existingCycles[v] = count + 1;
            // The longer cycle only grows with gaps of at least 15 seconds that pass
            // isInPossibleCycles, while the shorter one accepts any counted gap.
            if ( v >= 15 && isInPossibleCycles(v))
            {
                if (v > _longerCycle)
                {
                    _longerCycle = v;
                }
            }
            if (_shorterCycle < 0 || v < _shorterCycle)
            {
                _shorterCycle = v;
            }
        }

        public virtual object readValue(IDataInfos di, byte[] bytes, int offset)
        {
            int dataSize = di.getDataSize();
            byte dataId = di.getDataId();
            // Decoding depends on the import info registered for the data id; without that info
            // the value is null.
            DataTypeInfo.DataTypeImportInfo dimport = DataTypeManager.Instance.getDataTypeImport(dataId);
            if (dimport != null)
            {
                switch (dimport.Type)
                {
                    case DataTypeInfo.DataTypeImportTypes.ARRAY:
                        byte[] blob = new byte[dataSize];
                        Array.Copy(bytes, offset, blob, 0, dataSize);
                        return blob;
                    case DataTypeInfo.DataTypeImportTypes.BOOLEAN:
                        {
                            double d;
                            // Sizes 2 and 4 read 16- and 32-bit values; any other size reads a
                            // single signed byte.
                            if (dataSize == 2)
                            {
                                d = Utilities.getInt16(bytes, offset);
                            }
                            else if (dataSize == 4)
                            {
                                d = Utilities.getInt32(bytes, offset);
                            }
                            else
                            {
                                d = (sbyte)bytes[offset];
                            }
                            // Any non-zero raw value is true.
                            return d != 0.0;
                        }
                    case DataTypeInfo.DataTypeImportTypes.CHARS:
                        return StringUtilities.get8BitEncoding().GetString(bytes, offset, dataSize);
                    case DataTypeInfo.DataTypeImportTypes.DATE:
                        return Utilities.getDateTimestamp(bytes, offset);
                    case DataTypeInfo.DataTypeImportTypes.REAL:
                        return Utilities.getFloat(bytes, offset);
                    case DataTypeInfo.DataTypeImportTypes.SIGNED:
                        {
                            double d;
                            if (dataSize == 2)
                            {
                                d = Utilities.getInt16(bytes, offset);
                            }
                            else if (dataSize == 4)
                            {
                                d = Utilities.getInt32(bytes, offset);
                            }
                            else
                            {
                                d = (sbyte)bytes[offset];
                            }
                            // Signed raw values are scaled: raw -50 with factor 0.1 and offset 0
                            // gives -5.
                            return d * dimport.Factor + dimport.Offset;
                        }
                    case DataTypeInfo.DataTypeImportTypes.UNSIGNED:
                    case DataTypeInfo.DataTypeImportTypes.FLAGS:
                        {
                            double d;
                            if (dataSize == 2)
                            {
                                // Unsigned reads drop the sign: 0xFFFF gives 65535, not -1.
                                d = Utilities.getInt16(bytes, offset) & 0xffff;
                            }
                            else if (dataSize == 4)
                            {
                                d = (uint)(Utilities.getInt32(bytes, offset) & 0xffffffff);
                            }
                            else
                            {
                                d = bytes[offset];
                            }
                            return d * dimport.Factor + dimport.Offset;
                        }
                }
            }
            return null;
        }

        public virtual IMeasurement createReleve(byte[] bytes, int offset, DateTime date)
        {
            bool cyclic = isCyclic();

            object[] v;
            int shift = 0;
            // A leading date field is skipped by moving the offset past its size, so values start
            // at the second descriptor.
            if ( !cyclic && _dataInfos[0].getDataId() == (byte)ProbeInfos.DataIdDefs.ELEMENT_DATE)
            {
                v = new object[_dataInfos.Length - 1];
                shift = 1;
                offset += _dataInfos[0].getDataSize();
            }
            else
            {
                v = new object[_dataInfos.Length];
            }

            // Values are read back to back in descriptor order, each advancing the offset by its
            // declared size.
            for (int i = offset, c = 0; c < v.Length; ++c)
            {
                v[c] = readValue(_dataInfos[c + shift], bytes, i);
                i += _dataInfos[c + shift].getDataSize();
            }
            return new Measurement(date, _provider, v);
        }

        public long getSize()
        {
            // Returns the byte span from the start of the header, including the descriptors, to
            // the end of the declared records.
            if (_bytes == null) return 0;
            if (_bytes.Length == 0) return 0;
            if (_dataOffset == 0)
            {
                _dataOffset = readHeader(_bytes, _beginOffset);
            }
            if (_dataOffset == 0) return 0;
            return _dataOffset + _releveCount*_releveSize - _beginOffset;
        }
    }
}
