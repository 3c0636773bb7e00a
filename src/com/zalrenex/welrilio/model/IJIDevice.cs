/*
 * Models one device as an identifier string plus two parameter sets: the loaded set, which mirrors
 * the files last read from the device or disk, and the current set, which holds the edits.
 * setLoadedParams indexes incoming memory files by lower-cased absolute name and fills both sets.
 * It can switch the device into a forced-off state when only "/system.off/" files arrive.
 * changedFiles compares the current set against those indexed files, and
 * getCommandsToDoAfterFilesChange turns the changed or emptied file names into shell commands.
 * While forced off, file names and commands pass through the DEVUT helpers; saveIniFiles writes
 * either set to a folder, and a metadata file attaches encryption parameters to the indexed files.
 */
using com.zalrenex.Encryption;
using com.zalrenex.parser;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.config.paramsHolder;
using System;
using System.Collections.Generic;
using System.IO;

namespace com.zalrenex.welrilio.model
{
    public class IJIDevice
    {
        /// <summary>
        ///  Hook to test an device before loading its params for the first time.<br />
        ///  This hook is called on change files.<br />
        ///  IMPORTANT: Static hook, common for all devices.
        /// </summary>
        public static IHookOnChangedFiles STATIC_HOOK;

        /// <summary>
        /// Used to set the default value of blockUpgradeAutorize in new devices
        /// </summary>
        public static Boolean BLOCK_AUTH_DEFAULT = false;

        protected long _maximumTimeOffset;

        protected string _deviceId;

        /// <summary>
        /// Keyed by absolute name and filled by reference from the metadata file; entries can also
        /// match a loaded file through their AliasName.
        /// </summary>
        Dictionary<string, EncryptionParameters> _loadedFilesEncryptionParameters = new Dictionary<string, EncryptionParameters>();

        /// <summary>
        /// Keyed by lower-cased absolute file name; later files with the same key replace earlier
        /// ones. It stays null until init, changedFiles or setLoadedParams creates it, and
        /// setIsForcedOff swaps in a whole new dictionary with renamed keys.
        /// </summary>
        private Dictionary<string, MemoryFile> _loadedFiles = null;

        protected DeviceInfos _infos;

        protected IJIDeviceState _deviceState;

        /// <summary>
        /// Params when device was loaded from memory file
        /// </summary>
        protected BridgeBoxParams _loadedPrevious;

        /// <summary>
        /// Edited parameters, turned into files by changedFiles and saveIniFiles and used to choose
        /// add/change commands.
        /// </summary>
        protected IBridgeBoxParams _currentParams;

        /// <summary>
        /// DateTime.MinValue means "not loaded from a file"; isLoadedDevice and getUniqueViewId
        /// depend on that sentinel.
        /// </summary>
        private DateTime _loadedFromFile = DateTime.MinValue;

        /// <summary>
        /// Reference parameters built by setLoadedParams; its test-read flag is on from
        /// construction until setLoadedParams turns it off.
        /// </summary>
        protected IBridgeBoxParams _loadedParams;

        /// <summary>
        /// Hook on first show of Device Parameters UI.
        /// </summary>
        protected IHookOnChangedFiles _hookOnChangedFiles;

        protected DeviceOrigin _origin;

        private string _originFilePath;

        /// <summary>
        /// Returns null for a null or empty descUid, and also when the device state cannot derive a
        /// sensor id from it. On success the id returned by the state replaces the empty
        /// constructor id and both parameter sets are initialised; init() of the device itself is
        /// not called, so _loadedFiles stays null here.
        /// </summary>
        public static IJIDevice createFromDescUid(string descUid)
        {
            if (string.IsNullOrEmpty(descUid))
            {
                return null;
            }

            IJIDevice result = new IJIDevice(string.Empty);

            string sensorId = result.getDeviceState().setSensorIdString(descUid);

            if (sensorId != null)
            {
                result._deviceId = sensorId;
                result.getLoadedParams().init();
                result.getCurrentParams().init();

                return result;
            }

            return null;
        }

        /// <summary>
        /// Copied from the static default when each device is constructed, so changing
        /// BLOCK_AUTH_DEFAULT later affects only devices created afterwards.
        /// </summary>
        internal bool _blockUpgradeAuthorize = BLOCK_AUTH_DEFAULT;

        /// <summary>
        /// Set through setIsForcedOff or automatically by setLoadedParams; it masks the
        /// recording/sending answers and renames files and commands to send.
        /// </summary>
        protected bool _isForcedOff;

        /// <summary>
        /// Both parameter sets are NewDeviceParams bound to this device, so they start with the
        /// same type and differ only in the test-read flag set on the loaded one.
        /// </summary>
        public IJIDevice(string deviceId)
        {
            this._deviceId = deviceId;
            _infos = new DeviceInfos(this);
            _deviceState = new IJIDeviceState(this);
            _currentParams = new NewDeviceParams(this);
            _loadedParams = new NewDeviceParams(this);
            _loadedParams.setDoTestRead(true);
        }

        public DeviceOrigin getOrigin()
        {
            return _origin;
        }

        public void setOrigin(DeviceOrigin origin)
        {
            this._origin = origin;
        }

        public Boolean getBlockUpgradeAuthorize()
        {
            return _blockUpgradeAuthorize;
        }

        public void setBlockUpgradeAuthorize(Boolean value)
        {
            _blockUpgradeAuthorize = value;
        }

        /// <summary>
        /// Set an hook on changed files.
        /// </summary>
        /// <param name="hook"></param>
        public void setHook(IHookOnChangedFiles hook)
        {
            this._hookOnChangedFiles = hook;
        }

        public string getDeviceId()
        {
            return this._deviceId;
        }

        /// <summary>
        /// Ignores null, empty or shorter than 16 characters, leaving the old id in place; longer
        /// values are cut to their first 16 characters, e.g. a 20-character id keeps characters 0
        /// to 15.
        /// </summary>
        public void setDeviceId(string deviceId)
        {
            if (!string.IsNullOrEmpty(deviceId) && deviceId.Length >= 16)
            {
                this._deviceId = deviceId.Substring(0, 16);
            }
        }

        /// <summary>
        /// Falls back from the name in the current parameters, to the name in the device infos, to
        /// the raw device id; empty names count as missing.
        /// </summary>
        public string getDeviceName()
        {
            if (!string.IsNullOrEmpty(getCurrentParams().getName()))
            {
                return getCurrentParams().getName();
            }

            if (!string.IsNullOrEmpty(getDeviceInfos().getName()))
            {
                return getDeviceInfos().getName();
            }

            return getDeviceId();
        }

        /// <summary>
        /// The type is the first 7 characters of the id, or an empty string when the id is null or
        /// shorter than that.
        /// </summary>
        public string getDeviceType()
        {
            if (_deviceId == null || _deviceId.Length < 7)
            {
                return String.Empty;
            }
            return _deviceId.Substring(0, 7);
        }

        /// <summary>
        /// Skips the character at index 7 and returns everything from index 8; the length check of
        /// 9 guarantees at least one character, e.g. "ABCDEFG-00012345" gives "00012345".
        /// </summary>
        public string getDeviceSerialAsString()
        {
            if (_deviceId == null || _deviceId.Length < 9)
            {
                return String.Empty;
            }
            return _deviceId.Substring(8);
        }

        /// <summary>
        /// Returns 0 for an empty serial, for non-numeric text and for values that overflow int,
        /// since TryParse fails in those cases; "00012345" parses to 12345.
        /// </summary>
        public int getDeviceSerial()
        {
            string s = getDeviceSerialAsString();

            if (string.IsNullOrEmpty(s))
            {
                return 0;
            }

            int result = 0;
            if (int.TryParse(s, out result))
            {
                return result;
            }

            return 0;
        }

        /// <summary>
        /// Needs both a non-empty id and loaded parameters that report having been loaded from a
        /// frame.
        /// </summary>
        public virtual Boolean IsRealDevice()
        {
            return !string.IsNullOrEmpty(_deviceId) && getLoadedParams().IsLoadedFromFrame();
        }

        public Boolean isLoadedDevice()
        {
            return this._loadedFromFile > DateTime.MinValue;
        }

        /// <summary>
        /// Passing DateTime.MinValue marks the device as not loaded again; the path is replaced
        /// each call, becoming null when omitted.
        /// </summary>
        public void setDeviceLoaded(DateTime value, string filePath = null)
        {
            this._loadedFromFile = value;
            this._originFilePath = filePath;
        }

        public string getOriginFilePath()
        {
            return _originFilePath;
        }

        public DateTime getDeviceLoadedDate()
        {
            return this._loadedFromFile;
        }

        /// <summary>
        /// Get an unique ID for this device that can be used for tabs or other things
        /// </summary>
        public string getUniqueViewId()
        {
            // The load date is appended in parentheses so that two loads of the same device id get
            // distinct view ids; it uses the default DateTime text of the running culture.
            return getDeviceId() + (isLoadedDevice() ? (" (" + getDeviceLoadedDate() + ")") : "");
        }

        public Boolean getIsForcedOff()
        {
            return _isForcedOff;
        }

        /// <summary>
        /// Key value pair (bool, Nullable&lt;bool&gt;)
        /// <br />key: Record is ON
        /// <br />value: Send is ON - is null is no info
        /// </summary>
        /// <param name="configOnly"></param>
        /// <returns></returns>
        public KeyValuePair<bool, bool?> isRecordingSending(bool configOnly)
        {
            // Reads the loaded parameters. Unless configOnly is set, the forced-off state masks
            // both flags while a null send value stays null, e.g. (true, true) becomes (false,
            // false) when forced off.
            KeyValuePair<bool, bool?> pair = isRecordingSending(getLoadedParams());

            if (configOnly)
            {
                return pair;
            }
            else
            {
                return new KeyValuePair<bool, bool?>(pair.Key && !_isForcedOff, pair.Value == null ? null :

            (bool?)(pair.Value.Value && !_isForcedOff)
            );
            }
        }

        /// <summary>
        /// Key value pair (bool, Nullable&lt;bool&gt;)
        /// <br />key: Record will be ON
        /// <br />value: Send will be ON - is null is no info
        /// </summary>
        /// <param name="configOnly"></param>
        /// <returns></returns>
        public KeyValuePair<bool, bool?> willDoRecordingSending(bool configOnly)
        {
            // Same masking as isRecordingSending, but based on the current (edited) parameters, so
            // it describes what will apply after sending.
            KeyValuePair<bool, bool?> pair = isRecordingSending(getCurrentParams());

            if (configOnly)
            {
                return pair;
            }
            else
            {
                return new KeyValuePair<bool, bool?>(pair.Key && !_isForcedOff, pair.Value == null ? null :

            new bool?(pair.Value.Value && !_isForcedOff));
            }
        }

        /// <summary>
        /// Key value pair (bool, Nullable&lt;bool&gt;)
        /// <br />key: Recording
        /// <br />value: Send
        /// </summary>
        /// <param name="deviceParameters"></param>
        /// <returns></returns>
        public static KeyValuePair<bool, bool?> isRecordingSending(IBridgeBoxParams deviceParameters)
        {
            return deviceParameters.isRecordingSending();
        }

        /// <summary>
        /// Names pass through unchanged unless the device is forced off.
        /// </summary>
        public string fileNameToSend(string fileName)
        {
            if (!_isForcedOff)
            {
                return fileName;
            }
            return DEVUT.fileNameToOff(fileName);
        }

        public string updateCommandToSend(string command)
        {
            return DEVUT.updateCommandToSend(command, _isForcedOff);
        }

        public string[] updateCommandsToSend(string[] commands)
        {
            return DEVUT.updateCommandsToSend(commands, _isForcedOff);
        }

        /// <summary>
        /// Runs the full changedFiles path, including both hooks, just to test for a non-empty
        /// result.
        /// </summary>
        public Boolean hasParametersChanged()
        {
            return changedFiles().Length != 0;
        }

        public DeviceInfos getDeviceInfos()
        {
            return _infos;
        }

        public IBridgeBoxParams getCurrentParams()
        {
            return _currentParams;
        }

        public IBridgeBoxParams getLoadedParams()
        {
            return _loadedParams;
        }

        public Dictionary<string, EncryptionParameters> getLoadedFilesEncryptionParameters()
        {
            return _loadedFilesEncryptionParameters;
        }

        public IJIDeviceState getDeviceState()
        {
            return _deviceState;
        }

        public long getMaximumTimeOffset()
        {
            return _maximumTimeOffset;
        }

        public void setMaximumTimeOffset(long value)
        {
            _maximumTimeOffset = value;
        }

        public int getDeviceGeneration()
        {
            return DeviceInformations.getDeviceGeneration(getDeviceId(), getDeviceState());
        }

        /// <summary>
        /// Returns
        /// <br />0 if old UI Version,
        /// <br />1 if ui version (new) (1200 and 020C v >= 18)
        /// </summary>
        /// <returns></returns>
        public int getUiVersion()
        {
            // Version 1 needs both a firmware revision of at least 18 and a non-null board list;
            // otherwise 0.
            if (_deviceState.FirmwareRevision >= 18 && _deviceState.getBoards() != null)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// The per-device hook runs before the static hook, so the static hook sees the output of
        /// the per-device one. _loadedFiles is created when null so that getLoadedFiles().Values
        /// can be read; with no loaded files the current files are compared against an empty set.
        /// </summary>
        public virtual MemoryFile[] changedFiles()
        {
            DeviceParamsFilesWithInfo mfs = new DeviceParamsFilesWithInfo(_currentParams);

            if (_hookOnChangedFiles != null)
            {
                // Hook here
                mfs = _hookOnChangedFiles.hookOnChangedFiles(mfs);
            }

            // Static hook usefull to change parameters before converting them to ini files
            if (STATIC_HOOK != null)
            {
                // Hook here
                mfs = STATIC_HOOK.hookOnChangedFiles(mfs);
            }

            if (_loadedFiles == null)
            {
                _loadedFiles = new Dictionary<string, MemoryFile>();
            }

            MemoryFile[] result = mfs.getChangedFiles(getLoadedFiles().Values, this);

            return result;
        }

        public Boolean isCronDifferent(byte[] bs1, byte[] bs2)
        {
            // One null and one non-null content counts as different; two nulls count as equal.
            if ((bs1 == null) != (bs2 == null))
            {
                return true;
            }
            if (bs1 == null)
            {
                return false;
            }
            // Both contents are decoded with the 8-bit encoding and compared as parsed CronParser
            // objects rather than as raw bytes.
            CronParser c1 = CronParser.ReadCronFile(bs1, StringUtilities.get8BitEncoding());
            CronParser c2 = CronParser.ReadCronFile(bs2, StringUtilities.get8BitEncoding());

            return !CronParser.Equals(c1, c2);
        }

        public Boolean isDifferent(byte[] bs1, byte[] bs2, Boolean isCron)
        {
            if (isCron)
            {
                return StringUtilities.isCronFilesDifferent(bs1, bs2);
            }
            else
            {
                return ByteUtilities.BytesAreDifferent(bs1, bs2);
            }
        }

        public Dictionary<string, MemoryFile> getLoadedFiles()
        {
            return _loadedFiles;
        }

        public Boolean HasModem()
        {
            return getDeviceState() != null
            && getDeviceState().HasModem();
        }

        /// <summary>
        /// Replaces the loaded-file index with an empty one and initialises the current parameters
        /// before the loaded ones.
        /// </summary>
        public void init()
        {
            _loadedFiles = new Dictionary<string, MemoryFile>();
            getCurrentParams().init();
            getLoadedParams().init();
        }

        public void setLoadedParams(IEnumerable<MemoryFile> files, Boolean setCurrent, Boolean clearCurrentConfig, Boolean doToFiles)
        {
            setLoadedParams(files, setCurrent, clearCurrentConfig, doToFiles, false);
        }

        public void setLoadedParams(IEnumerable<MemoryFile> files, Boolean setCurrent, Boolean clearCurrentConfig, Boolean doToFiles, Boolean isPartial)
        {
            // Static timing counters are reset so the log lines at the end report only this call.
            ParamTranslatedNode.totalTime = 0;
            ParamTranslatedNode.totalTimeIn = 0;

            int start = Environment.TickCount;

            // These flags record whether any non-directory file sits under "/system/" and under
            // "/system.off/"; together they decide the automatic forced-off switch below.
            bool hasSystemOnly = false;
            bool hasSystemOffOnly = false;

            // Clearing first makes the incoming files replace the index; otherwise they merge into
            // it and overwrite entries with the same lower-cased absolute name.
            if (clearCurrentConfig)
            {
                if (_loadedFiles != null)
                {
                    _loadedFiles.Clear();
                }
            }

            if (_loadedFiles == null)
            {
                _loadedFiles = new Dictionary<string, MemoryFile>();
            }
            MemoryFile metadataFile = null;

            // The "epmf.ijsz" metadata file is kept aside instead of indexed, and files with a
            // null full name are skipped. A name containing a dot or "crontab" is treated as a
            // file rather than a directory.
            foreach (MemoryFile file in files)
            {
                if (file.getFileNameOnly() == "epmf.ijsz")
                {
                    metadataFile = file;
                }
                else if (file.getFullName() != null)
                {
                    string absName=file.getAbsoluteName().ToLowerInvariant();
                    _loadedFiles[absName] = file;
                    if (file.getFileNameOnly().Contains(".") || file.getFileNameOnly().ToLowerInvariant().Contains("crontab"))
                    {
                        // not directory
                        if (absName.StartsWith("/system/"))
                        {
                            hasSystemOnly = true;
                        }
                        if (file.getFileNameOnly().Contains(".") || file.getFileNameOnly().ToLowerInvariant().Contains("crontab"))
                        {
                            // not directory
                            if (absName.StartsWith("/system.off/"))
                            {
                                hasSystemOffOnly = true;
                            }
                        }
                    }
                }
            }

            // The configurations are cleared before fromFiles runs so that the new files do not
            // mix with old values; the current set is cleared only when it is also being set.
            if (clearCurrentConfig)
            {
                getLoadedParams().clearConfiguration(true);
                if (setCurrent)
                {
                    getCurrentParams().clearConfiguration(true);
                }
            }

            // The current parameters read the incoming files, possibly renamed, while the loaded
            // parameters read the whole accumulated index.
            IEnumerable<MemoryFile> localFiles = files;
            IEnumerable<MemoryFile> loadFiles = this._loadedFiles.Values;
            if (setCurrent)
            {
                // Forced-off mode turns on when only "/system.off/" files arrived, or when merging
                // without clearing into a device that is already forced off. In that case each
                // file is copied under the name DEVUT.fileNameForParams gives it before the
                // current parameters read it.
                if ((!hasSystemOnly && hasSystemOffOnly)
                ||
                (!clearCurrentConfig && _isForcedOff))
                {
                    this._isForcedOff = true; // forced off automaticaly
                    List<MemoryFile> files2 = new List<MemoryFile>();

                    foreach (MemoryFile file in files)
                    {
                        files2.Add(new MemoryFile(DEVUT.fileNameForParams(file.getFullName()), file));
                    }

                    localFiles = files2;
                }

                getCurrentParams().setIsFromPartialSend(isPartial);

                // The non-short-circuit & gives the same result as && for two booleans here; the
                // test read is requested only for a full reload that also regenerates files.
                if (clearCurrentConfig & doToFiles)
                {
                    getCurrentParams().setDoTestRead(true);
                }
                getCurrentParams().fromFiles(localFiles, null, doToFiles);

                // After a full reload that is not forced off, the loaded set is built from the
                // freshly filled current set (second argument) instead of re-reading the files.
                if (clearCurrentConfig && !_isForcedOff)
                {
                    getLoadedParams().fromFiles(null, getCurrentParams(), doToFiles);
                }
                else
                {
                    getLoadedParams().fromFiles(loadFiles, null, doToFiles);
                }
            }
            else
            {
                getLoadedParams().fromFiles(loadFiles, null, doToFiles);
            }

            // The loaded parameters get a clone of the device state rather than the live state
            // object.
            getLoadedParams().setDeviceStateToUse(
                 (IJIDeviceState)getDeviceState().Clone()
            );

            // Ends the test-read phase set in the constructor or just above.
            getLoadedParams().setDoTestRead(false);

            // update parameters related to loaded file like OFF
            _currentParams.getTemplatedParams().getParamsHolder().OnEvent(NewParamsHolder.EV_OLD);

            // Encryption parameters are rebuilt only when a metadata file came in; existing ones
            // are stripped from every indexed file first, so files absent from the metadata end up
            // without parameters.
            if (metadataFile != null) // epmf.ijsz
            {
                RemoveAllEncryptionParameters();
                SetAllEncryptionParametersFromMetadataFile(metadataFile);
            }
            // TickCount counts milliseconds, hence the division by 1000 to log seconds.
            Console.WriteLine("setLoadedParams " + ((Environment.TickCount - start) / 1000d) + " s");
            Console.WriteLine("setLoadedParams  Trans : " + (ParamTranslatedNode.totalTime / 1000.0) + " s / " 
            + (ParamTranslatedNode.totalTimeIn / 1000.0) + " s"
            );
        }

        /// <summary>
        /// When set to true, the loaded params are switched to OFF & send commands also.
        /// </summary>
        /// <param name="value"></param>
        public void setIsForcedOff(Boolean value)
        {
            // Acts only on an actual change. For bridge-box device types the index is rebuilt with
            // every key and full name mapped to its OFF or ON form, each new MemoryFile built from
            // the old one; for other types only the flag changes.
            if (_isForcedOff != value)
            {
                _isForcedOff = value;
                if (DeviceInformations.isBridgeBox(getDeviceType()) && _loadedFiles != null)
                {
                    Dictionary<string, MemoryFile> files1 = new Dictionary<string, MemoryFile>();
                    foreach (KeyValuePair<string, MemoryFile> file in _loadedFiles)
                    {
                        if (_isForcedOff)
                        {
                            files1[DEVUT.fileNameToOff(file.Key)] = new MemoryFile(DEVUT.fileNameToOff(file.Value.getFullName()), file.Value);
                        }
                        else
                        {
                            files1[DEVUT.fileNameToOn(file.Key)] = new MemoryFile(DEVUT.fileNameToOn(file.Value.getFullName()), file.Value);
                        }
                    }
                    _loadedFiles = files1;
                }
            }
        }

        /// <summary>
        /// Flattens the files into parallel arrays of absolute names and contents for the main
        /// overload.
        /// </summary>
        public string[] getCommandsToDoAfterFilesChange(MemoryFile[] files, List<string> filesToDelete, Boolean useDiffWithLoadedConfig, Boolean changeAlsoOnCreate, Boolean alwaysRealDelete)
        {
            string[] fileNames = new string[files.Length];
            byte[][] fileContents = new byte[files.Length][];
            for (int i = 0; i < files.Length; i++)
            {
                fileNames[i] = files[i].getAbsoluteName();
                fileContents[i] = files[i].getContent();
            }

            return getCommandsToDoAfterFilesChange(fileNames, fileContents, filesToDelete, useDiffWithLoadedConfig, changeAlsoOnCreate, alwaysRealDelete);
        }

        public string[] getCommandsToDoAfterFilesChange(string[] fileNames, byte[][] fileContents, List<string> filesToDelete, Boolean useDiffWithLoadedConfig)
        {
            return getCommandsToDoAfterFilesChange(fileNames, fileContents, filesToDelete, useDiffWithLoadedConfig, false, false);
        }

        /// <summary>
        /// Builds the command list for a set of written or emptied files. Entries of filesToDelete
        /// are consumed, and the list ends empty. Entries of fileContents may be replaced by empty
        /// arrays, marking them as deletions for the caller.
        /// </summary>
        public string[] getCommandsToDoAfterFilesChange(string[] fileNames, byte[][] fileContents, List<string> filesToDelete, Boolean useDiffWithLoadedConfig, Boolean changeAlsoOnCreate, Boolean alwaysRealDelete)
        {
            Dictionary<string, MemoryFile> files = null;

            List<string> commandsToSend = new List<string>();
            // A null list is replaced by a private one so that template create-files can still be
            // collected for deletion.
            if (filesToDelete == null)
            {
                filesToDelete = new List<string>();
            }


            // Loaded-file infos are used only when comparing with the loaded configuration, so
            // delete commands come only from that mode.
            List<KeyValuePair<IContext, IFileInfos>> usedFiles = getCurrentParams().getTemplatedParams().getUsedFileInfos();
            List<KeyValuePair<IContext, IFileInfos>> usedFilesInLoadedParams = (useDiffWithLoadedConfig) ?
                getLoadedParams().getTemplatedParams().getUsedFileInfos() : (new List<KeyValuePair<IContext, IFileInfos>>());

            // Only indexes present in both arrays are processed, so extra names or contents are
            // ignored.
            for (int i = 0; i < fileNames.Length && i < fileContents.Length; i++)
            {
                // A null or empty content means the file is being deleted; the matching templates
                // of the loaded configuration supply the commands.
                if (fileContents[i] == null || fileContents[i].Length == 0) // file empty = deleted
                {
                    foreach (KeyValuePair<IContext, IFileInfos> pair in usedFilesInLoadedParams)
                    {
                        // The "_n" context value is the instance number used to resolve the output
                        // name and to fill "{_n}"; it is 0 when missing or not numeric.
                        ValueElement nv = pair.Key.getValue("_n");
                        int nvInt = 0;
                        if (nv != null && nv.hasDoubleValue(null)) { nvInt = (int)nv.getDoubleValue(null); }
                        if (string.Equals(pair.Value.getRealOutputName(nvInt), fileNames[i], StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (pair.Value.getOnDelete(pair.Key) != null)
                            {
                                StringUtilities.AddAllUnique(commandsToSend, updateCommandsToSend(pair.Value.getOnDelete(pair.Key)));
                            }
                            if (pair.Value.getIsProcess())
                            {
                                // Strips the directory and extension to build the saved-state
                                // pattern, e.g. "/etc/foo.ini" gives "foo" and the command "rm
                                // /var/foo.sav*".
                                string processName = pair.Value.getRealOutputName(nvInt);
                                if (processName.LastIndexOf('/') > 0) { processName = processName.Substring(processName.LastIndexOf('/') + 1); }
                                if (processName.LastIndexOf('.') > 0) { processName = processName.Substring(0, processName.LastIndexOf('.')); }
                                StringUtilities.AddUnique(commandsToSend, "rm /var/" + processName + ".sav*");
                            }

                            // Delete CRON

                            if (pair.Value.getCreate() != null && pair.Value.getCreate().Length != 0)
                            {
                                // The template's create list is used as is when the instance
                                // number is 0; otherwise "{_n}" is replaced in a copy, so the
                                // template itself is not modified.
                                string[] tmps = pair.Value.getCreate();
                                if (nvInt > 0)
                                {
                                    tmps = new string[pair.Value.getCreate().Length];
                                    for (int j = 0; j < tmps.Length; j++)
                                    {
                                        tmps[j] = pair.Value.getCreate()[j].Replace("{_n}", nvInt.ToString());
                                    }
                                }

                                filesToDelete.AddRange(tmps);

                                // A create entry whose number after "/crontab" is 9 or more also
                                // schedules its underscore-prefixed twin, e.g. "/etc/crontab12"
                                // adds "/etc/_crontab12"; the +8 skips the 8 characters of
                                // "/crontab".
                                foreach (string tmp in tmps)
                                {
                                    int cronIndex = tmp.ToLower().LastIndexOf("/crontab");
                                    if (cronIndex > 0)
                                    {
                                        int? cronIDX = StringUtilities.getIntValue(tmp, cronIndex + 8, tmp.Length);
                                        if (cronIDX != null && cronIDX >= 9)
                                        {
                                            filesToDelete.Add(tmp.Substring(0, cronIndex) + "/_" + tmp.Substring(cronIndex + 1));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A written file is "known" only when the compared loaded files hold the same
                    // name with a positive CRC32. Without the loaded-config comparison that set is
                    // empty, so every file counts as unknown and gets add commands.
                    bool fileIsUnknown = true;

                    if (files == null)
                    {
                        // Resolved once and reused by the deletion loop below.
                        files = (useDiffWithLoadedConfig) ? getLoadedFiles() : (new Dictionary<string, MemoryFile>());
                    }

                    foreach (MemoryFile file in files.Values)
                    {
                        if (file.getCRC32() > 0 &&
                        string.Equals(file.getAbsoluteName(), fileNames[i]
                        , StringComparison.InvariantCultureIgnoreCase))
                        {
                            fileIsUnknown = false;
                            break;
                        }
                    }

                    foreach (KeyValuePair<IContext, IFileInfos> pair in usedFiles)
                    {
                        ValueElement nv = pair.Key.getValue("_n");

                        int nvInt = 0;
                        if (nv != null && nv.hasDoubleValue(null)) { nvInt = (int)nv.getDoubleValue(null); }
                        if (string.Equals(pair.Value.getRealOutputName(nvInt), fileNames[i], StringComparison.InvariantCultureIgnoreCase))
                        {
                            SortedList<string, string> fileNamesToReplace = null;
                            // Only contexts that implement IContextWithReplaceFiles provide name
                            // substitutions; otherwise null is passed to replaceInStrings.
                            if (pair.Key is IContextWithReplaceFiles)
                            {
                                fileNamesToReplace = ((IContextWithReplaceFiles)pair.Key).getFileNamesToReplace();
                            }

                            // Unknown files get the add commands and known files the change
                            // commands; changeAlsoOnCreate adds both regardless of whether the
                            // file is known.
                            if ((changeAlsoOnCreate | fileIsUnknown) && pair.Value.getOnAdd(pair.Key) != null)
                            {
                                StringUtilities.AddAllUnique(commandsToSend,
                                    updateCommandsToSend(
                                        StringUtilities.replaceInStrings(
                                            pair.Value.getOnAdd(pair.Key), fileNamesToReplace)
                                    )
                                );
                            }
                            if (changeAlsoOnCreate || !fileIsUnknown)
                            {
                                if (pair.Value.getOnChange(pair.Key) != null)
                                {
                                    StringUtilities.AddAllUnique(commandsToSend,
                                    updateCommandsToSend(StringUtilities.replaceInStrings(
                                    pair.Value.getOnChange(pair.Key), fileNamesToReplace)));
                                }
                            }
                        }
                    }
                }

            }

            // Each pending deletion becomes an emptied entry in fileContents when its name is
            // among fileNames. It produces no command when the compared loaded files hold it.
            // Otherwise an "rm" command is added with the forced-off name. alwaysRealDelete skips
            // both checks and issues the "rm" directly, and the entry is removed in every case,
            // with i-- keeping the index in step.
            for (int i = 0; i < filesToDelete.Count; i++)
            {
                Boolean isAddedToFileContents = false;
                if (!alwaysRealDelete)
                {
                    for (int j = 0; j < fileNames.Length && j < fileContents.Length; j++)
                    {
                        if (string.Equals(filesToDelete[i], fileNames[j], StringComparison.InvariantCultureIgnoreCase))
                        {
                            fileContents[j] = new byte[0];
                            isAddedToFileContents = true;
                            break;
                        }
                    }
                }
                if (!isAddedToFileContents && !alwaysRealDelete)
                {
                    if (files == null)    // Security - normally already done
                    {
                        files = (useDiffWithLoadedConfig) ? getLoadedFiles() : (new Dictionary<string, MemoryFile>());
                    }

                    foreach (MemoryFile file in files.Values)
                    {
                        if (string.Equals(file.getAbsoluteName(), filesToDelete[i]
                        , StringComparison.InvariantCultureIgnoreCase))
                        {
                            isAddedToFileContents = true;
                            break;
                        }
                    }
                }

                if (!isAddedToFileContents)
                {
                    StringUtilities.AddUnique(commandsToSend, "rm " + fileNameToSend(filesToDelete[i]));

                    filesToDelete.RemoveAt(i);
                    i--;
                }
                else
                {
                    filesToDelete.RemoveAt(i);
                    i--;
                }
            }


            // Moves "reset" to the last position so it runs after every other command.
            if (commandsToSend.Contains("reset"))
            {
                commandsToSend.Remove("reset");
                commandsToSend.Add("reset");
            }
            return commandsToSend.ToArray();
        }

        /// <summary>
        /// Writes either the current parameters turned into files or a snapshot of the loaded-file
        /// index; both go through CryptoUtilities.GetFilesToWrite first.
        /// </summary>
        public void saveIniFiles(string path, Boolean current, Boolean plane)
        {
            MemoryFile[] fs = null;
            if (current)
            {
                fs = getCurrentParams().toFiles();
            }
            else
            {
                int capacity = (getLoadedFiles() != null) ? getLoadedFiles().Count : 0;
                fs = new MemoryFile[capacity];
                int i = 0;
                if (capacity > 0)
                {
                    foreach (MemoryFile file in getLoadedFiles().Values)
                    {
                        fs[i++] = file;
                    }
                }
            }

            saveIniFiles(path, CryptoUtilities.GetFilesToWrite(fs, this, false), plane);
        }

        /// <summary>
        /// Writes every file with non-empty content below path, or the working directory when path
        /// is empty. With plane set, only file names are used, so files with equal names in
        /// different folders overwrite each other.
        /// </summary>
        public void saveIniFiles(string path, MemoryFile[] mfs, Boolean plane)
        {
            int count = 0;
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);

            for (int i = 0; i < mfs.Length; i++)
            {
                if (mfs[i].getContent() != null && mfs[i].getContent().Length != 0)
                {
                    string name = (plane) ? mfs[i].getFileNameOnly() : mfs[i].getFullName();
                    // A leading slash is dropped so Path.Combine treats the name as relative, e.g.
                    // "/etc/a.ini" becomes basePath/etc/a.ini.
                    if (name.StartsWith("/"))
                    {
                        name = name.Substring(1);
                    }

                    string path2 = null;
                    // If GetDirectoryName throws on the name, it is normalised and retried, with
                    // "__no_name__" used when nothing usable remains.
                    try
                    {
                        path2 = Path.GetDirectoryName(name);
                    }
                    catch (Exception)
                    {
                        name = DeviceUtilities.getNormalizedPathString(name);

                        if (name == null || name.Trim().Length == 0)
                        {
                            name = "__no_name__";
                        }

                        path2 = Path.GetDirectoryName(name);
                    }

                    // Names that resolve outside the base folder, such as "../x.ini", are skipped
                    // without writing anything.
                    string target = Path.GetFullPath(Path.Combine(basePath, name));
                    if (!IsInsideFolder(basePath, target))
                    {
                        continue;
                    }

                    // Directories are created only when the name has a folder part; a bare name is
                    // written straight into the base folder.
                    if (!string.IsNullOrEmpty(path2))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                    }

                    File.WriteAllBytes(target, mfs[i].getContent());
                    count++;
                }
            }
        }

        /// <summary>
        /// Appending a separator to the base stops prefix matches on sibling folders, e.g. base
        /// "C:\out" gives root "C:\out\", so "C:\output\a" is rejected; the comparison ignores
        /// case.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string target)
        {
            string root = baseFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The parser may fill or replace the dictionary through ref. Each indexed file then takes
        /// parameters stored under its own key, or failing that from the first entry whose
        /// AliasName equals the key. The comparison is exact and case-sensitive against lower-cased
        /// keys, and _loadedFiles must already exist.
        /// </summary>
        public void SetAllEncryptionParametersFromMetadataFile(MemoryFile memoryFile)
        {
            CryptoUtilities.ParseAllEncryptionParametersFromMetadataFile(memoryFile, this, ref _loadedFilesEncryptionParameters);
            foreach (string absoluteName in _loadedFiles.Keys)
            {

                if (_loadedFilesEncryptionParameters.TryGetValue(absoluteName, out EncryptionParameters encryptionParameters))
                {
                    _loadedFiles[absoluteName].SetEncryptionParameters(encryptionParameters);
                }
                else
                {
                    foreach (KeyValuePair<string, EncryptionParameters> keyValue in _loadedFilesEncryptionParameters)
                    {
                        if (keyValue.Value.AliasName == absoluteName)
                        {
                            _loadedFiles[absoluteName].SetEncryptionParameters(keyValue.Value);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the per-file parameters are cleared; _loadedFilesEncryptionParameters keeps its
        /// entries. The index must be non-null.
        /// </summary>
        public void RemoveAllEncryptionParameters()
        {
            foreach (MemoryFile file in _loadedFiles.Values)
            {
                if (file.HasEncryptionParameters())
                {
                    file.SetEncryptionParameters(null);
                }
            }
        }
    }
}
