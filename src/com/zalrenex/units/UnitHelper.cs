using System.Collections.Generic;
using System;

namespace com.zalrenex.units
{
    /// <summary>
    /// Converts values between a data type's base unit and the unit the user chose through an
    /// IUserUnitsProvider. Config and view helpers are kept apart because the user unit is looked
    /// up per forConfig. A helper re-reads its units and view settings when the provider announces
    /// a change under one of its search names.
    /// </summary>
    public class UnitHelper
    {


        /// <summary>
        /// Used whenever a helper is created without its own provider. It must be set before then,
        /// because the constructor calls into the provider.
        /// </summary>
        public static IUserUnitsProvider DefaultUnitsProvider = null;
        public static ITimezoneProvider DefaultTimezoneProvider = null;


        protected Unit _baseUnit;
        protected Unit _userUnit;

        protected QuantityTransformation _transformationToBase;

        protected QuantityTransformation _transformationToUser;

        /// <summary>
        /// Passed to every user-unit lookup and compared with the flag of UnitChanged, so a helper
        /// reacts only to changes of its own kind.
        /// </summary>
        protected bool _forConfig = true;

        /// <summary>
        /// Both get methods clear this after construction. The constructor sets the base unit while
        /// it is still true, and from then on updateBaseUnit does nothing.
        /// </summary>
        protected bool _canChangeBaseUnit = true;

        protected UnitDefinition _unitDefinition = null;
        protected IUserUnitsProvider _userUnitsProvider;

        protected DataTypeInfo _dataTypeInfo=null;

        protected object _userViewConfig;
        protected object _userViewAxisConfig;



        public static string getUnitStringWithDevice(string device, string unitString)
        {
            if (string.IsNullOrEmpty(device)) return unitString;

            // The qualifier ends at the first ':', and its view search names split at '~'. These
            // characters in the device name are replaced by control characters so they do not act
            // as separators.
            device = device.Replace('~', '\u0001').Replace(':', '\u0002');
            // Device 'D1' with 'T[2]' gives 'D1:T[2]'. Device 'D1' with 'q:T[2]' gives
            // 'D1~q:T[2]', whose qualifier is 'D1~q'.
            if (unitString.Contains(":")) return device + "~" + unitString; //Qualifier already filled: add 1st qualifier
            return device + ":" + unitString;

        }
        /// <summary>
        /// Calculate the unit string from a dataprovider
        /// </summary>
        /// <param name="dp">the dataprovider</param>
        /// <returns>unitstring that can be used to get a unit helper</returns>
        public static string getUnitString(IOneDataProvider dp)
        {
            // An empty string makes get return null, so a missing data provider yields no helper.
            if (dp == null) return "";
            return getUnitStringWithDevice(dp.getDevice(), dp.getDataTypeProbe().ToString());
        }
        /// <summary>
        /// Get a unit helper with a special unit string
        /// </summary>
        /// <param name="unitString">the string that defines a unit</param>
        /// <param name="forConfig">true if the config should be used for the conversions</param>
        /// <returns></returns>
        public static UnitHelper get(string unitString, bool forConfig)
        {
            if (string.IsNullOrEmpty(unitString)) return null;

            UnitDefinition def = UnitDefinition.fromString(unitString);
            if (def != null)
            {
                UnitHelper uh = null;
                // Config and view helpers of the same definition are kept in separate caches,
                // because their user units are looked up separately.
                Dictionary<string, UnitHelper> cache = _cacheConfig;

                if (!forConfig) cache = _cacheView;

                // Keyed by the normalized definition string, so unit strings that parse to the
                // same definition share one helper.
                lock (_cacheLock) { if (cache.TryGetValue(def.ToString(), out uh)) return uh; }
                //Make a local thread lock, to avoid that more than 1 threads create this helper
                lock (_cacheLock)
                {
                    // Checked again inside the lock so that two threads that both missed above
                    // create only one helper.
                    if (cache.TryGetValue(def.ToString(), out uh)) return uh;

                    uh = new UnitHelper(unitString, forConfig, DefaultUnitsProvider);
                    // A cached helper is shared by all callers, so its base unit is frozen once
                    // the constructor has set it.
                    uh._canChangeBaseUnit = false;
                    cache[def.ToString()] = uh;
                    return uh;
                }
            }
            else
                return null;
        }
        /// <summary>
        /// Get a unit helper with a special unit string but NOT cached
        /// </summary>
        /// <param name="unitString">the string that defines a unit</param>
        /// <param name="forConfig">true if the config should be used for the conversions</param>
        /// <param name="userUnitsProvider"></param>
        /// <returns></returns>
        public static UnitHelper get(string unitString, bool forConfig,IUserUnitsProvider userUnitsProvider)
        {
            if (string.IsNullOrEmpty(unitString)) return null;
            UnitDefinition def = UnitDefinition.fromString(unitString);
            if (def != null)
            {
                UnitHelper uh = null;
                // Each call builds a new helper with the given provider. It is frozen like a
                // cached one but never stored.
                uh = new UnitHelper(unitString, forConfig, userUnitsProvider);
                uh._canChangeBaseUnit = false;
                return uh;
            }
            else
                return null;
        }
        /// <summary>
        /// Returns true if this unitstring is parsable : i.e. it is a known datatype or a known datatype with probe.
        /// </summary>
        /// <param name="unitString"></param>
        /// <returns></returns>
        public static bool isGenericUnit(string unitString)
        {
            return (UnitDefinition.fromString(unitString) != null);
        }

        /// <summary>
        /// Structure with description of a UnitHelper
        /// </summary>
        public class UnitDefinition
        {
            /// <summary>
            /// The given string that represents this unit
            /// </summary>
            protected string _givenString;

            /// <summary>
            /// The qualifier
            /// </summary>
            protected string _qualifier;

            /// <summary>
            /// The datatype provider containing the datatype and probe
            /// </summary>
            protected DataTypeProbe _dataTypeProbe;

            /// <summary>
            /// The basic unit that should be used to convert to its base unit
            /// </summary>
            protected Unit _realBaseUnit;

            /// <summary>
            /// The unit/math function on the data
            /// </summary>
            protected string _unitFunction;

            /// <summary>
            /// Built on first request. The definition's fields are set only by the constructor, so
            /// the list stays valid.
            /// </summary>
            protected string[] _unitSearchNames;

            protected string[] _viewConfigSearchNames;
            /// <summary>
            /// Get a unit definition and datatype provider from a special string. Unit strings are defined like
            /// ds<qd>:<dataType>[<probe>]<mathfunction>/<basicunit>
            /// where ds<qd>: is optional => can be used with spaces to add compatibility 
            /// [<probe>] is optional
            /// <mathfunction> is always optional.
            /// </summary>
            /// <param name="unitString"></param>
            /// <returns></returns>
            public static UnitDefinition fromString(string unitString)
            {
                if (string.IsNullOrEmpty(unitString)) return null;

                int pos;
                string qualifier = null;
                Unit realBaseUnit = null;
                // Only the first ':' splits, so the qualifier never contains ':' and everything
                // after it belongs to the rest.
                if ((pos = unitString.IndexOf(':')) >= 0)
                {
                    qualifier = unitString.Substring(0, pos);
                    unitString = unitString.Substring(pos + 1);
                }
                // Searched after the qualifier is cut off, so a '/' inside the qualifier is not
                // taken as the base-unit separator. Example: 'dev:T[2]avg/mV' gives qualifier
                // 'dev', a base unit looked up by 'mV', and the rest 'T[2]avg'.
                if ((pos = unitString.IndexOf('/')) >= 0)
                {
                    realBaseUnit = DataTypeManager.Instance.getGlobalUnit( unitString.Substring(pos + 1));
                    unitString = unitString.Substring(0, pos);
                }
                // Whatever the probe parser leaves after the data type and probe becomes the unit
                // function. A string it rejects makes the whole definition null.
                Doublet<DataTypeProbe, string> dp = DataTypeProbe.fromStringWithExtraText(unitString);
                if (dp == null) return null;
                UnitDefinition def=new UnitDefinition(qualifier,dp.Key, realBaseUnit, dp.Value);
                return def;
            }
            protected UnitDefinition(string qualifier,DataTypeProbe dtp, Unit realBaseUnit, string unitFunction    )
            {
                _qualifier = qualifier;
                _dataTypeProbe = dtp;
                _realBaseUnit = realBaseUnit;
                _unitFunction = unitFunction;

            }
            /// <summary>
            /// Get the qualifier of this def
            /// </summary>
            /// <returns></returns>
            public string getQualifier()
            {
                return _qualifier;
            }
            /// <summary>
            /// Get the datatype provider of this def
            /// </summary>
            /// <returns></returns>
            public DataTypeProbe getDataTypeProbe()
            {
                return _dataTypeProbe;
            }

            /// <summary>
            /// Get the basic unit of this def
            /// </summary>
            /// <returns></returns>
            public Unit getRealBaseUnit()
            {
                return _realBaseUnit;
            }
            /// <summary>
            /// Get the unit function of this def
            /// </summary>
            /// <returns></returns>
            public string getUnitFunction()
            {
                return _unitFunction;
            }
            /// <summary>
            /// The string representation of this item
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // This canonical form is the cache key in get. A negative probe prints as empty
                // brackets, and a dimensionless base unit is left out, so such a definition gets
                // the same key as one without a base unit. Example: qualifier 'dev', type T, probe
                // 2, function 'avg' and no base unit give 'dev:T[2]avg'.
                return (_qualifier!=null ? _qualifier + ":" : "") + _dataTypeProbe.getDataType().ToString() + "[" + (_dataTypeProbe.getProbe() < 0 ? "" : _dataTypeProbe.getProbe().ToString()) + "]" + 
                    (_unitFunction != null ? _unitFunction :"") +
                    (_realBaseUnit != null && _realBaseUnit != Unit.Dimensionless ? "/"+_realBaseUnit?.ToString() : "");

            }
            /// <summary>
            /// All known search names for the unit search algorithm of a unitHelper :
            /// The search algorithm is really simple : check in the returnvalue order:
            /// <dataLayerQualifier>:<dt>[<probe>]<mathfunction>
            /// <dataLayerQualifier>:<dt>[]<mathfunction>
            /// <dataLayerQualifier>:<dt>[<probe>]
            /// <dataLayerQualifier>:<dt>
            /// !!Note and at a dataprovider an unit will search with <no datalayer qualifier>!! : 
            /// <dt>[<probe>]<mathfunction>
            /// <dt>[]<mathfunction>
            /// <dt>[<probe>]
            /// <dt>[]
            /// Items without probe or function are skipped.
            /// The search stops if an item is found otherwise no result is returned.
            /// </summary>
            /// <returns></returns>
            public string[] getUnitSearchNames()
            {
                if (_unitSearchNames == null)
                {
                    _unitSearchNames = getSearchNames(true);
                }
                return _unitSearchNames;
            }
            /// <summary>
            /// All known search names for the view/config search algorithm of a unitHelper
            /// The search algorithm is really simple : check in the returnvalue order:
            /// <dataLayerQualifier>:<dt>[<probe>]<mathfunction>
            /// <dataLayerQualifier>:<dt>[]<mathfunction>
            /// <dataLayerQualifier>:<dt>[<probe>]
            /// <dataLayerQualifier>:<dt>
            /// <dataLayerQualifier>
            /// each part of <dataLayerQualifier> starting at a '~'
            /// !!Note and at a dataprovider an unit will search with <no datalayer qualifier>!! : 
            /// <dt>[<probe>]<mathfunction>
            /// <dt>[]<mathfunction>
            /// <dt>[<probe>]
            /// <dt>[]
            /// Items without probe or function are skipped.
            /// The search stops if an item is found otherwise no result is returned.
            /// </summary>
            public string[] getViewConfigSearchNames()
            {
                if (_viewConfigSearchNames == null)
                {
                    _viewConfigSearchNames = getSearchNames(false);
                }
                return _viewConfigSearchNames;
            }

            /// <summary>
            /// Names run from most to least specific, and callers take the first hit, so order
            /// matters. A negative probe counts as no probe. The qualified part ends in
            /// '&lt;dt&gt;' without brackets, the unqualified part in '&lt;dt&gt;[]'. With
            /// qualifier 'a~b' and both probe and function set, this yields eight unit names or ten
            /// view names.
            /// </summary>
            protected string[] getSearchNames(bool forUnit)
            {
                List<string> sn = new List<string>();
                if (_qualifier != null)
                {
                    if (_dataTypeProbe.getProbe() >= 0 && _unitFunction != null)
                        sn.Add(_qualifier + ":" + _dataTypeProbe.ToString() + _unitFunction);
                    if (_unitFunction != null)
                        sn.Add(_qualifier + ":" + _dataTypeProbe.getDataType().ToString() + "[]" + _unitFunction);
                    if (_dataTypeProbe.getProbe() >= 0)
                        sn.Add(_qualifier + ":" + _dataTypeProbe.ToString());
                    sn.Add(_qualifier + ":" + _dataTypeProbe.getDataType().ToString());
                    if (!forUnit)
                    {
                        sn.Add(_qualifier); //Last item to be checked, not 100% correct, but as ALMS dataprovider does not always give a qualifier, it is necessary to give back a default unit!!
                        // For the view search every tail starting at a '~' after the first
                        // character is added too. Qualifier 'x~y~z' adds 'x~y~z', then '~y~z' and
                        // '~z'. A '~' at index 0 is not split off.
                        int pos = _qualifier.IndexOf('~');
                        while (pos > 0)
                        {
                            sn.Add(_qualifier.Substring(pos));
                            pos = _qualifier.IndexOf('~', pos + 1);
                        }
                    }
                }
                if (_dataTypeProbe.getProbe() >= 0 && _unitFunction != null)
                    sn.Add(_dataTypeProbe.ToString() + _unitFunction);
                if (_unitFunction != null)
                    sn.Add(_dataTypeProbe.getDataType().ToString() + "[]" + _unitFunction);
                if (_dataTypeProbe.getProbe() >= 0)
                    sn.Add(_dataTypeProbe.ToString());
                sn.Add(_dataTypeProbe.getDataType().ToString() + "[]");

                return sn.ToArray();
            }

        }


        /// <summary>
        /// A transaction event for changing the unit of a UnitHelper
        /// </summary>
        public class UnitHelperChangeEvent : System.EventArgs
        {
            protected UnitHelper _unitHelper;
            protected Unit _previousBaseUnit;
            protected Unit _nextBaseUnit;
            protected Unit _previousUserUnit;
            protected Unit _nextUserUnit;
            //Dictionary object that can be used by listeners to link any value to this event
            protected Dictionary<object, object> _dic;

            /// <summary>
            /// Set by update just before AfterUnitChanged is raised. The same object may already
            /// have gone through BeforeUnitChanged.
            /// </summary>
            public bool _isAfterEvent = false;


            /// <summary>
            /// Reads the previous units from the helper, so it must be built before the helper's
            /// fields are replaced, as update does.
            /// </summary>
            public UnitHelperChangeEvent(UnitHelper unitHelper, Unit nextBase,Unit nextUser)
            {
                _unitHelper = unitHelper;
                _previousBaseUnit = unitHelper.getBaseUnit();
                _nextBaseUnit = nextBase;
                _previousUserUnit = unitHelper.getUserUnit();
                _nextUserUnit = nextUser;
            }

            public UnitHelper getHelper()
            {
                return _unitHelper;
            }

            public Unit getPreviousBaseUnit()
            {
                return _previousBaseUnit;
            }
            public Unit getNextBaseUnit()
            {
                return _nextBaseUnit;
            }
            public Unit getPreviousUserUnit()
            {
                return _previousUserUnit;
            }
            public Unit getNextUserUnit()
            {
                return _nextUserUnit;
            }
            /// <summary>
            /// Returns true if this is an After event
            /// </summary>
            /// <returns></returns>
            public bool isAfterEvent()
            {
                return _isAfterEvent;
            }
            /// <summary>
            /// When a BeforeUnitChanged handler exists, the same event object is passed on to
            /// AfterUnitChanged. A value stored here by a before handler can therefore be read back
            /// after the change.
            /// </summary>
            public void setContextValue(object context, object value)
            {
                if (_dic == null)
                    _dic = new Dictionary<object, object>();
                _dic[context] = value;

            }
            public object getContextValue(object context)
            {
                if (_dic == null) return null;
                object o;
                if (_dic.TryGetValue(context, out o)) return o;
                return null;
            }


        }

        /// <summary>
        /// A changed delegate type
        /// </summary>
        public event EventHandler<UnitHelperChangeEvent> BeforeUnitChanged;
        /// <summary>
        /// Raised only by update once a definition is set. During the constructor no handler can be
        /// attached yet.
        /// </summary>
        public event EventHandler<UnitHelperChangeEvent> AfterUnitChanged;

        /// <summary>
        /// Create a UnitHelper
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="forConfig"></param>
        /// <param name="userUnitsProvider"></param>
        public UnitHelper(string unit, bool forConfig, IUserUnitsProvider userUnitsProvider)
        {
            
            // If both this argument and DefaultUnitsProvider are null, the first provider call
            // below fails.
            if (userUnitsProvider == null) userUnitsProvider = DefaultUnitsProvider;
            _userUnitsProvider = userUnitsProvider;
            _forConfig = forConfig;
            // Runs while _canChangeBaseUnit is still true and _unitDefinition is null, so it
            // initializes all unit fields without raising events.
            updateBaseUnit(unit);
            _userUnitsProvider.UnitChanged += _userUnitsProvider_UnitChanged;
            _userUnitsProvider.VisualisationChanged += _userUnitsProvider_VisualisationChanged;
            // Loads the view settings. The unit part normally finds nothing changed here and
            // returns false.
            update();
        }

        private void _userUnitsProvider_VisualisationChanged(object sender, GEventArgs<string> e)
        {
            // Only a change under one of this definition's view search names triggers a reload,
            // and the name must match exactly.
            if (_unitDefinition != null && _unitDefinition.getViewConfigSearchNames() != null && Array.IndexOf(_unitDefinition.getViewConfigSearchNames(), e.Value)>=0)
            {
                updateVis(_dataTypeInfo, _unitDefinition);
            }
        }

        private void _userUnitsProvider_UnitChanged(object sender, GEventArgs2<string, bool> e)
        {
            // Value2 tells config changes from view changes. A helper reloads only for its own
            // kind and only for one of its unit search names.
            if (e.Value2 == _forConfig && _unitDefinition != null && _unitDefinition.getUnitSearchNames()!=null && Array.IndexOf(_unitDefinition.getUnitSearchNames(), e.Value) >= 0)
            {
                update();
            }
        }



        /// <summary>
        /// Update the base unit of this unit helper. This can only be done is the unitHelper is not cached.
        /// 
        /// </summary>
        /// <param name="unitString"></param>
        public bool updateBaseUnit(string unitString)
        {
            // Cached helpers are shared, so their base unit cannot be swapped here.
            if (!_canChangeBaseUnit) return false;

            bool success = false;
            UnitDefinition def = UnitDefinition.fromString(unitString);
            if (def != null)
            {
                // An unknown data type throws instead of leaving the helper without a base unit.
                DataTypeInfo dti = DataTypeManager.getDT ( def.getDataTypeProbe().getDataType());

                if (dti == null)
                    throw new Exception("GetDTError");

                // A base unit given after '/' in the unit string overrides the data type's default
                // unit.
                Unit baseUnit = dti.DefaultUnit;
                if (def.getRealBaseUnit() != null)
                    baseUnit = def.getRealBaseUnit();

                success = update(baseUnit, dti, def);
                return success;

            }
            else
                return false;
        }
        /// <summary>
        /// Update the unit helper with 
        /// </summary>
        /// <returns></returns>
        public bool update()
        {
            // View settings are refreshed first and raise no event. Only the unit part below can
            // raise BeforeUnitChanged and AfterUnitChanged.
            updateVis(_dataTypeInfo, _unitDefinition);
            return update(_baseUnit, _dataTypeInfo, _unitDefinition);
        }
        /// <summary>
        /// Get the user unit for a specific config with a specific unit provider. This will find the user unit for
        /// this def and if this unit does not exist it will return null.
        /// This also allows the caching of UnitHelpers as the returned unit is based on the unit provider and 
        /// not on another state!!
        /// </summary>
        /// <param name="unitProvider"></param>
        /// <param name="def"></param>
        /// <param name="forConfig"></param>
        public static Unit getUserUnit(IUserUnitsProvider unitProvider, UnitDefinition def, bool forConfig)
        {
            // The first search name the provider knows wins. Null makes update fall back to the
            // base unit.
            for (int i = 0; i < def.getUnitSearchNames().Length; i++)
            {
                string searchName = def.getUnitSearchNames()[i];
                Unit u = unitProvider.getUnit(searchName, forConfig,false);
                if (u != null)
                    return u;
            }
            return null;
        }
        /// <summary>
        /// Get the user viewConfig for a specific def with a specific unit provider. If no viewConfig exists
        /// for this def it will return null.
        /// This also allows the caching of UnitHelpers as the returned config is based on the unit provider and 
        /// not on another state!!
        /// </summary>
        /// <param name="unitProvider"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public static object getUserViewConfig(IUserUnitsProvider unitProvider, UnitDefinition def)
        {
            for (int i = 0; i < def.getViewConfigSearchNames().Length; i++)
            {
                string searchName = def.getViewConfigSearchNames()[i];
                object options = unitProvider.getVisualisationOptions(searchName);
                if (options != null)
                    return options;
            }
            return null;
        }
        /// <summary>
        /// Get the user axis viewConfig for a specific def with a specific unit provider. The search names of the
        /// view config are used, prefixed with "AXIS::". If no axis config exists for this def it will return null.
        /// </summary>
        /// <param name="unitProvider"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public static object getUserViewAxisConfig(IUserUnitsProvider unitProvider, UnitDefinition def)
        {
            for (int i = 0; i < def.getViewConfigSearchNames().Length; i++)
            {
                // Example: search name 'dev:T' becomes 'AXIS::dev:T'.
                string searchName = "AXIS::"+def.getViewConfigSearchNames()[i];
                object options = unitProvider.getVisualisationOptions(searchName);
                if (options != null)
                    return options;
            }
            return null;
        }

        protected bool updateVis(DataTypeInfo dti, UnitDefinition unitDef)
        {
            object userViewConfig = getUserViewConfig(_userUnitsProvider, unitDef);
            object userViewAxisConfig = getUserViewAxisConfig(_userUnitsProvider, unitDef);

            // Objects are compared by reference, so a provider that returns a new but equal object
            // counts as a change. The first call, and any call while no axis config is stored,
            // always takes the new values.
            if (_unitDefinition == null || _userViewAxisConfig == null || (userViewConfig != _userViewConfig) || (userViewAxisConfig != _userViewAxisConfig))
            {
                _userViewConfig = userViewConfig;
                _userViewAxisConfig = userViewAxisConfig;
                _unitDefinition = unitDef;
                return true;
            }
            return false;
        }

        protected bool update(Unit baseUnit, DataTypeInfo dti, UnitDefinition unitDef)
        { 
            bool success = false;
            Unit userUnit = getUserUnit(_userUnitsProvider, unitDef, _forConfig);
            if (userUnit == null) userUnit = baseUnit;
            // Units are compared by reference. The same object means no transformation is built
            // and values pass through unchanged.
            bool canConvert = (baseUnit!=userUnit);

            // A change is a new base unit, a new user unit, or a switch between having and not
            // having a transformation.
            if (baseUnit != _baseUnit || userUnit != _userUnit || canConvert != (_transformationToBase!=null))
            {
                success = true;
            }
            // The first call always initializes, even when nothing differs from the empty fields.
            if(_unitDefinition == null |success)
            {
                //Only send previous events if we are allready initialized correctly.

                UnitHelperChangeEvent ev = null;
                bool isUpdate = (_unitDefinition != null);
                // Handlers run synchronously before any field changes. If one throws, the helper
                // keeps its previous units.
                if (isUpdate && BeforeUnitChanged != null)
                {
                    //Send the before event first
                    BeforeUnitChanged(this, ev = new UnitHelperChangeEvent(this, baseUnit, userUnit));
                }
                //Set all up
                _baseUnit = baseUnit;
                _userUnit = userUnit;
                _dataTypeInfo = dti;
                _unitDefinition = unitDef;

                //Stand on the unit so that no transaction fuzz
                if (!canConvert)
                    _userUnit = _baseUnit;

                _transformationToBase = null;
                _transformationToUser = null;
                // Both directions are built together, so hasConvert can test either one.
                if (canConvert)
                {
                    _transformationToBase = _userUnit.GetTransformationTo(_baseUnit);
                    _transformationToUser = _baseUnit.GetTransformationTo(_userUnit);
                }
                if (isUpdate && AfterUnitChanged != null)
                {
                    // Reuses the before event when one was raised, so context values set by a
                    // before handler carry over.
                    if (ev == null) ev = new UnitHelperChangeEvent(this, baseUnit, userUnit);
                    //Send the after event
                    ev._isAfterEvent = true;
                    AfterUnitChanged(this, ev);
                }
                return true;
            }
            else
                return false;


        }

        public Unit getBaseUnit()
        {
            return _baseUnit;
        }
        public Unit getUserUnit()
        {
            return _userUnit;
        }
        /// <summary>
        /// Get the User ViewConfig
        /// </summary>
        /// <returns></returns>
        public object getUserViewConfig()
        {
            return _userViewConfig;
        }
        /// <summary>
        /// Get the User axis ViewConfig
        /// </summary>
        /// <returns></returns>
        public object getUserViewAxisConfig()
        {
            return _userViewAxisConfig;
        }

        /// <summary>
        /// Get the unit-string representation in the user unit. This is normally the visualisation of a unit.
        /// </summary>
        /// <returns></returns>
        public string getUserUnitString()
        {
            // Falls back from the user unit to the base unit, and to the definition string only
            // when neither is set. A dimensionless unit shows as an empty string.
            if (_userUnit != null)
            {
                if (_userUnit == Unit.Dimensionless) return "";
                return _userUnit.Abbreviation;
            }
            else if (_baseUnit != null)
            {
                if (_baseUnit == Unit.Dimensionless) return "";
                return _baseUnit.Abbreviation;
            }
            else
                return _unitDefinition.ToString();
        }
        /// <summary>
        /// Get the unit definition used
        /// </summary>
        /// <returns></returns>
        public UnitDefinition getUnitDefinition()
        {
            return _unitDefinition;
        }
        /// <summary>
        /// Get the datatype info
        /// </summary>
        /// <returns></returns>
        public DataTypeInfo getDataTypeInfo()
        {
            // Taken from the definition's probe, not from the DataTypeInfo that updateBaseUnit
            // looked up.
            if (_unitDefinition != null && _unitDefinition.getDataTypeProbe() != null)
                return _unitDefinition.getDataTypeProbe().getDataTypeInfo();
            return null;
        }
        /// <summary>
        /// Returns true if this has convert to user. IMPORTANT!!!! This means nomore than returning wheter or not the
        /// unit is the base unit is in both cases the same... like ohm = ohm
        /// </summary>
        /// <returns></returns>
        public bool hasConvert()
        {
            // True when the user unit is a different Unit object from the base unit.
            return _transformationToBase != null;
        }
        /// <summary>
        /// Convert an object from the base unit to the user unit. If the value is a string, exact double number 
        /// conversions are used, to avoid that small number conversions can cause dirty strings.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object convertToUser(object value)
        {
            // Without a transformation the value is returned as given, of any type, even a string.
            // With one, strings are parsed and the result is a boxed double; types not listed
            // here, such as long or bool, yield null.
            if (_transformationToUser == null) return value;
            if (value is string) return convertToUser(StringUtilities.getDoubleValue((string)value));
            if (value is double) return convertToUser((double)value);
            if (value is int) return convertToUser((double)((int)value));
            if (value is float) return convertToUser((double)((float)value));
            if (value is decimal) return convertToUser((double)((decimal)value));
            return null;
        }
        /// <summary>
        /// Convert a double value from the base unit to the user unit
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public double convertToUser(double value)
        {
            if (_transformationToUser == null) return value;
            return _transformationToUser.Transform(value);
        }
        /// <summary>
        /// Convert an object from the user unit to the base unit. If the value is a string, exact double number 
        /// conversions are used, to avoid that small number conversions can cause dirty strings.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public object convertFromUser(object value)
        {
            // Same rules as convertToUser. The value passes through untouched when no
            // transformation exists; otherwise unlisted types yield null.
            if (_transformationToBase == null) return value;
            if (value is string) return convertFromUser(StringUtilities.getDoubleValue((string)value));
            if (value is double) return convertFromUser((double)value);
            if (value is int) return convertFromUser((double)((int)value));
            if (value is float) return convertFromUser((double)((float)value));
            if (value is decimal) return convertFromUser((double)((decimal)value));
            return null;
        }
        /// <summary>
        /// Convert a double value from the user unit to the base unit
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public double convertFromUser(double value)
        {
            if (_transformationToBase == null) return value;
            return _transformationToBase.Transform(value);
        }
        /// <summary>
        /// Get the transformation used to transform the USER value to the BASE value
        /// </summary>
        /// <returns></returns>
        public QuantityTransformation getTransformationToBase()
        {
            return _transformationToBase;
        }
        /// <summary>
        /// Get the transformation to transform the BASE value to the USER value
        /// </summary>
        /// <returns></returns>
        public QuantityTransformation getTransformationToUser()
        {
            return _transformationToUser;
        }
        /// <summary>
        /// Return true if this helper is for config
        /// </summary>
        /// <returns></returns>
        public bool IsForConfig()
        {
            return _forConfig;
        }

        /// <summary>
        /// Thread lock
        /// </summary>
        public static object _cacheLock = new object();

        /// <summary>
        /// Fast access for global units using the string as index
        /// </summary>
        public static Dictionary<string, UnitHelper> _cacheConfig = new Dictionary<string, UnitHelper>();
        /// <summary>
        /// Fast access for global units using the string as index
        /// </summary>
        public static Dictionary<string, UnitHelper> _cacheView = new Dictionary<string, UnitHelper>();


    }
}
