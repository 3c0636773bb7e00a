/*
 * Pairs a raw value with display text that is looked up when read. Both TranslatedString and
 * TranslatedValue<T> build a key from an optional prefix plus the value's string form. On every
 * read of Translation they ask a TranslationManager for it (the shared Default unless one was
 * given), and they fall back to the raw value's text when nothing is found. ToString yields the
 * translated text, while the implicit string conversion and XML serialization use the raw value,
 * as do TranslatedString's equality and both hash codes. TranslatedValue<T> can also have its text
 * forced and sorts by translated text, while ValuesComparer<U> sorts by raw value.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace com.zalrenex {
	public class TranslatedString  : IXmlSerializable  {
		public static List<TranslatedString> getList(IEnumerable<String> stringList){
			return getList(stringList,null);
		}
		public static List<TranslatedString> getList(IEnumerable<String> stringList, string translationPrefix){
			// A null input gives null rather than an empty list; otherwise there is one
			// TranslatedString per item, in order, all with the same prefix.
			if (stringList==null) {
				return null;
			}
			List<TranslatedString> lout=new List<TranslatedString>();
			foreach( String s in stringList ) {
				lout.Add(new TranslatedString(s,translationPrefix));
			}
			return lout;
		}

		/// <summary>
		/// Translation manages to get the translation value
		/// </summary>

		protected TranslationManager _translationManager;
		public TranslationManager TranslationManager {
			// Falls back to TranslationManager.Default on each read, so an instance without its
			// own manager follows whatever Default returns at that moment.
			get { if (_translationManager==null) {
						return TranslationManager.Default; 
				   } 
				   return _translationManager; 
			}
			set { _translationManager=value; }
		}

		/// <summary>
		/// raw (unstranslated) value
		/// </summary>
   
		protected String _value;
        public String Value
        {
            get { return _value; }
            set
            {
	            _value=value;
            }
        }

		/// <summary>
		/// translation prefix, usefull for dynamical data, translation is prefix+value
		/// </summary>
		protected string _translationPrefix;
		public string TranslationPrefix {
			get { return _translationPrefix; }
			set { _translationPrefix = value; }
		}

        
		private String _translation;		
        public String Translation
		{
			get {
				// The text is looked up again on every read: with prefix "Unit_" and value "kg"
				// the key is "Unit_kg", and if the manager returns null the raw "kg" is shown.
				if (String.IsNullOrEmpty(_translationPrefix)) {
					_translation=TranslationManager.getTranslation(_value);
				} else {
					_translation = TranslationManager.getTranslation(_translationPrefix + _value);
				}
				if (_translation == null) {
					_translation = Value;
				}
				return _translation;
			}

			protected set {
				_translation=value;
			}
        }

		/// <summary>
		///  Constructor
		/// </summary>
		public TranslatedString()
		{
		}
		public TranslatedString(String value)
		{
			_value=value;
		}
		public TranslatedString(String value,TranslationManager manager): this(value)
		{
			_translationManager=manager;
		}
		public TranslatedString(String value,string translationPrefix): this(value)
		{
			_translationPrefix=translationPrefix;
		}
		public TranslatedString(String value, string translationPrefix, TranslationManager manager) : this(value, translationPrefix)
		{
			_translationManager = manager;
		}

		#region IXmlSerializable Members

		public System.Xml.Schema.XmlSchema GetSchema() {
			return null;
		}

        public void ReadXml(System.Xml.XmlReader reader) {
			// Only the element's text becomes the raw value; prefix and manager are not read, so a
			// deserialized instance uses Default with no prefix.
			this._value = reader.ReadElementContentAsString();
        }

        public void WriteXml(System.Xml.XmlWriter writer) {
			writer.WriteString(_value);
        }

		#endregion
		
		public override String ToString() {
            return Translation;
		}
		// implicit conversions
        public static implicit operator string(TranslatedString ts) {
			// Converts to the raw value, not the translation; use ToString for the display text.
			if (ts==null) {
				return null;
			}
            return ts.Value;
        }

		public static implicit operator int(TranslatedString ts) {
			if (ts == null) {
				return 0;
			}
			int r;
			// Unparsable text, null text and a null instance all give 0, so 0 does not tell a
			// failure from a real zero.
			if (Int32.TryParse(ts.Value,out r)) {
				return r;
			}
			return 0;
		}

		// equal implementation
		public override int GetHashCode() {
			if (_value==null) {
				return 0;
			}
			return _value.GetHashCode();
		}
		
		public override bool Equals(Object obj){
			// Compares the raw value with either a plain string or another TranslatedString's raw
			// value; translations play no part.
			if (obj is string) {
				return Object.Equals(obj,_value);
			}
			return (obj is TranslatedString) && string.Equals(((TranslatedString)obj).Value,_value);
		}
	}

	public class TranslatedValue<T> : ITranslatedValue<T>,IXmlSerializable,IComparable, IComparer<ITranslatedValue<T>>, IComparable<ITranslatedValue<T>> ,IComparer<TranslatedValue<T>>, IComparable<TranslatedValue<T>>
	{

		// a default comparer for that types
		public class ValuesComparer<U> : IComparer<TranslatedValue<U>>, IComparer<ITranslatedValue<U>> where U: IComparable {

			/// <summary>
			/// Orders by raw Value with null references first: for entries holding 3, a null entry
			/// and 1, the sorted order is the null entry, 1, 3.
			/// </summary>
			public static int CompareStatic(ITranslatedValue<U> x, ITranslatedValue<U> y) {
				if (x == null && y == null) {
					return 0;
				}
				if (x == null && y != null) {
					return -1;
				}
				if (x != null && y == null) {
					return 1;
				}
				return x.Value.CompareTo(y.Value);
			}

			public int Compare(TranslatedValue<U> x, TranslatedValue<U> y) {
				return CompareStatic(x, y);
			}

			public int Compare(ITranslatedValue<U> x, ITranslatedValue<U> y) {
				return CompareStatic(x, y);
			}
		}

        public static List<TranslatedValue<T>> getList(IEnumerable<T> list)
        {
			return getList(list, null);
		}

		public static List<TranslatedValue<T>> getList(IEnumerable<T> inList, string translationPrefix) {
			if (inList==null)
            {
				return null;
			}
			List<TranslatedValue<T>> lout=new List<TranslatedValue<T>>();
            foreach (T s in inList)
            {
				lout.Add(new TranslatedValue<T>(s,translationPrefix));
			}
			return lout;
		}
		public static List<TranslatedValue<T>> getListWithtoString(IEnumerable<T> inList)
		{
			if (inList == null)
			{
				return null;
			}
			List<TranslatedValue<T>> lout = new List<TranslatedValue<T>>();
			foreach (T s in inList)
			{
				// The text is forced to the item's ToString result, or to an empty string for
				// null, so these entries never do a translation lookup.
				lout.Add(new TranslatedValue<T>(s).translate(s==null?string.Empty:s.ToString()));
			}
			return lout;
		}

		/// <summary>
		/// Translation manages to get the translation value
		/// </summary>
		protected TranslationManager _translationManager;
		public TranslationManager TranslationManager {
			get {
				if (_translationManager == null) {
					return TranslationManager.Default;
				}
				return _translationManager;
			}
			set { _translationManager = value; }
		}


		// the real value
		protected T _value;
		public T Value {
			get { return _value; }
			set { _value = value; }
		}

		// the translation key
		protected string _translationPrefix;
		public string TranslationPrefix {
			get {
				return _translationPrefix;
			}
			set {
				_translationPrefix = value;
			}
		}

		private String _translation;
		private bool _forcedTranslation;
		public String Translation
		{
			get {
				// Once the setter has run, the forced text is returned as is and no lookup is
				// made; otherwise the text is recomputed on each read from the prefix plus
				// getStringValue, falling back to Value.ToString().
				if (!_forcedTranslation) {
					if (String.IsNullOrEmpty(_translationPrefix)) {
						_translation = TranslationManager.getTranslation(getStringValue());
					} else {
						_translation = TranslationManager.getTranslation(_translationPrefix + getStringValue());
					}
					if (_translation == null) {
						_translation = Value.ToString();
					}
				}
				return _translation;
			}
			set {
				_forcedTranslation = true;
				_translation = value;
			}
		}

		public TranslatedValue<T> translate(string translation) {
			Translation=translation;
			return this;
		}
		public TranslatedValue<T> translateF(string format) {
			// Forces the text to the formatted raw value: format "{0} kg" with Value 5 gives "5
			// kg".
			Translation = String.Format(format,Value);
			return this;
		}
		public TranslatedValue<T> translateF(string format,params object[] args)
		{
			Translation = String.Format(format, args);
			return this;
		}

		protected virtual string getStringValue() {
			// Doubles are formatted with the invariant culture so lookup keys do not vary with the
			// current culture: 1.5 always gives "1.5", never "1,5".
			if (typeof(T)==typeof(double)) {
				double dvalue = (double)(object)_value;
				return dvalue.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat); 
			}
			string svalue = _value != null ? _value.ToString() : null;
			// A null value becomes an empty key part, so the key is the prefix alone.
			if (svalue == null) {
				svalue = "";
			}
			return svalue;
		}

		/// <summary>
		///  Constructors
		/// </summary>
		public TranslatedValue()
		{
		}
		public TranslatedValue(T value) 
		{
			_value = value;
		}
		public TranslatedValue(T value, TranslationManager manager) : this(value)
		{
			_translationManager = manager;
		}
		public TranslatedValue(T value, string translationPrefix) : this(value)
		{
			_translationPrefix = translationPrefix;
		}
		public TranslatedValue(T value, string translationPrefix, TranslationManager manager) : this(value, translationPrefix)
		{
			_translationManager = manager;
		}

		#region IXmlSerializable Members

		public System.Xml.Schema.XmlSchema GetSchema() {
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader) {
			// Anything read that is not a T, including a null result, leaves the default value of
			// T.
			object read = reader.ReadElementContentAs(typeof(T), null);
            if (read is T)
            {
                _value = (T)read;
            }
            else
            {
                _value = default(T);
            }
		}

		public void WriteXml(System.Xml.XmlWriter writer) {
			writer.WriteValue(_value);
		}

		#endregion

		public override String ToString() {
			return Translation;
		}
		// implicit conversions
		public static implicit operator string(TranslatedValue<T> ts) {
			if (ts == null) {
				return null;
			}
			// Gives the raw value's text, not the translation.
			return ts.Value.ToString();
		}

		public static implicit operator T(TranslatedValue<T> ts)
		{
			// Requires a non-null instance, as Value is read directly.
			return ts.Value;
		}

		public static implicit operator int(TranslatedValue<T> ts) {
			if (ts == null) {
				return 0;
			}
			// Only int and string values convert: an int is parsed back from its own text, a
			// string goes through TryParse, and any other T or unparsable text gives 0.
			if (typeof(T)==typeof(Int32)) {
				return Int32.Parse(ts.Value.ToString());
			}
			if (typeof(T)==typeof(string)) {
				int r;
				if (Int32.TryParse(ts.Value.ToString(), out r)) {
					return r;
				}
			}
			return 0;
		}

		// hash implementation
		public override int GetHashCode() {
			if (_value == null) {
				return 0;
			}
			return _value.GetHashCode();
		}

		#region comparable implementation
		public int CompareTo(object obj)
		{
			// Anything that is not a TranslatedValue<T>, null included, counts as smaller because
			// 1 is returned.
			if (! (obj is TranslatedValue<T>))
			{
				return 1;
			} 
			return Translation.CompareTo(((TranslatedValue<T>)obj).Translation);
		}

		/// <summary>
		/// Orders by translated text with null references first, the same rule that
		/// CompareTo(object) applies; ValuesComparer is the alternative for ordering by raw value.
		/// </summary>
		public static int CompareStatic(ITranslatedValue<T> x, ITranslatedValue<T> y)
		{
			if (x == null && y == null)
			{
				return 0;
			}
			if (x == null && y != null)
			{
				return -1;
			}
			if (x != null && y == null)
			{
				return 1;
			}
			return x.Translation.CompareTo(y.Translation);
		}

		public int Compare(TranslatedValue<T> x, TranslatedValue<T> y) {
			return CompareStatic(x, y);
		}

		public int Compare(ITranslatedValue<T> x, ITranslatedValue<T> y) {
			return CompareStatic(x, y);
		}

		public int CompareTo(ITranslatedValue<T> other) {
			return CompareStatic(this, other);
		}

		public int CompareTo(TranslatedValue<T> other) {
			return CompareStatic(this, other);
		}
		#endregion

	}

}
