/*
 * This column emits lines at periodic dates. getNextCreatedLineDate computes and caches the next
 * boundary from _period, _timePeriodCount and _atTime. getPreviousCreatedLineDate steps one period
 * back from that boundary. Reading a value only records the measurement time in _currentTime and
 * gives null. init clears both cached times before a new pass.
 */
using System;

namespace com.zalrenex.binary.export.columns{
	public abstract class AbstractTimePeriodColumn : AbstractColumnTest{
		
		protected AbstractTimePeriodColumn(){
		}
		
		public AbstractTimePeriodColumn(int dataType, byte probe, Test test) : base(dataType, probe, test){
			// This calls getTimePeriod before the field initialiser matters? No: field
			// initialisers run before the base constructor, so _period is already Hour
			// here, and the name uses the hour period even if setTimePeriod is called later.
			_name = getTimePeriod().ToString() + " " + DataColumn.getDefaultDataColumnName(dataType, probe) + "/" + _test + "";
		}
		
		public TimePeriod getTimePeriod(){
			return _period;
		}
		
		public AbstractTimePeriodColumn setTimePeriod(TimePeriod period){
			_period = period;
			return this;
		}
		
		protected TimePeriod _period = TimePeriod.Hour;
		
		public DateTime getTimeToWrite(){
			return _atTime;
		}
		
		public AbstractTimePeriodColumn setTimeToWrite(DateTime value){
			_atTime = value;
			return this;
		}
		
		/// <summary>
		/// Default write time is 23:59:59. It is handed to TimePeriodUtilities.getNextDate together
		/// with the period and count.
		/// </summary>
		protected DateTime _atTime = new DateTime(1, 1, 1, 23, 59, 59);
		protected int _timePeriodCount = 1;
		
		public int getTimePeriodCount(){
			return _timePeriodCount;
		}
		
		public AbstractTimePeriodColumn setTimePeriodCount(int value){
			_timePeriodCount = value;
			return this;
		}
		
		protected DateTime _currentTime = DateTime.MinValue;
		
		public override bool createLines(){
			return true;
		}
		
		/// <summary>
		/// This goes through getNextCreatedLineDate, so calling it can also advance the cached
		/// _nextTime.
		/// </summary>
		public virtual DateTime getPreviousCreatedLineDate(DateTime date){
			return TimePeriodUtilities.getPreviousDate(getNextCreatedLineDate(date), _period, _timePeriodCount);
		}
		
		protected DateTime _nextTime = DateTime.MinValue;
		
		/// <summary>
		/// The next date is recomputed only once the cached boundary is at or before date, so dates
		/// inside one period reuse _nextTime. Starting from MinValue, the first call always
		/// computes. For example, with a cached boundary of 23:59:59 and a date of 10:00 the same
		/// day, the cache is returned.
		/// </summary>
		public override DateTime getNextCreatedLineDate(DateTime date){
			if (_nextTime <= date)
			{
				_nextTime = TimePeriodUtilities.getNextDate(date, _period, _atTime, _timePeriodCount);
			}
			return _nextTime;
		}
		
		public override object getValue(IExportElement file, IMeasurement rel, int i){
			_currentTime = rel.getTime();
			return null;
		}
		
		/// <summary>
		/// The time is recorded through getValue, but the text value is always null.
		/// </summary>
		public override string getStringValue(IExportElement file, IMeasurement rel){
			getValue(file, rel, 0);
			return null;
		}
		
		public override bool needPreviousData(){
			return true;
		}
		
		public override bool needNextData(){
			return true;
		}
		
		public override void init(){
			_currentTime = DateTime.MinValue;
			_nextTime = DateTime.MinValue;
		}
		
		public override bool isFakeValue(object o){
			return false;
		}
	}
}
