/*
 * Export column that gives the sensor name in effect at each measurement time, shared through the
 * static instance. It caches the last export infos seen, the current name and the time the name
 * next changes. The device name list is therefore searched again only when the file's export infos
 * change or a measurement reaches that time. init clears the cache.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.binary.datafile;

namespace com.zalrenex.binary.export.columns
{
    public class SensorNameColumn : IExportColumnDefinition
    {
        public static readonly SensorNameColumn instance = new SensorNameColumn();

        protected IDataTypeProbe _dtp;

        public IDataTypeProbe getDataTypeProbe()
        {
            // Uses data type -1 and probe 0, matching getDataType and getProbe.
            if (_dtp == null)
                _dtp = DataTypeProbe.get(-1, 0);
            return _dtp;
        }

        protected String _name = "Sensor Name";

        private ISensorExportInfos _lastExportInfos = null;

        private String _exportInfosCurrentName = null;
        /// <summary>
        /// MaxValue means the current name holds for all later times.
        /// </summary>
        private DateTime _lastExportInfosNextDateToChange = DateTime.MaxValue;
        protected SensorNameColumn()
        {
        }


        public bool isStatic()
        {
            return false;
        }

        public bool createLines()
        {
            return false;
        }

        public DateTime getNextCreatedLineDate(DateTime date)
        {
            return DateTime.MinValue;
        }

        public String getStringValue(IExportElement file, IMeasurement rel)
        {
            // Export infos are compared by reference, so a different object, or none cached yet,
            // forces a lookup.
            if (_lastExportInfos == null || _lastExportInfos != file.getSensorExportInfos())
            {
                _lastExportInfos = file.getSensorExportInfos();
                updateFromExportInfos(file, rel.getTime());
            }
            else if (rel.getTime() >= _lastExportInfosNextDateToChange)
                updateFromExportInfos(file, rel.getTime());
            return _exportInfosCurrentName;
        }

        /// <summary>
        /// Picks the first device name entry whose time is after dt, and that name applies until
        /// that time. With entries (10:00, "A") and (12:00, "B"): dt 09:00 gives "A" until 10:00,
        /// dt 10:00 gives "B" until 12:00, and dt 12:00 gives an empty string from then on. Without
        /// export infos or a name list, it uses the file's sensor name.
        /// </summary>
        public void updateFromExportInfos(IExportElement file, DateTime dt)
        {
            if (_lastExportInfos != null)
            {
                List<KeyValuePair<DateTime, String>> deviceNames = _lastExportInfos.getDeviceNames();
                if (deviceNames != null)
                {
                    bool found = false;
                    for (int i = 0; i < deviceNames.Count; i++)
                    {
                        if (dt < deviceNames[i].Key)
                        {
                            found = true;
                            _lastExportInfosNextDateToChange = deviceNames[i].Key;
                            _exportInfosCurrentName = deviceNames[i].Value;
                            break;
                        }
                    }
                    if (!found)
                    {
                        _lastExportInfosNextDateToChange = DateTime.MaxValue;
                        _exportInfosCurrentName = String.Empty;
                    }
                    return;
                }
            }
            _lastExportInfosNextDateToChange = DateTime.MaxValue;
            _exportInfosCurrentName = file.getSensorName();
        }

        public int getDataType()
        {
            return -1;
        }

        public byte getProbe()
        {
            return 0;
        }

        public bool needPreviousData()
        {
            return false;
        }

        public bool needNextData()
        {
            return false;
        }

        public void init()
        {
            // Forces the next getStringValue to look the name up again.
            _lastExportInfos = null;
        }

        public object getValue(IExportElement file, IMeasurement rel)
        {
            return getStringValue(file, rel);
        }

        public Type getValueType()
        {
            return typeof(String);
        }

        public String getName()
        {
            return _name;
        }

        public void setName(String name)
        {
            _name = name;
        }

        public override string ToString()
        {
            return _name;
        }

        public bool isFakeValue(object o)
        {
            return false;
        }
    }
}
