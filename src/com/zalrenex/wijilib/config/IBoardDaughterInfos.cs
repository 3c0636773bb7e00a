/*
 * Contract that lists the interrupt numbers a daughter board offers.
 */
using com.zalrenex.wijilib.Objects.config;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    public interface IBoardDaughterInfos
    {
        int[] getAvailableInterrupts();
    }
}
