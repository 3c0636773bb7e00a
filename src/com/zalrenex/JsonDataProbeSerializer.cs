/*
 * Turns any IDataTypeProbe object into a single JSON string "importNum:probe" and reads such a
 * string back into a probe through DataTypeProbe.get. Any other value, or a probe that does not
 * serialize as an object, is written as its default token.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.zalrenex {

	/// <summary>
	/// serializer for DataTypeProbe derivatives, overrides how generic serialization for json.net works
	/// </summary>
	public class JsonDataProbeSerializer : JsonConverter {

		public JsonDataProbeSerializer () {}

		public override void WriteJson (JsonWriter writer, object value, JsonSerializer serializer)
		{
			JToken t = JToken.FromObject (value);
			if (t.Type != JTokenType.Object || !(value is IDataTypeProbe)) {
				t.WriteTo (writer);
			} else {
				IDataTypeProbe probe = (IDataTypeProbe)value;
				new JValue (probe.getImportNum () + ":" + probe.getProbe ()).WriteTo (writer);
			}
		}

		public override object ReadJson (JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Null and any other non-string token come back as null, not as a probe.
			if (reader.TokenType != JsonToken.String) {
				return null;
			}
			string number = (string)reader.Value;
			// The string is split at its first colon, so "3:17" becomes DataTypeProbe.get(3, 17).
			// With no colon, IndexOf gives -1 and Substring throws; a part that is not a number
			// makes int.Parse throw.
			int splitAt = number.IndexOf (":");
			return DataTypeProbe.get (int.Parse (number.Substring (0, splitAt)), int.Parse (number.Substring (splitAt + 1)));
		}

		public override bool CanConvert (System.Type objectType)
		{
			return objectType == typeof(IDataTypeProbe) || typeof(IDataTypeProbe).IsAssignableFrom (objectType);
		}
	}
}
