/*
 * Preset for Lern files: semicolon separator, no header, quoted strings, and multiline
 * substitution set to "<BR>". It also turns overwriting off, turns on creating lines at the file
 * beginning, and gives each device one file per measure day under the application data directory.
 */
namespace com.zalrenex.binary.export.exporter.csv
{

    public class LernExportDefinitionExtender : BaseCsvExportDefinitionExtender
    {
        protected LernExportDefinitionExtender() : this(null)
        {

        }

        public LernExportDefinitionExtender(IExportDefinition exporterDefinition)
        {
            this._exporterDefinition = exporterDefinition;
            this._separator = ";";
            this._multilineSubstitution = "<BR>";
            this._lineSeparator = "\r\n";
            this._addHeader = false;
            this._quoteStrings = true;
            this._separatorSubstitution = null;
            this._overwriteFiles = false;
            this._createLinesAtFileBeginning = true;

            // For example, serial 123, name D1 and a measure on 5 March 2021 give
            // "<application data>/Lern/123-D1/2021/03/2021-03-05.csv".
            _exportFileName.setTemplatePath(@"{root:appData}/Lern/{sn}-{name}/{year}/{month}/{year}-{month}-{day}.csv");
            // The template already ends in ".csv", so Path.HasExtension is true and getPartialPath
            // adds no export type despite this flag.
            _exportFileName.setUseExportFileExtension(true);
        }
    }
}
