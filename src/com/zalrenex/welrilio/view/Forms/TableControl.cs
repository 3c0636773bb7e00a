using Net.Miginfocom.Winforms;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using XPTable.Models;

namespace com.zalrenex.welrilio.view.Forms
{
    /// <summary>
    /// The grid holds one empty row at the end for new input. Column order in _table and in
    /// _columnsInfos is the same, so index c finds both a cell and its unit helper.
    /// </summary>
    public class TableControl : MigLayout, IAdvancedControl
    {
        /// <summary>
        /// Per-column state built from a name of the form "label/unit". For example "Speed/km"
        /// gives the label "Speed" and the unit key "column:km", and the header reads
        /// "&lt;localized label&gt; (&lt;user unit string&gt;)".
        /// </summary>
        public class ColumnInfo
        {
            public String _originalName;
            /// <summary>
            /// Header text without the unit suffix; the units dialog and the paste dialog use it as
            /// the column title.
            /// </summary>
            public String _localisedName;
            /// <summary>
            /// Null when the name has no unit part; the conversion code then leaves that column's
            /// values unchanged.
            /// </summary>
            public com.zalrenex.units.UnitHelper _unitHelper;
            /// <summary>
            /// The XPTable column that setColumns adds to the table's ColumnModel.
            /// </summary>
            public NumberColumn _numberColumn;

            /// <summary>
            /// Localized names are looked up in this order: "options.extra." plus the label, then
            /// the bare label, then the raw label itself. LocalizerLocal is read only here, so
            /// setting it after setColumns does not relabel existing columns.
            /// </summary>
            public ColumnInfo(String name, TableControl parent)
            {
                String n = name;
                // idx > 0 means a name starting with '/' is kept whole and gets no unit, and only
                // the first '/' splits the name.
                int idx = n.IndexOf('/');
                if (idx > 0)
                {
                    n = n.Substring(0, idx);
                    String unit = name.Substring(idx + 1);
                    // A unit with no ':' gets the "column:" prefix; "mm" becomes "column:mm",
                    // while "length:mm" is passed on unchanged.
                    if (unit.IndexOf(':') < 0)
                    {
                        unit = "column:" + unit;
                    }
                    _unitHelper = com.zalrenex.units.UnitHelper.get(unit, true);
                }
                if (parent.LocalizerLocal != null) _localisedName = parent.LocalizerLocal.GetString("options.extra." + n);

                if ((String.IsNullOrEmpty(_localisedName)) && (parent.LocalizerLocal != null))
                    _localisedName = parent.LocalizerLocal.GetString(n);
                if (String.IsNullOrEmpty(_localisedName)) _localisedName = n;

                // The unit suffix is added only when the helper returns a non-empty user unit
                // string, so "Speed" with an empty unit string stays "Speed".
                n = _localisedName;
                if (_unitHelper != null)
                {
                    if (!String.IsNullOrEmpty(_unitHelper.getUserUnitString()))
                        n = n + " (" + _unitHelper.getUserUnitString() + ")";
                }


                _numberColumn = new NumberColumn(n);
                // The widest decimal range is set so the column's editor does not clamp typed
                // values, and the up/down spinner is hidden.
                _numberColumn.Minimum = Decimal.MinValue;
                _numberColumn.Maximum = Decimal.MaxValue;
                _numberColumn.ShowUpDownButtons = false;
            }
            /// <summary>
            /// Same parsing and header building as the other constructor, but strings come from the
            /// given resource manager; a null manager falls back to the raw label.
            /// </summary>
            public ColumnInfo(String name, System.Resources.ResourceManager resource)
            {
                String n = name;
                int idx = n.IndexOf('/');
                if (idx > 0)
                {
                    n = n.Substring(0, idx);
                    String unit = name.Substring(idx + 1);
                    if (unit.IndexOf(':') < 0)
                    {
                        unit = "column:" + unit;
                    }
                    _unitHelper = com.zalrenex.units.UnitHelper.get(unit, true);
                }
                if (resource != null) _localisedName = resource.GetString("options.extra." + n);

                if ((String.IsNullOrEmpty(_localisedName)) && (resource != null))
                    _localisedName = resource.GetString(n);
                if (String.IsNullOrEmpty(_localisedName)) _localisedName = n;

                n = _localisedName;
                if (_unitHelper != null)
                {
                    if (!String.IsNullOrEmpty(_unitHelper.getUserUnitString()))
                        n = n + " (" + _unitHelper.getUserUnitString() + ")";
                }


                _numberColumn = new NumberColumn(n);
                _numberColumn.Minimum = Decimal.MinValue;
                _numberColumn.Maximum = Decimal.MaxValue;
                _numberColumn.ShowUpDownButtons = false;
            }

            /// <summary>
            /// Rebuilds the header from _localisedName and the helper's current user unit string,
            /// and puts the unit in parentheses whenever a helper is present.
            /// </summary>
            protected void updateUnit()
            {
                String name = _localisedName;

                if (_unitHelper != null)
                {
                    name = name + " (" + _unitHelper.getUserUnitString() + ")";
                }
                _numberColumn.Text = name;
            }
        }
        private int _isloading = 0;
        /// <summary>
        /// The grid control; its TableModel holds the rows and its ColumnModel holds the columns
        /// taken from _columnsInfos.
        /// </summary>
        private XPTable.Models.Table _table;
        private Button _btnCopy;
        private Button _btnPaste;
        private Button _btnClear;
        private Button _btnDeleteLine;
        private Button _btnUnits;
        /// <summary>
        /// Resource manager for header lookups; ColumnInfo reads it when setColumns runs.
        /// </summary>
        private System.Resources.ResourceManager _localizerLocal;
        /// <summary>
        /// Null until setColumns is first called; paste_Click reads its Length without a null
        /// check.
        /// </summary>
        protected ColumnInfo[] _columnsInfos;
        /// <summary>
        /// When true, table_CellPropertyChanged returns at once and no rows are added or removed.
        /// </summary>
        private bool _suspendValueChanged;

        /// <summary>
        /// Layout with no gaps or insets: two minimum-size columns and a fill column, and a fill
        /// row between two minimum-size rows for the buttons.
        /// </summary>
        public TableControl()
            : base("hidemode 1, gap 0,ins 0, nocache", "[min!][min!][fill]", "[min!][fill][min!]")
        {
            Initialize();
            this.AutoScroll = false;
        }

        public System.Resources.ResourceManager LocalizerLocal
        {
            get { return _localizerLocal; }
            set { _localizerLocal = value; }
        }
        /// <summary>
        /// Resets the whole grid: all data and columns are removed before the new columns are
        /// built. No rows are added here, so call Clear or a setter afterwards to get the entry
        /// row. Each column gets an equal share of the current width, with at least 100 pixels.
        /// Because the division is on integers, a 193-pixel table with 3 columns gives 64, which is
        /// raised to 100.
        /// </summary>
        public void setColumns(String[] columns)
        {
            bool u = false;
            // Null is treated as no columns. With zero columns the method returns after clearing
            // and leaves the units button as it was.
            if (columns == null) columns = new String[] { };
            _columnsInfos = new ColumnInfo[columns.Length];
            _table.ClearAllData();
            _table.ColumnModel.Columns.Clear();
            if (columns.Length == 0) return;
            float w = _table.Width / columns.Length;
            if (w < 100) { w = 100; }
            int i = 0;
            while (i < columns.Length)
            {
                _columnsInfos[i] = new ColumnInfo(columns[i], this);
                _columnsInfos[i]._numberColumn.Width = (int)w;
                _table.ColumnModel.Columns.Add(_columnsInfos[i]._numberColumn);
                if (_columnsInfos[i]._unitHelper != null) u = true;
                i++;
            }
            // The units button is enabled only when at least one column has a unit helper.
            _btnUnits.Enabled = u;
        }
        /// <summary>
        /// Called from the constructor; it creates the five buttons and the table, then adds them
        /// in layout order. Each button gets a default text and a resource ID registered with the
        /// Localizer, and that Localizer's ResourceManager is assigned only after every button has
        /// been registered.
        /// </summary>
        protected /* NOT virtual */ void Initialize()
        {
            this.SuspendLayout();
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Localizer.Localizer LocalizedButtons = new Localizer.Localizer();

            this._btnPaste = new System.Windows.Forms.Button();
            this._btnPaste.Text = "Coller depuis le presse papier";
            this._btnPaste.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnPaste.Image = com.zalrenex.welrilio.view.Properties.Resources.evc;
            LocalizedButtons.SetResourceID(this._btnPaste, "TableControl_Paste");
            this._btnPaste.AutoSize = true;
            this._btnPaste.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnPaste.Click += new System.EventHandler(this.paste_Click);

            this._btnCopy = new System.Windows.Forms.Button();
            this._btnCopy.Text = "Copier vers le presse papier";
            this._btnCopy.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnCopy.Image = com.zalrenex.welrilio.view.Properties.Resources.euu;
            LocalizedButtons.SetResourceID(this._btnCopy, "TableControl_Copy");
            this._btnCopy.AutoSize = true;
            this._btnCopy.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnCopy.Click += new System.EventHandler(this.copy_Click);

            this._btnUnits = new System.Windows.Forms.Button();
            this._btnUnits.Text = "Modifier les unités";
            this._btnUnits.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnUnits.Image = com.zalrenex.welrilio.view.Properties.Resources.dyt;
            LocalizedButtons.SetResourceID(this._btnUnits, "TableControl_ModifyUnits");
            this._btnUnits.AutoSize = true;
            this._btnUnits.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnUnits.Click += new System.EventHandler(this.units_Click);

            this._btnClear = new System.Windows.Forms.Button();
            this._btnClear.Text = "Vider la table";
            this._btnClear.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnClear.Image = com.zalrenex.welrilio.view.Properties.Resources.exz;
            this._btnClear.AutoSize = true;
            this._btnClear.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            LocalizedButtons.SetResourceID(this._btnClear, "TableControl_Empty");
            this._btnClear.Click += new System.EventHandler(this.clear_Click);

            this._btnDeleteLine = new System.Windows.Forms.Button();
            this._btnDeleteLine.Text = "Supprimer la ligne";
            this._btnDeleteLine.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this._btnDeleteLine.Image = com.zalrenex.welrilio.view.Properties.Resources.eyb;
            LocalizedButtons.SetResourceID(this._btnDeleteLine, "TableControl_DeleteLine");
            this._btnDeleteLine.AutoSize = true;
            this._btnDeleteLine.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._btnDeleteLine.Click += new System.EventHandler(this.deleteLine_Click);
            this._table = new XPTable.Models.Table();

            ((System.ComponentModel.ISupportInitialize)(this._table)).BeginInit();
            this._table.AlternatingRowColor = System.Drawing.Color.Gainsboro;
            this._table.EditStartAction = XPTable.Editors.EditStartAction.CustomKey;
            this._table.FullRowSelect = true;
            this._table.GridLines = ((XPTable.Models.GridLines)((XPTable.Models.GridLines.Rows | XPTable.Models.GridLines.Columns)));
            this._table.GridLinesContrainedToData = false;
            this._table.Size = new System.Drawing.Size(193, 237);
            this._table.SuppressEditorTerminatorBeep = true;
            this._table.UseBuiltInDragDrop = false;
            this._table.SelectionStyle = XPTable.Models.SelectionStyle.Grid;
            this._table.TableModel = new XPTable.Models.TableModel();
            this._table.ColumnModel = new XPTable.Models.ColumnModel();
            // This handler keeps the empty entry row at the bottom and removes rows that become
            // fully empty.
            this._table.CellPropertyChanged += new XPTable.Events.CellEventHandler(this.table_CellPropertyChanged);
            this._table.Scrollable = true;
            ((System.ComponentModel.ISupportInitialize)(this._table)).EndInit();

            this.Controls.Add(this._btnPaste);

            this.Controls.Add(this._btnUnits);

            // Paste and Units are added before the table and Clear, Delete line and Copy after it.
            // The table's constraints make it span and grow, so it sits between the two button
            // groups.
            add(this._table, "grow, push,span,newline 0, wrap 0");

            this.Controls.Add(this._btnClear);
            this.Controls.Add(this._btnDeleteLine);
            this.Controls.Add(this._btnCopy);


            LocalizedButtons.ResourceManager = TranslationManager.Default;

            this.ResumeLayout();
        }

        /// <summary>
        /// Collects the label and helper of every column that has a unit and shows the unit
        /// chooser. On OK or Yes every header is refreshed after update(). Yes also rebuilds the
        /// data from the snapshot so the values follow the new units; OK keeps the numbers shown.
        /// </summary>
        private void units_Click(object sender, EventArgs e)
        {
            if (_columnsInfos == null) return;
            List<KeyValuePair<String, com.zalrenex.units.UnitHelper>> unitColumns = new List<KeyValuePair<String, com.zalrenex.units.UnitHelper>>();
            for (int i = 0; i < _columnsInfos.Length; i++)
            {
                ColumnInfo c = _columnsInfos[i];
                if (c != null && _columnsInfos[i]._unitHelper != null)
                {
                    unitColumns.Add(new KeyValuePair<String, com.zalrenex.units.UnitHelper>(_columnsInfos[i]._localisedName, _columnsInfos[i]._unitHelper));
                }
            }
            // The snapshot is taken with convertUnit before the helpers are updated, so
            // convertFromUser still uses the units the cells are shown in. Taking it after
            // update() would convert with the new units and skew the values. toCsv also sorts the
            // table by its first column.
            String str = toCsv("\t", System.Globalization.CultureInfo.InvariantCulture, true);

            var d = new UnitChooserForm(unitColumns.ToArray(), true).ShowDialog();
            if (d == DialogResult.OK || d == DialogResult.Yes)
            {

                for (int i = 0; i < _columnsInfos.Length; i++)
                {
                    if (_columnsInfos[i] != null && _columnsInfos[i]._unitHelper != null && _columnsInfos[i]._numberColumn != null)
                    {
                        _columnsInfos[i]._unitHelper.update();
                        _columnsInfos[i]._numberColumn.Text = _columnsInfos[i]._localisedName + (String.IsNullOrEmpty(_columnsInfos[i]._unitHelper.getUserUnitString()) ? "" : " (" + _columnsInfos[i]._unitHelper.getUserUnitString() + ")");
                    }
                }
                // Yes (validate and convert) replaces the data with the snapshot converted into
                // the new units. OK (validate without converting) keeps the numbers shown.
                if (d == DialogResult.Yes)
                {
                    // Clear leaves one empty row, and fromCsv replaces it, appends the converted
                    // rows and adds a new empty row after them.
                    Clear();
                    fromCsv("\t", str, System.Globalization.CultureInfo.InvariantCulture, true);
                }
            }
        }

        /// <summary>
        /// Removes the focused row only when the table has more than one row, so the last remaining
        /// row cannot be deleted; a negative focused row index is skipped.
        /// </summary>
        private void deleteLine_Click(object sender, EventArgs e)
        {

            var f = _table.FocusedCell;
            if (_table.RowCount > 1 && f.Row >= 0)
            {
                _table.TableModel.Rows.RemoveAt(_table.FocusedCell.Row);
            }
        }

        private void clear_Click(object sender, EventArgs e)
        {
            Clear();
        }

        /// <summary>
        /// Empties the grid and leaves exactly one empty row, with one null cell per current
        /// column. BeginUpdate and EndUpdate group the changes into one redraw.
        /// </summary>
        public void Clear()
        {
            _table.BeginUpdate();
            _table.ClearAllData();
            XPTable.Models.Row r = addRowToTable(_table.TableModel);
            _table.EnsureVisible(r.Index, 0);
            _table.EndUpdate();
        }
        /// <summary>
        /// Appends rows to the existing data and returns how many numbers were read; null or empty
        /// input returns 0 and changes nothing. Lines are split on CR and LF with empty lines
        /// dropped, and fields are split on the separator with empty fields kept so each field
        /// stays in its column. Fields beyond the table's column count are ignored, and missing or
        /// unreadable fields become null cells. Values are stored as float.
        /// </summary>
        public int fromCsv(String separator, String value, IFormatProvider format, bool convertUnit)
        {
            if (!String.IsNullOrEmpty(value))
            {
                List<XPTable.Models.Row> rows = new List<XPTable.Models.Row>();
                int valueRead = 0;
                foreach (string line in value.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!String.IsNullOrEmpty(line.Trim()))
                    {
                        XPTable.Models.Row row = new XPTable.Models.Row();
                        string[] words = line.Split(new string[] { separator }, StringSplitOptions.None);

                        for (int columnCount = 0; columnCount < this._table.ColumnCount; columnCount++)
                        {
                            Object cellValue = null;
                            if (words.Length > columnCount)
                            {
                                try
                                {
                                    float f;
                                    // A failed parse is retried with the spaces removed, so "1
                                    // 234.5" is read as 1234.5 with the invariant culture.
                                    if (Single.TryParse(words[columnCount], System.Globalization.NumberStyles.Float, format, out f))
                                    {
                                        valueRead++;
                                        // With convertUnit, a value in stored units is turned into
                                        // the column's user unit by convertToUser.
                                        if (convertUnit && _columnsInfos != null && _columnsInfos.Length > columnCount && _columnsInfos[columnCount]._unitHelper != null)
                                        {
                                            f = (float)_columnsInfos[columnCount]._unitHelper.convertToUser(f);
                                        }
                                        cellValue = f;

                                    }
                                    else if (Single.TryParse(words[columnCount].Replace(" ", ""), System.Globalization.NumberStyles.Float, format, out f))
                                    {
                                        valueRead++;
                                        if (convertUnit && _columnsInfos != null && _columnsInfos.Length > columnCount && _columnsInfos[columnCount]._unitHelper != null)
                                        {
                                            f = (float)_columnsInfos[columnCount]._unitHelper.convertToUser(f);
                                        }
                                        cellValue = f;
                                    }
                                }
                                catch { }
                            }
                            row.Cells.Add(new XPTable.Models.Cell(cellValue));
                        }

                        // valueRead counts across all lines, so this test drops only lines that
                        // come before the first number read.
                        if (valueRead > 0)
                            rows.Add(row);
                    }
                }
                if (rows.Count > 0)
                {
                    this._table.BeginUpdate();
                    XPTable.Models.Row lastRow = null;
                    // If the current last row is fully empty it is taken out and added back after
                    // the new rows; otherwise a new empty row is built. Either way the table ends
                    // with exactly one empty row below the imported data.
                    if (this._table.RowCount > 0)
                    {
                        lastRow = this._table.TableModel.Rows[this._table.RowCount - 1];
                        bool f = true;
                        foreach (XPTable.Models.Cell c in lastRow.Cells)
                        {
                            if (c.Data != null) f = false;
                        }
                        if (f)
                        {
                            this._table.TableModel.Rows.RemoveAt(this._table.RowCount - 1);
                        }
                        else
                        {
                            lastRow = null;
                        }
                    }

                    this._table.TableModel.Rows.AddRange(rows.ToArray());
                    if (lastRow == null)
                    {
                        lastRow = new XPTable.Models.Row();
                        for (int i = 0; i < this._table.ColumnCount; i++)
                        {
                            Object cellValue = null;
                            lastRow.Cells.Add(new XPTable.Models.Cell(cellValue));
                        }
                    }
                    this._table.TableModel.Rows.Add(lastRow);
                    this._table.EndUpdate();
                    // Scrolls to the empty row after EndUpdate, when its index is valid, then fits
                    // the column widths to the new content.
                    this._table.EnsureVisible(lastRow.Index, 0);
                    this._table.AutoResizeColumnWidths();
                }
                return valueRead;
            }
            return 0;
        }
        /// <summary>
        /// Sorts the table ascending by the first column, which changes the on-screen row order,
        /// then writes one line per row with fields joined by the separator. Empty cells give empty
        /// fields. A row with no data is cut back to its start, but the line break before it stays,
        /// so empty rows become blank lines that fromCsv skips. Data that is neither float, double
        /// nor decimal is parsed from its text, and 0 is written if that fails.
        /// </summary>
        public String toCsv(String separator, IFormatProvider format, bool convertUnit)
        {
            this._table.Sort(0, SortOrder.Ascending, true);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < _table.RowCount; i++)
            {
                if (i > 0) sb.AppendLine();
                Row row = _table.TableModel.Rows[i];
                bool isUsed = false;
                int size = sb.Length;
                for (int c = 0; c < _table.ColumnCount; c++)
                {
                    Cell cell = row.Cells[c];
                    if (c > 0)
                    {
                        sb.Append(separator);
                    }
                    if (cell != null && cell.Data != null)
                    {
                        float f = 0;
                        if (cell.Data is float) f = (float)cell.Data;
                        else if (cell.Data is double) f = (float)(double)cell.Data;
                        else if (cell.Data is decimal) f = (float)(decimal)cell.Data;
                        else Single.TryParse(cell.Data.ToString(), out f);
                        // With convertUnit, the shown value is converted back to stored units with
                        // convertFromUser, the inverse of the conversion in fromCsv.
                        if (convertUnit && _columnsInfos != null && _columnsInfos.Length > c && _columnsInfos[c]._unitHelper != null)
                        {
                            f = (float)_columnsInfos[c]._unitHelper.convertFromUser(f);
                        }
                        StringUtilities.printFloatString(sb, f);
                        isUsed = true;
                    }
                }
                if (!isUsed)
                {
                    sb.Length = size;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Array counterpart of fromCsv: appends rows, with null lines skipped and short lines
        /// padded with null cells. Values are stored as double instead of float. Null or empty
        /// input returns 0. The valueRead check and the handling of the last row work as in
        /// fromCsv.
        /// </summary>
        public int fromDoubleArray(double[][] values, bool convertUnit)
        {
            if (values != null)
            {
                if (values.Length > 0)
                {
                    List<XPTable.Models.Row> rows = new List<XPTable.Models.Row>();
                    int valueRead = 0;
                    foreach (var line in values)
                    {
                        if (line != null)
                        {
                            XPTable.Models.Row row = new XPTable.Models.Row();

                            for (int c = 0; c < _table.ColumnCount; c++)
                            {
                                Object cellValue = null;
                                if (line.Length > c)
                                {
                                    try
                                    {
                                        double f = line[c];
                                        valueRead++;
                                        if (convertUnit && _columnsInfos != null && _columnsInfos.Length > c && _columnsInfos[c]._unitHelper != null)
                                        {
                                            f = _columnsInfos[c]._unitHelper.convertToUser(f);
                                        }
                                        cellValue = f;
                                    }
                                    catch { }
                                }
                                row.Cells.Add(new Cell(cellValue));
                            }

                            if (valueRead > 0)
                                rows.Add(row);
                        }
                    }
                    if (rows.Count > 0)
                    {
                        this._table.BeginUpdate();
                        XPTable.Models.Row lastRow = null;
                        if (this._table.RowCount > 0)
                        {
                            lastRow = this._table.TableModel.Rows[this._table.RowCount - 1];
                            bool f = true;
                            foreach (XPTable.Models.Cell c in lastRow.Cells) if (c.Data != null) f = false;
                            if (f)
                            {
                                this._table.TableModel.Rows.RemoveAt(this._table.RowCount - 1);
                            }
                            else
                            {
                                lastRow = null;
                            }
                        }

                        this._table.TableModel.Rows.AddRange(rows.ToArray());
                        if (lastRow == null)
                        {
                            lastRow = new XPTable.Models.Row();
                            for (int c = 0; c < this._table.ColumnCount; c++)
                            {
                                Object cellValue = null;
                                lastRow.Cells.Add(new XPTable.Models.Cell(cellValue));
                            }
                        }
                        this._table.TableModel.Rows.Add(lastRow);
                        this._table.EndUpdate();
                        this._table.EnsureVisible(lastRow.Index, 0);
                        this._table.AutoResizeColumnWidths();
                    }
                    return valueRead;
                }
            }
            return 0;
        }
        /// <summary>
        /// Returns one array of ColumnCount values for each row that has data, and empty cells
        /// there read as 0. Fully empty rows are skipped. A cell that cannot be read as a number
        /// drops the whole row, because isUsed is reset and the loop stops. Unlike toCsv, the rows
        /// are not sorted first.
        /// </summary>
        public double[][] toDoubleArray(bool convertUnit)
        {
            List<double[]> rows = new List<double[]>();
            for (int i = 0; i < _table.RowCount; i++)
            {
                double[] point = new double[_table.ColumnCount];
                Row row = _table.TableModel.Rows[i];
                bool isUsed = false;

                for (int c = 0; c < _table.ColumnCount; c++)
                {
                    Cell cell = row.Cells[c];
                    if (cell != null && cell.Data != null)
                    {
                        double d = 0;
                        if (cell.Data is float) point[c] = (float)cell.Data;
                        else if (cell.Data is double) point[c] = (double)(cell.Data);
                        else if (Double.TryParse(cell.Data.ToString(), out d)) point[c] = d;
                        else
                        {
                            isUsed = false;
                            break;
                        }
                        if (convertUnit && _columnsInfos != null && _columnsInfos.Length > c && _columnsInfos[c]._unitHelper != null)
                        {
                            point[c] = _columnsInfos[c]._unitHelper.convertFromUser(point[c]);
                        }
                        isUsed = true;
                    }
                }
                if (isUsed)
                {
                    rows.Add(point);
                }
            }

            return rows.ToArray();
        }
        /// <summary>
        /// Reads tab-separated clipboard text and tries to detect its decimal separator. If the
        /// separators conflict or the column count does not match the table, a dialog lets the user
        /// choose the separator and map columns. The text is then reduced to numbers and appended
        /// through fromCsv without unit conversion, so pasted numbers are taken as already in the
        /// user's units.
        /// </summary>
        private void paste_Click(object sender, EventArgs e)
        {
            String str = System.Windows.Forms.Clipboard.GetText();
            if (str != null)
            {
                var lines = str.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                var texts = new string[lines.Length][];

                String decimalSeparator = null;
                bool bothSeparatorPresent = false;
                int columnCount = 0;

                for (int index = 0; index < lines.Length; index++)
                {
                    var s = lines[index].Split(new char[] { '\t' });
                    texts[index] = s;
                    // columnCount ends as the widest line, so one line with an extra tab sends the
                    // paste through the dialog.
                    columnCount = columnCount < s.Length ? s.Length : columnCount;
                    foreach (var ss in s)
                    {
                        int idx_c = ss.IndexOf(",");
                        int idx_d = ss.IndexOf(".");
                        // The Arabic decimal separator wins outright. Otherwise a comma alone, or
                        // a comma after a dot, counts as decimal: "1.234,5" gives ',' and
                        // "1,234.5" gives '.'. A field whose guess differs from an earlier one
                        // sets bothSeparatorPresent.
                        if (ss.IndexOf("٫") >= 0)

                        {
                            if (decimalSeparator == null || decimalSeparator == "٫")
                            {
                                decimalSeparator = "٫";
                            }
                            else
                            {
                                bothSeparatorPresent = true;
                            }
                        }
                        else if (idx_c >= 0)
                        {
                            if (idx_d < 0 || idx_d < idx_c)
                            {
                                if (decimalSeparator == null || decimalSeparator == ",")
                                {
                                    decimalSeparator = ",";
                                }
                                else
                                {
                                    bothSeparatorPresent = true;
                                }
                            }
                            else
                            {
                                if (decimalSeparator == null || decimalSeparator == ".")
                                {
                                    decimalSeparator = ".";
                                }
                                else
                                {
                                    bothSeparatorPresent = true;
                                }
                            }
                        }
                        else if (idx_d >= 0)
                        {
                            if (decimalSeparator == null || decimalSeparator == ".")
                            {
                                decimalSeparator = ".";
                            }
                            else
                            {
                                bothSeparatorPresent = true;
                            }
                        }
                    }
                }
                if (decimalSeparator == null)
                {
                    // No separator seen in any field, as when every value is an integer, falls
                    // back to the current culture's currency decimal separator.
                    decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
                }
                if (bothSeparatorPresent || columnCount != _columnsInfos.Length)
                {
                    String[] headers = new String[this._columnsInfos.Length];
                    for (int i = 0; i < this._columnsInfos.Length; i++) headers[i] = _columnsInfos[i]._localisedName;

                    String[] columns = new String[columnCount];
                    // Source columns are given numbered default names from the
                    // "TableControl_Paste_Column" format, counting from 1.
                    for (int i = 0; i < columns.Length; i++) columns[i] = String.Format(TranslationManager.Default.t("TableControl_Paste_Column"), i + 1);

                    PasteForm pf = new PasteForm(headers, columns, decimalSeparator);
                    if (pf.ShowDialog() == DialogResult.Cancel) return;
                    decimalSeparator = pf.getDecimalSeparator();
                    // v[i] is the index of the source column that goes into table column i. When
                    // the mapping is the identity the original text is used as it is. Otherwise
                    // each line is rebuilt, and a source line too short for v[i] gives an empty
                    // field.
                    var v = pf.getColumns();
                    bool diff = false;
                    for (int i = 0; i < v.Length && !diff; i++)
                    {
                        if (v[i] != i) diff = true;
                    }
                    if (diff)
                    {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        foreach (var t in texts)
                        {
                            for (int i = 0; i < v.Length; i++)
                            {
                                if (i > 0) sb.Append("\t");
                                if (t.Length > v[i]) sb.Append(t[v[i]]);
                            }
                            sb.Append("\n");
                        }
                        str = sb.ToString();
                    }
                }

                // Removes every character except digits, '-', tab, line breaks and the chosen
                // separator. With ',' as the separator, "1 234,5 kg" becomes "1234,5", and the
                // next step turns it into "1234.5" for invariant parsing. Header lines are reduced
                // to nothing and then skipped by fromCsv.
                var regex = new System.Text.RegularExpressions.Regex("[^-0-9\t\r\n" + decimalSeparator + "]");
                str = regex.Replace(str, "");
                if (decimalSeparator != ".")
                {
                    str = str.Replace(decimalSeparator, ".");
                }
                fromCsv("\t", str, System.Globalization.CultureInfo.InvariantCulture, false);
            }
        }

        /// <summary>
        /// Puts the grid on the clipboard in two formats: tab-separated text and HTML table rows.
        /// Both are built from each cell's Data as it stands, with no sorting and no unit
        /// conversion. Empty cells give an empty field or an empty td, so the columns stay aligned.
        /// </summary>
        private void copy_Click(object sender, EventArgs e)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            System.Text.StringBuilder html = new System.Text.StringBuilder("");
            for (int i = 0; i < _table.RowCount; i++)
            {
                html.Append("<tr>");
                if (i > 0) sb.AppendLine();
                Row row = _table.TableModel.Rows[i];
                for (int c = 0; c < _table.ColumnCount; c++)
                {
                    Cell cell = row.Cells[c];
                    if (c > 0)
                    {
                        sb.Append("\t");
                    }
                    if (cell != null && cell.Data != null)
                    {
                        html.Append("<td>").Append(cell.Data).Append("</td>");
                        sb.Append(cell.Data);
                    }
                    else
                    {
                        html.Append("<td>").Append("</td>");
                    }
                }
                html.Append("</tr>");
            }
            html.Append("");
            // Both formats go into one DataObject, so the receiving program can choose HTML or
            // plain text.
            System.Windows.Forms.Clipboard.Clear();
            System.Windows.Forms.DataObject d = new System.Windows.Forms.DataObject();
            ClipboardHelper.SetHtml(html.ToString(), null, null, d);
            d.SetText(sb.ToString(), System.Windows.Forms.TextDataFormat.UnicodeText);
            System.Windows.Forms.Clipboard.SetDataObject(d);
        }

        /// <summary>
        /// Runs only for ValueChanged. When a value is set in the last row, a new empty row is
        /// added below it, so there is always a row to type into. When a cell in any other row is
        /// cleared and that row has no data left, the row is removed. For example, clearing the
        /// only value in row 2 of 5 deletes row 2.
        /// </summary>
        private void table_CellPropertyChanged(object sender, XPTable.Events.CellEventArgs e)
        {

            if (_suspendValueChanged) return;
            switch (e.EventType)

            {
                case XPTable.Events.CellEventType.ValueChanged:
                    {

                        int rIndex = e.Row;
                        int maxrow = e.Cell.Row.TableModel.Table.RowCount - 1;

                        // The loop runs at most once; it works as an if with early exits and adds
                        // a row only when the new value is non-null.
                        while (rIndex == maxrow)
                        {
                            object data = e.Cell.Data;
                            if (data == null)
                            {
                                break;
                            }
                            addRowToTable(e.Cell.Row.TableModel);
                            break;

                        }
                        // RowCount is read again here, so a row added just above makes the edited
                        // row no longer the last. That case still exits because its cell has data.
                        if (e.Row == e.Cell.Row.TableModel.Table.RowCount - 1 || e.Cell.Data != null) break;
                        bool b = true;
                        foreach (XPTable.Models.Cell c in e.Cell.Row.TableModel.Rows[e.Row].Cells) if (c.Data != null) { b = false; break; }
                        if (!b) break;
                        e.Cell.Row.TableModel.Rows.RemoveAt(e.Row);
                        break;
                    }
            }
        }
        /// <summary>
        /// Builds a row with one null cell per current column and adds it to the model. The
        /// (String) cast chooses the Cell constructor that takes text.
        /// </summary>
        private Row addRowToTable(TableModel tableModel)
        {
            Row r = new Row();

            for (int i = 0; i < this._table.ColumnCount; i++)
            {
                r.Cells.Add(new Cell((String)null));
            }
            tableModel.Rows.Add(r);
            return r;
        }

        /// <summary>
        /// Tab-separated text in stored units using the invariant culture. The getter sorts the
        /// table through toCsv, and the setter replaces all rows with the parsed text plus one
        /// empty row.
        /// </summary>
        public override String Text
        {
            get { return toCsv("\t", System.Globalization.CultureInfo.InvariantCulture.NumberFormat, true); }
            set { Clear(); fromCsv("\t", value, System.Globalization.CultureInfo.InvariantCulture, true); }
        }

        /// <summary>
        /// Jagged array in stored units; setting it replaces the rows through Clear and
        /// fromDoubleArray, and null leaves only the empty row.
        /// </summary>
        public double[][] Value
        {
            get { return toDoubleArray(true); }
            set { Clear(); fromDoubleArray(value, true); }
        }

        /// <summary>
        /// Returns true whether or not any column has a unit.
        /// </summary>
        public bool getContainsUnit()
        {
            return true;
        }

        public void updateUnit(UIElement uIElement, com.zalrenex.units.UnitHelper.UnitHelperChangeEvent e)
        {
        }
    }
}
