using System;

namespace com.zalrenex.binary.export.exporter
{

	/// <summary>
	/// Base class to export data to a file.
	/// </summary>
	public abstract class BaseFileExporter<WriterType, DefinitionExtenderType, DataExchangeType> : AbstractExporter
		where DefinitionExtenderType : IExportDefinitionFileExtender, new()
		where DataExchangeType : new()
	{

		protected WriterType _writer;
		DefinitionExtenderType _defaultExtender;
		protected string _dateFormat;

		/// <summary>
		/// the file for the current writer
		/// </summary>
		protected string _currentFileName;

		/// <summary>
		/// statistics
		/// </summary>
		protected int _timeToWrite = 0;
		protected int _writenFiles = 0;
		protected int _totalWritenRows = 0;
		/// <summary>
		/// reset the writen to file value for every new export.
		/// </summary>
		/// <param name="exportDefinition"> The exportDefinition.
		/// </param>
		/// <returns> A boolean.
		/// </returns>
		protected override bool preInitExport(IExportDefinition exportDefinition)
		{
			// File and timing counters are reset for each export, but the total row count is not
			// reset here.
			_writenFiles = 0;
			_timeToWrite = 0;
			return base.preInitExport(exportDefinition);
		}

		/// <summary>
		/// The exporter.
		/// </summary>
		/// <param name="exportDefinition">
		///   The exportDefinition.
		/// </param>
		/// <param name="enumerator">
		///   The enumerator. </param>
		/// <returns> A boolean informing about the success of the exportation process.
		/// </returns>
		public override bool export(IExportDefinition exportDefinition, IRecordsEnumerator enumerator)
		{
			// A cancel requested before the export starts ends the export at once and returns
			// false.
			if(_cancel)
			{
				OnExportEnd();
				return false;
			}

			DataExchangeType header = new DataExchangeType();
			DataExchangeType line = new DataExchangeType();

			_recordsEnumerator = enumerator;

			if(!initExport(exportDefinition))
			{
				return false;
			}

			bool writeHeader = false;
			
			bool first=true;

			DateTime previousDate = DateTime.MinValue.Date;
			int previousSensor = 0;

			try
			{
				if(getExtender().getAddHeader())
				{
					writeHeaderLine(header);
				}
				ExportMutableMeasurement rel;
				while((rel = getNextReleve()) != null)
				{
					if(_cancel)
					{
						writeHeader = false;
						break;
					}

					if(!getExtender().getOverwriteFiles())
					{
						// When files are not overwritten, measurements at or before the
						// do-not-write date are skipped, which keeps rows already written from
						// being repeated.
						if(_doNotWriteBefore >= rel.getTime())
						{
							continue;
						}
					}

					if(writeLine(rel, line) > 0)
					{
						// A line is written when the writer was just rotated, when a writer is
						// open, or for the first line.
						if(closeWriterIfNeeded(previousDate, previousSensor, rel) || _writer != null || first)
						{
							first = false;
							writeToFile(line, header, rel);
							writeHeader = true;
						}
						// The previous date and sensor are tracked only for lines that produced
						// output, so the rotation check compares against the last row written.
						previousDate = rel.getTime().Date;
						previousSensor = rel.getFileExportInfo().getSensorUid();
					}
				}
			}
			finally
			{
				// The writer is closed even when writing throws.
				closeWriter();
			}
			// This division by the written row count gives Infinity or NaN when no rows were
			// written, because the operands are doubles.
			Console.WriteLine("Exported " + _totalWritenRows * getUsedColumns().Length + " data using " + _totalWritenRows + " rows in " + _writenFiles + " files in : "
			                  + _timeToWrite + "ms. (" + (_timeToWrite / (_totalWritenRows * getUsedColumns().Length / 1000d)) + "ms/10000 data, " + (_timeToWrite / (_totalWritenRows / 100d)) + "ms/1000 lines)");
			OnExportEnd();

			// True only when at least one line was written. A cancel clears it, so a cancelled
			// export returns false.
			return writeHeader;
		}

		public int getWritenFiles()
		{
			return _writenFiles;
		}

		public int getTotalWritenRows()
		{
			return _totalWritenRows;
		}

		/// <summary>
		/// Write the line to the file. Concrete implementations must write the specified line to the file.
		/// </summary>
		/// <param name="line"> The line to write to the file. </param>
		/// <param name="header"> The file header </param>
		protected abstract void writeToFile(DataExchangeType line, DataExchangeType header, ExportMutableMeasurement rel);

		/// <summary>
		/// Close the writer if the base file is full or the sensor or day have changed
		/// </summary>
		/// <param name="previousDate"> the date of the previous line </param>
		/// <param name="previousSensor"> the sensor of the previous line </param>
		/// <returns> true if the file has been closed </returns>
		protected abstract bool closeWriterIfNeeded(DateTime previousDate, int previousSensor, ExportMutableMeasurement rel);

		/// <summary>
		/// Write the file header</summary>
		/// <param name="line"> The line receiving the header.
		/// </param>
		/// <returns> The row count used by the written header          </returns>
		protected abstract int writeHeaderLine(DataExchangeType line);

		/// <summary>
		/// Write the file content</summary>
		/// <param name="line"> The line receiving the content.
		/// </param>
		/// <returns> A boolean informing about the success of the writing process.
		/// </returns>
		protected abstract int writeLine(ExportMutableMeasurement rel, DataExchangeType line);
		
		
		protected abstract void closeWriter();

		protected virtual void OnExportEnd()
		{
			_ended = true;
		}

		protected DateTime _doNotWriteBefore = DateTime.MinValue;

		/// <summary>
		/// Return the exporter extender to used.
		/// </summary>
		/// <returns> The extenderto used.
		/// </returns>
		protected DefinitionExtenderType getExtender()
		{
			// The definition's own extension is used when it has the right type; otherwise a
			// single default is created once and reused.
			if(getExportDefinition() != null && getExportDefinition().getExtension() is DefinitionExtenderType)
			{
				return (DefinitionExtenderType)getExportDefinition().getExtension();
			}
			else if(_defaultExtender == null)
			{
				_defaultExtender = new DefinitionExtenderType();
			}

			return _defaultExtender;
		}
	}

}
