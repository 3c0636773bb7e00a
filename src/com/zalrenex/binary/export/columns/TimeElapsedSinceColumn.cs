/*
 * Export column that reports, for each sensor, how long the value kept passing the column's test,
 * emitted on the first failing measurement after a passing run. Per-sensor state in _previousRels
 * holds the run start and whether the test currently passes. When that state is missing on a
 * failing value, the start is rebuilt from earlier data, so needPreviousData returns true. With
 * _writeOnlyOnChange cleared, passing rows also show the time elapsed so far.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.binary.datafile;
using com.zalrenex.units;

namespace com.zalrenex.binary.export.columns
{
	public class TimeElapsedSinceColumn : AbstractColumnTest
	{
		/// <summary>
		/// Keyed by sensor uid. Key is the start of the open passing run (MinValue when none), and
		/// Value is true while passing.
		/// </summary>
		private Dictionary<int,Doublet<DateTime, bool?> > _previousRels = new Dictionary<int,Doublet<DateTime,bool?> >();
		
        protected bool _writeOnlyOnChange = true;
		protected TimeElapsedSinceColumn()
		{}

        public TimeElapsedSinceColumn(int dataType, byte probe, Test test)
            : base(dataType, probe, test)
        {
            _name = "Time elapsed since " + DataColumn.getDefaultDataColumnName(dataType,probe) + " " + _test + "";
            _innerType = typeof(TimeSpan);
        }

        

        public override bool createLines()
        {
            return false;
        }

        public override DateTime getNextCreatedLineDate(DateTime date)
        {
            return DateTime.MinValue;
        }

        public override bool needPreviousData()
        {
            return true;
        }
        public override bool needNextData()
        {
            return false;
        }


        public bool getWriteOnlyOnChange()
        {
            return _writeOnlyOnChange;
        }

        public TimeElapsedSinceColumn setWriteOnlyOnChange(bool value)
        {
            _writeOnlyOnChange = value;
            return this;
        }


        /// <summary>
        /// With _writeOnlyOnChange set, passing at 08:00 and 08:30 then failing at 09:00 gives
        /// null, null, then 01:00:00, and a further failure gives null. With it cleared, the
        /// passing rows give 00:00:00 and 00:30:00.
        /// </summary>
        public override object getValue(IExportElement file, IMeasurement rel, int i)
        {
          
            double value = rel.getDataAsDouble(i);
            
            if (double.IsNaN(value))
                return null;

            Doublet<DateTime, bool?> prevrel;
            _previousRels.TryGetValue(file.getSensorUid(), out prevrel);

            if (_test.test(value))
            {
				if (prevrel == null)
				{
					_previousRels[file.getSensorUid()] = new Doublet<DateTime, bool?>(rel.getTime(), true);
				}
				else if (prevrel.Value != true)
				{
					prevrel.Key = rel.getTime();
					prevrel.Value = true;
				}
				else if (!_writeOnlyOnChange)
				{
					return rel.getTime() - prevrel.Key;
				}

	 			if (!_writeOnlyOnChange)
					return TimeSpan.Zero;
				return null;

            }

            // On a failing value, the start comes from stored state, or else from the previous
            // measurement. If that one passed, the last earlier measurement matching the inverse
            // test is found, and the first passing measurement after it becomes the start.
            DateTime previousTime;
            if (prevrel == null)
            {
                IMeasurement m = file.getSensorExportInfos().findPreviousData(rel.getTime(), getDataTypeProbe(), null);

                if (m != null)
                {
                    double pv = m.getDataAsDouble(i);
                    if (double.IsNaN(pv) || !_test.test(pv))
                    {
                        m = null; // On backward
                    }
                    else
                    {
                        DateTime date = DateTime.MinValue;
                        IMeasurement m2 = file.getSensorExportInfos().findPreviousData(m.getTime(), getDataTypeProbe(), _test.getInverseTest());
                        if (m2 != null)
                        {
                            date = m2.getTime();
                        }

                        m = file.getSensorExportInfos().findNextData(date, getDataTypeProbe(), _test); // On Forward
                    }
                }

                if (m == null)
                {
                    _previousRels[file.getSensorUid()] = new Doublet<DateTime, bool?>(DateTime.MinValue, false);

                    return null;
                }
                previousTime = m.getTime();
                prevrel = (_previousRels[file.getSensorUid()] = new Doublet<DateTime, bool?>(previousTime, false));
            }
            else
            {
                previousTime = prevrel.Key;
            }

            // No open run, so nothing is reported.
            if (previousTime == DateTime.MinValue)
                return null;

            // Closes the run, so later failures return null until the test passes again.
            prevrel.Key = DateTime.MinValue;
            prevrel.Value = false;

            return rel.getTime() - previousTime;
        }

        public override string getStringValue(IExportElement file, IMeasurement rel)
        {
            object v = getValue(file, rel);
            if (v is TimeSpan)
            {
                return getFormattedValue((TimeSpan)v);
            }
            return null;
        }

        public string getFormattedValue(TimeSpan ts)
        {
            return ts.ToString();
        }
        public override void init()
        {
            _previousRels.Clear();
        }

        public override String ToString()
        {
            return _name;
        }
        public override bool isFakeValue(object o)
        {
            return (o == string.Empty);
        }
	}
}
