using System;

namespace com.zalrenex.units
{
    /// <summary>
    /// Gives the units and visualisation options chosen by the user (see UnitHelper).
    /// </summary>
    public interface IUserUnitsProvider
    {
        Unit getUnit(string dataType, bool forConfiguration, bool returnDefault);
        object getVisualisationOptions(string target);
        event EventHandler<GEventArgs2<string, bool>> UnitChanged;
        event EventHandler<GEventArgs<string>> VisualisationChanged;
    }
}
