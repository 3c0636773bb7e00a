using System.Collections.Generic;

namespace com.zalrenex.units
{
    /// <summary>
    /// A set of units known by their abbreviation.
    /// </summary>
    public interface IUnitRegistry
    {
        void addRegisteredUnit(Unit unit);
        Unit getRegisteredUnit(string abbr);
        Unit[] getAllRegisteredUnits();
        Unit[] getCompatibleUnits(Unit unit);
        IDictionary<string, Unit> calcRegisteredUnits();
    }
}
