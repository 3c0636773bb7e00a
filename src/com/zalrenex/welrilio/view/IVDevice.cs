/*
 * Device view bound to a CDevice that takes its state as a string-keyed dictionary;
 * showInformations marks an error only when error is passed as true.
 */
using System.Collections.Generic;

namespace com.zalrenex.welrilio.view
{
    public interface IVDevice
    {
    
        void setController(CDevice controller);

        CDevice getController();

        void setState(IDictionary<string, object> value);
        void setEnabled(bool p);

        void showInformations(string infos, string title, bool error = false);

        void showComponent(object component);
    }

    /// <summary>
    /// None is the zero value, so a default ModemType is None.
    /// </summary>
    public enum ModemType
    {
        None,
        LTE,
        Lora,
        Gsm
    }

    /// <summary>
    /// V3 is the zero value and so the default MotherBoardVersion.
    /// </summary>
    public enum MotherBoardVersion
    {
        V3,
        V4,
        V4Plus
    }
}
