/*
 * Describes a volume calculation over a flow-rate series, with infinite and aggregation flags and
 * an aggregation definition. createProvider hands these to a CalculatedVolumeDataProvider. Only
 * flow-rate bases are accepted, and a null base or null probe also passes.
 */
using Newtonsoft.Json;

namespace com.zalrenex
{
    public class VolumeFilterDefinition : IFilterDefinition
    {
        protected bool _isInfinite;
        [JsonIgnore]
        protected IUserFilter _parent;
        protected bool _isAggregation = true;
        /// <summary>
        /// By default this is a SUM over 1 Day, with each period dated at its LAST position.
        /// </summary>
        protected AggregationFilterDefinition _aggregationFilter = new AggregationFilterDefinition(AggregationFilterDefinition.AggregationFunction.SUM, TimePeriod.Day, 1, PeriodDatePosition.LAST);

		public bool IsInfinite { get { return _isInfinite; } set { _isInfinite = value; } }
		public bool IsAggregation { get { return _isAggregation; } set { _isAggregation = value; } }
		public AggregationFilterDefinition Aggregation { get { return _aggregationFilter; } set { _aggregationFilter = value; } }

		public IFilterDefinition clone(bool withParent) {
			VolumeFilterDefinition def = new VolumeFilterDefinition();
			def._isAggregation = this._isAggregation;
			def._isInfinite = this._isInfinite;
			// The aggregation definition is cloned as well, with the same withParent flag.
			def._aggregationFilter = (AggregationFilterDefinition)_aggregationFilter.clone(withParent);
			if (withParent && _parent != null) def._parent = _parent.clone(false, true);
            return def;
		}

		public IDataFilterProvider createProvider(IOneDataProvider baseProvider) {
			return new CalculatedVolumeDataProvider(null, baseProvider, this);
		}

		public string getGroup() {
			// With the defaults this gives "AGG~NINF~CVOL". When a parent is set, the result is
			// just the parent Id followed by "~CVOL", and the flags are left out.
			string grp = (_isAggregation ? "AGG" : "NAGG") + (_isInfinite ? "~INF" : "~NINF")+ "~CVOL";
            if (_parent != null) return _parent.Id + "~CVOL";
            return grp;
        }
		public IUserFilter getParent() { return _parent;  }

		public bool isBaseDataTypeValid(IDataTypeProbe baseDataType) {
			// A null probe is accepted; any other probe must have the FlowRate data type.
			return (null == baseDataType) || (DataTypeProbe.fromDataType(DataTypes.FlowRate).getDataType() == baseDataType.getDataType());
		}

		public bool isValidFilter(IOneDataProvider baseProvider) {
			// The data type is read from the base provider's output probe and must be FlowRate; a
			// null provider is accepted.
			return (null == baseProvider) || (DataTypeProbe.fromDataType(DataTypes.FlowRate).getDataType() == baseProvider.getDataTypeProbe().getDataType());
		}

		public IFilterDefinition setParent(IUserFilter parent) {
			_parent = parent;
			return this;
		}
	}
}
