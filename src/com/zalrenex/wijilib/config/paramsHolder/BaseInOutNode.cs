/*
 * Provides shared behaviour for option nodes whose value is a list of other option names, and for
 * the parameters that hold such lists. BaseInOutNode returns no value while its block does not
 * exist, builds its virtual nodes after the base option nodes, and serializes its label, view
 * params, in/out params and UI value into one JSON object. BaseInOutParam recomputes its string
 * array from calcNewValue whenever it is set, updated or invalidated, and reports changes through
 * the block's OnOptionChanged. It also turns the stored names into JSON entries whose id, label
 * and icon come from the referenced blocks. The static helpers swap '.' and '#' between stored
 * names and their UI form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.wijilib.config;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public abstract class BaseInOutNode : FieldNode
    {
        /// <summary>
        /// A '#' in UI text becomes '.', so 'block#in1' becomes 'block.in1'. StringToUi does the
        /// reverse, so a round trip restores a name only when the name had no '#' of its own.
        /// </summary>
        public static string StringFromUi(string fromUi)
        {
            if (fromUi == null)
                return null;
            return fromUi.Replace('#', '.');
        }

        /// <summary>
        /// A null array maps to null; each element is converted on its own, and null elements stay
        /// null.
        /// </summary>
        public static string[] StringsFromUi(string[] fromUi)
        {
            if (fromUi == null)
                return null;
            string[] strs = new string[fromUi.Length];
            for (int i = 0; i < fromUi.Length; i++)
            {
                strs[i] = StringFromUi(fromUi[i]);
            }
            return strs;
        }

        public static string StringToUi(string fromBase)
        {
            if (fromBase == null)
                return null;
            return fromBase.Replace('.', '#');
        }

        public static string[] StringsToUi(string[] fromBase)
        {
            if (fromBase == null)
                return null;
            string[] ou = new string[fromBase.Length];
            for (int i = 0; i < fromBase.Length; i++)
            {
                ou[i] = StringToUi(fromBase[i]);
            }
            return ou;
        }


        public BaseInOutNode(BlockNode block, IFieldInfoWithContext def) : base(block, def) { }

        /// <summary>
        /// Prefixes the block name, so block 'pump' and name 'in1' give 'pump.in1'.
        /// </summary>
        public override string fullName()
        {
            return getBlock().blockName() + '.' + _name;
        }

        /// <summary>
        /// Yields null while the owning block does not exist, before any base lookup.
        /// </summary>
        public override object getValue(ParamReturnType returnType)
        {
            if (!getBlock().exists())
                return null;
            return base.getValue(returnType);
        }

        protected abstract void populateVirtualNodes();
        public abstract string getJsonValueName();

        // from FieldNode
        public override bool isCalc()
        {
            // Counts as calculated only when its definition carries a calcValue parameter.
            return _def.has(FBase.calcValue);
        }

        public override bool applyConstraints()
        {
            return false;
        }

        public override bool isInDouble()
        {
            return false;
        }

        /// <summary>
        /// Runs the base population before populateVirtualNodes, so subclasses build their virtual
        /// nodes only after the regular option nodes exist.
        /// </summary>
        protected override void populateOptionNode()
        {
            base.populateOptionNode();
            populateVirtualNodes();
        }

        // specific methods
        public virtual void inOutInvalidated()
        {
            foreach (INodeBlock pn in getParamNodes().Values)
            {
                if (pn is BaseInOutParam)
                    ((BaseInOutParam)pn).inOutInvalidated();
            }
        }

        public InOutController getInOuts()
        {
            return getBlock().getParent().getInOuts();
        }

        /// <summary>
        /// Looks the name up in the parent holder's definitions and drops the context; an unknown
        /// name gives null.
        /// </summary>
        public virtual IFieldInfo getConfigInfos(string name)
        {
            IFieldInfoWithContext conf = getBlock().getParent().getDefinition(name);
            if (conf != null)
                return conf.withoutContext();
            return null;
        }

        public override JToken toJson(IParamsFilter filter)
        {
            JObject d = new JObject();
            // The translated definition name is emitted as the label only when no explicit label
            // param node exists, so an explicit label is not overwritten.
            if (getParam(FBase.label) == null)
            {
                filter.addParamValue(d, this, "label", _def.getTranslatedName(null));
            }
            foreach (IFieldParamNode p in getParamNodes().Values)
            {
                // Only in/out params and the visible, advanced, label, enabled and active params
                // are serialized; all other params are left out of the JSON.
                if (p is BaseInOutParam || p.getParamType() == FView.visible || p.getParamType() == FView.advanced || p.getParamType() == FBase.label || p.getParamType() == FView.enabled || p.getParamType() == FViewExt.active)
                {
                    JToken t = p.toJson(filter);
                    filter.addParamValue(d, p, p.name(), t);
                }
            }
            // The node's own value goes under the key the subclass chooses through
            // getJsonValueName.
            object o = getUiValue(ParamReturnType.NO_OUT);
            filter.addParamValue(d, this, getJsonValueName(), o);
            return d;
        }
    }

    public abstract class BaseInOutParam : FieldParamNodeBase
    {
        protected string[] _arrValue;

        protected abstract string[] calcNewValue();

        /// <summary>
        /// The argument is ignored: the new array always comes from calcNewValue. A change means
        /// the arrays differ under ArrayEquals, or exactly one of them is null. On a change,
        /// _hasValue is set unless the holder is suspending calculated writes, and OnOptionChanged
        /// receives the old array before the new one is stored in both _arrValue and _currentValue.
        /// Returns whether anything changed.
        /// </summary>
        public override bool setValue(object value)
        {
            string[] newValue = calcNewValue();
            bool ret = (!ArrayUtilities.ArrayEquals<string>(newValue, _arrValue) || newValue == null != (_arrValue == null));
            if (ret)
            {
                if (!getBlock().getParent().IsSuspendedWriteCalc())
                    _hasValue = true;
                getBlock().OnOptionChanged(this, _arrValue, newValue);
                _arrValue = newValue;
                _currentValue = _arrValue;
            }
            return ret;
        }

        public override bool updateValue()
        {
            return setValue(null);
        }

        public string[] getArrayValue()
        {
            return _arrValue;
        }

        public override bool isCalc()
        {
            return true;
        }

        public override bool isInDouble()
        {
            return false;
        }

        public override ConfigType getConfigType()
        {
            return ConfigType.listType;
        }

        public override FBase getParamType()
        {
            return null;
        }

        public virtual IFieldInfo getConfigInfos(string name)
        {
            IFieldInfoWithContext conf = getBlock().getParent().getDefinition(name);
            if (conf != null)
                return conf.withoutContext();
            return null;
        }

        /// <summary>
        /// Emits one entry per distinct template among the stored names; each entry's id comes from
        /// the first name seen for that template.
        /// </summary>
        protected Newtonsoft.Json.Linq.JToken createToJson(IParamsFilter filter, object value)
        {
            if (_arrValue == null)
                return null;
            JArray d = new JArray();
            List<IBlockInfo> blocks = new List<IBlockInfo>();
            foreach (string n in _arrValue)
            {
                IBlockInfo bl = getConfigInfos(n).getTemplate();
                if (!blocks.Contains(bl))
                {
                    blocks.Add(bl);
                    string name = InOutController.translateVirtualToUi(n);
                    d.Add(new JObject(new JProperty("id", name), new JProperty("label", bl.getTranslatedName(null)), new JProperty("icon", bl.getImagePath())));
                }
            }
            return d;
        }

        /// <summary>
        /// The first pass resolves each stored name to its option node, skipping names that have
        /// none, and counts nodes per block, using the parent template block when there is one. The
        /// second pass emits one entry per resolved node in stored order. Each label is the block's
        /// translated name followed by the node's label in parentheses, such as 'Pump (Inlet)'.
        /// </summary>
        protected Newtonsoft.Json.Linq.JToken inoutToJson(IParamsFilter filter, object value)
        {
            if (_arrValue == null)
                return null;
            JArray d = new JArray();
            IFieldNode[] nodes = new IFieldNode[_arrValue.Length];
            // this part is to check if two nodes have the same parent blocknode
            // so that we show the node's name instead of (or as well as?) the main block as title
            Dictionary<BlockNode, int> dic = new Dictionary<BlockNode, int>();
            for (int i = 0;i < _arrValue.Length;i++)
            {
                IFieldNode fn = getBlock().getParent().getOptionNode(_arrValue[i]);
                if (fn != null)
                {
                    nodes[i] = fn;
                    BlockNode bn = fn.getBlock();
                    if (bn.getParentTemplateBlock() != null)
                        bn = bn.getParentTemplateBlock();
                    if (dic.ContainsKey(bn))
                        dic[bn] += 1;
                    else
                        dic[bn] = 1;
                }
            }
            for (int i = 0; i < _arrValue.Length; i++)
            {
                IFieldNode fn = nodes[i];
                if (fn != null)
                {
                    BlockNode bn = fn.getBlock();
                    if (bn.getParentTemplateBlock() != null)
                        bn = bn.getParentTemplateBlock();
                    string name = InOutController.translateVirtualToUi(_arrValue[i]);
                    string bname = bn.getTranslatedName();
                    bname += " (" + fn.getParamValueString(FBase.label) + ")";
                    d.Add(new JObject(new JProperty("id", name), new JProperty("label", bname), new JProperty("icon", bn.getTemplate().getImagePath())));
                }
            }
            return d;
        }

        /// <summary>
        /// The JSON for this param lists each referenced node on its own entry through inoutToJson.
        /// </summary>
        protected override JToken specificToJson(IParamsFilter filter, object value)
        {
            return inoutToJson(filter, value);
        }

        public override bool applyConstraints()
        {
            return false;
        }

        protected override bool isForcedObjectArray()
        {
            return true;
        }

        protected override bool isArrayWithLabel()
        {
            return false;
        }

        public InOutController getInOuts()
        {
            return getBlock().getParent().getInOuts();
        }

        /// <summary>
        /// Recomputes the list through setValue, which fires OnOptionChanged only if the list
        /// differs.
        /// </summary>
        public void inOutInvalidated()
        {
            setValue(null);
        }
    }
}
