/*
 * Moves a control's values to and from a string-keyed dictionary under a given key prefix;
 * getValues also returns a bool.
 */
using System.Collections.Generic;

namespace com.zalrenex.welrilio.view.Forms
{
    public interface IMultipleElementControl
    {
        bool getValues(string prefix, IDictionary<string, object> values);

        void setValues(string prefix, IDictionary<string, object> values);
    }
}
