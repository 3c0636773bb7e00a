/*
 * Shows sensors in a list view, one row per normalized serial number, with a signal-strength icon
 * and dBm text, a display name taken from settings, and optional columns for last-seen time,
 * origin and extra values. AddSensorToList is the entry point for readings and can be called from
 * any thread. It moves itself onto the UI thread and drops readings from origins that are not
 * permitted. It then either updates the row found in lDic or builds a new one, and finally asks
 * the base list to sort. The column visibility properties are chained to keep the optional columns
 * in a fixed order: hiding the date also hides the origin, and hiding the origin removes the extra
 * columns.
 */
using System;
using System.Windows.Forms;
using com.zalrenex.wijilib;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using com.zalrenex.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// Subitem layout of a new row: 0 holds the RSSI text, with the float reading or
    /// DeviceState.RSSI_UNKNOW in its Tag; 1 the serial number; 2 the display name; 3 the last-seen
    /// time, with the DateTime in its Tag; then the origin at 4 when it is shown, then the extra
    /// values.
    /// </summary>
    [ToolboxBitmap(typeof(ListView))]
    public class VSensorList : VAdvancedList
    {
        #region Fields & Properties 

        /// <summary>
        /// The date and origin headers are kept even while they are removed from Columns, so their
        /// Index can be tested and ChangeColumnVisibility can show them again.
        /// </summary>
        private ColumnHeader _checkImageColumn, _lastDateColumn,_communicationPortColumn;
        /// <summary>
        /// Headers added by ExtraColumns and AddColumn, in the order they were added. The indexes
        /// returned by the Find methods refer to this list, not to Columns.
        /// </summary>
        private List<ColumnHeader> _extraColumns = new List<ColumnHeader>();
        private string _checkedSensorToolTip = string.Empty;
        private string _sensorToolTip = string.Empty;
        protected bool _animateAddSensors;
        /// <summary>
        /// Maps a normalized serial number to its visible row. A row hidden by the column filters
        /// is taken out of this map as well as out of Items.
        /// </summary>
        protected Dictionary<string, ListViewItem> lDic = new Dictionary<string, ListViewItem>();
        private ImageList _imgList;
        private bool _showMaxDbm;
        /// <summary>
        /// When not null, only readings whose origin Equals one of these entries are accepted.
        /// </summary>
        private object[] _origin;
        private bool _showLastSeenDate;
        private bool _showOrigin;
        
        public VSensorList()
        {
            
            // Image index 0 is used for an unknown signal. Indexes 1 to 6 match the levels from
            // DeviceState.getRfLevel that AddSensorToList treats as valid.
            _imgList = new ImageList();
            _imgList.Images.Add(Properties.Resources.ewb);
            _imgList.Images.Add(Properties.Resources.evv);
            _imgList.Images.Add(Properties.Resources.evw);
            _imgList.Images.Add(Properties.Resources.evx);
            _imgList.Images.Add(Properties.Resources.evy);
            _imgList.Images.Add(Properties.Resources.evz);
            _imgList.Images.Add(Properties.Resources.ewa);

            SmallImageList = _imgList;
            ChangeDuplicates = true;
            // Headers are added in subitem order. Date and origin are created and then removed at
            // once, so they start hidden but still exist for ChangeColumnVisibility.
            _checkImageColumn = Columns.Add("", 20);
            Columns.Add("SN", 110);
            Columns.Add("Name", 200);
            _lastDateColumn = Columns.Add("LastDate", 60);
            _communicationPortColumn = Columns.Add("Origin", 160);
            Columns.Remove(_lastDateColumn);
            Columns.Remove(_communicationPortColumn);
            ShowItemToolTips = true;
        }

        public bool AnimateAddSensors
        {
            get { return _animateAddSensors; }
            set { _animateAddSensors = value; }
        }

        public new bool CheckBoxes
        {
            get { return base.CheckBoxes; }
            set
            {
              
                base.CheckBoxes = value;
                // Widens the first column from 20 to 46 pixels while checkboxes are on, so the box
                // and the signal icon both fit.
                if(_checkImageColumn != null)
                    _checkImageColumn.Width = value? 46 : 20; 
            }
        }

        #endregion
        #region Methods 
        public void ClearList()
        {
            lDic.Clear();
            Items.Clear();
        }
        /// <summary>
        /// Returns the serial numbers of checked rows in display order. Rows without a serial
        /// number subitem are skipped.
        /// </summary>
        public List<string> getCheckedSensors()
        {
            List<string> result = new List<string>();
            foreach (ListViewItem lvi in Items)
                if(lvi.Checked && lvi.SubItems.Count>1)
                    result.Add(lvi.SubItems[1].Text);
            return result;
        }
        /// <summary>
        /// Matches on a prefix of the serial number and answers from the first matching row. It
        /// returns the stored dBm when the tag is a float and negative infinity when the tag holds
        /// anything else. It returns NaN when no row matches.
        /// </summary>
        public float getSensorRssi(string sensorName)
        {
            foreach (ListViewItem lvi in Items)
                if (lvi.SubItems.Count > 1 && lvi.SubItems[1].Text.StartsWith(sensorName))
                    if (lvi.SubItems[0].Tag is float)
                        return (float)lvi.SubItems[0].Tag;
                    else
                        return float.NegativeInfinity;
            return float.NaN;
        }
        public string getSelectedSensor()
        {
            // Returns the first selected row's serial number, or null when nothing is selected.
            if(SelectedItems != null && SelectedItems.Count != 0)
                if(SelectedItems[0].SubItems.Count > 1)
                    return SelectedItems[0].SubItems[1].Text;
            return null;
        }
        public string[] getSelectedSensors()
        {
            List<string> result = new List<string>();
            if (SelectedItems != null && SelectedItems.Count != 0)
                foreach (ListViewItem lvi in SelectedItems)
                    if (lvi.SubItems.Count > 1)
                        result.Add(lvi.SubItems[1].Text);
            return result.ToArray();
        }
        #endregion 
        #region EventHandlers
        protected override void OnItemChecked(ItemCheckedEventArgs e)
        {
            base.OnItemChecked(e);
            // Refreshes the tooltip after the check state changes so that it matches Checked.
            setToolTipText(e.Item);
        }
        /// <summary>
        /// A checked row shows the checked-sensor tooltip, any other row the sensor tooltip.
        /// </summary>
        protected void setToolTipText(ListViewItem item)
        {
            item.ToolTipText = item.Checked ? _checkedSensorToolTip : _sensorToolTip;
        }
        public string CheckedSensorToolTip
        {
            get { return _checkedSensorToolTip; }
            set { _checkedSensorToolTip = value; }
        }
        public string SensorTooltip
        {
            get { return _sensorToolTip; }
            set
            {
                _sensorToolTip = value;
                // The checked-row tooltip follows this value only while it is null. It starts as
                // an empty string, so it stays independent unless it is first set to null.
                if (_checkedSensorToolTip == null)
                    _checkedSensorToolTip = value;
            }
        }

        public void initSensorsRSSI(bool uncheck)
        {
            // When called off the UI thread, the reset is queued and the method returns before any
            // row changes. Otherwise every row gets the unknown icon, the unknown RSSI tag and a
            // fresh tooltip.
            if(InvokeRequired)
            {
                BeginInvoke(new Act<bool>(initSensorsRSSI), uncheck);
                return;
            }
            foreach (ListViewItem li in Items)
            {
                li.ImageIndex = 0; 
                if (li.SubItems.Count > 0)
                    li.SubItems[0].Tag = DeviceState.RSSI_UNKNOW;
                setToolTipText(li);
                // Unchecking raises OnItemChecked, which sets the tooltip again for the unchecked
                // state.
                if (uncheck && li.Checked) 
                    li.Checked = false; 
            }
        }
        public object[] RestrictedOrigins
        {
            get { return _origin; }
            set { _origin = value; }
        }
        public bool UpdateWithMasDbm
        {
            get { return _showMaxDbm; }
            set { _showMaxDbm = value; }
        }
        /// <summary>
        /// Matches AddSensorToList so that the call can be queued on the UI thread with
        /// BeginInvoke.
        /// </summary>
        private delegate void AddSensorToListHandler(string sensorName, float rssiLevel, bool check, bool showError, DateTime lastTime, object origin, object[] extra); 
        #endregion

        /// <summary>
        /// A row counts as a duplicate when another row has the same serial number and an equal or
        /// later last-seen Tag. With equal times, both rows count as duplicates of each other. It
        /// returns false while the date column is hidden, because a removed header has a negative
        /// Index. Otherwise it expects that subitem's Tag to hold a DateTime.
        /// </summary>
        public override bool findDuplicate(ListViewItem lvi)
        {
            string sensorName = lvi.SubItems[1].Text;
            int dCol = _lastDateColumn.Index;
            if (dCol < 0)
                return false;
            DateTime d = (DateTime)lvi.SubItems[dCol].Tag;
            for (int j = 0; j < Items.Count; j++)
                if (lvi != Items[j] && Items[j].SubItems[1].Text == sensorName)
                    if ((DateTime)Items[j].SubItems[dCol].Tag >= d)
                        return true;
            return false;
        }

        #region Add Sensor
        public void AddSensorToList(string sensorName, float rssiLevel, bool check, bool showError, DateTime lastTime, object origin, object[] extra)
        {
            // Subitem index of the first extra value: 4 when extras follow the date, 5 when the
            // origin column sits in between.
            int defaultIndex = 4;
            if (string.IsNullOrEmpty(sensorName)) return;
            try
            {
                // A failed normalization turns the name into null. Off the UI thread, the call is
                // queued with the normalized name and starts again from the top.
                sensorName = StringUtilities.normalizeSensorName(sensorName);
            }
            catch 
            {
                sensorName = null; 
            }
            if (InvokeRequired)
            {
                BeginInvoke(new AddSensorToListHandler(AddSensorToList), sensorName, rssiLevel, check, showError, lastTime, origin, extra);
                return;
            }
            if (sensorName == null)
            {
                if(showError)
                    MessageBox.Show(TranslationManager.Default.t("VSensorList_IncorrectSensorName_Text"), TranslationManager.Default.t("VSensorList_IncorrectSensorName_Title"), MessageBoxButtons.OK); 
                return; 
            }
            // Readings from origins outside RestrictedOrigins are dropped without any message.
            if (_origin != null && Array.IndexOf(_origin, origin) < 0)
            {
                return;
            }
            // Only levels 1 to 6 count as a valid reading. Any other level leaves an existing
            // row's values untouched, and a new row gets the unknown icon and an empty RSSI text.
            int rf = DeviceState.getRfLevel(rssiLevel);

            #region Extrasensor Name
            String extraSensorName = String.Empty;
            // The display name is looked up in settings by the normalized serial number and is
            // empty when none is configured.
            if (!Settings.Instance.SensorNames.TryGetValue(sensorName, out extraSensorName))
                extraSensorName = String.Empty;
            #endregion

            // Booleans are replaced inside the caller's array by 1 or 0, so those columns show and
            // store numbers.
            if (extra != null && extra.Length != 0)
                for (int i = 0; i < extra.Length; i++)
                    if (extra[i] is bool)
                        extra[i] = (bool)extra[i] ? 1 : 0; 
            // When _onlyAdd is set, no lookup is made and every reading builds a new row.
            if (!_onlyAdd)
            {
                ListViewItem item = null;
                lDic.TryGetValue(sensorName, out item); 
                if (item != null)  // find duplicates
                {
                    bool reorder = false; 
                    // A check request is applied even when the reading itself is not valid.
                    if (check)
                        item.Checked = true;
                    // Only valid levels update the row. With UpdateWithMasDbm on, a reading from
                    // another origin than the stored one replaces the row only if it is stronger.
                    // Example: a stored -60 keeps the row when another origin reports -70, because
                    // -60 >= -70, while -50 passes on and replaces it.
                    if (rf > 0 && rf < 7)
                    {
                        // keep the mayor dBm
                        if (_showMaxDbm && !object.Equals(origin, item.SubItems.Count > 4 ? item.SubItems[4].Tag : null) && (float)item.SubItems[0].Tag >= rssiLevel)
                            return;
                        // Filter result before the update. With no column filters, the row is
                        // taken as listed. It is compared with the result after the update to move
                        // the row into or out of Items.
                        bool wasInList = true; 
                        if (_columnFilters.Count > 0)
                            wasInList = CheckListViewItem(item); 
                        item.ImageIndex = rf;
                        // A resort is requested only when the change touches what is sorted on:
                        // the RSSI while sorting by column 0, the date Tag while sorting by column
                        // 3, or any change of display name.
                        if (AutoSort && !NeedToResort && _listViewColumnSorter.SortColumn == 0 && (float)item.SubItems[0].Tag != rssiLevel)
                            reorder = true;
                        item.SubItems[0].Tag = rssiLevel;
                        item.SubItems[0].Text = rssiLevel.ToString() + " dBm"; 
                        if (AutoSort && !NeedToResort && _listViewColumnSorter.SortColumn == 3 && (DateTime)item.SubItems[3].Tag != lastTime) 
                            reorder = true;

                        // Sensor Name (Include extraSensorName in list)
                        if (extraSensorName != item.SubItems[2].Text)
                        {
                            item.SubItems[2].Text = extraSensorName;
                            reorder = true;
                        }

                        // The date is written only while its column is shown. A time equal to
                        // DateTime.MinValue or MaxValue goes into the Tag but shows as empty text.
                        int dCol = _lastDateColumn.Index;
                        if (dCol >= 0)
                        {
                            item.SubItems[dCol].Tag = lastTime;
                            item.SubItems[dCol].Text = lastTime > DateTime.MinValue && lastTime < DateTime.MaxValue ? lastTime.ToLongTimeString() : string.Empty;
                        }
                        item.UseItemStyleForSubItems = true;
                        // The gold highlight is handed to changeBackground, which runs on a
                        // low-priority background thread and receives the row itself.
                        if (_animateAddSensors)
                        {
                            item.SubItems[0].BackColor = Color.Gold;  
                            Thread t = new Thread(new ParameterizedThreadStart(changeBackground));
                            t.IsBackground = true;
                            t.Priority = ThreadPriority.Lowest; 
                            t.Start(item);

                        }
                        // Missing subitems are padded up to the origin column's index so that a
                        // row created without an origin can take one. The extras then start at 5.
                        int cpci = _communicationPortColumn.Index;
                        if (_showOrigin && cpci >= 0)
                        {
                            while (item.SubItems.Count <= cpci)
                                item.SubItems.Add(string.Empty);
                            item.SubItems[cpci].Tag = origin; 
                            item.SubItems[cpci].Text = origin == null? string.Empty: origin.ToString();
                            defaultIndex = 5; 
                        }
                        // Extra values overwrite existing subitems by position and append new
                        // subitems past the end, so a longer extra array grows the row.
                        if(extra != null && extra.Length != 0)
                            for (int i = 0; i < extra.Length; i++)
                            {
                                string strValue = extra[i] == null ? string.Empty : extra[i].ToString(); 
                                if(i+defaultIndex >= item.SubItems.Count)
                                    item.SubItems.Add(strValue).Tag = extra[i];
                                else
                                {
                                    item.SubItems[i + defaultIndex].Text =strValue;
                                    item.SubItems[i + defaultIndex].Tag = extra[i];
                                }
                            }
                        setToolTipText(item);
                        // A row that now fails the filter leaves Items and lDic, so the next
                        // reading for that serial number builds a new row. A row that now passes
                        // is added back and marks a resort.
                        if (wasInList != CheckListViewItem(item))
                        {
                            if (wasInList)
                            {
                                Items.Remove(item);
                                lDic.Remove(sensorName);
                            }
                            else
                            {
                                Items.Add(item);
                                lDic[sensorName] = item;
                                if (AutoSort && _needToResort == 0)
                                    reorder = true;
                            }
                        }
                    }
                    // A nonzero _needToResort means a resort is already pending. Otherwise it is
                    // set to the current tick count.
                    if (reorder && _needToResort == 0)
                        _needToResort = Environment.TickCount; 
                    SortIfNeeded(); 
                    return;
                }
            }
            // create a new sensor 
            ListViewItem li = null;
            string sensorRSSI = string.Empty;
            object rssiTag = DeviceState.RSSI_UNKNOW;
            if (_showOrigin) 
                defaultIndex = 5; 
            // Example: with the origin shown and two extra values, the row gets seven strings:
            // RSSI, serial, name, time, origin, extra 0 and extra 1.
            string[] items = new string[defaultIndex + (extra == null ? 0 : extra.Length)];
            if (rf > 0 && rf < 7)
            {
                rssiTag = rssiLevel;
                sensorRSSI = rssiLevel.ToString() + " dBm"; 
            } else
                rf = 0;
            items[0] = sensorRSSI;
            items[1] = sensorName;
            items[2] = extraSensorName;
            items[3] = lastTime > DateTime.MinValue && lastTime < DateTime.MaxValue ? lastTime.ToLongTimeString() : string.Empty;
            if (_showOrigin) 
                items[4] = origin == null? string.Empty : origin.ToString();
            if (extra != null && extra.Length != 0)
                for (int i = 0; i < extra.Length; i++)
                    items[defaultIndex + i] = extra[i] == null ? string.Empty : extra[i].ToString();
            li = new ListViewItem(items, rf);
            // The tags keep the raw values behind the text, which findDuplicate, getSensorRssi and
            // the update path read back.
            li.SubItems[0].Tag = rssiTag;
            li.SubItems[3].Tag = lastTime;
            if(_showOrigin)
                li.SubItems[4].Tag = origin;
            if (extra != null && extra.Length != 0)
                for (int i = 0; i < extra.Length; i++)
                    li.SubItems[defaultIndex + i].Tag = extra[i];

            // The row Tag holds the normalized serial number.
            li.Tag = sensorName;
            if (check)
                li.Checked = true;
            setToolTipText(li);
            // Every new row is pushed onto the internal list, including rows that the filter
            // hides.
            _internalList.Push(li); 
            if (_onlyAdd)
                ChangeList(); 
            // Only rows that pass the column filters are shown and indexed in lDic. New rows are
            // always highlighted, whatever AnimateAddSensors is set to.
            if (CheckListViewItem(li))
            { 
                Items.Add(li);
                lDic[sensorName] = li; 
                if (AutoSort && _needToResort == 0)
                    _needToResort = Environment.TickCount; 
                li.SubItems[0].BackColor = Color.Gold;
                Thread t = new Thread(new ParameterizedThreadStart(changeBackground));
                t.IsBackground = true;
                t.Priority = ThreadPriority.Lowest; 
                t.Start(li);
            }
            SortIfNeeded(); 
        }
        #endregion
        #region Visuals

        public bool ShowLastSeenDate
        {
            get { return _showLastSeenDate; }
            set 
            {
                // Hiding the date also hides the origin and, through ShowOrigin, the extra
                // columns, so that columns placed after the date are not left showing without it.
                if (!value)
                    ShowOrigin = false; 
                _showLastSeenDate = value; 
                ChangeColumnVisibility(_lastDateColumn, value);
            }
        }

        /// <summary>
        /// Pairs each extra header's text with its tag. Setting hides the current extra headers. A
        /// non-empty array then adds one new header per pair and turns the date column on, while
        /// null or empty just clears the list.
        /// </summary>
        public KeyValuePair<string,object>[] ExtraColumns
        {
            get 
            {
                if (_extraColumns == null) return new KeyValuePair<string, object>[] { };
                KeyValuePair<string, object>[] result = new KeyValuePair<string, object>[_extraColumns.Count];
                for (int i = 0; i < _extraColumns.Count; i++)
                    result[i] = new KeyValuePair<string, object>(_extraColumns[i].Text, _extraColumns[i].Tag);
                return result; 
            }
            set 
            {
                foreach (ColumnHeader ch in _extraColumns)
                    ChangeColumnVisibility(ch, false);
                {
                    if (value == null || value.Length == 0)
                    {
                        _extraColumns = new List<ColumnHeader>();
                        return;
                    }

                    ColumnHeader[] chA = new ColumnHeader[value.Length];
                    for (int i = 0; i < value.Length; i++)
                    {
                        chA[i] = Columns.Add(value[i].Key == null ? string.Empty : value[i].Key);
                        chA[i].Tag = value[i].Value;
                    }
                    ShowLastSeenDate = true;
                    _extraColumns = new List<ColumnHeader>(chA);
                }
            }
        }

        public int ExtraColumnsCount()
        {
            return _extraColumns.Count; 
        }

        /// <summary>
        /// Adds one extra header from any thread, using a blocking Invoke because the result is
        /// needed. A non-null tag must be unique among the extra headers; with a null tag, the name
        /// must be unique by ordinal comparison. On a duplicate it adds nothing and returns false,
        /// but the date column is turned on either way. Example: AddColumn("T", 1) followed by
        /// AddColumn("T", 2) adds both headers, because only tags are compared.
        /// </summary>
        public bool AddColumn(string name, object tag)
        {
            if (InvokeRequired)
            {
                return (bool)Invoke(new Fun<string, object, bool>(AddColumn), name, tag);
            }
            ShowLastSeenDate = true;
            if(tag != null)
                if (FindExtraColumnByTag(tag) >= 0)
                    return false; 
            if(tag == null)
                if (FindExtraColumnByName(name, StringComparison.Ordinal) >= 0)
                    return false; 
            ColumnHeader ch = Columns.Add(name == null ? string.Empty : name);
            ch.Tag = tag;
            _extraColumns.Add(ch);
            return true; 
        }

        /// <summary>
        /// Returns the index, in the extra header list, of the first header whose tag Equals the
        /// given one, or -1. A null tag never matches.
        /// </summary>
        public int FindExtraColumnByTag(object tag)
        {
            if (tag != null)
                for (int i = 0; i < _extraColumns.Count; i++)
                    if (tag.Equals(_extraColumns[i].Tag))
                        return i; 
            return -1; 
        }

        /// <summary>
        /// Same search as by tag, but on the header text with the given comparison.
        /// </summary>
        public int FindExtraColumnByName(string name, StringComparison comp)
        {
            for (int i = 0; i < _extraColumns.Count; i++)
                if (string.Compare(_extraColumns[i].Text, name, comp) == 0)
                    return i; 
            return -1; 
        }

        public bool ShowOrigin
        {
            get { return _showOrigin; }
            set
            {
                // Showing the origin forces the date column on because the origin sits after it.
                // Hiding the origin removes all extra columns.
                if (value)
                {
                    ShowLastSeenDate = true;
                } else
                    ExtraColumns = null;
                _showOrigin = value;
                ChangeColumnVisibility(_communicationPortColumn, value);
            }
        }
        #endregion
    }
}
