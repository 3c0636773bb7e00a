/*
 * Holds the "$block" parameter set for one block, built once from the block's template by the
 * constructor through initParams. That set covers label, descriptions, visibility, type, action
 * flags, timing, depth, command and exists. Every parameter goes into the base class's
 * lowercase-keyed dictionary through appendParamNode, and the node's own value is a JSON string
 * identifying template version, template name and block number. Most IFieldNode members here are
 * inert and return false, null or NaN. toJson serializes every parameter except those added
 * through appendInternalParam. The description, timing and depth parameters compute their values
 * from this block and from the info nodes of connected blocks.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.parser;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public class BlockInfoNode : FinalNodeWithParam, IFieldNode
    {
        /// <summary>
        /// Source of every template, context and parent lookup in initParams; setBlock does
        /// nothing, so it stays the block given to the constructor.
        /// </summary>
        protected BlockNode _block;
        protected ParamBlockDescNode _descNode;
        /// <summary>
        /// Parameters added through appendInternalParam; they stay reachable by name lookup but
        /// toJson skips them. initParams registers only "command" here.
        /// </summary>
        protected List<IFieldParamNode> _internalNodes = new List<IFieldParamNode>();

        public BlockInfoNode(BlockNode block)
        {
            _block = block;

            _name = "$block";
            // initParams reads _block and _name, so both must be set before this call.
            initParams();
        }

        override public string fullName()
        {
            // For example, a block named "b1" gives "b1.$block".
            return _block.blockName() + "." + _name;
        }

        public void setVisibility(bool? inner)
        {
            // null maps to "both", true to "inner" and false to "independant"; getVisibilityBool
            // reads these exact strings back.
            string b = "both";
            if (inner != null) b = (inner ?? false) ? "inner" : "independant";
            getParam("visibility").setValue(b);
        }

        public override bool applyConstraints()
        {
            return false;
        }


        public ParamBlockDescNode getDescNode()
        {
            return _descNode;
        }


        public string getDescritption()
        {
            // Yields the text computed by the description node, or null when that value is not a
            // string.
            return _descNode.getValue(ParamReturnType.NO_OUT) as string;
        }

        public string getVisibility()
        {
            return (string)this.getParam("visibility").getValue();
        }

        public bool? getVisibilityBool()
        {
            // Any stored value other than the two mapped strings, including "both", comes back as
            // null.
            string b = getVisibility();
            if (b == "inner") return true;
            if (b == "independant") return false;
            return null;
        }

        public void initParams()
        {

            // Becomes JSON text such as {"v":…,"b":…,"n":…}; getJsonValue and ToString return it
            // unchanged.
            var t = new JObject();
            t.Add("v", _block.getTemplate().getVersion());
            t.Add("b", _block.getTemplate().name());
            t.Add("n", _block.getBlockNumber());
            _currentValue = t.ToString();

            string bname = this._block.getTemplate().name();
            // Keeps the last dot-separated segment, e.g. "a.b.c" gives "c"; a name without a dot
            // is kept whole. The result also builds the "info." translation key.
            int i = bname.LastIndexOf(".");
            if (i >= 0) bname = bname.Substring(i + 1);

            var z = _block.getBlockDuplicateNum();
            string zs = null;
            // Only duplicates get a suffix: duplicate number 1 gives " (2)", while 0 gives none.
            if (z > 0)
            {
                zs = " (" + (z+1).ToString() +")";
            }

            appendParamNode(new ParamTranslatedNode(this, "label", bname, false, zs));
            // Created before the description node because ParamBlockDescNode reads it and depends
            // on "$block:basedescription".
            var desc = new ParamTranslatedNode(this, "basedescription", "text", true);

            appendParamNode(_descNode = new ParamBlockDescNode(this, desc));
            appendParamNode(desc);

            appendParamNode(new ParamTranslatedNode(this, "minDescription", "mintext", true));

            appendParamNode(new ParamTranslatedNode(this, "info", "info." + bname, true));

            appendParamNode(new ParamStringNode(this, "visibility", "independant"));
            appendParamNode(new ParamStringNode(this, "ingroup", ""));
            // The full template name with dots replaced, e.g. "a.b" becomes "a_b".
            string kddd = _block.getTemplate().name().Replace(".", "_");

            appendParamNode(new ParamStringNode(this, "type", kddd));
            appendParamNode(new ParamDoubleNode(this, "uiWeight", _block.getTemplate().getUiWeight()));

            if(_block.getTemplate().name() == "retrieve")
            {
                appendParamNode(new ParamStringNode(this, "displayMode", "mini"));
            }

            // show close button if this block can be removed
            if (_block.getTemplate().isUniqueBlock() || !DeviceInformations.isBridgeBox((PHU.asString(_block.getParent().getValue("SN", ParamReturnType.ALL)))))
            {
                // Not deletable when the template is unique or when DeviceInformations does not
                // recognise the parent's SN value as a bridge box; otherwise the next branch
                // allows deletion.
                appendParamNode(new ParamBoolNode(this, "canBeDeleted", false));
            }
            else {
                appendParamNode(new ParamBoolNode(this, "canBeDeleted", true));
            }

            appendParamNode(new ParamBoolNode(this, "showAdvanced", false));

            // if has action
            if (!String.IsNullOrEmpty(_block.getTemplate().getDefaultActionName()))
            {
                // True when the default action object is absent, has no exists expression, or its
                // exists expression evaluates true in this node's math context. The leading name
                // check always holds inside this branch.
                appendParamNode(new ParamBoolNode(this, "action", !String.IsNullOrEmpty(_block.getTemplate().getDefaultActionName()) && (this._block.getTemplate().getDefaultAction() == null || !this._block.getTemplate().getDefaultAction().hasExists() || this._block.getTemplate().getDefaultAction().getExists(getMathContext()))));
                appendParamNode(new ParamTranslatedNode(this, "actionLabel", "options." + _block.getTemplate().getDefaultActionName(), false));
                appendParamNode(new ParamStringNode(this, "actionIcon", "fas fa-bolt"));

                if (_block.getTemplate().getDefaultAction() != null)
                {
                    // Forced when either the actionShowState or the alwaysEnabled tag is true;
                    // each tag defaults to false and is evaluated in the block's math context.
                    appendParamNode(new ParamBoolNode(this, "actionForceEnabled", _block.getTemplate().getDefaultAction().getTagb("actionShowState", _block.getMathContext(), false) || _block.getTemplate().getDefaultAction().getTagb("alwaysEnabled", _block.getMathContext(), false)));
                }
            }

            appendParamNode(new ParamBlockTimingNode(this, "timing"));

            appendParamNode(new ParamBlockDepthNode(this, "depth"));

            // The template's cron command with file references renumbered for this block;
            // internal, so toJson leaves it out.
            appendInternalParam(new ParamStringNode(this, "command", StringUtilities.replaceInString(_block.getTemplate().getCronCommand(), this._block.getFilesRenumbered())));

            if (getParam("exists") == null)
            {
                // A constant true "exists" is added only when no parameter of that name
                // (case-insensitive) is registered yet.
                appendParamNode(new ParamBoolNode(this, "exists", true));
            }
    }

        public bool exists(IContext c)
        {
            // The context argument is unused; the stored value goes through PHU.asBool with true
            // as the fallback.
            return PHU.asBool(getParam("exists").getValue(), true);
        }

        protected void appendInternalParam(IFieldParamNode pn)
        {
            appendParamNode(pn);

            _internalNodes.Add(pn);
        }

        /// <summary>
        /// Walks parameters in sorted lowercase-key order, skips internal ones and those whose JSON
        /// is null, and lets the filter decide how each value is added. Returns null rather than an
        /// empty object.
        /// </summary>
        public JToken toJson(IParamsFilter filter)
        {
            JObject o = new JObject();

            foreach (IFieldParamNode p in this.getParamNodes().Values)
            {
                if (!_internalNodes.Contains(p))
                {
                    var js = p.toJson(filter);
                    if (js == null) continue;

                    filter.addParamValue(o, p, p.name(), js);
                }
            }

            if (o.Count == 0) return null;
            return o;
        }


        /// <summary>
        /// The return type is ignored; the JSON identity string is always returned.
        /// </summary>
        public JToken getJsonValue(ParamReturnType returnType)
        {
            return new JValue(_currentValue);
        }


        override public BlockNode getBlock()
        {
            return _block;
        }

        override public IContext getMathContext()
        {
            return _block.getMathContext();
        }

        override public MathParser getMathParser()
        {
            return _block.getTemplate().getMathParser();
        }

        override public bool isCalc()
        {
            return true;
        }
        override public bool isInDouble()
        {
            return false;
        }

        /// <summary>
        /// External writes are refused; the value is fixed in initParams.
        /// </summary>
        override public bool setValue(object value)
        {
            return false;
        }

        public bool delete()
        {
            return false;
        }


        public bool update(IFieldNode node)
        {
            return false;
        }


        public bool hasOut()
        {
            return false;
        }


        public IFieldInfoWithContext getDefinition()
        {
            return null;
        }


        public void setBlock(BlockNode block)
        {
            // not setter
        }

        public override bool updateValue()
        {
            return false;
        }

        public bool visible()
        {
            return true;
        }

        public DataTypeProbe getOutputDatatype()
        {
            return null;
        }

        public object updateValueFromUi(object uiValue)
        {
            return uiValue;
        }

        /// <summary>
        /// Declared on this class, these FBase-typed lookups return null or NaN through a
        /// BlockInfoNode reference, while the string-keyed lookups from the base class still search
        /// the parameter dictionary.
        /// </summary>
        public FieldParamNode getParam(FBase type)
        {
            return null;
        }

        public FieldParamNode getTag(string tagName)
        {
            return null;
        }

        public object getParamValue(FBase type)
        {
            return null;
        }

        public bool? getParamValueBool(FBase type)
        {
            return null;
        }

        public string getParamValueString(FBase type)
        {
            return null;
        }

        public double getParamValueDouble(FBase type)
        {
            return Double.NaN;
        }

        public void unitUpdated(object oldValue, object newValue)
        {
        }

        public object getModifiedValue()
        {
            return null;
        }

        public JToken getJsonModifiedValue()
        {
            return null;
        }

        public override string ToString()
        {
            return (this._name + "=" + this._currentValue);
        }

        public BlockNode getVirtualBlock()
        {
            return null;
        }

        public void setVirtualBlock(BlockNode virtualBlock)
        {
            // nope, not here.
        }
    }
}
