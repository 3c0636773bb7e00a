/*
 * Mutable reading whose time, values, provider and probe array can each be replaced through
 * setters that return this for chaining. The probes are kept on the instance: when none are given
 * they are read from the provider once at construction, so later provider changes do not update
 * them. Conversion to double uses these stored probes, and Clone copies only the top-level values
 * array.
 */
using System;
namespace com.zalrenex {
    /// <summary>
    /// Représente un relevé (date + valeurs) issu d'un capteur [Dumb]
    /// </summary>
    public class MutableMeasurement : IMeasurement, ICloneable
    {

		/// <summary>
		/// Empty uses DateTime.MaxValue, so it sorts last; its provider, probes and values are all
		/// null.
		/// </summary>
		public static IMeasurement Empty = new MutableMeasurement(DateTime.MaxValue, null, null, null);
        protected DateTime _time;
        protected object[] _values;
        protected IDataProvider _provider;
        protected IDataTypeProbe[] _dataTypeProbes;
        #region constructeur
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="values">Valeurs du relevé (si la détermination se fait par fonction lambda, utiliser une variable pour éviter la construction par valeur...)</param>
        /// <param name="time">Date du relevé</param>
        public MutableMeasurement(DateTime time, IDataProvider provider, IDataTypeProbe[] dataTypeProbes, object[] values) {
            _time = time;
            _values = values;
            _provider = provider;
            // Probes are taken from the provider only when none are given and a provider exists.
            _dataTypeProbes = (null == dataTypeProbes && provider != null)?  provider.getDataTypesProbes() : dataTypeProbes;
        }
        #endregion constructeur
        #region proprietes
        /// <summary>
        /// Valeurs du relevé
        /// </summary>
        public object[] getValues() { return _values; }
        /// <summary>
        /// Stores the array reference itself, not a copy.
        /// </summary>
        public MutableMeasurement setValues(object[] values) { _values = values; return this; }
        /// <summary>
        /// Date du relevé
        /// </summary>
        public DateTime getTime() { return _time; }
        public MutableMeasurement setTime(DateTime value) { _time = value; return this; }

        public object getValueAsObject() {
            return _values;
        }
        public IDataProvider getDataProvider() { return _provider; }
        public MutableMeasurement setDataProvider(IDataProvider value) { _provider = value; return this; }
        public IDataTypeProbe[] getDataTypes() { return _dataTypeProbes; }
        public MutableMeasurement setDataTypes(IDataTypeProbe[] values) { _dataTypeProbes = values; return this;}

        #endregion proprietes
        #region méthodes
        public double getDataAsDouble(int dataIndex)
        {
            if (_values == null || dataIndex >= _values.Length || dataIndex < 0) return double.NaN;
            if (_values[dataIndex] is double) return (double)_values[dataIndex];
            // A null entry gives NaN without consulting the probe.
            if (_values[dataIndex] == null) return double.NaN;
            try
            {
                // Conversion happens only when the stored probe allows it, and any exception gives
                // NaN.
                return _dataTypeProbes[dataIndex].canBeExpressedAsDouble() ?  Convert.ToDouble(_values[dataIndex]) : double.NaN;
            }
            catch
            {
                return double.NaN;
            }
        }

        public double[] getValuesAsDouble()
        {
            if (_values == null || _values.Length == 0) return new double[0];

            double[] res = new double[_values.Length];

            for (int i = 0; i < res.Length; ++i)
            {
                res[i] = getDataAsDouble(i);
            }
            return res;
        }
        public object getValueAsObject(int dataIndex) { 
            return (_values == null || dataIndex >= _values.Length || dataIndex <0) ? null : _values[dataIndex]; }
        /// <summary>
        /// Writes into the existing arrays without resizing them, so the index must already be in
        /// range.
        /// </summary>
        public MutableMeasurement setValue(object value, int index) { _values[index] = value; return this; }
        public MutableMeasurement setDataType(IDataTypeProbe dtp, int index) { _dataTypeProbes[index] = dtp; return this; }
        public object[] getValuesAsObjectArray() { return _values; }

        public int fillObjectArray(object[] arr)
        {
            if (arr == null || arr.Length == 0) {
                return 0;
            }
            // Copies from the start up to the shorter length; a 2-slot array and 4 values copy 2
            // and return 2.
            int taillearr = arr.Length <= _values.Length ? arr.Length : _values.Length;
            Array.Copy(_values, arr, taillearr);
            return taillearr;
        }


        public virtual object Clone() {
            // The values array is copied, but its elements, the provider and the probe array are
            // shared with the original.
            return new MutableMeasurement(getTime(), _provider, _dataTypeProbes, (object[])getValues().Clone()) ;
        }

        public override string ToString()
        {
            var res = new System.Text.StringBuilder("[MutableReleve] ").Append(getTime().ToString() + " ");
            // Loops over the stored probe count and reads the values at the same index.
            for (int i = 0; i < _dataTypeProbes.Length; ++i)
            {
                if (_values[i] != null) res.Append("(").Append(_dataTypeProbes[i]).Append("=").Append(_values[i]).Append(")");
            }
            return res.ToString();
        }

        #endregion méthodes
    }
}
