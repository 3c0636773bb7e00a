/*
 * Firmware update controller that receives a list of SpecificControls Element items.
 */
using com.zalrenex.welrilio.view.Forms.SpecificControls;
using System.Collections.Generic;

namespace com.zalrenex.welrilio.view
{
    public interface IFirmwareUpdateController
    {
        void setElements(List<Element> elements);
    }
}
