/*
 * Wraps one IDataProvider as an export element that belongs to a parent sensor-info object, and
 * that parent answers every sensor identity and information query. The provider's measurements and
 * data-type probes are fetched lazily and cached in fields, so the dates, indices and cycle values
 * all come from those cached arrays. getDataTypes replaces any AdvancedDataTypeProbe with the
 * plain probe built from its data type and probe, so a lookup by a plain probe can match it.
 * Elements are ordered through BaseExportElement.Compare, by creation date, which here is the
 * provider's file creation date.
 */
using System;
using System.Collections.Generic;

using com.zalrenex.binary.datafile;
using com.zalrenex.binary.export.columns;
using com.zalrenex.binary.export;


namespace com.zalrenex.binary.Datafiles.export
{
    public class DataProviderExporter : IExportElement
    {
        public DataProviderExporter(IDataProvider dp, ISensorExportInfos parent)
        {
            _dp = dp;
            _parent = parent;
        }

        public ISensorExportInfos getSensorExportInfos() => _parent;

        public DateTime getCreationDate() => _dp.getFileCreatedDate();

        /// <summary>
        /// The converted copy is stored in _baseDtps and returned on this and every later call.
        /// </summary>
        public IDataTypeProbe[] getDataTypes()
        {
            if (_baseDtps == null)
            {
                var dtps = _dp.getDataTypesProbes();
                for (var i = 0; i < dtps.Length; ++i)
                {
                    // Only AdvancedDataTypeProbe entries are replaced, in place in the array the
                    // provider returned; other entries stay as they are.
                    if (!(dtps[i] is AdvancedDataTypeProbe))
                        continue;
                    dtps[i] = DataTypeProbe.get(dtps[i].getDataType(), dtps[i].getProbe());
                }
                _baseDtps = dtps;
            }
            return _baseDtps;
        }

        public int getDataIndice(IDataTypeProbe dtp)
        {
            var dtps = getDataTypes();
            // Array.IndexOf matches with Equals, so -1 means the probe is not among the converted
            // types.
            return dtps == null ? -1 : Array.IndexOf<IDataTypeProbe>(dtps, dtp);
        }

        public DateTime getFirstDataDate()
        {
            var rels = getStatements();
            // The first statement's time is taken as the earliest, so statements are expected in
            // time order; DateTime.MinValue marks "no data", and callers such as
            // SensorDataProvidersExporter skip it.
            return rels == null || rels.Length == 0 ? DateTime.MinValue : rels[0].getTime();
        }

        public DateTime getLastDataDate()
        {
            var rels = getStatements();
            return rels == null || rels.Length == 0 ? DateTime.MinValue : rels[rels.Length - 1].getTime();
        }

        /// <summary>
        /// Finds the largest and smallest gap, in whole seconds, between consecutive statements;
        /// e.g. times 0 s, 10 s and 25 s give gaps of 10 and 15, so longer is 15 and shorter is 10.
        /// </summary>
        protected void updateCycles()
        {
            var longCycle = 0;
            var shortCycle = int.MaxValue;
            DateTime previousTime = DateTime.MinValue;
            foreach (var rec in getStatements())
            {
                // The first record only seeds previousTime; with fewer than two records, longer
                // stays 0 and shorter stays int.MaxValue.
                if (previousTime > DateTime.MinValue)
                {
                    // The cast truncates, so a 2.9 s gap counts as 2.
                    var timingCycle = (int)(rec.getTime() - previousTime).TotalSeconds;
                    if (timingCycle > longCycle)
                        longCycle = timingCycle;
                    if (timingCycle < shortCycle)
                        shortCycle = timingCycle;
                }
                previousTime = rec.getTime();
            }
            _longerCycle = longCycle;
            _shorterCycle = shortCycle;
        }

        public int getLongerCycle()
        {
            // -1 is the "not yet computed" value of both fields, and one pass fills both cycles.
            if (_longerCycle < 0)
            {
                updateCycles();
            }
            return _longerCycle;
        }

        public int getSensorUid() => _parent.getUniqueId();

        public string getSensorName() => _parent.getSensorName();

        public string getSensorSn() => _parent.getSensorSn();

        public int getShorterCycle()
        {
            if (_shorterCycle < 0)
            {
                updateCycles();
            }
            return _shorterCycle;
        }

        public IMeasurement[] getStatements()
        {
            if (_measurementCache == null)
            {
                // The provider is asked only while the cache is null, so a null result leads to
                // another request on the next call.
                _measurementCache = _dp.getAsMeasurementArray();
            }
            return _measurementCache;
        }

        public bool IsExtraData() => _isExtraData;

        public void setCompressData(RecordsCompressionType type, DateTime endDate)
        {
        }

        public Dictionary<string, string> getInformations() => _parent.getInformations();

        public int CompareTo(object obj)
        {
            // Objects that are not export elements sort after this one.
            return obj is IExportElement element ? BaseExportElement.Compare(this, element) : 1;
        }

        protected ISensorExportInfos _parent;
        protected IDataProvider _dp;
        protected bool _isExtraData;
        protected int _longerCycle = -1;
        protected int _shorterCycle = -1;
        protected IDataTypeProbe[] _baseDtps;
        protected IMeasurement[] _measurementCache;
    }
}
