/*
 * An input endpoint of a block that stores the name of the output it connects from and resolves
 * that name to an OutputNode on demand. setValue either takes the given value directly or, for
 * calculated inputs, evaluates the calcValue param. In both cases a change notifies the block
 * through OnOptionChanged and marks the cached source stale, so the next getSourceInner looks the
 * name up again among the parent's option nodes. UI values pass through InOutController
 * translations in both directions.
 */
using System;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public class InputNode : BaseInOutNode
    {
        /// <summary>
        /// Keeps a reference to the canConnectFrom param that populateVirtualNodes appends.
        /// </summary>
        private CanConnectFrom _canConnectFrom;
        /// <summary>
        /// Set on every value change; getSourceInner re-resolves _source only while this is set,
        /// otherwise it returns the cached node.
        /// </summary>
        protected bool _sourceInvalidated;
        protected OutputNode _source;

        public InputNode(BlockNode block, IFieldInfoWithContext def) : base(block, def)
        {
        }

        public override string getJsonValueName()
        {
            return "from";
        }

        protected override void populateVirtualNodes()
        {
            appendParamNode(_canConnectFrom = new CanConnectFrom(this));
            // A default active param ("=1") is added only when none named active exists yet; the
            // remaining params are always appended.
            if (getParam("active") == null)
                appendParamNode(new FieldParamNode(FViewExt.active, this, "=1"));                    
            // Each formula embeds this input's name, e.g. an input named in1 gets
            // "=inputDt('in1')".
            appendParamNode(new FieldParamNode("dt", this,      "=inputDt('"    + _name + "')",false));
            appendParamNode(new FieldParamNode("channel", this, "=inputCh('"    + _name + "')",false));
            appendParamNode(new FieldParamNode("ttl", this,     "=inputTTL('"   + _name + "')",false));
            appendParamNode(new FieldParamNode("device", this,  "=inputDevice('"+ _name + "')",false));
            appendParamNode(new FieldParamNode("timing", this,  "=timing('"     + _name + "')", false));
        }

        public override bool setValue(object value)
        {
            bool valueChanged = false;
            if (!this.isCalc())
            {
                if (!object.Equals(_currentValue, value))
                    valueChanged = true;
                if (valueChanged)
                {
                    // The old value is passed explicitly, so handlers get both values before
                    // _currentValue is overwritten.
                    getBlock().OnOptionChanged(this, _currentValue, value);
                    _currentValue = value;
                    _sourceInvalidated = true;
                    _hasValue = true;
                }
            }
            else
            {
                // Calculated branch: the parent is told this node is updating, then calcValue is
                // refreshed and its result becomes the candidate value, ignoring the argument.
                getBlock().getParent().updatingCalc(this);
                getParam(FBase.calcValue).updateValue();
                value = getParamValue(FBase.calcValue);
                // _hasValue is only marked while the parent is not suspending calc writes, though
                // the value itself is still compared and stored.
                if (!getBlock().getParent().IsSuspendedWriteCalc())
                    _hasValue = true;
                if (value != null && value is string && !_dontInterpretString)
                    value = updateValueWithFormat((string)value,null);
                // isDifferent decides the change here, whereas the direct branch uses
                // object.Equals.
                if (isDifferent(value))
                {
                    object oldValue = _currentValue;
                    _currentValue = value;
                    _sourceInvalidated = true;
                    if (getBlock() != null)
                        getBlock().OnOptionChanged(this, oldValue, value);
                    return true;
                }
            }
            return valueChanged;
        }

        public OutputNode getSource()
        {
            // Returns null when the exists param is false or the block does not exist;
            // getSourceInner skips these checks.
            if (getParamValueBool(FBase.exists) == false || getBlock().exists()==false )
            {
                return null;
            }
            return getSourceInner();
        }
        
        public OutputNode getSourceInner()
        {
            if (_sourceInvalidated)
            {
                if (_currentValue == null)
                    _source = null;
                else
                {
                    _source = getBlock().getParent().getOptionNode(_currentValue as string) as OutputNode;
                }
                // Fallback for template-qualified names: with a value "a|out1" and a parent
                // template block named T, the lookup retries with "a|T.out1". A '|' at position 0
                // does not qualify.
                if (_source == null && _currentValue is string)
                {
                    string nameTemplate = (string) _currentValue;
                    if (nameTemplate.IndexOf('|')>0 && getBlock().getParentTemplateBlock()!=null)
                    {
                        int stIx     = nameTemplate.IndexOf('|');
                        string block = getBlock().getParentTemplateBlock().blockName();
                        nameTemplate = nameTemplate.Substring(0,stIx+1)+
                                       block + "." + nameTemplate.Substring(stIx+1);
                        _source = getBlock().getParent().getOptionNode(nameTemplate) as OutputNode;
                    }
                }
            }
            
            return _source;
        }


        public override Object getUiValue(ParamReturnType returnType)
        {
            // A non-string value reaches the translator as null.
            return InOutController.translateVirtualToUi(getValue(returnType) as string);
        }

        public override object updateValueFromUi(object uiValue)
        {
            if (uiValue == null)
                return null;
            return InOutController.translateVirtualFromUi(uiValue as string);
        }

        public override object getElementValueForText()
        {
            // Produces the source block's label followed by the source's own label in parentheses,
            // e.g. "Pump (flow) ". Without a source, a translated "undefined" is shown in
            // parentheses.
            if (getBlock() != null && getSource() != null)
                return getSource().getBlock().getBlockInfo().getParamValue("label")?.ToString() + 
                       " (" + getSource().getParamValueString(FBase.label)+") ";
            return "("+TranslationManager.Default.t("_.none","undefined")+")";
        }

        public override void inOutInvalidated()
        {
            base.inOutInvalidated();
        }

        /// <summary>
        /// Param whose computed value lists the names of existing outputs this input may connect
        /// from.
        /// </summary>
        public class CanConnectFrom : BaseInOutParam
        {
            public CanConnectFrom(InputNode parent)
            {
                _name   = "canConnectFrom";
                _parent = parent;
            }

            protected override string[] calcNewValue()
            {
                return InOutController.getNames(getBlock().getParent().getInOuts().filterExistingOutputs(_parent));
            }
        }
    }
}
