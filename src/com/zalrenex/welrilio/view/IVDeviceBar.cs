/*
 * Status bar for a CDevice: battery and memory each take a percent, a Color and a text. It also
 * takes the sensor name, a state dictionary, the measure period and infos; updateFromTemplate
 * returns a bool.
 */
using System.Drawing;
using System.Collections.Generic;

namespace com.zalrenex.welrilio.view
{
    public interface IVDeviceBar
    {
        void setController(CDevice controller);

        void setBattery(int percent, Color col, string text);

        void setSensorName(string sensor);

        void setMemory(int percent, Color col, string text);
        void setState(IDictionary<string, object> value);
        void setPeriodeMesure(int periodeMesure);
        void setInfos(string infos);
        bool updateFromTemplate();
    }
}
