using System;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// A parameter change whose new value a handler may replace.
    /// </summary>
    public class ModifiableParametersEventArgs : CancelableParametersEventArgs
    {
        public ModifiableParametersEventArgs(String name, int from, int to, Object parent, Object oldValue, Object newValue)
            : base(name, from, to, parent, oldValue, newValue)
        {
        }

        public void setNewValue(Object newValue)
        {
            _newValue = newValue;
        }
    }
}
