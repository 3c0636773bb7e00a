/*
 * Declares two attributes that may only be placed on properties. One stores a method name and
 * resolves it by reflection against a given object. The other stores an integer order value.
 */
using System;
using System.Reflection;

namespace com.zalrenex.PropertyHelper
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyAttributesProviderAttribute : Attribute
    {
        string propertyAttributesProviderName;

        public PropertyAttributesProviderAttribute(string propertyAttributesProviderName)
        {
            this.propertyAttributesProviderName = propertyAttributesProviderName;
        }

        /// <summary>
        /// The name is looked up on the runtime type of target, not on the type that declares the
        /// property. GetMethod(string) returns null when no public method has that name. A null
        /// target throws.
        /// </summary>
        public MethodInfo GetPropertyAttributesProvider(object target)
        {
            return target.GetType().GetMethod(propertyAttributesProviderName);
        }

        public string Name
        {
            get
            {
                return propertyAttributesProviderName;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        private int order;

        public PropertyOrderAttribute(int order)
        {
            this.order = order;
        }

        public int Order
        {
            get
            {
                return order;
            }
        }
    }
}
