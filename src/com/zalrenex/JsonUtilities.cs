using System.Collections.Generic;
using System;
using Newtonsoft.Json.Serialization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO.Compression;
using Newtonsoft.Json.Bson;
using com.zalrenex;

namespace com.zalrenex
{
	/// <summary>
	/// useful utilities for json
	/// </summary>
	public static class JsonUtilities
	{

        /// <summary>
        /// Serializes the object's fields, public and private, rather than its properties. Fields
        /// named in toExclude are skipped at every level, and data probes are written as short
        /// strings.
        /// </summary>
        public static string serializeFields(object o, params string[] toExclude)
        {
            JsonSerializerSettings setting = new JsonSerializerSettings();
            setting.ContractResolver = new JsonFieldContractResolver(toExclude);
            setting.Converters.Add(new JsonDataProbeSerializer());

            return JsonConvert.SerializeObject(o, setting);
        }

        /// <summary>
        /// Uses the same settings as the string overload, but the JSON goes straight to the given
        /// writer.
        /// </summary>
        public static void serializeFields(TextWriter tw, object o, params string[] toExclude)
        {
            JsonSerializerSettings setting = new JsonSerializerSettings();
            setting.ContractResolver = new JsonFieldContractResolver(toExclude);
            setting.Converters.Add(new JsonDataProbeSerializer());

            JsonSerializer.Create(setting).Serialize(tw, o);
        }

        /// <summary>
        /// No target type is given, so the result is a LINQ-to-JSON token tree rather than an
        /// instance of the original class.
        /// </summary>
        public static object deserializeFields(string s, params string[] toExclude)
        {
            JsonSerializerSettings setting = new JsonSerializerSettings();
            setting.ContractResolver = new JsonFieldContractResolver(toExclude);
            setting.Converters.Add(new JsonDataProbeSerializer());

            return JsonConvert.DeserializeObject(s, setting);
        }

        /// <summary>
        /// Fills the fields of an existing object in place. Fields absent from s keep their current
        /// values.
        /// </summary>
        public static void deserializeFields(string s, object o, params string[] toExclude)
        {
            JsonSerializerSettings setting = new JsonSerializerSettings();
            setting.ContractResolver = new JsonFieldContractResolver(toExclude);
            setting.Converters.Add(new JsonDataProbeSerializer());
            JsonConvert.PopulateObject(s, o, setting);
        }

        /// <summary>
		/// get a jobject with the name in the parent jobject; create a new one and add it if none there
		/// </summary>
		/// <param name="parent">where to look</param>
		/// <param name="propname">property name</param>
		/// <returns>existing or new empty jobject</returns>
		public static JObject getOrCreateProperty(JObject parent, string propname) {
			// A property that exists but does not hold an object, such as a string or an array, is
			// replaced by a new empty object, so its old value is lost.
			JObject jo = null;
			if (parent.Property(propname) != null) {
				jo = parent.Property(propname).Value as JObject;
			}
			if (jo == null) {
                jo = new JObject();
                parent[propname] = jo;
			}
			return jo;
		}
		
		/// <summary>
		/// merge two JProperties that are arrays of strings by concatenating the two and keeping only the unique values; if no property, it creates a new one
		/// NB uniquee by equals comparison, not toString!
		/// </summary>
		/// <param name="one">one JProperty that has values being a JArray of JValues of strings</param>
		/// <param name="two">two JArray of JValues of strings</param>
		/// <returns>a new JArray with the unique values from both!</returns>
		public static JArray MergeUniqueJArray(JProperty one, JArray two){
			// A missing property, or one whose value is not an array, counts as no first array.
			// The cast selects the JArray overload.
			if (one == null || !(one.Value is JArray)) {
				return MergeUniqueJArray ((JArray)null, two);
			} else {
				return MergeUniqueJArray ((JArray)one.Value, two);
			}
		}

		/// <summary>
		/// merge two JProperties that are arrays of strings by concatenating the two and keeping only the unique values
		/// NB uniquee by equals comparison, not toString!
		/// </summary>
		/// <param name="one">one JArray of values of strings</param>
		/// <param name="two">two JArray of JValues of strings</param>
		/// <returns>a new JArray with the unique values from both!</returns>
		public static JArray MergeUniqueJArray(JArray one, JArray two){
			if (one == null && two == null) {
				return new JArray ();
			}
			// When only one array is given, that same instance is returned, not a copy, and any
			// duplicates inside it are kept.
			if (one == null || two == null) {
				return (one == null) ? two : one;
			}
			// The result keeps the order of one, followed by the new values of two in their own
			// order.
			JArray ja = new JArray();
			for (int i = 0; i < one.Count; i++) {
				if (!ja.Contains (one [i])) {
					ja.Add (one [i]);
				}
			}
			// Each value of two is checked against everything added so far, so repeats within two
			// also collapse to one entry.
			for (int j = 0; j < two.Count; j++) {
				bool contains = false;
                foreach (JToken jt in ja)
                {
					if (jt.Equals(two[j])) {
						contains = true;
						break;
					}
				}
				if (!contains) {
					ja.Add (two [j]);
				}
			}
			return ja;
		}

		/// <summary>
		/// update or add value
		/// </summary>
		/// <param name="jo">jobject to update</param>
		/// <param name="propname">key to change/add</param>
		/// <param name="propValue">value of key</param>
		/// <returns>true if updated, false if no change</returns>
		public static bool updateJPropertyString(this JObject jo, string propname, string propValue) {
			// Returns true only when jo was changed. A null value never adds a missing property.
			JProperty prop1 = jo.Property (propname);
			if (prop1 == null) {
				if (propValue != null) {
					jo.Add (propname, propValue);
					return true;
				}
			} else if (prop1 != null) {
                // An existing JSON null with a null value is left alone. In every other case a
                // null value stores a JSON null, and the property stays.
                if (prop1.Value.Type != JTokenType.Null || propValue != null)
                {
                    // Any non-string value is replaced and reported as a change, even when its
                    // text matches; for example, the number 5 set to "5".
                    if (prop1.Value.Type != JTokenType.String)
                    {
                        prop1.Value = new JValue(propValue);
                        return true;
                    }
                    else if (prop1.Value.Value<string>() != propValue)
                    {
                        prop1.Value = new JValue(propValue);
                        return true;
                    }
                }
            }
            return false;
		}

		/// <summary>
		/// Unlike the string and double versions there is no "no value" case, so a missing property
		/// is always added. Any non-boolean value, including JSON null or the string "true", is
		/// replaced.
		/// </summary>
		public static bool updateJPropertyBool(this JObject jo, string propname, bool propValue) {
			JProperty prop1 = jo.Property (propname);
			if (prop1 == null) {
				jo.Add (propname, propValue);
				return true;
			} else if (prop1 != null) {
				if (prop1.Value.Type != JTokenType.Boolean) {
					prop1.Value = new JValue (propValue);
					return true;
				} else if (prop1.Value.Value<bool>() != propValue) {
					prop1.Value = new JValue (propValue);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// NaN stands for no value here. It adds nothing for a missing property and leaves an
		/// existing JSON null as it is.
		/// </summary>
		public static bool updateJPropertyDouble(this JObject jo, string propname, double propValue) {
			JProperty prop1 = jo.Property (propname);
			if (prop1 == null) {
				if (!double.IsNaN(propValue)) {
					jo.Add (propname, propValue);
					return true;
				}
			} else if (prop1 != null) {
                if (prop1.Value.Type != JTokenType.Null || !double.IsNaN(propValue))
                {
                    // Only Float counts as a double, so an integer 3 set to 3.0 is replaced and
                    // reported as a change.
                    if (prop1.Value.Type != JTokenType.Float)
                    {
                        prop1.Value = new JValue(propValue);
                        return true;
                    }
                    else if (prop1.Value.Value<double>() != propValue)
                    {
                        prop1.Value = new JValue(propValue);
                        return true;
                    }
                }
            }
            return false;
		}

		/// <summary>
		/// compress the json to a byte array (faster to write to file too)
		/// using a memory stream the whole way, backed off due to exception
		/// </summary>
		/// <param name="json">json to compress</param>
		/// <returns>compressed json</returns>
		public static byte[] compressJson(JObject json){
			// The JSON is written as BSON and then gzipped. leaveOpen keeps ms open when the gzip
			// stream closes. The inner block must end before ToArray so that gzip writes its final
			// block.
			using(MemoryStream ms = new MemoryStream()){
				using(GZipStream gzip = new GZipStream(ms, CompressionMode.Compress, true))
				using(BsonWriter mw = new BsonWriter(gzip)) {
					json.WriteTo(mw);
				}
				return ms.ToArray();
			}
		}
		
		
		/// <summary>
		/// decompress json, passed as jtoken
		/// </summary>
		/// <param name="fileContent">binary contents of file</param>
		/// <returns>json</returns>
		public static JObject decompressJson(byte[] fileContent){
			// This is the reverse of compressJson. The whole gzip content is unpacked into memory
			// first and then read as BSON. Data that is not in gzip format throws.
			JObject json = null;
			MemoryStream ms = new MemoryStream();
			try {
				using(MemoryStream msFile = new MemoryStream(fileContent)){
					using(GZipStream gzStream = new GZipStream(msFile, CompressionMode.Decompress, true)){
						int data; 
						while ((data = gzStream.ReadByte()) >= 0) { 
							ms.WriteByte((byte)data); 
						}
					}
				}
				// Rewind after copying; otherwise the BSON reader would start at the end of the
				// data.
				ms.Position = 0;
				
				using(BsonReader msr = new BsonReader(ms)){
					json = JToken.ReadFrom(msr) as JObject;
			    }
				
				return json;
			} finally {
				if (ms != null) {
					ms.Dispose();
				}
			}
		}

        /// <summary>
        /// move the contents of the oldToken into a new token...these can be used in serialization and stored to reflect a differential between two different objects, useful for large arrays that only need minor edits to 2 or 3 entries...
        /// </summary>
        /// <param name="oldToken">original token from original object</param>
        /// <param name="newToken">new token from newer object</param>
        /// <returns>JToken of differences</returns>
        public static JToken getDiffFromOld(JToken oldToken, JToken newToken)
        {
            // Returns null when both tokens are deeply equal. Only objects are compared property
            // by property. Arrays or values that differ, and any change of type, give the whole
            // new token. Example: old {"a":1,"b":2,"c":[1]} and new {"a":1,"b":3,"d":4} give
            // {"b":3,"c":null,"d":4}.
            JToken diffJobject = null;
            if (JToken.DeepEquals(oldToken, newToken))
            {
                return null;
            }
            if (oldToken.Type != newToken.Type)
            {
                return newToken;
            }
            if (oldToken.Type == JTokenType.Object)
            {
                JObject diffJson = new JObject();
                JObject oldJson = oldToken as JObject;
                JObject newJson = newToken as JObject;
                foreach (JProperty jprop in oldJson.Properties())
                {
                    JToken newmaybe; 
                    if (newJson.TryGetValue(jprop.Name, out newmaybe))
                    {
                        JToken diff = getDiffFromOld(jprop.Value, newmaybe);
                        if (diff != null)
                        {
                            diffJson[jprop.Name] = diff;
                        }
                    } else
                    {
                        // A property that is missing from the new token is recorded as a JSON
                        // null.
                        diffJson[jprop.Name] = JValue.CreateNull();
                    }
                }
                foreach (var prop in newJson.Properties())
                {
                    if (oldJson.Property(prop.Name) == null)
                    {
                        diffJson[prop.Name] = prop.Value;
                    }
                }
                if (diffJson.Count > 0)
                {
                    diffJobject = diffJson;
                }
            } else
            {
                diffJobject = newToken;
            }

            return diffJobject;
        }

        /// <summary>
        /// removes stuff from new token that matches old token content, leaves behind null objects for stuff that exists in old not in new
        /// </summary>
        /// <param name="oldToken">original token from original object</param>
        /// <param name="newToken">new token from newer object</param>
        /// <returns>returns true if there is something in the token to be serialized (recursive function to say that lower level changed...can use it to remove items from parent newToken)</returns>
        public static bool RemoveFromNew(JToken oldToken, JToken newToken)
        {
            // Unlike getDiffFromOld, this edits newToken in place. Unchanged properties are
            // removed, and properties missing from newToken are added as JSON null. Example: old
            // {"a":1,"b":2} and new {"a":1,"c":3} leave new as {"c":3,"b":null} and return true.
            // When the two are deeply equal it returns false and removes nothing, so the caller
            // drops the token itself.
            bool retval = false;
            if (JToken.DeepEquals(oldToken, newToken))
            {
                return false;
            }
            // A changed type, or a changed non-object value, is kept whole.
            if (oldToken.Type != newToken.Type)
            {
                return true;
            }
            if (oldToken.Type == JTokenType.Object)
            {
                JObject oldJson = oldToken as JObject;
                JObject newJson = newToken as JObject;
                foreach (var prop in oldJson.Properties())
                {
                    if (newJson.TryGetValue(prop.Name, out JToken newmaybe))
                    {
                        // Nested objects are pruned by the recursive call first. A child that
                        // reports no change is then removed from the new object.
                        if (!RemoveFromNew(prop.Value, newmaybe))
                        {
                            newJson.Remove(prop.Name);
                        } else
                        {
                            retval = true;
                        }
                    }
                    else
                    {
                        retval = true;
                        newJson[prop.Name] = JValue.CreateNull();
                    }
                }
            } else
            {
                retval = true;
            }
            return retval;
        }

        /// <summary>
        /// remove the properties whose value is null
        /// </summary>
        /// <param name="jo">vulnerable object</param>
        /// <returns>the same object without the null values</returns>
        public static JObject removeNullProperties(JObject jo)
        {
            // Names are collected first because removing properties while enumerating Properties()
            // would change the collection being walked.
            List<string> remove = new List<string>();
            foreach (var prop in jo.Properties())
            {
                if (prop.Value == null || prop.Value.Type == JTokenType.Null)
                {
                    remove.Add(prop.Name);
                }
            }
            foreach (var name in remove)
            {
                jo.Remove(name);
            }
            return jo;
        }

        /// <summary>
        /// get all the paths in a json token object
        /// </summary>
        /// <param name="jt">token to get paths from</param>
        /// <param name="l">List to get the paths</param>
        /// <returns>list of paths found</returns>
        public static List<string> getJsonPaths(JToken jt, List<string> l)
        {
            // Collects only the paths of leaves and appends them to l, which is created when null.
            // Tokens with no children count as leaves, so empty objects and arrays are listed too.
            // Example: {"a":{"b":1},"c":[]} gives "a.b" and "c".
            if (l == null)
            {
                l = new List<string>();
            }
            bool children = false;
            foreach (var t in jt.Children())
            {
                children = true;
                //get child properties or method
                JToken tchild = t;
                // A property is unwrapped to its value, so only the value's path is listed, never
                // the property itself.
                if (t is JProperty)
                {
                    tchild = ((JProperty)t).Value;
                }
                getJsonPaths(tchild, l);
            }
            if (!children)
            {
                l.Add(jt.Path);
            }
            return l;
        }

        /// <summary>
        /// check which of the given paths are present in the json token object
        /// </summary>
        /// <param name="jt">node to check what is there</param>
        /// <param name="l">possible nodes to extract</param>
        /// <returns>list of the paths found in the object</returns>
        public static List<string> containsJsonPaths(JToken jt, List<string> l)
        {
            // SelectToken is told not to throw on a missing path. A path that leads to a JSON null
            // still counts as present. The result keeps the order of l.
            List<string> exists = new List<string>();
            foreach (var v in l)
            {
                if (jt.SelectToken(v, false) != null)
                {
                    exists.Add(v);
                }
            }
            return exists;
        }
        
        /// <summary>
        /// remove the nodes from a json token's path
        /// </summary>
        /// <param name="jt">json node to remove stuff from (including all its children)</param>
        /// <param name="l">paths in the object to remove</param>
        public static void removeJsonPaths(JToken jt, List<string> l)
        {
            // Every path must resolve; for a missing one SelectToken returns null, and reading its
            // parent throws. After each removal, containers left empty are removed going upward,
            // but jt itself is never removed. Example: removing "a.b.c" from
            // {"a":{"b":{"c":1}},"d":2} leaves {"d":2}.
            foreach (var p in l)
            {
                JToken prop = jt.SelectToken(p, false);
                //make sure to get the parent, so that it removes the whole pair, and the empty children tag
                if (prop.Parent is JProperty)
                {
                    prop = prop.Parent;
                }
                //cleaning up empty children
                JToken parent = prop.Parent;
                //remove the path to the item 
                prop.Remove();
                //remove empty object parents
                while (parent != null && !parent.HasValues)
                {
                    prop = parent;
                    //make sure we are getting the prop name and not the value
                    if (prop.Parent is JProperty)
                    {
                        prop = prop.Parent;
                    }
                    parent = prop.Parent;
                    if (parent != null)
                    {
                        prop.Remove();
                    }
                }
            }
        }


    }


}
