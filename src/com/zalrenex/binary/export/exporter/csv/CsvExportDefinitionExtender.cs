/*
 * Standard CSV preset: comma separator, header row and quoted strings, with public setters for
 * each option the base class only exposes through getters. Line separator, overwriting and the
 * file-name template keep the base defaults.
 */
namespace com.zalrenex.binary.export.exporter.csv
{
    public class CsvExportDefinitionExtender : BaseCsvExportDefinitionExtender
    {
        /// <summary>
        /// Chains to the public constructor with no export definition, so the same defaults apply.
        /// </summary>
        protected CsvExportDefinitionExtender() : this(null)
        {

        }

        public CsvExportDefinitionExtender(IExportDefinition exporterDefinition)
        {
            this._exporterDefinition = exporterDefinition;
            this._separator = ",";
            this._addHeader = true;
            this._quoteStrings = true;
        }

        public void setSeparator(string value)
        {
            this._separator = value;
        }

        public void setAddHeader(bool value)
        {
            this._addHeader = value;
        }

        public void setQuoteString(bool value)
        {
            this._quoteStrings = value;
        }

        public void setMultilineSubstitution(string value)
        {
            this._multilineSubstitution = value;
        }

        public void setSeparatorSubstitution(string value)
        {
            this._separatorSubstitution = value;
        }

        public void setCreateLinesAtFileBeginning(bool value)
        {
            this._createLinesAtFileBeginning = value;
        }


        public void setOverwriteFiles(bool value)
        {
            this._overwriteFiles = value;
        }
    }
}
