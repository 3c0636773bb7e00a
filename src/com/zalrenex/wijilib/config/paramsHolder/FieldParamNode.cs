/*
 * Builds one parameter of a config field, either a typed FBase param or a named tag, and sets its
 * first value. That value comes from an explicit formula, from the field definition's formula or
 * literal, or from literal text with '{' or '[[' placeholders that is formatted again on each
 * update. FieldParamNode.updateValue adds placeholder re-formatting on top of the base formula
 * evaluation. For enumerations, it also writes the field's value back through the parent. The
 * subclasses post-process the value after that: they convert unit, bounds, decimals and default to
 * the user's unit, translate text, and map control and type names to UI kinds.
 */
using System;
using Newtonsoft.Json.Linq;
using com.zalrenex.parser;
using com.zalrenex.units;

namespace com.zalrenex.wijilib.config.paramsHolder
{
	public  class FieldParamNode: FieldParamBaseWithMath, IFieldParamNode
	{
		protected IFieldParamInfo _element;
		protected FBase _paramType;

		/// <summary>
		/// Holds the raw placeholder text so updateValue can format it again, while _currentValue
		/// holds the formatted result.
		/// </summary>
		protected String _withoutFormatValue;



		public FieldParamNode(String tagName, IFieldNode parent)
			: this(tagName, parent, null, true)
		{
		}

		public FieldParamNode(String tagName, IFieldNode parent, String math)
			: this(tagName, parent, math, true)
		{
		}

		private String[] unitDependantTags = new String[0];
		/// <summary>
		/// With isTag the name gets a "tags." prefix, e.g. "color" becomes "tags.color"; an
		/// explicit formula is parsed before initValue, which for a tag found in the definition
		/// replaces it.
		/// </summary>
		public FieldParamNode(String tagName, IFieldNode parent, String math, Boolean isTag)
		{
			if(isTag)
				_name = "tags." + tagName;
			else
				_name = tagName;
			_paramType = null;
			_parent = parent;
			updateFromString(math);
			initValue();
		}

		public FieldParamNode(FBase type, IFieldNode parent)
			: this(type, parent, null)
		{
		}

		public FieldParamNode(FBase type, IFieldNode parent, String math)
		{
			_name = type.ToString();
			_paramType = type;
			_parent = parent;
			updateFromString(math);
			initValue();
		}


		/// <summary>
		/// Params of these types that carry a formula are flagged as language dependent.
		/// </summary>
		private static FBase[] toTranslate = new FBase[] { FView.preText, FView.postText, FView.tooltip, FBase.label };
		protected override bool isEnumeration()
		{
			return _paramType == FBase.enumeration;
		}

		/// <summary>
		/// Params of these types are flagged as unit dependent.
		/// </summary>
		private static FBase[] unitDependant = new FBase[]
		{
			FBase.unit, FBase.minimum, FBase.maximum, FBase.defaultValue
		};

		/// <summary>
		/// No type means a string; an inherit type takes the parent field's type when there is a
		/// parent.
		/// </summary>
		public override ConfigType getConfigType()
		{
			if (_paramType == null)
				return ConfigType.stringType;
			else if(_paramType.baseType() == ConfigType.inheritType &&  _parent != null)
				return  _parent.getType();
			else
				return  _paramType.baseType();
		}

		public override bool isCalc()
		{
			// Placeholder text counts as calculated even without a formula.
			return base.isCalc() || _hasPlaceHolder;
		}


		/// <summary>
		/// _configType is set first because the value coercion at the end reads it; for typed
		/// params the definition's formula or literal is used only when no explicit formula was
		/// parsed.
		/// </summary>
		public void initValue()
		{
			_configType = getConfigType();

			if (_paramType != null)
			{
				_element = _parent.getDefinition().find(_paramType);

				if(_element != null && _mathValue == null)
				{
					if (_element.getMathElement() != null)
					{
						_mathValue = _element.getMathElement();
						if (_element.isMathDontInterpretString())
							_dontInterpretString = true;
					}
					else
						_currentValue = _element.objectValue(null);
				}

				if (Array.IndexOf(toTranslate, _paramType) >= 0 && _mathValue != null)
					setIsLangDependant(true);

				if (Array.IndexOf(unitDependant, _paramType) >= 0)
					_isUnitDependant = true;
			}
			else if(_parent.getDefinition().hasTags())
			{
				String name = _name;
				// The lookup uses the bare tag name, so "tags.color" is looked up as "color".
				if(name.StartsWith("tags."))
					name = name.Substring(5);
				_element = _parent.getDefinition().getTags().find(name);
				if(_element != null)
				{
					_mathValue = _element.getMathElement();
					_dontInterpretString = _element.isMathDontInterpretString();
					if (_mathValue == null)
						_currentValue = _element.getScalarValue();
					if (Array.IndexOf(unitDependantTags, _element.type()) >= 0)
						_isUnitDependant = true;
				}
				if(_name.StartsWith("tags.util_"))
					_dontInterpretString = true;
			}

			// Only static text is scanned: "Speed {x}" keeps the raw text, registers its
			// dependencies and stores the formatted text.
			if (!_hasPlaceHolder && _mathValue == null && !_dontInterpretString)
			{
				String strValue = PHU.asString(_currentValue);
				if (strValue != null)
				{
					if (strValue.IndexOf("{", StringComparison.Ordinal) >= 0 || strValue.IndexOf("[[", StringComparison.Ordinal) >= 0)
					{
						_hasPlaceHolder = true;
						_withoutFormatValue = strValue;
						
						addCalcDependenciesFromString(strValue);
						_currentValue = updateValueWithFormat(strValue);
					}
				}
			}

			// The value is coerced to the config type, except for enumeration and list params,
			// which stay object arrays.
			if(_currentValue != null && !isForcedObjectArray())
				_currentValue = _parent.getDefinition().updateValueType(_configType, _currentValue, true);

			// Names beginning with '&', including "tags.&…", register no calculation dependencies
			// for their formula.
			if (_mathValue != null && (!_name.StartsWith("&")) && (!_name.StartsWith("tags.&")))
				addCalcDependency(_mathValue);
		}

		public override bool updateValue()
		{
			Boolean oldResult = base.updateValue();
			// This branch and the base formula evaluation are exclusive, since it needs _mathValue
			// to be null.
			if(_mathValue == null && _hasPlaceHolder && !_dontInterpretString && _withoutFormatValue != null)
			{
				String result = updateValueWithFormat(_withoutFormatValue);
				// An empty result counts as a change only against a non-null current value: from
				// "a" to "" is a change, from null to "" is not.
				if((String.IsNullOrEmpty(result) && _currentValue != null)
					||((!(_currentValue is String) && !String.IsNullOrEmpty(result)) || (_currentValue is String && (String)_currentValue != result)))
				{
					oldResult = true;
				}
				_hasValue = true;
				if (oldResult)
				{
					var previousValue = _currentValue;
					if (_configType == ConfigType.inheritType)
						result = PHU.asString(_parent.getDefinition().applyMainValueConstraints(result, false));
					_currentValue = result;
					getBlock().OnOptionChanged(this, previousValue, result);
				}
			}
			// While writes are suspended, _hasValue is cleared even if it was set above; otherwise
			// an enumeration update re-applies the field's basic value through its setValue.
			if (getBlock().getParent().IsSuspendedWriteCalc())
				_hasValue = false;
			else if (isEnumeration())
				_parent.setValue(_parent.getValue(ParamReturnType.BASIC));
			return oldResult;
		}

		public override Boolean isInDouble()
		{
			return FBase.isInDouble(getConfigType());
		}

		public override FBase getParamType()
		{
			return _paramType;
		}

	

		protected override Boolean isForcedObjectArray()
		{
			return _paramType == FBase.enumeration || getConfigType() == ConfigType.listType;
		}

		protected override Boolean isArrayWithLabel()
		{
			return _paramType == FBase.enumeration;
		}


		protected override JToken specificToJson(IParamsFilter filter, Object v)
		{
			if (_paramType == FView.newLine)
			{
				// The value's bits map to letters: 2 gives "a", 1 gives "b", 3 or 3.0 gives "ab",
				// and 0 gives "".
				if (v is double)
					v = (int)(double)v;
				if (v is int)
					return (((int)v & 2) == 2 ? "a" : "") + (((int)v & 1) == 1 ? "b" : "");
				return null;
			}

			if (_paramType == FView.inGroup)
			{
				String val = null;
				// Only a '/' after the first character cuts the path: "root/sub" becomes "sub",
				// while "/sub" is kept as it is.
				if (v is String && ((String) v).IndexOf('/') >= 1)
					val = ((String) v).Substring(((String) v).LastIndexOf("/", StringComparison.Ordinal) + 1);
				else if (v is String)
					val = (String) v;

				// if there is a template block (config generation in the template), to preserve the id of the blockTemplate
				// Add the name at the beginning, preserve the id
				if (_parent.getBlock().getParentTemplateBlock() != null)
				{
					// For block "grp|12" and group "x", the result is "grp|x".
					String baseGroup = _parent.getBlock().blockName().Substring(0,_parent.getBlock().blockName().IndexOf('|'));
					if (val != baseGroup)
						val = baseGroup + "|" + val;
				}
				
				return val;
			}
			return null;
		}
	}


	public class FieldParamNodeGroupName: FieldParamNode
	{
		public FieldParamNodeGroupName(IFieldNode parent) :
			base(FView.inGroup, parent)
		{
			// The group path is cut to its last segment once, at construction, only when '/' is
			// past the first character.
			if (_currentValue is String)
			{
				int pos = ((String)_currentValue).LastIndexOf('/');
				if (pos > 0)
					_currentValue = ((String)_currentValue).Substring(pos + 1);
			}
		}
	}

	public class FieldParamNodeUnit : FieldParamNode, IFieldParamNodeWithUiUnit
	{
		public FieldParamNodeUnit(IFieldNode parent) :
			base(FBase.unit, parent)
		{
		}

		public override Boolean updateValue()
		{
			// The unit helper's user unit overrides the evaluated unit; without a helper the
			// parent resolves the current string.
			Boolean oldResult = base.updateValue();

			String result;
			FieldNode fn = _parent as FieldNode;
			if (fn.getUnitHelper() != null)
				result = fn.getUnitHelper().getUserUnitString();
			else
				result = fn.resolveUnit(_currentValue as String);

			if(!Object.Equals(result, _currentValue))
				oldResult = true;
			_currentValue = result;
			return oldResult;
		}
	}

	public class FieldParamNodeUnitMinMax : FieldParamNode, IFieldParamNodeWithUiUnit
	{
		public FieldParamNodeUnitMinMax(Boolean min, IFieldNode parent) :
			base(min ? FBase.minimum : FBase.maximum, parent)
		{
		}

		public override Boolean updateValue()
		{
			Boolean oldResult = base.updateValue();

			// A null value returns false even when the base reported a change.
			if (_currentValue == null)
				return false;

			FieldNode fn = _parent as FieldNode;
			if (fn.getUnitHelper() != null)
			{
				double d = FieldParamInfoBase.objectToDouble(_currentValue);
				d = fn.getUnitHelper().convertToUser(d);
				if (!(_currentValue is double) || (double)_currentValue != d)
					oldResult = true;
				_currentValue = d;
			}

			return oldResult;
		}
	}

	public class FieldParamNodeUnitDecimals : FieldParamNode, IFieldParamNodeWithUiUnit
	{
		public FieldParamNodeUnitDecimals(IFieldNode parent) :
			base("decimals", parent)
		{
		}
		public override Boolean updateValue()
		{
			Boolean oldResult = base.updateValue();

			if (_currentValue == null)
				return false;

			FieldNode fn = _parent as FieldNode;
			if (fn.getUnitHelper() != null)
			{
				// The decimal count becomes a step, e.g. 2 gives 0.01; after conversion a
				// whole-number or NaN step gives 0, and otherwise the digits after "0." are
				// counted, so "0.05" gives 2.
				double d = FieldParamInfoBase.objectToInt(_currentValue, 0);
				d = Math.Pow(10, -d);
				d = fn.getUnitHelper().convertToUser(d);
				if (d == (int)d || Double.IsNaN(d))
					d = 0;
				else
					d = StringUtilities.getFloatString(d - (int)d).Length - 2;
				if (!Object.Equals(d, _currentValue))
					oldResult = true;
				_currentValue = d;
			}

			return oldResult;
		}
	}

	public class FieldParamNodeDefault : FieldParamNode, IFieldParamNodeWithUiUnit
	{
		public FieldParamNodeDefault(IFieldNode parent) :
			base(FBase.defaultValue, parent)
		{
		}

		public override Boolean updateValue()
		{
			Boolean oldResult = base.updateValue();

			// A null value falls back to the definition's default for its type before the unit
			// conversion.
			if (_currentValue == null)
				_currentValue = _parent.getDefinition().getDefaultTypeValue();
			Object localValue = _currentValue;
			FieldNode fn = _parent as FieldNode;
			if (fn.getUnitHelper() != null)
			{
				double d = FieldParamInfoBase.objectToDouble(localValue);
				d = fn.getUnitHelper().convertToUser(d);
				if (!(localValue is double) || (double)localValue != d)
					oldResult = true;
				_currentValue = localValue = d;
			}
			// For boolean fields a double becomes true when non-zero; timezone fields always take
			// the provider's default, and a NaN double on a numeric field ends as null.
			if (_parent.getDefinition().getType() == ConfigType.boolType)
			{
				if (localValue is double)
					_currentValue = localValue = (((double)localValue) != 0);
			}
			else if (_parent.getDefinition().getType() == ConfigType.timezoneType)
				_currentValue = localValue = UnitHelper.DefaultTimezoneProvider.getDefaultTimezone();
			if (_parent.isInDouble() && localValue is double && Double.IsNaN((double)localValue))
				_currentValue = null;
			return oldResult;
		}
	}

	public class FieldParamNodeTranslate : FieldParamNode
	{
		private String _trans;
		public FieldParamNodeTranslate(FBase type, IFieldNode parent, String translation) :
			base(type, parent)
		{
			_trans = translation;
			// updateValue is called only after _trans is set; it ignores any formula and looks the
			// text up with _trans itself as the fallback.
			updateValue();
		}
		public FieldParamNodeTranslate(String tagName, IFieldNode parent, String translation) :
			base(tagName, parent)
		{
			_trans = translation;
			updateValue();
		}

		public override Boolean updateValue()
		{
			Boolean oldResult = false;
			String result = _parent.getDefinition().getTranslation(_trans, _trans, null);

			if (!Object.Equals(result, _currentValue))
				oldResult = true;
			_currentValue = result;

			return oldResult;
		}
	}

	public class FieldParamNodeUi : FieldParamNode, IFieldParamNodeWithAction
	{
		protected Boolean _hasAction;
		public FieldParamNodeUi(IFieldNode parent) :
			base( FView.controlType, parent)
		{

			// Later rules see earlier rewrites: "DoCalibrate" becomes "none" with an action, so
			// the Calibrate rule no longer matches it; "periph" becomes "list" and clears the
			// action, although an action tag below sets it again.
			if (_currentValue is String)
			{
				String newValue = (String)_currentValue;
				if (!String.IsNullOrEmpty(newValue))
				{
					if (newValue.StartsWith("Do") || newValue.StartsWith("Test") || newValue == "ModemDiag")
					{
						_hasAction = true;
						newValue = "none";
					}
					if (newValue == "SmsTest")
					{
						_hasAction = true;
						newValue = "phone";
					}
					if (newValue == "rat")
					{
						_hasAction = true;
						newValue = "enum";
					}
					if (newValue == "tabfile" || parent.getType() == ConfigType.tabFileType)
					{
						_hasAction = true;
						newValue = "none";
					}
					if (newValue.Contains("Calibrate"))
					{
						_hasAction = true;
						if (parent.getType() == ConfigType.floatType)
							newValue = "float";
						else
							newValue = "label";
					}
					if (newValue == "periph")
					{
						_hasAction = false;
						newValue = "list";
					}
					if (newValue == "apn" || newValue == "pin" || newValue == "pin"  || newValue=="rat_apn_pin")
					{
						_hasAction = true;
						newValue = null;
					}
				}
				// An empty or cleared kind on an enum field becomes "enum".
				if (String.IsNullOrEmpty(newValue) && parent.getDefinition().isEnum())
					newValue = "enum";
				_currentValue = newValue;
			}

			if (!_hasAction && parent.getTag("action") != null)
				_hasAction = true;
		}
		public Boolean hasAction()
		{
			return _hasAction;
		}
	}

	public class FieldParamNodeType : FieldParamNode, IFieldParamNodeWithAction
	{
		protected Boolean _hasAction;
		public FieldParamNodeType(IFieldNode parent) :
			base(FViewExt.type, parent)
		{
			ConfigType kind = parent.getDefinition().getType();
			// A kind with several names is shown under its "...Type" name, the one cut below.
			_currentValue = Array.Find(Enum.GetNames(typeof(ConfigType)), n => n.EndsWith("Type") && kind.Equals(Enum.Parse(typeof(ConfigType), n))) ?? kind.ToString();

			if (_currentValue is String)
			{
				String newValue = (String) _currentValue;
				// The four-letter "Type" suffix is cut, e.g. "floatType" gives "float"; an int
				// kind on a field with a unit becomes "float".
				newValue = newValue.Substring(0, newValue.Length - 4);
				if (newValue.IndexOf("file", StringComparison.InvariantCultureIgnoreCase) >= 0)
					newValue = "string";
				if (newValue.IndexOf("timezone", StringComparison.InvariantCultureIgnoreCase) >= 0)
					newValue = "tz";
				if (_parent.getDefinition().getType() == ConfigType.tabFileType)
				{
					newValue = "string";
					_hasAction = true;
				}
				if (_parent.getDefinition().has(FBase.unit) && newValue.IndexOf("int") >= 0)
					newValue = "float";

				_currentValue = newValue;
			}

			// An action tag on the field marks an action even when no kind rule did.
			if (!_hasAction && parent.getTag("action") != null)
				_hasAction = true;
		}
		public Boolean hasAction()
		{
			return _hasAction;
		}
	}
}
