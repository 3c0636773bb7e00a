using System;

namespace com.zalrenex.wijilib
{
    /// <summary>
    /// Receives the events of a WijiCom; returns true when it handled the event.
    /// </summary>
    public interface IEventLauncher
    {
        bool LaunchEvent(EventArgs eventToLaunch);
    }
}
