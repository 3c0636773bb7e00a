/*
 * Abstract base for a one-way numeric conversion from a source unit to a target unit. Subclasses
 * supply Transform, Chain and Reverse, and may extend the typed Equals. Equality and hashing start
 * from the two units.
 */
using System;

namespace com.zalrenex.units
{
    public abstract class QuantityTransformation : IEquatable<QuantityTransformation>
    {
        private Unit _sourceUnit;
        private Unit _targetUnit;

        public QuantityTransformation(Unit sourceUnit, Unit targetUnit)
        {
            // Both units are required, so SourceUnit and TargetUnit are never null after
            // construction.
            if (sourceUnit == null)
                throw new ArgumentNullException("sourceUnit");

            if (targetUnit == null)
                throw new ArgumentNullException("targetUnit");

            this.SourceUnit = sourceUnit;
            this.TargetUnit = targetUnit;
        }

        public Unit SourceUnit
        {
            get { return _sourceUnit; }
            private set { _sourceUnit = value; }
        }

        public Unit TargetUnit
        {
            get { return _targetUnit; }
            private set { _targetUnit = value; }
        }

        public abstract double Transform(double value);

        public abstract QuantityTransformation Chain(QuantityTransformation other);

        public abstract QuantityTransformation Reverse();

        /// <summary>
        /// Sealed so that object equality always goes through the typed Equals that subclasses
        /// override, after rejecting null and non-transformation arguments.
        /// </summary>
        public sealed override bool Equals(Object obj)
        {
            QuantityTransformation other = obj as QuantityTransformation;
            return other != null && Equals(other);
        }

        public override int GetHashCode()
        {
            // XOR is symmetric, so A→B and B→A get the same hash code even though they are not
            // equal.
            return SourceUnit.GetHashCode() ^ TargetUnit.GetHashCode();
        }

        public virtual bool Equals(QuantityTransformation other)
        {
            // Subclasses call this through base.Equals to include the unit check in their own
            // comparison.
            return SourceUnit.Equals(other.SourceUnit) && TargetUnit.Equals(other.TargetUnit);
        }

        public override String ToString()
        {
            return String.Format("{0:eDIlf} => {1:eDIlf}", SourceUnit, TargetUnit);
        }
    }
}
