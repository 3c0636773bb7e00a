/*
 * Merges several sensor export infos into one. Each member's elements are appended to the shared
 * _files list, and the composite takes its id, name and serial from the first member after the
 * members are sorted by their own CompareTo. Adding or removing a member refreshes that identity
 * and clears the sorted flag, and a unique id set on the composite is passed on to every member.
 */
using System;
using System.Collections.Generic;

using com.zalrenex.binary.datafile;

namespace com.zalrenex.binary.export
{
    public class CompositeSensorExportInfo : BaseSensorExportInfos
    {
        private List<ISensorExportInfos> _exportInfos = new List<ISensorExportInfos>();

        public CompositeSensorExportInfo(ISensorExportInfos exportInfos)
        {
            AddSensorExportInfos(exportInfos);
        }

        public CompositeSensorExportInfo AddSensorExportInfos(ISensorExportInfos exportInfos)
        {
            if (_exportInfos != null)
            {
                _exportInfos.Add(exportInfos);
                // The member gets the composite's current unique id, which stays 0 until
                // setUniqueId is called.
                exportInfos.setUniqueId(_uniqueId);
                // Only the elements the member has at this moment are taken; elements it gains
                // later are not seen here.
                _files.AddRange(exportInfos.getElements());
            }
            UpdateSensorInfos();
            _isSorted = false;
            return this;
        }

        private void UpdateSensorInfos()
        {
            if (_exportInfos.Count != 0)
            {
                _exportInfos.Sort();
                _sensorId = _exportInfos[0].getSensorId();
                _sensorName = _exportInfos[0].getSensorName();
                _sensorSn = _exportInfos[0].getSensorSn();
            }
            else
            {
                // With no members left, the identity resets to empty strings and id 0.
                _sensorSn = _sensorName = String.Empty;
                _sensorId = 0;
            }
        }

        public ISensorExportInfos[] getExportInfos() => _exportInfos.ToArray();

        public CompositeSensorExportInfo removeExportInfo(ISensorExportInfos exportInfos)
        {
            // For a non-member, the element list is left unchanged and only the identity is
            // refreshed.
            if (_exportInfos.Remove(exportInfos))
            {
                foreach (IExportElement element in exportInfos.getElements())
                {
                    _files.Remove(element);
                }
                _isSorted = false;
            }
            UpdateSensorInfos();
            return this;
        }

        public override void sortElements()
        {
            base.sortElements();
        }

        public override void setUniqueId(int value)
        {
            base.setUniqueId(value);
            foreach (var ei in _exportInfos)
                ei.setUniqueId(value);
        }

        public override string ToString() => ("Exporters " + getSensorSn() + ") : file(s)=" + _files.Count.ToString());
    }
}
