/*
 * Describes one configurable field: its type, its limits, its tags, its enumeration and its null
 * and default values. setTypeName turns a type name into a ConfigType and keeps any limits or data
 * id that the name implies in _tmin, _tmax and _dataId. updateFromType then merges those into the
 * FBase-keyed element map and switches the value parameters to numeric or string mode. It needs
 * _dotNetType, so setTypeName (or updateVirtual) must run first. applyMainValueConstraints uses
 * the merged parameters to convert, clamp, truncate and enum-match a value, then falls back to
 * null, enum or default values. updateVirtual layers an instance on another one, sharing its tags
 * and its Infos.
 */
using com.zalrenex.parser;
using System;
using System.Collections.Generic;
using com.zalrenex.units;

namespace com.zalrenex.wijilib.config
{
	/// <summary>
	/// The _elements map written by the set overrides, and the _base link assigned in
	/// updateVirtual, come from ParamsInfosMap.
	/// </summary>
	public class BaseFieldInfo : ParamsInfosMap, IBaseFieldInfo
	{
		// Type names given by the block readers to lists, groups and fields without a type.
		public const string TYPE_LIST = "list";
		public const string TYPE_GROUP = "group";
		public const string TYPE_GENERIC = "generic";

		/// <summary>
		/// One parser is shared by every instance; each constructor passes it to the base class.
		/// </summary>
		public static MathParser mathParser;
        /// <summary>
        /// Tags are created lazily by addTag, setTags or updateVirtual, so null means no tag has
        /// been added yet.
        /// </summary>
        protected TagsMap _tags;

        /// <summary>
        /// Holds the lower-cased name last passed to setTypeName, and stays null until then;
        /// updateVirtual copies the base's type only while this is null.
        /// </summary>
        protected string _typeName;
        protected ConfigType _type;
        protected Type _dotNetType;
        /// <summary>
        /// Limits implied by the type name; they stay outside _elements until updateFromType merges
        /// them with any explicit minimum or maximum.
        /// </summary>
        protected FieldParamInfoDouble _tmin;
        protected FieldParamInfoDouble _tmax;
        /// <summary>
        /// Data id cut from compact type names such as "s0..." or "sb..."; updateFromType stores it
        /// only when no explicit dataId exists.
        /// </summary>
        protected FieldParamInfoString _dataId;
        /// <summary>
        /// Name, version and translated name; after updateVirtual this object is the one the base
        /// uses.
        /// </summary>
        protected Infos _baseInfos;

		static BaseFieldInfo() {
			mathParser = new MathParser();
            // The default infix operators are copied into a new list owned by the shared parser.
            mathParser._operators = new List<MathInfo>(MathParser.getDefaultInfixOperators());
		}

        public BaseFieldInfo(string name) : base(null, mathParser)
        {
            _baseInfos = new Infos(name);
		}

		/// <summary>
		/// A fresh instance has no tags or type of its own, so updateVirtual copies everything it
		/// can from the given config.
		/// </summary>
		public BaseFieldInfo(BaseFieldInfo realConfigInfo) : base(null, mathParser)
		{
			updateVirtual(realConfigInfo);
		}
	
		

		/// <summary>
		/// If this field has tags, they get the real config's tags as their base; if not, an empty
		/// TagsMap is created to hold that base. The type is copied only when no type name was set
		/// here, so a type set before this call wins. _base and _baseInfos are always replaced.
		/// </summary>
		public virtual void updateVirtual(BaseFieldInfo realConfigInfo) {
			if (_tags != null) {
				if(realConfigInfo._tags != null)
					_tags.setBase(realConfigInfo._tags);
			} else {
				if (realConfigInfo._tags != null) {
					_tags = new TagsMap(null, getMathParser());
					_tags.setBase(realConfigInfo._tags);
				}
			}
			if (_typeName == null) {
				_typeName = realConfigInfo._typeName;
				_type = realConfigInfo._type;
				_dotNetType = realConfigInfo._dotNetType;
			}
			_base = realConfigInfo;
			_baseInfos = realConfigInfo._baseInfos;
        }

		public void setTypeName(string type) {
            // The type name is lower-cased before matching, so "Integer" and "INTEGER" behave the
            // same; a null type throws on ToLower.
            string s = type.ToLower();
            if(s.Equals("char")) {
				_type = ConfigType.charType;
			} else if (s.Equals("class")) {
				_type = ConfigType.fileC;
			} else if (s.Equals("byte")) {
				_type = ConfigType.byteType;
			} else if (s.Equals("enumtype")) {
				_type = ConfigType.indexEnumType;
			} else if (s.Equals("boolencoded")) {
				_type = ConfigType.booleanEncode;
			} else if (s.Equals("datetime")) {
				_type = ConfigType.dateTime;
			} else if (s.Equals("boolean")) {
				_type = ConfigType.boolType;
			} else if (s.Equals("datarangelength")) {
				_type = ConfigType.dataRangeLength;
			} else if (s.Equals("timelength")) {
				_type = ConfigType.timeLength;
			} else if (s.Equals("timerangelength")) {
				_type = ConfigType.timeRangeLength;
			} else if (s.Equals("formatted_string")) {
				_type = ConfigType.enumType;
                // A formatted string becomes enumType carrying a "format" tag of "char".
                addTag("format", "char");
			} else if (s.Equals("string")) {
				_type = ConfigType.stringType;
			} else if (s.Equals("integer")) {
				_type = ConfigType.intType;
				// Explicit "integer" and "double" get their .NET type's full range as implicit
				// limits.
				_tmin = new FieldParamInfoDouble(this, FBase.minimum, int.MinValue);
				_tmax = new FieldParamInfoDouble(this, FBase.maximum, int.MaxValue);
			} else if (s.Equals("double")) {
				_type = ConfigType.floatType;
				_tmin = new FieldParamInfoDouble(this, FBase.minimum, double.MinValue);
				_tmax = new FieldParamInfoDouble(this, FBase.maximum, double.MaxValue);
			} else if (s.Equals("longdate")) {
				_type = ConfigType.longDate;
			} else if (s.Equals("shortdate")) {
				_type = ConfigType.shortDate;
			} else if (s.Equals("datalength")) {
				_type = ConfigType.dataLength;
			} else if (s.StartsWith("enum")) {
				_type = ConfigType.enumeration;
			} else if (s.Equals("file")) {
				_type = ConfigType.fileType;
			} else if (s.Equals("filec") || s.Equals("filej") || s.Equals("jar") || s.Equals("exe")) {
				_type = ConfigType.boolType;
				set(FBase.defaultValue, true);
			} else if (s.Equals("input")) {
				_type = ConfigType.inputType;
			} else if (s.Equals("output")) {
				_type = ConfigType.outputType;
			} else if (s.Equals(TYPE_LIST)) {
				_type = ConfigType.listType;
			} else if (s.Equals("cron")) {
				_type = ConfigType.cronType;
			} else if (s.Equals("command")) {
				_type = ConfigType.command;
			} else if (s.Equals("timezone")) {
				_type = ConfigType.timezoneType;
			} else if (s.Equals("binfile")) {
				_type = ConfigType.binFileType;
			} else if (s.Equals("report")) {
				_type = ConfigType.Report;
			} else if (s.Equals("certificatemanagement")) {
				_type = ConfigType.CertificateManagement;
			} else if(s.Length>1) {
				double max = double.NaN;
				double min = double.NaN;
				// The character right after "sb" is skipped: "sb_abc" gives the data id "abc",
				// while "sb_" gives none.
				if(s.StartsWith("sb")) {
					_type = ConfigType.boolType;
                    if (s.Length > 3)
                    {
                        _dataId = new FieldParamInfoString(this, FBase.dataId, s.Substring(3));
                    }
                }
                else if (s.StartsWith("s0")) {
                    // A byte-sized integer from 0 to 255; the data id starts right after the
                    // prefix, so "s0abc" gives "abc". updateFromType adds null and default
                    // handling only for this "s0" prefix.
                    _type = ConfigType.intType;
                    min = 0;
                    max = 255;
                    if (s.Length > 2)
                    {
                        _dataId = new FieldParamInfoString(this, FBase.dataId, s.Substring(2));
                    }
                }
                else if (s.StartsWith("v0"))
                {
                    _type = ConfigType.intType;
                    min = 0;
                    max = 255;
                    if (s.Length > 2)
                    {
                        _dataId = new FieldParamInfoString(this, FBase.dataId, s.Substring(2));
                    }
                }
				else if(s.StartsWith("pb")) {
					_type = ConfigType.boolType;
                    if (s.Length > 3)
                    {
                        _dataId = new FieldParamInfoString(this, FBase.dataId, s.Substring(3));
                    }
                }
				else {
					// A number found in the name gives a maximum length for strings and a bit
					// width for integers and floats.
					int? number = StringUtilities.getIntValue(s);
					// "string40" or "t40" makes a string with maximum length 40; without a number,
					// max stays NaN and no length limit is created.
					if(s.StartsWith("string") || s[0] == 't') {
						_type = ConfigType.stringType;
						if(number != null)
							max = (double)number;
					} else if (s[0] == 'i' || s[0] == 's') {
						// Signed width n gives max 2^(n-1)-1 and min -max-1. For example, "i16"
						// gives -32768..32767, and a name with no number uses 32 bits.
						_type = ConfigType.intType;
						if(number == null) {
							number = 32;
						}
						if (number != null) {
							max = System.Math.Pow(2, (int)number - 1) - 1;
							min = -max - 1;
						}
					} else if (s[0] == 'u') {
						// Unsigned width n gives 0..2^n-1. For example, "u8" gives 0..255, and no
						// number gives 0..4294967295.
						_type = ConfigType.intType;
						if(number == null) {
							number = 32;
						}
						if (number != null) {
							max = System.Math.Pow(2, (int)number) - 1;
							min = 0;
                            _typeName = s;
                        }
					} else if (s[0] == 'b') {
						_type = ConfigType.boolType;
					} else if (s[0] == 'f') {
						_type = ConfigType.floatType;

						// "f16" uses the half-precision limit of ±65504; any other float name gets
						// the full double range.
						if(number != null && (int)number == 16) {
							max = 65504;
							min = -max;
						}
						else {
							max = double.MaxValue;
							min = double.MinValue; 
						}
						if(number != null)
                            _typeName = s;
                    } else {
                        // Any other leading letter gives a boolean with no limits.
                        _type = ConfigType.boolType;
                    }
                }
				
				// NaN means no limit, so only limits derived above produce _tmin or _tmax.
				if(!double.IsNaN(min))
					_tmin = new FieldParamInfoDouble(this, FBase.minimum, min);
				if(!double.IsNaN(max))
                    _tmax = new FieldParamInfoDouble(this, FBase.maximum, max);
			} else {
                _type = ConfigType.boolType;
            }
			// The lower-cased name always ends up as _typeName, whichever branch ran.
			_typeName = s; 
			// Set after _type so that isInDouble sees the new type.
			_dotNetType = isInDouble() ? typeof(double) : typeof(string);
		}

		public object transformFieldValue(FBase type, object value, IContext context)
		{
			// When the parameter is set, its computed value replaces the given value. The result
			// is then converted to the parameter's base type, and a failed conversion gives null.
			if(has(type))
				return updateValueType(type.baseType(), get(type, context), true);
			return updateValueType(type.baseType(), value, true);
		}

		public double getMinimum(IContext context)
		{
			return getd(FBase.minimum, context);
		}

		public double getMaximum(IContext context)
		{
			return getd(FBase.maximum, context);
		}


		/// <summary>
		/// Turns a raw value into one the field accepts. DError counts as no value. A calcValue
		/// replaces the input when doCalc is true. The value is converted to _type, then clamped
		/// for numeric fields or truncated for string fields, then matched against the enumeration.
		/// Any value that fails becomes null, enum-first, nullValue, default or DError, in that
		/// order of checks below.
		/// </summary>
		public object applyMainValueConstraints(object value, IContext context, bool doCalc)
		{
			object[] values = null;
			if(value == DError.Instance)
				value = null;

			if(has(FBase.calcValue) && doCalc)
				value = getCalcValue(context);
			// A failed conversion skips straight to the fallback section; a conversion that
			// succeeds but yields null returns null at once.
			if(setValue(_type, ref value, true)) {
				if(value != null) {
					if(isInDouble()) {
						if(value is MathElement)
							value = ((MathElement)value).getDoubleValue(context);
						if(!isNull(value, context)) {
							double min = getMinimum(context);
							double max = getMaximum(context);
							if(!(value is double))
								value = (double)value;

							// Clamps to the merged limits; for "u8", the value 300 becomes 255.
							if((double)value < min)
								value = min;
							else if((double)value > max)
								value = max;
						}
					} else {
						double max = getMaximum(context);
						if(value is MathElement)
							value = ((MathElement)value).getStringValue(context);
						if(!isNull(value, context) && value is string) {
							// With no maximum, max is NaN and the comparison is false, so the
							// string is kept whole; with "string10", "abcdefghijkl" becomes
							// "abcdefghij".
							if (((string)value).Length > max)
								value = ((string)value).Substring(0, (int)max);
						}
					}
					
					// An exact Equals match keeps the value as it is; the field's null value is
					// also let through unmatched.
					if(isEnum()) {
						int index = -1;
						values = getEnumValues(context);
						if(values != null) {
							for (int k = 0; k < values.Length && index < 0; k++) {
								if(values[k] != null && values[k].Equals(value)) {
									index = k;
								}
							}
						}
						if(index < 0) {
							if (value == null || !value.Equals(getNullValue(context))) {
								// enumNotFound 1 picks the nearest lower entry, 2 the nearest
								// higher and 3 the closer of the two, each falling back to the
								// other side or to null. The scan stops at the first entry not
								// below the value. For entries [10,20,30] and 24, lower is 20 and
								// higher is 30, so modes 1, 2 and 3 give 20, 30 and 20. Mode 0 and
								// string fields give null.
								if(isInDouble() && getEnumNotFound() != 0) {
									double valueD = (double)value;
									double lowerValue = double.NaN;
									double higherValue = double.NaN;
									for (int k = 0; k < values.Length && index < 0; k++) {
										if(values[k] is double) {
											if((double)values[k] < valueD)
												lowerValue = (double)values[k];
											else {
												higherValue = (double)values[k];
												break;
											}
										}
									}
									if(getEnumNotFound() == 2 && !double.IsNaN(higherValue))
										value = higherValue;
									else if(getEnumNotFound() == 2 && !double.IsNaN(lowerValue))
										value = lowerValue;
									else if(getEnumNotFound() == 2)
										value = null;
									if(getEnumNotFound() == 1 && !double.IsNaN(lowerValue))
										value = lowerValue;
									else if(getEnumNotFound() == 1 && !double.IsNaN(higherValue))
										value = higherValue;
									else if(getEnumNotFound() == 1)
										value = null;
									// The comparison is strict, so a value exactly midway between
									// two entries picks the higher one.
									if(getEnumNotFound() == 3 && !double.IsNaN(lowerValue) && !double.IsNaN(higherValue))
										value = System.Math.Abs(lowerValue - valueD) < System.Math.Abs(higherValue - valueD) ? lowerValue : higherValue;
									else if(getEnumNotFound() == 3 && !double.IsNaN(higherValue))
										value = higherValue;
									else if(getEnumNotFound() == 3 && !double.IsNaN(lowerValue))
										value = lowerValue;
									else if(getEnumNotFound() == 3)
										value = null;
								} else {
									value = null;
								}
							}
						}
					}
					// A null left by a failed enum match falls through to the fallback section.
					if(value != null)
						return value;
				} else {
					return null;
				}
			} 
			// Fallbacks: a non-nullable enum gives its first entry (or null if empty); a nullable
			// field gives nullValue or null; otherwise the defaultValue is used, and
			// DError.Instance marks that no value could be produced.
			if(isEnum() && !getNullable(context)) {
				if (values == null)
					values = getEnumValues(context);
				if(values != null && values.Length > 0) {
					return values[0];
				}
				return null;
			} else if(getNullable(context)) {
				if(has(FBase.nullValue))
					return getNullValue(context);
				else
					return null;
			}
			if(has(FBase.defaultValue))
				return get(FBase.defaultValue, context);
			return DError.Instance; 
		}

        /// <summary>
        /// Computed on the first call to hasInterrupt and never reset, so interrupt parameters set
        /// later are not seen.
        /// </summary>
        private bool? _hasInterrupt = null;

        public bool hasInterrupt()
        {
            if (_hasInterrupt == null)
                _hasInterrupt = has(FBase.interruptHiCmd) || has(FBase.interruptLoCmd) || has(FBase.interruptNumber);
            return (bool)_hasInterrupt;
        }


        public bool isChangingUnit() {
            // Walks the unit parameter and its base chain; the unit counts as changing if any
            // level holds a math expression.
            for(FieldParamInfoBase unit = find(FBase.unit); unit != null; unit = unit.getBase()) {
                if(unit.getMathElement() != null)
                    return true;
            }
            return false;
        }

		public int getInterruptNumber(IContext context) {
			double value = getd(FBase.interruptNumber, context);
			// A missing or non-numeric interrupt number gives -1.
			if(!double.IsNaN(value))
				return (int)value;
			return -1;
		}

		public bool getInterruptIf(IContext context) {
			// interruptIf defaults to true but only counts when an interrupt number of 0 or more
			// is present.
			return getInterruptNumber(context) >= 0 && getb(FBase.interruptIf, context, true);
		}

		public string getInterruptLoCmd(IContext context) {
			return gets(FBase.interruptLoCmd, context);
		}

		public string getInterruptHiCmd(IContext context) {
			return gets(FBase.interruptHiCmd, context);
		}




        public bool isInDouble()
        {
            return FBase.isInDouble(_type);
        }

        public object getDefaultTypeValue(IContext context)
        {
            return getDefaultTypeValue(this, context);
        }

        /// <summary>
        /// Picks a neutral starting value for a field. A non-nullable enum with entries gives its
        /// first entry. Otherwise the choice depends on the type: 0 for booleans, "" for text-like
        /// types, and for numbers the bound nearest zero. Dates get ETCU's epoch, and the remaining
        /// types get null.
        /// </summary>
        public static object getDefaultTypeValue(BaseFieldInfo config, IContext context)
        {
            if (config == null)
                return null;
            bool enumMustBe = config.isEnum();
            object[] values = enumMustBe ? config.getEnumValues(context) : null;
            if (enumMustBe && values != null && values.Length > 0 && !config.getNullable(context))
                return values[0];
            else if (!enumMustBe && config.isEnum())
                return null;
            switch (config.getType())
            {
                case ConfigType.boolType: return 0d;
                case ConfigType.stringType:
                case ConfigType.enumeration:
                case ConfigType.fileType:
                case ConfigType.dateTime:
				case ConfigType.timeLength:
				case ConfigType.timeRangeLength:
                case ConfigType.enumType:
				case ConfigType.dataRangeLength:
                case ConfigType.charType:
                case ConfigType.fileC:
                case ConfigType.byteType:
                case ConfigType.indexEnumType:
					return "";
                case ConfigType.tuType:
                    if (!config.isInDouble())
                        return "";
                    return 0d;
                case  ConfigType.intType:
                case  ConfigType.floatType:
                case  ConfigType.dataLength:
                    // The value is kept inside the limits when 0 lies outside them: a range of
                    // 5..10 gives 5 and -10..-2 gives -2. NaN limits fail both tests and give 0.
                    if (!double.IsNaN(config.getMinimum(context)))
                    {
                        if (config.getMinimum(context) > 0)
                            return config.getMinimum(context);
                    }
                    if (!double.IsNaN(config.getMaximum(context)))
                    {
                        if (config.getMaximum(context) < 0)
                            return config.getMaximum(context);
                    }
                    return (double)0;
                case ConfigType.shortDate:
                case ConfigType.longDate:
                    return (double)ETCU.getEpoch();
                case ConfigType.booleanEncode: return null;
                default: return null;
            }
        }


		public object updateValueType(ConfigType type, object value, bool verify)
		{
			// Conversion works on a copy, so the caller's value is untouched and a failed
			// conversion gives null.
			object valueRet = value;
			if(setValue(type, ref valueRet, verify)) 
				return valueRet;
			return null;
		}

		public static bool setValue(ConfigType type, ref object value, bool verify)
		{
			// PHU.correctValue converts the value in place through the ref parameter and reports
			// success.
			return PHU.correctValue(type, ref value, verify);
		}

		/// <summary>
		/// Runs after the type and the explicit parameters are set, and returns false when no type
		/// has been resolved yet. It switches the enumeration and the value parameters to the
		/// field's numeric or string mode. It also merges the type's limits and data id into
		/// _elements and adds derived defaults and tags.
		/// </summary>
		public virtual bool updateFromType()
		{
			if(_dotNetType == null)
				return false;
			bool prot = true;

			FieldParamInfoList li = find(FBase.enumeration) as FieldParamInfoList;
			if(li != null)
				li.setIsDouble(isInDouble());
			FieldParamInfoObject obj = find(FBase.defaultValue) as FieldParamInfoObject;
			if(obj != null)
				obj.setIsDouble(isInDouble());
			obj = find(FBase.outValue) as FieldParamInfoObject;
			if(obj != null)
				obj.setIsDouble(isInDouble());
			obj = find(FBase.inValue) as FieldParamInfoObject;
			if(obj != null)
				obj.setIsDouble(isInDouble());
			obj = find(FBase.calcValue) as FieldParamInfoObject;
			if(obj != null)
				obj.setIsDouble(isInDouble());
			// With no explicit minimum, _tmin is used directly; otherwise both are wrapped in
			// FieldParamInfoMax, and an existing wrapper is kept so that repeated calls do not
			// nest it (likewise for the maximum with FieldParamInfoMin).
			if (_tmin != null) {
				FieldParamInfoDouble minD = find(FBase.minimum) as FieldParamInfoDouble;
				if(minD == null)
					_elements[FBase.minimum] = _tmin;
				else if (!(minD is FieldParamInfoMax))
					_elements[FBase.minimum] = new FieldParamInfoMax(FBase.minimum, this, _tmin, minD);
			}
			if (_tmax != null) {
				FieldParamInfoDouble maxD = find(FBase.maximum) as FieldParamInfoDouble;
				if(maxD == null)
					_elements[FBase.maximum] = _tmax;
				else if (!(maxD is FieldParamInfoMin))
					_elements[FBase.maximum] = new FieldParamInfoMin(FBase.maximum, this, _tmax, maxD);
			}
			if(_dataId != null && find(FBase.dataId) == null) {
				_elements[FBase.dataId] = _dataId;
                // For "s0" fields, nullable becomes true, null and default become -1, and outValue
                // plus the start-value tags become an ifexp on the data id. Each is added only
                // when not set by the user, and is marked post-created so that user-only checks
                // ignore it.
                if (_typeName.StartsWith("s0"))
                {
                    if (!has(FBase.nullable, false, true))
                        set(FBase.nullable, true).setPostCreated(true);
                    if (!has(FBase.nullValue, false, true))
                        set(FBase.nullValue, -1).setPostCreated(true);
                    if (!has(FBase.defaultValue, false, true))
                        set(FBase.defaultValue, -1).setPostCreated(true);
                    if (!has(FBase.outValue, false, true))
                        set(FBase.outValue, "ifexp{" + _dataId.value(null) + "}").setPostCreated(true);
                    if (!hasTag("startValue", true))
                        addTag("startValue", "ifexp{" + _dataId.value(null) + "}");
                    if (!hasTag("defaultStartValue", true))
                        addTag("defaultStartValue", "ifexp{" + _dataId.value(null) + "}");
                }
			}
			// A "class" field without a format tag gets one naming its data id.
			if(_type == ConfigType.fileC && ! hasTag("format")) {
				string fullyClassName = gets(FBase.dataId, null);
				addTag("format","class{" +fullyClassName + "}");
			}
			if (isInDouble()) {
				// Numeric fields whose unit is computed or generic take missing limits from the
				// data type import registered for that unit, read as an int and -1 when it is not
				// one. They also get a parseDecimal tag of 3 for floats and 0 otherwise.
				if(isChangingUnit() ||  UnitHelper.isGenericUnit(getUnit(null))) {
					DataTypeInfo.DataTypeImportInfo importInfo = DataTypeManager.Instance.getDataTypeImport(PHU.asInt(getUnit(null), -1));
					if(importInfo != null && !has(FBase.minimum))
						set(FBase.minimum, importInfo.getMin());
					if(importInfo != null && !has(FBase.maximum))
						set(FBase.maximum, importInfo.getMax());
					if(getTags() == null || !getTags().has("parseDecimal"))
						addTag("parseDecimal", _type == ConfigType.floatType ? 3 : 0);
				}

			}
			return prot;
		}

		public bool getNullable(IContext c)
		{
			return getb(FBase.nullable, c);
		}

		public object getNullValue(IContext c)
		{
			// The null value is returned in the field's own mode, as a double or as a string.
			if(isInDouble())
				return PHU.asDouble(get(FBase.nullValue, c));
			else 
				return PHU.asString(get(FBase.nullValue, c));
		}

		public bool isNull(object value, IContext context)
		{
			// Besides null itself, a value equal to the configured nullValue counts as null; for
			// "s0" fields that is -1.
			if(value == null)
				return true;
			if(has(FBase.nullValue))
				return equals(value, get(FBase.nullValue, context));
			return false;
		}

		public bool isDefault(object value, IContext context)
		{
			// An explicit default is compared when present; otherwise null, or a value equal to
			// getDefaultTypeValue, counts as default.
			if(has(FBase.defaultValue))
				return equals(value, get(FBase.defaultValue, context));
			if(value == null)
				return true;
			return equals(value, getDefaultTypeValue(context));
		}

		public string getTypeName() { // possible null
			return _typeName;
		}

		public Type getDotNetType() { // possible null
			return _dotNetType;
		}

		public ConfigType getType() {
			return _type;
		}

		public bool isEnum() {
			// An indexEnumType field is never treated as an enum, even when an enumeration is set.
			return has(FBase.enumeration) && _type != ConfigType.indexEnumType;
		}

		public bool isFile() {
			return has(FBase.file);
		}

		public string getFileName(IContext context) {
			return gets(FBase.file, context);
		}

		public string getFilenameWithoutRecalc()
		{
			// Walks the file parameter's base chain and returns the first plain string value that
			// contains its own math string, without evaluating it; null if none does.
			for(FieldParamInfoString nFile = find(FBase.file) as FieldParamInfoString; nFile != null; nFile = (FieldParamInfoString)nFile.getBase())
				if(nFile.getMathString() != null && nFile.getScalarValue() is string
					&& ((string)nFile.getScalarValue()).IndexOf(nFile.getMathString()) >= 0)
						return nFile.getScalarValue() as string;
			return null;
		}

		public object getInValue(IContext c) {
			return get(FBase.inValue, c);
		}

		public object getOutValue(IContext c) {
			return get(FBase.outValue, c);
		}

		public object getCalcValue(IContext c)
		{
			return get(FBase.calcValue, c);
		}

		public object getDefaultValue(IContext context)
		{
			return get(FBase.defaultValue, context);
		}

		public string getUnit(IContext c) {
			return gets(FBase.unit, c);
		}

		public int getAdvancedLevel(IContext c) {
			return PHU.asInt(get(FView.advanced, c), 0);
		}

		public object[] getEnumValues(IContext context) {
			FieldParamInfoList enu = find(FBase.enumeration) as FieldParamInfoList;
			if(enu != null) {
				// The list's mode is set to the current type before reading, so its entries come
				// back as doubles or strings to match the field.
				enu.setIsDouble(isInDouble());
				return enu.value(context);
			}
			return null;
		}

		public int getEnumNotFound() {
			// Read without a context; it selects the nearest-entry mode used in
			// applyMainValueConstraints.
			return geti(FBase.enumNotFound, null);
		}

		public string[] getExtraInfos(IContext c) {
			return getsa(FView.extra, c);
		}

		public string getCommand(IContext c) {
			return gets(FBase.command, c);
		}

		public string[] getOldCommands() {
			return getsa(FBase.oldCommands, null);
		}

		public virtual IEnumerable<string> getNeededVariables(IContext context)
		{
			// The dictionary removes duplicates, so each variable used by the parameters or the
			// tags is listed once.
			Dictionary<String, MathElementVariable> dic = new Dictionary<String, MathElementVariable>();
			getNeededVariables(dic, context);
			return dic.Keys;
		}

		public override void getNeededVariables(Dictionary<string, MathElementVariable> dic, IContext context)
		{
			base.getNeededVariables(dic, context);
			if (_tags != null)
				_tags.getNeededVariables(dic, context);
		}

		public object getRealValue(object value, IContext context)
		{
			// outValue is applied first and calcValue second, each replacing the value when set;
			// the result is then converted to the field's own type.
			if(has(FBase.outValue))
				value = transformFieldValue(FBase.outValue, value, context);
			if (has(FBase.calcValue))
				value = transformFieldValue(FBase.calcValue, value, context);
			return transformValueForOutput(getType(), value);
		}

		/// <summary>
		/// The value in the form of the given type (see PHU.correctValue), or as it is when it does
		/// not convert.
		/// </summary>
		public object transformValueForOutput(ConfigType type, object value)
		{
			if (value == null)
				return null;
			// a value PHU.correctValue cannot take (a time zone that is no zone name) stays as it is
			try { return updateValueType(type, value, false) ?? value; } catch (ArgumentException) { return value; }
		}

		/// <summary>
		/// Values that are not Equals are both converted to the field's mode and compared again; if
		/// either conversion does not give a double (or a string), they count as different.
		/// </summary>
		public bool equals(object val1, object val2)
		{
			bool val1Null = val1 == null;
			bool val2Null = val2 == null;
			if (val1Null && val2Null)
				return true;
			if (val1Null || val2Null)
				return false;
			if (val1.Equals(val2))
				return true;
			if (isInDouble()) {
				if (!(val1 is double))
					setValue(_type, ref val1, true);
				if (!(val2 is double))
					setValue(_type, ref val2, true);
				if (val1 is double && val2 is double)
					return (double)val1 == (double)val2;
			} else {
				if (!(val1 is string))
					setValue(_type, ref val1, true);
				if (!(val2 is string))
					setValue(_type, ref val2, true);
				if (val1 is string && val2 is string)
					return (string)val1 == (string)val2;
			}
			return false;
		}

		public bool hasTags() {
			// An empty tag map counts as having no tags, so the getTag methods return NaN, the
			// default or null.
			return _tags != null && _tags.TotalCount > 0;
		}

		public TagsMap getTags()
		{
			return _tags;
		}

		public double getTagd(string tag, IContext context) {
			if(!hasTags())
				return double.NaN;
			return _tags.getd(tag, context);
		}

		public bool getTagb(string tag, IContext context, bool defaultValue) {
			if(!hasTags())
				return defaultValue;
			return _tags.getb(tag, context, defaultValue);
		}

		public string getTagS(string tag, IContext context) {
			if (!hasTags())
				return null;
			return _tags.gets(tag, context);
		}

		/// <summary>
		/// The first call builds the tag map from the dictionary; later calls set its entries one
		/// by one into the existing map.
		/// </summary>
		public BaseFieldInfo setTags(Dictionary<string, FieldParamInfoObject> dic) {
			if(_tags == null)
				_tags = new TagsMap(dic, getMathParser());
			else
				foreach(KeyValuePair<string, FieldParamInfoObject> val in dic)
					_tags.setTag(val.Key, val.Value);
			return this;
		}

		public TagsMap addTag(string name, double value) {
			return addTag(name, new FieldParamInfoObject(this, null, value), false);
		}

		public TagsMap addTag(string name, double value, bool isPostCreated) {
			return addTag(name, new FieldParamInfoObject(this, null, value), isPostCreated);
		}

		public TagsMap addTag(string name, FieldParamInfoObject val, bool isPostCreated) {
			if (_tags == null)
				_tags = new TagsMap(new Dictionary<string, FieldParamInfoObject>(), getMathParser());
			_tags.setTag(name, val);
			// The post-created flag is what hasTag(name, true) checks to tell derived tags from
			// user tags.
			val.setPostCreated(isPostCreated);
			return _tags;
		}

		public TagsMap addTag(string name, string value) {
			return addTag(name, new FieldParamInfoObject(this, null, value), false);
		}

		public TagsMap addTag(string name, string value, bool isPostCreated) {
			return addTag(name, new FieldParamInfoObject(this, null, value), isPostCreated);
		}

		public bool hasTag(string name)
		{
			return hasTag(name, false);
		}

		public bool hasTag(string name, bool onlyUserCreated)
		{
			if (_tags == null)
				return false;

			// With onlyUserCreated, a tag added with isPostCreated true counts as absent.
			if (!onlyUserCreated)
				return _tags.has(name);
			FieldParamInfoObject el = _tags.find(name);
			if (el != null)
				return !el.isPostCreated();
			return false;
		}

		public override string ToString() {
			return fullName() + " {type: " + _type.ToString() + "}";
		}

		public double getVersion() {
			return _baseInfos.getVersion();
		}

		public TranslatedValue<string> getTranslatedName() {
			return _baseInfos.getTranslatedName();
		}

		public string fullName() {
			return _baseInfos.fullName();
		}

		public string name() {
			return _baseInfos.name();
		}

		/// <summary>
		/// Each set override puts a new parameter owned by this field into _elements, replacing any
		/// earlier entry for that key, and returns it so that calls such as setPostCreated can
		/// follow.
		/// </summary>
		public override FieldParamInfoString set(FBase name, string value)
		{
			return (FieldParamInfoString)(_elements[name] = new FieldParamInfoString(this, name, value));
		}

		public override FieldParamInfoString set(FBase name, string value, bool forceCalc, bool valueToLower)
		{
			return (FieldParamInfoString)(_elements[name] = new FieldParamInfoString(this, name, value, forceCalc, valueToLower));
		}

		public override FieldParamInfoInt seti(FBase name, string value, bool forceCalc)
		{
			return (FieldParamInfoInt)(_elements[name] = new FieldParamInfoInt(this, name, value, forceCalc));
		}

		public override FieldParamInfoBool setb(FBase name, string value, bool forceCalc)
		{
			return (FieldParamInfoBool)(_elements[name] = new FieldParamInfoBool(this, name, value, forceCalc));
		}

		public override FieldParamInfoDouble setd(FBase name, string value, bool forceCalc)
		{
			return (FieldParamInfoDouble)(_elements[name] = new FieldParamInfoDouble(this, name, value, forceCalc));
		}

		public override FieldParamInfoInt set(FBase name, int value)
		{
			return (FieldParamInfoInt)(_elements[name] = new FieldParamInfoInt(this, name, value));
		}

		public override FieldParamInfoObject seto(FBase name, string value, bool force)
		{
			return (FieldParamInfoObject)(_elements[name] = new FieldParamInfoObject(this, name, value, force));
		}

		public override FieldParamInfoBool set(FBase name, bool value)
		{
			return (FieldParamInfoBool)(_elements[name] = new FieldParamInfoBool(this, name, value));
		}

		public override FieldParamInfoDouble set(FBase name, double value)
		{
			return (FieldParamInfoDouble)(_elements[name] = new FieldParamInfoDouble(this, name, value));
		}

		public override FieldParamInfoList set(FBase name, string[] value, bool distinct, bool allowNull)
		{
			return (FieldParamInfoList)(_elements[name] = new FieldParamInfoList(this, name, value, distinct, allowNull));
		}

		public FieldParamInfoList set(FBase name, string[] value, bool distinct)
		{
			return set(name, value, distinct, false);
		}

	}
}
