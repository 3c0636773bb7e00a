/*
 * Keeps a per-device index of saved measurement files as a tagged byte stream in memory, which can
 * be loaded from a file and written back to one. The stream is a series of blocks. Each block
 * opens with a name record (tag 0, a length byte, then the UTF-8 name) and is followed by
 * one-byte-tagged records with fixed or counted payloads; a zero-length name marks the general
 * block that holds the time offset. createDic scans the stream once to map each name to where its
 * records start, readTo walks records by skipping their payloads, and readElement combines the two
 * to fetch one value. Writers append at the current stream position, so readElement, createDic and
 * setTimeOffset put the position back or at the end when they finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using com.zalrenex.binary.datafile;
using com.zalrenex.units;


namespace com.zalrenex.welrilio.model
{
    public class SavedDeviceInfos
    {
        //nom et type
        protected const byte MEASURESINFOS_NAME = 0;   /*+Enum*/
        /// <summary>
        /// Payload sizes follow how readTo skips each record: DATATYPES has a count byte then that
        /// many one-byte values, DATATYPES2 has a count byte then four bytes per value, and each
        /// tag from 2 through 8 has exactly four bytes.
        /// </summary>
        protected const byte MEASURESINFOS_DATATYPES = 1;   /*+Enum*/
        /// <summary>
        /// FIRSTMEASURE, LASTMEASURE and RETRIEVALDATE hold four-byte epoch values converted
        /// through ETCU; tags 5 to 7 have no name here but are still skipped as four-byte records.
        /// </summary>
        protected const byte MEASURESINFOS_FIRSTMEASURE = 2;
        protected const byte MEASURESINFOS_LASTMEASURE = 3;
        protected const byte MEASURESINFOS_MEASURESCOUNT = 4;   /*+Flags*/
        /// <summary>
        /// OFFSET is the only eight-byte record, and setTimeOffset writes it into the general
        /// block.
        /// </summary>
        protected const byte MEASURESINFOS_OFFSET = 9;
        protected const byte MEASURESINFOS_RETRIEVALDATE = 8;
        protected const byte MEASURESINFOS_DATATYPES2 = 10;   /*+Enum*/

        /// <summary>
        /// Holds the whole encoded index, and its Position is where addMeasuresInfos appends, so
        /// between calls it is expected to sit at the end.
        /// </summary>
        private MemoryStream _infosStream;
        private String _deviceId;
        /// <summary>
        /// Built lazily by createDic and null until first needed; it maps each block name (a file
        /// extension such as ".007") to the stream offset just after that name, where the block's
        /// records start.
        /// </summary>
        private Dictionary<String, int> _dic;
        /// <summary>
        /// Offset where the general block's records start, or -1 while no general block has been
        /// scanned or created.
        /// </summary>
        protected int _generalPosition = -1;

        public SavedDeviceInfos(String deviceId)
        {
            _infosStream = new MemoryStream();
            _deviceId = deviceId;
        }

        public SavedDeviceInfos(String deviceId, String fileName) : this(deviceId)
        {
            // A missing or unreadable file is ignored and leaves an empty index; after a
            // successful load the position is at the end, so later additions append after the
            // loaded data.
            try
            {
                byte[] tab = File.ReadAllBytes(fileName);

                _infosStream.Write(tab, 0, tab.Length);
            }
            catch (Exception)
            {
            }
        }

        public SavedDeviceInfos(SavedDeviceData deviceData) : this(deviceData.getDeviceId())
        {
            foreach (String s in deviceData.retrieveDataFiles())
            {
                // A data file that cannot be read or parsed is skipped silently, and the remaining
                // files are still indexed.
                try
                {
                    string ext = Path.GetExtension(s);

                    byte[] measure = File.ReadAllBytes(s);
                    // The file's last write time is passed into the MemoryFile.
                    DateTime modifDate = File.GetLastWriteTime(s);

                    MemoryFile mem = new MemoryFile(s, measure, _deviceId, modifDate);
                    IMeasurement[] ms = BinaryFiles.readBinaryFile(measure, 0, out modifDate, _deviceId);

                    addMeasuresInfos(mem, ms, s);
                }
                catch (Exception)
                {
                }
            }
        }

        public int[] getDataTypes(String name)
        {
            // Prefers the DATATYPES2 record of integer ids; if the block has only the one-byte
            // DATATYPES record, each enum value is mapped through DataTypeManager.getDTId; with
            // neither record an empty array is returned rather than null.
            Object res = readElement(name, SavedDeviceInfos.MEASURESINFOS_DATATYPES2);
            if (!(res is int[]))
            {
                DataTypes[] tmp = (DataTypes[])readElement(name, SavedDeviceInfos.MEASURESINFOS_DATATYPES);
                if (tmp == null)
                {
                    return new int[0];
                }
                int[] res2 = new int[tmp.Length];
                for (int i = 0; i < tmp.Length; i++)
                {
                    res2[i] = DataTypeManager.getDTId(tmp[i]);
                }
                return res2;
            }
            return (int[])res;
        }

        /// <summary>
        /// Returns null when the name has no block or the block has no such record.
        /// </summary>
        public DateTime? getFirstMeasure(String name)
        {
            return (DateTime?)readElement(name, SavedDeviceInfos.MEASURESINFOS_FIRSTMEASURE);
        }

        public DateTime? getLastMeasure(String name)
        {
            return (DateTime?)readElement(name, SavedDeviceInfos.MEASURESINFOS_LASTMEASURE);
        }

        public int? getMeasureCount(String name)
        {
            return (int?)readElement(name, SavedDeviceInfos.MEASURESINFOS_MEASURESCOUNT);
        }

        public DateTime? getRetrievalDate(String name)
        {
            return (DateTime?)readElement(name, SavedDeviceInfos.MEASURESINFOS_RETRIEVALDATE);
        }

        /// <summary>
        /// Reads the OFFSET record from the general block, selected by the null name; returns 0
        /// when there is no general block or no offset record.
        /// </summary>
        public long getTimeOffset()
        {
            return ((long?)readElement(null, SavedDeviceInfos.MEASURESINFOS_OFFSET)).GetValueOrDefault();
        }

        public Boolean setTimeOffset(long timeOffset)
        {
            Boolean created = false;
            // The caller's stream position is put back afterwards, or moved past a newly appended
            // block, so reads and appends keep their place.
            int tmpPos = (int)_infosStream.Position;
            // An existing general block is overwritten in place at its first record: the tag and
            // eight bytes replace the nine bytes there, so the block's first record is expected to
            // be the offset, as it is when this method created the block.
            if (_generalPosition >= 0)
            {
                _infosStream.Seek(_generalPosition, SeekOrigin.Begin);
            }
            else
            {
                // With no general block yet, one is appended at the end and its record start is
                // remembered, so later calls overwrite it instead of appending again.
                _infosStream.Seek(0, SeekOrigin.End);
                _infosStream.WriteByte(MEASURESINFOS_NAME); //xx EndDevice
                _infosStream.WriteByte(0); //0 length : general
                _generalPosition = (int)_infosStream.Position;
                created = true;
            }

            _infosStream.WriteByte(MEASURESINFOS_OFFSET);
            // BitConverter uses the machine's byte order, and readElement decodes these bytes the
            // same way with ToInt64.
            byte[] offsetTab = BitConverter.GetBytes(timeOffset);
            _infosStream.Write(offsetTab, 0, 8);

            _infosStream.Position = created ? _infosStream.Length : tmpPos;

            // True means a new general block was appended.
            return created;
        }

        /// <summary>
        /// Keys are the block names (file extensions); the zero-length general block is not among
        /// them.
        /// </summary>
        public IEnumerable<String> getNames()
        {
            createDic();
            return _dic.Keys;
        }

        /// <summary>
        /// Returns the boxed value of the first record tagged element in the named block, or null
        /// when the block or record is absent; a null or empty name selects the general block.
        /// readTo stops at the next name tag, so the search never reads records from the following
        /// block.
        /// </summary>
        protected Object readElement(String name, int element)
        {
            createDic();

            Object res = null;
            int pos = -1;
            if (string.IsNullOrEmpty(name))
            {
                if (_generalPosition < 0) {
                    return null;
                }

                pos = _generalPosition;
            }

            // Names are looked up by extension, as addMeasuresInfos stores them: "m.007" becomes
            // ".007".
            if ((pos >= 0) || (_dic.TryGetValue(Path.GetExtension(name), out pos)))
            {
                int tmp = 255;
                // The caller's position is saved here and restored once the value is read, so
                // later appends still land at the end.
                int tmpPos = (int)_infosStream.Position;
                _infosStream.Seek(pos, SeekOrigin.Begin);
                if (readTo(element))
                {
                    if (element == SavedDeviceInfos.MEASURESINFOS_DATATYPES)
                    {
                        // The count byte gives how many one-byte type values follow: 3 followed by
                        // three bytes gives a three-element DataTypes array.
                        tmp = _infosStream.ReadByte();
                        if (_infosStream.Length < _infosStream.Position + tmp)
                        {
                            throw new Exception("MEASURESINFOS DATATYPES length");
                        }
                        byte[] dtTab = new byte[tmp];
                        if (_infosStream.Read(dtTab, 0, tmp) != tmp)
                        {
                            throw new Exception("MEASURESINFOS DATATYPES length");
                        }
                        DataTypes[] res3 = new DataTypes[tmp];
                        for (int i = 0; i < dtTab.Length; i++)
                        {
                            res3[i] = (DataTypes)dtTab[i];
                        }
                        res = res3;
                    } else if (element == SavedDeviceInfos.MEASURESINFOS_DATATYPES2)
                    {
                        byte[] tab = new byte[4];
                        // Count byte then four bytes per id; a count of 2 needs 8 more bytes in
                        // the stream.
                        tmp = _infosStream.ReadByte();
                        if (_infosStream.Length < _infosStream.Position + tmp * 4)
                        {
                            throw new Exception("MEASURESINFOS DATATYPES2 length");
                        }
                        int[] res2 = new int[tmp];
                        for (int i = 0; i < tmp; i++)
                        {
                            int count = _infosStream.Read(tab, 0, 4);
                            res2[i] = BitConverter.ToInt32(tab, 0);
                            if (count != 4)
                            {
                                throw new Exception("MEASURESINFOS DATATYPES2 length");
                            }
                        }
                        res = res2;
                    }
                    else if (element == SavedDeviceInfos.MEASURESINFOS_OFFSET)
                    {
                        byte[] tab = new byte[8];
                        if (_infosStream.Length < _infosStream.Position + 8)
                        {
                            tab = new byte[4];
                            if (_infosStream.Length < _infosStream.Position + 4)
                            {
                                throw new Exception("MEASURESINFOS length");
                            }
                            if (_infosStream.Read(tab, 0, 4) != 4)
                            {
                                throw new Exception("MEASURESINFOS length");
                            }
                            res = BitConverter.ToInt32(tab, 0);

                        }
                        // The eight bytes are decoded as a long, matching how setTimeOffset
                        // encodes them.
                        if (_infosStream.Read(tab, 0, 8) != 8)
                        {
                            throw new Exception("MEASURESINFOS length");
                        }
                        res = BitConverter.ToInt64(tab, 0);
                    }
                    else if (element == SavedDeviceInfos.MEASURESINFOS_MEASURESCOUNT)
                    {
                        byte[] tab = new byte[4];
                        if (_infosStream.Length < _infosStream.Position + 4)
                        {
                            throw new Exception("MEASURESINFOS length");
                        }
                        if (_infosStream.Read(tab, 0, 4) != 4)
                        {
                            throw new Exception("MEASURESINFOS length");
                        }
                        res = BitConverter.ToInt32(tab, 0);
                    }
                    else if ((element >= SavedDeviceInfos.MEASURESINFOS_FIRSTMEASURE) && (element <= SavedDeviceInfos.MEASURESINFOS_RETRIEVALDATE))
                    {
                        // Tags 2, 3, 5, 6, 7 and 8 reach this branch (4 is handled above); their
                        // four bytes are an epoch value that ETCU.getTimeFromEpoch turns into the
                        // returned value.
                        byte[] tab = new byte[4];
                        if (_infosStream.Length < _infosStream.Position + 4)
                        {
                            throw new Exception("MEASURESINFOS length");
                        }
                        if (_infosStream.Read(tab, 0, 4) != 4)
                        {
                            throw new Exception("MEASURESINFOS length");
                        }
                        res = ETCU.getTimeFromEpoch(BitConverter.ToInt32(tab, 0));
                    }
                }

                _infosStream.Position = tmpPos;
            }

            return res;
        }

        /// <summary>
        /// Advances record by record from the current position. It returns true with the stream
        /// just past the tag when tag id is found, and false at the next name tag (the end of the
        /// current block) or at end of stream. Other records are skipped by their known payload
        /// sizes, and an unknown tag or a payload running past the end throws. Because id is tested
        /// first, readTo(MEASURESINFOS_NAME) finds the next block instead of stopping there.
        /// </summary>
        public Boolean readTo(int id)
        {
            int a;
            while ((a = _infosStream.ReadByte()) >= 0)
            {
                if (a == id)
                {
                    return true;
                }
                else if (a == MEASURESINFOS_NAME)
                {
                    return false;
                }
                else if (a == MEASURESINFOS_DATATYPES || a == MEASURESINFOS_DATATYPES2)
                {
                    // With a count of 3, a DATATYPES2 record skips 12 bytes and a DATATYPES record
                    // skips 3.
                    int tmp = 1;
                    if (a == MEASURESINFOS_DATATYPES2)
                    {
                        tmp = 4;
                    }
                    a = _infosStream.ReadByte();
                    if (_infosStream.Length < _infosStream.Position + tmp * a)
                    {
                        throw new Exception("MEASURESINFOS DATATYPES length");
                    }
                    _infosStream.Seek(tmp * a, SeekOrigin.Current);
                }
                else if (a == MEASURESINFOS_OFFSET)
                {
                    if (_infosStream.Length < _infosStream.Position + 8)
                    {
                        throw new Exception("MEASURESINFOS length");
                    }
                    _infosStream.Seek(8, SeekOrigin.Current);
                }
                else if ((a >= MEASURESINFOS_FIRSTMEASURE) && (a <= MEASURESINFOS_RETRIEVALDATE))
                {
                    if (_infosStream.Length < _infosStream.Position + 4)
                    {
                        throw new Exception("MEASURESINFOS length");
                    }
                    _infosStream.Seek(4, SeekOrigin.Current);
                }
                else
                {
                    throw new Exception("MEASURESINFOS id");
                }
            }
            return false;
        }

        public void createDic()
        {
            // Runs only once, so blocks appended afterwards must be entered into _dic by whoever
            // writes them, as addMeasuresInfos does.
            if (_dic == null)
            {
                byte[] tmp = new byte[255];
                int len, tmp2;
                int tmpPos = (int)_infosStream.Position;
                _dic = new Dictionary<String, int>();
                _infosStream.Seek(0, SeekOrigin.Begin);
                // The bytes 0, 4, '.', '0', '0', '7' at offset 0 map ".007" to 6, the offset of
                // its first record.
                while (readTo(MEASURESINFOS_NAME))
                {
                    len = _infosStream.ReadByte();
                    // A zero-length name is the general block; if several exist, the last one
                    // scanned wins.
                    if (len == 0) {
                        _generalPosition = (int)_infosStream.Position;
                        continue;
                    }
                    tmp2 = _infosStream.Read(tmp, 0, len);
                    if (tmp2 != len) {
                        throw new Exception("MEASURESINFOS NAME length");
                    }
                    // A repeated name keeps the offset of the later block.
                    _dic[Encoding.UTF8.GetString(tmp, 0, tmp2)] = (int)_infosStream.Position;

                }

                _infosStream.Seek(tmpPos, SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// Appends a block for the file's extension at the current stream position and returns
        /// true, or returns false without writing when _dic was already built and contains that
        /// name. The block holds, where available, the data type ids from BinaryFiles.getFileInfos,
        /// the first and last measurement times and the count taken from rels, and the retrieval
        /// date.
        /// </summary>
        public Boolean addMeasuresInfos(MemoryFile measure, IMeasurement[] rels, String fileName)
        {
            if ((_dic != null) && (_dic.ContainsKey(Path.GetExtension(fileName))))
            {
                return false;
            }
            if (_dic == null)
            {
                createDic();
            }

            byte[] name = Encoding.UTF8.GetBytes(Path.GetExtension(fileName));
            _infosStream.WriteByte(MEASURESINFOS_NAME);
            _infosStream.WriteByte((byte)name.Length);
            _infosStream.Write(name, 0, name.Length);
            // The map entry points just past the name, where this block's records begin.
            _dic[Path.GetExtension(fileName)] = (int)_infosStream.Position;

            {
                // If the file description cannot be read, the block is still written, without a
                // data type record.
                try
                {
                    IBinaryFile desc = BinaryFiles.getFileInfos(_deviceId, measure.getContent(), 0);
                    if (desc != null)
                    {
                        IDataTypeProbe[] dt = desc.getDataTypes(_deviceId);
                        if ((dt != null) && (dt.Length > 0))
                        {
                            _infosStream.WriteByte(MEASURESINFOS_DATATYPES2);
                            _infosStream.WriteByte((byte)dt.Length);
                            for (int i = 0; i < dt.Length; i++)
                            {
                                _infosStream.Write(BitConverter.GetBytes(dt[i].getDataType()), 0, 4);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            if (rels != null)
            {
                // First and last times come from the first and last array elements, so rels is
                // taken as already in time order; an empty array writes none of these three
                // records.
                if (rels.Length > 0)
                {
                    _infosStream.WriteByte(MEASURESINFOS_FIRSTMEASURE);
                    name = BitConverter.GetBytes(ETCU.getEpochFromTime(rels[0].getTime()));
                    _infosStream.Write(name, 0, 4);
                    _infosStream.WriteByte(MEASURESINFOS_LASTMEASURE);
                    name = BitConverter.GetBytes(ETCU.getEpochFromTime(rels[rels.Length - 1].getTime()));
                    _infosStream.Write(name, 0, 4);
                    _infosStream.WriteByte(MEASURESINFOS_MEASURESCOUNT);
                    name = BitConverter.GetBytes(rels.Length);
                    _infosStream.Write(name, 0, 4);
                }
            }
            if (measure.getRetrievedDate().HasValue)
            {
                _infosStream.WriteByte(MEASURESINFOS_RETRIEVALDATE);
                name = BitConverter.GetBytes(ETCU.getEpochFromTime(measure.getRetrievedDate().Value));
                _infosStream.Write(name, 0, 4);
            }
            return true;
        }

        /// <summary>
        /// Writes the whole stream whatever its current position, in the form the file-name
        /// constructor loads.
        /// </summary>
        public void writeToFile(String file)
        {
            System.IO.File.WriteAllBytes(file, _infosStream.ToArray());
        }
    }
}
