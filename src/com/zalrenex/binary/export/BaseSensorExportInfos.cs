/*
 * Holds one sensor's identity and its list of export elements, and searches that list for
 * measurements of a given data-type probe, optionally filtered by a Test on the value at that
 * probe's index. Each search first calls sortElements, which sorts the list by the elements' own
 * CompareTo only while _isSorted is false, so any code that changes _files must clear that flag.
 * The previous and next searches stop at the first element that yields a match, and every search
 * expects each element's statements in ascending time order. Sensor infos compare by sensor id,
 * then by name.
 */
using System;
using System.Collections.Generic;

using com.zalrenex.binary.datafile;
using com.zalrenex.binary.export.columns;

namespace com.zalrenex.binary.export
{
    public class BaseSensorExportInfos : ISensorExportInfos
    {
        public BaseSensorExportInfos()
        {
        }

        /// <summary>
        /// Shared with subclasses, which fill it with their elements.
        /// </summary>
        protected List<IExportElement> _files = new List<IExportElement>();

        public int getUniqueId() => _uniqueId;

        public virtual void setUniqueId(int value) => _uniqueId = value;

        public virtual ulong getSensorId() => _sensorId;

        public virtual string getSensorSn() => _sensorSn;

        public virtual string getSensorName() => _sensorName;

        public Dictionary<string, string> getInformations() => _informations;

        public List<IExportElement> getElements() => _files;

        public virtual void sortElements()
        {
            if (!_isSorted)
            {
                _files.Sort();
                _isSorted = true;
            }
        }

        public IMeasurement findPreviousData(DateTime date, IDataTypeProbe dtp, Test test)
        {
            sortElements();

            IMeasurement previousRecord = Measurement.Empty;
            DateTime previousTime = DateTime.MinValue;
            // Walks the elements from last to first and skips those whose data start after date or
            // that lack the probe.
            for (int i = _files.Count - 1; i >= 0; --i)
            {
                if (_files[i].getFirstDataDate() > date)
                    continue;
                int dataIndice = _files[i].getDataIndice(dtp);
                if (dataIndice < 0)
                    continue;
                IMeasurement[] rels = _files[i].getStatements();
                // Scans forward and stops at the first record at or after date, so the last
                // passing record before date wins; e.g. for date 12:00 with records at 10:00,
                // 11:00 and 12:00 that all pass, the 11:00 record is returned.
                for (int j = 0; j < rels.Length; j++)
                {
                    if (rels[j].getTime() >= date || date <= previousTime)
                        break;
                    if (test == null || test.test(rels[j].getDataAsDouble(dataIndice)))
                    {
                        previousRecord = rels[j];
                        previousTime = rels[j].getTime();
                    }
                }
                if (previousTime > DateTime.MinValue)
                    break; //found one in this file, see no other
            }
            // previousTime still at DateTime.MinValue marks "nothing found".
            if (previousTime > DateTime.MinValue)
            {
                return previousRecord;
            }
            return null;
        }

        public IMeasurement findNextData(DateTime date, IDataTypeProbe dtp, Test test)
        {
            sortElements();

            IMeasurement nextRecord = Measurement.Empty;
            DateTime nextTime = DateTime.MaxValue;
            // Walks the elements in order and skips those that lack the probe or whose data end
            // before date.
            for (int i = 0; i < _files.Count; i++)
            {
                int dataIndice = _files[i].getDataIndice(dtp);
                if (dataIndice < 0)
                    continue;
                if (_files[i].getLastDataDate() < date)
                    continue;
                IMeasurement[] rels = _files[i].getStatements();
                // Scans backward and stops at the first record at or before date, so the earliest
                // passing record after date wins; e.g. for date 12:00 with records at 11:00, 12:30
                // and 13:00, the 12:30 record is returned.
                for (int j = rels.Length - 1; j >= 0; --j)
                {
                    if (rels[j].getTime() <= date || date >= nextTime)
                        break;
                    if (test == null || test.test(rels[j].getDataAsDouble(dataIndice)))
                    {
                        nextRecord = rels[j];
                        nextTime = nextRecord.getTime();
                    }
                }
                if (nextTime < DateTime.MaxValue)
                    break; //found one in this file, see no other
            }
            // nextTime still at DateTime.MaxValue marks "nothing found".
            if (nextTime < DateTime.MaxValue)
                return nextRecord;
            return null;
        }

        public IMeasurement[] findData(DateTime dateBegin, DateTime dateEnd, IDataTypeProbe dtp, Test test)
        {
            sortElements();

            List<IMeasurement> found = new List<IMeasurement>();
            for (int i = 0; i < _files.Count; ++i)
            {
                IDataTypeProbe[] dtps = _files[i].getDataTypes();
                if (dtps == null)
                    continue;
                int dataIndice = _files[i].getDataIndice(dtp);
                if (dataIndice < 0)
                    continue; // the file doesn't provide the dtp
                // Only elements whose data overlap the range and whose creation date is not after
                // dateEnd are scanned.
                if ((_files[i].getCreationDate() <= dateEnd) &&
                    (_files[i].getFirstDataDate() <= dateEnd) &&
                    (_files[i].getLastDataDate() >= dateBegin))
                {
                    // extract data between dates
                    IMeasurement[] rels = _files[i].getStatements();
                    for (int j = 0; j < rels.Length; ++j)
                    {
                        // The range is half-open: records at dateBegin are kept, records at
                        // dateEnd are not.
                        if (!(rels[j].getTime() < dateEnd))
                            break; // rels are sorted, no more to find
                        if (rels[j].getTime() >= dateBegin)
                        {
                            if (test == null || test.test(rels[j].getDataAsDouble(dataIndice)))
                                found.Add(rels[j]);
                        }
                    }
                }
            }
            // Results follow element order, then record order, and the array is empty when nothing
            // matches.
            return found.ToArray();
        }

        public int CompareTo(object obj)
        {
            return obj is ISensorExportInfos infos ? Compare(this, infos) : 1;
        }

        public static int Compare(ISensorExportInfos x, ISensorExportInfos y)
        {
            // Equal sensor ids fall back to string.Compare on the names; otherwise the lower id
            // sorts first.
            return (x == null && y == null) ? 0 :
                   (x == null) ? -1 :
                   (y == null) ? 1 :
                   (x.getSensorId() == y.getSensorId()) ? string.Compare(x.getSensorName(), y.getSensorName()) :
                   (x.getSensorId() < y.getSensorId()) ? -1 : 1;
        }

        public virtual List<KeyValuePair<DateTime, string>> getDeviceNames() => null;

        public virtual List<KeyValuePair<DateTime, string>> getDeviceSns() => null;

        public override string ToString() => ("Exporter " + getSensorSn() + ") : file(s)=" + _files.Count.ToString());

        protected int _uniqueId;
        protected ulong _sensorId;
        protected string _sensorSn;
        protected string _sensorName;
        protected bool _isSorted;
        protected Dictionary<string, string> _informations;
    }
}
