/*
 * Models recorded device data kept on disk as groups of files that share a 14-character timestamp
 * prefix inside one device directory. SavedDeviceData wraps one recording. It derives the device
 * id and name from the directory, the measure period and count from the file name or the binary
 * size, and the dates and data types from a companion .nfo file, caching most values in nullable
 * fields on first use. Exporting and archiving rename or move files on disk and then update the
 * remembered path. SavedDevice scans a device directory and its "archived" subfolder for
 * recordings and merges their dates and data types, and SavedDeviceDateComparer orders recordings
 * by export state and start date.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace com.zalrenex.welrilio.model
{
    /// <summary>
    /// One recording, identified by the path in _fileName. The other members derive their values
    /// from that path or from files beside it, so any rename or move must also update _fileName.
    /// </summary>
    public class SavedDeviceData : ISavedDeviceData
    {
        /// <summary>
        /// Full path of the recording's anchor file. It changes when setExported renames the file,
        /// when retrieveFilePath adopts a matching .bin file, or when Archive moves the files.
        /// </summary>
        private string _fileName;
        /// <summary>
        /// Owning device. It is null when the one-argument constructor is used.
        /// </summary>
        private SavedDevice _device;
        private String _deviceId;
        /// <summary>
        /// Null means not yet computed. The getters fill both fields lazily, and retrieveInfos
        /// resets _measuresNumber to the count summed from the .nfo file.
        /// </summary>
        private int? _measuresPeriod;
        private int? _measuresNumber;
        private string _deviceName;
        /// <summary>
        /// Loaded or created by retrieveInfos. getTimeOffset treats a null value as an offset of 0.
        /// </summary>
        public SavedDeviceInfos _infos;
        /// <summary>
        /// Aggregated from the .nfo entries by retrieveInfos. When they stay null, the beginning
        /// date falls back to the file name, the retrieval date falls back to the file write time,
        /// and the last date becomes MinValue.
        /// </summary>
        private DateTime? _beginningDate;
        private DateTime? _retrievalDate;
        private DateTime? _lastDate;
        /// <summary>
        /// Concatenated from every .nfo entry, so it can hold duplicates. SavedDevice removes them
        /// when merging.
        /// </summary>
        private int[] _dataTypes;
        /// <summary>
        /// Cache for isArchived. Archive clears it before recomputing.
        /// </summary>
        private bool? _isArchived;
        private IJIDevice _deviceConfig;
        
        
        /// <summary>
        /// Loads the .nfo information immediately. When reached through the two-argument
        /// constructor, this runs before _device is assigned, so getDevice() returns null during
        /// that load.
        /// </summary>
        public SavedDeviceData(string filename)
        {
            _fileName = filename;
            if (_fileName != null)
            {
                getBaseRetrieveFileName();
            }
            retrieveInfos(false);
        }

        public SavedDeviceData(string filename, SavedDevice device) : this(filename)
        {
            _device = device;
        }

        public SavedDevice getDevice()
        {
            return _device;
        }

        public bool isPrnExported()
        {
            return isExported("prn");
        }
        
        public void setPrnExported(bool value)
        {
            setExported(value, "prn");
        }
        
        public bool isFtpExported()
        {
            return isExported("ftp");
        }
        
        public void setFtpExported(bool value)
        {
            setExported(value, "ftp");
        }
        
        public bool isCsvExported()
        {
            return isExported("csv");
        }
        
        public void setCsvExported(bool value)
        {
            setExported(value, "csv");
        }
        

        /// <summary>
        /// Matches "-" + type anywhere in the file name. For type "csv", both "X-csv.cfg" and
        /// "X-csv-prn.cfg" count as exported.
        /// </summary>
        public bool isExported(string type)
        {
            return getFileName().Contains("-" + type);
        }
        
        
        /// <summary>
        /// Adds or removes the "-type" marker in the file stem and keeps the directory and
        /// extension, so "X.cfg" becomes "X-csv.cfg" and back again. Nothing happens when the state
        /// already matches.
        /// </summary>
        public void setExported(bool value, string type)
        {
            if (isExported(type) != value)
            {
                try
                {
                    // retrieveFilePath may itself repoint _fileName to a matching .bin file before
                    // the new name is built. When it finds no file, only the in-memory name
                    // changes.
                    bool fileExists = !String.IsNullOrEmpty(retrieveFilePath());
                    string fileName;
                    if (value)
                    {
                        fileName = Path.GetFileNameWithoutExtension(_fileName) + "-" + type;
                    }
                    else
                    {
                        // Replace strips every occurrence of the marker, not just the last one.
                        fileName = Path.GetFileNameWithoutExtension(_fileName).Replace("-" + type, "");
                    }
                    fileName = Path.Combine(Path.GetDirectoryName(_fileName), fileName + Path.GetExtension(_fileName));
                    if (fileExists)
                    {
                        File.Move(_fileName, fileName);
                    }

                    // This assignment is reached only after the move succeeds. An exception leaves
                    // the old name in place and is swallowed.
                    _fileName = fileName;
                }
                catch
                {
                    // Do nothing
                }
            }
        }

        /// <summary>
        /// Archived recordings sit one level deeper, inside an "archived" subfolder, so the device
        /// directory is the grandparent in that case.
        /// </summary>
        private string getDirectoryDevice()
        {
            if (isArchived())
            {
                return Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(_fileName)));
            }
            return Path.GetFileName(Path.GetDirectoryName(_fileName));
        }

        /// <summary>
        /// The id is the first 16 characters of the device directory name. For
        /// "ABCDEFGHIJKLMNOP-Kitchen" it is "ABCDEFGHIJKLMNOP", and shorter names are returned
        /// whole.
        /// </summary>
        public string getDeviceId()
        {
            if (_deviceId == null)
            {
                _deviceId = getDirectoryDevice();
                if (_deviceId.Length > 16)
                {
                    _deviceId = _deviceId.Substring(0, 16);
                }
            }
            return _deviceId;
        }

        /// <summary>
        /// Expects 14 timestamp characters, then '_' at index 14, then digits.
        /// "yyyyMMddHHmmss_60_1440_" yields 60. Parsing stops at the first non-digit, so no digits
        /// after the '_' gives 0, and names that don't fit the layout also give 0.
        /// </summary>
        public int getMeasuresPeriod()
        {
            if (_measuresPeriod == null)
            {
                string shortFileName = getFileName();
                if ((shortFileName.Length > 14) && (shortFileName[14] == '_'))
                {
                    int periodValue = 0;
                    for (int i = 15; i < shortFileName.Length; i++)
                    {
                        if (shortFileName[i] < '0' || shortFileName[i] > '9')
                        {
                            break;
                        }
                        periodValue *= 10;
                        periodValue += shortFileName[i] - '0';
                    }
                    _measuresPeriod = periodValue;
                }

                if (_measuresPeriod == null)
                {
                    _measuresPeriod = 0;
                }
            }
            return (int) _measuresPeriod;
        }

        /// <summary>
        /// Shares _measuresNumber with getMeasuresNumber and retrieveInfos, so an already summed or
        /// computed count is returned as is.
        /// </summary>
        public int getNewMeasuresNumber()
        {
            #region Extraction of number of measures of a new file

            if (_measuresNumber == null)
            {
                string shortFileName = getFileName();

                // Picks the last file in the recording's group whose name ends in '_', stopping at
                // the first one ending in ".00_". If none matches, the recording's own file name
                // is used.
                foreach (string filePath in retrieveAllFiles())
                {
                    if (filePath.EndsWith("_"))
                    {
                        shortFileName = Path.GetFileName(filePath);
                    }

                    if (filePath.EndsWith(".00_"))
                    {
                        break;
                    }
                }

                // For "yyyyMMddHHmmss_60_1440_" the second '_' is at index 17, and the digits from
                // index 18 give 1440. A name that doesn't end in '_' leaves the count at 0.
                if ((shortFileName.Length > 14) && (shortFileName[14] == '_') && shortFileName.EndsWith("_"))
                {
                    // Starting the search at 15 skips the '_' at index 14 and finds the one after
                    // the period digits.
                    int i = shortFileName.IndexOf('_', 15);
                    if (i > 0)
                    {
                        int measuresNumberValue = 0;
                        for (int k = i + 1; k < shortFileName.Length; k++)
                        {
                            if (shortFileName[k] < '0' || shortFileName[k] > '9')
                            {
                                break;
                            }
                            measuresNumberValue *= 10;
                            measuresNumberValue += shortFileName[k] - '0';
                        }
                        _measuresNumber = measuresNumberValue;
                    }
                }

                if (_measuresNumber == null)
                {
                    _measuresNumber = 0;
                }
            }
            return (int)_measuresNumber;

            #endregion
        }

        /// <summary>
        /// Uses the count from the file name first. When that count is 0 or less, it falls back to
        /// the binary file size: 32 bytes are subtracted and the rest counted at 2 bytes per
        /// measure, so 2080 bytes give (2080 - 32) / 2 = 1024.
        /// </summary>
        public int getMeasuresNumber()
        {
            #region Extraction of number of measures using binary data size

            if (_measuresNumber == null)
            {
                _measuresNumber = getNewMeasuresNumber();

                if (_measuresNumber <= 0)
                {
                    string binaryFileName = retrieveFilePath();

                    if (String.IsNullOrEmpty(binaryFileName))
                    {
                        _measuresNumber = 0;
                    }
                    else
                    {
                        _measuresNumber = (((int)(new FileInfo(binaryFileName).Length)) - 32) / 2;
                    }
                    
                    // Files smaller than 32 bytes give a negative quotient, for example 20 bytes
                    // give -6, which is clamped to 0.
                    if (_measuresNumber < 0)
                    {
                        _measuresNumber = 0;
                    }
                }
            }
            return (int)_measuresNumber;
            #endregion
        }

        /// <summary>
        /// Index 16 is treated as the separator between id and name. "ABCDEFGHIJKLMNOP-Kitchen"
        /// gives "Kitchen", a name of exactly 17 characters gives its first 16, and names of 16
        /// characters or fewer are returned whole.
        /// </summary>
        public string getDeviceName()
        {
            #region Extraction of name of device
            if (_deviceName == null)
            {
                string directory = getDirectoryDevice();
                if (directory.Length > 17)
                {
                    _deviceName = directory.Substring(17);
                }
                else if (directory.Length <= 16)
                {
                    _deviceName = directory;
                }
                else
                {
                    _deviceName = directory.Substring(0, 16);
                }
            }
            return _deviceName;
            #endregion
        }

        /// <summary>
        /// Returns the current path if that file exists. Otherwise it adopts, as the new _fileName,
        /// the first file in the same directory matching the 14-character prefix plus "*.bin". It
        /// returns an empty string when nothing is found.
        /// </summary>
        public string retrieveFilePath()
        {
            #region Calculation of file path from device name (_fileName)
            // As Native Mode Welrilio may change the device name, search _fileName in directory a file with starting characters
            if (File.Exists(_fileName))
            {
                return _fileName;
            }
            string fileToFind = getBaseRetrieveFileName() + ".bin";
            if (fileToFind.Length == 0)
            {
                return string.Empty;
            }
            // When several files match, the one used is whichever Directory.GetFiles lists first.
            string[] filesInDirectory = Directory.GetFiles(Path.GetDirectoryName(getFilePath()), fileToFind);
            if ((filesInDirectory != null) && (filesInDirectory.Length > 0))
            {
                _fileName = filesInDirectory[0];
                return _fileName;
            }
            return string.Empty;
            #endregion
        }

        /// <summary>
        /// Pass force to reload even when infos are already cached.
        /// </summary>
        public void retrieveInfos(bool force)
        {
            #region Loading of device informations from file
            if ((_infos == null) || force)
            {
                try
                {
                    string infosFile = getBaseRetrieveFileName() + ".nfo";
                    string[] infosFiles = Directory.GetFiles(Path.GetDirectoryName(getFilePath()), infosFile);
                    // When no .nfo file exists, fresh infos are built from this recording and
                    // written as the 14-character prefix plus ".nfo".
                    if ((infosFiles == null) || infosFiles.Length <= 0)
                    {
                        _infos = new SavedDeviceInfos(this);
                        _infos.writeToFile(Path.Combine(Path.GetDirectoryName(getFilePath()),
                            getFileName().Substring(0, 14) + ".nfo"));
                    }
                    else
                    {
                        _infos = new SavedDeviceInfos(getDeviceId(), infosFiles[0]);
                    }

                    // The dates and the count are reset before aggregating, so a forced reload
                    // replaces earlier values instead of merging with them.
                    IEnumerable<string> infosName = _infos.getNames();
                    _measuresNumber = null;
                    _retrievalDate = null;
                    _beginningDate = null;
                    _lastDate = null;
                    List<int> dataTypesList = new List<int>();
                    // Keeps the earliest first measure, the latest last measure and the latest
                    // retrieval date, sums the counts and appends the data types. Two entries
                    // counting 100 and 50 give 150. If every count is null, _measuresNumber stays
                    // null and getMeasuresNumber computes it later.
                    foreach (string infoName in infosName)
                    {
                        DateTime? firstMeasure = _infos.getFirstMeasure(infoName);
                        DateTime? lastMeasure = _infos.getLastMeasure(infoName);
                        int? measureCount = _infos.getMeasureCount(infoName);
                        DateTime? retrievalDate = _infos.getRetrievalDate(infoName);
                        int[] dataTypes = _infos.getDataTypes(infoName);

                        if (firstMeasure != null)
                        {
                            if ((_beginningDate == null) || firstMeasure < _beginningDate)
                            {
                                _beginningDate = firstMeasure;
                            }
                        }
                        if (lastMeasure != null)
                        {
                            if ((_lastDate == null) || lastMeasure > _lastDate)
                            {
                                _lastDate = lastMeasure;
                            }
                        }
                        if (measureCount != null)
                        {
                            _measuresNumber = (_measuresNumber ?? 0) + measureCount;
                        }
                        if (retrievalDate != null)
                        {
                            if ((_retrievalDate == null) || retrievalDate > _retrievalDate)
                            {
                                _retrievalDate = retrievalDate;
                            }
                        }
                        if (dataTypes != null)
                        {
                            dataTypesList.AddRange(dataTypes);
                        }
                    }
                    _dataTypes = dataTypesList.ToArray();
                }
                catch
                {
                    // On failure, fields set before the exception keep their values, but
                    // _dataTypes is made non-null so callers can enumerate it.
                    if (_dataTypes == null)
                    {
                        _dataTypes = new int[0];
                    }
                }
            }
            #endregion
        }

        public SavedDeviceInfos getInfos()
        {
            return _infos;
        }

        /// <summary>
        /// The *WithOffset getters add this value as seconds.
        /// </summary>
        public long getTimeOffset()
        {
            return (_infos != null) ? _infos.getTimeOffset() : 0;
        }

        /// <summary>
        /// Always writes to the prefix plus ".nfo", the same name retrieveInfos uses when it
        /// creates the file.
        /// </summary>
        public void saveInfos()
        {
            getInfos().writeToFile(Path.Combine(Path.GetDirectoryName(getFilePath()), getFileName().Substring(0, 14) + ".nfo"));
        }

        /// <summary>
        /// The first 14 characters of the file name are the recording key, and appending '*' turns
        /// it into a Directory.GetFiles pattern for every companion file. Names shorter than 14
        /// characters yield an empty string.
        /// </summary>
        private string getBaseRetrieveFileName()
        {
            if (getFileName().Length < 14)
            {
                return string.Empty;
            }
            return getFileName().Substring(0, 14) + "*";
        }

        public string[] retrieveAllFiles()
        {
            #region Extraction of files
            string baseRetrieveFileName = getBaseRetrieveFileName();
            // An empty key returns no files instead of listing the whole directory.
            if (baseRetrieveFileName.Length == 0)
            {
                return new string[0];
            }
            return Directory.GetFiles(Path.GetDirectoryName(getFilePath()), baseRetrieveFileName);
            #endregion
        }

        public string[] retrieveDataFiles()
        {
            List<String> returnedList = new List<String>();
            foreach (string filePath in retrieveAllFiles())
            {
                // These are plain suffix checks without a dot, not extension comparisons.
                if (filePath.EndsWith("bin") || filePath.EndsWith("_") || filePath.EndsWith("csv"))
                {
                    returnedList.Add(filePath);
                }
            }
            return returnedList.ToArray();
        }

        public string getFilePath()
        {
            return _fileName;
        }

        public string getFileName()
        {
            return Path.GetFileName(_fileName);
        }

        /// <summary>
        /// Falls back to the timestamp in the file name, and returns MinValue when neither source
        /// gives a date.
        /// </summary>
        public DateTime getBeginningDate()
        {
            try
            {
                if (_beginningDate == null)
                {
                    _beginningDate = getFileDate();
                }
            }
            catch
            {

            }
            return _beginningDate ?? DateTime.MinValue;
        }
        
        /// <summary>
        /// Shifts the date by the time offset in seconds, but keeps the unshifted date when the
        /// shifted year would be later than the year after the current one. MinValue and a zero
        /// offset are returned unchanged.
        /// </summary>
        public DateTime getBeginningDateWithOffset()
        {
            DateTime beginningDate = getBeginningDate();
            if (beginningDate == DateTime.MinValue || getInfos().getTimeOffset() == 0)
            {
                return beginningDate;
            }
            if (beginningDate.AddSeconds(getInfos().getTimeOffset()).Year <= DateTime.Now.Year + 1)
            {
                return beginningDate.AddSeconds(getInfos().getTimeOffset());
            }
            return beginningDate;
        }
        
        /// <summary>
        /// Two name layouts are read. A name starting with a digit uses characters 0 to 13.
        /// Otherwise, a name of at least 18 characters with a digit at index 4 uses characters 4 to
        /// 17, after a four-character prefix. A parse failure gives MinValue.
        /// </summary>
        public DateTime getFileDate()
        {
            #region Extraction of data from file name
            try
            {
                if (getFileName().Length > 0)
                {
                    if (Char.IsDigit(getFileName()[0]))
                    {
                        return DateTime.ParseExact(getFileName().Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                    }
                    else if (getFileName().Length >= 18 && Char.IsDigit(getFileName()[4]))
                    {
                        return DateTime.ParseExact(getFileName().Substring(4, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                    }
                }
            }
            catch
            {

            }
            return DateTime.MinValue;
            #endregion
        }
        /// <summary>
        /// Falls back to the last write time of the anchor file, and caches the result.
        /// </summary>
        public DateTime getRetrievalDate()
        {
            #region Extraction of data from name directory
            try
            {
                if (_retrievalDate == null)
                {
                    _retrievalDate = File.GetLastWriteTime(_fileName);
                }
            }
            catch
            {

            }
            return _retrievalDate ?? DateTime.MinValue;
            #endregion
        }

        public DateTime getLastDate()
        {
            return _lastDate ?? DateTime.MinValue;
        }

        /// <summary>
        /// Same shifting rule as getBeginningDateWithOffset, applied to the aggregated last date. A
        /// null last date gives MinValue.
        /// </summary>
        public DateTime getLastDateWithOffset()
        {
            if (getInfos().getTimeOffset() == 0)
            {
                return getLastDate();
            }
            if (_lastDate == null)
            {
                return DateTime.MinValue;
            }
            if (_lastDate.Value.AddSeconds(getInfos().getTimeOffset()).Year <= DateTime.Now.Year + 1)
            {
                return _lastDate.Value.AddSeconds(getInfos().getTimeOffset());
            }
            return _lastDate ?? DateTime.MinValue;
        }
        

        public int[] getDataTypes()
        {
            return _dataTypes;
        }
        
        /// <summary>
        /// Returns true when the recording is already in the requested state or every file moved.
        /// It returns false when restoring into a missing directory or when any move throws.
        /// </summary>
        public bool Archive(bool archive)
        {
            _isArchived = null;
            if (isArchived() == archive)
            {
                return true;
            }

            // The files are listed before the try, from the current location, so a failure while
            // listing propagates to the caller instead of returning false.
            string[] filesToMove = retrieveAllFiles();

            try
            {
                // Archiving moves the files into "archived" below the current directory. Restoring
                // moves them to the grandparent, which is the device directory.
                string archiveDir = Path.Combine(Path.GetDirectoryName(_fileName), "archived");
                if (isArchived())
                    {
                        archiveDir = Path.GetDirectoryName(Path.GetDirectoryName(_fileName));
                    }
                    // The target directory is created only when archiving.
                    if (!Directory.Exists(archiveDir))
                    {
                        if (archive)
                        {
                            Directory.CreateDirectory(archiveDir);
                        }
                        else
                        {
                            return false;
                        }
                    }

                // A failure midway leaves the earlier files moved, and returns false with
                // _fileName still pointing at the old location.
                foreach (String fileToMove in filesToMove)
                {
                    File.Move(fileToMove, Path.Combine(archiveDir, Path.GetFileName(fileToMove)) );
                }
                    
                _fileName = Path.Combine(archiveDir, Path.GetFileName(_fileName));
                _isArchived = archive;
                
                return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// True when the parent directory is named exactly "archived", compared case-sensitively.
        /// </summary>
        public bool isArchived()
        {
            if (_isArchived == null)
            {
                _isArchived = (Path.GetFileName(Path.GetDirectoryName(_fileName)) == "archived");
            }

            return (bool) _isArchived;
        }

        /// <summary>
        /// Prefers a prefix*.iaz file, then a prefix*.cfg file. When neither exists the result
        /// stays null, and the search runs again on the next call.
        /// </summary>
        public IJIDevice retrieveDeviceConfig()
        {
            if (_deviceConfig == null)
            {
                string configFile = getBaseRetrieveFileName() + ".iaz";
                string[] configFiles = Directory.GetFiles(Path.GetDirectoryName(getFilePath()), configFile);
                if ((configFiles != null) && (configFiles.Length > 0))
                {
                    _deviceConfig = DeviceUtilities.ReadDevice(getDeviceId(), configFiles[0], null, true);
                }
                else
                {
                    configFile = getBaseRetrieveFileName() + ".cfg";
                    configFiles = Directory.GetFiles(Path.GetDirectoryName(getFilePath()), configFile);
                    if ((configFiles != null) && (configFiles.Length > 0))
                    {
                        _deviceConfig = DeviceUtilities.ReadCfgFile(getDeviceId(), configFiles[0], null);
                    }
                }
            }

            return _deviceConfig;
        }
    }
    
    /// <summary>
    /// A device directory. Its recordings are the anchor files directly inside it and, kept
    /// separately, the .cfg files in its "archived" subfolder, each list loaded lazily and cached.
    /// </summary>
    public class SavedDevice : ISavedDeviceData
    {
        private SavedDeviceData[] _data;
        private SavedDeviceData[] _archivedData;
        private string _directory;
        
        public SavedDevice(string directory)
        {
            _directory = directory;
        }
        
        /// <summary>
        /// Returns the earliest beginning date, or MaxValue when there are no recordings. A
        /// recording with no date at all contributes MinValue, which then wins.
        /// </summary>
        public DateTime getBeginningDate()
        {
            DateTime result = DateTime.MaxValue;
            foreach (SavedDeviceData file in getData())
            {
                if (file.getBeginningDate() < result)
                {
                    result = file.getBeginningDate();
                }
            }
            return result;
        }
        public DateTime getBeginningDateWithOffset()
        {
            DateTime result = DateTime.MaxValue;
            foreach (SavedDeviceData file in getData())
            {
                if (file.getBeginningDateWithOffset() < result)
                {
                    result = file.getBeginningDateWithOffset();
                }
            }
            return result;
        }
        
        /// <summary>
        /// Extends the current-data minimum with the archived recordings' unshifted beginning
        /// dates.
        /// </summary>
        public DateTime getBeginningDateWithArchive()
        {
            DateTime result = getBeginningDate();
            foreach (SavedDeviceData file in getArchivedData())
            {
                if (file.getBeginningDate() < result)
                {
                    result = file.getBeginningDate();
                }
            }
            return result;
        }

        /// <summary>
        /// Same 16-character rule as SavedDeviceData.getDeviceId, applied to this directory's own
        /// name.
        /// </summary>
        public string getDeviceId()
        {
            string directory = Path.GetFileName(_directory);
            if (directory.Length > 16)
            {
                return directory.Substring(0, 16);
            }
            return directory;
        }

        public string getDeviceName()
        {
            string directory = Path.GetFileName(_directory);
            if (directory.Length > 17)
            {
                return directory.Substring(17);    
            }
            if (directory.Length <= 16)
            {
                return directory;
            }
            return directory.Substring(0, 16);
        }

        public string getFilePath()
        {
            return _directory;
        }

        /// <summary>
        /// Returns the latest retrieval date across the current recordings, or MinValue when there
        /// are none.
        /// </summary>
        public DateTime getRetrievalDate()
        {
            DateTime result = DateTime.MinValue;
            foreach (SavedDeviceData file in getData())
            {
                if (file.getRetrievalDate() > result)
                {
                    result = file.getRetrievalDate();
                }
            }
            return result;
        }
        public DateTime getRetrievalDateWithArchive()
        {
            DateTime result = getRetrievalDate();
            foreach (SavedDeviceData file in getArchivedData())
            {
                if (file.getRetrievalDate() > result)
                {
                    result = file.getRetrievalDate();
                }
            }
            return result;
        }
        
        public DateTime getLastDate()
        {
            DateTime result = DateTime.MinValue;
            foreach (SavedDeviceData file in getData())
            {
                if (file.getLastDate() > result)
                {
                    result = file.getLastDate();
                }
            }
            return result;
        }
        
        public DateTime getLastDateWithOffset()
        {
            DateTime result = DateTime.MinValue;
            foreach (SavedDeviceData file in getData())
            {
                if (file.getLastDateWithOffset() > result)
                {
                    result = file.getLastDateWithOffset();
                }
            }
            return result;
        }
        
        public DateTime getLastDateWithArchive()
        {
            DateTime result = getLastDate();
            foreach (SavedDeviceData file in getArchivedData())
            {
                if(file.getLastDateWithOffset() > result)
                {
                    result = file.getLastDateWithOffset();
                }
            }
            return result;
        }
        
        /// <summary>
        /// Builds a union that keeps the order in which values are first seen and drops duplicates.
        /// Types [3,1] and [1,2] give [3,1,2].
        /// </summary>
        public int[] getDataTypes()
        {
            List<int> result = new List<int>();
            foreach (SavedDeviceData file in getData())
            {
                foreach (int dataType in file.getDataTypes())
                {
                    if (!result.Contains(dataType))
                    {
                        result.Add(dataType);
                    }
                }
            }
            return result.ToArray();
        }
        
        public int[] getDataTypesWithArchive()
        {
            List<int> result = new List<int>();
            foreach (SavedDeviceData file in getData())
            {
                foreach (int dataType in file.getDataTypes())
                {
                    if (!result.Contains(dataType))
                    {
                        result.Add(dataType);
                    }
                }
            }
            foreach (SavedDeviceData file in getArchivedData())
            {
                foreach (int dataType in file.getDataTypes())
                {
                    if (!result.Contains(dataType))
                    {
                        result.Add(dataType);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Lists every file in the directory without filtering.
        /// </summary>
        public string[] retrieveAllFiles()
        {
            return Directory.GetFiles(_directory);
        }

        public string retrieveFilePath()
        {
            return _directory;
        }

        /// <summary>
        /// Updates only the cached lists that are already loaded, because an unloaded list is
        /// rescanned from disk later. Remove uses reference equality, so file must be an instance
        /// obtained from getData or getArchivedData. If it is missing from the list it should
        /// leave, the method returns false before touching the disk.
        /// </summary>
        public bool ArchiveFile(SavedDeviceData file, bool archive)
        {
            #region Archiving
            if (file == null)
            {
                return false;
            }
            if (_data != null)
            {
                if (archive)
                {
                    List<SavedDeviceData> dataList = new List<SavedDeviceData>(_data);
                    if (!dataList.Remove(file))
                    {
                        return false;
                    }
                    _data = dataList.ToArray();
                }
                else
                {
                    List<SavedDeviceData> dataList = new List<SavedDeviceData>(_data);
                    dataList.Add(file);
                    _data = dataList.ToArray();
                }
            }
            if (_archivedData != null)
            {
                if (archive)
                {
                    List<SavedDeviceData> dataList = new List<SavedDeviceData>(_archivedData);
                    dataList.Add(file);
                    _archivedData = dataList.ToArray();
                }
                else
                {
                    List<SavedDeviceData> dataList = new List<SavedDeviceData>(_archivedData);
                    if (!dataList.Remove(file))
                    {
                        return false;
                    }
                    _archivedData = dataList.ToArray();
                }
            }

            return file.Archive(archive);

            #endregion
        }

        public SavedDeviceData[] getData()
        {
            #region Recherche des donnees
            if (_data == null)
            {
                List<SavedDeviceData> result = new List<SavedDeviceData>();
                foreach(String fileName in Directory.GetFiles(_directory))
                {
                    String filteredFileName = Path.GetFileName(fileName);
                    // Recordings are anchored on .cfg files, or on .iaz files whose name contains
                    // '_'. Names starting with "old", in any case, are excluded.
                    if ((filteredFileName.EndsWith(".cfg") || (filteredFileName.EndsWith(".iaz") && filteredFileName.Contains("_"))) && 
                        (!filteredFileName.StartsWith("old",StringComparison.OrdinalIgnoreCase)))
                    {
                        result.Add(
                            new SavedDeviceData(fileName, this));
                    }
                }

                _data = result.ToArray();
            }
            return _data; 
            #endregion
        }
        
        public SavedDeviceData[] getArchivedData()
        {
            #region Recherche des donnees
            if (_archivedData == null)
            {
                List<SavedDeviceData> result = new List<SavedDeviceData>();

                if (Directory.Exists(Path.Combine(_directory, "archived")))
                {
                    foreach(String fileName in Directory.GetFiles(Path.Combine(_directory, "archived")))
                    {
                        String filteredFileName = Path.GetFileName(fileName);
                        // Only .cfg files count in the archive folder.
                        if (filteredFileName.EndsWith(".cfg") && (!filteredFileName.StartsWith("old",StringComparison.OrdinalIgnoreCase)))
                        {
                            result.Add(
                                new SavedDeviceData(fileName, this));
                        }
                    }
                }
                
                _archivedData = result.ToArray();
            }
            return _archivedData;
            #endregion
        }
        
    }

    /// <summary>
    /// Orders recordings for a given export type. An empty type compares only the offset-adjusted
    /// beginning dates.
    /// </summary>
    public class SavedDeviceDateComparer : IComparer<SavedDeviceData>
    {
        private string _type;
        private bool _inverse;
        
        public SavedDeviceDateComparer(string type, bool inverse)
        {
            _type = type;
            _inverse = inverse;
        }
        
        /// <summary>
        /// inverse negates the result to give descending order.
        /// </summary>
        public int Compare(SavedDeviceData x, SavedDeviceData y)
        {
            int result = _Compare(x, y);
            if (_inverse)
            {
                return -result;
            }
            return result;
        }

        /// <summary>
        /// Ascending with type "csv": an unexported A against an exported B returns -1, so
        /// unexported recordings come first. Two exported recordings are ordered by their
        /// offset-adjusted beginning dates.
        /// </summary>
        private int _Compare(SavedDeviceData x, SavedDeviceData y)
        {
            if (_type == string.Empty)
            {
                return x.getBeginningDateWithOffset().CompareTo(y.getBeginningDateWithOffset());
            }
            if (x.isExported(_type) && y.isExported(_type))
            {
                return x.getBeginningDateWithOffset().CompareTo(y.getBeginningDateWithOffset());
            }
            // Two unexported recordings compare as equal.
            if (!x.isExported(_type))
            {
                return y.isExported(_type) ? -1 : 0;
            }
            return 1;
        }
    }
    
}
