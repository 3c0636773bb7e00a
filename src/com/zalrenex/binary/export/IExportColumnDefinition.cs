using System;

namespace com.zalrenex.binary.export
{
    /// <summary>
    /// A column of an export: what it shows for each record of an exported file.
    /// </summary>
    public interface IExportColumnDefinition
    {
        IDataTypeProbe getDataTypeProbe();

        int getDataType();

        byte getProbe();

        /// <summary>
        /// A static column has one value per file, not per record.
        /// </summary>
        bool isStatic();

        /// <summary>
        /// Whether the column creates lines of its own (at getNextCreatedLineDate).
        /// </summary>
        bool createLines();

        DateTime getNextCreatedLineDate(DateTime date);

        bool needPreviousData();

        bool needNextData();

        void init();

        string getStringValue(IExportElement file, IMeasurement rel);

        object getValue(IExportElement file, IMeasurement rel);

        Type getValueType();

        bool isFakeValue(object o);

        string getName();

        void setName(string name);
    }
}
