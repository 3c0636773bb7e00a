/*
 * Graph that takes IOneDataProvider measures and reports whether it has values and its minimum and
 * maximum dates.
 */
using System;

namespace com.zalrenex.welrilio.view
{
    public interface IVMeasuresGraph
    {
        void addMeasures(IOneDataProvider values);

        bool hasValues();

        DateTime getMinDate();

        DateTime getMaxDate();
    }
}
