using System;
using System.Collections.Generic;
using System.Globalization;

namespace com.zalrenex.units
{
    /// <summary>
    /// Parses unit strings against a registry: a registered abbreviation ("km"), a scaled unit
    /// ("1000 m", see ScaledShiftedUnitParser) or a product of registered units with exponents
    /// ("m/s", "kg*m^2/s^2"). An empty string is the dimensionless unit.
    /// </summary>
    public class ComposedUnitParser : IUnitParser
    {
        private IUnitRegistry _unitRegistry;
        private ScaledShiftedUnitParser _scaledShiftedUnitParser;

        public ComposedUnitParser(IUnitRegistry unitRegistry)
        {
            if (unitRegistry == null)
                throw new ArgumentNullException("unitRegistry");
            _unitRegistry = unitRegistry;
            _scaledShiftedUnitParser = new ScaledShiftedUnitParser(this);
        }

        public static ComposedUnitParser NewDefaultUnitParser(IUnitRegistry unitRegistry)
        {
            return new ComposedUnitParser(unitRegistry);
        }

        public IUnitRegistry GetUnitRegistry()
        {
            return _unitRegistry;
        }

        public Unit ParseUnit(string unitStr, string resultUnitAbbreviation, string resultUnitName, bool throwException)
        {
            if (unitStr == null)
                return UnitParserExtension.ReturnNullOrThrowFormatException("No unit", throwException);
            unitStr = unitStr.Trim();
            if (unitStr.Length == 0)
                return Unit.Dimensionless;

            Unit unit = _unitRegistry.getRegisteredUnit(unitStr);
            if (unit != null)
            {
                // Registered under another abbreviation: the new name stands for the same unit.
                if (resultUnitAbbreviation != null && resultUnitAbbreviation != unit.Abbreviation)
                    return new ScaledShiftedUnit(resultUnitAbbreviation, resultUnitName, unit, 1);
                return unit;
            }

            if (unitStr.IndexOf(' ') > 0)
                return _scaledShiftedUnitParser.ParseUnit(unitStr, resultUnitAbbreviation, resultUnitName, throwException);

            UnitPartCollection parts = new UnitPartCollection();
            int sign = 1;
            int start = 0;
            for (int i = 0; i <= unitStr.Length; i++)
            {
                if (i < unitStr.Length && unitStr[i] != '*' && unitStr[i] != '/' && unitStr[i] != '·')
                    continue;
                if (!addPart(parts, unitStr.Substring(start, i - start), sign))
                    return UnitParserExtension.ReturnNullOrThrowFormatException(String.Format("Unit \"{0}\" not understood", unitStr), throwException);
                if (i < unitStr.Length)
                    sign = unitStr[i] == '/' ? -1 : 1;
                start = i + 1;
            }

            UnitPart[] result = parts.ToArray();
            if (result.Length == 0)
                return Unit.Dimensionless;
            if (result.Length == 1 && result[0].Exponent == 1 && resultUnitAbbreviation == null)
                return result[0].Unit;
            return new DerivedUnit(resultUnitAbbreviation, resultUnitName, result);
        }

        /// <summary>
        /// Adds one factor "abbr" or "abbr^n" with the sign of its place (after '/' it is negative).
        /// </summary>
        private bool addPart(UnitPartCollection parts, string factor, int sign)
        {
            factor = factor.Trim();
            if (factor.Length == 0)
                return false;
            int exponent = 1;
            int pos = factor.IndexOf('^');
            if (pos >= 0)
            {
                if (!int.TryParse(factor.Substring(pos + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out exponent) || exponent == 0)
                    return false;
                factor = factor.Substring(0, pos);
            }
            Unit unit = _unitRegistry.getRegisteredUnit(factor);
            if (unit == null)
                return false;
            parts.Add(unit, sign * exponent);
            return true;
        }
    }
}
