/*
 * Contract for an auxiliary schedule entry: its value text, local events by name, and the template
 * block it belongs to.
 */
using System.Collections.Generic;
using com.zalrenex.wijilib.Objects.config;
using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.config
{
    public interface IAuxCron
    {
        string getValue();
        Dictionary<string, string> getLocalEvents();
        IBlockInfo getTemplate();
    }
}
