/*
 * Writes exported measurement rows into .xls workbooks through NPOI's HSSF model, optionally
 * starting from template workbooks whose formulas are flagged to recalculate when the saved file
 * opens. initExport builds the file, sheet and template name generators and works out when a new
 * file or sheet must start; with templates it first runs TestBeforeExport, a counting pass that
 * sizes the work for getExportProgression, and then initialises again. For each record, writeLine
 * fills a reusable list of cell values, closeWriterIfNeeded asks needToCloseWriter whether the
 * workbook (1) or only the sheet (2) ends, and writeToFile opens a workbook or sheet on demand
 * before appending the row. closeWriter saves a workbook only when at least one of its rows
 * carried a real value, and the cached date and time styles belong to the open workbook.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using com.zalrenex.binary.export.columns;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using NPOI.SS.UserModel;
using com.zalrenex.binary.export.exporter;
using System.Threading;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Record.Aggregates;
using com.zalrenex.binary.datafile;

namespace com.zalrenex.binary.export.exporter.excel
{
	public class ExcelExporter : BaseFileExporter<ISheet, ExcelExportDefinitionExtender, List<object>>
	{

		/// <summary>
		/// Prints template loading statistics: kilobytes read (integer division by 1024), file
		/// count, milliseconds and milliseconds per kilobyte; skipped when no template bytes were
		/// read.
		/// </summary>
		protected override void OnExportEnd()
		{
			base.OnExportEnd();

			if (_totalReadSize > 0)
			{
				System.Console.WriteLine("TTR " + (_totalReadSize / 1024).ToString() + " ko  in " + _totalReadCount.ToString() + " files : \t" + _totalReadTime.ToString() + " \t(" + (_totalReadTime / (_totalReadSize / 1024.0)).ToString() + "ms/1ko) ");
			}
		}

		public ExcelExporter()
		{
		}

		protected override void writeToFile(List<object> line, List<object> header, ExportMutableMeasurement rel)
		{

			// An .xls sheet holds rows 0 to 65535, so once _currentSheetRow passes 65535 the row
			// goes to a new sheet of the same workbook; a null _writer means no workbook or a
			// dropped sheet, handled by createFileWriter.
			if ((_writer == null) || (_currentSheetRow > 65535))
			{
				if (_writer == null)
				{
					_writer = createFileWriter(rel);
				}
				else
				{
					_writer = addSheet(rel);
				}

				// _writer must already be assigned here, because the defined names written next
				// refer to its sheet name.
				writeColumnsNamesToFile();

				if(header.Count>0)
				{
					writeLineToFile(header);
				}

				// On a freshly opened sheet the record itself is written only when overwriting is
				// enabled or its time is later than _doNotWriteBefore; rows appended to an open
				// sheet skip this test.
				if (getExtender().getOverwriteFiles() || _doNotWriteBefore < rel.getTime())
				{
					writeLineToFile(line);
				}
			}
			else
			{
				writeLineToFile(line);
			}

		}

		/// <summary>
		/// Publishes one workbook defined name per output column (the leading date column plus each
		/// used column), each referring to a whole column of the current sheet; with three used
		/// columns the names map to A through D. The first pass re-points names that already exist,
		/// the second creates unique names for the rest, and the third moves any other name that
		/// refers to this sheet onto the columns after the last used one, E, F and onward in the
		/// example.
		/// </summary>
		protected void writeColumnsNamesToFile()
		{
			// This synthetic column stands for the time value writeLine puts first in every line,
			// so index 0 maps to column A.
			IExportColumnDefinition exportColumnDefinition = new DataColumn(DataTypeProbe.get(-1, -1));
			exportColumnDefinition.setName("date");
			List<IExportColumnDefinition> @as = new List<IExportColumnDefinition>();
			@as.Add(exportColumnDefinition);
			@as.AddRange(getUsedColumns());

			Dictionary<IExportColumnDefinition, string> names= new Dictionary<IExportColumnDefinition, string>();
			
			for (int i = 0; i < @as.Count; i++)
			{
				IName name = getExcelZoneName(getNormalizedName(@as[i].getName(), false));

				if (name != null)
				{
					name.RefersToFormula = getNameFormula(i);
					// Stored lower-cased so the third pass can compare lower-cased names with
					// ContainsValue.
					names[@as[i]] = name.NameName.ToLower();
				}
			}

			for (int i = 0; i < @as.Count; i++)
			{
				if (!names.ContainsKey(@as[i]))
				{
					IName name = _workbook.CreateName();
					// With testExistence a counter is appended while the normalized name is taken,
					// so a created name never collides with an existing one.
					name.NameName = getNormalizedName(@as[i].getName(), true);
					name.RefersToFormula = getNameFormula(i);
					names[@as[i]] = name.NameName;
				}
			}

			int count = @as.Count;
			for (int i = 0; i < _workbook.NumberOfNames; i++)
			{
				IName name = _workbook.GetNameAt(i);
				if (isNameOnCurrentSheet(name) && (!names.ContainsValue(name.NameName.ToLower())))
				{
					name.RefersToFormula = getNameFormula(count++);
				}
			}
		}

		/// <summary>
		/// Converts a zero-based column index into letters and returns an absolute whole-column
		/// reference on the current sheet. Index 0 gives A, 25 gives Z, 26 gives (26/26-1)%26 = 0 →
		/// A then 26%26 = 0 → A, so AA, and 52 gives BA; two letters reach index 701 (ZZ).
		/// </summary>
		protected string getNameFormula(int columnIndex)
		{
			string letters = ((char) (65 + columnIndex % 26)).ToString();
			if (columnIndex >= 26)
			{
				letters = ((char) (65 + (columnIndex / 26 - 1) % 26)).ToString() + letters;
			}
			// The quoted sheet name keeps the reference valid for sheet names containing spaces,
			// e.g. 'Sheet 1'!$C:$C.
			return "'" + _writer.SheetName + "'!$" + letters + ":$" + letters;
		}

		/// <summary>
		/// Linear, case-insensitive search of the workbook's defined names; returns the first match
		/// or null.
		/// </summary>
		protected IName getExcelZoneName(string normalizedName)
		{
			for (int i = 0; i < _workbook.NumberOfNames; i++)
			{
				IName name = _workbook.GetNameAt(i);
				if (normalizedName.Equals(name.NameName, StringComparison.InvariantCultureIgnoreCase))
				{
					return name;
				}
			}
			return null;
		}

		protected bool isNameOnCurrentSheet(IName na)
		{
			// Both the quoted form written by getNameFormula and the unquoted form are accepted.
			return na.RefersToFormula.StartsWith("'" + _writer.SheetName + "'!") || na.RefersToFormula.StartsWith(_writer.SheetName + "!");
		}

		/// <summary>
		/// Maps a column name to a defined-name candidate: every character other than underscore,
		/// ASCII letters, the codes 231, 232 and 233, and digits after the first position becomes
		/// '_', then the result is lower-cased, so "2 Temp (°C)" becomes "__temp___c_". With
		/// testExistence the first free name among name, name0, name1, … is returned.
		/// </summary>
		protected string getNormalizedName(string column, bool testExistence)
		{
			char[] chars = column.ToCharArray();
			for (int i = 0; i < chars.Length; i++)
			{
				if (chars[i] != '_')
				{
					if (chars[i] < 'a' || chars[i] > 'z')
					{
						if (chars[i] < 'A' || chars[i] > 'Z')
						{
							// A digit at index 0 is replaced because a defined name may not start
							// with a digit.
							if (chars[i] != 233 && chars[i] != 232 && chars[i] != 231 && (chars[i] < '0' || chars[i] > '9' || i <= 0))
							{
								chars[i] = '_';
							}
						}
					}
				}
			}

			string name = new String(chars).ToLower();
			if (testExistence)
			{
				string candidate = name;
				int j = 0;
				while (getExcelZoneName(candidate) != null)
				{
					// Each attempt appends to the base name, not to the previous candidate:
					// "temp", then "temp0", "temp1".
					candidate = name + (j++).ToString();
				}
				name = candidate;
			}

			return name;

		}

		/// <summary>
		/// Writes into the sheet's existing row when there is one, such as a template row, so cells
		/// beyond the line keep their content; otherwise the row is created. Cells fill from
		/// _currentSheetColumn, which addSheet and each call here leave at 0.
		/// </summary>
		private void writeLineToFile(List<object> line)
		{

			IRow currentRow = _writer.GetRow(_currentSheetRow);
			if (currentRow == null)
			{
				currentRow = _writer.CreateRow(_currentSheetRow);
			}

			foreach (object o in line)
			{
				writeCell(o, currentRow);
			}

			// _currentSheetRow drives the 65535-row limit in writeToFile; _currentWorkbookRows
			// feeds the write timing log in closeWriter.
			_currentSheetRow++;
			_currentWorkbookRows++;
			_totalWritenRows++;
			_currentSheetColumn = 0;
		}


		private void writeCell(object o, IRow row)
		{
			// CREATE_NULL_AS_BLANK returns the existing cell or a new blank one, so an existing
			// cell keeps its style unless one is set below.
			ICell cell = row.GetCell(_currentSheetColumn++, MissingCellPolicy.CREATE_NULL_AS_BLANK);
			if (o != null)
			{
				if (o is bool)
				{
					cell.SetCellValue(((bool) o));
				}
				else if (o is DateTime)
				{
					cell.SetCellValue(((DateTime) o));
					cell.CellStyle = getDateStyle();
				}
				else if (o is TimeSpan)
				{
					// Written as text built from whole hours, so spans over a day keep counting: 1
					// day 2 h 5 min 7 s has TotalHours 26.08… and gives "26:05:07".
					cell.SetCellValue((int) ((TimeSpan) o).TotalHours + ":" + ((TimeSpan) o).Minutes.ToString("00") + ":" + ((TimeSpan) o).Seconds.ToString("00"));
					cell.CellStyle = getTimeStyle();
				}
				else if (o is double)
				{
					cell.SetCellValue(((double) o));
				}
				else if (o is int)
				{
					cell.SetCellValue(((int) o));
				}
				else if (o is long)
				{
					cell.SetCellValue(((long) o));
				}
				else if (o is float)
				{
					cell.SetCellValue(((float) o));
				}
				else if (o is uint)
				{
					cell.SetCellValue(((uint) o));
				}
				else if (o is ulong)
				{
					// ulong, byte and short go through explicit double casts; the other numeric
					// types listed convert to double implicitly, so each of them lands in a
					// numeric cell.
					cell.SetCellValue((double)((ulong) o));
				}
				else if (o is byte)
				{
					cell.SetCellValue((double)((byte) o));
				}
				else if (o is short)
				{
					cell.SetCellValue((double)((short) o));
				}
				else if (o is ushort) {
					cell.SetCellValue(((ushort) o));
				}
				else
				{
					// Any other type is converted to text with invariant number formatting.
					cell.SetCellValue(BinaryFiles.getStringValue(o, o.GetType(), CultureInfo.InvariantCulture.NumberFormat, null));
				}
			}
			else {
				// A null value writes an empty string, clearing whatever the cell held before.
				cell.SetCellValue("");
			}
		}

		/// <summary>
		/// Creates the date style once per workbook from _dateFormat; the cache is reset when a new
		/// workbook opens because a style belongs to the workbook that created it. Returns null
		/// while no workbook is open.
		/// </summary>
		public ICellStyle getDateStyle()
		{
			if (_workbook == null)
			{
				return null;
			}

			if (_cellDateStyle == null)
			{
				_cellDateStyle = _workbook.CreateCellStyle();
				ICreationHelper createHelper = _workbook.GetCreationHelper();
				_cellDateStyle.DataFormat = createHelper.CreateDataFormat().GetFormat(_dateFormat);
			}
			return _cellDateStyle;
		}

		public ICellStyle getTimeStyle()
		{
			if (_workbook == null)
			{
				return null;
			}
			if (_cellTimeStyle == null)
			{
				_cellTimeStyle = _workbook.CreateCellStyle();
				ICreationHelper createHelper = _workbook.GetCreationHelper();
				// [h] shows elapsed hours beyond 24 instead of wrapping at a day.
				_cellTimeStyle.DataFormat = createHelper.CreateDataFormat().GetFormat("[h]:mm:ss;@");
			}
			return _cellTimeStyle;
		}

		/// <summary>
		/// Returns true when the workbook or the current sheet was closed; a sheet change only
		/// drops the current sheet, so the row opens a new sheet in the same file.
		/// </summary>
		protected override bool closeWriterIfNeeded(DateTime previousDate, int previousSensor, ExportMutableMeasurement rel)
		{
			int st = needToCloseWriter(previousDate, previousSensor, rel);
			switch (st) {
				case 1:
					closeWriter();
					return true;
				case 2:
					closeSheet();
					return true;
				default :
					return false;
			}
		}

		/// <summary>
		/// Returns 1 when a new workbook must start, 2 when only a new sheet is needed and 0
		/// otherwise; file checks run first, so a change affecting both yields 1. A date change
		/// needs the calendar day to differ and then counts only at the granularity the generator
		/// depends on: with month dependence, month 3 to month 4 of one year gives 1, and month 12
		/// to month 1 of the next year gives 1 through the year test.
		/// </summary>
		protected int needToCloseWriter(DateTime previousDate, int previousSensor, ExportMutableMeasurement rel)
		{

			if (_changeFileOnSensor && previousSensor != rel.getFileExportInfo().getSensorUid())
			{
				return 1;
			}
			if (_changeFileOnDate)
			{
				if (previousDate.Date != rel.getTime().Date)
				{
					if (_fileNameGenerator.isMeasureDayDependant())
					{
						return 1;
					}
					if (_fileNameGenerator.isMeasureMonthDependant() && (rel.getTime().Year > previousDate.Year || rel.getTime().Month > previousDate.Month))
					{
						return 1;
					}
					if (_fileNameGenerator.isMeasureYearDependant() && rel.getTime().Year > previousDate.Year)
					{
						return 1;
					}
				}
			}

			// Sheet changes are tested only while a sheet is open; without one the next write
			// opens a sheet anyway.
			if(_writer != null) {

				if (_changeSheetOnSensor && previousSensor != rel.getFileExportInfo().getSensorUid())
				{
					return 2;
				}
				if (_changeSheetOnDate)
				{
					if (previousDate.Date != rel.getTime().Date)
					{
						if (_sheetNameGenerator.isMeasureDayDependant())
						{
							return 2;
						}
						if (_sheetNameGenerator.isMeasureMonthDependant() && (rel.getTime().Year > previousDate.Year || rel.getTime().Month > previousDate.Month))
						{
							return 2;
						}
						if (_sheetNameGenerator.isMeasureYearDependant() && rel.getTime().Year > previousDate.Year)
						{
							return 2;
						}
					}
				}

			}

			return 0;
		}



		/// <summary>
		/// Header cells mirror the line layout, "Date" then each used column's text; the return
		/// value counts data columns only, without the date.
		/// </summary>
		protected override int writeHeaderLine(List<object> line)
		{
			line.Add("Date");
			for (int i = 0; i < _columnsNumber; i++)
			{
				IExportColumnDefinition ec = getUsedColumns()[i];
				line.Add(ec.ToString());
			}
			return _columnsNumber;
		}
							
		/// <summary>
		/// Rebuilds line as the time followed by one value per used column and returns how many
		/// non-static columns with an import number of 0 or more gave a non-null value; static
		/// columns take getStaticValues and are not counted. hasValue needs at least one such value
		/// that isFakeValue does not reject, so two fake imported values give rc 2 but hasValue
		/// false.
		/// </summary>
		protected override int writeLine(ExportMutableMeasurement rel, List<object> line)
		{

			int rc = 0;
			bool hasValue = false;
			line.Clear();
			line.Add(rel.getTime());
			IExportElement sensorOff = rel.getFileExportInfo();
			for (int i = 0; i < _columnsNumber; i++)
			{
				IExportColumnDefinition ec = getUsedColumns()[i];
				object value = ec.getValue(sensorOff, rel);
				if (value != null)
				{
					if (ec.isStatic())
					{
						value = getStaticValues(ec, sensorOff);
					}
					else if (ec.getDataTypeProbe().getImportNum() >= 0)
					{
						if (!hasValue && !ec.isFakeValue(value))
						{
							hasValue = true;
						}
						rc++;
					}
				}
				line.Add(value);
			}
			// A workbook with no real values keeps _pageRealLines at zero, and closeWriter then
			// saves nothing.
			if (hasValue)
			{
				_pageRealLines++;
			}
			// createFileWriter reads this when the same row opens a workbook.
			_lineHasValue = hasValue;
			return rc;
		}

		/// <summary>
		/// Caches existence per path in _filesExists, which initExport clears; a null or empty path
		/// or a failing check counts as missing, and a file created after its first check stays
		/// missing until the cache is cleared.
		/// </summary>
		public bool fileExists(string path)
		{
			bool ret = false;
			if (String.IsNullOrEmpty(path)) return false;

			if(_filesExists.TryGetValue(path, out ret))
				return ret;

			try
			{
				ret = File.Exists(path);
			}
			catch {
				ret = false;
			}
			_filesExists[path] = ret;
			return ret;
		}

		/// <summary>
		/// Inserts a folder named after the current thread culture's two-letter language between
		/// directory and file name, so dir/tpl.xls under French gives dir/fr/tpl.xls; returns null
		/// for an empty path or when splitting and combining fails.
		/// </summary>
		protected string getWithLang(string path)
		{
			if (String.IsNullOrEmpty(path))
				return null;
			try
			{
				return System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName), System.IO.Path.GetFileName(path));
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Tries the language folder then the plain path of the main template, then the same two
		/// for the alternate template, which is skipped when null or containing a line break;
		/// returns null when none exists.
		/// </summary>
		public string getTemplatePath(ExportMutableMeasurement rel)
		{
			string tf = _templateNameGenerator.getPath(getExportDate(), rel.getTime(), rel.getFileExportInfo().getSensorSn(), rel.getFileExportInfo().getSensorName(), null, _fileNumber, null);
			string ret = getWithLang(tf);
			if (fileExists(ret)) return ret;
			if (fileExists(tf)) return tf;

			tf = _templateAlternateNameGenerator.getPath(getExportDate(), rel.getTime(), rel.getFileExportInfo().getSensorSn(), rel.getFileExportInfo().getSensorName(), null, _fileNumber, null);
			ret = getWithLang(tf);
			if (tf != null && !tf.Contains("\n"))
			{
				if (fileExists(ret)) return ret;
				if (fileExists(tf)) return tf;
			}
			return null;
		}

		/// <summary>
		/// Opens the workbook for the record's path when it differs from the current one or none is
		/// open, loading the template when one is found and otherwise starting a blank workbook,
		/// then adds a sheet. An unchanged path with an open workbook only adds a sheet, which is
		/// how a sheet dropped by closeSheet continues in the same file.
		/// </summary>
		public ISheet createFileWriter(ExportMutableMeasurement rel)
		{
			string sensorSn = rel.getFileExportInfo().getSensorSn();
			string sensorName = rel.getFileExportInfo().getSensorName();

			// When the name is empty but the file name uses it, the device-name history is scanned
			// for the first entry whose time is later than the measurement: entries K1 "A" and K2
			// "B" with a measurement between them give "B"; with no match the serial number is
			// used.
			if (String.IsNullOrEmpty(sensorName) && _fileNameGenerator.isDeviceNameDependant())
			{
				List<KeyValuePair<DateTime, String>> nameinfos = rel.getFileExportInfo().getSensorExportInfos().getDeviceNames();
				if (nameinfos != null)
				{
					DateTime t = rel.getTime();
					for (int i = 0; i < nameinfos.Count; i++)
					{
						if (t < nameinfos[i].Key)
						{
							sensorName = nameinfos[i].Value;
							break;
						}
					}
				}
				if (String.IsNullOrEmpty(sensorName))
				{
					sensorName = sensorSn;
				}
			}

		
			// Same lookup for the serial number through the serial history; an empty name again
			// falls back to the serial found.
			if (String.IsNullOrEmpty(sensorSn) && _fileNameGenerator.isDeviceSnDependant())
			{
				List<KeyValuePair<DateTime, String>> nameinfos = rel.getFileExportInfo().getSensorExportInfos().getDeviceSns();
				if (nameinfos != null)
				{
					DateTime t = rel.getTime();
					for (int i = 0; i < nameinfos.Count; i++)
					{
						if (t < nameinfos[i].Key)
						{
							sensorSn = nameinfos[i].Value;
							break;
						}
					}
				}
				if (String.IsNullOrEmpty(sensorName))
				{
					sensorName = sensorSn;
				}
			}

			
			// _fileNumber enters the path before it is incremented below, so the first workbook
			// after initExport uses 1.
			string path = _fileNameGenerator.getPath(getExportDate(), rel.getTime(), sensorSn, sensorName, null, _fileNumber, null);
			if ((_currentFileName != path) || _workbook == null)
			{
				// Row ranges of the previous workbook's template are dropped so closeWriter only
				// revisits sheets of the workbook being opened.
				_templatePreviousData.Clear();
				string templatePath = getTemplatePath(rel);
				if (!String.IsNullOrEmpty(templatePath))
				{
					_sizeToRead = (int)new FileInfo(templatePath).Length;
					_totalReadCount++;
					_isReading = Environment.TickCount;
				
					// Loading is retried with the file name returned by OnWriteError while it asks
					// for a retry and the export is not cancelled; otherwise a blank workbook is
					// used below.
					while (!_cancel)
					{
						try
						{
							_workbook = new HSSFWorkbook(new FileStream(templatePath, FileMode.Open, FileAccess.Read), true);
							for (int i = 0; i < _workbook.NumberOfSheets; i++)
							{
								ISheet sh = _workbook.GetSheetAt(i);
								if (sh != null)
								{
									// Each template sheet's first and last row numbers are kept
									// for the formula pass in closeWriter.
									_templatePreviousData.Add(new Triplet<ISheet, int, int>(sh, sh.FirstRowNum, sh.LastRowNum));
								}
							}
							break;
						}
						catch (Exception exc)
						{
							WriteErrorEventArgs rs = OnWriteError(templatePath, exc);
							if (rs.Retry)
							{
								templatePath = rs.FileName;
								continue;
							}
							break;
						}
					}

				}
		
				if (_workbook == null)
				{
					_workbook = new HSSFWorkbook();
				}
				_usedSheets.Clear();

				_totalReadSize += _sizeToRead;
				_totalReadTime += Environment.TickCount - _isReading;
				_isReading = 0;
				_sizeToRead = 0;
				_lastReadRowCount=_recordsEnumerator.getRecordsCurrentNumber();
				_fileNumber++;



				_currentFileName = path;
				// Sheet name generation restarts at number 0 in each workbook.
				_sheetNumber = 0;
				_currentWorkbookRows = 0;
				// The row that opens the workbook was counted before it was opened: it counts here.
				_pageRealLines = _lineHasValue ? 1 : 0;
				_cellDateStyle = _cellTimeStyle = null;
			}

			return addSheet(rel);

		}

		/// <summary>
		/// Returns the next sheet to write and resets the row and column cursors, or null when no
		/// workbook is open. Without a sheet name generator the first sheet is reused unless it is
		/// missing or is the sheet being written, in which case an unnamed sheet is created. With
		/// one, an existing sheet not yet used in this workbook is reused, and a used name takes
		/// the incremented number as suffix: "Data" generated for number 1 becomes "Data2".
		/// </summary>
		public ISheet addSheet(ExportMutableMeasurement rel)
		{
			ISheet sheet = null;
			if (_workbook != null)
			{
				if (_sheetNameGenerator.isEmpty())
				{
					// NPOI 2 throws for a sheet that does not exist, where null is expected here.
					sheet = _workbook.NumberOfSheets > 0 ? _workbook.GetSheetAt(0) : null;
					if ((sheet == null) || (sheet == _writer))
					{
						sheet = _workbook.CreateSheet();
					}
				}
				else
				{
					string sheetName = _sheetNameGenerator.getPath(getExportDate(), rel.getTime(), rel.getFileExportInfo().getSensorSn(), rel.getFileExportInfo().getSensorName(), _sheetNumber++);
					sheet = _workbook.GetSheet(sheetName);
					if (sheet == null)
					{
						sheet = _workbook.CreateSheet(sheetName);
					}
					else if (_usedSheets.Contains(sheetName))
					{
						sheet = _workbook.GetSheet(sheetName + _sheetNumber) ?? _workbook.CreateSheet(sheetName + _sheetNumber);
					}
				}
				_usedSheets.Add(sheet.SheetName);
				// Rows restart at 0, so a reused sheet is overwritten from its first row.
				_currentSheetRow = 0;
				_currentSheetColumn = 0;			
			}
			return sheet;
		}

		/// <summary>
		/// Saves only when _pageRealLines is above zero, retrying through OnWriteError as the
		/// template load does, then always disposes the workbook and clears _workbook and _writer
		/// so the next write opens a new one.
		/// </summary>
		protected override void closeWriter()
		{
			if (_workbook != null)
			{
				if (_pageRealLines > 0)
				{
					int t = Environment.TickCount;
					int length = 0;
					string path = _currentFileName;

					_isWriting = Environment.TickCount;

					while (!_cancel)
					{
						try
						{
							// The target folder is created on demand; FileMode.Create replaces an
							// existing file of that name.
							if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path)))
							{
								System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
							}

							t = Environment.TickCount;

							using (FileStream fs = new FileStream(path, System.IO.FileMode.Create, FileAccess.Write, FileShare.Write, 4096))
							{
								// Formula cells within the recorded template row ranges are
								// flagged to recalculate on load, so the saved file recomputes
								// them from the written data; an error on one cell is logged and
								// the walk continues.
								foreach (Triplet<ISheet, int, int> shr in _templatePreviousData)
								{
									ISheet sh = shr.Key;
									int tc = 0;
									int fc = 0;
									if (sh != null)
									{
										HSSFFormulaEvaluator fe = new HSSFFormulaEvaluator(sh, _workbook);
										for (int i = shr.Value1; i < shr.Value2; i++)
										{
											IRow r = sh.GetRow(i);
											if (r != null)
											{
												int mi = r.FirstCellNum;
												int ms = r.LastCellNum;
												for (int j = mi; j < ms; j++)
												{
													ICell c = r.GetCell(j);
													tc++;
													if (c != null && c.CellType == CellType.Formula)
													{
														try
														{
															if (c.CellFormula != null)
															{
																((FormulaRecordAggregate)(c as HSSFCell).CellValueRecord).FormulaRecord.IsCalcOnLoad = true;
															}
														}
														catch (InvalidOperationException ioex)
														{
															Console.WriteLine("Formula error" + r.RowNum.ToString() + "/" + c.ColumnIndex.ToString() + " (" + fc.ToString() + ") = " + ioex.Message);
														}
														catch (Exception ex2)
														{
															Console.WriteLine("Formula error 2 " + r.RowNum.ToString() + "/" + c.ColumnIndex.ToString() + " (" + fc.ToString() + ") = " + ex2.Message);
														}
													}
												}
											}
										}
										Console.WriteLine("Evaluate " + fc.ToString() + " Template Formulas Cells in " + (Environment.TickCount - t).ToString());
									}


								}

								_workbook.Write(fs);
								// Only successfully written paths are recorded.
								_writenFilesNames.Add(path);
								length = (int)fs.Length;
		
							}
							_isWriting = 0;

							_lastWriteRowCount = _recordsEnumerator.getRecordsCurrentNumber();

							t = Environment.TickCount - t;

						}
						catch (Exception ex)
						{
							// Without a retry the loop ends and the statistics below still run.
							WriteErrorEventArgs rs = OnWriteError(path, ex);
							if (rs.Retry)
							{
								path = rs.FileName;
								continue;
							}
						}

						break;

					}

					_isWriting = 0;
					_lastWriteRowCount = _recordsEnumerator.getRecordsCurrentNumber();

					_timeToWrite += t;
					_writenFiles++;
					// Saves taking over 800 ms are logged with rates per 100 rows, per 300 cells
					// and per 10 KB.
					if (t > 800)
					{
						Console.WriteLine("Time to write " + _currentWorkbookRows.ToString() + " lines : \t" + t.ToString() + " \t(" + (t / (_currentWorkbookRows / 100.0)).ToString() + "ms/100L) size : " + length.ToString() + " (" + (t / (length / 10240.0)).ToString() + "ms/10Ko)  (" + _currentFileName + ")");
						Console.WriteLine("Time to write " + (_currentWorkbookRows * getUsedColumns().Length).ToString() + " cells : \t" + t.ToString() + " \t(" + (t / (_currentWorkbookRows * getUsedColumns().Length / (double)300)).ToString() + "ms/300C) size : " + length.ToString() + " (" + (t / (length / 10240.0)).ToString() + "ms/10Ko)  (" + _currentFileName + ")");
					}

				}

				// Dispose errors are ignored so the state below is reset in every case.
				try
				{
					_workbook.Dispose();
				}
				catch { 
				}
				_usedSheets.Clear();
				_workbook = null;
				_writer = null;
			}
		}

		/// <summary>
		/// Dropping only the sheet reference makes the next writeToFile go through
		/// createFileWriter, which keeps the open workbook when the path is unchanged and adds a
		/// sheet.
		/// </summary>
		protected void closeSheet()
		{
			if (_writer != null)
			{
				_writer = null;
			}
		}

		/// <summary>
		/// While true, getExportProgression returns at most 5; TestBeforeExport clears it when its
		/// pass ends.
		/// </summary>
		private bool _isTesting = true;
		/// <summary>
		/// Template sheets with their first and last row numbers, filled by createFileWriter and
		/// read by closeWriter.
		/// </summary>
		private List<Triplet<ISheet, int, int>> _templatePreviousData= new List<Triplet<ISheet, int, int>>();

		/// <summary>
		/// Returns false when preInitExport or postInitExport fails; _initialized is set either
		/// way, which lets getExportProgression report 100 writing progress for an empty export.
		/// </summary>
		protected override bool initExport(com.zalrenex.binary.export.IExportDefinition exportDefinition)
		{
			_filesExists.Clear();
			if (preInitExport(exportDefinition))
			{

				_filesExists.Clear();

				_fileNumber = 1;

				_fileNameGenerator = getExtender().getExportFileName().getComputedFileName(exportDefinition.getDirectory(), exportDefinition.getFileType(), getExportDate());
				_sheetNameGenerator = getExtender().getExportSheetName().getComputedFileName();

				// A file or sheet name built from the serial number or device name means a sensor
				// change must start a new file or sheet.
				_changeFileOnSensor = _fileNameGenerator.isDeviceSnDependant() || _fileNameGenerator.isDeviceNameDependant();
				_changeFileOnDate = _fileNameGenerator.isMeasureYearDependant() || _fileNameGenerator.isMeasureMonthDependant() || _fileNameGenerator.isMeasureDayDependant() || _sheetNameGenerator.isMeasureYearDependant() || _sheetNameGenerator.isMeasureMonthDependant();

				_changeSheetOnSensor = _sheetNameGenerator.isDeviceSnDependant() || _sheetNameGenerator.isDeviceNameDependant() || _sheetNameGenerator.isDeviceSnDependant() || _sheetNameGenerator.isDeviceNameDependant();
				_changeSheetOnDate = _sheetNameGenerator.isMeasureYearDependant() || _sheetNameGenerator.isMeasureMonthDependant() || _sheetNameGenerator.isMeasureDayDependant() || _sheetNameGenerator.isMeasureYearDependant() || _sheetNameGenerator.isMeasureMonthDependant();


				if (_changeFileOnSensor || _changeSheetOnSensor)
				{
					_separateSensors = true;
					if (_sheetNameGenerator.isDeviceNameDependant() || _fileNameGenerator.isDeviceNameDependant())
					{
						_separateSensorsByName = true;
					}
					if (_sheetNameGenerator.isDeviceSnDependant() || _fileNameGenerator.isDeviceSnDependant())
					{
						_separateSensorsById = true;
					}
				}

				_cellDateStyle = _cellTimeStyle = null;
				_dateFormat = exportDefinition.getDateFormat();

				_templateNameGenerator = getExtender().getTemplateName().getComputedFileName(exportDefinition.getDirectory(), exportDefinition.getFileType(), getExportDate());
				_templateAlternateNameGenerator = getExtender().getAlternateTemplateName().getComputedFileName(exportDefinition.getDirectory(), exportDefinition.getFileType(), getExportDate());

				if (postInitExport())
				{
					// With a template generator, a counting pass sizes records and templates for
					// progress reporting; initialisation is then repeated and _fileNumber reset to
					// 1 before the export proper.
					if (_templateNameGenerator != null)
					{
						TestBeforeExport();

						_filesExists.Clear();
						preInitExport(exportDefinition);
						_fileNumber = 1;
						_filesExists.Clear();
						postInitExport();
					}
					_initialized = true;
					return true;
				}

			}

			_initialized = true;

			return false;
		}

		/// <summary>
		/// Percentage of records read out of _realRecordsTotal, capped at 100; a total of 0 returns
		/// 100 before any division.
		/// </summary>
		public float getRecordsCurrentProgress()
		{
			if (_recordsEnumerator.getRecordsCurrentNumber() >= _realRecordsTotal)
			{
				return 100;
			}

			return _recordsEnumerator.getRecordsCurrentNumber() * 100f / _realRecordsTotal;
		}

		/// <summary>
		/// Blends reading, writing and, when templates have a size, template loading into one
		/// percentage. Without templates reading and writing get half each: reading 60 and writing
		/// 40 give 30 + 20 = 50, reported as 50 × 0.95 + 5 = 52.5 after the counting pass. With
		/// templates each part gets a third. Writing and loading are capped by reading, totals over
		/// 99 report 99, and 100 comes only from _ended.
		/// </summary>
		public override float getExportProgression()
		{
			if (_ended) return 100;
			if (_recordsEnumerator == null)
			{
				return 0;
			}
			float templ = 0;
			float writ = 0;
			float reco = getRecordsCurrentProgress();
			if (reco == 0)
			{
				return 1;
			}
		
			writ = (_lastWriteRowCount) * 100f / _realRecordsTotal;
			if ((_realRecordsTotal == 0 )&& _initialized){
				writ = 100;
			}
		
			// While a save runs, writing progress is extrapolated from the time since _isWriting
			// was set.
			if (_isWriting != 0)
			{
				writ += (float)(getRecordsCurrentProgress() - _lastWriteRowCount )* getUsedColumns().Length / 1000 * 3/ (Environment.TickCount - _isWriting);
			}else if (writ >= 100 &&  reco >= 100)
			{
				return _isTesting ? 5 : 99;
			}

			writ = writ >= 100 ? 99 : writ < 0 ? 0 : writ;

			if ((getExtender().getTemplateName() != null) && (_templatesToReadSize > 0))
			{
				templ = _totalReadSize * 100f / _templatesToReadSize;
				// While a template loads, progress is extrapolated from its size and the elapsed
				// time.
				if (_isReading != 0)
				{
					templ += _sizeToRead / 1024.0f * 0.6f / (Environment.TickCount - _isReading);
				}
				templ = templ >= 100 ? 33 : templ < 0 ? 0 : templ / 3;
				reco /= 3;
				writ /= 3;
			}
			else
			{
				reco /= 2;
				writ /= 2;
			}

			if (writ > reco)
				writ = reco;

			if (templ > reco)
				templ = reco;

			if (writ + templ + reco > 99)
			{
				return _isTesting ? 5 : 99;
			}

			if (_isTesting)
			{
				return (writ + templ + reco) * 0.05f;
			}

			return ((writ + templ + reco) * 0.95f) + 5;

		}

		protected Dictionary<string, bool> _filesExists = new Dictionary<string, bool>();

		/// <summary>
		/// Sheet names already written in the open workbook; addSheet uses it so a sheet is not
		/// written twice.
		/// </summary>
		public List<string> _usedSheets = new List<string>();

		/// <summary>
		/// Rows with at least one real value in the open workbook; zero means closeWriter saves
		/// nothing.
		/// </summary>
		protected int _pageRealLines;
		private bool _lineHasValue;
		private ICellStyle _cellDateStyle = null;
		private ICellStyle _cellTimeStyle = null;
		/// <summary>
		/// _isWriting and _isReading hold the tick count when a save or template load began, and 0
		/// when idle.
		/// </summary>
		private int _isWriting = 0;
		private int _isReading = 0;
		private int _sizeToRead = 0;
		private int _totalReadCount=0;
		private int _totalReadSize=0;
		private int _totalReadTime = 0;
		/// <summary>
		/// Records read when the last save ended; drives the writing share of progress.
		/// </summary>
		private int _lastWriteRowCount = 0;
		private int _lastReadRowCount = 0;
		private int _templatesToReadCount = 0;
		private int _templatesToReadSize = 0;

		private int _currentSheetRow;
		private int _currentSheetColumn;
		private int _sheetNumber;
		private int _currentWorkbookRows;
		/// <summary>
		/// Records counted by TestBeforeExport and used as the progress denominator.
		/// </summary>
		private int _realRecordsTotal = 0;
		private HSSFWorkbook _workbook;

		protected IMeasureDependantName _sheetNameGenerator;
		protected IExportFileName _fileNameGenerator;
		protected IExportFileName _templateNameGenerator;
		public static string TEMPLATE_BASE_PATH = LocalDirectory.ExecutablePathOnly;
		protected IExportFileName _templateAlternateNameGenerator;
		protected bool _changeFileOnSensor = false;
		protected bool _changeSheetOnSensor = false;
		protected int _fileNumber = 0;
		protected bool _changeFileOnDate = false;
		protected bool _changeSheetOnDate = false;
		protected bool _initialized = false;

		/// <summary>
		/// Counting pass: reads every record to total _realRecordsTotal and, for each row that
		/// would open a new file, adds that template's size to _templatesToReadSize without writing
		/// anything. The previous date and sensor start at MinValue and 0, so the first row holding
		/// values is compared against no earlier file.
		/// </summary>
		protected void TestBeforeExport()
		{
			_isTesting = true;
			
			List<object> line = new List<object>();

			DateTime previousDate = DateTime.MinValue;
			int previousSensor = 0;
			_templatesToReadSize = 0;
			_templatesToReadCount = 0;

			int t = Environment.TickCount;

			try
			{
				ExportMutableMeasurement rel;
				while ((rel = getNextReleve()) != null)
				{
					_realRecordsTotal++;
					// Rows not later than _doNotWriteBefore are counted but skipped unless
					// overwriting.
					if (!getExtender().getOverwriteFiles())
					{
						if (!(_doNotWriteBefore < rel.getTime()))
						{
							continue;
						}
					}

					// writeLine serves only for its count of imported values. If the file name
					// depends on neither sensor nor date, needToCloseWriter never returns 1 here,
					// no template size is summed and progress uses halves.
					if (writeLine(rel, line) > 0)
					{
						if (needToCloseWriter(previousDate, previousSensor, rel) == 1)
						{
							string templatePath = getTemplatePath(rel);

							if (templatePath != null)
							{
								_templatesToReadCount++;
								_templatesToReadSize += (int)new FileInfo(templatePath).Length;
							}
							previousDate = rel.getTime().Date;
							previousSensor = rel.getFileExportInfo().getSensorUid();
						}

					}
				}
			}
			finally
			{
				// The flag is cleared and closeWriter runs even when reading throws.
				_isTesting = false;
				closeWriter();
			}
			Console.WriteLine("TTRT " + _templatesToReadCount.ToString() + " / " + _templatesToReadSize.ToString() + " / " + (Environment.TickCount - t).ToString() + "ms  / " + _realRecordsTotal.ToString());
		}

	}

}
