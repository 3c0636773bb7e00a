using System;
using com.zalrenex.units;

namespace com.zalrenex
{
    /// <summary>
    /// Class to convert the data of an IOneDataProvider to the user's preferred unit
    /// </summary>
    public class ConvertedOneDataProvider : RestrictToOneDataProvider
    {
        /// <summary>
        /// The initial data provider
        /// </summary>
        protected IOneDataProvider _provider;
        /// <summary>
        /// The unit helper for conversion
        /// </summary>
        protected UnitHelper _helper;

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="provider">Provider containing the data</param>
        /// <param name="unitHelper">The unit helper for the conversions</param>
        public ConvertedOneDataProvider(IOneDataProvider provider, UnitHelper unitHelper)
            : base(null, provider, 0)
        {
            // The base constructor gets this same provider as the restricted source, so base reads
            // return raw values that this class then converts.
            this._provider = provider;
            this._helper = unitHelper;
            // Cleared after the base constructor so that reads go through the base path rather
            // than a one-data shortcut; the inherited field is otherwise left as set by the base.
            _oneDataProvider = null;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="provider">Provider containing the data</param>
        public ConvertedOneDataProvider(IOneDataProvider provider)
            : base(null, provider, 0)
        {
            this._provider = provider;
            // The unit helper is picked from this provider's data type probe, so it must be
            // resolvable right after the base constructor runs.
            this._helper = UnitHelper.get(getDataTypeProbe().ToString(), false);
            _oneDataProvider = null;
        }

        /// <summary>
        /// Retriving the value at a certain date, converted to the user's unit
        /// </summary>
        /// <param name="date">Date where the value should be retrieved</param>
        /// <returns>The converted value</returns>
        public override object getValueAt(DateTime date)
        {
            object rintBase = base.getValueAt(date);
            // A missing value passes through as null instead of being handed to the converter.
            if (rintBase == null) return rintBase;
            return _helper.convertToUser(rintBase);
        }

        /// <summary>
        /// Retrieving the double value at a certain date, converted to the user's unit
        /// </summary>
        /// <param name="date">Date where the value should be retrieved</param>
        /// <returns>The converted value</returns>
        public override double getDoubleValueAt(DateTime date)
        {
            double rintBase = base.getDoubleValueAt(date);
            // NaN marks an unavailable value and is returned unconverted.
            if (double.IsNaN(rintBase)) return rintBase;
            return _helper.convertToUser(rintBase);
        }

        /// <summary>
        /// Quick access to the converted unit
        /// </summary>
        /// <returns>The abbreviation of the converted unit</returns>
        public string getUnitString()
        {
            return _helper.getUserUnitString();
        }
        /// <summary>
        ///gets the version number of this data provider
        /// </summary>
        /// <returns>the version number</returns>
        public override int getVersionNumber()
        {
            // Reports the wrapped provider's version directly, so conversion adds no version step
            // of its own.
            return _provider.getVersionNumber();
        }

        /// <summary>
        /// Retrieving the string representation of the special functions that were applied on this Dataprovider. For this provider
        /// the special functions of the underlying data provider are returned.
        /// </summary>
        /// <returns>function name</returns>
        public override string getSpecialFunctions()
        {
           // Conversion is not listed as a special function; only the underlying chain is
           // reported.
           return _dataProvider.getSpecialFunctions();
        }
    }
}
