/*
 * A marker attribute with no data, for properties, classes and interfaces.
 */
using System;

namespace com.zalrenex.PropertyHelper
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Interface)]
    public class NeedAdminAttribute : System.Attribute
    {
        public NeedAdminAttribute(){ }
    }
}
