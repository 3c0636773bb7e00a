/*
 * Config view that exchanges its parameters as a string-keyed dictionary and takes an ICBridgeBox
 * controller.
 */
using System.Collections.Generic;

namespace com.zalrenex.welrilio.view.Forms
{
    public interface IVConfig
    {
        void setParams(IDictionary<string, object> value);

        IDictionary<string, object> getParams();
        void setController(ICBridgeBox controller);
    }
}
