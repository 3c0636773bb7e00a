/*
 * Adapts data providers to foreach by walking their dates. Each enumerator starts at
 * DateTime.MinValue and asks the provider for the next date with getDateAfter until it gets
 * DateTime.MinValue or earlier back. Values are not stored: each read of Current queries the
 * provider again at the current date and builds a new Doublet. The four pairs differ only in the
 * provider kind and the getter: single object, single double, object array and double array.
 * GetEnumerator returns a new enumerator each time, so nested or repeated loops do not share a
 * position.
 */
using System;
using System.Collections.Generic;

namespace com.zalrenex
{
    /// <summary>
    /// Yields (date, value) pairs from getValueAt of one single-channel provider.
    /// </summary>
    public class DPOneObjectEnumerable : IEnumerable<Doublet<DateTime, object>>
    {
        protected IOneDataProvider _dataProvider;

        public DPOneObjectEnumerable(IOneDataProvider dataProvider)
        {
            _dataProvider = dataProvider;
        }

        public IEnumerator<Doublet<DateTime,object>> GetEnumerator()
        {
            return new DPOneObjectEnumerator(_dataProvider);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new DPOneObjectEnumerator(_dataProvider);
        }

        public class DPOneObjectEnumerator : IEnumerator<Doublet<DateTime,object>>
        {
            protected IOneDataProvider _dataProvider;
            /// <summary>
            /// DateTime.MinValue means before the first date; the first MoveNext passes it to
            /// getDateAfter to fetch the first date.
            /// </summary>
            protected DateTime _current = DateTime.MinValue;

            public DPOneObjectEnumerator(IOneDataProvider dataProvider)
            {
                _dataProvider = dataProvider;
            }

            public Doublet<DateTime,object> Current
            {
                get
                {
                    // Before the first MoveNext, and after the walk has ended, there is no current
                    // date and null is returned.
                    if (_current <= DateTime.MinValue)
                        return null;
                    // Reading Current twice calls the provider twice, so keep the result if it is
                    // used more than once.
                    return new Doublet<DateTime, object>(_current, _dataProvider.getValueAt(_current));
                }
            }

            public void Dispose()
            {
            }

            /// <summary>
            /// The non-generic Current follows the same rules as the generic getter.
            /// </summary>
            object System.Collections.IEnumerator.Current
            {
                get {
                    if (_current <= DateTime.MinValue)
                        return null;
                    return new Doublet<DateTime, object>(_current, _dataProvider.getValueAt(_current)); 
                }
            }

            public bool MoveNext()
            {
                // Each step relies on the provider returning a date strictly after the one passed.
                // A call after false starts again from the first date, because _current is back at
                // or below DateTime.MinValue.
                _current = _dataProvider.getDateAfter(_current);
                if (_current <= DateTime.MinValue)
                    return false;
                return true;
            }

            public void Reset()
                {
                // Restarts the walk; the provider is not called until the next MoveNext.
                _current = DateTime.MinValue;
            }
        }
    }

    /// <summary>
    /// Same walk as DPOneObjectEnumerable, but values come from getDoubleValueAt.
    /// </summary>
    public class DPOneDoubleEnumerable : IEnumerable<Doublet<DateTime, double>>
    {
        protected IOneDataProvider _dataProvider;

        public DPOneDoubleEnumerable(IOneDataProvider dataProvider)
        {
            _dataProvider = dataProvider;
        }

        public IEnumerator<Doublet<DateTime, double>> GetEnumerator()
        {
            return new DPOneDoubleEnumerator(_dataProvider);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new DPOneDoubleEnumerator(_dataProvider);
        }

        public class DPOneDoubleEnumerator : IEnumerator<Doublet<DateTime, double>>
        {
            protected IOneDataProvider _dataProvider;
            protected DateTime _current = DateTime.MinValue;

            public DPOneDoubleEnumerator(IOneDataProvider dataProvider)
            {
                _dataProvider = dataProvider;
            }

            public Doublet<DateTime, double> Current
            {
                get
                {
                    if (_current <= DateTime.MinValue)
                        return null;
                    return new Doublet<DateTime, double>(_current, _dataProvider.getDoubleValueAt(_current));
                }
            }

            public void Dispose()
            {
            }

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    if (_current <= DateTime.MinValue)
                        return null;
                    return new Doublet<DateTime, double>(_current, _dataProvider.getDoubleValueAt(_current));
                }
            }

            public bool MoveNext()
            {
                // Stops on DateTime.MinValue or earlier, which is the provider's end-of-data
                // signal.
                _current = _dataProvider.getDateAfter(_current);
                if (_current <= DateTime.MinValue)
                    return false;
                return true;
            }

            public void Reset()
            {
                _current = DateTime.MinValue;
            }
        }
    }

    /// <summary>
    /// Walks a multi-channel provider and yields every column at each date through getValuesAt.
    /// </summary>
    public class DPObjectEnumerable : IEnumerable<Doublet<DateTime, object[]>>
    {
        protected IDataProvider _dataProvider;

        public DPObjectEnumerable(IDataProvider dataProvider)
        {
            _dataProvider = dataProvider;
        }

        public IEnumerator<Doublet<DateTime, object[]>> GetEnumerator()
        {
            return new DPObjectEnumerator(_dataProvider);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new DPObjectEnumerator(_dataProvider);
        }

        public class DPObjectEnumerator : IEnumerator<Doublet<DateTime, object[]>>
        {
            protected IDataProvider _dataProvider;
            protected DateTime _current = DateTime.MinValue;

            public DPObjectEnumerator(IDataProvider dataProvider)
            {
                _dataProvider = dataProvider;
            }

            public Doublet<DateTime, object[]> Current
            {
                get
                {
                    if (_current <= DateTime.MinValue)
                        return null;
                    // getValuesAt is called again each time Current is read.
                    return new Doublet<DateTime, object[]>(_current, _dataProvider.getValuesAt(_current));
                }
            }

            public void Dispose()
            {
            }

            object System.Collections.IEnumerator.Current
            {
                get {
                    if (_current <= DateTime.MinValue)
                        return null;
                    return new Doublet<DateTime, object[]>(_current, _dataProvider.getValuesAt(_current)); 
                }
            }

            public bool MoveNext()
            {
                _current = _dataProvider.getDateAfter(_current);
                if (_current <= DateTime.MinValue)
                    return false;
                return true;
            }

            public void Reset()
                {
                _current = DateTime.MinValue;
            }
        }
    }

    /// <summary>
    /// Double-array form of DPObjectEnumerable, using getDoubleValuesAt.
    /// </summary>
    public class DPDoubleEnumerable : IEnumerable<Doublet<DateTime, double[]>>
    {
        protected IDataProvider _dataProvider;

        public DPDoubleEnumerable(IDataProvider dataProvider)
        {
            _dataProvider = dataProvider;
        }

        public IEnumerator<Doublet<DateTime, double[]>> GetEnumerator()
        {
            return new DPDoubleEnumerator(_dataProvider);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new DPDoubleEnumerator(_dataProvider);
        }

        public class DPDoubleEnumerator : IEnumerator<Doublet<DateTime, double[]>>
        {
            protected IDataProvider _dataProvider;

            protected DateTime _from;
            protected DateTime _to;

            protected DateTime _current = DateTime.MinValue;

            public DPDoubleEnumerator(IDataProvider dataProvider)
            {
                _dataProvider = dataProvider;
            }

            public Doublet<DateTime, double[]> Current
            {
                get
                {
                    if (_current <= DateTime.MinValue)
                        return null;
                    return new Doublet<DateTime, double[]>(_current, _dataProvider.getDoubleValuesAt(_current));
                }
            }

            public void Dispose()
            {
            }

            object System.Collections.IEnumerator.Current
            {
                get
                {
                    if (_current <= DateTime.MinValue)
                        return null;
                    return new Doublet<DateTime, double[]>(_current, _dataProvider.getDoubleValuesAt(_current));
                }
            }

            public bool MoveNext()
            {
                // Same stepping as the other enumerators: advance with getDateAfter and end on
                // DateTime.MinValue or earlier.
                _current = _dataProvider.getDateAfter(_current);
                if (_current <= DateTime.MinValue)
                    return false;
                return true;
            }

            public void Reset()
            {
                _current = DateTime.MinValue;
            }
        }
    }
    }
