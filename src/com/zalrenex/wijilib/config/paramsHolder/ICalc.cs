/*
 * Returns the names a calculation depends on and an always-recalc flag.
 */
using System.Collections.Generic;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public interface ICalc
    {
        List<string> getCalcDependFrom();
        bool isAlwaysRecalc();
    }
}
