// Stand-in for ObjectListView: a list showing a tree of models, one row per visible node, the
// first cell indented and marked expandable.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public class TreeListView : ObjectListView
    {
        public delegate bool CanExpandGetterDelegate(object model);
        public delegate IEnumerable ChildrenGetterDelegate(object model);

        private const int indentSpaces = 4;
        private readonly List<object> expanded = new List<object>();
        private readonly Dictionary<object, List<object>> childrenCache = new Dictionary<object, List<object>>();
        private List<int> depths = new List<int>();

        public CanExpandGetterDelegate CanExpandGetter { get; set; }
        public ChildrenGetterDelegate ChildrenGetter { get; set; }

        /// <summary>The top-level models; setting replaces them.</summary>
        public IEnumerable Roots
        {
            get { return Objects; }
            set { SetObjects(value); }
        }

        /// <summary>The models whose children are shown.</summary>
        public IEnumerable ExpandedObjects
        {
            get { return new ArrayList(expanded); }
        }

        /// <summary>Shows the children of the model.</summary>
        public void Expand(object model)
        {
            if (model == null || expanded.Contains(model) || !canExpand(model)) return;
            expanded.Add(model);
            refreshAll();
        }

        /// <summary>Hides the children of the model.</summary>
        private void collapse(object model)
        {
            if (!expanded.Remove(model)) return;
            refreshAll();
        }

        /// <summary>Forgets the children read so far; they are asked again when shown.</summary>
        public void ClearCachedInfo()
        {
            childrenCache.Clear();
        }

        /// <summary>Reads the model's children again and shows the result.</summary>
        public override void RefreshObject(object modelObject)
        {
            forget(modelObject);
            base.RefreshObject(modelObject);
        }

        public override void ClearObjects()
        {
            expanded.Clear();
            childrenCache.Clear();
            base.ClearObjects();
        }

        private void forget(object model)
        {
            List<object> children;
            if (model == null || !childrenCache.TryGetValue(model, out children)) return;
            childrenCache.Remove(model);
            foreach (object c in children) forget(c);
        }

        private bool canExpand(object model)
        {
            return CanExpandGetter != null && CanExpandGetter(model);
        }

        private List<object> children(object model)
        {
            List<object> list;
            if (!childrenCache.TryGetValue(model, out list))
            {
                IEnumerable got = ChildrenGetter == null ? null : ChildrenGetter(model);
                list = got == null ? new List<object>() : got.Cast<object>().ToList();
                childrenCache[model] = list;
            }
            return list;
        }

        /// <summary>The visible nodes, depth first, each sibling list filtered and sorted.</summary>
        protected override List<object> buildShown()
        {
            List<object> rows = new List<object>();
            List<int> d = new List<int>();
            addNodes(objects, 0, rows, d, new HashSet<object>());
            depths = d;
            return rows;
        }

        private void addNodes(IEnumerable<object> nodes, int depth, List<object> rows, List<int> d, HashSet<object> path)
        {
            foreach (object node in sorted(nodes.Where(passesFilters)))
            {
                rows.Add(node);
                d.Add(depth);
                // A node met again below itself is not opened twice.
                if (expanded.Contains(node) && canExpand(node) && path.Add(node))
                {
                    addNodes(children(node), depth + 1, rows, d, path);
                    path.Remove(node);
                }
            }
        }

        protected override string rowPrefix(int index)
        {
            if (index < 0 || index >= depths.Count) return "";
            object model = GetModelObject(index);
            string mark = !canExpand(model) ? "   " : expanded.Contains(model) ? "\u25BE " : "\u25B8 ";
            return new string(' ', indentSpaces * depths[index]) + mark;
        }

        private void toggle(object model)
        {
            if (expanded.Contains(model)) collapse(model);
            else Expand(model);
        }

        /// <summary>A click on the expander, or a double click nobody handled, opens or closes
        /// the node.</summary>
        protected override void onCellClick(Point p, int clickCount)
        {
            bool handled = raiseCellClick(p, clickCount);
            ListViewHitTestInfo hit = HitTest(p);
            OLVListItem item = hit.Item as OLVListItem;
            if (handled || item == null || !canExpand(item.RowObject)) return;
            if (clickCount == 2)
            {
                toggle(item.RowObject);
                return;
            }
            // the first cell's text starts where the renderer writes it: after the row image, if any
            int x = item.GetBounds(ItemBoundsPortion.Entire).Left;
            object image = GetColumn(0) == null || SmallImageList == null ? null : GetColumn(0).GetImage(item.RowObject);
            int index = image is int ? (int)image : image == null ? -1 : SmallImageList.Images.IndexOfKey(image.ToString());
            if (index >= 0 && index < SmallImageList.Images.Count) x += SmallImageList.ImageSize.Width + 4;
            int prefixWidth = TextRenderer.MeasureText(rowPrefix(item.Index), Font).Width;
            if (p.X < x + prefixWidth && p.X >= x + prefixWidth - TextRenderer.MeasureText("\u25B8 ", Font).Width - 4)
                toggle(item.RowObject);
        }

        /// <summary>Right or keypad + opens the focused node, Left or keypad - closes it.</summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            OLVListItem item = FocusedItem as OLVListItem;
            if (item != null && (e.KeyCode == Keys.Right || e.KeyCode == Keys.Left || e.KeyCode == Keys.Add || e.KeyCode == Keys.Subtract))
            {
                if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Add) Expand(item.RowObject);
                else collapse(item.RowObject);
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
    }
}
