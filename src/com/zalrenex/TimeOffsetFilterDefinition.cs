/*
 * Holds a time offset as a long and creates a OneTimeOffsetDataProvider that applies it to a base
 * series. Any base probe that can be expressed as a double is accepted. The group string is built
 * from the offset and prefixed with the parent's Id when a parent is set.
 */
using Newtonsoft.Json;

namespace com.zalrenex
{
    public class TimeOffsetFilterDefinition : IFilterDefinition
    {
        protected static parser.MathParser _parser = parser.MathParser.createDefaultInfixParser();
        protected long _offset;
        [JsonIgnore]
        protected IUserFilter _parent;

        public TimeOffsetFilterDefinition(long offset)
        {
            this._offset = offset;
        }

        public virtual bool isBaseDataTypeValid(IDataTypeProbe baseDataType)
        {
            return baseDataType != null && baseDataType.canBeExpressedAsDouble();
        }

        public virtual bool isValidFilter(IOneDataProvider baseProvider)
        {
            return true;
        }

        public long Offset { get { return _offset; } set { _offset = value; } }

        public IDataFilterProvider createProvider(IOneDataProvider baseProvider)
        {
            return new OneTimeOffsetDataProvider(null, baseProvider, this);
        }

        public string getGroup() {
            // For example, an offset of 3600 gives "3600~OFST", and with a parent Id "P" the
            // result is "P~3600~OFST".
            string grp = _offset.ToString() + "~OFST";
            if (_parent != null) return _parent.Id + "~" + grp;

            return grp;
        }
        public IFilterDefinition clone(bool withParent)
        {
            TimeOffsetFilterDefinition def = new TimeOffsetFilterDefinition(_offset);
            // The parent is cloned only when withParent is true.
            if (withParent && _parent != null) def._parent = _parent.clone(false, true);

            return def ;
        }
        public IUserFilter getParent() { return _parent; }
        public IFilterDefinition setParent(IUserFilter parent)
        {
            _parent = parent;
            return this;
        }
    }
}
