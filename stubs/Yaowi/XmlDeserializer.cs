// Stand-in for the Yaowi XML object deserializer (Yaowi.Common.Serialization.XmlDeserializer).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace Yaowi.Common.Serialization
{
    /// <summary>
    /// Reads back what XmlSerializer wrote: builds a new object of the type named on the root, or
    /// fills a given object, in which case members missing from the file keep their values and
    /// nested objects present in both are filled in place.
    /// </summary>
    public class XmlDeserializer
    {
        public object Deserialize(string fileName)
        {
            return Deserialize(fileName, null);
        }

        public object Deserialize(string fileName, object obj)
        {
            // whitespace kept so that a string of spaces reads back as written
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(fileName);
            return Read(doc.DocumentElement, obj == null ? typeof(object) : obj.GetType(), obj);
        }

        public object Deserialize(XmlDocument document)
        {
            return Read(document.DocumentElement, typeof(object), null);
        }

        private object Read(XmlElement element, Type declaredType, object existing)
        {
            if (element.GetAttribute(XmlFormat.Null) == "true")
            {
                return null;
            }
            Type type = element.HasAttribute(XmlFormat.Type) ? XmlFormat.ResolveType(element.GetAttribute(XmlFormat.Type)) : declaredType;
            if (XmlFormat.IsText(type))
            {
                return XmlFormat.FromText(type, element.InnerText);
            }
            if (type.IsArray)
            {
                Type itemType = type.GetElementType();
                List<XmlElement> items = Children(element, XmlFormat.Item);
                Array array = Array.CreateInstance(itemType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(Read(items[i], itemType, null), i);
                }
                return array;
            }
            object obj = existing != null && type.IsInstanceOfType(existing) ? existing : Create(type);
            if (obj is IDictionary)
            {
                IDictionary dic = (IDictionary)obj;
                Type[] kv = XmlFormat.DictionaryTypes(type);
                dic.Clear();
                foreach (XmlElement entry in Children(element, XmlFormat.Entry))
                {
                    object key = Read(Children(entry, XmlFormat.Key)[0], kv[0], null);
                    dic[key] = Read(Children(entry, XmlFormat.Value)[0], kv[1], null);
                }
                return obj;
            }
            Type elementType = XmlFormat.ElementType(type);
            if (obj is IEnumerable && elementType != null)
            {
                MethodInfo clear = type.GetMethod("Clear", Type.EmptyTypes);
                MethodInfo add = type.GetMethod("Add", new Type[] { elementType });
                if (clear != null)
                {
                    clear.Invoke(obj, null);
                }
                foreach (XmlElement item in Children(element, XmlFormat.Item))
                {
                    add.Invoke(obj, new object[] { Read(item, elementType, null) });
                }
                return obj;
            }
            foreach (MemberInfo member in XmlFormat.Members(type))
            {
                XmlElement child = null;
                foreach (XmlNode n in element.ChildNodes)
                {
                    if (n is XmlElement && n.Name == member.Name)
                    {
                        child = (XmlElement)n;
                        break;
                    }
                }
                if (child == null)
                {
                    continue;
                }
                object current = null;
                try
                {
                    current = XmlFormat.GetValue(member, obj);
                }
                catch
                {
                }
                object value = Read(child, XmlFormat.MemberType(member), current);
                if (XmlFormat.CanSet(member))
                {
                    XmlFormat.SetValue(member, obj, value);
                }
            }
            return obj;
        }

        private static object Create(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return FormatterServices.GetUninitializedObject(type);
        }

        private static List<XmlElement> Children(XmlElement element, string name)
        {
            List<XmlElement> list = new List<XmlElement>();
            foreach (XmlNode n in element.ChildNodes)
            {
                if (n is XmlElement && n.Name == name)
                {
                    list.Add((XmlElement)n);
                }
            }
            return list;
        }
    }
}
