#define NEW_INITIAL_VALUE
using com.zalrenex.parser;
using com.zalrenex.wijilib.config.paramsHolder;
using System;
using System.Collections.Generic;

namespace com.zalrenex.wijilib.config
{
    public class ParamsMathContext : IContext, IContextWithRawValue, IWithMathParser
    {
        protected IParamsHolder _parent = null;

        public ParamsMathContext(IParamsHolder parent)
        {
            _parent = parent;
        }

        public IParamsHolder getParent()
        {
            return _parent;
        }

        public virtual ValueElement getValue(string name)
        {
            return getValueElement(getRawValue(name));
        }

        public virtual object getRawValue(string name)
        {
            KeyValuePair<string, ParamReturnType> p = PHU.nameWithType(name, ParamReturnType.NO_OUT);
            if (p.Value == ParamReturnType.TRANSFORM_OUT)
            {
                return _parent.getDefinition(name.Substring(1)).getElementValueForUserText(_parent.getValue(name.Substring(1), ParamReturnType.ALL));
            }
            return _parent.getValue(p.Key, p.Value);
        }

        public ValueElement getValueElement(object o)
        {
            if (o is double)
            {
                return new ValueElement((double)o);
            }
            if (o is MathElement)
            {
                return ((MathElement)o).getValue(this);
            }
            if (o is string)
            {
                return new ValueElement((string)o);
            }
            if (o is string[])
            {
                return new ValueElement(string.Join("\n", (string[])o));
            }
            if (o is Array)
            {
                List<MathElement> lst = new List<MathElement>();
                for (int i = 0; i < ((Array)o).Length; i++)
                {
                    lst.Add(getValueElement(((Array)o).GetValue(i)));
                }
                return new ArrayValueElement(lst.ToArray());
            }
            if (o is int || o is uint || o is bool || o is float || o is decimal || o is short || o is ushort || o is long)
            {
                o = Convert.ToDouble(o);
            }
            if (o is DateTime)
            {
                o = (double)ETCU.getEpochFromTime((DateTime)o);
            }
            if (o is TimeSpan)
            {
                o = ((TimeSpan)o).TotalSeconds;
            }
            if (o is double)
            {
                return new ValueElement((double)o);
            }
            if (o != null)
            {
                return new ValueElement(o.ToString());
            }

            return ValueElement.NullElement;
        }

        public bool hasValue(string name)
        {
            return getRawValue(name) != null;
        }

        public virtual void setValue(string name, ValueElement value)
        {
            IBaseFieldInfo f = _parent.getDefinitionOld(name);
            if (f != null)
            {
                if (value == null || !value.hasStringValue(this))
                {
                    unsetValue(name);
                }
                else if (value.hasDoubleValue(this))
                {
                    _parent.setValue(name, f.applyMainValueConstraints(value.getDoubleValue(this), this, true), false, false);
                }
                else
                {
                    _parent.setValue(name, f.applyMainValueConstraints(value.getStringValue(this), this, true), true, false);
                }
            }
        }

        public virtual void setValue(string name, string value)
        {
            _parent.setValue(name, value, true, false);
        }

        public virtual void setValue(string name, double value)
        {
            _parent.setValue(name, value, true, false);
        }

        public virtual void unsetValue(string name)
        {
        }


        // IContext implementation
        public virtual ValueElement DoContextOperation(ContextOperatorInfo operatorInfo, MathElement[] ops, IContext context)
        {
            if (_parent == null || _parent.getHelper() == null)
                return null;
            return _parent.getHelper().DoContextOperation(operatorInfo, ops, context, null);
        }

        // from IWithMathParser
        public MathParser getMathParser()
        {
            return _parent.getBaseTemplate().getMathParser();
        }
    }

    public class OldMathContext : ParamsMathContext
    {
        private ParamsHolder _old;

#if NEW_INITIAL_VALUE
        public OldMathContext(ParamsHolder parent) : base(parent)
        {
            _old = parent;
        }

        public override void unsetValue(string name)
        {
            _old.deleteValue(name);
        }
#endif
    }

    public class MathContext : ParamsMathContext, IWithMathParser
    {
        protected NewParamsHolder _parentNew = null;
        protected string _prefix = "";

        public MathContext(NewParamsHolder parent) : base(parent)
        {
            _parentNew = parent;
        }

        public override object getRawValue(string name)
        {
            string origName = name;
            IFieldNode n = null;
            if (string.IsNullOrEmpty(name)) return ValueElement.NullElement;
            int p = name.IndexOf(':');
            string param = null;
            if (p == 0)
            {
                param = name.Substring(1);
                name = "$block";
            }
            else if (p > 0)
            {
                param = name.Substring(1 + p);
                name = name.Substring(0, p);
            }
            KeyValuePair<string, ParamReturnType> r = PHU.nameWithType(name, ParamReturnType.NO_OUT);
            n = findNode(r.Key);
            if (n != null)
            {
                if (param == "name")
                {
                    return n.getBlock().fullName();
                }
                object o;
                if (param != null)
                {
                    var np = n.getParam(param);
                    o = np == null ? null : np.getValue();
                }
                else
                {
                    o = n.getValue(r.Value);
                    if (o == null)
                    {
                        o = n.getDefinition().getDefaultTypeValue();
                    }
                }
                if (r.Value == ParamReturnType.TRANSFORM_OUT)
                {
                    o = n.getDefinition().getElementValueForUserText(o);
                }

                return o;
            }
            name = origName;
            object ot = null;
            if (_parent != null && name.IndexOf('.') < 0 && !name.StartsWith("//")
                && _parent.OnValueRequested(_prefix + '.' + name, ref ot))
                return ot;
            else if (_parent != null && _parent.OnValueRequested(name, ref ot))
                return ot;
            else if (_parent != null && _parent.OnValueRequested(PHU.getAbsolutePath(name, _prefix), ref ot))
                return ot;
            return null;
        }

        public virtual IFieldNode findNode(string name)
        {
            string absoluteName = _prefix + '.' + name;
            absoluteName = _parent.cleanDefinitionName(absoluteName);
            IFieldNode n = _parentNew.getOptionNode(absoluteName);
            if (n != null)
                return n;
            return _parentNew.getOptionNode(name);
        }


        public override void setValue(string name, ValueElement value)
        {
            IFieldNode n = findNode(name);
            if (n != null)
            {
                object o = null;
                if (value != null && value.hasStringValue(this))
                {
                    if (value.hasDoubleValue(this))
                        o = value.getDoubleValue(this);
                    else
                        o = value.getStringValue(this);
                    o = n.getDefinition().applyMainValueConstraints(o, true);
                    if (o == DError.Instance)
                        o = null;
                }
                n.setValue(o);
            }
        }

        public override void setValue(string name, string value)
        {
            IFieldNode n = findNode(name);
            if (n != null)
            {
                n.setValue(value);
            }
        }

        public override void setValue(string name, double value)
        {
            IFieldNode n = findNode(name);
            if (n != null)
            {
                n.setValue(value);
            }
        }

        public override void unsetValue(string name)
        {
            IFieldNode n = findNode(name);
            if (n != null)
            {
                n.setValue(null);
            }
        }

        public MathParser getMathParser()
        {
            return _parentNew.getDefaultMathContext().getMathParser();
        }
    }
}
