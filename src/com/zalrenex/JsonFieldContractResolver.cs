using System;
using System.Reflection;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace com.zalrenex {

	/// <summary>
	/// serializes fields instead of properties; constructor allows for a pre-allocated string set that has fields to not serialize that was pre-parsed, or a ordered array of string names of fields to not serialize; override to control specific field by class;
	/// </summary>
	public class JsonFieldContractResolver : DefaultContractResolver {

		protected string[] _toExclude = null;
		protected Dictionary<Type,string[]> _toExcludeByType = null;

		public JsonFieldContractResolver(Dictionary<Type,string[]> toExcludeByType, params string[] toExclude){
			_toExcludeByType = toExcludeByType;
			_toExclude = toExclude;
		}

		public JsonFieldContractResolver(params string[] toExclude) {
			_toExclude = toExclude;
		}

        /// <summary>
        /// Properties are ignored and only instance fields are used, both public and private.
        /// Private fields declared in base classes are not returned by GetFields, so they are not
        /// saved. A field is skipped if it is named in either exclusion list or marked
        /// NonSerialized. The per-type list applies to the exact type only.
        /// </summary>
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            string[] toExclude = null;
            if (_toExcludeByType != null)
            {
                _toExcludeByType.TryGetValue(type, out toExclude);
            }
            List<JsonProperty> properties = new List<JsonProperty>();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if ((_toExclude == null || Array.IndexOf(_toExclude, field.Name) < 0) && (toExclude == null || Array.IndexOf(toExclude, field.Name) < 0) && !field.IsNotSerialized)
                {
                    // field not excluded and not marked NotSerialized, so add it
                    JsonProperty jp = base.CreateProperty(field, memberSerialization);
                    // Both flags are set so that private and readonly fields are written and also
                    // read back.
                    jp.Writable = true;
                    jp.Readable = true;
                    properties.Add(jp);
                }
            }
            return properties;
        }

    }
}
