/*
 * Turns data types and units into display strings through a resource manager, and resolves import
 * numbers, DataTypes values and unit abbreviations into DataTypeInfo and Unit objects. A single
 * instance, built when the type is first used, loads the unit parser, the unit library and the
 * resources in LoadDataTypes. It then indexes every import info of every parsed data type by id in
 * _dataTypesByNum. The static helpers all go through Instance: convertDataType maps an enum value
 * to an import number, and convertToDataType builds a cached reverse map from those same lookups.
 * A forced reload rebuilds the index and clears the reverse cache, so both follow the parser.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using com.zalrenex.resource;
using com.zalrenex.units;

using System.Resources;

using System.Diagnostics;
using System.Text;

namespace com.zalrenex.units
{
	/// <summary>
    ///  This class is capable of manage dataType logic and translation.
    /// </summary>
    public class DataTypeManager : ITranslationProvider
    {
        #region singleton
        public static DataTypeManager Instance {
            get {
                // _instance is assigned by a static field initializer, so the first access to the
                // type runs the private constructor and a full LoadDataTypes(true) before this
                // getter returns.
                return _instance;
            }
        }
        #endregion

        #region findDataTypeTranslation
        public string getTranslation(DataTypeInfo datatype, CultureInfo culture) {
            return this.getTranslation(datatype, culture, false);
        }

        public string getTranslation(DataTypeInfo.DataTypeImportInfo datatypeImport, CultureInfo culture, bool withUnit, bool withId)
        {
            // The inner call returns null only when the import has no DataType, so the id suffix
            // is never added to a null result; for example import 12 with withId gives "Name
            // [12]".
            string translation = this.getTranslation(datatypeImport.DataType, culture, withUnit);
            if (withId && translation != null) {
                translation = translation + " [" + datatypeImport.Id.ToString() + "]";
            }
            return translation;
        }
        
        /// <summary>
        /// Return the dataType translation
        /// </summary>
        /// <param name="datatype">The datatype.</param>
        /// <param name="culture">The culture.</param>
        /// <param name="withUnit">if set to <c>true</c> [with unit].</param>
        /// <returns></returns>
        public string getTranslation(DataTypeInfo datatype, CultureInfo culture, bool withUnit) {
            // A null data type gives null, but a missing resource entry does not: it falls back to
            // the raw Name, so callers get a non-empty label for any known type.
            if (datatype == null) {
                return null;
            }
            string translation = null;
            if (culture == null) {
                culture = Thread.CurrentThread.CurrentUICulture;
            }
            if (this._resourceManager != null) {
                // Resource keys are "datatype." plus the exact Name; a lookup that returns null or
                // an empty string counts as missing.
                translation = this._resourceManager.GetString("datatype." + datatype.Name, culture);
            }
            if (string.IsNullOrEmpty(translation)) {
                translation = datatype.Name;
            }

            // The abbreviation is appended only for a real unit. Dimensionless is excluded, so a
            // type whose default unit is Dimensionless shows just its name, while a type named
            // "Voltage" with unit abbreviation "V" and no resource gives "Voltage (V)".
            if (withUnit && datatype.DefaultUnit != null && datatype.DefaultUnit != Unit.Dimensionless) {
                translation = translation + " (" + datatype.DefaultUnit.Abbreviation + ")";
            }
            return translation;
        }

        public string[] getFlagsTranslation(DataTypeInfo datatype, CultureInfo culture) {
            if (datatype == null) {
                return null;
            }
            List<string> ft = new List<string>();
            if (culture == null) {
                culture = Thread.CurrentThread.CurrentUICulture;
            }
            // Flag labels are read from consecutive keys "datatype.Name.0" up to ".31", and the
            // scan stops at the first gap. If .0 and .2 exist but .1 does not, only the .0 label
            // is returned.
            for (int i = 0; i < 32; i++) {
                string t = null;
                if (this._resourceManager != null) {
                    t = this._resourceManager.GetString("datatype." + datatype.Name + "." + i.ToString(), culture);
                }
                if (string.IsNullOrEmpty(t)) {
                    break;
                }
                ft.Add(t);
            }
            // An empty result becomes null rather than an empty array, including when no resource
            // manager is loaded.
            if (ft.Count == 0) {
                return null;
            }
            return ft.ToArray();
        }

        /// <summary>
        /// Return the Unit translation
        /// </summary>
        /// <param name="unit">The datatype.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>translation</returns>
        public string getTranslation(Unit unit, CultureInfo culture) {
            if (unit == null) {
                return null;
            }
            string translation = null;
            if (culture == null) {
                culture = Thread.CurrentThread.CurrentUICulture;
            }
            if (this._resourceManager != null) {
                translation = this._resourceManager.GetString("unit." + unit.Name, culture);
            }
            if (string.IsNullOrEmpty(translation)) {
                // Unlike the data type overloads, a missing unit translation returns the unit's
                // Name directly.
                return unit.Name;
            }
            return translation;
        }

        public string getTranslation(string key, CultureInfo culture)
        {
            if (culture == null) {
                culture = Thread.CurrentThread.CurrentUICulture;
            }
                // Only keys in the form "dt.[wu.|wid.]...digits" are handled. Any other key, or a
                // number with no matching import, yields null.
                if (key != null && key.StartsWith("dt."))
                {
                    key = key.Substring(3);
                    bool withUnit = false;
                    bool withId = false;
                    // The option prefixes may appear in any order and may repeat. "dt.wid.wu.12"
                    // sets both flags and leaves "12". A key such as "dt.wx.12" breaks out of the
                    // loop with "wx.12", which is not all digits.
                    while (key.Length > 0 && key[0] == 'w')
                    {
                        if (key.StartsWith("wu.", StringComparison.Ordinal))
                        {
                            withUnit = true;
                            key = key.Substring(3);
                        }
                        else if (key.StartsWith("wid.", StringComparison.Ordinal))
                        {
                            withId = true;
                            key = key.Substring(4);
                        }
                        else
                        {
                            break;
                        }
                    }
                    // Only a non-negative result from isAllDigit is used as the import number;
                    // anything else falls through to null.
                    int dtNum = StringUtilities.isAllDigit(key, 0, key.Length);
                    if (dtNum >= 0)
                    {
                        DataTypeInfo.DataTypeImportInfo dt = this.getDataTypeImport(dtNum);
                        if (dt != null)
                        {
                            return getTranslation(dt, culture, withUnit, withId);
                        }
                    }
                }

                return null;
        }

        public IEnumerable<DataTypeInfo> getAllDataTypes()
        {
            return this._dataTypeParser.getDataTypeInfos().Values;
        }

        public static bool isSameDT(int importNum, DataTypes dt) {
            DataTypeInfo di1 = DataTypeManager.getDT(importNum);
            if (di1 == null) {
                return false;
            }
            DataTypeInfo di2 = DataTypeManager.getDT(dt);
            if (di2 == null) {
                return false;
            }
            // Two numbers count as the same data type when their DataTypeInfo objects share a base
            // id, so distinct import numbers of one type compare equal. An unknown number on
            // either side gives false.
            return di1.getBaseId() == di2.getBaseId();
        }

        public static int getbaseDT(int importNum) {
            DataTypeInfo di1 = Instance.getDataType(importNum);
            if (di1 == null) {
                // An unknown number is returned unchanged here, whereas getDTId returns -1 for the
                // same case.
                return importNum;
            }
            return di1.getBaseId();
        }

        public static DataTypeInfo getDT(string dataType) {
            return Instance.getDataType(dataType);
        }

        public DataTypeInfo getDataType(string dataType) {
            return this._dataTypeParser.getDataTypeInfo(dataType);
        }

        public static DataTypeInfo getDT(int importNum) {
            return Instance.getDataType(importNum);
        }
        public static DataTypeInfo getDT(DataTypes dt) {
            // Goes through the fixed enum-to-number table. Base becomes -1 and unlisted values
            // become 255, and either may find no import and give null.
            return Instance.getDataType(convertDataType(dt));
        }

        public static int getDTId(string dataType) {
            DataTypeInfo dti = DataTypeManager.getDT(dataType);
            if (dti == null) {
                return -1;
            }
            return dti.getBaseId();
        }

        public static int getDTId(int importNum) {
            DataTypeInfo dti = DataTypeManager.getDT(importNum);
            if (dti == null) {
                return -1;
            }
            return dti.getBaseId();
        }

        public static int getDTId(DataTypes dt) {
            DataTypeInfo dti = DataTypeManager.getDT(dt);
            if (dti == null) {
                return -1;
            }
            return dti.getBaseId();
        }

        public DataTypeInfo getDataType(int importNum) {
            DataTypeInfo.DataTypeImportInfo dti = null;
            // Builds the import-number index on first use; later calls reuse it until a forced
            // reload.
            CreateDataTypesByNumDic(false);

            if (this._dataTypesByNum.TryGetValue(importNum, out dti)) {
                return dti.DataType;
            }
            return null;
        }
        
        public DataTypeInfo.DataTypeImportInfo getDataTypeImport(int importNum) {
            DataTypeInfo.DataTypeImportInfo dti = null;
            CreateDataTypesByNumDic(false);
            if (this._dataTypesByNum.TryGetValue(importNum, out dti))
            {
                return dti;
            }
            return null;
        }

        private void CreateDataTypesByNumDic(bool force) {
            // The non-short-circuit | evaluates both operands; the map is rebuilt when it is
            // absent or when force is set.
            if (this._dataTypesByNum == null | force) {
                // Clearing the static reverse map here makes convertToDataType rebuild it from the
                // new index on its next call.
                DataTypeManager._inverseDataTypeDic = null;
                this._dataTypesByNum = new Dictionary<int, DataTypeInfo.DataTypeImportInfo>();
                foreach (DataTypeInfo dataType in this._dataTypeParser.getDataTypeInfos().Values) {
                    foreach (DataTypeInfo.DataTypeImportInfo importInfo in dataType.ImportInfos.Values) {
                        // Import ids are assumed unique across data types; if two share an id, the
                        // one enumerated last overwrites the earlier entry.
                        this._dataTypesByNum[importInfo.Id] = importInfo;
                    }
                }
            }
        }

        #region convertDataType
        /// <summary>
        /// Cache from import number to DataTypes value. It is filled lazily by convertToDataType
        /// and reset whenever the import index is rebuilt.
        /// </summary>
        private static Dictionary<int, DataTypes> _inverseDataTypeDic;

        public static DataTypes convertToDataType(int importNum) {
            if (DataTypeManager._inverseDataTypeDic == null) {
                Dictionary<int, DataTypes> dic = new Dictionary<int, DataTypes>();
                // Each enum value except Base and Other is resolved to its DataTypeInfo, and every
                // import id of that info is mapped back to the value. All variants of one type
                // therefore map to the same enum member, and if two members resolve to the same
                // info, the later one in enum order wins.
                foreach (DataTypes dt in Enum.GetValues(typeof(DataTypes))) {
                    switch (dt) {
                        case DataTypes.Base:
                            break;
                        case DataTypes.Other:
                            // DT not yet established
                            break;
                        default:
                            DataTypeInfo dti = DataTypeManager.getDT(dt);
                            if (dti != null) {
                                foreach (int importId in dti.ImportInfos.Keys) {
                                    dic[importId] = dt;
                                }
                            }
                            break;
                    }
                }
                // An empty map is not cached, so the build is retried on the next call, for
                // example when data types were not yet loaded.
                if (dic.Count > 0) {
                    DataTypeManager._inverseDataTypeDic = dic;
                }
            }
            // The map is built before this check, so even a negative number triggers the first
            // build; negatives always map to Base.
            if (importNum < 0) {
                return DataTypes.Base;
            }
            if (DataTypeManager._inverseDataTypeDic == null) {
                return DataTypes.Other;
            }
            DataTypes t;
            if (DataTypeManager._inverseDataTypeDic.TryGetValue(importNum, out t)) {
                return t;
            }
            return DataTypes.Other;
        }

        /// <summary>
        /// Fixed mapping from enum member to import number. Base maps to -1, matching
        /// convertToDataType's treatment of negatives, and members not listed fall to 255.
        /// </summary>
        public static int convertDataType(DataTypes dt) {
            switch (dt) {
                case DataTypes.Base:
                    return -1;
                case DataTypes.InternTemperature:
                    return 11;
                case DataTypes.MeasureTemperature:
                    return 12;
                case DataTypes.DataTemperature:
                    return 13;
                case DataTypes.Height:
                    return 14;
                case DataTypes.Overflow:
                    return 20;
                case DataTypes.Door:
                    return 0;
                case DataTypes.Voltage:
                    return 5;
                case DataTypes.Current:
                    return 8;
                case DataTypes.Frame:
                    return 65;
                case DataTypes.Distance:
                    return 36;
                case DataTypes.Memory:
                    return 16;
                case DataTypes.Gsm_Rssi:
                    return 17;
                case DataTypes.Rf_Rssi:
                    return 18;
                case DataTypes.Date:
                    return 19;
                case DataTypes.Counter:
                    return 22;
                case DataTypes.Debug:
                    return 2;
                case DataTypes.CapacitiveSaturation:
                    return 23;
                case DataTypes.Speed:
                    return 24;
                case DataTypes.SignalQuality:
                    return 25;
                case DataTypes.Conductivity:
                    return 26;
                case DataTypes.Salinity:
                    return 27;
                case DataTypes.DissolvedOxygenSaturation:
                    return 28;
                case DataTypes.DissolvedOxygen:
                    return 29;
                case DataTypes.PH:
                    return 30;
                case DataTypes.Redox:
                    return 31;
                case DataTypes.FNUTurbidity:
                    return 32;
                case DataTypes.Turbidity:
                    return 33;
                case DataTypes.FlowRate:
                    return 34;
                case DataTypes.Pressure:
                    return 37;
                case DataTypes.Precipitation:
                    return 35;
                case DataTypes.Concentration:
                    return 38;
                case DataTypes.Volume:
                    return 39;
                case DataTypes.Duration:
                    return 40;
                case DataTypes.ZalrenexId:
                    return 64;
                case DataTypes.SAMPLE:
                    return 66;
                case DataTypes.CALCULATED_ECHO_POSITION:
                    return 70;
                case DataTypes.FORMATTED_EDGE_DISTANCE:
                    return 71;
                default:
                    return 255;
            }
        }
        #endregion

        #region getUnit
        public Unit getUnit(DataTypeInfo dti, string abbreviation) {
            // When the data type has its own unit register, only that register is consulted. A
            // failed lookup there returns its result without falling back to the global parser.
            if (dti != null && dti.UnitRegister != null) {
                return dti.UnitRegister.getRegisteredUnit(abbreviation);
            }
            return this.getGlobalUnit(abbreviation);
        }

        public Unit getUnit(int dataType, string abbreviation) {
            DataTypeInfo dti = DataTypeManager.getDT(dataType);
            if (dti != null && dti.UnitRegister != null) {
                return dti.UnitRegister.getRegisteredUnit(abbreviation);
            }
            return this.getGlobalUnit(abbreviation);
        }

        public Unit getGlobalUnit(string abbreviation) {
            // Returns null until LoadDataTypes has created the parser.
            if (this._unitParser == null) {
                return null;
            }
            return this._unitParser.ParseUnit(abbreviation, null, null, false);
        }

        public IUnitParser getGlobalUnitParser()
        {
            return this._unitParser;
        }
        #endregion

        #endregion

        #region resourceManager stuff
        private ResourceManager _resourceManager;

        protected ComposedUnitParser _unitParser;
        #endregion

        #region Private constructor
        private DataTypeManager() {
            // Loading happens eagerly here, so every path through Instance sees a parser and an
            // import index.
            this.LoadDataTypes(true);
        }
        #endregion

        /// <summary>
        /// This initializer runs before the constructor body, so LoadDataTypes can pass the parser
        /// to the unit parser factory.
        /// </summary>
        private DataTypeUnitParser _dataTypeParser = new DataTypeUnitParser();

        private Dictionary<int, DataTypeInfo.DataTypeImportInfo> _dataTypesByNum;

        private static DataTypeManager _instance = new DataTypeManager();

        public void LoadDataTypes(bool force)
        {
            // Without force, a second call is a no-op once the parser exists; force replaces the
            // parser, the unit library, the resources and the index together.
            if (this._unitParser == null | force) {
                this._unitParser = ComposedUnitParser.NewDefaultUnitParser(this._dataTypeParser);

                string file = Path.Combine(LocalDirectory.getApplicationDataPath(), "units.xml");
                XmlUnitLibrary lib = null;
                if (File.Exists(file)) {
                    try {
                        // A units.xml in the application data directory takes precedence. Any
                        // exception while reading or loading it is traced and replaced by the
                        // built-in default library.
                        lib = new XmlUnitLibrary(File.OpenRead(file));
                        lib.LoadTo(this._unitParser.GetUnitRegistry(), this._unitParser);
                    }
                    catch (Exception e) {
                        Trace.TraceError("Impossible to read units file, use default file : {0}\n{1}", e.Message, e);
                        lib = null;
                    }
                }
                if (lib == null) {
                    lib = XmlUnitLibrary.NewDefaultLibrary();
                    lib.LoadTo(this._unitParser.GetUnitRegistry(), this._unitParser);
                }

                file = Path.Combine(LocalDirectory.getApplicationDataPath(), "units-.ini");
                // The presence of units-.ini in the application data directory selects that
                // directory as the resource source; otherwise the embedded com.zalrenex.units
                // resources are used.
                if (File.Exists(file))
                {
                    // file found so load it
                    this._resourceManager = SimpleResourceManager.get("units", LocalDirectory.getApplicationDataPath(), true);
                }
                else {
                    this._resourceManager = SimpleResourceManager.get("units", "res:com.zalrenex.units", true);
                }
                // Forced rebuild of the import index, which also clears the reverse enum cache, so
                // lookups follow the data types of the new parser.
                CreateDataTypesByNumDic(true);
            }
        }

        public ResourceManager getResourceManager() {
            return this._resourceManager;
        }
    }
}
