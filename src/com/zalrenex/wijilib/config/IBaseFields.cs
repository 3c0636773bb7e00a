using System;
using System.Collections.Generic;
using com.zalrenex.wijilib.Objects.config;
using com.zalrenex.parser;
using System.Globalization;
using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// Field metadata that does not depend on a context: type, tags, interrupts and value
    /// conversion.
    /// </summary>
    public interface IBaseFieldInfoBase : IInfos, com.zalrenex.parser.IWithMathParser {
        String getTypeName();
        Type getDotNetType();
        bool isEnum();
        bool isInDouble();
        ConfigType getType();
        bool hasInterrupt();
        bool isChangingUnit();
        string[] getOldCommands();

        bool hasTags();
        TagsMap getTags();
        object transformValueForOutput(ConfigType type, object value);
        object updateValueType(ConfigType type, object value, bool verify);
        bool equals(object val1, object val2);
    }
    /// <summary>
    /// Field metadata whose computed values are resolved against a context passed in on each call.
    /// </summary>
    public interface IBaseFieldInfo : IBaseFieldInfoBase, IParamInfosMap<FBase, FieldParamInfoBase>,
                                      INodePMap<FBase, FieldParamInfoBase, IContext>
    {
        object getRealValue(object value, IContext context);
        object transformFieldValue(FBase field, object value, IContext context);
        object applyMainValueConstraints(object value, IContext context, bool doCalc);
        String getCommand(IContext c);
        String getFileName(IContext context);
        string getFilenameWithoutRecalc();
        object getOutValue(IContext c);
        object getInValue(IContext c);
        object getCalcValue(IContext c);
        object getDefaultValue(IContext context);
        object getDefaultTypeValue(IContext context);
        /// <summary>
        /// For list fields the minimum and maximum are indexes into the list, not values.
        /// </summary>
        double getMinimum(IContext context); //if list min and max are indexes on getlist
        double getMaximum(IContext context);
        string getUnit(IContext context);
        object[] getEnumValues(IContext context);
        IEnumerable<string> getNeededVariables(IContext context);
        double getTagd(string tag, IContext context);
        bool getTagb(string tag, IContext context, bool defaultValue);
        string getTagS(string tag, IContext context);
		int getInterruptNumber(IContext context);
        bool getInterruptIf(IContext context);
        string getInterruptLoCmd(IContext context);
        string getInterruptHiCmd(IContext context);

        object getNullValue(IContext c);
        bool isDefault(object value, IContext context);
        bool isNull(object value, IContext context);
    }
    /// <summary>
    /// The same metadata bound to a single context, so the getters take no context argument.
    /// </summary>
    public interface IBaseFieldInfoWithContext : IBaseFieldInfoBase, IParamsInfosMapWithContext<FBase, FieldParamInfoBase>,
                                                 INodeMap<FBase, FieldParamInfoBase>
    {
        String getCommand();
        String getFileName();
        String getFilenameWithoutRecalc();
        object getOutValue();
        object getInValue();
        object getCalcValue();
        object getDefaultValue();
        object getDefaultTypeValue();
        double getMinimum(); //if list min and max are indexes on getlist
        double getMaximum();
        string getUnit();
        object[] getEnumValues();
        object transformFieldValue(FBase field, object value);
        object applyMainValueConstraints(object value, bool doCalc);
        object getRealValue(object value);
        IEnumerable<string> getNeededVariables();
    }
    /// <summary>
    /// Field metadata for the UI: grouping, visibility, enabling, order and translation.
    /// </summary>
    public interface IFieldInfo : IBaseFieldInfo
    {
        bool getIsGroup();
        bool getGroupContentVisible(IContext context, object value);
        string getGroupName();
        string getControlType();
        bool getIsVisible(IContext c);
        bool getIsEnabled(IContext c);
        bool getHasPreText(IContext c);
        bool getHasPostText(IContext c);
        /// <summary>
        /// Tells if the field value can be null 
        /// </summary>
        bool getNullable(IContext c);
        /// <summary>
        /// if the name to use is something else than name()
        /// </summary>
        string[] getAliases();
        /// <summary>
        /// Return the template of the file to which the field belong
        /// </summary>
        IBlockInfo getTemplate();
        /// <summary>
        /// Determine the UI weight of a field comparing to other fields
        /// 1+
        /// </summary>
        double getUiWeight();
        /// <summary>
        /// True if the field value is never visible in UI... (ex alarm1, alarm2)
        /// </summary>
        bool getIsNeverVisible();
        /// <summary>
        /// 0 = no new line, other is a line group. Fields are sorted by this option first
        /// </summary>
        int getNewLine();
        /// <summary>
        /// special ui options
        /// </summary>
        string[] getUiOptions(IContext c);
        /// <summary>
        /// Gets a translation for a name.
        /// </summary>
        string getTranslation(string name, string ifNoValue, CultureInfo culture = null);
        /// <summary>
        /// Gets translated name.
        /// </summary>
        string getTranslatedName(CultureInfo culture);
        /// <summary>
        /// Gets translated group name.
        /// </summary>
        string getTranslatedGroupName(CultureInfo culture);
        /// <summary>
        /// hasExists tells whether an exists condition is defined; getExists evaluates it in a
        /// context.
        /// </summary>
        bool hasExists();
        bool getExists(IContext context);
        object getElementValueForUserText(object val);
        /// <summary>
        /// Higher levels are meant for more expert users; compare with the expertMode used by
        /// UIEditModeFilter.
        /// </summary>
        int getAdvancedLevel(IContext context);
        string[] getExtraInfos(IContext c);
        /// <summary>
        /// Binds this field to one context; withoutContext on the result goes back.
        /// </summary>
        IFieldInfoWithContext withContext(IContext context);
	}
    /// <summary>
    /// Context-bound field view. Visibility and enabled state come back as object, not bool.
    /// </summary>
    public interface IFieldInfoWithContext : IBaseFieldInfoWithContext
    {
        bool getIsGroup();
        bool getGroupContentVisible(object value);
        string getGroupName();
        string getControlType();
        object getIsVisible();
        object getIsEnabled();
        object getHasPreText();
        object getHasPostText();
        /// <summary>
        /// Tells if the field value can be null 
        /// </summary>
        bool getNullable();
        /// <summary>
        /// Gets the null value for this field.
        /// </summary>
        object getNullValue();
        bool equals(object one, object two);
        /// <summary>
        /// Gets if a value equals the default value of the field.
        /// </summary>
        bool isDefault(object value);
        /// <summary>
        /// Gets if a value is null value of the field.
        /// </summary>
        bool isNull(object value);
        /// <summary>
        /// if the name to use is something else than name()
        /// </summary>
        string[] getAliases();
        /// <summary>
        /// Return the template of the file to which the field belong
        /// </summary>
        IBlockInfo getTemplate();
        /// <summary>
        /// Determine the UI weight of a field comparing to other fields
        /// 1+
        /// </summary>
        double getUiWeight();
        /// <summary>
        /// True if the field value is never visible in UI... (ex alarm1, alarm2)
        /// </summary>
        bool getIsNeverVisible();
        /// <summary>
        /// 0 = no new line, other is a line group. Fields are sorted by this option first
        /// </summary>
        int getNewLine();
        /// <summary>
        /// special ui options
        /// </summary>
        string[] getUiOptions();
        /// <summary>
        /// Gets a translation for a name.
        /// </summary>
        string getTranslation(string name, string ifNoValue, CultureInfo culture);
        /// <summary>
        /// Gets translated name.
        /// </summary>
        string getTranslatedName(CultureInfo culture);
        /// <summary>
        /// Gets translated group name.
        /// </summary>
        string getTranslatedGroupName(CultureInfo culture);
        bool hasExists();
        bool getExists();
        object getElementValueForUserText(object val);
        int getAdvancedLevel();
        string[] getExtraInfos();
        IFieldInfo withoutContext();
    }
    /// <summary>
    /// A configuration option of an input or output; getParent returns the owning IInOutInfos.
    /// </summary>
    public interface IConfigInfos : IBaseFieldInfo, IParamInfosMap<FBase, FieldParamInfoBase>
    {
        IInOutInfos getParent();
    }
}
