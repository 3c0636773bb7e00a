/*
 * Reads the text at a translation path from the block's template, in the default culture, once at
 * construction. Math text becomes a parsed expression whose dependencies are registered. Each
 * updateValue then evaluates it in the block's math context, formats it, adds the suffix and
 * reports any change to the block through OnOptionChanged. All context, parser and block lookups
 * go through the owning BlockInfoNode.
 */
using System;
using com.zalrenex.parser;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    /// <summary>
    /// Text param read from the template's translations, either stored as plain text or parsed as a
    /// math expression and recalculated.
    /// </summary>
    public class ParamTranslatedNode : FinalNode, IFieldParamNode, INodeSBlock
    {

        /// <summary>
        /// Cumulative tick counts over all instances, used for timing only.
        /// </summary>
        public static int totalTime = 0;
        public static int totalTimeIn = 0;

        /// <summary>
        /// Built once, from the culture current when the type is initialized, and shared by every
        /// instance's formatting.
        /// </summary>
        public static UnixTimeFormatter _format = new UnixTimeFormatter(TranslationManager.Default.Culture);

        public ParamTranslatedNode(BlockInfoNode blockOption,string name, string translationPath, bool isMath): this(blockOption, name, translationPath, isMath, null)
        {
            
        }

        public ParamTranslatedNode(BlockInfoNode blockOption,string name, string translationPath, bool isMath, string extra)
        {
            this._blockOpt = blockOption;
            this._name = name;
            this.setIsLangDependant(true);
            _translationPath = translationPath;
            _extra = (extra==null)?"":extra;
            // init runs last because it reads _translationPath and _extra and reaches the template
            // through _blockOpt, so all three must already be set.
            this.init(isMath);
        }

        public override string fullName()
        {
            // Uses ":" as separator, so block "x" and name "label" give "x:label", unlike the "."
            // form of the owning node.
            return _blockOpt.getBlock().blockName() + ":" + this._name;
        }

        public override bool applyConstraints()
        {
            return false;
        }

        protected void init(bool isMath)
        {
            string t = this.getBlock().getTemplate().getTranslation(_translationPath, "", TranslationManager.Default.Culture);
            try
            {
                // Plain text gets the extra suffix here; math values get it appended on each
                // update.
                if (t != null & isMath)
                {
                    this._mathValue = this.getMathParser().parseInfix(t, 0);
                }
                else
                {
                    _currentValue = t + _extra;
                }
                // Names starting with "&" or "tags.&" take their dependencies from the raw text
                // rather than the parsed expression.
                if (_mathValue != null && !_name.StartsWith("&") && !_name.StartsWith("tags.&"))
                {
                    addCalcDependency(_mathValue);
                }
                else
                {
                    addCalcDependenciesFromString(t);
                }
            }
            catch (Exception)
            {
                // If parsing throws, _mathValue stays null, so updateValue never recalculates and
                // the text "Error" remains.
                this._currentValue = "Error";
            }
        }

        public override bool updateValue()
        {
            var totalTimeStart = Environment.TickCount;

            getBlock().getParent().updatingCalc(this);

            if (_mathValue != null)
            {
                var tStart = Environment.TickCount;
                string s = (this._mathValue.getStringValue(this.getMathContext()));
                // Formatting is applied unless _dontInterpretString is set; the suffix is added
                // only after formatting.
                if (!this._dontInterpretString) s = this.updateValueWithFormat(s, _format);
                // An empty result with a previous value counts as a change, so clearing the text
                // is still reported.
                if ((string.IsNullOrEmpty(s) && _currentInnerValue!=null) ||  _currentInnerValue != s)
                {
                    var oldValue = this._currentValue;
                    _currentInnerValue = s+_extra;
                    this._currentValue = s+_extra;
                    getBlock().OnOptionChanged(this, oldValue, this._currentValue);
                    // totalTime counts from entry, including the updatingCalc call; totalTimeIn
                    // counts only from the start of evaluation, and only when a change is
                    // reported.
                    totalTime += (Environment.TickCount - totalTimeStart);
                    totalTimeIn += (Environment.TickCount - tStart);
                    return true;
                }
            }
            totalTime += (Environment.TickCount - totalTimeStart);
            return false;
        }

        override public bool setValue(object value)
        {
            // The given value is ignored; the text is only ever recomputed from the expression, so
            // plain-text nodes never change here.
            return updateValue();
        }

        override public BlockNode getBlock()
        {
            return _blockOpt.getBlock();
        }

        override public IContext getMathContext()
        {
            return getBlock().getMathContext();
        }

        override public MathParser getMathParser()
        {
            return getBlock().getTemplate().getMathParser();
        }


        override public bool isCalc()
        {
            return true;
        }
        override public bool isInDouble()
        {
            return false;
        }

        public override string ToString()
        {
            return (this._name + "=" + this._currentValue);
        }

        protected BlockInfoNode _blockOpt;
        protected string _translationPath;

        public IFieldNode getField()
        {
            return _blockOpt;
        }

        public FBase getParamType()
        {
            return null;
        }

        public JToken toJson(IParamsFilter filter)
        {
            // A null value yields null, which the owning node's toJson skips, so the key is left
            // out of the output.
            if (_currentValue == null) return null;
            return JToken.FromObject(_currentValue);
        }

        protected com.zalrenex.parser.MathElement _mathValue;
        protected string _extra;
        protected string _currentInnerValue;

        public ConfigType getConfigType()
        {
            return ConfigType.stringType;
        }
    }
}
