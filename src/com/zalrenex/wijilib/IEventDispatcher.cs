/*
 * Contract for a sink that takes extra event arguments of any EventArgs type.
 */
using System;

namespace com.zalrenex.wijilib
{
    public interface IEventDispatcher
    {
        void AddOtherEvent(EventArgs args);
    }
}
