// Stand-in for MigLayout for WinForms: component wrappers that tell the layout the sizes of the controls they wrap.
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Net.Miginfocom.WinForm
{
    /// <summary>
    /// Wraps one control and answers its sizes; a null answer leaves the layout's own measure.
    /// A wrapper registered with WinFormContainerWrapper also serves as a factory through getForComponentType.
    /// </summary>
    public class WinFormComponentWrapper
    {
        protected Control c;

        public WinFormComponentWrapper(Control c)
        {
            this.c = c;
        }

        public Control getComponent()
        {
            return c;
        }

        /// <summary>A wrapper for the given control, or null when this factory does not wrap its type.</summary>
        public virtual WinFormComponentWrapper getForComponentType(Control c)
        {
            return null;
        }

        /// <summary>The smallest size the content can take, null when unknown.</summary>
        protected virtual Size? getControlCacheMinSize()
        {
            return null;
        }

        /// <summary>The kind of component (0 unknown, 1 button, 2 text...), null when unknown.</summary>
        protected virtual int? getControlComponentType()
        {
            return null;
        }

        /// <summary>Minimum height for the given width.</summary>
        protected virtual int? GetControlMinimumHeight(int sz)
        {
            return null;
        }

        /// <summary>Preferred height for the given width; beforeCache is true when the layout holds no size of the control yet.</summary>
        protected virtual int? GetControlPreferredHeight(int sz, bool beforeCache)
        {
            return null;
        }

        /// <summary>Preferred width; sz is the width the control has now (or -1), beforeCache as above.</summary>
        protected virtual int? GetControlPreferredWidth(int sz, bool beforeCache)
        {
            return null;
        }

        /// <summary>Minimum width: the width of the smallest content size.</summary>
        protected virtual int? GetMinimumWidth(int sz)
        {
            Size? s = getControlCacheMinSize();
            return s.HasValue ? s.Value.Width : (int?)null;
        }

        internal int? minWidth(int sz) { return GetMinimumWidth(sz); }
        internal int? prefWidth(int sz, bool beforeCache) { return GetControlPreferredWidth(sz, beforeCache); }
        internal int? minHeight(int sz) { return GetControlMinimumHeight(sz); }
        internal int? prefHeight(int sz, bool beforeCache) { return GetControlPreferredHeight(sz, beforeCache); }
        internal int? componentType() { return getControlComponentType(); }
    }

    /// <summary>The registry of component wrapper factories that MigLayout asks for each control.</summary>
    public static class WinFormContainerWrapper
    {
        private static readonly List<WinFormComponentWrapper> factories = new List<WinFormComponentWrapper>();
        private static readonly ConditionalWeakTable<Control, WinFormComponentWrapper[]> wrappers = new ConditionalWeakTable<Control, WinFormComponentWrapper[]>();

        public static void AddComponentWrapper(WinFormComponentWrapper factory)
        {
            lock (factories)
            {
                factories.Add(factory);
            }
        }

        /// <summary>The wrapper of the control (one per control, kept while it lives), or null.</summary>
        internal static WinFormComponentWrapper getWrapper(Control control)
        {
            WinFormComponentWrapper[] w;
            if (wrappers.TryGetValue(control, out w)) return w[0];
            WinFormComponentWrapper found = null;
            lock (factories)
            {
                // The last registered factory wins.
                for (int i = factories.Count - 1; i >= 0 && found == null; i--)
                {
                    found = factories[i].getForComponentType(control);
                }
            }
            wrappers.Add(control, new[] { found });
            return found;
        }
    }
}
