/*
 * Builds the record stream for a multi-sensor export by grouping sensor files, choosing the first
 * and last statement of each file that falls in the export range, and handing each group to a
 * RecordsEnumeratorElement that yields measurements. initEnumerator must run before getNextReleve.
 * It reads the exporter's settings, lays out the template measurement _currentReleve from the used
 * columns, and then builds the groups in initRecords, which can merge sensors and give them ids
 * through unifyFiles. The template's data-type positions serve as the shared index space for the
 * duplicate-suppression and state-change lists. In sync mode, per-sensor periods and next-expected
 * dates are kept so that treatIsSyncRecord can drop records that come too early.
 */
using com.zalrenex.binary.datafile;
using com.zalrenex.binary.export.columns;
using com.zalrenex.binary.export.exporter;
using com.zalrenex.binary.export.exporter.csv;
using System;
using System.Collections.Generic;

namespace com.zalrenex.binary.export
{

    public class RecordsEnumeratorMulti : IRecordsEnumerator
    {
        /// <summary>
        /// When true, each sensor (after merging in unifyFiles) gets its own record group keyed by
        /// its unique id; otherwise every file goes into the single group 0.
        /// </summary>
        protected bool _separateSensors;
        /// <summary>
        /// Both this flag and _isOnlyIfAsync are compared against the same record-type value, so at
        /// most one of them is true.
        /// </summary>
        protected bool _isOnlySync;
        protected bool _isOnlyIfAsync;
        /// <summary>
        /// True only when the definition carries a CSV extension that asks for lines at the file
        /// beginning.
        /// </summary>
        protected bool _isCreateFakeData;
        protected bool _isDoNotWriteDuplicateValues;
        protected bool _isCreateStateChangeLines;
        /// <summary>
        /// Set by treatIsSyncRecord whenever a record is skipped, and cleared again by
        /// initEnumerator.
        /// </summary>
        protected bool _hadAsyncRecordsRemoved = false;

        protected IExporter _exporter;
        protected ISensorExportInfos[] _files;
        /// <summary>
        /// Maps a group key to its file elements, each paired with the index of the next statement
        /// to read; treatIsSyncRecord advances that index and sets it to int.MaxValue once the
        /// element is used up.
        /// </summary>
        protected Dictionary<int, List<Doublet<IExportElement, int>>> _records;

        /// <summary>
        /// Record counts per group key (0 when sensors are not separated), filled by initRecords.
        /// </summary>
        protected Dictionary<int, int> _recordsTotalNumberBySensor;

        /// <summary>
        /// Positions in _currentReleve of the data types configured for change lines; filled by
        /// initReleve.
        /// </summary>
        private List<int> _stateChangeIndices;
        private Dictionary<int, ExportMutableMeasurement> _previousValuesForStateChanges;

        private ExportMutableMeasurement _realReleve;
        /// <summary>
        /// Template measurement: its data-type array, sized by initReleve, defines the value index
        /// used everywhere in this class, and per-sensor clones of it hold previous values.
        /// </summary>
        protected ExportMutableMeasurement _currentReleve = new ExportMutableMeasurement(DateTime.MinValue, null, null);
        /// <summary>
        /// Computed on the first call to getAvailableDatatypesAndProbes and then reused; nothing in
        /// this class clears it.
        /// </summary>
        protected C5.HashSet<IDataTypeProbe> _availableDatatypesAndProbes;

        private Dictionary<int, ExportMutableMeasurement> _previousValuesForDuplicates;

        /// <summary>
        /// Divisor for progress; initRecords replaces it with the real count, which may be 0, and
        /// getRecordsCurrentProgress returns 100 before dividing in that case.
        /// </summary>
        private int _recordsTotalNumber = 1;

        protected IExportColumnDefinition[] _usedColumns;

        /// <summary>
        /// Sync mode only: for each sensor uid, the earliest time at which its next record is
        /// accepted.
        /// </summary>
        private Dictionary<int, DateTime> _nextWaitedRecordDates;
        /// <summary>
        /// Sync mode only: for each sensor uid, the smallest longer cycle of its elements, used as
        /// a step in seconds.
        /// </summary>
        private Dictionary<int, int> _usedPeriods;
        /// <summary>
        /// Built lazily by createFirstValueRecord and cleared by initEnumerator.
        /// </summary>
        protected ExportMutableMeasurement _firstValuesRecord;
        private List<int> _doNotDuplicateIndices;
        protected List<RecordsEnumeratorElement> _enumerators;
        /// <summary>
        /// -1 until initEnumerators finds at least one group; otherwise the index of the group
        /// currently being read.
        /// </summary>
        protected int _currentEnumerator;

        /// <summary>
        /// Only stores its arguments; no work happens until initEnumerator is called.
        /// </summary>
        public RecordsEnumeratorMulti(AbstractExporter exporter, ISensorExportInfos[] files)
        {
            this._exporter = exporter;
            this._files = files;
        }

        /// <summary>
        /// Returns null when column creation is off. Otherwise it returns one DataColumn per
        /// distinct data type and probe found in the first statement of each in-range, non-extra
        /// element of the selected sensors, in sorted order.
        /// </summary>
        public List<IExportColumnDefinition> AddColumnsFromFiles()
        {
            CreateColumns createInexistingColumns = _exporter.getExportDefinition().getCreateInexistingColumns();

            if (createInexistingColumns == CreateColumns.noCreate)
            {
                return null;
            }

            List<IDataTypeProbe> allDataTypesProbes = new List<IDataTypeProbe>();
            List<IExportColumnDefinition> addedColumns = new List<IExportColumnDefinition>();

            foreach (ISensorExportInfos exportInfos in _files)
            {
                // An empty sensor list means no filter, so every sensor is included.
                if (_exporter.getExportDefinition().getSensors().Count <= 0
                        || _exporter.getExportDefinition().getSensors().Contains(exportInfos.getSensorSn()))
                {
                    exportInfos.sortElements();
                    IMeasurement measure = null;
                    foreach (IExportElement file in exportInfos.getElements())
                    {
                        if (!file.IsExtraData() && isFileInDates(file))
                        {
                            // Only the first statement is inspected; isFileInDates has already
                            // rejected elements with no statements, so index 0 exists.
                            measure = file.getStatements()[0];
                            for (int j = 0; j < measure.getDataTypes().Length; j++)
                            {
                                IDataTypeProbe datatyp = measure.getDataTypes()[j];
                                if (!(datatyp is AdvancedDataTypeProbe))
                                {
                                    // Plain data types are replaced by the instance
                                    // DataTypeProbe.get returns for their import number and probe
                                    // before the Contains check; advanced ones are kept as they
                                    // are.
                                    datatyp = DataTypeProbe.get(datatyp.getImportNum(), datatyp.getProbe());
                                }

                                if (!allDataTypesProbes.Contains(datatyp))
                                {
                                    allDataTypesProbes.Add(datatyp);
                                }
                            }
                        }
                    }
                }
            }

            allDataTypesProbes.Sort();
            foreach (IDataTypeProbe probe in allDataTypesProbes)
            {
                addedColumns.Add(new DataColumn(probe));    
            }

            return addedColumns;
        }

        /// <summary>
        /// Creates one element enumerator per group in the dictionary's enumeration order and
        /// passes this instance to each as its parent.
        /// </summary>
        public void initEnumerators()
        {
            foreach (KeyValuePair<int, List<Doublet<IExportElement, int>>> pairs in _records)
            {
                _enumerators.Add(new RecordsEnumeratorElement(_exporter, _files, pairs.Value, this, pairs.Key));
            }

            // With no groups, _currentEnumerator stays at -1; getNextReleve checks the count
            // first, so that value is never used as an index.
            if (_enumerators.Count > 0)
            {
                _currentEnumerator = 0;
            }
        }

        public bool getRecordsHaveDataTypesAndProbes(IDataTypeProbe dtp)
        {
            return getAvailableDatatypesAndProbes().Contains(dtp);
        }

        /// <summary>
        /// The order of calls matters here. _usedColumns must be set before initReleve, which reads
        /// it. The duplicate and state-change setups must create their index lists before
        /// initReleve appends to them. initReleve must lay out _currentReleve before initRecords,
        /// which tests elements against it and clones it for each sensor.
        /// </summary>
        public void initEnumerator()
        {
            _enumerators = new List<RecordsEnumeratorElement>();
            _currentEnumerator = -1;

            _recordsTotalNumberBySensor = new Dictionary<int, int>();

            _separateSensors = _exporter.getSeparateSensors();

            _usedColumns = _exporter.getUsedColumns();
            _usedPeriods = null;
            _firstValuesRecord = null;
            _hadAsyncRecordsRemoved = false;

            _isOnlySync = _exporter.getExportDefinition().getWritedRecordTypes() == RecordsTypes.sync;
            _isOnlyIfAsync = _exporter.getExportDefinition().getWritedRecordTypes() == RecordsTypes.async;
            _isCreateFakeData = _exporter.getExportDefinition().getExtension() is BaseCsvExportDefinitionExtender
                                && ((BaseCsvExportDefinitionExtender)_exporter.getExportDefinition().getExtension())
                                    .getCreateLinesAtFileBeginning();

            initDoNotWriteDuplicateValues();
            initCreateStateChangesLines();

            // The template's time becomes the from date, or DateTime.MinValue when there is none.
            initReleve(_currentReleve);

            _recordsTotalNumber = 1;
            initRecords();

            initEnumerators();
        }

        /// <summary>
        /// Drains the current group until it yields null, then moves to the next group and
        /// re-initializes the column definitions so each group starts fresh. It returns null once
        /// every group is exhausted, or as soon as cancellation is seen between groups.
        /// </summary>
        public ExportMutableMeasurement getNextReleve()
        {
            if (_enumerators != null && _enumerators.Count > 0)
            {
                while (_currentEnumerator < _enumerators.Count)
                {
                    ExportMutableMeasurement releve = _enumerators[_currentEnumerator].getNextReleve();
                    if (releve != null)
                    {
                        return releve;
                    }
                    _currentEnumerator++;
                    if (_exporter.getIsCanceled())
                    {
                        return null;
                    }
                    initUsedColumns();
                }
            }
            return null;
        }

        public ISensorExportInfos[] getSensorExportInfos()
        {
            return _files;
        }

        /// <summary>
        /// Percentage of records read, for example 250 read out of 1000 gives 25. Any current count
        /// at or above the total returns 100, which also covers a total of 0.
        /// </summary>
        public float getRecordsCurrentProgress()
        {
            int current = getRecordsCurrentNumber();
            if (current >= _recordsTotalNumber)
            {
                return 100;
            }
            return (float)current * 100 / _recordsTotalNumber;
        }

        public int getRecordsCurrentNumber()
        {
            int value = 0;
            if (_enumerators == null)
            {
                return 0;
            }
            // Only positive counts from the child enumerators are added, so negative values are
            // ignored.
            foreach (IRecordsEnumerator enumerator in _enumerators)
            {
                if (enumerator.getRecordsCurrentNumber() > 0)
                {
                    value += enumerator.getRecordsCurrentNumber();
                }
            }
            return value;
        }

        /// <summary>
        /// The key is the group key, so only 0 exists when sensors are not separated; any other key
        /// throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public int getRecordsTotalNumber(int uid)
        {
            return _recordsTotalNumberBySensor[uid];
        }

        /// <summary>
        /// Duplicate suppression is on when the definition lists at least one data type; only then
        /// are the index list and per-sensor map created. The map's entries are added later in
        /// initRecords.
        /// </summary>
        protected void initDoNotWriteDuplicateValues()
        {
            _previousValuesForDuplicates = null;
            _isDoNotWriteDuplicateValues = _exporter.getExportDefinition().getDataToNotDuplicate() != null 
                                            && _exporter.getExportDefinition().getDataToNotDuplicate().Count > 0;
            _doNotDuplicateIndices = null;
            if (isDoNotWriteDuplicateValues())
            {
                _doNotDuplicateIndices = new List<int>();
                _previousValuesForDuplicates = new Dictionary<int, ExportMutableMeasurement>();
            }
        }

        /// <summary>
        /// Same pattern as initDoNotWriteDuplicateValues, applied to the data types that get
        /// state-change lines.
        /// </summary>
        protected void initCreateStateChangesLines()
        {
            _realReleve = null;
            _previousValuesForStateChanges = null;
            _isCreateStateChangeLines = _exporter.getExportDefinition().getDataToCreateChangeLines() != null 
                                        && _exporter.getExportDefinition().getDataToCreateChangeLines().Count > 0;
            _stateChangeIndices = null;
            if (isCreateStateChangeLines())
            {
                _stateChangeIndices = new List<int>();
                _previousValuesForStateChanges = new Dictionary<int, ExportMutableMeasurement>();
            }
        }

        public bool isCreateChangeLines()
        {
            return _isCreateStateChangeLines;
        }

        public bool isCreateChangeLines(IDataTypeProbe dtp)
        {
            return _isCreateStateChangeLines && _exporter.getExportDefinition().getDataToCreateChangeLines().Contains(dtp);
        }

        public bool isDoNotDuplicate(IDataTypeProbe dtp)
        {
            return _isDoNotWriteDuplicateValues && _exporter.getExportDefinition().getDataToNotDuplicate().Contains(dtp);
        }

        /// <summary>
        /// Compares value with the last value stored for the sensor at that index and returns true
        /// when they are equal. Otherwise, when overwriteChange is set and the index is a
        /// no-duplicate index, the new value is stored. For example, a stored 5 and an incoming 5
        /// give true; an incoming 6 stores 6 and gives false. A null value, or the feature being
        /// off, always gives false.
        /// </summary>
        public bool isDuplicateValue(int sensorId, int indice, object value, bool overwriteChange)
        {
            if (_previousValuesForDuplicates != null && value != null)
            {
                ExportMutableMeasurement previousValuesForDuplicates = _previousValuesForDuplicates[sensorId];
                if (value.Equals(previousValuesForDuplicates.getValueAsObject(indice)))
                {
                    return true;
                }
                if (overwriteChange && _doNotDuplicateIndices.Contains(indice))
                {
                    previousValuesForDuplicates.setValue(value, indice);
                }
            }
            return false;
        }


        /// <summary>
        /// Sizes the measurement's arrays to the number of distinct non-static column data types
        /// and assigns them positions in the set's enumeration order. Those positions are appended
        /// to the state-change and no-duplicate lists, which initEnumerator recreates first so they
        /// do not grow across runs.
        /// </summary>
        public void initReleve(ExportMutableMeasurement releve)
        {
            int numberOfDataTypes = 0;
            if (_exporter.getFrom().HasValue)
            {
                releve.setTime(_exporter.getFrom().Value);
            }
            else
            {
                releve.setTime(DateTime.MinValue);
            }

            C5.HashSet<IDataTypeProbe> datatypePp = getUsedDatatypesAndProbes(); 
            numberOfDataTypes += datatypePp.Count;
            releve.setDataTypes(new IDataTypeProbe[numberOfDataTypes]).setValues(new Object[numberOfDataTypes]);

            int i = 0;
            foreach (IDataTypeProbe dataTypeProbe  in datatypePp)
            {
                releve.setDataType(dataTypeProbe, i);
                if (_isCreateStateChangeLines && isCreateChangeLines(dataTypeProbe))
                {
                    _stateChangeIndices.Add(i);
                }
                if (_isDoNotWriteDuplicateValues && isDoNotDuplicate(dataTypeProbe))
                {
                    _doNotDuplicateIndices.Add(i);
                }
                i++;
            }
        }

        /// <summary>
        /// Builds the record groups and the totals, and in sync mode also the period and next-date
        /// caches, fake leading records, and per-sensor previous-value snapshots.
        /// </summary>
        public void initRecords()
        {
            int count = 0;

            Dictionary<int, List<Doublet<IExportElement, int>>> localRecords = new Dictionary<int, List<Doublet<IExportElement, int>>>();

            bool needForCache = false;

            // Outside sync mode these caches stay null, so treatIsSyncRecord and createFakeValues
            // can only be used in sync mode.
            if (isOnlySync())
            {
                // will need this cache for sync
                _usedPeriods = new Dictionary<int, int>();
                _nextWaitedRecordDates = new Dictionary<int, DateTime>();
            }

            // Must run before the loop: it may replace _files with merged sensors and it assigns
            // the unique ids used below as keys.
            unifyFiles();

            if (!_separateSensors)
            {
                // all the elements at 0;
                localRecords[0] = new List<Doublet<IExportElement, int>>();
                _recordsTotalNumberBySensor[0] = 0;
            }
            foreach (ISensorExportInfos exportInfos in _files)
            {
                int uid = exportInfos.getUniqueId();
                // uid always identifies the sensor for the per-sensor caches, while key selects
                // the record group and collapses to 0 when sensors are not separated.
                int key = _separateSensors ? uid : 0;
                if (_exporter.getExportDefinition().getSensors().Count <= 0
                        || _exporter.getExportDefinition().getSensors().Contains(exportInfos.getSensorSn()))
                {
                    if (_separateSensors)
                    {
                        localRecords[key] = new List<Doublet<IExportElement, int>>();
                        _recordsTotalNumberBySensor[key] = 0;
                    }

                    exportInfos.sortElements();
                    IMeasurement firstMeasurement = null;
                    int tmpRecordNumber = 0;
                    foreach (IExportElement file in exportInfos.getElements())
                    {
                        if (!file.IsExtraData())
                        {
                            // -1 means the element is out of range or has no data type in the
                            // template, so it is skipped entirely.
                            int found = findFirstUsedRecordIndice(file);
                            if (found >= 0)
                            {
                                if (firstMeasurement == null)
                                {
                                    // Elements were sorted just above, so this is the first usable
                                    // statement of the first usable element; fake-data alignment
                                    // relies on it.
                                    firstMeasurement = file.getStatements()[found];
                                }
                                localRecords[key].Add(new Doublet<IExportElement, int>(file, found));
                                // found is reused to hold the number of statements from the start
                                // index up to the to date.
                                found = findRecordNumberInFile(file, found);
                                count += found;
                                tmpRecordNumber += found;
                                // check if async
                                if (isOnlyIfAsync() && file.getLongerCycle() != file.getShorterCycle())
                                {
                                    needForCache = true;
                                }

                                // Keeps the smallest longer cycle among elements not made only of
                                // async data types; for example, cycles of 300 and 60 leave 60.
                                if (isOnlySync() && !DataTypeProbe.isOnlyAsync(file.getDataTypes()))
                                {
                                    if (!_usedPeriods.ContainsKey(uid)
                                            || _usedPeriods[uid] > file.getLongerCycle())
                                    {
                                        _usedPeriods[uid] = file.getLongerCycle();
                                    }
                                }
                            }
                        }
                    }

                    // An empty group still gets one placeholder element at the from date with no
                    // data types, counted as one record; this happens only when a from date
                    // exists.
                    if (localRecords[key].Count == 0)
                    {
                        if (_exporter.getFrom().HasValue)
                        {
                            localRecords[key].Add(new Doublet<IExportElement, int>(new FileExportInfo(exportInfos,
                                new FakeBinaryFile(_exporter.getFrom().Value, new IDataTypeProbe[0], new object[0]), false, 0, 0), 0));
                            tmpRecordNumber++;
                            count++;
                        }
                    }
                    _recordsTotalNumberBySensor[key] += tmpRecordNumber;

                    if (isOnlySync())
                    {
                        // Starting at DateTime.MinValue lets the sensor's first record always pass
                        // treatIsSyncRecord.
                        _nextWaitedRecordDates[uid] = DateTime.MinValue;
                        if (isCreateFakeDataAtBeginning() && firstMeasurement != null)
                        {
                            // With no from date, the from date is derived from the first
                            // measurement and the file-name granularity. For example, year and
                            // month dependence with a first measurement on day 17 at 08:30 gives
                            // the 1st of that month at midnight. Once set on the exporter, later
                            // sensors see a from date and skip this block.
                            if (!_exporter.getFrom().HasValue
                                && _exporter.getExportDefinition().getExtension() is BaseCsvExportDefinitionExtender)
                            {
                                DateTime fromStart = DateTime.MinValue;
                                ExportFileName fileName = ((BaseCsvExportDefinitionExtender)_exporter.getExportDefinition().getExtension()).getExportFileName();
                                if (fileName.isMeasureYearDependant())
                                {
                                    fromStart = new DateTime(firstMeasurement.getTime().Year, 1, 1, 0, 0, 0);
                                    if (fileName.isMeasureMonthDependant())
                                    {
                                        fromStart = new DateTime(firstMeasurement.getTime().Year,
                                                firstMeasurement.getTime().Month, 1, 0, 0, 0);
                                        if (fileName.isMeasureDayDependant())
                                        {
                                            fromStart = new DateTime(firstMeasurement.getTime().Year,
                                                    firstMeasurement.getTime().Month, firstMeasurement.getTime().Day, 0, 0, 0);
                                        }
                                    }
                                }

                                // Stays DateTime.MinValue when the name does not depend on the
                                // year, and then the from date is left unset.
                                if (fromStart.CompareTo(DateTime.MinValue) > 0)
                                {
                                    _exporter.setFrom(fromStart);
                                }
                            }
                        }
                        if (isCreateFakeDataAtBeginning() && firstMeasurement != null)
                        {
                            if (_exporter.getFrom().HasValue)
                            {
                                FileExportInfo fakeRecords = createFakeValues(exportInfos, firstMeasurement);
                                if (fakeRecords != null)
                                {
                                    // Fake records are inserted first so they are read before the
                                    // real ones; they are not added to any record count.
                                    localRecords[key].Insert(0, new Doublet<IExportElement, int>(fakeRecords, 0));
                                }
                            }
                        }
                    }

                    if (isDoNotWriteDuplicateValues())
                    {
                        if (_previousValuesForDuplicates == null)
                        {
                            _previousValuesForDuplicates = new Dictionary<int, ExportMutableMeasurement>();
                        }
                        // Each sensor starts from its own clone of the template so that values are
                        // compared per sensor, keyed by uid even when groups share key 0.
                        _previousValuesForDuplicates[uid] = (ExportMutableMeasurement)_currentReleve.Clone();
                    }

                    if (isCreateStateChangeLines())
                    {
                        if (_previousValuesForStateChanges == null)
                        {
                            _previousValuesForStateChanges = new Dictionary<int, ExportMutableMeasurement>();
                        }
                        _previousValuesForStateChanges[uid] = (ExportMutableMeasurement)_currentReleve.Clone();
                    }
                }
            }

            // In async-only mode, if no element has differing cycles, every group is dropped and
            // nothing is enumerated, although _recordsTotalNumber still receives the count.
            if (isOnlyIfAsync() && !needForCache)
            {
                localRecords.Clear();
            }

            _records = localRecords;
            _recordsTotalNumber = count;
        }

        public Dictionary<int, ExportMutableMeasurement> getPreviousValuesForStateChanges()
        {
            return _previousValuesForStateChanges;
        }

        public List<int> getStateChangeIndices()
        {
            return _stateChangeIndices;
        }

        public Dictionary<int, int> getUsedPeriods()
        {
            return _usedPeriods;
        }

        /// <summary>
        /// When sensors are separated, entries sharing a key are merged into one
        /// CompositeSensorExportInfo. The key is the serial number plus name (by name and id), the
        /// name alone (by name), or the serial number. An empty key falls back to the serial number
        /// unless grouping by id. For example, serial numbers A, A, B give two entries.
        /// </summary>
        public void unifyFiles()
        {
            if (_separateSensors)
            {
                bool byName = _exporter.getSeparateSensorsByName();
                bool byId = _exporter.getSeparateSensorsById();
                bool hadToMerge = false;
                SortedDictionary<string, ISensorExportInfos> tmpHMap = new SortedDictionary<string, ISensorExportInfos>();
                foreach (ISensorExportInfos sensorExpInfo in _files)
                {
                    string key = byName ? (byId ? sensorExpInfo.getSensorSn()
                            + sensorExpInfo.getSensorName() : sensorExpInfo.getSensorName())
                            : sensorExpInfo.getSensorSn();
                    if (key == null)
                    {
                        key = string.Empty;
                    }
                    if (key.Length == 0 && !byId)
                    {
                        key = sensorExpInfo.getSensorSn();
                    }
                    
                    if (tmpHMap.TryGetValue(key, out ISensorExportInfos previous))
                    {
                        CompositeSensorExportInfo exportInfos = previous as CompositeSensorExportInfo;
                        if (exportInfos == null)
                        {
                            exportInfos = new CompositeSensorExportInfo(previous);
                            tmpHMap[key] = exportInfos;
                            hadToMerge = true;
                        }
                        exportInfos.AddSensorExportInfos(sensorExpInfo);
                    }
                    else
                    {
                        tmpHMap[key] = sensorExpInfo;
                    }
                }
                // _files is rebuilt only when a merge happened, and then it follows the sorted key
                // order.
                if (hadToMerge)
                {
                    _files = new ISensorExportInfos[tmpHMap.Count];
                    tmpHMap.Values.CopyTo(_files, 0);
                }
            }

            // Ids are numbered from 1 in array order on every call, after any merge.
            int indice = 1;
            foreach (ISensorExportInfos sensorExpInfo in _files)
            {
                sensorExpInfo.setUniqueId(indice++);
            }
        }

        public bool getHadAsyncRecordsRemoved()
        {
            return _hadAsyncRecordsRemoved;
        }

        public bool isCreateStateChangeLines()
        {
            return _isCreateStateChangeLines;
        }

        public bool isDoNotWriteDuplicateValues()
        {
            return _isDoNotWriteDuplicateValues;
        }

        public bool isOnlySync()
        {
            return _isOnlySync;
        }

        public bool isOnlyIfAsync()
        {
            return _isOnlyIfAsync;
        }

        public bool isCreateFakeDataAtBeginning()
        {
            return _isCreateFakeData;
        }

        /** 
         * initialize the used columns fctMapDefinition for the records
         */
        public void initUsedColumns()
        {
            // Called again by getNextReleve each time reading moves to another group.
            for (int i = 0; i < _usedColumns.Length; i++)
            {
                _usedColumns[i].init();
            }
        }

        /** 
         * get the sorted datatype and probes from the differents used column fctMapDefinition 
         * 
         * @return
         */
        public C5.HashSet<IDataTypeProbe> getUsedDatatypesAndProbes()
        {
            // Static columns are left out, and columns sharing a data type and probe give one
            // entry; the resulting count sizes the template in initReleve.
            C5.HashSet<IDataTypeProbe> allTypes = new C5.HashSet<IDataTypeProbe>();
            foreach (IExportColumnDefinition column in _usedColumns)
            {
                if (!column.isStatic())
                {
                    allTypes.Add(column.getDataTypeProbe());
                }
            }
            return allTypes;
        }

        public IExportColumnDefinition[] getUsedColumns()
        {
            return _usedColumns;
        }

        /** 
         * Return all the dataTypes and labels used in the exported files to 
         * show them to user
         * 
         * @return
         */
        public C5.HashSet<IDataTypeProbe> getAvailableDatatypesAndProbes()
        {
            // Uses whatever _files holds at the first call; later merges by unifyFiles do not
            // refresh the cached set.
            if (_availableDatatypesAndProbes == null)
            {
                C5.HashSet<IDataTypeProbe> set = new C5.HashSet<IDataTypeProbe>();
                foreach (ISensorExportInfos exportInfos in _files)
                {
                    foreach (IExportElement file in exportInfos.getElements())
                    {
                        if (!file.IsExtraData() && isFileInDates(file))
                        {
                            set.AddAll(file.getDataTypes());
                        }
                    }
                }
                _availableDatatypesAndProbes = set;
            }
            return _availableDatatypesAndProbes;
        }

        /** 
         * get the fctMapDefinition of the first statement to use for this sensor
         * 
         * @param files
         * @return
         */
        public int findFirstUsedRecordIndice(IExportElement file)
        {
            // Returns -1 for elements outside the range or without any template data type.
            if (!(isFileInDates(file) && isFileHasUsedData(file)))
            {
                return -1;
            }

            // get the first available statement
            int to = file.getStatements().Length;
            int indice = 0;
            // Takes the first statement at or after the from date, assuming statements are in time
            // order; if none qualifies, 0 is kept. Without a from date the start is 0.
            if (_exporter.getFrom().HasValue)
            {
                for (int j = 0; j < to; j++)
                {
                    DateTime date = file.getStatements()[j].getTime();
                    if (date >= _exporter.getFrom())
                    {
                        indice = j;
                        break;
                    }
                }
            }
            return indice;
        }

        /// <summary>
        /// True as soon as one of the element's data types has a position in _currentReleve; false
        /// when it has no data types.
        /// </summary>
        public bool isFileHasUsedData(IExportElement file)
        {
            if (file.getDataTypes() == null)
            {
                return false;
            }
            int to = file.getDataTypes().Length;
            for (int i = 0; i < to; i++)
            {
                if (_currentReleve.getIndice(file.getDataTypes()[i]) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /** 
         * Very simple check : file have or not acceptable dates
         * performed when the check is to be done without reading the file
         * a more expansive check will be done after reading the elements of the file to remove the records
         * of a file we cannot say in advance it will have to be rejected 
         * @param file
         * @return 
         */
        public bool isFileInDates(IExportElement file)
        {
            // Both bounds are inclusive: an element whose last date equals the from date, or whose
            // first date equals the to date, passes.
            if (_exporter.getTo().HasValue)
            {
                if (file.getFirstDataDate() > _exporter.getTo())
                {
                    return false;
                }
            }
            if (_exporter.getFrom().HasValue)
            {
                var lastDataDate = file.getLastDataDate();
                if (_exporter.getFrom().HasValue ? lastDataDate < _exporter.getFrom().Value : false)
                {
                    return false;
                }
            }
            if (file.getStatements().Length == 0)
            {
                return false;
            }
            return true;
        }


        /** 
         * Check if a FileExportInfo element have records until the "to" date
         * 
         * @param fei
         * @return
         */
        protected int findRecordNumberInFile(IExportElement fei, int begin)
        {
            // Counts statements from begin through the last one at or before the to date, scanning
            // backward. For example, 10 statements, begin 2, and the last in-range statement at 7
            // give 6. Without a to date the count is Length minus begin.
            if (begin < 0)
            {
                begin = findFirstUsedRecordIndice(fei);
            }
            if (begin < 0)
            {
                return 0;
            }
            if (!_exporter.getTo().HasValue)
            {
                return fei.getStatements().Length - begin;
            }
            for (int i = fei.getStatements().Length - 1; i >= begin; i--)
            {
                DateTime time = fei.getStatements()[i].getTime();
                if (time <= _exporter.getTo())
                {
                    return i - begin + 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Builds zero-valued records spaced by the sensor's period, from the earliest point on the
        /// first measurement's time grid that is not before the from date, up to just before that
        /// measurement. The caller has already checked that a from date exists. Returns null when
        /// the period is 0 or no slot fits.
        /// </summary>
        protected FileExportInfo createFakeValues(ISensorExportInfos sensor, IMeasurement firstStatement)
        {
            List<IMeasurement> fakeExportStatements = new List<IMeasurement>();
            _usedPeriods.TryGetValue(sensor.getUniqueId(), out int period);
            DateTime beginTime = firstStatement.getTime();
            // The integer division keeps the grid aligned with the first measurement. For example,
            // from 00:00, first 00:07:30, period 120: 450 s / 120 = 3, so the start moves back 360
            // s to 00:01:30.
            DateTime time = period > 0
                ? beginTime.Add(TimeSpan.FromSeconds(-((int)(firstStatement.getTime() - _exporter.getFrom().Value).TotalSeconds / period * period)))
                : beginTime;
            // The inner loop always pushes time past the first measurement, so the outer loop body
            // runs at most once; in the example above it produces 00:01:30, 00:03:30 and 00:05:30.
            while (period > 0 && time < firstStatement.getTime() && time >= _exporter.getFrom().Value)
            {
                createFirstValueRecord();
                while (time < firstStatement.getTime())
                {
                    fakeExportStatements.Add(((ExportMutableMeasurement)_firstValuesRecord.Clone()).setTime(time));
                    time = time.Add(TimeSpan.FromSeconds(period));
                }
            }
            if (fakeExportStatements.Count > 0)
            {
                // The fake file reports the period as both its longer and shorter cycle.
                return new FileExportInfo(sensor, new FakeBinaryFile(fakeExportStatements.ToArray()), false, period, period);
            }
            return null;
        }

        /// <summary>
        /// Builds the zero record once per run from a clone of the template, setting every value to
        /// integer 0; later calls reuse it.
        /// </summary>
        public void createFirstValueRecord()
        {
            if (_firstValuesRecord == null)
            {
                _firstValuesRecord = (ExportMutableMeasurement)_currentReleve.Clone();
                for (int i = 0; i < _firstValuesRecord.getDataTypes().Length; i++)
                {
                    _firstValuesRecord.setValue(0, i);
                }
            }
        }

        /** 
         * sync record : check if the record have to be stored by checking the period makes it 
         * possible at the
         * else remove the record and read the next
         * 	
         * @param recordInfo
         * @return 
         */
        public bool treatIsSyncRecord(Doublet<IExportElement, int> recordInfo)
        {
            // Uses the sync caches from initRecords, so it can only be called in sync mode. For
            // example, with a period of 60, a record accepted at 10:00:00 moves the next allowed
            // time to 10:01:00. A record at 10:00:30 is then skipped and one at 10:01:00 is
            // accepted.
            int uid = recordInfo.Key.getSensorUid();
            DateTime currentTime = recordInfo.Key.getStatements()[recordInfo.Value].getTime();
            if (currentTime < _nextWaitedRecordDates[uid])
            {
                // remove record
                recordInfo.Value = (recordInfo.Value + 1);
                // Past the last statement, the index becomes int.MaxValue to mark the element as
                // exhausted.
                if (recordInfo.Value >= recordInfo.Key.getStatements().Length)
                {
                    recordInfo.Value = int.MaxValue;
                }
                _hadAsyncRecordsRemoved = true;
                return true;
            }

            // A sensor with no period never gets a later date, so all of its records pass.
            if (_usedPeriods.ContainsKey(uid))
            {
                _nextWaitedRecordDates[uid] = currentTime.AddSeconds(_usedPeriods[uid]);
            }
            return false;
        }

    }
}
