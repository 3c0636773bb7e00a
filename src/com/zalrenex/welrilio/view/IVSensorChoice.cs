/*
 * Sensor picker view: setList fills it from names with a clear flag. AddSensorToList adds one
 * entry with RSSI level, last ping and ping time. ChooseSensor returns the pick.
 */
using System;
using System.Collections.Generic;
namespace com.zalrenex.welrilio.view
{
    public interface IVSensorChoice
    {
        string ChooseSensor();

        void setList(List<string> sensorList, bool clear);

        void AddSensorToList(string sensorName, float rssiLevel, DateTime lastPing, int pingTime);
   
        void setController(ICSensorChoice cSensorChoice);
    }
}
