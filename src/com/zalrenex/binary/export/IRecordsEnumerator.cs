/*
 * Declares where an export gets its records. RecordsTypes gives three choices. IRecordsEnumerator
 * has an initEnumerator call with no input, hands back one ExportMutableMeasurement from each
 * getNextReleve call, and reports progress as a float and the current record number as an int.
 */
using System.Collections.Generic;
using com.zalrenex.binary.datafile;
using com.zalrenex.binary.export.exporter;

namespace com.zalrenex.binary.export
{
    public enum RecordsTypes
    {
        all,
        sync,
        async
    }

    public interface IRecordsEnumerator
    {
        bool getRecordsHaveDataTypesAndProbes(IDataTypeProbe dts);

        void initEnumerator();

        ExportMutableMeasurement getNextReleve();

        ISensorExportInfos[] getSensorExportInfos();

        float getRecordsCurrentProgress();

        int getRecordsCurrentNumber();

        List<IExportColumnDefinition> AddColumnsFromFiles();
    }
}
