/*
 * Marks a property with a resource base name and the resource ids for its display name,
 * description and category. It only stores these four strings, which are set as named arguments
 * because the constructor takes none.
 */
using System;

namespace com.zalrenex.PropertyHelper
{
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class GlobalizedPropertyAttribute : System.Attribute
    {
        string baseName;
        string displayNameId;
        string descriptionId;
        string categoryId;
        public string BaseName
        {
            get { return baseName; }
            set { baseName=value; }
        }
        public string DisplayNameId
        {
            get { return displayNameId; }
            set { displayNameId = value; }
        }
        public string DescriptionId
        {
            get { return descriptionId; }
            set { descriptionId = value; }
        }
        public string CategoryId
        {
            get { return categoryId; }
            set { categoryId = value; }
        }
        public GlobalizedPropertyAttribute() { }
    }
}
