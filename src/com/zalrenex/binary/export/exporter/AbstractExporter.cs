using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.units;
using C5;
using com.zalrenex.binary.export.columns;

namespace com.zalrenex.binary.export.exporter
{
	/// <summary>
	/// Base class to export data.
	/// </summary>
	public abstract class AbstractExporter : IExporter
	{
		/// <summary>
		/// Date used in the hidden fields only.
		/// </summary>
		protected DateTime _exportDate = System.DateTime.MinValue;
		protected ExportMutableMeasurement _currentReleve = new ExportMutableMeasurement(DateTime.MinValue, null, null);

		protected bool _cancel = false;
		protected bool _ended = false;
		private IExportDefinition _exportDefinition;
		protected IRecordsEnumerator _recordsEnumerator = null;

		private DateTime? _from = null;
		private DateTime? _to = null;
		private IExportColumnDefinition[] _usedColumns = null;
		protected DateTime _nextCreationDate = DateTime.MaxValue;
		protected int _columnsNumber;
		protected List<string> _writenFilesNames = new List<string>();

		protected Dictionary<IExportColumnDefinition, Dictionary<IExportElement, String>> staticValues = new Dictionary<IExportColumnDefinition, Dictionary<IExportElement, string>>();
		protected bool _separateSensors;
		protected bool _separateSensorsByName;
		protected bool _separateSensorsById;
		protected List<Doublet<IExportElement, int>> _records;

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
		public abstract bool export(IExportDefinition exportDefinition, IRecordsEnumerator enumerator);
		public abstract float getExportProgression();

		public string[] getWritenFilesNames()
		{
			return _writenFilesNames.ToArray();
		}

		public IExportDefinition getExportDefinition()
		{
			return _exportDefinition;
		}

		public IRecordsEnumerator getEnumerator()
		{
			return _recordsEnumerator;
		}

		public IExportColumnDefinition[] getUsedColumns()
		{
			return _usedColumns;
		}

		protected void initUsedColumns()
		{
			var usedColumns = new List<IExportColumnDefinition>();
			// The columns are iterated over a copy, so the definition's own list is not touched
			// while the used set is built.
			foreach(IExportColumnDefinition c in _exportDefinition.getColumns().ToArray())
			{
				if(c.isStatic())
				{
					usedColumns.Add(c);
					c.init();
				}
				else
				{
					// A negative import number keeps the column even when no record carries its
					// data type and probe.
					if(c.getDataTypeProbe().getImportNum() < 0
						|| _recordsEnumerator.getRecordsHaveDataTypesAndProbes(c.getDataTypeProbe()))
					{
						usedColumns.Add(c);
					}
					// Every non-static column is initialised, including the ones left out of the
					// used set.
					c.init();
				}
			}

			_usedColumns = usedColumns.ToArray();
		}

		protected void initStaticValues()
		{
			// The column count is taken after file columns were added, so it covers every column
			// that gets written.
			_columnsNumber = getUsedColumns().Length;
			staticValues.Clear();
			for(int i = 0; i < _columnsNumber; i++)
			{
				IExportColumnDefinition c = getUsedColumns()[i];
				if(c.isStatic())
				{
					staticValues[c] = new Dictionary<IExportElement, string>();
				}
			}
		}

		/// <summary>
		/// Get and store the value of a column for a specific element.</summary>
		/// <param name="col">
		///   the column for which to get the the value </param>
		/// <param name="fei">
		///   The FileExportInfo element for which to get the value
		/// </param>
		/// <returns> A string corresponding to the value of the provided column and element.
		/// </returns>
		public string getStaticValues(IExportColumnDefinition col, IExportElement fei)
		{
			string s;
			// A static value is computed once for each column and element and then reused, so
			// getString runs at most once per pair. Only static columns have a cache entry, so
			// calling this for a non-static column throws.
			if (staticValues[col].TryGetValue(fei, out s))
			{
				return s;
			}
			return staticValues[col][fei] = getString(col.getStringValue(fei, null));
		}

		protected virtual string getString(string s)
		{
			return s;
		}

		protected void initColumns()
		{
			for(int i = 0; i < _usedColumns.Length; i++)
			{
				IExportColumnDefinition c = _usedColumns[i];
				c.init();
			}
		}

		/// <returns> A date corresponding to the start of observations included in the export or null if no start date has been defined for this exporter.
		/// </returns>
		public DateTime? getFrom()
		{
			return _from;
		}

		/// <param name="from"> The date from which to filter out observations. </param>
		public void setFrom(DateTime? from)
		{
			this._from = from;
		}

		/// <returns> A date corresponding to the end of observations included in the export or null if no end date has been defined for this exporter.
		/// </returns>
		public DateTime? getTo()
		{
			return _to;
		}

		/// <param name="to"> The date until which to filter out observations. </param>
		public void setTo(DateTime? to)
		{
			this._to = to;
		}

		public bool getSeparateSensors()
		{
			return _separateSensors;
		}

		public bool getSeparateSensorsByName()
		{
			return _separateSensorsByName;
		}

		public bool getSeparateSensorsById()
		{
			return _separateSensorsById;
		}

		/// <summary>
		/// Cancels this exporter.
		/// </summary>
		public void cancel()
		{
			_cancel = true;
		}

		/// <returns> A boolean true if this exporter has been canceled.
		/// </returns>
		public bool getIsCanceled()
		{
			return _cancel;
		}

		/// <returns> A boolean true if this exporter has been ended.
		/// </returns>
		public bool getIsEnded()
		{
			return _ended;
		}

		protected virtual bool preInitExport(IExportDefinition exportDefinition)
		{
			_cancel = false;
			_ended = false;
			_exportDefinition = exportDefinition;
			// All defined columns are taken first, so with empty columns exported every column
			// stays in use; otherwise initUsedColumns narrows the set.
			this._usedColumns = exportDefinition.getColumns().ToArray();
			_nextCreationDate = DateTime.MaxValue;
			// The null check comes after getColumns has already been called on the definition, so
			// a null definition fails there before returning false.
			if(_exportDefinition == null)
			{
				return false;
			}
			if(!_exportDefinition.getExportEmptyColumns())
			{
				initUsedColumns();
			}
			else
			{
				initColumns();
			}

			// File columns are appended after the filtering, so they are never dropped as empty
			// columns.
			AddColumnsFromFiles();
			return true;
		}

		protected void AddColumnsFromFiles()
		{
			CreateColumns createColumns = getExportDefinition().getCreateInexistingColumns();
			if(createColumns != CreateColumns.none)
			{
				List<IExportColumnDefinition> columnsFromFiles = getEnumerator().AddColumnsFromFiles();
				if(columnsFromFiles != null)
				{
					if(createColumns != CreateColumns.all)
					{
						for(int i = 0; i < columnsFromFiles.Count; i++)
						{
							// When a file column is removed, the index is stepped back so the next
							// column, which has shifted into this slot, is still checked.
							if(((createColumns & CreateColumns.UnknowDatatype) > 0 && columnsFromFiles[i].getDataTypeProbe() == DataTypeManager.getDT(DataTypes.DT_UNDEFINED))
							   || ((createColumns & CreateColumns.UnknowProbe) > 0 && columnsFromFiles[i].getDataTypeProbe().getProbe() == -1))
							{
								columnsFromFiles.RemoveAt(i);
								i--;
								continue;
							}

							foreach(IExportColumnDefinition usedColumn in _usedColumns)
							{
								if(usedColumn.getDataTypeProbe() == columnsFromFiles[i].getDataTypeProbe())
								{
									// A file column that repeats the data type and probe of a used
									// column is dropped, either for any column or only for a
									// matching data column, as the flags select.
									if(((createColumns & CreateColumns.duplicateDatatypeForDataColumn) > 0 && usedColumn is DataColumn) 
									|| ((createColumns & CreateColumns.duplicateDatatype) > 0))
									{
										columnsFromFiles.RemoveAt(i);
										i--;
										break;
									}
								}
							}
						}
					}

					// File columns go after the defined ones, so the defined column order is kept.
					// For example, 3 used and 2 kept file columns give 5 columns, with the file
					// columns at indexes 3 and 4.
					int count = _usedColumns.Length;

					IExportColumnDefinition[] temp = new IExportColumnDefinition[_usedColumns.Length + columnsFromFiles.Count];

					Array.Copy(_usedColumns, temp, _usedColumns.Length);
					for(int i = 0; i < columnsFromFiles.Count; i++)
					{
						temp[count + i] = columnsFromFiles[i];
					}

					_usedColumns = temp;
				}
			}
		}


		protected virtual bool postInitExport()
		{
			// The enumerator is initialised only after the columns are settled, and both steps run
			// only when preInitExport succeeds.
			_recordsEnumerator.initEnumerator();
			initStaticValues();
			return true;
		}

		protected virtual bool initExport(IExportDefinition exportDefinition)
		{
			return preInitExport(exportDefinition) && postInitExport();
		}

		protected List<IExportColumnDefinition> getColumnsForCreation()
		{
			List<IExportColumnDefinition> colsToCreate = new List<IExportColumnDefinition>();
			for(int i = 0; i < _usedColumns.Length; i++)
			{
				if(_usedColumns[i].createLines())
				{
					// A column is picked only when its next created-line date after the current
					// measurement equals the shared next creation date.
					if(_nextCreationDate == _usedColumns[i].getNextCreatedLineDate(_currentReleve.getTime()))
					{
						colsToCreate.Add(_usedColumns[i]);
					}
				}
			}
			return colsToCreate;
		}

		public DateTime getExportDate()
		{
			// The export date is fixed on first read, so every later hidden field in the same
			// export gets the same time.
			if(_exportDate == DateTime.MinValue)
			{
				_exportDate = System.DateTime.Now;
			}
			return _exportDate;
		}

		public void setExportDate(DateTime value)
		{
			_exportDate = value;
		}

		protected ExportMutableMeasurement getNextReleve()
		{
			return _recordsEnumerator.getNextReleve();
		}

		protected C5.HashSet<IDataTypeProbe> getAvailableDatatypesAndProbes()
		{
			C5.HashSet<IDataTypeProbe> toret = new C5.HashSet<IDataTypeProbe>();
			foreach(IExportColumnDefinition c in getUsedColumns())
			{
				if(!c.isStatic())
				{
					toret.Add(c.getDataTypeProbe());
				}
			}
			return toret;
		}

		public ISensorExportInfos[] getSensorExportInfos()
		{
			// Before any export has set an enumerator there are no sensor infos, so this returns
			// null.
			if(_recordsEnumerator == null)
			{
				return null;
			}
			return _recordsEnumerator.getSensorExportInfos();
		}

		public event EventHandler<WriteErrorEventArgs> WriteError;
		protected WriteErrorEventArgs OnWriteError(string filename, Exception error) {
			WriteErrorEventArgs e = new WriteErrorEventArgs(filename, error);
			if (WriteError != null)
				WriteError(this, e);
			// The event args are returned even when no handler is attached, so the caller can read
			// them afterwards.
			return e;
		}
	}

}
