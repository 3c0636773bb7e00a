/*
 * Base for time columns. It looks up a descriptor for its data-type and probe pair and caches it.
 * For each measurement it finds a matching channel and passes that channel's value and timestamp
 * to an overridable getValue. Columns of this type are never static, and they always ask for lines
 * to be created and for previous and next data.
 */
using System;
using com.zalrenex.units;

namespace com.zalrenex.binary.export.columns{
	public abstract class AbstractTimeColumn : IExportColumnDefinition{
		
		protected int _timePeriodIndice = 1;
		protected int _timePeriodCount = 1;
		protected DateTime _currentTime = DateTime.MinValue;
		protected int _dataType;
		protected byte _probe;
		protected TimePeriod _period;
		protected DateTime _atTime;
		protected string _name;
		protected IDataTypeProbe _dtp;

		/// <summary>
		/// The descriptor is looked up once and cached in _dtp, so later changes to _dataType or
		/// _probe do not refresh it.
		/// </summary>
		public IDataTypeProbe getDataTypeProbe(){
			if (_dtp == null)
				_dtp = DataTypeProbe.get(_dataType, _probe);
			return _dtp;
		}
		
		public void init(){
			_currentTime = DateTime.MinValue;
		}
		
		public bool isStatic(){
			return false;
		}
		
		public bool createLines(){
			return true;
		}
		
		/// <summary>
		/// Ignores date and returns _currentTime, which init resets to DateTime.MinValue.
		/// </summary>
		public DateTime getNextCreatedLineDate(DateTime date){
			return _currentTime;
		}
		
		public int getDataType(){
			return _dataType;
		}
		
		public byte getProbe(){
			return _probe;
		}
		
		public bool needPreviousData(){
			return true;
		}
		
		public bool needNextData(){
			return true;
		}
		
		public string getStringValue(IExportElement file, IMeasurement rel){
			for(IDataTypeProbe[] dtps = rel.getDataTypes(); dtps != null; ){
				for(int i = 0; i < dtps.Length; i++){
					bool isSameDataType;
					// The body runs at most once. It returns on the first channel whose data type
					// matches and whose probe equals _probe, where a _probe of 255 accepts any
					// probe. For example, with _probe 3, a channel of the right type with probe 4
					// is skipped.
					for(; (isSameDataType = dtps[i].isSameDataType(_dataType)) && ((dtps[i].getProbe() == _probe) || (_probe == 255));){
						return getValue(rel.getDataAsDouble(i), rel.getTime());
					}
				}
				// Null comes back when channels exist but none match, and also when getDataTypes
				// returns null.
				return null;
			}
			return null;
		}
		
		public virtual string getValue(double value, DateTime dt){
			return null;
		}
		
		public string getName(){
			return _name;
		}
		
		public void setName(string name){
			_name = name;
		}
		
		public override string ToString(){
			return _name;
		}
		
		public object getValue(IExportElement file, IMeasurement rel){
			return null;
		}
		
		public Type getValueType(){
			return typeof(DateTime);
		}
		
		public bool isFakeValue(object o){
			return string.Empty.Equals(o);
		}
	}
}
