using System;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// A parameter change that a handler may cancel.
    /// </summary>
    public class CancelableParametersEventArgs : ParametersEventArgs
    {
        protected bool _cancel;

        public CancelableParametersEventArgs(String name, int from, int to, Object parent, Object oldValue, Object newValue)
            : base(name, from, to, parent, oldValue, newValue)
        {
        }

        public bool getCancel()
        {
            return _cancel;
        }

        public void setCancel(bool cancel)
        {
            _cancel = cancel;
        }
    }
}
