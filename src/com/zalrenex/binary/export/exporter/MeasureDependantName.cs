/*
 * Turns a path template holding brace placeholders such as {sn}, {year} or {count} into a concrete
 * path by substituting device, measure-date, export-date and counter values. Each isXDependant
 * check searches the template for its placeholder text. The static getPartialPath asks those
 * checks on whatever IMeasureDependantName it receives which replacements to run, skipping every
 * value passed as null. getComputedFileName uses this to fix the export-date placeholders at the
 * current time in an immutable snapshot. The snapshot's stored flags then steer later calls that
 * fill in the remaining device, measure and counter values.
 */
using System;

namespace com.zalrenex.binary.export.exporter
{
    public partial class MeasureDependantName : IMeasureDependantName
    {

        /// <summary>
        /// Each member name wrapped in braces is a template placeholder, so day gives {day} and
        /// firstSecond gives {firstSecond}. The member's integer value indexes PathElementsStrings.
        /// </summary>
        public enum PathElements
        {
            /// <summary>
            /// Name of the device
            /// </summary>
            name,
            /// <summary>
            /// Serial number of the device
            /// </summary>
            sn, // device serial number
            /// <summary>
            /// Year of the measure
            /// </summary>
            year, // measure year
            /// <summary>
            /// month of the measure
            /// </summary>
            month,// measure month
            /// <summary>
            /// day of the measure
            /// </summary>
            day,// measure day
            /// <summary>
            /// Year of the export
            /// </summary>
            exportYear,
            /// <summary>
            /// month of the export
            /// </summary>
            exportMonth,
            /// <summary>
            /// day of the export
            /// </summary>
            exportDay,
            /// <summary>
            /// hour of the export
            /// </summary>
            exportHour,
            /// <summary>
            /// minute of the export
            /// </summary>
            exportMinute,
            /// <summary>
            /// second of the export
            /// </summary>
            exportSecond,
            /// <summary>
            /// file year of the first measure
            /// </summary>
            firstYear,
            /// <summary>
            /// file month of the first measure
            /// </summary>
            firstMonth,
            /// <summary>
            /// file day of the first measure
            /// </summary>
            firstDay,
            /// <summary>
            /// file hour of the first measure
            /// </summary>
            firstHour,
            /// <summary>
            /// file min of the first measure
            /// </summary>
            firstMinute,
            /// <summary>
            /// file second of the first measure
            /// </summary>
            firstSecond,
            /// <summary>
            /// Instance counter
            /// </summary>
            count,
            /// <summary>
            /// Type of this measure (Measure, Matrix, FFT...)
            /// </summary>
            exportType
        };

        /// <summary>
        /// The raw template. When empty, isEmpty is true and every dependency check is false.
        /// isEmpty also accepts null, but the checks call IndexOf on it and so need a non-null
        /// template.
        /// </summary>
        protected string _path = string.Empty;

        /// <summary>
        /// Placeholder strings in PathElements order, e.g. index (int)PathElements.day holds
        /// "{day}".
        /// </summary>
        protected static String[] PathElementsStrings;

        /// <summary>
        /// Put in a path in place of a serial number or name that is not known.
        /// </summary>
        public static readonly string EmptyStringValue = string.Empty;
        static MeasureDependantName()
        {
            Array arr = Enum.GetValues(typeof(PathElements));
            int capacity = arr.Length;
            PathElementsStrings = new string[capacity];
            for (int idx = 0; idx < capacity; idx++)
            {
                // The braces keep placeholders from matching inside one another. "{day}" is not a
                // substring of "{firstDay}" or "{exportDay}", so each IndexOf check and Replace
                // sees only its own element.
                PathElementsStrings[idx] = "{" + arr.GetValue(idx).ToString() + "}";
            }
        }


        public bool isEmpty()
        {
            return System.String.IsNullOrEmpty(_path);
        }

        public string getTemplatePath()
        {
            return _path;
        }


        /// <summary>
        /// Returns this for chaining. Nothing is cached, so the dependency checks read the new
        /// template on their next call.
        /// </summary>
        public MeasureDependantName setTemplatePath(string path)
        {
            _path = path;
            return this;
        }

        /// <summary>
        /// Each check is a case-sensitive substring search of the current template, so "{SN}"
        /// counts as no dependency and stays in the path.
        /// </summary>
        public bool isDeviceSnDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.sn]) >= 0;
        }

        public bool isDeviceNameDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.name]) >= 0;
        }

        public bool isMeasureYearDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.year]) >= 0;
        }

        public bool isMeasureMonthDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.month]) >= 0;
        }

        public bool isMeasureDayDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.day]) >= 0;
        }

        /// <summary>
        /// Covers year, month and day only; hour, minute and second of a measure exist only as
        /// first-measure placeholders.
        /// </summary>
        public bool isMeasureDateDependant()
        {
            return isMeasureYearDependant() || isMeasureMonthDependant() || isMeasureDayDependant();
        }

        public bool isFirstMeasureYearDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.firstYear]) >= 0;
        }

        public bool isFirstMeasureMonthDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.firstMonth]) >= 0;
        }

        public bool isFirstMeasureDayDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.firstDay]) >= 0;
        }

        public bool isFirstMeasureHourDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.firstHour]) >= 0;
        }

        public bool isFirstMeasureMinuteDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.firstMinute]) >= 0;
        }

        public bool isFirstMeasureSecondDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.firstSecond]) >= 0;
        }

        public bool isFirstMeasureDateDependant()
        {
            return isFirstMeasureYearDependant() || isFirstMeasureMonthDependant() || isFirstMeasureDayDependant() || isFirstMeasureHourDependant() || isFirstMeasureMinuteDependant() || isFirstMeasureSecondDependant();
        }

        public bool isExportYearDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.exportYear]) >= 0;
        }

        public bool isExportMonthDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.exportMonth]) >= 0;
        }

        public bool isExportDayDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.exportDay]) >= 0;
        }

        public bool isExportHourDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.exportHour]) >= 0;
        }

        public bool isExportMinuteDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.exportMinute]) >= 0;
        }

        public bool isExportSecondDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.exportSecond]) >= 0;
        }

        public bool isExportDateDependant()
        {
            return isExportYearDependant() || isExportMonthDependant() || isExportDayDependant() || isExportHourDependant() || isExportMinuteDependant() || isExportSecondDependant();
        }

        public bool isCounterDependant()
        {
            return _path.IndexOf(PathElementsStrings[(int)PathElements.count]) >= 0;
        }

        /// <summary>
        /// ExportFileName overrides this to add root and extension handling. Here a null serial
        /// number or name simply leaves its placeholder in the path.
        /// </summary>
        public virtual string getPath(DateTime exportDate, DateTime measureDate, string sensorSn, string sensorName, int counter)
        {
            return getPartialPath(this, exportDate, measureDate, sensorSn, sensorName, counter);
        }

        /// <summary>
        /// Replaces in a fixed order: serial number, name, measure date, first-measure date, export
        /// date, counter. A null argument leaves its placeholders untouched, so a template can be
        /// resolved in stages. Example: "{sn}_{year}{month}{day}_{count}" with serial "A7", a
        /// measure on 5 March 2021 and count 12 gives "A7_20210305_12". With count null it gives
        /// "A7_20210305_{count}".
        /// </summary>
        public static string getPartialPath(IMeasureDependantName efn, DateTime? exportDate, DateTime? measureDate, string sensorSn, string sensorName, int? count)
        {
            // Strings are immutable, so each Replace below yields a new value and the template
            // held by efn stays as it was.
            string path = efn.getTemplatePath();
            //we process element by element
            if (sensorSn != null && efn.isDeviceSnDependant())
            {// we do not process null object.
                // Replace swaps every occurrence, so "{sn}/{sn}.csv" gets the serial number twice.
                // Since sn goes in before name, any "{name}" text inside the serial number is
                // replaced in the next step.
                path = path.Replace(PathElementsStrings[(int)PathElements.sn], sensorSn);
            }

            if (sensorName != null && efn.isDeviceNameDependant())
            {// we do not process null object.
                path = path.Replace(PathElementsStrings[(int)PathElements.name], sensorName);
            }

            // The first-measure placeholders are filled from this same measureDate; there is no
            // separate first-measure argument.
            if (measureDate != null)
            {
                if (efn.isMeasureYearDependant())
                {// we do not process null object.
                    // D4 zero-pads to four digits, so year 2021 gives "2021" and year 5 gives
                    // "0005". Month and day use D2, so March gives "03".
                    path = path.Replace(PathElementsStrings[(int)PathElements.year], measureDate.Value.Year.ToString("D4"));
                }
                if (efn.isMeasureMonthDependant())
                {// we do not process null object.
                    path = path.Replace(PathElementsStrings[(int)PathElements.month], measureDate.Value.Month.ToString("D2"));
                }
                if (efn.isMeasureDayDependant())
                {// we do not process null object.
                    path = path.Replace(PathElementsStrings[(int)PathElements.day], measureDate.Value.Day.ToString("D2"));
                }


                if (efn.isFirstMeasureYearDependant())
                {// we do not process null object.
                    path = path.Replace(PathElementsStrings[(int)PathElements.firstYear], measureDate.Value.Year.ToString("D4"));
                }
                if (efn.isFirstMeasureMonthDependant())
                {// we do not process null object.
                    path = path.Replace(PathElementsStrings[(int)PathElements.firstMonth], measureDate.Value.Month.ToString("D2"));
                }
                if (efn.isFirstMeasureDayDependant())
                {// we do not process null object.
                    path = path.Replace(PathElementsStrings[(int)PathElements.firstDay], measureDate.Value.Day.ToString("D2"));
                }
                if (efn.isFirstMeasureHourDependant())
                {// we do not process null object.
                    // Hour is the 0 to 23 component, so a measure at 14:05:09 gives "14", "05" and
                    // "09" for hour, minute and second.
                    path = path.Replace(PathElementsStrings[(int)PathElements.firstHour], measureDate.Value.Hour.ToString("D2"));
                }
                if (efn.isFirstMeasureMinuteDependant())
                {// we do not process null object.
                    path = path.Replace(PathElementsStrings[(int)PathElements.firstMinute], measureDate.Value.Minute.ToString("D2"));
                }
                if (efn.isFirstMeasureSecondDependant())
                {// we do not process null object.
                    path = path.Replace(PathElementsStrings[(int)PathElements.firstSecond], measureDate.Value.Second.ToString("D2"));
                }
            }

            // The snapshot structs report false for every export check, so on their paths this
            // block changes nothing.
            if (exportDate != null)
            {
                if (efn.isExportYearDependant())
                {// we do not process null object.
                    path = path.Replace(PathElementsStrings[(int)PathElements.exportYear], exportDate.Value.Year.ToString("D4"));
                }

                if (efn.isExportMonthDependant())
                {// we do not process null object.
                    path = path.Replace(PathElementsStrings[(int)PathElements.exportMonth], exportDate.Value.Month.ToString("D2"));
                }

                if (efn.isExportDayDependant())
                {// we do not process null object.
                    path = path.Replace(PathElementsStrings[(int)PathElements.exportDay], exportDate.Value.Day.ToString("D2"));
                }

                if (efn.isExportHourDependant())
                {// we do not process null object.
                    path = path.Replace(PathElementsStrings[(int)PathElements.exportHour], exportDate.Value.Hour.ToString("D2"));
                }

                if (efn.isExportMinuteDependant())
                {// we do not process null object.
                    path = path.Replace(PathElementsStrings[(int)PathElements.exportMinute], exportDate.Value.Minute.ToString("D2"));
                }

                if (efn.isExportSecondDependant())
                {// we do not process null object.
                    path = path.Replace(PathElementsStrings[(int)PathElements.exportSecond], exportDate.Value.Second.ToString("D2"));
                }
            }

            if (count != null)
            {
                if (efn.isCounterDependant())
                {// we do not process null object.
                    // No padding is applied, so 7 gives "7" and 12 gives "12".
                    path = path.Replace(PathElementsStrings[(int)PathElements.count], count.Value.ToString());
                }
            }
            return path;
        }


        /// <summary>
        /// Resolves export placeholders once with DateTime.Now, so every path produced from the
        /// returned object shares one export timestamp.
        /// </summary>
        public IMeasureDependantName getComputedFileName()
        {
            return new ImmutableMeasureDependantName(this, DateTime.Now);
        }


        /// <summary>
        /// Holds a template whose export-date placeholders are already filled, plus copies of the
        /// source's other dependency flags taken at construction. Its export checks return false so
        /// getPartialPath does not revisit them.
        /// </summary>
        protected struct ImmutableMeasureDependantName : IMeasureDependantName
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

            public ImmutableMeasureDependantName(IMeasureDependantName efn, DateTime exportDate)
            {
                // Only exportDate is non-null, so serial, name, measure-date and counter
                // placeholders stay in _path for later getPath calls.
                _path = MeasureDependantName.getPartialPath(efn, exportDate, null, null, null, null);
                // Flags are read from the source template, which still holds the placeholders
                // _path keeps. Because both the path and the flags are copied, later edits to the
                // source do not reach the snapshot.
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

            }


            public bool isEmpty()
            {
                return System.String.IsNullOrEmpty(_path);
            }

            public string getTemplatePath()
            {
                return _path;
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
                // Null serial numbers and names are replaced by EmptyStringValue, with the name
                // first falling back to the serial. Their placeholders are therefore replaced
                // rather than kept. exportDate has no effect because every export flag is false.
                return MeasureDependantName.getPartialPath(this, exportDate, measureDate, sensorSn ?? MeasureDependantName.EmptyStringValue, sensorName??sensorSn??MeasureDependantName.EmptyStringValue, counter);
            }

        }
    }
}
