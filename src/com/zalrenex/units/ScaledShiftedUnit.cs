using System;

namespace com.zalrenex.units
{
    /// <summary>
    /// A unit defined from another: value in base unit = value * ScaleFactor + Offset
    /// (e.g. km = 1000 m, °C = K shifted by 273.15).
    /// </summary>
    public sealed class ScaledShiftedUnit : Unit
    {
        private Unit _baseUnit;
        private double _scaleFactor;
        private double _offset;

        public ScaledShiftedUnit(string unitAbbreviation, string unitName, Unit baseUnit, double scaleFactor)
            : this(unitAbbreviation, unitName, baseUnit, scaleFactor, 0)
        {
        }

        public ScaledShiftedUnit(string unitAbbreviation, string unitName, Unit baseUnit, double scaleFactor, double offset)
            : base(unitAbbreviation, unitName)
        {
            if (baseUnit == null)
                throw new ArgumentNullException("baseUnit");
            _baseUnit = baseUnit;
            _scaleFactor = scaleFactor;
            _offset = offset;
            if (unitAbbreviation == null)
                Abbreviation = scaleFactor.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + baseUnit.ToString();
        }

        public Unit BaseUnit
        {
            get { return _baseUnit; }
        }

        public double ScaleFactor
        {
            get { return _scaleFactor; }
        }

        public double Offset
        {
            get { return _offset; }
        }

        protected override bool CalcIsCoherent()
        {
            return _scaleFactor == 1 && _offset == 0 && _baseUnit.IsCoherent;
        }

        protected override QuantityTransformation CalcTransformationToCoherent()
        {
            LinearQuantityTransformation baseToCoherent = (LinearQuantityTransformation)_baseUnit.TransformationToCoherent;
            return new LinearQuantityTransformation(this, baseToCoherent.TargetUnit,
                baseToCoherent.Factor * _scaleFactor, baseToCoherent.Factor * _offset + baseToCoherent.Offset);
        }

        public override int GetHashCode()
        {
            return _baseUnit.GetHashCode() ^ _scaleFactor.GetHashCode() ^ _offset.GetHashCode();
        }

        protected override bool IsSame(Unit other)
        {
            ScaledShiftedUnit o = other as ScaledShiftedUnit;
            return o != null && o._scaleFactor == _scaleFactor && o._offset == _offset && o._baseUnit.Equals(_baseUnit);
        }
    }
}
