/*
 * Holds one shared base unit registry plus per-data-type layers keyed by name, and forwards every
 * unit lookup, addition and listing to whichever registry is current. setCurrentUnitRegistry
 * switches the current registry, creating a layer over the shared base the first time a name is
 * used. From then on, addRegisteredUnit writes only into that layer, while lookups check the layer
 * first and fall back to the base. Data type descriptions live in a separate dictionary and are
 * linked to an existing layer of the same name when added.
 */
using System;
using System.Collections.Generic;

namespace com.zalrenex.units
{
    public class DataTypeUnitParser:IUnitParser, IUnitRegistry, IDataTypeRegistry
    {

        /// <summary>
        /// Target of all forwarded IUnitRegistry calls: it starts as the base registry and is
        /// replaced only by setCurrentUnitRegistry.
        /// </summary>
        private IUnitRegistry _currentUnitParser;

        public DataTypeUnitParser()
        {
            // Field initializers run before the constructor body, so _baseUnitParser is already
            // set when it is read here.
            _currentUnitParser = _baseUnitParser;
        }

        private Dictionary<string, DataTypeUnitRegister> _dataTypesParsers = new Dictionary<string, DataTypeUnitRegister>();
        private Dictionary<string, DataTypeInfo> _dataTypeRegister = new Dictionary<string, DataTypeInfo>();
        /// <summary>
        /// Shared fallback for every layer; units added while no layer is current go here.
        /// </summary>
        RegisteredUnitParser _baseUnitParser = new RegisteredUnitParser();

        /// <summary>
        /// 设置当前注册表：为一种类型系统， 如果不存在，则尝试新建一个注册表
        /// </summary>
        /// <param name="s"></param>
        public void setCurrentUnitRegistry(String s)
        {
            var registry = getUnitRegistry(s);
            // Null only for a non-empty name not yet seen, because a null or empty name yields the
            // base registry.
            if(registry == null)
            {
                registry = new DataTypeUnitRegister(_baseUnitParser,new RegisteredUnitParser());
                // The cast restores the concrete type of the object created on the line above so
                // it can be stored.
                _dataTypesParsers[s] = (DataTypeUnitRegister)registry;
            }
            _currentUnitParser = registry;
        }

        public IUnitRegistry getUnitRegistry(String s)
        {
            if (string.IsNullOrEmpty(s))
                return _baseUnitParser;

 
            if (_dataTypesParsers.TryGetValue(s, out DataTypeUnitRegister registry))
            {
                return registry;
            }
            return null;
        }

        /// <summary>
        /// The result abbreviation and name are not used; this is an exact lookup in the current
        /// registry.
        /// </summary>
        public Unit ParseUnit(string unitStr, string resultUnitAbbreviation, string resultUnitName, bool throwFormatException)
        {
            var ret = _currentUnitParser.getRegisteredUnit(unitStr);
            if (ret == null && throwFormatException)
            {
                // With throwFormatException true the helper always throws, so this return never
                // yields a value.
                return UnitParserExtension.ReturnNullOrThrowFormatException(String.Format("Unit with abbreviation \"{0}\" not found", unitStr), throwFormatException);
            }
            return ret;
        }

        public void addRegisteredUnit(Unit unit)
        {
            _currentUnitParser.addRegisteredUnit(unit);
        }

        public Unit getRegisteredUnit(string abbr)
        {
            // Lenient lookup: a missing abbreviation gives null instead of an exception.
            return ParseUnit(abbr, null, null, false);
        }

        public Unit[] getCompatibleUnits(Unit u)
        {
            // A null unit gives null, not an empty array.
            if (u == null)
                return null;

            return _currentUnitParser.getCompatibleUnits(u);
        }

        public Unit[] getAllRegisteredUnits()
        {
            return _currentUnitParser.getAllRegisteredUnits();
        }

        public IDictionary<string, Unit> calcRegisteredUnits()
        {
          return _currentUnitParser.calcRegisteredUnits();
        }

        public void addDataType(DataTypeInfo datatype)
        {
            // A second data type with the same name replaces the first.
            _dataTypeRegister[datatype.Name] = datatype;
            // Only a layer that already exists is attached; a layer created later by
            // setCurrentUnitRegistry is not linked to a DataTypeInfo added earlier.
            if (_dataTypesParsers.TryGetValue(datatype.Name, out DataTypeUnitRegister unitRegister))
            {
                datatype.UnitRegister = unitRegister;
            }
        }

        public DataTypeInfo getDataTypeInfo(string name)
        {
            if (_dataTypeRegister.TryGetValue(name, out DataTypeInfo ret))
            {
                return ret;
            }
            return null;
        }

        public IDictionary<string, DataTypeInfo> getDataTypeInfos()
        {
            // Returns the live dictionary, so changes made by a caller alter this registry.
            return _dataTypeRegister;
        }
    }

    /// <summary>
    /// 注册数据类型单位集合
    /// </summary>
    public class DataTypeUnitRegister : IUnitRegistry
    {
        /// <summary>
        /// Fallback consulted when the layer lacks an abbreviation; it may be shared with other
        /// layers.
        /// </summary>
        protected IUnitRegistry _baseRegistry;
        protected IUnitRegistry _dataTypeRegistry;
        public DataTypeUnitRegister(IUnitRegistry baseregistry, IUnitRegistry dataTypeRegistry)
        {
            _baseRegistry = baseregistry;
            _dataTypeRegistry = dataTypeRegistry;
        }
        public void addRegisteredUnit(Unit unit)
        {
            // Additions go only to the layer, leaving the shared base unchanged.
            _dataTypeRegistry.addRegisteredUnit(unit);
        }

        public Unit getRegisteredUnit(string abbr)
        {
            // Checking the layer first lets a layer unit shadow a base unit with the same
            // abbreviation.
            var ret = _dataTypeRegistry.getRegisteredUnit(abbr);
            if(ret == null)
            {
                ret = _baseRegistry.getRegisteredUnit(abbr);
            }
            return ret;
        }

        public Unit[] getAllRegisteredUnits()
        {
            var dict = calcRegisteredUnits();
            var ret = new Unit[dict.Count];
            int n = 0;
            foreach(var item in dict.Values)
            {
                ret[n++] = item;
            }
            return ret;
        }

        public Unit[] getCompatibleUnits(Unit unit)
        {
            var ret = new List<Unit>();
            foreach(var u in calcRegisteredUnits().Values)
            {
                // A unit counts as compatible when a transformation to it exists; a null unit
                // argument would fail here.
                if(unit.GetTransformationTo(u) != null)
                {
                    ret.Add(u);
                }
            }
            return ret.ToArray();
        }

        public IDictionary<string, Unit> calcRegisteredUnits()
        {
            // Copies the base entries, then layer entries overwrite matching keys: base {"a","b"}
            // plus layer {"b","c"} gives three entries, with "b" taken from the layer.
            var ret = new Dictionary<string, Unit>(_baseRegistry.calcRegisteredUnits());
            foreach(var item in _dataTypeRegistry.calcRegisteredUnits())
            {
                ret[item.Key] = item.Value;
            }
            return ret;
        }
    }
}
