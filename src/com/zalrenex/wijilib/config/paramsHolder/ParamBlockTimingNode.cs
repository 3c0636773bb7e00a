/*
 * Computes a block's timing string by joining the timings of the sources feeding its active
 * inputs, separated by the "_blockTimingSep" node's value or "|". When the result is empty and
 * every input is nullable, including the case of no inputs, it falls back to the "_cronref" node's
 * value, where "none" becomes null. Without that node it falls back to ">" plus the block number.
 * Changes are reported through the block's OnOptionChanged.
 */
using System;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public class ParamBlockTimingNode : ParamStringNode
    {
        public ParamBlockTimingNode(IFieldNode parent, string name) : base(parent, name, null)
        {
            _calcDependFrom.Add("//blocks/");
            _calcDependFrom.Add("//inouts/");
            _calcDependFrom.Add("_cronref");
            _calcDependFrom.Add("_blockTimingSep");
        }

        public override bool isCalc()
        {
            return true;
        }

        override public bool updateValue()
        {
            string val = null;

            IFieldNode cronref;

            var inouts = this._parent.getBlock().getInputs();
            string timingSep = "|";
            // The separator is looked up on each update; a missing or empty value falls back to
            // "|".
            IFieldNode timingSepN = getBlock().findNode("_blockTimingSep", null);
            if (timingSepN!=null)
            {
                timingSep = PHU.asString(timingSepN.getValue(ParamReturnType.NO_OUT));
            }
            if (String.IsNullOrEmpty(timingSep)) timingSep = "|";

            // Stays true only if every input is nullable, and stays true when there are no inputs.
            bool nullable = true;

            if (inouts != null && inouts.Count > 0)
            {
                string s = "";

                for (int i = 0; i < inouts.Count; i++)
                {
                    // The nullable test covers all inputs, active or not.
                    if(!PHU.asBool(inouts[i].getParamValue(FBase.nullable), false)) nullable = false;
                    if (PHU.asBool(inouts[i].getParamValue(FViewExt.active), true))
                    {
                        OutputNode n = inouts[i].getSource();
                        if (n != null)
                        {
                            // Timing comes from the parent's data-id controller for the source
                            // output, and empty timings are skipped, e.g. "a" and "b" with "|"
                            // give "a|b".
                            DataIdController.DataIdInfos dii = this._parent.getBlock().getParent().getDataIds().find(n);
                            if (dii != null)
                            {
                                var ss = dii.getTiming();
                                if (!String.IsNullOrEmpty(ss))
                                {
                                    if (s.Length > 0) s += timingSep;
                                    s += ss;
                                }
                            }
                            else
                            {
                                // A source without data-id info only logs to the console and adds
                                // nothing.
                                System.Console.WriteLine("nodii ?");
                            }

                        }
                    }
                }
                val = s;

            }
            if (String.IsNullOrEmpty(val) &&
                nullable)
            {
                // only accept to reset timing if block has nullable inouts, otherwise, result is the same, but timing gets messed
                if ((cronref = _parent.getBlock().findNode("_cronref", null)) != null)
                {
                    var refT = (PHU.asString(cronref.getValue(ParamReturnType.BASIC)));
                    if (refT == "none") refT = null;
                    val = refT;
                }
                else
                {
                    // For example, block number 7 gives ">7".
                    val = ">" + _parent.getBlock().getBlockNumber();
                }
            }

            // Notifies when the value differs or the current value is not a string.
            if (!(_currentValue is string) || val !=(string)_currentValue)
            {
                object oldValue = this._currentValue;
                this._currentValue = val;
                getBlock().OnOptionChanged(this, oldValue, this._currentValue);
                return true;
            }
            return false;
        }

    }
}
