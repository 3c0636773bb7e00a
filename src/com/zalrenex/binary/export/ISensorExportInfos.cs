/*
 * Declares per-sensor export data, which can be compared and which groups a list of IExportElement
 * items under a sensor id, name and serial. Each lookup takes a data type probe and a Test. It
 * either collects the measurements between two dates or returns a single measurement next to or
 * before a given date.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.binary.datafile;
using com.zalrenex.binary.export.columns;

namespace com.zalrenex.binary.export
{
    public interface ISensorExportInfos : IComparable
    {
        void sortElements();


        IMeasurement[] findData(DateTime dateBegin, DateTime dateEnd, IDataTypeProbe dt,
            Test test);

        IMeasurement findNextData(DateTime date, IDataTypeProbe dt, Test test);

        IMeasurement findPreviousData(DateTime date, IDataTypeProbe dt,
            Test test);

        /// <summary>
        /// The unique id is an int that can be replaced through setUniqueId. The separate sensor id
        /// from getSensorId is a ulong and has no setter.
        /// </summary>
        int getUniqueId();

        void setUniqueId(int value);

        ulong getSensorId();

        string getSensorName();

        string getSensorSn();

        Dictionary<string, string> getInformations();

        List<IExportElement> getElements();

        List<KeyValuePair<DateTime, string>> getDeviceNames();

        List<KeyValuePair<DateTime, string>> getDeviceSns();
    }
}
