/*
 * Describes one configuration field and answers view questions about it, such as visibility,
 * enablement, grouping, pre/post texts and UI weight, by reading typed parameters from the
 * inherited parameter map, evaluated against a context where one is passed. updateFromType fills
 * in parameters the definition left out, such as visible, enabled, nullable, label, tooltip and
 * option tags, and may rebuild visible from the exists parameter. Every text is looked up through
 * the block template in _template, so a field without a template falls back to its name or the
 * default given. withContext pairs the field with a context as a FieldInfoWithContext, so callers
 * stop passing the context on each call.
 */
using System;
using com.zalrenex.parser;
using System.Collections.Generic;
using com.zalrenex.wijilib.config;

namespace com.zalrenex.wijilib.config
{
    public class FieldInfo : BaseFieldInfo, IFieldInfo
    {
		
        public FieldInfo(string name):base(name) {}
		
        /// <summary>
        /// Block this field belongs to; every translation lookup goes through it, and
        /// updateFromType reads its uniqueness and renumbering flags for file fields.
        /// </summary>
        protected IBlockInfo _template;
		
        /// <summary>
        /// Copies the parameters of an existing field through the base copy constructor but
        /// attaches the given template in place of the original's.
        /// </summary>
        public FieldInfo(FieldInfo realElement, IBlockInfo virtualTemplate)
            : base(realElement)
        {
            _template = virtualTemplate;
        }

        /// <summary>
        /// Grouping, group name, control type, aliases, UI weight and new-line are read with a null
        /// context, unlike the visibility, enablement and text getters, which take one.
        /// </summary>
        public bool getIsGroup()
        {
            return getb(FView.isGroup, null);
        }

        public string getGroupName()
        {
            return gets(FView.inGroup, null);
        }

        public string getControlType()
        {
            return gets(FView.controlType, null);
        }

        public bool hasExists()
        {
            return has(FBase.exists);
        }

        public bool getExists(IContext context)
        {
            return getb(FBase.exists, context);
        }

        /// <summary>
        /// An exists parameter that evaluates false hides the field whatever visible says.
        /// Otherwise visible decides, defaulting to true for an entered field and false for one
        /// with a calcValue, so a computed field without visible stays hidden.
        /// </summary>
        public bool getIsVisible(IContext c)
        {
            // The break makes this loop run at most once, so it acts as a single conditional
            // check.
            while (hasExists())
            {
                if (!getExists(c)) { return false; }
                break;
            }
            return getb(FView.visible, c, !has(FBase.calcValue));
        }
		
        /// <summary>
        /// A field without an enabled parameter counts as enabled.
        /// </summary>
        public bool getIsEnabled(IContext c)
        {
            return getb(FView.enabled, c, true);
        }
		
        public bool getHasPreText(IContext c)
        {
            return getb(FView.hasPreText, c);
        }
		
        public bool getHasPostText(IContext c)
        {
            return getb(FView.hasPostText, c);
        }

        public string[] getUiOptions(IContext c) {
            return getsa(FView.uioptions, c);
        }

        public string[] getAliases()
        {
            return getsa(FBase.alias, null);
        }
		
        public double getUiWeight()
        {
            return getd(FView.uiWeight, null);
        }

        public int getNewLine()
        {
            return geti(FView.newLine, null);
        }

        /// <summary>
        /// An explicit groupContentVisible parameter wins. Otherwise the group's own value decides:
        /// null hides the content, a Boolean is used as is, a double-typed field shows it when the
        /// value is not 0.0, and any other field shows it when the value is not the empty string.
        /// Example: for a double field, 2.5 shows the content and 0.0 hides it.
        /// </summary>
        public bool getGroupContentVisible(IContext context, Object value)
        {
            if (has(FView.groupContentVisible))
            {
                return getb(FView.groupContentVisible, context);
            }
            else
            {
                Object b = value;
                if (b == null)
                {
                    return false;
                }
                if (b is Boolean)
                {
                    return (Boolean)value;
                }
                return isInDouble()?!equals(0.0, value):!equals("", value);
            }
        }

        public string[] getOnChange(IContext c) {
            return getsa(FBase.onchange, c);
        }
		
        public IBlockInfo getTemplate()
        {
            return _template;
        }

        public void setTemplate(IBlockInfo template)
        {
            _template = template;
        }

        /// <summary>
        /// A field without uiWeight counts as never visible whatever its visible parameter says;
        /// only with a weight does the internal test decide.
        /// </summary>
        public bool getIsNeverVisible()
        {
            return !has(FView.uiWeight) || getIsNeverVisibleInternal();
        }

        /// <summary>
        /// True when visible is not calculated and reads false, or when the field has a calcValue
        /// and a non-calculated visible that is not true. Example: calcValue present and no visible
        /// parameter, so the first test reads the default true and passes, then the second reads
        /// the default false and returns true.
        /// </summary>
        protected bool getIsNeverVisibleInternal()
        {
            bool v=isCalc(FView.visible);
            if (!v && !getb(FView.visible, null, true)) return true;
            if (has(FBase.calcValue) && !isCalc(FView.visible)) return !getb(FView.visible, null ,false);
            return false;
        }

        /// <summary>
        /// When exists evaluates false, the output comes from the nullValue parameter: a non-empty
        /// string with one leading '=' removed, so "=N/A" gives "N/A"; an empty or non-string
        /// nullValue gives the type's default value. When exists holds or is absent, an outValue
        /// parameter replaces the given value, and without one the value passes through.
        /// </summary>
        public Object getOutValue(Object value, IContext c)
        {
            bool e = hasExists();
            // Runs at most once: it either breaks on a true exists or returns.
            while (e)
            {
                if (getExists(c)) break;
                Object nullValue = getNullValue(null);
                Object valueOut = nullValue as string;
                string outValue = valueOut as string;
                while (outValue != null)
                {
                    if (string.IsNullOrEmpty(outValue)) { valueOut=null; break; }
                    valueOut = outValue[0] == '=' ? outValue.Substring(1) : outValue;
                    break;
                }
                return valueOut == null ? getDefaultTypeValue(null) : valueOut;
            }
            if (has(FBase.outValue))
            {
                return get(FBase.outValue, c);
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Replaces any label with a translated one from the given text; unlike the default label
        /// set in updateFromType, it is not flagged post-created.
        /// </summary>
        public void setLabel(string totranslate)
        {
            _elements[FBase.label] = new FieldParamInfoTranslated(this, FBase.label, totranslate, false);
        }
		
        public override bool updateFromType()
        {
            bool ret = true;
            ret = ret & base.updateFromType();
            // Computed once before any defaults are added, so the visible values set below do not
            // change the decisions taken further down.
            bool neverVisible = getIsNeverVisibleInternal();
            // A field that can be visible and has no visible parameter gets an explicit true,
            // flagged post-created like every default added here.
            while (!neverVisible && !has(FView.visible, false, true))
            {
                set(FView.visible, true).setPostCreated(true);
                break;
            }
            // A never-visible field gets visible false unless isScalar already reports visible as
            // a scalar.
            if (neverVisible)
            {
                if (!isScalar(FView.visible))
                {
                    set(FView.visible, false).setPostCreated(true);
                }
            }
            // Missing enabled defaults to true and missing nullable to false.
            if (!has(FView.enabled, false, true))
            {
                set(FView.enabled, true).setPostCreated(true);
            }
            if (!has(FBase.nullable, false, false))
            {
                set(FBase.nullable, false).setPostCreated(true);
            }
            // When exists is set, visible is rebuilt as an if-parameter from the exists parameter,
            // the current visible and a false constant. The check that visible is not already such
            // a parameter stops a second call from wrapping it again; never-visible fields keep
            // their plain visible.
            if (has(FBase.exists, false, true) && !(find(FView.visible, false, true) is FieldParamInfoIf) && !neverVisible)
            {
                _elements[FView.visible] = new FieldParamInfoIf(FView.visible, this, (FieldParamInfoBool)find(FBase.exists), (FieldParamInfoBool)find(FView.visible), new FieldParamInfoBool(this, FView.visible, false));
            }
            // A pre or post text parameter is added only when getPreTextId or getPostTextId finds
            // a translation key; otherwise nothing is stored.
            if (has(FView.hasPreText))
            {
                string ptid = getPreTextId();
                while (ptid != null)
                {
                    _elements[FView.preText] = new FieldParamInfoTranslated(this, FView.preText, getPreTextId(), true).setPostCreated(true);
                    break;
                }
            }
            if (has(FView.hasPostText))
            {
                string ptid = getPostTextId();
                while (ptid != null)
                {
                    _elements[FView.postText] = new FieldParamInfoTranslated(this, FView.postText, getPostTextId(), true).setPostCreated(true);
                    break;
                }
            }
            // The tooltip is built for every field but stored only when its getMathElement is not
            // null.
            FieldParamInfoTranslated tooltip = new FieldParamInfoTranslated(this, FView.tooltip, "Context sensitive help for field " + name(), true);
            // A field with no label gets a translated default built from its name.
            if (!has(FBase.label, true))
            {
                _elements[FBase.label] = new FieldParamInfoTranslated(this, FBase.label, "Name of " + name(), false).setPostCreated(true);
            }
            if (tooltip.getMathElement() != null)
            {
                _elements[FView.tooltip] = tooltip.setPostCreated(true);
            }
			
            string controlType = gets(FView.controlType, null);
			
            // Control type "group" marks the field as a group, which the next step depends on.
            while(controlType == "group"){
                set(FView.isGroup, true).setPostCreated(true);
                break;
            }
			
            // A Boolean group whose control type is "font" or "group" and that has neither
            // defaultValue nor calcValue defaults to true.
            while (getIsGroup())
            {
                if (gets(FView.controlType, null) == "font" || gets(FView.controlType, null) == "group")
                {
                    while (_type == ConfigType.boolType && !has(FBase.defaultValue, false, true) && !has(FBase.calcValue, false, true))
                    {
                        set(FBase.defaultValue, true).setPostCreated(true);
                        break;
                    }
                }
                break;
            }
            // Options-type fields get an "options" tag and a translated "Default..." defaultLabel
            // tag, each only when that tag is absent.
            while (_type == ConfigType.OPTIONS)
            {
                if (!hasTags() || !hasTag("options", true))
                {
                    addTag("options", FieldOption.TYPE_OPTIONS_TYPES, true);
                }
                if (!hasTags() || !hasTag("defaultLabel", true))
                {
                    getTags().setTag("defaultLabel", (FieldParamInfoObject)new FieldParamInfoTranslated(this, null, "Default...", false).setPostCreated(true));
                }
                break;
            }
			
            // Control type "rgb" gets a mode tag of "rgb" unless a mode tag exists.
            while (getControlType() == "rgb")
            {
                if (!hasTags() || !hasTag("mode", true))
                {
                    addTag("mode", "rgb", true);
                }
                break;
            }

            // For a file field in a block that is neither unique nor excluded from renumbering, a
            // plain file name becomes a calculation that prefixes the path and inserts a group
            // number before the extension. Example: "out.csv" has its last dot at 3 and becomes
            // prefixF({{<path>}},out_{{<:groupnumnoindex(-1,100)>}}.csv). A name with no dot, or
            // only one at position 0, gets ".text" after the number. Skipped when the file
            // parameter is missing or not a string parameter, or already has a math element.
            while (isFile() && !_template.isUniqueBlock() && !_template.getNoRenumFileNames())
            {
                FieldParamInfoString fileConstructor = find(FBase.file) as FieldParamInfoString;
                if (fileConstructor == null || fileConstructor.getMathElement() != null) break;
                string fpath = fileConstructor.value(null);
                int lastDot = fpath.LastIndexOf('.');
                while (lastDot > 0)
                {
                    fpath = "prefixF({{<path>}}," + fpath.Substring(0, lastDot) + "_{{<:groupnumnoindex(-1,100)>}}" + fpath.Substring(lastDot) + ")";
                    break;
                }
                while (lastDot <= 0)
                {
                    fpath = "prefixF({{<path>}}," + fpath + "_{{<:groupnumnoindex(-1,100)>}}.text)";
                    break;
                }
                fileConstructor.updateWithCalc(fpath);
                break;
            }
            // Only the base update feeds the result; the steps here never set it to false.
            return ret;
        }

        /// <summary>
        /// Passes the three messages translated for the thread's current culture, with the English
        /// texts as fallbacks when there is no translation.
        /// </summary>
        public object getElementValueForUserText(object val)
        {
            return getElementValueForUserText(val, getTranslation("elementInGroupNotExistingError", "The element in position %d is not existing or is not compatible with the required type.", System.Threading.Thread.CurrentThread.CurrentCulture),
                                                               getTranslation("elementInGroupNotSelectableError", "The group %n is not selectable and it does not contain any valid element.", System.Threading.Thread.CurrentThread.CurrentCulture),
                                                               getTranslation("groupNotSelectableError", "The element %n is not selectable.", System.Threading.Thread.CurrentThread.CurrentCulture) );
        }

        /// <summary>
        /// The element that a user text selects: for an enumeration, the element equal to it or
        /// the one at the position it gives; any other field takes it as it is. A group selects
        /// nothing. A text that selects nothing gives null, and the matching message is traced.
        /// </summary>
        public object getElementValueForUserText(object val, string notExistingError, string groupNotSelectableError, string notSelectableError)
        {
            if (val == null)
                return null;
            if (getIsGroup())
            {
                System.Diagnostics.Trace.TraceWarning((isEnum() ? groupNotSelectableError : notSelectableError).Replace("%n", name()));
                return null;
            }
            if (!isEnum())
                return val;
            // Exact matches are tried first; only then is the text read as a zero-based position.
            // Example: values {"low","high"} and text "1" give "high", while "5" traces the
            // not-existing message with %d replaced by 5 and gives null.
            object[] values = getEnumValues(null) ?? new object[0];
            foreach (object v in values)
                if (equals(v, val))
                    return v;
            int? pos = StringUtilities.getIntValue(Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture));
            if (pos != null && pos.Value >= 0 && pos.Value < values.Length)
                return values[pos.Value];
            System.Diagnostics.Trace.TraceWarning(notExistingError.Replace("%d", Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture)));
            return null;
        }

        public override void getNeededVariables(Dictionary<string, MathElementVariable> dic, IContext context)
        {
            base.getNeededVariables(dic, context);
        }
		
        /// <summary>
        /// Prefers the key pretext.&lt;name&gt;; failing that, pretextbyvalue.&lt;name&gt;. with
        /// its trailing dot if that has a translation; otherwise null, and updateFromType then adds
        /// no pre text.
        /// </summary>
        public string getPreTextId()
        {
            string v = getTranslation("pretext." + name(), null, null);
            while (v == null)
            {
                if (getTranslation("pretextbyvalue." + name() + ".", null, null) != null)
                {
                    return "pretextbyvalue." + name() + ".";
                }
                return null;
            }
            return "pretext." + name();
        }

        /// <summary>
        /// Same lookup as getPreTextId with posttext keys.
        /// </summary>
        public string getPostTextId() {
            string v = getTranslation("posttext." + name(), null, null);
            while (v == null)
            {
                if (getTranslation("posttextbyvalue." + name() + ".", null, null) != null)
                {
                    return "posttextbyvalue." + name() + ".";
                }
                return null;
            }
            return "posttext." + name();
        }

        /// <summary>
        /// Null when no translation exists under buttontext.&lt;name&gt;.
        /// </summary>
        public string getButtonTextId()
        {
            if (getTranslation("buttontext." + name(), null, null) != null) {
                return "buttontext." + name();
            }
            return  null;
        }
        
        /// <summary>
        /// Null unless hasPreText evaluates true. The key order matches getPreTextId, but the
        /// by-value key is used without checking that it has a translation.
        /// </summary>
        public string getPreText(IContext c, System.Globalization.CultureInfo culture)
        {
            while (getb(FView.hasPreText, c, false))
            {
                if (getTranslation("pretext." + name(), null, null) != null)
                {
                    return getTranslatedCalc("pretext." + name(), c, culture);
                }
                return getTranslatedCalc("pretextbyvalue." + name() + ".", c, culture);
            }
            return null;
        }

        public string getPostText(IContext c, System.Globalization.CultureInfo culture)
        {
            while (getb(FView.hasPostText, c, false))
            {
                if (getTranslation("posttext." + name(), null, null) != null)
                {
                    return getTranslatedCalc("posttext." + name(), c, culture);
                }
                return getTranslatedCalc("posttextbyvalue." + name() + ".", c, culture);
            }
            return null;
        }

        /// <summary>
        /// Looks the name up with an empty fallback, parses the text as an infix expression,
        /// evaluates it to a string in the context and runs the result through
        /// updateValueWithFormat.
        /// </summary>
        public string getTranslatedCalc(string name, IContext c, System.Globalization.CultureInfo culture)
        {
            string v = getTranslation(name, "", null);
            while (v != null)
            {
                MathElement valueMathElement = getMathParser().parseInfix(v, 0);
                return updateValueWithFormat(valueMathElement.getStringValue(c), c);
            }
            return string.Empty;
        }

        /// <summary>
        /// A text made of more than one part, or of one non-literal part, has each placeholder key
        /// read from the context as a variable, with a '$' added unless the key starts with one, so
        /// key width reads $width; a variable equal to NullElement gives null. Null, plain literal
        /// text and any exception while formatting return the input unchanged.
        /// </summary>
        public string updateValueWithFormat(string value, IContext c)
        {
            while (value != null)
            {
                try
                {
                    var format = HaackFormatter.SplitFormat(value);
                    while (format != null && format.Count > 0)
                    {
                        if (format.Count > 1 || !(format[0] is LiteralFormat))
                        {
                            var dic = HaackFormatter.getFormatDictionary(format);
                            var dic2 = new com.zalrenex.SimpleDicImpl();
                            foreach (var key in dic.keys())
                            {
                                ValueElement ve = c.getValue((key.StartsWith("$")) ? key : "$" + key);
                                dic2[key] = (ve == ValueElement.NullElement) ? null : ve.getStringValue(null);
                            }
                            value = HaackFormatter.HaackFormat(format, dic2, com.zalrenex.UnixTimeFormatter.instance);
                            return value;
                        }
                        break;
                    }
                }
                catch (Exception)
                {
                    return value;
                }
                break;
            }
            return value;
        }
        
        /// <summary>
        /// Uses label.&lt;name&gt;, falling back to the plain name when the template or translation
        /// is missing.
        /// </summary>
        public string getTranslatedName(System.Globalization.CultureInfo culture) {
            while (_template != null)
            {
                return _template.getTranslation("label." + name(), name(), culture);
            }
            return name();
        }

        /// <summary>
        /// Empty string when there is no template or no group name; otherwise groups.&lt;group&gt;,
        /// falling back to the group name.
        /// </summary>
        public string getTranslatedGroupName(System.Globalization.CultureInfo culture) {
            IBlockInfo bi = _template;
            while (bi != null)
            {
                if (!String.IsNullOrEmpty(getGroupName()))
                {
                    return _template.getTranslation("groups." + getGroupName(), getGroupName(), culture);
                }
                break;
            }
            return string.Empty;
        }
		
        /// <summary>
        /// Central lookup for the field: without a template it returns ifNoValue, which may be
        /// null.
        /// </summary>
        public string getTranslation(string name, string ifNoValue, System.Globalization.CultureInfo culture)
        {
            while (_template != null)
            {
                return _template.getTranslation(name, ifNoValue, culture);
            }
            return ifNoValue;
        }
        /// <summary>
        /// Each call makes a new wrapper holding this field and the context.
        /// </summary>
        public IFieldInfoWithContext withContext(IContext context)
        {
            return new FieldInfoWithContext(this, context);
        }
    }
}
