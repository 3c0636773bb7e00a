using System;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// A parameter change: the name (from..to is the part of the name concerned), the parent
    /// holding it, and the old and new values.
    /// </summary>
    public class ParametersEventArgs : EventArgs
    {
        protected String _name;
        protected int _from;
        protected int _to;
        protected Object _parent;
        protected Object _oldValue;
        protected Object _newValue;

        public ParametersEventArgs(String name, int from, int to, Object parent, Object oldValue, Object newValue)
        {
            _name = name;
            _from = from;
            _to = to;
            _parent = parent;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public String getName()
        {
            return _name;
        }

        public Object getOldValue()
        {
            return _oldValue;
        }

        public Object getNewValue()
        {
            return _newValue;
        }
    }
}
