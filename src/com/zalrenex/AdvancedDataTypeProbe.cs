/*
 * Wraps a base data type probe with a function name taken from a filter's group, so the same base
 * channel can be told apart once a filter has been applied to it. Instances come from getDt, which
 * interns them in a static cache keyed by group and base id; the constructor is protected. Nearly
 * all type queries go straight to the base probe. The function shows up only in getFunction,
 * equals, id and what uses id, toUserString and the hash code.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using com.zalrenex.units;

namespace com.zalrenex
{
    public class AdvancedDataTypeProbe : IDataTypeProbe, IComparable, IComparable<IDataTypeProbe>
    {
        /// <summary>
        /// Shared by all threads; every read and write of it goes through the lock in getDt.
        /// </summary>
        static Dictionary<string, AdvancedDataTypeProbe> _cache = new Dictionary<string, AdvancedDataTypeProbe>();

        public static AdvancedDataTypeProbe getDt(IDataTypeProbe baseDtp, IFilterDefinition filter)
        {
            AdvancedDataTypeProbe res = null;
            // The key matches id() for a non-advanced base: group "F" over base id "0012[003]"
            // gives "F:0012[003]". Two filters with the same group share one entry, and that entry
            // keeps the filter from the first call.
            string hash = filter.getGroup() + ":" + baseDtp.id();

            lock (_cache)
            {
                if (!_cache.TryGetValue(hash, out res))
                {
                    // The cached probe stores the result of filter.clone(true), not the caller's
                    // filter object.
                    _cache[hash] = res = new AdvancedDataTypeProbe(baseDtp, filter.clone(true));
                }
            }
            return res;
        }

        /// <summary>
        /// Set once from the filter group, and used in equals, id and toUserString.
        /// </summary>
        [JsonProperty]
        private string _function;
        private IFilterDefinition _filter;
        [JsonProperty]
        private IDataTypeProbe _baseDtp;

        private DataTypeInfo _dataTypeInfo = null;

        /// <summary>
        /// Built lazily by id() and never reset; _function and _baseDtp are only set in the
        /// constructor, so the cached value stays valid.
        /// </summary>
        protected string _id = null;

        /// <summary>
        /// Careful, does not check if the base dt is also based on the filter function.
        /// </summary>
        protected AdvancedDataTypeProbe(IDataTypeProbe dtp, IFilterDefinition filter)
        {
            this._baseDtp = dtp;
            this._filter = filter;

            _function = filter.getGroup();
        }

        public string getFunction()
        {
            return _function;
        }

        public IFilterDefinition getFilter()
        {
            return _filter;
        }

        public DataTypes getFixedDataType()
        {
            return _baseDtp.getFixedDataType();
        }

        public DataTypeInfo getDataTypeInfo()
        {
            return _baseDtp.getDataTypeInfo();
        }

        public int getDataType()
        {
            return _baseDtp.getDataType();
        }

        public int getImportNum()
        {
            return _baseDtp.getImportNum();
        }

        public int getProbe()
        {
            return _baseDtp.getProbe();
        }

        public bool canBeExpressedAsDouble()
        {
            return _baseDtp.canBeExpressedAsDouble();
        }

        public System.Type getCSharpType()
        {
            return _baseDtp.getCSharpType();
        }

        public bool isRaw()
        {
            return _baseDtp.isRaw();
        }

        public int getRawProbe()
        {
            return _baseDtp.getRawProbe();
        }

        public bool isSameDataType(int dataTypeId)
        {
            return _baseDtp.isSameDataType(dataTypeId);
        }

        public bool isSameDataType(DataTypeInfo dtp)
        {
            return _baseDtp.isSameDataType(dtp);
        }

        public bool isSameDataType(DataTypes fixedDataType)
        {
            return _baseDtp.isSameDataType(fixedDataType);
        }

        /// <summary>
        /// Needs the other probe to be advanced too, with the same function and a base that equals
        /// this base. A plain probe with the same data type and probe never matches, and null
        /// yields false.
        /// </summary>
        public bool equals(IDataTypeProbe dtp)
        {
            return dtp is AdvancedDataTypeProbe && ((AdvancedDataTypeProbe)dtp)._function == this._function && this._baseDtp.equals(((AdvancedDataTypeProbe)dtp)._baseDtp);
        }

        /// <summary>
        /// Compares only the base type and probe, ignoring the function.
        /// </summary>
        public bool equals(int dataTypeId, byte probe)
        {
            return _baseDtp.equals(dataTypeId, probe);
        }

        public Unit getBaseUnit()
        {
            if (this.getDataTypeInfo() != null)
            {
                return this.getDataTypeInfo().DefaultUnit;
            }
            return null;
        }

        public string toUserString()
        {
            return _function + " " + _baseDtp.toUserString();
        }

        /// <summary>
        /// Objects that are not probes compare as smaller, so this probe sorts after them.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj is IDataTypeProbe)
                return this.CompareTo((IDataTypeProbe)obj);
            return 1;
        }

        /// <summary>
        /// Orders by id string, so probes group by function first, then by base id.
        /// </summary>
        public int CompareTo(IDataTypeProbe other)
        {
            return string.Compare(this.id(), other.id());
        }

        public override bool Equals(Object obj)
        {
            return this.equals(obj as IDataTypeProbe);
        }

        public override int GetHashCode()
        {
            return this._function.GetHashCode() << (16 + _baseDtp.GetHashCode());
        }

        public override string ToString()
        {
            return this.id();
        }

        /// <summary>
        /// Chaîne de caractère unique.
        /// </summary>
        public string id()
        {
            // A base that is itself advanced is joined with "~", a plain base with ":", so "G"
            // over "F:0012[003]" gives "G~F:0012[003]".
            if (_id == null)
            _id = String.Format("{0}{1}", _function, (_baseDtp is AdvancedDataTypeProbe?"~"+_baseDtp.id():":"+_baseDtp.id()));
            return _id;
        }
    }
}
