/*
 * Lets the user pick a date-time range on one row: a type combo chooses All, Month, Week, Day or
 * free Dates, and each type shows its own selectors plus, except for All,
 * first/previous/now/next/last buttons. Every selector change goes through updateDates, which
 * builds the range from the active type's selectors, clamps it to _minimum/_maximum and stores it
 * in _from/_to. TextChanged and ValueChanged are raised only when that range really changes.
 * setCurrentDate moves all selectors to one date at once, so switching type keeps the same place
 * in time. The _suspended counter wraps programmatic changes so the control events they trigger
 * neither recompute nor notify. getState/setState save and restore bounds, range, type and text as
 * an eight-element array.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using com.zalrenex.Windows.Forms;
using com.zalrenex.welrilio.view.Forms.Controls;

using System.Linq;

namespace com.zalrenex.welrilio.view.Forms {
	public class PeriodControl : Net.Miginfocom.Winforms.MigLayout, IAdvancedControl {
		/// <summary>
		/// Period type to store when the period matches no preset; setType then keeps the current
		/// type.
		/// </summary>
		public enum PeriodTypeStockable { UNKNOWN = -1 }

		int _isloading = 0;
		ComboBox _cmbPeriodType;
		Button _btnFirst;
		Button _btnPrevious;
		Button _btnNow;
		Button _btnNext;
		Button _btnLast;
		Label _lblFrom;
		DateTimePicker _txtFrom;
		Label _lblTo;
		DateTimePicker _txtTo;
		LookupComboBox _cmbMonth;
		SelectAllUpDown _cmbWeek;
		SelectAllUpDown _cmbYear;
		DateTimePicker _txtDate;

		/// <summary>
		/// Current range; updateDates keeps _from &lt;= _to and both inside _minimum.._maximum.
		/// </summary>
		DateTime _from;
		DateTime _to;
		/// <summary>
		/// Optional data bounds from setFirstLast; they give the All range and decide whether the
		/// first/previous and next/last buttons are enabled.
		/// </summary>
		DateTime? _first;
		DateTime? _last;

		/// <summary>
		/// Nesting counter: while it is above zero, selector events return at once and
		/// onValueChanged raises nothing, so a try/finally pair can wrap any programmatic change.
		/// </summary>
		int _suspended;
		/// <summary>
		/// Holds the type combo's SelectedIndex as is and is compared with PeriodMode values; -1
		/// matches no case.
		/// </summary>
		int _periodMode;

		public PeriodControl() : base("hidemode 1,gap 0,ins 0, nocache", "[min!]0", "[min!]0") {
			// These replace the field initializers, giving a default span from 1970-01-01 00:00:00
			// through 2100-12-31 23:59:59.
			_minimum = new DateTime(1970, 1, 1);

			_maximum = new DateTime(2101, 1, 1).AddSeconds(-1);
			_from = _minimum;
			_to = _maximum;
			// Keeps every event raised while building and filling the controls from recomputing or
			// notifying until the matching decrement at the end.
			_suspended++;
			Initialize();

			// When the constructor runs inside devenv.exe it returns here, skipping localization,
			// sizing and the initial range.
			if (Application.ExecutablePath.IndexOf("devenv.exe", StringComparison.OrdinalIgnoreCase) >= 0) {
				return;
			}

			// Localization
			this._cmbPeriodType.Items.AddRange(new string[] {
				TranslationManager.Default.t("PeriodControl_Type_All"),
				TranslationManager.Default.t("PeriodControl_Type_Month"),
				TranslationManager.Default.t("PeriodControl_Type_Week"),
				TranslationManager.Default.t("PeriodControl_Type_Day"),
				TranslationManager.Default.t("PeriodControl_Type_Dates"),
			});
			// The type combo's SelectedIndex becomes _periodMode directly, so the item order above
			// has to match the PeriodMode values: All, Month, Week, Day, Dates.
			LookupComboBox.SetDropDownWidth(this._cmbPeriodType);
			this._cmbPeriodType.SelectedIndexChanged += new EventHandler(this.cbPeriodType_SelectedIndexChanged);
			this._cmbMonth.AutoSize = true;
			this._cmbMonth.AutoSizeDropDown = true;

			//Dates
			this._txtDate.Format = DateTimePickerFormat.Custom;
			this._txtDate.CustomFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
			// Sizes the picker from today's date in the short pattern plus a scrollbar width, plus
			// 10%; for example, a 70px text and a 17px scrollbar give (70 + 17) * 1.1 = 95.7,
			// truncated to 95.
			int width = (int)((TextRenderer.MeasureText(DateTime.Now.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern), this._txtDate.Font).Width + SystemInformation.VerticalScrollBarWidth) * 1.1);

			this._txtDate.MinimumSize = new Size(width, this._txtDate.Height);
			// Setting maximum equal to minimum pins the width so the layout cannot stretch or
			// shrink the picker.
			this._txtDate.MaximumSize = this._txtDate.MinimumSize;

			this._txtFrom.Format = DateTimePickerFormat.Custom;
			// The From/To pickers add " HH:mm" and two scrollbar widths; _txtTo reuses this width.
			width = (int)((TextRenderer.MeasureText(DateTime.Now.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " HH:mm"), this._txtFrom.Font).Width + 2 * SystemInformation.VerticalScrollBarWidth) * 1.1);
			this._txtFrom.CustomFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " HH:mm";
			this._txtFrom.MinimumSize = new Size(width, this._txtDate.Height);
			this._txtFrom.MaximumSize = this._txtFrom.MinimumSize;

			this._txtTo.Format = DateTimePickerFormat.Custom;
			this._txtTo.CustomFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " HH:mm";
			this._txtTo.MinimumSize = new Size(width, this._txtDate.Height);
			this._txtTo.MaximumSize = this._txtTo.MinimumSize;

			// Called directly while the combo still has no selection (index -1), so _periodMode is
			// -1 and all selectors are hidden; setting index 0 next raises the event again for
			// All.
			cbPeriodType_SelectedIndexChanged(this._cmbPeriodType, EventArgs.Empty);
			this._cmbPeriodType.SelectedIndex = 0;
			// Pushes the default span into the pickers and selectors; the event this could raise
			// is held back by _suspended.
			updateFromTo(_from, _to);

			_suspended--;
		}

		/// <summary>
		/// Creates the child controls in MigLayout cells 0 to 13 of row 0: type, first, previous,
		/// month, week, year, day, From label and picker, To label and picker, now, next, last. All
		/// except the type combo start hidden until a type shows them.
		/// </summary>
		protected void Initialize() {
			this.SuspendLayout();
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.AutoScroll = false;
			Localizer.Localizer loc = new Localizer.Localizer();
			loc.ResourceManager = TranslationManager.Default; 
			
			this._cmbPeriodType = new ComboBox();
			this.add(_cmbPeriodType, "cell 0 0");
			
			this._btnFirst = new Button();
			this._btnFirst.AutoSize = true;
			this._btnFirst.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this._btnFirst.Image = com.zalrenex.welrilio.view.Properties.Resources.evr;
			this._btnFirst.Margin = new Padding( 0 );
			// A height of 0 places no limit on height; only the width is capped at 20.
			this._btnFirst.MaximumSize = new Size( 20, 0 );
			this._btnFirst.UseVisualStyleBackColor = true;
			this._btnFirst.Click += new System.EventHandler(this.buttonClick);
			this._btnFirst.Visible = false;
			this.add(_btnFirst, "cell 1 0");

			this._btnPrevious = new Button();
			this._btnPrevious.AutoSize = true;
			this._btnPrevious.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this._btnPrevious.Image = com.zalrenex.welrilio.view.Properties.Resources.evu;
			this._btnPrevious.Margin = new Padding( 0 );
			this._btnPrevious.MaximumSize = new Size( 20, 0 );
			this._btnPrevious.UseVisualStyleBackColor = true;
			this._btnPrevious.Click += new System.EventHandler(this.buttonClick);
			this._btnPrevious.Visible = false;
			this.add(_btnPrevious, "cell 2 0");

			this._btnNow = new Button();
			this._btnNow.AutoSize = true;
			this._btnNow.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this._btnNow.Image = com.zalrenex.welrilio.view.Properties.Resources.eqt;
			this._btnNow.Margin = new Padding( 0 );
			this._btnNow.MaximumSize = new Size( 20, 0 );
			this._btnNow.UseVisualStyleBackColor = true;
			this._btnNow.Click += new System.EventHandler(this.buttonClick);
			this._btnNow.Visible = false;
			this.add(_btnNow, "cell 11 0");

			this._btnNext = new Button();
			this._btnNext.AutoSize = true;
			this._btnNext.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this._btnNext.Image = com.zalrenex.welrilio.view.Properties.Resources.evt;
			this._btnNext.Margin = new Padding( 0 );
			this._btnNext.MaximumSize = new Size( 20, 0 );
			this._btnNext.UseVisualStyleBackColor = true;
			this._btnNext.Click += new System.EventHandler(this.buttonClick);
			this._btnNext.Visible = false;
			this.add(_btnNext, "cell 12 0");

			this._btnLast = new Button();
			this._btnLast.AutoSize = true;
			this._btnLast.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this._btnLast.Image = com.zalrenex.welrilio.view.Properties.Resources.evs;
			this._btnLast.Margin = new Padding( 0 );
			this._btnLast.MaximumSize = new Size( 20, 0 );
			this._btnLast.UseVisualStyleBackColor = true;
			this._btnLast.Click += new System.EventHandler(this.buttonClick);
			this._btnLast.Visible = false;			
			this.add(_btnLast, "cell 13 0");

			this._cmbMonth = new LookupComboBox();
			this._cmbMonth.AllowTypeAllSymbols = false;
			// CurrentCulture MonthNames has 13 entries, the last for 13-month calendars, so
			// Take(12) keeps SelectedIndex 0..11 equal to month - 1.
			this._cmbMonth.Items.AddRange(CultureInfo.CurrentCulture.DateTimeFormat.MonthNames.Take(12).ToArray());
			this._cmbMonth.SelectedIndex = 0;
			this._cmbMonth.SelectedIndexChanged += new System.EventHandler(this.dynamicControls_ValueChanged);
			this._cmbMonth.Visible = false;
			this.add(_cmbMonth, "cell 3 0");		

			this._cmbWeek = new SelectAllUpDown();
			this._cmbWeek.Minimum = 1;
			// Week numbers 1..53 are turned into a start date by FirstDateOfWeekISO8601.
			this._cmbWeek.Maximum = 53;
			this._cmbWeek.ValueChanged += new System.EventHandler(this.dynamicControls_ValueChanged);
			this._cmbWeek.Visible = false;
			this.add(_cmbWeek, "cell 4 0");

			this._cmbYear = new SelectAllUpDown();
			this._cmbYear.Minimum = _minimum.Year; 
			this._cmbYear.Maximum = _maximum.Year;
			this._cmbYear.ValueChanged += new System.EventHandler(this.dynamicControls_ValueChanged);
			this._cmbYear.Visible = false;
			this.add(_cmbYear, "cell 5 0");

			this._txtDate = new DateTimePicker();
			this._txtDate.MinDate = _minimum;
			this._txtDate.MaxDate = _maximum;
			this._txtDate.ValueChanged += new System.EventHandler(this.dynamicControls_ValueChanged);
			this._txtDate.Visible = false;
			this.add(_txtDate, "cell 6 0");

			this._lblFrom = new LabelName(TranslationManager.Default.t("Base_From"));
			this._lblFrom.Visible = false;
			this.add(_lblFrom, "cell 7 0");

			this._txtFrom = new DateTimePicker();
			this._txtFrom.MinDate = _minimum;
			this._txtFrom.MaxDate = _maximum;
			this._txtFrom.ValueChanged += new System.EventHandler(this.dynamicControls_ValueChanged);
			this._txtFrom.Visible = false;
			this.add(_txtFrom, "cell 8 0");

			this._lblTo = new LabelName(TranslationManager.Default.t("Base_To"));
			this._lblTo.Visible = false;
			this.add(_lblTo, "cell 9 0");

			this._txtTo = new DateTimePicker();
			this._txtTo.MinDate = _minimum;
			this._txtTo.MaxDate = _maximum;
			this._txtTo.ValueChanged += new System.EventHandler(this.dynamicControls_ValueChanged);
			this._txtTo.Visible = false;
			this.add(_txtTo, "cell 10 0");

			this.ResumeLayout();
		}

		/// <summary>
		/// Handles every selector; it keeps From &lt;= To by moving the other picker to the edited
		/// value, then recomputes the range.
		/// </summary>
		void dynamicControls_ValueChanged(object sender, EventArgs e) {
			if (_suspended > 0) {
				return;
			}

			if (sender == _txtFrom) {
				if ( _txtFrom.Value > _txtTo.Value ) {
					// This assignment raises this handler again for _txtTo, which finds the order
					// already valid; the second updateDates sees an unchanged range and returns.
					_txtTo.Value = _txtFrom.Value;
				}
			} else if (sender == _txtTo) {
				if ( _txtFrom.Value > _txtTo.Value ) {
					_txtFrom.Value = _txtTo.Value;
				}
			}

			updateDates();
		}

		public DateTime getFrom() {
			return _from;
		}

		public DateTime getTo() {
			return _to;
		}

		public DateTime getFirst() {
			// Both getFirst and getLast fall back to the current range when no bound is set.
			DateTime? first = _first;
			return first != null ? first.GetValueOrDefault() : _from;
		}

		public DateTime getLast() {
			DateTime? last = _last;
			return last != null ? last.GetValueOrDefault() : _to;
		}

		/// <summary>
		/// Moves every selector to dt, clamped to the limits: year, week, month, day, and the Dates
		/// pickers. The Dates pickers keep their span and end at dt. Example: From 1 Mar 10:00, To
		/// 3 Mar 10:00, dt 10 Mar 12:00 gives From 8 Mar 12:00.
		/// </summary>
		public void setCurrentDate(DateTime dt) {
			_suspended++;
			try {
				if (dt < _minimum) {
					dt = _minimum;
				}
				if (dt > _maximum) {
					dt = _maximum;
				}

				// _to is written directly before updateDates runs, so the range comparison there
				// starts from dt.
				_to = dt;
				
				DateTime v = dt;
				_cmbYear.Value = v.Year;
				setSelectedWeek(v);
				_cmbMonth.SelectedIndex = v.Month-1;
				_txtDate.Value = v;

				TimeSpan ts = _txtTo.Value - _txtFrom.Value;
				// Caps the span at the full allowed range so the subtraction below cannot go past
				// the minimum.
				if ( ts > (_maximum - _minimum) ) {
					ts = _maximum - _minimum;
				}

				_txtTo.Value = dt;
				dt -= ts;
				if (dt < _minimum) {
					_txtFrom.Value = _minimum;
				}else{
					_txtFrom.Value = dt;
				}
		
			}
			finally{
				_suspended--;
			}
			// Runs outside this method's suspension, so a changed range can raise ValueChanged
			// unless a caller still holds _suspended.
			updateDates();

			_suspended++;
			try {
				// Outside Dates mode the From picker follows the start of the derived period, so
				// switching to Dates later starts from it.
				if (_periodMode != (int)PeriodMode.PT_DATES) {
					_txtFrom.Value = _from;
				}
			}
			finally {
				_suspended--;
			}
		}

		protected DateTime getSelectedWeekBegin() {
			int year = (int)_cmbYear.Value;
			int week = (int)_cmbWeek.Value;

			return FirstDateOfWeekISO8601(year, week);
		}

		/// <summary>
		/// Uses CurrentCulture's FirstDayOfWeek and CalendarWeekRule. It goes back from 1 January
		/// to the start of its week, moves weekOfYear - 1 weeks forward, and adds one week when the
		/// rule does not count that partial week as week 1. Example, Monday start: 1 Jan 2021 is a
		/// Friday, offset (5 - 1 + 7) % 7 = 4, start 28 Dec 2020; with FirstFourDayWeek, 31 Dec
		/// 2020 is still in 2020, so week 1 starts 4 Jan 2021.
		/// </summary>
		public static DateTime FirstDateOfWeekISO8601(int year, int weekOfYear) {
			System.Globalization.DateTimeFormatInfo info = CultureInfo.CurrentCulture.DateTimeFormat;

			DateTime jan1 = new DateTime(year, 1, 1);

			// First date of the first week
			int daysOffset = ((int)jan1.DayOfWeek - (int)info.FirstDayOfWeek + 7) % 7;
			DateTime firstWeekDay = jan1.AddDays(-daysOffset);

			DateTime firstDateOfResultWeek = firstWeekDay.AddDays(7*(weekOfYear - 1));
			if (info.CalendarWeekRule == System.Globalization.CalendarWeekRule.FirstFullWeek && firstWeekDay.Year < year) {
				return firstDateOfResultWeek.AddDays(7);
			}

			if (info.CalendarWeekRule == System.Globalization.CalendarWeekRule.FirstFourDayWeek) {
				var day2 = firstWeekDay.AddDays(3);
				if (day2.Year < year) {
					return firstDateOfResultWeek.AddDays(7);
				}
			}

			return firstDateOfResultWeek;
		}

		protected void setSelectedWeek(DateTime dt) {
			// Year is set first; the week number comes from the same culture rules
			// FirstDateOfWeekISO8601 reverses.
			_cmbYear.Value = dt.Year; 
			_cmbWeek.Value = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(dt, CultureInfo.CurrentCulture.DateTimeFormat.CalendarWeekRule, CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
 		}

		/// <summary>
		/// Derives the candidate range from the active type's selectors; the default case keeps the
		/// current range. Example Month: year 2024, index 1 gives 2024-02-01 00:00:00 to 2024-02-29
		/// 23:59:59. The result is clamped and made non-decreasing. Nothing happens when the range
		/// is unchanged.
		/// </summary>
		public void updateDates() {
			var from = this._from;
			var to = this._to;

			DateTime f = from;
			DateTime t = to;

			switch ( this._periodMode ) {
				case (int)PeriodMode.PT_ALL:
					f = getFirst();
					t = getLast();
					break;
				case (int)PeriodMode.PT_MONTH:
					f = new DateTime((int)_cmbYear.Value, _cmbMonth.SelectedIndex+1, 1, 0, 0, 0, 0);
					t = f.AddMonths(1).AddSeconds(-1);
					break;
				case (int)PeriodMode.PT_WEEK:
					f = getSelectedWeekBegin();
					t = f.AddDays(7).AddSeconds(-1);
					break;
				case (int)PeriodMode.PT_DAY:
					f = new DateTime(_txtDate.Value.Year, _txtDate.Value.Month, _txtDate.Value.Day, 0, 0,0,0);
					t = f.AddDays(1).AddSeconds(-1);
					break;
				case (int)PeriodMode.PT_DATES:
					f = _txtFrom.Value;
					t = _txtTo.Value;
					break;
				default:
					break;
			}

			if (f < _minimum) {
				f = _minimum;
			}

			if (f > _maximum) {
				f = _maximum;
			}

			if (t < _minimum) {
				t = _minimum;
			}

			if (t > _maximum) {
				t = _maximum;
			}

			// After clamping, an inverted range collapses to its start point.
			if (t < f) {
				t = f;
			}

			if (f == _from && t == _to) {
				return;
			}

			_from = f;
			_to = t;
			
			// First/previous are enabled only while the range starts after the first bound,
			// next/last only while it ends before the last bound; with no bounds set, both compare
			// the range with itself and stay disabled.
			_btnFirst.Enabled = _btnPrevious.Enabled = _from > getFirst();
			_btnLast.Enabled = _btnNext.Enabled = _to < getLast();

			onValueChanged();
		}

		/// <summary>
		/// Sets an explicit range: the start is cut to whole minutes and the end gets second 59.
		/// Both are clamped and written to the pickers. setCurrentDate(to) then syncs the other
		/// selectors. All of it runs suspended, so no event is raised.
		/// </summary>
		public void updateFromTo(DateTime from, DateTime to) {
			_suspended++;
			try {
				from = new DateTime( from.Year, from.Month, from.Day, from.Hour, from.Minute, 0 );
				if (from < _minimum) {
					from = _minimum;
				}
				if (from > _maximum) {
					from = _maximum;
				}
				_txtFrom.Value = from;

				DateTime t = new DateTime( to.Year, to.Month, to.Day, to.Hour, to.Minute, 59 );
				if (t < _minimum) {
					t = _minimum;
				}
				if (t > _maximum) {
					t = _maximum;
				}
				_txtTo.Value = t;
				setCurrentDate(to);
				// setCurrentDate shifted From to keep the old span, so the requested start is
				// written again.
				_txtFrom.Value = from;
			} finally {
				_suspended--;
			}
		}

		/// <summary>
		/// Stores the new type, hides everything, then shows the navigation buttons for any type
		/// after All and the selectors of the chosen type. The range is recomputed after layout
		/// resumes.
		/// </summary>
		void cbPeriodType_SelectedIndexChanged(object sender, EventArgs e) {
			this._suspended++;
			this.SuspendLayout();
			try {
				int s = _cmbPeriodType.SelectedIndex;
				this._periodMode  = s;
				
				this._btnLast.Visible = this._btnFirst.Visible = this._btnNext.Visible = this._btnPrevious.Visible = this._btnNow.Visible = false;
				this._cmbMonth.Visible = this._cmbYear.Visible = this._cmbWeek.Visible = false;
				this._txtDate.Visible = this._txtFrom.Visible = this._txtTo.Visible = false;
				this._lblFrom.Visible = this._lblTo.Visible = false;

				if(s > 0) {
					this._btnLast.Visible = this._btnFirst.Visible = this._btnNext.Visible = this._btnPrevious.Visible = this._btnNow.Visible = true;
					if (s == (int)PeriodMode.PT_MONTH) {
						this._cmbMonth.Visible = this._cmbYear.Visible = true;
					} else if (s == (int)PeriodMode.PT_WEEK) {
						this._cmbWeek.Visible = this._cmbYear.Visible = true;
					} else if (s == (int)PeriodMode.PT_DAY) {
						this._txtDate.Visible = true;
					} else if (s == (int)PeriodMode.PT_DATES) {
						this._lblFrom.Visible = this._txtFrom.Visible = this._lblTo.Visible = this._txtTo.Visible = true;
					}
				}
			} finally {
				this.ResumeLayout();
				this._suspended--;
			}
			updateDates();
		}

		/// <summary>
		/// Maps the sender to 0 first, 1 previous, 2 next, 3 last, 4 now.
		/// </summary>
		void buttonClick(object sender, EventArgs e) {
			int btn = -1;
			if (sender == this._btnFirst) {
				btn = 0;
			} else if (sender == this._btnPrevious) {
				btn = 1;
			} else if (sender == this._btnNext) {
				btn = 2;
			} else if (sender == this._btnLast) {
				btn = 3;
			} else if (sender == this._btnNow) {
				btn = 4;
			}

			// Previous/next move _to by one period and let setCurrentDate derive the new range.
			// Example Month: _to 31 Jan 23:59:59 plus one month is 29 Feb 23:59:59 in 2024, so
			// February is selected. In Dates mode the shift equals the current span. In All mode
			// dt stays equal and nothing happens.
			if (btn >= 1 && btn <= 2) {
				DateTime dt = this._to;
				switch (_periodMode) {
					case (int)PeriodMode.PT_MONTH:
						dt = _to.AddMonths(btn == 1 ? -1 : 1);
						break;
					case (int)PeriodMode.PT_WEEK:
						dt = _to.AddDays(btn == 1 ? -7 : 7);
						break;
					case (int)PeriodMode.PT_DAY:
						dt = _to.AddDays(btn == 1 ? -1 : 1);
						break;
					case (int)PeriodMode.PT_DATES:
						TimeSpan ts = _to - _from;
						dt = _to + (btn == 1 ? -ts : ts);
						break;
					default:
						break;
				}
				if (dt != _to) {
					setCurrentDate(dt); // performs also updateDates();
				}
			} else if (btn == 0) {
				// In Dates mode with a known bound, only the From picker moves to it and the end
				// stays; otherwise the whole selection jumps to the bound or the current start.
				if (_periodMode == (int)PeriodMode.PT_DATES && _first != null) {
					_txtFrom.Value = _first.Value;
					updateDates();
				} else {
					setCurrentDate(getFirst());
				}
			} else if (btn == 3) {
				if (_periodMode == (int)PeriodMode.PT_DATES && _last != null) {
					_txtTo.Value = _last.Value;
					updateDates();
				} else {
					setCurrentDate(getLast());
				}
			} else if (btn == 4) {
				// Today 23:59:59, so the day, week or month of today is selected and a Dates span
				// ends at the end of today.
				DateTime dt = DateTime.Now;
				dt = dt.Date;
				dt = dt.AddDays(1);
				setCurrentDate(dt.AddSeconds(-1));
			}
		}

		public event EventHandler ValueChanged;

		/// <summary>
		/// Raises TextChanged and then ValueChanged; nothing is raised while any suspension is
		/// active.
		/// </summary>
		void onValueChanged() {
			if (_suspended > 0) {
				return;
			}
			
			this.OnTextChanged(EventArgs.Empty);
			
			if (ValueChanged != null) ValueChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Stores the bounds clamped to the limits and recomputes (the All range and the button
		/// states depend on them), then moves selectors that lie fully outside the bounds.
		/// </summary>
		public void setFirstLast(DateTime? first, DateTime? last) {
			if (_first == first && _last == last) {
				return;
			}

			if (first != null && first.Value < _minimum) {
				first = _minimum;
			}
			if (first != null && first.Value > _maximum) {
				first = _maximum;
			}
			if (last != null && last.Value < _minimum) {
				last = _minimum;
			}
			if (last != null && last.Value > _maximum) {
				last = _maximum;
			}
			_first = first;
			_last = last;
			updateDates();

			updateWithFirstLast(first, last);
		}

		/// <summary>
		/// For the month, week and day selectors in turn, a selected period ending before first
		/// moves to first's period, and one starting after last moves to last's period. A null
		/// bound means the limit on that side.
		/// </summary>
		protected void updateWithFirstLast(DateTime? givenFirst, DateTime? givenLast) {
			_suspended++;
			try {
				DateTime first = givenFirst != null ? givenFirst.Value : _minimum;
				DateTime last = givenLast != null ? givenLast.Value : _maximum;

				DateTime b = new DateTime((int)_cmbYear.Value, _cmbMonth.SelectedIndex+1, 1, 0, 0, 0, 0);
				DateTime t = b.AddMonths(1).AddSeconds(-1);
				if (t < first) {
					_cmbYear.Value = first.Year;
					_cmbMonth.SelectedIndex = first.Month-1;
				}else if (b > last) {
					_cmbYear.Value = last.Year;
					_cmbMonth.SelectedIndex = last.Month-1;
				}

				b = getSelectedWeekBegin();
				t = b.AddDays(7).AddSeconds(-1);
				if (t < first) {
					setSelectedWeek(first);
				}else	if (b > last) {
					setSelectedWeek(last);
				}

				b = _txtDate.Value;
				t = b.AddDays(1).AddSeconds(-1);
				if (t < first) {
					_txtDate.Value = first;
				}else if (b > last) {
					_txtDate.Value = last;
				}
			}
			finally{
				_suspended--;
			}
			updateDates();

			_suspended++;
			try {
				if (_periodMode != (int)PeriodMode.PT_DATES) {
					_txtFrom.Value = _from;
				}
			}
			finally {
				_suspended--;
			}
		}

		protected DateTime _minimum = DateTime.MinValue;

		public DateTime getMinimumValue() {
			return _minimum;
		}

		/// <summary>
		/// The pickers and year box are first opened to their widest range so the new limits, and
		/// values set in between, are not checked against the old limits. A maximum below v is
		/// raised to v. A range partly outside the new limits is reset to the limit on that side
		/// before the limits are applied.
		/// </summary>
		public void setMinimumValue(DateTime v) {
			if (_minimum == v) {
				return;
			}

			this._txtDate.MinDate = this._txtFrom.MinDate = this._txtTo.MinDate = DateTimePicker.MinimumDateTime;
			this._txtDate.MaxDate = this._txtFrom.MaxDate = this._txtTo.MaxDate = DateTimePicker.MaximumDateTime;
			this._cmbYear.Minimum = DateTime.MinValue.Year; 
			this._cmbYear.Maximum = DateTime.MaxValue.Year;

			if (_maximum < v) {
				_maximum = v;
			}
			if (_minimum != v) {
				_minimum = v;
				DateTime f = _from;
				DateTime t = _to;
				if (f < _minimum || f > _maximum) {
					f = _minimum;
				}
				if (t < _minimum || t > _maximum) {
					t = _maximum;
				}
				if (f != _from || _to != t) {
					updateFromTo(f, t);
				}
			}

			this._txtDate.MinDate = this._txtFrom.MinDate = this._txtTo.MinDate = this._minimum;
			this._txtDate.MaxDate = this._txtFrom.MaxDate = this._txtTo.MaxDate = this._maximum;
			this._cmbYear.Minimum = this._minimum.Year; 
			this._cmbYear.Maximum = this._maximum.Year;
			updateDates();
		}

		protected DateTime _maximum = DateTime.MaxValue;

		public DateTime getMaximumValue() {
			return _maximum;
		}

		/// <summary>
		/// Mirrors setMinimumValue: a minimum above v is lowered to v, and a range endpoint outside
		/// the new limits is reset to the limit on its side.
		/// </summary>
		public void setMaximumValue(DateTime v) {
			if (_maximum == v) {
				return;
			}

			this._txtDate.MinDate = this._txtFrom.MinDate = this._txtTo.MinDate = DateTimePicker.MinimumDateTime;
			this._txtDate.MaxDate = this._txtFrom.MaxDate = this._txtTo.MaxDate = DateTimePicker.MaximumDateTime;
			this._cmbYear.Minimum = DateTime.MinValue.Year; 
			this._cmbYear.Maximum = DateTime.MaxValue.Year;

			if (_minimum > v) {
				_minimum = v;
			}
			if (_maximum != v) {
				_maximum = v;
				DateTime f = _from;
				DateTime t = _to;
				if (f < _minimum || f > _maximum) {
					f = _minimum;
				}
				if (t < _minimum || t > _maximum) {
					t = _maximum;
				}
				if (f != _from || _to != t) {
					updateFromTo(f, t);
				}
			}
			this._txtDate.MinDate = this._txtFrom.MinDate = this._txtTo.MinDate = this._minimum;
			this._txtDate.MaxDate = this._txtFrom.MaxDate = this._txtTo.MaxDate = this._maximum;
			this._cmbYear.Minimum = this._minimum.Year; 
			this._cmbYear.Maximum = this._maximum.Year;
			updateDates();
		}

		protected string _value;

		/// <summary>
		/// Holds a free string with no effect on the range; the getter never returns null and
		/// setting it raises no event.
		/// </summary>
		public override string Text {
			get {
				return _value ?? string.Empty;
			}
			set {
				_suspended++;
				try {
					_value = value;
				}
				finally {
					_suspended--;
				}
			}
		}

		public bool getContainsUnit() {
			return true;
		}
		public void updateUnit(UIElement uIElement, com.zalrenex.units.UnitHelper.UnitHelperChangeEvent e) {
		}

		public object getState() {
			// Order matters to setState: minimum, maximum, first, last, from, to, type, text.
			return new object[] { _minimum, _maximum, _first, _last, _from, _to, _periodMode, _value };
		}

		/// <summary>
		/// Calls from another thread are re-posted to the UI thread with the same array. An
		/// eight-element array restores limits first, since the later values are clamped to them,
		/// then bounds, range, type and text. Anything else is ignored.
		/// </summary>
		public void setState(object state) {
			switch (state) {
				case object[] arr when InvokeRequired:
					Invoke(new com.zalrenex.Act<object>(setState), new object[] { state });
					break;
				case object[] arr when arr.Length == 8:
					setMinimumValue((DateTime)arr[0]);
					setMaximumValue((DateTime)arr[1]);
					setFirstLast((DateTime?)arr[2], (DateTime?)arr[3]);
					// a range not set (null) is the whole restored span
					updateFromTo((DateTime?)arr[4] ?? _minimum, (DateTime?)arr[5] ?? _maximum);
					setType((int)arr[6]);
					Text = (string)arr[7];
					// Run again so visibility and the range match the restored type even when
					// setType made no change and raised no event.
					cbPeriodType_SelectedIndexChanged(null, EventArgs.Empty);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Out-of-range values, such as PeriodTypeStockable.UNKNOWN (-1), leave the current type
		/// unchanged; a real change raises the type combo's handler.
		/// </summary>
		public void setType(int type) {
			if( type >= 0 && type < _cmbPeriodType.Items.Count ) {
				_cmbPeriodType.SelectedIndex = type;
			}
		}

		public int getType() {
			return _cmbPeriodType.SelectedIndex;
		}
	}
}
