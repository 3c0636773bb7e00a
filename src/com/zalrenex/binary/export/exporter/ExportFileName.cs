/*
 * Expands an export file name template into a path in three steps: the base class fills measure,
 * device, export-date and counter placeholders, then a leading {root:...} placeholder becomes a
 * directory, then the export type may be appended as the extension. The root placeholder strings
 * are built once in the static constructor and shared by every instance. getComputedFileName
 * freezes the export date, root and extension into an immutable struct. Later getPath calls on
 * that struct fill in only the remaining device, measure and counter placeholders.
 */
using System;
using System.IO;

namespace com.zalrenex.binary.export.exporter
{
    public class ExportFileName : MeasureDependantName, IExportFileName
    {
        /// <summary>
        /// Each member name becomes a {root:name} placeholder. Its integer value is the index into
        /// RootDicStrings, which only lines up while the seven members keep their default values 0
        /// to 6.
        /// </summary>
        public enum RootDirectory
        {
            /// <summary>
            /// User selectable directory
            /// </summary>
            userSelect,
            /// <summary>
            /// Application install directory.
            /// </summary>
            program,
            /// <summary>
            /// Application temporary directory.
            /// </summary>
            temp,
            /// <summary>
            /// Document directory for this user.
            /// </summary>
            documents,
            /// <summary>
            /// actual execution directory.
            /// </summary>
            current,
            /// <summary>
            /// Current user directory on desktop.
            /// </summary>
            desktop,
            /// <summary>
            /// Application data directory.
            /// </summary>
            appData
        };

        /// <summary>
        /// Root placeholders in enum order, so RootDicStrings[(int)RootDirectory.temp] holds
        /// "{root:temp}".
        /// </summary>
        protected static String[] RootDicStrings;
        static ExportFileName()
        {
            // Enum.GetValues returns members sorted by value, so with default numbering idx equals
            // the member's integer value.
            Array arr = Enum.GetValues(typeof(RootDirectory));
            int capacity = arr.Length;
            RootDicStrings = new string[capacity];
            for (int idx = 0; idx < capacity; idx++)
            {
                RootDicStrings[idx] = "{root:" + arr.GetValue(idx).ToString() + "}";
            }
        }


        /// <summary>
        /// When true, getPartialPath appends the export type to a resolved path that has no
        /// extension yet.
        /// </summary>
        protected bool _useExportFileExtension = true;

        public bool getUseExportFileExtension()
        {
            return _useExportFileExtension;
        }


        /// <summary>
        /// Returns this so configuration calls can be chained.
        /// </summary>
        public ExportFileName setUseExportFileExtension(bool value)
        {
            _useExportFileExtension = value;
            return this;
        }


        /// <summary>
        /// True only when the template begins with {root:userSelect}, meaning a userPath is needed
        /// to root it. A userSelect placeholder elsewhere in the template is not reported.
        /// </summary>
        public bool needUserRoot()
        {
            return _path.StartsWith(RootDicStrings[(int)RootDirectory.userSelect]);
        }


        /// <summary>
        /// Passes an empty userPath and export type, so no extension is appended and a
        /// {root:userSelect} prefix is replaced by an empty string.
        /// </summary>
        public override string getPath(DateTime exportDate, DateTime measureDate, string sensorSn, string sensorName, int counter)
        {
            return getPath(exportDate, measureDate, sensorSn, sensorName, string.Empty, counter, string.Empty);
        }

        public string getPath(DateTime exportDate, DateTime measureDate, string sensorSn, string sensorName, string userPath, int count, string exportType)
        {
            // A null serial number becomes EmptyStringValue. A null name falls back to the serial
            // number, then to EmptyStringValue. As a result, {sn} and {name} are replaced even
            // when the values are missing.
            return getPartialPath(this, exportDate, measureDate, sensorSn ?? MeasureDependantName.EmptyStringValue, sensorName??sensorSn??MeasureDependantName.EmptyStringValue, userPath, count, exportType);
        }

        /// <summary>
        /// Fills in the measure placeholders first, then the root placeholder, then adds the export
        /// type as the file's extension.
        /// </summary>
        public static string getPartialPath(IExportFileName efn, DateTime? exportDate, DateTime? measureDate, string sensorSn, string sensorName, string userPath, int? count, string exportType)
        {
            // Within this call, measure and device values go in before the root. Text brought in
            // by a root directory or userPath is therefore not scanned here for {sn}, {year} or
            // other placeholders.
            string path = MeasureDependantName.getPartialPath(efn, exportDate, measureDate, sensorSn, sensorName, count);
            int index = 0;
            // The loop runs only while the path starts with "{root:", so a path not beginning with
            // a root placeholder keeps any it contains. Example: "{root:temp}/x" misses userSelect
            // and program, then at index 2 gets the temp folder in place of the placeholder. It no
            // longer starts with "{root:", so the loop ends.
            while ((index < RootDicStrings.Length) && path.StartsWith("{root:"))
            {
                // Replace swaps every occurrence. For RootDirectory.current the value is empty, so
                // "{root:current}/a" becomes "/a"; a null userPath for userSelect removes the
                // placeholder.
                path = path.Replace(RootDicStrings[index], getRootDirectoryValueImpl((RootDirectory)index, userPath));
                index++;
            }
            // The export type is the file's extension when the path has none: "a/b" with type
            // "CSV" becomes "a/b.csv".
            if (efn.getUseExportFileExtension() && !string.IsNullOrEmpty(exportType) && !string.IsNullOrEmpty(path) && !Path.HasExtension(path))
            {
                path = path + "." + exportType.ToLowerInvariant();
            }
            return path;

        }


        public string getRootDirectoryValue(RootDirectory type, string userPath)
        {
            return getRootDirectoryValueImpl(type, userPath);
        }

        /// <summary>
        /// userSelect returns the caller's userPath unchanged, while current and any value outside
        /// the enum return an empty string. The other roots come from LocalDirectory,
        /// Path.GetTempPath or Environment special folders.
        /// </summary>
        protected static string getRootDirectoryValueImpl(RootDirectory type, string userPath)
        {
            switch (type)
            {
                case RootDirectory.userSelect:
                    return userPath;
                case RootDirectory.program:
                    return LocalDirectory.ExecutablePathOnly;
                case RootDirectory.temp:
                    return Path.GetTempPath();
                case RootDirectory.documents:
                    return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                case RootDirectory.current:
                    return string.Empty;
                case RootDirectory.desktop:
                    return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                case RootDirectory.appData:
                    return LocalDirectory.getApplicationDataPath();
                default:
                    return string.Empty;
            }
        }


        /// <summary>
        /// Resolves the export date, root directory and extension now from exportDate, userPath and
        /// exportType. It returns a snapshot whose getPath fills only device, measure and counter
        /// placeholders; this template is left unchanged.
        /// </summary>
        public IExportFileName getComputedFileName(string userPath, string exportType, DateTime exportDate)
        {
            return new ImmutableExportFileName(this, userPath, exportType, exportDate);
        }


        /// <summary>
        /// Holds a partly resolved path plus dependency flags copied from the source. The export
        /// flags are fixed to false because export placeholders are already replaced, which keeps
        /// getPartialPath from touching them again.
        /// </summary>
        private struct ImmutableExportFileName : IExportFileName
        {
            private string _path;
            private bool _isDeviceSnDependant;
            private bool _isDeviceNameDependant;
            private bool _isMeasureYearDependant;
            private bool _isMeasureMonthDependant;
            private bool _isMeasureDayDependant;

            private bool _isFirstMeasureYearDependant;
            private bool _isFirstMeasureMonthDependant;
            private bool _isFirstMeasureDayDependant;
            private bool _isFirstMeasureHourDependant;
            private bool _isFirstMeasureMinuteDependant;
            private bool _isFirstMeasureSecondDependant;

            private bool _isCounterDependant;
            private bool _useExportFileExtension;

            public ImmutableExportFileName(IExportFileName efn, string userPath, string exportType, DateTime exportDate)
            {
                // Measure date, serial number, name and counter are passed as null, so their
                // placeholders survive in _path for later getPath calls.
                _path = ExportFileName.getPartialPath(efn, exportDate, null, null, null, userPath, null, exportType);
                // Flags come from the source template. The sn, name, measure and counter
                // placeholders were left untouched above, so the flags still describe what _path
                // contains.
                _isDeviceSnDependant = efn.isDeviceSnDependant();
                _isDeviceNameDependant = efn.isDeviceNameDependant();
                _isFirstMeasureDayDependant = efn.isFirstMeasureDayDependant();
                _isFirstMeasureHourDependant = efn.isFirstMeasureHourDependant();
                _isFirstMeasureMinuteDependant = efn.isFirstMeasureMinuteDependant();
                _isFirstMeasureMonthDependant = efn.isFirstMeasureMonthDependant();
                _isFirstMeasureSecondDependant = efn.isFirstMeasureSecondDependant();
                _isFirstMeasureYearDependant = efn.isFirstMeasureYearDependant();
                _isMeasureDayDependant = efn.isMeasureDayDependant();
                _isMeasureMonthDependant = efn.isMeasureMonthDependant();
                _isMeasureYearDependant = efn.isMeasureYearDependant();
                _isCounterDependant = efn.isCounterDependant();
                _useExportFileExtension = efn.getUseExportFileExtension();

            }

            public string getRootDirectoryValue(RootDirectory type, string userPath)
            {
                return ExportFileName.getRootDirectoryValueImpl(type, userPath);
            }

            public bool isEmpty()
            {
                return System.String.IsNullOrEmpty(_path);
            }

            public string getTemplatePath()
            {
                return _path;
            }


            public bool getUseExportFileExtension()
            {
                return _useExportFileExtension;
            }


            public bool needUserRoot()
            {
                //Should never ask, because all string are resolved.
                return false;
            }


            public bool isDeviceSnDependant()
            {
                return _isDeviceSnDependant;
            }

            public bool isDeviceNameDependant()
            {
                return _isDeviceNameDependant;
            }

            public bool isMeasureYearDependant()
            {
                return _isMeasureYearDependant;
            }

            public bool isMeasureMonthDependant()
            {
                return _isMeasureMonthDependant;
            }

            public bool isMeasureDayDependant()
            {
                return _isMeasureDayDependant;
            }

            public bool isMeasureDateDependant()
            {
                return _isMeasureYearDependant || _isMeasureMonthDependant || _isMeasureDayDependant;
            }

            public bool isFirstMeasureYearDependant()
            {
                return _isFirstMeasureYearDependant;
            }

            public bool isFirstMeasureMonthDependant()
            {
                return _isFirstMeasureMonthDependant;
            }

            public bool isFirstMeasureDayDependant()
            {
                return _isFirstMeasureDayDependant;
            }

            public bool isFirstMeasureHourDependant()
            {
                return _isFirstMeasureHourDependant;
            }

            public bool isFirstMeasureMinuteDependant()
            {
                return _isFirstMeasureMinuteDependant;
            }

            public bool isFirstMeasureSecondDependant()
            {
                return _isFirstMeasureSecondDependant;
            }

            public bool isFirstMeasureDateDependant()
            {
                return _isFirstMeasureYearDependant || _isFirstMeasureMonthDependant || _isFirstMeasureDayDependant || _isFirstMeasureHourDependant || _isFirstMeasureMinuteDependant || _isFirstMeasureSecondDependant;
            }

            public bool isExportYearDependant()
            {
                return false;
            }

            public bool isExportMonthDependant()
            {
                return false;
            }

            public bool isExportDayDependant()
            {
                return false;
            }

            public bool isExportHourDependant()
            {
                return false;
            }

            public bool isExportMinuteDependant()
            {
                return false;
            }

            public bool isExportSecondDependant()
            {
                return false;
            }

            public bool isExportDateDependant()
            {
                return false;
            }

            public bool isCounterDependant()
            {
                return _isCounterDependant;
            }

            public string getPath(DateTime exportDate, DateTime measureDate, string sensorSn, string sensorName, int counter)
            {
                return getPath(exportDate, measureDate, sensorSn ?? MeasureDependantName.EmptyStringValue, sensorName??sensorSn??MeasureDependantName.EmptyStringValue, string.Empty, counter, string.Empty);
            }

            public string getPath(DateTime exportDate, DateTime measureDate, string sensorSn, string sensorName, string userPath, int counter, string exportType)
            {
                // Passes a null export type so the extension added when the snapshot was built is
                // not appended again. The exportDate argument has no effect because every export
                // flag here is false.
                return ExportFileName.getPartialPath(this, exportDate, measureDate, sensorSn ?? MeasureDependantName.EmptyStringValue, sensorName??sensorSn??MeasureDependantName.EmptyStringValue, userPath, counter, null);
            }
        }
    }
}
