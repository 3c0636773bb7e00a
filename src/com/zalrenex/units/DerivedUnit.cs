using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.zalrenex.resource;


namespace com.zalrenex.units
{
	/// <summary>
	/// A single unit raised to a non-zero exponent, as used within a derived unit.
	/// </summary>
	public sealed class UnitPart : IEquatable<UnitPart>, IFormattable, IComparer<UnitPart>
	{
		private Unit _unit;
		private int _exponent;

		/// <summary>
		/// A zero exponent is rejected before the null check, so a null unit with exponent zero
		/// raises ArgumentOutOfRangeException rather than ArgumentNullException.
		/// </summary>
		public UnitPart(Unit unit, int exponent)
		{
			if (exponent == 0)
				throw new ArgumentOutOfRangeException("exponent");

			// Demand unit is not null.
			if (unit == null)
				throw new ArgumentNullException("unit");

			Unit = unit;
			Exponent = exponent;
		}

		
		public Unit Unit
        {
			get { return this._unit; }
            private set { this._unit = value; }
		}

		public int Exponent {
			get { return _exponent; }
			private set { _exponent = value; }
		}

		public string ToString(bool invertExponent, bool ignoreExponentOne)
		{
            // Inverting lets a negative part print as a positive power, e.g. exponent -2 with
            // invertExponent gives "s^2".
            int exponent = invertExponent ? -Exponent : Exponent;
			string unit = Unit.ToString();

			// Technically all implementations will handle exponents with a value of 1 whether or not the
			// symbol is present.  However, it's considered bad form to do so.
			if (exponent == 1 & ignoreExponentOne) return unit;
			return (unit + "^" + exponent);
		}

		public override string ToString()
		{
            return ToString(false, true);
		}

        

        /// <summary>
        /// Without "I" in the format, including a null format, an exponent of one is written out,
        /// e.g. "m^1". The format provider is not used.
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // The I format omits an exponent of one.
            bool useTranslatedUnit = format != null && format.Contains("I");

            return ToString(false, useTranslatedUnit);
        }

        public override bool Equals(object obj)
        {
            return (obj is UnitPart) && Equals((UnitPart)obj);
        }


		
		/// <summary>
		/// Expects a non-null other. Equals(object) screens out nulls through its type test.
		/// </summary>
		public bool Equals(UnitPart other)
		{
			return (other.Exponent == Exponent) && (other.Unit.Equals(Unit));
		}

        public override int GetHashCode()
        {
            // Equal parts always give equal hashes because both inputs are compared in Equals.
            return Unit.GetHashCode() ^ Exponent;
        }

        /// <summary>
        /// Orders by exponent first, then by unit text. For example, s^-1 comes before m^2, which
        /// comes before s^2.
        /// </summary>
        public int Compare(UnitPart x, UnitPart y)
        {
            int result = x.Exponent.CompareTo(y.Exponent);
            if (result == 0) result = x.Unit.ToString().CompareTo(y.Unit.ToString());
            return result;
        }


        int IComparer<UnitPart>.Compare(UnitPart x, UnitPart y)
        {
            return Compare(x, y);
        }

        
    }




    /// <summary>
    /// This is a internal structure that maintains a list of unit partsm ensuring that no
    /// duplicates exist within the class. Duplicates are not allowed in the system, they are
    /// reduced by exponentiation. Thus, m*m/s/s is equivalent to m^2/s^2.
    /// </summary>
    internal sealed class UnitPartCollection : ICollection<UnitPart>
    {
        /// <summary>
        /// Keyed by unit so each unit appears at most once. This relies on Unit's Equals and
        /// GetHashCode.
        /// </summary>
        private Dictionary<Unit, UnitPart> parts = new Dictionary<Unit, UnitPart>();

        public UnitPartCollection(IEnumerable<UnitPart> parts)
        {
            foreach (UnitPart part in parts) Add(part);
        }

        public UnitPartCollection()
        {

        }

        /// <summary>
        /// Supports the addition operation. A derived unit is added part by part, each part's
        /// exponent multiplied by the given exponent.
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="exponent"></param>
        public void Add(Unit unit, int exponent)
        {
            // Derived units are flattened into their parts. For example, adding m/s (m^1, s^-1)
            // with exponent 2 gives m^2 and s^-2. An exponent of zero throws from the UnitPart
            // constructor.
            DerivedUnit derived = unit as DerivedUnit;
            if (derived != null)
            {
                foreach (UnitPart part in derived.Parts)
                    Add(new UnitPart(part.Unit, part.Exponent * exponent));
            }
            else Add(new UnitPart(unit, exponent));
        }


        /// <summary>
        /// Supports the subtraction operation by adding the unit with the negated exponent.
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="exponent"></param>
        /// <returns></returns>
        public bool Remove(Unit unit, int exponent)
        {
            // Always reports success. Removing a unit that is absent adds it with the negated
            // exponent.
            Add(unit, -exponent);
            return true;
        }

        #region ICollection<UnitPart> Members

        public void Add(UnitPart item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            // Dimensionless units are always ignored.
            if (item.Unit.Equals(Unit.Dimensionless)) return;


            // Possible states:
            //   1.  item does not exist and we should add it.
            //   2.  item exists: the exponents are summed, and the part is dropped when they cancel out.

            UnitPart part;
            // UnitPart is immutable, so the entry is replaced rather than updated. For example,
            // m^2 plus m^-3 leaves m^-1, and m^2 plus m^-2 drops m entirely.
            if (parts.TryGetValue(item.Unit, out part))
            {
                parts.Remove(part.Unit);
                int new_exp = part.Exponent + item.Exponent;

                if (new_exp != 0)
                    parts.Add(part.Unit, new UnitPart(part.Unit, new_exp));

                return;
            }

            parts.Add(item.Unit, item);
        }

        public void Clear()
        {
            parts.Clear();
        }

        public bool Contains(UnitPart item)
        {
            // Matches on unit only; the exponent is ignored.
            return parts.ContainsKey(item.Unit);
        }

        public void CopyTo(UnitPart[] array, int arrayIndex)
        {
            parts.Values.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return parts.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(UnitPart item)
        {
            Add(new UnitPart(item.Unit, -item.Exponent));           // This introduces the possibility of arithmetic overflow.
            return true;

        }

        #endregion

        #region IEnumerable<UnitPart> Members

        /// <summary>
        /// Enumeration follows dictionary order and is not sorted; use UnitPart.Compare for a
        /// stable order.
        /// </summary>
        public IEnumerator<UnitPart> GetEnumerator()
        {
            return parts.Values.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        public UnitPart[] ToArray()
        {
            var partArray = new UnitPart[this.Count];
            this.CopyTo(partArray, 0);
            return partArray;
        }

    }


    /// <summary>
    /// A unit made of other units raised to exponents, e.g. m/s (m^1, s^-1). Without an
    /// abbreviation it is written from its parts, e.g. "m*s^-2".
    /// </summary>
    public sealed class DerivedUnit : Unit
    {
        private UnitPartCollection _parts;

        public DerivedUnit(string unitAbbreviation, string unitName, IEnumerable<UnitPart> parts)
            : base(unitAbbreviation, unitName)
        {
            if (parts == null)
                throw new ArgumentNullException("parts");
            _parts = new UnitPartCollection(parts);
            if (unitAbbreviation == null)
                Abbreviation = CalcAbbreviation();
        }

        public UnitPart[] Parts
        {
            get { return _parts.ToArray(); }
        }

        private string CalcAbbreviation()
        {
            UnitPart[] parts = Parts;
            // Highest exponents first, so "m*s^-2" rather than "s^-2*m".
            Array.Sort(parts, (x, y) => x.Compare(y, x));
            List<string> texts = new List<string>();
            foreach (UnitPart part in parts)
                texts.Add(part.ToString());
            return string.Join("*", texts.ToArray());
        }

        protected override bool CalcIsCoherent()
        {
            foreach (UnitPart part in _parts)
                if (!part.Unit.IsCoherent) return false;
            return true;
        }

        /// <summary>
        /// Only the factors of the parts count: a shifted part (like °C) acts as a difference.
        /// </summary>
        protected override QuantityTransformation CalcTransformationToCoherent()
        {
            double factor = 1;
            UnitPartCollection coherentParts = new UnitPartCollection();
            foreach (UnitPart part in _parts)
            {
                LinearQuantityTransformation t = (LinearQuantityTransformation)part.Unit.TransformationToCoherent;
                factor *= Math.Pow(t.Factor, part.Exponent);
                coherentParts.Add(t.TargetUnit, part.Exponent);
            }
            Unit coherent;
            UnitPart[] cparts = coherentParts.ToArray();
            if (cparts.Length == 0)
                coherent = Dimensionless;
            else if (cparts.Length == 1 && cparts[0].Exponent == 1)
                coherent = cparts[0].Unit;
            else
                coherent = new DerivedUnit(null, null, cparts);
            return new LinearQuantityTransformation(this, coherent, factor, 0);
        }

        public override int GetHashCode()
        {
            int hash = 0;
            foreach (UnitPart part in _parts)
                hash ^= part.GetHashCode();
            return hash;
        }

        protected override bool IsSame(Unit other)
        {
            DerivedUnit o = other as DerivedUnit;
            if (o == null || o._parts.Count != _parts.Count)
                return false;
            foreach (UnitPart part in _parts)
                if (!o._parts.Any(p => p.Equals(part))) return false;
            return true;
        }
    }
}
