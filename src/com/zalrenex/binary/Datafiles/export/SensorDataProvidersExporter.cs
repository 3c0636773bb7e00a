/*
 * Collects the DataProviderExporter elements of one sensor under a single identity given at
 * construction, with the numeric sensor id taken from the hash code of the id string. Adding a
 * provider creates its exporter with this object as parent and clears the sorted flag, so the base
 * class's searches sort the list again first. The first and last data dates span all elements and
 * ignore elements without data. Device name and serial lists are kept only when they hold other
 * than exactly one entry; a single entry becomes the sensor name or serial instead.
 */
using System;
using System.Collections.Generic;

using com.zalrenex.binary.export;

namespace com.zalrenex.binary.Datafiles.export
{
    public class SensorDataProvidersExporter : BaseSensorExportInfos
    {
        public SensorDataProvidersExporter(string sensorid, string sn, string name, Dictionary<string, string> informations)
        {
            _sensorSn = sn;
            _sensorName = name;
            _sensorId = (ulong)sensorid.GetHashCode();
            _informations = informations;
        }

        public DataProviderExporter AddDataProvider(IDataProvider dp)
        {
            var exporter = new DataProviderExporter(dp, this);
            _files.Add(exporter);
            _isSorted = false;
            return exporter;
        }

        public void setInformations(Dictionary<string, string> informations)
        {
            _informations = informations;
        }

        public DateTime getFirstDataDate()
        {
            DateTime min = DateTime.MaxValue;
            foreach (var eh in _files)
            {
                DateTime dt = eh.getFirstDataDate();
                // Elements without data report DateTime.MinValue and are skipped; when no element
                // has data, the result stays DateTime.MaxValue.
                if (dt != DateTime.MinValue && dt < min)
                    min = dt;
            }
            return min;
        }

        public DateTime getLastDataDate()
        {
            DateTime max = DateTime.MinValue;
            foreach (var eh in _files)
            {
                DateTime dt = eh.getLastDataDate();
                if (dt != DateTime.MaxValue && dt > max)
                    max = dt;
            }
            return max;
        }

        public override List<KeyValuePair<DateTime, string>> getDeviceNames() => _deviceNames;

        public override List<KeyValuePair<DateTime, string>> getDeviceSns() => _deviceSns;

        public void setDeviceNames(List<KeyValuePair<DateTime, string>> names)
        {
            // A single entry only overwrites _sensorName and leaves _deviceNames unchanged; null
            // or several entries are stored as given.
            if (names?.Count == 1)
            {
                _sensorName = names[0].Value;
                return;
            }
            _deviceNames = names;
        }

        public void setDeviceSns(List<KeyValuePair<DateTime, string>> sns)
        {
            if (sns?.Count == 1)
            {
                _sensorSn = sns[0].Value;
                return;
            }
            _deviceSns = sns;
        }

        public override string ToString() => ("Exporter(" + getSensorSn() + ") : file(s)=" + _files.Count.ToString());

        protected List<KeyValuePair<DateTime, string>> _deviceNames;
        protected List<KeyValuePair<DateTime, string>> _deviceSns;
    }
}
