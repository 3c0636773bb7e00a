/*
 * Holds the name and display settings of one property: browsable, read-only, display name,
 * description, category and order. Instances sort by Order, then by display name.
 */
using System;

namespace com.zalrenex.PropertyHelper
{
    public class PropertyAttributes : System.IComparable
    {
        string name;
        public PropertyAttributes(string name)
        {
            this.name = name;
        }
        public string Name
        {
            get { return name; }
        }

        private bool isBrowsable;
        public bool IsBrowsable
        {
            get { return isBrowsable; }
            set { isBrowsable = value; }
        }
        private bool isReadOnly;
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set { isReadOnly = value; }
        }
        private string displayName;
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }
        private string description;
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        private string category;
        public string Category
        {
            get { return category; }
            set { category = value; }
        }
        private int order;
        public int Order
        {
            get { return order; }
            set { order = value; }
        }


        /// <summary>
        /// Sorts by Order first and compares DisplayName only on a tie; for example orders 2 and 5
        /// give -1, and two entries of order 3 named "B" and "A" give a positive result. An obj
        /// that is not a PropertyAttributes makes the cast throw.
        /// </summary>
        public int CompareTo(object obj)
        {
            PropertyAttributes pa = (PropertyAttributes)obj;
            if (order == pa.order)
                return string.Compare(displayName, pa.displayName);
            if (order >= pa.order)
                return 1;
            return -1;
        }

    }
}
