/*
 * A dated set of temperature readings, one array per measure.
 */
using System;

namespace com.zalrenex.wijilib.objects
{
    public interface IMeasureData
    {
        /// <value>Measured temperatures</value>
        double[] Temperature { get; }
        DateTime Date { get; }
    }
}
