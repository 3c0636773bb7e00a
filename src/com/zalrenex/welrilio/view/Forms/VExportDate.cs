/*
 * A panel for choosing the time range of a data export: a mode combo, begin and end pickers with
 * check boxes, a month combo and a year spinner. The chosen range lives in _begin, _end and _type,
 * and the controls' handlers write into these fields. The picker and month/year handlers raise
 * DateChanged only when the stored range actually changes. The public setters only assign the
 * fields; they neither update the controls nor raise the event. While _updating is above zero, as
 * it is during init, the picker and year handlers return at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using com.zalrenex.Windows.Forms;

namespace com.zalrenex.welrilio.view.Forms
{
    public class VExportDate : FlowLayoutPanel, ILocalized
    {
        #region Properties
        private DateTimePicker _datBegin;
        private DateTimePicker _datEnd;
        private Label _lblDateBegin;
        private Label _lblDateEnd;
        /// <summary>
        /// Holds month names; its SelectedIndex plus one is used as the month number.
        /// </summary>
        private LookupComboBox _cmbMonth;
        /// <summary>
        /// Year spinner limited to 1970 through 2100.
        /// </summary>
        private SelectAllUpDown _txtYear;
        private LookupComboBox _cmbDateType;
        #endregion

        #region Components
        private Localizer.Localizer _localizer;
        #endregion

        #region Attributes
        /// <summary>
        /// Date + time beginning for data export.
        /// </summary>
        private DateTime? _begin;

        /// <summary>
        /// Date + time ending for data export.
        /// </summary>
        private DateTime? _end;

        /// <summary>
        /// Type of data export date selection.
        /// </summary>
        private ExportDateType _type;

        /// <summary>
        /// Counter rather than flag, so nested suspensions stay in force until every one has been
        /// released.
        /// </summary>
        private int _updating = 0;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of the class VExportDate
        /// </summary>
        public VExportDate()
            : base()
        {
            init();
        }
        #endregion

        #region Accessors

        #region Get
        /// <summary>
        /// Get beggining timestamp for the data export.
        /// </summary>
        /// <returns>Return the date time of the begging timestamp for the data export</returns>
        public DateTime? getDateBegin()
        {
            return _begin;
        }

        /// <summary>
        /// Get ending timestamp for the data export.
        /// </summary>
        /// <returns>Return the date time of the ending timestamp for the data export</returns>
        public DateTime? getDateEnd()
        {
            return _end;
        }

        public ExportDateType getExportDateType()
        {
            return _type;
        }
        #endregion

        #region Set
        /// <summary>
        /// Raised by _setMonth and by the two picker handlers. Mode changes to LastData or Advanced
        /// alter the range without raising it.
        /// </summary>
        public event EventHandler DateChanged;

        protected void OnDateChanged()
        {
            if (DateChanged != null)
            {
                DateChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Set beggining timestamp for the data export.
        /// </summary>
        /// <param name="begin">Beggining timestamp for the data export</param>
        public void setDateBegin(DateTime? begin)
        {
            _begin = begin;
        }

        /// <summary>
        /// Set ending timestamp for the data export.
        /// </summary>
        /// <param name="end">Ending timestamp for the data export</param>
        public void setDateEnd(DateTime? end)
        {
            _end = end;
        }

        /// <summary>
        /// Only stores the mode; the mode combo keeps its current selection.
        /// </summary>
        public void setExportDateType(ExportDateType type)
        {
            _type = type;
        }
        #endregion

        #endregion

        #region Methods
        /// <summary>
        /// Controls are added first in the order the flow panel lays them out: mode, begin label
        /// and picker, end label and picker, month, then year.
        /// </summary>
        protected void init()
        {
System.Threading.Interlocked.Increment(ref _updating);
            _localizer = new Localizer.Localizer();
            _localizer.ResourceManager = TranslationManager.Default;
            _datBegin = new DateTimePicker();
            _datEnd = new DateTimePicker();
            _lblDateBegin = new Label();
            _lblDateEnd = new Label();
            _cmbMonth = new LookupComboBox();
            _txtYear = new SelectAllUpDown();
            _cmbDateType = new LookupComboBox();
            this.SuspendLayout();

            this.Controls.Add(_cmbDateType);
            this.Controls.Add(_lblDateBegin);
            this.Controls.Add(_datBegin);
            this.Controls.Add(_lblDateEnd);
            this.Controls.Add(_datEnd);
            this.Controls.Add(_cmbMonth);
            this.Controls.Add(_txtYear);

            // UI Construction
            //
            // _cmbDateType
            //
            _cmbDateType.AllowTypeAllSymbols = false;
            _cmbDateType.ChangedBackColor = Color.FromArgb(255, 224, 192);
            _cmbDateType.Dock = DockStyle.Fill;
            _cmbDateType.FocusBackColor = Color.FromArgb(230, 230, 255);
            _cmbDateType.FormattingEnabled = true;
            // LocalizationUpdate, called at the end of init, gives this combo a data source. The
            // selection handler reads SelectedValue from that binding, not from these strings.
            _cmbDateType.Items.AddRange(new object[] {
"Last Data",
"Month",
"Advanced"});
            _cmbDateType.MinimumSize = new Size(100, 0);
            _cmbDateType.Name = "_cmbDateType";
            _cmbDateType.Size = new Size(100, 21);
            _cmbDateType.TabIndex = 1;
            _cmbDateType.WriteValueOnItemChanged = true;
            _cmbDateType.SelectedIndexChanged += new EventHandler(_cmbDateType_SelectedIndexChanged);
            // 
            // _lblDateBegin
            // 
            _lblDateBegin.AutoSize = true;
            _lblDateBegin.Margin = new Padding(0, 6, 0, 0);
            _lblDateBegin.Name = "_lblDateBegin";
            this._localizer.SetProperty(this._lblDateBegin, "Text");
            this._localizer.SetResourceID(this._lblDateBegin, "VExport_DateBeginning");
            _lblDateBegin.Size = new Size(34, 13);
            _lblDateBegin.TabIndex = 0;
            _lblDateBegin.Text = "début";
            //
            // _datBegin
            //
            this._datBegin.CustomFormat = "dd/MM/yyyy HH:mm:ss";
            this._datBegin.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this._datBegin.Name = "_datBegin";
            this._datBegin.ShowCheckBox = true;
            this._datBegin.Size = new System.Drawing.Size(158, 20);
            this._datBegin.TabIndex = 1;
            this._datBegin.ValueChanged += new System.EventHandler(this._datBegin_ValueChanged);

            // 
            // _lblDateEnd
            // 
            _lblDateEnd.AutoSize = true;
            _lblDateEnd.Margin = new Padding(3, 6, 0, 0);
            _lblDateEnd.Name = "_lblDatEnd";
            this._localizer.SetProperty(this._lblDateEnd, "Text");
            this._localizer.SetResourceID(this._lblDateEnd, "VExport_DateEnding");
            _lblDateEnd.Size = new Size(18, 13);
            _lblDateEnd.TabIndex = 0;
            _lblDateEnd.Text = "fin";
            // 
            // _datEnd
            // 
            this._datEnd.CustomFormat = "dd/MM/yyyy HH:mm:ss";
            this._datEnd.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this._datEnd.Name = "_datEnd";
            this._datEnd.ShowCheckBox = true;
            this._datEnd.Size = new System.Drawing.Size(164, 20);
            this._datEnd.TabIndex = 1;
            this._datEnd.ValueChanged += new System.EventHandler(this._datEnd_ValueChanged);
            // 
            // _cmbMonth
            // 
            _cmbMonth.AllowTypeAllSymbols = false;
            _cmbMonth.ChangedBackColor = Color.FromArgb(255, 224, 192);
            _cmbMonth.Dock = DockStyle.Fill;
            _cmbMonth.FocusBackColor = Color.FromArgb(230, 230, 255);
            _cmbMonth.FormattingEnabled = true;
            _cmbMonth.Items.AddRange(new object[] {
"01 - January",
"02 - February",
"03 - March",
"04 - April",
"05 - May",
"06 - June",
"07 - Jully",
"08 - August",
"09 - September",
"10 - October",
"11 - November",
"12 - December"});
            _cmbMonth.MinimumSize = new Size(100, 0);
            _cmbMonth.Name = "_cmbMonth";
            _cmbMonth.Size = new Size(100, 21);
            _cmbMonth.TabIndex = 7;
            _cmbMonth.WriteValueOnItemChanged = true;
            // The month combo shares the year handler, so changing either one recomputes the month
            // range from both.
            _cmbMonth.SelectedIndexChanged += new EventHandler(_txtYear_ValueChanged);
            //
            // _txtYear
            //
            this._txtYear.InterceptArrowKeys = false;
            this._txtYear.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
            this._txtYear.Maximum = new decimal(new int[] {
            2100,
            0,
            0,
            0});
            this._txtYear.Minimum = new decimal(new int[] {
            1970,
            0,
            0,
            0});
            this._txtYear.Name = "_txtYear";
            _txtYear.SelectionLength = 0;
            _txtYear.SelectionStart = 0;
            this._txtYear.Size = new System.Drawing.Size(47, 20);
            this._txtYear.TabIndex = 8;
            _txtYear.ValidateOnTyping = false;
            this._txtYear.Value = new decimal(new int[] {
            1970,
            0,
            0,
            0});
            this._txtYear.ValueChanged += new EventHandler(_txtYear_ValueChanged);

            // Runs while _updating is still 1, so month or year change events raised by the data
            // binding return early and do not overwrite the range.
            LocalizationUpdate();
            this.ResumeLayout();

System.Threading.Interlocked.Decrement(ref _updating);
        }

        /// <summary>
        /// This handler does not check _updating. It compares the new mode against _type before
        /// storing it.
        /// </summary>
        void _cmbDateType_SelectedIndexChanged(object sender, EventArgs e)
        {
            ExportDateType type = (ExportDateType)_cmbDateType.SelectedValue;
            DateTime now = DateTime.Now;
            DateTime visible;
            // The anchor for the new mode is the current begin, else the current end, else now.
            if(_begin != null) visible = (DateTime)_begin;
            else if(_end != null) visible = (DateTime)_end;
            else visible = now;
            switch (type)
            {
                case ExportDateType.LastData:
                    setDateBegin(null);
                    setDateEnd(null);
                    break;
                case ExportDateType.Monthly:
                    // Example: a begin of 10:00 on the 15th of March gives a range from 1 March
                    // 00:00 to 1 April 00:00.
                    _setMonth(visible.Month, visible.Year);
                    break;
                case ExportDateType.Advanced:
                    // The range is seeded only when coming from LastData, where both bounds are
                    // null: it runs from the first of the anchor's month until now. Coming from
                    // Monthly keeps the month range. The pickers are not updated in this case.
                    if (_type == ExportDateType.LastData)
                    {
                        setDateBegin(new DateTime(visible.Year, visible.Month, 1, 0, 0, 0));
                        setDateEnd(DateTime.Now);
                    }
                    break;
            }
            // Assigned after the switch so the Advanced case above can still see the previous
            // mode.
            _type = type;
        }

        private void _setMonth(int month, int year)
        {
            // The end is the first instant of the next month; AddMonths carries December over into
            // January of the following year.
            DateTime tmp = new DateTime(year, month, 1, 0, 0, 0);
            // If both bounds already match this month, nothing is assigned and DateChanged is not
            // raised.
            if (_begin != tmp || _end != tmp.AddMonths(1))
            {
                _begin = tmp;
                _end = tmp.AddMonths(1);
                _datBegin.Value = (DateTime)_begin;
                _datBegin.Checked = true;
                _datEnd.Value = (DateTime)_end;
                _datEnd.Checked = true;
                OnDateChanged();
            }
        }

        private void _txtYear_ValueChanged(object sender, EventArgs e)
        {
            if (_updating > 0) return;
            // The year spinner keeps the year between 1970 and 2100; the month comes from the
            // combo's zero-based index.
            _setMonth(_cmbMonth.SelectedIndex+1, (int)_txtYear.Value);
        }

        private void _datEnd_ValueChanged(object sender, EventArgs e)
        {
            if (_updating > 0) return;
            DateTime tmp = _datEnd.Value;
            // True when the picker value differs from _end, when _end is null, or when the check
            // box disagrees with whether _end has a value. So any change while _end is null raises
            // DateChanged, even if _end stays null.
            if ((_end != null && _end != tmp || _end==null) || _end.HasValue != _datEnd.Checked)
            {
                // An unchecked picker means no end bound.
                _end = (_datEnd.Checked) ? (DateTime?)_datEnd.Value : null;
                OnDateChanged();
            }
        }

        private void _datBegin_ValueChanged(object sender, EventArgs e)
        {
            if (_updating > 0) return;
            DateTime tmp = _datBegin.Value;
            // Same rule as the end picker: an unchecked box stores null, and a value or
            // check-state mismatch raises DateChanged.
            if ((_begin != null && _begin != tmp || _begin == null) || _begin.HasValue != _datBegin.Checked)
            {
                _begin = (_datBegin.Checked) ? (DateTime?)_datBegin.Value : null;
                OnDateChanged();
            }
        }

        #region ILocalized Members

        public void LocalizationUpdate()
        {
            // Comboboxes
            if (_cmbMonth.BindingContext == null) _cmbMonth.BindingContext = new BindingContext();
            // Neither combo has a BindingContext until it sits on a form, and setting DataSource
            // needs one, so one is created here.
            if (_cmbDateType.BindingContext == null) _cmbDateType.BindingContext = new BindingContext();
            // MonthNames has 13 entries, the last being empty for 12-month calendars, so only the
            // first twelve are kept, in current-culture names.
            _cmbMonth.DataSource = new System.Collections.Generic.List<string>(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.MonthNames).GetRange(0, 12);
            ExportDateType[] dateTypes = (ExportDateType[])Enum.GetValues(typeof(ExportDateType));
            _cmbDateType.DisplayMember = "Translation";
            _cmbDateType.ValueMember = "Value";
            // Bound with Translation as display text and Value as SelectedValue; the selection
            // handler casts that value to ExportDateType.
            _cmbDateType.DataSource = TranslatedValue<ExportDateType>.getList(dateTypes, "VExportDate_");
        }
        #endregion
        #endregion
    }
}
