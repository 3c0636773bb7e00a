/*
 * Merges the time-ordered statements of several export elements into one stream of export rows,
 * one row per call to getNextReleve. Each entry of _records is a cursor into one element.
 * getNextRecordInfos picks the next statement across all cursors, and fillRecord copies every
 * value at that time into the shared _currentReleve and advances the cursors. getCreatedRecord
 * inserts extra rows at the dates that line-creating columns ask for, which getNextCreationDate
 * computes. When a state-change column changes value, getCreatedRecordWithPreviousValue returns a
 * row one second earlier holding the old value and keeps the real row in _realReleve for the next
 * call. The parent supplies totals, columns, duplicate checks and previous state values.
 */
using System;
using System.Collections.Generic;
using IExporter=com.zalrenex.binary.export.exporter.IExporter;

namespace com.zalrenex.binary.export
{

public class RecordsEnumeratorElement : IRecordsEnumerator
{
	
	/// <summary>
	/// Date of the next row the columns want created. DateTime.MinValue means no column creates
	/// lines, so no created rows are made; DateTime.MaxValue means none is pending.
	/// </summary>
	protected DateTime _nextCreationDate;
	
	/// <summary>
	/// Each entry holds an export element and the index of its next statement.
	/// int.MaxValue marks an element that has no more statements.
	/// </summary>
	protected List<Doublet<IExportElement, int>> _records;

	/// <summary>
	/// the columns to which state changes should be computed to generate new lines.
	/// </summary>
	protected IExportColumnDefinition[] _usedColumns;
	
	protected IExporter _exporter;

	protected ISensorExportInfos[] _files;
	
	/// <summary>
	/// Progress counters: the current count grows by one per real record consumed, and the total
	/// grows by one for each created row.
	/// </summary>
	private int _recordsCurrentNumber = 0;
	private int _recordsTotalNumber = 1;

	private RecordsEnumeratorMulti _parent;
	private int _uid;
	
	/// <summary>
	/// Row handed out by getNextReleve. Outside the state-change swap it is reused, and its values
	/// are cleared before each new record.
	/// </summary>
	protected ExportMutableMeasurement _currentReleve = new ExportMutableMeasurement(DateTime.MinValue, null, null);
	/// <summary>
	/// Real row held back while the state-change row before it is returned; the next call to
	/// getNextReleve returns it first.
	/// </summary>
	private ExportMutableMeasurement _realReleve = null;

	
	/// <summary>
	/// Sensor uids whose first real record has already been checked against the export's From date.
	/// Only the presence of a key is tested.
	/// </summary>
	private System.Collections.Generic.Dictionary<int, bool> _isBeforeRealRecords = new System.Collections.Generic.Dictionary<int, bool>();
	
	protected RecordsEnumeratorElement()
	{
	}
	
	public RecordsEnumeratorElement(IExporter exporter, ISensorExportInfos[] files, List<Doublet<IExportElement, int>> records, RecordsEnumeratorMulti parent, int uid)
	{
		this._exporter = exporter;
		this._files = files;
		this._records = records;
		this._parent = parent;
		this._uid = uid;
		initFromParent();
	}
	
	protected void initFromParent()
	{
		// The parent initializes the blank row, and later steps read the row's data types from it.
		_recordsTotalNumber = _parent.getRecordsTotalNumber(_uid);
		_currentReleve = new ExportMutableMeasurement(DateTime.MinValue, null, null);
		_parent.initReleve(_currentReleve);
		_usedColumns = _parent.getUsedColumns();
	}
    
    public List<IExportColumnDefinition> AddColumnsFromFiles() => null;

	public int getRecordsTotalNumber()
	{
		return _recordsTotalNumber;
	}
	
	public int getRecordsCurrentNumber()
	{
		return _recordsCurrentNumber;
	}
	
	public float getRecordsCurrentProgress()
	{
		// Capped at 100 once the count reaches the total; for example, 3 of 12 gives 25.
		if (_recordsCurrentNumber >= _recordsTotalNumber)
			return 100f;
		return (_recordsCurrentNumber * 100f) / _recordsTotalNumber;
	}

	public bool getRecordsHaveDataTypesAndProbes(IDataTypeProbe dtp)
	{
		return _parent.getRecordsHaveDataTypesAndProbes(dtp);
	}
	
	public ISensorExportInfos[] getSensorExportInfos()
	{
		return _files;
	}
	
	/// <summary>
	/// Resets the counters and creation state for a new pass; here the columns come from the
	/// exporter rather than the parent. Record cursors and the current count are not touched.
	/// </summary>
	public void  initEnumerator()
	{
		_recordsTotalNumber = 1;
		_isBeforeRealRecords.Clear();
		_nextCreationDate = DateTime.MaxValue;
		_usedColumns = _exporter.getUsedColumns();

		clearCurrentReleve();
	}

	public C5.HashSet<IDataTypeProbe> getAvailableDatatypesAndProbes() 
	{
		return _parent.getAvailableDatatypesAndProbes();
	}
	
	
	public ExportMutableMeasurement getNextReleve()
	{
		// A real row held back by the state-change step is returned before anything else is
		// searched.
		if (_realReleve != null)
		{
			_currentReleve = _realReleve;
			_realReleve = null;
			return _currentReleve;
		}
        DateTime currentDate = _currentReleve.getTime();
		// A time before 1970, other than the initial MinValue, ends the enumeration.
		if (currentDate.Year < 1970 && currentDate != DateTime.MinValue)
			return null;

        IExportElement nextFei = _currentReleve.getFileExportInfo();
		int nextSensorId = -1;
		if (_currentReleve.getFileExportInfo() != null)
		{
			nextSensorId = _currentReleve.getFileExportInfo().getSensorUid();
		}
		
		DateTime nextDate = DateTime.MaxValue;

	    Doublet<IExportElement, int> bestFileIndex = null;
		// The search repeats while periods are set and the parent's treatIsSyncRecord returns true
		// for the candidate.
		do 
		{
	        //finding the next record in all filess for the current record.
	        //sensors have preference order
	        bestFileIndex = getNextRecordInfos(nextSensorId, currentDate, true);
		}
		//do it again when next record doesn't have data that fit the sync rule
		while (bestFileIndex != null && _parent.getUsedPeriods() != null && _parent.treatIsSyncRecord(bestFileIndex));

		if (_exporter.getIsCanceled())
			return null;

		// Values are cleared but the time is kept, so any created row below carries no values, and
		// currentDate still refers to the previous row.
		clearCurrentReleve();
		
		if (bestFileIndex != null)
		{
			if (nextSensorId < 0)
				nextSensorId = bestFileIndex.Key.getSensorUid();

			// First record of this sensor: when a From date is set, rows that columns create
			// between the previous row and this first statement are returned before it.
			if (!_isBeforeRealRecords.ContainsKey(bestFileIndex.Key.getSensorUid()))
			{
				if (_exporter.getFrom().HasValue)
				{
					_nextCreationDate = getNextCreationDate(_exporter.getFrom().Value);
					if (_nextCreationDate < bestFileIndex.Key.getStatements()[bestFileIndex.Value].getTime() && _nextCreationDate > currentDate)
					{// recover the line that might occure because of state change before the next exourement.
						if (getCreatedRecord(bestFileIndex.Key, currentDate, nextDate, bestFileIndex.Key.getSensorUid(), false))
							return _currentReleve;
						
						if (getCreatedRecord(bestFileIndex.Key, currentDate, nextDate, bestFileIndex.Key.getSensorUid(), false))
							return _currentReleve;
						
						//next line -> should be rendundant
						_nextCreationDate = getNextCreationDate(_nextCreationDate.AddSeconds(1));
						
						if (bestFileIndex != null && (_nextCreationDate < bestFileIndex.Key.getStatements()[bestFileIndex.Value].getTime() && _nextCreationDate != DateTime.MinValue))
						{
							if (getCreatedRecord(nextFei, currentDate, nextDate, bestFileIndex.Key.getSensorUid(), false))
								return _currentReleve;
						}
					}
					// The key is the uid tested above, even when the previous record came from
					// another sensor.
					_isBeforeRealRecords[bestFileIndex.Key.getSensorUid()] = false;
				}
			}

			bool oneMoreData = false;
			nextDate = bestFileIndex.Key.getStatements()[bestFileIndex.Value].getTime();
			int nextSensorTemp = bestFileIndex.Key.getSensorUid();

            
			// A created date strictly between the previous row and this statement is returned
			// first. The statement is not consumed, so it is found again on the next call.
			if (getCreatedRecord(nextFei, currentDate, nextDate, nextSensorId, false))
				return _currentReleve;
			
			// When the pending creation date has already passed, the following one is tried, so a
			// second created date in the same gap is also returned.
			if (nextDate > _nextCreationDate && _nextCreationDate != DateTime.MinValue)
			{
				DateTime nextCreationDate = getNextCreationDate(_nextCreationDate.AddSeconds(1));
				if (nextCreationDate < nextDate && nextCreationDate != DateTime.MinValue)
				{
					_nextCreationDate = nextCreationDate;
					if (getCreatedRecord(nextFei, currentDate, nextDate, nextSensorId, false))
						return _currentReleve;
				}
			}

			// Only now is the statement consumed and its cursor advanced.
			oneMoreData = fillRecord(bestFileIndex.Key, nextDate, nextSensorTemp);

			//getCreatedRecordWithPreviousValue
			if (oneMoreData && getCreatedRecordWithPreviousValue())
				return _currentReleve;

			_recordsCurrentNumber++;
		
			updateNextCreationDate(nextDate);
            
			// If fillRecord set no value, the row is not returned as a real record.
			if (oneMoreData)
				return _currentReleve;
			
			//final part if the to limit of the export uses current data.
			if (_exporter.getTo().HasValue && getCreatedRecord(nextFei, currentDate, _exporter.getTo().Value, nextSensorId, true))
				return _currentReleve;
		}
		//no more data, closing...
		else
		{
			// With no sensor known, sensor 1 is used for the closing rows.
			if (nextSensorId < 0)
				nextSensorId = 1;
			
			if (_exporter.getTo().HasValue)
			{
				nextDate = _exporter.getTo().Value;

				// The creation date is recomputed only when it is used up or unset, and only if
				// data for some column still exists after currentDate on the closing sensor's
				// element.
				if (currentDate == _nextCreationDate || _nextCreationDate == DateTime.MaxValue)
				{
					if (nextFei == null)
					{
						//get a specific sensor...
						foreach (ISensorExportInfos si in _files)
						{
							if (si.getUniqueId() == nextSensorId && si.getElements().Count > 0)
							{
								nextFei = si.getElements()[0];
								break;
							}
						}
					}
					
					if (nextFei != null)
					{
						//is there data after the current date ?
						DateTime datasAfterCurrentDate = DateTime.MaxValue;
						for (int i = 0; i < _currentReleve.getDataTypes().Length; i++)
						{
							IMeasurement temp = nextFei.getSensorExportInfos().findNextData(currentDate, _currentReleve.getDataTypes()[i], null);
							if (temp != null && temp.getTime() < datasAfterCurrentDate)
								datasAfterCurrentDate = temp.getTime();
						}

						//compute new createion date
						if (datasAfterCurrentDate != DateTime.MaxValue)
                            _nextCreationDate = getNextCreationDate(currentDate.AddSeconds(1));
					}
				}
			}

			// A last created row is tried up to the To date. If none is made, progress is forced
			// to 100%.
			if (getCreatedRecord(nextFei, currentDate, nextDate, nextSensorId, true))
				return _currentReleve;
			else
				System.Console.Out.WriteLine(h.ap(20941));
			_recordsCurrentNumber = _recordsTotalNumber;
		}
		
		return null;
	}
	
	
	/// <summary>
	/// Returns the cursor whose next statement comes soonest after currentDate and shares at least
	/// one data type with the row. Example: currentDate is 10:00 with sensor 2, A (uid 1) is next
	/// at 10:05 and B (uid 3) at 10:00. B wins in either list order, because a statement at
	/// currentDate from a higher uid is still pending.
	/// </summary>
	protected Doublet<IExportElement, int> getNextRecordInfos(int currentSensorId, DateTime currentDate, bool testFuture)
	{
        Doublet<IExportElement, int> bestFileIndex = null;
        DateTime tempNextDate = DateTime.MaxValue;
        DateTime nextDate = _exporter.getTo() != null ? _exporter.getTo().Value : tempNextDate;

        int nextSensorId = currentSensorId;
		foreach (Doublet<IExportElement, int> eip in _records)
		{
			if (eip.Value == int.MaxValue)
				continue;
			// A cursor past its last statement is marked exhausted, so later passes and fillRecord
			// skip it.
			if (eip.Key.getStatements().Length <= eip.Value)
			{
				eip.Value = int.MaxValue;
				continue;
			}
			DateTime temp = eip.Key.getStatements()[eip.Value].getTime();
			
			// Skips statements at or before currentDate, or at or after the best found so far.
			// Ties at the best date go to the lower uid, and statements exactly at currentDate are
			// kept for uids above the current sensor.
			if ((temp <= currentDate || (testFuture && temp >= nextDate)) && !(temp == nextDate && eip.Key.getSensorUid() < nextSensorId) && !(temp == currentDate && eip.Key.getSensorUid() > currentSensorId && currentDate != nextDate))
				continue;
			
			//if bestfile doesn't accept the released data types, continue to find the next one !
			if (!DataTypeProbe.ContainsOne(_currentReleve.getDataTypes(), eip.Key.getDataTypes()))
				continue;
			
			if (nextSensorId != eip.Key.getSensorUid())
			{
				nextSensorId = eip.Key.getSensorUid();
			}
			
			nextDate = temp;
			bestFileIndex = eip;
			
			if (currentSensorId < 0)
				currentSensorId = nextSensorId;
		}
		return bestFileIndex;
	}
	
	
	/// <summary>
	/// recomputes _nextCreationDate from the current record when it is not after the given date or not set.
	/// </summary>
	/// <param name="nextDate">date of the next real record.</param>
	protected void updateNextCreationDate(DateTime nextDate)
	{
		// MinValue stays fixed, because no column creates lines. A date that has been reached, or
		// MaxValue, is recomputed from the row's own time.
		if (_nextCreationDate != DateTime.MinValue)
		{
			if (_nextCreationDate <= nextDate || _nextCreationDate == DateTime.MaxValue)
				_nextCreationDate = getNextCreationDate();
		}
	}
	
	/// <summary>
	/// Copies all statements at nextDate from cursors of the given sensor into the row, then
	/// advances those cursors. Returns whether any value was set.
	/// </summary>
	protected bool fillRecord(IExportElement nextFei, DateTime nextDate, int nextSensorId)
	{
		bool dataFound = false;

		_currentReleve.setTime(nextDate);
		_currentReleve.setFilesExportInfos(nextFei);

		foreach (Doublet<IExportElement, int> eip in _records)
		{
			if (eip.Value == int.MaxValue)
				continue;

			IMeasurement m = eip.Key.getStatements()[eip.Value];

			DateTime recordEipTime = m.getTime();
			if (recordEipTime != nextDate || nextSensorId != eip.Key.getSensorUid())
				continue;

			//aggregate all next records at this time:
			int next = eip.Value;
			// Skips every statement sharing this time; for times [t, t, t+1] at index 0, next
			// becomes 2 and the value is taken from index 1.
			for (; next < eip.Key.getStatements().Length && eip.Key.getStatements()[next].getTime() == recordEipTime; next++)
			{}
			
			if (next > eip.Value + 1)
			{
				m = eip.Key.getStatements()[next - 1];
			}
			

			//dataTypes are overridden when multi selection is not checked
			for (int i = 0; i < m.getDataTypes().Length; i++)
			{
				int ind = _currentReleve.getIndice(m.getDataTypes()[i]);

				if (ind >= 0 && !_parent.isDuplicateValue(nextSensorId, ind, m.getValueAsObject(i), true))
				{
					_currentReleve.setValue(m.getValueAsObject(i), ind);
					dataFound = true;
				}

				//search for datatypes without probe to set values (only when not set by probed values).
				ind = -1;
				for (int j = 0; j < _currentReleve.getDataTypes().Length && ind < 0; j++)
				{
					if (_currentReleve.getDataTypes()[j].isSameDataType(m.getDataTypes()[i].getDataType()) && _currentReleve.getDataTypes()[j].getProbe() == 255)
						ind = j;
				}
				
				if (ind >= 0 && !_parent.isDuplicateValue(nextSensorId, ind, m.getValueAsObject(i), true) && _currentReleve.getValueAsObject(ind) == null)
				{
					_currentReleve.setValue(m.getValueAsObject(i), ind);
					dataFound = true;
				}
			}

			// The cursor moves past all consumed statements. Other cursors at the same time and
			// sensor are handled too.
			eip.Value = next;
			if (eip.Value >= eip.Key.getStatements().Length)
				eip.Value = int.MaxValue;
			//do not break, there might be other sensors running on this dates
		}
		return dataFound;
	}	
	
	

	/// <summary>
	/// Turns the row into a created row at _nextCreationDate. It is made when that date lies
	/// strictly inside the gap, or equals currentDate. The element comes from
	/// getNextFileExportInfos.
	/// </summary>
	protected bool getCreatedRecord(IExportElement previousFei, DateTime currentDate, DateTime nextDate, int currentSensorId, bool onNoMoreData)
	{
		if (_nextCreationDate == DateTime.MinValue)
			return false;

		IExportElement fei = null;
		if (_nextCreationDate < nextDate && _nextCreationDate != currentDate)
		{
			fei = getNextFileExportInfos(0);
		}
		else if (_nextCreationDate == currentDate)
		{//state change found already, get value taken before current date!
			// At the end of the data with sensor 0, no row is created at currentDate.
			if (!onNoMoreData || currentSensorId != 0)
				fei = getNextFileExportInfos(currentSensorId);
		}
		
		if (fei == null)
			return false;

		_currentReleve.setTime(_nextCreationDate);
		_currentReleve.setFilesExportInfos(fei);
		_recordsTotalNumber++;
		return true;
	}
	
	/// <summary>
	/// For each state-change column whose non-null value differs from the sensor's previous value,
	/// builds a row one second earlier with the previous value and records the new one as previous.
	/// The dictionary must hold the sensor uid, or the indexer throws.
	/// </summary>
	protected bool getCreatedRecordWithPreviousValue()
	{
		_realReleve = null;
		//search for state changes;
		System.Collections.Generic.Dictionary<int, ExportMutableMeasurement> prevSc = _parent.getPreviousValuesForStateChanges();
		if (prevSc != null)
		{
			System.Collections.Generic.Dictionary<int, ExportMutableMeasurement> prev = prevSc;
			ExportMutableMeasurement prevReleve = prev[_currentReleve.getFileExportInfo().getSensorUid()];
			for (int i = 0; i < _currentReleve.getDataTypes().Length; i++)
			{
				if (_parent.getStateChangeIndices().Contains(i))
				{
					object val = _currentReleve.getValueAsObject(i);
					if (val != null && !val.Equals(prevReleve.getValueAsObject(i)))
					{
						if (_realReleve == null)
						{
							// Example: a change at 12:00:00 yields an extra row at 11:59:59
							// holding the old value, with the other columns empty.
							_realReleve = new ExportMutableMeasurement(_currentReleve.getTime().AddSeconds(-1), _currentReleve.getDataTypes(), new object[_currentReleve.getDataTypes().Length]);
							_realReleve.setFilesExportInfos(_currentReleve.getFileExportInfo());
						}
						_realReleve.setValue(prevReleve.getValueAsObject(i), i);
						prevReleve.setValue(val, i);
					}
				}
			}
            // The earlier row is returned now and the real row is kept in _realReleve for the next
            // call.
            if (_realReleve != null)
            {
                prevReleve = _currentReleve;
                _currentReleve = _realReleve;
                _realReleve = prevReleve;
                return true;
            }
		}
		return false;
	}
	
	/// <summary>
	/// Returns the element with the smallest sensor uid strictly above id, exhausted cursors
	/// included. For uids 1, 3 and 5 with id 1, the element of uid 3 is returned; with id 5 the
	/// result is null.
	/// </summary>
	public IExportElement getNextFileExportInfos(int id)
	{
		int ind = System.Int32.MaxValue;
        IExportElement fei = null;
        foreach(Doublet<IExportElement, int> rec in _records)
        {
            int lid = rec.Key.getSensorUid();
			if (lid > id && lid < ind)
			{
				ind = lid;
                fei = rec.Key;
            }
        }
		
        return fei;
	}
    protected void clearCurrentReleve()
    {
        for (int i = 0; i < _currentReleve.getDataTypes().Length; i++)
        {
            _currentReleve.setValue(null, i);
        }
    }



    public DateTime getNextCreationDate()
	{
		return getNextCreationDate(_currentReleve.getTime());
	}
	
	
	/// <summary>
	/// Returns the earliest next created-line date among the line-creating columns. If no column
	/// gives a date, the result is MinValue. A column result of MinValue, or a date before
	/// currentTime, becomes MaxValue.
	/// </summary>
	public DateTime getNextCreationDate(DateTime currentTime)
	{
		DateTime nextCreationDate = DateTime.MaxValue;
		for (int i = 0; i < _usedColumns.Length; i++)
		{
			//some columns have no creation line. the lines in following file can introduce state changes to compensate.
			if (!_usedColumns[i].createLines())
				continue;

			DateTime temp = _usedColumns[i].getNextCreatedLineDate(currentTime);

			if (temp < nextCreationDate)
				nextCreationDate = temp;
		}
		
		if (nextCreationDate == DateTime.MaxValue)
			return DateTime.MinValue;

		if (nextCreationDate == DateTime.MinValue)
			return DateTime.MaxValue;

        if (nextCreationDate < currentTime)
            return DateTime.MaxValue;

		return nextCreationDate; 
	}


}
}
