using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using BrightIdeasSoftware;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Data source for list view from data provider
    /// </summary>
    public class VirtualListDataSourceFromData : IVirtualListDataSource
    {
        /// <summary>
        /// List view where we will display column
        /// </summary>
        protected VirtualObjectListView _listView;

        /// <summary>
        /// Keys for different dataproviders
        /// </summary>
        protected Dictionary<String,IOneDataProvider> _providers;

        /// <summary>
        /// Combined data provider
        /// </summary>
        protected IDataProvider _combinedDP;

        /// <summary>
        /// Enumerator for combined dataprovider
        /// </summary>
        protected IEnumerator<Doublet<DateTime, Object[]>> _enum;

        /// <summary>
        /// Cache of enumerated objects
        /// </summary>
        private List<Doublet<DateTime, Object[]>> _cache = new List<Doublet<DateTime, Object[]>>();

        /// <summary>
        /// Create data source
        /// </summary>
        /// <param name="listView">List to update</param>
        /// <param name="providers">Names of dataproviders</param>
        public VirtualListDataSourceFromData(VirtualObjectListView listView, Dictionary<String, IOneDataProvider> providers, DateTime from, DateTime to)
        {
            _listView = listView;
            _providers = providers;
            // The view is detached here and only reattached at the end, once _combinedDP and _enum
            // exist, because GetObjectCount and GetNthObject read both.
            _listView.VirtualListDataSource = null;
            _listView.Columns.Clear();

            OLVColumn c = new OLVColumn();
            _listView.Columns.Add(c);
            c.Width = 200;
            c.Text = "Date";
            c.AspectGetter = (o) =>
            {
                if (o != null)
                {
                    Doublet<DateTime, Object[]> d = (Doublet<DateTime, Object[]>)o;
                    // In a custom format "/" becomes the current culture's date separator, and HH
                    // is 24-hour time.
                    return d.Key.ToString("dd/MM/yyyy HH:mm:ss");
                }
                return null;
            };

            int i = 0;
            IDataProvider[] dps = new IDataProvider[providers.Count];
            IDataTypeProbe[] p = new IDataTypeProbe[providers.Count];
            // Translated once and shared by all Boolean columns.
            String on = TranslationManager.Default.t("Base_On");
            String off = TranslationManager.Default.t("Base_Off");
            foreach (var v in providers)
            {
                // Copy of i for the lambdas below. They capture index, not i, which is declared
                // outside the loop and would hold its final value when cells are drawn.
                int index = i;
                _listView.Columns.Add(c = new OLVColumn());

                ConvertedOneDataProvider converted = new ConvertedOneDataProvider(v.Value.createClone());

                if (v.Value.getDataTypeProbe().getCSharpType() != typeof(Boolean))
                {
                    c.AspectGetter = (o) =>
                    {
                        if (o != null)
                        {
                            Doublet<DateTime, Object[]> d = (Doublet<DateTime, Object[]>)o;
                            // A record may hold fewer values than there are columns; the cell is
                            // then empty.
                            if (index < d.Value.Length) return d.Value[index];
                        }
                        return null;
                    };
                }
                else
                {
                    c.AspectGetter = (o) =>
                    {
                        if (o != null)
                        {
                            Doublet<DateTime, Object[]> d = (Doublet<DateTime, Object[]>)o;
                            if (index < d.Value.Length)
                            {
                                // Non-Boolean values in a Boolean column are shown as they are.
                                if (d.Value[index] is Boolean)
                                {
                                    return ((bool) d.Value[index]) ? on : off;
                                }
                                else
                                {
                                    return d.Value[index];
                                }
                            }
                        }
                        return null;
                    };
                }
                String unit = converted.getUnitString();
                c.Text = v.Key + (string.IsNullOrEmpty(unit) ? "" : " (" + unit + ")");

                // Set width to text size
                try
                {
                    // Text width plus 10 pixels of padding, at least 100. For example, 60 pixels
                    // of text gives 70, which is raised to 100. A measuring failure leaves the
                    // default width.
                    c.Width = TextRenderer.MeasureText(c.Text, _listView.Font).Width+10;
                    if (c.Width < 100) c.Width = 100;
                }
                catch (Exception) { }

                // The Tag holds the position of this column's value in each record's array.
                c.Tag = index;

                // The column index and the dps slot are the same, and the AspectGetters read
                // d.Value[index] on that basis.
                SimpleDataProvider sdp = new SimpleDataProvider(v.Key, v.Value.getDevice(), v.Value.getDataTypesProbes(), converted.getAsMeasurementArray(), DateTime.MinValue, DateTime.MinValue);
                dps[index] = sdp;

                p[i++] = v.Value.getDataTypeProbe();
            }

            _combinedDP = new CombinedDataProvider(null, null, dps);

            // MinValue and MaxValue mean no bound, so the range wrapper is added only when a real
            // limit is set.
            if ((from != DateTime.MinValue)||(to!=DateTime.MaxValue)) _combinedDP = new DateRestrictedDataProvider(_combinedDP, from, to);

            _enum = _combinedDP.getValuesEnumerator().GetEnumerator();

            _listView.VirtualListDataSource = this;
        }

        /// <summary>
        /// Add objects in the dataprovider to the list
        /// </summary>
        /// <param name="modelObjects"></param>
        public void AddObjects(ICollection modelObjects)
        {
        }

        /// <summary>
        /// Get nth object in the dataprovider
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public object GetNthObject(int n)
        {
            // Reads forward only as far as row n and keeps every row read, so scrolling back is
            // served from _cache without restarting the single forward-only enumerator. If the
            // enumeration ends before n, null is returned.
            while ((_cache.Count <= n) && _enum.MoveNext()) { _cache.Add(_enum.Current); }
            if (_cache.Count > n) return _cache[n];
            return null;
        }

        /// <summary>
        /// Get total number of objects to display
        /// </summary>
        /// <returns></returns>
        public int GetObjectCount()
        {
            // The count comes from the provider, not from _cache, so rows past the enumerator's
            // end come back as null. Every AspectGetter returns null for a null row.
            return _combinedDP.getRecordsCount();
        }

        /// <summary>
        /// Get object index in the view
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int GetObjectIndex(object model)
        {
            return -1;
        }

        /// <summary>
        /// Prepare cache for rendering objects. Processed by the library
        /// </summary>
        /// <param name="first"></param>
        /// <param name="last"></param>
        public void PrepareCache(int first, int last)
        {
        }

        /// <summary>
        /// Remove objects from the view
        /// </summary>
        /// <param name="modelObjects"></param>
        public void RemoveObjects(ICollection modelObjects)
        {
        }

        /// <summary>
        /// Search for a text in a collumn
        /// </summary>
        /// <param name="value"></param>
        /// <param name="first"></param>
        /// <param name="last"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public int SearchText(string value, int first, int last, OLVColumn column)
        {
            return -1;
        }

        /// <summary>
        /// Set objects in the list
        /// </summary>
        /// <param name="collection"></param>
        public void SetObjects(IEnumerable collection)
        {
        }

        /// <summary>
        /// Sort objects on a collumn
        /// </summary>
        /// <param name="column"></param>
        /// <param name="order"></param>
        public void Sort(OLVColumn column, SortOrder order)
        {
        }

        /// <summary>
        /// Update objects in the dataprovider
        /// </summary>
        /// <param name="index"></param>
        /// <param name="modelObject"></param>
        public void UpdateObject(int index, object modelObject)
        {
        }

        /// <summary>
        /// Insert object in a the dataprovider
        /// </summary>
        /// <param name="index"></param>
        /// <param name="modelObjects"></param>
        public void InsertObjects(int index, ICollection modelObjects)
        {
        }
    }
}
