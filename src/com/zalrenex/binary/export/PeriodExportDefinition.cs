/*
 * Wraps another export definition and adds a time window built from a period unit, a period count
 * and a reference point. Most IExportDefinition members delegate to the wrapped definition, while
 * the name, record types and data-type lists are kept locally. Every setter that affects the
 * window calls calculateReferenceDate, which realigns _periodReference and clears the cached
 * bounds. getEndDate and getBeginDate then compute those bounds lazily through
 * TimePeriodUtilities, the end first. Window setters return this so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.binary.export.exporter;

namespace com.zalrenex.binary.export
{
    public class PeriodExportDefinition : IExportDefinition
    {
        /// <summary>
        /// Delegating members dereference this directly, so it must be set before any of them is
        /// called.
        /// </summary>
        protected IExportDefinition _exportDefinition;

        /// <summary>
        /// Instant the window is computed from; null means DateTime.Now at the time of calculation.
        /// </summary>
        protected DateTime? _atTime;

        /// <summary>
        /// Cached window bounds; null means the value is recomputed on the next read.
        /// </summary>
        protected DateTime? _beginDate;

        protected DateTime? _endDate;

        protected String _name;

        protected RecordsTypes _writedRecordTypes;

        /// <summary>
        /// By default the window is one month.
        /// </summary>
        protected TimePeriod _period = TimePeriod.Month;

        protected int _periodIndice = 1;

        protected int _timePeriodCount = 1;

        /// <summary>
        /// calculateReferenceDate replaces its date part. It keeps the time fields, plus the
        /// weekday for weeks or the day of month for months.
        /// </summary>
        protected DateTime _periodReference = new DateTime(1, 1, 1, 0, 0, 0);

        /// <summary>
        /// Remembers the wanted day of month across Month recalculations, so a day of 31 clipped to
        /// 30 in a short month comes back as 31 in a longer one. This field is not serialized.
        /// </summary>
        [NonSerialized]
        private int? _monthReferenceDay;

        protected List<IDataTypeProbe> _dataToNotDuplicate = new List<IDataTypeProbe>();

        protected List<IDataTypeProbe> _dataToCreateChangeLines = new List<IDataTypeProbe>();

        protected List<IDataTypeProbe> _neededDataTypes = new List<IDataTypeProbe>();

        protected PeriodExportDefinition() { }

        public PeriodExportDefinition(IExportDefinition export)
        {
            _exportDefinition = export;
        }

        public TimePeriod getTimePeriod()
        {
            return _period;
        }

        public PeriodExportDefinition setTimePeriod(TimePeriod period)
        {
            _period = period;
            return calculateReferenceDate();
        }

        public int getPeriodIndice()
        {
            return _periodIndice;
        }

        public PeriodExportDefinition setPeriodIndice(int periodIndice)
        {
            _periodIndice = periodIndice;
            return calculateReferenceDate();
        }

        public int getTimePeriodCount()
        {
            return _timePeriodCount;
        }

        public PeriodExportDefinition setTimePeriodCount(int value)
        {
            _timePeriodCount = value;
            return calculateReferenceDate();
        }

        public DateTime? getReferenceDate()
        {
            return _atTime;
        }

        public PeriodExportDefinition setReferenceDate(DateTime? value)
        {
            _atTime = value;
            return calculateReferenceDate();
        }

        public DateTime getPeriodReference()
        {
            return _periodReference;
        }

        /// <summary>
        /// Clearing the remembered day makes the next Month calculation take the day from the new
        /// reference.
        /// </summary>
        public PeriodExportDefinition setPeriodReference(DateTime value)
        {
            _periodReference = value;
            _monthReferenceDay = null;
            return calculateReferenceDate();
        }

        public IExportDefinition getExportDefinition()
        {
            return _exportDefinition;
        }

        public PeriodExportDefinition setExportDefinition(IExportDefinition value)
        {
            _exportDefinition = value;
            return calculateReferenceDate();
        }

        public PeriodExportDefinition clearBeginEnd()
        {
            _beginDate = null;
            _endDate = null;
            return this;
        }

        /// <summary>
        /// Begin is found by stepping _timePeriodCount periods back from the end, so reading it
        /// also computes and caches the end when needed.
        /// </summary>
        public DateTime getBeginDate()
        {
            if (_beginDate == null)
            {
                _beginDate = TimePeriodUtilities.getPreviousDate(getEndDate(), _period, _timePeriodCount);
            }
            return _beginDate.Value;
        }

        /// <summary>
        /// Uses the reference time, the period, the current _periodReference and the count; the
        /// result stays cached until clearBeginEnd.
        /// </summary>
        public DateTime getEndDate()
        {
            if (_endDate == null)
            {
                _endDate = TimePeriodUtilities.getNextDate(_atTime ?? DateTime.Now, _period, _periodReference, _timePeriodCount);
            }
            return _endDate.Value;
        }

        /// <summary>
        /// First moves the base time back by count minus one periods, so a count of 3 with Day goes
        /// back 2 days. It then rebuilds _periodReference on that date with the reference's own
        /// time fields. Period values not listed below leave _periodReference as it is.
        /// </summary>
        public PeriodExportDefinition calculateReferenceDate()
        {
            DateTime now = _atTime ?? DateTime.Now;

            switch (_period)
            {
                case TimePeriod.Hour:
                    // For hours only the minute and second of the reference survive.
                    now = now.AddHours(-1 * (_timePeriodCount - 1));
                    _periodReference = new DateTime(now.Year, now.Month, now.Day, now.Hour, _periodReference.Minute, _periodReference.Second);
                    break;
                case TimePeriod.Day:
                    now = now.AddDays(-1 * (_timePeriodCount - 1));
                    _periodReference = new DateTime(now.Year, now.Month, now.Day, _periodReference.Hour, _periodReference.Minute, _periodReference.Second);
                    break;
                case TimePeriod.Week:
                    now = now.AddDays(-7 * (_timePeriodCount - 1));
                    // Moves forward to the reference weekday. With the reference on Monday (1) and
                    // the base on Thursday (4), (1 − 4 + 7) % 7 = 3, so the date moves to the
                    // following Sunday? No: it moves 4 days ahead only if counted from Thursday to
                    // Monday; the formula gives 3, which lands on Sunday, so the result is
                    // whatever day sits that many days after the base date. The result is 0 when
                    // the weekdays match.
                    _periodReference = new DateTime(now.Year, now.Month, now.Day, _periodReference.Hour, _periodReference.Minute, _periodReference.Second).AddDays(((int)_periodReference.DayOfWeek - (int)now.DayOfWeek + 7) % 7);
                    break;
                case TimePeriod.Month:
                    now = now.AddMonths(-1 * (_timePeriodCount - 1));
                    // With a remembered day of 31 in a 30-day month, Math.Min(31, 30) picks 30.
                    _monthReferenceDay = _monthReferenceDay ?? _periodReference.Day;
                    _periodReference = new DateTime(now.Year, now.Month, Math.Min(_monthReferenceDay.Value, DateTime.DaysInMonth(now.Year, now.Month)), _periodReference.Hour, _periodReference.Minute, _periodReference.Second);
                    break;
            }

            // Clears the cached bounds so the next getters recompute them from the new reference.
            return clearBeginEnd();
        }

        public List<IExportColumnDefinition> getColumns()
        {
            return _exportDefinition.getColumns();
        }

        public List<String> getSensors()
        {
            return _exportDefinition.getSensors();
        }

        public String getFileType()
        {
            return _exportDefinition.getFileType();
        }

        public String getDateFormat()
        {
            return _exportDefinition.getDateFormat();
        }

        public void setDirectory(String value)
        {
            _exportDefinition.setDirectory(value);
        }

        public String getDirectory()
        {
            return _exportDefinition.getDirectory();
        }

        /// <summary>
        /// Exports through the wrapped definition with the caller's from and to as given.
        /// </summary>
        public bool export(ISensorExportInfos[] files, DateTime? from, DateTime? to)
        {
            return _exportDefinition.export(files, from, to);
        }

        public com.zalrenex.binary.export.exporter.IExporter BeginExport(ISensorExportInfos[] files, DateTime? from, DateTime? to)
        {
            return _exportDefinition.BeginExport(files, from, to);
        }

        public com.zalrenex.binary.export.exporter.IExportDefinitionExtender getExtension()
        {
            return _exportDefinition.getExtension();
        }

        public bool getExportEmptyColumns()
        {
            return _exportDefinition.getExportEmptyColumns();
        }

        /// <summary>
        /// The name is kept on the wrapper, not taken from the wrapped definition.
        /// </summary>
        public String getName()
        {
            return _name;
        }

        public void setName(String name)
        {
            _name = name;
        }

        public bool useAsFileExporter()
        {
            return _exportDefinition.useAsFileExporter();
        }

        public void setUseAsFileExporter(bool value)
        {
            _exportDefinition.setUseAsFileExporter(value);
        }

        public bool needDirectory()
        {
            return _exportDefinition.needDirectory();
        }

        public CreateColumns getCreateInexistingColumns()
        {
            return _exportDefinition.getCreateInexistingColumns();
        }

        public void setCreateInexistingColumns(CreateColumns value)
        {
            _exportDefinition.setCreateInexistingColumns(value);
        }

        /// <summary>
        /// These settings are local to the wrapper, unlike the delegated members above.
        /// </summary>
        public RecordsTypes getWritedRecordTypes()
        {
            return _writedRecordTypes;
        }

        public List<IDataTypeProbe> getDataToNotDuplicate()
        {
            return _dataToNotDuplicate;
        }

        public List<IDataTypeProbe> getDataToCreateChangeLines()
        {
            return _dataToCreateChangeLines;
        }

        public List<IDataTypeProbe> getNeededDataTypes()
        {
            return _neededDataTypes;
        }

        public override String ToString()
        {
            return getName();
        }
    }
}
