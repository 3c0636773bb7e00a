/*
 * Sensor picker that returns a sensor name, with or without an explicit filter flag.
 */
namespace com.zalrenex.welrilio.view
{
    public interface ICSensorChoice
    {
        string ChooseSensor();

        bool getFilterSensors();

        string ChooseSensor(bool filterSensors);
    }
}
