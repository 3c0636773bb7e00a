/*
 * Holds one reading as a timestamp, an array of values and the provider whose probes describe
 * those values, plus shared probe arrays for common layouts. Converting to double checks the
 * provider's probe at the same index, and any failure gives NaN. DateCompare and Compare both
 * order readings by time and put null before any non-null reading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace com.zalrenex {
    /// <summary>
    /// Représente un relevé (date + valeurs) issu d'un capteur [Dumb]
    /// </summary>
    public  struct Measurement : IMeasurement, System.Collections.Generic.IComparer<IMeasurement>
    {
        /// <summary>
        /// Données en double, avec les deux températures
        /// </summary>
        public static readonly IDataTypeProbe[] twoTempsDatatype = DataTypeProbe.fromIdsProbes(new int[] { 13, 13 }, new int[] { 0, 1 });
        public static readonly IDataTypeProbe[] oneTempDataType = DataTypeProbe.fromIdsProbes(new int[] { 13 }, null);
        public static readonly IDataTypeProbe[] heightTempDataTypes = DataTypeProbe.fromIdsProbes(new int[] { 14, 12 }, null);
        public static readonly IDataTypeProbe[] heightDataTypes = DataTypeProbe.fromIdsProbes(new int[] { 14 }, null);

        public static readonly IDataTypeProbe[] tempVBatDataTypes = DataTypeProbe.fromIdsProbes(new int[] { 13, 5 }, null);

        public static readonly IDataTypeProbe[] ovDataTypes = DataTypeProbe.fromIdsProbes(new int[] { 20 }, null);
		public static readonly IDataTypeProbe[] frameDataTypes = DataTypeProbe.fromIdsProbes(new int[] { DataTypeId.ARRAY_LONG }, null);

		/// <summary>
		/// Compare les dates de deux releves
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static int DateCompare(IMeasurement x, IMeasurement y) {
			// Null sorts before any non-null reading, and two nulls are equal.
			if (x == null && y == null) return 0;
			else if (x == null) return -1;
			else if (y == null) return 1;
			return DateTime.Compare(x.getTime(), y.getTime());
		}

		/// <summary>
		/// Empty uses DateTime.MaxValue, so it sorts after every real reading; with no provider,
		/// getDataTypes returns an empty array.
		/// </summary>
		public static IMeasurement Empty = new Measurement(DateTime.MaxValue, (IDataProvider)null, null);

		#region membres
		private DateTime _time;
		private object[] _values;
		private IDataProvider _provider;

        #endregion membres

        #region constructeur
        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="values">Valeurs du relevé (si la détermination se fait par fonction lambda, utiliser une variable pour éviter la construction par valeur...)</param>
        /// <param name="time">Date du relevé</param>
        public Measurement(DateTime time, IDataTypeProbe[] dataTypeProbes, object[] values)
        {
            _time = time;
            _values = values;
            // The array is passed to the provider before it is filled. Because this is a struct,
            // measures[0] receives a boxed copy of this reading taken after all three fields are
            // set.
            IMeasurement[] measures = new IMeasurement[1];
             _provider = SimpleDataProvider.create(dataTypeProbes, measures);
            measures[0] = this;
        }
        /// <summary>
        /// Through params, values can be passed inline, and the provider is kept as given.
        /// </summary>
        public Measurement(DateTime time, IDataProvider dataProvider, params object[] values) {
            _time = time;
            _values = values;
            _provider = dataProvider;

        }
        #endregion constructeur

        #region proprietes
        /// <summary>
        /// Valeurs du relevé
        /// </summary>
        public object[] getValues() { return _values; }

        /// <summary>
        /// Date du relevé
        /// </summary>
        public DateTime getTime() { return _time; }
        #endregion proprietes

        #region méthodes

        public object getValueAsObject() {
            // Returns the whole values array, not a single value.
            return _values;
        }
        public IDataProvider getDataProvider() {
            return _provider;
        }
        public IDataTypeProbe[] getDataTypes() {
            // A null provider gives an empty probe array instead of null.
            return _provider == null ? new IDataTypeProbe[0] : _provider.getDataTypesProbes();
        }
        public double getDataAsDouble(int dataIndex)
        {
            // An index outside the array, or a null array, gives NaN.
            if (_values == null || dataIndex >= _values.Length || dataIndex < 0) return double.NaN;
            // Boxed doubles are returned directly without consulting the probe.
            if (_values[dataIndex] is double) return (double)_values[dataIndex];
            try
            {
                // Other values are converted only if the probe at that index says so. For example,
                // a boxed int 7 becomes 7.0, and any exception during lookup or conversion gives
                // NaN.
                return _provider.getDataTypesProbes()[dataIndex].canBeExpressedAsDouble() ? Convert.ToDouble(_values[dataIndex]) : double.NaN;
            }
            catch
            {
                return double.NaN;
            }
        }

        public double[] getValuesAsDouble()
        {
            // Null or empty values give an empty array rather than null.
            if (_values == null || _values.Length == 0) return new double[0];

            double[] res = new double[_values.Length];

            for (int i = 0; i < res.Length; ++i)
            {
                res[i] = getDataAsDouble(i);
            }
            return res;
        }
        /// <summary>
        /// An index outside the array, or a null array, gives null.
        /// </summary>
        public object getValueAsObject(int dataIndex) { return (_values == null || dataIndex >= _values.Length || dataIndex < 0) ? null : _values[dataIndex]; }

        public object[] getValuesAsObjectArray() { return _values; }

        public int fillObjectArray(object[] arr)
        {
            if (arr == null || arr.Length == 0 || _values == null) {
                return 0;
            }
            // Copies from the start up to the shorter length; a 5-slot array and 3 values copy 3
            // and return 3.
            int taillearr = arr.Length <= _values.Length ? arr.Length : _values.Length;
            Array.Copy(_values, arr, taillearr);
            return taillearr;
        }
        public override string ToString()
        {
            var res = new System.Text.StringBuilder("[Releve] ").Append(getTime().ToString() + " ");
            // Loops over the probe count and reads the values at the same index, skipping null
            // entries.
            for (int i = 0; i < getDataTypes().Length; ++i)
            {
                if (_values[i] != null) res.Append("(").Append(_provider.getDataTypesProbes()[i]).Append("=").Append(_values[i]).Append(")");
            }
            return res.ToString();
        }

        #endregion méthodes
        #region comparaison

        /// <summary>
        /// Orders by time ticks, and as in DateCompare, null sorts first.
        /// </summary>
        public int Compare(IMeasurement x, IMeasurement y){
            if (x == null && y == null) return 0;
            if (x == null || y == null) return x != null ? 1 : -1;
            return x.getTime().Ticks.CompareTo(y.getTime().Ticks);
        }
        #endregion
    }
}
