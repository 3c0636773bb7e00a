// Stand-in for ObjectListView: a column that reads its text and image from the row's model.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate object AspectGetterDelegate(object rowObject);
    public delegate object ImageGetterDelegate(object rowObject);
    public delegate string CellToolTipGetterDelegate(OLVColumn column, object modelObject);

    public class OLVColumn : ColumnHeader
    {
        private static readonly Dictionary<string, MemberInfo> members = new Dictionary<string, MemberInfo>();

        private bool isVisible = true;
        private HorizontalAlignment? headerTextAlign;

        public OLVColumn()
        {
            Sortable = true;
            Groupable = true;
            Hideable = true;
            IsEditable = true;
        }

        /// <summary>Name of the property, field or parameterless method giving the cell value
        /// (dotted names follow the chain).</summary>
        public string AspectName { get; set; }

        /// <summary>Gives the cell value; takes precedence over AspectName.</summary>
        public AspectGetterDelegate AspectGetter { get; set; }

        /// <summary>Gives the cell image: an index or a key in the list's image list.</summary>
        public ImageGetterDelegate ImageGetter { get; set; }

        /// <summary>Name of the member giving the image index or key, when there is no ImageGetter.</summary>
        public string ImageAspectName { get; set; }

        /// <summary>Draws the cells of this column; null uses the list's DefaultRenderer.</summary>
        public BaseRenderer Renderer { get; set; }

        /// <summary>Whether the column is shown once the list's RebuildColumns runs.</summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }

        /// <summary>Whether a click on the header sorts on this column.</summary>
        public bool Sortable { get; set; }

        /// <summary>Whether the column takes the width left over by the others.</summary>
        public bool FillsFreeSpace { get; set; }

        /// <summary>Alignment of the header text; the cells' when not set.</summary>
        public HorizontalAlignment HeaderTextAlign
        {
            get { return headerTextAlign ?? TextAlign; }
            set { headerTextAlign = value; }
        }

        // Settings the designers write for editing, grouping and tile views, which the stand-in
        // list does not offer; they are kept for whoever reads them.
        public bool IsEditable { get; set; }
        public bool Groupable { get; set; }
        public bool Hideable { get; set; }
        public bool WordWrap { get; set; }
        public bool IsTileViewColumn { get; set; }
        public bool AutoCompleteEditor { get; set; }
        public AutoCompleteMode AutoCompleteEditorMode { get; set; }

        /// <summary>The value this column shows for the model.</summary>
        public object GetValue(object rowObject)
        {
            if (AspectGetter != null) return AspectGetter(rowObject);
            return getAspect(rowObject, AspectName);
        }

        /// <summary>The text this column shows for the model.</summary>
        public string GetStringValue(object rowObject)
        {
            object v = GetValue(rowObject);
            return v == null ? "" : Convert.ToString(v, CultureInfo.CurrentCulture);
        }

        /// <summary>The image (index or key) this column shows for the model, or null.</summary>
        public object GetImage(object rowObject)
        {
            if (ImageGetter != null) return ImageGetter(rowObject);
            if (!string.IsNullOrEmpty(ImageAspectName)) return getAspect(rowObject, ImageAspectName);
            return null;
        }

        /// <summary>Reads a dotted chain of properties, fields or parameterless methods.</summary>
        internal static object getAspect(object model, string aspectName)
        {
            if (model == null || string.IsNullOrEmpty(aspectName)) return null;
            object value = model;
            foreach (string part in aspectName.Split('.'))
            {
                if (value == null) return null;
                MemberInfo m = findMember(value.GetType(), part);
                if (m == null)
                {
                    if (ObjectListView.IgnoreMissingAspects) return null;
                    return string.Format("'{0}' is not a parameter-less method, property or field of type '{1}'", part, value.GetType());
                }
                if (m is PropertyInfo) value = ((PropertyInfo)m).GetValue(value, null);
                else if (m is FieldInfo) value = ((FieldInfo)m).GetValue(value);
                else value = ((MethodInfo)m).Invoke(value, null);
            }
            return value;
        }

        private static MemberInfo findMember(Type type, string name)
        {
            string key = type.AssemblyQualifiedName + "|" + name;
            lock (members)
            {
                MemberInfo m;
                if (members.TryGetValue(key, out m)) return m;
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
                for (Type t = type; t != null && m == null; t = t.BaseType)
                {
                    PropertyInfo p = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
                    if (p != null && p.GetIndexParameters().Length == 0) m = p;
                    else m = t.GetField(name, flags | BindingFlags.DeclaredOnly);
                    if (m == null) m = t.GetMethod(name, flags | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                members[key] = m;
                return m;
            }
        }
    }
}
