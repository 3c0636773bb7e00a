using System;
using System.Collections.Generic;

namespace com.zalrenex
{
    /// <summary>
    /// Source of dated measures for one or more data types / probes.
    /// </summary>
    public interface IDataProvider
    {
        string getName();
        IDataProvider setName(string value);
        string getDevice();
        string getDeviceSn();
        string getDeviceName();
        string getSpecialFunctions();
        DateTime getRetrievalDate();
        IDataProvider setRetrievalDate(DateTime value);
        DateTime getFileCreatedDate();
        IDataProvider setFileCreatedDate(DateTime value);
        DateTime getFirstDataDate();
        DateTime getFirstDataDate(IDataTypeProbe dtp);
        DateTime getLastDataDate();
        DateTime getLastDataDate(IDataTypeProbe dtp);
        IDataTypeProbe[] getDataTypesProbes();
        object[] getValuesAt(DateTime date);
        object getValueAt(DateTime date, IDataTypeProbe type);
        IEnumerable<Doublet<DateTime, object[]>> getValuesEnumerator();
        double[] getDoubleValuesAt(DateTime date);
        double getDoubleValueAt(DateTime date, IDataTypeProbe type);
        IEnumerable<Doublet<DateTime, double[]>> getDoubleValuesEnumerator();
        DateTime getDateAfter(DateTime date);
        DateTime getDateAfter(DateTime date, IDataTypeProbe dtp);
        int getDataIndice(IDataTypeProbe type);
        IMeasurement[] getAsMeasurementArray();
        int getRecordsCount();
        int getDataCount();
        IOneDataProvider[] getOneDataProviders();
        IDataProvider[] getChildsDataProviders();
        IDataProvider resetCache();
        int getVersionNumber();
    }
}
