/*
 * Copies values between objects and flat dictionaries by reflection, and packs string dictionaries
 * into a byte buffer. The setValues overloads look up a "set"+key method, or else a same-named
 * property, for each dictionary entry and convert the entry to that member's type. The
 * string-dictionary form parses the text itself, while the object-dictionary form goes through
 * convertTo. getValues, getValuesAsString and the getDefaults pair read the other way through the
 * addFieldsToDic, addMethodsToDic and addPropertiesToDic helpers, which strip a name prefix to
 * form keys and, for string targets, format values with getValueAsString. toBinary and fromBinary
 * write and read the byte form, and the class keeps no state.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters;

namespace com.zalrenex.welrilio.model {
	public class MapUtilities {

		public static void setValues (IDictionary<String,String> datas, object o, string[] excludes) {
			setValues (datas, null, o, excludes);
		}

		public static void setValues (IDictionary<String,String> datas, System.Type type, object o, string[] excludes) {
			setValues (datas, type, o, excludes, false);
		}

		/// <summary>
		/// Handles each key on its own. A public instance method named "set"+key, matched
		/// case-insensitively and taking exactly one parameter, is preferred. Otherwise a writable,
		/// non-indexed property named key is used. Keys listed in excludes are compared
		/// case-sensitively against the raw key.
		/// </summary>
		public static void setValues (IDictionary<string,string> datas, Type type, object o, string[] excludes, bool useAlsoProperties) {
			if (type == null) {
				// o must be non-null when type is null, since its runtime type is read here
				// outside the try.
				type = o.GetType();
			}

			foreach (string key in datas.Keys) {
				if (excludes == null || Array.IndexOf (excludes, key) < 0) {
					try {
						// With IgnoreCase, a key "name" finds setName. If several overloads share
						// that name, GetMethod throws AmbiguousMatchException, and the catch below
						// skips the key.
						MethodInfo met = type.GetMethod ("set" + key, BindingFlags.IgnoreCase
						                                 | BindingFlags.Instance
						                                 | BindingFlags.Public
						                                 | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod);
						
						if (met != null && met.GetParameters() != null && met.GetParameters().Length == 1) {
							if (met.GetParameters()[0].ParameterType == typeof(int)) {
								met.Invoke (o, new object [] { StringUtilities.getIntValue (datas[key]).Value });
							} else if (met.GetParameters()[0].ParameterType == typeof(uint)) {
								met.Invoke (o, new object [] { (uint)StringUtilities.getIntValue (datas[key]).Value });
							} else if (met.GetParameters()[0].ParameterType == typeof(long)) {
								met.Invoke (o, new object [] { StringUtilities.getIntValue (datas[key]).Value });
							} else if (met.GetParameters()[0].ParameterType == typeof(float)) {
								met.Invoke (o, new object [] { (float)StringUtilities.getDecimalValue (datas[key]).Value });
							} else if (met.GetParameters()[0].ParameterType == typeof(double)) {
								met.Invoke (o, new object [] { (double)StringUtilities.getDecimalValue (datas[key]).Value });
							} else if (met.GetParameters()[0].ParameterType == typeof(decimal)) {
								// Commas become periods before parsing, so "3,5" is handed on as
								// "3.5"; the property branch below does not do this.
								string decstr = datas[key];
								if (decstr != null && decstr.IndexOf (',') >= 0) {
									decstr = decstr.Replace (',', '.');
								}
								met.Invoke (o, new object [] { StringUtilities.getDecimalValue (decstr).Value});
							} else if (met.GetParameters()[0].ParameterType == typeof(bool)) {
								// Any text containing "true" in any case, or the digit 1 anywhere,
								// gives true. For example "10" gives true and "0" gives false.
								bool value = (datas[key].IndexOf ("True", StringComparison.OrdinalIgnoreCase) >= 0 || datas[key].IndexOf ("1", StringComparison.Ordinal) >= 0);
								met.Invoke (o, new object[] { value });
							} else if (met.GetParameters()[0].ParameterType == typeof(bool?)) {
								bool? value = null;
								// The "true"/"1" test runs first, so "01" gives true. Text
								// matching neither test, such as "", leaves the value null.
								if (datas[key].IndexOf ("True", StringComparison.OrdinalIgnoreCase) >= 0 || datas[key].IndexOf ("1", StringComparison.Ordinal) >= 0) {
									value = true;
								} else if (datas[key].IndexOf ("False", StringComparison.OrdinalIgnoreCase) >= 0 || datas[key].IndexOf ("0", StringComparison.Ordinal) >= 0) {
									value = false;
								}
								met.Invoke (o, new object[] { value });
							} else if (met.GetParameters()[0].ParameterType == typeof(DateTime)) {
								// Expects exactly fourteen digits,
								// year-month-day-hour-minute-second, the same layout
								// getValueAsString writes.
								met.Invoke (o, new object[] { DateTime.ParseExact (datas[key], "yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo)});
							} else {
								met.Invoke (o, new object[] { datas[key] });
							}
						} else {
							PropertyInfo met2 = type.GetProperty (key, BindingFlags.IgnoreCase
							                                      | BindingFlags.Instance
							                                      | BindingFlags.Public
							                                      | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod);
							
							if (met2 != null && met2.CanWrite && met2.GetIndexParameters().Length == 0) {
								if (met2.PropertyType == typeof(int)) {
									met2.SetValue (o, StringUtilities.getIntValue (datas[key]).Value, null);
								} else if (met2.PropertyType == typeof(uint)) {
									met2.SetValue (o, (uint)StringUtilities.getIntValue (datas[key]).Value, null);
								} else if (met2.PropertyType == typeof(long)) {
									met2.SetValue (o, StringUtilities.getIntValue (datas[key]).Value, null);
								} else if (met2.PropertyType == typeof(float)) {
									met2.SetValue (o, (float)StringUtilities.getDecimalValue (datas[key]).Value, null);
								} else if (met2.PropertyType == typeof(double)) {
									met2.SetValue (o, (double)StringUtilities.getDecimalValue (datas[key]).Value, null);
								} else if (met2.PropertyType == typeof(decimal)) {
									met2.SetValue (o, StringUtilities.getDecimalValue (datas[key]).Value, null);
								} else if (met2.PropertyType == typeof(bool)) {
									bool value = (datas[key].IndexOf ("True", StringComparison.OrdinalIgnoreCase) >= 0 || datas[key].IndexOf ("1", StringComparison.Ordinal) >= 0);
									met2.SetValue (o, value, null);
								} else if (met2.PropertyType == typeof(bool?)) {
									bool? value = null;
									if (datas[key].IndexOf ("True", StringComparison.OrdinalIgnoreCase) >= 0 || datas[key].IndexOf ("1", StringComparison.Ordinal) >= 0) {
										value = true;
									} else if (datas[key].IndexOf ("False", StringComparison.OrdinalIgnoreCase) >= 0 || datas[key].IndexOf ("0", StringComparison.Ordinal) >= 0) {
										value = false;
									}
									met2.SetValue (o, value, null);
								} else if (met2.PropertyType == typeof(DateTime)) {
									met2.SetValue (o, DateTime.ParseExact (datas[key], "yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo), null);
								} else {
									met2.SetValue (o, datas[key], null);
								}
							}
						}
					} catch {
						// Any failure for one key, whether a parse, lookup or setter exception, is
						// dropped so the remaining keys are still applied.
						;
					}
				}
			}
		}

		public static void setValues (IDictionary<String,object> datas, object o, string[] excludes) {
			setValues (datas, null, o, excludes);
		}

		public static void setValues (IDictionary<String,object> datas, System.Type type, object o, string[] excludes) {
			setValues (datas, type, o, excludes, false);
		}

		/// <summary>
		/// Unlike the string overload, a conversion or setter failure is not hidden: it is raised
		/// as SetValuesException carrying the key. Properties are only tried when useAlsoProperties
		/// is true.
		/// </summary>
		public static void setValues (IDictionary<string,object> datas, Type type, object o, string[] excludes, bool useAlsoProperties) {
			if (type == null) {
				type = o.GetType();
			}

			foreach (string key in datas.Keys) {

				if (excludes == null || Array.IndexOf (excludes, key) < 0) {
					try {

						bool done = false;

						// FilterNameIgnoreCase treats a trailing "*" in the criterion as a prefix
						// wildcard, so the exact-name check further down keeps only a method whose
						// whole name equals "set"+key.
						MemberInfo[] infos = type.FindMembers (MemberTypes.Method, BindingFlags.IgnoreCase | BindingFlags.Instance
						                                       | BindingFlags.Public
						                                       | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod, Type.FilterNameIgnoreCase, "set" + key);

						if (infos != null && infos.Length > 0) {
							foreach (MemberInfo memb in infos) {
								if (memb is MethodInfo) {
									MethodInfo met = (MethodInfo)memb;
									if (met != null && met.GetParameters() != null && met.GetParameters().Length == 1) {
										if (met.Name.Equals ("set" + key, StringComparison.OrdinalIgnoreCase)) {
											try {
												// Values are converted by convertTo from their
												// declared TypeCode. For instance a string "5" going
												// to an int setter becomes 5, while Nullable and
												// other Object-coded parameters receive the value
												// unchanged.
												object value = convertTo (datas[key], met.GetParameters () [0].ParameterType);
												met.Invoke (o, new object [] { value });
												done = true;
												// The first matching one-parameter overload wins;
												// others with the same name are not tried.
												break;
											} catch (Exception ex) {
												throw new SetValuesException (key, "", ex);
											}
										}
									}
								}
							}
						}

						if (!done && useAlsoProperties) {
							infos = type.FindMembers (MemberTypes.Property, BindingFlags.IgnoreCase
							                          | BindingFlags.Instance
							                          | BindingFlags.Public
							                          | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod, Type.FilterNameIgnoreCase, key);
							foreach (MemberInfo memp in infos) {
								if (memp is PropertyInfo) {
									PropertyInfo met2 = (PropertyInfo)memp;
									if (met2 != null && met2.CanWrite && met2.GetIndexParameters().Length == 0) {
										try {

											object value = convertTo (datas[key], met2.PropertyType);

											met2.SetValue (o, value, null);
											done = true;
											break;
										} catch (Exception ex) {
											throw new SetValuesException (key, "", ex);
										}
									}
								}
							}
						}
					} catch (Exception ex) {
						// Only wrapped conversion or setter failures reach the caller; any other
						// exception while handling this key is swallowed.
						if (ex is SetValuesException) {
							throw ex;
						}

					}
				}
			}
		}

		public static Dictionary<String,String> getValuesAsString (object o, string[] excludes) {
			return getValuesAsString (null, o, excludes);
		}

		public static Dictionary<String,String> getValuesAsString (System.Type type, object o, string[] excludes) {
			return getValuesAsString (type, o, excludes, false, null);
		}

		/// <summary>
		/// Method names are matched against "get" by ordinal case, so GetType and GetHashCode are
		/// left out. Property accessors such as get_Name do match and yield keys like "_Name".
		/// Getter methods are read first, and noRewrite keeps them when a property produces the
		/// same key. Null values are left out.
		/// </summary>
		public static Dictionary<String,String> getValuesAsString (System.Type type, object o, string[] excludes, 
		                                                           bool useAlsoProperties, string prefix) {

			Dictionary<String,String> dic = new Dictionary<String, String>();

			addMethodsToDic ( type, o, dic, "get", false, true, prefix, excludes);

			if (useAlsoProperties) {
				addPropertiesToDic ( type, o, dic, null, false, true, prefix, excludes);
			}

			return dic;
		}

		/// <summary>
		/// Entries are written with no separator between them, so {a:1, b:2} traces as "{a=1b=2}".
		/// </summary>
		public static void TraceDictionary ( Dictionary<string,string> dic) {
			if (dic != null) {
				System.Diagnostics.Trace.Write ("{");
				foreach (KeyValuePair<string,string> kv in dic) {
					System.Diagnostics.Trace.Write (kv.Key + "=" + kv.Value);
				}
				System.Diagnostics.Trace.WriteLine ("}");
			}
		}

		public static Dictionary<String,object> getValues (object o, string[] excludes) {
			return getValues (null, o, excludes);
		}

		public static Dictionary<String,object> getValues (System.Type type, object o, string[] excludes) {
			return getValues (type, o, excludes, false);
		}

		/// <summary>
		/// Keeps raw values, and because addNull is true, getters returning null still get a key
		/// with a null value.
		/// </summary>
		public static Dictionary<String,object> getValues (System.Type type, object o, string[] excludes, bool useAlsoProperties) {
			Dictionary<String,object> dic = new Dictionary<String, object>();

			addMethodsToDic ( type, o, dic, "get", true, true, null, excludes);

			if (useAlsoProperties) {
				addPropertiesToDic ( type, o, dic, null, true, true, null, excludes);
			}

			return dic;
		}

		/// <summary>
		/// The type argument picks the format, not the value's runtime type. For example a bool
		/// returned through an object-typed getter takes the ToString branch and gives "True", not
		/// "1". Numbers use invariant formatting so the decimal point is always a period.
		/// </summary>
		public static string getValueAsString (System.Type type, object value) {

			if (value != null) {

				if (type == null) {
					type = value.GetType();
				}

				if (type == typeof(bool)) {
					// "1"/"0" is what the string setValues bool branches recognise when read back.
					return (((bool)value) ? "1" : "0");
				} else if (type == typeof(float)) {
					return ((float)value).ToString (NumberFormatInfo.InvariantInfo);
				} else if (type == typeof(double)) {
					return ((double)value).ToString (NumberFormatInfo.InvariantInfo);
				} else if (type == typeof(decimal)) {
					return ((decimal)value).ToString (NumberFormatInfo.InvariantInfo);
				} else if (type == typeof(DateTime)) {
					return ((DateTime)value).ToString ("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo);
				} else if (typeof(Array).IsAssignableFrom (type)) {
					// If it's an Array we convert the elements
					Array arr = (Array)value;
					string result = string.Empty;
					for (int c = 0; c < arr.Length; c++) {
						if (c > 0) {
							result += ',';
						}
						// Elements are formatted from their own runtime type and embedded commas
						// are escaped. For example { 1.5, "a,b" } gives "1.5,a\,b", and a null
						// element adds an empty field.
						string v = getValueAsString (null, arr.GetValue (c));
						if (v.Contains (",")) {
							v = v.Replace (",", "\\,");
						}
						result += v;

					}
					return result;
				} else {
					return value.ToString ();
				}
			}

			// NULL case!
			return string.Empty;
		}

		/// <summary>
		/// Reads public static fields only, so o is not used to read the values. It is still
		/// required, since a null o returns 0. The key is the field name minus startsWith, and
		/// excludes is checked before addPrefix is added. For example, with startsWith "default"
		/// and addPrefix "p.", a field defaultColor gives key "p.Color".
		/// </summary>
		public static int addFieldsToDic<T> (System.Type type, object o, Dictionary<string,T> dic, string startsWith
		                                , bool addNull, bool noRewrite, string addPrefix, string[] excludes) {

			int count = 0;

			if (o == null) {
				return 0;
			}

			bool adding = !String.IsNullOrEmpty (addPrefix);

			bool isString = false;
			if (typeof(T) == typeof(string)) {
				isString = true;
			}

			if (type == null) {
				type = o.GetType();
			}

			int startsLen = String.IsNullOrEmpty (startsWith) ? 0 : startsWith.Length;

			// Name matching against startsWith is ordinal and case-sensitive.
			foreach (FieldInfo info in type.GetFields (BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField)) {
				try {
					if (info.FieldType != null && (startsLen == 0 || info.Name.StartsWith (startsWith, StringComparison.Ordinal))) {

						string key = (startsLen > 0) ? info.Name.Substring (startsLen) : info.Name;

						if (excludes != null && Array.IndexOf (excludes, key) >= 0) {
							continue;
						}

						if (adding) {
							key = addPrefix + key;
						}

						object val = info.GetValue (o);

						if (addNull || val != null) {

							// A key that already exists is kept either way: with noRewrite it is
							// skipped here, and otherwise Add throws and the catch drops the
							// entry.
							if (noRewrite && dic.ContainsKey (key)) {
								continue;
							}

							// For non-string targets the raw value is cast to T, so a type
							// mismatch throws and that field is skipped by the catch.
							dic.Add (key, (isString) ? (T)(object)getValueAsString (info.FieldType, val) : (T)val);

							count++;
						}
					}
				} catch {
					;
				}
			}

			// Counts only entries actually added, not members skipped or failed.
			return count;
		}

		/// <summary>
		/// Every public parameterless instance method whose name starts with startsWith is invoked,
		/// with an ordinal and case-sensitive match, so any side effects of those methods run. Void
		/// methods return null from Invoke and are added only when addNull is true.
		/// </summary>
		public static int addMethodsToDic<T> (System.Type type, object o, Dictionary<string,T> dic, string startsWith
		                                      , bool addNull, bool noRewrite, string addPrefix, string[] excludes) {

			int count = 0;

			if (o == null) {
				return 0;
			}

			bool adding = !String.IsNullOrEmpty (addPrefix);

			bool isString = false;
			if (typeof(T) == typeof(string)) {
				isString = true;
			}

			if (type == null) {
				type = o.GetType();
			}

			int startsLen = String.IsNullOrEmpty (startsWith) ? 0 : startsWith.Length;

			foreach (MethodInfo met in type.GetMethods (BindingFlags.Instance
			                                            | BindingFlags.Public
			                                            | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod)) {
				try {
					if (met.ReturnType != null && met.GetParameters().Length == 0) {
						if (startsLen == 0 || met.Name.StartsWith (startsWith, StringComparison.Ordinal)) {

							string key = (startsLen > 0) ? met.Name.Substring (startsLen) : met.Name;

							if (excludes != null && Array.IndexOf (excludes, key) >= 0) {
								continue;
							}

							if (adding) {
								key = addPrefix + key;
							}

							// Exceptions from the invoked method land in the catch below and only
							// that method's entry is lost.
							object val = met.Invoke (o, null);

							if (addNull || val != null) {

								if (noRewrite && dic.ContainsKey (key)) {
									continue;
								}

								dic.Add (key, (isString) ? (T)(object)getValueAsString (met.ReturnType, val) : (T)val);

								count++;
							}
						}
					}
				} catch {
					;
				}
			}

			return count;
		}

		/// <summary>
		/// Same key, exclude, prefix and duplicate rules as addMethodsToDic, applied to readable
		/// properties that are not indexers.
		/// </summary>
		public static int addPropertiesToDic<T> (System.Type type, object o, Dictionary<string,T> dic, string startsWith
		                                         , bool addNull, bool noRewrite, string addPrefix, string[] excludes) {

			int count = 0;

			if (o == null) {
				return 0;
			}

			bool adding = !String.IsNullOrEmpty (addPrefix);

			bool isString = false;
			if (typeof(T) == typeof(string)) {
				isString = true;
			}

			if (type == null) {
				type = o.GetType();
			}

			int startsLen = String.IsNullOrEmpty (startsWith) ? 0 : startsWith.Length;

			foreach (PropertyInfo info in type.GetProperties (BindingFlags.Instance
			                                                  | BindingFlags.Public
			                                                  | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod)) {
				try {
					// Getters only and no indexers
					if (info.CanRead && info.GetIndexParameters().Length == 0) {
						if (startsLen == 0 || info.Name.StartsWith (startsWith, StringComparison.Ordinal)) {

							string key = (startsLen > 0) ? info.Name.Substring (startsLen) : info.Name;

							if (excludes != null && Array.IndexOf (excludes, key) >= 0) {
								continue;
							}

							if (adding) {
								key = addPrefix + key;
							}

							object val = info.GetValue (o, null);

							if (addNull || val != null) {

								if (noRewrite && dic.ContainsKey (key)) {
									continue;
								}

								dic.Add (key, (isString) ? (T)(object)getValueAsString (info.PropertyType, val) : (T)val);

								count++;
							}
						}
					}
				} catch {
					;
				}
			}

			return count;
		}

		/// <summary>
		/// Fields are added before methods with noRewrite set, so a static field defaultSize wins
		/// over a method getDefaultSize for key "Size". Null values are not added.
		/// </summary>
		public static Dictionary<string,string> getDefaultsAsString (System.Type type, object o) {
			if (type == null) {
				type = o.GetType();
			}

			Dictionary<String,String> dic = new Dictionary<String, String>();

			addFieldsToDic ( type, o, dic, "default", false, true, null, null);

			addMethodsToDic ( type, o, dic, "getDefault", false, true, null, null);

			return dic;
		}

		/// <summary>
		/// Same as getDefaultsAsString but keeps raw values; a null type is resolved inside the
		/// helpers, which also return nothing for a null o.
		/// </summary>
		public static Dictionary<string,object> getDefaults (System.Type type, object o) {
			Dictionary<String,object> dic = new Dictionary<string, object>();

			addFieldsToDic (type, o, dic, "default", false, true, null, null);

			addMethodsToDic (type, o, dic, "getDefault", false, true, null, null);

			return dic;
		}

		/// <summary>
		/// Writes each entry as 0x01, key, 0x02, value, 0x04 in UTF-8. The UTF-8 encoding given to
		/// StreamWriter emits a three-byte preamble first, which is why fromBinary expects 0x01 at
		/// index 3. The framing assumes neither keys nor values contain these three control
		/// characters.
		/// </summary>
		public static byte[] toBinary (IDictionary<String,String> dic) {
			MemoryStream stream = new MemoryStream ();

			TextWriter tw = new StreamWriter (stream, System.Text.Encoding.UTF8);
			foreach (KeyValuePair<String,String> kv in dic) {
				// SOH char  0x01 (1)
				// STX 0x02 (2)
				// EOT 0x04 (4)
				tw.Write ((char)(1) + kv.Key + (char)(2) + kv.Value + (char)(4));
			}

			// Flush pushes buffered characters into the MemoryStream; without it ToArray could
			// return an incomplete buffer.
			tw.Flush ();
			
			return stream.ToArray ();
		}

		public static Dictionary<String,String> fromBinary (byte[] bs) {
			Dictionary<String,String> dic = new Dictionary<String, String>();

			// Anything not starting with a preamble followed by 0x01 is treated as an unknown
			// format and yields an empty dictionary.
			if (bs == null || bs.Length < 4 || bs[3] != 1) {
				// Wrong file format
				return dic;
			}

			int separatorStart = -1, separatorEnd = -1;

			// UTF-8 multi-byte sequences only use bytes of 0x80 and above, so bytes 1, 2 and 4 can
			// only be frame markers. For example, preamble then 01 'a' 02 '1' 04 decodes to
			// {"a":"1"}.
			for (int c = 3; c < bs.Length; c++) {
				if (bs[c] == 1) {
					separatorStart = c;
				} else if (bs[c] == 2) {
					separatorEnd = c;
				} else if (bs[c] == 4) {
					// A record is taken only when the markers came in the order start, separator,
					// end. Otherwise the partial record is discarded and both markers reset for
					// the next one.
					if (separatorStart >= 0 && separatorEnd > separatorStart && c > separatorEnd) {
						string key = System.Text.Encoding.UTF8.GetString (bs, separatorStart + 1, separatorEnd - separatorStart - 1);
						string value = System.Text.Encoding.UTF8.GetString (bs, separatorEnd + 1, c - separatorEnd - 1);

						// Add throws on a repeated key; buffers written by toBinary from a
						// dictionary never repeat one.
						dic.Add (key, value);
					}

					separatorStart = -1;
					separatorEnd = -1;
				}
			}

			return dic;
		}

		/// <summary>
		/// Chooses a Convert call by the target's TypeCode. A null type gives TypeCode.Empty and
		/// returns null, while Object-coded targets such as class types and Nullable get o back
		/// unchanged. The Convert calls use the current culture and throw on text they cannot
		/// parse, for instance "1" going to Boolean.
		/// </summary>
		public static object convertTo (object o, Type t) {
			switch (Type.GetTypeCode (t)) {
			case TypeCode.Boolean:
				return Convert.ToBoolean (o);
			case TypeCode.Byte:
				return Convert.ToByte (o);
			case TypeCode.Char:
				return Convert.ToChar (o);
			case TypeCode.DBNull:
				return System.DBNull.Value;
			case TypeCode.DateTime:
				return Convert.ToDateTime (o);
			case TypeCode.Decimal:
				return Convert.ToDecimal (o);
			case TypeCode.Double:
				return Convert.ToDouble (o);
			case TypeCode.Empty:
				return null;
			case TypeCode.Int16:
				return Convert.ToInt16 (o);
			case TypeCode.Int32:
				return Convert.ToInt32 (o);
			case TypeCode.Int64:
				return Convert.ToInt64 (o);
			case TypeCode.Object:
				return o;
			case TypeCode.SByte:
				return Convert.ToSByte (o);
			case TypeCode.Single:
				return Convert.ToSingle (o);
			case TypeCode.String:
				return Convert.ToString (o);
			case TypeCode.UInt16:
				return Convert.ToUInt16 (o);
			case TypeCode.UInt32:
				return Convert.ToUInt32 (o);
			case TypeCode.UInt64:
				return Convert.ToUInt64 (o);
			}
			return o;
		}
	}
}
