/*
 * Defines a root unit identified only by its abbreviation. It always reports itself as coherent,
 * converts to itself unchanged, and bases equality and hashing on the abbreviation alone.
 */
using System;

namespace com.zalrenex.units
{
    public sealed class BaseUnit : Unit
    {
        public BaseUnit(string unitAbbreviation, string unitName)
            : base(unitAbbreviation, unitName)
        {
            // The base constructor has already run with the given values by the time this check
            // throws on a null abbreviation.
            if (unitAbbreviation == null)
                throw new ArgumentNullException("unitAbbreviation");
        }

        public BaseUnit(string unitAbbreviation)
            : this(unitAbbreviation, null)
        {
        }

        protected override bool CalcIsCoherent()
        {
            return true;
        }

        protected override QuantityTransformation CalcTransformationToCoherent()
        {
            // Factor 1 and offset 0 give the identity, so Transform(5) returns 5.
            return new LinearQuantityTransformation(this, this, 1, 0);
        }

        public override int GetHashCode()
        {
            return Abbreviation.GetHashCode();
        }

        protected override bool IsSame(Unit other)
        {
            // The name is ignored, so "m" named "metre" and "m" named "meter" count as the same
            // unit.
            if (other is BaseUnit && other.Abbreviation == Abbreviation)
                return true;

            return false;
        }

    }
}
