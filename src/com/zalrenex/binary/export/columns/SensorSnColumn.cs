/*
 * Supplies, for each exported row, the sensor serial number in force at that row's time.
 * getStringValue keeps the current serial and the date it stops being valid, and calls
 * updateFromExportInfos when the export infos reference changes or the row time reaches that date.
 * updateFromExportInfos takes the first dated serial whose key is later than the row time, or the
 * file's single serial when no dated list exists. init clears the cached reference so the next row
 * always rescans.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.binary.datafile;

namespace com.zalrenex.binary.export.columns
{
    /// <summary>
    /// Shared singleton column giving the sensor serial number valid at each row's time, cached
    /// like SensorNameColumn.
    /// </summary>
    public class SensorSnColumn : IExportColumnDefinition
    {
        /// <summary>
        /// Constructor is protected, so every user shares this instance and its cached serial
        /// state.
        /// </summary>
        public static readonly SensorSnColumn instance = new SensorSnColumn();

        protected IDataTypeProbe _dtp;

        public IDataTypeProbe getDataTypeProbe()
        {
            if (_dtp == null)
                _dtp = DataTypeProbe.get(-1, 0);
            return _dtp;
        }

        protected String _name = "Sensor Sn";

        private ISensorExportInfos _lastExportInfos = null;

        private String _exportInfosCurrentName = null;
        /// <summary>
        /// MaxValue means the cached serial does not expire until the export infos reference
        /// changes.
        /// </summary>
        private DateTime _lastExportInfosNextDateToChange = DateTime.MaxValue;
        protected SensorSnColumn()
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

        /// <summary>
        /// Like SensorNameColumn, the cache is cleared here; a change of export infos
        /// reference also refreshes it.
        /// </summary>
        public void init()
        {
            _lastExportInfos = null;
        }

        public object getValue(IExportElement file, IMeasurement rel)
        {
            return getStringValue(file, rel);
        }

        public string getStringValue(IExportElement file, IMeasurement rel)
        {
            // Reference comparison: a different infos object forces a rescan at this row's time.
            if (_lastExportInfos == null || _lastExportInfos != file.getSensorExportInfos())
            {
                _lastExportInfos = file.getSensorExportInfos();
                updateFromExportInfos(file, rel.getTime());
            }
            else if (rel.getTime() >= _lastExportInfosNextDateToChange)
                updateFromExportInfos(file, rel.getTime());
            return _exportInfosCurrentName;
        }

        public void updateFromExportInfos(IExportElement file, DateTime dt)
        {
            if (_lastExportInfos != null)
            {
                // Each entry gives a serial valid until its key date. The first key later than dt
                // is taken.
                List<KeyValuePair<DateTime, String>> deviceSns = _lastExportInfos.getDeviceSns();
                if (deviceSns != null)
                {
                    bool found = false;
                    for (int i = 0; i < deviceSns.Count; i++)
                    {
                        // List order decides: the first entry in list order with a key after dt
                        // wins, even if a later entry has an earlier key.
                        if (dt < deviceSns[i].Key)
                        {
                            found = true;
                            _lastExportInfosNextDateToChange = deviceSns[i].Key;
                            _exportInfosCurrentName = deviceSns[i].Value;
                            break;
                        }
                    }
                    if (!found)
                    {
                        _lastExportInfosNextDateToChange = DateTime.MaxValue;
                        // Past the last change date, the serial is empty.
                        _exportInfosCurrentName = String.Empty;
                    }
                    return;
                }
            }
            // Reached when there are no export infos or no dated list.
            _lastExportInfosNextDateToChange = DateTime.MaxValue;
            // Without dated serials, the file's single serial is used and never expires.
            _exportInfosCurrentName = file.getSensorSn();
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
            // No value of this column is ever treated as a placeholder.
            return false;
        }
    }
}
