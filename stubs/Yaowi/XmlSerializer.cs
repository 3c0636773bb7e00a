// Stand-in for the Yaowi XML object serializer (Yaowi.Common.Serialization.XmlSerializer).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace Yaowi.Common.Serialization
{
    /// <summary>
    /// Writes the public state of an object to an XML file: its public read/write properties and
    /// public fields (not those marked XmlIgnore), recursively for nested objects, lists, arrays
    /// and dictionaries. Each element carries the runtime type when it differs from the declared
    /// one (always on the root), so XmlDeserializer can rebuild the object without being told its type.
    /// Values with a string TypeConverter (primitives, enums, Color, ...) are written as text.
    /// </summary>
    public class XmlSerializer
    {
        /// <summary>
        /// When false, only objects of types marked [Serializable] are written.
        /// </summary>
        public bool IgnoreSerializableAttribute { get; set; }

        public void Serialize(object obj, string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = doc.CreateElement(XmlFormat.Root);
            doc.AppendChild(root);
            WriteValue(root, obj, null, new HashSet<object>(new ReferenceComparer()));
            doc.Save(fileName);
        }

        private void WriteValue(XmlElement element, object value, Type declaredType, HashSet<object> path)
        {
            if (value == null)
            {
                element.SetAttribute(XmlFormat.Null, "true");
                return;
            }
            Type type = value.GetType();
            if (type != declaredType)
            {
                element.SetAttribute(XmlFormat.Type, type.AssemblyQualifiedName);
            }
            string text;
            if (XmlFormat.TryToText(value, out text))
            {
                // An empty text stays an empty element: an empty text node would be saved as
                // indentation and read back as white space.
                if (text.Length > 0)
                {
                    element.InnerText = text;
                }
                return;
            }
            if (!type.IsValueType && !path.Add(value))
            {
                // a cycle back to an object being written: written as null
                element.SetAttribute(XmlFormat.Null, "true");
                return;
            }
            try
            {
                if (value is IDictionary)
                {
                    Type[] kv = XmlFormat.DictionaryTypes(type);
                    foreach (DictionaryEntry de in (IDictionary)value)
                    {
                        XmlElement entry = Append(element, XmlFormat.Entry);
                        WriteValue(Append(entry, XmlFormat.Key), de.Key, kv[0], path);
                        WriteValue(Append(entry, XmlFormat.Value), de.Value, kv[1], path);
                    }
                }
                else if (value is IEnumerable && XmlFormat.ElementType(type) != null)
                {
                    Type itemType = XmlFormat.ElementType(type);
                    foreach (object item in (IEnumerable)value)
                    {
                        WriteValue(Append(element, XmlFormat.Item), item, itemType, path);
                    }
                }
                else
                {
                    if (!IgnoreSerializableAttribute && !type.IsSerializable)
                    {
                        element.SetAttribute(XmlFormat.Null, "true");
                        return;
                    }
                    foreach (MemberInfo member in XmlFormat.Members(type))
                    {
                        object memberValue;
                        try
                        {
                            memberValue = XmlFormat.GetValue(member, value);
                        }
                        catch
                        {
                            // a getter that fails is left out
                            continue;
                        }
                        WriteValue(Append(element, member.Name), memberValue, XmlFormat.MemberType(member), path);
                    }
                }
            }
            finally
            {
                path.Remove(value);
            }
        }

        private static XmlElement Append(XmlElement parent, string name)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(child);
            return child;
        }

        private class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }

    /// <summary>
    /// Names and rules shared by XmlSerializer and XmlDeserializer.
    /// </summary>
    internal static class XmlFormat
    {
        public const string Root = "object";
        public const string Item = "item";
        public const string Entry = "entry";
        public const string Key = "key";
        public const string Value = "value";
        public const string Type = "type";
        public const string Null = "null";

        /// <summary>
        /// Public instance properties with a public getter and setter (or a getter giving a list or
        /// dictionary, filled in place on reading), and public writable fields; XmlIgnore excluded.
        /// A type with none of these is written by all its instance fields.
        /// </summary>
        public static List<MemberInfo> Members(System.Type type)
        {
            List<MemberInfo> members = new List<MemberInfo>();
            foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (pi.GetIndexParameters().Length > 0 || pi.GetGetMethod() == null || Ignored(pi))
                {
                    continue;
                }
                if (pi.GetSetMethod() != null || typeof(IDictionary).IsAssignableFrom(pi.PropertyType) || typeof(IList).IsAssignableFrom(pi.PropertyType) && !pi.PropertyType.IsArray)
                {
                    members.Add(pi);
                }
            }
            foreach (FieldInfo fi in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!fi.IsInitOnly && !fi.IsLiteral && !Ignored(fi))
                {
                    members.Add(fi);
                }
            }
            if (members.Count == 0)
            {
                // a class holding its state behind get/set methods (ExportDefinition, its
                // extenders, ExportFileName): its own fields, those of its base classes included
                for (System.Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!fi.IsInitOnly && !fi.IsNotSerialized && !fi.Name.StartsWith("<") && !typeof(Delegate).IsAssignableFrom(fi.FieldType) && !Ignored(fi))
                        {
                            members.Add(fi);
                        }
                    }
                }
            }
            return members;
        }

        private static bool Ignored(MemberInfo member)
        {
            return member.IsDefined(typeof(System.Xml.Serialization.XmlIgnoreAttribute), true);
        }

        public static System.Type MemberType(MemberInfo member)
        {
            return member is PropertyInfo ? ((PropertyInfo)member).PropertyType : ((FieldInfo)member).FieldType;
        }

        public static object GetValue(MemberInfo member, object obj)
        {
            return member is PropertyInfo ? ((PropertyInfo)member).GetValue(obj, null) : ((FieldInfo)member).GetValue(obj);
        }

        public static bool CanSet(MemberInfo member)
        {
            return member is FieldInfo || ((PropertyInfo)member).GetSetMethod() != null;
        }

        public static void SetValue(MemberInfo member, object obj, object value)
        {
            if (member is PropertyInfo)
            {
                ((PropertyInfo)member).SetValue(obj, value, null);
            }
            else
            {
                ((FieldInfo)member).SetValue(obj, value);
            }
        }

        /// <summary>
        /// Item type of an array or of a list/collection type; null when it is neither.
        /// </summary>
        public static System.Type ElementType(System.Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            foreach (System.Type i in type.GetInterfaces())
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>))
                {
                    return i.GetGenericArguments()[0];
                }
            }
            return typeof(IList).IsAssignableFrom(type) ? typeof(object) : null;
        }

        public static System.Type[] DictionaryTypes(System.Type type)
        {
            foreach (System.Type i in type.GetInterfaces())
            {
                if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                {
                    return i.GetGenericArguments();
                }
            }
            return new System.Type[] { typeof(object), typeof(object) };
        }

        /// <summary>
        /// A value written as text: string, primitives, DateTime (round-trip format), byte[] (base64),
        /// and any type whose TypeConverter converts to and from string.
        /// </summary>
        public static bool IsText(System.Type type)
        {
            if (type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(DateTime) || type == typeof(byte[]))
            {
                return true;
            }
            if (type == typeof(object) || typeof(IEnumerable).IsAssignableFrom(type))
            {
                return false;
            }
            TypeConverter tc = TypeDescriptor.GetConverter(type);
            return tc.GetType() != typeof(TypeConverter) && tc.CanConvertTo(typeof(string)) && tc.CanConvertFrom(typeof(string));
        }

        public static bool TryToText(object value, out string text)
        {
            text = null;
            System.Type type = value.GetType();
            if (!IsText(type))
            {
                return false;
            }
            if (value is string)
            {
                text = (string)value;
            }
            else if (value is DateTime)
            {
                text = ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }
            else if (value is double)
            {
                text = ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            else if (value is float)
            {
                text = ((float)value).ToString("R", CultureInfo.InvariantCulture);
            }
            else if (value is byte[])
            {
                text = Convert.ToBase64String((byte[])value);
            }
            else
            {
                text = TypeDescriptor.GetConverter(type).ConvertToInvariantString(value);
            }
            return true;
        }

        public static object FromText(System.Type type, string text)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (type == typeof(byte[]))
            {
                return Convert.FromBase64String(text);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        /// <summary>
        /// Resolves a written type name among the loaded assemblies first, whatever their version.
        /// </summary>
        public static System.Type ResolveType(string name)
        {
            System.Type t = System.Type.GetType(name, an =>
            {
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (a.GetName().Name == an.Name)
                    {
                        return a;
                    }
                }
                return Assembly.Load(an);
            }, null, false);
            if (t == null)
            {
                throw new TypeLoadException("Type not found: " + name);
            }
            return t;
        }
    }
}
