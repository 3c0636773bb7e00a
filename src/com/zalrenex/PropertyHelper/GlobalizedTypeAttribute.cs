/*
 * Marks a class or interface with a resource base name, set through the BaseName named argument.
 */
using System;

namespace com.zalrenex.PropertyHelper
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
     public class GlobalizedTypeAttribute : System.Attribute
    {
        string baseName;
        public string BaseName
        {
            get { return baseName; }
            set { baseName=value; }
        }
        public GlobalizedTypeAttribute() { }
    }
}
