/*
 * Computes whether a block exists. The result is false when the optional calc node evaluates
 * false. It is also false when a required input (exists and not nullable) has no inner source, its
 * source block does not exist, or that source output's exists value is false. Otherwise the result
 * is true. The calc node's dependencies are merged into this node's own so both recalculate
 * together.
 */
using System.Collections.Generic;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public class ParamBlockExists : ParamBoolNode
    {
        public ParamBlockExists(IFieldNode parent, IFieldParamNode calcNode): base(parent, "exists", true)
        {
            _calcDependFrom.Add("//blocks/");
            _calcDependFrom.Add("//inouts/");
            _calcDependFrom.Add("_cronref");

            _calcNode = calcNode;
            if (calcNode is FieldParamBaseWithMath)
            {
                // Only a FieldParamBaseWithMath calc node contributes its dependencies.
                this._calcDependFrom.AddRange(((FieldParamBaseWithMath)calcNode).getCalcDependFrom());
            }
        }

        override public bool isCalc()
        {
            return true;
        }

        override public bool updateValue()
        {
            bool val = true;

            if (_calcNode != null)
            {
                // Refreshes the calc node first so the value read below is current.
                _calcNode.updateValue();
            }

            if (_calcNode != null && !PHU.asBool(_calcNode.getValue(), true) )
            {
                val = false; // calcNode exists is false
            }
            else
            {
                var inouts = this._parent.getBlock().getInputs();
                if (inouts != null && inouts.Count > 0)
                {
                    // The loop stops at the first failing input because val becomes false.
                    for (int i = 0; i < inouts.Count && val; i++)
                    {
                        // Inputs with no values count as existing and not nullable, so they are
                        // checked.
                        if (PHU.asBool(inouts[i].getParamValue(FBase.exists), true) && !PHU.asBool(inouts[i].getParamValue(FBase.nullable), false))
                        {
                            OutputNode n = inouts[i].getSourceInner();
                            // Checks run in order: no source, source block not existing, then the
                            // source output's own exists value.
                            if (n == null) val = false;
                            else if (n.getBlock() != null && !n.getBlock().exists()) val = false;
                            else if (!PHU.asBool(n.getParamValue(FBase.exists), true)) val = false;
                        }
                    }
                }

            }

            // Notifies only when the value changes or the current value is not a bool.
            if (!(_currentValue is bool) || ((bool)_currentValue) != val)
            {
                var oldValue = this._currentValue;
                this._currentValue = val;
                getBlock().OnOptionChanged(this, oldValue, this._currentValue);
                return true;
            }
            return false;
        }

        protected IFieldParamNode _calcNode;
    }
}
