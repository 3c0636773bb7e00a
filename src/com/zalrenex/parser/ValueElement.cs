/*
 * Holds a value as both a double and a string kept in step. A string is parsed with the invariant
 * culture, giving NaN when it is not numeric; a double is formatted with it, giving a null string
 * for NaN. Reads ignore the context, and equality compares numbers when this side is numeric,
 * otherwise strings. ArrayValueElement extends this to a list of elements, taking its own double
 * and string from the last element on each read after evaluating the earlier ones. It also
 * flattens nested arrays into value lists, optionally dropping duplicates and null or NaN entries.
 */
using System;
using System.Collections.Generic;

namespace com.zalrenex.parser
{
  public class ValueElement : MathElement, _MathElementWithPosition
  {
    protected double _dvalue;
    protected string _svalue;


    /// <summary>
    /// NullElement has a null string and NaN; TrueElement and FalseElement hold 1 and 0 with
    /// strings "1" and "0".
    /// </summary>
    public static ValueElement NullElement = new ValueElement(null);
    public static ValueElement TrueElement = new ValueElement(1);
    public static ValueElement FalseElement = new ValueElement(0);

    protected ValueElement() { }

    public ValueElement(string value)
    {
      internalSetValue(value);
    }

    public ValueElement(double value)
    {
      internalSetValue(value);
    }

    /// <summary>
    /// Sets both parts as given without reconciling them, e.g. (5, "five") reads 5 as a number and
    /// "five" as text.
    /// </summary>
    public ValueElement(double dvalue, string svalue)
    {
      _svalue = svalue;
      _dvalue = dvalue;
    }

    protected void internalSetValue(string value)
    {
      _svalue = value;
      _dvalue = double.NaN;
      // TryParse writes 0 on failure, so NaN is set again afterwards. Example: "1.5" gives 1.5,
      // "1,5" gives NaN under the invariant culture, and "abc" keeps its text with NaN.
      if (_svalue == null
          || !double.TryParse(_svalue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _dvalue))
        _dvalue = double.NaN;
    }

    protected void internalSetValue(double value)
    {
      _dvalue = value;
      // NaN leaves no string, so hasStringValue is false; 2.0 becomes "2".
      if (double.IsNaN(_dvalue))
        _svalue = null;
      else
        _svalue = _dvalue.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    #region MathElement
    public virtual ValueElement getValue(IContext context)
    {
      return this;
    }

    public virtual double getDoubleValue(IContext context)
    {
      return _dvalue;
    }

    public virtual bool hasDoubleValue(IContext context)
    {
      return !double.IsNaN(_dvalue);
    }

    public virtual bool getBoolValue(IContext context)
    {
      // Non-zero numbers are true; for non-numeric values any non-empty string is true.
      if (double.IsNaN(_dvalue))
        return !string.IsNullOrEmpty(_svalue);
      return _dvalue != 0;
    }

    public virtual bool getCheckedBoolValue()
    {
      // Only numeric values can be true here, e.g. "abc" gives false although getBoolValue gives
      // true.
      return hasDoubleValue(null) && getBoolValue(null);
    }

    public virtual string getStringValue(IContext context)
    {
      return _svalue;
    }

    public virtual bool hasStringValue(IContext context)
    {
      return _svalue != null;
    }

    public virtual MathInfo getMathInfo()
    {
      return null;
    }

    public virtual bool isConstant()
    {
      return true;
    }
    #endregion

    #region object

    public override string ToString()
    {
      return "value : " + _svalue;
    }

    public override bool Equals(object obj)
    {
      // Arrays are excluded and fall back to reference equality. When this value is numeric the
      // numbers are compared, so "2" equals 2.0; when this side is NaN the strings are compared
      // instead.
      if (obj is ValueElement && !(obj is ArrayValueElement))
      {
        ValueElement tmp = (ValueElement)obj;
        if (hasDoubleValue(null))
          return tmp.getDoubleValue(null) == getDoubleValue(null);
        else
          return tmp.getStringValue(null) == getStringValue(null);

      }

      return base.Equals(obj);

    }

    public override int GetHashCode()
    {
      // The string is used whenever present, and the double only when the string is null; a value
      // with neither hashes to 0.
      if (_svalue == null && double.IsNaN(_dvalue))
        return 0;
      if (_svalue != null)
        return _svalue.GetHashCode();

      return _dvalue.GetHashCode();
    }
    #endregion

    #region Position
    protected int _startPosition = -1;
    protected int _endPosition = -1;

    public int getStartPosition()
    {
      return _startPosition;
    }

    public void setStartPosition(int position)
    {
      _startPosition = position;
    }

    public int getEndPosition()
    {
      return _endPosition;
    }

    public void setEndPosition(int position)
    {
      _endPosition = position;
    }

    public void setPosition(int start, int end)
    {
      _startPosition = start;
      _endPosition = end;
    }

    #endregion
  }

  /// <summary>
  /// An array value; it keeps the inherited double and string as a cache refreshed from the last
  /// element on every typed read.
  /// </summary>
  public class ArrayValueElement : ValueElement, MathElement, _MathElementWithPosition
  {
    private MathElement[] _elements;
    private int[] _dimensions;

    /// <summary>
    /// Shared placeholder returned for lookups at or past the end and for an empty array; its info
    /// is null.
    /// </summary>
    public static MathElement _novalue = new NoValueElement(null);


    public ArrayValueElement(MathElement[] tab)
    {
      _elements = tab;
      // A plain list is one-dimensional with dimension {1}, whatever its length.
      _dimensions = new int[1] { 1 };
    }

    public ArrayValueElement(MathElement[] tab, int[] dimensions)
    {
      _elements = tab;
      _dimensions = dimensions;
    }


    /// <summary>
    /// Evaluates every element except the last, then copies the last element's double and string.
    /// An empty array ends with NaN and null, taken from the placeholder.
    /// </summary>
    protected void UpdateValues(IContext context)
    {
      _dvalue = double.NaN;
      _svalue = null;
      for (int i = 0; i < _elements.Length - 1; i++)
        _elements[i].getValue(context);
      _dvalue = this.getLastElement(context).getDoubleValue(context);
      _svalue = this.getLastElement(context).getStringValue(context);
    }

    public MathElement getElementAt(int index, IContext context)
    {
      // Returns the placeholder when index is at or past the end.
      if (getLength(context) > index)
        return _elements[index];
      return _novalue;
    }

    public int[] getDimensions()
    {
      return _dimensions;
    }

    /// <summary>
    /// Flattens indexes in row order using the product of the earlier dimensions as stride, e.g. dimensions {3,4}
    /// and indexes {2,1} give 2 + 3*1 = 5. Returns -1 on a rank mismatch or when the result is
    /// beyond the element count.
    /// </summary>
    public int getIndex(params int[] dim)
    {
      int result = 0;
      int prev = 1;
      if (dim.Length != _dimensions.Length)
        return -1;
      for (int i = 0; i < dim.Length; i++)
      {
        result += prev * dim[i];
        prev *= _dimensions[i];
      }
      if (result > _elements.Length)
        return -1;
      return result;
    }

    public int getLength(IContext context)
    {
      if (_elements != null)
        return _elements.Length;
      return 0;
    }

    public MathElement[] getElements(IContext context)
    {
      return _elements;
    }

    public List<ValueElement> addRecursiveElements(IContext context, List<ValueElement> els, bool distinct)
    {
      return addValueElements(context, els, distinct, true);
    }

    public List<ValueElement> getValueElements(IContext context, bool distinct)
    {
      return addValueElements(context, null, distinct, false);
    }

    /// <summary>
    /// Add sub elements value to an existing value list
    /// </summary>
    public List<ValueElement> addValueElements(IContext context, List<ValueElement> els, bool distinct, bool recursive)
    {
      // The list is created only on the first call, so recursive calls on nested arrays append to
      // the same list.
      if (els == null)
        els = new List<ValueElement>();
      // Load elements values (not yet evaluated)
      for (int i = 0; i < _elements.Length; i++)
      {
        ValueElement elt = _elements[i].getValue(context);
        // Nested arrays are flattened only when recursive; otherwise a nested array is added as
        // one value. Duplicates are found with ValueElement.Equals, so "2" and 2.0 count as the
        // same value.
        if (elt is ArrayValueElement && recursive)
          ((ArrayValueElement)elt).addRecursiveElements(context, els, distinct);
        else if (!distinct || !els.Contains(elt))
          els.Add(elt);
      }
      return els;
    }

    /// <summary>
    /// Get sub elements String values
    /// </summary>
    public List<string> getStringElements(IContext c, bool distinct, bool recursive, bool allowNull)
    {
      // Load elements values (not yet evaluated)
      List<string> result = new List<string>();
      List<ValueElement> tmp = this.addValueElements(c, null, distinct, recursive);
      if (tmp != null && tmp.Count > 0)
      {
        foreach (ValueElement e in tmp)
        {
          string s = e.getStringValue(c);
          // Null strings are kept only when allowNull is set.
          if (s != null | allowNull)
            result.Add(s);
        }
      }
      return result;
    }

    /// <summary>
    /// Get sub elements double values
    /// </summary>
    public List<double> getDoubleElements(IContext c, bool distinct, bool recursive, bool allowNaN)
    {
      // Load elements values (not yet evaluated)
      List<double> result = new List<double>();
      List<ValueElement> tmp = this.addValueElements(c, null, distinct, recursive);
      if (tmp != null && tmp.Count > 0)
      {
        foreach (ValueElement e in tmp)
        {
          double d = e.getDoubleValue(c);
          // NaN values are kept only when allowNaN is set.
          if (allowNaN | !double.IsNaN(d))
            result.Add(d);
        }
      }
      return result;
    }

    /// <summary>
    /// Get sub elements (double or string) values
    /// </summary>
    public List<object> getElements(IContext c, bool asDouble, bool distinct, bool recursive, bool allowNullNaN)
    {
      // Load elements values (not yet evaluated)
      List<object> result = new List<object>();
      List<ValueElement> tmp = this.addValueElements(c, null, distinct, recursive);
      if (tmp != null && tmp.Count > 0)
      {
        foreach (ValueElement e in tmp)
        {
          if (asDouble)
          {
            double d = e.getDoubleValue(c);
            if (allowNullNaN | !double.IsNaN(d))
              result.Add(d);
          }
          else
          {
            string s = e.getStringValue(c);
            if (s != null | allowNullNaN)
              result.Add(s);
          }
        }
      }
      return result;
    }

    public MathElement getLastElement(IContext context)
    {
      int l = this.getLength(context);
      if (l <= 0)
        return _novalue;
      // Reads the final element; the earlier ones only matter through UpdateValues evaluating
      // them.
      return _elements[_elements.Length - 1];
    }

    #region MathElement
    public override MathInfo getMathInfo()
    {
      return null;
    }
    #endregion

    #region object

    public override string ToString()
    {
      return "array " + this.getLength(null);
    }

    #endregion

    #region ValueElement
    /// <summary>
    /// Returns itself without evaluating anything; the typed getters below trigger UpdateValues.
    /// </summary>
    public override ValueElement getValue(IContext context)
    {
      return this;
    }

    public override double getDoubleValue(IContext context)
    {
      UpdateValues(context);
      return _dvalue;
    }

    public override bool hasDoubleValue(IContext context)
    {
      UpdateValues(context);
      return !double.IsNaN(_dvalue);
    }

    public override bool getBoolValue(IContext context)
    {
      UpdateValues(context);
      if (double.IsNaN(_dvalue))
        return !string.IsNullOrEmpty(_svalue);
      return _dvalue != 0;
    }

    public override string getStringValue(IContext context)
    {
      UpdateValues(context);
      return _svalue;
    }

    public override bool hasStringValue(IContext context)
    {
      UpdateValues(context);
      return _svalue != null;
    }

    /// <summary>
    /// Never constant, since its value is recomputed from its elements on each read.
    /// </summary>
    public override bool isConstant()
    {
      return false;
    }
    #endregion

  }
}
