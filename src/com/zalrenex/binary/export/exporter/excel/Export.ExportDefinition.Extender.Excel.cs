/*
 * Declares the "xls" export type and builds Excel exporters and their settings objects.
 * ExcelExporterInformations returns a new ExcelExporter on each call and wraps a given export
 * definition in a new ExcelExportDefinitionExtender. That extender holds the file name, sheet
 * name, template paths, header, overwrite and record-type options for that definition.
 */
using System;
using com.zalrenex.binary.export.exporter;
using NPOI.HSSF.Record;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace com.zalrenex.binary.export.exporter.excel
{
	public class ExcelExporterInformations : IExporterInformations
	{
		/// <summary>
		/// getExportTypes returns this same static array, so a caller that changes its contents
		/// changes the types reported to every later caller.
		/// </summary>
		private static readonly String[] _exportTypes = { "xls" };

		public String[] getExportTypes()
		{
			return _exportTypes;
		}

		public IExporter createExporter()
		{
			return new ExcelExporter();
		}

		/// <summary>
		/// The type argument is not used, so every call returns a new extender bound to
		/// exporterDefinition.
		/// </summary>
		public IExportDefinitionExtender createExportDefinitionExtender(String type, IExportDefinition exporterDefinition)
		{
			ExcelExportDefinitionExtender ed = new ExcelExportDefinitionExtender();
			ed.setExportDefinition(exporterDefinition);

			return ed;
		}
	}

	public class ExcelExportDefinitionExtender : IExportDefinitionFileExtender, IExportDefinitionExtender
	{
		protected IExportDefinition _exporterDefinition;

		protected Boolean _addHeader;
		protected Boolean _quoteStrings;
		protected RecordsTypes _writedRecordsTypes;

		public void setExportDefinition(IExportDefinition exporterDefinition)
		{
			_exporterDefinition = exporterDefinition;
		}

		public IExportDefinition getExportDefinition()
		{
			return _exporterDefinition;
		}

		protected ExportFileName _exportFileName = new ExportFileName();

		public ExportFileName getExportFileName()
		{
			return _exportFileName;
		}

		protected MeasureDependantName _exportSheetName = new MeasureDependantName();

		public MeasureDependantName getExportSheetName()
		{
			return _exportSheetName;
		}

		protected ExportFileName _templatePathName = new ExportFileName();

		public ExportFileName getTemplateName()
		{
			return _templatePathName;
		}


		/// <summary>
		/// Every instance starts with its own empty alternate template name, separate from
		/// _templatePathName.
		/// </summary>
		protected ExportFileName _templatePathName2 = new ExportFileName();

		public ExportFileName getAlternateTemplateName()
		{
			return _templatePathName2;
		}

		public Boolean getAddHeader()
		{
			return _addHeader;
		}

		public void setAddHeader(Boolean value)
		{
			_addHeader = value;
		}

		/// <summary>
		/// Defaults to true, while _addHeader defaults to false.
		/// </summary>
		protected Boolean _overwriteFiles = true;

		public Boolean getOverwriteFiles()
		{
			return _overwriteFiles;
		}

		public void setOverwriteFiles(Boolean value)
		{
			_overwriteFiles = value;
		}


		public RecordsTypes getWritedRecordTypes()
		{
			return _writedRecordsTypes;
		}

		public void setWritedRecordTypes(RecordsTypes value)
		{
			_writedRecordsTypes = value;
		}

		/// <summary>
		/// Empty, because field initializers already create the name objects.
		/// </summary>
		public void init()
		{
		}
	}
}
