using System;
using System.Collections.Generic;

namespace com.zalrenex
{
    /// <summary>
    /// Data provider that is applying a time offset to one measurement
    /// </summary>
    public class OneTimeOffsetDataProvider : TimeOffsetDataProvider, IDataFilterProvider, IOneDataProvider
    {
        /// <summary>
        /// Filter definition
        /// </summary>
        private TimeOffsetFilterDefinition _definition;
        /// <summary>
        /// Created filtered Dt
        /// </summary>
        private IDataTypeProbe _filterDt;
        /// <summary>
        /// One dataProvider
        /// </summary>
        protected IOneDataProvider _oneDataProvider;
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="name">Name of the data provider</param>
        /// <param name="baseProvider">Initial data provider</param>
        /// <param name="definition">Definition of the filter (offset)</param>
        public OneTimeOffsetDataProvider(string name, IOneDataProvider baseProvider, TimeOffsetFilterDefinition definition)
            : base(name, baseProvider, definition)
        {
            // Also stored in the base, but set again here so the fields are valid before _filterDt
            // is derived.
            _definition = definition;
            _secondsOffset = definition.Offset;
            _oneDataProvider = baseProvider;
            _filterDt = AdvancedDataTypeProbe.getDt(baseProvider.getDataTypeProbe(), definition);
        }

        /// <summary>
        /// Retrieves the value at a certain date
        /// </summary>
        /// <param name="date">Date where the value should be retrieved</param>
        /// <returns>Value</returns>
        public object getValueAt(DateTime date)
        {
            // Goes through the single-type source with the date moved into source time.
            return _oneDataProvider.getValueAt(transformInDate(date));
        }

        /// <summary>
        /// Get an object enumerable value
        /// </summary>
        /// <returns>The object enumerable</returns>
        public IEnumerable<Doublet<DateTime, object>> getValueEnumerator()
        {
            return new DPOneObjectEnumerable(this);
        }

        /// <summary>
        /// Retrieves the value at a certain date
        /// </summary>
        /// <param name="date">Date where the value should be retrieved</param>
        /// <returns>Value</returns>
        public double getDoubleValueAt(DateTime date)
        {
            return _oneDataProvider.getDoubleValueAt(transformInDate(date));
        }

        /// <summary>
        /// Get an double enumerable value
        /// </summary>
        /// <returns>The double enumerable</returns>
        public IEnumerable<Doublet<DateTime, double>> getDoubleValueEnumerator()
        {
            return new DPOneDoubleEnumerable(this);
        }

        /// <summary>
        /// Get the created filtered DTP
        /// </summary>
        /// <returns>DTP</returns>
        public IDataTypeProbe getDataTypeProbe()
        {
            return _filterDt;
        }

        /// <summary>
        /// Gets the filter definition
        /// </summary>
        /// <returns>Filder definition</returns>
        public IFilterDefinition getFilterDefinition()
        {
            return _definition;
        }


    }
}
