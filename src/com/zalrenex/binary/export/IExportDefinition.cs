using System;
using System.Collections.Generic;

namespace com.zalrenex.binary.export
{
    /// <summary>
    /// An export format: columns, sensors, file type and the options of the export, and the
    /// export itself.
    /// </summary>
    public interface IExportDefinition
    {
        List<IExportColumnDefinition> getColumns();

        List<string> getSensors();

        string getName();

        void setName(string name);

        string getFileType();

        string getDateFormat();

        string getDirectory();

        void setDirectory(string dir);

        bool needDirectory();

        bool getExportEmptyColumns();

        CreateColumns getCreateInexistingColumns();

        void setCreateInexistingColumns(CreateColumns value);

        bool useAsFileExporter();

        void setUseAsFileExporter(bool value);

        RecordsTypes getWritedRecordTypes();

        List<IDataTypeProbe> getDataToNotDuplicate();

        List<IDataTypeProbe> getDataToCreateChangeLines();

        List<IDataTypeProbe> getNeededDataTypes();

        exporter.IExportDefinitionExtender getExtension();

        bool export(ISensorExportInfos[] files, DateTime? from, DateTime? to);

        /// <summary>
        /// Starts the export on a background thread and returns its exporter at once.
        /// </summary>
        exporter.IExporter BeginExport(ISensorExportInfos[] files, DateTime? from, DateTime? to);
    }
}
