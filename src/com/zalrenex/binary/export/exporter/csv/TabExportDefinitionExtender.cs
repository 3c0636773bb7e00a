/*
 * Sets up tab-separated output. Line breaks in values become a space, a header is written, strings
 * are not quoted, and an empty substitution leaves tabs in text untouched.
 */
namespace com.zalrenex.binary.export.exporter.csv{
	public class TabExportDefinitionExtender : BaseCsvExportDefinitionExtender{
		
		protected TabExportDefinitionExtender() : this(null){
		}
		
		public TabExportDefinitionExtender(IExportDefinition exporterDefinition){
			_exporterDefinition = exporterDefinition;
			_separator = "\t";
			_multilineSubstitution = " ";
			_addHeader = true;
			_quoteStrings = false;
			_separatorSubstitution = "";
		}
		
		public void setSeparatorSubstitution(string value){
			// Null or empty values are ignored, so this setter cannot clear the substitution back
			// to empty.
			if (!string.IsNullOrEmpty(value))
			{
				_separatorSubstitution = value;
			}
		}
		
		public void setCreateLinesAtFileBeginning(bool value){
			_createLinesAtFileBeginning = value;
		}
		
		public void setOverwriteFiles(bool value){
			_overwriteFiles = value;
		}
	}
}
