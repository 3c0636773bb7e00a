/*
 * Turns whatever JSON token sits at a property into a .NET string while reading, so that a string
 * property can take numbers, booleans, nested objects or arrays. ReadJson handles each token kind
 * in turn, and WriteJson writes any value back out as its ToString text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace com.zalrenex.welrilio.view
{
    public class AlwaysStringConverter : JsonConverter
    {
        public override bool CanRead { get { return true; } }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            Object value = reader.Value;
            // Json.NET gives a null Value both for a JSON null and for the start of an object or
            // array.
            if (value == null)
            {
                // Loading consumes the whole nested object or array, and its JSON text is returned
                // as the string.
                if (reader.TokenType == JsonToken.StartObject)
                    return JObject.Load(reader).ToString();
                if (reader.TokenType == JsonToken.StartArray)
                    return JArray.Load(reader).ToString();
                return null;
            }
            if (value is string)
            {
                return value;
            }

            string ovalue = null;
            if (value is double)
                ovalue = StringUtilities.getFloatString((double)value);
            else if (value is float) ovalue = StringUtilities.getFloatString((float)value);
            else if (value is bool) ovalue = (Boolean)value ? "1" : "0";
            else ovalue = value.ToString();
            return ovalue;
        }

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            // Every non-null value is written as a JSON string, so a number that was read in goes
            // back out in quotes.
            writer.WriteValue(value == null ? null : value.ToString());
        }
    }
}
