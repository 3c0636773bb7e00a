/*
 * Binds one field description to one context so callers can query it without passing the context
 * each time. Every member forwards to the wrapped field: context-dependent queries pass the stored
 * context, the others call straight through, and withoutContext hands back the wrapped field
 * itself. Field and context are fixed at construction, so a different context needs a new wrapper,
 * which FieldInfo.withContext creates.
 */
using System;
using com.zalrenex.parser;
using System.Collections.Generic;
using com.zalrenex.binary;

namespace com.zalrenex.wijilib.config
{
    public class FieldInfoWithContext : ParamsInfosMapWithContext, IFieldInfoWithContext
    {
        /// <summary>
        /// Built from a FieldInfo but held as the interface; every forwarding call goes through it.
        /// </summary>
        private IFieldInfo _vci;
        /// <summary>
        /// Passed to each context-dependent call and also to the base map, so both evaluate against
        /// the same context.
        /// </summary>
        private IContext _context;
		
        public FieldInfoWithContext(FieldInfo vci, IContext context)
			: base(vci,context)
        {
            _vci = vci;
            _context = context;
        }

        public bool getIsGroup()
        {
            return _vci.getIsGroup();
        }

        public bool getGroupContentVisible(object value)
        {
            return _vci.getGroupContentVisible(_context,value);
        }

        public string getGroupName()
        {
            return _vci.getGroupName();
        }

        public string getControlType()
        {
            return _vci.getControlType();
        }

        /// <summary>
        /// Returns the field's Boolean boxed as object, like the enablement and pre/post text
        /// getters below.
        /// </summary>
        public object getIsVisible()
        {
            return _vci.getIsVisible(_context);
        }

        public object getIsEnabled()
        {
            return _vci.getIsEnabled(_context);
        }

        public object getHasPreText()
        {
            return _vci.getHasPreText(_context);
        }

        public object getHasPostText()
        {
            return _vci.getHasPostText(_context);
        }

        public bool getNullable()
        {
            return _vci.getNullable(_context);
        }

        public object getNullValue()
        {
            return _vci.getNullValue(_context);
        }

        /// <summary>
        /// Nullness is judged in the stored context, as are getNullable and getNullValue.
        /// </summary>
        public bool isNull(object value)
        {
            return _vci.isNull(value, _context);
        }

        public string[] getAliases()
        {
            return _vci.getAliases();
        }

        public IBlockInfo getTemplate()
        {
            return _vci.getTemplate();
        }

        public double getUiWeight()
        {
            return _vci.getUiWeight();
        }
		
        public bool getIsNeverVisible()
        {
            return _vci.getIsNeverVisible();
        }

        public int getNewLine()
        {
            return _vci.getNewLine();
        }
		
        public string[] getUiOptions()
        {
            return _vci.getUiOptions(_context);
        }

        public string getTranslation(string name, string ifNoValue, System.Globalization.CultureInfo culture)
        {
            return _vci.getTranslation(name, ifNoValue, culture);
        }

        public string getTranslatedName(System.Globalization.CultureInfo culture)
        {
            return _vci.getTranslatedName(culture);
        }

        public string getTranslatedGroupName(System.Globalization.CultureInfo culture)
        {
            return _vci.getTranslatedGroupName(culture);
        }

        public bool hasExists()
        {
            return _vci.hasExists();
        }

        public bool getExists()
        {
            return _vci.getExists(_context);
        }

        /// <summary>
        /// Uses the field's default translated messages; the stored context plays no part.
        /// </summary>
        public object getElementValueForUserText(object val)
        {
            return _vci.getElementValueForUserText(val);
        }
		
		//BaseFieldInfoBase
        public string getTypeName()
        {
            return _vci.getTypeName();
        }

        public System.Type getDotNetType()
        {
            return _vci.getDotNetType();
        }

        public bool isEnum()
        {
            return _vci.isEnum();
        }

        /// <summary>
        /// Command and file name are evaluated in the stored context; getOldCommands and
        /// getFilenameWithoutRecalc take none.
        /// </summary>
        public string getCommand()
        {
            return _vci.getCommand(_context);
        }

        public string[] getOldCommands()
        {
            return _vci.getOldCommands();
        }

        public string getFileName()
        {
            return _vci.getFileName(_context);
        }

        public string getFilenameWithoutRecalc()
        {
            return _vci.getFilenameWithoutRecalc();
        }

        /// <summary>
        /// Calls the field's one-argument overload with the context, so no input value passes
        /// through here.
        /// </summary>
        public object getOutValue()
        {
            return _vci.getOutValue(_context);
        }
	
        public object getInValue()
        {
            return _vci.getInValue(_context);
        }

        public object getCalcValue()
        {
            return _vci.getCalcValue(_context);
        }
        
        public object getDefaultValue()
        {
            return _vci.getDefaultValue(_context);
        }
        
        public object getDefaultTypeValue()
        {
            return _vci.getDefaultTypeValue(_context);
        }
        
        public bool isInDouble()
        {
            return _vci.isInDouble();
        }
        
        public double getMinimum()
        {
            return _vci.getMinimum(_context);
        }
        
        public double getMaximum()
        {
            return _vci.getMaximum(_context);
        }
        
        /// <summary>
        /// Default, minimum, maximum, unit and advanced level all evaluate against the stored
        /// context.
        /// </summary>
        public bool isDefault(object value)
        {
            return _vci.isDefault(value,_context);
        }
        
        public string getUnit()
        {
            return _vci.getUnit(_context);
        }

        public bool isChangingUnit()
        {
            return _vci.isChangingUnit();
        }
		
        public int getAdvancedLevel()
        {
            return _vci.getAdvancedLevel(_context);
        }
        
        public object[] getEnumValues()
        {
            return _vci.getEnumValues(_context);
        }

        public string[] getExtraInfos()
        {
            return _vci.getExtraInfos(_context);
        }
        
        /// <summary>
        /// Field transforms and constraints pass the stored context; transformValueForOutput and
        /// updateValueType below take none.
        /// </summary>
        public object transformFieldValue(FBase field, object value)
        {
            return _vci.transformFieldValue(field, value, _context);
        }

        public object applyMainValueConstraints(object value, bool doCalc)
        {
            return _vci.applyMainValueConstraints(value, _context, doCalc);
        }
        
        public object transformValueForOutput(ConfigType type, object value)
        {
            return _vci.transformValueForOutput(type, value);
        }
        
        public ConfigType getType()
        {
            return _vci.getType();
        }
        
        public object getRealValue(object value)
        {
            return _vci.getRealValue(value, _context);
        }

        /// <summary>
        /// Calls the context-taking overload that returns the needed variable names, not the
        /// dictionary-filling override in FieldInfo.
        /// </summary>
        public IEnumerable<string> getNeededVariables()
        {
            return _vci.getNeededVariables(_context);
        }

        public bool hasTags()
        {
            return _vci.hasTags();
        }

        public TagsMap getTags()
        {
            return _vci.getTags();
        }
		
        //IInfos
        public double getVersion()
        {
            return _vci.getVersion();
        }

        /// <summary>
        /// This overload takes no culture and returns the field's stored translated name.
        /// </summary>
        public TranslatedValue<string> getTranslatedName()
        {
            return _vci.getTranslatedName();
        }
        
		//IBaseInfos
        public string fullName()
        {
            return _vci.fullName();
        }
        
        public string name()
        {
            return _vci.name();
        }

        public bool equals(object one, object two)
        {
            return _vci.equals(one, two);
        }

        public bool hasInterrupt()
        {
            return _vci.hasInterrupt();
        }

        /// <summary>
        /// Returns the wrapped instance itself rather than a copy.
        /// </summary>
        public IFieldInfo withoutContext()
        {
            return _vci;
        }
        
        public object updateValueType(ConfigType type, object value, bool verify)
        {
            return _vci.updateValueType(type, value, verify);
        }

        /// <summary>
        /// Explicit interface member answered by the base map's parser rather than forwarded to the
        /// wrapped field.
        /// </summary>
        MathParser IWithMathParser.getMathParser()
        {
            return base.getMathParser();
        }
    }
}
