using System;

namespace com.zalrenex.units
{
    /// <summary>
    /// A unit of measure. Each unit knows how to map its values to its coherent unit (the unit made
    /// of base units only); two units convert into each other when their coherent units are equal.
    /// </summary>
    public abstract class Unit : IEquatable<Unit>, IFormattable
    {
        /// <summary>
        /// The unit of pure numbers: a derived unit without parts.
        /// </summary>
        public static readonly Unit Dimensionless = new DerivedUnit("", "Dimensionless", new UnitPart[0]);

        private string _abbreviation;
        private string _name;
        private bool? _isCoherent;
        private QuantityTransformation _transformationToCoherent;

        protected Unit(string unitAbbreviation, string unitName)
        {
            _abbreviation = unitAbbreviation;
            _name = unitName;
        }

        public string Abbreviation
        {
            get { return _abbreviation; }
            protected set { _abbreviation = value; }
        }

        /// <summary>
        /// The name, or the abbreviation when the unit has no name.
        /// </summary>
        public string Name
        {
            get { return _name ?? _abbreviation; }
        }

        public bool IsCoherent
        {
            get
            {
                if (!_isCoherent.HasValue) _isCoherent = CalcIsCoherent();
                return _isCoherent.Value;
            }
        }

        public QuantityTransformation TransformationToCoherent
        {
            get
            {
                if (_transformationToCoherent == null) _transformationToCoherent = CalcTransformationToCoherent();
                return _transformationToCoherent;
            }
        }

        protected abstract bool CalcIsCoherent();

        protected abstract QuantityTransformation CalcTransformationToCoherent();

        protected abstract bool IsSame(Unit other);

        /// <summary>
        /// Transformation of values of this unit into values of target, or null when the two units
        /// do not measure the same quantity.
        /// </summary>
        public QuantityTransformation GetTransformationTo(Unit target)
        {
            if (target == null)
                return null;
            if (Equals(target))
                return new LinearQuantityTransformation(this, target, 1, 0);

            QuantityTransformation toCoherent = TransformationToCoherent;
            QuantityTransformation targetToCoherent = target.TransformationToCoherent;
            if (!toCoherent.TargetUnit.Equals(targetToCoherent.TargetUnit))
                return null;

            // Both coherent units are equal but may be distinct objects, so linear mappings are
            // joined here rather than through Chain.
            LinearQuantityTransformation a = toCoherent as LinearQuantityTransformation;
            LinearQuantityTransformation b = targetToCoherent as LinearQuantityTransformation;
            if (a != null && b != null)
                return new LinearQuantityTransformation(this, target, a.Factor / b.Factor, (a.Offset - b.Offset) / b.Factor);
            return toCoherent.Chain(targetToCoherent.Reverse());
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Unit);
        }

        public bool Equals(Unit other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            return IsSame(other);
        }

        public abstract override int GetHashCode();

        public override string ToString()
        {
            return Abbreviation ?? "";
        }

        /// <summary>
        /// Format "N" gives the name; any other format gives the abbreviation.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (format == "N") return Name;
            return ToString();
        }
    }
}
