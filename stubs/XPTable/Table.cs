// Stand-in for XPTable: the Table control, shown through a DataGridView in virtual mode.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using XPTable.Editors;
using XPTable.Events;

namespace XPTable.Models
{
    public class Table : Control, ISupportInitialize
    {
        private readonly DataGridView grid;
        private TableModel tableModel;
        private ColumnModel columnModel;
        private int updateLevel;
        private bool syncPending;
        private Color alternatingRowColor = Color.Transparent;
        private GridLines gridLines = GridLines.None;

        public event CellEventHandler CellPropertyChanged;

        public Table()
        {
            grid = new DataGridView();
            grid.Dock = DockStyle.Fill;
            grid.VirtualMode = true;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToResizeRows = false;
            grid.RowHeadersVisible = false;
            grid.BackgroundColor = SystemColors.Window;
            grid.BorderStyle = BorderStyle.None;
            grid.CellValueNeeded += grid_CellValueNeeded;
            grid.CellValuePushed += grid_CellValuePushed;
            grid.KeyDown += grid_KeyDown;
            Controls.Add(grid);
            applyLook();
        }

        public TableModel TableModel
        {
            get { return tableModel; }
            set
            {
                if (tableModel != null) tableModel.table = null;
                tableModel = value;
                if (tableModel != null) tableModel.table = this;
                dataChanged();
            }
        }

        public ColumnModel ColumnModel
        {
            get { return columnModel; }
            set
            {
                if (columnModel != null) columnModel.table = null;
                columnModel = value;
                if (columnModel != null) columnModel.table = this;
                columnsChanged();
            }
        }

        public int RowCount { get { return tableModel == null ? 0 : tableModel.Rows.Count; } }

        public int ColumnCount { get { return columnModel == null ? 0 : columnModel.Columns.Count; } }

        /// <summary>The cell holding the keyboard focus, Empty when there is none.</summary>
        public CellPos FocusedCell
        {
            get
            {
                DataGridViewCell c = grid.CurrentCell;
                return c == null ? CellPos.Empty : new CellPos(c.RowIndex, c.ColumnIndex);
            }
        }

        public Color AlternatingRowColor
        {
            get { return alternatingRowColor; }
            set { alternatingRowColor = value; applyLook(); }
        }

        public GridLines GridLines
        {
            get { return gridLines; }
            set { gridLines = value; applyLook(); }
        }

        public bool FullRowSelect
        {
            get { return grid.SelectionMode == DataGridViewSelectionMode.FullRowSelect; }
            set { grid.SelectionMode = value ? DataGridViewSelectionMode.FullRowSelect : DataGridViewSelectionMode.CellSelect; }
        }

        public bool Scrollable
        {
            get { return grid.ScrollBars != ScrollBars.None; }
            set { grid.ScrollBars = value ? ScrollBars.Both : ScrollBars.None; }
        }

        /// <summary>Custom key: editing starts on typing or F2, as the grid does.</summary>
        public EditStartAction EditStartAction
        {
            get { return grid.EditMode == DataGridViewEditMode.EditOnKeystrokeOrF2 ? EditStartAction.CustomKey : EditStartAction.DoubleClick; }
            set { grid.EditMode = value == EditStartAction.DoubleClick ? DataGridViewEditMode.EditProgrammatically : DataGridViewEditMode.EditOnKeystrokeOrF2; }
        }

        // Look and feel settings the designer writes; the grid draws its lines over the data only.
        public bool GridLinesContrainedToData { get; set; }
        public bool SuppressEditorTerminatorBeep { get; set; }
        public bool UseBuiltInDragDrop { get; set; }
        public SelectionStyle SelectionStyle { get; set; }

        public void BeginUpdate()
        {
            updateLevel++;
        }

        public void EndUpdate()
        {
            if (updateLevel > 0) updateLevel--;
            if (updateLevel == 0) sync();
        }

        /// <summary>Removes every row; the columns stay.</summary>
        public void ClearAllData()
        {
            if (tableModel != null) tableModel.Rows.Clear();
        }

        public void EnsureVisible(int row, int column)
        {
            sync();
            if (row < 0 || row >= grid.RowCount || column < 0 || column >= grid.ColumnCount) return;
            if (row < grid.FirstDisplayedScrollingRowIndex || row >= grid.FirstDisplayedScrollingRowIndex + grid.DisplayedRowCount(false))
                grid.FirstDisplayedScrollingRowIndex = row;
        }

        /// <summary>Widens each column to fit its header and cells.</summary>
        public void AutoResizeColumnWidths()
        {
            sync();
            for (int c = 0; c < ColumnCount; c++)
            {
                int w = TextRenderer.MeasureText(columnModel.Columns[c].Text ?? "", Font).Width + 12;
                foreach (Row r in tableModel.Rows)
                {
                    Cell cell = r.Cells[c];
                    if (cell != null && cell.Text != null)
                        w = Math.Max(w, TextRenderer.MeasureText(cell.Text, Font).Width + 12);
                }
                columnModel.Columns[c].Width = w;
            }
        }

        /// <summary>Sorts the rows on a column's values; rows without a value go last.</summary>
        public void Sort(int column, SortOrder sortOrder, bool stable)
        {
            if (tableModel == null || sortOrder == SortOrder.None) return;
            Func<Row, object> key = r => r.Cells[column] == null ? null : r.Cells[column].Data;
            List<Row> withValue = tableModel.Rows.Where(r => key(r) != null).ToList();
            List<Row> without = tableModel.Rows.Where(r => key(r) == null).ToList();
            IComparer<object> cmp = Comparer<object>.Create(compareValues);
            List<Row> sorted = (sortOrder == SortOrder.Ascending ? withValue.OrderBy(key, cmp) : withValue.OrderByDescending(key, cmp)).ToList();
            sorted.AddRange(without);
            tableModel.Rows.reorder(sorted);
        }

        private static int compareValues(object a, object b)
        {
            try
            {
                return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
            }
            catch (Exception)
            {
                return string.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.CurrentCulture);
            }
        }

        void ISupportInitialize.BeginInit()
        {
            BeginUpdate();
        }

        void ISupportInitialize.EndInit()
        {
            EndUpdate();
        }

        internal void onCellPropertyChanged(CellEventArgs e)
        {
            if (CellPropertyChanged != null) CellPropertyChanged(this, e);
        }

        internal void columnsChanged()
        {
            dataChanged();
        }

        /// <summary>Rows or cells changed: the grid is brought up to date once the current
        /// edit and event are over.</summary>
        internal void dataChanged()
        {
            if (updateLevel > 0) return;
            if (!IsHandleCreated)
            {
                sync();
                return;
            }
            if (syncPending) return;
            syncPending = true;
            BeginInvoke(new MethodInvoker(delegate { syncPending = false; sync(); }));
        }

        private void rebuildColumns()
        {
            int n = ColumnCount;
            grid.RowCount = 0;
            grid.ColumnCount = n;
            for (int c = 0; c < n; c++)
            {
                Column col = columnModel.Columns[c];
                grid.Columns[c].HeaderText = col.Text;
                grid.Columns[c].Width = Math.Max(col.Width, 5);
                grid.Columns[c].SortMode = DataGridViewColumnSortMode.NotSortable;
                grid.Columns[c].DefaultCellStyle.Alignment = col.alignment == HorizontalAlignment.Right ? DataGridViewContentAlignment.MiddleRight : DataGridViewContentAlignment.MiddleLeft;
            }
        }

        private void sync()
        {
            if (updateLevel > 0) return;
            if (grid.ColumnCount != ColumnCount) rebuildColumns();
            else
                for (int c = 0; c < ColumnCount; c++)
                {
                    grid.Columns[c].HeaderText = columnModel.Columns[c].Text;
                    grid.Columns[c].Width = Math.Max(columnModel.Columns[c].Width, 5);
                }
            if (ColumnCount == 0) return;
            if (grid.RowCount != RowCount) grid.RowCount = RowCount;
            grid.Invalidate();
        }

        private void applyLook()
        {
            grid.AlternatingRowsDefaultCellStyle.BackColor = alternatingRowColor == Color.Transparent ? SystemColors.Window : alternatingRowColor;
            bool rows = (gridLines & GridLines.Rows) != 0, cols = (gridLines & GridLines.Columns) != 0;
            grid.CellBorderStyle = rows && cols ? DataGridViewCellBorderStyle.Single
                : rows ? DataGridViewCellBorderStyle.SingleHorizontal
                : cols ? DataGridViewCellBorderStyle.SingleVertical : DataGridViewCellBorderStyle.None;
        }

        private void grid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (tableModel == null || e.RowIndex >= tableModel.Rows.Count) return;
            Cell cell = tableModel.Rows[e.RowIndex].Cells[e.ColumnIndex];
            e.Value = cell == null ? null : cell.Text;
        }

        private void grid_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            if (tableModel == null || e.RowIndex >= tableModel.Rows.Count || e.ColumnIndex >= ColumnCount) return;
            Cell cell = tableModel.Rows[e.RowIndex].Cells[e.ColumnIndex];
            if (cell == null) return;
            cell.Data = columnModel.Columns[e.ColumnIndex].parse(Convert.ToString(e.Value));
        }

        /// <summary>Delete clears the focused cell, as typing an empty value would.</summary>
        private void grid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Delete || grid.IsCurrentCellInEditMode || tableModel == null) return;
            CellPos p = FocusedCell;
            if (p.IsEmpty || p.Row >= tableModel.Rows.Count) return;
            Cell cell = tableModel.Rows[p.Row].Cells[p.Column];
            if (cell != null) cell.Data = null;
            e.Handled = true;
        }
    }
}
