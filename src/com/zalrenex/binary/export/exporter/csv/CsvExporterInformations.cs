/*
 * Offers three export types through one CsvExporter. The type string only chooses the definition
 * extender: "TAB" and "LERN" are matched exactly, and anything else, null included, falls back to
 * the CSV extender.
 */
using Microsoft.Win32;

namespace com.zalrenex.binary.export.exporter.csv{
	public class CsvExporterInformations : IExporterInformations{
		
		private static readonly string[] _exportTypes = new string[]{"CSV", "TAB", "LERN"};
		
		public string[] getExportTypes(){
			return _exportTypes;
		}
		
		public IExporter createExporter(){
			return new CsvExporter();
		}
		
		public IExportDefinitionExtender createExportDefinitionExtender(string type, IExportDefinition exporterDefinition){
			if (type == "TAB")
			{
				return new TabExportDefinitionExtender(exporterDefinition);
			}
			if (type == "LERN")
			{
				return new LernExportDefinitionExtender(exporterDefinition);
			}
			return new CsvExportDefinitionExtender(exporterDefinition);
		}
	}
}
