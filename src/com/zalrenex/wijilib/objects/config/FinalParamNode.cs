/*
 * A leaf of the parameter tree holding a full name, a parent list and an untyped value. Its value
 * changes through setValue or by copying from another node in update. Only list nodes hold
 * children.
 */
using System;

namespace com.zalrenex.wijilib.Objects.config
{
    public class FinalParamNode : IFinalParamNode
    {
        protected IListParamNode _parent;
        protected Object _value;
        protected string _fullName;


        public FinalParamNode(string fullName, IListParamNode parent)
        {
            _fullName = fullName;
            _parent = parent;
        }

        public IListParamNode getParent()
        {
            return _parent;
        }

        public Object getValue()
        {
            return _value;
        }

        public void setParent(IListParamNode parent)
        {
            _parent = parent;
        }

        public bool setValue(Object value)
        {
            _value = value;
            // Any value, including null, is accepted, so this always reports success.
            return true;
        }

        public bool update(IParamNode node)
        {
            // A null source clears the value. A leaf source copies its value, and a list node is
            // refused with false.
            if (node == null)
                return setValue(null);
            if (node is IFinalParamNode)
                return setValue(((IFinalParamNode)node).getValue());
            return false;
        }

        public string fullName()
        {
            return _fullName;
        }

        public override string ToString()
        {
            return _fullName;
        }
    }
}
