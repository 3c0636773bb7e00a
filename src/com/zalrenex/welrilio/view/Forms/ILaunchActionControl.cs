/*
 * Control that takes diagnostic and save settings for a launched action and reports which device
 * states it applies to.
 */
namespace com.zalrenex.welrilio.view.Forms
{
    public interface ILaunchActionControl
    {
        void setDoDiag(bool value);
        void setDoSave(string[] value);
        bool isActiveOnLoadedDevice();
        bool isActiveOnOffDevice();
    }
}
