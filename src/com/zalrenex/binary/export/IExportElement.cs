/*
 * Declares one exported element, which can be ordered through IComparable. It exposes its sensor
 * grouping, its data types with an integer index for each, a first and last data date, the longest
 * and shortest cycle, its measurements and its informations.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.binary.datafile;

namespace com.zalrenex.binary.export
{
    public interface IExportElement : IComparable
    {
        ISensorExportInfos getSensorExportInfos();
        DateTime getCreationDate();
        IDataTypeProbe[] getDataTypes();
        int getDataIndice(IDataTypeProbe dtp);
        DateTime getFirstDataDate();
        DateTime getLastDataDate();
        int getLongerCycle();
        int getSensorUid();
        string getSensorName();
        string getSensorSn();
        int getShorterCycle();
        IMeasurement[] getStatements();
        bool IsExtraData();
        void setCompressData(RecordsCompressionType type, DateTime endDate);
        Dictionary<string, string> getInformations();
    }
}
