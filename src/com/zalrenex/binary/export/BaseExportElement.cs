/*
 * Serves a fixed array of measurements as an export element for the sensor described by the given
 * export infos. Data types come from the first record, and the first and last data dates come from
 * the two ends of the array, so records are expected in time order. The creation date is the first
 * data date, and Compare orders elements by it. The shortest and longest gaps between neighbouring
 * records are computed once, on first request, and kept in fields, and the ToString text is built
 * once and cached.
 */
using System;
using System.Collections.Generic;

using com.zalrenex.binary.datafile;
using com.zalrenex.binary.export.columns;

namespace com.zalrenex.binary.export
{
    public class BaseExportElement : IExportElement
    {
        protected BaseExportElement()
        {
        }

        public BaseExportElement(ISensorExportInfos exportInfos, IMeasurement[] rels, bool isExtraData)
        {
            _exportInfos = exportInfos;
            _records = rels;
            _isExtraData = isExtraData;
        }

        public ISensorExportInfos getSensorExportInfos() => _exportInfos;

        public DateTime getCreationDate() => getFirstDataDate();

        public IDataTypeProbe[] getDataTypes()
        {
            // Returns an empty array, not null, when there are no records, so getDataIndice then
            // returns -1.
            return (_records != null && _records.Length != 0) ? _records[0].getDataTypes() : new IDataTypeProbe[0];
        }

        public int getDataIndice(IDataTypeProbe dtp)
        {
            IDataTypeProbe[] dtps = getDataTypes();
            return dtps == null ? -1 : Array.IndexOf<IDataTypeProbe>(dtps, dtp);
        }

        public IBinaryFile getFileInfos() => null;

        public DateTime getFirstDataDate()
        {
            return (_records != null && _records.Length != 0) ? _records[0].getTime() : DateTime.MinValue;
        }

        public DateTime getLastDataDate()
        {
            return (_records != null && _records.Length != 0) ? _records[_records.Length - 1].getTime() : DateTime.MinValue;
        }

        public int getLongerCycle()
        {
            findCycle();
            return _longerCycle;
        }

        public void findCycle()
        {
            // -1 in _shorterCycle marks "not computed", and one pass sets both cycles.
            if (_shorterCycle < 0)
            {
                if (_records.Length < 2)
                {
                    // Zero or one record has no gap, so both cycles are 0.
                    _shorterCycle = _longerCycle = 0;
                    return;
                }

                _shorterCycle = Int32.MaxValue;
                _longerCycle = -1;
                for (int i = 0; i + 1 < _records.Length; ++i)
                {
                    TimeSpan span = _records[i + 1].getTime() - _records[i].getTime();
                    // Gaps are taken as absolute values, so records out of order still give
                    // positive cycles.
                    if (span.TotalSeconds < 0)
                        span = span.Negate();
                    // The comparisons use fractional seconds, but the stored value is truncated;
                    // e.g. gaps of 5.5 s then 3 s give shorter 3 and longer 5.
                    if (span.TotalSeconds < _shorterCycle)
                        _shorterCycle = (int)span.TotalSeconds;
                    if (span.TotalSeconds > _longerCycle)
                        _longerCycle = (int)span.TotalSeconds;
                }
            }
        }

        public string getSensorName() => _exportInfos.getSensorName();

        public string getSensorSn() => _exportInfos.getSensorSn();

        public ulong getSensorId() => _exportInfos.getSensorId();

        public int getSensorUid() => _exportInfos.getUniqueId();

        public int getShorterCycle()
        {
            findCycle();
            return _shorterCycle;
        }

        public IMeasurement[] getStatements() => _records;

        public bool IsExtraData() => _isExtraData;

        public void setCompressData(RecordsCompressionType type, DateTime endDate)
        {
        }

        public Dictionary<string, string> getInformations() => _informations;

        public void setInformations(Dictionary<string, string> informations)
        {
            _informations = informations;
        }

        public int CompareTo(object obj)
        {
            // Objects that are not export elements sort after this one.
            return obj is IExportElement element ? Compare(this, element) : 1;
        }

        public static int Compare(IExportElement x, IExportElement y)
        {
            // Null sorts first and two nulls are equal; otherwise the element with the earlier
            // creation date sorts first.
            return (x == null && y == null) ? 0 :
                   (x == null) ? -1 :
                   (y == null) ? 1 :
                   (DateTime.Compare(x.getCreationDate(), y.getCreationDate()));
        }

        public override string ToString()
        {
            // The text is built only once, so later changes to _records are not reflected in it.
            if (_toString == null)
            {
                string dataTypes = String.Empty;
                if (getFileInfos() != null)
                    for (int i = 0; i < getFileInfos().getDataTypes(getSensorSn()).Length; i++)
                    {
                        dataTypes += getFileInfos().getDataTypes(getSensorSn())[i];
                    }
                _toString = getSensorSn() + dataTypes +
                    "Exporter : dateBegin=" + getFirstDataDate().ToString() +
                    "   dateEnd=" + getLastDataDate().ToString();
            }
            return _toString;
        }

        protected IMeasurement[] _records;
        int _longerCycle = -1;
        int _shorterCycle = -1;
        private ISensorExportInfos _exportInfos;
        bool _isExtraData;
        protected Dictionary<string, string> _informations;
        string _toString;
    }
}
