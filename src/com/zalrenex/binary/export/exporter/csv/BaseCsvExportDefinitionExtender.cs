/*
 * Holds CSV writing settings behind getters, with defaults that subclasses change through the
 * protected fields: a CRLF line separator, overwriting on, creating lines at the file beginning
 * off, and a new ExportFileName whose template starts empty. Separator, header, quoting and both
 * substitutions stay null or false until a subclass sets them. Only the line separator has a
 * public setter here, and init does nothing.
 */
namespace com.zalrenex.binary.export.exporter.csv
{
    public class BaseCsvExportDefinitionExtender : IExportDefinitionFileExtender
    {
        protected IExportDefinition _exporterDefinition;

        /// <summary>
        /// Each extender owns its own ExportFileName, and callers configure the template through
        /// the reference getExportFileName returns.
        /// </summary>
        protected ExportFileName _exportFileName = new ExportFileName();

        protected string _separator;

        protected bool _addHeader;

        protected bool _quoteStrings;

        protected string _lineSeparator = "\r\n";

        protected string _multilineSubstitution;

        protected string _separatorSubstitution;

        protected bool _createLinesAtFileBeginning = false;

        protected bool _overwriteFiles = true;

        public ExportFileName getExportFileName()
        {
            return _exportFileName;
        }

        public string getSeparator()
        {
            return _separator;
        }

        public bool getAddHeader()
        {
            return _addHeader;
        }

        public bool getQuoteString()
        {
            return _quoteStrings;
        }

        public string getLineSeparator()
        {
            return _lineSeparator;
        }

        public void setLineSeparator(string value)
        {
            this._lineSeparator = value;
        }

        public string getMultilineSubstitution()
        {
            return _multilineSubstitution;
        }

        public string getSeparatorSubstitution()
        {
            return _separatorSubstitution;
        }

        public bool getCreateLinesAtFileBeginning()
        {
            return _createLinesAtFileBeginning;
        }

        public bool getOverwriteFiles()
        {
            return _overwriteFiles;
        }

        public void init()
        {

        }

    }
}
