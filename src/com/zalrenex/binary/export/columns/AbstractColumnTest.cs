/*
 * Base for export columns bound to one data type and probe. The constructor resolves the value's
 * CLR type, getValue scans a measurement's slots and passes the index of the first match to the
 * subclass's indexed getValue, and getStringValue formats that result. The probe descriptor is
 * built lazily and then kept for reuse.
 */
using System;
using com.zalrenex.binary.datafile;
using System.Globalization;
using com.zalrenex.units;

namespace com.zalrenex.binary.export.columns{
	/// <summary>
	/// Base for computed columns. It finds the measurement slot matching the data type and probe,
	/// and formats values in invariant culture.
	/// </summary>
	public abstract class AbstractColumnTest : IExportColumnDefinition{
		
		protected IFormatProvider _dataFormatProvider = CultureInfo.InvariantCulture.NumberFormat;
		protected int _dataType;
		protected byte _probe;
		protected System.Type _innerType;
		protected Test _test;
		protected string _name;
		protected IDataTypeProbe _dtp;
		
		protected AbstractColumnTest(){
		}
		
		public AbstractColumnTest(int dataType, byte probe, Test test){
			_dataType = dataType;
			_probe = probe;
			_test = test;
			// With an unknown data type _innerType stays null, and getValueType returns null.
			DataTypeInfo dataTypeInfo = DataTypeManager.getDT(_dataType);
			if (dataTypeInfo != null)
			{
				_innerType = dataTypeInfo.getCSharpType();
			}
		}
		
		public abstract bool createLines();
		
		public abstract DateTime getNextCreatedLineDate(DateTime date);

		public IDataTypeProbe getDataTypeProbe(){
			// Built on the first call only, so later changes to _dataType or _probe do not refresh
			// it.
			if (_dtp == null)
				_dtp = DataTypeProbe.get(_dataType, _probe);
			return _dtp;
		}
		
		public bool isStatic(){
			// Non-static columns are counted by the CSV writer as producing values whenever their
			// string is not null.
			return false;
		}
		
		public object getValue(IExportElement file, IMeasurement rel){
			for(IDataTypeProbe[] dtps = rel.getDataTypes(); dtps != null;){
				for(int i = 0; i < dtps.Length; i ++){
					// This loop body runs at most once and returns, so it acts as an if. For
					// example, with _probe 255 and slots [other type, match on probe 2], it
					// returns getValue(file, rel, 1).
					for(bool isSameDataType = false; (isSameDataType = dtps[i].isSameDataType(_dataType)) && ((dtps[i].getProbe() == _probe) || (_probe == 255));){
						return getValue(file, rel, i);
					}
				}
				return null;
			}
			return null;
		}
		
		public virtual string getStringValue(IExportElement file, IMeasurement rel){
			object value = getValue(file, rel);
			return BinaryFiles.getStringValue(value, _innerType, _dataFormatProvider, null);
		}
		
		public virtual Type getValueType(){
			return _innerType;
		}
		
		public int getDataType(){
			return _dataType;
		}
		
		public byte getProbe(){
			return _probe;
		}

		public abstract object getValue(IExportElement file, IMeasurement rel, int i);
		
		public string getName(){
			return _name;
		}
		
		public void setName(string name){
			_name = name;
		}
		
		public override string ToString(){
			return _name;
		}
		
		public abstract bool needPreviousData();
		
		public abstract bool needNextData();
		
		public abstract void init();
		
		public abstract bool isFakeValue(object o);
	}
}
