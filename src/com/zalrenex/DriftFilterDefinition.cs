/*
 * Describes a drift correction as a list of date and value pairs plus a fixed-drift flag, and
 * builds a OneDriftDataProvider that applies it to a base series. Any base probe that can be
 * expressed as a double is accepted. The group string is "~DRFTS", prefixed with the parent's Id
 * when a parent is set.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace com.zalrenex
{
    public class DriftFilterDefinition : IFilterDefinition
    {
        protected bool _fixedDrift;
        [JsonIgnore]
        protected IUserFilter _parent;
        protected List<Doublet<DateTime, double>> _drifts = new List<Doublet<DateTime, double>>();

        public DriftFilterDefinition(List<Doublet<DateTime, double>> drifts, bool fixedDrift)
        {
            // The given list is stored itself rather than copied, so later changes made by the
            // caller show through here.
            this._drifts = drifts;
            this._fixedDrift = fixedDrift;
        }

        public virtual bool isBaseDataTypeValid(IDataTypeProbe baseDataType)
        {
            return baseDataType != null && baseDataType.canBeExpressedAsDouble();
        }

        public virtual bool isValidFilter(IOneDataProvider baseProvider)
        {
            return true;
        }

        public List<Doublet<DateTime, double>> Offset { get { return _drifts; } set { _drifts = value; } }
        public bool IsFixedDrift { get { return _fixedDrift; } set { _fixedDrift = value; } }

        public IDataFilterProvider createProvider(IOneDataProvider baseProvider)
        {
            return new OneDriftDataProvider(null, baseProvider, this);
        }

        public string getGroup()
        {
            string grp = "~DRFTS";
            // For example, a parent with Id "F1" gives "F1~DRFTS".
            if (_parent != null) return _parent.Id + "~DRFTS";
            return grp;
        }

        public IFilterDefinition clone(bool withParent)
        {
            // The clone gets its own list, so adding or removing drifts on one instance leaves the
            // other unchanged.
            DriftFilterDefinition def = new DriftFilterDefinition(new List<Doublet<DateTime, double>>(_drifts), _fixedDrift);
            // The parent is cloned only when withParent is true; otherwise the copy has no parent.
            if (withParent && _parent != null) def._parent = _parent.clone(false, true);
            return def; ;
        }
        public IUserFilter getParent() { return _parent; }
        public IFilterDefinition setParent(IUserFilter parent)
        {
            _parent = parent;
            return this;
        }
    }
}
