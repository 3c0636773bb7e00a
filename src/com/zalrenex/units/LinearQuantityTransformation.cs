/*
 * Represents the conversion y = Factor·x + Offset between two units and supports composing two
 * conversions, inverting one, value equality and a readable form.
 */
using System;

namespace com.zalrenex.units
{

    public class LinearQuantityTransformation : QuantityTransformation
    {
        private double _factor;
        private double _offset;

        public LinearQuantityTransformation(Unit sourceUnit, Unit targetUnit, double factor, double offset)
            :base(sourceUnit, targetUnit)
        {
            this.Factor = factor;
            this.Offset = offset;
        }

        public double Factor
        {
            get { return _factor; }
            private set { _factor = value; }
        }

        public double Offset
        {
            get { return _offset; }
            private set { _offset = value; }
        }

        public override double Transform(double value)
        {
            return (Factor * value) + Offset;
        }

        public override QuantityTransformation Chain(QuantityTransformation transformation)
        {
            // Chaining needs this target to match the other's source under ==, and the other to be
            // exactly this type rather than a subclass; otherwise the result is null.
            if (this.TargetUnit == transformation.SourceUnit && transformation.GetType() == typeof(LinearQuantityTransformation))
            {
                LinearQuantityTransformation other = transformation as LinearQuantityTransformation;
                // For this y = 2x + 3 and other z = 5y + 1, z = 5(2x + 3) + 1 = 10x + 16, so the
                // factor is 2·5 and the offset is 1 + 5·3.
                return new LinearQuantityTransformation(this.SourceUnit, other.TargetUnit, Factor * other.Factor, other.Offset + other.Factor * Offset);
            }

            return null;
        }

        public override QuantityTransformation Reverse()
        {
            // Solving y = Fx + O for x gives factor 1/F and offset −O/F; for example, y = 2x + 3
            // becomes x = 0.5y − 1.5. With F = 0, double division yields infinities or NaN.
            return new LinearQuantityTransformation(TargetUnit, SourceUnit, 1 / Factor, -Offset / Factor);
        }

        public override bool Equals(QuantityTransformation other)
        {
            LinearQuantityTransformation otherLinear = other as LinearQuantityTransformation;
            // Factor and offset are compared exactly as doubles.
            return otherLinear != null && this.Factor == otherLinear.Factor && this.Offset == otherLinear.Offset && base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ Factor.GetHashCode() ^ Offset.GetHashCode();
        }

        public override String ToString()
        {
            String factorStr = "";
            // Identity parts are omitted, so factor 2 and offset 3 print as "source * 2 + 3 =>
            // target", while factor 1 and offset 0 print as "source => target".
            if (Factor != 1) factorStr = " * " + Factor.ToString();
            String offsetStr = "";
            if (Offset != 0) offsetStr = " + " + Offset.ToString();
            return String.Format("{0}{2}{3} => {1}", SourceUnit, TargetUnit, factorStr, offsetStr);
        }
    }
}
