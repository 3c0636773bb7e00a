/*
 * Edits a list of schedule entries as stacked SimpleCronTime rows in a MigLayout grid, each row
 * with its own delete button, plus one shared add button that sits on the last row. Rows are keyed
 * by an ever-increasing row number held in two parallel sorted maps, so the lowest key is the top
 * row. Reading Text joins the rows' texts with CRLF, and assigning Text matches the lines against
 * existing rows, then reuses, adds or removes rows. Forced seconds, minutes and hours, complex
 * mode and the possible-values list are stored here and pushed to every existing row and to each
 * new one. Every row change goes through onSubTimeChanged, which enables or disables the other
 * rows based on the first row and raises TextChanged and ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using com.zalrenex.units;
using Net.Miginfocom.Winforms;
using com.zalrenex.welrilio;
using com.zalrenex.welrilio.view;
using com.zalrenex.welrilio.model;
using com.zalrenex.welrilio.view.Properties;

namespace com.zalrenex.welrilio.view.Forms
{
    public class MultiCronTime : MigLayout, ICronTimeControl, IAdvancedControl
    {
        /// <summary>
        /// Key and grid row for the next added row; it only ever grows, so keys stay unique and
        /// removed rows leave gaps (rows 0, 2, 3 after deleting row 1).
        /// </summary>
        private int _currentRow;
        /// <summary>
        /// Values are ordered by key, so Values[0] is always the top row, whichever keys have been
        /// removed.
        /// </summary>
        private SortedList<int, SimpleCronTime> _innerCrons = new SortedList<int, SimpleCronTime>();
        /// <summary>
        /// Holds the same keys as _innerCrons, each mapped to the delete button drawn beside that
        /// row.
        /// </summary>
        private SortedDictionary<int, Button> _deleteButtons = new SortedDictionary<int, Button>();
        /// <summary>
        /// Created once by the first addEmptyCron and moved to column 2 of whichever row is last;
        /// its Tag holds that row's key.
        /// </summary>
        private Button _btnAdd;

        /// <summary>
        /// Counter raised while settings are pushed into the rows and lowered afterwards, so nested
        /// calls stay balanced.
        /// </summary>
        private int _isloading;
        private bool _canBeComplexCron = true;
        private bool _canBeMultipleCron = true;
        /// <summary>
        /// Starts at 0, so rows created before setForcedSeconds is called already have their
        /// seconds forced to zero.
        /// </summary>
        private int? _forcedSeconds = 0;
        private int? _forcedMinutes;
        private int? _forcedHours;
        public event EventHandler ValueChanged;

        /// <summary>
        /// Grid columns are the growing cron field, the delete button and the add button, with zero
        /// gaps and insets; the first row is added at once because other methods read Values[0]
        /// without checking.
        /// </summary>
        public MultiCronTime()
            : base("hidemode 1, fill, gap 0,ins 0, nocache", "[fill, grow, al left]push[min!, al right]0[min!, al right]0", "[al top,min!]0[al top,min!]0")
        {
            addEmptyCron();
        }

        private SimpleCronTime addEmptyCron()
        {
            return addEmptyCron(null);
        }

        /// <summary>
        /// Builds one row at key _currentRow, gives it the current settings, places its three
        /// cells, then raises the change notification once layout has resumed.
        /// </summary>
        private SimpleCronTime addEmptyCron(string value)
        {
            SimpleCronTime sc;
            try
            {
                this.SuspendLayout();
                sc = new SimpleCronTime { Padding = new Padding(0) };
                sc.Margin = sc.Padding;

                sc.setCanBeComplexCron(_canBeComplexCron);
                sc.setForcedHours(_forcedHours);
                sc.setForcedSeconds(_forcedSeconds);
                sc.setForcedMinutes(_forcedMinutes);
                // Only the top row may offer the full list; rows below get the list without the
                // value 0 (see setPossibleValues).
                if (_innerCrons.Count > 0)
                    sc.setPossibleValues(_possibleValuesForOther);
                else
                    sc.setPossibleValues(_possibleValues);
                if (value != null)
                    sc.Text = value;
                sc.ValueChanged += new EventHandler(onSubTimeChanged);
                if (_btnAdd == null)
                {
                    _btnAdd = new Button();
                    _btnAdd.Image = Resources.add_red;
                    _btnAdd.Click += new EventHandler(onAddButtonClick);
                    _btnAdd.Padding = _btnAdd.Margin = new Padding(0);
                    _btnAdd.AutoSize = true;
                    _btnAdd.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                }
                else
                {
                    // The add button is taken out of its old row so it can be placed again on the
                    // new last row.
                    this.Controls.Remove(_btnAdd);
                }

                Button btn = new Button();
                btn.Padding = btn.Margin = new Padding(0);
                btn.Click += new EventHandler(onDeleteButtonClick);
                btn.Tag = sc;
                btn.Image = Resources.del_red;
                // A first and only row gets a hidden delete button, so the control never offers to
                // delete its last row.
                btn.Visible = _innerCrons.Count > 0;
                btn.AutoSize = true;
                btn.AutoSizeMode = AutoSizeMode.GrowAndShrink;

                this.add(sc, "growx, cell " + 0 + " " + _currentRow);
                this.add(btn, "cell " + 1 + " " + _currentRow);
                this.add(_btnAdd, "cell " + 2 + " " + _currentRow);
                _btnAdd.Tag = _currentRow; //根据tag位置移动button
                // Runs before the new button is stored: with one existing row, that row's hidden
                // delete button is shown now that a second row exists.
                if (_deleteButtons.Count <= 1)
                {
                    foreach (Button deleteButton in _deleteButtons.Values)
                    {
                        deleteButton.Visible = true;
                    }
                }
                _innerCrons[_currentRow] = sc;
                _deleteButtons[_currentRow] = btn;
            }
            finally
            {
                this.ResumeLayout();
            }
            // Incremented after the finally block, so an exception while building the row does not
            // use up a key.
            _currentRow++;
            onSubTimeChanged(this, EventArgs.Empty);
            return sc;
        }

        public override string Text
        {
            get
            {
                string value = "";

                // When the first row is empty, the whole value is empty even if later rows have
                // text; onSubTimeChanged disables those rows in the same case.
                if (_innerCrons.Values.Count > 1 && _innerCrons.Values[0].Text.Length == 0)
                {
                    return string.Empty;
                }
                // Empty rows are skipped, so rows "a", "", "b" give "a\r\nb"; with multiple crons
                // off, only the top row is read.
                for (int i = 0; i < _innerCrons.Values.Count; i++)
                {
                    string cronText = _innerCrons.Values[i].Text;
                    if (!string.IsNullOrEmpty(cronText))
                    {
                        if (value.Length > 0)
                            value += "\r\n";
                        value += cronText;
                    }
                    if (!_canBeMultipleCron)
                        break;
                }
                return value;
            }
            set
            {
                try
                {
                    base.SuspendLayout();
                    if (value == null)
                        value = "";

                    // Blank lines are dropped here, so "a\n\nb" yields two lines.
                    string[] lines = value.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    if (!_canBeMultipleCron && lines.Length > 0)
                        lines = new string[] { lines[0] };

                    List<int> keysToRemove = new List<int>();
                    // Each existing row that matches a trimmed line keeps its place, and the
                    // matched lines are set to null so they are not added again; rows with no
                    // match are queued for reuse in ascending key order.
                    foreach (KeyValuePair<int, SimpleCronTime> kvp in _innerCrons)
                    {
                        string cronText = kvp.Value.Text;
                        bool found = false;
                        for (int i = 0; i < lines.Length; i++)
                        {
                            string line = lines[i] != null ? lines[i].Trim() : null;
                            if (!string.IsNullOrEmpty(line) && cronText == line)
                            {
                                found = true;
                                lines[i] = null;
                            }
                        }
                        // With multiple crons off, even a matching row is queued, so it is
                        // rewritten from the single remaining line.
                        if (!found || !_canBeMultipleCron)
                        {
                            keysToRemove.Add(kvp.Key);
                        }
                    }
                    for (int i = 0; i < lines.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(lines[i]))
                        {
                            // Leftover lines overwrite queued rows from the lowest key upward and
                            // only create new rows once the queue is empty, which keeps existing
                            // controls where possible.
                            if (keysToRemove.Count > 0)
                            {
                                _innerCrons[keysToRemove[0]].Text = lines[i];
                                keysToRemove.RemoveAt(0);
                            }
                            else
                            {
                                addEmptyCron(lines[i]);
                            }
                        }
                    }
                    // Remaining rows are removed from the highest key down; removeRow leaves the
                    // last remaining row in place.
                    while (keysToRemove.Count > 0)
                    {
                        removeRow(keysToRemove[keysToRemove.Count - 1]);
                        keysToRemove.RemoveAt(keysToRemove.Count - 1);
                    }
                }
                finally
                {
                    base.ResumeLayout();
                }
            }
        }

        private void onAddButtonClick(object sender, EventArgs e)
        {
            if (!_canBeMultipleCron)
                return;
            // New rows start from five tab-separated fields, so the first row's disable rule does
            // not apply to them.
            addEmptyCron("0\t0\t*\t*\t*");
        }

        private void onDeleteButtonClick(object sender, EventArgs e)
        {
            // getRow returns -1 for an unknown sender, and removeRow does nothing for a negative
            // id.
            removeRow(getRow(sender as Control));
        }

        private int getFirstRow()
        {
            if (_innerCrons.Count < 1)
                return -1;

            return _innerCrons.Keys[0];
        }

        private int getLastRow()
        {
            if (_innerCrons.Count < 1)
                return -1;

            return _innerCrons.Keys[_innerCrons.Count - 1];
        }

        /// <summary>
        /// Removes at most one row: the loop body never reads i and returns after its first pass,
        /// and only runs when id is at least 0 and more than one row exists. id must be an existing
        /// key, because the map indexers below throw for a missing key.
        /// </summary>
        private void removeRow(int id)
        {
            for (int i = id; i >= 0; i--)
                if (_innerCrons.Count > 1)
                {
                    try
                    {
                        this.SuspendLayout();
                        SimpleCronTime innerCron = _innerCrons[id];
                        Button btn = _deleteButtons[id];
                        _innerCrons.Remove(id);
                        _deleteButtons.Remove(id);
                        if (_btnAdd != null && _btnAdd.Tag is int && id == (int)_btnAdd.Tag)//当前被删除的为所指向的按钮
                        {
                            this.Controls.Remove(_btnAdd);
                            // Keys are never negative, so starting at 0 and taking the largest key
                            // finds the new last row.
                            int newIndex = 0;
                            foreach (KeyValuePair<int, SimpleCronTime> kvp in _innerCrons)//寻找最后一个删除按钮作为新的所指向对象
                                if (kvp.Key > newIndex)
                                    newIndex = kvp.Key;
                            _btnAdd.Tag = newIndex;
                            this.add(_btnAdd, "cell " + 2 + " " + newIndex);
                        }
                        if (_deleteButtons.Count <= 1)
                        {
                            foreach (Button deleteButton in _deleteButtons.Values) //作为最后一个是隐藏
                            {
                                deleteButton.Visible = false;
                            }
                        }
                        this.Controls.Remove(innerCron);
                        this.Controls.Remove(btn);
                        onSubTimeChanged(this, EventArgs.Empty);
                        // If the removed row held the full list and the new top row does not, the
                        // full list is passed on so the top row can still offer 0.
                        if (_innerCrons.Count > 0)
                            if (innerCron.getPossibleValues() == _possibleValues && _innerCrons.Values[0].getPossibleValues() != _possibleValues)
                                _innerCrons.Values[0].setPossibleValues(_possibleValues);
                    }
                    finally
                    {
                        this.ResumeLayout();
                    }
                    return;
                }
        }

        /// <summary>
        /// Searches delete buttons first, then the cron rows; returns -1 when c belongs to neither.
        /// </summary>
        public int getRow(Control c)
        {
            foreach (KeyValuePair<int, Button> item in _deleteButtons)
            {
                if (item.Value == c)
                    return item.Key;
            }
            foreach (KeyValuePair<int, SimpleCronTime> item in _innerCrons)
            {
                if (item.Value == c)
                    return item.Key;
            }
            return -1;
        }

        private void onSubTimeChanged(object sender, EventArgs e)
        {
            // An empty first row disables every later row and the add button; any text in it
            // re-enables them all.
            if (_innerCrons.Values[0].Text == "")
            {
                for (int i = 1; i < _innerCrons.Values.Count; i++)
                {
                    SimpleCronTime innerCron = _innerCrons.Values[i];
                    innerCron.Enabled = false;
                }

                _btnAdd.Enabled = false;
            }
            else
            {
                foreach (SimpleCronTime cron in _innerCrons.Values)
                    cron.Enabled = true;

                _btnAdd.Enabled = true;
            }
            OnTextChanged(e);
            // The handler is copied to a local so that unsubscribing between the null check and
            // the call cannot leave it null.
            EventHandler handler = ValueChanged;
            if (handler != null)
                handler(this, e);
        }
        private double[] _possibleValues;
        private double[] _possibleValuesForOther;
        /// <summary>
        /// values must not be null, since Array.IndexOf throws on a null array. Only the first 0 is
        /// cut out for the lower rows: {5, 0, 10} has ix0 = 1, copies {5}, then one element from
        /// index 2, giving {5, 10}; with no 0, both fields share one array.
        /// </summary>
        public void setPossibleValues(double[] values)
        {
            _possibleValues = values;

            int ix0 = Array.IndexOf(_possibleValues, 0d);
            if (ix0 != -1)
            {
                _possibleValuesForOther = new double[_possibleValues.Length - 1];
                if (ix0 > 0)
                    Array.Copy(_possibleValues, 0, _possibleValuesForOther, 0, ix0);
                Array.Copy(_possibleValues, ix0 + 1, _possibleValuesForOther, ix0, _possibleValuesForOther.Length - ix0);
            }
            else
                _possibleValuesForOther = values;

            // The first row in key order gets the full list and every other row gets the reduced
            // one, which matches what addEmptyCron and removeRow keep.
            int i = 0;
            foreach (SimpleCronTime cron in _innerCrons.Values)
            {
                if (i == 0)
                    cron.setPossibleValues(_possibleValues);
                else
                    cron.setPossibleValues(_possibleValuesForOther);
                i++;
            }
        }

        public double[] getPossibleValues()
        {
            return _possibleValues;
        }

        public void setForcedSeconds(int? forcedSeconds)
        {
            _isloading++;
            _forcedSeconds = forcedSeconds;
            if (forcedSeconds != null)
                _forcedSeconds = Math.Abs(forcedSeconds.Value % 60);
            foreach (SimpleCronTime cron in _innerCrons.Values)
            {
                cron.setForcedSeconds(_forcedSeconds);
            }
            _isloading--;
        }

        public bool hasForcedSeconds()
        {
            return _forcedSeconds!=null;
        }

        public int? getForcedSeconds()
        {
            return _forcedSeconds;
        }
        public void setForcedMinutes(int? forcedMinutes)
        {
            _isloading++;
            _forcedMinutes = forcedMinutes;
            if (forcedMinutes != null)
                _forcedMinutes = Math.Abs(forcedMinutes.Value % 60);
            foreach (SimpleCronTime cron in _innerCrons.Values)
            {
                cron.setForcedMinutes(_forcedMinutes);
            }
            _isloading--;
        }

        public bool hasForcedMinutes()
        {
            return _forcedMinutes != null;
        }

        public int? getForcedMinutes()
        {
            return _forcedMinutes;
        }
        public void setForcedHours(int? forcedHours)
        {
            _isloading++;
            // Unlike seconds and minutes, hours are stored and passed on without normalizing.
            _forcedHours = forcedHours;
            foreach (SimpleCronTime cron in _innerCrons.Values)
            {
                cron.setForcedHours(_forcedHours);
            }
            _isloading--;
        }

        public bool hasForcedHours()
        {
            return _forcedHours != null;
        }

        public int? getForcedHours()
        {
            return _forcedHours;
        }

        public bool getContainsUnit()
        {
            return true;
        }

        public bool getCanBeMultipleCron()
        {
            return _canBeMultipleCron;
        }

        public void setCanBeMultipleCron(bool canBeMultiple)
        {
            // Calls from a non-UI thread are marshalled to the control's thread and rerun there.
            if (base.InvokeRequired)
            {
                base.Invoke(new Act<bool>(setCanBeMultipleCron), new object[] { canBeMultiple });
                return;
            }
            if (_canBeMultipleCron != canBeMultiple)
            {
                _canBeMultipleCron = canBeMultiple;
                _btnAdd.Visible = _canBeMultipleCron;
                // Rewriting Text with its own value reshapes the rows: rows "a" and "b" read back
                // as "a" when the flag is off, and the setter then queues both keys, reuses key 0
                // for "a" and removes key 1.
                string value = this.Text;
                this.Text = value;
            }
        }

        public bool getCanBeComplexCron()
        {
            return _canBeComplexCron;
        }

        public void setCanBeComplexCron(bool canBeComplex)
        {
            // Same thread marshalling as setCanBeMultipleCron; rows added later take the flag from
            // addEmptyCron.
            if (base.InvokeRequired)
            {
                base.Invoke(new Act<bool>(setCanBeComplexCron), new object[] { canBeComplex });
                return;
            }
            if (_canBeComplexCron != canBeComplex)
            {
                _isloading++;
                try
                {
                    _canBeComplexCron = canBeComplex;
                    foreach (SimpleCronTime cron in _innerCrons.Values)
                        cron.setCanBeComplexCron(_canBeComplexCron);
                }
                finally
                {
                    _isloading--;
                }
            }
        }
        public void updateUnit(UIElement uIElement, UnitHelper.UnitHelperChangeEvent e)
        {

        }
    }
}
