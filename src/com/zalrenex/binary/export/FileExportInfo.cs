/*
 * Wraps one sensor's data file for export and loads it lazily: the raw bytes, the header infos and
 * the decoded measurements are each read on first request and then cached. A file built from a
 * FakeBinaryFile starts with its measurements and header already set and has no path. Read
 * failures are caught and recorded in _errorReading, and once a code is set, later reads skip the
 * disk. When the decoded data hold an echo frame, each measurement is replaced by one that spreads
 * the frame over thirteen separate values, and getDataTypes reports the thirteen matching probes.
 * Setting compression or a time offset drops the cached measurements so the next read uses the new
 * settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.zalrenex.binary.datafile;
using com.zalrenex.welrilio.model;

namespace com.zalrenex.binary.export
{
    public class FileExportInfo :
        IExportElement, IComparable
    {
        private ISensorExportInfos _exportInfos;
        private string _filePath;
        private byte[] _fileContent;
        private IMeasurement[] _statements;
        private IBinaryFile _binaryFile;
        private bool _isExtraData;
        private RecordsCompressionType _compressType = RecordsCompressionType.NONE;
        private DateTime _compressWaitedEndTime = DateTime.MinValue;
        private long _timeOffset = 0;
        private int _longerCycle = 0;
        private int _shorterCycle = 0;
        /// <summary>
        /// Thirteen probes, one for each value that getStatements takes out of an echo frame, in
        /// the same order.
        /// </summary>
        protected IDataTypeProbe[] _explodedFrameDatatypes = DataTypeProbe.fromIdsProbes(new int[] { 2, 2, 65, 2, 2, 2, 65, 2, 12, 2, 2, 2, 2 }, new int[] { 0, 1, 0, 2, 3, 4, 1, 5, 0, 6, 7, 8, 9 });

        protected int _errorReading = 0; //1 - No File, 2 - Error reading File Info, 3 - Error reading file datas

        protected Dictionary<string, string> _informations;

        public FileExportInfo(ISensorExportInfos exportInfos, string filePath)
        {
            _exportInfos = exportInfos;
            _filePath = filePath;
        }

        public FileExportInfo(ISensorExportInfos exportInfos, string filePath, bool isExtraData)
        {
            _exportInfos = exportInfos;
            _filePath = filePath;
            _isExtraData = isExtraData;
        }

        /// <summary>
        /// The measurements are read from the given file at once and the path stays null, so
        /// setCompressData and setTimeOffset never discard them.
        /// </summary>
        public FileExportInfo(ISensorExportInfos exportInfos, FakeBinaryFile binaryFile, bool isExtraData, int shorterCycle, int longerCycle)
        {
            _exportInfos = exportInfos;
            _filePath = null;
            _fileContent = null;
            _binaryFile = binaryFile;
            _isExtraData = isExtraData;
            _statements = binaryFile.readReleves(null, 0);
            _shorterCycle = shorterCycle;
            _longerCycle = longerCycle;
        }

        public void setCompressData(RecordsCompressionType type, DateTime endDate)
        {
            _compressType = type;
            this._compressWaitedEndTime = endDate;

            // Only measurements read from a path are dropped, because only those can be read
            // again; the cached text is cleared too, since it contains data dates.
            if (_statements != null && _filePath != null)
            {
                _statements = null;

                _toString = null;
            }
        }

        public void setTimeOffset(long secondsOffset)
        {
            _timeOffset = secondsOffset;

            if (_statements != null && _filePath != null)
            {
                _statements = null;

                _toString = null;
            }
        }

        public string getFilePath()
        {
            return _filePath;
        }

        public byte[] getFileContent()
        {
            // Read once and cached. While an error code is set and nothing has been read yet, the
            // content stays null. On failure an empty array is cached and code 1 is recorded
            // unless an earlier code exists.
            if (_fileContent == null)
            {
                try
                {
                    if (_errorReading == 0)
                        _fileContent = File.ReadAllBytes(_filePath);
                }
                catch
                {
                    _fileContent = new byte[0];
                    if (_errorReading == 0)
                        _errorReading = 1;
                }
            }
            return _fileContent;
        }

        public IMeasurement[] getStatements()
        {
            if (_statements == null)
            {
                try
                {
                    if (_errorReading == 0)
                    {
                        DateTime real;
                        // Besides the measurements, the reader fills _longerCycle and
                        // _shorterCycle through out parameters, and decodes using the compression
                        // type, its expected end time and the offset in seconds.
                        _statements = BinaryFiles.readBinaryFile(getFileContent(), 0, _compressType, _compressWaitedEndTime, _timeOffset,  null, out real, out _longerCycle, out _shorterCycle, _exportInfos.getSensorSn());

                        if (_statements != null && _statements.Length > 0)
                        {
                            // Only the first measurement's data types are searched, and the index
                            // found there is used for every measurement.
                            int index = Array.IndexOf(_statements[0].getDataTypes(), DataTypes.ECHO);
                            if (index > -1)
                            {
                                IMeasurement[] newStatements = new IMeasurement[_statements.Length];
                                IDataProvider original = _statements[0].getDataProvider();
                                SimpleDataProvider provider = null;
                                if (original != null)
                                {
                                    // The new provider keeps the original's name, device and dates
                                    // but lists the exploded probes, and it receives the
                                    // newStatements array before the loop fills it.
                                    provider = new SimpleDataProvider(original.getName(), original.getDevice(), _explodedFrameDatatypes, newStatements, original.getRetrievalDate(), original.getFileCreatedDate());
                                }
                                else
                                {
                                    provider = new SimpleDataProvider(_explodedFrameDatatypes, newStatements);
                                }

                                for (int i = 0; i < newStatements.Length; i++)
                                {
                                    EchoInfo echo = new EchoInfo((byte[])_statements[i].getValueAsObject(index));
                                    echo.setSensorName(getSensorSn());
                                    // The thirteen values must stay in the order of
                                    // _explodedFrameDatatypes, because a value's position decides
                                    // which probe it belongs to.
                                    IMeasurement m = new Measurement(_statements[i].getTime(), provider, new object[] {echo.getBruit(), echo.getDecallageEchelle(), echo.getFrame(), echo.getHertz(), echo.getNbPoints(), echo.getNbPulses(), echo.getPoints(), echo.getResolution(), echo.getTemp(), echo.getPower(), echo.getSeuilIntegration(), echo.getTypeIntegration(), echo.getNbIntegration()} );
                                    newStatements[i] = m;
                                }

                                _statements = newStatements;
                            }
                        }
                    }
                }
                catch
                {
                    // A decoding failure leaves an empty result and records code 3 unless an
                    // earlier code exists. If a code was already set before the call, no read is
                    // tried and null is returned.
                    _statements = new IMeasurement[0];
                    if (_errorReading == 0)
                        _errorReading = 3;
                }
            }
            return _statements;
        }

        public int getLongerCycle()
        {
            // Called for its side effect: the cycle values are filled only when the measurements
            // are read.
            getStatements();
            return _longerCycle;
        }

        public int getShorterCycle()
        {
            getStatements();
            return _shorterCycle;
        }

        public IBinaryFile getFileInfos()
        {
            // A header given at construction, or found earlier, is returned without touching the
            // disk.
            if (_binaryFile != null)
                return _binaryFile;

            try
            {
                if (_errorReading == 0)
                {
                    // A missing file records code 1; otherwise the header is read from the path,
                    // or from bytes already loaded so the file is not read a second time.
                    if (!File.Exists(_filePath))
                        _errorReading = 1;
                    else if (_fileContent == null)
                        _binaryFile = BinaryFiles.getFileInfos(_exportInfos.getSensorSn(), _filePath);
                    else
                        _binaryFile = BinaryFiles.getFileInfos(_exportInfos.getSensorSn(), _fileContent, 0);
                }
            }
            catch
            {
                // 1 << 1 is 2. It is recorded when no code is set or when the code is 3, so a
                // header failure replaces a data failure but keeps a missing-file code.
                if (_errorReading == 0 || _errorReading > 2)
                    _errorReading = 1 << 1;
            }

            // Falls back to an empty fake file and caches it, so callers get an object with no
            // measurements instead of null.
            if (_binaryFile == null)
                _binaryFile = new FakeBinaryFile(new IMeasurement[] {});

            return _binaryFile;
        }

        public bool IsExtraData()
        {
            return _isExtraData;
        }

        /**
         * 1 - No File, 2 - Error reading File Info, 3 - Error reading file datas
         * @return
         */
        public int getError()
        {
            return _errorReading;
        }

        public DateTime getCreationDate()
        {
            if (getFileInfos() == null)
                return DateTime.MinValue;
            return getFileInfos().getCreationDate();
        }

        public DateTime getFirstDataDate()
        {
            {
                if (getStatements() == null || getStatements().Length == 0)
                    return DateTime.MinValue;
                return getStatements()[0].getTime();
            }
        }

        public DateTime getLastDataDate()
        {
            if (getStatements() == null || getStatements().Length == 0)
                return DateTime.MinValue;
            return getStatements()[getStatements().Length - 1].getTime();
        }

        public IDataTypeProbe[] getDataTypes()
        {
            if (getFileInfos() == null)
                return null;

            IDataTypeProbe[] result = getFileInfos().getDataTypes(_exportInfos.getSensorSn());

            // Mirrors getStatements: an echo file's header starts with the echo type, but its
            // measurements carry the thirteen exploded values.
            if (result.Length > 0 && result[0].isSameDataType(DataTypes.ECHO))
            {
                return _explodedFrameDatatypes;
            }

            return result;
        }

        public int getDataIndice(IDataTypeProbe dtp)
        {
            IDataTypeProbe[] dataTypes = getDataTypes();
            if (dataTypes == null)
                return -1;
            // Matching relies on the probes' Equals, and -1 is returned when the probe is absent.
            return Array.IndexOf(dataTypes, dtp);
        }

        public int CompareTo(object obj)
        {
            // Objects that are not export elements sort before this one.
            if (!(obj is IExportElement))
                return 1;
            return Compare(this, (IExportElement)obj);
        }

        public String getSensorName()
        {
            return _exportInfos.getSensorName();
        }

        public String getSensorSn()
        {
            return _exportInfos.getSensorSn();
        }

        public ulong getSensorId()
        {
            return _exportInfos.getSensorId();
        }

        public int getSensorUid()
        {
            return _exportInfos.getUniqueId();
        }

        public Dictionary<string, string> getInformations()
        {
            return _informations;
        }

        public void setInformations(Dictionary<string, string> informations)
        {
            _informations = informations;
        }

        public ISensorExportInfos getSensorExportInfos()
        {
            return _exportInfos;
        }

        public static int Compare(IExportElement x, IExportElement y)
        {
            // A null element sorts before any other and two nulls are equal; all others compare by
            // creation date.
            if (x == null)
                return y == null ? 0 : -1;
            if (y == null)
                return 1;
            return x.getCreationDate().CompareTo(y.getCreationDate());
        }

        string _toString = null;
        public override string ToString()
        {
            // The text is cached, and building it reads both the header and the measurements.
            if (_toString != null)
                return _toString;

            string name = string.Empty;
            if (getFileInfos() != null)
            {
                for (int i = 0; i < getFileInfos().getDataTypes(getSensorSn()).Length; i++)
                {
                    name += getFileInfos().getDataTypes(getSensorSn())[i];
                }
            }


            // Data type names are joined without separators, directly after the serial number.
            _toString = getSensorSn() + name + " le " + Path.GetFileName(_filePath) + " créé le " + getCreationDate() + " avec des données du " + getFirstDataDate() + " au " + getLastDataDate();
            return _toString;
        }
    }
}
