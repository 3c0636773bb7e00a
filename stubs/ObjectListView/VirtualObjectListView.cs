// Stand-in for ObjectListView: the fast and the virtual lists, and the data source a virtual
// list reads its rows from.
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    /// <summary>Gives the rows of a VirtualObjectListView.</summary>
    public interface IVirtualListDataSource
    {
        void AddObjects(ICollection modelObjects);
        object GetNthObject(int n);
        int GetObjectCount();
        int GetObjectIndex(object model);
        void PrepareCache(int first, int last);
        void RemoveObjects(ICollection modelObjects);
        int SearchText(string value, int first, int last, OLVColumn column);
        void SetObjects(IEnumerable collection);
        void Sort(OLVColumn column, SortOrder order);
        void UpdateObject(int index, object modelObject);
        void InsertObjects(int index, ICollection modelObjects);
    }

    /// <summary>An ObjectListView for long lists (the stand-in list is virtual already).</summary>
    public class FastObjectListView : ObjectListView
    {
    }

    /// <summary>A list whose rows come from a data source, read only when shown.</summary>
    public class VirtualObjectListView : ObjectListView
    {
        private IVirtualListDataSource dataSource;

        /// <summary>The rows' source; null shows the objects given to the list itself.</summary>
        public IVirtualListDataSource VirtualListDataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                refreshAll();
            }
        }

        public override int GetItemCount()
        {
            return dataSource != null ? dataSource.GetObjectCount() : base.GetItemCount();
        }

        public override object GetModelObject(int index)
        {
            if (dataSource == null) return base.GetModelObject(index);
            return index >= 0 && index < dataSource.GetObjectCount() ? dataSource.GetNthObject(index) : null;
        }

        protected override int indexOfModel(object modelObject)
        {
            return dataSource != null ? dataSource.GetObjectIndex(modelObject) : base.indexOfModel(modelObject);
        }

        protected override List<object> buildShown()
        {
            return dataSource != null ? new List<object>() : base.buildShown();
        }

        public override void SetObjects(IEnumerable collection)
        {
            if (dataSource == null) { base.SetObjects(collection); return; }
            dataSource.SetObjects(collection);
            refreshAll();
        }

        public override void AddObjects(ICollection modelObjects)
        {
            if (dataSource == null) { base.AddObjects(modelObjects); return; }
            dataSource.AddObjects(modelObjects);
            refreshAll();
        }

        public override void RemoveObjects(ICollection modelObjects)
        {
            if (dataSource == null) { base.RemoveObjects(modelObjects); return; }
            dataSource.RemoveObjects(modelObjects);
            refreshAll();
        }

        public override void Sort(OLVColumn columnToSort, SortOrder order)
        {
            if (dataSource == null) { base.Sort(columnToSort, order); return; }
            dataSource.Sort(columnToSort, order);
            refreshAll();
        }

        protected override void OnCacheVirtualItems(CacheVirtualItemsEventArgs e)
        {
            base.OnCacheVirtualItems(e);
            if (dataSource != null) dataSource.PrepareCache(e.StartIndex, e.EndIndex);
        }
    }
}
