/*
 * Lets the user pick the days of the week for a cron schedule and converts between that selection
 * and a cron day-of-week field. CreateComponent builds three preset buttons, seven toggle-style
 * day boxes and a bottom panel with a summary label and an Apply button that hides the popup. The
 * day boxes are stored in _days by their DayNames index, where 0 is Sunday and is shown last. Text
 * reads the selection as a cron field through getWeekElement, and writes it by parsing with
 * CronLineTimeElement.CreateElement and then calling setWeekElement. Every day toggle goes through
 * DaysChanged, which restyles the box and calls OnTextChanged, so getTextRepresentation rebuilds
 * the label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Globalization;

using System.Windows.Forms;
using com.zalrenex.Forms;
using com.zalrenex.Windows.Forms;
using com.zalrenex.parser;

namespace com.zalrenex.welrilio.view.Forms
{
   public class  CronWeekPopup:FloatingPopupBase
    {
        private Button _btnAllWeek;
        private Button _btnWeekEnd;
        private Button _btnExceptWeekEnd;
        /// <summary>
        /// Indexed by day number, from 0 for Sunday to 6 for Saturday; CreateComponent fills every
        /// slot.
        /// </summary>
        private CheckBox[] _days = new CheckBox[7];
        private Label _text;
        public  CronWeekPopup():base()
        {
            CreateComponent();
        }

        /// <summary>
        /// Builds and positions all controls and sizes the popup. It must run before the preset
        /// buttons or getTextRepresentation are used, since they read _days and the label.
        /// </summary>
        public void CreateComponent()
        {
            _btnAllWeek = new System.Windows.Forms.Button();
            _btnAllWeek.AutoSize = true;
            _btnAllWeek.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _btnAllWeek.Text = TranslationManager.Default.t("Base_CronWeek_EveryDay");
            _btnAllWeek.Click += EveryDayButton;
            _btnAllWeek.Top = 5;
            _btnAllWeek.Left = 5;
            this.Controls.Add(_btnAllWeek);

            _btnExceptWeekEnd = new Button();
            _btnExceptWeekEnd.Text = TranslationManager.Default.t("Base_CronWeek_ExceptWeekEnd");
            _btnExceptWeekEnd.AutoSize = true;
            _btnExceptWeekEnd.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Controls.Add(_btnExceptWeekEnd);
            // Each preset button is stacked directly below the previous one, using that button's
            // auto-sized height.
            _btnExceptWeekEnd.Top = _btnAllWeek.Top + _btnAllWeek.Height;
            _btnExceptWeekEnd.Left = _btnAllWeek.Left;
            _btnExceptWeekEnd.Click += ExceptWeekEndButton;

            _btnWeekEnd = new System.Windows.Forms.Button();
            _btnWeekEnd.Text = TranslationManager.Default.t("Base_CronWeek_OnlyWeekEnd");
            _btnWeekEnd.AutoSize = true;
            _btnWeekEnd.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.Controls.Add(_btnWeekEnd);
            _btnWeekEnd.Top = _btnExceptWeekEnd.Top + _btnExceptWeekEnd.Height;
            _btnWeekEnd.Left = _btnAllWeek.Left;
            _btnWeekEnd.Click += WeekEndButton;

            // Gives the three preset buttons one common width so the column lines up; maxWidth
            // then becomes the x position of the day column.
            int maxWidth = 20; // arbitrary minimum width
            if (_btnAllWeek.Width > maxWidth) maxWidth = _btnAllWeek.Left + _btnAllWeek.Width;
            if (_btnExceptWeekEnd.Width > maxWidth) maxWidth = _btnExceptWeekEnd.Left + _btnExceptWeekEnd.Width;
            if (_btnWeekEnd.Width > maxWidth) maxWidth = _btnWeekEnd.Left + _btnWeekEnd.Width;
            _btnAllWeek.AutoSize = false;
            _btnAllWeek.Width = maxWidth;
            _btnExceptWeekEnd.AutoSize = false;
            _btnExceptWeekEnd.Width = maxWidth;
            _btnWeekEnd.AutoSize = false;
            _btnWeekEnd.Width = maxWidth;


            // A 5-pixel gap separates the preset column from the day column.
            maxWidth += 5;

            int x = maxWidth;
            int y = _btnAllWeek.Top;
            // i runs from 1 to 7 so Monday is shown first. i = 7 maps to index 0, which puts
            // Sunday at the bottom while keeping _days and Tag on the DayNames numbering; the
            // seventh box gets DayNames[0] and lands in _days[0].
            for (int i = 1; i < 8; i ++)
            {
                CheckBox c = new System.Windows.Forms.CheckBox();
                c.AutoSize = true;
                c.Appearance = System.Windows.Forms.Appearance.Button;
                c.Text = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DayNames[i < 7? i: 0];
                c.BackColor = System.Drawing.Color.FromKnownColor(KnownColor.ControlLightLight);
                c.Tag = i < 7 ? i : 0;
                // All days start selected, which matches "*". The handler is attached afterwards,
                // so this initial state raises no DaysChanged.
                c.Checked = true;
                c.CheckedChanged += DaysChanged;
                _days[i < 7 ? i : 0] = c;
                c.Left = x;
                c.Top = y;
                this.Controls.Add(c);
                // y advances to stack the boxes, and maxWidth follows the rightmost box edge so
                // the next loop can give every box the same right edge.
                y += c.Height;
                if (c.Left + c.Width > maxWidth)
                    maxWidth = c.Left + c.Width;
            }
            foreach (CheckBox c in _days)
            {
                c.AutoSize = false;
                c.Width = maxWidth - c.Left;
            }

            // Docked at the bottom so the summary label and the Apply button sit under both
            // columns.
            Panel pnl = new Panel();
            pnl.Dock = DockStyle.Bottom;
            pnl.AutoSize = true;
            pnl.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            _text = new System.Windows.Forms.Label();
            _text.AutoSize = true;
            _text.Dock = DockStyle.Fill;
            _text.Text = " ";
            pnl.Controls.Add(_text);

            Button btn = new Button();
            btn.Image = Properties.Resources.dxp;
            btn.TextImageRelation = TextImageRelation.ImageBeforeText;
            btn.Text = TranslationManager.Default.t("Base_Apply");
            btn.AutoSize = true;
            btn.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            btn.Dock = DockStyle.Bottom;
            // Apply only hides the popup; the selection is already held in _days and can be read
            // through Text.
            btn.Click += (a, e) => { Hide(); };
            pnl.Controls.Add(btn);
            this.Controls.Add(pnl);

            // The width adds a 5-pixel margin to the rightmost edge. The height is the bottom of
            // the last day box plus the panel height plus 10 pixels.
            this.Size = new System.Drawing.Size(maxWidth + 5,  y + pnl.Height + 10);

        }

        /// <summary>
        /// Refreshes the summary label. DaysChanged calls this directly, so TextChanged listeners
        /// hear about every toggle.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            _text.Text = getTextRepresentation();
            base.OnTextChanged(e);
        }

        /// <summary>
        /// Shared handler for all seven day boxes. Checked days get the light background and no
        /// image, unchecked days get the dark background and an image, and then the label is
        /// refreshed.
        /// </summary>
        void DaysChanged(object sender, EventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
                bool isChecked = cb.Checked;
                if (isChecked)
                {
                    cb.Image = null;
                    cb.BackColor = Color.FromKnownColor(KnownColor.ControlLightLight);
                }
                else
                {
                    cb.Image = Properties.Resources.eni;
                    cb.BackColor = Color.FromKnownColor(KnownColor.ControlDark);
                }
            }
            OnTextChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Each box whose state actually changes fires DaysChanged, so the label may be rebuilt
        /// several times.
        /// </summary>
        void EveryDayButton(object sender, EventArgs e)
        {
            for (int i = 0; i < _days.Length; i++)
                _days[i].Checked = true;
        }
       

        /// <summary>
        /// Rebuilds the box states from a parsed cron element. Every day starts unselected, an
        /// isEvery part selects all seven, and any other part marks Begin through End in steps of
        /// Each; Begin 1, End 5, Each 2 selects 1, 3 and 5. The values index the array directly, so
        /// they are taken as 0 for Sunday through 6 for Saturday. Every path returns true.
        /// </summary>
        public bool setWeekElement(CronLineTimeElement cte)
        {
            
            bool[] selArray = new bool[] { false, false, false, false, false, false, false };
            foreach (CronLineTimeElement.SubElement elt in cte.SubElements)
            {
                if(elt.isEvery)
                {
                    selArray = new bool[] { true, true, true, true, true, true, true }; 
                    continue;
                }

                for (int i = elt.Begin; i < elt.End + 1; i += elt.Each)
                {
                    selArray[i] = true;
                }
            }

            // Assigning Checked raises DaysChanged only for boxes whose state changes.
            for(int i = 0; i < _days.Length; i++)
            {
                _days[i].Checked = selArray[i];
            }
            
                return true;
               
        }

       /// <summary>
       /// Encodes the selection as a cron day-of-week field by scanning days 0 to 6 for runs of
       /// checked days. A run of one gives "n", two gives "a,b" and three or more gives "a-b",
       /// joined by commas. Monday to Friday gives "1-5", Sunday plus Saturday gives "0,6", and no
       /// checked day gives an empty string.
       /// </summary>
       public string getWeekElement()
        {
            StringBuilder result = new StringBuilder();

            int beginInterval = -1;

            for(int i = 0; i < _days.Length; i ++)
            {
                // Before the boxes exist, the field is treated as every day.
                if(_days[i] == null) return "*";
                bool thisValue = _days[i].Checked;

                if(thisValue && beginInterval < 0)
                {
                    beginInterval = i;
                }
                else if (!thisValue && beginInterval >= 0)
                {

                    if (result.Length > 0) result.Append(",");
                    if (i - beginInterval == 1)
                        result.Append(beginInterval.ToString());
                    else if(i - beginInterval == 2)
                        result.Append(beginInterval.ToString() + "," + (i-1).ToString());
                    else
                        result.Append(beginInterval.ToString() + "-" + (i - 1).ToString());
                    // Resetting to -1 lets the next checked day start a new run.
                    beginInterval = -1;
                }
                
            }

            // A run still open from index 0 means all seven days are checked, which is written as
            // "*".
            if (beginInterval == 0) return "*";
            // Closes a run that reaches Saturday, using 7 as the position just past the last day.
            if (beginInterval >= 0)
            {
                if (result.Length > 0) result.Append(",");
                if (7 - beginInterval == 1)
                    result.Append(beginInterval.ToString());
                else if (7 - beginInterval == 2)
                    result.Append(beginInterval.ToString() + "," + (6).ToString());
                else
                    result.Append(beginInterval.ToString() + "-" + (6).ToString());
            }

            return result.ToString();
        }
        /// <summary>
        /// Maps Text to the cron field. While _btnAllWeek is still null, before CreateComponent has
        /// run, the getter returns "*" and the setter ignores the value.
        /// </summary>
        public override string Text
        {
            get
            {
                if (_btnAllWeek == null) return "*";
                return getWeekElement();
            }
            set
            {
                if (_btnAllWeek == null) return;
                setWeekElement(CronLineTimeElement.CreateElement(value));
            }
        }

        /// <summary>
        /// Builds a French sentence that describes the selection, with day names taken from the
        /// current culture. In one pass it records runs of checked days (isolated, intervals) and
        /// runs of unchecked days (exceptIsolated, exceptIntervals). It then phrases whichever list
        /// costs fewer words, counting one per single day and two per range.
        /// </summary>
        public string getTextRepresentation()
        {
            string result = "";

            // beginInterval holds the start of the current run of checked days and endInterval the
            // start of the current run of unchecked days; each is -1 when no such run is open.
            int beginInterval = -1;
            int endInterval = -1;
            // weekEnd stays true only if exactly Sunday and Saturday are checked; exceptweekEnd
            // stays true only if exactly Monday to Friday are checked.
            bool weekEnd = true;
            bool exceptweekEnd = true;
            List<int> isolated = new List<int>();
            List<KeyValuePair<int, int>> intervals = new List<KeyValuePair<int, int>>();
            List<int> exceptIsolated = new List<int>();
            List<KeyValuePair<int, int>> exceptIntervals = new List<KeyValuePair<int, int>>();
            // displayElements and exceptElements count the words each phrasing would print.
            // elements counts checked days in closed runs and is only used to detect an empty
            // selection.
            int exceptElements = 0;
            int displayElements = 0;
            int elements = 0;
            for (int i = 0; i < _days.Length; i++)
            {
                bool thisValue = _days[i].Checked;

                if (thisValue)
                {
                    if (i == 0 || i == 6)
                        exceptweekEnd = false;
                    else
                        weekEnd = false;

                    

                    if (beginInterval < 0)
                    {
                        beginInterval = i;
                    }

                    // A checked day ends any open unchecked run, which is filed by length in the
                    // same way as the checked runs.
                    if (endInterval >= 0)
                    {
                        if (i - endInterval == 1)
                        {
                            exceptIsolated.Add(endInterval);
                            exceptElements++;
                        }
                        else if (i - endInterval == 2)
                        {
                            exceptIsolated.Add(endInterval);
                            exceptIsolated.Add(i-1);
                            exceptElements += 2;
                        }
                        else
                        {
                            exceptIntervals.Add(new KeyValuePair<int, int>(endInterval, i - 1));
                            exceptElements += 2;
                        }
                    }

                    endInterval = -1;

                }

                if (!thisValue)
                {

                    if (endInterval < 0)
                    {
                        endInterval = i;
                    }

                    if (i == 0 || i == 6)
                        weekEnd = false;
                    else
                        exceptweekEnd = false;

                    // An unchecked day ends any open checked run. One or two days become isolated
                    // entries and three or more become a range; checked days 1 to 3 closed at i =
                    // 4 give the range (1, 3).
                    if (beginInterval >= 0)
                    {
                        if (i-beginInterval == 1)
                        {
                            isolated.Add(beginInterval);
                            elements++;
                            displayElements++;
                        }
                        else if(i-beginInterval == 2)
                        {
                            isolated.Add(beginInterval);
                            isolated.Add(i - 1);
                            elements +=2;
                            displayElements += 2;
                        }
                        else
                        {
                            intervals.Add(new KeyValuePair<int, int>(beginInterval, i - 1));
                            elements += i - beginInterval;
                            displayElements += 2;
                        }
                    }

                    beginInterval = -1;

                }

            }

            // A checked run still open from Sunday means every day is checked, and that case gets
            // no description.
            if (beginInterval == 0) return "";

            if (weekEnd) return "Le week end";
            if (exceptweekEnd) return "Sauf le week-end";

            // Only reached when no checked run was closed and none is open, that is when no day is
            // checked.
            if (elements == 0 && beginInterval < 0) return "Jamais";

            // Runs still open at Saturday are closed here the same way, with 7 as the index past
            // the end.
            if (beginInterval >= 0)
            {
                if (7 - beginInterval == 1)
                {
                    isolated.Add(beginInterval);
                    elements++;
                    displayElements++;
                }
                else if (7 - beginInterval == 2)
                {
                    isolated.Add(beginInterval);
                    isolated.Add( 6);
                    elements+=2;
                    displayElements += 2;
                }
                else
                {
                    intervals.Add(new KeyValuePair<int, int>(beginInterval,  6));
                    elements += 7 - beginInterval;
                    displayElements += 2;
                }
            }

            if (endInterval >= 0)
            {
                if (7 - endInterval == 1)
                {
                    exceptIsolated.Add(endInterval);
                    exceptElements++;
                }
                else if (7 - endInterval == 2)
                {
                    exceptIsolated.Add(endInterval);
                    exceptIsolated.Add(6);
                    exceptElements += 2;
                }
                else
                {
                    exceptIntervals.Add(new KeyValuePair<int, int>(endInterval, 6));
                    exceptElements += 2;
                }
            }

            // Switches to the "Sauf" phrasing when it costs fewer words, and ties keep the checked
            // phrasing. With all days but Wednesday checked, the two checked ranges 0-2 and 4-6
            // cost 4 and the one unchecked day costs 1, so the text becomes "Sauf le" plus
            // Wednesday's name.
            if (exceptElements < displayElements)
            {
                isolated = exceptIsolated;
                intervals = exceptIntervals;
            }

            // Single days come first. The first gets the leading article, later ones get a comma,
            // and the last gets " et le " unless ranges follow. With Monday and Wednesday checked
            // the result is "Le " + DayNames[1] + " et le " + DayNames[3].
            for(int i = 0; i < isolated.Count; i++)
            {
                if (i == 0 )
                    if (isolated == exceptIsolated)
                        result += "Sauf le ";
                    else
                        result += "Le ";
                else
                if(i < isolated.Count -1 || intervals.Count > 0)
                    result += ", ";
                else
                    result += " et le ";

                result += System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DayNames[isolated[i]];
            }

            // Ranges follow, joined with " et du ". A range that opens the sentence uses "Sauf du
            // " when the unchecked lists were chosen, and "Du " otherwise.
            for (int i = 0; i < intervals.Count;  i ++)
            {
                if (i > 0 || isolated.Count > 0)
                    result += " et du " ;
                else if (result.Length == 0 && intervals == exceptIntervals)
                    result += "Sauf du ";
                else
                    result +="Du ";
                result += System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DayNames[intervals[i].Key] + " au " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.DayNames[intervals[i].Value];
            }

          

            return result;
        }

        
        /// <summary>
        /// Checks only Sunday (_days[0]) and Saturday (the last slot); each change goes through
        /// DaysChanged.
        /// </summary>
        void WeekEndButton(object a, EventArgs e)
        {
            foreach(CheckBox c in _days)
            {
                c.Checked = c == _days[0] || c == _days[_days.Length - 1];
            }
        }
        /// <summary>
        /// The complement of WeekEndButton: Monday to Friday are checked and both weekend days are
        /// cleared.
        /// </summary>
        void ExceptWeekEndButton(object a, EventArgs e)
        {
            foreach (CheckBox c in _days)
            {
                c.Checked = c != _days[0] && c != _days[_days.Length - 1];
            }
        }

    }

}
