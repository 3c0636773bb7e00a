using com.zalrenex.binary.export.columns;

namespace com.zalrenex.binary.export.exporter
{
    /**
     * An extender of an export definition for a specific exporter
     */
    public interface IExportDefinitionExtender
    {
        /// <summary>
        /// Tells the exporter whether to write a header before the data.
        /// </summary>
        bool getAddHeader();

        void init();
    }


    /**
     * An extender of an export definition for a specific existing file exporter
     */
    public interface IExportDefinitionFileExtender : IExportDefinitionExtender
    {
        /// <summary>
        /// File-based exporters take their output name template and overwrite policy from here.
        /// </summary>
        ExportFileName getExportFileName();

        bool getOverwriteFiles();
    }
}
