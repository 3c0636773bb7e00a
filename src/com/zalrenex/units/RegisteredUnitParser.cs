using System;
using System.Collections.Generic;

namespace com.zalrenex.units
{
    /// <summary>
    /// Unit registry that parses a unit string by looking up its abbreviation.
    /// </summary>
    public class RegisteredUnitParser : IUnitParser, IUnitRegistry
    {
        private Dictionary<string, Unit> _units = new Dictionary<string, Unit>();

        public void addRegisteredUnit(Unit unit)
        {
            if (unit == null)
                throw new ArgumentNullException("unit");
            // A unit registered again under the same abbreviation replaces the previous one.
            _units[unit.Abbreviation] = unit;
        }

        public Unit getRegisteredUnit(string abbr)
        {
            Unit u;
            if (abbr != null && _units.TryGetValue(abbr, out u))
                return u;
            return null;
        }

        public Unit[] getAllRegisteredUnits()
        {
            Unit[] ret = new Unit[_units.Count];
            _units.Values.CopyTo(ret, 0);
            return ret;
        }

        public Unit[] getCompatibleUnits(Unit unit)
        {
            List<Unit> ret = new List<Unit>();
            foreach (Unit u in _units.Values)
            {
                if (unit.GetTransformationTo(u) != null)
                    ret.Add(u);
            }
            return ret.ToArray();
        }

        public IDictionary<string, Unit> calcRegisteredUnits()
        {
            return new Dictionary<string, Unit>(_units);
        }

        public Unit ParseUnit(string unitStr, string resultUnitAbbreviation, string resultUnitName, bool throwException)
        {
            Unit ret = getRegisteredUnit(unitStr == null ? null : unitStr.Trim());
            if (ret == null)
                return UnitParserExtension.ReturnNullOrThrowFormatException(String.Format("Unit with abbreviation \"{0}\" not found", unitStr), throwException);
            return ret;
        }
    }
}
