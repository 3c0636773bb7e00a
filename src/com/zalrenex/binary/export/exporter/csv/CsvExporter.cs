/*
 * Writes measurements to delimited text files. initExport reads separators, the date format and
 * what the file-name generator depends on. writeLine builds each row from the timestamp plus every
 * used column. writeToFile opens a file lazily on the first row and writes the header then.
 * closeWriterIfNeeded closes the writer when the sensor or a date part the file name depends on
 * changes, so the next row opens a new file. When appending to an existing file, its last
 * timestamp filters the first row written.
 */
using com.zalrenex.binary.export.columns;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace com.zalrenex.binary.export.exporter.csv{
	public class CsvExporter : BaseFileExporter<StreamWriter, BaseCsvExportDefinitionExtender, StringBuilder>{
		
		private bool _useStandardDateFormat;
		
		private bool _useStandardDateFormat2;
		
		private string _separator;
		
		private string _lineSeparator;
		
		/// <summary>
		/// Shared by both fixed formats. A date change refreshes only the buffer of whichever
		/// method sees it.
		/// </summary>
		private DateTime previousDateOnly = DateTime.MinValue;
		
		/// <summary>
		/// Cached "yyyy-MM-dd " prefix of 11 characters, ending with a space.
		/// </summary>
		private char[] previousDateOnlyString = new char[11];
		
		/// <summary>
		/// Cached compact "yyyyMMdd" prefix of 8 characters.
		/// </summary>
		private char[] previousDateOnlyString2 = new char[8];
		
		protected IExportFileName _fileNameGenerator;
		protected bool _changeFileOnSensor;
		protected DateTime _exportDate;
		/// <summary>
		/// Set to 1 by initExport and incremented for each file opened, including failed attempts.
		/// It is passed to the file-name generator.
		/// </summary>
		protected int _fileNumber;
		protected bool _changeFileOnDate;
		
		protected override void writeToFile(StringBuilder line, StringBuilder header, ExportMutableMeasurement rel){
			// With a writer already open, the row is simply appended.
			if (_writer != null)
			{
				_writer.Write(line.ToString() + _lineSeparator);
				return;
			}
			// First row after opening or after closeWriter. If the file cannot be created and no
			// retry is asked for, this row is dropped.
			_writer = createFileWriter(rel);
			if (_writer == null)
			{
				return;
			}
			if (header.Length > 0)
			{
				_writer.Write(header.ToString());
			}
			// On an appended file, the row is kept only when its time is later than the file's
			// last stamp. For new or overwritten files _doNotWriteBefore is MinValue, so the row
			// passes. For example, with a last stamp of 10:00, a row at 10:00 is skipped and one
			// at 10:01 is written.
			if (getExtender().getOverwriteFiles() || !(_doNotWriteBefore >= rel.getTime()))
			{
				_writer.Write(line.ToString() + _lineSeparator);
			}
		}
		
		protected override bool closeWriterIfNeeded(DateTime previousDate, int previousSensor, ExportMutableMeasurement rel){
			// Each while here acts as an if, since it returns or breaks on its first pass.
			while (_changeFileOnSensor)
			{
				while (previousSensor != rel.getFileExportInfo().getSensorUid())
				{
					this.closeWriter();
					return true;
				}
				break;
			}
			// Only a change of calendar day is looked at. Day, month and year dependence are then
			// tested in that order, and the first match closes the file.
			if (_changeFileOnDate && (previousDate.Date != rel.getTime().Date))
			{
				while (_fileNameGenerator.isMeasureDayDependant())
				{
					closeWriter();
					return true;
				}
				while (_fileNameGenerator.isMeasureMonthDependant())
				{
					// For example, month 12 of year Y to month 1 of Y+1 closes through the year
					// test. A day change inside one month closes nothing.
					while (rel.getTime().Year > previousDate.Year || rel.getTime().Month > previousDate.Month)
					{
						closeWriter();
						return true;
					}
					break;
				}
				while (_fileNameGenerator.isMeasureYearDependant())
				{
					while (rel.getTime().Year > previousDate.Year)
					{
						closeWriter();
						return true;
					}
					break;
				}
			}
			return false;
		}
		
		/// <summary>
		/// The first cell sits above the timestamp that writeLine puts first. The rest follow
		/// getUsedColumns order, with no separator after the last. The header includes its own line
		/// separator.
		/// </summary>
		protected override int writeHeaderLine(StringBuilder line){
			line.Append(this.getString(BaseExportColumn.DEFAULT_SEPARATOR));
			line.Append(_separator);
			for (int i = 0; i < _columnsNumber; i = i + 1)
			{
				IExportColumnDefinition temp = getUsedColumns()[i];
				line.Append(getString(temp.ToString()));
				if (i < _columnsNumber - 1)
				{
					line.Append(_separator);
				}
			}
			line.Append(_lineSeparator);
			return _columnsNumber;
		}
		
		protected override int writeLine(ExportMutableMeasurement rel, StringBuilder line){
			int cc = 0;
			// The builder is reused across rows, so it is emptied first.
			line.Length = 0;
			// The fixed "yyyy-MM-dd HH:mm:ss" path avoids DateTime.ToString. Any other pattern is
			// formatted with _dateFormat.
			if (_useStandardDateFormat)
			{
				appendStandardTime(rel.getTime(), line);
			}
			else
			{
				if (_useStandardDateFormat2)
				{
					appendStandardTime2(rel.getTime(), line);
				}
				else
				{
					line.Append(rel.getTime().ToString(_dateFormat));
				}
			}
			// A separator follows the time only when there are columns.
			if (_columnsNumber > 0)
			{
				line.Append(_separator);
			}
			var fileInfos = rel.getFileExportInfo();
			for(int i = 0; i < _columnsNumber; i ++){
				var exportColumnDefinition = getUsedColumns()[i];
				var stringValue = exportColumnDefinition.getStringValue(fileInfos, rel);
				// A null value leaves the cell empty, but its separator is still written so
				// columns stay aligned.
				if (stringValue != null)
				{
					// Static columns replace the returned text with getStaticValues and are not
					// counted. cc counts the non-static columns that gave a value and is the
					// return value.
					if (exportColumnDefinition.isStatic())
					{
						stringValue = getStaticValues(exportColumnDefinition, fileInfos);
					}
					else
					{
						cc++;
					}
					line.Append(stringValue);
				}
				if (i < _columnsNumber - 1)
				{
					line.Append(_separator);
				}
			}
			return cc;
		}
		
		/// <summary>
		/// Returns 100 once ended and 0 before the record enumerator exists. Full enumeration with
		/// a writer still open reports 99, so 100 appears only after _ended.
		/// </summary>
		public override float getExportProgression(){
			while (this._ended)
			{
				return 100f;
			}
			while (_recordsEnumerator == null)
			{
				return 0f;
			}
			float progression = _recordsEnumerator.getRecordsCurrentProgress();
			while (progression >= 100f)
			{
				while (_writer != null)
				{
					return 99f;
				}
				break;
			}
			return progression;
		}
		
		protected void appendStandardTime(DateTime dateTime, StringBuilder line){
			// The date part is rebuilt only when the day changes. Digits come from char arithmetic
			// where 48 is '0'. For example, year 2024 gives 2024/1000=2, 24/100=0, 24/10=2 and 4.
			// Years below 1000 come out zero-padded.
			if (previousDateOnly != dateTime.Date)
			{
				int year = dateTime.Year;
				previousDateOnlyString[0] = (char)(year / 1000 + 48);
				previousDateOnlyString[1] = (char)((year - year / 1000 * 1000) / 100 + 48);
				previousDateOnlyString[2] = (char)((year - year / 100 * 100) / 10 + 48);
				previousDateOnlyString[3] = (char)(year - year / 10 * 10 + 48);
				previousDateOnlyString[4] = '-';
				// Subtracting 10 works because the month is at most 12. Month 11 gives '1','1' and
				// month 7 gives '0','7'.
				previousDateOnlyString[5] = (char)((dateTime.Month >= 10) ? (dateTime.Month / 10 + 48) : 48);
				previousDateOnlyString[6] = (char)((dateTime.Month < 10) ? (dateTime.Month + 48) : (dateTime.Month - 10 + 48));
				previousDateOnlyString[7] = '-';
				previousDateOnlyString[8] = (char)((dateTime.Day >= 10) ? (dateTime.Day / 10 + 48) : 48);
				// The day can reach 31, so a true remainder is used. Day 27 gives '2','7'.
				previousDateOnlyString[9] = (char)((dateTime.Day < 10) ? (dateTime.Day + 48) : (dateTime.Day - dateTime.Day / 10 * 10 + 48));
				previousDateOnlyString[10] = ' ';
				previousDateOnly = dateTime.Date;
			}
			int hour = dateTime.Hour;
			int minute = dateTime.Minute;
			int second = dateTime.Second;
			line.Append(previousDateOnlyString);
			if (hour < 10)
			{
				line.Append('0').Append((char)(hour + 48));
			}
			else
			{
				line.Append((char)(hour / 10 + 48)).Append((char)(hour - hour / 10 * 10 + 48));
			}
			line.Append(':');
			if (minute < 10)
			{
				line.Append('0').Append((char)(minute + 48));
			}
			else
			{
				line.Append((char)(minute / 10 + 48)).Append((char)(minute - minute / 10 * 10 + 48));
			}
			line.Append(':');
			if (second < 10)
			{
				line.Append('0').Append((char)(second + 48));
			}
			else
			{
				line.Append((char)(second / 10 + 48)).Append((char)(second - second / 10 * 10 + 48));
			}
		}
		
		/// <summary>
		/// Same digit logic as appendStandardTime but with no separators, producing 14 characters
		/// in the form yyyyMMddHHmmss.
		/// </summary>
		protected void appendStandardTime2(DateTime dateTime, StringBuilder line){
			if (previousDateOnly != dateTime.Date)
			{
				int year = dateTime.Year;
				previousDateOnlyString2[0] = (char)(year / 1000 + 48);
				previousDateOnlyString2[1] = (char)((year - year / 1000 * 1000) / 100 + 48);
				previousDateOnlyString2[2] = (char)((year - year / 100 * 100) / 10 + 48);
				previousDateOnlyString2[3] = (char)(year - year / 10 * 10 + 48);
				previousDateOnlyString2[4] = (char)((dateTime.Month >= 10) ? (dateTime.Month / 10 + 48) : 48);
				previousDateOnlyString2[5] = (char)((dateTime.Month < 10) ? (dateTime.Month + 48) : (dateTime.Month - 10 + 48));
				previousDateOnlyString2[6] = (char)((dateTime.Day >= 10) ? (dateTime.Day / 10 + 48) : 48);
				previousDateOnlyString2[7] = (char)((dateTime.Day < 10) ? (dateTime.Day + 48) : (dateTime.Day - dateTime.Day / 10 * 10 + 48));
				previousDateOnly = dateTime.Date;
			}
			int hour = dateTime.Hour;
			int minute = dateTime.Minute;
			int second = dateTime.Second;
			line.Append(previousDateOnlyString2);
			if (hour < 10)
			{
				line.Append('0').Append((char)(hour + 48));
			}
			else
			{
				line.Append((char)(hour / 10 + 48)).Append((char)(hour - hour / 10 * 10 + 48));
			}
			if (minute < 10)
			{
				line.Append('0').Append((char)(minute + 48));
			}
			else
			{
				line.Append((char)(minute / 10 + 48)).Append((char)(minute - minute / 10 * 10 + 48));
			}
			if (second < 10)
			{
				line.Append('0').Append((char)(second + 48));
			}
			else
			{
				line.Append((char)(second / 10 + 48)).Append((char)(second - second / 10 * 10 + 48));
			}
		}
		
		protected StreamWriter createFileWriter(ExportMutableMeasurement rel){
			StreamWriter sr = null;
			// _fileNumber advances even if opening this file fails.
			string filename = _fileNameGenerator.getPath(_exportDate, rel.getTime(), rel.getFileExportInfo().getSensorSn(), rel.getFileExportInfo().getSensorName(), null, _fileNumber++, null);
			for (; ; )
			{
				try
				{
					// An existing file with no overwrite is appended to, and its last stamp is
					// recorded for writeToFile. Otherwise the directory is created if needed and
					// the file is created or truncated.
					if (!getExtender().getOverwriteFiles() && File.Exists(filename))
					{
						_doNotWriteBefore = getFileLastWriteTime(filename);
						sr = new StreamWriter(filename, true);
					}
					else
					{
						_doNotWriteBefore = DateTime.MinValue;
						if (!Directory.Exists(Path.GetDirectoryName(filename)))
						{
							Directory.CreateDirectory(Path.GetDirectoryName(filename));
						}
						sr = new StreamWriter(filename);
					}
					_writenFilesNames.Add(filename);
				}
				catch (Exception ex)
				{
					// OnWriteError decides the outcome. With Retry, the loop tries its returned
					// name. Otherwise sr stays null, and the name is not recorded in
					// _writenFilesNames.
					var e = OnWriteError(filename, ex);
					if (e.Retry)
					{
						filename = e.FileName;
						continue;
					}
				}
				break;
			}
			return sr;
		}
		
		protected override void closeWriter(){
			// Errors from Close and Dispose are swallowed so _writer is always cleared, letting
			// the next writeToFile open a new file.
			while (_writer != null)
			{
				try
				{
					_writer.Close();
				}
				catch
				{
				}
				try
				{
					_writer.Dispose();
				}
				catch
				{
				}
				_writer = null;
				break;
			}
		}
		
		protected override string getString(string s){
			// "\r\n" is replaced before lone "\n" and "\r", so one CRLF becomes one substitution
			// rather than two.
			while (!string.IsNullOrEmpty(getExtender().getMultilineSubstitution()))
			{
				s = s.Replace("\r\n", getExtender().getMultilineSubstitution());
				s = s.Replace("\n", getExtender().getMultilineSubstitution());
				s = s.Replace("\r", getExtender().getMultilineSubstitution());
				break;
			}
			// Quoting doubles embedded quotes and returns early, which skips separator
			// substitution. For example, a"b becomes "a""b".
			while (getExtender().getQuoteString())
			{
				s = s.Replace("\"", "\"\"");
				s = "\"" + s + "\"";
				return s;
			}
			while (!string.IsNullOrEmpty(getExtender().getSeparatorSubstitution()))
			{
				s = s.Replace(getExtender().getSeparator(), getExtender().getSeparatorSubstitution());
				break;
			}
			return s;
		}
		
		protected override bool initExport(IExportDefinition exportDefinition){
			// If preInitExport fails, the method returns false without reading any settings.
			while (preInitExport(exportDefinition))
			{
				_exportDate = DateTime.Now;
				_fileNameGenerator = getExtender().getExportFileName().getComputedFileName(exportDefinition.getDirectory(), exportDefinition.getFileType(), getExportDate());
				_changeFileOnSensor = (_fileNameGenerator.isDeviceSnDependant() || _fileNameGenerator.isDeviceNameDependant());
				// Day, month or year dependence turns date checks on.
				_changeFileOnDate = (_fileNameGenerator.isMeasureYearDependant() || _fileNameGenerator.isMeasureMonthDependant() || _fileNameGenerator.isMeasureDayDependant());
				if (_changeFileOnSensor)
				{
					_separateSensors = true;
					if (_fileNameGenerator.isDeviceNameDependant())
					{
						_separateSensorsByName = true;
					}
					if (_fileNameGenerator.isDeviceSnDependant())
					{
						_separateSensorsById = true;
					}
				}
				_fileNumber = 1;
				_dateFormat = exportDefinition.getDateFormat();
				_separator = getExtender().getSeparator();
				_lineSeparator = getExtender().getLineSeparator();
				_useStandardDateFormat = false;
				_useStandardDateFormat2 = false;
				// Both spellings of the pattern select appendStandardTime. Every other pattern
				// goes through DateTime.ToString.
				while (_dateFormat == "YYYY-MM-DD HH:mm:ss")
				{
					_useStandardDateFormat = true;
					return postInitExport();
				}
				while (_dateFormat == "yyyy-MM-dd HH:mm:ss")
				{
					_useStandardDateFormat = true;
					return postInitExport();
				}
				return postInitExport();
			}
			return false;
		}
		
		public DateTime getFileLastWriteTime(string filename){
			// Takes the last line of at least 10 characters and keeps the text before the first
			// separator at an index above 0. It is parsed with the export's date format, giving
			// MinValue when nothing parses.
			string lastLine = ReadLastLine(filename, 10);
			while (!string.IsNullOrEmpty(lastLine))
			{
				while (lastLine.IndexOf(getExtender().getSeparator()) > 0)
				{
					lastLine = lastLine.Substring(0, lastLine.IndexOf(getExtender().getSeparator()));
					break;
				}
				lastLine.Trim();
				DateTime res;
				while (DateTime.TryParseExact(lastLine, getExportDefinition().getDateFormat(), null, DateTimeStyles.AllowWhiteSpaces, out res))
				{
					return res;
				}
				break;
			}
			return DateTime.MinValue;
		}
		
		public static string ReadLastLine(string fnm, int minsize){
			using (FileStream fs = new FileStream(fnm, FileMode.Open, FileAccess.Read))
			{
				long len = fs.Length;
				// Only the last 1000 bytes are read. For a 300-byte file, position starts at -700,
				// so bufferSize becomes 300 and position becomes 0.
				int bufferSize = 1000;
				long position = len - bufferSize;
				if (position < 0)
				{
					bufferSize = bufferSize + (int)position;
					position = 0L;
				}
				if (bufferSize == 0)
				{
					return string.Empty;
				}
				fs.Seek(position, SeekOrigin.Begin);
				byte[] buffer = new byte[bufferSize];
				fs.Read(buffer, 0, bufferSize);
				int last = bufferSize - 2;
				int start = bufferSize - 1;
				// Scanning backward, a line break that closes a piece shorter than minsize moves
				// the end before it, which skips trailing breaks and short lines. The first break
				// ending a longer piece stops the scan. With a trailing "\r\n", the break found
				// first gives length 1, so the end moves before it.
				while (last >= 0)
				{
					if (buffer[last] == 10 || buffer[last] == 13)
					{
						if (start - last < minsize)
						{
							start = last - 1;
							last--;
						}
						else
						{
							break;
						}
					}
					else
					{
						last--;
					}
				}
				// last points at the break or at -1, so stepping forward gives the first character
				// of the line.
				last++;
				return Encoding.Default.GetString(buffer, last, start - last + 1);
			}
		}
		
		protected override void OnExportEnd(){
			base.OnExportEnd();
		}
	}
}
