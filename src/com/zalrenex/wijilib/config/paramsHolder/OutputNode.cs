/*
 * An output endpoint whose value is always derived: setValue ignores its argument and rebuilds the
 * list of input names connected to this output from the block's in/out registry. When that list
 * changes, the block is notified and the cached destinations are marked stale. getDestinations
 * then resolves each name to an InputNode. getUiValue hides connections that belong to the parent
 * template block before translating for the UI. Nested params expose which inputs may be connected
 * or created.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public class OutputNode : BaseInOutNode
    {            
        /// <summary>
        /// Shared by every instance whenever there are no destinations, so callers must not write
        /// into it.
        /// </summary>
        static protected InputNode[] _emptyDest = new InputNode[0];

        /// <summary>
        /// Set when setValue sees a new connection list; getDestinations rebuilds _dest only while
        /// this is set.
        /// </summary>
        protected bool _destInvalidated;
        protected InputNode[] _dest;
        
        public OutputNode(BlockNode block, IFieldInfoWithContext def) : base(block, def)
        {
        }

        public override string getJsonValueName()
        {
            return "to";
        }

        protected override void populateVirtualNodes()
        {
            appendParamNode(new CanConnectTo(this));
            appendParamNode(new CanCreate(this));           
            // For an output named out1 the default formula is "=outCommands(${out1})".
            if (getParam(FBase.outValue) == null)
                appendParamNode(new FieldParamNode(FBase.outValue, this,
                                                   "=outCommands(${" + _name + "})"));
            // dataIdTTL gets the fixed default only when no param named tags.dataIdTTL exists.
            if (getParam("tags.dataIdTTL") == null)
                appendParamNode(new FieldParamNode("dataIdTTL", this, "=94608000", true));
        }

        public override bool setValue(object value)
        {
            bool valueChanged = false;

            // The argument is never used; the connected inputs come from the registry, keyed by
            // this output's full name.
            string[] connTo = InOutController.getNames(getInOuts().getInputs(fullName()));
            // The second clause treats a null array and a non-null array as different, whatever
            // ArrayEquals reports for that pair.
            if (!ArrayUtilities.ArrayEquals(_currentValue as string[], connTo) || (_currentValue as string[] == null) != (connTo == null))
            {
                valueChanged = true;
            }
            if (valueChanged)
            {
                object oldValue = _currentValue;
                _currentValue = connTo;
                _destInvalidated = true;
                getBlock().OnOptionChanged(this, oldValue, _currentValue);
            }
            return valueChanged;
        }

        public InputNode[] getDestinations()
        {
            if (_destInvalidated)
            {
                // Refreshes _currentValue first, so resolution uses the current connections.
                setValue(null);
                if (!(_currentValue is string[]))
                {
                    _dest = _emptyDest;
                }
                else
                {
                    string[] names = (string[]) _currentValue;
                    if (names.Length == 0)
                    {
                        _dest = _emptyDest;
                    }
                    else
                    {
                        InputNode[] newDest = new InputNode[names.Length];
                        for (int ix = 0; ix < newDest.Length; ix++)
                            newDest[ix] = getBlock().getParent().getOptionNode(names[ix]) as InputNode;
                        _dest = newDest;
                    }
                }
            }
            
            return _dest;
        }

        /// <summary>
        /// Always calculated, because the value comes from the connections rather than from user
        /// input.
        /// </summary>
        public override bool isCalc()
        {
            return true;
        }

        public override Object getUiValue(ParamReturnType returnType)
        {
            string[] value = getValue(returnType) as string[];
            if (value == null)
                return "";
            // Inside a template block, entries pointing into that template are dropped. With
            // template T, "x|T.in1" and "T.a|b" are removed. Entries whose '|' is missing or at
            // position 0 are kept.
            if (getBlock().getParentTemplateBlock()!=null)
            {
                int count = 0;
                for (int ix = 0; ix < value.Length; ix++)
                {
                    if (value[ix] != null && value[ix].IndexOf('|') > 0)
                    {
                        if (value[ix].Contains("|" + getBlock().getParentTemplateBlock().name() + "."))
                        {
                            count++;
                            value[ix] = null;
                        }
                        else if (value[ix].StartsWith(getBlock().getParentTemplateBlock().name() + "."))
                        {
                            count++;
                            value[ix] = null;
                        }
                        else
                            System.Console.Write("");                       
                    }
                }
                // Compacts the surviving non-null entries into an array shorter by count, e.g.
                // ["x|T.in1","y"] becomes ["y"].
                if (count > 0)
                {
                    string[] newValue = new string[value.Length - count];
                    for (int ix = 0, ixs = 0; ixs < value.Length && ix < newValue.Length; ixs++)
                    {
                        if ( value[ixs] != null)
                           newValue[ix++] = value[ixs];
                    }
                    value = newValue;
                }
            }
            return InOutController.translateVirtualToUi(value);
        }

        public override object updateValueFromUi(object uiValue)
        {
            // A uiValue that is not a string array is passed on as null.
            return InOutController.translateVirtualFromUi(uiValue as string[]);
        }

        public override void inOutInvalidated()
        {
            base.inOutInvalidated();
            // After the base invalidation, the connection list is recomputed so a change is
            // detected and reported.
            setValue(null);
        }

        /// <summary>
        /// Param whose computed value lists the names of existing inputs this output may connect
        /// to.
        /// </summary>
        public class CanConnectTo : BaseInOutParam
        {
            public CanConnectTo(IFieldNode parent)
            {
                _name   = "canConnectTo";
                _parent = parent;
            }

            protected override string[] calcNewValue()
            {
                return InOutController.getNames(getBlock().getParent().getInOuts().filterExistingInputs(_parent));
            }
        }

        /// <summary>
        /// Param listing inputs that could be created for this output. A creatable input definition
        /// is looked up by name, and the param serializes to JSON through createToJson.
        /// </summary>
        public class CanCreate : BaseInOutParam
        {
            public CanCreate(IFieldNode parent)
            {
                _name   = "canCreate";
                _parent = parent;
            }

            public override IFieldInfo getConfigInfos(string name)
            {
                return getInOuts().findCreatableInput(name);
            }
            
            protected override JToken specificToJson(IParamsFilter filter, object value)
            {
              return createToJson(filter,value);
            }

            protected override string[] calcNewValue()
            {
                return InOutController.getNames(getBlock().getParent().getInOuts().filterCreatableInputs(_parent));
            }
        }
    }

}
