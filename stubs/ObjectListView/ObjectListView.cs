// Stand-in for ObjectListView: a ListView (virtual mode) that shows a list of model objects
// through OLVColumns, with sorting, filters, drag and drop and cell events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    /// <summary>A list item standing for one model object.</summary>
    public class OLVListItem : ListViewItem
    {
        public OLVListItem(object rowObject)
        {
            RowObject = rowObject;
        }

        public object RowObject { get; private set; }
    }

    public class ObjectListView : ListView, ISupportInitialize
    {
        /// <summary>What a right click on the header offers to choose the columns.</summary>
        public enum ColumnSelectBehaviour
        {
            None,
            InlineMenu,
            Submenu,
            ModelDialog
        }

        /// <summary>When set, an aspect name that names nothing gives an empty cell instead of
        /// an error text.</summary>
        public static bool IgnoreMissingAspects;

        /// <summary>All the models, in their order (unfiltered, unsorted).</summary>
        protected readonly List<object> objects = new List<object>();
        /// <summary>The models shown, row by row.</summary>
        protected List<object> shown = new List<object>();

        private readonly List<OLVColumn> allColumns = new List<OLVColumn>();
        private readonly Dictionary<int, OLVListItem> itemCache = new Dictionary<int, OLVListItem>();
        private readonly Label emptyLabel = new Label();
        private IModelFilter modelFilter;
        private IModelFilter additionalFilter;
        private bool useFiltering;
        private IDropSink dropSink;
        private OLVColumn sortColumn;
        private SortOrder sortOrder = SortOrder.None;
        private bool selectionEventPending;
        private bool ownerDraw;
        private BaseRenderer defaultRenderer;
        private int initLevel;

        public event EventHandler<FormatRowEventArgs> FormatRow;
        public event EventHandler<FormatCellEventArgs> FormatCell;
        public event EventHandler SelectionChanged;
        public event EventHandler<CellClickEventArgs> CellClick;
        public event EventHandler<CellRightClickEventArgs> CellRightClick;
        public event EventHandler<OlvDropEventArgs> CanDrop;
        public event EventHandler<ModelDropEventArgs> ModelDropped;

        public ObjectListView()
        {
            base.VirtualMode = true;
            View = View.Details;
            FullRowSelect = true;
            HideSelection = false;
            SelectAllOnControlA = true;
            AlternateRowBackColor = Color.Empty;
            HighlightBackgroundColor = SystemColors.Highlight;
            UnfocusedHighlightBackgroundColor = SystemColors.Highlight;
            RetrieveVirtualItem += onRetrieveVirtualItem;
            emptyLabel.AutoSize = true;
            emptyLabel.ForeColor = SystemColors.GrayText;
            emptyLabel.BackColor = Color.Transparent;
            emptyLabel.Location = new Point(8, 28);
            emptyLabel.Font = new Font(Font.FontFamily, 12f, FontStyle.Italic);
            Controls.Add(emptyLabel);
        }

        #region Cosmetic settings

        /// <summary>Shown in the middle of the list while it has no rows.</summary>
        public string EmptyListMsg
        {
            get { return emptyLabel.Text; }
            set
            {
                // Callers set it from other threads too.
                if (InvokeRequired) BeginInvoke(new MethodInvoker(delegate { emptyLabel.Text = value; }));
                else emptyLabel.Text = value;
            }
        }

        public bool UseAlternatingBackColors { get; set; }
        public Color AlternateRowBackColor { get; set; }
        public Color HighlightBackgroundColor { get; set; }
        public Color UnfocusedHighlightBackgroundColor { get; set; }
        public bool SelectAllOnControlA { get; set; }
        public bool ShowImagesOnSubItems { get; set; }

        /// <summary>Whether rows are drawn by the renderers (Details view); else by the ListView.</summary>
        public new bool OwnerDraw
        {
            get { return ownerDraw; }
            set { ownerDraw = value; base.OwnerDraw = value && View == View.Details; }
        }

        // Settings for features the stand-in does not offer (cell editing, header menus,
        // groups, hyperlinks, filter menus, sort column tint, tri-state boxes); kept as given.
        public bool CellEditEnterChangesRows { get; set; }
        public bool CellEditTabChangesRows { get; set; }
        public ColumnSelectBehaviour SelectColumnsOnRightClickBehaviour { get; set; }
        public bool ShowCommandMenuOnRightClick { get; set; }
        public bool ShowFilterMenuOnRightClick { get; set; }
        public Color SelectedColumnTint { get; set; }
        public int SpaceBetweenGroups { get; set; }
        public bool TintSortColumn { get; set; }
        public bool TriStateCheckBoxes { get; set; }
        public bool UseFilterIndicator { get; set; }
        public bool UseHyperlinks { get; set; }

        #endregion

        #region Columns

        /// <summary>Every column, shown or not; RebuildColumns shows the visible ones.</summary>
        public List<OLVColumn> AllColumns { get { return allColumns; } }

        /// <summary>Whether drag data carries the hidden columns of AllColumns too.</summary>
        public bool IncludeHiddenColumnsInDataTransfer { get; set; }

        public BaseRenderer DefaultRenderer
        {
            get { return defaultRenderer; }
            set { defaultRenderer = value; Invalidate(); }
        }

        public CellToolTipGetterDelegate CellToolTipGetter { get; set; }

        /// <summary>Shows the columns of AllColumns whose IsVisible is set, in that order.</summary>
        public void RebuildColumns()
        {
            BeginUpdate();
            Columns.Clear();
            foreach (OLVColumn c in allColumns)
                if (c.IsVisible) Columns.Add(c);
            EndUpdate();
            refreshAll();
        }

        public OLVColumn GetColumn(int index)
        {
            return index >= 0 && index < Columns.Count ? Columns[index] as OLVColumn : null;
        }

        internal List<OLVColumn> shownColumns()
        {
            return Columns.OfType<OLVColumn>().ToList();
        }

        internal List<OLVColumn> transferColumns()
        {
            List<OLVColumn> list = shownColumns();
            if (IncludeHiddenColumnsInDataTransfer)
                foreach (OLVColumn c in allColumns)
                    if (!list.Contains(c)) list.Add(c);
            return list;
        }

        #endregion

        #region Objects

        /// <summary>The models in their order; setting replaces them.</summary>
        public virtual IEnumerable Objects
        {
            get { return new ArrayList(objects); }
            set { SetObjects(value); }
        }

        public virtual void SetObjects(IEnumerable collection)
        {
            objects.Clear();
            if (collection != null) objects.AddRange(collection.Cast<object>());
            refreshAll();
        }

        public void AddObject(object modelObject)
        {
            AddObjects(new object[] { modelObject });
        }

        public virtual void AddObjects(ICollection modelObjects)
        {
            if (modelObjects == null) return;
            objects.AddRange(modelObjects.Cast<object>());
            refreshAll();
        }

        public void RemoveObject(object modelObject)
        {
            RemoveObjects(new object[] { modelObject });
        }

        public virtual void RemoveObjects(ICollection modelObjects)
        {
            if (modelObjects == null) return;
            foreach (object o in modelObjects) objects.Remove(o);
            refreshAll();
        }

        public virtual void ClearObjects()
        {
            objects.Clear();
            refreshAll();
        }

        /// <summary>Puts the models at the given row index, taking them out of where they were
        /// (the index counts the rows before the move).</summary>
        public virtual void MoveObjects(int index, ICollection modelObjects)
        {
            List<object> moving = modelObjects.Cast<object>().ToList();
            foreach (object o in moving)
            {
                int at = objects.IndexOf(o);
                if (at < 0) continue;
                if (at < index) index--;
                objects.RemoveAt(at);
            }
            index = Math.Max(0, Math.Min(index, objects.Count));
            objects.InsertRange(index, moving);
            // The order given now is the order shown.
            sortColumn = null;
            sortOrder = SortOrder.None;
            refreshAll();
        }

        /// <summary>Shows the model again from its current values.</summary>
        public virtual void RefreshObject(object modelObject)
        {
            refreshAll();
        }

        /// <summary>Number of rows shown.</summary>
        public virtual int GetItemCount()
        {
            return shown.Count;
        }

        /// <summary>The model of the row at index, null past the end.</summary>
        public virtual object GetModelObject(int index)
        {
            return index >= 0 && index < shown.Count ? shown[index] : null;
        }

        public OLVListItem GetItem(int index)
        {
            if (index < 0 || index >= GetItemCount()) return null;
            return (OLVListItem)Items[index];
        }

        public OLVListItem ModelToItem(object modelObject)
        {
            int index = indexOfModel(modelObject);
            return index < 0 ? null : GetItem(index);
        }

        protected virtual int indexOfModel(object modelObject)
        {
            return shown.IndexOf(modelObject);
        }

        /// <summary>Index of the first row shown at the top.</summary>
        public int TopItemIndex
        {
            get { return TopItem == null ? -1 : TopItem.Index; }
            set
            {
                if (value < 0 || value >= GetItemCount()) return;
                scrollTo(GetItemCount() - 1);
                scrollTo(value);
                if (IsHandleCreated) TopItem = Items[value];
            }
        }

        /// <summary>Scrolls the row into view once the list is laid out (Mono's ListView cannot
        /// before).</summary>
        private void scrollTo(int index)
        {
            if (IsHandleCreated && ClientSize.Width > 0 && ClientSize.Height > 0 && index >= 0 && index < GetItemCount())
                EnsureVisible(index);
        }

        #endregion

        #region Selection

        public int SelectedIndex
        {
            get
            {
                IList models = selectedModels();
                return models.Count > 0 ? indexOfModel(models[0]) : -1;
            }
            set
            {
                if (value >= GetItemCount()) throw new ArgumentOutOfRangeException("value");
                selectModels(value < 0 ? new object[0] : new object[] { GetModelObject(value) }, true);
            }
        }

        public object SelectedObject
        {
            get
            {
                IList models = selectedModels();
                return models.Count > 0 ? models[0] : null;
            }
            set { selectModels(value == null ? new object[0] : new object[] { value }, true); }
        }

        public IList SelectedObjects
        {
            get { return selectedModels(); }
            set { selectModels(value ?? new object[0], false); }
        }

        /// <summary>Selects the row of the model alone; with setFocus it also gets the focus and
        /// is scrolled into view.</summary>
        public virtual void SelectObject(object modelObject, bool setFocus)
        {
            if (indexOfModel(modelObject) < 0) return;
            selectModels(new object[] { modelObject }, setFocus);
        }

        /// <summary>Selection made before the list has its window: Mono's virtual ListView
        /// keeps none until then, so it is applied when the window is made.</summary>
        private List<object> pendingSelection;

        private IList selectedModels()
        {
            ArrayList list = new ArrayList();
            if (!IsHandleCreated && pendingSelection != null)
            {
                foreach (object o in pendingSelection)
                    if (indexOfModel(o) >= 0) list.Add(o);
                return list;
            }
            foreach (int i in SelectedIndices) list.Add(GetModelObject(i));
            return list;
        }

        private void selectModels(IList models, bool focus)
        {
            if (!IsHandleCreated)
            {
                pendingSelection = models.Cast<object>().ToList();
                return;
            }
            SelectedIndices.Clear();
            int first = -1;
            foreach (object o in models)
            {
                int i = indexOfModel(o);
                if (i < 0) continue;
                SelectedIndices.Add(i);
                if (first < 0) first = i;
            }
            if (focus && first >= 0)
            {
                FocusedItem = Items[first];
                scrollTo(first);
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            base.OwnerDraw = ownerDraw && View == View.Details;
            if (pendingSelection != null)
            {
                List<object> models = pendingSelection;
                pendingSelection = null;
                if (models.Count > 0) BeginInvoke(new MethodInvoker(delegate { selectModels(models, true); }));
            }
        }

        #endregion

        #region Filtering and sorting

        public bool UseFiltering
        {
            get { return useFiltering; }
            set { useFiltering = value; refreshAll(); }
        }

        public IModelFilter ModelFilter
        {
            get { return modelFilter; }
            set { modelFilter = value; refreshAll(); }
        }

        public IModelFilter AdditionalFilter
        {
            get { return additionalFilter; }
            set { additionalFilter = value; refreshAll(); }
        }

        /// <summary>Whether the filters let the model show.</summary>
        protected bool passesFilters(object model)
        {
            if (!useFiltering) return true;
            if (modelFilter != null && !modelFilter.Filter(model)) return false;
            if (additionalFilter != null && !additionalFilter.Filter(model)) return false;
            return true;
        }

        /// <summary>Sorts the rows on the column's values.</summary>
        public virtual void Sort(OLVColumn columnToSort, SortOrder order)
        {
            sortColumn = columnToSort;
            sortOrder = order;
            refreshAll();
        }

        /// <summary>Sorting order on the current sort column (the first one when none).</summary>
        public new SortOrder Sorting
        {
            get { return sortOrder; }
            set { Sort(sortColumn ?? GetColumn(0), value); }
        }

        /// <summary>The models in sorted order (stable).</summary>
        protected List<object> sorted(IEnumerable<object> models)
        {
            if (sortColumn == null || sortOrder == SortOrder.None) return models.ToList();
            OLVColumn c = sortColumn;
            Comparison<object> cmp = (a, b) => compareValues(c.GetValue(a), c.GetValue(b));
            List<object> list = models.ToList();
            List<KeyValuePair<int, object>> indexed = list.Select((m, i) => new KeyValuePair<int, object>(i, m)).ToList();
            indexed.Sort((x, y) =>
            {
                int r = cmp(x.Value, y.Value);
                if (sortOrder == SortOrder.Descending) r = -r;
                return r != 0 ? r : x.Key.CompareTo(y.Key);
            });
            return indexed.Select(p => p.Value).ToList();
        }

        private static int compareValues(object a, object b)
        {
            if (a == null) return b == null ? 0 : -1;
            if (b == null) return 1;
            if (a is IComparable && a.GetType() == b.GetType()) return ((IComparable)a).CompareTo(b);
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            base.OnColumnClick(e);
            OLVColumn c = GetColumn(e.Column);
            if (c == null || !c.Sortable || HeaderStyle != ColumnHeaderStyle.Clickable) return;
            Sort(c, c == sortColumn && sortOrder == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending);
        }

        #endregion

        #region Building rows

        /// <summary>The models to show, row by row.</summary>
        protected virtual List<object> buildShown()
        {
            return sorted(objects.Where(passesFilters));
        }

        /// <summary>Rebuilds the rows from the models, keeping the selected models selected.</summary>
        protected void refreshAll()
        {
            if (initLevel > 0) return;
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(refreshAll));
                return;
            }
            IList selected = IsHandleCreated && SelectedIndices.Count > 0 ? SelectedObjects : null;
            itemCache.Clear();
            shown = buildShown();
            int count = GetItemCount();
            if (selected != null) SelectedIndices.Clear();
            if (VirtualListSize != count) VirtualListSize = count;
            if (selected != null)
                foreach (object o in selected)
                {
                    int i = indexOfModel(o);
                    if (i >= 0) SelectedIndices.Add(i);
                }
            emptyLabel.Visible = count == 0;
            Invalidate();
        }

        /// <summary>Forgets the rows made so far; they are made again when shown.</summary>
        protected void clearItemCache()
        {
            itemCache.Clear();
        }

        private void onRetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            OLVListItem item;
            if (!itemCache.TryGetValue(e.ItemIndex, out item))
            {
                item = makeItem(e.ItemIndex);
                itemCache[e.ItemIndex] = item;
            }
            e.Item = item;
        }

        /// <summary>Text put before the first cell (the tree's indent and expander).</summary>
        protected virtual string rowPrefix(int index)
        {
            return "";
        }

        private OLVListItem makeItem(int index)
        {
            object model = GetModelObject(index);
            OLVListItem item = new OLVListItem(model);
            item.UseItemStyleForSubItems = FormatCell == null;
            List<object> values = new List<object>();
            for (int i = 0; i < Columns.Count; i++)
            {
                OLVColumn c = Columns[i] as OLVColumn;
                object value = c == null || model == null ? null : c.GetValue(model);
                values.Add(value);
                string text = c == null || model == null ? "" : c.GetStringValue(model);
                if (i == 0) item.Text = rowPrefix(index) + text;
                else item.SubItems.Add(text);
            }
            OLVColumn first = GetColumn(0);
            if (first != null && model != null)
            {
                object image = first.GetImage(model);
                if (image is int) item.ImageIndex = (int)image;
                else if (image != null) item.ImageKey = image.ToString();
            }
            if (CellToolTipGetter != null && first != null && model != null) item.ToolTipText = CellToolTipGetter(first, model);
            if (UseAlternatingBackColors && index % 2 == 1 && !AlternateRowBackColor.IsEmpty) item.BackColor = AlternateRowBackColor;
            if (FormatRow != null) FormatRow(this, new FormatRowEventArgs { ListView = this, Item = item, RowIndex = index });
            if (FormatCell != null)
                for (int i = 0; i < Columns.Count && i < item.SubItems.Count; i++)
                {
                    item.SubItems[i].BackColor = item.BackColor;
                    item.SubItems[i].ForeColor = item.ForeColor;
                    item.SubItems[i].Font = item.Font;
                    FormatCell(this, new FormatCellEventArgs { ListView = this, Item = item, RowIndex = index, ColumnIndex = i, Column = GetColumn(i), SubItem = item.SubItems[i], CellValue = values[i] });
                }
            return item;
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            e.DrawDefault = View != View.Details;
            base.OnDrawItem(e);
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            OLVColumn c = GetColumn(e.ColumnIndex);
            object model = GetModelObject(e.ItemIndex);
            if (c == null || model == null)
            {
                e.DrawDefault = true;
                return;
            }
            BaseRenderer r = c.Renderer ?? defaultRenderer ?? new BaseRenderer();
            r.Render(this, e, c, model);
            base.OnDrawSubItem(e);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            fillFreeSpace();
        }

        /// <summary>Gives the width left by the other columns to the FillsFreeSpace columns.</summary>
        private void fillFreeSpace()
        {
            if (View != View.Details) return;
            List<OLVColumn> fill = shownColumns().Where(c => c.FillsFreeSpace).ToList();
            if (fill.Count == 0) return;
            int others = Columns.Cast<ColumnHeader>().Where(c => !fill.Contains(c)).Sum(c => c.Width);
            int free = ClientSize.Width - others - SystemInformation.VerticalScrollBarWidth;
            foreach (OLVColumn c in fill) c.Width = Math.Max(30, free / fill.Count);
        }

        void ISupportInitialize.BeginInit()
        {
            initLevel++;
        }

        void ISupportInitialize.EndInit()
        {
            if (initLevel > 0) initLevel--;
            if (initLevel == 0)
            {
                base.OwnerDraw = ownerDraw && View == View.Details;
                refreshAll();
            }
        }

        #endregion

        #region Mouse, keys and selection events

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            raiseSelectionChanged();
        }

        protected override void OnVirtualItemsSelectionRangeChanged(ListViewVirtualItemsSelectionRangeChangedEventArgs e)
        {
            base.OnVirtualItemsSelectionRangeChanged(e);
            raiseSelectionChanged();
        }

        /// <summary>Raises SelectionChanged once for a burst of selection changes.</summary>
        private void raiseSelectionChanged()
        {
            if (!IsHandleCreated)
            {
                if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
                return;
            }
            if (selectionEventPending) return;
            selectionEventPending = true;
            BeginInvoke(new MethodInvoker(delegate
            {
                selectionEventPending = false;
                if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
            }));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (SelectAllOnControlA && MultiSelect && e.KeyCode == Keys.A && e.Control)
            {
                for (int i = 0; i < GetItemCount(); i++) SelectedIndices.Add(i);
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        /// <summary>Fills the cell part of mouse event arguments from a point.</summary>
        private T cellArgs<T>(T args, Point p) where T : CellEventArgs
        {
            ListViewHitTestInfo hit = HitTest(p);
            args.ListView = this;
            args.Location = p;
            args.ModifierKeys = Control.ModifierKeys;
            args.Item = hit.Item as OLVListItem;
            args.RowIndex = hit.Item == null ? -1 : hit.Item.Index;
            args.Model = args.Item == null ? null : args.Item.RowObject;
            args.SubItem = hit.SubItem;
            args.ColumnIndex = hit.Item == null || hit.SubItem == null ? -1 : hit.Item.SubItems.IndexOf(hit.SubItem);
            args.Column = GetColumn(args.ColumnIndex);
            return args;
        }

        /// <summary>Raises CellClick; true when a handler dealt with it.</summary>
        protected bool raiseCellClick(Point p, int clickCount)
        {
            if (CellClick == null) return false;
            CellClickEventArgs args = cellArgs(new CellClickEventArgs { ClickCount = clickCount }, p);
            CellClick(this, args);
            return args.Handled;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (e.Button == MouseButtons.Left) onCellClick(e.Location, 1);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (e.Button == MouseButtons.Left) onCellClick(e.Location, 2);
        }

        /// <summary>A left click (1) or double click (2) on a cell.</summary>
        protected virtual void onCellClick(Point p, int clickCount)
        {
            raiseCellClick(p, clickCount);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Right || CellRightClick == null) return;
            CellRightClickEventArgs args = cellArgs(new CellRightClickEventArgs(), e.Location);
            CellRightClick(this, args);
            if (!args.Handled && args.MenuStrip != null && args.MenuStrip.Items.Count > 0)
                args.MenuStrip.Show(this, e.Location);
        }

        #endregion

        #region Drag and drop

        /// <summary>Starts drags of rows; null for none.</summary>
        public IDragSource DragSource { get; set; }

        /// <summary>Takes drops on the list; null for none.</summary>
        public IDropSink DropSink
        {
            get { return dropSink; }
            set
            {
                if (dropSink != null) dropSink.ListView = null;
                dropSink = value;
                if (dropSink != null)
                {
                    dropSink.ListView = this;
                    AllowDrop = true;
                }
            }
        }

        public bool IsSimpleDragSource
        {
            get { return DragSource != null; }
            set { DragSource = value ? new SimpleDragSource() : null; }
        }

        public bool IsSimpleDropSink
        {
            get { return DropSink != null; }
            set
            {
                if (value && DropSink is SimpleDropSink) return;
                DropSink = value ? new SimpleDropSink() : null;
            }
        }

        protected override void OnItemDrag(ItemDragEventArgs e)
        {
            base.OnItemDrag(e);
            if (DragSource == null) return;
            object data = DragSource.StartDrag(this, e.Button, e.Item as OLVListItem);
            if (data != null) DoDragDrop(data, DragSource.GetAllowedEffects(data));
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            if (dropSink != null) dropSink.Enter(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            if (dropSink != null) dropSink.Over(e);
        }

        protected override void OnDragLeave(EventArgs e)
        {
            base.OnDragLeave(e);
            if (dropSink != null) dropSink.Leave();
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            if (dropSink != null) dropSink.Drop(e);
            base.OnDragDrop(e);
        }

        internal void onCanDrop(OlvDropEventArgs e)
        {
            if (CanDrop != null) CanDrop(this, e);
        }

        internal void onModelDropped(ModelDropEventArgs e)
        {
            if (ModelDropped != null) ModelDropped(this, e);
        }

        #endregion
    }
}
