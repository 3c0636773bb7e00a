/*
 * Computes a block's depth in the connection graph. A block with no active, connected input gets
 * 0; otherwise its depth is one more than the deepest block feeding one of its active inputs. The
 * depth is recalculated when blocks or inouts change, and the node notifies the block only when
 * the value differs.
 */
using System;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public class ParamBlockDepthNode : ParamDoubleNode
    {
        public ParamBlockDepthNode(IFieldNode parent, string name) : base(parent, name, 0)
        {
            _calcDependFrom.Add("//blocks/");
            _calcDependFrom.Add("//inouts/");
        }

        override public bool updateValue()
        {
            // For example, inputs fed by blocks at depths 0 and 2 give max(1, 3) = 3.
            double val = 0;
            
            var inouts = this._parent.getBlock().getInputs();
            if (inouts != null && inouts.Count > 0)
            {
                for (int i = 0; i < inouts.Count; i++)
                {
                    // An input with no "active" value counts as active.
                    if (PHU.asBool(inouts[i].getParamValue(FViewExt.active), true)){
                        OutputNode n = inouts[i].getSource();
                        if (n != null)
                        {
                            // Reads the source block's stored depth instead of recomputing it, so
                            // the result follows whatever the source currently holds.
                            val = Math.Max(val, PHU.asDouble(n.getBlock().getBlockInfo().getParamValue("depth")) + 1);
                        }
                    }
                }
            }

            // Also reports a change when the current value is not a double.
            if (!(_currentValue is double) || ((double)_currentValue) != val)
            {
                var oldValue = this._currentValue;
                this._currentValue = val;
                getBlock().OnOptionChanged(this, oldValue, this._currentValue);
                return true;
            }
            return false;
        }

        public override bool isCalc()
        {
            return true;
        }
    }
}
