/*
 * Builds a block's displayed description from the translated base description. When visible
 * outputs feed blocks whose visibility is "inner", it appends an HTML list with one item per such
 * output holding those blocks' descriptions. An inner block's description comes from its own node
 * of this kind, so the lists can nest. The value is recomputed on every structural change and when
 * basedescription changes, and setValue only triggers that recomputation.
 */
using System.Collections.Generic;
using com.zalrenex.parser;
using Newtonsoft.Json.Linq;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public class ParamBlockDescNode : FieldParamNodeBase
    {

        public ParamBlockDescNode(IFieldNode parent, ParamTranslatedNode baseDesc)
        {
            this._parent = parent;
            this._name = "description";
            this._baseDesc = baseDesc;
            this.setIsLangDependant(true);
            // Makes the node recalculate when the sibling basedescription parameter changes.
            _calcDependFrom.Add("$block:" + _baseDesc.name());
            // update this value each time a block structure change occurs
            this._alwaysRecalc = true;
            _calcDependFrom.Add("//blocks/");
            _calcDependFrom.Add("//inouts/");
        }

        public override bool updateValue()
        {
            // Reads only the current base text.
            string baseDesc = _baseDesc.getValue(ParamReturnType.ONLY_CURRENT) as string;

            // concat description from inouts
            string sup = "";
            if (_preChildren != null) sup += _preChildren;
            IReadOnlyList<OutputNode> outs = this._parent.getBlock().getOutputs();

            // An output yields an item only if at least one connected input belongs to an inner
            // block; an output feeding inner blocks A and B gives
            // <li><div>A</div><div>B</div></li>.
            foreach (var o in outs)
            {
                string preOut = _preOutput; // "<li>"
                bool hasInner = false;
                if (o.visible())
                {
                    var inouts = o.getInOuts().getInputs(o.fullName());
                    foreach (var i in inouts)
                    {
                        if (i.getBlock().getBlockInfo().getVisibility() == "inner")
                        {
                            hasInner = true;
                            preOut += _preChild; // "<div>";
                            preOut += i.getBlock().getBlockInfo().getDescritption();
                            preOut += _postChild; // "</div>";
                        }
                    }
                    preOut += _postOutput; // "</li>"
                    if (hasInner) sup+= preOut;
                }
            }
            if (_postChildren != null) sup += _postChildren;

            // sup always includes the opening and closing list wrappers, so a greater length means
            // at least one item was added.
            if (sup.Length > (_preChildren.Length + _postChildren.Length))
            {
                baseDesc += sup;
            }

            if (PHU.isDifferent(this._currentValue, baseDesc))
            {
                var oldValue = this._currentValue;
                // While the parent suspends write calculation, the text is not stored, yet
                // OnOptionChanged still fires with it and the method returns true.
                if(! _parent.getBlock().getParent().IsSuspendedWriteCalc())
                    this._currentValue = baseDesc;
                
                getBlock().OnOptionChanged(this, oldValue, baseDesc);
                return true;
            }
            return false;
        }

        public override bool setValue(object value)
        {
            // The incoming value is ignored; the text is always recomputed.
            return updateValue();
        }

        public override ConfigType getConfigType()
        {
            return (ConfigType.stringType);
        }


        override public FBase getParamType()
        {
            return null;
        }
        override public bool isCalc()
        {
            return true;
        }
        override public bool isInDouble()
        {
            return false;
        }

        override protected bool isArrayWithLabel()
        {
            return false;
        }
        override protected bool isForcedObjectArray()
        {
            return false;
        }
        override protected JToken specificToJson(IParamsFilter filter, object value)
        {
            // This node yields no JSON through specificToJson.
            return null;
        }

       
        public override bool applyConstraints()
        {
            return false;
        }

        protected ParamTranslatedNode _baseDesc;

        /// <summary>
        /// Wrapper markup used in updateValue; a subclass can change these to emit different
        /// markup.
        /// </summary>
        protected string _preChildren = "<ul>";
        protected string _postChildren = "</ul>";
        protected string _preOutput = "<li>";
        protected string _postOutput = "</li>";
        protected string _preChild = "<div>";
        protected string _postChild = "</div>";
        public override List<string> getCalcDependFrom()
        {
            return base.getCalcDependFrom();
        }
    }
}
