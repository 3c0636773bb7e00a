/*
 * Groups a sensor's measures with its name, probe count and invalid-file count.
 */
using System.Collections.Generic;

namespace com.zalrenex.wijilib.objects
{
    public interface IMeasureDatas
    {
        string SensorName { get; }
        int ProbeCount { get; }
        IList<IMeasureData> getMeasures();
        int InvalidFiles { get; }
    }
}
