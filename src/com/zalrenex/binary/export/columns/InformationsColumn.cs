using System;
using System.Collections.Generic;


namespace com.zalrenex.binary.export.columns
{
    /// <summary>
    /// Column showing a named information value for each export element, taken first from the
    /// element and otherwise from its sensor.
    /// </summary>
    public class InformationsColumn : IExportColumnDefinition
    {
        protected bool _createLines;
        public bool isStatic() { return false; }
        public bool createLines()
        {
            return _createLines;
        }

        public void setCreateLines(bool value)
        {
            _createLines = value;
        }

        //data type & probe of column
        protected IDataTypeProbe _dtp = null;
        //data type & probe of column
        public IDataTypeProbe getDataTypeProbe()
        {
            // Built on first use with data type -1, the same value getDataType returns.
            return _dtp ?? (_dtp = DataTypeProbe.get(-1, 0));
        }

        protected string _name = h.ap(20734);
        protected string _infoName = string.Empty;
        protected Dictionary<int, KeyValuePair<IExportElement, string>> _sensorInformationCache = new Dictionary<int, KeyValuePair<IExportElement, string>>();
        protected DateTime _nextCreatedLineDate = DateTime.MinValue;
        protected DateTime _currentDate = DateTime.MinValue;

        protected InformationsColumn()
        { }

        public InformationsColumn(string informationName)
        {
            _name = h.ap(20610);
            // Set to empty here and then replaced by setInformationName; the name shown in the
            // header is also the information name.
            _infoName = string.Empty;
            _sensorInformationCache = new Dictionary<int, KeyValuePair<IExportElement, string>>();
            _nextCreatedLineDate = DateTime.MinValue;
            _currentDate = DateTime.MinValue;
            setInformationName(informationName);
            setName(informationName);
        }

        public DateTime getNextCreatedLineDate(DateTime date)
        {
            // When creating lines, the caller's date is returned until a period date is set, so
            // the column waits for that date. Otherwise the stored date is returned unchanged.
            return (_createLines) ?
                (_nextCreatedLineDate != DateTime.MinValue)//if the period has been created, ask next date
                ?
                _nextCreatedLineDate//return the next date
                :
                date//return the actual date to wait for the new period
                :
                _nextCreatedLineDate;//do not create lines for this column and return the line from dependent column
        }

        public string getStringValue(IExportElement file, IMeasurement rel)
        {
            // In this branch the value is looked up, cached and returned.
            if (_createLines && rel.getTime() != _nextCreatedLineDate)//father element asking (time consuming)
            {
                KeyValuePair<IExportElement, string> exp;
                // The cache is keyed by sensor uid but is only reused when the stored element is
                // this same element, so a new element with the same uid is looked up again.
                if (_sensorInformationCache.TryGetValue(file.getSensorUid(), out exp) && exp.Key == file)
                {
                }
                else
                {
                    string val = null;
                    if (file.getInformations() == null || !file.getInformations().TryGetValue(_infoName, out val))
                        if (file.getSensorExportInfos().getInformations() == null || !file.getSensorExportInfos().getInformations().TryGetValue(_infoName, out val))
                            val = null;
                    _sensorInformationCache[file.getSensorUid()] = exp = new KeyValuePair<IExportElement, string>(file, val);
                }
                return exp.Value;
            }
            else//we are using it to create (or not) a line or just reading data
            {
                KeyValuePair<IExportElement, string> sei;
                if (_sensorInformationCache.TryGetValue(file.getSensorUid(), out sei) && sei.Key == file)
                {
                    //can use the one on cache
                }
                else//need to create
                {
                    string val = null;
                    // Element information takes precedence over the sensor-level information for
                    // the same key.
                    if (file.getInformations() != null && file.getInformations().TryGetValue(_infoName, out val))
                    {
                        //i have the info on my file. use it.
                    }
                    else
                        if (file.getSensorExportInfos().getInformations() != null && file.getSensorExportInfos().getInformations().TryGetValue(_infoName, out val))
                    {
                        //the sensor has the info.
                    }
                    else
                    {
                        val = null;
                    }
                    //store it on cache
                    _sensorInformationCache[file.getSensorUid()] = sei = new KeyValuePair<IExportElement, string>(file, val);
                }
                return sei.Value;
            }
            return null;
        }

        public int getDataType()
        {
            return -1;
        }//irrelevant

        public byte getProbe()
        {
            return 0;
        }//irrelevant

        public bool needPreviousData()
        {
            return false;
        }//irrelevant

        public bool needNextData()
        {
            return false;
        }//irrelevant

        public void init()
        {
        }

        public object getValue(IExportElement file, IMeasurement rel)
        {
            return getStringValue(file, rel);
        }

        public Type getValueType()
        {
            return typeof(string);
        }

        public string getName()
        {
            return _name;
        }

        public void setName(string name)
        {
            _name = name;
        }

        public string getInformationName()
        {
            return _infoName;
        }

        public void setInformationName(string name)
        {
            _infoName = name;
        }

        public override string ToString()
        {
            return _name;
        }

        public bool isFakeValue(object o)
        {
            return false;
        }
    }

}
